using System;
using Quarerio.Common.Shared;

namespace Quarerio.TK_16L.Kernel
{
    /// <summary>
    /// Подключение радиомодема в настройках радиоканала
    /// </summary>
    [Serializable]
    [ExcludeObfuscation]
    public enum ModemType
    {
        [Settings("COM порт")]
        COM_PORT = 0
    }
}
