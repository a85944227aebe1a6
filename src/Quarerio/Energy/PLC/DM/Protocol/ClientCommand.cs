/*
 * Encodes requests to the concentrator and decodes its replies as flat byte frames, moving an
 * integer cursor k through each helper call. Request builders write a command byte, an optional
 * compress flag and a body into _buffer, and then take the first k bytes. When compress is true,
 * only the body after the flag is passed to Common.CompressCommand. Decoders read the reply header
 * in the same order and check the command byte. When the reply says it is compressed, they
 * decompress it, then hand the cursor to per-type parsers such as Drums or TariffStore for each
 * meter entry. Every multi-byte field uses the single _firstHigh flag, so requests and replies
 * share one byte order.
 */
using System;
using Quarerio.Common.Shared;
using Quarerio.Energy.PLC.ConsumerData;
using Quarerio.Energy.PLC.IO;
using Quarerio.Energy.PLC.M225;

namespace Quarerio.Energy.PLC.DM.Protocol
{
    /// <summary>
    /// Builds request frames for the concentrator and parses its replies. Each request starts with
    /// a CommandClient byte, and each reply must start with the matching CommandServer byte or the
    /// decoder rejects it. Every method writes into the shared _buffer from offset zero, so one
    /// instance must not build two commands at the same time.
    /// </summary>
    public class ClientCommand
    {
        /// <summary>
        /// Byte-order flag passed to every multi-byte write and read in this class. Nothing here
        /// assigns it, so it keeps its default of false, and encoders and decoders agree because
        /// they all pass this same field.
        /// </summary>
        bool _firstHigh;

        /// <summary>
        /// This frame has no command byte, unlike the other builders. The payload is compressed
        /// with Common.CompressData and written as a UInt16 length, then the compressed bytes, then
        /// a CRC16 taken over those compressed bytes only. The length is cast to UInt16, so the
        /// prefix holds the true size only when the compressed payload is at most 65535 bytes.
        /// </summary>
        public byte[] CommandInit(byte[] data, int offset, int count)
        {
            int k = 0;
            var compressData = Common.CompressData(data, offset, count);
            int compressLength = DataUtils.Length(compressData);
            DataUtils.UInt16ToData((UInt16)compressLength, ref _buffer, ref k, _firstHigh);
            DataUtils.ArrayToData(compressData, 0, ref _buffer, ref k, compressLength);
            // The CRC covers only the compressed bytes, not the length prefix in front of them, so
            // a receiver checks it against the bytes between the length and the CRC.
            UInt16 crc = DataUtils.CRC16(compressData, 0, compressLength);
            DataUtils.UInt16ToData(crc, ref _buffer, ref k, _firstHigh);
            // Only the first k bytes of _buffer form this frame; anything past k is left over from
            // earlier commands.
            return DataUtils.GetData(_buffer, 0, k);
        }

        /// <summary>
        /// The reply is a single result byte, and no CommandServer byte is checked here, unlike the
        /// other decoders. result is preset to InitResult.OK, so it still reads OK after a false
        /// return (null input or a failed byte read), and only the return value marks failure. The
        /// byte is cast to InitResult without a range check, so values outside the enum pass
        /// through.
        /// </summary>
        public bool DecodeInit(byte[] cmnd, out InitResult result)
        {
            result = InitResult.OK;
            if (cmnd == null) { return false; }
            int k = 0;
            byte b; if (!DataUtils.DataToByte(cmnd, ref k, out b)) { return false; }
            result = (InitResult)b;
            return true;
        }


        /// <summary>
        /// 100-byte scratch area used by every request builder. Each builder restarts writing at
        /// index 0, so the contents mean something only up to the k of the latest call. The
        /// decoders read from their cmnd argument and never touch this buffer.
        /// </summary>
        byte[] _buffer = new byte[100];

