/*
 * Result of a Modbus poll answer: OK, no answer, out of memory, or link failure; the labels of the
 * failure cases and of None are Russian text.
 */
using Quarerio.Common.Shared;

namespace Quarerio.DM.ModbusUniversal
{
    public enum AnswerResultCode
    {
        [Settings("OK")]
        OK              = 0x00,
        [Settings("Нет ответа")]
        NotAnswer       = 0x01,
        [Settings("Не хватает памяти")]
        OutOfMemory     = 0x02,
        [Settings("Ошибка канала связи")]
        LinkFail        = 0x03,
        [Settings("Неопределенное")]
        None            = 0x255
    }
}
