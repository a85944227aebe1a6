using Quarerio.Common.Shared;

namespace Quarerio.Protocols.TK16LEnergy
{
    /// <summary>
    /// Класс с данными о дополнительной информации по ТУ
    /// </summary>
    public class AccountPointAdditionalInfo
    {
        /// <summary>
        /// Напряжение в В
        /// </summary>
        public int Voltage;
        /// <summary>
        /// Номер раздела счётчика
        /// </summary>
        public int SectionNumber;
    }
}