        /// <summary>
        /// Frame layout: command byte, compress flag, a UInt16 meter count, then for each meter its
        /// Int32 ID and its start and end times in DateTime2000 form. Unlike most read requests
        /// there is no maxCount field, and the matching reply carries no overflow flag.
        /// </summary>
        public byte[] CommandReadMeterState(bool compress, MeterParams[] meterList)
        {
            int k = 0;
            DataUtils.ByteToData((byte)CommandClient.ReadMeterState, ref _buffer, ref k);
            DataUtils.BoolToData(compress, ref _buffer, ref k);
            // startIndex marks the first byte after the flag. Compression therefore leaves the
            // command byte and the flag as they are, so the receiver can read them before it has
            // to decompress anything.
            int startIndex = k;
            // The array length is cast to UInt16. With 70000 meters the count written is 70000 -
            // 65536 = 4464, and the loop below uses that same cast value, so only 4464 entries
            // follow and the count still matches the entries.
            UInt16 meterCount = (UInt16)(meterList.Length);

            DataUtils.UInt16ToData(meterCount, ref _buffer, ref k, _firstHigh);
            for (int i = 0; i < meterCount; i++)
            {
                DataUtils.Int32ToData(meterList[i].MeterID, ref _buffer, ref k, _firstHigh);
                DataUtils.DateTime2000ToData(meterList[i].StartDT, ref _buffer, ref k, _firstHigh);
                DataUtils.DateTime2000ToData(meterList[i].EndDT, ref _buffer, ref k, _firstHigh);
            }

            // CompressCommand takes k by ref, so the frame end can change here. GetData below
            // therefore uses k as it stands after this call, not a length saved earlier.
            if (compress) { Common.CompressCommand(ref _buffer, ref k, startIndex, k - startIndex, _firstHigh); }
            return DataUtils.GetData(_buffer, 0, k);
        }

        /// <summary>
        /// Reads the reply in the same order as the request: command byte, compress flag,
        /// decompression if needed, UInt16 meter count, then one CurrentState entry per meter. The
        /// array is created before its entries are parsed, so a false return can leave
        /// meterStateList allocated but only partly filled.
        /// </summary>
        public bool DecodeReadMeterState(byte[] cmnd, out ConsumerMeterCurrentState[] meterStateList)
        {
            meterStateList = null;
            if (cmnd == null) { return false; }
            int k = 0;
            byte b; if (!DataUtils.DataToByte(cmnd, ref k, out b)) { return false; }
            // A reply for any other command is rejected before anything else is parsed, and
            // meterStateList stays null.
            if (b != (byte)CommandServer.ReadMeterState) { return false; }
            bool compress;
            if (!DataUtils.DataToBool(cmnd, ref k, out compress)) { return false; }
            // cmnd and k are passed by ref, so the call can swap in the decompressed bytes and
            // cursor. Every later read uses those same variables, which is why this must run
            // before the count is read.
            if (compress && !Common.DecompressCommand(ref cmnd, ref k, _firstHigh)) { return false; }
            UInt16 meterCount;
            if (!DataUtils.DataToUInt16(cmnd, ref k, _firstHigh, out meterCount)) { return false; }
            // The array size comes straight from the count in the reply: a count of 0 gives an
            // empty array and a true return.
            meterStateList = new ConsumerMeterCurrentState[meterCount];
            for (int i = 0; i < meterCount; i++)
            {
                if (!CurrentState.DataToMeterCurrentState(cmnd, ref k, _firstHigh, out meterStateList[i])) { return false; }
            }
            return true;
        }

        /// <summary>
        /// Same header as the other read requests, but each meter entry ends with a UInt16 count of
        /// command IDs followed by that many Int32 IDs. maxCount is written right after startIndex,
        /// so it sits inside the compressed region.
        /// </summary>
        public byte[] CommandReadConsumerPower(bool compress, UInt16 maxCount, MeterCommandParams[] meterList)
        {
            int k = 0;
            DataUtils.ByteToData((byte)CommandClient.ReadConsumerPower, ref _buffer, ref k);
            DataUtils.BoolToData(compress, ref _buffer, ref k);
            int startIndex = k;
            DataUtils.UInt16ToData(maxCount, ref _buffer, ref k, _firstHigh);
            UInt16 meterCount = (UInt16)(meterList.Length);
            DataUtils.UInt16ToData(meterCount, ref _buffer, ref k, _firstHigh);
            for (int i = 0; i < meterCount; i++)
            {
                DataUtils.Int32ToData(meterList[i].MeterID, ref _buffer, ref k, _firstHigh);
                DataUtils.DateTime2000ToData(meterList[i].StartDT, ref _buffer, ref k, _firstHigh);
                DataUtils.DateTime2000ToData(meterList[i].EndDT, ref _buffer, ref k, _firstHigh);
                // The count written and the inner loop bound are the same value, so the length of
                // the ID list on the wire always matches the IDs that follow. For example, a meter
                // with IDs {7, 9} writes count 2 and then two Int32 values.
                UInt16 commandCount = (UInt16)(DataUtils.Length(meterList[i].CommandIDList));
                DataUtils.UInt16ToData(commandCount, ref _buffer, ref k, _firstHigh);
                for (int j = 0; j < commandCount; j++)
                {
                    DataUtils.Int32ToData(meterList[i].CommandIDList[j], ref _buffer, ref k, _firstHigh);
                }
            }

            if (compress) { Common.CompressCommand(ref _buffer, ref k, startIndex, k - startIndex, _firstHigh); }
            return DataUtils.GetData(_buffer, 0, k);
        }

