using Quarerio.Common.Shared;

namespace Quarerio.DM.UK
{
    /// <summary>
    /// Информация а результате выполнения управления ТУ
    /// </summary>
    public enum CompleteCodeControlTU
    {
        /// <summary>
        /// Only 0 is success, and the Settings display strings here are Russian, unlike the radio
        /// port results.
        /// </summary>
        [Settings("ОК")]
        OK = 0,

        /// <summary>
        /// Неверный номер ТУ
        /// </summary>
        [Settings("Неверный номер входа")]
        IncorrectNumber = 1,

        /// <summary>
        /// Неверное время включения/выключения
        /// </summary>
        [Settings("Некорректное время вкл/выкл")]
        IncorrectTimeOnOff = 2,

        [Settings("Ошибка работы с УК")]
        ErrorUK = 3
    }
}
