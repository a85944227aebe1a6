using System;
using System.IO;
using System.Xml;
using System.Security.Cryptography;
using Quarerio.Public;
using Quarerio.Common.Shared;

namespace Quarerio.Energy.IO
{
    /// <summary>
    /// Класс для чтения и сохранения ERE-документов
    /// </summary>
    [ExcludeObfuscation]
    public class EnergyParserXml
    {
        [ExcludeObfuscation]
        public enum EParserUsage
        {
            /// <summary>
            /// The chosen value is passed unchanged to ENERGY_STRUCTURE when parsing.
            /// </summary>
            Normal = 1,
            ArmPs = 2
        }

        private BelrilixFileStream file_str = null;   // файл с xml-документом
        private MemoryStream memory_str = null;  // буфер с xml-документом
        private EParserUsage ParserUsage = EParserUsage.Normal;
        #region ParserXmlCreat
        private XmlReader xml_reader = null;     // для чтения
        private XmlReaderSettings Xml_set = null;   // настройки Xml_reader
        #endregion ParserXmlCreat

        /// <summary>
        /// базовый конструктор 
        /// </summary>
        public EnergyParserXml()
        {
            memory_str = new MemoryStream();
            #region ParserXmlCreat
            //Создание Xml_reader
            Xml_set = new XmlReaderSettings();
            // The reader expects one complete XML document, and fragments are rejected. Whitespace
            // and comment nodes are skipped, so ENERGY_STRUCTURE only receives content nodes.
            Xml_set.ConformanceLevel = ConformanceLevel.Document;
            Xml_set.IgnoreWhitespace = true;
            Xml_set.IgnoreComments = true;
            #endregion ParserXmlCreat
        }

        public EnergyParserXml(EParserUsage ParserUsage) : this()
        {
            this.ParserUsage = ParserUsage;
        }

        /// <summary>
        /// разбирает файл c xml-документом с ERE и возвращает объект E.S.
        /// </summary>
        /// <param name="FilePath">полное имя файла xml-документа с ERE</param>
        /// <returns>Объект E.S.</returns>
        public ENERGY_STRUCTURE ParseXml(string FilePath)
        {   // чтение xml-документа с ERE 
            try
            {
                file_str = new BelrilixFileStream(FilePath, Quarerio.Public.FileModeEx.OpenExisting,
                    Quarerio.Public.FileAccessEx.Read, Quarerio.Public.FileShareEx.Read);

                memory_str = new MemoryStream(); //очищаем буфер
                memory_str.Position = 0;
                // The whole file is copied into memory so it can be closed in the finally block
                // before parsing starts. The reader then works only on the buffer.
                byte[] b = new byte[file_str.Length];
                file_str.Read(b, 0, b.Length);
                memory_str = new MemoryStream(b);
            }
            finally
            {
                if (file_str != null)
                    file_str.Close();
            }
            // A stream built over the byte array starts at position 0, so no rewind is needed
            // before reading.
            xml_reader = XmlReader.Create(memory_str, Xml_set);
            ENERGY_STRUCTURE Ers = new ENERGY_STRUCTURE(xml_reader, ParserUsage);
            xml_reader.Close();
            return Ers;
        }
        /// <summary>
        /// разбирает массив байтов c xml-документом с ERE и возвращает объект E.S.
        /// </summary>
        /// <param name="buf">Буфер с xml-документом</param>
        /// <returns>Объект E.S.</returns>
        public ENERGY_STRUCTURE ParseXml(byte[] buf)
        {   // чтение xml-документа с ERE
            memory_str = new MemoryStream();
            memory_str.Position = 0;
            // очищаем буфер
            memory_str.Write(buf, 0, buf.Length);
            // Writing leaves the position at the end of the data. Rewinding here lets the reader
            // see the document from its first byte.
            memory_str.Position = 0;

            xml_reader = XmlReader.Create(memory_str, Xml_set);
            ENERGY_STRUCTURE Ers = new ENERGY_STRUCTURE(xml_reader, ParserUsage);
            xml_reader.Close();
            return Ers;
        }

        /// <summary>
        /// формирует xml-документ c ERE по объекту E.S. и сохраняет xml-документ в файле File_Path
        /// </summary>
        /// <param name="ERJstr">Объект E.S.</param>
        /// <param name="FilePath">полное имя файла xml-документа с ERE</param>
        public void CollectXml(ENERGY_STRUCTURE ERJstr, string FilePath)
        {   // запись в xml-документ с ERE в файл File_Path
            byte[] byte_str = CollectXml(ERJstr);
            string strDir = Path.GetDirectoryName(FilePath);
            // For a bare file name, GetDirectoryName returns an empty string. In that case the
            // file is written relative to the current folder and no folder is created.
            if (strDir != string.Empty && !Directory.Exists(strDir))
                Directory.CreateDirectory(strDir);
            // CreateAlways replaces any existing file. Share mode None keeps other readers out
            // until Close.
            file_str = new BelrilixFileStream(FilePath, Quarerio.Public.FileModeEx.CreateAlways,
                Quarerio.Public.FileAccessEx.Write, Quarerio.Public.FileShareEx.None);
            file_str.Write(byte_str, 0, byte_str.Length);
            file_str.Close();
        }
        /// <summary>
        /// формирует xml-документ c ERE по объекту E.S. и сохраняет xml-документ в массиве байтов
        /// </summary>
        /// <param name="ERJstr">Объект E.S.</param>
        /// <returns>xml-документ с ERE в массиве байтов</returns>
        public byte[] CollectXml(ENERGY_STRUCTURE ERJstr)
        {   // запись в xml-документ с ERE в память
            memory_str = new MemoryStream();
            memory_str.Position = 0;
            // создание файла с документом xml
            XmlWriterSettings xml_cset = new XmlWriterSettings();
            xml_cset.ConformanceLevel = ConformanceLevel.Document;
            xml_cset.Indent = true;
            // The output is indented, so the bytes and the MD5 depend on this formatting as well
            // as on the data.
            XmlWriter wr = XmlWriter.Create(memory_str, xml_cset);
            try
            {
                ERJstr.CollectToXml(wr);
            }
            catch (Exception)
            {
                // Any failure while building the document surfaces as EnergyXmlParserException,
                // and the original exception is not passed on.
                throw new EnergyXmlParserException();
            }
            // Closing flushes buffered output into memory_str, so it must happen before ToArray.
            // XmlWriter.Create leaves the stream open by default, which lets the MD5 overload
            // reread it.
            wr.Close();
            //чтение из памяти
            memory_str.Position = 0;
            return memory_str.ToArray();
        }
        /// <summary>
        /// формирует xml-документ c ERE по объекту E.S., сохраняет xml-документ в массиве байтов, а также формирует MD5 хэш-сумму
        /// </summary>
        /// <param name="ERJstr">Объект E.S.</param>
        /// <param name="md5hash">MD5 хэш-сумма</param>
        /// <returns>xml-документ с ERE в массиве байтов</returns>
        public byte[] CollectXml(ENERGY_STRUCTURE ERJstr, out byte[] md5hash)
        {   // запись в xml-документ с ERE в память
            byte[] str_memory_str = CollectXml(ERJstr);
            MD5 md5 = MD5.Create();
            // memory_str still holds the bytes just returned by CollectXml. Rewinding makes the
            // hash cover exactly those bytes, from the start.
            memory_str.Position = 0;
            md5hash = md5.ComputeHash(memory_str);
            return str_memory_str;
        }

    }
}