        /// <summary>
        /// The overflow flag is read after decompression, so in a compressed reply it lies inside
        /// the compressed body. It is followed by the meter count and one ConsumerPower record per
        /// meter.
        /// </summary>
        public bool DecodeReadConsumerPower(byte[] cmnd, out bool overflow, out ConsumerPowerManagementStore[] meterPowerList)
        {
            overflow = false;
            meterPowerList = null;
            if (cmnd == null) { return false; }
            int k = 0;
            byte b; if (!DataUtils.DataToByte(cmnd, ref k, out b)) { return false; }
            if (b != (byte)CommandServer.ReadConsumerPower) { return false; }
            bool compress;
            if (!DataUtils.DataToBool(cmnd, ref k, out compress)) { return false; }
            if (compress && !Common.DecompressCommand(ref cmnd, ref k, _firstHigh)) { return false; }
            // If this read fails, overflow keeps its preset false and meterPowerList is still
            // null.
            if (!DataUtils.DataToBool(cmnd, ref k, out overflow)) { return false; }
            UInt16 meterCount;
            if (!DataUtils.DataToUInt16(cmnd, ref k, _firstHigh, out meterCount)) { return false; }
            meterPowerList = new ConsumerPowerManagementStore[meterCount];
            for (int i = 0; i < meterCount; i++)
            {
                if (!ConsumerPower.DataToConsumerPower(cmnd, ref k, _firstHigh, out meterPowerList[i])) { return false; }
            }
            return true;
        }

        /// <summary>
        /// The frame is the command byte followed by whatever ConsumerPower.ConsumerPowerToData
        /// writes. This request has no compress flag and no compression step.
        /// </summary>
        public byte[] CommandAddCommands(ConsumerPowerManagementStore commands)
        {
            int k = 0;
            DataUtils.ByteToData((byte)CommandClient.AddCommands, ref _buffer, ref k);
            ConsumerPower.ConsumerPowerToData(commands, ref _buffer, ref k, _firstHigh);

            return DataUtils.GetData(_buffer, 0, k);
        }

        /// <summary>
        /// Expects the command byte and one result byte. commandResult stays Fail unless both are
        /// read and the command byte matches. The result byte is cast without checking that it is a
        /// defined CommandResult.
        /// </summary>
        public bool DecodeAddCommands(byte[] cmnd, out CommandResult commandResult)
        {
            commandResult = CommandResult.Fail;
            if (cmnd == null) { return false; }
            int k = 0;
            byte b; if (!DataUtils.DataToByte(cmnd, ref k, out b)) { return false; }
            if (b != (byte)CommandServer.AddCommands) { return false; }
            byte res; if (!DataUtils.DataToByte(cmnd, ref k, out res)) { return false; }
            commandResult = (CommandResult)res;
            return true;
        }

        /// <summary>
        /// The body layout is the same as in CommandReadAllDrums, CommandReadTariffStore and
        /// CommandReadConsumerEvent: maxCount, meter count, then ID, start and end for each meter.
        /// Only the command byte differs.
        /// </summary>
        public byte[] CommandReadDrums(bool compress, UInt16 maxCount, MeterParams[] meterList)
        {
            int k = 0;
            DataUtils.ByteToData((byte)CommandClient.ReadDrums, ref _buffer, ref k);
            DataUtils.BoolToData(compress, ref _buffer, ref k);
            int startIndex = k;
            DataUtils.UInt16ToData(maxCount, ref _buffer, ref k, _firstHigh);
            UInt16 meterCount = (UInt16)(meterList.Length);
            DataUtils.UInt16ToData(meterCount, ref _buffer, ref k, _firstHigh);
            for (int i = 0; i < meterCount; i++)
            {
                DataUtils.Int32ToData(meterList[i].MeterID, ref _buffer, ref k, _firstHigh);
                DataUtils.DateTime2000ToData(meterList[i].StartDT, ref _buffer, ref k, _firstHigh);
                DataUtils.DateTime2000ToData(meterList[i].EndDT, ref _buffer, ref k, _firstHigh);
            }

            if (compress) { Common.CompressCommand(ref _buffer, ref k, startIndex, k - startIndex, _firstHigh); }
            return DataUtils.GetData(_buffer, 0, k);
        }

