/*
 * Holds the stored parameters of one PIKA16 device and a separate editable model of its settings
 * for a property grid. DevicePIKA16Params implements IParams: it keeps DeviceParams for XML
 * serialization and keeps the current time and link state only at runtime, marked XmlIgnore. It
 * builds its display name and tooltip from the base address and passes itself to
 * DevicePIKA16Control.ShowData for display. EditPIKA16Params and its nested classes describe the
 * TS, TIR and TIT inputs and the line address, with attributes that set grid order, limits and
 * converters. EditLineAddress converts serial port settings between System.IO.Ports values and the
 * link enums, in both directions.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing.Design;
using System.IO.Ports;
using System.Xml.Serialization;
using ClientTK16L.PropertyGrid;
using Quarerio.Common.Shared;
using Quarerio.DM.PIKA16;
using Quarerio.DM.PIKA16.Protocol;
using Quarerio.Protocols.TK16LEnergy;

namespace ClientTK16L.Modules.PIKA16
{
    /// <summary>
    /// Параметры ПИКА16.
    /// </summary>
    [Serializable]
    [ExcludeObfuscation]
    [Data]
    public class DevicePIKA16Params : IParams
    {
        /// <summary>
        /// Параметры устройства.
        /// </summary>
        [XmlElement(Namespace = "Quarerio.DM.PIKA16")]
        public DeviceParams DeviceParams = new DeviceParams();

        /// <summary>
        /// Текущее время.
        /// </summary>
        [XmlIgnore]
        public DateTime? DateTime = null;

        /// <summary>
        /// Runtime state of the device, excluded from XML. After deserialization it is always this
        /// freshly constructed object, never stored data.
        /// </summary>
        [XmlIgnore] public StatePIKA16 StatePIKA16 = new StatePIKA16();

        /// <summary>
        /// XmlSerializer runs this parameterless constructor, so both new and deserialized
        /// instances start with StateLink.None until something outside this class reports a link
        /// state.
        /// </summary>
        public DevicePIKA16Params()
        {
            StatePIKA16.StateLink = StateLink.None;
        }

        #region IParams interface

        /// <summary>
        /// Показ параметров.
        /// </summary>
        /// <param name="ownerControl">Управляющий элемент, в который входит форма</param>
        public void Show(System.Windows.Forms.Control ownerControl, IUpdateParams updateParams)
        {
            // ShowData takes its argument by ref, so a local variable is needed because this
            // cannot be passed by ref. If ShowData assigns another object, only this local changes
            // and the current instance stays in place.
            DevicePIKA16Params pika16Params = this;
            DevicePIKA16Control.ShowData(ownerControl, ref pika16Params, updateParams);
        }

        /// <summary>
        /// Имя прибора и атрибуты.
        /// </summary>
        public string Name
        {
            // Formats the base address into the tree label; for BaseAddress 5 the result is
            // "ПИКА16 (5)".
            get { return string.Format("ПИКА16 ({0})", DeviceParams.BaseAddress); }
        }

        /// <summary>
        /// Описание прибора.
        /// </summary>
        public string Tooltip
        {
            // Uses the same base address as Name, inside a longer descriptive sentence.
            get { return string.Format("Терминальный модуль дискретно-аналоговый. Адрес={0}.", DeviceParams.BaseAddress); }
        }

        /// <summary>
        /// Данные.
        /// </summary>
        [XmlIgnore]
        public DataTable Data
        {
            // This device keeps no tabular data. Reading always yields null and any assigned table
            // is dropped, so callers of IParams.Data must handle null.
            get { return null; }
            set { }
        }

        /// <summary>
        /// Starts false; within this class it changes only through the IsParamsChange setter, so
        /// callers decide when to raise and clear it.
        /// </summary>
        private bool _isParamsChange = false;

        /// <summary>
        /// Признак изменения данных.
        /// </summary>
        public bool IsParamsChange
        {
            get => _isParamsChange;
            set => _isParamsChange = value;
        }

        #endregion
    }

    /// <summary>
    /// Editing model for the grid, kept separate from the serialized DeviceParams. Browsable(false)
    /// marks PeriodPollTS, PeriodPollTIR, ParamsTS and ParamsTIR as hidden, so the browsable
    /// properties are DeviceID, LineAddress, BaseAddress and ParamsTIT.
    /// </summary>
    [TypeConverter(typeof(PropertySorter))]
    [ExcludeObfuscation]
    public class EditPIKA16Params
    {
        /// <summary>
        /// Идентификатор.
        /// </summary>
        [DisplayName(@"Идентификатор")]
        [Category("Параметры ПИКА16")]
        [PropertyOrder(10)]
        [Description(@"Идентификатор устройства")]
        public string DeviceID { get; set; }

        /// <summary>
        /// Топология
        /// </summary>
        [DisplayName(@"Адрес линии")]
        [Category("Параметры ПИКА16")]
        [PropertyOrder(20)]
        [Description(@"Адрес линии передачи данных")]
        public EditLineAddress LineAddress
        {
            // The backing field starts with a new EditLineAddress, so the property is not null by
            // default. The setter does accept null, though.
            get => _lineAddress;
            set => _lineAddress = value;
        }

        /// <summary>
        /// Адрес конечного устройства на линии связи
        /// </summary>
        [Category("Параметры ПИКА16")]
        [DisplayName(@"Modbus адрес")]
        [PropertyOrder(30)]
        [Description(@"Базовый Modbus адрес")]
        public byte BaseAddress { get; set; }

        /// <summary>
        /// Период опроса телесостояния
        /// </summary>
        [Browsable(false)]
        [Description(@"Частота выборок для ТС, мксек (дискретность 125 мксек)")]
        [Category("Параметры ПИКА16")]
        [PropertyOrder(40)]
        [DisplayName(@"Опрос ТС")]
        [TypeConverter(typeof(BorderConverter<UInt16Converter>))]
        [Settings(MinValue = 125, MaxValue = 31875)]
        public ushort PeriodPollTS
        {
            // The Settings limits of 125 to 31875 span 1 to 255 steps of 125 µs, because 31875 /
            // 125 = 255. The setter itself stores any ushort; only the grid converter is tied to
            // those limits.
            get => _periodPollTS;
            set => _periodPollTS = value;
        }

        /// <summary>
        /// Период опроса телеизмерения результирующего
        /// </summary>
        [DisplayName(@"Опрос ТИР")]
        [Browsable(false)]
        [Description(@"Частота выборок для ТИР, мксек (дискретность 125 мксек)")]
        [Category("Параметры ПИКА16")]
        [PropertyOrder(50)]
        [TypeConverter(typeof(BorderConverter<UInt16Converter>))]
        [Settings(MinValue = 125, MaxValue = 31875)]
        public ushort PeriodPollTIR
        {
            // Same 125 µs granularity and limits as PeriodPollTS. The default of 125 is a single
            // step.
            get => _periodPollTIR;
            set => _periodPollTIR = value;
        }

        /// <summary>
        /// Параметры ТС.
        /// </summary>
        [Browsable(false)]
        [Description(@"Параметры телесостояния")]
        [DisplayName(@"Параметры ТС")]
        [Category("Параметры ПИКА16")]
        [PropertyOrder(60)]
        [TypeConverter(typeof(CollectionTextConverter))]
        [Editor(typeof(NotifyCollectionEditor), typeof(UITypeEditor))]
        public System.Collections.Generic.List<EditParamsTS> ParamsTS
        {
            // The editor edits this list in place. Assigning null replaces the default empty list,
            // and code reading ParamsTS then sees null.
            get => _paramsTS;
            set => _paramsTS = value;
        }

        /// <summary>
        /// Параметры ТИР.
        /// </summary>
        [DisplayName(@"Параметры ТИР")]
        [Browsable(false)]
        [Description(@"Параметры телеизмерения результирующего")]
        [Category("Параметры ПИКА16")]
        [PropertyOrder(70)]
        [TypeConverter(typeof(CollectionTextConverter))]
        [Editor(typeof(NotifyCollectionEditor), typeof(UITypeEditor))]
        public System.Collections.Generic.List<EditParamsTIR> ParamsTIR
        {
            // Like ParamsTS, this starts as an empty list and the setter accepts any list,
            // including null.
            get => _paramsTIR;
            set => _paramsTIR = value;
        }

        /// <summary>
        /// Параметры ТИТ
        /// </summary>
        [DisplayName(@"Параметры ТИТ")]
        [Description(@"Параметры телеизмерения текущего")]
        [Category("Параметры ПИКА16")]
        [PropertyOrder(90)]
        [TypeConverter(typeof(CollectionTextConverter))]
        [Editor(typeof(NotifyCollectionEditor), typeof(UITypeEditor))]
        public System.Collections.Generic.List<EditParamsTIT> ParamsTIT
        {
            // The only browsable input collection. Items are created and edited through the
            // collection editor, with the defaults from EditParamsTIT.
            get => _paramsTIT;
            set => _paramsTIT = value;
        }

        /// <summary>
        /// Every list starts empty rather than null, so a fresh object can be enumerated without
        /// checks.
        /// </summary>
        private System.Collections.Generic.List<EditParamsTS> _paramsTS = new System.Collections.Generic.List<EditParamsTS>();
        private System.Collections.Generic.List<EditParamsTIR> _paramsTIR = new System.Collections.Generic.List<EditParamsTIR>();
        private System.Collections.Generic.List<EditParamsTIT> _paramsTIT = new System.Collections.Generic.List<EditParamsTIT>();
        private EditLineAddress _lineAddress = new EditLineAddress();
        /// <summary>
        /// The default TS period of 1250 µs is 10 steps of 125 µs. The TIR default of 125 µs is one
        /// step.
        /// </summary>
        private ushort _periodPollTS = 1250;
        private ushort _periodPollTIR = 125;

        #region Нетологи

        /// <summary>
        /// Параметры телесостояния
        /// </summary>
        [Settings("Параметры ТС")]
        [TypeConverter(typeof(PropertySorter))]
        [ExcludeObfuscation]
        public class EditParamsTS
        {
            /// <summary>
            /// Номер входа.
            /// </summary>
            [DisplayName(@"Номер входа")]
            [PropertyOrder(10)]
            [TypeConverter(typeof(BorderConverter<ByteConverter>))]
            [Settings(MinValue = 1, MaxValue = 255)]
            public byte Number
            {
                // The grid limits are 1 to 255, but the byte setter also takes 0. Nothing here
                // checks that numbers are unique within a list.
                get => _number;
                set => _number = value;
            }

            /// <summary>
            /// Минимальная длительность импульса.
            /// </summary>
            [PropertyOrder(20)]
            [Description(@"Минимальная длительность импульса, мс (дискретность 10 мс)")]
            [DisplayName(@"Минимальная длительность, мс")]
            [TypeConverter(typeof(BorderConverter<UInt16Converter>))]
            [Settings(MinValue = 10, MaxValue = 2550)]
            public ushort MinDelayImpulse
            {
                // The range of 10 to 2550 ms in 10 ms steps gives 255 possible values, because
                // 2550 / 10 = 255. The default of 500 ms is 50 steps.
                get => _minDelayImpulse;
                set => _minDelayImpulse = value;
            }

            /// <summary>
            /// Defaults for a new item added in the collection editor: input 1 with a 500 ms
            /// minimum pulse.
            /// </summary>
            private byte _number = 1;
            private ushort _minDelayImpulse = 500;
            
            #region Object

            /// <summary>
            /// Labels the entry by its input number, so Number 3 gives "ТС 3".
            /// </summary>
            public override string ToString()
            {
                return string.Format("ТС {0}", Number);
            }

            #endregion
        }

        /// <summary>
        /// Параметры телеизмерения результирующего
        /// </summary>
        [Settings("Параметры ТИР")]
        [TypeConverter(typeof(PropertySorter))]
        [ExcludeObfuscation]
        public class EditParamsTIR
        {
            /// <summary>
            /// Номер входа.
            /// </summary>
            [DisplayName(@"Номер входа")]
            [PropertyOrder(10)]
            [TypeConverter(typeof(BorderConverter<ByteConverter>))]
            [Settings(MinValue = 1, MaxValue = 255)]
            public byte Number
            {
                // Same 1 to 255 grid limits as the TS input number; the setter alone accepts 0 as
                // well.
                get => _number;
                set => _number = value;
            }

            /// <summary>
            /// Время замера.
            /// </summary>
            [DisplayName(@"Время замера, мин")]
            [Settings(MinValue = 1, MaxValue = 65535)]
            [PropertyOrder(20)]
            [TypeConverter(typeof(BorderConverter<UInt16Converter>))]
            public ushort MeasureTime
            {
                // Measurement time in minutes. The grid lower limit is 1 and the default is 1
                // minute; 65535 is the full ushort range.
                get => _measureTime;
                set => _measureTime = value;
            }

            /// <summary>
            /// Использовать абсолютное время.
            /// </summary>
            [PropertyOrder(30)]
            [DisplayName(@"Абсолютное время")]
            [Description(@"Использовать абсолютное время (с начала суток)")]
            public bool UseAbsoluteTime
            {
                // Defaults to true through _useAbsoluteTime. When this is true, ShiftTime gives
                // the offset from the start of the day in minutes.
                get => _useAbsoluteTime;
                set => _useAbsoluteTime = value;
            }

            /// <summary>
            /// Сдвиг абсолютного времени.
            /// </summary>
            [PropertyOrder(40)]
            [DisplayName(@"Сдвиг абс. времени, мин")]
            [Description(@"Сдвиг абсолютного времени, мин")]
            public ushort ShiftTime { get; set; }

            /// <summary>
            /// Минимальная длительность импульса.
            /// </summary>
            [PropertyOrder(50)]
            [DisplayName(@"Минимальная длительность, мс")]
            [Description(@"Минимальная длительность импульса, мс")]
            [TypeConverter(typeof(BorderConverter<ByteConverter>))]
            [Settings(MinValue = 1, MaxValue = 255)]
            public byte MinDelayImpulse
            {
                // Unlike the TS pulse, this is a byte in plain milliseconds with no 10 ms step,
                // limited to 1 to 255 ms. The default is 50 ms.
                get => _minDelayImpulse;
                set => _minDelayImpulse = value;
            }

            /// <summary>
            /// ShiftTime has no backing field and no limits, so it starts at 0.
            /// </summary>
            private byte _number = 1;
            private ushort _measureTime = 1;
            private bool _useAbsoluteTime = true;
            private byte _minDelayImpulse = 50;

            #region Object

            /// <summary>
            /// Labels the entry by its input number, so Number 2 gives "ТИР 2".
            /// </summary>
            public override string ToString()
            {
                return string.Format("ТИР {0}", Number);
            }

            #endregion
        }

        /// <summary>
        /// Параметры телеизмерения текущего
        /// </summary>
        [Settings("Параметры ТИТ")]
        [TypeConverter(typeof(PropertySorter))]
        [ExcludeObfuscation]
        public class EditParamsTIT
        {
            /// <summary>
            /// Номер входа.
            /// </summary>
            [DisplayName(@"Номер входа")]
            [PropertyOrder(10)]
            [TypeConverter(typeof(BorderConverter<ByteConverter>))]
            [Settings(MinValue = 1, MaxValue = 255)]
            public byte Number
            {
                // Same 1 to 255 grid limits as the other input numbers.
                get => _number;
                set => _number = value;
            }

            /// <summary>
            /// Период опроса.
            /// </summary>
            [DisplayName(@"Период опроса, мин")]
            [TypeConverter(typeof(BorderConverter<UInt16Converter>))]
            [PropertyOrder(20)]
            [Settings(MinValue = 1, MaxValue = 65535)]
            public ushort PollPeriod
            {
                // Poll period in minutes with the same 1 to 65535 grid limits as MeasureTime. The
                // default is 1.
                get => _pollPeriod;
                set => _pollPeriod = value;
            }

            /// <summary>
            /// Использовать абсолютное время.
            /// </summary>
            [PropertyOrder(30)]
            [DisplayName(@"Абсолютное время")]
            [Description(@"Использовать абсолютное время (с начала суток)")]
            public bool UseAbsoluteTime
            {
                // Defaults to true. It works with ShiftTime just as in EditParamsTIR.
                get => _useAbsoluteTime;
                set => _useAbsoluteTime = value;
            }

            /// <summary>
            /// Сдвиг абсолютного времени.
            /// </summary>
            [PropertyOrder(40)]
            [DisplayName(@"Сдвиг абс. времени, мин")]
            [Description(@"Сдвиг абсолютного времени, мин")]
            public ushort ShiftTime { get; set; }

            /// <summary>
            /// Коэффициент усиления.
            /// </summary>
            [TypeConverter(typeof(BorderConverter<ByteConverter>))]
            [Settings(MinValue = 0, MaxValue = 5)]
            [DisplayName(@"Коэффициент усиления")]
            [Description(@"Коэффициент усиления по аналог. каналу")]
            [PropertyOrder(50)]
            public byte KoeffGain
            {
                // The grid allows only 0 to 5; the default is 1. The byte setter stores any value
                // up to 255.
                get => _koeffGain;
                set => _koeffGain = value;
            }

            /// <summary>
            /// Коэффициет калибровки.
            /// </summary>
            [DisplayName(@"Коэффициент калибровки")]
            [PropertyOrder(60)]
            [Description(@"Коэффициент калибровки по аналог. каналу")]
            public ushort KoeffCalibr
            {
                // No Settings limits apply, so the full ushort range can be entered. The default
                // comes from _koeffCalibr.
                get => _koeffCalibr;
                set => _koeffCalibr = value;
            }

            /// <summary>
            /// Максимальный код для Максимальной двухуровневой уставки АЦП
            /// </summary>
            [DisplayName(@"Уставка - выше верхней, АЦП")]
            [PropertyOrder(70)]
            public ushort MaxMaxADC { get; set; }

            /// <summary>
            /// Максимальный код для Максимальной уставки АЦП
            /// </summary>
            [PropertyOrder(80)]
            [DisplayName(@"Уставка - верхняя, АЦП")]
            public ushort MaxADC { get; set; }

            /// <summary>
            /// Минимальный код для Минимальной уставки АЦП
            /// </summary>
            [PropertyOrder(90)]
            [DisplayName(@"Уставка - нижняя, АЦП")]
            public ushort MinADC { get; set; }

            /// <summary>
            /// Минимальный код для Минимальной двухуровневой уставки АЦП
            /// </summary>
            [PropertyOrder(100)]
            [DisplayName(@"Уставка - ниже нижней, АЦП")]
            public ushort MinMinADC { get; set; }

            /// <summary>
            /// The four ADC thresholds have no backing fields and start at 0. Each setter accepts
            /// any ushort, independently of the other three.
            /// </summary>
            private byte _number = 1;
            private ushort _pollPeriod = 1;
            private bool _useAbsoluteTime = true;
            private byte _koeffGain = 1;
            private ushort _koeffCalibr = 34133;

            #region Object

            /// <summary>
            /// Labels the entry by its input number, so Number 1 gives "ТИТ 1".
            /// </summary>
            public override string ToString()
            {
                return string.Format("ТИТ {0}", Number);
            }

            #endregion
        }

        /// <summary>
        /// Line address of the device, shown as a nested object in the grid. The
        /// DynamicPropertyFilter attributes tie IPAddress and DeviceType to the IP485 line type,
        /// through the FilterablePropertyBase base class.
        /// </summary>
        [Settings("Адрес линии")]
        [TypeConverter(typeof(PropertySorter))]
        [ExcludeObfuscation]
        public class EditLineAddress : FilterablePropertyBase
        {
            /// <summary>
            /// Тип линии.
            /// </summary>
            [PropertyOrder(10)]
            [DisplayName(@"Тип линии")]
            [Description(@"Тип линии передачи данных")]
            public Quarerio.DM.PIKA16.Protocol.LineType LineType
            {
                // IPAddress and DeviceType depend on this value, and so does the form that
                // ToString produces.
                get { return _lineType; }
                set { _lineType = value; }
            }
            /// <summary>
            /// Starts at the zero value of LineType because no initializer is given.
            /// </summary>
            private Quarerio.DM.PIKA16.Protocol.LineType _lineType;

            /// <summary>
            /// Номер линии.
            /// </summary>
            [PropertyOrder(20)]
            [DisplayName(@"Номер линии")]
            [Description(@"Номер линии передачи данных")]
            [TypeConverter(typeof(BorderConverter<ByteConverter>))]
            [Settings(MinValue = 1, MaxValue = 4)]
            public byte LineNumber
            {
                // The grid limits are 1 to 4, and the default from _lineNumber is 1.
                get { return _lineNumber; }
                set { _lineNumber = value; }
            }
            private byte _lineNumber = 1;

            /// <summary>
            /// IP адрес.
            /// </summary>
            [PropertyOrder(30)]
            [DisplayName(@"IP адрес")]
            [Description(@"IP адрес подключенного устройства")]
            [DynamicPropertyFilter("LineType", "IP485")]
            public string IPAddress { get; set; }

            /// <summary>
            /// Тип устройства.
            /// </summary>
            [PropertyOrder(40)]
            [DisplayName(@"Тип устройства")]
            [Description(@"Тип подключенного устройства")]
            [TypeConverter(typeof(EnumTypeConverter))]
            [DynamicPropertyFilter("LineType", "IP485")]
            public DeviceType DeviceType { get; set; }

            /// <summary>
            /// Скорость передачи данных.
            /// </summary>
            [PropertyOrder(50)]
            [DisplayName(@"Скорость")]
            [Description(@"Скорость передачи данных")]
            [TypeConverter(typeof(EnumTypeConverter))]
            public LinkBaudRate BaudRate
            {
                get { return _baudRate; }
                set { _baudRate = value; }
            }
            /// <summary>
            /// Defaults to 19200 baud. DataBits, Parity and StopBits have no initializers and start
            /// at their enums' zero values.
            /// </summary>
            private LinkBaudRate _baudRate = LinkBaudRate.b19200;

            /// <summary>
            /// Биты данных.
            /// </summary>
            [Description(@"Биты данных при передаче данных")]
            [PropertyOrder(60)]
            [DisplayName(@"Биты данных")]
            [TypeConverter(typeof(EnumTypeConverter))]
            public LinkDataBits DataBits { get; set; }

            /// <summary>
            /// Четность.
            /// </summary>
            [PropertyOrder(70)]
            [DisplayName(@"Четность")]
            [Description(@"Четность при передаче данных")]
            [TypeConverter(typeof(EnumTypeConverter))]
            public LinkParity Parity { get; set; }

            /// <summary>
            /// Стоп-биты.
            /// </summary>
            [PropertyOrder(80)]
            [DisplayName(@"Стоп-биты")]
            [Description(@"Стоп-биты при передаче данных")]
            [TypeConverter(typeof(EnumTypeConverter))]
            public LinkStopBits StopBits { get; set; }

            #region Object

            /// <summary>
            /// Builds the one-line summary the grid shows for the collapsed object. Only IP485 adds
            /// the IP and device type, because those two properties are filtered to that line type.
            /// </summary>
            public override string ToString()
            {
                if (LineType == Quarerio.DM.PIKA16.Protocol.LineType.IP485)
                    return string.Format("{0}, Линия={1}, IP={2}, Устройство={3}", SettingsAttribute.EnumToStr(LineType), LineNumber, IPAddress, SettingsAttribute.EnumToStr(DeviceType));

                // For any other line type, only the type name and number appear, for example
                // "<type name>, Линия=2".
                return string.Format("{0}, Линия={1}", SettingsAttribute.EnumToStr(LineType), LineNumber);
            }

            #endregion

            /// <summary>
            /// Установить параметры.
            /// </summary>
            public void SetParams(UInt32 baudRate, byte dataBits, System.IO.Ports.Parity parity, System.IO.Ports.StopBits stopBits)
            {
                // Numbers are turned into culture-independent decimal text and matched to enum
                // values by StrToEnum. For example, baudRate 9600 becomes the text "9600", and
                // dataBits 8 becomes "8".
                BaudRate = (LinkBaudRate)SettingsAttribute.StrToEnum(baudRate.ToString(System.Globalization.CultureInfo.InvariantCulture), typeof(LinkBaudRate));
                DataBits = (LinkDataBits)SettingsAttribute.StrToEnum(dataBits.ToString(System.Globalization.CultureInfo.InvariantCulture), typeof(LinkDataBits));
                // Odd, Even, Mark and Space map to their LinkParity counterparts. Parity.None and
                // any other value fall through to NONE.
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

                // One and Two map directly and OnePointFive maps to bitHalf. StopBits.None and any
                // unlisted value become bitOne, so SetParams with None followed by GetParams
                // returns One.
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
                // Reverses SetParams by parsing the enum's text back to a number. If the text is
                // not numeric, TryParse fails and baudRate falls back to 19200, which matches the
                // field default.
                if (!UInt32.TryParse(SettingsAttribute.EnumToStr(BaudRate), out baudRate))
                    baudRate = 19200;
                // Same approach for data bits: text that does not parse as a byte gives 8.
                if (!byte.TryParse(SettingsAttribute.EnumToStr(DataBits), out dataBits))
                    dataBits = 8;

                // The mirror of the parity mapping in SetParams. Any LinkParity value other than
                // the four listed returns Parity.None, so every out parameter is assigned.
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

                // bitHalf maps back to OnePointFive. Any value other than bitOne, bitTwo and
                // bitHalf, including the enum's default when StopBits was never set, yields
                // StopBits.One.
                if (StopBits == Quarerio.Protocols.TK16LEnergy.LinkStopBits.bitOne)
                    stopBits = System.IO.Ports.StopBits.One;
                else if (StopBits == Quarerio.Protocols.TK16LEnergy.LinkStopBits.bitTwo)
                    stopBits = System.IO.Ports.StopBits.Two;
                else if (StopBits == Quarerio.Protocols.TK16LEnergy.LinkStopBits.bitHalf)
                    stopBits = System.IO.Ports.StopBits.OnePointFive;
                else
                    stopBits = System.IO.Ports.StopBits.One;
            }
        }

        #endregion
    }
}
