/*
 * Stores a meter's consumer events in binary files in a per-meter folder, one file for each name
 * that Common.GetFileName builds from an event's date and the version string. Write splits the
 * caller's events into groups by that file name, merges each group with what the file already
 * holds, and rewrites the file. Read gathers every file in a month range, checks each file's
 * trailing CRC16, decodes it and filters by date. Both paths share one buffer and one stream under
 * lock(this). Because that lock is reentrant, InsertOldData can call Read while Write holds it.
 */
using System;
using System.Collections.Generic;


using Quarerio.Public;

using Quarerio.Common.Shared;

using Quarerio.Energy.Common;
using Quarerio.Energy.PLC.ConsumerData;

namespace Quarerio.Energy.PLC.IO
{
    /// <summary>
    /// Buffered Consumer events
    /// </summary>
    public class ConsumerEvent
    {      
        /// <summary>
        /// Current file extension
        /// </summary>
        private const string _extension = "cev";

        /// <summary>
        /// Byte-order flag passed to every DataUtils call on both the write and read paths, so
        /// stored files decode in the same order they were written. Nothing here changes it.
        /// </summary>
        private bool _firstHigh = false;
        private string _dataRoot = String.Empty;
        private string _concentratorID = String.Empty;
        private string _version = String.Empty;
        /// <summary>
        /// Scratch buffer shared by Read and WriteData. CheckBufferSize and the serializers take it
        /// by ref and may swap in a larger array, so it must only be touched under the lock.
        /// </summary>
        private byte[] _buffer = new byte[100];
        /// <summary>
        /// One stream reused for every file. Each use opens it with CreateFile and closes it in a
        /// finally block.
        /// </summary>
        private BelrilixFileStream _stream = new BelrilixFileStream();
        /// <summary>
        /// Copy of the caller's event list while Write runs. The caller's own list serves as the
        /// working batch and is refilled from this copy at the end.
        /// </summary>
        private List<ConsumerMeterEventRecord> _saveEventsStore = new List<ConsumerMeterEventRecord>();
        /// <summary>
        /// File names already written during the current Write call, so each group is handled once.
        /// </summary>
        private List<string> _processFiles = new List<string>();

        #region Public methods


        public ConsumerEvent(string dataRoot, string concentratorID)
        {
            this._dataRoot = dataRoot;
            this._concentratorID = concentratorID;
            // Static DataUtils setting, so it applies to every DataUtils user and not just this
            // instance.
            DataUtils.OptimizeBufferAlloc = true;
        }

        public string DataRoot
        {
            get
            { return this._dataRoot; }
            set
            { this._dataRoot = value; }
        }

        public string ConcentratorID
        {
            get
            { return this._concentratorID; }
            set
            { this._concentratorID = value; }
        }

        public string Version
        {
            get
            { return this._version; }
            set
            { this._version = value; }
        }

        /// <summary>
        /// Each loop pass empties the caller's Event_array. It then takes the first event whose
        /// file name is not yet processed and moves in every event that maps to that same name,
        /// keeping their order. For example, events A and C mapping to one name and B to another
        /// give a pass writing A and C, a pass writing B, and a third pass that finds nothing and
        /// stops. The MeterSerial written is the caller's.
        /// </summary>
        public void Write(string meterID, ConsumerMeterEventBook consumerEvent)
        {
            lock (this)
            {
                this._saveEventsStore.Clear();
                this._saveEventsStore.AddRange(consumerEvent.Event_array);

                this._processFiles.Clear();
                try
                {
                    while (true)
                    {
                        consumerEvent.Event_array.Clear();

                        string currFile = String.Empty;
                        for (int i = 0; i < this._saveEventsStore.Count; i++)
                        {
                            string file = Common.GetFileName(this._saveEventsStore[i].eventDt, ConsumerEvent._extension, this._version);
                            if (!this._processFiles.Contains(file))
                            {
                                if (currFile == String.Empty)
                                    currFile = file;
                                if (currFile == file)
                                    consumerEvent.Event_array.Add(this._saveEventsStore[i]);
                            }
                        }
                        // An empty batch means every file name has been handled. An empty input
                        // list ends the loop here on the first pass.
                        if (consumerEvent.Event_array.Count == 0)
                            break;

                        this._processFiles.Add(currFile);

                        bool equalData;
                        // InsertOldData puts the file's surviving old events in front of the
                        // batch. When the batch adds nothing new to the file, equalData lets the
                        // rewrite be skipped.
                        this.InsertOldData(meterID, consumerEvent, out equalData);
                        if (!equalData)
                            this.WriteData(meterID, consumerEvent);
                    }
                }
                finally
                {
                    // Runs even when reading or writing throws, so the caller always gets its full
                    // original list back.
                    consumerEvent.Event_array.Clear();
                    consumerEvent.Event_array.AddRange(this._saveEventsStore);

                    this._saveEventsStore.Clear();
                    this._processFiles.Clear();
                }
            }
        }