        /// <summary>
        /// Uses the same layout and the same Drums.DataToDrums parser as DecodeReadAllDrums. The
        /// two differ only in which CommandServer byte they accept, so a ReadAllDrums reply is
        /// rejected here.
        /// </summary>
        public bool DecodeReadDrums(byte[] cmnd, out bool overflow, out ConsumerMeterDrumsContainer[] meterDrumsList)
        {
            overflow = false;
            meterDrumsList = null;
            if (cmnd == null) { return false; }
            int k = 0;
            byte b; if (!DataUtils.DataToByte(cmnd, ref k, out b)) { return false; }
            if (b != (byte)CommandServer.ReadDrums) { return false; }
            bool compress;
            if (!DataUtils.DataToBool(cmnd, ref k, out compress)) { return false; }
            if (compress && !Common.DecompressCommand(ref cmnd, ref k, _firstHigh)) { return false; }
            if (!DataUtils.DataToBool(cmnd, ref k, out overflow)) { return false; }
            UInt16 meterCount;
            if (!DataUtils.DataToUInt16(cmnd, ref k, _firstHigh, out meterCount)) { return false; }
            meterDrumsList = new ConsumerMeterDrumsContainer[meterCount];
            for (int i = 0; i < meterCount; i++)
            {
                if (!Drums.DataToDrums(cmnd, ref k, _firstHigh, out meterDrumsList[i])) { return false; }
            }
            return true;
        }

        /// <summary>
        /// Sends CommandClient.ReadAllDrums with the same fields as CommandReadDrums; the reply is
        /// parsed by DecodeReadAllDrums.
        /// </summary>
        public byte[] CommandReadAllDrums(bool compress, UInt16 maxCount, MeterParams[] meterList)
        {
            int k = 0;
            DataUtils.ByteToData((byte)CommandClient.ReadAllDrums, ref _buffer, ref k);
            DataUtils.BoolToData(compress, ref _buffer, ref k);
            int startIndex = k;
            DataUtils.UInt16ToData(maxCount, ref _buffer, ref k, _firstHigh);
            UInt16 meterCount = (UInt16)(meterList.Length);
            DataUtils.UInt16ToData(meterCount, ref _buffer, ref k, _firstHigh);
            for (int i = 0; i < meterCount; i++)
            {
                DataUtils.Int32ToData(meterList[i].MeterID, ref _buffer, ref k, _firstHigh);
                DataUtils.DateTime2000ToData(meterList[i].StartDT, ref _buffer, ref k, _firstHigh);
                DataUtils.DateTime2000ToData(meterList[i].EndDT, ref _buffer, ref k, _firstHigh);
            }

            if (compress) { Common.CompressCommand(ref _buffer, ref k, startIndex, k - startIndex, _firstHigh); }
            return DataUtils.GetData(_buffer, 0, k);
        }

        /// <summary>
        /// Parses the same drum records as DecodeReadDrums but accepts only a
        /// CommandServer.ReadAllDrums header. Parsing stops at the first meter whose record fails,
        /// and the method returns false.
        /// </summary>
        public bool DecodeReadAllDrums(byte[] cmnd, out bool overflow, out ConsumerMeterDrumsContainer[] meterDrumsList)
        {
            overflow = false;
            meterDrumsList = null;
            if (cmnd == null) { return false; }
            int k = 0;
            byte b; if (!DataUtils.DataToByte(cmnd, ref k, out b)) { return false; }
            if (b != (byte)CommandServer.ReadAllDrums) { return false; }
            bool compress;
            if (!DataUtils.DataToBool(cmnd, ref k, out compress)) { return false; }
            if (compress && !Common.DecompressCommand(ref cmnd, ref k, _firstHigh)) { return false; }
            if (!DataUtils.DataToBool(cmnd, ref k, out overflow)) { return false; }
            UInt16 meterCount;
            if (!DataUtils.DataToUInt16(cmnd, ref k, _firstHigh, out meterCount)) { return false; }
            meterDrumsList = new ConsumerMeterDrumsContainer[meterCount];
            for (int i = 0; i < meterCount; i++)
            {
                if (!Drums.DataToDrums(cmnd, ref k, _firstHigh, out meterDrumsList[i])) { return false; }
            }
            return true;
        }

