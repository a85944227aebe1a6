/*
 * Keeps the latest current state of each meter in an in-memory dictionary and, when asked, in a
 * per-meter binary file. The file holds the newest few records, oldest first, followed by a CRC16
 * over them. Write always updates the cache; when flashing, it reads the file's records back,
 * appends the new one, trims to the requested depth and rewrites the whole file from the shared
 * buffer. Read and ReadLast combine file records with the cached entry, and ReadLast checks the
 * cache first. Each record and its nested power and tariff parts are length-prefixed blocks, so a
 * reader can jump to the end of a block whose trailing fields it did not parse.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Quarerio.Common;
using Quarerio.Common.Shared;
using Quarerio.Public;
using Quarerio.Energy.PLC.ConsumerData;
using Quarerio.Energy.PLC.PlcMeter.Commands;
using Quarerio.Energy.Common;

namespace Quarerio.Energy.PLC.IO
{
    /// <summary>
    /// All cache changes and file access lock on the instance itself, so callers of one instance
    /// are serialized. Separate instances over the same data root are not coordinated by this lock.
    /// </summary>
    public class CurrentState
    {
        #region var
        /// <summary>
        /// Each meter has one file of this name, in the directory built from the data root,
        /// concentrator ID and meter ID.
        /// </summary>
        private const string _fileName = "currstate.cst";
        /// <summary>
        /// Byte-order flag passed to every DataUtils call. Existing files can only be decoded with
        /// the same value they were written with.
        /// </summary>
        private bool _firstHigh = false;
        private string _dataRoot = String.Empty;
        private string _concentratorID = String.Empty;
        private string _version = String.Empty;
        /// <summary>
        /// Scratch buffer shared by Write and the private Read. It is only touched inside the
        /// instance lock.
        /// </summary>
        private byte[] _buffer = new byte[100];
        /// <summary>
        /// One stream object reused for every file operation. It is opened and closed within each
        /// locked call.
        /// </summary>
        private BelrilixFileStream _stream = new BelrilixFileStream();

        /// <summary>
        /// Last state given to Write per meter ID. It lives only in memory and survives even when
        /// the file is not written.
        /// </summary>
        private Dictionary<string, ConsumerMeterCurrentState> _cashCurrentState = new Dictionary<string, ConsumerMeterCurrentState>();

        #endregion var

        public CurrentState(string dataRoot, string concentratorID)
        {
            _dataRoot = dataRoot;
            _concentratorID = concentratorID;

            // This sets a DataUtils setting rather than per-instance state, so constructing any
            // instance turns it on for all DataUtils callers.
            DataUtils.OptimizeBufferAlloc = true;
        }

        #region property
        public string DataRoot { get { return _dataRoot; } set { _dataRoot = value; } }
        public string ConcentratorID { get { return _concentratorID; } set { _concentratorID = value; } }
        public string Version { get { return _version; } set { _version = value; } }
        #endregion property

        /// <summary>
        /// Depth is the number of records kept in the file, and 0 is treated as 1. Example: with
        /// depth 3 and a file already holding 3 records, the new record makes 4, index 0 (the
        /// oldest) is dropped, and the 3 newest are written back oldest first.
        /// </summary>
        public void Write(string meterID, ConsumerMeterCurrentState currentState, bool writeFlash, ushort depth)
        {
            lock (this)
            {
                // A null state returns before the cache is touched, so the previous cached entry
                // for this meter stays.
                if (currentState == null)
                    return;

                #region cash
                // Remove then Add replaces any earlier entry, so the cache holds at most one state
                // per meter.
                if (_cashCurrentState.ContainsKey(meterID))
                    _cashCurrentState.Remove(meterID);

                _cashCurrentState.Add(meterID, currentState);
                #endregion cash

                // Without writeFlash only the cache changes, and the file keeps whatever was last
                // flashed.
                if (writeFlash == false)
                    return;

                #region read old data
                // The unfiltered read returns every record in the file. It yields null for a
                // damaged or too-short file, and that case starts the history afresh. The read
                // fills _buffer, but its records are already decoded into objects, so refilling
                // the buffer below does not affect them.
                ConsumerMeterCurrentState[] oldData = Read(meterID, DateTime.MinValue, DateTime.MaxValue, false);
                List<ConsumerMeterCurrentState> list = new List<ConsumerMeterCurrentState>(oldData ?? new ConsumerMeterCurrentState[0]);
                list.Add(currentState);

                #region remove old data
                if (depth == 0)
                    depth = 1;
                while (list.Count > depth)
                    list.RemoveAt(0);
                #endregion remove old data

                #endregion read old data

                #region path
                string meterPath = Common.GetMeterPath(_dataRoot, _concentratorID, meterID);
                if (!Directory.Exists(meterPath))
                    Directory.CreateDirectory(meterPath);
                string fullName = Path.Combine(meterPath, _fileName);
                #endregion path

                #region write data
                int offset = 0;
                // Records are packed back to back from offset 0. After the loop, offset is the
                // total payload length, which becomes the CRC range.
                for (int i = 0; i < list.Count; i++)
                    MeterCurrentStateToData(list[i], ref _buffer, ref offset, _firstHigh);
                // The CRC covers only the record bytes and is appended last; the private Read
                // takes its CRC from the final two bytes of the file.
                ushort crc = DataUtils.CRC16(_buffer, 0, offset);
                DataUtils.UInt16ToData(crc, ref _buffer, ref offset, _firstHigh);

                // OpenAlways opens an existing file or creates a new one, so the first write for a
                // meter needs no separate create step.
                _stream.CreateFile(fullName, FileModeEx.OpenAlways, FileAccessEx.Write, FileShareEx.Read);
                try
                {
                    _stream.Position = 0;
                    _stream.Write(_buffer, (int)_stream.Position, offset - (int)_stream.Position);
                    // Truncation matters when the new content is shorter than the old. Otherwise
                    // stale bytes would remain at the end, and Read would take two of them as the
                    // CRC and reject the file.
                    if (_stream.Length > offset)
                        _stream.SetLength(offset);
                }
                finally
                {
                    _stream.Close();
                }
                #endregion write data
            }
        }

        /// <summary>
        /// File records are filtered to the date range, then the cached state, if its read time is
        /// in range, is placed in the last slot. When file records exist, the last one is
        /// overwritten rather than appended to, so the newest entry comes from memory.
        /// </summary>
        public ConsumerMeterCurrentState[] Read(string meterID, DateTime dateStart, DateTime dateEnd)
        {
            ConsumerMeterCurrentState[] rv = Read(meterID, dateStart, dateEnd, true);

            ConsumerMeterCurrentState currentState = null;
            bool found;
            lock (this)
                found = _cashCurrentState.TryGetValue(meterID, out currentState);
            if (found)
            {
                if (currentState != null && currentState.LastReadDt >= dateStart && currentState.LastReadDt <= dateEnd)
                {
                    // With no file records, a one-element array is made so the cached state is the
                    // sole result.
                    if (DataUtils.Length(rv) == 0)
                        rv = new ConsumerMeterCurrentState[1];
                    rv[rv.Length - 1] = currentState;
                }
            }
            return rv;
        }

        /// <summary>
        /// Same as the four-argument overload with cacheOnly false, so the file is consulted when
        /// the cache does not match.
        /// </summary>
        public ConsumerMeterCurrentState ReadLast(string meterID, DateTime dateStart, DateTime dateEnd)
        {
            return ReadLast(meterID, dateStart, dateEnd, false);
        }

        /// <summary>
        /// The cached state wins if its read time lies in [dateStart, dateEnd], both ends
        /// inclusive. Otherwise, unless cacheOnly, the last in-range file record is returned.
        /// Because records are stored oldest first, that is the newest matching one.
        /// </summary>
        public ConsumerMeterCurrentState ReadLast(string meterID, DateTime dateStart, DateTime dateEnd, bool cacheOnly)
        {
            ConsumerMeterCurrentState currentState = null;
            bool found;
            lock (this)
                found = _cashCurrentState.TryGetValue(meterID, out currentState);
            if (found)
            {
                if (currentState != null && currentState.LastReadDt >= dateStart && currentState.LastReadDt <= dateEnd)
                    return currentState;
            }

            if (cacheOnly == true)
                return null;

            // Null from a missing file, a corrupt file or no matching records all end in the null
            // return below.
            ConsumerMeterCurrentState[] currStates = Read(meterID, dateStart, dateEnd, true);
            if (DataUtils.Length(currStates) > 0)
                return currStates[currStates.Length - 1];

            return null;
        }

        #region serialization
        #region existing const data
        /// <summary>
        /// The layout is a 2-byte length, then the serial, read time and error code. The power
        /// state, clock offset, tariffs, quality values and remaining fields follow only when the
        /// error code is OK. A null value writes just a zero length.
        /// </summary>
        public static void MeterCurrentStateToData(ConsumerMeterCurrentState value, ref byte[] data, ref int offset, bool firstHigh)
        {
            // A zero length is written first as a placeholder and overwritten at the end, once the
            // block size is known.
            int maxLenOffset = offset;
            DataUtils.UInt16ToData(0, ref data, ref offset, firstHigh);

            if (value == null)
                return;

            #region new code
            DataUtils.Int32ToData(value.MeterSerial, ref data, ref offset, firstHigh);
            DataUtils.DateTime2000ToData(value.LastReadDt, ref data, ref offset, firstHigh);
            DataUtils.Int32ToData((int)value.LastErrCode, ref data, ref offset, firstHigh);

            if (value.LastErrCode == EPLCIIErrorCode.OK)
            {
                PowerCurrentStateToData(value.PowerCurrState, ref data, ref offset, firstHigh);

                DataUtils.Int32ToData(value.MeterClockOffset_s, ref data, ref offset, firstHigh);
                MeterTariffListToData(value.CurrTariffsValues, ref data, ref offset, firstHigh);
                MeterTariffToData(value.CurrAggValues, ref data, ref offset, firstHigh);
                InstantaneousParameterListToData(value.QualityParams, ref data, ref offset, firstHigh);
                DataUtils.Int32ToData((int)value.TariffErrCode, ref data, ref offset, firstHigh);

                DataUtils.DateTime2000ToData(value.MeterErrDt, ref data, ref offset, firstHigh);
                DataUtils.Int32ToData((int)value.MeterErrCode, ref data, ref offset, firstHigh);
                DataUtils.DateTime2000ToData(value.QualityDt, ref data, ref offset, firstHigh);
            }
            #endregion new code

            // The length excludes its own 2 bytes. Example: a block started at offset 10 and
            // ending at offset 40 stores 40 - 10 - 2 = 28.
            ushort maxLen = (ushort)(offset - maxLenOffset - 2);
            DataUtils.UInt16ToData(maxLen, ref data, ref maxLenOffset, firstHigh);
        }

        /// <summary>
        /// Returns false when a field cannot be read. Returns true with a null value when the block
        /// length is 0, which is what a null record serializes to. On success the offset always
        /// ends just past the block.
        /// </summary>
        public static bool DataToMeterCurrentState(byte[] data, ref int offset, bool firstHigh, out ConsumerMeterCurrentState value)
        {
            value = null;
            int maxLenOffset = offset;

            ushort maxLen = 0;
            if (!DataUtils.DataToUInt16(data, ref offset, firstHigh, out maxLen))
                return false;

            // The offset has already advanced past the 2-byte prefix, so the next record starts
            // correctly.
            if (maxLen == 0)
                return true;

            value = new ConsumerMeterCurrentState();

            #region new code
            if (!DataUtils.DataToInt32(data, ref offset, firstHigh, out value.MeterSerial))
                return false;
            if (!DataUtils.DataToDateTime2000(data, ref offset, firstHigh, out value.LastReadDt))
                return false;
            int tempInt = 0;
            if (!DataUtils.DataToInt32(data, ref offset, firstHigh, out tempInt))
                return false;
            value.LastErrCode = (EPLCIIErrorCode)tempInt;

            // Non-OK records carry only serial, read time and error code, matching the writer's
            // branch. Everything else stays as the constructor set it.
            if (value.LastErrCode == EPLCIIErrorCode.OK)
            {
                if (!DataToPowerCurrentState(data, ref offset, firstHigh, out value.PowerCurrState))
                    return false;

                if (!DataUtils.DataToInt32(data, ref offset, firstHigh, out value.MeterClockOffset_s))
                    return false;
                if (!DataToMeterTariffList(data, ref offset, firstHigh, out value.CurrTariffsValues))
                    return false;
                if (!DataToMeterTariff(data, ref offset, firstHigh, out value.CurrAggValues))
                    return false;
                if (!DataToInstantaneousParameterList(data, ref offset, firstHigh, out value.QualityParams))
                    return false;
                if (!DataUtils.DataToInt32(data, ref offset, firstHigh, out tempInt))
                    return false;
                value.TariffErrCode = (EPLCIIErrorCode)tempInt;

                // The meter-error and quality fields are read only if the block still has bytes
                // left. Records whose block ends before them decode successfully and leave these
                // fields at their constructed values.
                if (offset < maxLenOffset + 2 + maxLen)
                {
                    if (!DataUtils.DataToDateTime2000(data, ref offset, firstHigh, out value.MeterErrDt))
                        return false;
                    if (!DataUtils.DataToInt32(data, ref offset, firstHigh, out tempInt))
                        return false;
                    value.MeterErrCode = (EPLCIIErrorCode)tempInt;
                    if (!DataUtils.DataToDateTime2000(data, ref offset, firstHigh, out value.QualityDt))
                        return false;
                }
            }
            #endregion new code

            // Jumping to the block end skips any bytes this reader did not parse, so a longer
            // block still leaves the offset at the next record.
            offset = maxLenOffset + 2 + maxLen;

            return true;
        }
        #endregion existing const data

        #region change behavior
        /// <summary>
        /// filterData false returns every record; Write uses this to rebuild history. An absent
        /// file gives an empty array. A file of 2 bytes or fewer, or one whose CRC cannot be read
        /// or does not match, gives null.
        /// </summary>
        private ConsumerMeterCurrentState[] Read(string meterID, DateTime dateStart, DateTime dateEnd, bool filterData)
        {
            lock (this)
            {
                List<ConsumerMeterCurrentState> rv = new List<ConsumerMeterCurrentState>();

                #region bufer data
                #region path
                string meterPath = Common.GetMeterPath(_dataRoot, _concentratorID, meterID);
                string fullName = Path.Combine(meterPath, _fileName);

                if (!File.Exists(fullName))
                    return rv.ToArray();
                #endregion path

                int buffLen = 0;
                _stream.CreateFile(fullName, FileModeEx.OpenAlways, FileAccessEx.Read, FileShareEx.Read);
                try
                {
                    buffLen = (int)_stream.Length;
                    // The shared buffer is sized to the file before reading, since files can be
                    // larger than its initial 100 bytes.
                    DataUtils.CheckBufferSize(ref _buffer, buffLen);
                    _stream.Read(_buffer, 0, buffLen);
                }
                finally
                {
                    _stream.Close();
                }
                #endregion bufer data

                if (buffLen <= 2)
                    return null;

                ushort crc = 0;
                int offset = buffLen - 2;
                if (!DataUtils.DataToUInt16(_buffer, ref offset, _firstHigh, out crc))
                    return null;

                // The CRC is checked over everything before the last two bytes, the same range
                // Write computed it over.
                if (crc != DataUtils.CRC16(_buffer, buffLen - 2))
                    return null;

                // After this, buffLen marks the end of the record data, so the loop below stops
                // before the CRC bytes.
                buffLen -= 2;
                offset = 0;
                // Decoding stops at the end of the data or at the first record that fails to
                // decode. Records decoded before a failure are still returned.
                do
                {
                    ConsumerMeterCurrentState consumerMeterCurrentState = null;
                    if (!DataToMeterCurrentState(_buffer, ref offset, _firstHigh, out consumerMeterCurrentState))
                        break;
                    rv.Add(consumerMeterCurrentState);
                } while (offset < buffLen);

                if (filterData == true)
                {
                    // Walking backwards keeps RemoveAt from shifting records that have not yet
                    // been checked. Both range ends are inclusive.
                    for (int i = rv.Count - 1; i >= 0; i--)
                    {
                        if (rv[i].LastReadDt < dateStart || rv[i].LastReadDt > dateEnd)
                            rv.RemoveAt(i);
                    }
                }

                return rv.ToArray();
            }
        }

        /// <summary>
        /// Layout: a length prefix, then power limit, limit mode and monthly limit, a count with
        /// that many Int32 tariff limits, and the relay mode. A null state writes only a zero
        /// length, which the reader turns back into null.
        /// </summary>
        private static void PowerCurrentStateToData(ConsumerPowerManagementCurrentState value, ref byte[] data, ref int offset, bool firstHigh)
        {
            int maxLenOffset = offset;
            DataUtils.UInt16ToData(0, ref data, ref offset, firstHigh);

            if (value == null)
                return;

            DataUtils.Int32ToData(value.PowerLimit, ref data, ref offset, firstHigh);
            DataUtils.Int32ToData((int)value.LimitMode, ref data, ref offset, firstHigh);
            DataUtils.Int32ToData(value.MonthEnergyLimit, ref data, ref offset, firstHigh);

            // A null limit list is written as count 0, so the reader always finds a count at this
            // point.
            ushort count = 0;
            if (value.MonthEnergyTariffLimits != null)
                count = (ushort)value.MonthEnergyTariffLimits.Count;

            DataUtils.UInt16ToData(count, ref data, ref offset, firstHigh);
            for (int i = 0; i < count; i++)
                DataUtils.Int32ToData(value.MonthEnergyTariffLimits[i], ref data, ref offset, firstHigh);

            DataUtils.Int32ToData((int)value.MeterReleMode, ref data, ref offset, firstHigh);

            ushort maxLen = (ushort)(offset - maxLenOffset - 2);

            DataUtils.UInt16ToData(maxLen, ref data, ref maxLenOffset, firstHigh);
        }

        /// <summary>
        /// A null array writes a zero count, since the reader always expects a 2-byte
        /// count at this point.
        /// </summary>
        private static void MeterTariffListToData(PlcMeterValue[] value, ref byte[] data, ref int offset, bool firstHigh)
        {
            if (value == null)
            {
                DataUtils.UInt16ToData(0, ref data, ref offset, firstHigh);
                return;
            }

            ushort count = (ushort)DataUtils.Length(value);

            DataUtils.UInt16ToData(count, ref data, ref offset, firstHigh);
            for (int i = 0; i < count; i++)
                MeterTariffToData(value[i], ref data, ref offset, firstHigh);
        }

        /// <summary>
        /// Four doubles in the fixed order AI, AO, RI, RO, inside a length-prefixed block. A null
        /// item writes a zero length and reads back as a null array element.
        /// </summary>
        private static void MeterTariffToData(PlcMeterValue value, ref byte[] data, ref int offset, bool firstHigh)
        {
            int maxLenOffset = offset;
            DataUtils.UInt16ToData(0, ref data, ref offset, firstHigh);

            if (value == null)
                return;

            DataUtils.DoubleToData(value.AI, ref data, ref offset, firstHigh);
            DataUtils.DoubleToData(value.AO, ref data, ref offset, firstHigh);
            DataUtils.DoubleToData(value.RI, ref data, ref offset, firstHigh);
            DataUtils.DoubleToData(value.RO, ref data, ref offset, firstHigh);

            ushort maxLen = (ushort)(offset - maxLenOffset - 2);
            DataUtils.UInt16ToData(maxLen, ref data, ref maxLenOffset, firstHigh);
        }

        /// <summary>
        /// Items have no length prefix: each is exactly an Int32 type followed by a Single value.
        /// Any change to this item layout therefore breaks reading of existing files, unlike the
        /// blocked structures.
        /// </summary>
        private static void InstantaneousParameterListToData(InstantaneousParameter[] value, ref byte[] data, ref int offset, bool firstHigh)
        {
            if (value == null)
            {
                DataUtils.UInt16ToData(0, ref data, ref offset, firstHigh);
                return;
            }

            ushort count = (ushort)DataUtils.Length(value);

            DataUtils.UInt16ToData(count, ref data, ref offset, firstHigh);
            for (int i = 0; i < count; i++)
            {
                DataUtils.Int32ToData((int)value[i].ParameterType, ref data, ref offset, firstHigh);
                DataUtils.SingleToData(value[i].ParameterValue, ref data, ref offset, firstHigh);
            }
        }
        #endregion change behavior

        #region read data
        /// <summary>
        /// Mirrors PowerCurrentStateToData field by field. Limits are appended to the list the new
        /// object already holds, and the offset is finally moved to the block end.
        /// </summary>
        private static bool DataToPowerCurrentState(byte[] data, ref int offset, bool firstHigh, out ConsumerPowerManagementCurrentState value)
        {
            value = null;
            int maxLenOffset = offset;

            ushort maxLen = 0;
            if (!DataUtils.DataToUInt16(data, ref offset, firstHigh, out maxLen))
                return false;

            if (maxLen == 0)
                return true;

            value = new ConsumerPowerManagementCurrentState();

            if (!DataUtils.DataToInt32(data, ref offset, firstHigh, out value.PowerLimit))
                return false;

            int tempInt = 0;
            if (!DataUtils.DataToInt32(data, ref offset, firstHigh, out tempInt))
                return false;
            value.LimitMode = (ELimitExceedMode)tempInt;

            if (!DataUtils.DataToInt32(data, ref offset, firstHigh, out value.MonthEnergyLimit))
                return false;

            ushort count = 0;
            if (!DataUtils.DataToUInt16(data, ref offset, firstHigh, out count))
                return false;

            for (int i = 0; i < count; i++)
            {
                if (!DataUtils.DataToInt32(data, ref offset, firstHigh, out tempInt))
                    return false;
                value.MonthEnergyTariffLimits.Add(tempInt);
            }

            if (!DataUtils.DataToInt32(data, ref offset, firstHigh, out tempInt))
                return false;
            value.MeterReleMode = (EMeterReleMode)tempInt;

            // Moving to the block end lets extra trailing bytes be skipped without reading them.
            offset = maxLenOffset + 2 + maxLen;

            return true;
        }

        /// <summary>
        /// The array is sized from the stored count before the items are read. On a failed item it
        /// returns false, and the array is left only partly filled.
        /// </summary>
        private static bool DataToMeterTariffList(byte[] data, ref int offset, bool firstHigh, out PlcMeterValue[] value)
        {
            value = null;

            ushort count = 0;
            if (!DataUtils.DataToUInt16(data, ref offset, firstHigh, out count))
                return false;

            // Count 0 gives an empty array, not null, so a null list written earlier reads back as
            // empty.
            value = new PlcMeterValue[count];
            for (int i = 0; i < count; i++)
            {
                if (!DataToMeterTariff(data, ref offset, firstHigh, out value[i]))
                    return false;
            }

            return true;
        }

        private static bool DataToMeterTariff(byte[] data, ref int offset, bool firstHigh, out PlcMeterValue value)
        {
            value = null;
            int maxLenOffset = offset;

            ushort maxLen = 0;
            if (!DataUtils.DataToUInt16(data, ref offset, firstHigh, out maxLen))
                return false;

            if (maxLen == 0)
                return true;

            value = new PlcMeterValue();

            if (!DataUtils.DataToDouble(data, ref offset, firstHigh, out value.AI))
                return false;
            if (!DataUtils.DataToDouble(data, ref offset, firstHigh, out value.AO))
                return false;
            if (!DataUtils.DataToDouble(data, ref offset, firstHigh, out value.RI))
                return false;
            if (!DataUtils.DataToDouble(data, ref offset, firstHigh, out value.RO))
                return false;

            offset = maxLenOffset + 2 + maxLen;

            return true;
        }

        /// <summary>
        /// Reads count-many type/value pairs. A zero count yields an empty array, so a null written
        /// earlier reads back as empty.
        /// </summary>
        private static bool DataToInstantaneousParameterList(byte[] data, ref int offset, bool firstHigh, out InstantaneousParameter[] value)
        {
            value = null;

            ushort count = 0;
            if (!DataUtils.DataToUInt16(data, ref offset, firstHigh, out count))
                return false;

            // Each slot is created before its fields are read. A failure midway therefore leaves
            // earlier slots filled and the current slot holding only partly read values.
            value = new InstantaneousParameter[count];
            for (int i = 0; i < count; i++)
            {
                value[i] = new InstantaneousParameter();
                int tempInt = 0;
                if (!DataUtils.DataToInt32(data, ref offset, firstHigh, out tempInt))
                    return false;
                value[i].ParameterType = (Energy_Meter_Quality.ParamType)tempInt;
                if (!DataUtils.DataToSingle(data, ref offset, firstHigh, out value[i].ParameterValue))
                    return false;
            }

            return true;
        }
        #endregion read data
        #endregion serialization
    }
}
