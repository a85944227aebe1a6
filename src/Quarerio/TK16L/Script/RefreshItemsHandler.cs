namespace Quarerio.TK16L.Script {
    /// <summary>
    /// Клиентский обработчик команды RefreshItems
    /// </summary>
    public delegate void RefreshItemsHandler(ushort moduleType, string[] itemIDs);
}
