using System;
using System.Collections.Generic;
using Quarerio.Common.Shared;

namespace Quarerio.DM.ModbusUniversal
{
    #region XmlAppParams

    /// <summary>
    /// Настройки модуля ModbusUniversal. Клиент (TKClientModbus) читает этот же файл при чтении
    /// конфигурации модуля.
    /// </summary>
    [Serializable]
    [Settings("Настройки ModbusUniversal", ReadAccess = UserType.Admin | UserType.Support, WriteAccess = UserType.Admin)]
    [ExcludeObfuscation]
    public class XmlAppParams
    {
        /// <summary>
        /// The three trace flags are independent. By default only the cache trace is on.
        /// </summary>
        [Settings("Трассировать в файл", ReadAccess = UserType.Admin | UserType.Support, WriteAccess = UserType.Admin)]
        public bool TraceFile = false;

        [Settings("Трассировать в кэш", ReadAccess = UserType.Admin | UserType.Support, WriteAccess = UserType.Admin)]
        public bool TraceCache = true;

        [Settings("Трассировать по TCP", ReadAccess = UserType.Admin | UserType.Support, WriteAccess = UserType.Admin)]
        public bool TraceTCP = false;

        /// <summary>
        /// Size is in kilobytes, limited to 100..32768. The default 500 means 500 KB.
        /// </summary>
        [Settings("Максимальный размер файла трассировки, КБ", ReadAccess = UserType.Admin | UserType.Support, WriteAccess = UserType.Admin,
            MinValue = 100, MaxValue = 32768)]
        public int LogFileSize = 500;

        /// <summary>
        /// In milliseconds, at least 1. The default 60000 ms is one minute.
        /// </summary>
        [Settings("Период возобновления опроса, мс", ReadAccess = UserType.Admin | UserType.Support, WriteAccess = UserType.Admin,
            MinValue = 1, MaxValue = int.MaxValue)]
        public int RestartPeriod = 60000;

        /// <summary>
        /// Параметры устройств.
        /// </summary>
        public List<DeviceParams> DevicesParams = new List<DeviceParams>();
    }

    #endregion
}
