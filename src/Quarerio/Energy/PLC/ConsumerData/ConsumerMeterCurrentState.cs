using System;
using System.Collections.Generic;
using Quarerio.Common.Shared;
using Quarerio.Energy.Common;
using Quarerio.Energy.PLC.PlcMeter.Commands;

namespace Quarerio.Energy.PLC.ConsumerData
{
    /// <summary>
    /// Текущее состояние счетчика, последнее считанное концентратором
    /// </summary>
    [ExcludeObfuscation]
    public class ConsumerMeterCurrentState
    {
        public int MeterSerial;
        public DateTime LastReadDt = DateTime.MinValue;
        public EPLCIIErrorCode LastErrCode;
        public ConsumerPowerManagementCurrentState PowerCurrState;
        public int MeterClockOffset_s;
        public PlcMeterValue[] CurrTariffsValues;
        public PlcMeterValue CurrAggValues;
        public InstantaneousParameter[] QualityParams;
        public EPLCIIErrorCode TariffErrCode;
        /// <summary>
        /// Unset times hold 2000-01-01, the first date a DateTime2000 field holds.
        /// </summary>
        public DateTime MeterErrDt = new DateTime(2000, 1, 1);
        public EPLCIIErrorCode MeterErrCode;
        public DateTime QualityDt = new DateTime(2000, 1, 1);
    }

    /// <summary>
    /// Текущее состояние управления мощностью счетчика
    /// </summary>
    [ExcludeObfuscation]
    public class ConsumerPowerManagementCurrentState
    {
        public int PowerLimit;
        public ELimitExceedMode LimitMode;
        public int MonthEnergyLimit;
        public List<int> MonthEnergyTariffLimits = new List<int>();
        public EMeterReleMode MeterReleMode;
    }
}
