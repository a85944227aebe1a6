/*
 * Holds the settings and polled state of one PLC II meter for the client UI. MeterPLCParams
 * implements IParams. It stores the device configuration (METER) and the two command editors,
 * keeps runtime state out of XML, and passes itself to MeterPLCControl.ShowData for display. The
 * Edit* classes are property-grid models: attributes set each property's category, order, label,
 * converter and editor, and DynamicPropertyFilter shows a property only while another property has
 * a given value. EditMeterPLCParams must call SetState before editing so its tariff list is
 * registered under the key that TatiffID names. The state classes are all disabled, read-only
 * views whose ToString overrides give one-line summaries of nested values and list entries.
 */
namespace ClientTK16L.Modules.PLC
{
	using System;
	using System.ComponentModel;
	using System.Data;
	using System.Windows.Forms;
	using System.Drawing.Design;
	using System.Collections.Generic;
	using System.Xml.Serialization;
	using Quarerio.Energy.PLC;
	using Quarerio.Energy.PLC.M225;
	using static Quarerio.Energy.PLC.IO.PLC_DESC.M225;
	using Quarerio.Energy.PLC.ConsumerData;
	using static Quarerio.Energy.Common.Energy_Meter_Quality;
	using Quarerio.Common.Shared;
	using Quarerio.Common;
	using ClientTK16L.PropertyGrid;
	
	/// <summary>
	/// Класс, содержащий в себе параметры(и часть данных) для счетчика(ов) работающего(их) в протоколе PLC II
	/// </summary>
	[Serializable]
	[ExcludeObfuscation]
	[DataAttribute]
	public class MeterPLCParams : IParams
	{
		/// <summary>
		/// Runtime state array marked XmlIgnore, so only configuration is persisted. It starts as
		/// null, so readers must check it before indexing.
		/// </summary>
		[XmlIgnore]
		public ConsumerMeterCurrentState[] CurrentState = null;		
		
		private bool _isParamsChange = false;
		
		/// <summary>
		/// The XML namespace on this element becomes part of the stored document. Reading data
		/// saved under another namespace would leave DeviceParams at its default.
		/// </summary>
		[XmlElement(Namespace = "Quarerio.Energy.PLC.IO.PLC_DESC.M225")]
		public METER DeviceParams = new METER();

		/// <summary>
		/// Параметры для редактирования для работы по концентратору
		/// </summary>
		public EditCommandPLCParams EditCommandParams = new EditCommandPLCParams();

		/// <summary>
		/// Параметры для редактирования для работы по счетчику
		/// </summary>
		public EditMeterCommandPLCParams EditMeterCommandParams = new EditMeterCommandPLCParams();

		
		/// <summary>
		/// XmlSerializer needs a public parameterless constructor. The field initializers already
		/// create DeviceParams and both command editors, so a fresh instance never has null
		/// sub-objects.
		/// </summary>
		public MeterPLCParams()
		{
		}


		public void Show(Control ownerControl, IUpdateParams updateParams)
		{
			// ShowData takes its argument by ref, and `this` cannot be passed by ref in a class,
			// so a local copy of the reference is used. Anything ShowData assigns to newData is
			// dropped when this method returns; the caller's object is not replaced.
			MeterPLCParams newData = this;
			MeterPLCControl.ShowData(ownerControl, ref newData, updateParams);		
		}


		public string Name
		{
			get
			{
				// The tree label is just the serial number as text, with no prefix.
				return string.Format("{0}", DeviceParams.Serial);
			}
		}


		public string Tooltip
		{
			get
			{
				return string.Format("Счетчик. Серийный номер {0}", DeviceParams.Serial);
			}
		}


		/// <summary>
		/// This type keeps no table. The getter always returns null and the setter discards the
		/// value, and XmlIgnore keeps the property out of saved XML.
		/// </summary>
		[XmlIgnore]
		public DataTable Data
		{
			get
			{
				return null;
			}

			set
			{
			}
		}


