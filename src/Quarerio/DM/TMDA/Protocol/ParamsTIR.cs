using Quarerio.Common.Shared;

namespace Quarerio.DM.TMDA.Protocol
{
    /// <summary>
    /// MinDelayImpulse is a byte here, 10..200, whereas the radio port ParamsTIR uses a ushort.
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

        //минимальное время импульса, 10..200
        public byte MinDelayImpulse;
    }
}
