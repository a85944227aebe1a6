using System;
using System.MobileTelephony;
using Quarerio.Common.Shared;
using tsetup;

namespace Quarerio.TK_16L.Kernel
{
    [Serializable]
#if UnitTest
#else
    [Settings ("TK16L[Модем]",
        ReadAccess = UserType.Admin | UserType.Support | UserType.User,
        WriteAccess = UserType.Admin)]
#endif
    [ExcludeObfuscation]
    public class ModemSettings
    {
        private const string _xpath = "configuration/modemSettings/param[@key=\"{0}\"]/@value";

        readonly XPathXml _xpathXml;

        public ModemSettings (XPathXml xpathXml)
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
                _xpathXml.RemoveValues ("configuration/modemSettings");
                _xpathXml.SaveSettings ();
            }
            catch { }
        }

#if UnitTest
#else
        [Settings ("Тип соединения",
            Check = SettingsAttribute.CheckSettings.ComPort)]
#endif
        public DialUpType DialUpType
        {
            get
            {
                string value = Convert.ToString(GetValue("DialUpType", typeof(string), SettingsAttribute.EnumToStr(DialUpType.None)));

                return (DialUpType)SettingsAttribute.StrToEnum(value, typeof(DialUpType));
            }

            set { SetValue("DialUpType", SettingsAttribute.EnumToStr(value)); }
        }

#if UnitTest
#else
        [Settings ("Тип модема",
            Check = SettingsAttribute.CheckSettings.ComPort)]
#endif
        public EModemType ModemType
        {
            get
            {
                string value = Convert.ToString(GetValue("ModemType", typeof(string), SettingsAttribute.EnumToStr(EModemType.Internal)));

                return (EModemType)SettingsAttribute.StrToEnum(value, typeof(EModemType));
            }

            set { SetValue("ModemType", SettingsAttribute.EnumToStr(value)); }
        }

#if UnitTest
#else
        [Settings ("Режим службы",
            Check = SettingsAttribute.CheckSettings.ComPort)]
#endif
        public ERasMode RasMode
        {
            get
            {
                string value = Convert.ToString(GetValue("RasMode", typeof(string), SettingsAttribute.EnumToStr(ERasMode.OneModem)));

                return (ERasMode)SettingsAttribute.StrToEnum(value, typeof(ERasMode));
            }

            set { SetValue("RasMode", SettingsAttribute.EnumToStr(value)); }
        }

#if UnitTest
#else
        [Settings ("Соединения двух модемов",
            FilterParam = "RasMode", FilterValues = new object[] { ERasMode.TwoModems })]
#endif
        public ETwoModemsDialUpType TwoModemsDialUpType
        {
            get
            {
                string value = Convert.ToString(GetValue("TwoModemsDialUpType", typeof(string), SettingsAttribute.EnumToStr(ETwoModemsDialUpType.INT_GSM_EXT_GPRS)));

                return (ETwoModemsDialUpType)SettingsAttribute.StrToEnum(value, typeof(ETwoModemsDialUpType));
            }

            set { SetValue("TwoModemsDialUpType", SettingsAttribute.EnumToStr(value)); }
        }

#if UnitTest
#else
        [Settings ("Скорость внешнего модема",
            FilterParam = "RasMode", FilterValues = new object[] { ERasMode.TwoModems })]
#endif
        public BaudRate ExternalModemBaud
        {
            get
            {
                string value = Convert.ToString(GetValue("ExternalModemBaud", typeof(string), SettingsAttribute.EnumToStr(BaudRate.CBR_115200)));

                return (BaudRate)SettingsAttribute.StrToEnum(value, typeof(BaudRate));
            }

            set { SetValue("ExternalModemBaud", SettingsAttribute.EnumToStr(value)); }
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
