using Quarerio.Common.Shared;

namespace Quarerio.DM.Script.Protocol
{
    /// <summary>
    /// Fail is 0xFF, which leaves 3..0xFE free for new specific codes.
    /// </summary>
    public enum ResultCode
    {
        [Settings("OK")]
        OK = 0,

        //в скрипте не запущен процесс выполнения скрипта
        [Settings("NoExecScriptProcess")]
        NoExecScriptProcess = 1,

        //в запросе присутствует устройство, которое не существует в скрипте
        [Settings("DeviceNotExist")]
        DeviceNotExist = 2,

        //общая ошибка
        [Settings("Fail")]
        Fail = 0xFF
    }
}
