// Кодек клиента RemoteAdmin (порт 3100).
//
// Кадр (все числа little-endian, как читает ServerSocket):
//   запрос : u16 0xFFFF | u16 Command       | u32 len | тело запроса (len байт)
//   ответ  : u16 0xFFFF | u16 CommandAnswer | u32 len | u8 ResultCommand | тело ответа (len - 1 байт)
// CommandAnswer = 0x8000 + Command; на неизвестную команду сервер отвечает 0x8000 + её номер и UnknownCommand.
// Поля: bool = u8 (0/1); str = u16 число байт UTF-8 (0xFFFF = null) + байты; bytes = u32 число байт + байты;
//   time = i64 DateTime.Ticks (0 = нет значения);
//   value = u8 RegistryValueType + String: str | UInt32: u32 | UInt64: u64 | Binary: bytes |
//           MultiString: u16 n + n × str | None: ничего.
// Ответы с сообщением об ошибке несут str errorMessage сразу после ResultCommand; остальные поля
// ответа следуют только при ResultCommand = OK.
//
// Команда (запрос)          тело запроса                                        поля ответа (после result [, errorMessage])
// BrowseFiles 1             str dir, bool child, u32 pos, u32 portion            err; bool isLast, u32 total, u32 size, str xml
// BrowseCompressFiles 15    str dir, bool child, bool compress, u32 pos, u32 portion
//                                                                                err; bool isLast, bool isEmpty, u32 total, u32 size, packed xml
// FileInfo 2                str file, u32 crcSize (0 = весь файл)                err; u32 size, u32 crc (CRC первых crcSize байт)
// UploadFile 3              str file, bool forceDir, u32 pos, bytes data         err; u32 newPos
// UploadCompressFile 13     str file, bool forceDir, bool compress, u32 pos, bytes data (zlib при compress)
//                                                                                err; bool isEmpty, u32 newPos
// DownloadFile 4            str file, u32 pos, u32 size                          err; u32 size, bytes data
// DownloadCompressFile 14   str file, bool compress, u32 pos, u32 size           err; bool isEmpty, u32 size, packed data
// RunFile 5                 str file, str arguments, bool wait, bool debug       err; str output, str error, bool hasExited,
//                                                                                     i32 exitCode, str splash  (ответов несколько, до hasExited)
// DeleteFile 7              str file                                             err
// RunTests 8                str dir, bool debug                                  str testResult, bool hasExited, i32 errorCount,
//                                                                                     str completed, str splash (ответов несколько)
// Shutdown 9                i32 timeout                                          -
// SetDateTime 10            time                                                 time (время контроллера после установки)
// GetDateTime 24            -                                                    time
// ReadRegistryKey 16        u8 root, str subKey, str name                        value
// WriteRegistryKey 17       u8 root, str subKey, str name, value                 -
// ReadRegistryKeys 22       u16 n + n × (u8 root, str subKey, str name)          u16 n + n × value (None - значения нет)
// CreateEvent 18            str name, u8 EventMode, i32 holdTime                 bool created, bool signaled
// ReadXmlValue 20           str file, u16 n + n × str xpath                      u16 n + n × str (null - узла нет)
// WriteXmlValue 21          str file, u16 n + n × (str xpath, str value), bool removeEmpty
//                                                                                -
// packed = bool compressed + bytes; сжатые данные - поток zlib (Quarerio.Common.Zlib.Compress) без CRC.
// Browse: сервер строит весь XML (корень browse, элементы dir и file с атрибутом name), pos и size - в символах;
// клиент повторяет запрос с pos += size, пока не придёт пустой xml.
using System;
using System.IO;
using System.Text;
using Quarerio.Common.Zlib;
using RemoteAdmin.Protocol;

namespace Quarerio.Common.Server
{
    /// <summary>
    /// Кодирование запросов и декодирование ответов RemoteAdmin.
    /// </summary>
    public class ClientCommand
    {
        public const ushort Marker = 0xFFFF;
        public const int HeaderSize = 8;

        #region Команды

        public byte[] CommandBrowse(string rootDirectory, bool browseChild, uint positionID, uint sizePortion)
        {
            BinaryWriter writer = Begin();
            WriteString(writer, rootDirectory);
            writer.Write(browseChild);
            writer.Write(positionID);
            writer.Write(sizePortion);
            return End(writer, Command.BrowseFiles);
        }

