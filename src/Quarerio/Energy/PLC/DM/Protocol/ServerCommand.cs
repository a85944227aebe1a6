/*
 * Decodes client requests and encodes the server's replies in a binary command protocol for meter
 * data. Each request begins with a one-byte command code. DecodeCommand reads that code so the
 * caller can choose the matching Decode* method, and each Command* method builds a reply whose
 * first byte is the same code with the 0x80 bit set. Multi-byte fields are written low byte first.
 * Most list requests and replies carry a compress flag, and when it is set the rest of the payload
 * is a UInt16 length plus compressed bytes, handled by Common.DecompressCommand or
 * Common.CompressCommand. Every encoder writes into one shared _buffer from offset 0 and returns
 * the used part through ExtractBuffer.
 */
using System;
using Quarerio.Common.Shared;
using Quarerio.Energy.PLC.ConsumerData;
using Quarerio.Energy.PLC.IO;
using Quarerio.Energy.PLC.M225;

namespace Quarerio.Energy.PLC.DM.Protocol
{
    public class ServerCommand
    {
        #region Consts

        /// <summary>
        /// Following the documented meaning of firstHigh, false puts the low byte first for word
        /// and int fields. The same constant is used for both decoding and encoding, so both
        /// directions agree on byte order.
        /// </summary>
        const bool FirstHigh = false;
        /// <summary>
        /// Starting size of _buffer. ExtractBuffer also uses it as its threshold, resetting the
        /// buffer once it exceeds twice this value (0x400 bytes).
        /// </summary>
        const int BufferSize = 0x200;
        /// <summary>
        /// This bit is ORed into the command code to mark a reply, so request code 0x05 is answered
        /// with 0x85. A code that already has this bit set produces a reply code equal to itself.
        /// </summary>
        const byte ResponseFlag = 0x80;

        #endregion Consts

        #region Fields

        /// <summary>
        /// Scratch buffer that all Command* methods share. It is passed by ref to the DataUtils
        /// writers, which may replace it with another array. Every encoder starts writing at offset
        /// 0, so each call overwrites the previous reply's bytes.
        /// </summary>
        byte[] _buffer = new byte[BufferSize];

        #endregion Fields

        #region Public

        /// <summary>
        /// Метод декодирует входную команду и выдает её тип
        /// </summary>
        /// 	<param name="cmnd">команда</param>
        /// 	<param name="command">тип команды</param>
        public bool DecodeCommand (byte[] cmnd, out CommandClient command)
        {
            // Set before the null check so that callers always receive a defined value when the
            // method returns false.
            command = CommandClient.None;
            if (cmnd == null)
                return false;

            int offset = 0;

            byte value = 0;
            // Reads only the first byte. Any byte value is cast to CommandClient without a range
            // check, so an unlisted code still returns true with that raw value.
            if (!DataUtils.DataToByte (cmnd, ref offset, out value))
                return false;
            else
                command = (CommandClient)value;

            return true;
        }

        /// <summary>
        /// Метод декодирует команду инициализации
        /// </summary>
        public bool DecodeInit (byte[] cmnd, out byte[] data)
        {
            data = null;
            if (cmnd == null)
                return false;

            // Unlike the other decoders, the init request has no command byte. Parsing starts
            // directly with the length field at offset 0.
            int offset = 0;
            ushort dataLength = 0;
            // Layout: UInt16 length N, then N compressed bytes, then a UInt16 CRC16. For example,
            // with N = 10 the payload occupies bytes 2..11 and the CRC occupies bytes 12..13.
            if (!DataUtils.DataToUInt16 (cmnd, ref offset, FirstHigh, out dataLength))
                return false;
            byte[] dataCompress = null;
            if (!DataUtils.DataToArray (cmnd, ref offset, ref dataCompress, 0, dataLength))
                return false;
            ushort crcCalc = 0;
            if (!DataUtils.DataToUInt16 (cmnd, ref offset, FirstHigh, out crcCalc))
                return false;
            // The CRC is computed over the compressed bytes, not the decompressed result. A
            // mismatch rejects the request before any decompression is attempted.
            if (crcCalc != DataUtils.CRC16(dataCompress, 0, dataLength))
                return false;
            // Common.DecompressData catches every exception and returns false, so corrupt
            // compressed data fails here and leaves data null.
            if (!Common.DecompressData (dataCompress, 0, dataLength, out data))
                return false;
            return true;
        }