        /// <summary>
        /// The frame is the command byte, a UInt16 hash length and the hash bytes, and it is never
        /// compressed. For a 16-byte hash that is 1 + 2 + 16 = 19 bytes. The same cast size is both
        /// written as the prefix and used as the byte count for ArrayToData, so the two agree.
        /// </summary>
        public byte[] CommandCheckConfigHash(byte[] hash)
        {
            int k = 0;
            DataUtils.ByteToData((byte)CommandClient.CheckConfigHash, ref _buffer, ref k);
            UInt16 size = (UInt16)hash.Length;
            DataUtils.UInt16ToData(size, ref _buffer, ref k, _firstHigh);
            DataUtils.ArrayToData(hash, 0, ref _buffer, ref k, size);

            return DataUtils.GetData(_buffer, 0, k);
        }

        /// <summary>
        /// After the command byte the reply carries only a bool. hashEqual is false whenever false
        /// is returned, so a failed read looks the same as a mismatch unless the return value is
        /// checked.
        /// </summary>
        public bool DecodeCheckConfigHash(byte[] cmnd, out bool hashEqual)
        {
            hashEqual = false;
            if (cmnd == null) { return false; }
            int k = 0;
            byte b; if (!DataUtils.DataToByte(cmnd, ref k, out b)) { return false; }
            if (b != (byte)CommandServer.CheckConfigHash) { return false; }
            if (!DataUtils.DataToBool(cmnd, ref k, out hashEqual)) { return false; }
            return true;
        }

        /// <summary>
        /// Same request body as the drum reads; each meter in the reply is decoded with
        /// TariffStore.DataToTariffStore.
        /// </summary>
        public byte[] CommandReadTariffStore(bool compress, UInt16 maxCount, MeterParams[] meterList)
        {
            int k = 0;
            DataUtils.ByteToData((byte)CommandClient.ReadTariffStore, ref _buffer, ref k);
            DataUtils.BoolToData(compress, ref _buffer, ref k);
            int startIndex = k;
            DataUtils.UInt16ToData(maxCount, ref _buffer, ref k, _firstHigh);
            UInt16 meterCount = (UInt16)(meterList.Length);
            DataUtils.UInt16ToData(meterCount, ref _buffer, ref k, _firstHigh);
            for (int i = 0; i < meterCount; i++)
            {
                DataUtils.Int32ToData(meterList[i].MeterID, ref _buffer, ref k, _firstHigh);
                DataUtils.DateTime2000ToData(meterList[i].StartDT, ref _buffer, ref k, _firstHigh);
                DataUtils.DateTime2000ToData(meterList[i].EndDT, ref _buffer, ref k, _firstHigh);
            }

            if (compress) { Common.CompressCommand(ref _buffer, ref k, startIndex, k - startIndex, _firstHigh); }
            return DataUtils.GetData(_buffer, 0, k);
        }

        /// <summary>
        /// Reads the usual header, the overflow flag and the meter count, then one tariff record
        /// per meter. Any failed record ends the parse with false.
        /// </summary>
        public bool DecodeReadTariffStore(byte[] cmnd, out bool overflow, out ConsumerMeterTariffStore[] meterTariffList)
        {
            overflow = false;
            meterTariffList = null;
            if (cmnd == null) { return false; }
            int k = 0;
            byte b; if (!DataUtils.DataToByte(cmnd, ref k, out b)) { return false; }
            if (b != (byte)CommandServer.ReadTariffStore) { return false; }
            bool compress;
            if (!DataUtils.DataToBool(cmnd, ref k, out compress)) { return false; }
            if (compress && !Common.DecompressCommand(ref cmnd, ref k, _firstHigh)) { return false; }
            if (!DataUtils.DataToBool(cmnd, ref k, out overflow)) { return false; }
            UInt16 meterCount;
            if (!DataUtils.DataToUInt16(cmnd, ref k, _firstHigh, out meterCount)) { return false; }
            meterTariffList = new ConsumerMeterTariffStore[meterCount];
            for (int i = 0; i < meterCount; i++)
            {
                if (!TariffStore.DataToTariffStore(cmnd, ref k, _firstHigh, out meterTariffList[i])) { return false; }
            }
            return true;
        }