        public byte[] CommandBrowseCompress(string rootDirectory, bool browseChild, bool compress, uint positionID, uint sizePortion)
        {
            BinaryWriter writer = Begin();
            WriteString(writer, rootDirectory);
            writer.Write(browseChild);
            writer.Write(compress);
            writer.Write(positionID);
            writer.Write(sizePortion);
            return End(writer, Command.BrowseCompressFiles);
        }

        public byte[] CommandFileInfo(string fileName, uint crcSize)
        {
            BinaryWriter writer = Begin();
            WriteString(writer, fileName);
            writer.Write(crcSize);
            return End(writer, Command.FileInfo);
        }

        public byte[] CommandUpload(string fileTarget, bool forceCreateDirectory, uint position, byte[] data, uint offset, uint size)
        {
            BinaryWriter writer = Begin();
            WriteString(writer, fileTarget);
            writer.Write(forceCreateDirectory);
            writer.Write(position);
            WriteBytes(writer, data, (int)offset, (int)size);
            return End(writer, Command.UploadFile);
        }

        public byte[] CommandUploadCompress(string fileTarget, bool forceCreateDirectory, bool compress, uint position, byte[] data, uint offset, uint size)
        {
            BinaryWriter writer = Begin();
            WriteString(writer, fileTarget);
            writer.Write(forceCreateDirectory);
            writer.Write(compress);
            writer.Write(position);
            if (compress)
            {
                byte[] packed = Compress.CompressData(data, (int)offset, (int)size, false);
                WriteBytes(writer, packed, 0, packed.Length);
            }
            else
                WriteBytes(writer, data, (int)offset, (int)size);
            return End(writer, Command.UploadCompressFile);
        }

        public byte[] CommandDownload(string fileSource, uint position, uint size)
        {
            BinaryWriter writer = Begin();
            WriteString(writer, fileSource);
            writer.Write(position);
            writer.Write(size);
            return End(writer, Command.DownloadFile);
        }

        public byte[] CommandDownloadCompress(string fileSource, bool compress, uint position, uint size)
        {
            BinaryWriter writer = Begin();
            WriteString(writer, fileSource);
            writer.Write(compress);
            writer.Write(position);
            writer.Write(size);
            return End(writer, Command.DownloadCompressFile);
        }

        public byte[] CommandRun(string fileName, string arguments, bool waitForExit, bool debugMode)
        {
            BinaryWriter writer = Begin();
            WriteString(writer, fileName);
            WriteString(writer, arguments);
            writer.Write(waitForExit);
            writer.Write(debugMode);
            return End(writer, Command.RunFile);
        }

        public byte[] CommandDeleteFile(string fileName)
        {
            BinaryWriter writer = Begin();
            WriteString(writer, fileName);
            return End(writer, Command.DeleteFile);
        }

        public byte[] CommandRunTests(string testsDirectory, bool debugMode)
        {
            BinaryWriter writer = Begin();
            WriteString(writer, testsDirectory);
            writer.Write(debugMode);
            return End(writer, Command.RunTests);
        }

        public byte[] CommandShutdown(int timeout)
        {
            BinaryWriter writer = Begin();
            writer.Write(timeout);
            return End(writer, Command.Shutdown);
        }

        public byte[] CommandSetDateTime(DateTime dateTime)
        {
            BinaryWriter writer = Begin();
            WriteDateTime(writer, dateTime);
            return End(writer, Command.SetDateTime);
        }

        public byte[] CommandGetDateTime()
        {
            return End(Begin(), Command.GetDateTime);
        }

        public byte[] CommandReadRegistryKey(RegistryRoot root, string subKey, string valueName)
        {
            BinaryWriter writer = Begin();
            WriteName(writer, root, subKey, valueName);
            return End(writer, Command.ReadRegistryKey);
        }

        public byte[] CommandWriteRegistryKey(RegistryRoot root, string subKey, string valueName, RegistryValueType valueType, object value)
        {
            BinaryWriter writer = Begin();
            WriteName(writer, root, subKey, valueName);
            WriteValue(writer, valueType, value);
            return End(writer, Command.WriteRegistryKey);
        }

        public byte[] CommandReadRegistryKeys(RegistryParamName[] paramsName)
        {
            BinaryWriter writer = Begin();
            int count = paramsName == null ? 0 : paramsName.Length;
            writer.Write((ushort)count);
            for (int i = 0; i < count; i++)
                WriteName(writer, paramsName[i].Root, paramsName[i].SubKey, paramsName[i].ParamName);
            return End(writer, Command.ReadRegistryKeys);
        }

