using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Quarerio.Common.Shared;
using Quarerio.Energy.PLC.ConsumerData;

namespace Quarerio.Energy.PLC.IO
{
    /// <summary>
    /// Описание тарифов: список тарифов, у каждого свои тарифные зоны.
    /// XML: &lt;TARIFF_DESC&gt;&lt;TARIFF TariffID=".."&gt;&lt;TARIFF_ZONE TariffZoneNum=".."
    /// TariffZoneIntervals=".." TariffZoneMonthsSet=".." TariffZoneDowSet=".."/&gt;...&lt;/TARIFF&gt;...&lt;/TARIFF_DESC&gt;
    /// </summary>
    [Serializable, ExcludeObfuscation]
    public class TARIFF_DESC
    {
        /// <summary> Список тарифов </summary>
        public List<TARIFF> TariffsList = new List<TARIFF>();

        /// <summary>
        /// Тариф
        /// </summary>
        [Serializable, ExcludeObfuscation]
        public class TARIFF
        {
            /// <summary> Идентификатор тарифа </summary>
            public int TariffID;
            /// <summary> Тарифные зоны </summary>
            public List<TARIFF_ZONE> TariffZonesList = new List<TARIFF_ZONE>();
        }

        /// <summary>
        /// Тарифная зона: номер тарифа, получасовые интервалы суток (бит i - получас i), месяцы и
        /// дни недели, в которые она действует.
        /// </summary>
        [Serializable, ExcludeObfuscation]
        public class TARIFF_ZONE
        {
            /// <summary>
            /// Written as 0-255. ParseXml throws OverflowException for anything outside that range.
            /// </summary>
            public byte TariffZoneNum;
            /// <summary>
            /// long gives 64 bits, and a day needs 48 of them (bits 0-47). For example, bits 0 and
            /// 1 set give 3. The value is written as signed decimal, so a value with bit 63 set
            /// appears negative.
            /// </summary>
            public long TariffZoneIntervals;
            /// <summary>
            /// Both sets are stored in XML as their int value.
            /// </summary>
            public ETariffMonths TariffZoneMonthsSet;
            public ETariffDaysOfWeek TariffZoneDowSet;
        }

        #region CollectXml

        /// <summary>
        /// Пишет элемент TARIFF_DESC со всеми тарифами и зонами в порядке списков.
        /// </summary>
        public static void CollectXml(TARIFF_DESC tariffDesc, XmlWriter xml_writer)
        {
            xml_writer.WriteStartElement("TARIFF_DESC");
            // A null description or list still writes an empty TARIFF_DESC element, which ParseXml
            // reads back as an empty list.
            if (tariffDesc != null && tariffDesc.TariffsList != null)
            {
                foreach (TARIFF tariff in tariffDesc.TariffsList)
                {
                    xml_writer.WriteStartElement("TARIFF");
                    xml_writer.WriteAttributeString("TariffID", tariff.TariffID.ToString(CultureInfo.InvariantCulture));
                    // A tariff with a null zone list is written with no TARIFF_ZONE children and
                    // reads back with an empty list.
                    if (tariff.TariffZonesList != null)
                    {
                        foreach (TARIFF_ZONE zone in tariff.TariffZonesList)
                        {
                            xml_writer.WriteStartElement("TARIFF_ZONE");
                            xml_writer.WriteAttributeString("TariffZoneNum", zone.TariffZoneNum.ToString(CultureInfo.InvariantCulture));
                            xml_writer.WriteAttributeString("TariffZoneIntervals", zone.TariffZoneIntervals.ToString(CultureInfo.InvariantCulture));
                            xml_writer.WriteAttributeString("TariffZoneMonthsSet", ((int)zone.TariffZoneMonthsSet).ToString(CultureInfo.InvariantCulture));
                            xml_writer.WriteAttributeString("TariffZoneDowSet", ((int)zone.TariffZoneDowSet).ToString(CultureInfo.InvariantCulture));
                            xml_writer.WriteEndElement();
                        }
                    }
                    xml_writer.WriteEndElement();
                }
            }
            xml_writer.WriteEndElement();
        }

        #endregion

        #region ParseXml

        /// <summary>
        /// Читает документ, корень которого - TARIFF_DESC. Тариф или зона без обязательного
        /// атрибута либо с нечисловым значением вызывает исключение.
        /// </summary>
        public static TARIFF_DESC ParseXml(XmlDocument xmlDoc)
        {
            TARIFF_DESC result = new TARIFF_DESC();
            // The path is relative to the document, so the root must be TARIFF_DESC. Any other
            // root gives an empty list, not an error.
            XmlNodeList tariffs = xmlDoc.SelectNodes("TARIFF_DESC/TARIFF");
            foreach (XmlNode tariffNode in tariffs)
            {
                TARIFF tariff = new TARIFF();
                // A missing TariffID makes the indexer return null and .Value throw
                // NullReferenceException.
                tariff.TariffID = Convert.ToInt32(tariffNode.Attributes["TariffID"].Value, CultureInfo.InvariantCulture);
                foreach (XmlNode zoneNode in tariffNode.SelectNodes("TARIFF_ZONE"))
                {
                    TARIFF_ZONE zone = new TARIFF_ZONE();
                    // Convert.ToByte throws OverflowException for values below 0 or above 255.
                    zone.TariffZoneNum = Convert.ToByte(zoneNode.Attributes["TariffZoneNum"].Value, CultureInfo.InvariantCulture);
                    zone.TariffZoneIntervals = Convert.ToInt64(zoneNode.Attributes["TariffZoneIntervals"].Value, CultureInfo.InvariantCulture);
                    // The int is cast straight to the flags type, with every bit kept as written.
                    zone.TariffZoneMonthsSet = (ETariffMonths)Convert.ToInt32(zoneNode.Attributes["TariffZoneMonthsSet"].Value, CultureInfo.InvariantCulture);
                    zone.TariffZoneDowSet = (ETariffDaysOfWeek)Convert.ToInt32(zoneNode.Attributes["TariffZoneDowSet"].Value, CultureInfo.InvariantCulture);
                    tariff.TariffZonesList.Add(zone);
                }
                result.TariffsList.Add(tariff);
            }
            return result;
        }

        #endregion
    }
}
