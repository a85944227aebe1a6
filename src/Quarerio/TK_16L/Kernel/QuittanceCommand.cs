using System;
using System.Windows.Forms;
using Quarerio.Public;

namespace Quarerio.TK_16L.Kernel
{
    /// <summary>
    /// Структура описывает квитирование команды с указанным номером пакета.
    /// </summary>
    public struct QuittanceCommand
    {
        /// <summary>
        /// Номер пакета команды, которая должна быть квитирована.
        /// </summary>
        public UInt16 PacketNumber;
        /// <summary>
        /// Уровень ошибки.
        /// </summary>
        public ErrorCode ErrorCode;
    }
}
