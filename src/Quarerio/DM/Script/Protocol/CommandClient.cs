using Quarerio.Common.Shared;

namespace Quarerio.DM.Script.Protocol
{
    /// <summary>
    /// Типы сообщений, посылаемых клиентом серверу
    /// </summary>
    public enum CommandClient
    {
        /// <summary>
        /// Requests use 0x01..0x0B. Codes 0x05, 0x08 and 0x09 are unused here, and each answer in
        /// CommandServer is the code plus 0x80.
        /// </summary>
        [Settings("None")]
        None = 0,

        //перевод из режима ожидания в режим запуска скрипта
        [Settings("CommandToScript")]
        CommandToScript = 0x01,

        //задать адресное пространство IO списка
        [Settings("ReadItems")]
        ReadItems = 0x02,

        [Settings("WriteItems")]
        WriteItems = 0x03,

        /// <summary>
        /// Answered by CallFunctionComplete (0x84).
        /// </summary>
        [Settings("CallFunction")]
        CallFunction = 0x04,


        //запросить обновление списка
        [Settings("AddItems")]
        AddItems = 0x06,

        [Settings("DeleteItems")]
        DeleteItems = 0x07,


        //запросить хэш-сумму файла с программой CScript
        [Settings("ReadInitHash")]
        ReadInitHash = 0x0A,

        //сообщить что файл был изменен, что требуется его перегрузка
        [Settings("LoadInit")]
        LoadInit = 0x0B
    }
}
