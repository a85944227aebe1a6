namespace ClientTK16L
{
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Windows.Forms;

  /// <summary>
  /// Поиск узла дерева по тексту. Окно привязано к своему дереву: Ctrl+F в дереве открывает
  /// его, F3 ищет следующий узел. Поиск идет от выбранного узла вниз по дереву, по кругу.
  /// </summary>
  public class SearchForm : Form
  {
    private readonly TreeView _treeView;
    private IContainer components;
    private Label label1;
    private TextBox tbxText;
    private CheckBox chbxMatchCase;
    private Button btnFindNext;
    private Button btnClose;
    private ErrorProvider errorProvider;

    public SearchForm(TreeView treeView)
    {
      _treeView = treeView;
      InitializeComponent();
      _treeView.KeyDown += TreeView_KeyDown;
    }

    private void TreeView_KeyDown(object sender, KeyEventArgs e)
    {
      if (e.Control && e.KeyCode == Keys.F)
      {
        e.Handled = true;
        if (!Visible)
        {
          Show(_treeView.FindForm());
        }
        Activate();
        tbxText.Focus();
        tbxText.SelectAll();
      }
      else if (e.KeyCode == Keys.F3)
      {
        e.Handled = true;
        FindNext();
      }
    }

    /// <summary>
    /// Selects the next node, after the selected one and wrapping round, whose text holds the
    /// search text. Returns false, and tells the user, when there is no text or no such node.
    /// </summary>
    public bool FindNext()
    {
      string text = tbxText.Text;
      errorProvider.SetError(tbxText, text == string.Empty ? "Введите текст для поиска" : string.Empty);
      if (text == string.Empty)
      {
        return false;
      }

      var nodes = new List<TreeNode>();
      AddNodes(_treeView.Nodes, nodes);
      int start = nodes.IndexOf(_treeView.SelectedNode);
      StringComparison comparison = chbxMatchCase.Checked ? StringComparison.CurrentCulture : StringComparison.CurrentCultureIgnoreCase;
      for (int i = 1; i <= nodes.Count; i++)
      {
        TreeNode node = nodes[(start + i)%nodes.Count];
        if (node.Text.IndexOf(text, comparison) >= 0)
        {
          _treeView.SelectedNode = node;
          node.EnsureVisible();
          return true;
        }
      }
      MessageBox.Show(this, string.Format(@"Текст ""{0}"" не найден", text), "Поиск", MessageBoxButtons.OK,
                      MessageBoxIcon.Information);
      return false;
    }

    private static void AddNodes(TreeNodeCollection source, List<TreeNode> nodes)
    {
      foreach (TreeNode node in source)
      {
        nodes.Add(node);
        AddNodes(node.Nodes, nodes);
      }
    }

    private void btnFindNext_Click(object sender, EventArgs e)
    {
      FindNext();
    }

    private void btnClose_Click(object sender, EventArgs e)
    {
      Hide();
    }

    /// <summary>
    /// The window belongs to its tree for the program's lifetime, so closing only hides it.
    /// </summary>
    private void SearchForm_FormClosing(object sender, FormClosingEventArgs e)
    {
      if (e.CloseReason == CloseReason.UserClosing)
      {
        e.Cancel = true;
        Hide();
      }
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
      this.label1 = new System.Windows.Forms.Label();
      this.tbxText = new System.Windows.Forms.TextBox();
      this.chbxMatchCase = new System.Windows.Forms.CheckBox();
      this.btnFindNext = new System.Windows.Forms.Button();
      this.btnClose = new System.Windows.Forms.Button();
      this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
      ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
      this.SuspendLayout();
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.Location = new System.Drawing.Point(12, 15);
      this.label1.Name = "label1";
      this.label1.Text = "Найти";
      // 
      // tbxText
      // 
      this.tbxText.Location = new System.Drawing.Point(60, 12);
      this.tbxText.Name = "tbxText";
      this.tbxText.Size = new System.Drawing.Size(200, 20);
      this.tbxText.TabIndex = 0;
      // 
      // chbxMatchCase
      // 
      this.chbxMatchCase.AutoSize = true;
      this.chbxMatchCase.Location = new System.Drawing.Point(60, 40);
      this.chbxMatchCase.Name = "chbxMatchCase";
      this.chbxMatchCase.TabIndex = 1;
      this.chbxMatchCase.Text = "С учетом регистра";
      this.chbxMatchCase.UseVisualStyleBackColor = true;
      // 
      // btnFindNext
      // 
      this.btnFindNext.Location = new System.Drawing.Point(280, 10);
      this.btnFindNext.Name = "btnFindNext";
      this.btnFindNext.Size = new System.Drawing.Size(90, 23);
      this.btnFindNext.TabIndex = 2;
      this.btnFindNext.Text = "Найти далее";
      this.btnFindNext.UseVisualStyleBackColor = true;
      this.btnFindNext.Click += new System.EventHandler(this.btnFindNext_Click);
      // 
      // btnClose
      // 
      this.btnClose.Location = new System.Drawing.Point(280, 39);
      this.btnClose.Name = "btnClose";
      this.btnClose.Size = new System.Drawing.Size(90, 23);
      this.btnClose.TabIndex = 3;
      this.btnClose.Text = "Закрыть";
      this.btnClose.UseVisualStyleBackColor = true;
      this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
      // 
      // errorProvider
      // 
      this.errorProvider.ContainerControl = this;
      // 
      // SearchForm
      // 
      this.AcceptButton = this.btnFindNext;
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this.btnClose;
      this.ClientSize = new System.Drawing.Size(384, 74);
      this.Controls.Add(this.btnClose);
      this.Controls.Add(this.btnFindNext);
      this.Controls.Add(this.chbxMatchCase);
      this.Controls.Add(this.tbxText);
      this.Controls.Add(this.label1);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
      this.Name = "SearchForm";
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = "Поиск";
      this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SearchForm_FormClosing);
      ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();

    }
  }
}
