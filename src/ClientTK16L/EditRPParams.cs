/*
 * Describes the editable settings of one РП device for a Windows Forms PropertyGrid: its
 * identifier, address, port and poll periods, plus four lists of numbered ТС, ТИР, ТУ and ТИТ
 * entries. The grid learns how to show it entirely from attributes. PropertySorter orders the rows
 * by PropertyOrder, and CollectionTextConverter summarises each list in one line.
 * NotifyCollectionEditor edits the lists, and BorderConverter clamps each item's Number and the
 * ТИР/ТИТ minute values into their Settings bounds. Item classes keep their defaults in field
 * initializers, so an entry added in the editor starts with Number 1.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using ClientTK16L.PropertyGrid;
using Quarerio.Common.Shared;

namespace ClientTK16L
{
    /// <summary>
    /// PropertySorter makes the grid list the rows by PropertyOrder (DeviceID 10 through ParamsTIT
    /// 90) rather than alphabetically, and wraps each row so it is drawn in bold.
    /// </summary>
    [TypeConverter(typeof(PropertySorter))]
    [ExcludeObfuscation]
    public class EditRPParams
    {
        #region Параметры РП

        /// <summary>
        /// Free text with no converter or limits; an unset value is null.
        /// </summary>
        [Description("Идентификатор устройства")]
        [PropertyOrder(10)]
        [Category("Параметры РП")]
        [DisplayName("Идентификатор")]
        public String DeviceID { get; set; }


        [DisplayName("IP адрес")]
        [PropertyOrder(20)]
        [Category("Параметры РП")]
        public String IpAddress { get; set; }


        /// <summary>
        /// Plain UInt16 with no BorderConverter, so the grid's default converter accepts 0..65535
        /// and rejects larger input rather than clamping it.
        /// </summary>
        [DisplayName("TCP порт")]
        [PropertyOrder(30)]
        [Category("Параметры РП")]
        public UInt16 TcpPort { get; set; }


        /// <summary>
        /// Starts at 0 until set, and is not range-limited; the unit is milliseconds per the
        /// description.
        /// </summary>
        [DisplayName("Опрос ТС")]
        [Description("Частота выборок для ТС, мс")]
        [PropertyOrder(40)]
        [Category("Параметры РП")]
        public UInt16 PeriodPollTS { get; set; }

        [DisplayName("Опрос ТИР")]
        [Description("Частота выборок для ТИР, мс")]
        [PropertyOrder(50)]
        [Category("Параметры РП")]
        public UInt16 PeriodPollTIR { get; set; }

        #endregion

        /// <summary>
        /// The list starts empty, so the grid first shows "&lt; Список[0]... &gt;". The Editor
        /// attribute opens NotifyCollectionEditor, which announces adds, removes, edits and OK
        /// through its static delegate.
        /// </summary>
        private List<EditParamsTS> _paramsTS = new List<EditParamsTS>();
        [PropertyOrder(60)]
        [Editor(typeof(NotifyCollectionEditor), typeof(UITypeEditor))]
        [DisplayName("Параметры ТС")]
        [Description("Параметры телесостояния")]
        [Category("Параметры РП")]
        [TypeConverter(typeof(CollectionTextConverter))]
        public List<EditParamsTS> ParamsTS
        {
            get { return _paramsTS; }
            // The given reference is stored as is, so the caller and the grid work on the same
            // list instance.
            set
            {
                _paramsTS = value;
            }
        }

        /// <summary>
        /// Same pattern as ParamsTS, with EditParamsTIR items.
        /// </summary>
        private List<EditParamsTIR> _paramsTIR = new List<EditParamsTIR>();
        [PropertyOrder(70)]
        [Editor(typeof(NotifyCollectionEditor), typeof(UITypeEditor))]
        [DisplayName("Параметры ТИР")]
        [Description("Параметры телеизмерения результирующего")]
        [Category("Параметры РП")]
        [TypeConverter(typeof(CollectionTextConverter))]
        public List<EditParamsTIR> ParamsTIR
        {
            get { return _paramsTIR; }
            set
            {
                _paramsTIR = value;
            }
        }

        /// <summary>
        /// Same pattern, with EditParamsTU items.
        /// </summary>
        private List<EditParamsTU> _paramsTU = new List<EditParamsTU>();
        [PropertyOrder(80)]
        [Editor(typeof(NotifyCollectionEditor), typeof(UITypeEditor))]
        [DisplayName("Параметры ТУ")]
        [Description("Параметры телеуправления")]
        [Category("Параметры РП")]
        [TypeConverter(typeof(CollectionTextConverter))]
        public List<EditParamsTU> ParamsTU
        {
            get { return _paramsTU; }
            set
            {
                _paramsTU = value;
            }
        }

        /// <summary>
        /// Same pattern, with EditParamsTIT items.
        /// </summary>
        private List<EditParamsTIT> _paramsTIT = new List<EditParamsTIT>();
        [PropertyOrder(90)]
        [Editor(typeof(NotifyCollectionEditor), typeof(UITypeEditor))]
        [DisplayName("Параметры ТИТ")]
        [Description("Параметры телеизмерения текущего")]
        [Category("Параметры РП")]
        [TypeConverter(typeof(CollectionTextConverter))]
        public List<EditParamsTIT> ParamsTIT
        {
            get { return _paramsTIT; }
            set
            {
                _paramsTIT = value;
            }
        }
        #region Вложеннные классы
        /// <summary>
        /// Item type of ParamsTS. NotifyCollectionEditor reads its SettingsAttribute for the dialog
        /// title. The class has no EnabledAttribute, so the dialog's buttons stay enabled.
        /// </summary>
        [ExcludeObfuscation]
        [TypeConverter(typeof(PropertySorter))]
        [Settings("Параметры ТС")]
        public class EditParamsTS
        {
            /// <summary>
            /// BorderConverter reads the 1..255 Settings bounds here. Typing 0 stores 1, and typing
            /// 300 stores 255 instead of failing as a byte overflow.
            /// </summary>
            [DisplayName("Номер входа")]
            [Settings(MinValue = 1, MaxValue = 255)]
            [PropertyOrder(10)]
            [TypeConverter(typeof(BorderConverter<ByteConverter>))]
            public byte Number
            {
                get { return _number; }
                set { _number = value; }
            }
            byte _number = 1;

            /// <summary>
            /// No converter limits; any UInt16 is accepted, and a new item starts at 0.
            /// </summary>
            [PropertyOrder(20)]
            [DisplayName("Минимальная длительность, мс")]
            [Description("Минимальная длительность импульса, мс")]
            public UInt16 MinDelayImpulse { get; set; }

            #region Переопределенные методы
            /// <summary>
            /// The collection editor's list labels items with this text, so an item with Number 5
            /// shows as "ТС 5". Duplicate numbers give identical labels.
            /// </summary>
            public override string ToString()
            {
                return String.Format("ТС {0}", Number);                
            }
            #endregion
        }

        [ExcludeObfuscation]
        [TypeConverter(typeof(PropertySorter))]
        [Settings("Параметры ТИР")]
        public class EditParamsTIR
        {
            [DisplayName("Номер входа")]
            [Settings(MinValue = 1, MaxValue = 255)]
            [PropertyOrder(10)]
            [TypeConverter(typeof(BorderConverter<ByteConverter>))]
            public byte Number
            {
                get { return _number; }
                set { _number = value; }
            }
            byte _number = 1;

            

            /// <summary>
            /// Clamped to 1..65535 by BorderConverter. The upper bound matters because it is
            /// checked before UInt16Converter runs: "70000" becomes 65535, and "0" becomes 1. A new
            /// item starts at 1.
            /// </summary>
            [DisplayName("Время замера, мин")]
            [Settings(MinValue = 1, MaxValue = 65535)]
            [PropertyOrder(20)]
            [TypeConverter(typeof(BorderConverter<UInt16Converter>))]
            public UInt16 MeasureTime
            {
                get { return _measureTime; }
                set { _measureTime = value; }
            }
            UInt16 _measureTime = 1;

            
            /// <summary>
            /// A new item starts with this on (true).
            /// </summary>
            [DisplayName("Абсолютное время")]
            [Description("Использовать абсолютное время (с начала суток)")]
            [PropertyOrder(30)]
            public bool UseAbsoluteTime
            {
                get { return _useAbsoluteTime; }
                set { _useAbsoluteTime = value; }
            }
            bool _useAbsoluteTime = true;

            /// <summary>
            /// No limits; starts at 0.
            /// </summary>
            [PropertyOrder(40)]
            [DisplayName("Сдвиг абс. времени, мин")]
            [Description("Сдвиг абсолютного времени, мин")]            
            public UInt16 ShiftTime { get; set; }

            [DisplayName("Минимальная длительность, мс")]
            [Description("Минимальная длительность импульса, мс")]
            [PropertyOrder(50)]
            public UInt16 MinDelayImpulse { get; set; }

            #region Переопределенные методы
            public override string ToString()
            {
                return String.Format("ТИР {0}", Number);
            }
            #endregion
        }

        /// <summary>
        /// The output item class has only a Number, clamped to 1..255 like the inputs.
        /// </summary>
        [ExcludeObfuscation]
        [TypeConverter(typeof(PropertySorter))]
        [Settings("Параметры ТУ")]
        public class EditParamsTU
        {
            [DisplayName("Номер выхода")]
            [Settings(MinValue = 1, MaxValue = 255)]
            [PropertyOrder(10)]
            [TypeConverter(typeof(BorderConverter<ByteConverter>))]
            public byte Number
            {
                get { return _number; }
                set { _number = value; }
            }
            byte _number = 1;

            #region Переопределенные методы
            public override string ToString()
            {
                return String.Format("ТУ {0}", Number);
            }
            #endregion
        }

        [ExcludeObfuscation]
        [TypeConverter(typeof(PropertySorter))]
        [Settings("Параметры ТИТ")]
        public class EditParamsTIT
        {
            [DisplayName("Номер входа")]
            [Settings(MinValue = 1, MaxValue = 255)]
            [PropertyOrder(10)]
            [TypeConverter(typeof(BorderConverter<ByteConverter>))]
            public byte Number
            {
                get { return _number; }
                set { _number = value; }
            }
            byte _number = 1;


            /// <summary>
            /// Clamped like MeasureTime: "0" becomes 1, and anything above 65535 becomes 65535. A
            /// new item starts at 1.
            /// </summary>
            [DisplayName("Период опроса, мин")]
            [Settings(MinValue = 1, MaxValue = 65535)]
            [PropertyOrder(20)]
            [TypeConverter(typeof(BorderConverter<UInt16Converter>))]
            public UInt16 PollPeriod
            {
                get { return _pollPeriod; }
                set { _pollPeriod = value; }
            }
            UInt16 _pollPeriod = 1;

            
            [DisplayName("Абсолютное время")]
            [Description("Использовать абсолютное время (с начала суток)")]
            [PropertyOrder(30)]
            public bool UseAbsoluteTime
            {
                get { return _useAbsoluteTime; }
                set { _useAbsoluteTime = value; }
            }
            bool _useAbsoluteTime = true;

            [PropertyOrder(40)]
            [DisplayName("Сдвиг абс. времени, мин")]
            [Description("Сдвиг абсолютного времени, мин")]            
            public UInt16 ShiftTime { get; set; }

            /// <summary>
            /// Both ADC setpoints are plain UInt16 with no Settings bounds and start at 0.
            /// </summary>
            [DisplayName("Верхняя уставка, АЦП")]
            [PropertyOrder(50)]
            public UInt16 MaxADC { get; set; }

            [DisplayName("Нижняя уставка, АЦП")]
            [PropertyOrder(60)]
            public UInt16 MinADC { get; set; }


            /// <summary>
            /// These properties are doubles with no converter limits, and both start at 0.
            /// </summary>
            [DisplayName("Минимальное значение")]
            [Description("Используется для пересчета АЦП в реальное значение.")]
            [PropertyOrder(70)]
            public double MinValue { get; set; }

            [DisplayName("Максимальное значение")]
            [Description("Используется для пересчета АЦП в реальное значение.")]
            [PropertyOrder(80)]
            public double MaxValue { get; set; }

            #region Переопределенные методы
            public override string ToString()
            {
                return String.Format("ТИТ {0}", Number);
            }
            #endregion
        }

        #endregion
    }
}
