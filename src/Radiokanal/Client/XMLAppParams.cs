using System;
using System.Collections.Generic;
using Quarerio.Common.Shared;
using Quarerio.TK_16L.RK;

namespace Radiokanal.Client
{
    /// <summary>
    /// Класс параметров приложения, сложный тип
    /// </summary>
    [Serializable]
    [ExcludeObfuscation]
    [SettingsAttribute("Настройки Монитора", ReadAccess = UserType.Admin | UserType.Support, WriteAccess = UserType.Admin)]
    public class XmlAppParams
    {
        /// <summary>
        /// Трассировка в файл
        /// </summary>
        [SettingsAttribute("Вывод трассировочной информации в файл")]
        public bool TraceFile = false;
        /// <summary>
        /// Трассировка в кэш
        /// </summary>
        [SettingsAttribute("Вывод трассировочной информации в кэш")]
        public bool TraceCache = true;
        /// <summary>
        /// Параметры каналов
        /// </summary>
        public List<ChannelParams> ChannelsParams = new List<ChannelParams>();
    }
}
