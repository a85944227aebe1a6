using Quarerio.Common.Shared;

namespace Quarerio.DM.RadioPort
{
    /// <summary>
    /// MeasureTime is in ms and is a ushort, so it is at most 65535 ms, about 65.5 seconds.
    /// </summary>
    [System.Serializable]
    [ExcludeObfuscation]
    public struct ParamsTIR
    {
        public byte Number;

        //время измерения в мс
        public ushort MeasureTime;

        /// <summary>
        /// Сдвиг по времени запуска измерения
        /// </summary>
        public bool UseAbsoluteTime;

        /// <summary>
        /// заданный сдвиг/абс время
        /// </summary>
        public ushort ShiftTime;

        //минимальное время импульса
        public ushort MinDelayImpulse;
    }
}
