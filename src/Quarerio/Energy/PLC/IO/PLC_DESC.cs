using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using Quarerio.Common.Shared;
using Quarerio.Protocols.TK16LEnergy;

namespace Quarerio.Energy.PLC.IO
{
    /// <summary>
    /// Конфигурация модуля PLC: концентраторы M225 со счетчиками и описание тарифов.
    /// XML: &lt;PLC_DESC&gt;&lt;M225 ...&gt;&lt;METER .../&gt;...&lt;/M225&gt;...&lt;TARIFF_DESC&gt;...&lt;/TARIFF_DESC&gt;&lt;/PLC_DESC&gt;.
    /// Dates are written as dd/MM/yyyy HH:mm:ss in the en-US culture, as in M225MetersTree.
    /// </summary>
    [Serializable, ExcludeObfuscation]
    public class PLC_DESC
    {
        /// <summary>
        /// The "/" here is the culture's date separator, not a literal, so writing and reading must
        /// both pass Culture to get "/" back.
        /// </summary>
        const string FormatDtString = @"dd/MM/yyyy HH:mm:ss";
        /// <summary>
        /// A fixed culture keeps the text independent of the machine's regional settings;
        /// CollectXml and ParseXml share it.
        /// </summary>
        static readonly IFormatProvider Culture = new CultureInfo("en-US", true);

        /// <summary> Список концентраторов </summary>
        public List<M225> M225_LIST = new List<M225>();
        /// <summary> Список тарифов </summary>
        public TARIFF_DESC TARIFF_LIST = new TARIFF_DESC();

        /// <summary>
        /// Концентратор M225
        /// </summary>
        [Serializable, ExcludeObfuscation]
        public class M225
        {
            /// <summary>
            /// Тип концентратора
            /// </summary>
            [ExcludeObfuscation]
            public enum EM225Type
            {
                [Settings("M225 PLC II")]
                PLC2 = 0,
                [Settings("M225 PLC III")]
                PLC3 = 1,
            }

            public int Id;
            public string Desc = string.Empty;
            public string Password = string.Empty;
            /// <summary> Глубина хранения данных </summary>
            public int DataLive;
            public int DoTimeSync;
            public int MaxDtDelta;
            public int RsLinkId;
            /// <summary> Линия связи с концентратором </summary>
            public LineAddress TkLine = new LineAddress();
            /// <summary> Маска получасов работы (бит i - получас i) </summary>
            public ulong WorkMask;
            public EM225Type Type;
            public int Plc3HighSpeed;
            public int Plc3PhaseAOnly;
            public int Plc3MaxHops;
            public int Plc3ScanPeriod;
            /// <summary> Счетчики концентратора </summary>
            public List<METER> MetersList = new List<METER>();

            /// <summary>
            /// Счетчик концентратора
            /// </summary>
            [Serializable, ExcludeObfuscation]
            public class METER
            {
                /// <summary>
                /// Данные, которые концентратор считывает со счетчика
                /// </summary>
                [Flags]
                [ExcludeObfuscation]
                public enum EDataMask
                {
                    [Settings("Показания")]
                    Drums = 0x1,
                    [Settings("Профиль")]
                    Profile = 0x2,
                    [Settings("События")]
                    Events = 0x4,
                    [Settings("Качество")]
                    Quality = 0x8,
                }

                public int Serial;
                public int mType;
                public int Act;
                public int DoTimeSync;
                public string Desc = string.Empty;
                public string Password = string.Empty;
                public DateTime InDt = DateTime.MinValue;
                public DateTime OutDt = DateTime.MinValue;
                public int TariffID;
                public EDataMask ReadDataMask;
            }
        }

        #region CollectXml

