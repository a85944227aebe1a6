using System;
using Quarerio.Common.Shared;
using Quarerio.TK16L.Common;

namespace Quarerio.TK_16L.Kernel
{
    [Serializable]
#if UnitTest
#else
    [Settings ("TK16L[Режим RTU]",
        ReadAccess = UserType.Admin | UserType.Support | UserType.User,
        WriteAccess = UserType.Admin)]
#endif
    [ExcludeObfuscation]
    public class RtuEmulatorParams
    {
        private const string _xpath = "configuration/rtuEmulatorSettings/param[@key=\"{0}\"]/@value";

        readonly XPathXml _xpathXml;

        public RtuEmulatorParams (XPathXml xpathXml)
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
                _xpathXml.RemoveValues ("configuration/rtuEmulatorSettings");
                _xpathXml.SaveSettings ();
            }
            catch { }
        }

#if UnitTest
#else
        [Settings ("COM порт GSM модема",
            Check = SettingsAttribute.CheckSettings.ComPort)]
#endif
        public BelrilixComName GsmModemComPort
        {
            get
            {
                string value = Convert.ToString(GetValue("GsmModemComPort", typeof(string), SettingsAttribute.EnumToStr(BelrilixComName.None)));

                return (BelrilixComName)SettingsAttribute.StrToEnum(value, typeof(BelrilixComName));
            }

            set { SetValue("GsmModemComPort", SettingsAttribute.EnumToStr(value)); }
        }

#if UnitTest
#else
        [Settings ("COM порт второго GSM модема",
            Check = SettingsAttribute.CheckSettings.ComPort)]
#endif
        public BelrilixComName GsmModemComPort2
        {
            get
            {
                string value = Convert.ToString(GetValue("GsmModemComPort2", typeof(string), SettingsAttribute.EnumToStr(BelrilixComName.None)));

                return (BelrilixComName)SettingsAttribute.StrToEnum(value, typeof(BelrilixComName));
            }

            set { SetValue("GsmModemComPort2", SettingsAttribute.EnumToStr(value)); }
        }
    }
}
