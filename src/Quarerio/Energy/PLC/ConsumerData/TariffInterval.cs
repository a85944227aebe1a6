using System;
using Quarerio.Common.Shared;

namespace Quarerio.Energy.PLC.ConsumerData
{
    /// <summary>
    /// Тарифный интервал суток: с StartTime до EndTime действует тариф TariffNum.
    /// A value type: the meter decoders copy an entry out of the list, change EndTime and store
    /// the copy back.
    /// </summary>
    [ExcludeObfuscation]
    public struct TariffInterval
    {
        public TimeSpan StartTime;
        public TimeSpan EndTime;
        public ETariffNum TariffNum;

        public override string ToString()
        {
            return string.Format("{0:hh\\:mm}-{1:hh\\:mm} {2}", StartTime, EndTime, TariffNum);
        }
    }

    /// <summary>
    /// Особый (праздничный) день тарифного расписания
    /// </summary>
    [ExcludeObfuscation]
    public struct TariffSpecialDay
    {
        public byte Day;
        public byte Month;
        public ushort Year;

        public override string ToString()
        {
            return string.Format("{0:D2}.{1:D2}.{2:D4}", Day, Month, Year);
        }
    }
}
