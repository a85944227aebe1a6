using Quarerio.Common.Shared;
using Quarerio.Public.TK_16L;

namespace Quarerio.TK16L.Script {
    /// <summary>
    /// Перечень команд клиентского скрипта
    /// </summary>
    public enum ClientCommand {
        /// <summary>
        /// Пусто
        /// </summary>
        [Settings("None")]
        None = 0,
        /// <summary>
        /// Запись тегов
        /// </summary>
        [Settings("Write")]
        Write = 1,
        /// <summary>
        /// Чтение тегов
        /// </summary>
        [Settings("Refresh")]
        Refresh = 2,
        /// <summary>
        /// Команда протокола
        /// </summary>
        [Settings("Command")]
        Command = 3,
    }

    /// <summary>
    /// Структура данных, используемая для передачи данных в событии ClientHandler.OnCommand
    /// </summary>
    public struct ClientCommandParams {
        /// <summary>
        /// Команда
        /// </summary>
        public ClientCommand Command;
        /// <summary>
        /// Список тегов, которые нужно записать или прочитать
        /// </summary>
        public Item[] Items;
        /// <summary>
        /// Приоритет выполнения операции чтения/записи
        /// </summary>
        public Priority Priority;
    }
}