        public byte[] CommandCreateEvent(string eventName, EventMode eventMode, int holdTime)
        {
            BinaryWriter writer = Begin();
            WriteString(writer, eventName);
            writer.Write((byte)eventMode);
            writer.Write(holdTime);
            return End(writer, Command.CreateEvent);
        }

        public byte[] CommandReadXmlValue(string fileName, string[] xpaths)
        {
            BinaryWriter writer = Begin();
            WriteString(writer, fileName);
            WriteStrings(writer, xpaths);
            return End(writer, Command.ReadXmlValue);
        }

        public byte[] CommandWriteXmlValue(string fileName, XPathValue[] xpathValues, bool removeEmptyValue)
        {
            BinaryWriter writer = Begin();
            WriteString(writer, fileName);
            int count = xpathValues == null ? 0 : xpathValues.Length;
            writer.Write((ushort)count);
            for (int i = 0; i < count; i++)
            {
                WriteString(writer, xpathValues[i].XPath);
                WriteString(writer, xpathValues[i].Value);
            }
            writer.Write(removeEmptyValue);
            return End(writer, Command.WriteXmlValue);
        }

        #endregion

        #region Ответы

        public bool DecodeBrowse(byte[] data, out ResultCommand result, out string errorMessage, out bool isLastData, out uint totalSize, out uint sizeData, out string xmlData)
        {
            isLastData = false;
            totalSize = 0;
            sizeData = 0;
            xmlData = string.Empty;
            BinaryReader reader;
            if (!BeginAnswer(data, CommandAnswer.Browse, true, out result, out errorMessage, out reader))
                return false;
            if (reader == null)
                return true;
            try
            {
                isLastData = reader.ReadBoolean();
                totalSize = reader.ReadUInt32();
                sizeData = reader.ReadUInt32();
                xmlData = ReadString(reader);
                return true;
            }
            catch (EndOfStreamException)
            {
                return false;
            }
        }

        public bool DecodeBrowseCompress(byte[] data, out ResultCommand result, out string errorMessage, out bool isLastData, out bool isEmpty, out uint totalSize, out uint sizeData, out string xmlData)
        {
            isLastData = false;
            isEmpty = true;
            totalSize = 0;
            sizeData = 0;
            xmlData = string.Empty;
            BinaryReader reader;
            if (!BeginAnswer(data, CommandAnswer.BrowseCompressFiles, true, out result, out errorMessage, out reader))
                return false;
            if (reader == null)
                return true;
            try
            {
                isLastData = reader.ReadBoolean();
                isEmpty = reader.ReadBoolean();
                totalSize = reader.ReadUInt32();
                sizeData = reader.ReadUInt32();
                byte[] xml;
                if (!ReadPacked(reader, isEmpty, out xml))
                    return false;
                xmlData = Encoding.UTF8.GetString(xml);
                return true;
            }
            catch (EndOfStreamException)
            {
                return false;
            }
        }

        public bool DecodeFileInfo(byte[] data, out ResultCommand result, out string errorMessage, out uint size, out uint crc)
        {
            size = 0;
            crc = 0;
            BinaryReader reader;
            if (!BeginAnswer(data, CommandAnswer.FileInfo, true, out result, out errorMessage, out reader))
                return false;
            if (reader == null)
                return true;
            try
            {
                size = reader.ReadUInt32();
                crc = reader.ReadUInt32();
                return true;
            }
            catch (EndOfStreamException)
            {
                return false;
            }
        }

        public bool DecodeUpload(byte[] data, out ResultCommand result, out string errorMessage, out uint newPosition)
        {
            newPosition = 0;
            BinaryReader reader;
            if (!BeginAnswer(data, CommandAnswer.Upload, true, out result, out errorMessage, out reader))
                return false;
            if (reader == null)
                return true;
            try
            {
                newPosition = reader.ReadUInt32();
                return true;
            }
            catch (EndOfStreamException)
            {
                return false;
            }
        }

        public bool DecodeUploadCompress(byte[] data, out ResultCommand result, out string errorMessage, out bool isEmpty, out uint newPosition)
        {
            isEmpty = true;
            newPosition = 0;
            BinaryReader reader;
            if (!BeginAnswer(data, CommandAnswer.UploadCompressFile, true, out result, out errorMessage, out reader))
                return false;
            if (reader == null)
                return true;
            try
            {
                isEmpty = reader.ReadBoolean();
                newPosition = reader.ReadUInt32();
                return true;
            }
            catch (EndOfStreamException)
            {
                return false;
            }
        }

