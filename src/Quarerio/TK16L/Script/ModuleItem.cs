using Quarerio.Public.TK_16L;

namespace Quarerio.TK16L.Script {
    /// <summary>
    /// Тег с привязкой к типу модуля
    /// </summary>
    public struct ModuleItem {
        /// <summary>
        /// Тип модуля
        /// </summary>
        public ushort ModuleType;
        /// <summary>
        /// Тег
        /// </summary>
        public Item Item;
    }
}
