/*
 * Holds the settings that Settings serializes to XML: two tracing switches and nested
 * DeviceParams. The class and both switches grant read access to Admin and Support and write
 * access to Admin.
 */
using System;

using System.Xml.Serialization;
using Quarerio.Common.Shared;


namespace Quarerio.DM.UK
{
    #region XmlAppParams

    [System.Serializable]
    [Settings("Настройки УК", ReadAccess = UserType.Admin | UserType.Support, WriteAccess = UserType.Admin)]
    [ExcludeObfuscation]
    public class XmlAppParams
    {
        [Settings("Трассировать в файл", ReadAccess = UserType.Admin | UserType.Support, WriteAccess = UserType.Admin)]
        public bool TraceFile = false;

        [Settings("Трассировать в кэш", ReadAccess = UserType.Admin | UserType.Support, WriteAccess = UserType.Admin)]
        public bool TraceCache = true;

        /// <summary>
        /// Конструктор
        /// </summary>
        public XmlAppParams()
        {
        }

        /// <summary>
        /// Initialized so a new instance, including Settings' defaults, has non-null DeviceParams.
        /// </summary>
        public DeviceParams DeviceParams = new DeviceParams();
    }

    #endregion
}
