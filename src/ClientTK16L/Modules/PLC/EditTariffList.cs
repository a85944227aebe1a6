/*
 * Describes a three-level tariff schedule for editing in a property grid. An EditTariffList holds
 * EditTariff entries, each tariff holds EditTariffZone entries, and each zone holds
 * EditTariffPeriod entries bounded by two HalfHour values. Attributes on each level supply display
 * text, grouping, order, converters and collection editors. Zones pick months and weekdays either
 * wholesale or through flags lists tied by DynamicPropertyFilter to the matching choice. No member
 * validates values or links values across levels.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Design;
using ClientTK16L.PropertyGrid;
using Quarerio.Common.Shared;
using System.ComponentModel;
using Quarerio.Energy.PLC;
using Quarerio.Energy.PLC.ConsumerData;

namespace ClientTK16L.Modules.PLC
{
	[TypeConverter(typeof(PropertySorter)), ExcludeObfuscation]
	public class EditTariffList
	{
		#region Properties

		/// <summary>
		/// Carries Enabled(false), and nothing in this class keeps it in step with TariffList.
		/// </summary>
		[Category("Параметры")]
		[DisplayName("Кол-во концентраторов")]
		[Description("Количество концентраторов PLC")]
		[PropertyOrder(10)]
		[Enabled(false)]
		public int CountDevices { get; set; }

		/// <summary>
		/// Starts as an empty list, so a new instance shows an empty collection rather than null.
		/// The setter below stores whatever it gets without a null check, so assigning null makes
		/// the getter return null.
		/// </summary>
		private List<EditTariff> _tariffList = new List<EditTariff>();
		[Editor(typeof(NotifyCollectionEditor), typeof(UITypeEditor))]      
		[TypeConverter(typeof(CollectionTextConverter))]
		[Description("Параметры тарифов для счетчиков")]
		[Category("Параметры")]
		[DisplayName("Тарифы")]
		[PropertyOrder(20)]
		public List<EditTariff> TariffList
		{
			get { return _tariffList; }
			set
			{
				_tariffList = value;
			}
		}
		#endregion

		#region Inner Structure
		/// <summary>
		/// One tariff: an ID plus its zones. ToString builds the label from the ID, so TatiffID 3
		/// yields "Тариф 3".
		/// </summary>
		[Settings("Тариф"), ExcludeObfuscation]
		[TypeConverter(typeof(PropertySorter))]
		public class EditTariff : FilterablePropertyBase
		{
			public override string ToString()
			{
				return string.Format("Тариф {0}", TatiffID);
			}

			/// <summary>
			/// Settings declares the range 0 to int.MaxValue, but the auto-property setter applies
			/// no check of its own.
			/// </summary>
			[DisplayName("Идентификатор тарифа")]
			[Category("Параметры тарифа")]
			[Description("Идентификатор тарифа счетчика")]
			[PropertyOrder(10)]
			[Settings(MinValue = 0, MaxValue = int.MaxValue)]
			public int TatiffID { get; set; }

			/// <summary>
			/// Empty by default, so a new tariff has no zones until some are added.
			/// </summary>
			private List<EditTariffZone> _tariffZoneList = new List<EditTariffZone>();
			[Category("Параметры тарифа")]
			[DisplayName("Тарифные зоны")]
			[Editor(typeof(NotifyCollectionEditor), typeof(UITypeEditor))]
			[TypeConverter(typeof(CollectionTextConverter))]
			[Description("Тарифные зоны")]
			[PropertyOrder(20)]
			public List<EditTariffZone> TariffZoneList
			{
				get { return _tariffZoneList; }
				set
				{
					_tariffZoneList = value;
				}
			}
		}
		#endregion

		#region Inner Structure
		/// <summary>
		/// One zone: which tariff number applies, in which months and weekdays, and during which
		/// half-hour periods.
		/// </summary>
		[Settings("Тарифная зона"), ExcludeObfuscation]
		[TypeConverter(typeof(PropertySorter))]
		public class EditTariffZone : FilterablePropertyBase
		{
			public override string ToString()
			{
				return string.Format("Тарифная зона {0}", TariffNumber.EnumToStr());
			}

			/// <summary>
			/// Set to One because TariffNumber starts at 1. Without this, the field would hold 0,
			/// which matches no named member.
			/// </summary>
			private TariffNumber _tariffNumber = TariffNumber.One;
			[Category("Параметры тарифной зоны")]
			[DisplayName("Номер тарифа")]
			[Description("Номер тарифа")]
			[PropertyOrder(10)]
			[TypeConverter(typeof(EnumTypeConverter))]
			public TariffNumber TariffNumber
			{
				get { return _tariffNumber; }
				set { _tariffNumber = value; }
			}

			/// <summary>
			/// As an auto-property it defaults to 0, which is All. The month list below is tied to
			/// its Select member.
			/// </summary>
			[Description("Месяцы действия тарифа")]
			[PropertyOrder(20)]
			[Category("Параметры тарифной зоны")]
			[DisplayName("Месяцы")]
			[TypeConverter(typeof(EnumTypeConverter))]
			public TariffMonthsPeriod TariffMonthsPeriod { get; set; }

			/// <summary>
			/// Starts from whatever Common.GetAllEnumValues returns for ETariffMonths, cast to the
			/// flags type. The list therefore already holds a value when Select is chosen.
			/// </summary>
			private ETariffMonths _tariffMonths = (ETariffMonths)Common.GetAllEnumValues(typeof(ETariffMonths));
			/// <summary>
			/// The filter names the controlling property and member as strings, so the compiler
			/// would not catch a rename of TariffMonthsPeriod or Select.
			/// </summary>
			[DynamicPropertyFilter("TariffMonthsPeriod", "Select")] //TariffMonthsPeriod.Select
			[Category("Параметры тарифной зоны")]
			[DisplayName("Список месяцев")]
			[Description("Список месяцев действия тарифа")]
			[PropertyOrder(30)]
			[TypeConverter(typeof(EnumTypeConverter))]  
			[Editor(typeof (EnumFlagsEditor), typeof (UITypeEditor))] 
			public ETariffMonths TariffMonths
			{
				get { return _tariffMonths; }
				set { _tariffMonths = value; }
			}

			[DisplayName("Дни недели")]
			[Category("Параметры тарифной зоны")]
			[Description("Дни недели действия тарифа")]
			[PropertyOrder(40)]
			[TypeConverter(typeof(EnumTypeConverter))]
			public TariffDaysOfWeekPeriod TariffDaysOfWeekPeriod { get; set; }

			/// <summary>
			/// Uses the same initialization as the month flags, applied to ETariffDaysOfWeek.
			/// </summary>
			private ETariffDaysOfWeek _tariffDaysOfWeek = (ETariffDaysOfWeek)Common.GetAllEnumValues(typeof(ETariffDaysOfWeek));
			[DynamicPropertyFilter("TariffDaysOfWeekPeriod", "Select")] //TariffDaysOfWeekPeriod.Select
			[Category("Параметры тарифной зоны")]
			[DisplayName("Список дней")]
			[Description("Список дней недели действия тарифа")]
			[PropertyOrder(50)]
			[TypeConverter(typeof(EnumTypeConverter))]  
			[Editor(typeof (EnumFlagsEditor), typeof (UITypeEditor))] 
			public ETariffDaysOfWeek TariffDaysOfWeek
			{
				get { return _tariffDaysOfWeek; }
				set { _tariffDaysOfWeek = value; }
			}

			private List<EditTariffPeriod> _tariffPeriodList = new List<EditTariffPeriod>();
			[Category("Параметры тарифной зоны")]
			[DisplayName("Время")]
			[Editor(typeof(NotifyCollectionEditor), typeof(UITypeEditor))]
			[TypeConverter(typeof(CollectionTextConverter))]
			[Description("Временной период действия тарифа")]
			[PropertyOrder(60)]
			public List<EditTariffPeriod> TariffPeriodList
			{
				get { return _tariffPeriodList; }
				set
				{
					_tariffPeriodList = value;
				}
			}
		}
		#endregion

		#region Inner Structure
		/// <summary>
		/// One time window inside a zone. ToString renders both ends through EnumToStr, joined by a
		/// dash.
		/// </summary>
		[Settings("Временной период действия тарифа"), ExcludeObfuscation]
		[TypeConverter(typeof(PropertySorter))]
		public class EditTariffPeriod : FilterablePropertyBase
		{
			public override string ToString()
			{
				return string.Format("Период {0}-{1}", _startPeriod.EnumToStr(), _endPeriod.EnumToStr());
			}

			/// <summary>
			/// Starts at the zero value of HalfHour, while the end starts at HalfHour49. Neither
			/// setter compares the two, so a start later than the end is stored unchanged.
			/// </summary>
			private HalfHour _startPeriod;
			[Description("Начало периода")]
			[PropertyOrder(10)]
			[Category("Параметры периода")]
			[DisplayName("Начало периода")]
			[TypeConverter(typeof(EnumTypeConverter))]
			public HalfHour StartPeriod
			{
				get { return _startPeriod; }
				set
				{
					_startPeriod = value;
				}
			}

			private HalfHour _endPeriod = HalfHour.HalfHour49;
			[Description("Конец периода")]
			[PropertyOrder(20)]
			[Category("Параметры периода")]
			[DisplayName("Конец периода")]
			[TypeConverter(typeof(EnumTypeConverter))]
			public HalfHour EndPeriod
			{
				get { return _endPeriod; }
				set
				{
					_endPeriod = value;
				}
			}
		}
		#endregion

		#region Inner Structure
		/// <summary>
		/// Has the same fields, defaults and label format as EditTariffPeriod but is a separate
		/// type, so a change to one is not carried to the other.
		/// </summary>
		[Settings("Временной период действия тарифа"), ExcludeObfuscation]
		[TypeConverter(typeof(PropertySorter))]
		public class EditM225WorkPeriod : FilterablePropertyBase
		{
			public override string ToString()
			{
				return string.Format("Период {0}-{1}", _startPeriod.EnumToStr(), _endPeriod.EnumToStr());
			}

			private HalfHour _startPeriod;
			[Category("Параметры периода")]
			[Description("Начало периода")]
			[PropertyOrder(10)]
			[DisplayName("Начало периода")]
			[TypeConverter(typeof(EnumTypeConverter))]
			public HalfHour StartPeriod
			{
				get { return _startPeriod; }
				set
				{
					_startPeriod = value;
				}
			}

			private HalfHour _endPeriod = HalfHour.HalfHour49;
			[Category("Параметры периода")]
			[Description("Конец периода")]
			[PropertyOrder(20)]
			[DisplayName("Конец периода")]
			[TypeConverter(typeof(EnumTypeConverter))]
			public HalfHour EndPeriod
			{
				get { return _endPeriod; }
				set
				{
					_endPeriod = value;
				}
			}
		}
		#endregion

		#region Enums

		/// <summary>
		/// Both choice enums use All = 0 and Select = 1, so a newly created zone selects all months
		/// and all days.
		/// </summary>
		[Flags, ExcludeObfuscation]
		public enum TariffMonthsPeriod
		{

			[Settings("Все месяцы")]
			All = 0,

			[Settings("Выборочно")]
			Select = 1
		}

		[Flags, ExcludeObfuscation]
		public enum TariffDaysOfWeekPeriod
		{

			[Settings("Все дни")]
			All = 0,

			[Settings("Выборочно")]
			Select = 1
		}

		/// <summary>
		/// Values run from 1 to 4 with no zero member, which is why the zone field sets One
		/// explicitly.
		/// </summary>
		[ExcludeObfuscation]
		public enum TariffNumber
		{
			[Settings("1")]
			One = 1,
			[Settings("2")]
			Two = 2,
			[Settings("3")]
			Three = 3,
			[Settings("4")]
			Four = 4
		}

		#endregion
	}
}
