using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using ClientTK16L;
using ClientTK16L.PropertyGrid;
using Quarerio.Common.Shared;
using Quarerio.DM.ModbusUniversal;
using Quarerio.Protocols.TK16LEnergy;
using LineType = Quarerio.DM.ModbusUniversal.LineType;

namespace Quarerio.DM.Channel.Protocol
{
    /// <summary>
    /// Модель редактирования параметров устройства ModbusUniversal в PropertyGrid.
    /// Параметры линии связи общие для всех команд устройства.
    /// </summary>
    [TypeConverter(typeof(PropertySorter))]
    [ExcludeObfuscation]
    public class EditModbusParams
    {
        /// <summary>
        /// Идентификатор.
        /// </summary>
        [DisplayName(@"Идентификатор")]
        [Category("Параметры Modbus")]
        [PropertyOrder(10)]
        [Description(@"Идентификатор устройства")]
        public string DeviceID { get; set; }

        /// <summary>
        /// Адрес линии.
        /// </summary>
        [DisplayName(@"Адрес линии")]
        [Category("Параметры Modbus")]
        [PropertyOrder(20)]
        [Description(@"Адрес линии передачи данных")]
        public EditLineAddress LineAddress { get; set; } = new EditLineAddress();

        /// <summary>
        /// Удаленный адрес.
        /// </summary>
        [DisplayName(@"Удаленный адрес")]
        [Category("Параметры Modbus")]
        [PropertyOrder(30)]
        [Description(@"Адрес устройства, подключенного к удаленному контроллеру")]
        public EditRemoteAddress RemoteAddress { get; set; } = new EditRemoteAddress();

        /// <summary>
        /// Скорость передачи данных.
        /// </summary>
        [PropertyOrder(40)]
        [Category("Параметры Modbus")]
        [DisplayName(@"Скорость")]
        [Description(@"Скорость передачи данных")]
        [TypeConverter(typeof(EnumTypeConverter))]
        public LinkBaudRate BaudRate
        {
            get { return _baudRate; }
            set { _baudRate = value; }
        }
        private LinkBaudRate _baudRate = LinkBaudRate.b19200;

        /// <summary>
        /// Биты данных.
        /// </summary>
        [Description(@"Биты данных при передаче данных")]
        [PropertyOrder(60)]
        [Category("Параметры Modbus")]
        [DisplayName(@"Биты данных")]
        [TypeConverter(typeof(EnumTypeConverter))]
        public LinkDataBits DataBits { get; set; }

        /// <summary>
        /// Четность.
        /// </summary>
        [PropertyOrder(70)]
        [Category("Параметры Modbus")]
        [DisplayName(@"Четность")]
        [Description(@"Четность при передаче данных")]
        [TypeConverter(typeof(EnumTypeConverter))]
        public LinkParity Parity { get; set; }

        /// <summary>
        /// Стоп-биты.
        /// </summary>
        [PropertyOrder(80)]
        [Category("Параметры Modbus")]
        [DisplayName(@"Стоп-биты")]
        [Description(@"Стоп-биты при передаче данных")]
        [TypeConverter(typeof(EnumTypeConverter))]
        public LinkStopBits StopBits { get; set; }

        /// <summary>
        /// Установить параметры.
        /// </summary>
        public void SetParams(UInt32 baudRate, byte dataBits, System.IO.Ports.Parity parity, System.IO.Ports.StopBits stopBits)
        {
            // The numeric rate is turned into invariant-culture text and looked up among the
            // LinkBaudRate values by that text. For example, 19200 becomes "19200". GetParams
            // reverses this by parsing the enum's text back into a number, so both directions
            // depend on the same textual form.
            BaudRate = (LinkBaudRate)SettingsAttribute.StrToEnum(baudRate.ToString(System.Globalization.CultureInfo.InvariantCulture), typeof(LinkBaudRate));
            DataBits = (LinkDataBits)SettingsAttribute.StrToEnum(dataBits.ToString(System.Globalization.CultureInfo.InvariantCulture), typeof(LinkDataBits));
            // Odd, Even, Mark and Space map one to one, and None or any other value becomes
            // NONE. This table must stay the mirror of the one in GetParams, or a value will
            // not survive a set-then-get round trip.
            if (parity == System.IO.Ports.Parity.Odd)
                Parity = LinkParity.ODD;
            else if (parity == System.IO.Ports.Parity.Even)
                Parity = LinkParity.EVEN;
            else if (parity == System.IO.Ports.Parity.Mark)
                Parity = LinkParity.MARK;
            else if (parity == System.IO.Ports.Parity.Space)
                Parity = LinkParity.SPACE;
            else
                Parity = LinkParity.NONE;

            // System.IO.Ports.StopBits.None has no counterpart here and is stored as one stop
            // bit. OnePointFive is stored as bitHalf, and GetParams turns bitHalf back into
            // OnePointFive.
            if (stopBits == System.IO.Ports.StopBits.One)
                StopBits = LinkStopBits.bitOne;
            else if (stopBits == System.IO.Ports.StopBits.Two)
                StopBits = LinkStopBits.bitTwo;
            else if (stopBits == System.IO.Ports.StopBits.OnePointFive)
                StopBits = LinkStopBits.bitHalf;
            else
                StopBits = LinkStopBits.bitOne;
        }

