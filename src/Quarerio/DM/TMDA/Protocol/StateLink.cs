using Quarerio.Common.Shared;

namespace Quarerio.DM.TMDA.Protocol
{
    /// <summary>
    /// Статус работы ТМДА 
    /// </summary>
    public enum StateLink
    {
        //Статус неопределенный
        [Settings("Неопределенное")]
        None = -1,

        //Есть ответ
        [Settings("Связь есть")]
        Connected = 0,

        //Нет ответа
        [Settings("Связи нет")]
        NotConnected = 1,

        //Ошибка канала связи
        [Settings("Ошибка канала связи")]
        ErrorLink = 2,

        //Ошибка некорректного ответа ТМДА
        [Settings("Некорректный ответ ТМДА")]
        AnswerNotCorrect = 3
    }
}
