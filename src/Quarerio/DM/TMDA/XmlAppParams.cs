using System;
using System.Collections.Generic;
using Quarerio.Common.Shared;

namespace Quarerio.DM.TMDA
{
    /// <summary>
    /// Настройки приложения.
    /// </summary>
    [Settings("Настройки ТМДА",
        ReadAccess = UserType.Admin | UserType.Support,
        WriteAccess = UserType.Admin), Serializable, ExcludeObfuscation]
    public class XmlAppParams
    {
        /// <summary>
        /// Трассировать в файл.
        /// </summary>
        [Settings("Трассировать в файл",
            ReadAccess = UserType.Admin | UserType.Support,
            WriteAccess = UserType.Admin)]
        public bool TraceFile = false;

        /// <summary>
        /// Трассировать в кэш.
        /// </summary>
        [Settings("Трассировать в кэш",
            ReadAccess = UserType.Admin | UserType.Support,
            WriteAccess = UserType.Admin)]
        public bool TraceCache = true;

        /// <summary>
        /// Таймаут ожидания ответа в мс.
        /// </summary>
        [Settings("Таймаут ожидания ответа, мс",
            MinValue = 1,
            MaxValue = 60000)]
        public ushort AnswerTimeout = 2000;

        /// <summary>
        /// Максимальное кол-во попыток установленя связи.
        /// </summary>
        [Settings("Максимальное кол-во попыток связи",
            MinValue = 1,
            MaxValue = 10)]
        public byte MaxTrySend = 3;

        /// <summary>
        /// Период возобновления опроса в мс.
        /// </summary>
        [Settings("Период возобновления опроса, мс",
            ReadAccess = UserType.Admin | UserType.Support,
            WriteAccess = UserType.Admin,
            MinValue = 1,
            MaxValue = int.MaxValue)]
        public int RestartPeriod = 60000;

        /// <summary>
        /// Признак использования настроек ТМДА по умолчанию.
        /// </summary>
        [Settings("Использовать настройки ТМДА по умолчанию")]
        public bool UseDefaultSettings = true;

        /// <summary>
        /// Параметры приборов.
        /// </summary>
        public List<DeviceParams> DevicesParams = new List<DeviceParams>();
    }
}
