using System;

namespace Quarerio.DM.TMDA.Protocol
{
    /// <summary>
    /// Битовые флаги, описывающие качество ТИТ
    /// Добавляемые элементы должны наследовать QualityTIT
    /// </summary>
    [Flags]
    public enum QualityTIT : byte
    {
        //был ли успешно выполнен опрос значения
        Poll = 0x02,

        /// <summary>
        /// признак того, что не удалось подключиться к устройству!
        /// </summary>
        NotConnected = 0x04,

        /// <summary>
        /// признак того, что это несогласованный ресурс для данного устройства
        /// </summary>
        NotInit = 0x08,

        //вышли за диапазон Min/Max преобразования
        OutOfRange = 0x10
    }
}