        public bool DecodeDownload(byte[] data, out ResultCommand result, out string errorMessage, out uint size, out byte[] fileData)
        {
            size = 0;
            fileData = new byte[0];
            BinaryReader reader;
            if (!BeginAnswer(data, CommandAnswer.Download, true, out result, out errorMessage, out reader))
                return false;
            if (reader == null)
                return true;
            try
            {
                size = reader.ReadUInt32();
                fileData = ReadBytes(reader);
                return true;
            }
            catch (EndOfStreamException)
            {
                return false;
            }
        }

        public bool DecodeDownloadCompress(byte[] data, out ResultCommand result, out string errorMessage, out bool isEmpty, out uint size, out byte[] fileData)
        {
            isEmpty = true;
            size = 0;
            fileData = new byte[0];
            BinaryReader reader;
            if (!BeginAnswer(data, CommandAnswer.DownloadCompressFile, true, out result, out errorMessage, out reader))
                return false;
            if (reader == null)
                return true;
            try
            {
                isEmpty = reader.ReadBoolean();
                size = reader.ReadUInt32();
                return ReadPacked(reader, isEmpty, out fileData);
            }
            catch (EndOfStreamException)
            {
                return false;
            }
        }

        public bool DecodeRun(byte[] data, out ResultCommand result, out string outputInfo, out string errorInfo, out bool hasExited, out int exitCode, out string splashMessage, out string errorMessage)
        {
            outputInfo = string.Empty;
            errorInfo = string.Empty;
            hasExited = false;
            exitCode = 0;
            splashMessage = string.Empty;
            BinaryReader reader;
            if (!BeginAnswer(data, CommandAnswer.Run, true, out result, out errorMessage, out reader))
                return false;
            if (reader == null)
                return true;
            try
            {
                outputInfo = ReadString(reader);
                errorInfo = ReadString(reader);
                hasExited = reader.ReadBoolean();
                exitCode = reader.ReadInt32();
                splashMessage = ReadString(reader);
                return true;
            }
            catch (EndOfStreamException)
            {
                return false;
            }
        }

        public bool DecodeDeleteFile(byte[] data, out ResultCommand result, out string errorMessage)
        {
            BinaryReader reader;
            return BeginAnswer(data, CommandAnswer.DeleteFile, true, out result, out errorMessage, out reader);
        }

        public bool DecodeRunTests(byte[] data, out ResultCommand result, out string testResult, out bool hasExited, out int errorCount, out string completedMessage, out string splashMessage)
        {
            testResult = string.Empty;
            hasExited = false;
            errorCount = 0;
            completedMessage = string.Empty;
            splashMessage = string.Empty;
            string errorMessage;
            BinaryReader reader;
            if (!BeginAnswer(data, CommandAnswer.RunTests, false, out result, out errorMessage, out reader))
                return false;
            if (reader == null)
                return true;
            try
            {
                testResult = ReadString(reader);
                hasExited = reader.ReadBoolean();
                errorCount = reader.ReadInt32();
                completedMessage = ReadString(reader);
                splashMessage = ReadString(reader);
                return true;
            }
            catch (EndOfStreamException)
            {
                return false;
            }
        }

        public bool DecodeShutdown(byte[] data, out ResultCommand result)
        {
            string errorMessage;
            BinaryReader reader;
            return BeginAnswer(data, CommandAnswer.Shutdown, false, out result, out errorMessage, out reader);
        }

        public bool DecodeSetDateTime(byte[] data, out ResultCommand result, out DateTime? dateTime)
        {
            return DecodeDateTime(data, CommandAnswer.SetDateTime, out result, out dateTime);
        }

        public bool DecodeGetDateTime(byte[] data, out ResultCommand result, out DateTime? dateTime)
        {
            return DecodeDateTime(data, CommandAnswer.GetDateTime, out result, out dateTime);
        }

        public bool DecodeReadRegistryKey(byte[] data, out ResultCommand result, out RegistryValueType valueType, out object value)
        {
            valueType = RegistryValueType.None;
            value = null;
            string errorMessage;
            BinaryReader reader;
            if (!BeginAnswer(data, CommandAnswer.ReadRegistryKey, false, out result, out errorMessage, out reader))
                return false;
            if (reader == null)
                return true;
            try
            {
                return ReadValue(reader, out valueType, out value);
            }
            catch (EndOfStreamException)
            {
                return false;
            }
        }