        /// <summary>
        /// Uses the widest possible range, so every stored file is selected and the inclusive date
        /// filter keeps every event.
        /// </summary>
        public ConsumerMeterEventBook Read(string meterID)
        {
            return this.Read(meterID, DateTime.MinValue, DateTime.MaxValue);
        }

        public ConsumerMeterEventBook Read(string meterID, DateTime dateStart, DateTime dateEnd)
        {
            return this.Read(meterID, dateStart, dateEnd, true);
        }

        /// <summary>
        /// Layout: Int32 MeterSerial, Int32 event count, then one length-prefixed record per event
        /// from EventToData. A null book writes nothing and leaves offset unchanged. A null
        /// Event_array is written as count 0.
        /// </summary>
        public static void ConsumerEventToData(ConsumerMeterEventBook consumerEvent, ref byte[] data, ref int offset, bool firstHigh)
        {
            if (consumerEvent == null)
                return;

            DataUtils.Int32ToData(consumerEvent.MeterSerial, ref data, ref offset, firstHigh);
            int len = 0;
            if (consumerEvent.Event_array != null)
                len = consumerEvent.Event_array.Count;
            DataUtils.Int32ToData(len, ref data, ref offset, firstHigh);
            for (int i = 0; i < len; i++)
                ConsumerEvent.EventToData(consumerEvent.Event_array[i], ref data, ref offset, firstHigh);
        }

        /// <summary>
        /// Reverses ConsumerEventToData. It returns false at the first field that fails to decode,
        /// leaving consumerEvent with the events read so far. A record stored with length 0 comes
        /// back as a null entry in Event_array.
        /// </summary>
        public static bool DataToConsumerEvent(byte[] data, ref int offset, bool firstHigh, out ConsumerMeterEventBook consumerEvent)
        {
            consumerEvent = new ConsumerMeterEventBook();
            if (!DataUtils.DataToInt32(data, ref offset, firstHigh, out consumerEvent.MeterSerial))
                return false;
            int count = 0;
            if (!DataUtils.DataToInt32(data, ref offset, firstHigh, out count))
                return false;
            for (int i = 0; i < count; i++)
            {
                ConsumerMeterEventRecord eventVal = null;
                if (!DataToEvent(data, ref offset, firstHigh, out eventVal))
                    return false;
                consumerEvent.Event_array.Add(eventVal);
            }
            return true;
        }

        #endregion


        #region Private methods