		/// <summary>
		/// Plain flag with no logic of its own. Nothing in this class sets it, so whoever edits the
		/// parameters must set and clear it. It has no XmlIgnore, so XmlSerializer writes it as a
		/// public read/write property.
		/// </summary>
		public bool IsParamsChange
		{
			get { return _isParamsChange; }
			set { _isParamsChange = value; }
		}
	}

	/// <summary>
	/// Редактируемые параметры счетчика
	/// </summary>
	[ExcludeObfuscation]
	[TypeConverter(typeof(PropertySorter))]
	public class EditMeterPLCParams
	{
		/// <summary>
		/// Links TariffIDList, registered in SetState, to the Collection attribute on TatiffID.
		/// Both places must use this same string.
		/// </summary>
		private const string _tariffIDKey = "TariffID";

		#region Параметры

		/// <summary>
		/// The Settings attribute declares the range 0 to int.MaxValue for the serial.
		/// </summary>
		[Category("Параметры")]
		[PropertyOrder(10)]
		[DisplayName("Серийный номер")]
		[Description("Серийный номер счетчика")]
		[Settings(MinValue = 0, MaxValue = int.MaxValue)]
		public int Serial
		{
			get;
			set;
		}

		[Category("Параметры")]
		[PropertyOrder(20)]
		[DisplayName("Описание")]
		[Description("Описание счетчика")]
		public string Desc
		{
			get;
			set;
		}

		[Category("Параметры")]
		[PropertyOrder(25)]
		[DisplayName("Тип счетчика")]
		[Description("Тип счетчика, если не используется автоопределение")]
		[TypeConverter(typeof(EnumTypeConverter))]
		public EPLCIIMeterType MeterType
		{
			get;
			set;
		}

		[Category("Параметры")]
		[PropertyOrder(30)]
		[DisplayName("Активность")]
		[Description("Активность счетчика")]
		public bool Act
		{
			get;
			set;
		}

		/// <summary>
		/// PasswordPropertyText makes the property grid show masking characters instead of the
		/// password text.
		/// </summary>
		[Category("Параметры")]
		[PropertyOrder(40)]
		[DisplayName("Пароль")]
		[Description("Пароль доступа к счетчику")]
		[PasswordPropertyText(true)]
		public string Password
		{
			get;
			set;
		}

		[Category("Параметры")]
		[PropertyOrder(50)]
		[DisplayName("Устанавливать время")]
		[Description("Устанавливать время счетчику")]
		public bool DoTimeSync
		{
			get;
			set;
		}

		/// <summary>
		/// InDt and OutDt have no initializer, so both start at DateTime.MinValue until set.
		/// </summary>
		[Category("Параметры")]
		[PropertyOrder(60)]
		[DisplayName("Дата ввода")]
		[Description("Дата ввода в эксплуатацию")]
		[TypeConverter(typeof(DateConverter))]
		public DateTime InDt
		{
			get;
			set;
		}

		[Category("Параметры")]
		[PropertyOrder(70)]
		[DisplayName("Дата вывода")]
		[Description("Дата вывода из эксплуатации")]
		[TypeConverter(typeof(DateConverter))]
		public DateTime OutDt
		{
			get;
			set;
		}

		/// <summary>
		/// Hidden from the grid. It is the list registered under the tariff key, so it holds the
		/// IDs the TatiffID property is tied to.
		/// </summary>
		[Browsable(false)]
		public List<int> TariffIDList = new List<int>();
		
		/// <summary>
		/// Uses the Collection key and a collection converter over Int32Converter, so it edits an
		/// int tied to the registered tariff list. It starts at 0.
		/// </summary>
		[Category("Параметры")]
		[PropertyOrder(80)]
		[DisplayName("Идентификатор тарифа")]
		[Description("Идентификатор тарифа счетчика")]
		[Collection(_tariffIDKey)]
		[TypeConverter(typeof(CollectionConverter<Int32Converter>))]
		public int TatiffID
		{
			get;
			set;
		}

