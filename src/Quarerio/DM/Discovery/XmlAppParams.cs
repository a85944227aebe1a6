using System;
using System.Diagnostics;
using Quarerio.Common.Shared;

namespace Quarerio.DM.Discovery
{
    /// <summary> Параметры приложения </summary>
    [Serializable]
    [Settings("Настройки ПКЭ", ReadAccess = UserType.Admin | UserType.Support, WriteAccess = UserType.Admin)]
    [ExcludeObfuscation]
    public class XmlAppParams
    {
        /// <summary> Трассировать приложение в файл Trace.lws. True - в файл, false - нет. </summary> 
        [Settings("Трассировать в файл", ReadAccess = UserType.Admin | UserType.Support, WriteAccess = UserType.Admin)]
        public bool TraceFile = false;

        /// <summary> Трассировать приложение в кеширующий файл, с последующей отправкой диагностики на доменный контроллер.
        /// True - кешировать файл, false - нет. </summary> 
        [Settings("Трассировать в кэш", ReadAccess = UserType.Admin | UserType.Support, WriteAccess = UserType.Admin)]
        public bool TraceCache = true;


        /// <summary>Параметры модуля</summary>
        public DeviceParams DeviceParams = new DeviceParams();

    }
}
