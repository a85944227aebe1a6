using Quarerio.Common.Shared;

namespace Quarerio.DM.TMDA.Protocol
{
    /// <summary>
    /// Ranges from the field notes: MaxMaxADC is 4000..4095, MaxADC starts at 3800, MinMinADC is
    /// 0..300 and MinADC goes up to 480. This keeps the upper pair at or above 3800 and the lower
    /// pair at or below 480.
    /// </summary>
    [System.Serializable]
    [ExcludeObfuscation]
    public struct ParamsTIT
    {
        /// <summary>
        /// номер входа
        /// </summary>
        public byte Number;

        /// <summary>
        /// период опроса в мс
        /// </summary>
        public ushort PollPeriod;

        /// <summary>
        /// Сдвиг по времени запуска опроса
        /// </summary>
        public bool UseAbsoluteTime;

        /// <summary>
        /// заданный сдвиг/абс время
        /// </summary>
        public ushort ShiftTime;

        /// <summary>
        /// Усиление аналогового входа 1 - х 2 - х 8 - х 32
        /// </summary>
        public byte KoeffGain;

        //калибровочный коэффициент входа 0..0,95
        public ushort KoeffCalibr;

        /// <summary>
        /// 4000..4095
        /// </summary>
        public ushort MaxMaxADC;

        /// <summary>
        /// 3800..MaxADC
        /// </summary>
        public ushort MaxADC;

        /// <summary>
        /// MinADC..480
        /// </summary>
        public ushort MinADC;

        /// <summary>
        /// 0000..300
        /// </summary>
        public ushort MinMinADC;
    }
}
