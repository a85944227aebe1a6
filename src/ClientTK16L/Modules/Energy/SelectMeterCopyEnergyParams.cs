namespace Quarerio.AsuTp.ClientTK16L
{
  using System;
  using System.ComponentModel;
  using System.Windows.Forms;
  using System.Collections.Generic;
  using global::ClientTK16L;
  using global::ClientTK16L.Modules.Energy;

  public class SelectMeterCopyEnergyParams : Form
  {
    private IContainer components;
    private Button btnOK;
    private Button btnCancel;
    private GroupBox gbx1;
    private CheckedListBox clbMeters;
    private Label label1;
    private CheckBox chbxAll;
    private ErrorProvider errorProvider;

    private readonly List<Item> _meterItems = new List<Item>();
    private readonly Item _meterItem;

    /// <summary>
    /// meterItems are the meters of the module; the one being edited, meterItem, is the source
    /// and is not listed.
    /// </summary>
    public SelectMeterCopyEnergyParams(List<Item> meterItems, Item meterItem)
    {
      _meterItem = meterItem;
      InitializeComponent();
      foreach (Item item in meterItems)
      {
        // The reference comparison drops the source. The type test keeps the MeterEnergyParams
        // casts in IsCorrect valid for every listed item.
        if (item != meterItem && item.ItemParams is MeterEnergyParams)
        {
          // _meterItems and clbMeters.Items grow in step, so an index from CheckedIndices picks
          // the matching entry in _meterItems.
          _meterItems.Add(item);
          clbMeters.Items.Add(item.Name);
        }
      }
      // SetItemChecked does not touch chbxAll, so unchecking one meter afterwards leaves chbxAll
      // checked.
      chbxAll.CheckedChanged += delegate
        {
          for (int i = 0; i < clbMeters.Items.Count; i++)
          {
            clbMeters.SetItemChecked(i, chbxAll.Checked);
          }
        };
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
    /// At least one meter must be checked. The poll settings (group "Параметры опроса") of the
    /// source meter are then copied to each checked one.
    /// </summary>
    private bool IsCorrect()
    {
      string message = string.Empty;
      if (clbMeters.CheckedIndices.Count == 0)
      {
        message = "Отметьте счетчики";
      }
      // An empty message clears any error shown by an earlier attempt.
      errorProvider.SetError(clbMeters, message);
      if (message != string.Empty)
      {
        return false;
      }
      // The source is cast without a type check, because the constructor tests only the listed
      // items.
      var source = (MeterEnergyParams) _meterItem.ItemParams;
      foreach (int index in clbMeters.CheckedIndices)
      {
        var target = (MeterEnergyParams) _meterItems[index].ItemParams;
        target.DelayReadLastHalfHour = source.DelayReadLastHalfHour;
        target.DataLivePeriodCommon = source.DataLivePeriodCommon;
        target.ReadDataPeriodMin = source.ReadDataPeriodMin;
        target.ReadDrumsPeriodMin = source.ReadDrumsPeriodMin;
        target.ReadEventsPeriodMin = source.ReadEventsPeriodMin;
        target.ReadDataTryCount = source.ReadDataTryCount;
        Common.SetChangeParams(true, target, ItemType.Energy);
      }
      // Reached only when at least one meter was updated.
      Config.SaveEnabled = true;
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
      this.clbMeters = new System.Windows.Forms.CheckedListBox();
      this.label1 = new System.Windows.Forms.Label();
      this.chbxAll = new System.Windows.Forms.CheckBox();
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
      this.label1.Text = "Отметьте счетчики";
      // 
      // clbMeters
      // 
      this.clbMeters.CheckOnClick = true;
      this.clbMeters.Location = new System.Drawing.Point(20, 40);
      this.clbMeters.Name = "clbMeters";
      this.clbMeters.Size = new System.Drawing.Size(220, 150);
      this.clbMeters.TabIndex = 0;
      // 
      // chbxAll
      // 
      this.chbxAll.AutoSize = true;
      this.chbxAll.Text = "Выбрать все";
      this.chbxAll.UseVisualStyleBackColor = true;
      this.chbxAll.Location = new System.Drawing.Point(20, 198);
      this.chbxAll.Name = "chbxAll";
      this.chbxAll.TabIndex = 1;
      // 
      // gbx1
      // 
      this.gbx1.Controls.Add(this.label1);
      this.gbx1.Controls.Add(this.clbMeters);
      this.gbx1.Controls.Add(this.chbxAll);
      this.gbx1.Location = new System.Drawing.Point(12, 12);
      this.gbx1.Name = "gbx1";
      this.gbx1.Size = new System.Drawing.Size(260, 230);
      this.gbx1.TabStop = false;
      this.gbx1.Text = "Счетчики точки учета";
      // 
      // btnOK
      // 
      this.btnOK.Location = new System.Drawing.Point(110, 254);
      this.btnOK.Name = "btnOK";
      this.btnOK.Size = new System.Drawing.Size(75, 23);
      this.btnOK.TabIndex = 2;
      this.btnOK.Text = "ОК";
      this.btnOK.UseVisualStyleBackColor = true;
      this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
      // 
      // btnCancel
      // 
      this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.btnCancel.Location = new System.Drawing.Point(197, 254);
      this.btnCancel.Name = "btnCancel";
      this.btnCancel.Size = new System.Drawing.Size(75, 23);
      this.btnCancel.TabIndex = 3;
      this.btnCancel.Text = "Отмена";
      this.btnCancel.UseVisualStyleBackColor = true;
      // 
      // errorProvider
      // 
      this.errorProvider.ContainerControl = this;
      // 
      // SelectMeterCopyEnergyParams
      // 
      this.AcceptButton = this.btnOK;
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this.btnCancel;
      this.ClientSize = new System.Drawing.Size(284, 290);
      this.Controls.Add(this.gbx1);
      this.Controls.Add(this.btnCancel);
      this.Controls.Add(this.btnOK);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "SelectMeterCopyEnergyParams";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = "Применить параметры опроса к счетчикам";
      this.gbx1.ResumeLayout(false);
      this.gbx1.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
      this.ResumeLayout(false);

    }
  }
}
