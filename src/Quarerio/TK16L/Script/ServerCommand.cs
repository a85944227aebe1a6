using Quarerio.Common.Shared;
using Quarerio.Public.TK_16L;

namespace Quarerio.TK16L.Script {
    /// <summary>
    /// Перечень команд серверного скрипта
    /// </summary>
    public enum ServerCommand {
        /// <summary>
        /// Пусто
        /// </summary>
        [Settings("None")]
        None = 0,
        /// <summary>
        /// Приостановка выполнения скриптов
        /// </summary>
        [Settings("Suspend")]
        Suspend = 1,
        /// <summary>
        /// Возобновление выполнения скриптов
        /// </summary>
        [Settings("Resume")]
        Resume = 2,
        /// <summary>
        /// Синхронизация перечня тегов
        /// </summary>
        [Settings("SynchronizeItems")]
        SynchronizeItems = 3,
        /// <summary>
        /// Добавление тегов в перечень запрашиваемых
        /// </summary>
        [Settings("AddItems")]
        AddItems = 4,
        /// <summary>
        /// Событие на изменение значения тега
        /// </summary>
        [Settings("OnDataChange")]
        OnDataChange = 5,
        /// <summary>
        /// Событие на завершения команды записи
        /// </summary>        
        [Settings("OnWriteComplete")]
        OnWriteComplete = 6,
        /// <summary>
        /// Событие на завершения команды чтения
        /// </summary>
        [Settings("OnRefreshComplete")]
        OnRefreshComplete = 7,
        /// <summary>
        /// Событие на завершения команды протокола
        /// </summary>        
        [Settings("OnCommandComplete")]
        OnCommandComplete = 8,
        /// <summary>
        /// Сообщение от клиентского скрипта
        /// </summary>
        [Settings("OnCommand")]
        OnCommand = 9,
        /// <summary>
        /// Инициалицация скриптового сервера
        /// </summary>
        [Settings("OnInit")]
        OnInit = 10,
    }

    /// <summary>
    /// Структура данных, используемая для передачи данных в событии ServerHandler.OnCommand
    /// </summary>
    public struct ServerCommandParams {
        /// <summary>
        /// Команда
        /// </summary>
        public ServerCommand Command;
        /// <summary>
        /// Список тегов, которые записаны, прочитаны или обновлены
        /// </summary>
        public Item[] Items;
        /// <summary>
        /// Приоритет выполнения операции
        /// </summary>
        public Priority Priority;      
        /// <summary>
        /// Путь к тегу в дереве
        /// </summary>
        public string RootItemID;
        /// <summary>
        /// Строковый результат выполнения команд записи и чтения, а также ответ ответ на клиентскую команду
        /// </summary>
        public string Result;
        /// <summary>
        /// Строковый параметр клиентской команды
        /// </summary>
        public string Param;
    }
}
