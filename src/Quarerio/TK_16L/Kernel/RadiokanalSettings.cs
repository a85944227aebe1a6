using System;
using Quarerio.Common.Shared;
using Quarerio.TK16L.Common;

namespace Quarerio.TK_16L.Kernel
{
    [Serializable]
#if UnitTest
#else
    [Settings ("TK16L[Радиоканал]",
        ReadAccess = UserType.Admin | UserType.Support | UserType.User,
        WriteAccess = UserType.Admin)]
#endif
    [ExcludeObfuscation]
    public class RadiokanalSettings
    {
        private const string _xpath = "configuration/radiokanalSettings/param[@key=\"{0}\"]/@value";

        readonly XPathXml _xpathXml;

        public RadiokanalSettings (XPathXml xpathXml)
        {
            _xpathXml = xpathXml;
        }

        internal object GetValue (string name, Type type, object defaultValue)
        {
            return _xpathXml.GetValue (String.Format (_xpath, name), type, defaultValue);
        }

        internal void SetValue (string name, object value)
        {
            _xpathXml.SetValue (String.Format (_xpath, name), value);
        }

        /// <summary>
        /// Удалить все параметры из настроек
        /// </summary>
        public void RemoveSettings ()
        {
            try
            {
                _xpathXml.RemoveValues ("configuration/radiokanalSettings");
                _xpathXml.SaveSettings ();
            }
            catch { }
        }

#if UnitTest
#else
        [Settings ("Подключение радиомодема",
            Check = SettingsAttribute.CheckSettings.ComPort)]
#endif
        public ModemType ModemType
        {
            get
            {
                string value = Convert.ToString(GetValue("ModemType", typeof(string), SettingsAttribute.EnumToStr(ModemType.COM_PORT)));

                return (ModemType)SettingsAttribute.StrToEnum(value, typeof(ModemType));
            }

            set { SetValue("ModemType", SettingsAttribute.EnumToStr(value)); }
        }

#if UnitTest
#else
        [Settings ("COM порт радиомодема",
            FilterParam = "ModemType", FilterValues = new object[] { ModemType.COM_PORT },
            Check = SettingsAttribute.CheckSettings.ComPort)]
#endif
        public BelrilixComName PortName
        {
            get
            {
                string value = Convert.ToString(GetValue("PortName", typeof(string), SettingsAttribute.EnumToStr(BelrilixComName.None)));

                return (BelrilixComName)SettingsAttribute.StrToEnum(value, typeof(BelrilixComName));
            }

            set { SetValue("PortName", SettingsAttribute.EnumToStr(value)); }
        }

#if UnitTest
#else
        [Settings ("Трассировать в файл",
            ReadAccess = UserType.Admin | UserType.Support,
            WriteAccess = UserType.Admin)]
#endif
        public bool TraceFile
        {
            get { return Convert.ToBoolean(GetValue("TraceFile", typeof(bool), false)); }
            set { SetValue("TraceFile", value); }
        }

#if UnitTest
#else
        [Settings ("Трассировать через TCP",
            ReadAccess = UserType.Admin | UserType.Support,
            WriteAccess = UserType.Admin)]
#endif
        public bool TraceTCP
        {
            get { return Convert.ToBoolean(GetValue("TraceTCP", typeof(bool), false)); }
            set { SetValue("TraceTCP", value); }
        }

#if UnitTest
#else
        [Settings ("Трассировать в кэш",
            ReadAccess = UserType.Admin | UserType.Support,
            WriteAccess = UserType.Admin)]
#endif
        public bool TraceCache
        {
            get { return Convert.ToBoolean(GetValue("TraceCache", typeof(bool), true)); }
            set { SetValue("TraceCache", value); }
        }
    }
}