        /// <summary>
        /// Requests a single time range instead of per-meter entries: maxCount and the start and
        /// end times follow the flag. The flag is written, but this request never passes through
        /// CompressCommand, whatever the flag's value.
        /// </summary>
        public byte[] CommandReadWorkStore(bool compress, UInt16 maxCount, DateTime startDT, DateTime endDT)
        {
            int k = 0;
            DataUtils.ByteToData((byte)CommandClient.ReadWorkStore, ref _buffer, ref k);
            DataUtils.BoolToData(compress, ref _buffer, ref k);
            DataUtils.UInt16ToData(maxCount, ref _buffer, ref k, _firstHigh);
            DataUtils.DateTime2000ToData(startDT, ref _buffer, ref k, _firstHigh);
            DataUtils.DateTime2000ToData(endDT, ref _buffer, ref k, _firstHigh);
            return DataUtils.GetData(_buffer, 0, k);
        }

        /// <summary>
        /// The reply holds one work journal, not a per-meter array. After the overflow flag,
        /// WorkStore.DataToWorkStore fills a new M225JournalWork. The object is assigned before
        /// parsing, so after a false return workStore can be non-null and partly filled.
        /// </summary>
        public bool DecodeReadWorkStore(byte[] cmnd, out bool overflow, out M225JournalWork workStore)
        {
            overflow = false;
            workStore = null;
            if (cmnd == null) { return false; }
            int k = 0;
            byte b; if (!DataUtils.DataToByte(cmnd, ref k, out b)) { return false; }
            if (b != (byte)CommandServer.ReadWorkStore) { return false; }
            bool compress;
            if (!DataUtils.DataToBool(cmnd, ref k, out compress)) { return false; }
            if (compress && !Common.DecompressCommand(ref cmnd, ref k, _firstHigh)) { return false; }
            if (!DataUtils.DataToBool(cmnd, ref k, out overflow)) { return false; }

            workStore = new M225JournalWork();
            if (!WorkStore.DataToWorkStore(cmnd, ref k, _firstHigh, workStore)) { return false; }

            return true;
        }

        /// <summary>
        /// The smallest request: a single command byte with no parameters.
        /// </summary>
        public byte[] CommandReadTopology()
        {
            int k = 0;
            DataUtils.ByteToData((byte)CommandClient.ReadTopology, ref _buffer, ref k);
            return DataUtils.GetData(_buffer, 0, k);
        }

        /// <summary>
        /// The topology reply has no compress flag; decompression always runs right after the
        /// command byte. An Int32 size is then read, and that many bytes are read through
        /// DataToArray into dataTopology, which starts null and is passed by ref.
        /// </summary>
        public bool DecodeReadTopology(byte[] cmnd, out byte[] dataTopology)
        {
            dataTopology = null;
            if (cmnd == null) { return false; }
            int k = 0;
            byte b; if (!DataUtils.DataToByte(cmnd, ref k, out b)) { return false; }
            if (b != (byte)CommandServer.ReadTopology) { return false; }
            if (!Common.DecompressCommand(ref cmnd, ref k, _firstHigh)) { return false; }
            int size;
            if (!DataUtils.DataToInt32(cmnd, ref k, _firstHigh, out size)) { return false; }
            if (!DataUtils.DataToArray(cmnd, ref k, ref dataTopology, 0, size)) { return false; }
            return true;
        }

        /// <summary>
        /// Like CommandReadMeterState, this request has no maxCount. Each meter entry adds a UInt64
        /// MaskChannels after its time range, and the mask travels inside the compressed region
        /// when compress is true.
        /// </summary>
        public byte[] CommandReadProfileStore(bool compress, MeterProfileStoreParams[] meterList)
        {
            int k = 0;
            DataUtils.ByteToData((byte)CommandClient.ReadProfileStore, ref _buffer, ref k);
            DataUtils.BoolToData(compress, ref _buffer, ref k);
            int startIndex = k;
            UInt16 meterCount = (UInt16)(meterList.Length);

            DataUtils.UInt16ToData(meterCount, ref _buffer, ref k, _firstHigh);
            for (int i = 0; i < meterCount; i++)
            {
                DataUtils.Int32ToData(meterList[i].MeterID, ref _buffer, ref k, _firstHigh);
                DataUtils.DateTime2000ToData(meterList[i].StartDT, ref _buffer, ref k, _firstHigh);
                DataUtils.DateTime2000ToData(meterList[i].EndDT, ref _buffer, ref k, _firstHigh);
                DataUtils.UInt64ToData(meterList[i].MaskChannels, ref _buffer, ref k, _firstHigh);
            }

            if (compress) { Common.CompressCommand(ref _buffer, ref k, startIndex, k - startIndex, _firstHigh); }
            return DataUtils.GetData(_buffer, 0, k);
        }

