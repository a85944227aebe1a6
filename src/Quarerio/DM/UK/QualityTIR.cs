using System;

namespace Quarerio.DM.UK
{
    /// <summary>
    /// Битовые флаги, описывающие качество ТИ
    /// Добавляемые элементы должны наследовать QualityTIR
    /// </summary>
    [Flags]
    public enum QualityTIR : byte
    {
        /// <summary>
        /// OK (0) means no flag is set. Bits combine in one byte, e.g. Poll | NotInit is 0x0A. Bit
        /// meanings differ from the radio port QualityTIR from 0x04 upward.
        /// </summary>
        OK = 0x00,

        //в данный момент идет измерение (или еще не закончено вычисление для загружаемых из Cfg TIR)
        CalcNotRun = 0x01,

        //был ли успешно выполнен опрос значения от устройства
        Poll = 0x02,

        /// <summary>
        /// признак того, что мы говоримм с UK, но обнаружил непоправимую ошибку
        /// </summary>
        ErrorUK = 0x04,

        /// <summary>
        /// признак того, что мы говоримм с UK, но он не был проинициализирован
        /// или признак того, что UK перезагрузился по питанию (независимо был он проинициализирован или нет)
        /// </summary>
        NotInit = 0x08,

        /// <summary>
        /// признак того, что не удалось подключиться к устройству!
        /// </summary>
        PowerFail = 0x10
    }
}
