using Quarerio.Common.Shared;

namespace Quarerio.DM.RadioPort
{
    /// <summary>
    /// ADC limits are raw ushort counts, while MinValue and MaxValue are doubles for the presented
    /// value. PollPeriod, in ms, tops out at 65535.
    /// </summary>
    [System.Serializable]
    [ExcludeObfuscation]
    public struct ParamsTIT
    {
        //номер входа
        public byte Number;

        //время опроса в мс
        public ushort PollPeriod;

        /// <summary>
        /// Сдвиг по времени запуска опроса
        /// </summary>
        public bool UseAbsoluteTime;

        /// <summary>
        /// заданный сдвиг/абс время
        /// </summary>
        public ushort ShiftTime;

        //минимальное значение АЦП при опросе
        public ushort MinADC;

        //максимальное значение АЦП при опросе
        public ushort MaxADC;

        //минимальное значение представления
        public double MinValue;

        //максимальное значение представления
        public double MaxValue;
    }
}