        /// <summary>
        /// Метод кодирует ответ на команду инициализации
        /// </summary>
        /// <param name="result">команда</param>
        public byte[] CommandInit (InitResult result)
        {
            int offset = 0;
            // The init reply is the bare InitResult byte. It has no response code, unlike every
            // other reply built below.
            DataUtils.ByteToData ((byte)result, ref _buffer, ref offset);
            return ExtractBuffer (offset);
        }

        /// <summary>
        /// Request layout: code, compress flag, then a UInt16 count followed by count entries, each
        /// holding an Int32 MeterID and start and end DateTime2000 values. When the flag is set,
        /// everything after the flag is compressed.
        /// </summary>
        public bool DecodeReadMeterState(byte[] cmnd, out bool compress, out MeterParams[] meterList)
        {
            compress = false;
            meterList = null;
            if (cmnd == null)
                return false;

            int offset = 0;
            byte commandCode = 0;
            if (!DataUtils.DataToByte(cmnd, ref offset, out commandCode))
                return false;
            // Rejecting a mismatched code means that calling the wrong decoder returns false
            // instead of misreading fields.
            if ((CommandClient)commandCode != CommandClient.ReadMeterState)
                return false;

            if (!DataUtils.DataToBool(cmnd, ref offset, out compress))
                return false;
            // When compressed, DecompressCommand reads a UInt16 length at the current offset and
            // replaces the local cmnd with the decompressed bytes. It also resets offset to 0, so
            // the count and entries are parsed from the decompressed payload. The caller's array
            // is unchanged, because cmnd is a by-value parameter here.
            if (compress && !Common.DecompressCommand(ref cmnd, ref offset, FirstHigh))
                return false;

            ushort count = 0;
            if (!DataUtils.DataToUInt16(cmnd, ref offset, FirstHigh, out count))
                return false;
            // If a read fails partway through the loop, meterList stays partly filled with the
            // entries read so far, and the method returns false.
            meterList = new MeterParams[count];
            for (int i = 0; i < count; i++)
            {
                meterList[i] = new MeterParams();

                if (!DataUtils.DataToInt32(cmnd, ref offset, FirstHigh, out meterList[i].MeterID))
                    return false;
                if (!DataUtils.DataToDateTime2000(cmnd, ref offset, FirstHigh, out meterList[i].StartDT))
                    return false;
                if (!DataUtils.DataToDateTime2000(cmnd, ref offset, FirstHigh, out meterList[i].EndDT))
                    return false;
            }
            return true;
        }

        public byte[] CommandReadMeterState(bool compress,
            ConsumerMeterCurrentState[] meterStateList)
        {
            int offset = 0;
            offset = 0;
            DataUtils.ByteToData(ResponseCode(CommandClient.ReadMeterState), ref _buffer, ref offset);
            DataUtils.BoolToData(compress, ref _buffer, ref offset);
            // indexCompress marks the first byte after the compress flag. The code and the flag
            // stay uncompressed, so the receiver can read them before deciding whether to
            // decompress.
            int indexCompress = offset;
            // The length is truncated to 16 bits. The loop uses the same truncated count, so the
            // count written always matches the number of entries serialized.
            ushort count = (ushort)DataUtils.Length(meterStateList);
            DataUtils.UInt16ToData(count, ref _buffer, ref offset, FirstHigh);
            for (int i = 0; i < count; i++)
                IO.CurrentState.MeterCurrentStateToData(meterStateList[i], ref _buffer, ref offset, FirstHigh);
            if (compress)
                Common.CompressCommand(ref _buffer, ref offset, indexCompress, offset - indexCompress, FirstHigh);

            return ExtractBuffer(offset);
        }