        public bool DecodeWriteRegistryKey(byte[] data, out ResultCommand result)
        {
            string errorMessage;
            BinaryReader reader;
            return BeginAnswer(data, CommandAnswer.WriteRegistryKey, false, out result, out errorMessage, out reader);
        }

        public bool DecodeReadRegistryKeys(byte[] data, out ResultCommand result, out RegistryParamValue[] paramsValue)
        {
            paramsValue = null;
            string errorMessage;
            BinaryReader reader;
            if (!BeginAnswer(data, CommandAnswer.ReadRegistryKeys, false, out result, out errorMessage, out reader))
                return false;
            if (reader == null)
                return true;
            try
            {
                RegistryParamValue[] values = new RegistryParamValue[reader.ReadUInt16()];
                for (int i = 0; i < values.Length; i++)
                {
                    if (!ReadValue(reader, out values[i].ParamType, out values[i].ParamValue))
                        return false;
                }
                paramsValue = values;
                return true;
            }
            catch (EndOfStreamException)
            {
                return false;
            }
        }

        public bool DecodeCreateEvent(byte[] data, out ResultCommand result, out bool created, out bool signaled)
        {
            created = false;
            signaled = false;
            string errorMessage;
            BinaryReader reader;
            if (!BeginAnswer(data, CommandAnswer.CreateEvent, false, out result, out errorMessage, out reader))
                return false;
            if (reader == null)
                return true;
            try
            {
                created = reader.ReadBoolean();
                signaled = reader.ReadBoolean();
                return true;
            }
            catch (EndOfStreamException)
            {
                return false;
            }
        }

        public bool DecodeReadXmlValue(byte[] data, out ResultCommand result, out string[] values)
        {
            values = null;
            string errorMessage;
            BinaryReader reader;
            if (!BeginAnswer(data, CommandAnswer.ReadXmlValue, false, out result, out errorMessage, out reader))
                return false;
            if (reader == null)
                return true;
            try
            {
                values = ReadStrings(reader);
                return true;
            }
            catch (EndOfStreamException)
            {
                return false;
            }
        }

        public bool DecodeWriteXmlValue(byte[] data, out ResultCommand result)
        {
            string errorMessage;
            BinaryReader reader;
            return BeginAnswer(data, CommandAnswer.WriteXmlValue, false, out result, out errorMessage, out reader);
        }

        #endregion

        #region Поля кадра

        private bool DecodeDateTime(byte[] data, CommandAnswer answer, out ResultCommand result, out DateTime? dateTime)
        {
            dateTime = null;
            string errorMessage;
            BinaryReader reader;
            if (!BeginAnswer(data, answer, false, out result, out errorMessage, out reader))
                return false;
            if (reader == null)
                return true;
            try
            {
                long ticks = reader.ReadInt64();
                if (ticks != 0)
                    dateTime = new DateTime(ticks);
                return true;
            }
            catch (EndOfStreamException)
            {
                return false;
            }
            catch (ArgumentOutOfRangeException)
            {
                return false;
            }
        }

        /// <summary>
        /// Проверяет заголовок ответа и читает ResultCommand (и сообщение об ошибке).
        /// reader = null, если ResultCommand не OK и других полей нет.
        /// </summary>
        private static bool BeginAnswer(byte[] data, CommandAnswer answer, bool hasErrorMessage, out ResultCommand result, out string errorMessage, out BinaryReader reader)
        {
            result = ResultCommand.Fail;
            errorMessage = string.Empty;
            reader = null;
            if (data == null || data.Length < HeaderSize + 1)
                return false;
            BinaryReader header = new BinaryReader(new MemoryStream(data), Encoding.UTF8);
            if (header.ReadUInt16() != Marker || header.ReadUInt16() != (ushort)answer)
                return false;
            uint length = header.ReadUInt32();
            if (length < 1 || HeaderSize + length > data.Length)
                return false;
            try
            {
                result = (ResultCommand)header.ReadByte();
                if (hasErrorMessage)
                    errorMessage = ReadString(header) ?? string.Empty;
            }
            catch (EndOfStreamException)
            {
                return false;
            }
            if (result == ResultCommand.OK)
                reader = header;
            return true;
        }

        private static BinaryWriter Begin()
        {
            BinaryWriter writer = new BinaryWriter(new MemoryStream(), Encoding.UTF8);
            writer.Write(new byte[HeaderSize]);
            return writer;
        }

