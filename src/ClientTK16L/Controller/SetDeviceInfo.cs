namespace ClientTK16L.Controller
{
  using System;
  using System.ComponentModel;
  using System.Windows.Forms;

  public class SetDeviceInfo : Form
  {
    private IContainer components;
    private Button btnOK;
    private Button btnCancel;
    private GroupBox gbx1;
    private TextBox tbxSerialNumber;
    private Label label1;
    private TextBox tbxHeader;
    private Label label2;
    private TextBox tbxComment;
    private Label label3;
    private ErrorProvider errorProvider;

    private readonly bool _factory;

    public SetDeviceInfo(string serialNumber, string header, string comment, bool factory)
    {
      _factory = factory;
      InitializeComponent();
      tbxSerialNumber.Text = serialNumber;
      // Outside factory mode the serial number is shown but not changed.
      tbxSerialNumber.ReadOnly = !factory;
      tbxHeader.Text = header;
      tbxComment.Text = comment;
    }

    /// <summary>
    /// On cancel it returns false and leaves the values as they were.
    /// </summary>
    public static bool ShowSetParams(ref string serialNumber, ref string header, ref string comment, bool factory)
    {
      // On OK, the fields are read before the using block disposes the form.
      using (var form = new SetDeviceInfo(serialNumber, header, comment, factory))
      {
        if (form.ShowDialog() != DialogResult.OK)
        {
          return false;
        }
        // The serial number is trimmed the same way as in IsCorrect. Header and comment are
        // returned exactly as typed.
        serialNumber = form.tbxSerialNumber.Text.Trim();
        header = form.tbxHeader.Text;
        comment = form.tbxComment.Text;
      }
      return true;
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

    /// <summary>
    /// In factory mode the serial number is written to the controller, so it must not be empty.
    /// </summary>
    private bool IsCorrect()
    {
      string message = string.Empty;
      // Outside factory mode the field is read-only and not checked, so an empty serial number is
      // returned as is.
      if (_factory && tbxSerialNumber.Text.Trim() == string.Empty)
      {
        message = "Введите серийный номер";
      }
      // An empty message clears the mark left by an earlier failed attempt.
      errorProvider.SetError(tbxSerialNumber, message);
      return message == string.Empty;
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
      this.tbxSerialNumber = new System.Windows.Forms.TextBox();
      this.label1 = new System.Windows.Forms.Label();
      this.tbxHeader = new System.Windows.Forms.TextBox();
      this.label2 = new System.Windows.Forms.Label();
      this.tbxComment = new System.Windows.Forms.TextBox();
      this.label3 = new System.Windows.Forms.Label();
      this.gbx1 = new System.Windows.Forms.GroupBox();
      this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
      this.gbx1.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
      this.SuspendLayout();
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.Location = new System.Drawing.Point(17, 24);
      this.label1.Name = "label1";
      this.label1.Text = "Серийный номер";
      // 
      // tbxSerialNumber
      // 
      this.tbxSerialNumber.Location = new System.Drawing.Point(20, 40);
      this.tbxSerialNumber.Name = "tbxSerialNumber";
      this.tbxSerialNumber.Size = new System.Drawing.Size(220, 20);
      this.tbxSerialNumber.TabIndex = 0;
      // 
      // label2
      // 
      this.label2.AutoSize = true;
      this.label2.Location = new System.Drawing.Point(17, 68);
      this.label2.Name = "label2";
      this.label2.Text = "Заголовок";
      // 
      // tbxHeader
      // 
      this.tbxHeader.Location = new System.Drawing.Point(20, 84);
      this.tbxHeader.Name = "tbxHeader";
      this.tbxHeader.Size = new System.Drawing.Size(220, 20);
      this.tbxHeader.TabIndex = 1;
      // 
      // label3
      // 
      this.label3.AutoSize = true;
      this.label3.Location = new System.Drawing.Point(17, 112);
      this.label3.Name = "label3";
      this.label3.Text = "Комментарии";
      // 
      // tbxComment
      // 
      this.tbxComment.Multiline = true;
      this.tbxComment.Location = new System.Drawing.Point(20, 128);
      this.tbxComment.Name = "tbxComment";
      this.tbxComment.Size = new System.Drawing.Size(220, 48);
      this.tbxComment.TabIndex = 2;
      // 
      // gbx1
      // 
      this.gbx1.Controls.Add(this.label1);
      this.gbx1.Controls.Add(this.tbxSerialNumber);
      this.gbx1.Controls.Add(this.label2);
      this.gbx1.Controls.Add(this.tbxHeader);
      this.gbx1.Controls.Add(this.label3);
      this.gbx1.Controls.Add(this.tbxComment);
      this.gbx1.Location = new System.Drawing.Point(12, 12);
      this.gbx1.Name = "gbx1";
      this.gbx1.Size = new System.Drawing.Size(260, 190);
      this.gbx1.TabStop = false;
      this.gbx1.Text = "Устройство";
      // 
      // btnOK
      // 
      this.btnOK.Location = new System.Drawing.Point(110, 214);
      this.btnOK.Name = "btnOK";
      this.btnOK.Size = new System.Drawing.Size(75, 23);
      this.btnOK.TabIndex = 3;
      this.btnOK.Text = "ОК";
      this.btnOK.UseVisualStyleBackColor = true;
      this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
      // 
      // btnCancel
      // 
      this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.btnCancel.Location = new System.Drawing.Point(197, 214);
      this.btnCancel.Name = "btnCancel";
      this.btnCancel.Size = new System.Drawing.Size(75, 23);
      this.btnCancel.TabIndex = 4;
      this.btnCancel.Text = "Отмена";
      this.btnCancel.UseVisualStyleBackColor = true;
      // 
      // errorProvider
      // 
      this.errorProvider.ContainerControl = this;
      // 
      // SetDeviceInfo
      // 
      this.AcceptButton = this.btnOK;
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this.btnCancel;
      this.ClientSize = new System.Drawing.Size(284, 250);
      this.Controls.Add(this.gbx1);
      this.Controls.Add(this.btnCancel);
      this.Controls.Add(this.btnOK);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "SetDeviceInfo";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = "Информация об устройстве";
      this.gbx1.ResumeLayout(false);
      this.gbx1.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
      this.ResumeLayout(false);

    }
  }
}
