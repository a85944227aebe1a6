namespace ClientTK16L
{
  partial class Main
  {
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose( bool disposing )
    {
      if ( disposing && (components != null) )
      {
        components.Dispose();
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
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Main));
      this.menuStrip = new System.Windows.Forms.MenuStrip();
      this.конфигурацияToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.menuOpen = new System.Windows.Forms.ToolStripMenuItem();
      this.menuSave = new System.Windows.Forms.ToolStripMenuItem();
      this.menuSaveAs = new System.Windows.Forms.ToolStripMenuItem();
      this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
      this.menuClose = new System.Windows.Forms.ToolStripMenuItem();
      this.изменитьToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.menuSearchControllers = new System.Windows.Forms.ToolStripMenuItem();
      this.menuAddController = new System.Windows.Forms.ToolStripMenuItem();
      this.menuDeleteController = new System.Windows.Forms.ToolStripMenuItem();
      this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
      this.menuAddNode = new System.Windows.Forms.ToolStripMenuItem();
      this.menuDeleteNode = new System.Windows.Forms.ToolStripMenuItem();
      this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
      this.menuAddDevice = new System.Windows.Forms.ToolStripMenuItem();
      this.menuDeleteDevice = new System.Windows.Forms.ToolStripMenuItem();
      this.toolStripSeparator11 = new System.Windows.Forms.ToolStripSeparator();
      this.menuAddModem = new System.Windows.Forms.ToolStripMenuItem();
      this.menuDeleteModem = new System.Windows.Forms.ToolStripMenuItem();
      this.настройкиToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.menuPreference = new System.Windows.Forms.ToolStripMenuItem();
      this.menuHangup = new System.Windows.Forms.ToolStripMenuItem();
      this.помощьToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.menuAboutProgram = new System.Windows.Forms.ToolStripMenuItem();
      this.toolStrip = new System.Windows.Forms.ToolStrip();
      this.toolOpen = new System.Windows.Forms.ToolStripButton();
      this.toolSave = new System.Windows.Forms.ToolStripButton();
      this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
      this.toolSearchControllers = new System.Windows.Forms.ToolStripButton();
      this.toolAddController = new System.Windows.Forms.ToolStripButton();
      this.toolDeleteController = new System.Windows.Forms.ToolStripButton();
      this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
      this.toolAddNode = new System.Windows.Forms.ToolStripButton();
      this.toolDeleteNode = new System.Windows.Forms.ToolStripButton();
      this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
      this.toolAddDevice = new System.Windows.Forms.ToolStripButton();
      this.toolDeleteDevice = new System.Windows.Forms.ToolStripButton();
      this.toolStripSeparator10 = new System.Windows.Forms.ToolStripSeparator();
      this.toolAddModem = new System.Windows.Forms.ToolStripButton();
      this.toolDeleteModem = new System.Windows.Forms.ToolStripButton();
      this.statusStrip = new System.Windows.Forms.StatusStrip();
      this.lbxLog = new System.Windows.Forms.ListBox();
      this.cmLog = new System.Windows.Forms.ContextMenuStrip(this.components);
      this.cmClear = new System.Windows.Forms.ToolStripMenuItem();
      this.toolTip = new System.Windows.Forms.ToolTip(this.components);
      this.imageTool = new System.Windows.Forms.ImageList(this.components);
      this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
      this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
      this.splitter1 = new System.Windows.Forms.Splitter();
      this.pnlInfo = new System.Windows.Forms.Panel();
      this.splitter2 = new System.Windows.Forms.Splitter();
      this.tvItems = new System.Windows.Forms.TreeView();
      this.cmItems = new System.Windows.Forms.ContextMenuStrip(this.components);
      this.cmAddController = new System.Windows.Forms.ToolStripMenuItem();
      this.cmDeleteController = new System.Windows.Forms.ToolStripMenuItem();
      this.toolStripSeparator7 = new System.Windows.Forms.ToolStripSeparator();
      this.cmAddNode = new System.Windows.Forms.ToolStripMenuItem();
      this.cmDeleteNode = new System.Windows.Forms.ToolStripMenuItem();
      this.toolStripSeparator8 = new System.Windows.Forms.ToolStripSeparator();
      this.cmAddDevice = new System.Windows.Forms.ToolStripMenuItem();
      this.cmDeleteDevice = new System.Windows.Forms.ToolStripMenuItem();
      this.toolStripSeparator13 = new System.Windows.Forms.ToolStripSeparator();
      this.cmCopyDeviceTi = new System.Windows.Forms.ToolStripMenuItem();
      this.cmPasteDeviceTi = new System.Windows.Forms.ToolStripMenuItem();
      this.toolStripSeparator12 = new System.Windows.Forms.ToolStripSeparator();
      this.cmAddModem = new System.Windows.Forms.ToolStripMenuItem();
      this.cmDeleteModem = new System.Windows.Forms.ToolStripMenuItem();
      this.toolStripSeparator9 = new System.Windows.Forms.ToolStripSeparator();
      this.cmExpand = new System.Windows.Forms.ToolStripMenuItem();
      this.cmCollapse = new System.Windows.Forms.ToolStripMenuItem();
      this.imageTree = new System.Windows.Forms.ImageList(this.components);
      this.menuStrip.SuspendLayout();
      this.toolStrip.SuspendLayout();
      this.cmLog.SuspendLayout();
      this.cmItems.SuspendLayout();
      this.SuspendLayout();
      // 
      // menuStrip
      // 
      this.menuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.конфигурацияToolStripMenuItem,
            this.изменитьToolStripMenuItem,
            this.настройкиToolStripMenuItem,
            this.помощьToolStripMenuItem});
      this.menuStrip.Location = new System.Drawing.Point(0, 0);
      this.menuStrip.Name = "menuStrip";
      this.menuStrip.Size = new System.Drawing.Size(934, 24);
      this.menuStrip.TabIndex = 0;
      this.menuStrip.Text = "menuStrip1";
      // 
      // конфигурацияToolStripMenuItem
      // 
      this.конфигурацияToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuOpen,
            this.menuSave,
            this.menuSaveAs,
            this.toolStripSeparator2,
            this.menuClose});
      this.конфигурацияToolStripMenuItem.Name = "конфигурацияToolStripMenuItem";
      this.конфигурацияToolStripMenuItem.Size = new System.Drawing.Size(100, 20);
      this.конфигурацияToolStripMenuItem.Text = "Конфигурация";
      // 
      // menuOpen
      // 
      this.menuOpen.Name = "menuOpen";
      this.menuOpen.Size = new System.Drawing.Size(230, 22);
      this.menuOpen.Text = "Открыть";
      this.menuOpen.Click += new System.EventHandler(this.menuOpen_Click);
      // 
      // menuSave
      // 
      this.menuSave.Name = "menuSave";
      this.menuSave.Size = new System.Drawing.Size(230, 22);
      this.menuSave.Text = "Сохранить";
      this.menuSave.Click += new System.EventHandler(this.menuSave_Click);
      // 
      // menuSaveAs
      // 
      this.menuSaveAs.Name = "menuSaveAs";
      this.menuSaveAs.Size = new System.Drawing.Size(230, 22);
      this.menuSaveAs.Text = "Сохранить как ...";
      this.menuSaveAs.Click += new System.EventHandler(this.menuSaveAs_Click);
      // 
      // toolStripSeparator2
      // 
      this.toolStripSeparator2.Name = "toolStripSeparator2";
      this.toolStripSeparator2.Size = new System.Drawing.Size(227, 6);
      // 
      // menuClose
      // 
      this.menuClose.Name = "menuClose";
      this.menuClose.Size = new System.Drawing.Size(230, 22);
      this.menuClose.Text = "Закрыть";
      this.menuClose.Click += new System.EventHandler(this.menuClose_Click);
      // 
      // изменитьToolStripMenuItem
      // 
      this.изменитьToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuSearchControllers,
            this.menuAddController,
            this.menuDeleteController,
            this.toolStripSeparator5,
            this.menuAddNode,
            this.menuDeleteNode,
            this.toolStripSeparator6,
            this.menuAddDevice,
            this.menuDeleteDevice,
            this.toolStripSeparator11,
            this.menuAddModem,
            this.menuDeleteModem});
      this.изменитьToolStripMenuItem.Name = "изменитьToolStripMenuItem";
      this.изменитьToolStripMenuItem.Size = new System.Drawing.Size(73, 20);
      this.изменитьToolStripMenuItem.Text = "Изменить";
      // 
      // menuSearchControllers
      // 
      this.menuSearchControllers.Name = "menuSearchControllers";
      this.menuSearchControllers.Size = new System.Drawing.Size(226, 22);
      this.menuSearchControllers.Text = "Поиск контроллеров TK16L";
      this.menuSearchControllers.Click += new System.EventHandler(this.menuSearchControllers_Click);
      // 
      // menuAddController
      // 
      this.menuAddController.Name = "menuAddController";
      this.menuAddController.Size = new System.Drawing.Size(226, 22);
      this.menuAddController.Text = "Добавить TK16L";
      this.menuAddController.Click += new System.EventHandler(this.menuAddController_Click);
      // 
      // menuDeleteController
      // 
      this.menuDeleteController.Name = "menuDeleteController";
      this.menuDeleteController.Size = new System.Drawing.Size(226, 22);
      this.menuDeleteController.Text = "Удалить TK16L";
      this.menuDeleteController.Click += new System.EventHandler(this.menuDeleteController_Click);
      // 
      // toolStripSeparator5
      // 
      this.toolStripSeparator5.Name = "toolStripSeparator5";
      this.toolStripSeparator5.Size = new System.Drawing.Size(223, 6);
      // 
      // menuAddNode
      // 
      this.menuAddNode.Name = "menuAddNode";
      this.menuAddNode.Size = new System.Drawing.Size(226, 22);
      this.menuAddNode.Text = "Добавить узел";
      this.menuAddNode.Click += new System.EventHandler(this.menuAddNode_Click);
      // 
      // menuDeleteNode
      // 
      this.menuDeleteNode.Name = "menuDeleteNode";
      this.menuDeleteNode.Size = new System.Drawing.Size(226, 22);
      this.menuDeleteNode.Text = "Удалить узел";
      this.menuDeleteNode.Click += new System.EventHandler(this.menuDeleteNode_Click);
      // 
      // toolStripSeparator6
      // 
      this.toolStripSeparator6.Name = "toolStripSeparator6";
      this.toolStripSeparator6.Size = new System.Drawing.Size(223, 6);
      // 
      // menuAddDevice
      // 
      this.menuAddDevice.Name = "menuAddDevice";
      this.menuAddDevice.Size = new System.Drawing.Size(226, 22);
      this.menuAddDevice.Text = "Добавить устройство";
      this.menuAddDevice.Click += new System.EventHandler(this.menuAddDevice_Click);
      // 
      // menuDeleteDevice
      // 
      this.menuDeleteDevice.Name = "menuDeleteDevice";
      this.menuDeleteDevice.Size = new System.Drawing.Size(226, 22);
      this.menuDeleteDevice.Text = "Удалить устройство";
      this.menuDeleteDevice.Click += new System.EventHandler(this.menuDeleteDevice_Click);
      // 
      // toolStripSeparator11
      // 
      this.toolStripSeparator11.Name = "toolStripSeparator11";
      this.toolStripSeparator11.Size = new System.Drawing.Size(223, 6);
      // 
      // menuAddModem
      // 
      this.menuAddModem.Name = "menuAddModem";
      this.menuAddModem.Size = new System.Drawing.Size(226, 22);
      this.menuAddModem.Text = "Добавить радиомодем";
      this.menuAddModem.Click += new System.EventHandler(this.menuAddModem_Click);
      // 
      // menuDeleteModem
      // 
      this.menuDeleteModem.Name = "menuDeleteModem";
      this.menuDeleteModem.Size = new System.Drawing.Size(226, 22);
      this.menuDeleteModem.Text = "Удалить радиомодем";
      this.menuDeleteModem.Click += new System.EventHandler(this.menuDeleteModem_Click);
      // 
      // настройкиToolStripMenuItem
      // 
      this.настройкиToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuPreference,
            this.menuHangup});
      this.настройкиToolStripMenuItem.Name = "настройкиToolStripMenuItem";
      this.настройкиToolStripMenuItem.Size = new System.Drawing.Size(79, 20);
      this.настройкиToolStripMenuItem.Text = "Настройки";
      // 
      // menuPreference
      // 
      this.menuPreference.Name = "menuPreference";
      this.menuPreference.Size = new System.Drawing.Size(171, 22);
      this.menuPreference.Text = "Настройки";
      this.menuPreference.Click += new System.EventHandler(this.menuPreference_Click);
      // 
      // menuHangup
      // 
      this.menuHangup.Name = "menuHangup";
      this.menuHangup.Size = new System.Drawing.Size(171, 22);
      this.menuHangup.Text = "Положить трубку";
      this.menuHangup.Click += new System.EventHandler(this.menuHangup_Click);
      // 
      // помощьToolStripMenuItem
      // 
      this.помощьToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuAboutProgram});
      this.помощьToolStripMenuItem.Name = "помощьToolStripMenuItem";
      this.помощьToolStripMenuItem.Size = new System.Drawing.Size(68, 20);
      this.помощьToolStripMenuItem.Text = "Помощь";
      // 
      // menuAboutProgram
      // 
      this.menuAboutProgram.Name = "menuAboutProgram";
      this.menuAboutProgram.Size = new System.Drawing.Size(149, 22);
      this.menuAboutProgram.Text = "О программе";
      this.menuAboutProgram.Click += new System.EventHandler(this.menuAboutProgram_Click);
      // 
      // toolStrip
      // 
      this.toolStrip.AutoSize = false;
      this.toolStrip.ImageScalingSize = new System.Drawing.Size(32, 32);
      this.toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolOpen,
            this.toolSave,
            this.toolStripSeparator1,
            this.toolSearchControllers,
            this.toolAddController,
            this.toolDeleteController,
            this.toolStripSeparator3,
            this.toolAddNode,
            this.toolDeleteNode,
            this.toolStripSeparator4,
            this.toolAddDevice,
            this.toolDeleteDevice,
            this.toolStripSeparator10,
            this.toolAddModem,
            this.toolDeleteModem});
      this.toolStrip.Location = new System.Drawing.Point(0, 24);
      this.toolStrip.Name = "toolStrip";
      this.toolStrip.Size = new System.Drawing.Size(934, 40);
      this.toolStrip.TabIndex = 1;
      this.toolStrip.Text = "toolStrip1";
      // 
      // toolOpen
      // 
      this.toolOpen.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.toolOpen.Image = ((System.Drawing.Image)(resources.GetObject("toolOpen.Image")));
      this.toolOpen.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.toolOpen.Name = "toolOpen";
      this.toolOpen.Size = new System.Drawing.Size(36, 37);
      this.toolOpen.Text = "toolStripButton3";
      this.toolOpen.ToolTipText = "Открыть конфигурацию";
      this.toolOpen.Click += new System.EventHandler(this.menuOpen_Click);
      // 
      // toolSave
      // 
      this.toolSave.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.toolSave.Image = ((System.Drawing.Image)(resources.GetObject("toolSave.Image")));
      this.toolSave.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.toolSave.Name = "toolSave";
      this.toolSave.Size = new System.Drawing.Size(36, 37);
      this.toolSave.Text = "toolStripButton4";
      this.toolSave.ToolTipText = "Сохранить конфигурацию";
      this.toolSave.Click += new System.EventHandler(this.menuSave_Click);
      // 
      // toolStripSeparator1
      // 
      this.toolStripSeparator1.Name = "toolStripSeparator1";
      this.toolStripSeparator1.Size = new System.Drawing.Size(6, 40);
      // 
      // toolSearchControllers
      // 
      this.toolSearchControllers.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.toolSearchControllers.Image = ((System.Drawing.Image)(resources.GetObject("toolSearchControllers.Image")));
      this.toolSearchControllers.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.toolSearchControllers.Name = "toolSearchControllers";
      this.toolSearchControllers.Size = new System.Drawing.Size(36, 37);
      this.toolSearchControllers.Text = "toolStripButton1";
      this.toolSearchControllers.ToolTipText = "Поиск контроллеров TK16L";
      this.toolSearchControllers.Click += new System.EventHandler(this.menuSearchControllers_Click);
      // 
      // toolAddController
      // 
      this.toolAddController.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.toolAddController.Image = ((System.Drawing.Image)(resources.GetObject("toolAddController.Image")));
      this.toolAddController.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.toolAddController.Name = "toolAddController";
      this.toolAddController.Size = new System.Drawing.Size(36, 37);
      this.toolAddController.Text = "toolStripButton1";
      this.toolAddController.ToolTipText = "Добавить контроллер TK16L";
      this.toolAddController.Click += new System.EventHandler(this.menuAddController_Click);
      // 
      // toolDeleteController
      // 
      this.toolDeleteController.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.toolDeleteController.Image = ((System.Drawing.Image)(resources.GetObject("toolDeleteController.Image")));
      this.toolDeleteController.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.toolDeleteController.Name = "toolDeleteController";
      this.toolDeleteController.Size = new System.Drawing.Size(36, 37);
      this.toolDeleteController.Text = "toolStripButton2";
      this.toolDeleteController.ToolTipText = "Удалить контроллер TK16L";
      this.toolDeleteController.Click += new System.EventHandler(this.menuDeleteController_Click);
      // 
      // toolStripSeparator3
      // 
      this.toolStripSeparator3.Name = "toolStripSeparator3";
      this.toolStripSeparator3.Size = new System.Drawing.Size(6, 40);
      // 
      // toolAddNode
      // 
      this.toolAddNode.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.toolAddNode.Image = ((System.Drawing.Image)(resources.GetObject("toolAddNode.Image")));
      this.toolAddNode.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.toolAddNode.Name = "toolAddNode";
      this.toolAddNode.Size = new System.Drawing.Size(36, 37);
      this.toolAddNode.Text = "toolStripButton3";
      this.toolAddNode.ToolTipText = "Добавить узел";
      this.toolAddNode.Click += new System.EventHandler(this.menuAddNode_Click);
      // 
      // toolDeleteNode
      // 
      this.toolDeleteNode.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.toolDeleteNode.Image = ((System.Drawing.Image)(resources.GetObject("toolDeleteNode.Image")));
      this.toolDeleteNode.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.toolDeleteNode.Name = "toolDeleteNode";
      this.toolDeleteNode.Size = new System.Drawing.Size(36, 37);
      this.toolDeleteNode.Text = "toolStripButton4";
      this.toolDeleteNode.ToolTipText = "Удалить узел";
      this.toolDeleteNode.Click += new System.EventHandler(this.menuDeleteNode_Click);
      // 
      // toolStripSeparator4
      // 
      this.toolStripSeparator4.Name = "toolStripSeparator4";
      this.toolStripSeparator4.Size = new System.Drawing.Size(6, 40);
      // 
      // toolAddDevice
      // 
      this.toolAddDevice.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.toolAddDevice.Image = ((System.Drawing.Image)(resources.GetObject("toolAddDevice.Image")));
      this.toolAddDevice.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.toolAddDevice.Name = "toolAddDevice";
      this.toolAddDevice.Size = new System.Drawing.Size(36, 37);
      this.toolAddDevice.Text = "toolStripButton1";
      this.toolAddDevice.ToolTipText = "Добавить устройство";
      this.toolAddDevice.Click += new System.EventHandler(this.menuAddDevice_Click);
      // 
      // toolDeleteDevice
      // 
      this.toolDeleteDevice.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.toolDeleteDevice.Image = ((System.Drawing.Image)(resources.GetObject("toolDeleteDevice.Image")));
      this.toolDeleteDevice.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.toolDeleteDevice.Name = "toolDeleteDevice";
      this.toolDeleteDevice.Size = new System.Drawing.Size(36, 37);
      this.toolDeleteDevice.Text = "toolStripButton2";
      this.toolDeleteDevice.ToolTipText = "Удалить устройство";
      this.toolDeleteDevice.Click += new System.EventHandler(this.menuDeleteDevice_Click);
      // 
      // toolStripSeparator10
      // 
      this.toolStripSeparator10.Name = "toolStripSeparator10";
      this.toolStripSeparator10.Size = new System.Drawing.Size(6, 40);
      // 
      // toolAddModem
      // 
      this.toolAddModem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.toolAddModem.Image = ((System.Drawing.Image)(resources.GetObject("toolAddModem.Image")));
      this.toolAddModem.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.toolAddModem.Name = "toolAddModem";
      this.toolAddModem.Size = new System.Drawing.Size(36, 37);
      this.toolAddModem.Text = "toolStripButton1";
      this.toolAddModem.ToolTipText = "Добавить радиомодем";
      this.toolAddModem.Click += new System.EventHandler(this.menuAddModem_Click);
      // 
      // toolDeleteModem
      // 
      this.toolDeleteModem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.toolDeleteModem.Image = ((System.Drawing.Image)(resources.GetObject("toolDeleteModem.Image")));
      this.toolDeleteModem.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.toolDeleteModem.Name = "toolDeleteModem";
      this.toolDeleteModem.Size = new System.Drawing.Size(36, 37);
      this.toolDeleteModem.Text = "toolStripButton2";
      this.toolDeleteModem.ToolTipText = "Удалить радиомодем";
      this.toolDeleteModem.Click += new System.EventHandler(this.menuDeleteModem_Click);
      // 
      // statusStrip
      // 
      this.statusStrip.Location = new System.Drawing.Point(0, 540);
      this.statusStrip.Name = "statusStrip";
      this.statusStrip.Size = new System.Drawing.Size(934, 22);
      this.statusStrip.TabIndex = 2;
      this.statusStrip.Text = "statusStrip1";
      // 
      // lbxLog
      // 
      this.lbxLog.ContextMenuStrip = this.cmLog;
      this.lbxLog.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.lbxLog.FormattingEnabled = true;
      this.lbxLog.HorizontalScrollbar = true;
      this.lbxLog.Location = new System.Drawing.Point(0, 445);
      this.lbxLog.Name = "lbxLog";
      this.lbxLog.Size = new System.Drawing.Size(934, 95);
      this.lbxLog.TabIndex = 3;
      // 
      // cmLog
      // 
      this.cmLog.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.cmClear});
      this.cmLog.Name = "cmLog";
      this.cmLog.Size = new System.Drawing.Size(127, 26);
      // 
      // cmClear
      // 
      this.cmClear.Name = "cmClear";
      this.cmClear.Size = new System.Drawing.Size(126, 22);
      this.cmClear.Text = "Очистить";
      this.cmClear.Click += new System.EventHandler(this.cmClear_Click);
      // 
      // imageTool
      // 
      this.imageTool.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageTool.ImageStream")));
      this.imageTool.TransparentColor = System.Drawing.Color.Magenta;
      this.imageTool.Images.SetKeyName(0, "folder_32.bmp");
      this.imageTool.Images.SetKeyName(1, "diskette_32.bmp");
      this.imageTool.Images.SetKeyName(2, "monitoring_add_32.bmp");
      this.imageTool.Images.SetKeyName(3, "monitoring_remove_32.bmp");
      this.imageTool.Images.SetKeyName(4, "node_add_32.bmp");
      this.imageTool.Images.SetKeyName(5, "node_remove_32.bmp");
      this.imageTool.Images.SetKeyName(6, "calculator_remove_32.bmp");
      this.imageTool.Images.SetKeyName(7, "calculator_add_32.bmp");
      this.imageTool.Images.SetKeyName(8, "modem_add_32.bmp");
      this.imageTool.Images.SetKeyName(9, "modem_remove_32.bmp");
      // 
      // splitter1
      // 
      this.splitter1.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.splitter1.Location = new System.Drawing.Point(0, 442);
      this.splitter1.Name = "splitter1";
      this.splitter1.Size = new System.Drawing.Size(934, 3);
      this.splitter1.TabIndex = 4;
      this.splitter1.TabStop = false;
      // 
      // pnlInfo
      // 
      this.pnlInfo.Dock = System.Windows.Forms.DockStyle.Fill;
      this.pnlInfo.Location = new System.Drawing.Point(303, 64);
      this.pnlInfo.Name = "pnlInfo";
      this.pnlInfo.Size = new System.Drawing.Size(631, 378);
      this.pnlInfo.TabIndex = 9;
      // 
      // splitter2
      // 
      this.splitter2.Location = new System.Drawing.Point(300, 64);
      this.splitter2.Name = "splitter2";
      this.splitter2.Size = new System.Drawing.Size(3, 378);
      this.splitter2.TabIndex = 8;
      this.splitter2.TabStop = false;
      // 
      // tvItems
      // 
      this.tvItems.ContextMenuStrip = this.cmItems;
      this.tvItems.Dock = System.Windows.Forms.DockStyle.Left;
      this.tvItems.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
      this.tvItems.HideSelection = false;
      this.tvItems.ImageIndex = 0;
      this.tvItems.ImageList = this.imageTree;
      this.tvItems.Location = new System.Drawing.Point(0, 64);
      this.tvItems.Name = "tvItems";
      this.tvItems.SelectedImageIndex = 0;
      this.tvItems.ShowNodeToolTips = true;
      this.tvItems.Size = new System.Drawing.Size(300, 378);
      this.tvItems.TabIndex = 7;
      this.tvItems.MouseClick += new System.Windows.Forms.MouseEventHandler(this.tvItems_MouseClick);
      this.tvItems.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvItems_AfterSelect);
      // 
      // cmItems
      // 
      this.cmItems.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.cmAddController,
            this.cmDeleteController,
            this.toolStripSeparator7,
            this.cmAddNode,
            this.cmDeleteNode,
            this.toolStripSeparator8,
            this.cmAddDevice,
            this.cmDeleteDevice,
            this.toolStripSeparator13,
            this.cmCopyDeviceTi,
            this.cmPasteDeviceTi,
            this.toolStripSeparator12,
            this.cmAddModem,
            this.cmDeleteModem,
            this.toolStripSeparator9,
            this.cmExpand,
            this.cmCollapse});
      this.cmItems.Name = "cmItems";
      this.cmItems.Size = new System.Drawing.Size(234, 298);
      // 
      // cmAddController
      // 
      this.cmAddController.Name = "cmAddController";
      this.cmAddController.Size = new System.Drawing.Size(233, 22);
      this.cmAddController.Text = "Добавить TK16L";
      this.cmAddController.Click += new System.EventHandler(this.menuAddController_Click);
      // 
      // cmDeleteController
      // 
      this.cmDeleteController.Name = "cmDeleteController";
      this.cmDeleteController.Size = new System.Drawing.Size(233, 22);
      this.cmDeleteController.Text = "Удалить TK16L";
      this.cmDeleteController.Click += new System.EventHandler(this.menuDeleteController_Click);
      // 
      // toolStripSeparator7
      // 
      this.toolStripSeparator7.Name = "toolStripSeparator7";
      this.toolStripSeparator7.Size = new System.Drawing.Size(230, 6);
      // 
      // cmAddNode
      // 
      this.cmAddNode.Name = "cmAddNode";
      this.cmAddNode.Size = new System.Drawing.Size(233, 22);
      this.cmAddNode.Text = "Добавить узел";
      this.cmAddNode.Click += new System.EventHandler(this.menuAddNode_Click);
      // 
      // cmDeleteNode
      // 
      this.cmDeleteNode.Name = "cmDeleteNode";
      this.cmDeleteNode.Size = new System.Drawing.Size(233, 22);
      this.cmDeleteNode.Text = "Удалить узел";
      this.cmDeleteNode.Click += new System.EventHandler(this.menuDeleteNode_Click);
      // 
      // toolStripSeparator8
      // 
      this.toolStripSeparator8.Name = "toolStripSeparator8";
      this.toolStripSeparator8.Size = new System.Drawing.Size(230, 6);
      // 
      // cmAddDevice
      // 
      this.cmAddDevice.Name = "cmAddDevice";
      this.cmAddDevice.Size = new System.Drawing.Size(233, 22);
      this.cmAddDevice.Text = "Добавить устройство";
      this.cmAddDevice.Click += new System.EventHandler(this.menuAddDevice_Click);
      // 
      // cmDeleteDevice
      // 
      this.cmDeleteDevice.Name = "cmDeleteDevice";
      this.cmDeleteDevice.Size = new System.Drawing.Size(233, 22);
      this.cmDeleteDevice.Text = "Удалить устройство";
      this.cmDeleteDevice.Click += new System.EventHandler(this.menuDeleteDevice_Click);
      // 
      // toolStripSeparator13
      // 
      this.toolStripSeparator13.Name = "toolStripSeparator13";
      this.toolStripSeparator13.Size = new System.Drawing.Size(230, 6);
      // 
      // cmCopyDeviceTi
      // 
      this.cmCopyDeviceTi.Name = "cmCopyDeviceTi";
      this.cmCopyDeviceTi.Size = new System.Drawing.Size(233, 22);
      this.cmCopyDeviceTi.Text = "Копировать устройство/узел";
      this.cmCopyDeviceTi.Click += new System.EventHandler(this.cmCopyDeviceTi_Click);
      // 
      // cmPasteDeviceTi
      // 
      this.cmPasteDeviceTi.Name = "cmPasteDeviceTi";
      this.cmPasteDeviceTi.Size = new System.Drawing.Size(233, 22);
      this.cmPasteDeviceTi.Text = "Вставить устройство/узел";
      this.cmPasteDeviceTi.Click += new System.EventHandler(this.cmPasteDeviceTi_Click);
      // 
      // toolStripSeparator12
      // 
      this.toolStripSeparator12.Name = "toolStripSeparator12";
      this.toolStripSeparator12.Size = new System.Drawing.Size(230, 6);
      // 
      // cmAddModem
      // 
      this.cmAddModem.Name = "cmAddModem";
      this.cmAddModem.Size = new System.Drawing.Size(233, 22);
      this.cmAddModem.Text = "Добавить радиомодем";
      this.cmAddModem.Click += new System.EventHandler(this.menuAddModem_Click);
      // 
      // cmDeleteModem
      // 
      this.cmDeleteModem.Name = "cmDeleteModem";
      this.cmDeleteModem.Size = new System.Drawing.Size(233, 22);
      this.cmDeleteModem.Text = "Удалить радиомодем";
      this.cmDeleteModem.Click += new System.EventHandler(this.menuDeleteModem_Click);
      // 
      // toolStripSeparator9
      // 
      this.toolStripSeparator9.Name = "toolStripSeparator9";
      this.toolStripSeparator9.Size = new System.Drawing.Size(230, 6);
      // 
      // cmExpand
      // 
      this.cmExpand.Name = "cmExpand";
      this.cmExpand.Size = new System.Drawing.Size(233, 22);
      this.cmExpand.Text = "Раскрыть все";
      this.cmExpand.Click += new System.EventHandler(this.cmExpand_Click);
      // 
      // cmCollapse
      // 
      this.cmCollapse.Name = "cmCollapse";
      this.cmCollapse.Size = new System.Drawing.Size(233, 22);
      this.cmCollapse.Text = "Свернуть все";
      this.cmCollapse.Click += new System.EventHandler(this.cmCollapse_Click);
      // 
      // imageTree
      // 
      this.imageTree.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageTree.ImageStream")));
      this.imageTree.TransparentColor = System.Drawing.Color.Magenta;
      this.imageTree.Images.SetKeyName(0, "monitoring_24.bmp");
      this.imageTree.Images.SetKeyName(1, "gear_2_24.bmp");
      this.imageTree.Images.SetKeyName(2, "history_24.bmp");
      this.imageTree.Images.SetKeyName(3, "electricity_24.bmp");
      this.imageTree.Images.SetKeyName(4, "tools_24.bmp");
      this.imageTree.Images.SetKeyName(5, "database_1_24.bmp");
      this.imageTree.Images.SetKeyName(6, "node_24.bmp");
      this.imageTree.Images.SetKeyName(7, "calculator_24.bmp");
      this.imageTree.Images.SetKeyName(8, "notepad_24.bmp");
      this.imageTree.Images.SetKeyName(9, "phere_24.bmp");
      this.imageTree.Images.SetKeyName(10, "history_clock_24.bmp");
      this.imageTree.Images.SetKeyName(11, "history_info_24.bmp");
      this.imageTree.Images.SetKeyName(12, "clock_24.bmp");
      this.imageTree.Images.SetKeyName(13, "connect_config_24.bmp");
      this.imageTree.Images.SetKeyName(14, "modem_24.bmp");
      this.imageTree.Images.SetKeyName(15, "arrow_bi_24.bmp");
      this.imageTree.Images.SetKeyName(16, "folder_24.bmp");
      this.imageTree.Images.SetKeyName(17, "3d_graphic_accelerator_24.bmp");
      this.imageTree.Images.SetKeyName(18, "RP422.bmp");
      this.imageTree.Images.SetKeyName(19, "TMDA.bmp");
      this.imageTree.Images.SetKeyName(20, "3 копия.bmp");
      this.imageTree.Images.SetKeyName(21, "document_flow_chart_01.bmp");
      this.imageTree.Images.SetKeyName(22, "cluster_24.bmp");
      // 
      // Main
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(934, 562);
      this.Controls.Add(this.pnlInfo);
      this.Controls.Add(this.splitter2);
      this.Controls.Add(this.tvItems);
      this.Controls.Add(this.splitter1);
      this.Controls.Add(this.lbxLog);
      this.Controls.Add(this.statusStrip);
      this.Controls.Add(this.toolStrip);
      this.Controls.Add(this.menuStrip);
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.MainMenuStrip = this.menuStrip;
      this.MinimumSize = new System.Drawing.Size(500, 400);
      this.Name = "Main";
      this.Text = "Настройка TK16L";
      this.Load += new System.EventHandler(this.Main_Load);
      this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.Main_FormClosed);
      this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Main_FormClosing);
      this.menuStrip.ResumeLayout(false);
      this.menuStrip.PerformLayout();
      this.toolStrip.ResumeLayout(false);
      this.toolStrip.PerformLayout();
      this.cmLog.ResumeLayout(false);
      this.cmItems.ResumeLayout(false);
      this.ResumeLayout(false);
      this.PerformLayout();

    }

    #endregion

    private System.Windows.Forms.MenuStrip menuStrip;
    private System.Windows.Forms.ToolStripMenuItem конфигурацияToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem menuClose;
    private System.Windows.Forms.ToolStrip toolStrip;
    private System.Windows.Forms.StatusStrip statusStrip;
    private System.Windows.Forms.ToolStripButton toolAddController;
    private System.Windows.Forms.ToolStripButton toolDeleteController;
    private System.Windows.Forms.ToolStripButton toolOpen;
    private System.Windows.Forms.ToolStripButton toolSave;
    private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
    private System.Windows.Forms.ListBox lbxLog;
    private System.Windows.Forms.ToolStripMenuItem изменитьToolStripMenuItem;
    private System.Windows.Forms.ToolTip toolTip;
    private System.Windows.Forms.ToolStripMenuItem menuOpen;
    private System.Windows.Forms.ToolStripMenuItem menuSave;
    private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
    private System.Windows.Forms.ToolStripMenuItem menuAddController;
    private System.Windows.Forms.ToolStripMenuItem menuDeleteController;
    private System.Windows.Forms.ImageList imageTool;
    private System.Windows.Forms.ToolStripMenuItem menuSaveAs;
    private System.Windows.Forms.SaveFileDialog saveFileDialog;
    private System.Windows.Forms.OpenFileDialog openFileDialog;
    private System.Windows.Forms.Splitter splitter1;
    private System.Windows.Forms.Panel pnlInfo;
    private System.Windows.Forms.Splitter splitter2;
    private System.Windows.Forms.TreeView tvItems;
    private System.Windows.Forms.ImageList imageTree;
    private System.Windows.Forms.ToolStripButton toolAddDevice;
    private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
    private System.Windows.Forms.ToolStripButton toolDeleteDevice;
    private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
    private System.Windows.Forms.ToolStripButton toolAddNode;
    private System.Windows.Forms.ToolStripButton toolDeleteNode;
    private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
    private System.Windows.Forms.ToolStripMenuItem menuAddNode;
    private System.Windows.Forms.ToolStripMenuItem menuDeleteNode;
    private System.Windows.Forms.ToolStripSeparator toolStripSeparator6;
    private System.Windows.Forms.ToolStripMenuItem menuAddDevice;
    private System.Windows.Forms.ToolStripMenuItem menuDeleteDevice;
    private System.Windows.Forms.ToolStripButton toolSearchControllers;
    private System.Windows.Forms.ToolStripMenuItem menuSearchControllers;
    private System.Windows.Forms.ToolStripMenuItem помощьToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem menuAboutProgram;
    private System.Windows.Forms.ToolStripMenuItem настройкиToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem menuPreference;
    private System.Windows.Forms.ContextMenuStrip cmItems;
    private System.Windows.Forms.ToolStripMenuItem cmAddController;
    private System.Windows.Forms.ToolStripMenuItem cmDeleteController;
    private System.Windows.Forms.ToolStripSeparator toolStripSeparator7;
    private System.Windows.Forms.ToolStripMenuItem cmAddNode;
    private System.Windows.Forms.ToolStripMenuItem cmDeleteNode;
    private System.Windows.Forms.ToolStripSeparator toolStripSeparator8;
    private System.Windows.Forms.ToolStripMenuItem cmAddDevice;
    private System.Windows.Forms.ToolStripMenuItem cmDeleteDevice;
    private System.Windows.Forms.ToolStripSeparator toolStripSeparator9;
    private System.Windows.Forms.ToolStripMenuItem cmExpand;
    private System.Windows.Forms.ToolStripMenuItem cmCollapse;
    private System.Windows.Forms.ContextMenuStrip cmLog;
    private System.Windows.Forms.ToolStripMenuItem cmClear;
    private System.Windows.Forms.ToolStripSeparator toolStripSeparator10;
    private System.Windows.Forms.ToolStripButton toolAddModem;
    private System.Windows.Forms.ToolStripButton toolDeleteModem;
    private System.Windows.Forms.ToolStripSeparator toolStripSeparator11;
    private System.Windows.Forms.ToolStripMenuItem menuAddModem;
    private System.Windows.Forms.ToolStripMenuItem menuDeleteModem;
    private System.Windows.Forms.ToolStripSeparator toolStripSeparator12;
    private System.Windows.Forms.ToolStripMenuItem cmAddModem;
    private System.Windows.Forms.ToolStripMenuItem cmDeleteModem;
    private System.Windows.Forms.ToolStripMenuItem cmCopyDeviceTi;
    private System.Windows.Forms.ToolStripSeparator toolStripSeparator13;
    private System.Windows.Forms.ToolStripMenuItem cmPasteDeviceTi;
    private System.Windows.Forms.ToolStripMenuItem menuHangup;
  }
}
