namespace ClientTK16L.Modules.Energy
{
  using System;
  using System.ComponentModel;
  using System.Windows.Forms;

  public class AddPoint : Form
  {
    private IContainer components;
    private Button btnOK;
    private Button btnCancel;
    private GroupBox gbx1;
    private TextBox tbxID;
    private Label label1;
    private TextBox tbxDescription;
    private Label label2;
    private GroupBox gbx2;
    private NumericUpDown numI1;
    private Label label3;
    private NumericUpDown numI2;
    private Label label4;
    private NumericUpDown numU1;
    private Label label5;
    private NumericUpDown numU2;
    private Label label6;
    private ErrorProvider errorProvider;

    private readonly PointEnergyParams _pointParams;

    public AddPoint(PointEnergyParams pointParams)
    {
      // Stored before Init runs, because Init reads it to fill the controls.
      _pointParams = pointParams;
      InitializeComponent();
      Init();
    }

    /// <summary>
    /// On cancel it returns false.
    /// </summary>
    public static bool ShowAddPoint(out PointEnergyParams pointParams)
    {
      // The caller gets this object even on cancel; its fields are overwritten only after the
      // identifier is valid.
      pointParams = new PointEnergyParams();
      using (var form = new AddPoint(pointParams))
      {
        return form.ShowDialog() == DialogResult.OK;
      }
    }

    /// <summary>
    /// DialogResult is set only when input is valid, so an invalid entry keeps the dialog open.
    /// </summary>
    private void btnOK_Click(object sender, EventArgs e)
    {
      if (IsCorrect())
      {
        DialogResult = DialogResult.OK;
      }
    }

    private void Init()
    {
      tbxID.Text = _pointParams.ID;
      tbxDescription.Text = _pointParams.Description;
      // Setting Value outside Minimum..Maximum throws ArgumentOutOfRangeException, so a stored
      // coefficient below 1, or above 100000 for current and 1000000 for voltage, fails here.
      numI1.Value = _pointParams.CoefTransfI1;
      numI2.Value = _pointParams.CoefTransfI2;
      numU1.Value = _pointParams.CoefTransfU1;
      numU2.Value = _pointParams.CoefTransfU2;
    }