        /// <summary>
        /// Получить параметры.
        /// </summary>
        public void GetParams(out UInt32 baudRate, out byte dataBits, out System.IO.Ports.Parity parity, out System.IO.Ports.StopBits stopBits)
        {
            // If the enum's text is not a plain number, the rate falls back to 19200, which is
            // also the default of the backing field.
            if (!UInt32.TryParse(SettingsAttribute.EnumToStr(BaudRate), out baudRate))
                baudRate = 19200;
            // Data bits follow the same rule: non-numeric text yields 8.
            if (!byte.TryParse(SettingsAttribute.EnumToStr(DataBits), out dataBits))
                dataBits = 8;

            // This mirrors the parity table in SetParams, and anything not listed is read back
            // as Parity.None.
            if (Parity == Quarerio.Protocols.TK16LEnergy.LinkParity.ODD)
                parity = System.IO.Ports.Parity.Odd;
            else if (Parity == Quarerio.Protocols.TK16LEnergy.LinkParity.EVEN)
                parity = System.IO.Ports.Parity.Even;
            else if (Parity == Quarerio.Protocols.TK16LEnergy.LinkParity.MARK)
                parity = System.IO.Ports.Parity.Mark;
            else if (Parity == Quarerio.Protocols.TK16LEnergy.LinkParity.SPACE)
                parity = System.IO.Ports.Parity.Space;
            else
                parity = System.IO.Ports.Parity.None;

            // This mirrors the stop-bit table in SetParams. Any value outside the three listed
            // is read back as One, so StopBits.None is never returned.
            if (StopBits == Quarerio.Protocols.TK16LEnergy.LinkStopBits.bitOne)
                stopBits = System.IO.Ports.StopBits.One;
            else if (StopBits == Quarerio.Protocols.TK16LEnergy.LinkStopBits.bitTwo)
                stopBits = System.IO.Ports.StopBits.Two;
            else if (StopBits == Quarerio.Protocols.TK16LEnergy.LinkStopBits.bitHalf)
                stopBits = System.IO.Ports.StopBits.OnePointFive;
            else
                stopBits = System.IO.Ports.StopBits.One;
        }

        /// <summary>
        /// Команды.
        /// </summary>
        [DisplayName(@"Команды")]
        [Category("Параметры Modbus")]
        [PropertyOrder(90)]
        [Description(@"Команды Modbus")]
        [TypeConverter(typeof(CollectionTextConverter))]
        [Editor(typeof(NotifyCollectionEditor), typeof(UITypeEditor))]
        public List<EditCommandParams> CommandParams { get; set; } = new List<EditCommandParams>();

        /// <summary>
        /// Адрес линии связи.
        /// </summary>
        [Settings("Адрес линии")]
        [TypeConverter(typeof(PropertySorter))]
        [ExcludeObfuscation]
        public class EditLineAddress
        {
            [PropertyOrder(10)]
            [DisplayName(@"Тип линии")]
            [Description(@"Тип линии передачи данных")]
            public LineType LineType { get; set; }

            [PropertyOrder(20)]
            [DisplayName(@"Номер линии")]
            [Description(@"Номер линии передачи данных")]
            [TypeConverter(typeof(BorderConverter<ByteConverter>))]
            [Settings(MinValue = 1, MaxValue = 4)]
            public byte LineNumber { get; set; } = 1;

            [PropertyOrder(30)]
            [DisplayName(@"IP адрес")]
            [Description(@"IP адрес подключенного устройства")]
            public string IPAddress { get; set; }

            [PropertyOrder(40)]
            [DisplayName(@"TCP порт")]
            [Description(@"TCP порт (для линий TCP/IP и Modbus TCP)")]
            public ushort TcpPort { get; set; }

            [PropertyOrder(50)]
            [DisplayName(@"Тип устройства")]
            [Description(@"Тип подключенного устройства")]
            [TypeConverter(typeof(EnumTypeConverter))]
            public DeviceType DeviceType { get; set; }

            public override string ToString()
            {
                return string.Format("{0}, Линия={1}", SettingsAttribute.EnumToStr(LineType), LineNumber);
            }
        }

        /// <summary>
        /// Удаленный адрес: контроллер, через который доступно устройство, и маршрут до него.
        /// </summary>
        [Settings("Удаленный адрес")]
        [TypeConverter(typeof(PropertySorter))]
        [ExcludeObfuscation]
        public class EditRemoteAddress
        {
            [PropertyOrder(10)]
            [DisplayName(@"Использовать")]
            [Description(@"Устройство подключено к удаленному контроллеру")]
            public bool UseRemoteAddress { get; set; }

