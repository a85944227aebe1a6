using Quarerio.Common.Shared;

namespace Quarerio.DM.RadioPort
{
    /// <summary>
    /// Статус работы РП 
    /// </summary>
    public enum StateDeviceRP
    {
        //Статус неопределенный
        [Settings("Неопределенное")]
        None = -1,

        //Есть связь
        [Settings("Связь есть")]
        Connected = 0,

        //Нет связи
        [Settings("Связи нет")]
        NotConnected = 1,

        //Ошибка канала связи
        [Settings("Ошибка канала связи")]
        ErrorLink = 2,

        //Ошибка некорректного ответа РП
        [Settings("Некорректный ответ РП")]
        AnswerNotCorrect = 3,

        //Перезагрузка РП
        [Settings("Авария питания РП")]
        PowerReset = 4,

        /// <summary>
        /// Shown as no answer from the radio port. None is -1, so this enum cannot be stored as an
        /// unsigned byte.
        /// </summary>
        [Settings("Нет ответа от РП")]
        AnswerTimeout = 5
    }
}
