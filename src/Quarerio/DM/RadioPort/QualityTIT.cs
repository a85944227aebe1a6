using Quarerio.Common.Shared;

namespace Quarerio.DM.RadioPort
{
    /// <summary>
    /// Битовые флаги, описывающие качество ТИТ
    /// Добавляемые элементы должны наследовать QualityTIT
    /// </summary>
    [System.Flags]
    public enum QualityTIT : byte
    {
        /// <summary>
        /// Bit values differ from QualityTIR, e.g. Poll is 0x01 here but 0x02 there, so values
        /// cannot be cast between them.
        /// </summary>
        [Settings("None")]
        None = 0x00,

        //был ли успешно выполнен опрос значения
        [Settings("Poll")]
        Poll = 0x01,

        /// <summary>
        /// признак того, что не удалось подключиться к устройству!
        /// </summary>
        [Settings("NotConnected")]
        NotConnected = 0x02,

        //была ли перезагрузка РП
        [Settings("NotInit")]
        NotInit = 0x04,

        //вышли за диапазон Min/Max преобразования
        [Settings("OutOfRange")]
        OutOfRange = 0x08
    }
}