            [PropertyOrder(20)]
            [DisplayName(@"IP адрес")]
            [Description(@"IP адрес удаленного контроллера")]
            public string IPAddress { get; set; }

            [PropertyOrder(30)]
            [DisplayName(@"TCP порт")]
            [Description(@"TCP порт удаленного контроллера")]
            public ushort TcpPort { get; set; }

            [PropertyOrder(40)]
            [DisplayName(@"Маршрут")]
            [Description(@"Маршрут до удаленного контроллера")]
            [TypeConverter(typeof(CollectionTextConverter))]
            [Editor(typeof(NotifyCollectionEditor), typeof(UITypeEditor))]
            public List<EditRemoteRoute> Route { get; set; } = new List<EditRemoteRoute>();

            public override string ToString()
            {
                if (!UseRemoteAddress)
                    return "Нет";
                return string.Format("IP={0}, Порт={1}", IPAddress, TcpPort);
            }
        }

        /// <summary>
        /// Адрес маршрута.
        /// </summary>
        [Settings("Адрес маршрута")]
        [TypeConverter(typeof(PropertySorter))]
        [ExcludeObfuscation]
        public class EditRemoteRoute
        {
            [PropertyOrder(10)]
            [DisplayName(@"Тип адреса")]
            public AddressType AddressType { get; set; }

            [PropertyOrder(20)]
            [DisplayName(@"Адрес")]
            public string Address { get; set; }

            public override string ToString()
            {
                return string.Format("{0} {1}", SettingsAttribute.EnumToStr(AddressType), Address);
            }
        }

        /// <summary>
        /// Команда Modbus.
        /// </summary>
        [Settings("Команда")]
        [TypeConverter(typeof(PropertySorter))]
        [ExcludeObfuscation]
        public class EditCommandParams
        {
            [PropertyOrder(10)]
            [DisplayName(@"Идентификатор")]
            [Description(@"Идентификатор команды")]
            public ushort CmndID { get; set; }

            [PropertyOrder(20)]
            [DisplayName(@"Команда")]
            [Description(@"Команда Modbus, байты в hex через пробел (без CRC)")]
            public string CmndModbus { get; set; }

            [PropertyOrder(30)]
            [DisplayName(@"Тип опроса")]
            [TypeConverter(typeof(EnumTypeConverter))]
            public TypePoll PollType { get; set; }

            [PropertyOrder(40)]
            [DisplayName(@"Период опроса, с")]
            public byte PollPeriod { get; set; }

            [PropertyOrder(50)]
            [DisplayName(@"Таймаут ответа, мс")]
            public ushort AnswerTimeout { get; set; }

            [PropertyOrder(60)]
            [DisplayName(@"Маска")]
            [Description(@"Маска ответа, байты в hex через пробел")]
            public string Mask { get; set; }

            [PropertyOrder(70)]
            [DisplayName(@"Смещение маски")]
            public byte MaskOffset { get; set; }

            public override string ToString()
            {
                return string.Format("Команда {0}", CmndID);
            }
        }
    }

    /// <summary>
    /// Состояние команды Modbus (только чтение), для списка и PropertyGrid.
    /// </summary>
    [TypeConverter(typeof(PropertySorter))]
    [ExcludeObfuscation]
    public class StateCommandParams
    {
        private readonly StateModbus _stateModbus;

        public StateCommandParams(StateModbus stateModbus)
        {
            _stateModbus = stateModbus;
        }

        [PropertyOrder(10)]
        [DisplayName(@"Идентификатор")]
        [ReadOnly(true)]
        public ushort CmndID
        {
            get { return _stateModbus.CmndParams.CmndID; }
        }

        [PropertyOrder(20)]
        [DisplayName(@"Команда")]
        [ReadOnly(true)]
        public string CmndModbus
        {
            get { return DataUtils.DataToStrHex(_stateModbus.CmndParams.CmndModbus, DeviceModbusParams.HexDivider); }
        }

        [PropertyOrder(30)]
        [DisplayName(@"Время ответа")]
        [ReadOnly(true)]
        public string DateTime
        {
            get { return _stateModbus.DateTime.HasValue ? _stateModbus.DateTime.Value.ToLocalTime().ToString("dd.MM.yyyy HH:mm:ss") : string.Empty; }
        }

        [PropertyOrder(40)]
        [DisplayName(@"Результат")]
        [ReadOnly(true)]
        public string ResultCode
        {
            get { return SettingsAttribute.EnumToStr(_stateModbus.ResultCode); }
        }

        [PropertyOrder(50)]
        [DisplayName(@"Ответ")]
        [ReadOnly(true)]
        public string Answer
        {
            get { return DataUtils.DataToStrHex(_stateModbus.СmndModbus, DeviceModbusParams.HexDivider); }
        }

        public override string ToString()
        {
            return string.Format("{0}: {1}", CmndID, ResultCode);
        }
    }
}
