using System;
using System.Data;
using System.Windows.Forms;
using System.Xml.Serialization;
using Quarerio.Common.Shared;
using Quarerio.DM.TMDA.Protocol;

namespace ClientTK16L.Modules.TMDA
{
    /// <summary>
    /// Параметры устройства ТМДА
    /// </summary>
    [Serializable]
    [ExcludeObfuscation]
    [Data]
    public class DeviceTMDAParams : IParams
    {
        private bool _isParamsChange;

        [XmlElement(Namespace = "Quarerio.DM.TMDA")]
        public Quarerio.DM.TMDA.DeviceParams DeviceParams = new Quarerio.DM.TMDA.DeviceParams();

        /// <summary>
        /// Runtime-only; a loaded configuration starts without a read time.
        /// </summary>
        [XmlIgnore]
        public DateTime? DateTime = null;

        /// <summary>
        /// Состояние устройства, считанное с контроллера (не сохраняется)
        /// </summary>
        [XmlIgnore]
        public StateTMDA StateTMDA;

        public void Show(Control ownerControl, IUpdateParams updateParams)
        {
            // A local copy is needed because this cannot be passed by ref in a class.
            DeviceTMDAParams deviceTMDAParams = this;
            DeviceTMDAControl.ShowData(ownerControl, ref deviceTMDAParams, updateParams);
        }

        public string Name
        {
            get { return string.Format("ТМДА24 ({0})", DeviceParams.BaseAddress); }
        }

        public string Tooltip
        {
            get { return string.Format("Терминальный модуль дискретно-аналоговый. Адрес={0}.", DeviceParams.BaseAddress); }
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