        /// <summary>
        /// Пишет конфигурацию в поток (UTF-8) и возвращает MD5 записанных байт.
        /// </summary>
        public static void CollectXml(PLC_DESC config, MemoryStream stream, out byte[] hash)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            // No byte-order mark, so the stream and its hash hold only the XML bytes.
            settings.Encoding = new UTF8Encoding(false);
            // Without indentation, equal configurations produce equal bytes and therefore equal
            // hashes.
            settings.Indent = false;
            using (XmlWriter xml_writer = XmlWriter.Create(stream, settings))
            {
                xml_writer.WriteStartDocument();
                xml_writer.WriteStartElement("PLC_DESC");
                // A null config or list still writes an empty PLC_DESC root, which ParseXml reads
                // back as an empty configuration.
                if (config != null && config.M225_LIST != null)
                {
                    foreach (M225 device in config.M225_LIST)
                        CollectM225(device, xml_writer);
                }
                // TARIFF_DESC is written after all M225 elements. ParseXml finds it by path, so
                // the order only affects the bytes and the hash.
                if (config != null && config.TARIFF_LIST != null)
                    TARIFF_DESC.CollectXml(config.TARIFF_LIST, xml_writer);
                xml_writer.WriteEndElement();
                xml_writer.WriteEndDocument();
            }
            // The hash is taken after the writer is disposed, because disposing flushes it.
            // GetBuffer covers the stream from offset 0 to Length, so any bytes in the stream
            // before the call are hashed too. A stream whose buffer is not exposable makes
            // GetBuffer throw.
            using (MD5 md5 = MD5.Create())
            {
                hash = md5.ComputeHash(stream.GetBuffer(), 0, (int)stream.Length);
            }
        }

        static void CollectM225(M225 device, XmlWriter xml_writer)
        {
            xml_writer.WriteStartElement("M225");
            xml_writer.WriteAttributeString("Id", IntToStr(device.Id));
            // A null value is written as an empty attribute, which ParseXml reads back as an empty
            // string, not null.
            xml_writer.WriteAttributeString("Desc", device.Desc ?? string.Empty);
            xml_writer.WriteAttributeString("Password", device.Password ?? string.Empty);
            xml_writer.WriteAttributeString("DataLive", IntToStr(device.DataLive));
            xml_writer.WriteAttributeString("DoTimeSync", IntToStr(device.DoTimeSync));
            xml_writer.WriteAttributeString("MaxDtDelta", IntToStr(device.MaxDtDelta));
            xml_writer.WriteAttributeString("RsLinkId", IntToStr(device.RsLinkId));
            xml_writer.WriteAttributeString("TkLine", LineAddress.Encode(device.TkLine));
            // Decimal text of the full 64-bit mask. ParseXml reads it back with Convert.ToUInt64.
            xml_writer.WriteAttributeString("WorkMask", device.WorkMask.ToString(CultureInfo.InvariantCulture));
            xml_writer.WriteAttributeString("Type", IntToStr((int)device.Type));
            xml_writer.WriteAttributeString("Plc3HighSpeed", IntToStr(device.Plc3HighSpeed));
            xml_writer.WriteAttributeString("Plc3PhaseAOnly", IntToStr(device.Plc3PhaseAOnly));
            xml_writer.WriteAttributeString("Plc3MaxHops", IntToStr(device.Plc3MaxHops));
            xml_writer.WriteAttributeString("Plc3ScanPeriod", IntToStr(device.Plc3ScanPeriod));
            if (device.MetersList != null)
            {
                foreach (M225.METER meter in device.MetersList)
                {
                    xml_writer.WriteStartElement("METER");
                    xml_writer.WriteAttributeString("Serial", IntToStr(meter.Serial));
                    xml_writer.WriteAttributeString("mType", IntToStr(meter.mType));
                    xml_writer.WriteAttributeString("Act", IntToStr(meter.Act));
                    xml_writer.WriteAttributeString("DoTimeSync", IntToStr(meter.DoTimeSync));
                    xml_writer.WriteAttributeString("Desc", meter.Desc ?? string.Empty);
                    xml_writer.WriteAttributeString("Password", meter.Password ?? string.Empty);
                    // Pattern and culture must match the ParseExact calls in ParseXml, or reading
                    // fails with FormatException. Milliseconds and DateTimeKind are not kept.
                    xml_writer.WriteAttributeString("InDt", meter.InDt.ToString(FormatDtString, Culture));
                    xml_writer.WriteAttributeString("OutDt", meter.OutDt.ToString(FormatDtString, Culture));
                    xml_writer.WriteAttributeString("TariffID", IntToStr(meter.TariffID));
                    // Flags are stored as their combined number: Drums | Events is 0x1 | 0x4 =
                    // "5".
                    xml_writer.WriteAttributeString("ReadDataMask", IntToStr((int)meter.ReadDataMask));
                    xml_writer.WriteEndElement();
                }
            }
            xml_writer.WriteEndElement();
        }