        /// <summary>
        /// Same prefix as ReadMeterState, but a UInt16 maxCount precedes the meter count. Each
        /// entry also ends with a UInt16 count followed by that many Int32 command IDs.
        /// </summary>
        public bool DecodeReadConsumerPower(byte[] cmnd, out bool compress, out ushort maxCount,
            out MeterCommandParams[] meterList)
        {
            compress = false;
            maxCount = 0;
            meterList = null;
            if (cmnd == null)
                return false;

            int offset = 0;
            byte commandCode = 0;
            if (!DataUtils.DataToByte(cmnd, ref offset, out commandCode))
                return false;
            if ((CommandClient)commandCode != CommandClient.ReadConsumerPower)
                return false;

            if (!DataUtils.DataToBool(cmnd, ref offset, out compress))
                return false;
            if (compress && !Common.DecompressCommand(ref cmnd, ref offset, FirstHigh))
                return false;

            if (!DataUtils.DataToUInt16(cmnd, ref offset, FirstHigh, out maxCount))
                return false;

            ushort count = 0;
            if (!DataUtils.DataToUInt16(cmnd, ref offset, FirstHigh, out count))
                return false;
            // Before the array is allocated, the remaining bytes must cover at least 4 bytes (one
            // Int32 MeterID) per entry. For example, count 1000 with 50 bytes left gives 4000 >
            // 50, so the method returns false.
            if (!HasData(cmnd, offset, count, sizeof(int)))
                return false;
            meterList = new MeterCommandParams[count];
            for (int i = 0; i < count; i++)
            {
                meterList[i] = new MeterCommandParams();

                if (!DataUtils.DataToInt32(cmnd, ref offset, FirstHigh, out meterList[i].MeterID))
                    return false;
                if (!DataUtils.DataToDateTime2000(cmnd, ref offset, FirstHigh, out meterList[i].StartDT))
                    return false;
                if (!DataUtils.DataToDateTime2000(cmnd, ref offset, FirstHigh, out meterList[i].EndDT))
                    return false;
                ushort countCommand = 0;
                if (!DataUtils.DataToUInt16(cmnd, ref offset, FirstHigh, out countCommand))
                    return false;
                // The inner list holds only Int32 values, so this check covers every read the
                // inner loop makes for this entry.
                if (!HasData(cmnd, offset, countCommand, sizeof(int)))
                    return false;
                meterList[i].CommandIDList = new int[countCommand];
                for (int j = 0; j < countCommand; j++)
                    if (!DataUtils.DataToInt32(cmnd, ref offset, FirstHigh, out meterList[i].CommandIDList[j]))
                        return false;
            }
            return true;
        }

        /// <summary>
        /// Reply layout: code, compress flag, overflow flag, UInt16 count, then the entries.
        /// </summary>
        public byte[] CommandReadConsumerPower(bool compress, bool overflow,
            ConsumerPowerManagementStore[] meterPowerList)
        {
            int offset = 0;
            DataUtils.ByteToData(ResponseCode(CommandClient.ReadConsumerPower), ref _buffer, ref offset);
            DataUtils.BoolToData(compress, ref _buffer, ref offset);
            int indexCompress = offset;
            // The overflow flag is written after indexCompress, so it falls inside the compressed
            // section. The receiver must decompress before it can read the flag.
            DataUtils.BoolToData(overflow, ref _buffer, ref offset);
            ushort count = (ushort)DataUtils.Length(meterPowerList);
            DataUtils.UInt16ToData(count, ref _buffer, ref offset, FirstHigh);
            for (int i = 0; i < count; i++)
                ConsumerPower.ConsumerPowerToData(meterPowerList[i], ref _buffer, ref offset, FirstHigh);
            if (compress)
                Common.CompressCommand(ref _buffer, ref offset, indexCompress, offset - indexCompress, FirstHigh);

            return ExtractBuffer(offset);
        }

        /// <summary>
        /// Request layout: code, then one record parsed by ConsumerPower.DataToConsumerPower. There
        /// is no compress flag and no count.
        /// </summary>
        public bool DecodeAddCommands(byte[] cmnd, out ConsumerPowerManagementStore commands)
        {
            commands = null;
            if (cmnd == null)
                return false;

            int offset = 0;
            byte commandCode = 0;
            if (!DataUtils.DataToByte(cmnd, ref offset, out commandCode))
                return false;
            if ((CommandClient)commandCode != CommandClient.AddCommands)
                return false;

            if (!ConsumerPower.DataToConsumerPower(cmnd, ref offset, FirstHigh, out commands))
                return false;
            return true;
        }

        public byte[] CommandAddCommands(CommandResult commandResult)
        {
            int offset = 0;
            DataUtils.ByteToData(ResponseCode(CommandClient.AddCommands), ref _buffer, ref offset);
            // The reply is just the response code followed by the CommandResult byte.
            DataUtils.ByteToData((byte)commandResult, ref _buffer, ref offset);
            return ExtractBuffer(offset);
        }

