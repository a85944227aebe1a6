using Quarerio.Common.Shared;

namespace Quarerio.DM.RadioPort.ProtocolRP
{
    /// <summary>
    /// Информация а результате выполнения управления ТУ
    /// </summary>
    public enum ControlTUResult
    {
        [Settings("OK")]
        OK = 0,

        /// <summary>
        /// Неверный номер ТУ
        /// </summary>
        [Settings("IncorrectNumber")]
        IncorrectNumber = 1,

        /// <summary>
        /// Неверное время включения/выключения
        /// </summary>
        [Settings("IncorrectTimeOnOff")]
        IncorrectTimeOnOff = 2,

        /// <summary>
        /// Unlike SwitchTUResult, there is no link-error code here; 3 is the hardware error.
        /// </summary>
        [Settings("HardwareError")]
        HardwareError = 3
    }
}