		/// <summary>
		/// Edited with a flags editor, so several mask bits can be combined. The backing field
		/// starts at the enum's zero value.
		/// </summary>
		[Category("Параметры")]
		[PropertyOrder(90)]
		[DisplayName("Маска данных")]
		[Description("Маска считываемых данных")]
		[TypeConverter(typeof(EnumTypeConverter))]
		[Editor(typeof(EnumFlagsEditor), typeof(UITypeEditor))]
		public METER.EDataMask ReadDataMask
		{
			get { return _dataMask; }
			set { _dataMask = value; }
		}
		private METER.EDataMask _dataMask = default(METER.EDataMask);
		#endregion

		/// <summary>
		/// Registers this instance's TariffIDList under the shared key; call it before the object
		/// is shown for editing. The key is a constant, so every instance of this class registers
		/// under the same key.
		/// </summary>
		public void SetState()
		{
			CollectionAttribute.AddCollection(_tariffIDKey, TariffIDList);
		}
	}

	/// <summary>
	/// Команды для счетчика через концентратор
	/// </summary>
	[ExcludeObfuscation]
	[TypeConverter(typeof(PropertySorter))]
	public class EditCommandPLCParams : FilterablePropertyBase
	{
		/// <summary>
		/// Тип комманды для ТУ
		/// </summary>
		[ExcludeObfuscation]
		public enum TypeCommand
		{
			/// <summary>
			/// Settings supplies the label shown in the grid. SetPowerLimit is the first member, so
			/// it is the zero value and the default of Command.
			/// </summary>
			[Settings("Лимит мощности")]
			SetPowerLimit,
			[Settings("Состояние абонента")]
			SetReleMode
		}

		#region Параметры

		/// <summary>
		/// Drives the filters below. SetPowerLimit shows PowerLimit and LimitMode; SetReleMode
		/// shows only ReleMode.
		/// </summary>
		[Category("Команда")]
		[PropertyOrder(10)]
		[DisplayName("Тип команды")]
		[Description("Тип команды для PLC")]
		[TypeConverter(typeof(EnumTypeConverter))]
		public TypeCommand Command
		{
			get;
			set;
		}
		#endregion

		#region Параметры команды

		#region Лимит мощности
		/// <summary>
		/// Лимит мощности
		/// </summary>
		private int _powerLimit = 10;

		/// <summary>
		/// Время жизни команды
		/// </summary>
		private DateTime _lifeDateTime = new DateTime(2999, 12, 31, 23, 59, 59, 999);

		/// <summary>
		/// Режим при превышении
		/// </summary>
		private ELimitExceedMode _limitMode = ELimitExceedMode.DisableConsumer;

		/// <summary>
		/// Режим подключения реле
		/// </summary>
		private EMeterReleMode _releMode = EMeterReleMode.ReleOn;		
		#endregion

		/// <summary>
		/// Has no DynamicPropertyFilter, so it stays visible for both command types. Its default is
		/// the far-future value set in the field, 31.12.2999 23:59:59.999.
		/// </summary>
		[Category("Параметры команды")]
		[PropertyOrder(1000)]
		[DisplayName("Время жизни")]
		[Description("Время жизни команды")]
		[TypeConverter(typeof(DateConverter))]
		public DateTime LifeDateTime
		{
			get { return _lifeDateTime; }
			set { _lifeDateTime = value; }
		}

		/// <summary>
		/// The field default of 10 equals the declared minimum. The range is 10 to 100000 W.
		/// </summary>
		[Category("Параметры команды")]
		[PropertyOrder(10)]
		[DisplayName("Лимит мощности, Вт")]
		[Description("Лимит мощности, Вт")]
		[DynamicPropertyFilter("Command", "SetPowerLimit")]
		[Settings(MinValue = 10, MaxValue = 100000)]
		public int PowerLimit
		{
			get { return _powerLimit; }
			set { _powerLimit = value; }
		}

		[Category("Параметры команды")]
		[PropertyOrder(20)]
		[DisplayName("Режим превышения")]
		[Description("Режим при превышении лимитов")]
		[TypeConverter(typeof(EnumTypeConverter))]
		[DynamicPropertyFilter("Command", "SetPowerLimit")]
		public ELimitExceedMode LimitMode
		{
			get { return _limitMode; }
			set { _limitMode = value; }
		}