        /// <summary>
        /// Matches CommandReadProfileStore: no overflow flag comes before the meter count, and each
        /// entry is parsed by ProfileStore.DataToProfileStore.
        /// </summary>
        public bool DecodeReadProfileStore(byte[] cmnd, out ConsumerMeterProfile[] meterProfileList)
        {
            meterProfileList = null;
            if (cmnd == null) { return false; }
            int k = 0;
            byte b; if (!DataUtils.DataToByte(cmnd, ref k, out b)) { return false; }
            if (b != (byte)CommandServer.ReadProfileStore) { return false; }
            bool compress;
            if (!DataUtils.DataToBool(cmnd, ref k, out compress)) { return false; }
            if (compress && !Common.DecompressCommand(ref cmnd, ref k, _firstHigh)) { return false; }
            UInt16 meterCount;
            if (!DataUtils.DataToUInt16(cmnd, ref k, _firstHigh, out meterCount)) { return false; }
            meterProfileList = new ConsumerMeterProfile[meterCount];
            for (int i = 0; i < meterCount; i++)
            {
                if (!ProfileStore.DataToProfileStore(cmnd, ref k, _firstHigh, out meterProfileList[i])) { return false; }
            }
            return true;
        }

        /// <summary>
        /// Same body as the other maxCount-based read requests, sent with the
        /// CommandClient.ReadConsumerEvent byte.
        /// </summary>
        public byte[] CommandReadConsumerEvent(bool compress, UInt16 maxCount, MeterParams[] meterList)
        {
            int k = 0;
            DataUtils.ByteToData((byte)CommandClient.ReadConsumerEvent, ref _buffer, ref k);
            DataUtils.BoolToData(compress, ref _buffer, ref k);
            int startIndex = k;
            DataUtils.UInt16ToData(maxCount, ref _buffer, ref k, _firstHigh);
            UInt16 meterCount = (UInt16)(meterList.Length);
            DataUtils.UInt16ToData(meterCount, ref _buffer, ref k, _firstHigh);
            for (int i = 0; i < meterCount; i++)
            {
                DataUtils.Int32ToData(meterList[i].MeterID, ref _buffer, ref k, _firstHigh);
                DataUtils.DateTime2000ToData(meterList[i].StartDT, ref _buffer, ref k, _firstHigh);
                DataUtils.DateTime2000ToData(meterList[i].EndDT, ref _buffer, ref k, _firstHigh);
            }

            if (compress) { Common.CompressCommand(ref _buffer, ref k, startIndex, k - startIndex, _firstHigh); }
            return DataUtils.GetData(_buffer, 0, k);
        }

        /// <summary>
        /// Follows the overflow-carrying reply layout. Each meter's event book is parsed by
        /// ConsumerEvent.DataToConsumerEvent, and the first failure returns false with the array
        /// partly filled.
        /// </summary>
        public bool DecodeReadConsumerEvent(byte[] cmnd, out bool overflow, out ConsumerMeterEventBook[] meterEventList)
        {
            overflow = false;
            meterEventList = null;
            if (cmnd == null) { return false; }
            int k = 0;
            byte b; if (!DataUtils.DataToByte(cmnd, ref k, out b)) { return false; }
            if (b != (byte)CommandServer.ReadConsumerEvent) { return false; }
            bool compress;
            if (!DataUtils.DataToBool(cmnd, ref k, out compress)) { return false; }
            if (compress && !Common.DecompressCommand(ref cmnd, ref k, _firstHigh)) { return false; }
            if (!DataUtils.DataToBool(cmnd, ref k, out overflow)) { return false; }
            UInt16 meterCount;
            if (!DataUtils.DataToUInt16(cmnd, ref k, _firstHigh, out meterCount)) { return false; }
            meterEventList = new ConsumerMeterEventBook[meterCount];
            for (int i = 0; i < meterCount; i++)
            {
                if (!ConsumerEvent.DataToConsumerEvent(cmnd, ref k, _firstHigh, out meterEventList[i])) { return false; }
            }
            return true;
        }

