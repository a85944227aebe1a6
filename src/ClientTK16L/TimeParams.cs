using System;
using System.Data;
using System.Windows.Forms;
using System.Xml.Serialization;
using Quarerio.Common.Shared;

namespace ClientTK16L
{
    /// <summary>
    /// Параметры времени контроллера. Все значения считываются с контроллера и в файл
    /// конфигурации не сохраняются.
    /// </summary>
    [Serializable]
    [ExcludeObfuscation]
    [Data]
    public class TimeParams : IParams
    {
        /// <summary>
        /// Время контроллера считано
        /// </summary>
        [XmlIgnore]
        public bool TimeIsReaded;

        /// <summary>
        /// Время контроллера (UTC) и время ПК (UTC) в момент ответа
        /// </summary>
        [XmlIgnore]
        public DateTime? DateTime;

        [XmlIgnore]
        public DateTime SysDateTime;

        /// <summary>
        /// Часовой пояс контроллера (строка временной зоны)
        /// </summary>
        [XmlIgnore]
        public string TimeZone;

        /// <summary>
        /// Источник синхронизации времени и состояние связи с ним
        /// </summary>
        [XmlIgnore]
        public TimeSyncType TimeSyncType;

        [XmlIgnore]
        public TimeSyncLinkState TimeSyncLinkState;

        /// <summary>
        /// Время последней синхронизации (UTC) и смещение часов при ней
        /// </summary>
        [XmlIgnore]
        public DateTime? LastSyncDateTime;

        [XmlIgnore]
        public double LastClockOffset;

        private bool _isParamsChange;

        public void Show(Control ownerControl, IUpdateParams updateParams)
        {
            // A local copy is needed because this cannot be passed by ref.
            TimeParams timeParams = this;
            TimeControl.ShowData(ownerControl, ref timeParams);
        }

        public string Name
        {
            get { return "Время"; }
        }

        public string Tooltip
        {
            get { return "Время контроллера"; }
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