        /// <summary>
        /// Same request layout as ReadConsumerPower, except each entry has only MeterID, start and
        /// end, with no command ID list.
        /// </summary>
        public bool DecodeReadDrums(byte[] cmnd, out bool compress, out ushort maxCount,
            out MeterParams[] meterList)
        {
            compress = false;
            maxCount = 0;
            meterList = null;
            if (cmnd == null)
                return false;

            int offset = 0;
            byte commandCode = 0;
            if (!DataUtils.DataToByte(cmnd, ref offset, out commandCode))
                return false;
            if ((CommandClient)commandCode != CommandClient.ReadDrums)
                return false;

            if (!DataUtils.DataToBool(cmnd, ref offset, out compress))
                return false;
            if (compress && !Common.DecompressCommand(ref cmnd, ref offset, FirstHigh))
                return false;

            if (!DataUtils.DataToUInt16(cmnd, ref offset, FirstHigh, out maxCount))
                return false;

            ushort count = 0;
            if (!DataUtils.DataToUInt16(cmnd, ref offset, FirstHigh, out count))
                return false;
            meterList = new MeterParams[count];
            for (int i = 0; i < count; i++)
            {
                meterList[i] = new MeterParams();

                if (!DataUtils.DataToInt32(cmnd, ref offset, FirstHigh, out meterList[i].MeterID))
                    return false;
                if (!DataUtils.DataToDateTime2000(cmnd, ref offset, FirstHigh, out meterList[i].StartDT))
                    return false;
                if (!DataUtils.DataToDateTime2000(cmnd, ref offset, FirstHigh, out meterList[i].EndDT))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Same reply layout as CommandReadConsumerPower, with the overflow flag inside the
        /// compressed section. Each entry is serialized by Drums.DrumsToData.
        /// </summary>
        public byte[] CommandReadDrums(bool compress, bool overflow, ConsumerMeterDrumsContainer[] meterDrumsList)
        {
            int offset = 0;
            DataUtils.ByteToData(ResponseCode(CommandClient.ReadDrums), ref _buffer, ref offset);
            DataUtils.BoolToData(compress, ref _buffer, ref offset);
            int indexCompress = offset;
            DataUtils.BoolToData(overflow, ref _buffer, ref offset);
            ushort count = (ushort)DataUtils.Length(meterDrumsList);
            DataUtils.UInt16ToData(count, ref _buffer, ref offset, FirstHigh);
            for (int i = 0; i < count; i++)
                Drums.DrumsToData(meterDrumsList[i], ref _buffer, ref offset, FirstHigh);
            if (compress)
                Common.CompressCommand(ref _buffer, ref offset, indexCompress, offset - indexCompress, FirstHigh);

            return ExtractBuffer(offset);
        }

        /// <summary>
        /// Layout identical to DecodeReadDrums. The two differ only in the command code they
        /// accept.
        /// </summary>
        public bool DecodeReadAllDrums(byte[] cmnd, out bool compress, out ushort maxCount,
            out MeterParams[] meterList)
        {
            compress = false;
            maxCount = 0;
            meterList = null;
            if (cmnd == null)
                return false;

            int offset = 0;
            byte commandCode = 0;
            if (!DataUtils.DataToByte(cmnd, ref offset, out commandCode))
                return false;
            if ((CommandClient)commandCode != CommandClient.ReadAllDrums)
                return false;

            if (!DataUtils.DataToBool(cmnd, ref offset, out compress))
                return false;
            if (compress && !Common.DecompressCommand(ref cmnd, ref offset, FirstHigh))
                return false;

            if (!DataUtils.DataToUInt16(cmnd, ref offset, FirstHigh, out maxCount))
                return false;

            ushort count = 0;
            if (!DataUtils.DataToUInt16(cmnd, ref offset, FirstHigh, out count))
                return false;
            meterList = new MeterParams[count];
            for (int i = 0; i < count; i++)
            {
                meterList[i] = new MeterParams();
                
                if (!DataUtils.DataToInt32(cmnd, ref offset, FirstHigh, out meterList[i].MeterID))
                    return false;
                if (!DataUtils.DataToDateTime2000(cmnd, ref offset, FirstHigh, out meterList[i].StartDT))
                    return false;
                if (!DataUtils.DataToDateTime2000(cmnd, ref offset, FirstHigh, out meterList[i].EndDT))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Identical to CommandReadDrums except for the response code, so both replies use the same
        /// entry format.
        /// </summary>
        public byte[] CommandReadAllDrums(bool compress, bool overflow, ConsumerMeterDrumsContainer[] meterDrumsList)
        {
            int offset = 0;
            DataUtils.ByteToData(ResponseCode(CommandClient.ReadAllDrums), ref _buffer, ref offset);
            DataUtils.BoolToData(compress, ref _buffer, ref offset);
            int indexCompress = offset;
            DataUtils.BoolToData(overflow, ref _buffer, ref offset);
            ushort count = (ushort)DataUtils.Length(meterDrumsList);
            DataUtils.UInt16ToData(count, ref _buffer, ref offset, FirstHigh);
            for (int i = 0; i < count; i++)
                Drums.DrumsToData(meterDrumsList[i], ref _buffer, ref offset, FirstHigh);
            if (compress)
                Common.CompressCommand(ref _buffer, ref offset, indexCompress, offset - indexCompress, FirstHigh);

            return ExtractBuffer(offset);
        }

        /// <summary>
        /// Request layout: code, UInt16 length, then that many hash bytes. There is no compress
        /// flag.
        /// </summary>
        public bool DecodeCheckConfigHash(byte[] cmnd, out byte[] hash)
        {
            hash = null;
            if (cmnd == null)
                return false;

            int offset = 0;
            byte commandCode = 0;
            if (!DataUtils.DataToByte(cmnd, ref offset, out commandCode))
                return false;
            if ((CommandClient)commandCode != CommandClient.CheckConfigHash)
                return false;

            ushort count = 0;
            if (!DataUtils.DataToUInt16(cmnd, ref offset, FirstHigh, out count))
                return false;

            if (!DataUtils.DataToArray(cmnd, ref offset, ref hash, 0, count))
                return false;
            return true;
        }

        public byte[] CommandCheckConfigHash(bool hashEqual)
        {
            int offset = 0;
            DataUtils.ByteToData(ResponseCode(CommandClient.CheckConfigHash), ref _buffer, ref offset);
            // The reply carries a single flag giving the result of the hash comparison that the
            // caller performed.
            DataUtils.BoolToData(hashEqual, ref _buffer, ref offset);

            return ExtractBuffer(offset);
        }

        /// <summary>
        /// Same request layout as DecodeReadDrums, gated on the ReadTariffStore code.
        /// </summary>
        public bool DecodeReadTariffStore(byte[] cmnd, out bool compress, out ushort maxCount,
            out MeterParams[] meterList)
        {
            compress = false;
            maxCount = 0;
            meterList = null;
            if (cmnd == null)
                return false;

            int offset = 0;
            byte commandCode = 0;
            if (!DataUtils.DataToByte(cmnd, ref offset, out commandCode))
                return false;
            if ((CommandClient)commandCode != CommandClient.ReadTariffStore)
                return false;

            if (!DataUtils.DataToBool(cmnd, ref offset, out compress))
                return false;
            if (compress && !Common.DecompressCommand(ref cmnd, ref offset, FirstHigh))
                return false;

            if (!DataUtils.DataToUInt16(cmnd, ref offset, FirstHigh, out maxCount))
                return false;
            ushort count = 0;
            if (!DataUtils.DataToUInt16(cmnd, ref offset, FirstHigh, out count))
                return false;
            meterList = new MeterParams[count];
            for (int i = 0; i < count; i++)
            {
                meterList[i] = new MeterParams();

                if (!DataUtils.DataToInt32(cmnd, ref offset, FirstHigh, out meterList[i].MeterID))
                    return false;
                if (!DataUtils.DataToDateTime2000(cmnd, ref offset, FirstHigh, out meterList[i].StartDT))
                    return false;
                if (!DataUtils.DataToDateTime2000(cmnd, ref offset, FirstHigh, out meterList[i].EndDT))
                    return false;
            }
            return true;
        }

        public byte[] CommandReadTariffStore(bool compress, bool overflow, ConsumerMeterTariffStore[] meterTariffList)
        {
            int offset = 0;
            DataUtils.ByteToData(ResponseCode(CommandClient.ReadTariffStore), ref _buffer, ref offset);
            DataUtils.BoolToData(compress, ref _buffer, ref offset);
            int indexCompress = offset;
            DataUtils.BoolToData(overflow, ref _buffer, ref offset);
            ushort count = (ushort)DataUtils.Length(meterTariffList);
            DataUtils.UInt16ToData(count, ref _buffer, ref offset, FirstHigh);
            for (int i = 0; i < count; i++)
                TariffStore.TariffStoreToData(meterTariffList[i], ref _buffer, ref offset, FirstHigh);
            if (compress)
                Common.CompressCommand(ref _buffer, ref offset, indexCompress, offset - indexCompress, FirstHigh);

            return ExtractBuffer(offset);
        }

        /// <summary>
        /// Reads, in order: code, compress flag, UInt16 maxCount, and start and end DateTime2000
        /// values. There is no meter list and no length-prefixed section.
        /// </summary>
        public bool DecodeReadWorkStore(byte[] cmnd, out bool compress, out ushort maxCount,
            out DateTime startDT, out DateTime endDT)
        {
            compress = false;
            maxCount = 0;
            startDT = DateTime.MinValue;
            endDT = DateTime.MinValue;
            if (cmnd == null)
                return false;

            int offset = 0;
            byte commandCode = 0;
            if (!DataUtils.DataToByte(cmnd, ref offset, out commandCode))
                return false;
            if ((CommandClient)commandCode != CommandClient.ReadWorkStore)
                return false;

            if (!DataUtils.DataToBool(cmnd, ref offset, out compress))
                return false;

            if (!DataUtils.DataToUInt16(cmnd, ref offset, FirstHigh, out maxCount))
                return false;

            if (!DataUtils.DataToDateTime2000(cmnd, ref offset, FirstHigh, out startDT))
                return false;
            if (!DataUtils.DataToDateTime2000(cmnd, ref offset, FirstHigh, out endDT))
                return false;

            return true;
        }

        /// <summary>
        /// Serializes a single M225JournalWork after the flags, with no entry count. Compression
        /// starts at the overflow flag, as in the other list replies.
        /// </summary>
        public byte[] CommandReadWorkStore(bool compress, bool overflow, M225JournalWork workStore)
        {
            int offset = 0;
            DataUtils.ByteToData(ResponseCode(CommandClient.ReadWorkStore), ref _buffer, ref offset);
            DataUtils.BoolToData(compress, ref _buffer, ref offset);
            int indexCompress = offset;
            DataUtils.BoolToData(overflow, ref _buffer, ref offset);
            WorkStore.WorkStoreToData(workStore, ref _buffer, ref offset, FirstHigh);
            if (compress)
                Common.CompressCommand(ref _buffer, ref offset, indexCompress, offset - indexCompress, FirstHigh);

            return ExtractBuffer(offset);
        }

        /// <summary>
        /// The request consists only of the command code, so this method just validates that first
        /// byte.
        /// </summary>
        public bool DecodeReadTopology(byte[] cmnd)
        {
            if (cmnd == null)
                return false;

            int offset = 0;
            byte commandCode = 0;
            if (!DataUtils.DataToByte(cmnd, ref offset, out commandCode))
                return false;
            if ((CommandClient)commandCode != CommandClient.ReadTopology)
                return false;

            return true;
        }

        /// <summary>
        /// The topology reply has no compress flag, and everything after the code is always
        /// compressed. The receiver must therefore always decompress it.
        /// </summary>
        public byte[] CommandReadTopology(byte[] dataTopology)
        {
            int offset = 0;
            DataUtils.ByteToData(ResponseCode(CommandClient.ReadTopology), ref _buffer, ref offset);

            int indexCompress = offset;

            int count = DataUtils.Length(dataTopology);
            // The raw topology length is written as an Int32, while CompressCommand stores the
            // compressed section's length as a UInt16.
            DataUtils.Int32ToData(count, ref _buffer, ref offset, FirstHigh);
            DataUtils.ArrayToData(dataTopology, 0, ref _buffer, ref offset, count);

            Common.CompressCommand(ref _buffer, ref offset, indexCompress, offset - indexCompress, FirstHigh);

            return ExtractBuffer(offset);
        }

        /// <summary>
        /// Request layout: code, compress flag, then a UInt16 count with no maxCount. Each entry
        /// holds MeterID, start, end and a UInt64 MaskChannels.
        /// </summary>
        public bool DecodeReadProfileStore(byte[] cmnd, out bool compress, out MeterProfileStoreParams[] meterList)
        {
            compress = false;
            meterList = null;
            if (cmnd == null)
                return false;

            int offset = 0;
            byte commandCode = 0;
            if (!DataUtils.DataToByte(cmnd, ref offset, out commandCode))
                return false;
            if ((CommandClient)commandCode != CommandClient.ReadProfileStore)
                return false;

            if (!DataUtils.DataToBool(cmnd, ref offset, out compress))
                return false;
            if (compress && !Common.DecompressCommand(ref cmnd, ref offset, FirstHigh))
                return false;

            ushort count = 0;
            if (!DataUtils.DataToUInt16(cmnd, ref offset, FirstHigh, out count))
                return false;
            meterList = new MeterProfileStoreParams[count];
            for (int i = 0; i < count; i++)
            {
                meterList[i] = new MeterProfileStoreParams();

                if (!DataUtils.DataToInt32(cmnd, ref offset, FirstHigh, out meterList[i].MeterID))
                    return false;
                if (!DataUtils.DataToDateTime2000(cmnd, ref offset, FirstHigh, out meterList[i].StartDT))
                    return false;
                if (!DataUtils.DataToDateTime2000(cmnd, ref offset, FirstHigh, out meterList[i].EndDT))
                    return false;
                if (!DataUtils.DataToUInt64(cmnd, ref offset, FirstHigh, out meterList[i].MaskChannels))
                    return false;
            }
            return true;
        }

        public byte[] CommandReadProfileStore(bool compress, ConsumerMeterProfile[] meterProfileList)
        {
            int offset = 0;
            DataUtils.ByteToData(ResponseCode(CommandClient.ReadProfileStore), ref _buffer, ref offset);
            DataUtils.BoolToData(compress, ref _buffer, ref offset);
            // This reply has no overflow flag, so compression starts directly at the UInt16 count.
            int indexCompress = offset;
            ushort count = (ushort)DataUtils.Length(meterProfileList);
            DataUtils.UInt16ToData(count, ref _buffer, ref offset, FirstHigh);
            for (int i = 0; i < count; i++)
                ProfileStore.ProfileStoreToData(meterProfileList[i], ref _buffer, ref offset, FirstHigh);
            if (compress)
                Common.CompressCommand(ref _buffer, ref offset, indexCompress, offset - indexCompress, FirstHigh);

            return ExtractBuffer(offset);
        }

        /// <summary>
        /// Same request layout as DecodeReadDrums, gated on the ReadConsumerEvent code.
        /// </summary>
        public bool DecodeReadConsumerEvent(byte[] cmnd, out bool compress, out ushort maxCount,
            out MeterParams[] meterList)
        {
            compress = false;
            maxCount = 0;
            meterList = null;
            if (cmnd == null)
                return false;
            
            int offset = 0;
            byte commandCode = 0;
            if (!DataUtils.DataToByte(cmnd, ref offset, out commandCode))
                return false;
            if ((CommandClient)commandCode != CommandClient.ReadConsumerEvent)
                return false;

            if (!DataUtils.DataToBool(cmnd, ref offset, out compress))
                return false;
            if (compress && !Common.DecompressCommand(ref cmnd, ref offset, FirstHigh))
                return false;

            if (!DataUtils.DataToUInt16(cmnd, ref offset, FirstHigh, out maxCount))
                return false;

            ushort count = 0;
            if (!DataUtils.DataToUInt16(cmnd, ref offset, FirstHigh, out count))
                return false;
            meterList = new MeterParams[count];
            for (int i = 0; i < count; i++)
            {
                meterList[i] = new MeterParams();

                if (!DataUtils.DataToInt32(cmnd, ref offset, FirstHigh, out meterList[i].MeterID))
                    return false;
                if (!DataUtils.DataToDateTime2000(cmnd, ref offset, FirstHigh, out meterList[i].StartDT))
                    return false;
                if (!DataUtils.DataToDateTime2000(cmnd, ref offset, FirstHigh, out meterList[i].EndDT))
                    return false;
            }
            return true;
        }

        public byte[] CommandReadConsumerEvent(bool compress, bool overflow, ConsumerMeterEventBook[] meterEventList)
        {
            int offset = 0;
            DataUtils.ByteToData(ResponseCode(CommandClient.ReadConsumerEvent), ref _buffer, ref offset);
            DataUtils.BoolToData(compress, ref _buffer, ref offset);
            int indexCompress = offset;
            DataUtils.BoolToData(overflow, ref _buffer, ref offset);
            ushort count = (ushort)DataUtils.Length(meterEventList);
            DataUtils.UInt16ToData(count, ref _buffer, ref offset, FirstHigh);
            for (int i = 0; i < count; i++)
                ConsumerEvent.ConsumerEventToData(meterEventList[i], ref _buffer, ref offset, FirstHigh);
            if (compress)
                Common.CompressCommand(ref _buffer, ref offset, indexCompress, offset - indexCompress, FirstHigh);


            return ExtractBuffer(offset);
        }

        /// <summary>
        /// Same layout as DecodeReadConsumerPower, including the HasData checks on both the meter
        /// count and each command list.
        /// </summary>
        public bool DecodeReadCommandStore(byte[] cmnd, out bool compress, out ushort maxCount,
            out MeterCommandParams[] meterList)
        {
            compress = false;
            maxCount = 0;
            meterList = null;
            if (cmnd == null)
                return false;

            int offset = 0;
            byte commandCode = 0;
            if (!DataUtils.DataToByte(cmnd, ref offset, out commandCode))
                return false;
            if ((CommandClient)commandCode != CommandClient.ReadCommandStore)
                return false;

            if (!DataUtils.DataToBool(cmnd, ref offset, out compress))
                return false;
            if (compress && !Common.DecompressCommand(ref cmnd, ref offset, FirstHigh))
                return false;

            if (!DataUtils.DataToUInt16(cmnd, ref offset, FirstHigh, out maxCount))
                return false;

            ushort count = 0;
            if (!DataUtils.DataToUInt16(cmnd, ref offset, FirstHigh, out count))
                return false;
            if (!HasData(cmnd, offset, count, sizeof(int)))
                return false;
            meterList = new MeterCommandParams[count];
            for (int i = 0; i < count; i++)
            {
                meterList[i] = new MeterCommandParams();

                if (!DataUtils.DataToInt32(cmnd, ref offset, FirstHigh, out meterList[i].MeterID))
                    return false;
                if (!DataUtils.DataToDateTime2000(cmnd, ref offset, FirstHigh, out meterList[i].StartDT))
                    return false;
                if (!DataUtils.DataToDateTime2000(cmnd, ref offset, FirstHigh, out meterList[i].EndDT))
                    return false;
                ushort countCommand = 0;
                if (!DataUtils.DataToUInt16(cmnd, ref offset, FirstHigh, out countCommand))
                    return false;
                if (!HasData(cmnd, offset, countCommand, sizeof(int)))
                    return false;
                meterList[i].CommandIDList = new int[countCommand];
                for (int j = 0; j < countCommand; j++)
                    if (!DataUtils.DataToInt32(cmnd, ref offset, FirstHigh, out meterList[i].CommandIDList[j]))
                        return false;
            }
            return true;
        }

        public byte[] CommandReadCommandStore(bool compress, bool overflow,
            ConsumerMeterDirectCommandsStore[] meterCommandList)
        {
            int offset = 0;
            DataUtils.ByteToData(ResponseCode(CommandClient.ReadCommandStore), ref _buffer, ref offset);
            DataUtils.BoolToData(compress, ref _buffer, ref offset);
            int indexCompress = offset;
            DataUtils.BoolToData(overflow, ref _buffer, ref offset);
            ushort count = (ushort)DataUtils.Length(meterCommandList);
            DataUtils.UInt16ToData(count, ref _buffer, ref offset, FirstHigh);
            for (int i = 0; i < count; i++)
                CommandStore.CommandsStoreToData(meterCommandList[i], ref _buffer, ref offset, FirstHigh);
            if (compress)
                Common.CompressCommand(ref _buffer, ref offset, indexCompress, offset - indexCompress, FirstHigh);

            return ExtractBuffer(offset);
        }

        /// <summary>
        /// Request layout: code, then one record parsed by CommandStore.DataToCommandsStore, with
        /// no compress flag.
        /// </summary>
        public bool DecodeAddMeterCommands(byte[] cmnd, out ConsumerMeterDirectCommandsStore commands)
        {
            commands = null;
            if (cmnd == null)
                return false;

            int offset = 0;
            byte commandCode = 0;
            if (!DataUtils.DataToByte(cmnd, ref offset, out commandCode))
                return false;
            if ((CommandClient)commandCode != CommandClient.AddMeterCommands)
                return false;

            if (!CommandStore.DataToCommandsStore(cmnd, ref offset, FirstHigh, out commands))
                return false;
            return true;
        }

        public byte[] CommandAddMeterCommands(CommandResult commandResult)
        {
            int offset = 0;
            DataUtils.ByteToData(ResponseCode(CommandClient.AddMeterCommands), ref _buffer, ref offset);
            // The reply is the response code plus the CommandResult byte, the same shape as
            // CommandAddCommands.
            DataUtils.ByteToData((byte)commandResult, ref _buffer, ref offset);
            return ExtractBuffer(offset);
        }

        #endregion Public

        #region Private

        private static byte ResponseCode(CommandClient command)
        {
            // Example: command code 0x0A becomes 0x8A. Bits already set in the code are kept.
            return (byte)((byte)command | ResponseFlag);
        }

        private static bool HasData(byte[] data, int offset, int count, int itemSize)
        {
            // Both sides are computed as long, so count * itemSize cannot overflow int. For
            // example, count 65535 with itemSize 4 gives 262140, which is compared against Length
            // minus offset.
            return (long)count * itemSize <= (long)data.Length - offset;
        }

        private byte[] ExtractBuffer(int count)
        {
            // Returns the first count bytes of _buffer through DataUtils.GetData.
            byte[] result = DataUtils.GetData(_buffer, 0, count);
            // If a writer has replaced _buffer with an array longer than 0x400 bytes, the next
            // call starts from a fresh 0x200-byte buffer instead of holding the large array
            // between replies.
            if (_buffer.Length > BufferSize * 2)
                _buffer = new byte[BufferSize];
            return result;
        }

        #endregion Private
    }
}
