using System;

namespace Quarerio.Common.Shared
{
    /// <summary>
    /// Источник точного времени. Передаётся байтом в ответе ReadTimeSourceState и хранится в
    /// реестре как DWord; отсутствующее значение (0) читается как None.
    /// </summary>
    [Serializable]
    [ExcludeObfuscation]
    public enum TimeSyncType
    {
        [Settings("Нет")]
        None = 0,

        [Settings("GPS")]
        GPS = 1
    }
}
