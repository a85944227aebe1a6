/*
 * Stores and loads each meter's drum readings as binary files, grouping readings by the file name
 * that Common.GetFileName builds from each reading's DateCheck. Write splits the caller's readings
 * into groups that share a file name. For each group, InsertOldData merges in what the existing
 * file holds, and WriteData rewrites that file. Read lists the files in a date span, checks the
 * CRC16 trailer of each, decodes them with DataToDrums and concatenates the readings. Both paths
 * lock the instance because they share one growable byte buffer, one file stream and scratch
 * lists.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Quarerio.Energy.PLC.IO
{
    public class Drums
    {
        private const string _extension = "drm";

        private string _dataRoot = string.Empty;
        private string _concentratorID = string.Empty;

        private string _version = string.Empty;

        /// <summary>
        /// Stays false because no shown code assigns it. Every encode and decode call receives it,
        /// so written and read files agree on byte order.
        /// </summary>
        private bool _firstHigh = false;

        /// <summary>
        /// Starts at 100 bytes. Read enlarges it with CheckBufferSize, and the encoders take it by
        /// ref, so it may be replaced with a larger array.
        /// </summary>
        private byte[] _buffer = new byte[100];

        private Quarerio.Public.BelrilixFileStream _stream = new Quarerio.Public.BelrilixFileStream();

        /// <summary>
        /// Holds a snapshot of the caller's readings while Write reuses the caller's own list as
        /// the per-file batch.
        /// </summary>
        private List<Quarerio.Energy.PLC.ConsumerData.ConsumerMeterDrum> _saveDrumValueList = new List<Quarerio.Energy.PLC.ConsumerData.ConsumerMeterDrum>();
        /// <summary>
        /// Lists file names already written during the current Write, so later passes skip their
        /// readings.
        /// </summary>
        private List<string> _processFiles = new List<string>();

        public Drums(string dataRoot, string concentratorID)
        {
            _dataRoot = dataRoot;
            _concentratorID = concentratorID;

            // Sets a process-wide flag on DataUtils each time an instance is created.
            Quarerio.Common.Shared.DataUtils.OptimizeBufferAlloc = true;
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

        public string Version
        {
            get { return _version; }
            set { _version = value; }
        }

        public void Write(string meterID, Quarerio.Energy.PLC.ConsumerData.ConsumerMeterDrumsContainer drums)
        {
            lock (this)
            {
                // Write empties and refills drums.DrumsArray on each pass, so the original
                // readings must be copied here first.
                _saveDrumValueList.Clear();
                _saveDrumValueList.AddRange(drums.DrumsArray);

                _processFiles.Clear();

                try
                {
                    // Each pass takes the first name not yet processed and collects every reading
                    // with that name. Example: readings A, B, C map to names N1, N2, N1. Pass one
                    // writes A and C, pass two writes B, and pass three finds nothing and stops.
                    while (true)
                    {
                        drums.DrumsArray.Clear();

                        string processFile = string.Empty;

                        for (int i = 0; i < _saveDrumValueList.Count; i++)
                        {
                            string fileName = Common.GetFileName(_saveDrumValueList[i].DateCheck, _extension, _version);

                            if (_processFiles.Contains(fileName))
                            {
                                continue;
                            }

                            if (processFile == string.Empty)
                            {
                                processFile = fileName;
                            }

                            // Readings that map to another name are left for a later pass.
                            if (processFile == fileName)
                            {
                                drums.DrumsArray.Add(_saveDrumValueList[i]);
                            }
                        }

                        if (drums.DrumsArray.Count == 0)
                        {
                            break;
                        }

                        _processFiles.Add(processFile);

                        // Adds the file's existing readings so WriteData keeps them instead of
                        // replacing the file with only the new batch.
                        InsertOldData(meterID, drums);

                        WriteData(meterID, drums);
                    }
                }
                finally
                {
                    // Runs even when a pass throws, so the caller always gets back exactly its
                    // original readings and never the merged old ones.
                    drums.DrumsArray.Clear();
                    drums.DrumsArray.AddRange(_saveDrumValueList);
                }
            }
        }

        public Quarerio.Energy.PLC.ConsumerData.ConsumerMeterDrumsContainer Read(string meterID)
        {
            // Covers every file and every reading date.
            return Read(meterID, DateTime.MinValue, DateTime.MaxValue);
        }

        public Quarerio.Energy.PLC.ConsumerData.ConsumerMeterDrumsContainer Read(string meterID, DateTime dateStart, DateTime dateEnd)
        {
            // Filtering is on, so only readings whose DateCheck lies within the span are kept.
            return Read(meterID, dateStart, dateEnd, true);
        }

        /// <summary>
        /// Layout: Int32 meter serial, UInt16 reading count, then for each reading a 2000-based
        /// date followed by its channel list. A null container writes nothing and leaves offset
        /// unchanged. A null reading list writes count 0.
        /// </summary>
        public static void DrumsToData(Quarerio.Energy.PLC.ConsumerData.ConsumerMeterDrumsContainer value, ref byte[] data, ref int offset, bool firstHigh)
        {
            if (value == null)
            {
                return;
            }

            Quarerio.Common.Shared.DataUtils.Int32ToData(value.MeterSerial, ref data, ref offset, firstHigh);

            UInt16 count = 0;

            if (value.DrumsArray != null)
            {
                count = (UInt16)value.DrumsArray.Count;
            }

            Quarerio.Common.Shared.DataUtils.UInt16ToData(count, ref data, ref offset, firstHigh);
            for (int i = 0; i < count; i++)
            {
                Quarerio.Common.Shared.DataUtils.DateTime2000ToData(value.DrumsArray[i].DateCheck, ref data, ref offset, firstHigh);
                DrumsValueListToData(value.DrumsArray[i].DataByChannels, ref data, ref offset, firstHigh);
            }
        }

        /// <summary>
        /// Reads the layout that DrumsToData writes. It returns false at the first field that fails
        /// to decode, and value then keeps the readings completed so far.
        /// </summary>
        public static bool DataToDrums(byte[] data, ref int offset, bool firstHigh, out Quarerio.Energy.PLC.ConsumerData.ConsumerMeterDrumsContainer value)
        {
            value = new Quarerio.Energy.PLC.ConsumerData.ConsumerMeterDrumsContainer();
            if (!Quarerio.Common.Shared.DataUtils.DataToInt32(data, ref offset, firstHigh, out value.MeterSerial))
            {
                return false;
            }

            UInt16 count = 0;
            if (!Quarerio.Common.Shared.DataUtils.DataToUInt16(data, ref offset, firstHigh, out count))
            {
                return false;
            }

            for (int i = 0; i < count; i++)
            {
                Quarerio.Energy.PLC.ConsumerData.ConsumerMeterDrum drum = new Quarerio.Energy.PLC.ConsumerData.ConsumerMeterDrum();

                if (!Quarerio.Common.Shared.DataUtils.DataToDateTime2000(data, ref offset, firstHigh, out drum.DateCheck))
                {
                    return false;
                }

                if (!DataToDrumsValueList(data, ref offset, firstHigh, out drum.DataByChannels))
                {
                    return false;
                }

                value.DrumsArray.Add(drum);
            }

            return true;
        }

        /// <summary>
        /// When filterData is false, whole files within the year_month span are returned
        /// unfiltered; InsertOldData relies on this.
        /// </summary>
        private Quarerio.Energy.PLC.ConsumerData.ConsumerMeterDrumsContainer Read(string meterID, DateTime dateStart, DateTime dateEnd, bool filterData)
        {
            lock (this)
            {
                string path = Common.GetMeterPath(_dataRoot, _concentratorID, meterID);

                string[] fileNames = Common.GetFiles(path, _extension, _version, dateStart, dateEnd);

                // Returns null rather than an empty container when no file exists, and callers
                // test for it.
                if (fileNames == null || fileNames.Length == 0)
                {
                    return null;
                }

                Quarerio.Energy.PLC.ConsumerData.ConsumerMeterDrumsContainer result = null;

                Quarerio.Energy.PLC.ConsumerData.ConsumerMeterDrumsContainer subResult = new Quarerio.Energy.PLC.ConsumerData.ConsumerMeterDrumsContainer();

                // Builds four-digit year and two-digit month keys; month 3 gives "_03".
                // DateTime.MinValue yields "0001_01".
                string fileNameStart = string.Format("{0:D4}_{1:D2}", dateStart.Year, dateStart.Month);
                string fileNameEnd = string.Format("{0:D4}_{1:D2}", dateEnd.Year, dateEnd.Month);

                string fileName = string.Empty;
                for (int i = 0; i < fileNames.Length; i++)
                {
                    fileName = fileNames[i];

                    if (!Common.FileNameInRange(fileName, fileNameStart, fileNameEnd))
                    {
                        continue;
                    }

                    int length = 0;

                    // The whole file is read into _buffer. The stream is closed in finally so it
                    // can be reused for the next file.
                    _stream.CreateFile(fileName, Public.FileModeEx.OpenAlways, Public.FileAccessEx.Read, Public.FileShareEx.Read);
                    try
                    {
                        length = (int)_stream.Length;

                        Quarerio.Common.Shared.DataUtils.CheckBufferSize(ref _buffer, length);
                        _stream.Read(_buffer, 0, length);
                    }
                    finally
                    {
                        _stream.Close();
                    }

                    // A file of two bytes or fewer cannot hold both a payload and the CRC, so it
                    // is skipped.
                    if (length <= 2)
                    {
                        continue;
                    }

                    UInt16 crc = 0;
                    int offsetForCrc = length - 2;
                    // The last two bytes hold the CRC16 of every byte before them. A file that
                    // fails this check is skipped silently, and the remaining files are still
                    // read.
                    if (!Quarerio.Common.Shared.DataUtils.DataToUInt16(_buffer, ref offsetForCrc, _firstHigh, out crc) || crc != Quarerio.Common.Shared.DataUtils.CRC16(_buffer, length - 2))
                    {
                        continue;
                    }

                    length -= 2;

                    int offset = 0;
                    // The first valid file decodes straight into result, which also fixes the
                    // meter serial. Readings from later files are appended to it.
                    if (result == null)
                    {
                        if (!DataToDrums(_buffer, ref offset, _firstHigh, out result))
                        {
                            // A decode failure stops reading any further files. If this is the
                            // first file, the partly filled container from the out parameter is
                            // returned.
                            break;
                        }
                    }
                    else
                    {
                        if (!DataToDrums(_buffer, ref offset, _firstHigh, out subResult))
                        {
                            // Readings from a file that fails to decode are dropped, and the
                            // readings collected so far are returned.
                            break;
                        }

                        result.DrumsArray.AddRange(subResult.DrumsArray);
                    }

                    // Runs after every file over the whole result. It walks backwards so RemoveAt
                    // does not shift indices that have not been visited yet.
                    if (filterData && result != null && result.DrumsArray != null)
                    {
                        for (int j = result.DrumsArray.Count - 1; j >= 0; j--)
                        {
                            if (result.DrumsArray[j].DateCheck < dateStart || result.DrumsArray[j].DateCheck > dateEnd)
                            {
                                result.DrumsArray.RemoveAt(j);
                            }
                        }
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Finds the earliest and latest DateCheck in the batch and loads the stored readings in
        /// that span. For a stored reading whose date matches a new one, it copies over only the
        /// channel types the new reading lacks, then drops the stored reading. Example: new
        /// channels {1}, stored {1,2}: type 1 keeps the new value and type 2 gains the stored
        /// value.
        /// </summary>
        private void InsertOldData(string meterID, Quarerio.Energy.PLC.ConsumerData.ConsumerMeterDrumsContainer drums)
        {
            if (drums == null || drums.DrumsArray == null || drums.DrumsArray.Count == 0)
            {
                return;
            }

            DateTime dateStart = drums.DrumsArray[0].DateCheck;
            DateTime dateEnd = dateStart;
            foreach (Quarerio.Energy.PLC.ConsumerData.ConsumerMeterDrum drum in drums.DrumsArray)
            {
                if (drum.DateCheck < dateStart)
                {
                    dateStart = drum.DateCheck;
                }

                if (drum.DateCheck > dateEnd)
                {
                    dateEnd = drum.DateCheck;
                }
            }

            // Filtering is off so stored readings outside the exact time span still get written
            // back.
            Quarerio.Energy.PLC.ConsumerData.ConsumerMeterDrumsContainer oldDrums = Read(meterID, dateStart, dateEnd, false);

            if (oldDrums == null || oldDrums.DrumsArray == null)
            {
                return;
            }

            // Iterates backwards because matched stored readings are removed inside the loop.
            for (int i = oldDrums.DrumsArray.Count - 1; i >= 0; i--)
            {
                bool dateExist = false;

                for (int j = 0; j < drums.DrumsArray.Count; j++)
                {
                    if (oldDrums.DrumsArray[i].DateCheck == drums.DrumsArray[j].DateCheck)
                    {
                        dateExist = true;

                        foreach (Quarerio.Energy.PLC.ConsumerData.ConsumerMeterDrumChannel channel in oldDrums.DrumsArray[i].DataByChannels)
                        {
                            bool existType = false;

                            foreach (Quarerio.Energy.PLC.ConsumerData.ConsumerMeterDrumChannel item in drums.DrumsArray[j].DataByChannels)
                            {
                                if (channel.DrumChType == item.DrumChType)
                                {
                                    existType = true;
                                    break;
                                }
                            }

                            if (!existType)
                            {
                                drums.DrumsArray[j].DataByChannels.Add(channel);
                            }
                        }

                        // Only the first new reading with an equal date receives the stored
                        // channels.
                        break;
                    }
                }

                if (dateExist)
                {
                    oldDrums.DrumsArray.RemoveAt(i);
                }
            }

            // Stored readings that had no matching date go ahead of the new ones, in the order
            // Read returned them.
            drums.DrumsArray.InsertRange(0, oldDrums.DrumsArray);
        }

        /// <summary>
        /// The target file is named from the first reading. After InsertOldData this may be a
        /// stored reading rather than a new one.
        /// </summary>
        private void WriteData(string meterID, Quarerio.Energy.PLC.ConsumerData.ConsumerMeterDrumsContainer drums)
        {
            if (drums == null || drums.DrumsArray == null || drums.DrumsArray.Count == 0)
            {
                return;
            }

            string path = Common.GetMeterPath(_dataRoot, _concentratorID, meterID);

            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            string fileName = Path.Combine(path, Common.GetFileName(drums.DrumsArray[0].DateCheck, _extension, _version));

            // The old contents were already merged in by InsertOldData before this delete.
            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }

            int offset = 0;
            // Offset ends at the payload length, which is why it serves both as the CRC length and
            // as the write count.
            DrumsToData(drums, ref _buffer, ref offset, _firstHigh);

            // The CRC covers bytes 0 to offset-1 and is appended after them, which matches the
            // check Read makes on the last two bytes.
            UInt16 crc = Quarerio.Common.Shared.DataUtils.CRC16(_buffer, 0, offset);
            Quarerio.Common.Shared.DataUtils.UInt16ToData(crc, ref _buffer, ref offset, _firstHigh);

            _stream.CreateFile(fileName, Public.FileModeEx.OpenAlways, Public.FileAccessEx.Write, Public.FileShareEx.Read);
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
        /// Layout: UInt16 count, then for each channel an Int32 type cast to the channel enum and a
        /// double value. It returns false at the first failed field.
        /// </summary>
        private static bool DataToDrumsValueList(byte[] data, ref int offset, bool firstHigh, out List<Quarerio.Energy.PLC.ConsumerData.ConsumerMeterDrumChannel> value)
        {
            value = new List<Quarerio.Energy.PLC.ConsumerData.ConsumerMeterDrumChannel>();

            UInt16 count = 0;
            if (!Quarerio.Common.Shared.DataUtils.DataToUInt16(data, ref offset, firstHigh, out count))
            {
                return false;
            }

            for (int i = 0; i < count; i++)
            {
                Quarerio.Energy.PLC.ConsumerData.ConsumerMeterDrumChannel drumChannel = new Energy.PLC.ConsumerData.ConsumerMeterDrumChannel();

                Int32 chType = 0;
                if (!Quarerio.Common.Shared.DataUtils.DataToInt32(data, ref offset, firstHigh, out chType))
                {
                    return false;
                }
                drumChannel.DrumChType = (Energy.Common.enum_Energy_Meter_ChannelType)chType;

                if (!Quarerio.Common.Shared.DataUtils.DataToDouble(data, ref offset, firstHigh, out drumChannel.DrumValue))
                {
                    return false;
                }

                value.Add(drumChannel);
            }

            return true;
        }

        /// <summary>
        /// A null list is written as count 0, and DataToDrumsValueList reads that back as an empty
        /// list rather than null.
        /// </summary>
        private static void DrumsValueListToData(List<Quarerio.Energy.PLC.ConsumerData.ConsumerMeterDrumChannel> value, ref byte[] data, ref int offset, bool firstHigh)
        {
            UInt16 count = 0;
            if (value != null)
            {
                count = (UInt16)value.Count;
            }

            Quarerio.Common.Shared.DataUtils.UInt16ToData(count, ref data, ref offset, firstHigh);
            for (int i = 0; i < count; i++)
            {
                Quarerio.Common.Shared.DataUtils.Int32ToData((Int32)value[i].DrumChType, ref data, ref offset, firstHigh);
                Quarerio.Common.Shared.DataUtils.DoubleToData(value[i].DrumValue, ref data, ref offset, firstHigh);
            }
        }
    }
}
