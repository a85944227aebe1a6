using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using System.Xml.Serialization;
using ClientTK16L.Modules.PLC;
using Quarerio.Common.Shared;
using Quarerio.Energy.Common;

namespace ClientTK16L.Modules.Energy
{
    /// <summary>
    /// Параметры счетчика электроэнергии
    /// </summary>
    [Serializable]
    [ExcludeObfuscation]
    [Data]
    public class MeterEnergyParams : IParams
    {
        #region Параметры счетчика

        public enum_Energy_Meter_Type MeterType;
        public string SerialNumber = string.Empty;
        public string LinkNumber = string.Empty;
        public string Password = string.Empty;
        public string PhoneNumber = string.Empty;

        /// <summary>
        /// Коррекция времени счетчика и допустимые расхождения, с
        /// </summary>
        public bool CorrectTime;
        public int MaxDeltaDT = 1;
        public int MinDeltaDT = 3;

        /// <summary>
        /// Основная и резервная линии связи
        /// </summary>
        public Quarerio.Protocols.TK16LEnergy.LineAddress LineAddressMain = new Quarerio.Protocols.TK16LEnergy.LineAddress();
        public bool UseReserve;
        public Quarerio.Protocols.TK16LEnergy.LineAddress LineAddressReserve = new Quarerio.Protocols.TK16LEnergy.LineAddress();
        public Quarerio.Protocols.TK16LEnergy.LinkParams LinkParams;

        /// <summary>
        /// Передача текущих значений: режим, период (мс) и линии связи
        /// </summary>
        public bool SendCurrent;
        public Quarerio.Protocols.TK16LEnergy.QualityRequestMode ModeCurrent;
        public int PeriodCurrent = 3000;
        public Quarerio.Protocols.TK16LEnergy.LineAddress LineAddressMainCurrent = new Quarerio.Protocols.TK16LEnergy.LineAddress();
        public bool UseReserveCurrent;
        public Quarerio.Protocols.TK16LEnergy.LineAddress LineAddressReserveCurrent = new Quarerio.Protocols.TK16LEnergy.LineAddress();

        /// <summary>
        /// Даты ввода и вывода из эксплуатации
        /// </summary>
        public DateTime InputDateTime = DateTime.Today;
        public DateTime OutputDateTime = DateTime.Today;

        /// <summary>
        /// Опрос: задержка чтения последнего получаса (с), время хранения данных (сутки),
        /// периоды опроса (мин), число попыток
        /// </summary>
        public int DelayReadLastHalfHour = 30;
        public int DataLivePeriodCommon = 35;
        public bool ReadNminProfile;
        public int DataLiveNminProfile = 10;
        public int ReadDataPeriodMin = 30;
        public int ReadDrumsPeriodMin = 30;
        public int ReadEventsPeriodMin = 5;
        public int ReadDataTryCount;

        #endregion

        /// <summary>
        /// Команды управления нагрузкой и прямые команды счетчика (не сохраняются)
        /// </summary>
        [XmlIgnore]
        public EditCommandPLCParams EditCommandParams = new EditCommandPLCParams();

        [XmlIgnore]
        public EditMeterCommandPLCParams EditMeterCommandParams = new EditMeterCommandPLCParams();

        private bool _isParamsChange;

        public void Show(Control ownerControl, IUpdateParams updateParams)
        {
            Show(ownerControl, updateParams, null, null);
        }

        /// <summary>
        /// Показать параметры вместе со списком остальных счетчиков модуля
        /// </summary>
        public void Show(Control ownerControl, IUpdateParams updateParams, List<Item> meterItemList, Item meterItem)
        {
            // A local copy is needed because this cannot be passed by ref.
            MeterEnergyParams meterEnergyParams = this;
            MeterEnergyControl.ShowData(ownerControl, ref meterEnergyParams, updateParams, meterItemList, meterItem);
        }

        public string Name
        {
            get { return SerialNumber; }
        }

        public string Tooltip
        {
            get { return string.Format("Счетчик {0}, связной номер {1}", SerialNumber, LinkNumber); }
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
