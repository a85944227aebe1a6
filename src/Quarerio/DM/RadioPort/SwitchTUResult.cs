using Quarerio.Common.Shared;

namespace Quarerio.DM.RadioPort
{
    /// <summary>
    /// Информация о результате выполнения управления ТУ
    /// </summary>
    public enum SwitchTUResult
    {
        /// <summary>
        /// Codes 0..2 match ControlTUResult, but 3 is LinkError here and HardwareError there, so
        /// map by name.
        /// </summary>
        [Settings("OK")]
        OK = 0,

        [Settings("IncorrectNumber")]
        IncorrectNumber = 1,

        [Settings("IncorrectTimeOnOff")]
        IncorrectTimeOnOff = 2,

        //проблема с контролем доставки - устр-во не ответило либо ответило, но другой командой - для ReadAndWait
        //проблема с таймаутом команды - команда не успела выполнится - для ExecuteAndWait
        [Settings("ErrorRP")]
        LinkError = 3,

        //аппаратная ошибка
        [Settings("HardwareError")]
        HardwareError = 4
    }
}