        static string IntToStr(int value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        #endregion

        #region ParseXml

        /// <summary>
        /// Читает конфигурацию из потока с его текущей позиции. Отсутствующий обязательный
        /// атрибут или неверное значение вызывает исключение.
        /// </summary>
        public static PLC_DESC ParseXml(MemoryStream stream)
        {
            XmlDocument xmlDoc = new XmlDocument();
            // Load reads from the stream's current position, so a stream just filled by CollectXml
            // has to be rewound first.
            xmlDoc.Load(stream);

            PLC_DESC result = new PLC_DESC();
            // The path is relative to the document, so a root other than PLC_DESC gives an empty
            // configuration rather than an error.
            foreach (XmlNode node in xmlDoc.SelectNodes("PLC_DESC/M225"))
            {
                M225 device = new M225();
                device.Id = ToInt(node, "Id");
                // A missing attribute leaves the indexer null and .Value throws
                // NullReferenceException. An empty attribute gives an empty string.
                device.Desc = node.Attributes["Desc"].Value;
                device.Password = node.Attributes["Password"].Value;
                device.DataLive = ToInt(node, "DataLive");
                device.DoTimeSync = ToInt(node, "DoTimeSync");
                device.MaxDtDelta = ToInt(node, "MaxDtDelta");
                device.RsLinkId = ToInt(node, "RsLinkId");
                device.TkLine = LineAddress.Decode(node.Attributes["TkLine"].Value);
                // A negative or too large value throws OverflowException, and non-numeric text
                // throws FormatException.
                device.WorkMask = Convert.ToUInt64(node.Attributes["WorkMask"].Value, CultureInfo.InvariantCulture);
                device.Type = (M225.EM225Type)ToInt(node, "Type");
                device.Plc3HighSpeed = ToInt(node, "Plc3HighSpeed");
                device.Plc3PhaseAOnly = ToInt(node, "Plc3PhaseAOnly");
                device.Plc3MaxHops = ToInt(node, "Plc3MaxHops");
                device.Plc3ScanPeriod = ToInt(node, "Plc3ScanPeriod");

                foreach (XmlNode meterNode in node.SelectNodes("METER"))
                {
                    M225.METER meter = new M225.METER();
                    meter.Serial = ToInt(meterNode, "Serial");
                    meter.mType = ToInt(meterNode, "mType");
                    meter.Act = ToInt(meterNode, "Act");
                    meter.DoTimeSync = ToInt(meterNode, "DoTimeSync");
                    meter.Desc = meterNode.Attributes["Desc"].Value;
                    meter.Password = meterNode.Attributes["Password"].Value;
                    // Any layout other than FormatDtString throws FormatException. The result has
                    // DateTimeKind.Unspecified.
                    meter.InDt = DateTime.ParseExact(meterNode.Attributes["InDt"].Value, FormatDtString, Culture);
                    meter.OutDt = DateTime.ParseExact(meterNode.Attributes["OutDt"].Value, FormatDtString, Culture);
                    meter.TariffID = ToInt(meterNode, "TariffID");
                    // The number comes back as the combined flags, so "5" gives Drums | Events.
                    meter.ReadDataMask = (M225.METER.EDataMask)ToInt(meterNode, "ReadDataMask");
                    device.MetersList.Add(meter);
                }
                result.M225_LIST.Add(device);
            }

            // Only the first TARIFF_DESC is read. Without one, the empty TARIFF_LIST created by
            // the constructor is kept.
            XmlNode tariffNode = xmlDoc.SelectSingleNode("PLC_DESC/TARIFF_DESC");
            if (tariffNode != null)
            {
                // TARIFF_DESC.ParseXml gets the tariff subtree as a document of its own, as
                // ENERGY_STRUCTURE hands it over.
                XmlDocument tariffDoc = new XmlDocument();
                // OuterXml makes TARIFF_DESC the root, which the path "TARIFF_DESC/TARIFF" in
                // TARIFF_DESC.ParseXml needs.
                tariffDoc.LoadXml(tariffNode.OuterXml);
                result.TARIFF_LIST = TARIFF_DESC.ParseXml(tariffDoc);
            }
            return result;
        }

        static int ToInt(XmlNode node, string name)
        {
            // A missing attribute throws NullReferenceException, non-numeric text throws
            // FormatException, and a value outside Int32 throws OverflowException.
            return Convert.ToInt32(node.Attributes[name].Value, CultureInfo.InvariantCulture);
        }

        #endregion
    }
}
