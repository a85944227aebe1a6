using System;
using System.Xml.Serialization;
using Quarerio.Common.Shared;

namespace Radiokanal.Protocol
{
    /// <summary>
    /// Параметры передаваемые при отсылке
    /// </summary>
    [Flags]
    public enum CommandParam
    {
        None = 0x0000,              // Без параметров
        /// <summary>
        /// Each member is a separate bit so they can be combined, for example BeginFrame | EndFrame
        /// gives 0x0003.
        /// </summary>
        BeginFrame = 0x0001,        // Начало посылки
        EndFrame = 0x0002,          // Конца посылки
        Quittance = 0x0004,         // Квитанция о получении
        ClearBuffers = 0x0008,      // Сброс всех буферов
        CloseSocket = 0x0010,       // Закрыйть сокет
        SocketError = 0x0020,       // Произошла ошибка сокета
        Reboot = 0x0040,            // Перезагрузить ТК
        /// <summary>
        /// Parameters of a command: every bit but BeginFrame and EndFrame, which CommandSendData
        /// sets per packet itself.
        /// </summary>
        Param1 = Quittance,
        Param2 = ClearBuffers,
        Param3 = CloseSocket,
        Param4 = SocketError,
        Param5 = Reboot,
        Param6 = 0x0080,
    }
}