        /// <summary>
        /// Returns null when GetFiles finds no files. Otherwise it returns a book, which may be
        /// empty when no file passes the CRC check. Passing filterDate as false skips the final
        /// per-event date filter, which InsertOldData uses to get a whole file's content.
        /// </summary>
        private ConsumerMeterEventBook Read(string meterID, DateTime dateStart, DateTime dateEnd, bool filterDate)
        {
            lock (this)
            {
                string meterPath = Common.GetMeterPath(this._dataRoot, this._concentratorID, meterID);
                string[] files = Common.GetFiles(meterPath, ConsumerEvent._extension, this._version, dateStart, dateEnd);
                if (files == null || files.Length == 0)
                    return null;

                ConsumerMeterEventBook ret = new ConsumerMeterEventBook();

                // Month keys are a zero-padded four-digit year, an underscore and a two-digit
                // month. DateTime.MinValue gives 0001_01 and DateTime.MaxValue gives 9999_12.
                string monthFrom = String.Format("{0:D4}_{1:D2}", dateStart.Year, dateStart.Month);
                string monthTo = String.Format("{0:D4}_{1:D2}", dateEnd.Year, dateEnd.Month);
                string file = String.Empty;
                for (int i = 0; i < files.Length; i++)
                {
                    file = files[i];
                    if (Common.FileNameInRange(file, monthFrom, monthTo))
                    {
                        int readed = 0;
                        this._stream.CreateFile(file, FileModeEx.OpenAlways, FileAccessEx.Read, FileShareEx.Read);
                        try
                        {
                            // Reads the whole file in one call, growing the buffer first when it
                            // is too small.
                            readed = (int)this._stream.Length;
                            DataUtils.CheckBufferSize(ref this._buffer, readed);
                            this._stream.Read(this._buffer, 0, readed);
                        }
                        finally
                        {
                            this._stream.Close();
                        }

                        // The last two bytes hold the CRC16 of everything before them. Files of
                        // two bytes or fewer, and files whose CRC does not match, are skipped
                        // without error.
                        if (readed > 2)
                        {
                            ushort crc = 0;
                            int _offset = readed - 2;
                            if (DataUtils.DataToUInt16(this._buffer, ref _offset, this._firstHigh, out crc))
                            {
                                if (crc == DataUtils.CRC16(this._buffer, readed - 2))
                                {
                                    readed -= 2;
                                    _offset = 0;
                                    // The first decoded file supplies the returned book,
                                    // MeterSerial included, and later files contribute only their
                                    // events. While the collected list is still empty, a file
                                    // replaces ret instead of appending to it.
                                    if (ret.Event_array.Count == 0)
                                    {
                                        if (!ConsumerEvent.DataToConsumerEvent(this._buffer, ref _offset, this._firstHigh, out ret))
                                        { }
                                    }
                                    else
                                    {
                                        ConsumerMeterEventBook storeData = new ConsumerMeterEventBook();
                                        if (ConsumerEvent.DataToConsumerEvent(this._buffer, ref _offset, this._firstHigh, out storeData))
                                        {
                                            ret.Event_array.AddRange(storeData.Event_array);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }


                // Keeps events with dateStart <= eventDt <= dateEnd. Walking backwards keeps
                // RemoveAt from skipping the element that slides into the freed index.
                if (filterDate == true && ret != null && ret.Event_array != null)
                {
                    for (int i = ret.Event_array.Count - 1; i >= 0; i--)
                    {
                        if ((ret.Event_array[i].eventDt < dateStart) || (ret.Event_array[i].eventDt > dateEnd))
                            ret.Event_array.RemoveAt(i);
                    }
                }

                return ret;
            }
        }

        /// <summary>
        /// Loads, without date filtering, what Read selects for the batch's first event date. It
        /// drops old events that match a new one on both eventDt and eventCode, and puts the rest
        /// in front of the batch. equalData is true only when every old event matched and the batch
        /// size equals the old count. For example, with three stored events and the same three
        /// arriving, none survive, the count stays 3, and the write is skipped.
        /// </summary>
        private void InsertOldData(string meterID, ConsumerMeterEventBook consumerEvent, out bool equalData)
        {
            equalData = false;

            if (consumerEvent == null || consumerEvent.Event_array.Count == 0)
                return;

            ConsumerMeterEventBook oldData = this.Read(meterID, consumerEvent.Event_array[0].eventDt, consumerEvent.Event_array[0].eventDt, false);
            if (oldData == null)
                return;
            int oldCnt = oldData.Event_array.Count;
            for (int i = oldData.Event_array.Count - 1; i >= 0; i--)
            {
                bool remove = false;
                for (int j = 0; j < consumerEvent.Event_array.Count; j++)
                    if (oldData.Event_array[i].eventDt == consumerEvent.Event_array[j].eventDt
                        && oldData.Event_array[i].eventCode == consumerEvent.Event_array[j].eventCode)
                    {
                        remove = true;
                        break;
                    }
                if (remove)
                    oldData.Event_array.RemoveAt(i);
            }
            consumerEvent.Event_array.InsertRange(0, oldData.Event_array);
            if (consumerEvent.Event_array.Count == oldCnt && oldData.Event_array.Count == 0)
                equalData = true;
        }

        /// <summary>
        /// Names the file after the first event's date, deletes any existing copy, and writes the
        /// whole batch followed by a CRC16 over the written bytes, the form Read verifies. A null
        /// or empty batch returns before any folder is created.
        /// </summary>
        private void WriteData(string meterID, ConsumerMeterEventBook consumerEvent)
        {
            if (consumerEvent == null || consumerEvent.Event_array == null || consumerEvent.Event_array.Count == 0)
                return;

            string meterPath = Common.GetMeterPath(this._dataRoot, this._concentratorID, meterID);
            if (!System.IO.Directory.Exists(meterPath))
                System.IO.Directory.CreateDirectory(meterPath);

            string file = System.IO.Path.Combine(meterPath, Common.GetFileName(consumerEvent.Event_array[0].eventDt, ConsumerEvent._extension, this._version));
            if (System.IO.File.Exists(file))
                System.IO.File.Delete(file);

            int wrote = 0;
            ConsumerEvent.ConsumerEventToData(consumerEvent, ref this._buffer, ref wrote, this._firstHigh);

            ushort crc = DataUtils.CRC16(this._buffer, 0, wrote);
            DataUtils.UInt16ToData(crc, ref this._buffer, ref wrote, this._firstHigh);

            this._stream.CreateFile(file, FileModeEx.OpenAlways, FileAccessEx.Write, FileShareEx.Read);
            try
            {
                this._stream.Write(this._buffer, 0, wrote);
            }
            finally
            {
                this._stream.Close();
            }
        }

        /// <param name="firstHigh">false - младший в первом</param>
        private static void EventToData(ConsumerMeterEventRecord value, ref byte[] data, ref int offset, bool firstHigh)
        {
            // Reserves a two-byte length, then writes the date, the event code as Int32 and the
            // meter-specific code as Int64. It then patches the length with the byte count after
            // the prefix. A null record keeps length 0 and writes nothing else.
            int offsetBegin = offset;
            DataUtils.UInt16ToData(0, ref data, ref offset, firstHigh);
            if (value == null)
                return;

            DataUtils.DateTime2000ToData(value.eventDt, ref data, ref offset, firstHigh);
            DataUtils.Int32ToData((int)value.eventCode, ref data, ref offset, firstHigh);
            DataUtils.Int64ToData(value.MeterSpecificEventCode, ref data, ref offset, firstHigh);
            ushort len = (ushort)(offset - offsetBegin - 2);
            DataUtils.UInt16ToData(len, ref data, ref offsetBegin, firstHigh);
        }

        /// <param name="firstHigh">false - младший в первом</param>
        private static bool DataToEvent(byte[] data, ref int offset, bool firstHigh, out ConsumerMeterEventRecord value)
        {
            value = null;

            // A stored length of 0 returns true with a null record. After the known fields, offset
            // jumps to the record start plus 2 plus the stored length, so any extra bytes a longer
            // record carries are skipped.
            int offsetBegin = offset;
            ushort len = 0;
            if (!DataUtils.DataToUInt16(data, ref offset, firstHigh, out len))
                return false;
            if (len == 0)
                return true;

            value = new ConsumerMeterEventRecord();
            if (!DataUtils.DataToDateTime2000(data, ref offset, firstHigh, out value.eventDt))
                return false;
            int code = 0;
            if (!DataUtils.DataToInt32(data, ref offset, firstHigh, out code))
                return false;
            value.eventCode = (enum_Energy_Meter_Event_Code)code;
            if (!DataUtils.DataToInt64(data, ref offset, firstHigh, out value.MeterSpecificEventCode))
                return false;
            offset = offsetBegin + 2 + len;
            return true;
        }

        #endregion
    }
}