		[Category("Параметры команды")]
		[PropertyOrder(30)]
		[DisplayName("Состояние абонента")]
		[Description("Состояние абонента (реле)")]
		[TypeConverter(typeof(EnumTypeConverter))]
		[DynamicPropertyFilter("Command", "SetReleMode")]
		public EMeterReleMode ReleMode
		{
			get { return _releMode; }
			set { _releMode = value; }
		}
		#endregion
	}

	/// <summary>
	/// Read-only wrapper around the list of meter states. Enabled(false) on both the class and
	/// StateList keeps it from being edited in the grid.
	/// </summary>
	[ExcludeObfuscation]
	[Enabled(false)]
	[TypeConverter(typeof(PropertySorter))]
	public class EditStateListPLCParams : FilterablePropertyBase
	{
		private List<EditStatePLCParams> _stateList = new List<EditStatePLCParams>();

		[Category("Параметры")]
		[PropertyOrder(10)]
		[DisplayName("Текущее состояние")]
		[Description("Текущее состояние счетчика PLC")]
		[TypeConverter(typeof(CollectionTextConverter))]
		[Enabled(false)]
		[Editor(typeof(NotifyCollectionEditor), typeof(UITypeEditor))]
		public List<EditStatePLCParams> StateList
		{
			get { return _stateList; }
			set { _stateList = value; }
		}


		/// <summary>
		/// One polled meter state. MeterSerial, LastReadDt, LastErrCode, QualityDt, MeterErrCode
		/// and MeterErrorDt are always shown. All other properties are filtered on LastErrCode
		/// equal to OK, so a failed read hides the values that read would have filled.
		/// </summary>
		[Settings("Текущее состояние")]
		[ExcludeObfuscation]
		[TypeConverter(typeof(PropertySorter))]
		[Enabled(false)]
		public class EditStatePLCParams : FilterablePropertyBase
		{
			[Category("Параметры")]
			[PropertyOrder(10)]
			[DisplayName("Серийный номер")]
			[Description("Серийный номер счетчика")]
			[Enabled(false)]
			public int MeterSerial
			{
				get;
				set;
			}

			[Category("Параметры")]
			[PropertyOrder(20)]
			[DisplayName("Время опроса счетчика")]
			[Description("Последнее время опроса счетчика")]
			[TypeConverter(typeof(DateConverter))]
			[Enabled(false)]
			public DateTime LastReadDt
			{
				get { return _lastReadDt; }
				set { _lastReadDt = value; }
			}

			[Category("Параметры")]
			[PropertyOrder(30)]
			[DisplayName("Код ошибки")]
			[Description("Код ошибки последней операции")]
			[TypeConverter(typeof(EnumTypeConverter))]
			[Enabled(false)]
			public EPLCIIErrorCode LastErrCode
			{
				get;
				set;
			}
			
			/// <summary>
			/// MinValue marks a meter never polled; ToString then prints it as 01.01.01
			/// 00:00:00.000.
			/// </summary>
			private DateTime _lastReadDt = DateTime.MinValue;

			[Category("Параметры")]
			[PropertyOrder(40)]
			[DisplayName("Состояние нагрузки")]
			[Description("Состояние нагрузки потребителя")]
			[DynamicPropertyFilter("LastErrCode", "OK")]
			[Enabled(false)]
			public EditStatePowerPLCParams StatePower
			{
				get { return _statePower; }
				set { _statePower = value; }
			}
			/// <summary>
			/// The nested state object is created up front, so the grid and ToString callers never
			/// get null here unless a caller assigns null.
			/// </summary>
			private EditStatePowerPLCParams _statePower = new EditStatePowerPLCParams();

			[Category("Параметры")]
			[PropertyOrder(50)]
			[DisplayName("Отклонение часов, с")]
			[Description("Отклонение часов счетчика от часов концентратора, с")]
			[DynamicPropertyFilter("LastErrCode", "OK")]
			[Enabled(false)]
			public int MeterClockOffset
			{
				get;
				set;
			}