        /// <summary>
        /// Writes the same layout as CommandReadConsumerPower, including the per-meter command ID
        /// lists, but with the CommandClient.ReadCommandStore byte.
        /// </summary>
        public byte[] CommandReadCommandStore(bool compress, UInt16 maxCount, MeterCommandParams[] meterList)
        {
            int k = 0;
            DataUtils.ByteToData((byte)CommandClient.ReadCommandStore, ref _buffer, ref k);
            DataUtils.BoolToData(compress, ref _buffer, ref k);
            int startIndex = k;
            DataUtils.UInt16ToData(maxCount, ref _buffer, ref k, _firstHigh);
            UInt16 meterCount = (UInt16)(meterList.Length);
            DataUtils.UInt16ToData(meterCount, ref _buffer, ref k, _firstHigh);
            for (int i = 0; i < meterCount; i++)
            {
                DataUtils.Int32ToData(meterList[i].MeterID, ref _buffer, ref k, _firstHigh);
                DataUtils.DateTime2000ToData(meterList[i].StartDT, ref _buffer, ref k, _firstHigh);
                DataUtils.DateTime2000ToData(meterList[i].EndDT, ref _buffer, ref k, _firstHigh);
                UInt16 commandCount = (UInt16)(DataUtils.Length(meterList[i].CommandIDList));
                DataUtils.UInt16ToData(commandCount, ref _buffer, ref k, _firstHigh);
                for (int j = 0; j < commandCount; j++)
                {
                    DataUtils.Int32ToData(meterList[i].CommandIDList[j], ref _buffer, ref k, _firstHigh);
                }
            }
            if (compress) { Common.CompressCommand(ref _buffer, ref k, startIndex, k - startIndex, _firstHigh); }
            return DataUtils.GetData(_buffer, 0, k);
        }

        /// <summary>
        /// Follows the overflow-carrying reply layout. Each meter's commands are parsed by
        /// CommandStore.DataToCommandsStore, and a failed entry returns false with meterCommandList
        /// partly filled.
        /// </summary>
        public bool DecodeReadCommandStore(byte[] cmnd, out bool overflow, out ConsumerMeterDirectCommandsStore[] meterCommandList)
        {
            overflow = false;
            meterCommandList = null;
            if (cmnd == null) { return false; }
            int k = 0;
            byte b; if (!DataUtils.DataToByte(cmnd, ref k, out b)) { return false; }
            if (b != (byte)CommandServer.ReadCommandStore) { return false; }
            bool compress;
            if (!DataUtils.DataToBool(cmnd, ref k, out compress)) { return false; }
            if (compress && !Common.DecompressCommand(ref cmnd, ref k, _firstHigh)) { return false; }
            if (!DataUtils.DataToBool(cmnd, ref k, out overflow)) { return false; }
            UInt16 meterCount;
            if (!DataUtils.DataToUInt16(cmnd, ref k, _firstHigh, out meterCount)) { return false; }
            meterCommandList = new ConsumerMeterDirectCommandsStore[meterCount];
            for (int i = 0; i < meterCount; i++)
            {
                if (!CommandStore.DataToCommandsStore(cmnd, ref k, _firstHigh, out meterCommandList[i])) { return false; }
            }
            return true;
        }

        /// <summary>
        /// Not compressed, like CommandAddCommands: the command byte is followed by what
        /// CommandStore.CommandsStoreToData writes for one store.
        /// </summary>
        public byte[] CommandAddMeterCommands(ConsumerMeterDirectCommandsStore commands)
        {
            int k = 0;
            DataUtils.ByteToData((byte)CommandClient.AddMeterCommands, ref _buffer, ref k);
            CommandStore.CommandsStoreToData(commands, ref _buffer, ref k, _firstHigh);

            return DataUtils.GetData(_buffer, 0, k);
        }

        /// <summary>
        /// Same two-byte reply shape as DecodeAddCommands, but it accepts only
        /// CommandServer.AddMeterCommands, and commandResult stays Fail on any false return.
        /// </summary>
        public bool DecodeAddMeterCommands(byte[] cmnd, out CommandResult commandResult)
        {
            commandResult = CommandResult.Fail;
            if (cmnd == null) { return false; }
            int k = 0;
            byte b; if (!DataUtils.DataToByte(cmnd, ref k, out b)) { return false; }
            if (b != (byte)CommandServer.AddMeterCommands) { return false; }
            byte res; if (!DataUtils.DataToByte(cmnd, ref k, out res)) { return false; }
            commandResult = (CommandResult)res;
            return true;
        }

    }



}
