using Quarerio.Public.TK_16L;

namespace Quarerio.TK16L.Script {
    /// <summary>
    /// Клиентский обработчик строковых команд от сервера
    /// </summary>
    public delegate void CommandHandler(ushort moduleType, string cmnd, Priority priority);
}
