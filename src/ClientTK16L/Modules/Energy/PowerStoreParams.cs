using System;
using System.Data;
using System.Windows.Forms;
using System.Xml.Serialization;
using Quarerio.Common.Shared;

namespace ProtocolTK16L.DeviceTK16L
{
    /// <summary>
    /// Настройки окна объекта "Журнал нагрузки" счетчика Меркурий
    /// </summary>
    [Serializable]
    [ExcludeObfuscation]
    [ClientTK16L.Data]
    public class PowerStoreParams : ClientTK16L.IParams
    {
        private bool _isParamsChange;

        /// <summary>
        /// Starts as an empty table; not saved in the configuration.
        /// </summary>
        private DataTable _data = new DataTable();

        /// <summary>
        /// No panel exists for this item in the program, so nothing is shown.
        /// </summary>
        public void Show(Control ownerControl, ClientTK16L.IUpdateParams updateParams)
        {
        }

        public string Name
        {
            get { return "Журнал нагрузки"; }
        }

        public string Tooltip
        {
            get { return "Журнал управления нагрузкой счетчика"; }
        }

        [XmlIgnore]
        public DataTable Data
        {
            get { lock (this) { return _data; } }
            set { lock (this) { _data = value; } }
        }

        public bool IsParamsChange
        {
            get { return _isParamsChange; }
            set { _isParamsChange = value; }
        }
    }
}
