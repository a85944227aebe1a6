/*
 * Defines the stored and editable settings of the UK16L communication device module. UKParams is
 * the tree item's parameter object: it writes device, TIT value and check settings to XML but
 * keeps the device time and state out of it, and its Show hands itself to UKControl. EditUKParams
 * is the shape shown in a property grid. It holds four lists of numbered input and output entries
 * (TS, TIR, TU, TIT), each labelled, ordered and given declared ranges through attributes.
 * ValueParamsTIT and CheckParams supply the default scaling and check values that a new UKParams
 * starts with.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using System.Drawing.Design;
using Quarerio.Common.Shared;
using System.Xml.Serialization;

using ClientTK16L.PropertyGrid;
using Quarerio.DM.UK;

namespace ClientTK16L
{
	[Serializable]
	[Data]
	[ExcludeObfuscation]
	public class UKParams : IParams
	{
		private bool _isParamsChange = false;

		#region Поля класса

		/// <summary>
		/// Places the DeviceParams element in the Quarerio.DM.UK XML namespace.
		/// </summary>
		[XmlElement(Namespace = "Quarerio.DM.UK")]
		public DeviceParams DeviceParams = new DeviceParams();
		public ValueParamsTIT ValueParamsTIT = new ValueParamsTIT();
		/// <summary>
		/// Uses the constructor with an argument to get defaults; default(CheckParams) would leave
		/// every field zero.
		/// </summary>
		public CheckParams CheckParams = new CheckParams(true);

		/// <summary>
		/// Device time and state are runtime values and are not written to XML. The time starts as
		/// null.
		/// </summary>
		[XmlIgnore]
		public DateTime? DateTime = null;

		[XmlIgnore]
		public StateUK StateUK = new StateUK();

		#endregion

		/// <summary>
		/// Starts the device state explicitly at None.
		/// </summary>
		public UKParams()
		{
			StateUK.StateDeviceUK = StateDeviceUK.None;
		}

		public void Show(Control ownerControl, IUpdateParams updateParams)
		{
			UKParams ukParams = this;
			UKControl.ShowData(ownerControl, ref ukParams, updateParams);
		}

		#region IParams Members

		/// <summary>
		/// Browsable(false) hides the IParams members from a property grid.
		/// </summary>
		[Browsable(false)]
		public string Name
		{
			get { return "УК16L"; }
		}

		[Browsable(false)]
		public string Tooltip
		{
			get { return "Устройство коммуникационное для TK16L"; }
		}

		/// <summary>
		/// Always reads as null; writes are dropped and nothing is serialized.
		/// </summary>
		[XmlIgnore]
		[Browsable(false)]
		public DataTable Data
		{
			get { return null; }
			set { }
		}

		[Browsable(false)]
		public bool IsParamsChange
		{
			get { return _isParamsChange; }
			set
			{
				_isParamsChange = value;
			}
		}

		#endregion
	}

	#region Редактируемые параметры

	/// <summary>
	/// The PropertyOrder values 10, 20, 30 and 40 give the four lists the sequence TS, TIR, TU,
	/// TIT.
	/// </summary>
	[TypeConverter(typeof(PropertySorter))]
	[ExcludeObfuscation]
	public class EditUKParams
	{
		public EditUKParams()
		{
		}

		#region Вар.1 Стандартные параметры

		/// <summary>
		/// Each list starts empty. The setter replaces it with whatever list it is given.
		/// </summary>
		private List<EditParamsTS> _paramsTS = new List<EditParamsTS>();
		[DisplayName("Параметры ТС")]
		[Description("Параметры телесостояния")]
		[Category("Параметры УК")]
		[PropertyOrder(10)]
		[TypeConverter(typeof(CollectionTextConverter))]
		[Editor(typeof(NotifyCollectionEditor), typeof(UITypeEditor))]
		public List<EditParamsTS> ParamsTS
		{
			get { return _paramsTS; }
			set { _paramsTS = value; }
		}

		private List<EditParamsTIR> _paramsTIR = new List<EditParamsTIR>();
		[PropertyOrder(20)]
		[Description("Параметры телеизмерения результирующего")]
		[Category("Параметры УК")]
		[DisplayName("Параметры ТИР")]
		[TypeConverter(typeof(CollectionTextConverter))]
		[Editor(typeof(NotifyCollectionEditor), typeof(UITypeEditor))]
		public List<EditParamsTIR> ParamsTIR
		{
			get { return _paramsTIR; }
			set { _paramsTIR = value; }
		}

		private List<EditParamsTU> _paramsTU = new List<EditParamsTU>();
		[DisplayName("Параметры ТУ")]
		[Description("Параметры телеуправления")]
		[Category("Параметры УК")]
		[PropertyOrder(30)]
		[TypeConverter(typeof(CollectionTextConverter))]
		[Editor(typeof(NotifyCollectionEditor), typeof(UITypeEditor))]
		public List<EditParamsTU> ParamsTU
		{
			get { return _paramsTU; }
			set { _paramsTU = value; }
		}

		private List<EditParamsTIT> _paramsTIT = new List<EditParamsTIT>();
		[Category("Параметры УК")]
		[Editor(typeof(NotifyCollectionEditor), typeof(UITypeEditor))]
		[DisplayName("Параметры ТИТ")]
		[Description("Параметры телеизмерения текущего")]
		[PropertyOrder(40)]
		[TypeConverter(typeof(CollectionTextConverter))]
		public List<EditParamsTIT> ParamsTIT
		{
			get { return _paramsTIT; }
			set { _paramsTIT = value; }
		}

		/// <summary>
		/// ToString supplies the entry's text, so Number 3 shows as "ТС 3".
		/// </summary>
		[Settings("Параметры ТС")]
		[TypeConverter(typeof(PropertySorter))]
		[ExcludeObfuscation]
		public class EditParamsTS
		{
			public override string ToString()
			{
				return string.Format("ТС {0}", Number);
			}

			private byte _number = 1;
			/// <summary>
			/// Defaults to 1. A byte can hold 0, so the declared range of 1 to 255 is what excludes
			/// 0. Only this Number property carries BorderConverter.
			/// </summary>
			[TypeConverter(typeof(BorderConverter<ByteConverter>))]
			[DisplayName("Номер входа")]
			[PropertyOrder(10)]
			[Settings(MinValue = 1, MaxValue = 255)]
			public byte Number
			{
				get { return _number; }
				set { _number = value; }
			}
		}
		[Settings("Параметры ТИР")]
		[ExcludeObfuscation]
		[TypeConverter(typeof(PropertySorter))]
		public class EditParamsTIR
		{
			public override string ToString()
			{
				return string.Format("ТИР {0}", Number);
			}

			private byte _number = 1;
			[PropertyOrder(10)]
			[DisplayName("Номер входа")]
			[Settings(MinValue = 1, MaxValue = 255)]
			public byte Number
			{
				get { return _number; }
				set { _number = value; }
			}

			/// <summary>
			/// Measuring time in minutes, from 1 up to 65535, the top of the ushort range.
			/// </summary>
			private ushort _measureTime = 1;
			[DisplayName("Время замера, мин")]
			[Settings(MinValue = 1, MaxValue = 65535)]
			[PropertyOrder(20)]
			public ushort MeasureTime
			{
				get { return _measureTime; }
				set { _measureTime = value; }
			}

			/// <summary>
			/// Defaults to true, counting time from the start of the day. ShiftTime below defaults
			/// to 0 and declares no range.
			/// </summary>
			private bool _useAbsoluteTime = true;
			[PropertyOrder(30)]
			[DisplayName("Абсолютное время")]
			[Description("Использовать абсолютное время (с начала суток)")]
			public bool UseAbsoluteTime
			{
				get { return _useAbsoluteTime; }
				set { _useAbsoluteTime = value; }
			}
			[Description("Сдвиг абсолютного времени, мин")]
			[DisplayName("Сдвиг абс. времени, мин")]
			[PropertyOrder(40)]
			public ushort ShiftTime { get; set; }
		}
		/// <summary>
		/// TU entries number outputs rather than inputs, with the same 1 to 255 range.
		/// </summary>
		[Settings("Параметры ТУ")]
		[ExcludeObfuscation]
		[TypeConverter(typeof(PropertySorter))]
		public class EditParamsTU
		{
			public override string ToString()
			{
				return string.Format("ТУ {0}", Number);
			}

			private byte _number = 1;
			[PropertyOrder(10)]
			[DisplayName("Номер выхода")]
			[Settings(MinValue = 1, MaxValue = 255)]
			public byte Number
			{
				get { return _number; }
				set { _number = value; }
			}
		}
		[Settings("Параметры ТИТ")]
		[ExcludeObfuscation]
		[TypeConverter(typeof(PropertySorter))]
		public class EditParamsTIT
		{
			public override string ToString()
			{
				return string.Format("ТИТ {0}", Number);
			}

			private byte _number = 1;
			[DisplayName("Номер входа")]
			[PropertyOrder(10)]
			[Settings(MinValue = 1, MaxValue = 255)]
			public byte Number
			{
				get { return _number; }
				set { _number = value; }
			}

			/// <summary>
			/// Poll period in minutes, defaulting to 1.
			/// </summary>
			private ushort _pollPeriod = 1;
			[PropertyOrder(20)]
			[DisplayName("Период опроса, мин")]
			[Settings(MinValue = 1, MaxValue = 65535)]
			public ushort PollPeriod
			{
				get { return _pollPeriod; }
				set { _pollPeriod = value; }
			}
			/// <summary>
			/// The upper and lower ADC setpoints default to 0 and declare no range and no ordering
			/// between them.
			/// </summary>
			[DisplayName("Верхняя уставка, АЦП")]
			[PropertyOrder(30)]
			public ushort MaxADC { get; set; }
			[PropertyOrder(40)]
			[DisplayName("Нижняя уставка, АЦП")]
			public ushort MinADC { get; set; }

			private bool _useAbsoluteTime = true;
			[Description("Использовать абсолютное время (с начала суток)")]
			[DisplayName("Абсолютное время")]
			[PropertyOrder(50)]
			public bool UseAbsoluteTime
			{
				get { return _useAbsoluteTime; }
				set { _useAbsoluteTime = value; }
			}
			[DisplayName("Сдвиг абс. времени, мин")]
			[Description("Сдвиг абсолютного времени, мин")]
			[PropertyOrder(60)]
			public ushort ShiftTime { get; set; }
		}
		#endregion
	}

	/// <summary>
	/// Scaling settings for TIT measurements. The mode starts at ADC.
	/// </summary>
	[Serializable]
	[ExcludeObfuscation]
	public class ValueParamsTIT
	{
		public ModeTIT ModeTIT = ModeTIT.ADC;

		/// <summary>
		/// No initializer is used; the constructor writes each member of these fields in place.
		/// </summary>
		public ValueCalcParams VoltageParams;
		public ValueCalcParams CurrentParams;

		public ValueParamsTIT()
		{
			#region Voltage

			// Voltage defaults pair the ADC range 0 to 0xFF (255) with the value range 0 to 5,
			// with a calibration coefficient of 1.
			VoltageParams.CoeffCalibr = 1;
			VoltageParams.MinADC = 0x0;
			VoltageParams.MaxADC = 0xFF;
			VoltageParams.MinValue = 0;
			VoltageParams.MaxValue = 5;

			#endregion

			#region Current

			// Current uses the same ADC range and coefficient, paired with the value range 0 to
			// 20.08.
			CurrentParams.CoeffCalibr = 1;
			CurrentParams.MinADC = 0x0;
			CurrentParams.MaxADC = 0xFF;
			CurrentParams.MinValue = 0;
			CurrentParams.MaxValue = 20.08;

			#endregion
		}
	}

	/// <summary>
	/// Settings for a device check: program version, TIT mode, number of measurements and the value
	/// to check against.
	/// </summary>
	[Serializable]
	[ExcludeObfuscation]
	public struct CheckParams
	{
		public ProgramVersion Device;
		public ModeTIT ModeTIT;
		public byte CountMeasure;
		public double ValueCheck;

		/// <summary>
		/// The argument is never read, so true and false both produce the defaults: version
		/// TK16L_10, voltage mode, 4 measurements and a check value of 0.
		/// </summary>
		public CheckParams(bool setDefault)
		{
			Device = ProgramVersion.TK16L_10;
			ModeTIT = ModeTIT.Voltage;
			CountMeasure = 4;
			ValueCheck = 0;
		}
	}

	#endregion
}
