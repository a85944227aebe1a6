/*
 * Link status reported for a PIKA16; None is -1, so default(StateLink) is Connected, not None.
 */
using Quarerio.Common.Shared;

namespace Quarerio.DM.PIKA16.Protocol
{
    public enum StateLink
    {
        [Settings("Неопределенное")]
        None = -1,
        [Settings("Связь есть")]
        Connected = 0,
        [Settings("Связи нет")]
        NotConnected = 1,
        [Settings("Ошибка канала связи")]
        ErrorLink = 2,
        [Settings("Некорректный ответ ТМДА")]
        AnswerNotCorrect = 3
    }
}