        private static byte[] End(BinaryWriter writer, Command command)
        {
            writer.Flush();
            byte[] data = ((MemoryStream)writer.BaseStream).ToArray();
            BinaryWriter header = new BinaryWriter(new MemoryStream(data));
            header.Write(Marker);
            header.Write((ushort)command);
            header.Write((uint)(data.Length - HeaderSize));
            return data;
        }

        private static void WriteString(BinaryWriter writer, string value)
        {
            if (value == null)
            {
                writer.Write((ushort)0xFFFF);
                return;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            writer.Write((ushort)bytes.Length);
            writer.Write(bytes);
        }

        private static string ReadString(BinaryReader reader)
        {
            ushort length = reader.ReadUInt16();
            if (length == 0xFFFF)
                return null;
            byte[] bytes = reader.ReadBytes(length);
            if (bytes.Length != length)
                throw new EndOfStreamException();
            return Encoding.UTF8.GetString(bytes);
        }

        private static void WriteStrings(BinaryWriter writer, string[] values)
        {
            int count = values == null ? 0 : values.Length;
            writer.Write((ushort)count);
            for (int i = 0; i < count; i++)
                WriteString(writer, values[i]);
        }

        private static string[] ReadStrings(BinaryReader reader)
        {
            string[] values = new string[reader.ReadUInt16()];
            for (int i = 0; i < values.Length; i++)
                values[i] = ReadString(reader);
            return values;
        }

        private static void WriteBytes(BinaryWriter writer, byte[] data, int offset, int count)
        {
            if (data == null)
                count = 0;
            writer.Write((uint)count);
            if (count > 0)
                writer.Write(data, offset, count);
        }

        private static byte[] ReadBytes(BinaryReader reader)
        {
            uint length = reader.ReadUInt32();
            byte[] bytes = reader.ReadBytes((int)length);
            if (bytes.Length != length)
                throw new EndOfStreamException();
            return bytes;
        }

        private static bool ReadPacked(BinaryReader reader, bool isEmpty, out byte[] data)
        {
            // Флаг сжатия ответа совпадает с флагом запроса; пустая порция не сжимается.
            bool compress = reader.ReadBoolean();
            data = ReadBytes(reader);
            if (isEmpty || !compress)
                return true;
            byte[] unpacked;
            if (!Compress.DecompressData(data, 0, data.Length, false, out unpacked))
                return false;
            data = unpacked;
            return true;
        }

        private static void WriteDateTime(BinaryWriter writer, DateTime dateTime)
        {
            writer.Write(dateTime.Ticks);
        }

        private static void WriteName(BinaryWriter writer, RegistryRoot root, string subKey, string valueName)
        {
            writer.Write((byte)root);
            WriteString(writer, subKey);
            WriteString(writer, valueName);
        }

        private static void WriteValue(BinaryWriter writer, RegistryValueType valueType, object value)
        {
            writer.Write((byte)valueType);
            switch (valueType)
            {
                case RegistryValueType.String:
                    WriteString(writer, Convert.ToString(value));
                    break;
                case RegistryValueType.UInt32:
                    writer.Write(Convert.ToUInt32(value));
                    break;
                case RegistryValueType.UInt64:
                    writer.Write(Convert.ToUInt64(value));
                    break;
                case RegistryValueType.Binary:
                    byte[] bytes = value as byte[];
                    WriteBytes(writer, bytes, 0, bytes == null ? 0 : bytes.Length);
                    break;
                case RegistryValueType.MultiString:
                    WriteStrings(writer, value as string[]);
                    break;
            }
        }

        private static bool ReadValue(BinaryReader reader, out RegistryValueType valueType, out object value)
        {
            valueType = (RegistryValueType)reader.ReadByte();
            value = null;
            switch (valueType)
            {
                case RegistryValueType.None:
                    return true;
                case RegistryValueType.String:
                    value = ReadString(reader);
                    return true;
                case RegistryValueType.UInt32:
                    value = reader.ReadUInt32();
                    return true;
                case RegistryValueType.UInt64:
                    value = reader.ReadUInt64();
                    return true;
                case RegistryValueType.Binary:
                    value = ReadBytes(reader);
                    return true;
                case RegistryValueType.MultiString:
                    value = ReadStrings(reader);
                    return true;
            }
            return false;
        }

        #endregion
    }
}
