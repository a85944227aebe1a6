using Quarerio.Common.Shared;

namespace Quarerio.DM.RadioPort
{
    /// <summary>
    /// Битовые флаги, описывающие качество ТИ
    /// Добавляемые элементы должны наследовать QualityTIR
    /// </summary>
    [System.Flags]
    public enum QualityTIR : byte
    {
        /// <summary>
        /// Flags are combined in one byte, and None (0) means no flag is set. Bits 0x01..0x10 are
        /// used, so 0x20..0x80 remain free.
        /// </summary>
        [Settings("None")]
        None = 0x00,

        //в данный момент идет измерение (или еще не закончено вычисление для загружаемых из Cfg TIR)
        [Settings("CalcNotRun")]
        CalcNotRun = 0x01,

        //был ли успешно выполнен опрос значения от устройства
        [Settings("Poll")]
        Poll = 0x02,

        //информация о том, был ли успешно загружен конфигурационный файл с параметрами данного ТИ. 
        //Используется для вычисляемых ТИ, которые загружаются с устройства
        [Settings("NotInit")]
        NotInit = 0x04,

        //была ли перезагрузка РП
        [Settings("PowerReset")]
        PowerReset = 0x08,

        /// <summary>
        /// признак того, что не удалось подключиться к устройству!
        /// </summary>
        [Settings("NotConnected")]
        NotConnected = 0x10
    }
}
