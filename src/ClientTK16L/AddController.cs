/*
 * A modal dialog that fills in one ControllerParams: the static ShowAddController creates a fresh
 * object, Init copies it into the controls, and IsCorrect checks that the IP box is not empty and
 * then writes every control back into that same object. The answer timeout is shown in seconds and
 * stored in milliseconds. Cancel closes the dialog through the button's own DialogResult, while OK
 * goes through btnOK_Click and closes only after a successful check.
 */
namespace ClientTK16L
{
  using System;
  using System.ComponentModel;
  using System.Windows.Forms;

  public class AddController : Form
  {
    private readonly ControllerParams _controllerParams;
    private IContainer components;
    private Button btnOK;
    private Button btnCancel;
    private GroupBox groupBox2;
    private TextBox tbxComment;
    private Label label7;
    private Label label6;
    private TextBox tbxHeader;
    private GroupBox gbxParams;
    private NumericUpDown numPortRemoteAdmin;
    private Label label5;
    private NumericUpDown numTimeout;
    private Label label4;
    private NumericUpDown numPortTK16L;
    private Label label2;
    private Label label1;
    private TextBox tbxIPAddress;
    private ErrorProvider errorProvider;

    public AddController(ControllerParams controllerParams)
    {
      _controllerParams = controllerParams;
      InitializeComponent();
      Init();
    }

    public static bool ShowAddController(out ControllerParams controllerParams)
    {
      controllerParams = new ControllerParams();
      var form = new AddController(controllerParams);
      if (form.ShowDialog() != DialogResult.OK)
      {
        return false;
      }
      controllerParams = form._controllerParams;
      return true;
    }

    private void tbxIPAddress_Validated(object sender, EventArgs e)
    {
      // Runs the same check when focus leaves the IP box, so the error icon appears early, and a
      // valid field already writes all values into the params.
      IsCorrect();
    }

    private void btnOK_Click(object sender, EventArgs e)
    {
      // Leaving DialogResult unset on failed input keeps the modal dialog open; since btnOK is the
      // AcceptButton, Enter takes this path too.
      if (IsCorrect())
      {
        DialogResult = DialogResult.OK;
      }
    }

    private void Init()
    {
      tbxIPAddress.Text = _controllerParams.IPAddress;
      numPortTK16L.Value = _controllerParams.PortTK16L;
      numPortRemoteAdmin.Value = _controllerParams.PortRemoteAdmin;
      // Milliseconds become seconds, e.g. 5000 gives 5; NumericUpDown throws when Value is set
      // outside its range, so the stored timeout must lie within 0 to 600000 ms and the ports
      // within 0 to 65535.
      numTimeout.Value = (decimal) _controllerParams.AnswerTimeout/1000;
      tbxHeader.Text = _controllerParams.Header;
      tbxComment.Text = _controllerParams.Comment;
    }

