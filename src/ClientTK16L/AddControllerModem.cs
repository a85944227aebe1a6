namespace ClientTK16L
{
  using System;
  using System.ComponentModel;
  using System.Windows.Forms;

  public class AddControllerModem : Form
  {
    private IContainer components;
    private Button btnOK;
    private Button btnCancel;
    private GroupBox gbx1;
    private NumericUpDown numNumberTK;
    private Label label1;
    private TextBox tbxPathToTK;
    private Label label2;
    private NumericUpDown numTimeout;
    private Label label3;
    private GroupBox gbx2;
    private TextBox tbxHeader;
    private Label label4;
    private TextBox tbxComment;
    private Label label5;
    private ErrorProvider errorProvider;

    private readonly ControllerModemParams _controllerParams;

    public AddControllerModem(ControllerModemParams controllerParams)
    {
      _controllerParams = controllerParams;
      InitializeComponent();
      Init();
    }

    /// <summary>
    /// On cancel it returns false.
    /// </summary>
    public static bool ShowAddController(out ControllerModemParams controllerParams)
    {
      // IsCorrect fills this object in place; on cancel the caller gets it with its defaults
      // untouched.
      controllerParams = new ControllerModemParams();
      using (var form = new AddControllerModem(controllerParams))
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
      numNumberTK.Value = _controllerParams.NumberTK;
      string[] path = new string[_controllerParams.PathToTK.Length];
      for (int i = 0; i < path.Length; i++)
      {
        // Route bytes are shown as decimals joined by spaces, e.g. {3, 17} becomes "3 17", which
        // IsCorrect parses back.
        path[i] = _controllerParams.PathToTK[i].ToString();
      }
      tbxPathToTK.Text = string.Join(" ", path);
      // AnswerTimeout is in milliseconds and shown in seconds.
      numTimeout.Value = (decimal) _controllerParams.AnswerTimeout/1000;
      tbxHeader.Text = _controllerParams.Header;
      tbxComment.Text = _controllerParams.Comment;
    }

    /// <summary>
    /// The route is a list of repeater numbers 0..255 separated by spaces or commas; it may be
    /// empty when the controller is reached directly.
    /// </summary>
    private bool IsCorrect()
    {
      string message = string.Empty;
      // Empty entries are dropped, so "3,,17" gives two hops and blank text gives an empty route.
      string[] parts = tbxPathToTK.Text.Split(new[] {' ', ',', ';'}, StringSplitOptions.RemoveEmptyEntries);
      byte[] path = new byte[parts.Length];
      for (int i = 0; i < parts.Length; i++)
      {
        // TryParse rejects negatives and values over 255; the first bad entry ends the check.
        if (!byte.TryParse(parts[i], out path[i]))
        {
          message = "Маршрут - номера ретрансляторов от 0 до 255 через пробел";
          break;
        }
      }
      // An empty message clears a mark left by an earlier attempt.
      errorProvider.SetError(tbxPathToTK, message);
      if (message != string.Empty)
      {
        return false;
      }
      // Fields are written only after the route passes, so a rejected attempt changes nothing.
      _controllerParams.NumberTK = (byte) numNumberTK.Value;
      _controllerParams.PathToTK = path;
      // Seconds back to milliseconds: 5 s becomes 5000.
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
      this.numNumberTK = new System.Windows.Forms.NumericUpDown();
      this.label1 = new System.Windows.Forms.Label();
      this.tbxPathToTK = new System.Windows.Forms.TextBox();
      this.label2 = new System.Windows.Forms.Label();
      this.numTimeout = new System.Windows.Forms.NumericUpDown();
      this.label3 = new System.Windows.Forms.Label();
      this.gbx1 = new System.Windows.Forms.GroupBox();
      this.tbxHeader = new System.Windows.Forms.TextBox();
      this.label4 = new System.Windows.Forms.Label();
      this.tbxComment = new System.Windows.Forms.TextBox();
      this.label5 = new System.Windows.Forms.Label();
      this.gbx2 = new System.Windows.Forms.GroupBox();
      this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
      this.gbx2.SuspendLayout();
      this.gbx1.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.numNumberTK)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.numTimeout)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
      this.SuspendLayout();
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.Location = new System.Drawing.Point(17, 24);
      this.label1.Name = "label1";
      this.label1.Text = "Номер в радиосети";
      // 
      // numNumberTK
      // 
      this.numNumberTK.Maximum = new decimal(new int[] {255, 0, 0, 0});
      this.numNumberTK.Location = new System.Drawing.Point(20, 40);
      this.numNumberTK.Name = "numNumberTK";
      this.numNumberTK.Size = new System.Drawing.Size(220, 20);
      this.numNumberTK.TabIndex = 0;
      // 
      // label2
      // 
      this.label2.AutoSize = true;
      this.label2.Location = new System.Drawing.Point(17, 68);
      this.label2.Name = "label2";
      this.label2.Text = "Маршрут (ретрансляторы через пробел)";
      // 
      // tbxPathToTK
      // 
      this.tbxPathToTK.Location = new System.Drawing.Point(20, 84);
      this.tbxPathToTK.Name = "tbxPathToTK";
      this.tbxPathToTK.Size = new System.Drawing.Size(220, 20);
      this.tbxPathToTK.TabIndex = 1;
      // 
      // label3
      // 
      this.label3.AutoSize = true;
      this.label3.Location = new System.Drawing.Point(17, 112);
      this.label3.Name = "label3";
      this.label3.Text = "Таймаут ответа, с";
      // 
      // numTimeout
      // 
      this.numTimeout.Maximum = new decimal(new int[] {600, 0, 0, 0});
      this.numTimeout.Location = new System.Drawing.Point(20, 128);
      this.numTimeout.Name = "numTimeout";
      this.numTimeout.Size = new System.Drawing.Size(220, 20);
      this.numTimeout.TabIndex = 2;
      // 
      // gbx1
      // 
      this.gbx1.Controls.Add(this.label1);
      this.gbx1.Controls.Add(this.numNumberTK);
      this.gbx1.Controls.Add(this.label2);
      this.gbx1.Controls.Add(this.tbxPathToTK);
      this.gbx1.Controls.Add(this.label3);
      this.gbx1.Controls.Add(this.numTimeout);
      this.gbx1.Location = new System.Drawing.Point(12, 12);
      this.gbx1.Name = "gbx1";
      this.gbx1.Size = new System.Drawing.Size(260, 162);
      this.gbx1.TabStop = false;
      this.gbx1.Text = "Параметры контроллера";
      // 
      // label4
      // 
      this.label4.AutoSize = true;
      this.label4.Location = new System.Drawing.Point(17, 24);
      this.label4.Name = "label4";
      this.label4.Text = "Заголовок";
      // 
      // tbxHeader
      // 
      this.tbxHeader.Location = new System.Drawing.Point(20, 40);
      this.tbxHeader.Name = "tbxHeader";
      this.tbxHeader.Size = new System.Drawing.Size(220, 20);
      this.tbxHeader.TabIndex = 3;
      // 
      // label5
      // 
      this.label5.AutoSize = true;
      this.label5.Location = new System.Drawing.Point(17, 68);
      this.label5.Name = "label5";
      this.label5.Text = "Комментарии";
      // 
      // tbxComment
      // 
      this.tbxComment.Multiline = true;
      this.tbxComment.Location = new System.Drawing.Point(20, 84);
      this.tbxComment.Name = "tbxComment";
      this.tbxComment.Size = new System.Drawing.Size(220, 48);
      this.tbxComment.TabIndex = 4;
      // 
      // gbx2
      // 
      this.gbx2.Controls.Add(this.label4);
      this.gbx2.Controls.Add(this.tbxHeader);
      this.gbx2.Controls.Add(this.label5);
      this.gbx2.Controls.Add(this.tbxComment);
      this.gbx2.Location = new System.Drawing.Point(12, 182);
      this.gbx2.Name = "gbx2";
      this.gbx2.Size = new System.Drawing.Size(260, 146);
      this.gbx2.TabStop = false;
      this.gbx2.Text = "Описание";
      // 
      // btnOK
      // 
      this.btnOK.Location = new System.Drawing.Point(110, 340);
      this.btnOK.Name = "btnOK";
      this.btnOK.Size = new System.Drawing.Size(75, 23);
      this.btnOK.TabIndex = 5;
      this.btnOK.Text = "ОК";
      this.btnOK.UseVisualStyleBackColor = true;
      this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
      // 
      // btnCancel
      // 
      this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.btnCancel.Location = new System.Drawing.Point(197, 340);
      this.btnCancel.Name = "btnCancel";
      this.btnCancel.Size = new System.Drawing.Size(75, 23);
      this.btnCancel.TabIndex = 6;
      this.btnCancel.Text = "Отмена";
      this.btnCancel.UseVisualStyleBackColor = true;
      // 
      // errorProvider
      // 
      this.errorProvider.ContainerControl = this;
      // 
      // AddControllerModem
      // 
      this.AcceptButton = this.btnOK;
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this.btnCancel;
      this.ClientSize = new System.Drawing.Size(284, 376);
      this.Controls.Add(this.gbx1);
      this.Controls.Add(this.gbx2);
      this.Controls.Add(this.btnCancel);
      this.Controls.Add(this.btnOK);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "AddControllerModem";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = "Добавить контроллер TK16L (радиомодем)";
      this.gbx2.ResumeLayout(false);
      this.gbx2.PerformLayout();
      this.gbx1.ResumeLayout(false);
      this.gbx1.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.numNumberTK)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.numTimeout)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
      this.ResumeLayout(false);

    }
  }
}
