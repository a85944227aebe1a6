using Quarerio.Common.Shared;

namespace Quarerio.DM.RadioPort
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

        //минимальное время импульса
        public ushort MinDelayImpulse;
    }

}
