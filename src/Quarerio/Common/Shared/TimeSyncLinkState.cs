using System;

namespace Quarerio.Common.Shared
{
    /// <summary>
    /// Состояние связи с источником точного времени. Передаётся байтом в ответе
    /// ReadTimeSourceState; 0 - состояние неизвестно.
    /// </summary>
    [Serializable]
    [ExcludeObfuscation]
    public enum TimeSyncLinkState
    {
        [Settings("Нет данных")]
        None = 0,

        [Settings("Есть связь")]
        OK = 1,

        [Settings("Нет связи")]
        Fail = 2
    }
}
