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

        public void Show(Control ownerControl, ClientTK16L.IUpdateParams updateParams)
        {
            // A local copy is needed because this cannot be passed by ref.
            PowerStoreParams powerStoreParams = this;
            ClientTK16L.Modules.Energy.PowerStoreControl.ShowData(ownerControl, ref powerStoreParams);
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
