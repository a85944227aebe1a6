/*
 * Runs a modal dialog that gathers software-update parameters, fills them in from the Update*
 * values in Settings.AppParams and, only when the user confirms, returns them through out
 * parameters and saves them. ShowUpdateSoft drives the sequence: InitState loads the controls and
 * collapses the lower parameter group, ShowDialog blocks until btnOK_Click or Cancel closes the
 * form, then the control values are copied out and SaveState persists them. The parameter group is
 * shown or hidden by resizing the form, and _hideHeight is the only record of which state it is
 * in. The replace-shutdown checkbox enables the startup-file field, and that Enabled flag also
 * decides whether OK checks that the file exists.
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
    public class FrmUpdateSoft2 : Form
    {
        /// <summary>
        /// Pixels cut from the form height to hide gbxParams; a positive value means collapsed and
        /// zero means expanded, as read by IsHideParams.
        /// </summary>
        int _hideHeight;

        private System.ComponentModel.IContainer components;

        public FrmUpdateSoft2()
        {
            InitializeComponent();
        }

        #region Public methods

        /// <summary>
        /// Показ формы закачки файла.
        /// </summary>
        /// <param name="programDirectory">Каталог программы на удаленной машине.</param>
        /// <param name="programNewVersionDirectory">Каталог с новой версией программы на локальной машине.</param>
        /// <param name="fileStartup">Файл автозапуска на удаленной машине.</param>
        /// <param name="sizePortion">Размер порции передаваемого файла.</param>
        /// <param name="autoMode">Если true, то переключение между PC и SC выполняется автоматически.</param>
        /// <param name="countTry">Кол-во попыток закачивания порции.</param>
        /// <param name="replaceShutdown">Заменить файл launcher.cfg (использется для перегрузки ТК на TX16L с экраном).</param>
        /// <param name="compress">Если true, данные закачиваются в сжатом виде.</param>
        /// <returns>True - пользователь ввел параметры.</returns>
        public bool ShowUpdateSoft(
            out string programDirectory,
            out string programNewVersionDirectory,
            out string fileStartup,
            out uint sizePortion,
            out bool autoMode,
            out byte countTry,
            out bool replaceShutdown,
            out bool compress)
        {
            // Out parameters must be assigned before the early return on cancel, so each gets a
            // neutral value first.
            programDirectory = string.Empty;
            programNewVersionDirectory = string.Empty;
            fileStartup = string.Empty;
            sizePortion = 0;
            autoMode = false;
            countTry = 0;
            replaceShutdown = false;
            compress = false;

            // Runs on every call, so each showing starts with the stored values and the parameter
            // group collapsed.
            InitState();

            // показываем модально форму
            if(ShowDialog() != DialogResult.OK) return false;

            // Reached only after btnOK_Click set DialogResult.OK, so the new-version directory
            // exists and, if the startup field was enabled, so does the startup file.
            programDirectory = tbxProgramDirectory.Text;
            programNewVersionDirectory = tbxProgramNewVersionDirectory.Text;
            fileStartup = tbxFileStartup.Text;
            // The casts hold because numSizePortion is limited to 1..1000000 and numCountTry to 1
            // up to the NumericUpDown default maximum of 100.
            sizePortion = (uint)numSizePortion.Value;
            autoMode = chbxAutoMode.Checked;
            countTry = (byte)numCountTry.Value;
            replaceShutdown = chbxReplaceShutdown.Checked;
            compress = chbxCompress.Checked;

            // Settings are written only on OK; a cancelled dialog leaves the stored values
            // untouched.
            SaveState();
            return true;
        }

        #endregion

        #region Private methods

        private void InitState()
        {
            tbxProgramDirectory.Text = Settings.AppParams.UpdateProgramDirectory;
            tbxProgramNewVersionDirectory.Text = Settings.AppParams.UpdateProgramNewVersionDirectory;
            tbxFileStartup.Text = Settings.AppParams.UpdateFileStartup;
            // NumericUpDown.Value throws for a value outside Minimum..Maximum, so the stored
            // UpdateSizePortion and UpdateCountTry must lie within 1..1000000 and 1..100.
            numSizePortion.Value = Settings.AppParams.UpdateSizePortion;
            chbxAutoMode.Checked = Settings.AppParams.UpdateAutoMode;
            numCountTry.Value = Settings.AppParams.UpdateCountTry;
            // Setting Checked raises chbxReplaceShutdown_CheckedChanged only when the value
            // changes; the designer starts the startup field and its browse button disabled to
            // match the unchecked default.
            chbxReplaceShutdown.Checked = Settings.AppParams.UpdateReplaceShutdown;
            chbxCompress.Checked = Settings.AppParams.UpdateCompress;

            // Done after loading so the form opens with only the paths and buttons visible;
            // btnParams expands it.
            HideParams();
        }

        /// <summary>
        /// Writes back the same fields InitState reads and saves at once, so the next call opens
        /// with these values.
        /// </summary>
        private void SaveState()
        {
            Settings.AppParams.UpdateProgramDirectory = tbxProgramDirectory.Text;
            Settings.AppParams.UpdateProgramNewVersionDirectory = tbxProgramNewVersionDirectory.Text;
            Settings.AppParams.UpdateFileStartup = tbxFileStartup.Text;
            Settings.AppParams.UpdateSizePortion = (uint)numSizePortion.Value;
            Settings.AppParams.UpdateAutoMode = chbxAutoMode.Checked;
            Settings.AppParams.UpdateCountTry = (byte)numCountTry.Value;
            Settings.AppParams.UpdateReplaceShutdown = chbxReplaceShutdown.Checked;
            Settings.AppParams.UpdatePauseAfterShutdown = Settings.AppParams.UpdatePauseAfterShutdown;
            Settings.AppParams.UpdateCompress = chbxCompress.Checked;
            Settings.Save();
        }

        private void btnBrowseNewVersion_Click(object sender, EventArgs e)
        {
            // Seeding SelectedPath opens the folder browser at the current entry; on cancel the
            // text box keeps its value.
            browserNewVersion.SelectedPath = tbxProgramNewVersionDirectory.Text;
            if (browserNewVersion.ShowDialog() == DialogResult.OK) tbxProgramNewVersionDirectory.Text = browserNewVersion.SelectedPath;
        }

        private void btnBrowseStartup_Click(object sender, EventArgs e)
        {
            openFileStartup.FileName = tbxFileStartup.Text;
            // The filter offers only files named launcher.cfg.
            openFileStartup.Filter = "Файл автозапуска (launcher.cfg)|launcher.cfg";
            if (openFileStartup.ShowDialog() == DialogResult.OK) tbxFileStartup.Text = openFileStartup.FileName;
        }

        private void chbxReplaceShutdown_CheckedChanged(object sender, EventArgs e)
        {
            // The Enabled flag doubles as the switch for the startup-file check in btnOK_Click.
            tbxFileStartup.Enabled = chbxReplaceShutdown.Checked;
            btnBrowseStartup.Enabled = chbxReplaceShutdown.Checked;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // Returning without setting DialogResult keeps the modal dialog open so the user can
            // correct the field.
            if (!Directory.Exists(tbxProgramNewVersionDirectory.Text))
            {
                Common.ShowError(this, "Не найден путь к новой версии программы");
                tbxProgramNewVersionDirectory.Focus();
                return;
            }

            // The startup file is required only when the replace option has enabled its field.
            if(tbxFileStartup.Enabled && !File.Exists(tbxFileStartup.Text))
            {
                Common.ShowError(this, "Не найден файл автозапуска");
                tbxFileStartup.Focus();
                return;
            }

            // Setting DialogResult closes the modal form and makes ShowDialog in ShowUpdateSoft
            // return OK; Cancel needs no handler because btnCancel carries DialogResult.Cancel.
            DialogResult = DialogResult.OK;
        }

        #endregion

        private void btnParams_Click(object sender, EventArgs e)
        {
            if (!IsHideParams)
            {
                HideParams();
            }
            else
            {
                ShowParams();
            }
        }

        #region Show/hide 

        private void ShowParams()
        {
            // This guard keeps a second call from growing the form twice.
            if (!IsHideParams) return;
            var sz = this.Size;
            // Adds back exactly the height HideParams removed; clearing _hideHeight afterwards
            // marks the group as visible.
            sz.Height = this.Size.Height + _hideHeight;
            this.Size = sz;
            _hideHeight = 0;
        }

        private void HideParams()
        {
            if (IsHideParams) return;
            // Measures from the top of the group to the bottom of the client area; with the
            // designer sizes 425 - 190 = 235 pixels are cut, leaving the OK, Cancel and Parameters
            // buttons (top 158, height 23) in view.
            _hideHeight = ClientSize.Height - gbxParams.Location.Y;
            var sz = this.Size;
            // Size includes the border and ClientSize does not, but shrinking the outer height by
            // this amount shrinks the client area by the same amount.
            sz.Height = this.Size.Height - _hideHeight;
            this.Size = sz;
        }

        private bool IsHideParams
        {
            get
            {
                return _hideHeight > 0;
            }
        }
        #endregion

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // Components are released only on an explicit Dispose, not on the finalizer path.
            if( disposing )
            {
                if(components != null)
                {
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
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.tbxProgramDirectory = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.btnBrowseNewVersion = new System.Windows.Forms.Button();
            this.tbxProgramNewVersionDirectory = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.browserNewVersion = new System.Windows.Forms.FolderBrowserDialog();
            this.openFileStartup = new System.Windows.Forms.OpenFileDialog();
            this.btnParams = new System.Windows.Forms.Button();
            this.gbxParams = new System.Windows.Forms.GroupBox();
            this.chbxCompress = new System.Windows.Forms.CheckBox();
            this.chbxReplaceShutdown = new System.Windows.Forms.CheckBox();
            this.numCountTry = new System.Windows.Forms.NumericUpDown();
            this.label6 = new System.Windows.Forms.Label();
            this.chbxAutoMode = new System.Windows.Forms.CheckBox();
            this.label5 = new System.Windows.Forms.Label();
            this.numSizePortion = new System.Windows.Forms.NumericUpDown();
            this.btnBrowseStartup = new System.Windows.Forms.Button();
            this.tbxFileStartup = new System.Windows.Forms.TextBox();
            this.groupBox1.SuspendLayout();
            this.gbxParams.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numCountTry)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numSizePortion)).BeginInit();
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(211, 158);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "Отмена";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(130, 158);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 0;
            this.btnOK.Text = "ОК";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.tbxProgramDirectory);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.btnBrowseNewVersion);
            this.groupBox1.Controls.Add(this.tbxProgramNewVersionDirectory);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Location = new System.Drawing.Point(12, 7);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(274, 135);
            this.groupBox1.TabIndex = 5;
            this.groupBox1.TabStop = false;
            // 
            // tbxProgramDirectory
            // 
            this.tbxProgramDirectory.Location = new System.Drawing.Point(23, 41);
            this.tbxProgramDirectory.Name = "tbxProgramDirectory";
            this.tbxProgramDirectory.Size = new System.Drawing.Size(227, 20);
            this.tbxProgramDirectory.TabIndex = 13;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(20, 25);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(183, 13);
            this.label4.TabIndex = 12;
            this.label4.Text = "Путь к программе на контроллере";
            // 
            // btnBrowseNewVersion
            // 
            this.btnBrowseNewVersion.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.btnBrowseNewVersion.Location = new System.Drawing.Point(226, 89);
            this.btnBrowseNewVersion.Name = "btnBrowseNewVersion";
            this.btnBrowseNewVersion.Size = new System.Drawing.Size(24, 23);
            this.btnBrowseNewVersion.TabIndex = 11;
            this.btnBrowseNewVersion.Text = "...";
            this.btnBrowseNewVersion.UseVisualStyleBackColor = true;
            this.btnBrowseNewVersion.Click += new System.EventHandler(this.btnBrowseNewVersion_Click);
            // 
            // tbxProgramNewVersionDirectory
            // 
            this.tbxProgramNewVersionDirectory.Location = new System.Drawing.Point(23, 91);
            this.tbxProgramNewVersionDirectory.Name = "tbxProgramNewVersionDirectory";
            this.tbxProgramNewVersionDirectory.Size = new System.Drawing.Size(203, 20);
            this.tbxProgramNewVersionDirectory.TabIndex = 7;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(22, 75);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(174, 13);
            this.label2.TabIndex = 6;
            this.label2.Text = "Путь к новой версии программы";
            // 
            // openFileStartup
            // 
            this.openFileStartup.FileName = "openFileDialog1";
            // 
            // btnParams
            // 
            this.btnParams.Location = new System.Drawing.Point(12, 158);
            this.btnParams.Name = "btnParams";
            this.btnParams.Size = new System.Drawing.Size(75, 23);
            this.btnParams.TabIndex = 6;
            this.btnParams.Text = "Параметры";
            this.btnParams.UseVisualStyleBackColor = true;
            this.btnParams.Click += new System.EventHandler(this.btnParams_Click);
            // 
            // gbxParams
            // 
            this.gbxParams.Controls.Add(this.chbxCompress);
            this.gbxParams.Controls.Add(this.chbxReplaceShutdown);
            this.gbxParams.Controls.Add(this.numCountTry);
            this.gbxParams.Controls.Add(this.label6);
            this.gbxParams.Controls.Add(this.chbxAutoMode);
            this.gbxParams.Controls.Add(this.label5);
            this.gbxParams.Controls.Add(this.numSizePortion);
            this.gbxParams.Controls.Add(this.btnBrowseStartup);
            this.gbxParams.Controls.Add(this.tbxFileStartup);
            this.gbxParams.Location = new System.Drawing.Point(12, 190);
            this.gbxParams.Name = "gbxParams";
            this.gbxParams.Size = new System.Drawing.Size(274, 222);
            this.gbxParams.TabIndex = 7;
            this.gbxParams.TabStop = false;
            this.gbxParams.Text = "Параметры";
            // 
            // chbxCompress
            // 
            this.chbxCompress.AutoSize = true;
            this.chbxCompress.Location = new System.Drawing.Point(24, 106);
            this.chbxCompress.Name = "chbxCompress";
            this.chbxCompress.Size = new System.Drawing.Size(113, 17);
            this.chbxCompress.TabIndex = 32;
            this.chbxCompress.Text = "Сжимать данные";
            this.chbxCompress.UseVisualStyleBackColor = true;
            // 
            // chbxReplaceShutdown
            // 
            this.chbxReplaceShutdown.AutoSize = true;
            this.chbxReplaceShutdown.Location = new System.Drawing.Point(23, 24);
            this.chbxReplaceShutdown.Name = "chbxReplaceShutdown";
            this.chbxReplaceShutdown.Size = new System.Drawing.Size(232, 43);
            this.chbxReplaceShutdown.TabIndex = 31;
            this.chbxReplaceShutdown.Text = "Заменить файл автозапуска и\r\nперегрузиться перед обновлением\r\n(используется для T" +
                "K16L-31 c экраном).";
            this.chbxReplaceShutdown.UseVisualStyleBackColor = true;
            this.chbxReplaceShutdown.CheckedChanged += new System.EventHandler(this.chbxReplaceShutdown_CheckedChanged);
            // 
            // numCountTry
            // 
            this.numCountTry.Location = new System.Drawing.Point(151, 150);
            this.numCountTry.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numCountTry.Name = "numCountTry";
            this.numCountTry.Size = new System.Drawing.Size(99, 20);
            this.numCountTry.TabIndex = 30;
            this.numCountTry.Value = new decimal(new int[] {
            3,
            0,
            0,
            0});
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(148, 134);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(87, 13);
            this.label6.TabIndex = 29;
            this.label6.Text = "Кол-во попыток";
            // 
            // chbxAutoMode
            // 
            this.chbxAutoMode.AutoSize = true;
            this.chbxAutoMode.Location = new System.Drawing.Point(24, 184);
            this.chbxAutoMode.Name = "chbxAutoMode";
            this.chbxAutoMode.Size = new System.Drawing.Size(147, 17);
            this.chbxAutoMode.TabIndex = 28;
            this.chbxAutoMode.Text = "Автоматический режим";
            this.chbxAutoMode.UseVisualStyleBackColor = true;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(21, 134);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(114, 13);
            this.label5.TabIndex = 27;
            this.label5.Text = "Размер порции, байт";
            // 
            // numSizePortion
            // 
            this.numSizePortion.Location = new System.Drawing.Point(24, 150);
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
            this.numSizePortion.TabIndex = 26;
            this.numSizePortion.Value = new decimal(new int[] {
            32768,
            0,
            0,
            0});
            // 
            // btnBrowseStartup
            // 
            this.btnBrowseStartup.Enabled = false;
            this.btnBrowseStartup.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.btnBrowseStartup.Location = new System.Drawing.Point(227, 71);
            this.btnBrowseStartup.Name = "btnBrowseStartup";
            this.btnBrowseStartup.Size = new System.Drawing.Size(24, 23);
            this.btnBrowseStartup.TabIndex = 25;
            this.btnBrowseStartup.Text = "...";
            this.btnBrowseStartup.UseVisualStyleBackColor = true;
            this.btnBrowseStartup.Click += new System.EventHandler(this.btnBrowseStartup_Click);
            // 
            // tbxFileStartup
            // 
            this.tbxFileStartup.Enabled = false;
            this.tbxFileStartup.Location = new System.Drawing.Point(49, 72);
            this.tbxFileStartup.Name = "tbxFileStartup";
            this.tbxFileStartup.Size = new System.Drawing.Size(178, 20);
            this.tbxFileStartup.TabIndex = 24;
            // 
            // FrmUpdateSoft2
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(298, 425);
            this.Controls.Add(this.gbxParams);
            this.Controls.Add(this.btnParams);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmUpdateSoft2";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Обновление ПО";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.gbxParams.ResumeLayout(false);
            this.gbxParams.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numCountTry)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numSizePortion)).EndInit();
            this.ResumeLayout(false);

        }

        private Button btnCancel;
        private Button btnOK;
        private GroupBox groupBox1;
        private TextBox tbxProgramNewVersionDirectory;
        private Label label2;
        private TextBox tbxProgramDirectory;
        private Label label4;
        private Button btnBrowseNewVersion;
        private FolderBrowserDialog browserNewVersion;
        private OpenFileDialog openFileStartup;
        private Button btnParams;
        private GroupBox gbxParams;
        private CheckBox chbxCompress;
        private CheckBox chbxReplaceShutdown;
        private NumericUpDown numCountTry;
        private Label label6;
        private CheckBox chbxAutoMode;
        private Label label5;
        private NumericUpDown numSizePortion;
        private Button btnBrowseStartup;
        private TextBox tbxFileStartup;
        #endregion
    }
}
