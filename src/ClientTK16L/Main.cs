/*
 * Hosts the editor for a tree of configuration items rooted at Config.Params.RootItem:
 * controllers, radio modems, their modules, and the points, meters and devices under those
 * modules. Each edit handler changes the Item tree through Common helpers, calls ShowConfig to
 * rebuild tvItems from scratch, reselects the affected item and sets Config.SaveEnabled. Selecting
 * a node shows that item's parameter editor in pnlInfo, and SetState enables only the commands
 * that fit the selected item's type. Init runs on Load: it registers the log and save-state
 * handlers, loads the configuration file and records the window caption. ShowConfig, UpdateParams,
 * UpdateConfig, SetState and OnLog pass themselves to the UI thread with Invoke when called from
 * another thread.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using ClientTK16L.Modules.Discovery;
using ClientTK16L.Modules.Energy;
using ClientTK16L.Modules.PIKA16;
using ClientTK16L.Modules.PLC;
using ClientTK16L.Modules.TMDA;
using Quarerio.Common.Shared;
using Quarerio.Energy.IO;
using RemoteAdmin.Client;
using Settings = ClientTK16L.Settings;

namespace ClientTK16L
{
  public partial class Main : Form, IUpdateParams
  {
    #region Private fields

    /// <summary>
    /// Indices into imageTree's image list. Several item kinds share one picture: JournalEnergy and
    /// JournalUSPD are both 2, RP and DeviceRP are both 18, and Modem and RadioModem are both 14.
    /// </summary>
    private const int _indexImageController = 0;
    private const int _indexImageAdministration = 1;
    private const int _indexImageJournalUSPD = 2;
    private const int _indexImageEnergy = 3;
    private const int _indexImageJournalEnergy = 2;
    private const int _indexImageDataEnergy = 5;
    private const int _indexImageAccountPoints = 6;
    private const int _indexImageMeter = 7;
    private const int _indexImageProfile = 8;
    private const int _indexImageDrums = 9;
    private const int _indexImageJournalMeter = 10;
    private const int _indexImageJournalWork = 11;
    private const int _indexImageTime = 12;
    private const int _indexImageNetwork = 13;
    private const int _indexImageRadioModem = 14;
    private const int _indexImageVirtualPorts = 15;
    private const int _indexImageModules = 16;
    private const int _indexImageUK = 17;
    private const int _indexImageRP = 18;
    private const int _indexImageDeviceRP = 18;
    private const int _indexImageTMDA = 19;
    private const int _indexImageDeviceTMDA = 19;
    private const int _indexImageModbus = 20;
    private const int _indexImageDeviceModbus = 20;
    private const int _indexImageModem = 14;
    private const int _indexImageScript = 21;
    private const int _indexImageDiscovery = 22;

    /// <summary>
    /// Holds the designer caption, read in Init after the form text exists; SetCaption appends the
    /// configuration file name to it.
    /// </summary>
    private string _caption = string.Empty;
    /// <summary>
    /// Runs the controller search and is disposed in Main_FormClosed.
    /// </summary>
    private ProcessController _processController = new ProcessController();
    private SearchForm searchform;
    /// <summary>
    /// Assigned in Init, so This returns null until the form has loaded.
    /// </summary>
    private static Main _main;

    #endregion

    public Main()
    {
      // Must run before the SearchForm is built, because tvItems is created here.
      InitializeComponent();
      searchform = new SearchForm(tvItems);
    }

    /// <summary>
    /// Static access to the loaded main form, which other code reaches without holding a reference
    /// to it.
    /// </summary>
    public static Main This
    {
      get { return _main; }
    }

    #region Form events

    private void Main_Load(object sender, EventArgs e)
    {
      // All setup that depends on the configuration happens here rather than in the constructor,
      // once the window handle exists.
      Init();
    }

    private void Main_FormClosing(object sender, FormClosingEventArgs e)
    {
      // Yes saves and closes unless the save fails, No discards, and Cancel keeps the form open.
      if (Config.SaveEnabled)
      {
        DialogResult result = MessageBox.Show(this, @"Сохранить конфигурацию ?",
                                              "Сохранение", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
        if (result == DialogResult.Yes)
        {
          menuSave_Click(this, null);
          // The result depends on the save: menuSave_Click clears SaveEnabled only when
          // Config.Save reports success, so a failed save leaves the flag set and cancels the
          // close.
          e.Cancel = Config.SaveEnabled;
        }
        else if (result == DialogResult.Cancel)
          e.Cancel = true;
      }
    }

    private void Main_FormClosed(object sender, FormClosedEventArgs e)
    {
      // Releases the process controller only after the close was not cancelled.
      _processController.Dispose();
    }

    #endregion

    #region Строка главного меню

    private void menuClose_Click(object sender, EventArgs e)
    {
      // Application.Exit raises FormClosing on the form, so the unsaved-configuration prompt still
      // applies.
      Application.Exit();
    }

    #endregion

    #region IUpdateParams

    /// <summary>
    /// Parameter editors call this after changing values; it refreshes the selected node and every
    /// ancestor node.
    /// </summary>
    public void UpdateParams()
    {
      if (InvokeRequired)
      {
        UpdateHandler method = UpdateParams;
        // Invoke blocks the calling thread until the UI thread has run the same method.
        Invoke(method);
        return;
      }

      UpdateNodeParams(tvItems.SelectedNode, true);
    }

    #endregion

    /// <summary>
    /// Rebuilds the whole tree and then refreshes the selected node chain, for changes that add or
    /// remove items.
    /// </summary>
    public void UpdateConfig()
    {
      if (InvokeRequired)
      {
        UpdateHandler method = UpdateConfig;
        Invoke(method);
        return;
      }

      ShowConfig();
      UpdateNodeParams(tvItems.SelectedNode, true);
    }

    /// <summary>
    /// Syncs one node's font, text and tooltip with its Item and, when updateParent is true,
    /// recurses up the tree. The climb stops at a null parent, because GetItem returns null for it,
    /// or at the root item.
    /// </summary>
    public void UpdateNodeParams(TreeNode node, bool updateParent)
    {
      Item i = GetItem(node);
      if (i == null || i == Config.Params.RootItem)
        return;

      // Bold marks items whose params report IsParamsChange.
      bool bold = i.ItemParams is IParams && (i.ItemParams as IParams).IsParamsChange;
      // A node's NodeFont is null until first set, and a new Font is created only when the bold
      // state actually differs.
      if (node.NodeFont == null || node.NodeFont.Bold != bold)
        node.NodeFont = new Font(tvItems.Font, bold ? FontStyle.Bold : FontStyle.Regular);
      if (node.Text != i.Name)
        node.Text = i.Name;

      if (node.ToolTipText != i.Description)
        node.ToolTipText = i.Description;

      // Walking up marks parents such as a module bold when their own params report a change, not
      // just the edited leaf.
      if (updateParent)
        UpdateNodeParams(node.Parent, updateParent);
    }

    #region Изменить

    private void menuSearchControllers_Click(object sender, EventArgs e)
    {
      // The dialog returns the range and ports in the order of XmlAppParams.Search*.
      string startIpAddress = string.Empty;
      string endIpAddress = string.Empty;
      int portTK16L = 0;
      int portRemoteAdmin = 0;
      ushort timeout = 0;
      ushort pingTimeout = 0;

      List<SearchControllerResult> result = null;

      // A cancelled dialog ends the command before any search runs.
      if (!SearchControllers.ShowSearchControllers(out startIpAddress, out endIpAddress, out portTK16L, out portRemoteAdmin,
                                                   out timeout,
                                                   out pingTimeout))
        return;

      // The search uses the password stored in the configuration and runs synchronously; result
      // can stay null, which ShowSearchResult accepts.
      _processController.SearchControllers(this, startIpAddress, endIpAddress, portTK16L, portRemoteAdmin, Config.Params.Password,
                                           timeout,
                                           pingTimeout, false, out result);

      ShowSearchResult(result);
    }

    /// <summary>
    /// Creates a modem-connected controller under the selected radio modem when one is selected,
    /// and otherwise a network controller under the root.
    /// </summary>
    private void menuAddController_Click(object sender, EventArgs e)
    {
      Item item = null;
      Item ownerItem = null;
      ItemType type = ItemType.None;
      IParams parameters = null;

      Item i = SelectedItem();
      if (i != null && i.ItemType == ItemType.RadioModem)
      {
        ControllerModemParams cp;
        if (!AddControllerModem.ShowAddController(out cp))
          return;
        ownerItem = i;
        type = ItemType.ControllerModem;
        parameters = cp;
      }
      else
      {
        ControllerParams cp;
        if (!AddController.ShowAddController(out cp))
          return;
        ownerItem = Config.Params.RootItem;
        type = ItemType.Controller;
        parameters = cp;
      }

      // Names must be unique within the owner: an existing item with that name is selected instead
      // of being duplicated.
      item = Common.GetItem(parameters.Name, ownerItem);
      if (item != null)
      {
        MessageBox.Show(this, string.Format(@"Контроллер ""{0}"" уже существует", item.Name), "Добавление",
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
        SelectItem(item);
        return;
      }

      // When the new controller gets a Modules child, an Energy module with default parameters is
      // added and its item subtree is filled from a fresh ENERGY_STRUCTURE.
      item = Common.AddController(ownerItem, type, parameters);
      Item itemModules = Common.GetChildItem(item, ItemType.Modules);
      if (itemModules != null)
      {
        Common.AddItem(itemModules, ItemType.Energy, new EnergyParams());
        EnergyControl.FillEnergyItems(new ENERGY_STRUCTURE(), parameters as ControllerBase);
      }

      // The tree is rebuilt before selecting, because SelectItem searches existing nodes and the
      // new item has no node until ShowConfig runs.
      ShowConfig();

      SelectItem(item);
      Config.SaveEnabled = true;
    }

    private void menuDeleteController_Click(object sender, EventArgs e)
    {
      Item item = SelectedItem();
      // Only Controller and ControllerModem items are deleted here, which matches the types for
      // which SetState enables the command.
      if (item == null || (item.ItemType != ItemType.Controller && item.ItemType != ItemType.ControllerModem))
        return;

      if (
        MessageBox.Show(this, string.Format(@"Удалить контроллер ""{0}"" ?", item.Name), "Удаление",
                        MessageBoxButtons.OKCancel, MessageBoxIcon.Question) != DialogResult.OK)
        return;

      // Removes the item from its owner's list, which drops its whole subtree from the
      // configuration.
      item.OwnerItem.Items.Remove(item);
      ShowConfig();
      Config.SaveEnabled = true;
    }

    #endregion

    #region Добавить/удалить узел

    /// <summary>
    /// Adds an accounting point under an Energy module or a PLC device under a PLC module; any
    /// other selection, or a cancelled dialog, returns null and changes nothing.
    /// </summary>
    private void menuAddNode_Click(object sender, EventArgs e)
    {
      Item item = SelectedItem();
      if (item == null)
        return;

      Item newItem = null;

      if (item.ItemType == ItemType.Energy)
        newItem = AddPointEnergy(item);
      else if (item.ItemType == ItemType.PLC)
        newItem = AddDevicePLC(item);

      if (newItem == null)
        return;

      ShowConfig();

      SelectItem(newItem);
      Config.SaveEnabled = true;
    }

    private void menuDeleteNode_Click(object sender, EventArgs e)
    {
      Item item = SelectedItem();
      // The handler itself checks only for an owner; the type limit to PointEnergy or DevicePLC
      // comes from SetState disabling the command for other types.
      if (item == null || item.OwnerItem == null)
        return;

      if (
        MessageBox.Show(this, string.Format("Удалить узел\r\n\"{0}\" ?", item.Description), "Удаление",
                        MessageBoxButtons.OKCancel, MessageBoxIcon.Question) != DialogResult.OK)
        return;

      // The owner is captured before deletion so it can be reselected and used for the change
      // flags afterwards.
      Item OwnerItem = item.OwnerItem;
      Common.DeleteItem(item);
      // Whichever Energy or PLC item Common.GetParentItem returns for the owner gets its params
      // flagged as changed, so the module shows bold and the save state reflects the deletion.
      Item paramsItem = Common.GetParentItem(OwnerItem, ItemType.Energy);
      if (paramsItem != null)
        Common.SetChangeParams(true, paramsItem, true);
      paramsItem = Common.GetParentItem(OwnerItem, ItemType.PLC);
      if (paramsItem != null)
        Common.SetChangeParams(true, paramsItem, true);

      ShowConfig();

      SelectItem(OwnerItem);
      Config.SaveEnabled = true;
    }
    #endregion

    #region Добавить/удалить устройство

    /// <summary>
    /// Dispatches on the selected item's type to the matching Add helper; each helper returns null
    /// on a wrong type, a cancelled dialog or a failed add.
    /// </summary>
    private void menuAddDevice_Click(object sender, EventArgs e)
    {
      Item item = SelectedItem();
      if (item == null)
        return;

      Item newItem = null;
      if (item.ItemType == ItemType.PointEnergy)
        newItem = AddMeterEnergy(item);
      else if (item.ItemType == ItemType.RadioPort)
        newItem = AddRadioPort(item);
      else if (item.ItemType == ItemType.TMDA)
        newItem = AddTMDA(item);
      else if (item.ItemType == ItemType.PIKA16)
        newItem = AddPIKA16(item);
      else if (item.ItemType == ItemType.Modbus)
        newItem = AddModbus(item);
      else if (item.ItemType == ItemType.DevicePLC)
        newItem = AddMeterPLC(item);

      if (newItem == null)
        return;

      ShowConfig();

      SelectItem(newItem);
      Config.SaveEnabled = true;
    }

    private void menuDeleteDevice_Click(object sender, EventArgs e)
    {
      Item item = SelectedItem();
      if (item == null || item.OwnerItem == null)
        return;

      if (
        MessageBox.Show(this, string.Format("Удалить устройство\r\n\"{0}\" ?", item.Description), "Удаление",
                        MessageBoxButtons.OKCancel, MessageBoxIcon.Question) != DialogResult.OK)
        return;

      Item OwnerItem = item.OwnerItem;
      Common.DeleteItem(item);
      // The same change flag is applied for each of the six module types that Common.GetParentItem
      // finds for the owner; types not found are skipped.
      Item paramsItem = Common.GetParentItem(OwnerItem, ItemType.Energy);
      if (paramsItem != null)
        Common.SetChangeParams(true, paramsItem, true);
      paramsItem = Common.GetParentItem(OwnerItem, ItemType.RadioPort);
      if (paramsItem != null)
        Common.SetChangeParams(true, paramsItem, true);
      paramsItem = Common.GetParentItem(OwnerItem, ItemType.TMDA);
      if (paramsItem != null)
        Common.SetChangeParams(true, paramsItem, true);
      paramsItem = Common.GetParentItem(OwnerItem, ItemType.PIKA16);
      if (paramsItem != null)
        Common.SetChangeParams(true, paramsItem, true);
      paramsItem = Common.GetParentItem(OwnerItem, ItemType.Modbus);
      if (paramsItem != null)
        Common.SetChangeParams(true, paramsItem, true);
      paramsItem = Common.GetParentItem(OwnerItem, ItemType.PLC);
      if (paramsItem != null)
        Common.SetChangeParams(true, paramsItem, true);

      ShowConfig();

      SelectItem(OwnerItem);
      Config.SaveEnabled = true;
    }

    #endregion добавить/удалить устройство

    #region Радиомодемы

    private void menuAddModem_Click(object sender, EventArgs e)
    {
      RadioModemParams modem;
      if (!AddRadioModem.ShowAddModem(out modem))
        return;

      // Radio modems are always added directly under the root item.
      Item item = Common.AddModem(Config.Params.RootItem, modem);

      ShowConfig();

      SelectItem(item);
      Config.SaveEnabled = true;
    }

    private void menuDeleteModem_Click(object sender, EventArgs e)
    {
      Item item = SelectedItem();
      if (item == null || item.ItemType != ItemType.RadioModem)
        return;

      if (
        MessageBox.Show(this, string.Format(@"Удалить радиомодем ""{0}"" ?", item.Name), "Удаление",
                        MessageBoxButtons.OKCancel, MessageBoxIcon.Question) != DialogResult.OK)
        return;

      // Removes from the root's list only, which is where menuAddModem places modems.
      Config.Params.RootItem.Items.Remove(item);
      ShowConfig();
      Config.SaveEnabled = true;
    }

    #endregion

    #region Конфигурация

    private void menuSave_Click(object sender, EventArgs e)
    {
      string fileName = Config.FileName;
      // With no current file name, saving goes to Config.cfg in Common.PathToSettings.
      if (fileName == null || fileName.Length == 0)
        fileName = Path.Combine(Common.PathToSettings, "Config.cfg");

      // SaveEnabled is cleared only on success, so a failed save keeps the Save command enabled.
      if (Config.Save(fileName))
        Config.SaveEnabled = false;
    }

    private void menuSaveAs_Click(object sender, EventArgs e)
    {
      saveFileDialog.Title = "Сохранить конфигурацию";
      saveFileDialog.InitialDirectory = Common.PathToSettings;
      saveFileDialog.Filter = @"Файлы конфигурации (*.cfg)|*.cfg|Все файлы (*.*)|*.*";
      if (saveFileDialog.ShowDialog(this) == DialogResult.OK)
        if (Config.Save(saveFileDialog.FileName))
          Config.SaveEnabled = false;
    }

    private void menuOpen_Click(object sender, EventArgs e)
    {
      openFileDialog.Title = "Загрузить конфигурацию";
      openFileDialog.InitialDirectory = Common.PathToSettings;
      openFileDialog.Filter = @"Файлы конфигурации (*.cfg)|*.cfg|Все файлы (*.*)|*.*";
      if (openFileDialog.ShowDialog(this) == DialogResult.OK)
        if (Config.Load(openFileDialog.FileName))
        {
          ShowConfig();
          Config.SaveEnabled = false;
        }
    }

    #endregion

    #region Настройки

    private void menuPreference_Click(object sender, EventArgs e)
    {
      // When preferences are accepted, the selected item's editor is rebuilt in pnlInfo.
      if (Preference.ShowPreference())
      {
        Item item = SelectedItem();
        ShowItemParams(item);
      }
    }

    #endregion

    #region Помощь

    private void menuAboutProgram_Click(object sender, EventArgs e)
    {
      About.ShowAbout();
    }

    #endregion

    #region Всплывающее меню tvItems


    private void cmExpand_Click(object sender, EventArgs e)
    {
      if (tvItems.SelectedNode == null)
        return;
      tvItems.SelectedNode.ExpandAll();
    }

    private void cmCollapse_Click(object sender, EventArgs e)
    {
      if (tvItems.SelectedNode == null)
        return;
      // With false, all descendants are collapsed too, not only the selected node.
      tvItems.SelectedNode.Collapse(false);
    }
    #endregion

    #region Всплывающее меню lbxLog

    private void cmClear_Click(object sender, EventArgs e)
    {
      lbxLog.Items.Clear();
    }

    #endregion

    #region TreeView

    private void tvItems_AfterSelect(object sender, TreeViewEventArgs e)
    {
      Item item = SelectedItem();
      // The editor is shown before SetState runs, and SetState reads the same selected item.
      ShowItemParams(item);

      if (e.Node != null)
        e.Node.Expand();

      SetState(Config.Params.UserType);
    }

    /// <summary>
    /// A right click selects the node under the cursor before the context menu opens, so the menu
    /// commands act on that node; clicking empty space leaves no selection.
    /// </summary>
    private void tvItems_MouseClick(object sender, MouseEventArgs e)
    {
      if (e.Button != MouseButtons.Right)
        return;

      TreeView tv = (TreeView) sender;
      // The cursor position is converted from screen to tree coordinates because GetNodeAt expects
      // client coordinates.
      Point point = tv.PointToClient(Cursor.Position);
      TreeNode node = tv.GetNodeAt(point);
      tv.SelectedNode = node;
    }

    #endregion

    #region Показать структуру и параметры

    /// <summary>
    /// Remembers the selected item, clears the tree and the editor panel, and rebuilds every node
    /// from the configuration. BeginUpdate/EndUpdate in finally stop a repaint for each added node,
    /// even if building throws.
    /// </summary>
    public void ShowConfig()
    {
      if (InvokeRequired)
      {
        ShowConfigHandler method = ShowConfig;
        Invoke(method);
        return;
      }

      Item oldItem = SelectedItem();

      tvItems.BeginUpdate();
      try
      {
        tvItems.Nodes.Clear();
        pnlInfo.Controls.Clear();

        // This can change the configuration itself: an AdministrationGlobal item is added under
        // the root when none exists.
        AddAdminGlobal(Config.Params.RootItem);
        AddItemsTree(Config.Params.RootItem.Items, tvItems.Nodes);

        // Reselection works by reference, so it finds the item again only if it is still in the
        // rebuilt tree.
        if (oldItem != null)
          SelectItem(oldItem);
      }
      finally
      {
        tvItems.EndUpdate();
      }
    }

    /// <summary>
    /// Searches the whole subtree under the selected item, not only its direct children.
    /// </summary>
    public Item FindSelectedItemChildByType(ItemType type)
    {
      Item item = SelectedItem();
      if (item == null || item.Items == null)
        return null;
      return FindItemByType(type, item.Items);
    }

    /// <summary>
    /// Depth-first pre-order search that returns the first match. For example, with children [A
    /// containing Energy1, Energy2] and type Energy, it returns Energy1 before reaching Energy2.
    /// </summary>
    private static Item FindItemByType(ItemType type, List<Item> itemList)
    {
      foreach (Item item in itemList)
      {
        if (item.ItemType == type)
          return item;

        if (item.Items != null)
        {
          Item childItem = FindItemByType(type, item.Items);
          if (childItem != null)
            return childItem;
        }
      }

      return null;
    }

    /// <summary>
    /// Adds an AdministrationGlobal item with default params only when the owner has none, so
    /// repeated ShowConfig calls do not duplicate it.
    /// </summary>
    private void AddAdminGlobal(Item ownerItem)
    {
      Item itemDB = Common.GetChildItem(ownerItem, ItemType.AdministrationGlobal);
      if (itemDB != null)
        return;

      AdminGlobalParams dbParams = new AdminGlobalParams();
      Common.AddAdminGlobal(ownerItem, dbParams);
    }


    /// <summary>
    /// Merges search results into the root: results whose IP address already matches an item
    /// through Common.GetItem are skipped. Each new controller gets one module item for each params
    /// type found in its result.
    /// </summary>
    private void ShowSearchResult(List<SearchControllerResult> searchResult)
    {
      if (searchResult == null)
        return;
      Item ownerItem = Config.Params.RootItem;

      Item firstController = null;
      for (int i = 0; i < searchResult.Count; i++)
      {
        Item item = Common.GetItem(searchResult[i].IpAddress, ownerItem);
        if (item == null)
        {
          ControllerParams cp = new ControllerParams();

          cp.IPAddress = searchResult[i].IpAddress;
          cp.PortTK16L = searchResult[i].PortTK16L;
          cp.PortRemoteAdmin = searchResult[i].PortRemoteAdmin;
          cp.AnswerTimeout = searchResult[i].Timeout;
          item = Common.AddController(ownerItem, ItemType.Controller, cp);
          Item itemModules = Common.GetChildItem(item, ItemType.Modules);

          // Each module is added only if its params type is present in the result, and Energy,
          // TMDA, PIKA16, RadioPort, Modbus and PLC also fill their child items from the returned
          // data.
          EnergyParams ep = (EnergyParams) GetParams(typeof (EnergyParams), searchResult[i].Params);
          if (ep != null)
          {
            Common.AddItem(itemModules, ItemType.Energy, ep);
            EnergyControl.FillEnergyItems(ep.InitEnergy, cp);
          }

          UKParams up = (UKParams) GetParams(typeof (UKParams), searchResult[i].Params);
          if (up != null)
            Common.AddItem(itemModules, ItemType.UK, up);

          TMDAParams tp = (TMDAParams) GetParams(typeof (TMDAParams), searchResult[i].Params);
          if (tp != null)
          {
            Common.AddItem(itemModules, ItemType.TMDA, tp);
            TMDAControl.FillDevicesTMDA(tp.DevicesParams, cp);
          }

          PIKA16Params p16 = (PIKA16Params) GetParams(typeof (PIKA16Params), searchResult[i].Params);
          if (p16 != null)
          {
            Common.AddItem(itemModules, ItemType.PIKA16, p16);
            PIKA16Control.FillDevicesPIKA16(p16.DevicesParams, cp);
          }

          RadioPortParams rp = (RadioPortParams) GetParams(typeof (RadioPortParams), searchResult[i].Params);
          if (rp != null)
          {
            Common.AddItem(itemModules, ItemType.RadioPort, rp);
            RadioPortControl.FillDevicesRP(rp.DevicesParams, cp);
          }

          ModbusParams md = (ModbusParams) GetParams(typeof (ModbusParams), searchResult[i].Params);
          if (md != null)
          {
            Common.AddItem(itemModules, ItemType.Modbus, md);
            ModbusControl.FillDevicesModbus(md.DevicesParams, cp);
          }

          PLCParams sp = (PLCParams) GetParams(typeof (PLCParams), searchResult[i].Params);
          if (sp != null)
          {
            Common.AddItem(itemModules, ItemType.PLC, sp);
            PLCControl.FillDevicesPLC(sp.Config, cp);
          }

          DiscoveryParams dp = (DiscoveryParams) GetParams(typeof (DiscoveryParams), searchResult[i].Params);
          if (dp != null)
            Common.AddItem(itemModules, ItemType.Discovery, dp);

          // Only newly added controllers count, so SaveEnabled is set only when at least one
          // controller was added.
          if (firstController == null)
            firstController = item;
          Config.SaveEnabled = true;
        }
      }

      SelectItem(firstController);

      ShowConfig();
    }

    /// <summary>
    /// Matches the exact runtime type, so a subclass of the requested type is not returned; a null
    /// list returns null.
    /// </summary>
    private IParams GetParams(Type type, List<IParams> paramsList)
    {
      if (paramsList == null)
        return null;

      for (int i = 0; i < paramsList.Count; i++)
      {
        if (paramsList[i].GetType() == type)
          return paramsList[i];
      }
      return null;
    }

    private Item SelectedItem()
    {
      return GetItem(tvItems.SelectedNode);
    }

    private Item GetItem(TreeNode node)
    {
      Item item = null;
      // Nodes built by AddItemsTree carry their Item in Tag; any node without one gives null.
      if (node != null && node.Tag is Item)
        item = node.Tag as Item;

      return item;
    }

    #endregion

    #region Работа с конфигруацией

    /// <summary>
    /// Handler for Config.SaveEnabledEvent; it recomputes every command state, including Save, from
    /// Config.SaveEnabled.
    /// </summary>
    private void OnSaveEnabled(bool enabled)
    {
      SetState(Config.Params.UserType);
    }

    /// <summary>
    /// Each command group is first disabled and then enabled only for matching item types, so
    /// nothing stays enabled from the previous selection.
    /// </summary>
    private void SetState(UserType userType)
    {
      if (InvokeRequired)
      {
        SetStateHandler method = SetState;
        Invoke(method, userType);
        return;
      }

      Item item = SelectedItem();

      SetCaption();

      menuSave.Enabled = Config.SaveEnabled;
      toolSave.Enabled = Config.SaveEnabled;

      menuDeleteController.Enabled = false;
      toolDeleteController.Enabled = false;
      cmDeleteController.Enabled = false;

      if (item != null)
      {
        if (item.ItemType == ItemType.Controller || item.ItemType == ItemType.ControllerModem)
        {
          menuDeleteController.Enabled = true;
          toolDeleteController.Enabled = true;
          cmDeleteController.Enabled = true;
        }
      }

      menuAddNode.Enabled = false;
      toolAddNode.Enabled = false;
      cmAddNode.Enabled = false;

      if (item != null)
      {
        if (item.ItemType == ItemType.Energy || item.ItemType == ItemType.PLC)
        {
          menuAddNode.Enabled = true;
          toolAddNode.Enabled = true;
          cmAddNode.Enabled = true;
        }
      }

      menuDeleteNode.Enabled = false;
      toolDeleteNode.Enabled = false;
      cmDeleteNode.Enabled = false;

      if (item != null)
      {
        if (item.ItemType == ItemType.PointEnergy || item.ItemType == ItemType.DevicePLC)
        {
          menuDeleteNode.Enabled = true;
          toolDeleteNode.Enabled = true;
          cmDeleteNode.Enabled = true;
        }
      }

      menuAddDevice.Enabled = false;
      toolAddDevice.Enabled = false;
      cmAddDevice.Enabled = false;
      cmPasteDeviceTi.Enabled = false;

      if (item != null)
      {
        if (item.ItemType == ItemType.PointEnergy ||
            item.ItemType == ItemType.RadioPort ||
            item.ItemType == ItemType.TMDA ||
            item.ItemType == ItemType.Modbus ||
            item.ItemType == ItemType.DevicePLC ||
            item.ItemType == ItemType.PIKA16)
        {
          menuAddDevice.Enabled = true;
          toolAddDevice.Enabled = true;
          cmAddDevice.Enabled = true;
        }

        // Since && binds tighter than ||, paste is allowed for a copied meter onto a selected
        // point, or a copied point onto a selected Energy module.
        cmPasteDeviceTi.Enabled = (cmCopyDeviceTi.Tag is Item && 
                                   (item.ItemType == ItemType.PointEnergy &&
                                     ((Item)cmCopyDeviceTi.Tag).ItemType == ItemType.MeterEnergy ||
                                    item.ItemType == ItemType.Energy &&
                                    ((Item)cmCopyDeviceTi.Tag).ItemType == ItemType.PointEnergy));
      }

      cmCopyDeviceTi.Enabled = false;
      menuDeleteDevice.Enabled = false;
      toolDeleteDevice.Enabled = false;
      cmDeleteDevice.Enabled = false;

      if (item != null)
      {
        if (item.ItemType == ItemType.MeterEnergy ||
            item.ItemType == ItemType.DeviceRP ||
            item.ItemType == ItemType.DeviceTMDA ||
            item.ItemType == ItemType.DevicePIKA16 ||
            item.ItemType == ItemType.DeviceModbus ||
            item.ItemType == ItemType.MeterPLC)
        {
          menuDeleteDevice.Enabled = true;
          toolDeleteDevice.Enabled = true;
          cmDeleteDevice.Enabled = true;
        }

        // Copy is offered only for meters and points, the two kinds cmPasteDeviceTi_Click can
        // paste.
        cmCopyDeviceTi.Enabled = item.ItemType == ItemType.MeterEnergy ||
                                 item.ItemType == ItemType.PointEnergy;
      }

      menuDeleteModem.Enabled = false;
      toolDeleteModem.Enabled = false;
      cmDeleteModem.Enabled = false;
      if (item != null && item.ItemType == ItemType.RadioModem)
      {
        menuDeleteModem.Enabled = true;
        toolDeleteModem.Enabled = true;
        cmDeleteModem.Enabled = true;
      }

      // Expand and collapse need a selected node to act on.
      cmExpand.Enabled = !(tvItems.SelectedNode == null);
      cmCollapse.Enabled = !(tvItems.SelectedNode == null);
    }

    private void SetCaption()
    {
      // With caption "Настройка TK16L" and a file named Config.cfg, the title becomes "Настройка
      // TK16L - Config.cfg"; with no file name, only the caption is shown.
      Text = _caption;
      if (Config.FileName != null && Config.FileName.Length > 0)
        Text = string.Format(@"{0} - {1}", _caption, Path.GetFileName(Config.FileName));
    }

    private void OnLog(string message)
    {
      // On the UI thread, appends the message and selects the last line so the list scrolls to the
      // newest entry.
      if (!InvokeRequired)
      {
        lbxLog.BeginUpdate();
        lbxLog.Items.Add(message);
        lbxLog.Refresh();
        lbxLog.SelectedIndex = lbxLog.Items.Count - 1;
        lbxLog.EndUpdate();
        return;
      }

      LogHandler method = OnLog;
      // From another thread, the call waits until the UI thread has added the line.
      Invoke(method, message);
    }

    /// <summary>
    /// Recursively creates one node for each item, mirroring the Item tree. Each node's Tag
    /// references its Item, and that link is what GetItem, SelectItem and UpdateNodeParams depend
    /// on.
    /// </summary>
    private void AddItemsTree(List<Item> items, TreeNodeCollection nodes)
    {
      if (items == null)
        return;

      for (int i = 0; i < items.Count; i++)
      {
        Item item = items[i];

        TreeNode node = new TreeNode(item.Name);
        node.ToolTipText = item.Description;
        node.Tag = item;
        // Types without a case keep -1, which makes the node use the tree's own ImageIndex of 0.
        node.ImageIndex = -1;
        switch (item.ItemType)
        {
          case ItemType.Controller:
          case ItemType.ControllerModem:
            node.ImageIndex = _indexImageController;
            break;
          case ItemType.Administration:
            node.ImageIndex = _indexImageAdministration;
            break;
          case ItemType.Network:
            node.ImageIndex = _indexImageNetwork;
            break;
          case ItemType.Time:
            node.ImageIndex = _indexImageTime;
            break;
          case ItemType.JournalUSPD:
            node.ImageIndex = _indexImageJournalUSPD;
            break;
          case ItemType.Energy:
            node.ImageIndex = _indexImageEnergy;
            break;
          case ItemType.PointEnergy:
            node.ImageIndex = _indexImageAccountPoints;
            break;
          case ItemType.MeterEnergy:
            node.ImageIndex = _indexImageMeter;
            break;
          case ItemType.ProfileEnergy:
            node.ImageIndex = _indexImageProfile;
            break;
          case ItemType.DrumsEnergy:
            node.ImageIndex = _indexImageDrums;
            break;
          case ItemType.JournalMeterEnergy:
            node.ImageIndex = _indexImageJournalMeter;
            break;
          case ItemType.JournalWorkEnergy:
            node.ImageIndex = _indexImageJournalWork;
            break;
          case ItemType.AdministrationGlobal:
            node.ImageIndex = _indexImageAdministration;
            break;
          case ItemType.RadioModem:
            node.ImageIndex = _indexImageRadioModem;
            break;
          case ItemType.VirtualPorts:
            node.ImageIndex = _indexImageVirtualPorts;
            break;
          case ItemType.Modules:
            node.ImageIndex = _indexImageModules;
            break;
          case ItemType.UK:
            node.ImageIndex = _indexImageUK;
            break;
          case ItemType.RadioPort:
            node.ImageIndex = _indexImageRP;
            break;
          case ItemType.DeviceRP:
            node.ImageIndex = _indexImageDeviceRP;
            break;
          case ItemType.TMDA:
            node.ImageIndex = _indexImageTMDA;
            break;
          case ItemType.DeviceTMDA:
            node.ImageIndex = _indexImageDeviceTMDA;
            break;
          case ItemType.PIKA16:
            node.ImageIndex = _indexImageTMDA;
            break;
          case ItemType.DevicePIKA16:
            node.ImageIndex = _indexImageDeviceTMDA;
            break;
          case ItemType.Modbus:
            node.ImageIndex = _indexImageModbus;
            break;
          case ItemType.DeviceModbus:
            node.ImageIndex = _indexImageDeviceModbus;
            break;
          case ItemType.Modem:
            node.ImageIndex = _indexImageModem;
            break;
          case ItemType.PLC:
            node.ImageIndex = _indexImageEnergy;
            break;
          case ItemType.DevicePLC:
            node.ImageIndex = _indexImageAccountPoints;
            break;
          case ItemType.MeterPLC:
            node.ImageIndex = _indexImageMeter;
            break;
          case ItemType.DrumsPLC:
            node.ImageIndex = _indexImageDrums;
            break;
          case ItemType.PowerStorePLC:
          case ItemType.PowerStore:
            node.ImageIndex = _indexImageJournalWork;
            break;
          case ItemType.TariffStorePLC:
          case ItemType.TariffStore:
            node.ImageIndex = _indexImageJournalWork;
            break;
          case ItemType.WorkStorePLC:
            node.ImageIndex = _indexImageJournalWork;
            break;
          case ItemType.TopologyPLC:
            node.ImageIndex = _indexImageDrums;
            break;
          case ItemType.ProfileStorePLC:
            node.ImageIndex = _indexImageProfile;
            break;
          case ItemType.MeterStorePLC:
            node.ImageIndex = _indexImageJournalWork;
            break;
          case ItemType.CommandStorePLC:
          case ItemType.CommandStore:
            node.ImageIndex = _indexImageJournalWork;
            break;
          case ItemType.Script:
          case ItemType.ScriptEditor:
            node.ImageIndex = _indexImageScript;
            break;
          case ItemType.Discovery:
            node.ImageIndex = _indexImageDiscovery;
            break;
        }
        // The selected image mirrors the normal one, so a node's icon does not change when it is
        // selected.
        node.SelectedImageIndex = node.ImageIndex;
        nodes.Add(node);
        // Applies the bold state of the item's params without walking up, because parent nodes
        // already exist and the children are added next.
        UpdateNodeParams(node, false);

        AddItemsTree(item.Items, node.Nodes);
      }
    }

    /// <summary>
    /// Clears the selection first, so a null item or one not in the tree leaves nothing selected.
    /// </summary>
    private void SelectItem(Item item)
    {
      tvItems.SelectedNode = null;
      if (item == null)
        return;

      SelectItem(tvItems.Nodes, item);

      if (tvItems.SelectedNode != null)
        tvItems.SelectedNode.Expand();
    }

    /// <summary>
    /// Depth-first search that compares Tag by reference; after a direct match the loop stops, but
    /// a match found in a subtree does not stop scanning the remaining siblings.
    /// </summary>
    private void SelectItem(TreeNodeCollection nodes, Item item)
    {
      if (nodes == null)
        return;

      for (int i = 0; i < nodes.Count; i++)
      {
        if (nodes[i].Tag == item)
        {
          tvItems.SelectedNode = nodes[i];
          // Selecting a node also raises AfterSelect, which shows the editor as well; the explicit
          // call here shows it again.
          ShowItemParams(item);
          break;
        }

        SelectItem(nodes[i].Nodes, item);
      }
    }

    /// <summary>
    /// Clears the panel and shows the item's own editor; a null item leaves the panel empty.
    /// </summary>
    private void ShowItemParams(Item item)
    {
      pnlInfo.Controls.Clear();
      if (item == null)
        return;

      // A meter editor receives every sibling item under the Energy module except itself. For
      // example, points P1 [M1, M2] and P2 [M3] give [M2, M3] when M1 is shown. This needs the
      // meter to have both an owner and a grand-owner.
      if (item.ItemType == ItemType.MeterEnergy)
      {
        List<Item> itemExistList = new List<Item>();
        foreach (Item itemHidden in item.OwnerItem.OwnerItem.Items)
        {
          foreach (Item itemExist in itemHidden.Items)
          {
            if (itemExist != item)
              itemExistList.Add(itemExist);
          }
        }

        // The cast assumes that MeterEnergy items always carry MeterEnergyParams.
        MeterEnergyParams mep = (MeterEnergyParams) item.ItemParams;
        mep.Show(pnlInfo, this, itemExistList, item);
        return;
      }

      if (item.ItemParams is IParams)
        (item.ItemParams as IParams).Show(pnlInfo, this);
    }

    /// <summary>
    /// Each Add helper follows the same pattern: check the owner type, show the dialog, add the
    /// item, then flag the owning module changed through SetChangeParams with the module's
    /// ItemType.
    /// </summary>
    private Item AddPointEnergy(Item itemEnergy)
    {
      if (itemEnergy == null || itemEnergy.ItemType != ItemType.Energy)
        return null;

      PointEnergyParams pep;
      if (!AddPoint.ShowAddPoint(out pep))
        return null;

      Item itemPoint = null;
      // Common.AddPoint can refuse the new point; the false result is passed on as null, so the
      // menu handler changes nothing.
      if (!Common.AddPoint(itemEnergy, pep, true, out itemPoint))
        return null;

      Common.SetChangeParams(true, pep, ItemType.Energy);

      return itemPoint;
    }

    private Item AddMeterEnergy(Item itemPoint)
    {
      if (itemPoint == null || itemPoint.ItemType != ItemType.PointEnergy)
        return null;

      // The instance created here is replaced by the dialog's out value.
      MeterEnergyParams mep = new MeterEnergyParams();
      if (!AddMeter.ShowAddMeter(out mep))
        return null;

      Item itemMeter = null;
      if (!Common.AddMeter(itemPoint, mep, true, out itemMeter))
        return null;

      Common.SetChangeParams(true, mep, ItemType.Energy);

      return itemMeter;
    }

    private Item AddRadioPort(Item itemRadioPort)
    {
      if (itemRadioPort == null || itemRadioPort.ItemType != ItemType.RadioPort)
        return null;

      DeviceRPParams dRP = new DeviceRPParams();
      if (!AddDeviceRP.ShowAddDeviceRP(out dRP))
        return null;

      Item itemDeviceRP = Common.AddItem(itemRadioPort, ItemType.DeviceRP, dRP);

      Common.SetChangeParams(true, dRP, ItemType.RadioPort);
      return itemDeviceRP;
    }

    private Item AddTMDA(Item itemTMDA)
    {
      if (itemTMDA == null || itemTMDA.ItemType != ItemType.TMDA)
        return null;

      DeviceTMDAParams dTMDA = new DeviceTMDAParams();
      if (!AddDeviceTMDA.ShowAddDeviceTMDA(out dTMDA))
        return null;

      Item itemDeviceTMDA = Common.AddItem(itemTMDA, ItemType.DeviceTMDA, dTMDA);

      Common.SetChangeParams(true, dTMDA, ItemType.TMDA);
      return itemDeviceTMDA;
    }
    private Item AddPIKA16(Item itemPIKA16)
    {
      if (itemPIKA16 == null || itemPIKA16.ItemType != ItemType.PIKA16)
        return null;

      DevicePIKA16Params dPIKA16 = new DevicePIKA16Params();
      if (!AddDevicePIKA16.ShowAddDevicePIKA16(out dPIKA16))
        return null;

      Item itemDevicePIKA16 = Common.AddItem(itemPIKA16, ItemType.DevicePIKA16, dPIKA16);

      Common.SetChangeParams(true, dPIKA16, ItemType.PIKA16);
      return itemDevicePIKA16;
    }

    private Item AddModbus(Item itemModbus)
    {
      if (itemModbus == null || itemModbus.ItemType != ItemType.Modbus)
        return null;

      DeviceModbusParams dModbus = new DeviceModbusParams();
      if (!AddDeviceModbus.ShowAddDeviceModbus(out dModbus))
        return null;

      Item itemDeviceModbus = Common.AddItem(itemModbus, ItemType.DeviceModbus, dModbus);

      Common.SetChangeParams(true, dModbus, ItemType.Modbus);
      return itemDeviceModbus;
    }

    private Item AddDevicePLC(Item itemPLC)
    {
      if (itemPLC == null || itemPLC.ItemType != ItemType.PLC)
        return null;

      DevicePLCParams dPLC = new DevicePLCParams();
      if (!ClientTK16L.Modules.PLC.AddDevicePLC.ShowAddDevicePLC(out dPLC))
        return null;

      Item itemDevicePLC = null;
      if (!Common.AddDevicePLC(itemPLC, dPLC, true, out itemDevicePLC))
        return null;

      Common.SetChangeParams(true, dPLC, ItemType.PLC);

      return itemDevicePLC;
    }

    private Item AddMeterPLC(Item itemDevice)
    {
      if (itemDevice == null || itemDevice.ItemType != ItemType.DevicePLC)
        return null;

      MeterPLCParams mep = new MeterPLCParams();
      if (!ClientTK16L.Modules.PLC.AddMeterPLC.ShowAddMeter(out mep))
        return null;

      Item itemMeter = null;
      if (!Common.AddMeterPLC(itemDevice, mep, true, out itemMeter))
        return null;

      Common.SetChangeParams(true, mep, ItemType.PLC);

      return itemMeter;
    }

    #endregion

    #region Инициализация

    private void Init()
    {
      // Set first so that code reached while loading can use Main.This.
      _main = this;
      Common.LogEvent += OnLog;
      // Assigned rather than added, so it replaces any handler set earlier on that LogEvent.
      RemoteAdmin.Client.Common.LogEvent = OnLog;
      // Handlers are registered before Config.Load so that log messages and save-state changes
      // during loading reach the form.
      Config.SaveEnabledEvent += OnSaveEnabled;

      Config.Load(Settings.AppParams.ConfigFileName);
      ShowConfig();

      // The caption is captured before SetState, because SetState calls SetCaption, which builds
      // the title from it.
      _caption = Text;
      SetState(Config.Params.UserType);
    }

    #endregion

    #region PasteCopyDevice

    private void cmCopyDeviceTi_Click(object sender, EventArgs e)
    {
      Item i = SelectedItem();
      if (i == null)
        return;

      if (i.ItemType != ItemType.MeterEnergy && i.ItemType != ItemType.PointEnergy)
        return;

      // Only the reference is stored; the values are serialized at paste time, so edits made after
      // copying appear in the pasted copy.
      cmCopyDeviceTi.Tag = i; 
    }

    private void cmPasteDeviceTi_Click(object sender, EventArgs e)
    {
      if (cmCopyDeviceTi.Tag==null)
        return;

      Item i = SelectedItem();
      if (i == null)
        return;

      // A selected point receives a copy of a meter; a selected Energy module receives a copy of a
      // point, handled further down.
      if (i.ItemType == ItemType.PointEnergy)
      {
        
        // If the copied item is a point while a point is selected, this is null and nothing is
        // pasted.
        MeterEnergyParams mep = ((Item) cmCopyDeviceTi.Tag).ItemParams as MeterEnergyParams;
        if (mep == null)
          return;

        try
        {
          // An XML serializer round trip produces a separate deep copy, so the pasted meter shares
          // no objects with the source.
          System.Xml.Serialization.XmlSerializer xsTemp = new System.Xml.Serialization.XmlSerializer(typeof(MeterEnergyParams));

          MemoryStream ms = new MemoryStream();

          xsTemp.Serialize(ms, mep);

          ms.Position = 0;

          MeterEnergyParams mepNew = (MeterEnergyParams)xsTemp.Deserialize(ms);

          // Only the low 32 bits of Ticks are kept, giving a suffix from 0 to 4294967295; low bits
          // of 305419896 give "Copy305419896".
          mepNew.SerialNumber = "Copy" + (DateTime.Now.Ticks & 0xFFFFFFFF);

          Item itemMeter = null;
          if (!Common.AddMeter(i, mepNew, true, out itemMeter))
            return;

          Common.SetChangeParams(true, mepNew, ItemType.Energy);

          ShowConfig();

          SelectItem(itemMeter);
          Config.SaveEnabled = true;
        }
        catch
        {
          // Any failure in copying or adding shows one generic message, and the configuration
          // stays as it was before the add.
          MessageBox.Show("Ошибка копировать/вставить устройство");
        }

        return;
      }


      i = SelectedItem();
      if (i == null)
        return;

      if (i.ItemType != ItemType.Energy)
        return;

      PointEnergyParams pep = ((Item)cmCopyDeviceTi.Tag).ItemParams as PointEnergyParams;

      if (pep == null)
        return;

      try
      {
        System.Xml.Serialization.XmlSerializer xsTemp = new System.Xml.Serialization.XmlSerializer(typeof(PointEnergyParams));

        MemoryStream ms = new MemoryStream();

        xsTemp.Serialize(ms, pep);

        ms.Position = 0;

        PointEnergyParams pepNew = (PointEnergyParams)xsTemp.Deserialize(ms);

        // Masking with 0xFFFF keeps the suffix between 0 and 65535, so an ID "P1" with low bits
        // 4660 becomes "P1_copy4660".
        pepNew.ID = pepNew.ID + "_copy" + (DateTime.Now.Ticks & 0xFFFF);

        Item itemPoint = null;
        if (!Common.AddPoint(i, pepNew, true, out itemPoint))
          return;

        Common.SetChangeParams(true, pepNew, ItemType.Energy);

        ShowConfig();

        SelectItem(itemPoint);
        Config.SaveEnabled = true;
      }
      catch
      {
        MessageBox.Show("Ошибка копировать/вставить узел");
      }
    }


    #endregion

    
    private void menuHangup_Click(object sender, EventArgs e)
    {
      // Disconnects the shared static GSM connection, if one has been created.
      if (ControllerParams.GSMTranster != null)
        ControllerParams.GSMTranster.Disconnect();
    }


    /// <summary>
    /// Delegate types that Invoke uses to re-enter OnLog, UpdateParams and UpdateConfig on the UI
    /// thread.
    /// </summary>
    private delegate void LogHandler(string message);

    private delegate void UpdateHandler();
  }
}
