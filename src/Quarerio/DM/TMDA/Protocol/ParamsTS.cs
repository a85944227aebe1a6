using Quarerio.Common.Shared;

namespace Quarerio.DM.TMDA.Protocol
{
    /// <summary>
    /// Параметры ТС
    /// </summary>
    [System.Serializable]
    [ExcludeObfuscation]
    public struct ParamsTS
    {
        /// <summary>
        /// Номер на контроллере
        /// </summary>
        public byte Number;

        /// <summary>
        /// минимальное время импульса, 10..200 
        /// (В Modbus0 этого параметра нет, нужно установить в 20)
        /// </summary>
        public byte MinDelayImpulse;
    }
}
