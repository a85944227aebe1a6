/*
 * Holds one editable time window for a property grid as two HalfHour bounds. ToString labels it
 * "Период start-end" using EnumToStr.
 */
using System.Drawing.Design;
using ClientTK16L.PropertyGrid;
using Quarerio.Common.Shared;
using System.ComponentModel;
using Quarerio.Energy.PLC;

namespace ClientTK16L.Modules.PLC
{
	[TypeConverter(typeof(PropertySorter))]
	[Settings("Временной период работы концентратора"), ExcludeObfuscation]
	public class EditWorkPeriod : FilterablePropertyBase
	{
		public override string ToString()
		{
			return string.Format("Период {0}-{1}", _startPeriod.EnumToStr(), _endPeriod.EnumToStr());
		}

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

		/// <summary>
		/// The end starts at HalfHour49 and the start at the enum's zero value. No check keeps the
		/// start before the end.
		/// </summary>
		private HalfHour _endPeriod = HalfHour.HalfHour49;
		[DisplayName("Конец периода")]
		[PropertyOrder(20)]
		[Description("Конец периода")]
		[Category("Параметры периода")]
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
}
