using System;
using Quarerio.Common.Shared;
using Quarerio.TK16L.Common;

namespace Quarerio.TK_16L.Kernel
{
    [Serializable]
#if UnitTest
#else
    [Settings ("TK16L[Сброс модема]",
        ReadAccess = UserType.Admin | UserType.Support | UserType.User,
        WriteAccess = UserType.Admin)]
#endif
    [ExcludeObfuscation]
    public class ResetModemParams
    {
        private const string _xpath = "configuration/resetModemSettings/param[@key=\"{0}\"]/@value";

        XPathXml _xpathXml;

        public ResetModemParams (XPathXml xpathXml)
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
                _xpathXml.RemoveValues ("configuration/resetModemSettings");
                _xpathXml.SaveSettings ();
            }
            catch { }
        }


#if UnitTest
#else
        [Settings ("Тип управления питанием модема",
            Check = SettingsAttribute.CheckSettings.ComPort)]
#endif
        public PowerType PowerType
        {
            get
            {
                string value = Convert.ToString(GetValue("PowerType", typeof(string), SettingsAttribute.EnumToStr(PowerType.None)));

                return (PowerType)SettingsAttribute.StrToEnum(value, typeof(PowerType));
            }

            set { SetValue("PowerType", SettingsAttribute.EnumToStr(value)); }
        }

#if UnitTest
#else
        [Settings ("Пауза при сбросе модема, мс.", MinValue = 0, MaxValue = 60000,
            FilterParam = "PowerType", FilterValues = new object[] { PowerType.Telecontrol, PowerType.TMU, PowerType.UKTU })]
#endif
        public int ResetPause
        {
            get { return Convert.ToInt32 (GetValue ("ResetPause", typeof (int), 3000));}
            set { SetValue ("ResetPause", value); }
        }

#if UnitTest
#else
        [Settings ("Тип линии для сброса модема",
            FilterParam = "PowerType", FilterValues = new object[] {PowerType.TMU},
            Check = SettingsAttribute.CheckSettings.ComPort)]
#endif
        public SerialLineType LineType
        {
            get
            {
                string value = Convert.ToString(GetValue("LineType", typeof(string), SettingsAttribute.EnumToStr(SerialLineType.RS485)));

                return (SerialLineType)SettingsAttribute.StrToEnum(value, typeof(SerialLineType));
            }

            set { SetValue("LineType", SettingsAttribute.EnumToStr(value)); }
        }

#if UnitTest
#else
        [Settings ("Номер линии для сброса модема",
            MinValue = 1, MaxValue = 8,
            FilterParam = "PowerType", FilterValues = new object[] { PowerType.TMU },
            Check = SettingsAttribute.CheckSettings.ComPort)]
#endif
        public byte LineNumber
        {
            get { return Convert.ToByte (GetValue ("LineNumber", typeof (byte), 1));}
            set { SetValue ("LineNumber", value); }
        }

#if UnitTest
#else
        [Settings ("Modbus адрес TMU для сброса модема",
            FilterParam = "PowerType", FilterValues = new object[] { PowerType.TMU })]
#endif
        public byte ModbusDeviceAddress
        {
            get { return Convert.ToByte (GetValue ("ModbusDeviceAddress", typeof (byte), 14));}
            set { SetValue ("ModbusDeviceAddress", value); }
        }

#if UnitTest
#else
        [Settings ("Modbus адрес регистра в TMU для сброса модема",
            FilterParam = "PowerType", FilterValues = new object[] { PowerType.TMU })]
#endif
        public ushort ModbusItemAddress
        {
            get { return Convert.ToUInt16 (GetValue ("ModbusItemAddress", typeof (ushort), 0));}
            set { SetValue ("ModbusItemAddress", value); }
        }

#if UnitTest
#else
        [Settings ("Номер ТУ платы УК для сброса модема",
            FilterParam = "PowerType", FilterValues = new object[] { PowerType.UKTU })]
#endif
        public byte UKTUNumber
        {
            get { return Convert.ToByte (GetValue ("UKTUNumber", typeof (byte), 0)); }
            set { SetValue ("UKTUNumber", value); }
        }
    }
}
