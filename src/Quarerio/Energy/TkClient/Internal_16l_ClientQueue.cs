using System.Net.Sockets;

using Quarerio.Public;
using Quarerio.Protocols;
using Quarerio.Protocols.TK16L;

namespace Quarerio.Energy.TkClient
{
    /// <summary>
    /// Pairs a received command with its payload bytes. Both are kept as passed in: the array is
    /// stored by reference, not copied.
    /// </summary>
    internal class ReceivedSocketTask
    {
        public CommandReceive InCmd;
        public byte[] buf;

        public ReceivedSocketTask(CommandReceive InCmd, byte[] buf)
        {
            this.buf = buf;
            this.InCmd = InCmd;
        }
    }

    /// <summary>
    /// Элемент запроса
    /// </summary>
    internal class _internal16lClientQueueTask : Quarerio.TK_16L.Kernel.BelrilixTaskBase
    {
        // ----------------------------------------------------
        // Запрос к подключенному контроллеру (ModuleTask)
        // ----------------------------------------------------
        public TkClientTask ModuleTask = null;

        // ----------------------------------------------------
        // Запрос к сервер-менеджеру (NullModuleTask)
        // ----------------------------------------------------
        public bool NullModuleTask = false;
        /// <summary>
        /// Read only when NullModuleTask is true. The request is then handled by the server manager
        /// instead of the connected controller.
        /// </summary>
        public enumNullModuleTaskID NullModuleTaskID;
        internal enum enumNullModuleTaskID
        {
            UspdLog = 1,        // Добавить запись в журнал
            TimeSourceState = 2,        // Получить состояние источника точного времени
            WriteFile = 3   // Сохранить данные в файл
        }

        /// <summary>
        /// Тип устройства назначения
        /// </summary>
        public ushort ModuleType;

        public CommandTransmit CommandType;
        /// <summary>
        /// Идентификатор пакета
        /// </summary>
        public ushort PacketID;
        /// <summary>
        /// Допустимый размер блока данных
        /// </summary>
        public ushort MaxPortionSize;
        /// <summary>
        /// A new Stopwatch is not running. Whoever sends the frame must start it before its elapsed
        /// time means anything.
        /// </summary>
        public Stopwatch FrameTimeOutTicker = new Stopwatch();
    }
}
