/*
 * Stores and loads per-meter load profiles as binary files in a directory built from the data
 * root, concentrator ID and meter ID, with days placed in files whose names come from the day's
 * date, the extension and the version. Write splits the caller's days by target file name, merges
 * each group with days already stored in that file, then rewrites the file as a length-prefixed
 * record followed by a CRC16. Read gathers every matching file, skips those that are too short or
 * fail the CRC, joins their days and can trim them to the exact range. Every entry point locks the
 * instance because they share one buffer and one stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Quarerio.Public;
using Quarerio.Common.Shared;
using Quarerio.Energy.PLC.ConsumerData;

namespace Quarerio.Energy.PLC.IO
{
    public class ProfileStore
    {
        private const string _extension = "pfl";
        /// <summary>
        /// Byte-order flag passed to every DataUtils call; it is not changed anywhere in this
        /// class, so files are always written and read with the same order.
        /// </summary>
        private bool _firstHigh = false;       
        private string _dataRoot = string.Empty;
        private string _concentratorID = string.Empty;
        private string _version = string.Empty;
        /// <summary>
        /// Working buffer shared by reads and writes; serializers receive it by ref so it can be
        /// replaced by a larger array, and Read resizes it to the file length.
        /// </summary>
        private byte[] _buffer = new byte[100];
        /// <summary>
        /// Single stream reused for every file; each use closes it in a finally block.
        /// </summary>
        private BelrilixFileStream _stream = new BelrilixFileStream();
        /// <summary>
        /// Snapshot of the caller's day list taken by Write so the list can be reused per file
        /// group and restored afterwards.
        /// </summary>
        private List<ConsumerMeterProfileDay> _saveCommandsStore = new List<ConsumerMeterProfileDay>();
        /// <summary>
        /// File names already written during the current Write call; each file is built once per
        /// call.
        /// </summary>
        private List<string> _processFiles = new List<string>();

        public ProfileStore(string dataRoot, string concentratorID)
        {
            _dataRoot = dataRoot;
            _concentratorID = concentratorID;
            // This is a static DataUtils setting, so it affects every user of DataUtils in the
            // process, not just this instance.
            DataUtils.OptimizeBufferAlloc = true;
        }

        public string DataRoot
        {
          get { return _dataRoot; }
          set { _dataRoot = value; }
        }

        public string ConcentratorID
        {
          get { return _concentratorID; }
          set { _concentratorID = value; }
        }

        /// <summary>
        /// Part of every file name passed to GetFileName and GetFiles, so changing it changes which
        /// files Read, Write and GetListDate see.
        /// </summary>
        public string Version
        {
            get
            {
                return _version;
            }
            set
            {
                _version = value;
            }
        }

        /// <summary>
        /// Writes each group of days to its own file. Example: days mapping to files A, A, B give a
        /// first pass that writes both A days, a second pass that writes the B day, and a third
        /// that finds nothing and stops. On return the caller's list holds its original days again,
        /// even if a write throws.
        /// </summary>
        public void Write(string meterID, ConsumerMeterProfile profileStore)
        {
            lock (this)
            {
                _saveCommandsStore.Clear();
                _saveCommandsStore.AddRange(profileStore.ArrayDayValues);
                _processFiles.Clear();

                try
                {
                    while (true)
                    {
                        // The caller's list is reused as the container for one file group, so it
                        // is emptied before each pass.
                        profileStore.ArrayDayValues.Clear();
                        string processFileName = string.Empty;
                        for (int i = 0; i < _saveCommandsStore.Count; i++)
                        {
                            string fileName = Common.GetFileName(_saveCommandsStore[i].ProfileDay, _extension, _version);
                            // Days whose file was already written in an earlier pass are skipped,
                            // so each file is written once.
                            if (_processFiles.Contains(fileName))
                            {
                                continue;
                            }
                            // The first day whose file is still unwritten picks the file for this
                            // pass; later days join only if they map to the same name.
                            if (processFileName == string.Empty)
                            {
                                processFileName = fileName;
                            }
                            if (processFileName == fileName)
                            {
                                profileStore.ArrayDayValues.Add(_saveCommandsStore[i]);
                            }
                        }
                        // An empty group means every file name has been handled, which is the only
                        // exit from the loop apart from an exception.
                        if (profileStore.ArrayDayValues.Count == 0)
                        {
                            break;
                        }
                        _processFiles.Add(processFileName);
                        // Merging with stored days must come before WriteData, because WriteData
                        // deletes the file that InsertOldData reads.
                        InsertOldData(meterID, profileStore);
                        WriteData(meterID, profileStore);
                    }
                }
                finally
                {
                    // Undoes both the grouping and the days that InsertOldData prepended.
                    profileStore.ArrayDayValues.Clear();
                    profileStore.ArrayDayValues.AddRange(_saveCommandsStore);
                }
            }
        }

        /// <summary>
        /// Uses the widest date range, so every file of the meter is read and the date filter
        /// removes nothing.
        /// </summary>
        public ConsumerMeterProfile Read(string meterID)
        {
            return Read(meterID, DateTime.MinValue, DateTime.MaxValue);
        }

        public ConsumerMeterProfile Read(string meterID, DateTime dateStart, DateTime dateEnd)
        {
            return Read(meterID, dateStart, dateEnd, true);
        }

        /// <summary>
        /// Returns null instead of an empty array when the meter has no files; dates that
        /// GetFileDate returns as DateTime.MinValue are left out of the array.
        /// </summary>
        public DateTime[] GetListDate(string meterId)
        {
            lock (this)
            {
                string path = Common.GetMeterPath(_dataRoot, _concentratorID, meterId);

                string[] files = Common.GetFiles(path, _extension, _version, DateTime.MinValue, DateTime.MaxValue);
                if (files == null || files.Length == 0)
                {
                    return null;
                }
                List<DateTime> result = new List<DateTime>();
                foreach (string item in files)
                {
                    DateTime date = Common.GetFileDate(item);
                    if (date != DateTime.MinValue)
                    {
                        result.Add(date);
                    }
                }
                return result.ToArray();
            }
        }

        /// <summary>
        /// Layout: a two-byte length, then serial, integration period, day count and each day. A
        /// null profile writes only a zero length. The length is patched in last: with startOffset
        /// 0 and offset 50 after the body, 48 is written into the first two bytes.
        /// </summary>
        public static void ProfileStoreToData(ConsumerMeterProfile value, ref byte[] data, ref int offset, bool firstHigh)
        {
            int startOffset = offset;
            // Placeholder for the length; startOffset still points at it so it can be overwritten
            // at the end.
            DataUtils.UInt16ToData(0, ref data, ref offset, firstHigh);
            if (value == null)
            {
                return;
            }
            DataUtils.Int32ToData(value.MeterSerial, ref data, ref offset, firstHigh);
            DataUtils.Int32ToData(value.PeriodIntegration_s, ref data, ref offset, firstHigh);
            ushort count = (ushort)DataUtils.Count(value.ArrayDayValues);
            DataUtils.UInt16ToData(count, ref data, ref offset, firstHigh);
            for (int i = 0; i < count; i++)
            {
                ProfileDayStoreToData(value.ArrayDayValues[i], ref data, ref offset, firstHigh);
            }
            // The two bytes of the length field itself are not counted.
            ushort deviceDataLength = (ushort)(offset - startOffset - 2);
            // Writing through startOffset leaves the caller's offset at the end of the record.
            DataUtils.UInt16ToData(deviceDataLength, ref data, ref startOffset, firstHigh);
        }

        /// <summary>
        /// Reverse of ProfileStoreToData. A zero length yields true with value null. Any short read
        /// returns false with value null or partly filled.
        /// </summary>
        public static bool DataToProfileStore(byte[] data, ref int offset, bool firstHigh, out ConsumerMeterProfile value)
        {
            value = null;
            int startOffset = offset;
            ushort deviceDataLength = 0;
            if (!DataUtils.DataToUInt16(data, ref offset, firstHigh, out deviceDataLength))
            {
                return false;
            }
            if (deviceDataLength == 0)
            {
                return true;
            }
            value = new ConsumerMeterProfile();
            if (!DataUtils.DataToInt32(data, ref offset, firstHigh, out value.MeterSerial))
            {
                return false;
            }
            if (!DataUtils.DataToInt32(data, ref offset, firstHigh, out value.PeriodIntegration_s))
            {
                return false;
            }
            ushort cont = 0;
            if (!DataUtils.DataToUInt16(data, ref offset, firstHigh, out cont))
            {
                return false;
            }
            for (int i = 0; i < cont; i++)
            {
                ConsumerMeterProfileDay dayValue = null;
                if (!DataToProfileDayStore(data, ref offset, firstHigh, out dayValue))
                {
                    return false;
                }
                value.ArrayDayValues.Add(dayValue);
            }
            // Jumps to the end of the record by its stored length rather than by what was parsed:
            // start 0 and length 48 give offset 50, skipping any trailing bytes the parser did not
            // use.
            offset = startOffset + 2 + deviceDataLength;
            return true;
        }

        /// <summary>
        /// With filterData false the whole content of each matching file is kept, which
        /// InsertOldData needs to rebuild a file without losing days outside the new ones. Private
        /// Read is called from Write while its lock is held; C# locks are re-entrant, so this does
        /// not block.
        /// </summary>
        private ConsumerMeterProfile Read(string meterID, DateTime dateStart, DateTime dateEnd, bool filterData)
        {
#region Проверяем файлы грузим из них данные
            lock (this)
            {
                string path = Common.GetMeterPath(_dataRoot, _concentratorID, meterID);
                string[] files = Common.GetFiles(path, _extension, _version, dateStart, dateEnd);
                if (files == null || files.Length == 0)
                {
                    return null;
                }
                ConsumerMeterProfile result = new ConsumerMeterProfile();
                // File names are checked at year and month resolution: year padded to four digits,
                // month to two, joined by an underscore.
                string dateStartString = string.Format("{0:D4}_{1:D2}", dateStart.Year, dateStart.Month);
                string dateEndString = string.Format("{0:D4}_{1:D2}", dateEnd.Year, dateEnd.Month);
                string currentFile = string.Empty;
                for (int i = 0; i < files.Length; i++)
                {
                    currentFile = files[i];
                    if (Common.FileNameInRange(currentFile, dateStartString, dateEndString))
                    {
                        int dataLength = 0;                           
                        _stream.CreateFile(currentFile,FileModeEx.OpenAlways, FileAccessEx.Read, FileShareEx.Read);
                        try
                        {
                            dataLength = (int)_stream.Length;
                            // The buffer is grown to fit the file before reading into it.
                            DataUtils.CheckBufferSize(ref _buffer, dataLength);
                            _stream.Read(_buffer, 0, dataLength);
                        }
                        finally
                        {
                            _stream.Close();
                        }                        
                        // A file must hold more than the two CRC bytes to carry data; shorter
                        // files are skipped.
                        if (dataLength <= 2)
                        {
                            continue;
                        }
                        ushort calcCRC = 0;
                        // The last two bytes of the file hold the CRC16 of all bytes before them,
                        // as written by WriteData.
                        int offset = dataLength - 2;
                        if (!DataUtils.DataToUInt16(_buffer, ref offset, _firstHigh, out calcCRC))
                        {
                            continue;
                        }
                        // Files whose stored CRC does not match are skipped silently, so one bad
                        // file does not stop the others from loading.
                        if (calcCRC != DataUtils.CRC16(_buffer, dataLength - 2))
                        {
                            continue;
                        }
                        dataLength -= 2;
                        offset = 0;
                        // The first file that decodes supplies the whole result, including serial
                        // and integration period; later files add only their days.
                        if (result.ArrayDayValues.Count == 0)
                        {
                            if (!DataToProfileStore(_buffer, ref offset, _firstHigh, out result))
                            {
                                continue;
                            }
                        }
                        else
                        {
                            ConsumerMeterProfile tmp = new ConsumerMeterProfile();
                            if (DataToProfileStore(_buffer, ref offset, _firstHigh, out tmp))
                            {
                                result.ArrayDayValues.AddRange(tmp.ArrayDayValues);
                            }
                        }
                    }
                }
#endregion
#region Фильтруем данные по дате
                if (filterData)
                {
                    if (result != null && result.ArrayDayValues != null)
                    {
                        // Walks backwards so RemoveAt does not shift entries that are still to be
                        // checked. Days equal to dateStart or dateEnd are kept.
                        for (int i = result.ArrayDayValues.Count - 1; i >= 0; i--)
                        {
                            if (result.ArrayDayValues[i].ProfileDay < dateStart || result.ArrayDayValues[i].ProfileDay > dateEnd)
                            {
                                result.ArrayDayValues.RemoveAt(i);
                            }
                        }
                    }
                }
#endregion
                return result;
            }
        }

        /// <summary>
        /// Prepends days already stored in the file for the first new day; stored days with the
        /// same calendar date as any new day are dropped, so new data replaces old for that day.
        /// </summary>
        private void InsertOldData(string meterID, ConsumerMeterProfile profileStore)
        {
#region Проверяем архивные данные вдруг начали опрашивать не с начала
            if (profileStore == null || profileStore.ArrayDayValues.Count == 0)
            {
                return;
            }
            // Start and end are both the first new day, so only that day's file is picked up; all
            // days in it are used because filtering is off.
            ConsumerMeterProfile oldData = Read(meterID, profileStore.ArrayDayValues[0].ProfileDay, profileStore.ArrayDayValues[0].ProfileDay, false);
            if (oldData == null)
            {
                return;
            }
            // Compares only the Date part, so entries differing just in time of day still count as
            // the same day.
            for (int i = oldData.ArrayDayValues.Count - 1; i >= 0; i--)
            {
                bool remove = false;
                for (int j = 0; j < profileStore.ArrayDayValues.Count; j++)
                {
                    if (oldData.ArrayDayValues[i].ProfileDay.Date == profileStore.ArrayDayValues[j].ProfileDay.Date)
                    {
                        remove = true;
                        break;
                    }
                }
                if (remove)
                {
                    oldData.ArrayDayValues.RemoveAt(i);
                }
            }
            // Stored days come first, followed by the new ones in their original order.
            profileStore.ArrayDayValues.InsertRange(0, oldData.ArrayDayValues);
#endregion
        }

        /// <summary>
        /// Serializes the group into the buffer, appends the CRC16 of those bytes and writes the
        /// result to the file named after the first day. Empty or null input writes nothing.
        /// </summary>
        private void WriteData(string meterID, ConsumerMeterProfile profileStore)
        {
            if (profileStore == null || profileStore.ArrayDayValues == null || profileStore.ArrayDayValues.Count == 0)
            {
                return;
            }

            string meterLocation = Common.GetMeterPath(_dataRoot, _concentratorID, meterID);
            if (!Directory.Exists(meterLocation))
            {
                Directory.CreateDirectory(meterLocation);
            }
            string file = Path.Combine(meterLocation, Common.GetFileName(profileStore.ArrayDayValues[0].ProfileDay, _extension, _version));

            // Deleting the existing file first means the file opened below starts empty before the
            // write.
            if (File.Exists(file))
            {
                File.Delete(file);
            }

            int offset = 0;
            // offset ends at the payload length, which sets the range for the CRC and the size of
            // the write.
            ProfileStoreToData(profileStore, ref _buffer, ref offset, _firstHigh);
            ushort calcCRC = DataUtils.CRC16(_buffer, 0, offset);
            // The CRC is placed after the payload, where Read expects it.
            DataUtils.UInt16ToData(calcCRC, ref _buffer, ref offset, _firstHigh);
            _stream.CreateFile(file, FileModeEx.OpenAlways, FileAccessEx.Write, FileShareEx.Read);
            try
            {
                _stream.Write(_buffer, 0, offset);
            }
            finally
            {
                _stream.Close();
            }
        }

        /// <summary>
        /// Day layout: date, then a two-byte channel count, then each channel.
        /// </summary>
        private static void ProfileDayStoreToData(ConsumerMeterProfileDay value, ref byte[] data, ref int offset, bool firstHigh)
        {
            DataUtils.DateTime2000ToData(value.ProfileDay, ref data, ref offset, firstHigh);
            ushort count = (ushort)DataUtils.Count(value.ChannelsValues);
            DataUtils.UInt16ToData(count, ref data, ref offset, firstHigh);
            for (int i = 0; i < count; i++)
            {
                ProfileChannelToData(value.ChannelsValues[i], ref data, ref offset, firstHigh);
            }
        }

        /// <summary>
        /// Reverse of ProfileDayStoreToData; on failure value is returned partly filled with the
        /// channels read so far.
        /// </summary>
        private static bool DataToProfileDayStore(byte[] data, ref int offset, bool firstHigh, out ConsumerMeterProfileDay value)
        {
            value = new ConsumerMeterProfileDay();
            if (!DataUtils.DataToDateTime2000(data, ref offset, firstHigh, out value.ProfileDay))
            {
                return false;
            }
            ushort count = 0;
            if (!DataUtils.DataToUInt16(data, ref offset, firstHigh, out count))
            {
                return false;
            }
            for (int i = 0; i < count; i++)
            {
                ConsumerMeterProfileChannel channelValue = null;
                if (!DataToProfileChannel(data, ref offset, firstHigh, out channelValue))
                {
                    return false;
                }
                value.ChannelsValues.Add(channelValue);
            }
            return true;
        }

        /// <summary>
        /// Reads a channel in the order ProfileChannelToData writes it: type, values, flags,
        /// additional entries, period. It returns false at the first field that cannot be read.
        /// </summary>
        private static bool DataToProfileChannel(byte[] data, ref int offset, bool firstHigh, out ConsumerMeterProfileChannel value)
        {
            value = new ConsumerMeterProfileChannel();

            int tmp = 0;
            if (!DataUtils.DataToInt32(data, ref offset, firstHigh, out tmp))
            {
                return false;
            }
            value.ChannelType = (Quarerio.Energy.Common.enum_Energy_Meter_ChannelType)tmp;

            ushort count = 0;
            if (!DataUtils.DataToUInt16(data, ref offset, firstHigh, out count))
            {
                return false;
            }
            // Each array is sized from its own stored count, so value and flag counts can differ.
            value.DayValuesDouble = new double[count];
            for (int i = 0; i < count; i++)
            {
                if (!DataUtils.DataToDouble(data, ref offset, firstHigh, out value.DayValuesDouble[i]))
                {
                    return false;
                }
            }

            if (!DataUtils.DataToUInt16(data, ref offset, firstHigh, out count))
            {
                return false;
            }
            value.DayFlags = new ConsumerMeterProfileChannel.ProfileFlags[count];
            for (int i = 0; i < count; i++)
            {
                byte tmpb = 0;
                // Flags take one byte each, so no byte order applies.
                if (!DataUtils.DataToByte(data, ref offset, out tmpb))
                {
                    return false;
                }
                value.DayFlags[i] = (ConsumerMeterProfileChannel.ProfileFlags)tmpb;
            }

            if (!DataUtils.DataToUInt16(data, ref offset, firstHigh, out count))
            {
                return false;
            }

            // Each additional entry is three dates followed by one double.
            value.Additional_Day_Values = new List<ConsumerMeterProfileLoadAdditionalValue>();
            for (int i = 0; i < count; i++)
            {
                ConsumerMeterProfileLoadAdditionalValue additionalStructValValue = new ConsumerMeterProfileLoadAdditionalValue();

                if (!DataUtils.DataToDateTime2000(data, ref offset, firstHigh, out additionalStructValValue.initRecordDateTime))
                { return false; }

                if (!DataUtils.DataToDateTime2000(data, ref offset, firstHigh, out additionalStructValValue.TimeStart))
                { return false; }

                if (!DataUtils.DataToDateTime2000(data, ref offset, firstHigh, out additionalStructValValue.TimeEnd))
                { return false; }

                if (!DataUtils.DataToDouble(data, ref offset, firstHigh, out additionalStructValValue.ValueDouble))
                { return false; }

                value.Additional_Day_Values.Add(additionalStructValValue);
            }



            // The period is the final field; a record cut off just before it still fails the whole
            // channel.
            if (!DataUtils.DataToInt32(data, ref offset, firstHigh, out value.ChPeriod_s))
            { return false; }

            return true;
        }

        /// <summary>
        /// Each count is written as two bytes, followed by that many items, so the reader can size
        /// each array before filling it.
        /// </summary>
        private static void ProfileChannelToData(ConsumerMeterProfileChannel value, ref byte[] data, ref int offset, bool firstHigh)
        {
            DataUtils.Int32ToData((int)value.ChannelType, ref data, ref offset, firstHigh);
            ushort count = (ushort)DataUtils.Length(value.DayValuesDouble);
            DataUtils.UInt16ToData(count, ref data, ref offset, firstHigh);
            for (int i = 0; i < count; i++)
            {
                DataUtils.DoubleToData(value.DayValuesDouble[i], ref data, ref offset, firstHigh);
            }
            count = (ushort)DataUtils.Length(value.DayFlags);
            DataUtils.UInt16ToData(count, ref data, ref offset, firstHigh);
            for (int i = 0; i < count; i++)
            {
                DataUtils.ByteToData((byte)value.DayFlags[i], ref data, ref offset);
            }
            count = (ushort)DataUtils.Count(value.Additional_Day_Values);
            DataUtils.UInt16ToData(count, ref data, ref offset, firstHigh);

            for (int i = 0; i < count; i++)
            {
                DataUtils.DateTime2000ToData(value.Additional_Day_Values[i].initRecordDateTime, ref data, ref offset, firstHigh);
                DataUtils.DateTime2000ToData(value.Additional_Day_Values[i].TimeStart, ref data, ref offset, firstHigh);
                DataUtils.DateTime2000ToData(value.Additional_Day_Values[i].TimeEnd, ref data, ref offset, firstHigh);
                DataUtils.DoubleToData(value.Additional_Day_Values[i].ValueDouble, ref data, ref offset, firstHigh);

            }
            DataUtils.Int32ToData(value.ChPeriod_s, ref data, ref offset, firstHigh);
        }
    }
}
