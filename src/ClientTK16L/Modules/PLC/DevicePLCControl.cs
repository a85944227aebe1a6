/*
 * A Windows Forms editor for one M225 concentrator's settings, shown in a PropertyGrid, along with
 * the serializable parameter holder and a flat edit model. DevicePLCParams.Show calls the static
 * ShowData, which docks a single shared control into the owner and calls Init; Init stores the
 * caller's parameters and update callback, and ShowParamsPLC copies the device fields into
 * EditPLCParams and binds that to the grid. When the grid reports a real change, EditToParams
 * writes the whole model back, marks the device changed and enables saving. Working hours are kept
 * as a 64-bit half-hour mask and edited as a list of start/end intervals.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization;
using static Quarerio.Energy.PLC.IO.PLC_DESC;
using Quarerio.Protocols.TK16LEnergy;
using Quarerio.Common.Shared;
using ClientTK16L.PropertyGrid;

namespace ClientTK16L.Modules.PLC
{
  /// <summary>
  /// The control keeps no per-device state of its own beyond the fields set in Init, so the same
  /// instance can be pointed at a different device each time ShowData runs.
  /// </summary>
  public class DevicePLCControl : UserControl
  {
    /// <summary>
    /// Контроллер всей конфигурации
    /// </summary>
    private ControllerBase _controller;
    /// <summary>
    /// Параметры устройства
    /// </summary>
    private DevicePLCParams _devicePLCParams = new DevicePLCParams();
    /// <summary>
    /// Удобная модель параметров для редактирования
    /// </summary>
    private EditPLCParams _editPLCParams = new EditPLCParams();
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.ImageList imageList;
    private System.Windows.Forms.GroupBox groupBox1;
    private System.Windows.Forms.PropertyGrid propsDeviceParams;
    private System.Windows.Forms.Splitter splitter1;


    /// <summary>
    /// Изменен объект для редактирования
    /// </summary>
    private IUpdateParams _updateParams;

    /// <summary>
    /// One instance shared by every ShowData call, created when the type is first used; showing
    /// another device re-runs Init on it and replaces the previous device's fields and model
    /// contents.
    /// </summary>
    static private DevicePLCControl _devicePLCControl = new DevicePLCControl();

    /// <summary>
    /// Конструктор 
    /// </summary>
    public DevicePLCControl()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Показать параметры устройства в графическом интерфейсе
    /// </summary>
    /// <param name="ownerControl">Владелец графического интерфейса</param>
    /// <param name="devicePLCParams">Параметры устройства</param>
    public static void ShowData(Control ownerControl, ref DevicePLCParams devicePLCParams, IUpdateParams updateParams)
    {
      // With a null owner or null parameters nothing happens, and whatever the owner already shows
      // is left in place.
      if (ownerControl == null || devicePLCParams == null)
        return;
      // The owner's other controls are removed so this editor fills it alone.
      ownerControl.Controls.Clear();
      ownerControl.Controls.Add(_devicePLCControl);
      _devicePLCControl.Dock = DockStyle.Fill;
      // Init runs after docking, so the grid is filled while already placed in the owner.
      _devicePLCControl.Init(ref devicePLCParams, updateParams);
    }

    /// <summary>
    /// После изменения значения в графическом интерфейсе
    /// </summary>
    private void propsDeviceParams_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
    {

      // Only a change that Common.IsValueChanged accepts is written back; other edits just fall
      // through to the refresh below.
      if (Common.IsValueChanged(e))
      {
        //Значение было изменено
        EditToParams(_editPLCParams, ref _devicePLCParams);
        // Runs after EditToParams so the change flag and the update callback see the new values.
        SetChangeParams(true);
        Config.SaveEnabled = true;
      }

      // Always redraws the grid from the edit model, including after edits that were not accepted
      // as changes.
      propsDeviceParams.Refresh();
    }

    /// <summary>
    /// Установить изменения параметров
    /// </summary>
    /// <param name="isChange"></param>
    void SetChangeParams(bool isChange)
    {
      // The update callback is optional; with a null _updateParams only the change flag is set.
      Common.SetChangeParams(isChange, _devicePLCParams, ItemType.PLC);
      if (_updateParams != null)
      {
        _updateParams.UpdateParams();
      }
    }

    /// <summary>
    /// Показать параметры PLC
    /// </summary>
    void ShowParamsPLC()
    {
      ParamsToEdit(_devicePLCParams, ref _editPLCParams);
      // The handler is put on a static hook of NotifyCollectionEditor, the editor used by
      // WorkPeriodList, so edits made in the interval collection dialog reach the same write-back
      // path as ordinary grid edits.
      ClientTK16L.PropertyGrid.NotifyCollectionEditor.PropertyValueChanged = propsDeviceParams_PropertyValueChanged;
      // The model is bound only after ParamsToEdit has filled it, so the grid never shows stale
      // values from a previously shown device.
      propsDeviceParams.SelectedObject = _editPLCParams;
    }

    /// <summary>
    /// Параметры в модель для показа в редакторе
    /// </summary>
    /// <param name="devicePLCParams">Параметры устройства</param>
    /// <param name="editPLCParams">Модель для редактирования</param>
    private void ParamsToEdit(DevicePLCParams devicePLCParams, ref EditPLCParams editPLCParams)
    {
      editPLCParams.ID = devicePLCParams.DeviceParams.Id;
      editPLCParams.Password = devicePLCParams.DeviceParams.Password;
      editPLCParams.Desc = devicePLCParams.DeviceParams.Desc;

      editPLCParams.DataLive = devicePLCParams.DeviceParams.DataLive;

      // The stored integer becomes a checkbox: only a value above zero reads as true, while zero
      // or a negative value reads as false.
      editPLCParams.DoTimeSync = false;
      if (devicePLCParams.DeviceParams.DoTimeSync > 0)
        editPLCParams.DoTimeSync = true;
      editPLCParams.MaxDtDelta = devicePLCParams.DeviceParams.MaxDtDelta;

      editPLCParams.RsLinkId = devicePLCParams.DeviceParams.RsLinkId;

      editPLCParams.TkLine.LineType = devicePLCParams.DeviceParams.TkLine.LineType;
      // RsNumber is the default line number; RS232 replaces it with ComNumber and IP485 with
      // IP485LineNumber. For example, an RS232 line with ComNumber 3 is shown as LineNumber 3.
      editPLCParams.TkLine.LineNumber = devicePLCParams.DeviceParams.TkLine.RsNumber;
      if (devicePLCParams.DeviceParams.TkLine.LineType == LineType.RS232)
        editPLCParams.TkLine.LineNumber = devicePLCParams.DeviceParams.TkLine.ComNumber;
      if (devicePLCParams.DeviceParams.TkLine.LineType == LineType.IP485)
        editPLCParams.TkLine.LineNumber = devicePLCParams.DeviceParams.TkLine.IP485LineNumber;
      editPLCParams.TkLine.IPAddress = devicePLCParams.DeviceParams.TkLine.IP;
      editPLCParams.TkLine.TcpPort = devicePLCParams.DeviceParams.TkLine.TcpPort;
      // The device type is not stored as its own field; it is derived from the saved TCP port,
      // mirroring Common.GetTcpPort in EditToParams.
      editPLCParams.TkLine.DeviceType = Common.GetDeviceType(devicePLCParams.DeviceParams.TkLine.TcpPort);

      List<Item> meterList = new List<Item>();
      // The meter count comes from the configuration tree: this device's item is located under the
      // root item, and its MeterPLC children are collected. The lookup uses the _devicePLCParams
      // field, which is the same object as the parameter when called from ShowParamsPLC.
      Item plcItem = Common.GetChildItem(Config.Params.RootItem, _devicePLCParams);
      Common.GetChildItemList(plcItem, ItemType.MeterPLC, meterList);
      // Shown read-only in the grid and never written back by EditToParams.
      editPLCParams.CountMeters = meterList.Count;

      // The mask is decoded into the model's existing list, which WorkPeriodToEdit clears first.
      WorkPeriodToEdit(devicePLCParams.DeviceParams.WorkMask, editPLCParams.WorkPeriodList);

      editPLCParams.M225Type = devicePLCParams.DeviceParams.Type;
      editPLCParams.Plc3HighSpeed = devicePLCParams.DeviceParams.Plc3HighSpeed > 0;
      editPLCParams.Plc3PhaseAOnly = devicePLCParams.DeviceParams.Plc3PhaseAOnly > 0;
      editPLCParams.Plc3MaxHops = devicePLCParams.DeviceParams.Plc3MaxHops;
      editPLCParams.Plc3ScanPeriod = devicePLCParams.DeviceParams.Plc3ScanPeriod;
    }

    /// <summary>
    /// Модель для редактирования в параметры
    /// </summary>
    /// <param name="editPLCParams">Модель для редактирования</param>
    /// <param name="devicePLCParams">Параметры устройства</param>
    private void EditToParams(EditPLCParams editPLCParams, ref DevicePLCParams devicePLCParams)
    {
      // Every device field is overwritten from the model, not just the property that changed, so
      // the model must have been filled by ParamsToEdit beforehand.
      devicePLCParams.DeviceParams.Id = editPLCParams.ID;
      devicePLCParams.DeviceParams.Password = editPLCParams.Password;
      devicePLCParams.DeviceParams.Desc = editPLCParams.Desc;

      devicePLCParams.DeviceParams.DataLive = editPLCParams.DataLive;

      devicePLCParams.DeviceParams.DoTimeSync = 0;
      if (editPLCParams.DoTimeSync)
        devicePLCParams.DeviceParams.DoTimeSync = 1;

      devicePLCParams.DeviceParams.MaxDtDelta = editPLCParams.MaxDtDelta;

      devicePLCParams.DeviceParams.RsLinkId = editPLCParams.RsLinkId;

      devicePLCParams.DeviceParams.TkLine.LineType = editPLCParams.TkLine.LineType;
      // RsNumber always receives the line number, whatever the line type; RS232 and IP485 also set
      // their own field, and the other type-specific numbers keep their old values.
      devicePLCParams.DeviceParams.TkLine.RsNumber = editPLCParams.TkLine.LineNumber;
      if (editPLCParams.TkLine.LineType == LineType.RS232)
        devicePLCParams.DeviceParams.TkLine.ComNumber = editPLCParams.TkLine.LineNumber;
      if (editPLCParams.TkLine.LineType == LineType.IP485)
        devicePLCParams.DeviceParams.TkLine.IP485LineNumber = editPLCParams.TkLine.LineNumber;
      devicePLCParams.DeviceParams.TkLine.IP = editPLCParams.TkLine.IPAddress;
      // Only a TCPIP line keeps the port typed by the user; for every other type the port is
      // computed from the line number and device type, so any TcpPort typed for those types is
      // replaced.
      if (editPLCParams.TkLine.LineType == LineType.TCPIP)
      {
        devicePLCParams.DeviceParams.TkLine.TcpPort = editPLCParams.TkLine.TcpPort;
      }
      else
      {
        devicePLCParams.DeviceParams.TkLine.TcpPort = Common.GetTcpPort(editPLCParams.TkLine.LineNumber, editPLCParams.TkLine.DeviceType);
      }

      UInt64 workPeriod;
      // The mask is rebuilt from scratch from the interval list, so deleting an interval clears
      // its bits.
      EditToWorkPeriod(editPLCParams.WorkPeriodList,out workPeriod);
      devicePLCParams.DeviceParams.WorkMask = workPeriod;

      devicePLCParams.DeviceParams.Type = editPLCParams.M225Type;
      // The checkboxes go back as 1 or 0, matching the greater-than-zero test used in
      // ParamsToEdit.
      devicePLCParams.DeviceParams.Plc3HighSpeed = editPLCParams.Plc3HighSpeed?1:0;
      devicePLCParams.DeviceParams.Plc3PhaseAOnly = editPLCParams.Plc3PhaseAOnly?1:0;
      devicePLCParams.DeviceParams.Plc3MaxHops = editPLCParams.Plc3MaxHops;
      devicePLCParams.DeviceParams.Plc3ScanPeriod = editPLCParams.Plc3ScanPeriod;
      
    }

    /// <summary>
    /// Turns a half-hour bit mask into intervals: bit i set means slot i is active. Each run of
    /// consecutive set bits becomes one interval, whose start is the run's first bit and whose end
    /// is one past its last bit. For example, bits 1, 2 and 3 give Start=(HalfHour)1 and
    /// End=(HalfHour)4, provided both values are defined. A run touching both ends of the mask
    /// gives two intervals rather than one wrapped interval.
    /// </summary>
    void WorkPeriodToEdit(UInt64 workPeriod, List<EditWorkPeriod> editWorkPeriodList)
    {
      if (editWorkPeriodList == null)
        return;
      editWorkPeriodList.Clear();

      // Starts at -1 because the index is incremented at the top of each pass.
      int hhIn30Min = -1;
      while (hhIn30Min < 64)
      {
        hhIn30Min++;
        if ((workPeriod & ((UInt64)1 << hhIn30Min)) != 0)
        {
          EditWorkPeriod editWorkPeriod = new EditWorkPeriod();
          // A run is only recorded when both its start slot and the slot after it are defined
          // HalfHour values; otherwise that bit produces no interval.
          if (Enum.IsDefined(typeof(HalfHour), hhIn30Min) && Enum.IsDefined(typeof(HalfHour), hhIn30Min + 1))
          {
            editWorkPeriod.StartPeriod = (HalfHour)hhIn30Min;
            editWorkPeriod.EndPeriod = (HalfHour)(hhIn30Min + 1);
            // Extends the current interval while the following bits stay set; the first clear bit
            // ends the run, and the outer loop resumes after it.
            while (hhIn30Min < 64)
            {
              hhIn30Min++;
              if ((workPeriod & ((UInt64)1 << hhIn30Min)) == 0)
                break;
              // The end only advances to defined HalfHour values, so it stops at the last defined
              // value even if more bits are set.
              if (Enum.IsDefined(typeof(HalfHour), hhIn30Min + 1))
                editWorkPeriod.EndPeriod = (HalfHour)(hhIn30Min + 1);
            }
            editWorkPeriodList.Add(editWorkPeriod);
          }
        }
      }
    }

    /// <summary>
    /// Turns the interval list back into a mask by testing every defined HalfHour value against
    /// every interval and OR-ing in the matching bits. Overlapping or duplicate intervals just set
    /// the same bits again, and a null or empty list gives 0.
    /// </summary>
    void EditToWorkPeriod(List<EditWorkPeriod> editWorkPeriodList, out UInt64 workPeriod)
    {
      // Cleared first so that a null list yields an empty mask rather than an unassigned out
      // value.
      workPeriod = 0;
      if (editWorkPeriodList == null)
        return;
      Array array = Enum.GetValues(typeof(HalfHour));
      if (array == null)
        return;
      for (int i = 0; i < editWorkPeriodList.Count; i++)
      {
        for (int j = 0; j < array.Length; j++)
        {
          HalfHour halfHour = (HalfHour)array.GetValue(j);
          bool bIn = false;
          // When Start <= End the interval is [Start, End), so equal Start and End select nothing.
          // Otherwise it wraps past the end of the day, taking values from Start upward plus those
          // below End. For example, Start=(HalfHour)46 and End=(HalfHour)2 select 46 and above,
          // plus 0 and 1.
          if (editWorkPeriodList[i].StartPeriod <= editWorkPeriodList[i].EndPeriod)
            bIn = halfHour >= editWorkPeriodList[i].StartPeriod && halfHour < editWorkPeriodList[i].EndPeriod;
          else
            bIn = halfHour >= editWorkPeriodList[i].StartPeriod || halfHour < editWorkPeriodList[i].EndPeriod;
          if (bIn)
          {
            // The bit position is the enum's numeric value, matching the index WorkPeriodToEdit
            // uses when it reads bits.
            workPeriod = workPeriod | ((UInt64)1 << ((byte)halfHour));
          }
        }
      }
    }

    /// <summary>
    /// Инициализация 
    /// </summary>
    private void Init(ref DevicePLCParams devicePLCParams, IUpdateParams updateParams)
    {
      // DevicePLCParams is a class, so the control keeps a reference and edits the caller's object
      // in place.
      _devicePLCParams = devicePLCParams;
      _updateParams = updateParams;

      // Looks up the controller that owns this device's configuration.
      _controller = Common.GetController(_devicePLCParams);

      // Must run after the fields above are set, because ShowParamsPLC and ParamsToEdit read
      // _devicePLCParams.
      ShowParamsPLC();
    }

    /// <summary>
    /// Освобождаем занятые ресурсы.
    /// </summary>
    /// <param name="disposing"></param>
    protected override void Dispose(bool disposing)
    {
      // components holds the image list; the child controls are disposed through the base class.
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Component Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DevicePLCControl));
      this.imageList = new System.Windows.Forms.ImageList(this.components);
      this.groupBox1 = new System.Windows.Forms.GroupBox();
      this.propsDeviceParams = new System.Windows.Forms.PropertyGrid();
      this.splitter1 = new System.Windows.Forms.Splitter();
      this.groupBox1.SuspendLayout();
      this.SuspendLayout();
      // 
      // imageList
      // 
      this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
      this.imageList.TransparentColor = System.Drawing.Color.Magenta;
      this.imageList.Images.SetKeyName(0, "refresh_16.bmp");
      this.imageList.Images.SetKeyName(1, "pencil_16.bmp");
      // 
      // groupBox1
      // 
      this.groupBox1.Controls.Add(this.propsDeviceParams);
      this.groupBox1.Dock = System.Windows.Forms.DockStyle.Left;
      this.groupBox1.Location = new System.Drawing.Point(0, 0);
      this.groupBox1.Name = "groupBox1";
      this.groupBox1.Size = new System.Drawing.Size(350, 336);
      this.groupBox1.TabIndex = 0;
      this.groupBox1.TabStop = false;
      this.groupBox1.Text = "Параметры концентратора";
      // 
      // propsDeviceParams
      // 
      this.propsDeviceParams.Dock = System.Windows.Forms.DockStyle.Fill;
      this.propsDeviceParams.HelpBackColor = System.Drawing.SystemColors.Info;
      this.propsDeviceParams.Location = new System.Drawing.Point(3, 16);
      this.propsDeviceParams.Name = "propsDeviceParams";
      this.propsDeviceParams.Size = new System.Drawing.Size(344, 317);
      this.propsDeviceParams.TabIndex = 16;
      this.propsDeviceParams.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this.propsDeviceParams_PropertyValueChanged);
      // 
      // splitter1
      // 
      this.splitter1.Location = new System.Drawing.Point(350, 0);
      this.splitter1.Name = "splitter1";
      this.splitter1.Size = new System.Drawing.Size(3, 336);
      this.splitter1.TabIndex = 18;
      this.splitter1.TabStop = false;
      // 
      // DevicePLCControl
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.AutoScroll = true;
      this.Controls.Add(this.splitter1);
      this.Controls.Add(this.groupBox1);
      this.Name = "DevicePLCControl";
      this.Size = new System.Drawing.Size(590, 336);
      this.groupBox1.ResumeLayout(false);
      this.ResumeLayout(false);

    }
    #endregion
  }

  /// <summary>
  /// Параметры устройства
  /// </summary>
  [Serializable, DataAttribute]
  [Quarerio.Common.Shared.ExcludeObfuscation]
  public class DevicePLCParams : IParams
  {
    /// <summary>
    /// Признак изменения параметров
    /// </summary>
    private bool _isParamsChange;

    /// <summary>
    /// Параметры устройства
    /// </summary>
    [XmlElement(Namespace = @"Quarerio.Energy.PLC.IO.PLC_DESC")]
    public Quarerio.Energy.PLC.IO.PLC_DESC.M225 DeviceParams = new Quarerio.Energy.PLC.IO.PLC_DESC.M225();

    /// <summary>
    /// Показать параметры устройства в графическом интерфейсе
    /// </summary>
    /// <param name="ownerControl">Владелец графического интерфейса</param>
    /// <param name="updateParams">Интерфейс для информирования об обновлении параметров</param>
    public void Show(Control ownerControl, IUpdateParams updateParams)
    {
      // A local copy of the reference is needed because this cannot be passed by ref inside a
      // class.
      DevicePLCParams devicePLCParams = this;
      DevicePLCControl.ShowData(ownerControl, ref devicePLCParams, updateParams);
    }
    /// <summary>
    /// Имя устройсва
    /// </summary>
    public string Name
    {
      // The tree label is built from the device Id, for example "M225 (5)" for Id 5.
      get { return string.Format("M225 ({0})", DeviceParams.Id); }
    }
    /// <summary>
    /// Описание устройства в дереве
    /// </summary>
    public string Tooltip
    {
      get { return string.Format("Концентратор M225. Идентификатор {0}", DeviceParams.Id); }
    }
    /// <summary>
    /// Данные
    /// </summary>
    [XmlIgnore]
    public DataTable Data
    {
      // No table data belongs to this device: the getter always returns null, the setter discards
      // its value, and XmlIgnore keeps the property out of the serialized configuration.
      get { return null; }
      set { }
    }

    /// <summary>
    /// Признак изменения параметров
    /// </summary>
    public bool IsParamsChange
    {
      // Plain storage of the change flag; this file sets it only through Common.SetChangeParams.
      get { return _isParamsChange; }
      set { _isParamsChange = value; }
    }
  }

  /// <summary>
  /// Быстрая модель отдельного устройства для его редактирования
  /// </summary>
  [ExcludeObfuscation]
  [TypeConverter(typeof(PropertySorter))]
  public class EditPLCParams : FilterablePropertyBase
  {
    /// <summary>
    /// Идентификатор
    /// </summary>
    [PropertyOrder(10)]
    [Settings(MinValue = 0, MaxValue = int.MaxValue)]
    [DisplayName("Идентификатор")]
    [Description("Идентификатор устройства")]
    [Category("Параметры")]
    public int ID { get; set; }

    /// <summary>
    /// Описание
    /// </summary>
    [Category("Параметры"), DisplayName("Описание")]
    [Description("Описание концентратора")]
    [PropertyOrder(20)]
    public string Desc { get; set; }

    /// <summary>
    /// Пароль
    /// </summary>
    [Description("Пароль доступа к концентратору")]
    [DisplayName("Пароль")]
    [PasswordPropertyText(true)]
    [Category("Параметры")]
    [PropertyOrder(30)]
    public string Password { get; set; }

    /// <summary>
    /// Синхронизировать часы концентратора с часами контроллера
    /// </summary>
    [PropertyOrder(40)]
    [DisplayName("Устанавливать время")]
    [Description("Устанавливать время концентратору")]
    [Category("Параметры")]
    public Boolean DoTimeSync { get; set; }

    /// <summary>
    /// Глубина хранения данных по устройству
    /// </summary>
    [PropertyOrder(50)]
    [Settings(MinValue = 1, MaxValue = 120)]
    [Category("Параметры"),DisplayName("Глубина хранения, сут")]
    [Description("Глубина хранения данных по счетчикам, сут")]
    public int DataLive { get; set; }

    /// <summary>
    /// Максимальное расхождение времени часов концентратора и часов контроллера
    /// </summary>
    [Settings(MinValue = 15, MaxValue = 24 * 60)]
    [Description("Максимальное расхождение часов концентратора от часов контроллера, мин")]
    [PropertyOrder(60)]
    [DisplayName("Максимальное расхождение, мин")]
    [Category("Параметры")]
    public int MaxDtDelta { get; set; }

    /// <summary>
    /// Идентификатор связи
    /// </summary>
    [PropertyOrder(70)]
    [Description("Связной номер концентратора")]
    [Category("Параметры")]
    [Settings(MinValue = 0, MaxValue = int.MaxValue)]
    [DisplayName("Связной номер")]
    public int RsLinkId { get; set; }

    /// <summary>
    /// Created with the model so TkLine is not null unless it is assigned null; ParamsToEdit fills
    /// this instance rather than replacing it.
    /// </summary>
    private EditLineAddress _lineAddress = new EditLineAddress();

    /// <summary>
    /// Линия
    /// </summary>
    [DisplayName("Адрес линии")]
    [Category("Параметры")]
    [PropertyOrder(80)]
    [Description("Адрес линии доступа к концентратору")]
    public EditLineAddress TkLine
    {
      get { return _lineAddress; }
      set { _lineAddress = value; }
    }

    /// <summary>
    /// Кол-во счетчиков PLC
    /// </summary>
    [DisplayName("Кол-во счетчиков")]
    [Enabled(false)]
    [Description("Количество счетчиков PLC")]
    [Category("Параметры")]
    [PropertyOrder(90)]
    public int CountMeters { get; set; }

    /// <summary>
    /// The same list instance is reused on each display: WorkPeriodToEdit clears and refills it,
    /// and NotifyCollectionEditor edits it in place.
    /// </summary>
    private List<EditWorkPeriod> _workPeriodList = new List<EditWorkPeriod>();

    /// <summary>
    /// Временной период работы
    /// </summary>
    [DisplayName("Интервалы работы в сутках")]
    [PropertyOrder(89)]
    [TypeConverter(typeof(CollectionTextConverter))]
    [Editor(typeof(NotifyCollectionEditor), typeof(System.Drawing.Design.UITypeEditor))]
    [Description("Временной период работы")]
    [Category("Параметры")]
    public List<EditWorkPeriod> WorkPeriodList
    {
      get { return _workPeriodList; }
      set { _workPeriodList = value; }
    }

    /// <summary>
    /// Тип M225
    /// </summary>
    [PropertyOrder(10)]
    [TypeConverter(typeof(EnumTypeConverter))]
    [DisplayName("Тип концентратора")]
    [Description("Тип концентратора M225 PLC II или PLC III")]
    [Category("Параметры концентратора")]
    public Quarerio.Energy.PLC.IO.PLC_DESC.M225.EM225Type M225Type { get; set; }

    /// <summary>
    /// Высокая скорость тарнсивера PLC III
    /// </summary>
    [DisplayName("Высокая скорость")]
    [DynamicPropertyFilter("M225Type", "Plc3")]
    [Description("Режим работы концентратора PLC III на высокой скорости")]
    [Category("Параметры концентратора")]
    [PropertyOrder(20)]
    public Boolean Plc3HighSpeed { get; set; }

    /// <summary>
    /// Только фаза A для PLC III
    /// </summary>
    [Description("Режим работы концентратора PLC III только по фазе A")]
    [DynamicPropertyFilter("M225Type", "Plc3")]
    [DisplayName("Только фаза A")]
    [Category("Параметры концентратора")]
    [PropertyOrder(30)]
    public Boolean Plc3PhaseAOnly { get; set; }

    /// <summary>
    /// Глубина рестанляции пакетов для PLC III
    /// </summary>
    [Settings(MinValue = 1, MaxValue = 10)]
    [DisplayName("Глубина ретрансляции")]
    [Description("Максимальная глубина ретрансляции пакетов (max hops)")]
    [Category("Параметры концентратора")]
    [PropertyOrder(40)]
    [DynamicPropertyFilter("M225Type", "Plc3")]
    public int Plc3MaxHops { get; set; }

    /// <summary>
    /// Период сканирования сети для PLC III
    /// </summary>
    [Settings(MinValue = 0, MaxValue = 200)]
    [Category("Параметры концентратора")]
    [DisplayName("Коэфф. сканирования")]
    [Description("Коэффициент прореживания сканирования сети (0 - сканирование выключено). Интервал между запросами 'поиска соседей'")]
    [DynamicPropertyFilter("M225Type", "Plc3")]
    [PropertyOrder(40)]
    public int Plc3ScanPeriod { get; set; }
    /// <summary>
    /// Конструктор
    /// </summary>
    public EditPLCParams()
    {
    }

    /// <summary>
    /// Модель адреса линии передачи данных 
    /// </summary>
    [ExcludeObfuscation, TypeConverter(typeof(PropertySorter)), Settings("Адрес линии")]
    public class EditLineAddress : FilterablePropertyBase
    {
      /// <summary>
      /// Тип линии
      /// </summary>
      private LineType _lineType = new LineType();
      /// <summary>
      /// The line type decides which of the following address fields the grid shows, and which
      /// device field the line number is stored in.
      /// </summary>
      [PropertyOrder(10)]
      [DisplayName("Тип линии")]
      [Description("Тип линии передачи данных")]
      public LineType LineType
      {
        get { return _lineType; }
        set { _lineType = value; }
      }


      /// <summary>
      /// Номер линии
      /// </summary>
      private byte _lineNumber = 1;
      /// <summary>
      /// Defaults to 1, and the grid limits it to the range 1 to 4.
      /// </summary>
      [PropertyOrder(20)]
      [Settings(MinValue = 1, MaxValue = 4)]
      [TypeConverter(typeof(BorderConverter<ByteConverter>))]
      [DisplayName("Номер линии")]
      [Description("Номер линии передачи данных")]
      [DynamicPropertyFilter("LineType", "RS485, IP485, RS232, INTPLC")]
      public byte LineNumber
      {
        get { return _lineNumber; }
        set { _lineNumber = value; }
      }

      /// <summary>
      /// IP адрес
      /// </summary>
      [DynamicPropertyFilter("LineType", "IP485, TCPIP")]
      [Description("IP адрес подключенного устройства")]
      [PropertyOrder(30)]
      [DisplayName("IP адрес")]
      public string IPAddress { get; set; }

      /// <summary>
      /// Тип устройства
      /// </summary>
      [PropertyOrder(40)]
      [DynamicPropertyFilter("LineType", "IP485")]
      [TypeConverter(typeof(EnumTypeConverter))]
      [DisplayName("Тип устройства")]
      [Description("Тип подключенного устройства")]
      public DeviceType DeviceType { get; set; }

      /// <summary>
      /// Порт
      /// </summary>
      [DisplayName("TCP порт")]
      [PropertyOrder(50)]
      [DynamicPropertyFilter("LineType", "TCPIP")]
      [Description("Номер TCP порта подключенного устройства")]
      public UInt16 TcpPort { get; set; }

      /// <summary>
      /// Показать
      /// </summary>
      public override string ToString()
      {
        // The summary text shown on the collapsed address row depends on the line type. IP485
        // shows the line, IP and device type; TCPIP shows the IP and port; every other type shows
        // only the line number, for example "<type>, Линия=2".
        if (LineType == LineType.IP485)
          return string.Format("{0}, Линия={1}, IP={2}, Устройство={3}", SettingsAttribute.EnumToStr(LineType), LineNumber, IPAddress, SettingsAttribute.EnumToStr(DeviceType));
        else if (LineType == LineType.TCPIP)
          return string.Format("{0}, IP={1}, TCPPort={2}", SettingsAttribute.EnumToStr(LineType), IPAddress, TcpPort);
        else return string.Format("{0}, Линия={1}", SettingsAttribute.EnumToStr(LineType), LineNumber);
      }
    }
  }
}
