/*
 * Runs a modal dialog that gathers file-upload parameters, fills them in from the Upload* values
 * in Settings.AppParams and hands them back through out parameters. ShowUpload calls InitState,
 * blocks in ShowDialog until btnOK_Click confirms or the user cancels, then copies the control
 * values out and persists them with SaveState. The only check before closing is that the source
 * file exists; the target path is passed on as typed.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.IO;

namespace RemoteAdmin.Client
{
    /// <summary>
    /// Форма параметров закачки файла.
    /// </summary>
    public class FrmUpload : Form
    {
        private System.ComponentModel.IContainer components;
        private GroupBox groupBox1;
        private TextBox tbxFileSource;
        private Label label1;
        private Button btnOK;
        private Button btnCancel;
        private Button btnBrowse;
        private Label label3;
        private NumericUpDown numSizePortion;
        private TextBox tbxPathTarget;
        private Label label2;
        private OpenFileDialog uploadFileDialog;
        private CheckBox chbxForceCreateDirectory;
        private CheckBox chbxCompress;
        private NumericUpDown numCountTry;
        private Label label6;
        private CheckBox chbxAutoMode;

        public FrmUpload()
        {
            InitializeComponent();
        }

        #region Public methods

        /// <summary>
        /// Показ формы закачки файла.
        /// </summary>
        /// <param name="fileSource">Закачиваемый файл.</param>
        /// <param name="pathTarget">Целевой каталог.</param>
        /// <param name="sizePortion">Размер закачиваемой порции.</param>
        /// <param name="forceCreateDirectory">Если true, то создавать каталог при его отсутствии.</param>
        /// <param name="compress">Если true, данные закачиваются в сжатом виде.</param>
        /// <param name="countTry">Кол-во попыток закачать порцию в случае сбоя.</param>
        /// <param name="autoMode">Если true, пользователь не может изменить параметры закачки.</param>
        /// <returns>True - пользователь ввел параметры.</returns>
        public bool ShowUpload(out string fileSource, out string pathTarget, out uint sizePortion, out bool forceCreateDirectory, out bool compress, out byte countTry, out bool autoMode)
        {
            // Out parameters need values before the cancel return, so neutral ones are set first.
            fileSource = string.Empty;
            pathTarget = string.Empty;
            sizePortion = 0;
            forceCreateDirectory = false;
            compress = false;
            countTry = 0;
            autoMode = false;

            InitState();

            // показываем модально форму
            if(ShowDialog() != DialogResult.OK)
            {
                return false;
            }

            // Reached only after btnOK_Click confirmed that the source file exists.
            fileSource = tbxFileSource.Text;
            pathTarget = tbxPathTarget.Text;
            // The casts are in range: numSizePortion allows 1..1000000 and numCountTry 1 up to the
            // NumericUpDown default maximum of 100.
            sizePortion = (uint)numSizePortion.Value;
            forceCreateDirectory = chbxForceCreateDirectory.Checked;
            compress = chbxCompress.Checked;
            countTry = (byte)numCountTry.Value;
            autoMode = chbxAutoMode.Checked;
            // Saving happens only on OK, so a cancelled dialog leaves the stored settings as they
            // were.
            SaveState();
            return true;
        }

        #endregion

        #region Private methods

        private void InitState()
        {
            tbxFileSource.Text = Settings.AppParams.UploadFileSource;
            tbxPathTarget.Text = Settings.AppParams.UploadPathTarget;
            // NumericUpDown.Value throws for a value outside Minimum..Maximum, so the stored
            // UploadSizePortion and UploadCountTry must lie within 1..1000000 and 1..100.
            numSizePortion.Value = Settings.AppParams.UploadSizePortion;
            chbxForceCreateDirectory.Checked = Settings.AppParams.UploadForceCreateDirectory;
            chbxCompress.Checked = Settings.AppParams.UploadCompress;
            numCountTry.Value = Settings.AppParams.UploadCountTry;
            chbxAutoMode.Checked = Settings.AppParams.UploadAutoMode;
        }

        /// <summary>
        /// Writes back the same fields InitState reads and saves immediately, so the next call
        /// opens with these values.
        /// </summary>
        private void SaveState()
        {
            Settings.AppParams.UploadFileSource = tbxFileSource.Text;
            Settings.AppParams.UploadPathTarget = tbxPathTarget.Text;
            Settings.AppParams.UploadSizePortion = (uint) numSizePortion.Value;
            Settings.AppParams.UploadForceCreateDirectory = chbxForceCreateDirectory.Checked;
            Settings.AppParams.UploadCompress = chbxCompress.Checked;
            Settings.AppParams.UploadCountTry = (byte)numCountTry.Value;
            Settings.AppParams.UploadAutoMode = chbxAutoMode.Checked;
            Settings.Save();
        }

        private void btnBrowse_Click(object sender, EventArgs e)
        {
            // Seeding FileName opens the dialog on the current entry; cancelling keeps the typed
            // path.
            uploadFileDialog.FileName = tbxFileSource.Text;
            if(uploadFileDialog.ShowDialog() == DialogResult.OK)
            {
                tbxFileSource.Text = uploadFileDialog.FileName;
            }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // A failed check returns without setting DialogResult, so the dialog stays open with
            // focus on the bad field.
            if(!File.Exists(tbxFileSource.Text))
            {
                Common.ShowError(this, "Не найден закачиваемый файл");
                tbxFileSource.Focus();
                return;
            }
            // Setting DialogResult closes the form and makes ShowDialog return OK; btnCancel
            // closes the form through its own DialogResult.Cancel.
            DialogResult = DialogResult.OK;
        }
        #endregion

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // Components are released only on an explicit Dispose, not on the finalizer path.
            if( disposing ) {
                if(components != null) {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.chbxCompress = new System.Windows.Forms.CheckBox();
            this.chbxForceCreateDirectory = new System.Windows.Forms.CheckBox();
            this.btnBrowse = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.numSizePortion = new System.Windows.Forms.NumericUpDown();
            this.tbxPathTarget = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.tbxFileSource = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.uploadFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.numCountTry = new System.Windows.Forms.NumericUpDown();
            this.label6 = new System.Windows.Forms.Label();
            this.chbxAutoMode = new System.Windows.Forms.CheckBox();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numSizePortion)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numCountTry)).BeginInit();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.numCountTry);
            this.groupBox1.Controls.Add(this.label6);
            this.groupBox1.Controls.Add(this.chbxAutoMode);
            this.groupBox1.Controls.Add(this.chbxCompress);
            this.groupBox1.Controls.Add(this.chbxForceCreateDirectory);
            this.groupBox1.Controls.Add(this.btnBrowse);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.numSizePortion);
            this.groupBox1.Controls.Add(this.tbxPathTarget);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.tbxFileSource);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Location = new System.Drawing.Point(12, 3);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(274, 267);
            this.groupBox1.TabIndex = 8;
            this.groupBox1.TabStop = false;
            // 
            // chbxCompress
            // 
            this.chbxCompress.AutoSize = true;
            this.chbxCompress.Location = new System.Drawing.Point(23, 156);
            this.chbxCompress.Name = "chbxCompress";
            this.chbxCompress.Size = new System.Drawing.Size(113, 17);
            this.chbxCompress.TabIndex = 11;
            this.chbxCompress.Text = "Сжимать данные";
            this.chbxCompress.UseVisualStyleBackColor = true;
            // 
            // chbxForceCreateDirectory
            // 
            this.chbxForceCreateDirectory.AutoSize = true;
            this.chbxForceCreateDirectory.Location = new System.Drawing.Point(23, 124);
            this.chbxForceCreateDirectory.Name = "chbxForceCreateDirectory";
            this.chbxForceCreateDirectory.Size = new System.Drawing.Size(228, 17);
            this.chbxForceCreateDirectory.TabIndex = 10;
            this.chbxForceCreateDirectory.Text = "Создавать каталог в случае отсутствия";
            this.chbxForceCreateDirectory.UseVisualStyleBackColor = true;
            // 
            // btnBrowse
            // 
            this.btnBrowse.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.btnBrowse.Location = new System.Drawing.Point(235, 38);
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.Size = new System.Drawing.Size(24, 23);
            this.btnBrowse.TabIndex = 3;
            this.btnBrowse.Text = "...";
            this.btnBrowse.UseVisualStyleBackColor = true;
            this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(20, 185);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(114, 13);
            this.label3.TabIndex = 8;
            this.label3.Text = "Размер порции, байт";
            // 
            // numSizePortion
            // 
            this.numSizePortion.Location = new System.Drawing.Point(23, 201);
            this.numSizePortion.Maximum = new decimal(new int[] {
            1000000,
            0,
            0,
            0});
            this.numSizePortion.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numSizePortion.Name = "numSizePortion";
            this.numSizePortion.Size = new System.Drawing.Size(109, 20);
            this.numSizePortion.TabIndex = 5;
            this.numSizePortion.Value = new decimal(new int[] {
            32768,
            0,
            0,
            0});
            // 
            // tbxPathTarget
            // 
            this.tbxPathTarget.Location = new System.Drawing.Point(23, 85);
            this.tbxPathTarget.Name = "tbxPathTarget";
            this.tbxPathTarget.Size = new System.Drawing.Size(216, 20);
            this.tbxPathTarget.TabIndex = 4;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(20, 69);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(120, 13);
            this.label2.TabIndex = 5;
            this.label2.Text = "Путь для закачивания";
            // 
            // tbxFileSource
            // 
            this.tbxFileSource.Location = new System.Drawing.Point(23, 39);
            this.tbxFileSource.Name = "tbxFileSource";
            this.tbxFileSource.Size = new System.Drawing.Size(216, 20);
            this.tbxFileSource.TabIndex = 2;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(20, 23);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(112, 13);
            this.label1.TabIndex = 3;
            this.label1.Text = "Закачиваемый файл";
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(65, 285);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 0;
            this.btnOK.Text = "ОК";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(163, 285);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "Отмена";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // numCountTry
            // 
            this.numCountTry.Location = new System.Drawing.Point(150, 201);
            this.numCountTry.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numCountTry.Name = "numCountTry";
            this.numCountTry.Size = new System.Drawing.Size(99, 20);
            this.numCountTry.TabIndex = 23;
            this.numCountTry.Value = new decimal(new int[] {
            3,
            0,
            0,
            0});
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(147, 185);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(87, 13);
            this.label6.TabIndex = 22;
            this.label6.Text = "Кол-во попыток";
            // 
            // chbxAutoMode
            // 
            this.chbxAutoMode.AutoSize = true;
            this.chbxAutoMode.Location = new System.Drawing.Point(23, 235);
            this.chbxAutoMode.Name = "chbxAutoMode";
            this.chbxAutoMode.Size = new System.Drawing.Size(147, 17);
            this.chbxAutoMode.TabIndex = 21;
            this.chbxAutoMode.Text = "Автоматический режим";
            this.chbxAutoMode.UseVisualStyleBackColor = true;
            // 
            // FrmUpload
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(298, 329);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmUpload";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Закачать файл";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numSizePortion)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numCountTry)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion
    }
}
