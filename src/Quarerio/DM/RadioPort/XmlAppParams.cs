using System;
using System.Collections.Generic;
using Quarerio.Common.Shared;

namespace Quarerio.DM.RadioPort
{
    #region XmlAppParams

    /// <summary>
    /// Настройки модуля РП. Клиент читает этот же файл при чтении конфигурации модуля.
    /// </summary>
    [Serializable]
    [Settings("Настройки РП", ReadAccess = UserType.Admin | UserType.Support, WriteAccess = UserType.Admin)]
    [ExcludeObfuscation]
    public class XmlAppParams
    {
        [Settings("Трассировать в файл", ReadAccess = UserType.Admin | UserType.Support, WriteAccess = UserType.Admin)]
        public bool TraceFile = false;

        [Settings("Трассировать в кэш", ReadAccess = UserType.Admin | UserType.Support, WriteAccess = UserType.Admin)]
        public bool TraceCache = true;

        /// <summary>
        /// In milliseconds, 1..60000, default 2000. No access levels are given here, unlike the
        /// trace flags.
        /// </summary>
        [Settings("Таймаут ожидания ответа, мс", MinValue = 1, MaxValue = 60000)]
        public int AnswerTimeout = 2000;

        /// <summary>
        /// Параметры устройств.
        /// </summary>
        public List<DeviceParams> DevicesParams = new List<DeviceParams>();
    }

    #endregion
}
