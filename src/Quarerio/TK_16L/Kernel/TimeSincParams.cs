using System;
using Quarerio.Common.Shared;
using Quarerio.TK16L.Common;

namespace Quarerio.TK_16L.Kernel
{
    [Serializable]
#if UnitTest
#else
    [Settings ("TK16L[Синхронизация времени]",
        ReadAccess = UserType.Admin | UserType.Support | UserType.User,
        WriteAccess = UserType.Admin)]
#endif
    [ExcludeObfuscation]
    public class TimeSincParams
    {
        private const string _xpath = "configuration/timeSincSettings/param[@key=\"{0}\"]/@value";

        readonly XPathXml _xpathXml;

        public TimeSincParams (XPathXml xpathXml)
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
                _xpathXml.RemoveValues ("configuration/timeSincSettings");
                _xpathXml.SaveSettings ();
            }
            catch { }
        }

#if UnitTest
#else
        [Settings ("Источник точного времени",
            Check = SettingsAttribute.CheckSettings.ComPort)]
#endif
        public TimeSyncType SyncType
        {
            get
            {
                string value = Convert.ToString(GetValue("SyncType", typeof(string), SettingsAttribute.EnumToStr(TimeSyncType.None)));

                return (TimeSyncType)SettingsAttribute.StrToEnum(value, typeof(TimeSyncType));
            }

            set { SetValue("SyncType", SettingsAttribute.EnumToStr(value)); }
        }

#if UnitTest
#else
        [Settings ("Тип линии приёмника GPS",
            FilterParam = "SyncType", FilterValues = new object[] { TimeSyncType.GPS },
            Check = SettingsAttribute.CheckSettings.ComPort)]
#endif
        public SerialLineType LineType
        {
            get
            {
                string value = Convert.ToString(GetValue("LineType", typeof(string), SettingsAttribute.EnumToStr(SerialLineType.RS232)));

                return (SerialLineType)SettingsAttribute.StrToEnum(value, typeof(SerialLineType));
            }

            set { SetValue("LineType", SettingsAttribute.EnumToStr(value)); }
        }

#if UnitTest
#else
        [Settings ("Номер линии приёмника GPS",
            MinValue = 1, MaxValue = 8,
            FilterParam = "SyncType", FilterValues = new object[] { TimeSyncType.GPS },
            Check = SettingsAttribute.CheckSettings.ComPort)]
#endif
        public byte LineNumber
        {
            get { return Convert.ToByte (GetValue ("LineNumber", typeof (byte), 1)); }
            set { SetValue ("LineNumber", value); }
        }
    }
}
