/*
 * Defines the server message codes, which run from 0x81 to 0x8B. A reply to a client request
 * carries the request code plus 0x80, so ReadItems 0x02 is answered by ReadComplete 0x82.
 */
using Quarerio.Common.Shared;

namespace Quarerio.DM.Script.Protocol
{
    /// <summary>
    /// Типы сообщений-ответов, посылаемых Сервером Клиенту
    /// </summary>
    public enum CommandServer
    {
        [Settings("None")]
        None = 0,

        [Settings("CommandFromScript")]
        CommandFromScript = 0x81,

        [Settings("ReadComplete")]
        ReadComplete = 0x82,

        [Settings("WriteComplete")]
        WriteComplete = 0x83,

        [Settings("CallFunctionComplete")]
        CallFunctionComplete = 0x84,


        /// <summary>
        /// No client command uses 0x05, so this code has no request counterpart.
        /// </summary>
        [Settings("ChangeItems")]
        ChangeItems = 0x85,

        //посылается ответом на запрос пополнения списка 
        [Settings("AddItemsComplete")]
        AddItemsComplete = 0x86,

        [Settings("DeleteItemsComplete")]
        DeleteItemsComplete = 0x87,


        //без запроса от Clint-а
        [Settings("AddItems")]
        AddItems = 0x88,

        [Settings("DeleteItems")]
        DeleteItems = 0x89,


        [Settings("ReadInitHash")]
        ReadInitHash = 0x8A,

        /// <summary>
        /// Its Settings text reads LoadInit, not the member name. 0x8B is the client LoadInit code
        /// 0x0B plus 0x80.
        /// </summary>
        [Settings("LoadInit")]
        LoadConfig = 0x8B
    }
}
