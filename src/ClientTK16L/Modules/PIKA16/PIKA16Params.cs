using System;
using System.Data;
using System.Windows.Forms;
using System.Xml.Serialization;
using Quarerio.Common.Shared;

namespace ClientTK16L.Modules.PIKA16
{
    /// <summary>
    /// Параметры модуля ПИКА16
    /// </summary>
    [Serializable]
    [ExcludeObfuscation]
    [Data]
    public class PIKA16Params : IParams
    {
        /// <summary>
        /// The device list is left out of XML serialization.
        /// </summary>
        [XmlIgnore]
        public Quarerio.DM.PIKA16.DeviceParams[] DevicesParams;

        private bool _isParamsChange;

        public void Show(Control ownerControl, IUpdateParams updateParams)
        {
            // A local copy is needed because this cannot be passed by ref.
            PIKA16Params pika16Params = this;
            PIKA16Control.ShowData(ownerControl, ref pika16Params, updateParams);
        }

        public string Name
        {
            get { return "ПИКА16"; }
        }

        public string Tooltip
        {
            get { return "Регистратор данных ПИКА-16"; }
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
    }
}