			[Category("Параметры")]
			[PropertyOrder(60)]
			[DisplayName("Показания тарификатора")]
			[Description("Текущие показания тарификатора")]
			[TypeConverter(typeof(CollectionTextConverter))]
			[Editor(typeof(NotifyCollectionEditor), typeof(UITypeEditor))]
			[DynamicPropertyFilter("LastErrCode", "OK")]
			[Enabled(false)]
			public List<EditTariffValuePLCParams> TariffValueList
			{
				get { return _tariffValueList; }
				set { _tariffValueList = value; }
			}
			/// <summary>
			/// Starts empty rather than null, like the instantaneous list below, so the collection
			/// editor always has a list to show.
			/// </summary>
			private List<EditTariffValuePLCParams> _tariffValueList = new List<EditTariffValuePLCParams>();

			[Category("Параметры")]
			[PropertyOrder(70)]
			[DisplayName("Сумма по тарифам")]
			[Description(" Сумма по тарифам текущих показаний")]
			[DynamicPropertyFilter("LastErrCode", "OK")]
			[Enabled(false)]
			public EditTariffValuePLCParams CurrAggValues
			{
				get { return _currAggValues; }
				set { _currAggValues = value; }
			}
			/// <summary>
			/// Holds the per-tariff sum as a single object of the same tariff-value type, so it
			/// prints in the same A+/A-/R+/R- form.
			/// </summary>
			private EditTariffValuePLCParams _currAggValues = new EditTariffValuePLCParams();
			
			[Category("Параметры")]
			[PropertyOrder(80)]
			[DisplayName("Мгновенные показания")]
			[Description("Мгновенные показания")]
			[TypeConverter(typeof(CollectionTextConverter))]
			[Editor(typeof(NotifyCollectionEditor), typeof(UITypeEditor))]
			[DynamicPropertyFilter("LastErrCode", "OK")]
			[Enabled(false)]
			public List<EditInstantaneousValuePLCParams> InstantaneousValueList
			{
				get { return _instantaneousValueList; }
				set { _instantaneousValueList = value; }
			}
			private List<EditInstantaneousValuePLCParams> _instantaneousValueList = new List<EditInstantaneousValuePLCParams>();

			[Category("Параметры")]
			[PropertyOrder(90)]
			[DisplayName("Ошибка тарифа")]
			[Description("Ошибка тарифного расписания")]
			[TypeConverter(typeof(EnumTypeConverter))]
			[DynamicPropertyFilter("LastErrCode", "OK")]
			[Enabled(false)]
			public EPLCIIErrorCode TariffErrCode
			{
				get;
				set;
			}

			[Category("Параметры")]
			[PropertyOrder(100)]
			[DisplayName("Время получения мгнов. счетчика")]
			[Description("Время получения мгновенных параметров счетчика")]
			[TypeConverter(typeof(DateConverter))]
			[Enabled(false)]
			public DateTime QualityDt
			{
				get;
				set;
			}

			[Category("Параметры")]
			[PropertyOrder(105)]
			[DisplayName("Код опроса счетчика")]
			[Description("Код опроса счетчика")]
			[TypeConverter(typeof(EnumTypeConverter))]
			[Enabled(false)]
			public EPLCIIErrorCode MeterErrCode
			{
				get;
				set;
			}

			[Category("Параметры")]
			[PropertyOrder(110)]
			[DisplayName("Время кода опроса счетчика")]
			[Description("Время получения кода опроса счетчика")]
			[TypeConverter(typeof(DateConverter))]
			[Enabled(false)]
			public DateTime MeterErrorDt
			{
				get;
				set;
			}

			/// <summary>
			/// A list entry is labelled only by its poll time: two-digit day, month and year, then
			/// time with milliseconds.
			/// </summary>
			public override string ToString()
			{
				return string.Format("{0:dd.MM.yy HH:mm:ss.fff}", LastReadDt);
			}
		}

		