    /// <summary>
    /// The identifier names the point in the tree, so it must not be empty.
    /// </summary>
    private bool IsCorrect()
    {
      string message = string.Empty;
      if (tbxID.Text.Trim() == string.Empty)
      {
        message = "Введите идентификатор точки учета";
      }
      // An empty message clears an error left by an earlier attempt.
      errorProvider.SetError(tbxID, message);
      if (message != string.Empty)
      {
        return false;
      }
      // Nothing is written to the params until the identifier check passes.
      _pointParams.ID = tbxID.Text.Trim();
      // The description is kept as typed, untrimmed and possibly multi-line.
      _pointParams.Description = tbxDescription.Text;
      // The cast truncates any fraction; the control ranges, up to 1000000, fit in int.
      _pointParams.CoefTransfI1 = (int) numI1.Value;
      _pointParams.CoefTransfI2 = (int) numI2.Value;
      _pointParams.CoefTransfU1 = (int) numU1.Value;
      _pointParams.CoefTransfU2 = (int) numU2.Value;
      return true;
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      this.btnOK = new System.Windows.Forms.Button();
      this.btnCancel = new System.Windows.Forms.Button();
      this.tbxID = new System.Windows.Forms.TextBox();
      this.label1 = new System.Windows.Forms.Label();
      this.tbxDescription = new System.Windows.Forms.TextBox();
      this.label2 = new System.Windows.Forms.Label();
      this.gbx1 = new System.Windows.Forms.GroupBox();
      this.numI1 = new System.Windows.Forms.NumericUpDown();
      this.label3 = new System.Windows.Forms.Label();
      this.numI2 = new System.Windows.Forms.NumericUpDown();
      this.label4 = new System.Windows.Forms.Label();
      this.numU1 = new System.Windows.Forms.NumericUpDown();
      this.label5 = new System.Windows.Forms.Label();
      this.numU2 = new System.Windows.Forms.NumericUpDown();
      this.label6 = new System.Windows.Forms.Label();
      this.gbx2 = new System.Windows.Forms.GroupBox();
      this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
      this.gbx2.SuspendLayout();
      this.gbx1.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.numI1)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.numI2)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.numU1)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.numU2)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
      this.SuspendLayout();
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.Location = new System.Drawing.Point(17, 24);
      this.label1.Name = "label1";
      this.label1.Text = "Идентификатор";
      // 
      // tbxID
      // 
      this.tbxID.Location = new System.Drawing.Point(20, 40);
      this.tbxID.Name = "tbxID";
      this.tbxID.Size = new System.Drawing.Size(220, 20);
      this.tbxID.TabIndex = 0;
      // 
      // label2
      // 
      this.label2.AutoSize = true;
      this.label2.Location = new System.Drawing.Point(17, 68);
      this.label2.Name = "label2";
      this.label2.Text = "Описание";
      // 
      // tbxDescription
      // 
      this.tbxDescription.Multiline = true;
      this.tbxDescription.Location = new System.Drawing.Point(20, 84);
      this.tbxDescription.Name = "tbxDescription";
      this.tbxDescription.Size = new System.Drawing.Size(220, 48);
      this.tbxDescription.TabIndex = 1;
      // 
      // gbx1
      // 
      this.gbx1.Controls.Add(this.label1);
      this.gbx1.Controls.Add(this.tbxID);
      this.gbx1.Controls.Add(this.label2);
      this.gbx1.Controls.Add(this.tbxDescription);
      this.gbx1.Location = new System.Drawing.Point(12, 12);
      this.gbx1.Name = "gbx1";
      this.gbx1.Size = new System.Drawing.Size(260, 146);
      this.gbx1.TabStop = false;
      this.gbx1.Text = "Точка учета";
      // 
      // label3
      // 
      this.label3.AutoSize = true;
      this.label3.Location = new System.Drawing.Point(17, 24);
      this.label3.Name = "label3";
      this.label3.Text = "Ток в первичной цепи";
      // 
      // numI1
      // 
      this.numI1.Maximum = new decimal(new int[] {100000, 0, 0, 0});
      this.numI1.Minimum = new decimal(new int[] {1, 0, 0, 0});
      this.numI1.Location = new System.Drawing.Point(20, 40);
      this.numI1.Name = "numI1";
      this.numI1.Size = new System.Drawing.Size(220, 20);
      this.numI1.TabIndex = 2;
      // 
      // label4
      // 
      this.label4.AutoSize = true;
      this.label4.Location = new System.Drawing.Point(17, 68);
      this.label4.Name = "label4";
      this.label4.Text = "Ток во вторичной цепи";
      // 
      // numI2
      // 
      this.numI2.Maximum = new decimal(new int[] {100000, 0, 0, 0});
      this.numI2.Minimum = new decimal(new int[] {1, 0, 0, 0});
      this.numI2.Location = new System.Drawing.Point(20, 84);
      this.numI2.Name = "numI2";
      this.numI2.Size = new System.Drawing.Size(220, 20);
      this.numI2.TabIndex = 3;
      // 
      // label5
      // 
      this.label5.AutoSize = true;
      this.label5.Location = new System.Drawing.Point(17, 112);
      this.label5.Name = "label5";
      this.label5.Text = "Напряжение в первичной цепи";
      // 
      // numU1
      // 
      this.numU1.Maximum = new decimal(new int[] {1000000, 0, 0, 0});
      this.numU1.Minimum = new decimal(new int[] {1, 0, 0, 0});
      this.numU1.Location = new System.Drawing.Point(20, 128);
      this.numU1.Name = "numU1";
      this.numU1.Size = new System.Drawing.Size(220, 20);
      this.numU1.TabIndex = 4;
      // 
      // label6
      // 
      this.label6.AutoSize = true;
      this.label6.Location = new System.Drawing.Point(17, 156);
      this.label6.Name = "label6";
      this.label6.Text = "Напряжение во вторичной цепи";
      // 
      // numU2
      // 
      this.numU2.Maximum = new decimal(new int[] {1000000, 0, 0, 0});
      this.numU2.Minimum = new decimal(new int[] {1, 0, 0, 0});
      this.numU2.Location = new System.Drawing.Point(20, 172);
      this.numU2.Name = "numU2";
      this.numU2.Size = new System.Drawing.Size(220, 20);
      this.numU2.TabIndex = 5;
      // 
      // gbx2
      // 
      this.gbx2.Controls.Add(this.label3);
      this.gbx2.Controls.Add(this.numI1);
      this.gbx2.Controls.Add(this.label4);
      this.gbx2.Controls.Add(this.numI2);
      this.gbx2.Controls.Add(this.label5);
      this.gbx2.Controls.Add(this.numU1);
      this.gbx2.Controls.Add(this.label6);
      this.gbx2.Controls.Add(this.numU2);
      this.gbx2.Location = new System.Drawing.Point(12, 166);
      this.gbx2.Name = "gbx2";
      this.gbx2.Size = new System.Drawing.Size(260, 206);
      this.gbx2.TabStop = false;
      this.gbx2.Text = "Коэффициенты трансформации";
      // 
      // btnOK
      // 
      this.btnOK.Location = new System.Drawing.Point(110, 384);
      this.btnOK.Name = "btnOK";
      this.btnOK.Size = new System.Drawing.Size(75, 23);
      this.btnOK.TabIndex = 6;
      this.btnOK.Text = "ОК";
      this.btnOK.UseVisualStyleBackColor = true;
      this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
      // 
      // btnCancel
      // 
      this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.btnCancel.Location = new System.Drawing.Point(197, 384);
      this.btnCancel.Name = "btnCancel";
      this.btnCancel.Size = new System.Drawing.Size(75, 23);
      this.btnCancel.TabIndex = 7;
      this.btnCancel.Text = "Отмена";
      this.btnCancel.UseVisualStyleBackColor = true;
      // 
      // errorProvider
      // 
      this.errorProvider.ContainerControl = this;
      // 
      // AddPoint
      // 
      this.AcceptButton = this.btnOK;
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this.btnCancel;
      this.ClientSize = new System.Drawing.Size(284, 420);
      this.Controls.Add(this.gbx1);
      this.Controls.Add(this.gbx2);
      this.Controls.Add(this.btnCancel);
      this.Controls.Add(this.btnOK);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "AddPoint";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = "Добавить точку учета";
      this.gbx2.ResumeLayout(false);
      this.gbx2.PerformLayout();
      this.gbx1.ResumeLayout(false);
      this.gbx1.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.numI1)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.numI2)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.numU1)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.numU2)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
      this.ResumeLayout(false);

    }
  }
}
