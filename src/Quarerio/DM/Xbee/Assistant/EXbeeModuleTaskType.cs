namespace Quarerio.DM.Xbee.Assistant
{
    /// <summary>
    /// Типы задач для потока обработки команд ZigBeeModule
    /// </summary>
    public enum EXbeeModuleTaskType
    {
        /// <summary>
        /// Синхронизации блоков описаний
        /// </summary>
        SyncDesc = 1,

        /// <summary>
        /// Команды без ответа
        /// </summary>
        CommandAsync,

        /// <summary>
        /// выполнение команд образом была послана команда и ждать необходимого времени
        /// </summary>
        CommandWithWait,

        /// <summary>
        /// выполнение команд образом была послана команда и проверяется ответ
        /// </summary>
        CommandWithWaitReply,

        /// <summary>
        /// Команды без ожидания ответа
        /// </summary>
        CommandAsyncReply,
    }
}
