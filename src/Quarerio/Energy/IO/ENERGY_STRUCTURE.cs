/*
 * Reads and writes a metering configuration as nested XML. ENERGY_STRUCTURE holds tariffs, TI
 * entries with their meters, objects and data-collection devices, and each nested class has an
 * XmlReader constructor and a CollectToXml method for its own element. Each constructor starts on
 * its element and checks its name and attribute count. It then either reads attributes only, or
 * loops on Read until its own end tag and hands recognised child elements to child constructors
 * that stop inside it. A TI, meter, object or device that throws while parsing is dropped by its
 * parent's catch, and TI entries and meters must also pass fullness checks. Writing sorts several
 * lists in place first.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Quarerio.Common.Shared;
using Quarerio.Energy.PLC.IO;
using Quarerio.Energy.Common;
using Quarerio.Protocols.TK16LEnergy;

namespace Quarerio.Energy.IO
{
    /// <summary>
    /// Структура энергетической системы
    /// </summary>
    [Serializable, ExcludeObfuscation]
    public class ENERGY_STRUCTURE
    {
        /// <summary> Имя сервера опроса </summary>
        public string SERVER_NAME;
        /// <summary> Список тарифов </summary>
        public TARIFF_DESC TARIFF_LIST;
        /// <summary> Список ТИ </summary>
        public List<ENERGY_TI> LIST_TI;
        /// <summary> Список объектов </summary>
        public List<ENERGY_OV> LIST_OV;
        /// <summary> Список УСПД </summary>
        public List<ENERGY_USPD> LIST_USPD;

        #region Конструкторы

        public ENERGY_STRUCTURE()
        {
            // Every collection starts empty so CollectToXml can run on a structure built in code;
            // SERVER_NAME stays null, so no SERVER_NAME attribute is written for it.
            TARIFF_LIST = new TARIFF_DESC();
            LIST_TI = new List<ENERGY_TI>();
            LIST_OV = new List<ENERGY_OV>();
            LIST_USPD = new List<ENERGY_USPD>();
        }

        /// <summary>
        /// Reads node by node from the reader's current position. The ENERGY_STRUCTURE start tag
        /// supplies SERVER_NAME, and each TARIFF_DESC, ENERGY_TI, ENERGY_OV and ENERGY_USPD element
        /// becomes an entry. The matching end tag ends the read. Usage is passed to every TI and to
        /// the TI check. TARIFF_LIST is not created here, so it stays null when no TARIFF_DESC
        /// element appears.
        /// </summary>
        public ENERGY_STRUCTURE(XmlReader xml_reader, EnergyParserXml.EParserUsage Usage)
        {
            // The lists are created before any Read so that the early return for an empty element
            // still leaves them empty rather than null.
            LIST_TI = new List<ENERGY_TI>();
            LIST_OV = new List<ENERGY_OV>();
            LIST_USPD = new List<ENERGY_USPD>();

            // Read returns false only when the input runs out, which falls through to the
            // exception after the loop.
            while (xml_reader.Read())
            {
                if (xml_reader.NodeType == XmlNodeType.Element && xml_reader.Name == "ENERGY_STRUCTURE")
                {
                    // GetAttribute gives null for a missing attribute; the null is kept, and
                    // CollectToXml then leaves the attribute out, so a reload gives null again.
                    SERVER_NAME = xml_reader.GetAttribute("SERVER_NAME");

                    if (xml_reader.IsEmptyElement)      // для пустых не только нет дочерних но и нельзя брать внешний 
                    {
                        // CollectToXml writes a self-closing ENERGY_STRUCTURE when it has no
                        // tariffs, TI entries, objects or devices, and such an element has no end
                        // tag for the loop to wait for, so the read ends here with empty lists and
                        // a null TARIFF_LIST.
                        return;
                    }
                    // After a non-empty start tag, the next Read moves on to the first child.
                    continue;
                }

                // TARIFF_DESC is parsed through an XmlDocument because TARIFF_DESC.ParseXml takes
                // a document, not a reader.
                if (xml_reader.NodeType == XmlNodeType.Element && xml_reader.Name == "TARIFF_DESC")
                {
                    XmlDocument xmlDoc = new XmlDocument();

                    // ReadOuterXml returns the whole TARIFF_DESC element as text and leaves the
                    // reader on the node after its end tag. There is no continue after this block,
                    // so the checks below look at that node in the same pass. An ENERGY_TI,
                    // ENERGY_OV, ENERGY_USPD or closing ENERGY_STRUCTURE tag right after the
                    // tariffs is therefore still handled.
                    xmlDoc.LoadXml(xml_reader.ReadOuterXml());

                    // A later TARIFF_DESC element replaces the tariffs read before it.
                    TARIFF_LIST = TARIFF_DESC.ParseXml(xmlDoc);
                }

                // Each TI gets the same Usage as the whole structure, so the meter checks inside
                // every TI follow the same rules.
                if (xml_reader.NodeType == XmlNodeType.Element && xml_reader.Name == "ENERGY_TI")
                {
                    try
                    {
                        // The TI constructor reads through the ENERGY_TI end tag, so its meters
                        // and properties never reach this loop.
                        ENERGY_TI temp = new ENERGY_TI(xml_reader, Usage);

                        // A TI missing its PROP, COEFF or OTHER parts is dropped without an
                        // exception; see TestTI_Fullness.
                        if (TestTI_Fullness(temp, Usage))
                        {
                            LIST_TI.Add(temp);
                        }
                    }
                    catch (Exception)
                    {
                    }

                    // After a successful TI read the reader stands on the TI's end tag, which none
                    // of the remaining checks would match, so the loop goes straight to the next
                    // Read.
                    continue;
                }

                if (xml_reader.NodeType == XmlNodeType.Element && xml_reader.Name == "ENERGY_OV")
                {
                    // Any exception from the object's constructor, such as a missing SYSTEM_ID,
                    // SOURCE_TI, NAME or POSITION attribute, drops only that object, and parsing
                    // goes on with the next node.
                    try
                    {
                        LIST_OV.Add(new ENERGY_OV(xml_reader));
                    }
                    catch (Exception)
                    {
                    }
                    continue;
                }

                if (xml_reader.NodeType == XmlNodeType.Element && xml_reader.Name == "ENERGY_USPD")
                {
                    // A device with fewer than five attributes, a missing required attribute or a
                    // non-numeric PORT or ROUTE is dropped here. The device constructor reads
                    // attributes only, so the reader stays on the ENERGY_USPD tag, which the
                    // end-tag check below then passes over.
                    try
                    {
                        LIST_USPD.Add(new ENERGY_USPD(xml_reader));
                    }
                    catch (Exception)
                    { 
                    }
                }

                // For a non-empty structure, this matching end tag is the only normal way out of
                // the loop.
                if (xml_reader.NodeType == XmlNodeType.EndElement && xml_reader.Name == "ENERGY_STRUCTURE")
                {
                    return;
                }
            }

            // Reached when the input runs out with no closing ENERGY_STRUCTURE tag, including
            // input that has no ENERGY_STRUCTURE element at all.
            throw new EnergyXmlParserException();
        }
        #endregion

        #region  CollectXML
        /// <summary>
        /// Writes the structure in the element layout the reader expects. Tariffs, TI entries and
        /// objects are sorted in place first, so after a save LIST_TI and LIST_OV stay in the
        /// written order, while devices keep their list order. Each TI also sorts its own meters as
        /// it writes. The caller supplies the writer and anything written around this element.
        /// </summary>
        public void CollectToXml(XmlWriter xml_writer)
        {
            xml_writer.WriteStartElement("ENERGY_STRUCTURE");

            // A null name comes from a read without the attribute; it is left out rather than
            // written as empty.
            if (SERVER_NAME != null)
            {
                xml_writer.WriteAttributeString("SERVER_NAME", SERVER_NAME);
            }

            // Tariffs are written only when a tariff object exists and holds entries, sorted by
            // ascending TariffID. With none, the TARIFF_DESC element is absent and a reload leaves
            // TARIFF_LIST null.
            if (TARIFF_LIST != null && TARIFF_LIST.TariffsList.Count > 0)
            {
                //Сортировка тарифов
                TARIFF_LIST.TariffsList.Sort(TariffSorter);

                // Запись описания тарифов энергетической системы
                TARIFF_DESC.CollectXml(TARIFF_LIST, xml_writer);
            }

            //Сортировка ТИ по идентификатору в АИИСКУЭ
            LIST_TI.Sort(EnergyTiSorter);

            // Пишю ТИ
            for (int i = 0; i < LIST_TI.Count; i++)
            {
                // The TI entries were sorted by SYSTEM_ID_3136 just before this loop; each TI
                // writes its attributes, its PROP and then its meters.
                LIST_TI[i].CollectToXml(xml_writer);
            }

            //Сортировка объектов по идентификатору в АИИСКУЭ
            LIST_OV.Sort(EnergyOvSorter);

            //Пишю объекты
            for (int i = 0; i < LIST_OV.Count; i++)
            {
                // Objects go out in SYSTEM_ID order, and each object writes its positions in list
                // order.
                LIST_OV[i].CollectToXml(xml_writer);
            }

            //Пишю УСПД
            for (int i = 0; i < LIST_USPD.Count; i++)
            {
                // Devices are written last and unsorted; the reader accepts the TI, object and
                // device elements in any order.
                LIST_USPD[i].CollectToXml(xml_writer);
            }
            // With no content at all, the writer emits ENERGY_STRUCTURE self-closed, which the
            // reader's empty-element check handles.
            xml_writer.WriteEndElement();
        }

        /// <summary>
        /// Сортировка тарифов по ID тарифа
        /// </summary>
        /// <param name="t1">Тариф 1</param>
        /// <param name="t2">Тариф 2</param>
        /// <returns></returns>
        private int TariffSorter(TARIFF_DESC.TARIFF t1, TARIFF_DESC.TARIFF t2)
        {
            // Comparison for List.Sort that gives ascending TariffID: for IDs 3 and 1 it returns
            // 1, so tariff 1 is written first. List.Sort is not stable, so tariffs with equal IDs
            // may change places between saves.
            if (t1.TariffID > t2.TariffID)
            {
                return 1;
            }
            else if (t1.TariffID == t2.TariffID)
            {
                return 0;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Сортировка Энергетических модулей
        /// </summary>
        /// <param name="ti1">Энергетический модуль №1</param>
        /// <param name="ti2">Энергетический модуль №2</param>
        /// <returns></returns>
        int EnergyTiSorter(ENERGY_TI ti1, ENERGY_TI ti2)
        {
            // Orders TI entries by SYSTEM_ID_3136 as text, not as a number, so "10" sorts before
            // "9" because the first characters decide. The comparison is culture-sensitive. TI
            // entries read from XML have passed TestTI_Fullness, so PROP_, OTHER and
            // SYSTEM_ID_3136 are set for them.
            return string.Compare(ti1.PROP_.OTHER.SYSTEM_ID_3136, ti2.PROP_.OTHER.SYSTEM_ID_3136);
        }

        int EnergyOvSorter(ENERGY_OV ov1, ENERGY_OV ov2)
        {
            // Orders objects by SYSTEM_ID with the same culture-sensitive text comparison;
            // SYSTEM_ID is not trimmed on read, so leading spaces take part in the order.
            return string.Compare(ov1.PROP.OTHER.SYSTEM_ID, ov2.PROP.OTHER.SYSTEM_ID);
        }
        #endregion

        #region Детектор ТИ

        /// <summary>
        /// Детектор ТИ - первичная проверка ТИ
        /// </summary>
        /// <param name="temp_ti">ТИ</param>
        /// <param name="Usage">Сценарий использования файла конфигурации</param>
        /// <returns></returns>
        private bool TestTI_Fullness(ENERGY_TI temp_ti, EnergyParserXml.EParserUsage Usage)
        {
            // The conditions are tested left to right and the first null rejects the TI, so each
            // member is only read once its holder is known to exist. A TI read without a PROP
            // element keeps a null PROP_, and one whose PROP lacks COEFF or OTHER keeps those
            // null, so such entries fail here. The OTHER strings are read with empty-string
            // fallbacks, so absent address attributes reach this check as empty and pass.
            if ((temp_ti.PROP_ == null) ||
                (temp_ti.PROP_.COEFF == null) ||
                (temp_ti.PROP_.OTHER == null) ||
                (temp_ti.PROP_.OTHER.SYSTEM_ID_3136 == null) ||
                (temp_ti.PROP_.OTHER.SUBSTATION_NAME_3136 == null) ||
                (temp_ti.PROP_.OTHER.MARKIROVKA_3136 == null) ||
                (temp_ti.PROP_.OTHER.LINE_NAME_3136 == null) ||
                (temp_ti.PROP_.OTHER.BARCODE_3136 == null))
            {
                // The rejected TI is not added and no exception is raised, so the caller is not
                // told which entries were left out.
                return false;
            }
           
            return true;
        }

        #endregion

        #region ENERGY_TI
        /// <summary>
        /// Энергетический модуль  
        /// </summary>
        [Serializable, ExcludeObfuscation]
        public class ENERGY_TI
        {
            /// <summary>
            /// Read without a fallback, so a TI element without A_N leaves this null.
            /// </summary>
            public string A_N = "";    // имя
            /// <summary>
            /// Parsed with Convert.ToByte, so only 0 to 255 are accepted; any other value makes the
            /// TI read fail.
            /// </summary>
            public byte ACT;        // признак активности
            /// <summary>
            /// Null after a read that found no PROP element, which TestTI_Fullness rejects; the
            /// default constructor always creates one.
            /// </summary>
            public TI_PROP PROP_;
            /// <summary>
            /// Meters in file order until CollectToXml sorts them by factory number.
            /// </summary>
            public List<ENERGY_METER> LIST_METERS;

            #region Конструкторы

            /// <summary>
            /// Энергетический модуль  
            /// </summary>
            public ENERGY_TI()
            {
                // A TI built in code starts with all four transformation ratios at 1 and empty
                // address strings.
                PROP_ = new TI_PROP();
                LIST_METERS = new List<ENERGY_METER>();
            }

            /// <summary>
            /// Энергетический модуль  
            /// </summary>
            /// <param name="xml_reader">XML файл</param>
            /// <param name="Usage">Сценарий использования файла конфигурации</param>
            public ENERGY_TI(XmlReader xml_reader, EnergyParserXml.EParserUsage Usage)
            {
                // The reader must be on the ENERGY_TI start tag with at least the two attributes
                // CollectToXml writes; otherwise this throws and the structure drops the TI.
                if ((xml_reader.AttributeCount < 2) || (xml_reader.Name != "ENERGY_TI"))
                {
                    throw new EnergyXmlParserException();
                }
                    
                LIST_METERS = new List<ENERGY_METER>();
                // Unlike the meter and its parts, A_N has no empty-string fallback here.
                A_N = xml_reader.GetAttribute("A_N");
                // A missing ACT makes Trim throw, and text such as "256" or "x" makes
                // Convert.ToByte throw; either way the whole TI is lost.
                ACT = Convert.ToByte(xml_reader.GetAttribute("ACT").Trim());

                // Reads until the TI's own end tag; only PROP and ENERGY_METER children are
                // handled, and every other node is skipped.
                while (xml_reader.Read())
                {
                    // Читаю все тэги
                    if (xml_reader.NodeType == XmlNodeType.Element && xml_reader.Name == "PROP")
                    {
                        // TI_PROP reads through the PROP end tag, so the COEFF and OTHER elements
                        // inside it never reach this loop.
                        PROP_ = new TI_PROP(xml_reader);
                        continue;
                    }
                    // A meter is added only after passing TestMeter_Fullness with this TI's Usage.
                    if (xml_reader.NodeType == XmlNodeType.Element && xml_reader.Name == "ENERGY_METER")
                    {
                        try
                        {
                            // The meter gets this TI as ParentTI before any check. A meter that
                            // throws or fails TestMeter_Fullness is left out, and the TI is still
                            // kept. The meter is read from its own subtree, so the reader always
                            // ends on the meter's end tag.
                            using (XmlReader meter_reader = xml_reader.ReadSubtree())
                            {
                                // A new subtree reader starts before the element, so this Read
                                // moves it onto ENERGY_METER for the meter constructor's name
                                // check. Reading through the subtree also keeps the meter's own
                                // PROP children away from the PROP check above.
                                meter_reader.Read();
                                // ParentTI is marked XmlIgnore, so this link exists only in memory
                                // and is set again on every read.
                                ENERGY_METER temp = new ENERGY_METER(meter_reader, this);
                                if (TestMeter_Fullness(temp, Usage))
                                {
                                    // Meters keep file order here; sorting happens only when the
                                    // TI is written.
                                    LIST_METERS.Add(temp);
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                        // The reader now stands on the meter's end tag, which no check in this
                        // loop matches, so the next Read moves past it.
                        continue;
                    }
                    // Returning on the end tag leaves the reader there for the structure's loop,
                    // whose next Read moves past the TI.
                    if (xml_reader.NodeType == XmlNodeType.EndElement && xml_reader.Name == "ENERGY_TI")
                    {
                        return;
                    }
                }
            }
            #endregion
            /// <summary>
            /// Rejects a meter that lacks any part CollectToXml needs or, in Normal usage, has no
            /// TK link. The nulls it looks for come from the meter's XML constructor, which leaves
            /// a part null when its element is absent. A missing DRUMS, CHANELS_VARIABLE or
            /// USPD_METER_CHANNELS element is allowed.
            /// </summary>
            private bool TestMeter_Fullness(ENERGY_METER temp_meter, EnergyParserXml.EParserUsage Usage)
            {
                // The first null found, checked left to right, rejects the meter, so a later
                // member is read only when its holder exists.
                if ((temp_meter.CHANELS_30 == null) ||
                    (temp_meter.CHANELS_30.AI == null) ||
                    (temp_meter.CHANELS_30.AO == null) ||
                    (temp_meter.CHANELS_30.RI == null) ||
                    (temp_meter.CHANELS_30.RO == null) ||
                    (temp_meter.JOURNAL == null) ||
                    (temp_meter.PROP_ == null) ||
                    (temp_meter.PROP_.COEFF == null) ||
                    (temp_meter.PROP_.CONFIG == null) ||
                    (temp_meter.PROP_.INFO == null) ||
                    (temp_meter.PROP_.LINK_PARAM == null) ||
                    (temp_meter.PROP_.OTHER == null))
                {
                    return false;
                }
                 
                // Only Normal usage demands a link object with at least one TK; other usages
                // accept a meter whose link list is empty.
                if (Usage == EnergyParserXml.EParserUsage.Normal)
                {
                    if ((temp_meter.LINK_TO_TK == null)  ||
                        (temp_meter.LINK_TO_TK.LIST_TK.Count == 0))
                    {
                        return false;
                    }
                }
                // Each listed TK must have both its KPK and TK parts, which TK_PROP leaves null
                // when the matching element is missing; one incomplete link rejects the whole
                // meter.
                for (int i = 0; i < temp_meter.LINK_TO_TK.LIST_TK.Count; i++)
                {
                    if ((temp_meter.LINK_TO_TK.LIST_TK[i].PROP_.KPK == null) ||
                        (temp_meter.LINK_TO_TK.LIST_TK[i].PROP_.TK == null))
                    {
                        return false;
                    }
                }

                return true;
            }
            /// <summary>
            /// Запись в XML файл
            /// </summary>
            /// <param name="xml_writer">Файл для записи, XmlWriter</param>
            public void CollectToXml(XmlWriter xml_writer)
            {
                // Writes the TI's A_N and ACT, the two attributes the TI reader requires, followed
                // by PROP and the meters.
                xml_writer.WriteStartElement("ENERGY_TI");
                xml_writer.WriteAttributeString("A_N", A_N);
                // ACT goes out as a plain decimal number, the form Convert.ToByte reads back.
                xml_writer.WriteAttributeString("ACT", ACT.ToString());

                // PROP_ must be set here; a parsed TI has one after TestTI_Fullness, and the
                // default constructor creates one.
                PROP_.CollectToXml(xml_writer);

                //Сортирока счётчиков по серийному номеру
                LIST_METERS.Sort(MeterSorter);

                // Запись счётчиков
                for (int i = 0; i < LIST_METERS.Count; i++)
                {
                    // The meters were just sorted by METER_FACTORY_NUMBER_3082, which reorders
                    // LIST_METERS itself; each meter then writes its whole subtree.
                    LIST_METERS[i].CollectToXml(xml_writer);
                }

                xml_writer.WriteEndElement();
            }

            /// <summary>
            /// Сортировкка счётчиков
            /// </summary>
            /// <param name="m1">Распределённый модуль №1</param>
            /// <param name="m2">Распределённый модуль №2</param>
            /// <returns></returns>
            int MeterSorter(ENERGY_METER m1, ENERGY_METER m2)
            {
                // Text comparison of factory numbers, which the meter reader trims, so "100" sorts
                // before "99". Equal numbers may swap between saves because List.Sort is not
                // stable.
                return string.Compare(m1.PROP_.OTHER.METER_FACTORY_NUMBER_3082, m2.PROP_.OTHER.METER_FACTORY_NUMBER_3082);
            }


            #region Вспомогательные классы

            #region  ТИ

            /// <summary>
            /// Свойства
            /// </summary>
            [Serializable, ExcludeObfuscation]
            public class TI_PROP
            {
                /// <summary>
                /// Transformation ratios; a read leaves this null when PROP has no COEFF child.
                /// </summary>
                public COEFF_TR COEFF;
                /// <summary>
                /// Address strings and feeder settings; a read leaves this null when PROP has no
                /// OTHER child.
                /// </summary>
                public OTHER_PROP OTHER;

                #region Конструкторы
                /// <summary>
                /// Свойства
                /// </summary>
                public TI_PROP()
                {
                    // All four ratios start at 1 for a TI built in code.
                    COEFF = new COEFF_TR(1, 1, 1, 1);
                    OTHER = new OTHER_PROP();
                }

                /// <summary>
                /// Свойства
                /// </summary>
                /// <param name="xml_reader"></param>
                public TI_PROP(XmlReader xml_reader)
                {
                    // The reader must be on the PROP start tag; otherwise the TI read fails.
                    if ((xml_reader.NodeType != XmlNodeType.Element) || (xml_reader.Name != "PROP"))
                    {
                        throw new EnergyXmlParserException();
                    }
                    // Loops to PROP's end tag; COEFF and OTHER read attributes only, so the reader
                    // stays on each of them and the next Read moves on.
                    while (xml_reader.Read())
                    {
                        if (xml_reader.NodeType == XmlNodeType.Element && xml_reader.Name == "COEFF")
                        {
                            COEFF = new COEFF_TR(xml_reader);
                            continue;
                        }
                        if (xml_reader.NodeType == XmlNodeType.Element && xml_reader.Name == "OTHER")
                        {
                            OTHER = new OTHER_PROP(xml_reader);
                            continue;
                        }

                        // Returning here leaves the reader on PROP's end tag for the TI loop.
                        if (xml_reader.NodeType == XmlNodeType.EndElement && xml_reader.Name == "PROP")
                        {
                            return;
                        }
                    }
                }
                
                #endregion
                
                #region CollectToXml
                /// <summary>
                /// Writes COEFF before OTHER; both must be set, which TestTI_Fullness ensures for
                /// parsed entries and the default constructor ensures for new ones.
                /// </summary>
                public void CollectToXml(XmlWriter xml_writer)
                {
                    xml_writer.WriteStartElement("PROP");
                    COEFF.CollectToXml(xml_writer);
                    OTHER.CollectToXml(xml_writer);
                    xml_writer.WriteEndElement();
                }
                #endregion

                #region Вспомогательные классы 1-ого уровня

                /// <summary>
                /// Коэффициенты трансформации
                /// </summary>
                [Serializable, ExcludeObfuscation]
                public class COEFF_TR
                {
                    // Хранение параметров в формате протокола ТК.
                    public TransformKoeff COEFF;
                    /// <summary>
                    /// The four ratios are kept twice, as floats for the XML and in the
                    /// TransformKoeff COEFF. Every constructor fills both, and UpdateCoeff copies
                    /// the floats into COEFF after they change.
                    /// </summary>
                    public float I_PRIMARY_3136;     // значение коэффициента трансформации тока по первичной обмотке ТТ
                    public float I_SECONDARY_3136;   // значение коэффициента трансформации тока по вторичной обмотке ТТ
                    public float U_PRIMARY_3136;     // значение коэффициента трансформации напряжения по первичной обмотке ТН
                    public float U_SECONDARY_3136;   // значение коэффициента трансформации напряжения по вторичной обмотке ТН

                    #region Конструкторы
                    /// <summary>
                    /// Коэффициенты трансформации
                    /// </summary>
                    public COEFF_TR()
                    {
                        // Default ratios of 1, with COEFF built to match them.
                        I_PRIMARY_3136 = 1;
                        I_SECONDARY_3136 = 1;
                        U_PRIMARY_3136 = 1;
                        U_SECONDARY_3136 = 1;

                        // COEFF is filled from the floats so both forms agree from the start;
                        // later changes to the floats need UpdateCoeff.
                        COEFF = new TransformKoeff();
                        COEFF.CurrentPrimaryWinding = I_PRIMARY_3136;
                        COEFF.CurrentSecondaryWinding = I_SECONDARY_3136;
                        COEFF.VoltagePervichnoiObmotki = U_PRIMARY_3136;
                        COEFF.VoltageVtorichnoiObmotki = U_SECONDARY_3136;
                    }

                    /// <summary>
                    /// Коэффициенты трансформации
                    /// </summary>
                    public COEFF_TR(TransformKoeff COEFF_TR)
                    {
                        // Takes the given TransformKoeff as COEFF and copies its four values into
                        // the float fields, the reverse direction of the other constructors.
                        this.COEFF = COEFF_TR;

                        I_PRIMARY_3136 = COEFF.CurrentPrimaryWinding;
                        I_SECONDARY_3136 = COEFF.CurrentSecondaryWinding;
                        U_PRIMARY_3136 = COEFF.VoltagePervichnoiObmotki;
                        U_SECONDARY_3136 = COEFF.VoltageVtorichnoiObmotki;
                    }
                    /// <summary>
                    /// Коэффициенты трансформации
                    /// </summary>
                    /// <param name="I1"></param>
                    /// <param name="I2"></param>
                    /// <param name="U1"></param>
                    /// <param name="U2"></param>
                    public COEFF_TR(float I1, float I2, float U1, float U2)
                    {
                        // Sets the floats first and then builds COEFF from them; TI_PROP's default
                        // constructor passes 1 for all four.
                        this.I_PRIMARY_3136 = I1;
                        this.I_SECONDARY_3136 = I2;
                        this.U_PRIMARY_3136 = U1;
                        this.U_SECONDARY_3136 = U2;

                        COEFF = new TransformKoeff();
                        COEFF.CurrentPrimaryWinding = I_PRIMARY_3136;
                        COEFF.CurrentSecondaryWinding = I_SECONDARY_3136;
                        COEFF.VoltagePervichnoiObmotki = U_PRIMARY_3136;
                        COEFF.VoltageVtorichnoiObmotki = U_SECONDARY_3136;
                    }

                    /// <summary>
                    /// Коэффициенты трансформации
                    /// </summary>
                    /// <param name="xml_reader"></param>
                    public COEFF_TR(XmlReader xml_reader)
                    {
                        // Needs the COEFF start tag and at least the four attributes CollectToXml
                        // writes.
                        if ((xml_reader.AttributeCount < 4) || (xml_reader.Name != "COEFF"))
                        {
                            throw new EnergyXmlParserException();
                        }

                        // A missing attribute makes Trim throw and ends the TI read; a value such
                        // as "5" becomes 5.0.
                        I_PRIMARY_3136 = Convert.ToSingle(xml_reader.GetAttribute("I_PRIMARY_3136").Trim());
                        I_SECONDARY_3136 = Convert.ToSingle(xml_reader.GetAttribute("I_SECONDARY_3136").Trim());
                        U_PRIMARY_3136 = Convert.ToSingle(xml_reader.GetAttribute("U_PRIMARY_3136").Trim());
                        U_SECONDARY_3136 = Convert.ToSingle(xml_reader.GetAttribute("U_SECONDARY_3136").Trim());

                        // COEFF is rebuilt from the parsed floats, so both forms hold the same
                        // ratios after a read.
                        COEFF = new TransformKoeff();
                        COEFF.CurrentPrimaryWinding = I_PRIMARY_3136;
                        COEFF.CurrentSecondaryWinding = I_SECONDARY_3136;
                        COEFF.VoltagePervichnoiObmotki = U_PRIMARY_3136;
                        COEFF.VoltageVtorichnoiObmotki = U_SECONDARY_3136;
                    }
                    #endregion

                    /// <summary>
                    /// Обновить необходимые свойства с текущих параметров.
                    /// </summary>
                    public void UpdateCoeff()
                    {
                        // Call after changing any of the four float fields, since only the floats
                        // are written by CollectToXml and COEFF would otherwise keep the old
                        // ratios.
                        COEFF.CurrentPrimaryWinding = I_PRIMARY_3136;
                        COEFF.CurrentSecondaryWinding = I_SECONDARY_3136;
                        COEFF.VoltagePervichnoiObmotki = U_PRIMARY_3136;
                        COEFF.VoltageVtorichnoiObmotki = U_SECONDARY_3136;
                    }

                    /// <summary>
                    /// Записать в XML файл
                    /// </summary>
                    /// <param name="xml_writer"></param>
                    public void CollectToXml(XmlWriter xml_writer)
                    {
                        // Only the floats are written; COEFF is rebuilt from them on read.
                        xml_writer.WriteStartElement("COEFF");
                        // The "R" format keeps the full value, under the current culture that the
                        // reader also parses with, so fractions survive a save and reload.
                        xml_writer.WriteAttributeString("I_PRIMARY_3136", I_PRIMARY_3136.ToString("R"));
                        xml_writer.WriteAttributeString("I_SECONDARY_3136", I_SECONDARY_3136.ToString("R"));
                        xml_writer.WriteAttributeString("U_PRIMARY_3136", U_PRIMARY_3136.ToString("R"));
                        xml_writer.WriteAttributeString("U_SECONDARY_3136", U_SECONDARY_3136.ToString("R"));
                        xml_writer.WriteEndElement();
                    }
                }

                /// <summary>
                /// Дополнительные параметры
                /// </summary>
                [Serializable, ExcludeObfuscation]
                public class OTHER_PROP
                {
                    /// <summary>
                    /// These three numbers are optional on read and stay 0 when absent, but
                    /// CollectToXml always writes them.
                    /// </summary>
                    public int VOLTAGE;                     // напряжение фидера
                    public int SECTION_NUMBER;              // номер секции
                    public int INVERSE_CHANNELS;            // инверсия каналов

                    //address
                    public string SUBSTATION_NAME_3136 = "";    // путь к объекту
                    public string LINE_NAME_3136 = "";          // путь к присоединению 
                    public string MARKIROVKA_3136 = "";        //  маркировка
                    public string BARCODE_3136 = "";        // штрихкод
                    /// <summary>
                    /// The only one of these strings trimmed on read; EnergyTiSorter orders TI
                    /// entries by it.
                    /// </summary>
                    public string SYSTEM_ID_3136 = "";      // идентификатор в АИИСКУЭ

                    /// <summary>
                    /// Boolean view of INVERSE_CHANNELS: any positive value reads as true, zero or
                    /// a negative value as false. Setting it stores 1 or 0, so a stored 2 becomes 1
                    /// once it is set to true.
                    /// </summary>
                    public bool INVERSE_CHANNELS_BOOL
                    {
                        get { return INVERSE_CHANNELS > 0; }
                        set { INVERSE_CHANNELS = value ? 1 : 0; }
                    }

                    #region Конструкторы

                    /// <summary>
                    /// Дополнительные параметры
                    /// </summary>
                    public OTHER_PROP()
                    {
                    }

                    /// <summary>
                    /// Дополнительные параметры
                    /// </summary>
                    /// <param name="xml_reader"></param>
                    public OTHER_PROP(XmlReader xml_reader)
                    {
                        // Needs the OTHER start tag and at least four attributes, although
                        // CollectToXml writes eight; which four are present is not checked.
                        if ((xml_reader.AttributeCount < 4) || (xml_reader.Name != "OTHER"))
                        {
                            throw new EnergyXmlParserException();
                        }
                        // Missing address attributes become empty strings, so none of these five
                        // fields is null after this constructor.
                        SUBSTATION_NAME_3136 = xml_reader.GetAttribute("SUBSTATION_NAME_3136") ?? "";
                        LINE_NAME_3136 = xml_reader.GetAttribute("LINE_NAME_3136") ?? "";
                        MARKIROVKA_3136 = xml_reader.GetAttribute("MARKIROVKA_3136") ?? "";
                        BARCODE_3136 = xml_reader.GetAttribute("BARCODE_3136") ?? "";
                        // Trimming means " 42 " is stored as "42".
                        SYSTEM_ID_3136 = xml_reader.GetAttribute("SYSTEM_ID_3136") == null ? "" : xml_reader.GetAttribute("SYSTEM_ID_3136").Trim();

                        #region Необязательные параметры
                        string temp;
                        temp = null;
                        // Each optional number is parsed only when its attribute is present; an
                        // empty attribute is not null, so it reaches Convert.ToInt32 and throws,
                        // which drops the TI.
                        temp = xml_reader.GetAttribute("VOLTAGE");
                        if (temp != null)
                        {
                            // Convert.ToInt32 accepts surrounding spaces but not other text;
                            // something like "10kV" ends the TI read.
                            VOLTAGE = Convert.ToInt32(temp);
                        }
                        temp = null;
                        temp = xml_reader.GetAttribute("SECTION_NUMBER");
                        if (temp != null)
                        {
                            SECTION_NUMBER = Convert.ToInt32(temp);
                        }
                        temp = null;
                        temp = xml_reader.GetAttribute("INVERSE_CHANNELS");
                        if (temp != null)
                        {
                            INVERSE_CHANNELS = Convert.ToInt32(temp);
                        }
                        #endregion
                    }
                    #endregion

                    #region CollectionToXml

                    /// <summary>
                    /// Writes all eight attributes, including the optional numbers even when they
                    /// are 0, so a saved file always carries them.
                    /// </summary>
                    public void CollectToXml(XmlWriter xml_writer)
                    {
                        xml_writer.WriteStartElement("OTHER");
                        xml_writer.WriteAttributeString("SUBSTATION_NAME_3136", SUBSTATION_NAME_3136);
                        xml_writer.WriteAttributeString("LINE_NAME_3136", LINE_NAME_3136);
                        xml_writer.WriteAttributeString("MARKIROVKA_3136", MARKIROVKA_3136);
                        xml_writer.WriteAttributeString("BARCODE_3136", BARCODE_3136);
                        xml_writer.WriteAttributeString("SYSTEM_ID_3136", SYSTEM_ID_3136);
                        xml_writer.WriteAttributeString("VOLTAGE", VOLTAGE.ToString());
                        xml_writer.WriteAttributeString("SECTION_NUMBER", SECTION_NUMBER.ToString());
                        xml_writer.WriteAttributeString("INVERSE_CHANNELS", INVERSE_CHANNELS.ToString());
                        xml_writer.WriteEndElement();
                    }
                    #endregion

                }
                #endregion
            }
            #endregion

            #region Классы энергетических модулей
            #region Классы 1-ого уровня

            /// <summary>
            /// Классы 1-ого уровня
            /// </summary>
            [Serializable, ExcludeObfuscation]
            public class ENERGY_METER
            {
                public string A_N = "";    // имя
                public byte ACT;        // признак активности
                public DateTime START_DATETIME;     // время начал действия паараметров
                public DateTime FINISH_DATETIME;    // время окончания действия параметров
                /// <summary>
                /// Null after a read with no PROP child, which TestMeter_Fullness rejects.
                /// </summary>
                public METER_PROP PROP_;
                /// <summary>
                /// Required by TestMeter_Fullness; null when no JOURNAL element was read.
                /// </summary>
                public METER_JOURNAL JOURNAL;
                /// <summary>
                /// TK links; required and non-empty only in Normal usage.
                /// </summary>
                public METER_LINK_TO_TK LINK_TO_TK;
                /// <summary>
                /// Optional; CollectToXml skips it when null.
                /// </summary>
                public CHANNEL_QUALITY DRUMS;
                /// <summary>
                /// Optional; the default constructor leaves it null and CollectToXml writes it only
                /// when set.
                /// </summary>
                public METER_CHANELS_VARIABLE CHANELS_VARIABLE;
                /// <summary>
                /// Required with all four of AI, AO, RI and RO, and always written.
                /// </summary>
                public CHANNEL_QUALITY CHANELS_30;
                /// <summary>
                /// Optional and null by default; written only when set.
                /// </summary>
                public USPD_METER_CHANNELS USPD_CHANNELS;
                /// <summary>
                /// Back-reference to the owning TI, set by the XML constructor; XmlIgnore makes
                /// XmlSerializer skip it, and the CollectToXml path does not write it either.
                /// </summary>
                [System.Xml.Serialization.XmlIgnore]
                public ENERGY_TI ParentTI;

                #region Конструкторы

                /// <summary>
                /// Классы 1-ого уровня
                /// </summary>
                public ENERGY_METER()
                {
                    // A meter built in code is active and has every part TestMeter_Fullness looks
                    // for, though its link list starts empty, which Normal usage would reject.
                    ACT = 1;    // по умолчанию - активный
                    START_DATETIME = new DateTime(1900, 1, 1);
                    FINISH_DATETIME = new DateTime(2100, 1, 1);

                    PROP_ = new METER_PROP();
                    JOURNAL = new METER_JOURNAL();
                    LINK_TO_TK = new METER_LINK_TO_TK();
                    DRUMS = new CHANNEL_QUALITY();
                    // CHANELS_VARIABLE and USPD_CHANNELS stay null, so CollectToXml leaves both
                    // out.
                    CHANELS_VARIABLE = null;
                    CHANELS_30 = new CHANNEL_QUALITY();
                    USPD_CHANNELS = null;
                }

                /// <summary>
                /// Классы 1-ого уровня
                /// </summary>
                /// <param name="xml_reader"></param>
                /// <param name="ParentTI"></param>
                public ENERGY_METER(XmlReader xml_reader, ENERGY_TI ParentTI)
                {
                    this.ParentTI = ParentTI;

                    // Needs the ENERGY_METER start tag and at least the four attributes
                    // CollectToXml writes: A_N, ACT and the two times.
                    if ((xml_reader.Name != "ENERGY_METER") || (xml_reader.AttributeCount < 4))
                    {
                        throw new EnergyXmlParserException();
                    }

                    // Unlike the TI, the meter's A_N falls back to an empty string.
                    A_N = xml_reader.GetAttribute("A_N") ?? "";
                    // A missing or out-of-range ACT throws, and the TI drops this meter.
                    ACT = Convert.ToByte(xml_reader.GetAttribute("ACT").Trim());

                    // The culture is fixed rather than taken from the machine, so the time strings
                    // parse the same way everywhere; CollectToXml uses the same culture and
                    // pattern.
                    IFormatProvider rusCulture = new System.Globalization.CultureInfo("en-US", true);

                    // The pattern needs a two-digit day and month, a four-digit year and 24-hour
                    // time with seconds, and '/' is the en-US date separator. A missing attribute
                    // or any other shape throws and drops the meter.
                    START_DATETIME = DateTime.ParseExact(xml_reader.GetAttribute("START_DATETIME"), "dd/MM/yyyy HH:mm:ss", rusCulture, System.Globalization.DateTimeStyles.NoCurrentDateDefault);
                    FINISH_DATETIME = DateTime.ParseExact(xml_reader.GetAttribute("FINISH_DATETIME"), "dd/MM/yyyy HH:mm:ss", rusCulture, System.Globalization.DateTimeStyles.NoCurrentDateDefault);

                    // Loops to the meter's end tag, the last node the subtree reader yields;
                    // unknown children are skipped, and a repeated child replaces the one read
                    // before it.
                    while (xml_reader.Read())
                    {
                        if (xml_reader.NodeType == XmlNodeType.Element && xml_reader.Name == "PROP")
                        {
                            // METER_PROP reads through PROP's end tag, so its five parts never
                            // reach this loop.
                            PROP_ = new METER_PROP(xml_reader);
                            continue;
                        }
                        if (xml_reader.NodeType == XmlNodeType.Element && xml_reader.Name == "JOURNAL")
                        {
                            JOURNAL = new METER_JOURNAL(xml_reader);
                            continue;
                        }
                        if (xml_reader.NodeType == XmlNodeType.Element && xml_reader.Name == "LINK_TO_TK")
                        {
                            // An empty LINK_TO_TK element gives a link object with an empty list,
                            // which Normal usage rejects.
                            LINK_TO_TK = new METER_LINK_TO_TK(xml_reader);
                            continue;
                        }
                        if (xml_reader.NodeType == XmlNodeType.Element && xml_reader.Name == "DRUMS")
                        {
                            // DRUMS and CHANELS_30 share CHANNEL_QUALITY; the element name is
                            // passed in so its end-tag check knows which element to stop at.
                            DRUMS = new CHANNEL_QUALITY(xml_reader, "DRUMS");
                            continue;
                        }
                        if (xml_reader.NodeType == XmlNodeType.Element && xml_reader.Name == "CHANELS_VARIABLE")
                        {
                            // METER_CHANELS_VARIABLE reads through its own end tag, so the PROP
                            // inside it is not taken for the meter's PROP by the check above.
                            CHANELS_VARIABLE = new METER_CHANELS_VARIABLE(xml_reader);
                            continue;
                        }
                        if (xml_reader.NodeType == XmlNodeType.Element && xml_reader.Name == "CHANELS_30")
                        {
                            CHANELS_30 = new CHANNEL_QUALITY(xml_reader, "CHANELS_30");
                            continue;
                        }
                        if (xml_reader.NodeType == XmlNodeType.Element && xml_reader.Name == "USPD_METER_CHANNELS")
                        {
                            // USPD_METER_CHANNELS reads attributes only, so the reader stays on
                            // this element and the next Read moves past it.
                            USPD_CHANNELS = new USPD_METER_CHANNELS(xml_reader);
                            continue;
                        }
                        if (xml_reader.NodeType == XmlNodeType.EndElement && xml_reader.Name == "ENERGY_METER")
                        {
                            return;
                        }
                    }
                }
                #endregion

                #region CollectXml

                /// <summary>
                /// Writes the meter's four attributes and its children. The times use the pattern
                /// the reader requires, which has no fraction of a second, so milliseconds are lost
                /// on a save and reload.
                /// </summary>
                public void CollectToXml(XmlWriter xml_writer)
                {
                    xml_writer.WriteStartElement("ENERGY_METER");
                    xml_writer.WriteAttributeString("A_N", A_N);
                    xml_writer.WriteAttributeString("ACT", ACT.ToString());

                    IFormatProvider rusCulture = new System.Globalization.CultureInfo("en-US", true);

                    xml_writer.WriteAttributeString("START_DATETIME", START_DATETIME.ToString("dd/MM/yyyy HH:mm:ss", rusCulture));
                    xml_writer.WriteAttributeString("FINISH_DATETIME", FINISH_DATETIME.ToString("dd/MM/yyyy HH:mm:ss", rusCulture));

                    // The children are written in a fixed order, although the reader accepts them
                    // in any order. PROP_, JOURNAL, LINK_TO_TK and CHANELS_30 must be non-null;
                    // DRUMS is written only when the meter has it.
                    PROP_.CollectToXml(xml_writer);
                    // For a parsed meter, TestMeter_Fullness has already ensured JOURNAL,
                    // LINK_TO_TK and CHANELS_30 exist.
                    JOURNAL.CollectToXml(xml_writer);
                    // An empty LIST_TK is written as a self-closing LINK_TO_TK, which its reader
                    // handles with the empty-element check.
                    LINK_TO_TK.CollectToXml(xml_writer);
                    if (DRUMS != null)
                    {
                        DRUMS.CollectToXml(xml_writer, "DRUMS");
                    }
                    if (CHANELS_VARIABLE != null)
                    {
                        CHANELS_VARIABLE.CollectToXml(xml_writer);
                    }
                    CHANELS_30.CollectToXml(xml_writer, "CHANELS_30");

                    if (USPD_CHANNELS != null)
                    {
                        USPD_CHANNELS.CollectToXml(xml_writer);
                    }
                    xml_writer.WriteEndElement();
                }

                /// <summary>
                /// Identifies счетчик in output
                /// </summary>
                /// <returns></returns>
                public override string ToString()
                {
                    // Text for display: the type name and factory number when a factory number is
                    // set, otherwise the default object text. A parsed meter's OTHER part has a
                    // non-null factory number, because its reader falls back to an empty string.
                    if (PROP_.OTHER.METER_FACTORY_NUMBER_3082 != null)
                        return "Счетчик " + Quarerio.Energy.Common.Manage_Energy_Meter.MeterTypeToString(PROP_.OTHER.METER_TYPE_3082) + " серийный номер " + PROP_.OTHER.METER_FACTORY_NUMBER_3082;
                    else
                        return base.ToString();
                }

                #endregion
                #region Вспомогательные классы 2-ого уровня ЭМ

                /// <summary>
                /// Свойства
                /// </summary>
                [Serializable, ExcludeObfuscation]
                public class METER_PROP
                {
                    /// <summary>
                    /// Each of these five parts is null after a read whose PROP lacks the matching
                    /// element; TestMeter_Fullness then rejects the meter.
                    /// </summary>
                    public METER_CONFIG CONFIG;
                    public METER_LINK_PARAM LINK_PARAM;
                    public METER_INFO INFO;
                    public METER_OTHER OTHER;
                    public METER_COEFF COEFF;

                    #region Конструкторы

                    /// <summary>
                    /// Свойства
                    /// </summary>
                    public METER_PROP()
                    {

                        // A property set built in code gets every part, including the default link
                        // settings and meter type those classes' constructors assign.
                        CONFIG = new METER_CONFIG();
                        LINK_PARAM = new METER_LINK_PARAM();
                        INFO = new METER_INFO();
                        OTHER = new METER_OTHER();
                        COEFF = new METER_COEFF();
                    }

                    /// <summary>
                    /// Свойства
                    /// </summary>
                    /// <param name="xml_reader"></param>
                    public METER_PROP(XmlReader xml_reader)
                    {
                        // The meter loop calls this only on a PROP start tag, so this check fails
                        // only when it is called from elsewhere.
                        if ((xml_reader.NodeType != XmlNodeType.Element) || (xml_reader.Name != "PROP"))
                        {
                            throw new EnergyXmlParserException();
                        }

                        // All five children read attributes only, so the loop dispatches by name
                        // until PROP's end tag.
                        while (xml_reader.Read())
                        {
                            if (xml_reader.NodeType == XmlNodeType.Element && xml_reader.Name == "CONFIG")
                            {
                                CONFIG = new METER_CONFIG(xml_reader);
                                continue;
                            }
                            if (xml_reader.NodeType == XmlNodeType.Element && xml_reader.Name == "LINK_PARAM")
                            {
                                LINK_PARAM = new METER_LINK_PARAM(xml_reader);
                                continue;
                            }
                            if (xml_reader.NodeType == XmlNodeType.Element && xml_reader.Name == "INFO")
                            {
                                INFO = new METER_INFO(xml_reader);
                                continue;
                            }
                            if (xml_reader.NodeType == XmlNodeType.Element && xml_reader.Name == "OTHER")
                            {
                                OTHER = new METER_OTHER(xml_reader);
                                continue;
                            }
                            if (xml_reader.NodeType == XmlNodeType.Element && xml_reader.Name == "COEFF")
                            {
                                COEFF = new METER_COEFF(xml_reader);
                                continue;
                            }
                            if (xml_reader.NodeType == XmlNodeType.EndElement && xml_reader.Name == "PROP")
                            {
                                return;
                            }
                        }
                    }
                    #endregion

                    #region CollectXml
                    /// <summary>
                    /// Writes the five parts in a fixed order; the reader accepts them in any
                    /// order.
                    /// </summary>
                    public void CollectToXml(XmlWriter xml_writer)
                    {
                        xml_writer.WriteStartElement("PROP");
                        CONFIG.CollectToXml(xml_writer);
                        LINK_PARAM.CollectToXml(xml_writer);
                        INFO.CollectToXml(xml_writer);
                        OTHER.CollectToXml(xml_writer);
                        COEFF.CollectToXml(xml_writer);
                        xml_writer.WriteEndElement();
                    }
                    #endregion

                    #region Вспомогательные классы 3-ого уровня

                    #region Свойства

                    #region Конфигурация
                    /// <summary>
                    /// Конфигурация
                    /// </summary>
                    [Serializable, ExcludeObfuscation]
                    public class METER_CONFIG
                    {
                        public string METER_PROFILE_CONFIGURATION_3082 = "";    // строка профиля настроек в формате Base64

                        #region Конструкторы

                        /// <summary>
                        /// Конфигурация
                        /// </summary>
                        public METER_CONFIG()
                        {
                        }

                        /// <summary>
                        /// Конфигурация
                        /// </summary>
                        /// <param name="xml_reader"></param>
                        public METER_CONFIG(XmlReader xml_reader)
                        {
                            // Needs the CONFIG start tag with at least one attribute; the profile
                            // string is stored as text and not decoded here.
                            if ((xml_reader.AttributeCount < 1) || (xml_reader.Name != "CONFIG"))
                            {
                                throw new EnergyXmlParserException();
                            }

                            METER_PROFILE_CONFIGURATION_3082 = xml_reader.GetAttribute("METER_PROFILE_CONFIGURATION_3082") ?? "";
                        }

                        #endregion

                        #region CollectXml
                        public void CollectToXml(XmlWriter xml_writer)
                        {
                            xml_writer.WriteStartElement("CONFIG");
                            xml_writer.WriteAttributeString("METER_PROFILE_CONFIGURATION_3082", METER_PROFILE_CONFIGURATION_3082);
                            xml_writer.WriteEndElement();
                        }
                        #endregion
                    }
                    #endregion

                    #region Параметры связи
                    /// <summary>
                    /// Параметры связи
                    /// </summary>
                    [Serializable, ExcludeObfuscation]
                    public class METER_LINK_PARAM
                    {
                        private short _METER_LINK_PARAMS_3082;    // параметры интерфейса связи
                        /// <summary>
                        /// Unpacked view of the same link settings. The two properties below keep
                        /// it in step with the packed short, and only the short is written to XML.
                        /// </summary>
                        private LinkParams METER_LINK_PARAMS_3082_protocol;
                        public string METER_LINK_NUMBER_3082 = "";   // номер телефона
                        public string METER_PASSWORD_3082 = "";       // пароль

                        /// <summary>
                        /// Going through the property fills the unpacked view too: 0x06 unpacks to
                        /// BaudRate 6 with Parity, DataBits and StopBits all 0.
                        /// </summary>
                        public METER_LINK_PARAM()
                        {
                            METER_LINK_PARAMS_3082 = 0x06;    //параметры по умлчанию
                        }

                        /// <summary>
                        /// Setting this repacks the four settings into the short: the low bits hold
                        /// BaudRate, Parity is shifted up by 5, and DataBits and StopBits form the
                        /// next byte. With numeric values BaudRate 6, Parity 1, DataBits 3 and
                        /// StopBits 1, the short becomes 6 | 0x20 | 0x700 = 0x726, that is 1830.
                        /// </summary>
                        public LinkParams METER_LINK_PARAMS_3082_PROTOCOL_FORMAT
                        {
                            get { return METER_LINK_PARAMS_3082_protocol; }
                            set
                            {
                                METER_LINK_PARAMS_3082_protocol = value;
                                _METER_LINK_PARAMS_3082 = (short)((byte)METER_LINK_PARAMS_3082_protocol.Parity << 5 | (byte)METER_LINK_PARAMS_3082_protocol.BaudRate | (((byte)METER_LINK_PARAMS_3082_protocol.StopBits << 2) | (byte)METER_LINK_PARAMS_3082_protocol.DataBits) << 8);
                            }
                        }

                        /// <summary>
                        /// Setting the short unpacks it: BaudRate from bits 0 to 3, Parity from
                        /// (value &amp; 0xF0) &gt;&gt; 5, DataBits from bits 8 and 9 and StopBits
                        /// from bits 10 and 11. For example 1830 (0x726) unpacks to 6, 1, 3 and 1,
                        /// the inverse of the packing above.
                        /// </summary>
                        public short METER_LINK_PARAMS_3082
                        {
                            get { return _METER_LINK_PARAMS_3082; }
                            set
                            {
                                _METER_LINK_PARAMS_3082 = value;
                                METER_LINK_PARAMS_3082_protocol.BaudRate = (LinkBaudRate)(_METER_LINK_PARAMS_3082 & 0x00F);
                                METER_LINK_PARAMS_3082_protocol.Parity = (LinkParity)((_METER_LINK_PARAMS_3082 & 0x0F0) >> 5);
                                METER_LINK_PARAMS_3082_protocol.DataBits = (LinkDataBits)((_METER_LINK_PARAMS_3082 >> 8) & 0x003);
                                METER_LINK_PARAMS_3082_protocol.StopBits = (LinkStopBits)((_METER_LINK_PARAMS_3082 >> 10) & 0x003);
                            }
                        }   // Свойства интерфейса пользователя

                        #region Конструкторы

                        /// <summary>
                        /// Параметры связи
                        /// </summary>
                        /// <param name="xml_reader"></param>
                        public METER_LINK_PARAM(XmlReader xml_reader)
                        {
                            // Needs LINK_PARAM with at least three attributes; the packed value is
                            // assigned through the property, so the unpacked view is filled as
                            // well.
                            if ((xml_reader.AttributeCount < 3) || (xml_reader.Name != "LINK_PARAM"))
                            {
                                throw new EnergyXmlParserException();
                            }

                            // Convert.ToInt16 accepts only -32768 to 32767, so "40000" overflows
                            // and drops the meter.
                            METER_LINK_PARAMS_3082 = Convert.ToInt16(xml_reader.GetAttribute("METER_LINK_PARAMS_3082").Trim());
                            METER_LINK_NUMBER_3082 = xml_reader.GetAttribute("METER_LINK_NUMBER_3082") ?? "";
                            METER_PASSWORD_3082 = xml_reader.GetAttribute("METER_PASSWORD_3082") ?? "";
                        }

                        #endregion

                        #region CollectXml

                        /// <summary>
                        /// Writes only the packed short, so a change to the unpacked settings
                        /// reaches the file only through its property setter or the Set methods
                        /// below.
                        /// </summary>
                        internal void CollectToXml(XmlWriter xml_writer)
                        {
                            xml_writer.WriteStartElement("LINK_PARAM");
                            xml_writer.WriteAttributeString("METER_LINK_PARAMS_3082", _METER_LINK_PARAMS_3082.ToString());
                            xml_writer.WriteAttributeString("METER_LINK_NUMBER_3082", METER_LINK_NUMBER_3082);
                            xml_writer.WriteAttributeString("METER_PASSWORD_3082", METER_PASSWORD_3082);
                            xml_writer.WriteEndElement();
                        }

                        #endregion

                        /// <summary>
                        /// Each Set method reads the unpacked settings, changes one of them and
                        /// assigns the whole value back through the property, which repacks the
                        /// short. Changing a field of the returned value alone would leave the
                        /// short, and so the saved file, unchanged.
                        /// </summary>
                        public void SetBaudRate(LinkBaudRate b)
                        {
                            LinkParams lp = METER_LINK_PARAMS_3082_PROTOCOL_FORMAT;   // Получаем текущее состояние
                            lp.BaudRate = b;    // Заменяем требуемый параметр
                            METER_LINK_PARAMS_3082_PROTOCOL_FORMAT = lp;    // Помещаем в свойство
                        }

                        /// <summary>
                        /// Same pattern for parity; the other three settings keep their current
                        /// values.
                        /// </summary>
                        public void SetParity(LinkParity p)
                        {
                            LinkParams lp = METER_LINK_PARAMS_3082_PROTOCOL_FORMAT;   // Получаем текущее состояние
                            lp.Parity = p;    // Заменяем требуемый параметр
                            METER_LINK_PARAMS_3082_PROTOCOL_FORMAT = lp;    // Помещаем в свойство
                        }

                        public void SetDataBits(LinkDataBits d)
                        {
                            LinkParams lp = METER_LINK_PARAMS_3082_PROTOCOL_FORMAT;   // Получаем текущее состояние
                            lp.DataBits = d;    // Заменяем требуемый параметр
                            METER_LINK_PARAMS_3082_PROTOCOL_FORMAT = lp;    // Помещаем в свойство
                        }

                        public void SetStopBits(LinkStopBits s)
                        {
                            LinkParams lp = METER_LINK_PARAMS_3082_PROTOCOL_FORMAT;   // Получаем текущее состояние
                            lp.StopBits = s;    // Заменяем требуемый параметр
                            METER_LINK_PARAMS_3082_PROTOCOL_FORMAT = lp;    // Помещаем в свойство
                        }


                    }
                    #endregion

                    #region Информация
                    /// <summary>
                    /// Информация
                    /// </summary>
                    [Serializable, ExcludeObfuscation]
                    public class METER_INFO
                    {
                        public string SUBSTATION_NAME_3082 = "";    // имя подстанции
                        public string MESTO_USTANOVKI_3082 = "";    // место установки
                        public string LINE_NAME_3082 = "";          // наименование линии
                        public string MARKIROVKA_3082 = "";         // маркировка
                        public string BARCODE_3082 = "";            // штрихкод

                        #region Конструкторы

                        /// <summary>
                        /// Информация
                        /// </summary>
                        public METER_INFO()
                        {
                        }

                        /// <summary>
                        /// Информация
                        /// </summary>
                        /// <param name="xml_reader"></param>
                        public METER_INFO(XmlReader xml_reader)
                        {
                            // Needs INFO with at least the five attributes CollectToXml writes;
                            // any that are still missing become empty strings.
                            if ((xml_reader.AttributeCount < 5) || (xml_reader.Name != "INFO"))
                            {
                                throw new EnergyXmlParserException();
                            }

                            SUBSTATION_NAME_3082 = xml_reader.GetAttribute("SUBSTATION_NAME_3082") ?? "";
                            MESTO_USTANOVKI_3082 = xml_reader.GetAttribute("MESTO_USTANOVKI_3082") ?? "";
                            LINE_NAME_3082 = xml_reader.GetAttribute("LINE_NAME_3082") ?? "";
                            MARKIROVKA_3082 = xml_reader.GetAttribute("MARKIROVKA_3082") ?? "";
                            BARCODE_3082 = xml_reader.GetAttribute("BARCODE_3082") ?? "";
                        }

                        #endregion

                        #region CollectXml
                        internal void CollectToXml(XmlWriter xml_writer)
                        {
                            xml_writer.WriteStartElement("INFO");
                            xml_writer.WriteAttributeString("SUBSTATION_NAME_3082", SUBSTATION_NAME_3082);
                            xml_writer.WriteAttributeString("MESTO_USTANOVKI_3082", MESTO_USTANOVKI_3082);
                            xml_writer.WriteAttributeString("LINE_NAME_3082", LINE_NAME_3082);
                            xml_writer.WriteAttributeString("MARKIROVKA_3082", MARKIROVKA_3082);
                            xml_writer.WriteAttributeString("BARCODE_3082", BARCODE_3082);
                            xml_writer.WriteEndElement();
                        }
                        #endregion
                    }
                    #endregion

                    #region Разное
                    /// <summary>
                    /// Разное
                    /// </summary>
                    [Serializable, ExcludeObfuscation]
                    public class METER_OTHER
                    {
                        public int METER_TYPE_3082;                           // тип счетчика
                        public string METER_MODIFICATION_3082 = "";               // модификация счетчика
                        public string METER_FACTORY_NUMBER_3082 = "";             // заводской номер
                        public DateTime IN_DT_3082;                 // время начала действия параметров
                        public DateTime OUT_DT_3082;                // время окончания действия параметров
                        public string TIME_ZONE_3082 = "";                        // номер часового пояса
                        public string TARIFF_ID = string.Empty;                   // Идентификатор тарифа
                        public string PUSH_PARAMS = string.Empty;                 // Параметры PUSH

                        #region Конструкторы

                        /// <summary>
                        /// Разное
                        /// </summary>
                        public METER_OTHER()
                        {
                            // Default type number for a meter built in code; ToString turns this
                            // number into a name through Manage_Energy_Meter.
                            METER_TYPE_3082 = 2005;

                            // Same default start and finish bounds as the meter's own
                            // START_DATETIME and FINISH_DATETIME.
                            IN_DT_3082 = new DateTime(1900, 1, 1);
                            OUT_DT_3082 = new DateTime(2100, 1, 1);
                        }

                        /// <summary>
                        /// Разное
                        /// </summary>
                        /// <param name="xml_reader"></param>
                        public METER_OTHER(XmlReader xml_reader)
                        {
                            // Needs OTHER with at least the six attributes always written;
                            // TARIFF_ID and PUSH_PARAMS are extra and optional.
                            if ((xml_reader.AttributeCount < 6) || (xml_reader.Name != "OTHER"))
                            {
                                throw new EnergyXmlParserException();
                            }

                            // A missing or non-numeric type drops the meter.
                            METER_TYPE_3082 = Convert.ToInt32(xml_reader.GetAttribute("METER_TYPE_3082").Trim());
                            METER_MODIFICATION_3082 = xml_reader.GetAttribute("METER_MODIFICATION_3082") ?? "";
                            // Trimmed because MeterSorter orders meters by this text; a missing
                            // attribute gives an empty string rather than null.
                            METER_FACTORY_NUMBER_3082 = (xml_reader.GetAttribute("METER_FACTORY_NUMBER_3082") ?? "").Trim();

                            IFormatProvider rusCulture = new System.Globalization.CultureInfo("en-US", true);

                            // Same fixed en-US culture and pattern as the meter's own times; a
                            // missing or differently shaped value drops the meter.
                            IN_DT_3082 = DateTime.ParseExact(xml_reader.GetAttribute("IN_DT_3082"), "dd/MM/yyyy HH:mm:ss", rusCulture, System.Globalization.DateTimeStyles.NoCurrentDateDefault);
                            OUT_DT_3082 = DateTime.ParseExact(xml_reader.GetAttribute("OUT_DT_3082"), "dd/MM/yyyy HH:mm:ss", rusCulture, System.Globalization.DateTimeStyles.NoCurrentDateDefault);

                            TIME_ZONE_3082 = xml_reader.GetAttribute("TIME_ZONE_3082") ?? "";

                            // Absent optional attributes keep the empty default, and CollectToXml
                            // writes them only when non-empty, so absent and empty end up in the
                            // same state after a save and reload.
                            if (xml_reader.GetAttribute("TARIFF_ID") != null) TARIFF_ID = xml_reader.GetAttribute("TARIFF_ID");
                            if (xml_reader.GetAttribute("PUSH_PARAMS") != null) PUSH_PARAMS = xml_reader.GetAttribute("PUSH_PARAMS");
                        }
                        #endregion

                        #region CollectXml
                        internal void CollectToXml(XmlWriter xml_writer)
                        {
                            xml_writer.WriteStartElement("OTHER");
                            xml_writer.WriteAttributeString("METER_TYPE_3082", METER_TYPE_3082.ToString());
                            xml_writer.WriteAttributeString("METER_MODIFICATION_3082", METER_MODIFICATION_3082);
                            xml_writer.WriteAttributeString("METER_FACTORY_NUMBER_3082", METER_FACTORY_NUMBER_3082);

                            IFormatProvider rusCulture = new System.Globalization.CultureInfo("en-US", true);

                            xml_writer.WriteAttributeString("IN_DT_3082", IN_DT_3082.ToString("dd/MM/yyyy HH:mm:ss", rusCulture));
                            xml_writer.WriteAttributeString("OUT_DT_3082", OUT_DT_3082.ToString("dd/MM/yyyy HH:mm:ss", rusCulture));
                            xml_writer.WriteAttributeString("TIME_ZONE_3082", TIME_ZONE_3082);
                            if (TARIFF_ID != string.Empty) xml_writer.WriteAttributeString("TARIFF_ID", TARIFF_ID);
                            if (PUSH_PARAMS != string.Empty) xml_writer.WriteAttributeString("PUSH_PARAMS", PUSH_PARAMS);

                            xml_writer.WriteEndElement();
                        }
                        #endregion
                    }
                    #endregion

                    #region Коэффициенты
                    /// <summary>
                    /// Коэффициенты
                    /// </summary>
                    [Serializable, ExcludeObfuscation]
                    public class METER_COEFF
                    {
                        public int SCALE_FACTOR_3082;     // разрядность 
                        public int IMP_WT_3082;           // вес импульса по энергии АТ
                        public int IMP_WAR_3082;          // вес импульса по энергии РЕ

                        #region Конструкторы

                        /// <summary>
                        /// Коэффициенты
                        /// </summary>
                        public METER_COEFF()
                        {
                        }

                        /// <summary>
                        /// Коэффициенты
                        /// </summary>
                        /// <param name="xml_reader"></param>
                        public METER_COEFF(XmlReader xml_reader)
                        {
                            // Needs COEFF with the three attributes written below; each is
                            // required and parsed as an int, so a missing one makes Trim throw.
                            if ((xml_reader.AttributeCount < 3) || (xml_reader.Name != "COEFF"))
                            {
                                throw new EnergyXmlParserException();
                            }

                            SCALE_FACTOR_3082 = Convert.ToInt32(xml_reader.GetAttribute("SCALE_FACTOR_3082").Trim());
                            IMP_WT_3082 = Convert.ToInt32(xml_reader.GetAttribute("IMP_WT_3082").Trim());
                            IMP_WAR_3082 = Convert.ToInt32(xml_reader.GetAttribute("IMP_WAR_3082").Trim());
                        }
                        #endregion
                        #region CollectXml

                        internal void CollectToXml(XmlWriter xml_writer)
                        {
                            xml_writer.WriteStartElement("COEFF");
                            xml_writer.WriteAttributeString("SCALE_FACTOR_3082", SCALE_FACTOR_3082.ToString());
                            xml_writer.WriteAttributeString("IMP_WT_3082", IMP_WT_3082.ToString());
                            xml_writer.WriteAttributeString("IMP_WAR_3082", IMP_WAR_3082.ToString());
                            xml_writer.WriteEndElement();
                        }
                        #endregion

                    }
                    #endregion

                    #endregion
                    #endregion
                }

                /// <summary>
                /// Классы 1-ого уровня
                /// </summary>
                [Serializable, ExcludeObfuscation]
                public class METER_JOURNAL
                {
                    public string A_N = "";   // имя
                    public byte ACT;       // признак активности

                    #region Конструкторы
                    /// <summary>
                    /// Журнал
                    /// </summary>
                   
                    public METER_JOURNAL()
                    {
                    }

                    /// <summary>
                    /// Журнал
                    /// </summary>
                    /// <param name="xml_reader"></param>
                    public METER_JOURNAL(XmlReader xml_reader)
                    {
                        // Needs JOURNAL with A_N and ACT; ACT follows the same 0 to 255 rule as
                        // the meter's.
                        if ((xml_reader.AttributeCount < 2) || (xml_reader.Name != "JOURNAL"))
                        {
                            throw new EnergyXmlParserException();
                        }
                        A_N = xml_reader.GetAttribute("A_N") ?? "";
                        ACT = Convert.ToByte(xml_reader.GetAttribute("ACT").Trim());
                    }

                    #endregion
                    #region CollectXml
                    internal void CollectToXml(XmlWriter xml_writer)
                    {
                        xml_writer.WriteStartElement("JOURNAL");
                        xml_writer.WriteAttributeString("A_N", A_N);
                        xml_writer.WriteAttributeString("ACT", ACT.ToString());
                        xml_writer.WriteEndElement();
                    }
                    #endregion
                }

                /// <summary>
                /// Классы 1-ого уровня
                /// </summary>
                [Serializable, ExcludeObfuscation]
                public class METER_LINK_TO_TK
                {
                    /// <summary>
                    /// TK links in file order; both constructors create the list, so it is not null
                    /// after either.
                    /// </summary>
                    public List<TK> LIST_TK;

                    #region Конструкторы


                    /// <summary>
                    /// Связь с ТК
                    /// </summary>
                    public METER_LINK_TO_TK()
                    {
                        LIST_TK = new List<TK>();
                    }

                    /// <summary>
                    /// Связь с ТК
                    /// </summary>
                    /// <param name="xml_reader"></param>
                    public METER_LINK_TO_TK(XmlReader xml_reader)
                    {
                        // The list is created first so an empty element returns with an empty
                        // list, not null.
                        LIST_TK = new List<TK>();

                        // Внимание
                        // У этих классов нет атрибутов, по этому тут нет описания
                        // Если при последующем развитиии появятся атрибуты  необходимо внести измениния
                        if (xml_reader.IsEmptyElement)
                        {
                            // CollectToXml writes a self-closing LINK_TO_TK when LIST_TK is empty,
                            // and such an element has no end tag; without this return, the loop
                            // below would read on past the meter looking for one.
                            return;
                        }

                        LIST_TK = new List<TK>();
                        while (xml_reader.Read())
                        {
                            if (xml_reader.NodeType == XmlNodeType.Element && xml_reader.Name == "TK")
                            {
                                // Each TK reads through its own end tag, so the TK element nested
                                // in its PROP does not reach this loop as another link.
                                LIST_TK.Add(new TK(xml_reader));
                                continue;
                            }
                            if (xml_reader.NodeType == XmlNodeType.EndElement && xml_reader.Name == "LINK_TO_TK")
                            {
                                return;
                            }
                        }
                    }
                    #endregion

                    #region CollectXml
                    /// <summary>
                    /// Writes the links in list order; zero links give an empty element.
                    /// </summary>
                    internal void CollectToXml(XmlWriter xml_writer)
                    {
                        xml_writer.WriteStartElement("LINK_TO_TK");
                        for (int i = 0; i < LIST_TK.Count; i++)
                        {
                            LIST_TK[i].CollectToXml(xml_writer);
                        }
                        xml_writer.WriteEndElement();
                    }
                    #endregion

                    #region Вспомогательные классы 2-ого уровня

                    /// <summary>
                    /// Связь с ТК
                    /// </summary>
                    [Serializable, ExcludeObfuscation]
                    public class TK
                    {
                        public byte ACT;       // признак активности
                        public TK_PROP PROP_;
                        public string A_N = "";   // имя

                        #region Конструкторы

                        /// <summary>
                        /// Связь с ТК
                        /// </summary>
                        public TK()
                        {
                            // A link built in code gets both KPK and TK parts, so it passes the
                            // meter's per-link check.
                            PROP_ = new TK_PROP();
                        }

                        /// <summary>
                        /// Связь с ТК
                        /// </summary>
                        /// <param name="xml_reader"></param>
                        public TK(XmlReader xml_reader)
                        {
                            // Needs the TK start tag with at least A_N and ACT.
                            if ((xml_reader.NodeType != XmlNodeType.Element) || (xml_reader.Name != "TK") || (xml_reader.AttributeCount < 2))
                            {
                                throw new EnergyXmlParserException();
                            }
                            A_N = xml_reader.GetAttribute("A_N") ?? "";
                            ACT = Convert.ToByte(xml_reader.GetAttribute("ACT").Trim());

                            // Loops to this link's end tag. The inner TK element sits inside PROP
                            // and is consumed by TK_PROP along with any end tag of its own, so the
                            // first TK end tag seen here belongs to this link.
                            while (xml_reader.Read())
                            {
                                if (xml_reader.NodeType == XmlNodeType.Element && xml_reader.Name == "PROP")
                                {
                                    PROP_ = new TK_PROP(xml_reader);
                                    continue;
                                }
                                if (xml_reader.NodeType == XmlNodeType.EndElement && xml_reader.Name == "TK")
                                {
                                    return;
                                }
                            }
                        }

                        #endregion
                        #region CollectingXml

                        /// <summary>
                        /// Writes A_N and ACT, then PROP with its KPK and TK parts.
                        /// </summary>
                        internal void CollectToXml(XmlWriter xml_writer)
                        {
                            xml_writer.WriteStartElement("TK");
                            xml_writer.WriteAttributeString("A_N", A_N);
                            xml_writer.WriteAttributeString("ACT", ACT.ToString());

                            PROP_.CollectToXml(xml_writer);
                            xml_writer.WriteEndElement();
                        }
                        #endregion

                        #region Вспомогательные классы 3-ого уровня

                        /// <summary>
                        /// Свойства
                        /// </summary>
                        [Serializable, ExcludeObfuscation]
                        public class TK_PROP
                        {
                            /// <summary>
                            /// Each part is null after a read whose PROP lacks the matching
                            /// element, which TestMeter_Fullness rejects.
                            /// </summary>
                            public TK_KPK KPK;
                            public TK_TK TK;

                            #region Конструкторы

                            /// <summary>
                            /// Свойства
                            /// </summary>
                            public TK_PROP()
                            {
                                KPK = new TK_KPK();
                                TK = new TK_TK();
                            }

                            /// <summary>
                            /// Свойства
                            /// </summary>
                            /// <param name="xml_reader"></param>
                            public TK_PROP(XmlReader xml_reader)
                            {
                                // The TK loop calls this only on a PROP start tag, so this check
                                // fails only when it is called from elsewhere.
                                if ((xml_reader.NodeType != XmlNodeType.Element) || (xml_reader.Name != "PROP"))
                                {
                                    throw new EnergyXmlParserException();
                                }
                                // Both children read attributes only, so the loop dispatches by
                                // name until PROP's end tag.
                                while (xml_reader.Read())
                                {
                                    if (xml_reader.NodeType == XmlNodeType.Element && xml_reader.Name == "KPK")
                                    {
                                        KPK = new TK_KPK(xml_reader);
                                        continue;
                                    }
                                    if (xml_reader.NodeType == XmlNodeType.Element && xml_reader.Name == "TK")
                                    {
                                        TK = new TK_TK(xml_reader);
                                        continue;
                                    }
                                    if (xml_reader.NodeType == XmlNodeType.EndElement && xml_reader.Name == "PROP")
                                    {
                                        return;
                                    }
                                }
                            }
                            #endregion
                            #region CollectToXml

                            internal void CollectToXml(XmlWriter xml_writer)
                            {
                                xml_writer.WriteStartElement("PROP");
                                KPK.CollectToXml(xml_writer);
                                TK.CollectToXml(xml_writer);
                                xml_writer.WriteEndElement();
                            }
                            #endregion

                            #region Вспомогательные классы 4-ого уровня

                            /// <summary>
                            /// Свойства КПК
                            /// </summary>
                            [Serializable, ExcludeObfuscation]
                            public class TK_KPK
                            {
                                /// <summary>
                                /// Read with an empty-string fallback and always written.
                                /// </summary>
                                public string KPK_WIFI_SSID_3168 = "";

                                #region Конструкторы

                                /// <summary>
                                /// Свойства КПК
                                /// </summary>
                                public TK_KPK()
                                {
                                }

                                /// <summary>
                                /// Свойства КПК
                                /// </summary>
                                /// <param name="xml_reader"></param>
                                public TK_KPK(XmlReader xml_reader)
                                {
                                    // Needs the KPK start tag with at least one attribute.
                                    if ((xml_reader.NodeType != XmlNodeType.Element) || (xml_reader.Name != "KPK") || (xml_reader.AttributeCount < 1))
                                    {
                                        throw new EnergyXmlParserException();
                                    }
                                    KPK_WIFI_SSID_3168 = xml_reader.GetAttribute("KPK_WIFI_SSID_3168") ?? "";
                                }
                                #endregion

                                #region CollectXml

                                internal void CollectToXml(XmlWriter xml_writer)
                                {
                                    xml_writer.WriteStartElement("KPK");
                                    xml_writer.WriteAttributeString("KPK_WIFI_SSID_3168", KPK_WIFI_SSID_3168);
                                    xml_writer.WriteEndElement();
                                }
                                #endregion
                            }

                            /// <summary>
                            /// Свойства ТК
                            /// </summary>
                            [Serializable, ExcludeObfuscation]
                            public class TK_TK
                            {
                                public int DATA_LIVE_PERIOD_VARIABLE_3168 = 10;   //переодичность опроса, секунды
                                public int DATA_LIVE_PERIOD_COMMON_3168 = 35;     //переодичность опроса, секунды
                                public int LINK_STATE_LIVE_PERIOD_3168 = 35;      //переодичность опроса, секунды
                                public int LINK_RETRY_COUNT_3168 = 3;
                                public int MAX_DT_DELTA_3168 = 15;                // максимальное время рассинхронизации    (в минутах)
                                public int MIN_DT_DELTA_3168 = 4;                    // минимальное время рассинхронизации    (в минутах)
                                public int SUBHOUR_READ_DELAY_3168 = 30;          // (Не используется, зарезервировано)
                                public int REFRESH_RATE_DRUMS_3168 = 21600;       // период обновления дневных слепков
                                public int REFRESH_RATE_JOURNAL_3168 = 1800;      // период обновления журнала событий
                                /// <summary>
                                /// QUAL_REFRESH_TIME_3168, QUAL_COUNT_3168 and QUAL_MODE_3168 start
                                /// at 0; the first two are always written, QUAL_MODE_3168 only when
                                /// non-zero.
                                /// </summary>
                                public int QUAL_REFRESH_TIME_3168;                // период, в который обновляются глубокие срезы
                                public int QUAL_COUNT_3168;                       // число глубоких срезов
                                public int QUAL_MODE_3168;
                                public int DO_TIME_SYNC_3168 = 1;                 // разрешение синхронизации времени: True, False
                                /// <summary>
                                /// Free slot for the caller; the XML constructor and CollectToXml
                                /// neither read nor write it.
                                /// </summary>
                                public object UserObject;

                                /// <summary>
                                /// Decoded forms of the four channel strings below. Each property
                                /// setter stores the object and re-encodes its string, and
                                /// CollectToXml writes only the strings.
                                /// </summary>
                                private LineAddress METER_COMMERCIAL_COMMON_CHANNEL_3168_protocol;
                                private LineAddress METER_COMMERCIAL_RESERV_CHANNEL_3168_protocol;
                                private LineAddress METER_QUAL_COMMON_CHANNEL_3168_protocol;
                                private LineAddress METER_QUAL_RESERV_CHANNEL_3168_protocol;

                                public string METER_COMMERCIAL_COMMON_CHANNEL_3168_str = "";  // коммерческий канал, в строковом формате Base64
                                public string METER_COMMERCIAL_RESERV_CHANNEL_3168_str = "";  // запасной канал, в строковом формате Base64
                                public string METER_QUAL_COMMON_CHANNEL_3168_str = "";        // основной канал качества, в строковом формате Base64
                                public string METER_QUAL_RESERV_CHANNEL_3168_str = "";        // запасной канал качества, в строковом формате Base64
                                /// <summary>
                                /// Read with an empty-string fallback and written only when
                                /// non-empty.
                                /// </summary>
                                public string TK_PASSWORD = "";
                                public string TK_PHONENUMBER = "";
                                /// <summary>
                                /// Read with an empty-string fallback and always written, even when
                                /// empty.
                                /// </summary>
                                public string TK_ID = "";

                                /// <summary>
                                /// Setting this property keeps the string form in step with the
                                /// object; assigning METER_COMMERCIAL_COMMON_CHANNEL_3168_str
                                /// directly leaves the object unchanged.
                                /// </summary>
                                public LineAddress METER_COMMERCIAL_COMMON_CHANNEL_3168    // коммерческий канал
                                {
                                    get
                                    {
                                        return METER_COMMERCIAL_COMMON_CHANNEL_3168_protocol;
                                    }
                                    set
                                    {
                                        METER_COMMERCIAL_COMMON_CHANNEL_3168_protocol = value;
                                        METER_COMMERCIAL_COMMON_CHANNEL_3168_str = LineAddress.Encode(METER_COMMERCIAL_COMMON_CHANNEL_3168_protocol);
                                    }
                                }

                                /// <summary>
                                /// Same string-and-object pairing as the commercial channel.
                                /// </summary>
                                public LineAddress METER_COMMERCIAL_RESERV_CHANNEL_3168  // запасной канал
                                {
                                    get
                                    {
                                        return METER_COMMERCIAL_RESERV_CHANNEL_3168_protocol;
                                    }
                                    set
                                    {
                                        METER_COMMERCIAL_RESERV_CHANNEL_3168_protocol = value;
                                        METER_COMMERCIAL_RESERV_CHANNEL_3168_str = LineAddress.Encode(METER_COMMERCIAL_RESERV_CHANNEL_3168_protocol);
                                    }
                                }

                                /// <summary>
                                /// Same string-and-object pairing as the commercial channel.
                                /// </summary>
                                public LineAddress METER_QUAL_COMMON_CHANNEL_3168           // основной канал качества
                                {
                                    get
                                    {
                                        return METER_QUAL_COMMON_CHANNEL_3168_protocol;
                                    }
                                    set
                                    {
                                        METER_QUAL_COMMON_CHANNEL_3168_protocol = value;
                                        METER_QUAL_COMMON_CHANNEL_3168_str = LineAddress.Encode(METER_QUAL_COMMON_CHANNEL_3168_protocol);
                                    }
                                }

                                /// <summary>
                                /// Same string-and-object pairing as the commercial channel.
                                /// </summary>
                                public LineAddress METER_QUAL_RESERV_CHANNEL_3168           // запасной канал качества
                                {
                                    get
                                    {
                                        return METER_QUAL_RESERV_CHANNEL_3168_protocol;
                                    }
                                    set
                                    {
                                        METER_QUAL_RESERV_CHANNEL_3168_protocol = value;
                                        METER_QUAL_RESERV_CHANNEL_3168_str = LineAddress.Encode(METER_QUAL_RESERV_CHANNEL_3168_protocol);
                                    }
                                }

                                /// <summary>
                                /// 30 is both the default and the value CollectToXml leaves out, so
                                /// a file without the attribute reads back as 30.
                                /// </summary>
                                public int READ_COMMERCIAL_DATA_PERIOD_MIN = 30;
                                /// <summary>
                                /// CollectToXml writes only the strings, so if a stored channel
                                /// changed without going through its property setter, call this or
                                /// the matching Update method before saving.
                                /// </summary>
                                public void UpdateCommonCh()
                                {
                                    METER_COMMERCIAL_COMMON_CHANNEL_3168_str = LineAddress.Encode(METER_COMMERCIAL_COMMON_CHANNEL_3168_protocol);
                                }

                                public void UpdateCommonReserveCh()
                                {
                                    METER_COMMERCIAL_RESERV_CHANNEL_3168_str = LineAddress.Encode(METER_COMMERCIAL_RESERV_CHANNEL_3168_protocol);
                                }

                                public void UpdateQualCh()
                                {
                                    METER_QUAL_COMMON_CHANNEL_3168_str = LineAddress.Encode(METER_QUAL_COMMON_CHANNEL_3168_protocol);
                                }

                                public void UpdateQualReserveCh()
                                {
                                    METER_QUAL_RESERV_CHANNEL_3168_str = LineAddress.Encode(METER_QUAL_RESERV_CHANNEL_3168_protocol);
                                }

                                /// <summary>
                                /// Starts at 0 and is written only when greater than 0, so a
                                /// negative count is not saved and reads back as 0.
                                /// </summary>
                                public int READ_COMMERCIAL_DATA_TRY_COUNT;

                                #region Конструкторы

                                /// <summary>
                                /// Свойства ТК
                                /// </summary>
                                public TK_TK()
                                {
                                }


                                /// <summary>
                                /// Свойства ТК
                                /// </summary>
                                /// <param name="xml_reader"></param>
                                public TK_TK(XmlReader xml_reader)
                                {
                                    // Needs the TK start tag with at least the sixteen attributes
                                    // CollectToXml always writes: twelve numbers and four channel
                                    // strings.
                                    if ((xml_reader.NodeType != XmlNodeType.Element) || (xml_reader.Name != "TK") || (xml_reader.AttributeCount < 16))
                                    {
                                        throw new EnergyXmlParserException();
                                    }

                                    // Each of the twelve numeric settings is required: a missing
                                    // one makes Trim throw, and text such as "10s" makes
                                    // Convert.ToInt32 throw, either of which drops the meter.
                                    DATA_LIVE_PERIOD_VARIABLE_3168 = Convert.ToInt32(xml_reader.GetAttribute("DATA_LIVE_PERIOD_VARIABLE_3168").Trim());
                                    DATA_LIVE_PERIOD_COMMON_3168 = Convert.ToInt32(xml_reader.GetAttribute("DATA_LIVE_PERIOD_COMMON_3168").Trim());
                                    LINK_STATE_LIVE_PERIOD_3168 = Convert.ToInt32(xml_reader.GetAttribute("LINK_STATE_LIVE_PERIOD_3168").Trim());
                                    LINK_RETRY_COUNT_3168 = Convert.ToInt32(xml_reader.GetAttribute("LINK_RETRY_COUNT_3168").Trim());
                                    MAX_DT_DELTA_3168 = Convert.ToInt32(xml_reader.GetAttribute("MAX_DT_DELTA_3168").Trim());
                                    MIN_DT_DELTA_3168 = Convert.ToInt32(xml_reader.GetAttribute("MIN_DT_DELTA_3168").Trim());
                                    SUBHOUR_READ_DELAY_3168 = Convert.ToInt32(xml_reader.GetAttribute("SUBHOUR_READ_DELAY_3168").Trim());
                                    REFRESH_RATE_DRUMS_3168 = Convert.ToInt32(xml_reader.GetAttribute("REFRESH_RATE_DRUMS_3168").Trim());
                                    REFRESH_RATE_JOURNAL_3168 = Convert.ToInt32(xml_reader.GetAttribute("REFRESH_RATE_JOURNAL_3168").Trim());
                                    QUAL_REFRESH_TIME_3168=Convert.ToInt32(xml_reader.GetAttribute("QUAL_REFRESH_TIME_3168").Trim());
                                    QUAL_COUNT_3168=Convert.ToInt32(xml_reader.GetAttribute("QUAL_COUNT_3168").Trim());
                                    DO_TIME_SYNC_3168 = Convert.ToInt32(xml_reader.GetAttribute("DO_TIME_SYNC_3168").Trim());
                                    TK_PASSWORD = xml_reader.GetAttribute("TK_PASSWORD");
                                    if (TK_PASSWORD == null)
                                    {
                                        TK_PASSWORD = "";       //для обратной совместимости со старыми файлами
                                    }
                                    TK_PHONENUMBER = xml_reader.GetAttribute("TK_PHONENUMBER");

                                    if (TK_PHONENUMBER == null)
                                    {
                                        TK_PHONENUMBER = "";    //для обратной совместимости со старыми файлами
                                    }

                                    // TK_ID gets an empty fallback as well, so it is never null
                                    // after a read and is then always written.
                                    TK_ID = xml_reader.GetAttribute("TK_ID");
                                    if (TK_ID == null)
                                    {
                                        TK_ID = "";
                                    }

                                    string val;

                                    // The two commercial-data settings keep their defaults, 30 and
                                    // 0, when the attribute is missing or empty.
                                    val = xml_reader.GetAttribute("READ_COMMERCIAL_DATA_PERIOD_MIN");

                                    if (!string.IsNullOrEmpty(val))
                                    {
                                        READ_COMMERCIAL_DATA_PERIOD_MIN = Convert.ToInt32(val);
                                    }

                                    val = xml_reader.GetAttribute("READ_COMMERCIAL_DATA_TRY_COUNT");

                                    if (!string.IsNullOrEmpty(val))
                                    {
                                        READ_COMMERCIAL_DATA_TRY_COUNT = Convert.ToInt32(val);
                                    }

                                    // QUAL_MODE_3168 is parsed whenever the attribute is present,
                                    // so an empty value throws instead of falling back to 0.
                                    val = xml_reader.GetAttribute("QUAL_MODE_3168");

                                    if (val != null)
                                    {
                                        QUAL_MODE_3168 = Convert.ToInt32(val);
                                    }

                                    // Each channel is decoded from its attribute and then assigned
                                    // through the property, whose setter re-encodes it. The string
                                    // kept is therefore the re-encoded form of the decoded value,
                                    // not the attribute text itself.
                                    METER_COMMERCIAL_COMMON_CHANNEL_3168_str = xml_reader.GetAttribute("METER_COMMERCIAL_COMMON_CHANNEL_3168") ?? "";
                                    METER_COMMERCIAL_COMMON_CHANNEL_3168 = LineAddress.Decode(METER_COMMERCIAL_COMMON_CHANNEL_3168_str);

                                    METER_COMMERCIAL_RESERV_CHANNEL_3168_str = xml_reader.GetAttribute("METER_COMMERCIAL_RESERV_CHANNEL_3168") ?? "";
                                    METER_COMMERCIAL_RESERV_CHANNEL_3168 = LineAddress.Decode(METER_COMMERCIAL_RESERV_CHANNEL_3168_str);

                                    METER_QUAL_COMMON_CHANNEL_3168_str = xml_reader.GetAttribute("METER_QUAL_COMMON_CHANNEL_3168") ?? "";
                                    METER_QUAL_COMMON_CHANNEL_3168 = LineAddress.Decode(METER_QUAL_COMMON_CHANNEL_3168_str);

                                    METER_QUAL_RESERV_CHANNEL_3168_str = xml_reader.GetAttribute("METER_QUAL_RESERV_CHANNEL_3168") ?? "";
                                    METER_QUAL_RESERV_CHANNEL_3168 = LineAddress.Decode(METER_QUAL_RESERV_CHANNEL_3168_str);
                                }
                                #endregion

                                #region CollectToXml

                                /// <summary>
                                /// Writes the sixteen fixed attributes first, then TK_ID, then the
                                /// optional ones only when they differ from what the reader assumes
                                /// when they are absent.
                                /// </summary>
                                internal void CollectToXml(XmlWriter xml_writer)
                                {
                                    xml_writer.WriteStartElement("TK");
                                    xml_writer.WriteAttributeString("DATA_LIVE_PERIOD_VARIABLE_3168", DATA_LIVE_PERIOD_VARIABLE_3168.ToString());
                                    xml_writer.WriteAttributeString("DATA_LIVE_PERIOD_COMMON_3168", DATA_LIVE_PERIOD_COMMON_3168.ToString());
                                    xml_writer.WriteAttributeString("LINK_STATE_LIVE_PERIOD_3168", LINK_STATE_LIVE_PERIOD_3168.ToString());
                                    xml_writer.WriteAttributeString("LINK_RETRY_COUNT_3168", LINK_RETRY_COUNT_3168.ToString());
                                    xml_writer.WriteAttributeString("MAX_DT_DELTA_3168", MAX_DT_DELTA_3168.ToString());
                                    xml_writer.WriteAttributeString("MIN_DT_DELTA_3168", MIN_DT_DELTA_3168.ToString());
                                    xml_writer.WriteAttributeString("SUBHOUR_READ_DELAY_3168", SUBHOUR_READ_DELAY_3168.ToString());
                                    xml_writer.WriteAttributeString("REFRESH_RATE_DRUMS_3168", REFRESH_RATE_DRUMS_3168.ToString());
                                    xml_writer.WriteAttributeString("REFRESH_RATE_JOURNAL_3168", REFRESH_RATE_JOURNAL_3168.ToString());
                                    xml_writer.WriteAttributeString("QUAL_REFRESH_TIME_3168", QUAL_REFRESH_TIME_3168.ToString());
                                    xml_writer.WriteAttributeString("QUAL_COUNT_3168", QUAL_COUNT_3168.ToString());
                                    xml_writer.WriteAttributeString("DO_TIME_SYNC_3168", DO_TIME_SYNC_3168.ToString());
                                    xml_writer.WriteAttributeString("METER_COMMERCIAL_COMMON_CHANNEL_3168", METER_COMMERCIAL_COMMON_CHANNEL_3168_str);
                                    xml_writer.WriteAttributeString("METER_COMMERCIAL_RESERV_CHANNEL_3168", METER_COMMERCIAL_RESERV_CHANNEL_3168_str);
                                    xml_writer.WriteAttributeString("METER_QUAL_COMMON_CHANNEL_3168", METER_QUAL_COMMON_CHANNEL_3168_str);
                                    xml_writer.WriteAttributeString("METER_QUAL_RESERV_CHANNEL_3168", METER_QUAL_RESERV_CHANNEL_3168_str);
                                    // TK_ID is written whenever it is not null, so an empty ID
                                    // still appears as an empty attribute.
                                    if (TK_ID != null)
                                    {
                                        xml_writer.WriteAttributeString("TK_ID", TK_ID);
                                    }
                                    // Only a period other than the default 30 is written; the
                                    // reader falls back to 30.
                                    if (READ_COMMERCIAL_DATA_PERIOD_MIN != 30)
                                    {
                                        xml_writer.WriteAttributeString("READ_COMMERCIAL_DATA_PERIOD_MIN", READ_COMMERCIAL_DATA_PERIOD_MIN.ToString());
                                    }
                                    if (READ_COMMERCIAL_DATA_TRY_COUNT > 0)
                                    {
                                        xml_writer.WriteAttributeString("READ_COMMERCIAL_DATA_TRY_COUNT", READ_COMMERCIAL_DATA_TRY_COUNT.ToString());
                                    }
                                    if (!string.IsNullOrEmpty(TK_PASSWORD))
                                    {
                                        xml_writer.WriteAttributeString("TK_PASSWORD", TK_PASSWORD);
                                    }
                                    if (!string.IsNullOrEmpty(TK_PHONENUMBER))
                                    {
                                        xml_writer.WriteAttributeString("TK_PHONENUMBER", TK_PHONENUMBER);
                                    }
                                    if (QUAL_MODE_3168!= 0)
                                    {
                                        xml_writer.WriteAttributeString("QUAL_MODE_3168", QUAL_MODE_3168.ToString());
                                    }
                                    xml_writer.WriteEndElement();
                                }
                                #endregion
                            }
                            #endregion
                        }
                        #endregion
                    }
                    #endregion
                }
                #endregion

                /// <summary>
                /// Four DESCR entries, AI, AO, RI and RO, under a parent element whose name the
                /// caller gives, so one class serves both DRUMS and CHANELS_30.
                /// </summary>
                [Serializable, ExcludeObfuscation]
                public class CHANNEL_QUALITY
                {
                    public DESCR AI;
                    public DESCR AO;
                    public DESCR RI;
                    public DESCR RO;

                    #region Конструкторы

                    /// <summary>
                    /// Классы 1-ого уровня (CHANELS_30, DRUMS)
                    /// </summary>
                    public CHANNEL_QUALITY()
                    {
                        // A set built in code has all four entries, which CollectToXml needs.
                        AI = new DESCR();
                        AO = new DESCR();
                        RI = new DESCR();
                        RO = new DESCR();
                    }

                    /// <summary>
                    /// Классы 1-ого уровня (CHANELS_30, DRUMS)
                    /// </summary>
                    /// <param name="xml_reader"></param>
                    public CHANNEL_QUALITY(XmlReader xml_reader, string ParentNodeName)
                    {
                        // Only the element name is checked, against the name the caller passed; no
                        // attributes are required.
                        if (xml_reader.Name != ParentNodeName)
                        {
                            throw new EnergyXmlParserException();
                        }
                        // Loops to the end tag of the named parent, and a missing child leaves its
                        // field null; for CHANELS_30, TestMeter_Fullness then rejects the meter.
                        while (xml_reader.Read())
                        {
                            if (xml_reader.NodeType == XmlNodeType.Element && xml_reader.Name == "AI")
                            {
                                AI = new DESCR(xml_reader);
                                continue;
                            }
                            if (xml_reader.NodeType == XmlNodeType.Element && xml_reader.Name == "AO")
                            {
                                AO = new DESCR(xml_reader);
                                continue;
                            }
                            if (xml_reader.NodeType == XmlNodeType.Element && xml_reader.Name == "RI")
                            {
                                RI = new DESCR(xml_reader);
                                continue;
                            }
                            if (xml_reader.NodeType == XmlNodeType.Element && xml_reader.Name == "RO")
                            {
                                RO = new DESCR(xml_reader);
                                continue;
                            }
                            if (xml_reader.NodeType == XmlNodeType.EndElement && xml_reader.Name == ParentNodeName)
                            {
                                return;
                            }
                        }
                    }
                    #endregion

                    /// <summary>
                    /// Writes the four entries in the fixed order AI, AO, RI, RO under the given
                    /// element name; all four must be set.
                    /// </summary>
                    internal void CollectToXml(XmlWriter xml_writer, string ParentNodeName)
                    {
                        xml_writer.WriteStartElement(ParentNodeName);
                        AI.CollectToXml(xml_writer, "AI");
                        AO.CollectToXml(xml_writer, "AO");
                        RI.CollectToXml(xml_writer, "RI");
                        RO.CollectToXml(xml_writer, "RO");
                        xml_writer.WriteEndElement();
                    }
                }
                /// <summary>
                /// Классы 2-ого уровня (CHANELS_30, DRUMS)
                /// </summary>

                [Serializable, ExcludeObfuscation]
                public class DESCR
                {
                    public string A_N = "";   // имя
                    public byte ACT;       // признак активности

                    #region Конструкторы

                    public DESCR()
                    {
                    }

                    /// <summary>
                    /// The element name is not checked here, because the parent calls this only on
                    /// an element it has already matched by name. It needs at least A_N and ACT,
                    /// and ACT must parse as a byte.
                    /// </summary>
                    public DESCR(XmlReader xml_reader)
                    {
                        if (xml_reader.AttributeCount < 2)
                        {
                            throw new EnergyXmlParserException();
                        }
                        A_N = xml_reader.GetAttribute("A_N") ?? "";
                        ACT = Convert.ToByte(xml_reader.GetAttribute("ACT").Trim());
                    }
                    #endregion

                    /// <summary>
                    /// The caller supplies the element name, the same name the parent matched on
                    /// read.
                    /// </summary>
                    internal void CollectToXml(XmlWriter xml_writer, string ParentNodeName)
                    {
                        xml_writer.WriteStartElement(ParentNodeName);
                        xml_writer.WriteAttributeString("A_N", A_N);
                        xml_writer.WriteAttributeString("ACT", ACT.ToString());
                        xml_writer.WriteEndElement();
                    }
                }

                /// <summary>
                /// Классы 1-ого уровня - CHANELS_VARIABLE
                /// </summary>

                [Serializable, ExcludeObfuscation]
                public class METER_CHANELS_VARIABLE
                {
                    /// <summary>
                    /// Integration period plus four DESCR entries; a read leaves each one null when
                    /// the element lacks that child, while CollectToXml writes all five.
                    /// </summary>
                    public METER_CHANELS_VARIABLE_PROP PROP_;
                    public DESCR AI;
                    public DESCR AO;
                    public DESCR RI;
                    public DESCR RO;

                    #region Конструкторы

                    /// <summary>
                    /// Классы 1-ого уровня - CHANELS_VARIABLE
                    /// </summary>
                    public METER_CHANELS_VARIABLE()
                    {
                        // A set built in code has all five parts, which CollectToXml writes
                        // unconditionally.
                        PROP_ = new METER_CHANELS_VARIABLE_PROP();
                        AI = new DESCR();
                        AO = new DESCR();
                        RI = new DESCR();
                        RO = new DESCR();
                    }

                    /// <summary>
                    /// Классы 1-ого уровня - CHANELS_VARIABLE
                    /// </summary>
                    /// <param name="xml_reader"></param>
                    public METER_CHANELS_VARIABLE(XmlReader xml_reader)
                    {
                        // Only the name is checked; the element itself may carry no attributes.
                        if (xml_reader.Name != "CHANELS_VARIABLE")
                            throw new EnergyXmlParserException();
                        // Reads to the CHANELS_VARIABLE end tag; its PROP and DESCR children read
                        // attributes only.
                        while (xml_reader.Read())
                        {
                            if (xml_reader.NodeType == XmlNodeType.Element && xml_reader.Name == "PROP")
                            {
                                PROP_ = new METER_CHANELS_VARIABLE_PROP(xml_reader);
                                continue;
                            }
                            if (xml_reader.NodeType == XmlNodeType.Element && xml_reader.Name == "AI")
                            {
                                AI = new DESCR(xml_reader);
                                continue;
                            }
                            if (xml_reader.NodeType == XmlNodeType.Element && xml_reader.Name == "AO")
                            {
                                AO = new DESCR(xml_reader);
                                continue;
                            }
                            if (xml_reader.NodeType == XmlNodeType.Element && xml_reader.Name == "RI")
                            {
                                RI = new DESCR(xml_reader);
                                continue;
                            }
                            if (xml_reader.NodeType == XmlNodeType.Element && xml_reader.Name == "RO")
                            {
                                RO = new DESCR(xml_reader);
                                continue;
                            }
                            if (xml_reader.NodeType == XmlNodeType.EndElement && xml_reader.Name == "CHANELS_VARIABLE")
                            {
                                return;
                            }
                        }
                    }

                    #endregion

                    #region CollectXml

                    internal void CollectToXml(XmlWriter xml_writer)
                    {
                        xml_writer.WriteStartElement("CHANELS_VARIABLE");
                        PROP_.CollectToXml(xml_writer);
                        AI.CollectToXml(xml_writer, "AI");
                        AO.CollectToXml(xml_writer, "AO");
                        RI.CollectToXml(xml_writer, "RI");
                        RO.CollectToXml(xml_writer, "RO");
                        xml_writer.WriteEndElement();
                    }
                    #endregion
                }

                /// <summary>
                /// Описание параметров каналов с переменной глубиной среза в канале
                /// </summary>
                [Serializable, ExcludeObfuscation]
                public class METER_CHANELS_VARIABLE_PROP
                {
                    public int INTEGRATION_PERIOD_3093;

                    #region Конструкторы
                    public METER_CHANELS_VARIABLE_PROP()
                    {
                    }

                    /// <summary>
                    /// Классы 2 -ого уровня CHANELS_VARIABLE
                    /// </summary>
                    /// <param name="xml_reader"></param>
                    public METER_CHANELS_VARIABLE_PROP(XmlReader xml_reader)
                    {
                        if ((xml_reader.Name != "PROP") ||
                            (xml_reader.AttributeCount < 1))
                        {
                            throw new EnergyXmlParserException();
                        }

                        // Convert.ToInt32 turns a missing attribute, passed as null, into 0 rather
                        // than throwing, while an empty or non-numeric value throws; no Trim is
                        // applied.
                        INTEGRATION_PERIOD_3093 = Convert.ToInt32(xml_reader.GetAttribute("INTEGRATION_PERIOD_3093"));
                    }
                    #endregion

                    #region CollectionToXml

                    internal void CollectToXml(XmlWriter xml_writer)
                    {
                        xml_writer.WriteStartElement("PROP");
                        xml_writer.WriteAttributeString("INTEGRATION_PERIOD_3093", INTEGRATION_PERIOD_3093.ToString());
                        xml_writer.WriteEndElement();
                    }
                    #endregion
                }

                /// <summary>
                /// Five optional channel numbers, each null when unset. In XML an unset number is
                /// an empty attribute value, and all five attributes must be present.
                /// </summary>
                [Serializable, ExcludeObfuscation]
                public class USPD_METER_CHANNELS
                {
                    public int? AI = null;
                    public int? AO = null;
                    public int? RI = null;
                    public int? RO = null;
                    public int? JOURNAL = null;

                    #region Конструкторы

                    public USPD_METER_CHANNELS()
                    { }

                    public USPD_METER_CHANNELS(XmlReader xml_reader)
                    {
                        if ((xml_reader.Name != "USPD_METER_CHANNELS") || (xml_reader.AttributeCount < 5))
                            throw new EnergyXmlParserException();

                        // For each attribute, a missing one throws, an empty one leaves the field
                        // null, and anything else must parse as an int: AI="" keeps AI null, while
                        // AI="3" sets it to 3.
                        string temp = null;
                        temp = xml_reader.GetAttribute("AI");
                        if (temp == null) throw new EnergyXmlParserException();
                        if (temp != "")
                            AI = Convert.ToInt32(temp);
                        temp = xml_reader.GetAttribute("AO");
                        if (temp == null) throw new EnergyXmlParserException();
                        if (temp != "")
                            AO = Convert.ToInt32(temp);
                        temp = xml_reader.GetAttribute("RI");
                        if (temp == null) throw new EnergyXmlParserException();
                        if (temp != "")
                            RI = Convert.ToInt32(temp);
                        temp = xml_reader.GetAttribute("RO");
                        if (temp == null) throw new EnergyXmlParserException();
                        if (temp != "")
                            RO = Convert.ToInt32(temp);
                        temp = xml_reader.GetAttribute("JOURNAL");
                        if (temp == null) throw new EnergyXmlParserException();
                        if (temp != "")
                            JOURNAL = Convert.ToInt32(temp);
                    }

                    #endregion

                    #region CollectionToXml

                    /// <summary>
                    /// Writes null as an empty value and a number in decimal, the inverse of the
                    /// reader, so both unset and set channels survive a save and reload.
                    /// </summary>
                    internal void CollectToXml(XmlWriter xml_writer)
                    {
                        xml_writer.WriteStartElement("USPD_METER_CHANNELS");
                        xml_writer.WriteAttributeString("AI", AI == null ? "" : AI.ToString());
                        xml_writer.WriteAttributeString("AO", AO == null ? "" : AO.ToString());
                        xml_writer.WriteAttributeString("RI", RI == null ? "" : RI.ToString());
                        xml_writer.WriteAttributeString("RO", RO == null ? "" : RO.ToString());
                        xml_writer.WriteAttributeString("JOURNAL", JOURNAL == null ? "" : JOURNAL.ToString());
                        xml_writer.WriteEndElement();
                    }
                    #endregion
                }
            }
            #endregion
            #endregion
            #endregion
        }
        #endregion

        #region ENERGY_OV

        /// <summary>
        /// Объект
        /// </summary>
        [Serializable, ExcludeObfuscation]
        public class ENERGY_OV
        {
            /// <summary>
            /// Set by the default constructor; after a read, set only when a PROP child was found.
            /// </summary>
            public OV_PROP PROP;
            /// <summary>
            /// Positions in file order; CollectToXml writes them unsorted.
            /// </summary>
            public List<POSITION> LIST_POSITIONS;

            #region Конструкторы


            public ENERGY_OV()
            {
                PROP = new OV_PROP();
                LIST_POSITIONS = new List<POSITION>();
            }

            public ENERGY_OV(XmlReader xml_reader)
            {
                // Only the element name is checked; ENERGY_OV carries no attributes of its own.
                if (xml_reader.Name != "ENERGY_OV")
                {
                    throw new EnergyXmlParserException();
                }

                LIST_POSITIONS = new List<POSITION>();
                // Reads to ENERGY_OV's end tag; OV_PROP reads through PROP's end tag, and POSITION
                // reads attributes only.
                while (xml_reader.Read())
                {
                    if (xml_reader.NodeType == XmlNodeType.Element && xml_reader.Name == "PROP")
                    {
                        PROP = new OV_PROP(xml_reader);
                        continue;
                    }
                    if (xml_reader.NodeType == XmlNodeType.Element && xml_reader.Name == "POSITION")
                    {
                        // A bad POSITION throws out of this constructor, and the structure then
                        // drops the whole object.
                        LIST_POSITIONS.Add(new POSITION(xml_reader));
                        continue;
                    }
                    if (xml_reader.NodeType == XmlNodeType.EndElement && xml_reader.Name == "ENERGY_OV")
                    {
                        return;
                    }
                }
            }
            #endregion

            #region CollectXml

            /// <summary>
            /// Writes PROP, then the positions in list order; the structure's CollectToXml has
            /// sorted the objects by SYSTEM_ID before calling this.
            /// </summary>
            public void CollectToXml(XmlWriter xml_writer)
            {
                xml_writer.WriteStartElement("ENERGY_OV");

                PROP.CollectToXml(xml_writer);

                for (int i = 0; i < LIST_POSITIONS.Count; i++)
                {
                    LIST_POSITIONS[i].CollectToXml(xml_writer);
                }
                xml_writer.WriteEndElement();
            }
            #endregion

            #region Вспомогательные классы 1-ого уровня

            /// <summary>
            /// Свойства Объекта
            /// </summary>
            [Serializable, ExcludeObfuscation]
            public class OV_PROP
            {
                /// <summary>
                /// Each child is null after a read whose PROP lacks it.
                /// </summary>
                public PROP_OTHER OTHER;
                public PROP_INFO INFO;

                #region Конструкторы

                /// <summary>
                /// Свойства Объекта - конструктор по умолчанию
                /// </summary>
                public OV_PROP()
                {
                    OTHER = new PROP_OTHER();
                    INFO = new PROP_INFO();

                }

                /// <summary>
                /// Свойства Объекта
                /// </summary>
                /// <param name="xml_reader"></param>
                public OV_PROP(XmlReader xml_reader)
                {
                    // Only the element name is checked.
                    if (xml_reader.Name != "PROP")
                    {
                        throw new EnergyXmlParserException();
                    }

                    // OTHER and INFO read attributes only, so the loop dispatches by name until
                    // PROP's end tag.
                    while (xml_reader.Read())
                    {
                        if (xml_reader.NodeType == XmlNodeType.Element && xml_reader.Name == "OTHER")
                        {
                            OTHER = new PROP_OTHER(xml_reader);
                            continue;
                        }
                        if (xml_reader.NodeType == XmlNodeType.Element && xml_reader.Name == "INFO")
                        {
                            INFO = new PROP_INFO(xml_reader);
                            continue;
                        }
                        if (xml_reader.NodeType == XmlNodeType.EndElement && xml_reader.Name == "PROP")
                        {
                            return;
                        }
                    }
                }
                #endregion

                #region CollectXml

                /// <summary>
                /// Writes OTHER, then INFO; both must be set.
                /// </summary>
                public void CollectToXml(XmlWriter xml_writer)
                {
                    xml_writer.WriteStartElement("PROP");
                    OTHER.CollectToXml(xml_writer);

                    INFO.CollectToXml(xml_writer);

                    xml_writer.WriteEndElement();
                }
                #endregion

                /// <summary>
                /// Разное Объекта
                /// </summary>
                [Serializable, ExcludeObfuscation]
                public class PROP_OTHER
                {

                    #region Конструкторы
                    //address

                    public string SYSTEM_ID = "";  // Предопределенное значение идентификатора ТИ в протоколах АИИСКУЭ 
                    public string SOURCE_TI = "";  // Предопределенное значение источника ТИ

                    /// <summary>
                    /// Разное Объекта
                    /// </summary>
                    public PROP_OTHER()
                    {
                    }

                    /// <summary>
                    /// Разное Объекта
                    /// </summary>
                    /// <param name="xml_reader"></param>
                    public PROP_OTHER(XmlReader xml_reader)
                    {
                        // Needs OTHER with at least two attributes.
                        if ((xml_reader.AttributeCount < 2) ||
                            (xml_reader.Name != "OTHER"))
                        {
                            throw new EnergyXmlParserException();
                        }

                        // Unlike the TI's address strings, a missing SYSTEM_ID or SOURCE_TI throws
                        // rather than falling back to empty, which drops the object. An empty
                        // value is accepted, and SYSTEM_ID is not trimmed.
                        SYSTEM_ID = xml_reader.GetAttribute("SYSTEM_ID");
                        if (SYSTEM_ID == null) throw new EnergyXmlParserException();
                        SOURCE_TI = xml_reader.GetAttribute("SOURCE_TI");
                        if (SOURCE_TI == null) throw new EnergyXmlParserException();
                    }
                    #endregion

                    #region CollectXml

                    public void CollectToXml(XmlWriter xml_writer)
                    {
                        xml_writer.WriteStartElement("OTHER");
                        xml_writer.WriteAttributeString("SYSTEM_ID", SYSTEM_ID);
                        xml_writer.WriteAttributeString("SOURCE_TI", SOURCE_TI);
                        xml_writer.WriteEndElement();
                    }
                    #endregion
                }

                /// <summary>
                /// Информация Объекта
                /// </summary>
                [Serializable, ExcludeObfuscation]
                public class PROP_INFO
                {
                    #region Конструкторы

                    public string NAME = "";   // Наименование объекта

                    public PROP_INFO()
                    {
                    }

                    public PROP_INFO(XmlReader xml_reader)
                    {
                        if ((xml_reader.AttributeCount < 1) || (xml_reader.Name != "INFO"))
                        {
                            throw new EnergyXmlParserException();
                        }
                        // A missing NAME throws and drops the object; an empty NAME is kept.
                        NAME = xml_reader.GetAttribute("NAME");
                        if (NAME == null) throw new EnergyXmlParserException();
                    }
                    #endregion

                    #region CollectXml


                    public void CollectToXml(XmlWriter xml_writer)
                    {
                        xml_writer.WriteStartElement("INFO");
                        xml_writer.WriteAttributeString("NAME", NAME);
                        xml_writer.WriteEndElement();
                    }
                    #endregion
                }
            }

            /// <summary>
            /// Позиция
            /// </summary>
            [Serializable, ExcludeObfuscation]
            public class POSITION
            {
                public string NAME = "";   // имя позиции
                public string ID = "";   // идентификатор позиции
                public string DEST_TI = "";   // ТИ назначения

                #region Конструкторы

                /// <summary>
                /// Позиция
                /// </summary>
                public POSITION()
                {
                }

                /// <summary>
                /// Позиция
                /// </summary>
                /// <param name="xml_reader"></param>
                public POSITION(XmlReader xml_reader)
                {
                    // Needs POSITION with NAME, ID and DEST_TI; if any one is missing this throws,
                    // and the object holding the position is dropped with it.
                    if ((xml_reader.AttributeCount < 3) || (xml_reader.Name != "POSITION"))
                    {
                        throw new EnergyXmlParserException();
                    }
                    NAME = xml_reader.GetAttribute("NAME");
                    if (NAME == null) throw new EnergyXmlParserException();
                    ID = xml_reader.GetAttribute("ID");
                    if (ID == null) throw new EnergyXmlParserException();
                    DEST_TI = xml_reader.GetAttribute("DEST_TI");
                    if (DEST_TI == null) throw new EnergyXmlParserException();
                }
                #endregion
                #region CollectXml

                /// <summary>
                /// Writes the three attributes the reader requires.
                /// </summary>
                public void CollectToXml(XmlWriter xml_writer)
                {
                    xml_writer.WriteStartElement("POSITION");
                    xml_writer.WriteAttributeString("NAME", NAME);
                    xml_writer.WriteAttributeString("ID", ID);
                    xml_writer.WriteAttributeString("DEST_TI", DEST_TI);
                    xml_writer.WriteEndElement();
                }
                #endregion
            }
            #endregion
        }

        #endregion

        #region Классы УСПД

        /// <summary>
        /// Устройство сбора и передачи данных - УСПД
        /// </summary>
        [Serializable, ExcludeObfuscation]
        public class ENERGY_USPD
        {
            /// <summary>
            /// PORT and ROUTE are null when unset, and the strings start empty.
            /// </summary>
            public int USPD_TYPE;
            public string IP = string.Empty;
            public string USPD_SERIAL = string.Empty;	// Номерной уникальный серийный номер УСПД
            public int? PORT = null;													// Номер порта
            public int? ROUTE = null;													// Номер маршрута
            public string USER = string.Empty;												// Пользователь
            public string PASSWORD = string.Empty;											// Пароль

            #region Конструкторы

            public ENERGY_USPD()
            {
            }

            public ENERGY_USPD(XmlReader xml_reader)
            {
                // CollectToXml writes seven attributes; the reader requires six of them by name
                // and lets USPD_TYPE be absent.
                if ((xml_reader.Name != "ENERGY_USPD") || (xml_reader.AttributeCount < 5))
                {
                    throw new EnergyXmlParserException();
                }
                string temp;

                // IP, USPD_SERIAL, USER and PASSWORD must be present but may be empty.
                temp = xml_reader.GetAttribute("IP");
                if (temp == null) throw new EnergyXmlParserException();
                IP = temp;
                // Read without a null check, so a missing USPD_TYPE becomes 0 through
                // Convert.ToInt32, while an empty or non-numeric one throws and drops the device.
                USPD_TYPE = Convert.ToInt32(xml_reader.GetAttribute("USPD_TYPE"));
                temp = xml_reader.GetAttribute("USPD_SERIAL");
                if (temp == null) throw new EnergyXmlParserException();
                USPD_SERIAL = temp;
                // PORT and ROUTE must be present; an empty value leaves them null, and any other
                // value must parse as an int, so PORT="" stays null and PORT="10" gives 10.
                temp = xml_reader.GetAttribute("PORT");
                if (temp == null) throw new EnergyXmlParserException();
                if (temp != "")
                    PORT = Convert.ToInt32(temp);

                temp = xml_reader.GetAttribute("ROUTE");
                if (temp == null) throw new EnergyXmlParserException();
                if (temp != "")
                    ROUTE = Convert.ToInt32(temp);

                temp = xml_reader.GetAttribute("USER");
                if (temp == null) throw new EnergyXmlParserException();
                USER = temp;

                temp = xml_reader.GetAttribute("PASSWORD");
                if (temp == null) throw new EnergyXmlParserException();
                PASSWORD = temp;
            }
            #endregion

            #region CollectXml

            /// <summary>
            /// Writes all seven attributes. A null PORT or ROUTE goes out as an empty value and
            /// reads back as null, while a null USER or PASSWORD goes out empty and reads back as
            /// an empty string, not null.
            /// </summary>
            public void CollectToXml(XmlWriter xml_writer)
            {
                xml_writer.WriteStartElement("ENERGY_USPD");
                xml_writer.WriteAttributeString("IP", IP);
                xml_writer.WriteAttributeString("USPD_TYPE", USPD_TYPE.ToString());
                xml_writer.WriteAttributeString("USPD_SERIAL", USPD_SERIAL);
                xml_writer.WriteAttributeString("PORT", (PORT==null)?string.Empty:PORT.ToString());
                xml_writer.WriteAttributeString("ROUTE", (ROUTE==null)?string.Empty:ROUTE.ToString());
                xml_writer.WriteAttributeString("USER", (USER==null)?string.Empty:USER.ToString());
                xml_writer.WriteAttributeString("PASSWORD", (PASSWORD==null)?string.Empty:PASSWORD.ToString());
                xml_writer.WriteEndElement();
            }
            #endregion
        }
        #endregion
    }
}
