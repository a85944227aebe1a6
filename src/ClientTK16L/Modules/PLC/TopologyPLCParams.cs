/*
 * Holds the data behind the topology view. TopologyPLCParams is the item that opens the shared
 * topology control and keeps the last read meter list. EditTopologyPLCParams is the read-only
 * object the property grid shows for one selected meter; the control fills it from a meter and
 * rebuilds its channel list on each selection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Xml.Serialization;
using ClientTK16L.PropertyGrid;
using Quarerio.Common.Shared;
using Quarerio.Energy.Common;
using Quarerio.Energy.PLC.DM;
using Quarerio.Energy.PLC.M225;
using Quarerio.Public;

namespace ClientTK16L.Modules.PLC
{
    /// <summary>
    /// Shows itself through TopologyPLCControl.ShowData, passing itself by ref. Name and Tooltip
    /// are fixed strings, and Data always returns null and ignores assignments.
    /// </summary>
    [Serializable]
    [Data]
    [ExcludeObfuscation]
    public class TopologyPLCParams : IParams
    {
        public TopologyPLCParams()
        {
        }

        public void Show(Control ownerControl, IUpdateParams updateParams)
        {
            TopologyPLCParams topologyPLCParams = this;
            TopologyPLCControl.ShowData(ownerControl, ref topologyPLCParams, updateParams);
        }

        public string Name
        {
            get { return "Топология сети"; }
        }

        public string Tooltip
        {
            get { return "Топология сети"; }
        }

        [XmlIgnore]
        public DataTable Data
        {
            get { return null; }
            set { }
        }

        public bool IsParamsChange
        {
            get { return _isParamsChange; }
            set { _isParamsChange = value; }
        }
        /// <summary>
        /// Left out of XML; set by the read button handler.
        /// </summary>
        [XmlIgnore]
        public bool SaveToHtml;

        private bool _isParamsChange;
        /// <summary>
        /// Also left out of XML, so a read topology is kept only in memory; it starts as an empty
        /// list, not null.
        /// </summary>
        [XmlIgnore]
        public List<PlcTreeM225Meter> Topology = new List<PlcTreeM225Meter>();
    }

    /// <summary>
    /// Every property is marked Enabled(false) and ordered by PropertyOrder through PropertySorter.
    /// The grid therefore lists serial, type, channels, status, time and date in that order.
    /// </summary>
    [TypeConverter(typeof(PropertySorter))]
    [ExcludeObfuscation]
    public class EditTopologyPLCParams
    {
        /// <summary>
        /// One entry of the Channels collection. ToString returns the enum's display text, so the
        /// collection reads as channel names.
        /// </summary>
        [ExcludeObfuscation]
        [TypeConverter(typeof(PropertySorter))]
        [Settings("Каналы")]
        [Enabled(false)]
        public class EditChannel : FilterablePropertyBase
        {
            [PropertyOrder(10), Category("Параметры"),
             DisplayName("Тип канала"),
             Description("Тип канала счетчика"),
             TypeConverter(typeof(EnumTypeConverter)),
             DefaultValue(enum_Energy_Meter_ChannelType.UnknownChType),
             Enabled(false)]
            public enum_Energy_Meter_ChannelType ChannelType { get; set; }

            public override string ToString()
            {
                return SettingsAttribute.EnumToStr(ChannelType);
            }
        }

        
        [PropertyOrder(10), Category("Параметры"),
         DisplayName("Серийный номер"),
         Description("Серийный номер счетчика"),
         Enabled(false)]
        public int SerialNumber { get; set; }

        [PropertyOrder(20), Category("Параметры"),
         DisplayName("Тип счетчика"),
         Description("Тип счетчика"),
         TypeConverter(typeof(EnumTypeConverter)),
         DefaultValue(EPLCIIMeterType.M20X),
         Enabled(false)]
        public EPLCIIMeterType MeterType { get; set; }

        /// <summary>
        /// Starts empty; the control clears and refills it but does not replace it.
        /// </summary>
        private List<EditChannel> _channels = new List<EditChannel>();

        [PropertyOrder(30), Category("Параметры"),
         DisplayName("Каналы"),
         Description("Каналы, выдаваемые счетчиком"),
         TypeConverter(typeof(CollectionTextConverter)),
         Editor(typeof(NotifyCollectionEditor), typeof(UITypeEditor)),
         Enabled(false)]
        public List<EditChannel> Channels
        {
            get { return _channels; }
            set { _channels = value; }
        }

        [PropertyOrder(40), Category("Параметры"),
         DisplayName("Состояние счетчика"),
         Description("Состояние счетчика"),
         TypeConverter(typeof(EnumTypeConverter)),
         Enabled(false)]
        public EPlcMeterStatus Status { get; set; }

        /// <summary>
        /// Filled from the meter's ReadTimeout_ms value.
        /// </summary>
        [PropertyOrder(50), Category("Параметры"),
         DisplayName("Время обработки, мс"),
         Description("Время обработки одного запроса, мс"),
         Enabled(false)]
        public int ReadTimeout { get; set; }

        /// <summary>
        /// Null when the meter has no last read time, as for made-up concentrator entries.
        /// </summary>
        [PropertyOrder(60), Category("Параметры"),
         DisplayName("Дата подключения"),
         Description("Дата-время последнего подключения"),
         TypeConverter(typeof(DateConverter)),
         Enabled(false)]
        public DateTime? ReadDt { get; set; }
    }
}