		/// <summary>
		/// Power and limit settings as read back from the meter, shown only as a nested read-only
		/// object.
		/// </summary>
		[Settings("Состояние нагрузки")]
		[ExcludeObfuscation]
		[TypeConverter(typeof(PropertySorter))]
		[Enabled(false)]
		public class EditStatePowerPLCParams : FilterablePropertyBase
		{
			/// <summary>
			/// Режим при превышении лимитов
			/// </summary>
			private ELimitExceedMode _limitMode = ELimitExceedMode.DisableConsumer;

			/// <summary>
			/// Режим подключения реле
			/// </summary>
			private EMeterReleMode _meterReleMode = EMeterReleMode.ReleOn;

			[Category("Параметры")]
			[PropertyOrder(10)]
			[DisplayName("Лимит мощности, Вт")]
			[Description("Лимит по мощности, Вт")]
			[Enabled(false)]
			public int PowerLimit
			{
				get;
				set;
			}

			[Category("Параметры")]
			[PropertyOrder(20)]
			[DisplayName("Режим превышения")]
			[Description("Режим при превышении лимитов")]
			[TypeConverter(typeof(EnumTypeConverter))]
			[Enabled(false)]
			public ELimitExceedMode LimitMode
			{
				get { return _limitMode; }
				set { _limitMode = value; }
			}

			[Category("Параметры")]
			[PropertyOrder(30)]
			[DisplayName("Лимит энергии")]
			[Description("Лимит энергии за месяц")]
			[TypeConverter(typeof(EnumTypeConverter))]
			[Enabled(false)]
			public ExistMode EnergyLimit
			{
				get;
				set;
			}

			/// <summary>
			/// Shown only when EnergyLimit equals Exist.
			/// </summary>
			[Category("Параметры")]
			[PropertyOrder(40)]
			[DisplayName("Значение лимита энергии, Втч")]
			[Description("Значение лимита энергии за месяц, Втч")]
			[DynamicPropertyFilter("EnergyLimit", "Exist")]
			[Enabled(false)]
			public int ValueEnergyLimit
			{
				get;
				set;
			}

			[Category("Параметры")]
			[PropertyOrder(50)]
			[DisplayName("Состояние абонента")]
			[Description("Состояние абонента (реле)")]
			[TypeConverter(typeof(EnumTypeConverter))]
			[Enabled(false)]
			public EMeterReleMode MeterReleMode
			{
				get { return _meterReleMode; }
				set { _meterReleMode = value; }
			}

			/// <summary>
			/// Joins the five values with "; " and turns enum values into their Settings text.
			/// ValueEnergyLimit is printed even when EnergyLimit is not Exist, although the grid
			/// hides it in that case.
			/// </summary>
			public override string ToString()
			{
				return string.Format("{0}; {1}; {2}; {3}; {4}", PowerLimit,
					SettingsAttribute.EnumToStr(LimitMode), SettingsAttribute.EnumToStr(EnergyLimit),
					ValueEnergyLimit, SettingsAttribute.EnumToStr(MeterReleMode));
			}
		}



		/// <summary>
		/// Energy totals in one tariff. Each value is nullable, and null means the value was not
		/// supplied, which ToString treats as absent.
		/// </summary>
		[Settings("Показания тарификатора")]
		[ExcludeObfuscation]
		[TypeConverter(typeof(PropertySorter))]
		[Enabled(false)]
		public class EditTariffValuePLCParams : FilterablePropertyBase
		{
			#region Скалярные параметры
			[Category("Параметры")]
			[PropertyOrder(10)]
			[DisplayName("A+, Втч")]
			[Description("Активное потребление, Втч")]
			[Enabled(false)]
			public double? AI
			{
				get;
				set;
			}

			[Category("Параметры")]
			[PropertyOrder(20)]
			[DisplayName("A-, Втч")]
			[Description("Активная отдача, Втч")]
			[Enabled(false)]
			public double? AO
			{
				get;
				set;
			}

			[PropertyOrder(30)]
			[Category("Параметры")]
			[DisplayName("R+, ВАрч")]
			[Description("Реактивное потребление, ВАрч")]
			[Enabled(false)]
			public double? RI
			{
				get;
				set;
			}

