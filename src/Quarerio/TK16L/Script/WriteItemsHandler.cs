using Quarerio.Public.TK_16L;

namespace Quarerio.TK16L.Script {
    /// <summary>
    /// Клиентский обработчик команды WriteItems
    /// </summary>
    public delegate void WriteItemsHandler(ushort moduleType, Item[] items);
}