    /// <summary>
    /// Returns false and leaves the params untouched when the IP text is empty; otherwise it
    /// commits every field and returns true.
    /// </summary>
    private bool IsCorrect()
    {
      string message = string.Empty;
      if (tbxIPAddress.Text == string.Empty)
      {
        message = "Введите IP адрес";
      }
      // Passing the empty message clears any earlier error icon on the IP box.
      errorProvider.SetError(tbxIPAddress, message);
      if (message != string.Empty)
      {
        return false;
      }
      _controllerParams.IPAddress = tbxIPAddress.Text;
      _controllerParams.PortTK16L = (int) numPortTK16L.Value;
      _controllerParams.PortRemoteAdmin = (int) numPortRemoteAdmin.Value;
      // Seconds back to milliseconds, e.g. 30 in the box stores 30000; the int cast drops any
      // fractional part first.
      _controllerParams.AnswerTimeout = 1000*(int) numTimeout.Value;
      _controllerParams.Header = tbxHeader.Text;
      _controllerParams.Comment = tbxComment.Text;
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
      this.groupBox2 = new System.Windows.Forms.GroupBox();
      this.tbxComment = new System.Windows.Forms.TextBox();
      this.label7 = new System.Windows.Forms.Label();
      this.label6 = new System.Windows.Forms.Label();
      this.tbxHeader = new System.Windows.Forms.TextBox();
      this.gbxParams = new System.Windows.Forms.GroupBox();
      this.numPortRemoteAdmin = new System.Windows.Forms.NumericUpDown();
      this.label5 = new System.Windows.Forms.Label();
      this.numTimeout = new System.Windows.Forms.NumericUpDown();
      this.label4 = new System.Windows.Forms.Label();
      this.numPortTK16L = new System.Windows.Forms.NumericUpDown();
      this.label2 = new System.Windows.Forms.Label();
      this.label1 = new System.Windows.Forms.Label();
      this.tbxIPAddress = new System.Windows.Forms.TextBox();
      this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
      this.groupBox2.SuspendLayout();
      this.gbxParams.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.numPortRemoteAdmin)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.numTimeout)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.numPortTK16L)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
      this.SuspendLayout();
      // 
      // btnOK
      // 
      this.btnOK.Location = new System.Drawing.Point(132, 262);
      this.btnOK.Name = "btnOK";
      this.btnOK.Size = new System.Drawing.Size(75, 23);
      this.btnOK.TabIndex = 1;
      this.btnOK.Text = "ОК";
      this.btnOK.UseVisualStyleBackColor = true;
      this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
      // 
      // btnCancel
      // 
      this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.btnCancel.Location = new System.Drawing.Point(224, 262);
      this.btnCancel.Name = "btnCancel";
      this.btnCancel.Size = new System.Drawing.Size(75, 23);
      this.btnCancel.TabIndex = 2;
      this.btnCancel.Text = "Отмена";
      this.btnCancel.UseVisualStyleBackColor = true;
      // 
      // groupBox2
      // 
      this.groupBox2.Controls.Add(this.tbxComment);
      this.groupBox2.Controls.Add(this.label7);
      this.groupBox2.Controls.Add(this.label6);
      this.groupBox2.Controls.Add(this.tbxHeader);
      this.groupBox2.Location = new System.Drawing.Point(159, 12);
      this.groupBox2.Name = "groupBox2";
      this.groupBox2.Size = new System.Drawing.Size(158, 238);
      this.groupBox2.TabIndex = 4;
      this.groupBox2.TabStop = false;
      this.groupBox2.Text = "Описание";
      // 
      // tbxComment
      // 
      this.tbxComment.Location = new System.Drawing.Point(21, 101);
      this.tbxComment.Multiline = true;
      this.tbxComment.Name = "tbxComment";
      this.tbxComment.Size = new System.Drawing.Size(118, 72);
      this.tbxComment.TabIndex = 5;
      // 
      // label7
      // 
      this.label7.AutoSize = true;
      this.label7.Location = new System.Drawing.Point(17, 85);
      this.label7.Name = "label7";
      this.label7.Size = new System.Drawing.Size(77, 13);
      this.label7.TabIndex = 4;
      this.label7.Text = "Комментарии";
      // 
      // label6
      // 
      this.label6.AutoSize = true;
      this.label6.Location = new System.Drawing.Point(17, 31);
      this.label6.Name = "label6";
      this.label6.Size = new System.Drawing.Size(61, 13);
      this.label6.TabIndex = 3;
      this.label6.Text = "Заголовок";
      // 
      // tbxHeader
      // 
      this.tbxHeader.Location = new System.Drawing.Point(20, 46);
      this.tbxHeader.Name = "tbxHeader";
      this.tbxHeader.Size = new System.Drawing.Size(119, 20);
      this.tbxHeader.TabIndex = 4;
      // 
      // gbxParams
      // 
      this.gbxParams.Controls.Add(this.numPortRemoteAdmin);
      this.gbxParams.Controls.Add(this.label5);
      this.gbxParams.Controls.Add(this.numTimeout);
      this.gbxParams.Controls.Add(this.label4);
      this.gbxParams.Controls.Add(this.numPortTK16L);
      this.gbxParams.Controls.Add(this.label2);
      this.gbxParams.Controls.Add(this.label1);
      this.gbxParams.Controls.Add(this.tbxIPAddress);
      this.gbxParams.Location = new System.Drawing.Point(12, 12);
      this.gbxParams.Name = "gbxParams";
      this.gbxParams.Size = new System.Drawing.Size(141, 238);
      this.gbxParams.TabIndex = 3;
      this.gbxParams.TabStop = false;
      this.gbxParams.Text = "Параметры контроллера";
      // 
      // numPortRemoteAdmin
      // 
      this.numPortRemoteAdmin.Location = new System.Drawing.Point(20, 152);
      this.numPortRemoteAdmin.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
      this.numPortRemoteAdmin.Name = "numPortRemoteAdmin";
      this.numPortRemoteAdmin.Size = new System.Drawing.Size(98, 20);
      this.numPortRemoteAdmin.TabIndex = 2;
      // 
      // label5
      // 
      this.label5.AutoSize = true;
      this.label5.Location = new System.Drawing.Point(17, 136);
      this.label5.Name = "label5";
      this.label5.Size = new System.Drawing.Size(101, 13);
      this.label5.TabIndex = 9;
      this.label5.Text = "Порт RemoteAdmin";
      // 
      // numTimeout
      // 
      this.numTimeout.Location = new System.Drawing.Point(19, 201);
      this.numTimeout.Maximum = new decimal(new int[] {
            600,
            0,
            0,
            0});
      this.numTimeout.Name = "numTimeout";
      this.numTimeout.Size = new System.Drawing.Size(99, 20);
      this.numTimeout.TabIndex = 3;
      // 
      // label4
      // 
      this.label4.AutoSize = true;
      this.label4.Location = new System.Drawing.Point(17, 185);
      this.label4.Name = "label4";
      this.label4.Size = new System.Drawing.Size(99, 13);
      this.label4.TabIndex = 7;
      this.label4.Text = "Таймаут ответа, с";
      // 
      // numPortTK16L
      // 
      this.numPortTK16L.Location = new System.Drawing.Point(20, 101);
      this.numPortTK16L.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
      this.numPortTK16L.Name = "numPortTK16L";
      this.numPortTK16L.Size = new System.Drawing.Size(98, 20);
      this.numPortTK16L.TabIndex = 1;
      // 
      // label2
      // 
      this.label2.AutoSize = true;
      this.label2.Location = new System.Drawing.Point(17, 85);
      this.label2.Name = "label2";
      this.label2.Size = new System.Drawing.Size(67, 13);
      this.label2.TabIndex = 3;
      this.label2.Text = "Порт TK16L";
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.Location = new System.Drawing.Point(17, 34);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(50, 13);
      this.label1.TabIndex = 1;
      this.label1.Text = "IP адрес";
      // 
      // tbxIPAddress
      // 
      this.tbxIPAddress.Location = new System.Drawing.Point(20, 50);
      this.tbxIPAddress.Name = "tbxIPAddress";
      this.tbxIPAddress.Size = new System.Drawing.Size(98, 20);
      this.tbxIPAddress.TabIndex = 0;
      this.tbxIPAddress.Validated += new System.EventHandler(this.tbxIPAddress_Validated);
      // 
      // errorProvider
      // 
      this.errorProvider.ContainerControl = this;
      // 
      // AddController
      // 
      this.AcceptButton = this.btnOK;
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this.btnCancel;
      this.ClientSize = new System.Drawing.Size(329, 298);
      this.Controls.Add(this.groupBox2);
      this.Controls.Add(this.gbxParams);
      this.Controls.Add(this.btnCancel);
      this.Controls.Add(this.btnOK);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "AddController";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = "Добавить контроллер TK16L";
      this.groupBox2.ResumeLayout(false);
      this.groupBox2.PerformLayout();
      this.gbxParams.ResumeLayout(false);
      this.gbxParams.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.numPortRemoteAdmin)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.numTimeout)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.numPortTK16L)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
      this.ResumeLayout(false);

    }
  }
}