			[Category("Параметры")]
			[DisplayName("R-, ВАрч")]
			[Description("Реактивная отдача, ВАрч")]
			[PropertyOrder(40)]
			[Enabled(false)]
			public double? RO
			{
				get;
				set;
			}
			#endregion

			/// <summary>
			/// Builds the text from non-null values only, in the order A+, A-, R+, R-. For example,
			/// AI=1500, AO=null, RI=20, RO=null gives "A+=1500; R+=20", and all null gives an empty
			/// string. The numbers are formatted with the current culture.
			/// </summary>
			public override string ToString()
			{
				string str = string.Empty;
				if (AI != null)
				{
					str = AddString(string.Format("A+={0}", AI), str);
				}
				if (AO != null)
				{
					str = AddString(string.Format("A-={0}", AO), str);
				}
				if (RI != null)
				{
					str = AddString(string.Format("R+={0}", RI), str);
				}
				if (RO != null)
				{
					str = AddString(string.Format("R-={0}", RO), str);
				}
				return str;
			}

			/// <summary>
			/// The new piece comes first and the accumulated text second. "; " is added only when
			/// something is already accumulated, so the result never starts with a separator.
			/// </summary>
			private string AddString(string str, string result)
			{
				if (!string.IsNullOrEmpty(result))
				{
					str = string.Format("; {0}", str);
				}
				return result + str;
			}
		}



		/// <summary>
		/// One instantaneous reading as a type and value pair. ToString prints the type's Settings
		/// text, then " = ", then the value.
		/// </summary>
		[Settings("Мгновенные показания")]
		[ExcludeObfuscation]
		[TypeConverter(typeof(PropertySorter))]
		[Enabled(false)]
		public class EditInstantaneousValuePLCParams : FilterablePropertyBase
		{
			[Category("Параметры")]
			[PropertyOrder(10)]
			[DisplayName("Тип параметра")]
			[Description("Тип параметра")]
			[TypeConverter(typeof(EnumTypeConverter))]
			[Enabled(false)]
			public ParamType ParameterType
			{
				get;
				set;
			}

			[Category("Параметры")]
			[PropertyOrder(20)]
			[DisplayName("Значение параметра")]
			[Description("Значение параметра")]
			[Enabled(false)]
			public float ParameterValue
			{
				get;
				set;
			}

			public override string ToString()
			{
				return string.Format("{0} = {1}", SettingsAttribute.EnumToStr(ParameterType), ParameterValue);
			}
		}
	}

	/// <summary>
	/// Команды для счетчика
	/// </summary>
	[ExcludeObfuscation]
	[TypeConverter(typeof(PropertySorter))]
	public class EditMeterCommandPLCParams : FilterablePropertyBase
	{
		#region Параметры

		/// <summary>
		/// Kept as the typed text. Nothing in this class parses or checks the hex, and it is null
		/// until set.
		/// </summary>
		[Category("Параметры команды")]
		[PropertyOrder(10)]
		[DisplayName("Команда")]
		[Description("Команда счетчику PLC (hex формат). Например: 01 02 EF")]
		public string Command
		{
			get;
			set;
		}

		/// <summary>
		/// No initializer, so the priority starts at the enum's zero value.
		/// </summary>
		[Category("Параметры команды")]
		[PropertyOrder(20)]
		[DisplayName("Приоритет")]
		[Description("Приоритет выполнения команды")]
		[TypeConverter(typeof(EnumTypeConverter))]
		public ECommandPriority CommandPriority
		{
			get;
			set;
		}

		[Category("Параметры команды")]
		[PropertyOrder(30)]
		[DisplayName("Время жизни")]
		[Description("Время жизни команды")]
		[TypeConverter(typeof(DateConverter))]
		public DateTime LifeDateTime
		{
			get { return _lifeDateTime; }
			set { _lifeDateTime = value; }
		}

		/// <summary>
		/// Same far-future default as the concentrator command lifetime.
		/// </summary>
		private DateTime _lifeDateTime = new DateTime(2999, 12, 31, 23, 59, 59, 999);
		#endregion
	}
}
