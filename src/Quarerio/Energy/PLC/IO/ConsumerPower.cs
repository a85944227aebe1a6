/*
 * Keeps a meter's power-management commands in binary files in a per-meter folder, with the file
 * name built by Common.GetFileName from a command's CmdDt and the version string. Write splits the
 * caller's commands into groups by file name, replaces stored commands that share a ServerId with
 * the new ones, and rewrites each file. Read collects files in a month range, verifies each file's
 * trailing CRC16, decodes the commands and can filter them by ServerId and by date. Each command
 * is a length-prefixed record whose body depends on its subtype. Read and Write share one buffer
 * and stream under the reentrant lock(this). Delete does not take that lock.
 */
using System;
using System.Collections.Generic;


using Quarerio.Public;

using Quarerio.Common.Shared;

using Quarerio.Energy.PLC.ConsumerData;

namespace Quarerio.Energy.PLC.IO
{
    /// <summary>
    /// Buffered Consumer power limits
    /// </summary>
    public class ConsumerPower
    {
        /// <summary>
        /// Current file extension
        /// </summary>
        private const string _extension = "cpw";

        /// <summary>
        /// Byte-order flag passed to every DataUtils call on both the write and read paths, so
        /// stored files decode in the same order they were written.
        /// </summary>
        private bool _firstHigh = false;
        private string _dataRoot = String.Empty;
        private string _concentratorID = String.Empty;
        private string _version = String.Empty;
        /// <summary>
        /// Shared scratch buffer. CheckBufferSize and the serializers take it by ref and may swap
        /// in a larger array, so use it only under the lock.
        /// </summary>
        private byte[] _buffer = new byte[100];
        /// <summary>
        /// Single stream reused for every file, opened with CreateFile and closed in a finally
        /// block each time.
        /// </summary>
        private BelrilixFileStream _stream = new BelrilixFileStream();
        /// <summary>
        /// Copy of the caller's command list while Write runs. It is not cleared when Write ends
        /// and keeps those references until the next Write clears it.
        /// </summary>
        private List<ConsumerPowerManagementCommand> _saveCommandsStore = new List<ConsumerPowerManagementCommand>();
        /// <summary>
        /// File names written during the current Write, so each group is handled once.
        /// </summary>
        private List<string> _processFiles = new List<string>();


        #region Public methods


        public ConsumerPower(string dataRoot, string concentratorID)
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
        /// Each pass empties the caller's CommandsStore, picks the first command whose file name is
        /// not yet processed, and moves in every command mapping to that name in their original
        /// order. The loop ends when no command remains, so an empty input writes nothing. Each
        /// group is always rewritten, with no check for unchanged content. The finally block puts
        /// the caller's full list back even when reading or writing throws.
        /// </summary>
        public void Write(string meterID, ConsumerPowerManagementStore consumerPower)
        {
            lock (this)
            {
                this._saveCommandsStore.Clear();
                this._saveCommandsStore.AddRange(consumerPower.CommandsStore);

                this._processFiles.Clear();
                try
                {
                    while (true)
                    {
                        consumerPower.CommandsStore.Clear();
                        string currFile = String.Empty;
                        for (int i = 0; i < this._saveCommandsStore.Count; i++)
                        {
                            string file = Common.GetFileName(this._saveCommandsStore[i].CmdDt, ConsumerPower._extension, this._version);
                            if (!this._processFiles.Contains(file))
                            {
                                if (currFile == String.Empty)
                                    currFile = file;
                                if (currFile == file)
                                    consumerPower.CommandsStore.Add(this._saveCommandsStore[i]);
                            }
                        }
                        if (consumerPower.CommandsStore.Count == 0)
                            break;


                        this._processFiles.Add(currFile);
                        // Must run before WriteData, because WriteData deletes the file and writes
                        // only the batch. Stored commands not merged in here would be lost.
                        this.InsertOldData(meterID, consumerPower);
                        this.WriteData(meterID, consumerPower);
                    }
                }
                finally
                {
                    consumerPower.CommandsStore.Clear();
                    consumerPower.CommandsStore.AddRange(this._saveCommandsStore);
                }
            }
        }

        /// <summary>
        /// Reads all dates, and the null command filter keeps all commands.
        /// </summary>
        public ConsumerPowerManagementStore Read(string meterID)
        {
            return this.Read(meterID, DateTime.MinValue, DateTime.MaxValue);
        }

        public ConsumerPowerManagementStore Read(string meterID, DateTime dateStart, DateTime dateEnd)
        {
            return this.Read(meterID, dateStart, dateEnd, null);
        }

        /// <param name="commandId">Null - All</param>
        public ConsumerPowerManagementStore Read(string meterID, DateTime dateStart, DateTime dateEnd, int[] commandId)
        {
            return this.Read(meterID, dateStart, dateEnd, commandId, true);
        }

        /// <summary>
        /// Layout: Int32 MeterSerial, Int32 command count, then one length-prefixed record per
        /// command from PowerCommandToData. A null store writes nothing and leaves offset
        /// unchanged. A null CommandsStore is written as count 0.
        /// </summary>
        public static void ConsumerPowerToData(ConsumerPowerManagementStore consumerPower, ref byte[] data, ref int offset, bool firstHigh)
        {
            if (consumerPower == null)
                return;

            DataUtils.Int32ToData(consumerPower.MeterSerial, ref data, ref offset, firstHigh);
            int len = 0;
            if (consumerPower.CommandsStore != null)
                len = consumerPower.CommandsStore.Count;
            DataUtils.Int32ToData(len, ref data, ref offset, firstHigh);
            for (int i = 0; i < len; i++)
                ConsumerPower.PowerCommandToData(consumerPower.CommandsStore[i], ref data, ref offset, firstHigh);
        }

        /// <summary>
        /// Reverses ConsumerPowerToData. It returns false at the first field that fails to decode,
        /// leaving consumerPower with the commands read so far. A zero-length record is added as a
        /// null entry.
        /// </summary>
        public static bool DataToConsumerPower(byte[] data, ref int offset, bool firstHigh, out ConsumerPowerManagementStore consumerPower)
        {
            consumerPower = new ConsumerPowerManagementStore();
            if (!DataUtils.DataToInt32(data, ref offset, firstHigh, out consumerPower.MeterSerial))
                return false;
            int count = 0;
            if (!DataUtils.DataToInt32(data, ref offset, firstHigh, out count))
                return false;
            for (int i = 0; i < count; i++)
            {
                ConsumerPowerManagementCommand power = null;
                if (!DataToPowerCommand(data, ref offset, firstHigh, out power))
                    return false;
                consumerPower.CommandsStore.Add(power);
            }
            return true;
        }

        /// <summary>
        /// Removes every file in the meter folder whose extension equals ".cpw" by ordinal,
        /// case-sensitive comparison, regardless of this instance's Version. The folder itself
        /// stays. A missing folder is a no-op.
        /// </summary>
        public void Delete(string meterID)
        {
            string meterPath = Common.GetMeterPath(this._dataRoot, this._concentratorID, meterID);
            if (!System.IO.Directory.Exists(meterPath))
                return;

            foreach (string file in System.IO.Directory.GetFiles(meterPath))
            {
                string ext = System.IO.Path.GetExtension(file);
                if (ext == "."+ConsumerPower._extension)
                {
                    if (System.IO.File.Exists(file))
                        System.IO.File.Delete(file);
                }
            }
        }

        #endregion


        #region Private methods

        /// <param name="commandId">Null - All</param>
        private ConsumerPowerManagementStore Read(string meterID, DateTime dateStart, DateTime dateEnd, int[] commandId, bool filterDate)
        {
            // Returns null when GetFiles finds no files. Otherwise it returns a store, which may
            // be empty. Passing filterDate as false skips only the date filter; the ServerId
            // filter still applies when commandId is given.
            lock (this)
            {
                string meterPath = Common.GetMeterPath(this._dataRoot, this._concentratorID, meterID);
                string[] files = Common.GetFiles(meterPath, ConsumerPower._extension, this._version, dateStart, dateEnd);
                if (files == null || files.Length == 0)
                    return null;

                ConsumerPowerManagementStore ret = new ConsumerPowerManagementStore();

                // Month keys are a zero-padded four-digit year, an underscore and a two-digit
                // month. Common.FileNameInRange uses them to decide which listed files are opened.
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
                            readed = (int)this._stream.Length;
                            DataUtils.CheckBufferSize(ref this._buffer, readed);
                            this._stream.Read(this._buffer, 0, readed);
                        }
                        finally
                        {
                            this._stream.Close();
                        }

                        // The final two bytes hold a CRC16 of all bytes before them. Files of two
                        // bytes or fewer, and files whose CRC does not match, are skipped
                        // silently.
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
                                    // The first decoded file becomes the returned store,
                                    // MeterSerial included, and later files add only their
                                    // commands. A file decoded while the list is still empty
                                    // replaces ret instead of appending to it.
                                    if (ret.CommandsStore.Count == 0)
                                    {
                                        if (!ConsumerPower.DataToConsumerPower(this._buffer, ref _offset, this._firstHigh, out ret))
                                        { }
                                    }
                                    else
                                    {
                                        ConsumerPowerManagementStore storeData = new ConsumerPowerManagementStore();
                                        if (ConsumerPower.DataToConsumerPower(this._buffer, ref _offset, this._firstHigh, out storeData))
                                        {
                                            ret.CommandsStore.AddRange(storeData.CommandsStore);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Keeps only commands whose ServerId appears in commandId. When DataUtils.Length
                // reports zero, the list is left untouched. Iterating backwards lets RemoveAt run
                // without skipping the entry that moves into the freed index.
                if (DataUtils.Length(commandId) > 0 && ret != null && ret.CommandsStore != null)
                {
                    for (int i = ret.CommandsStore.Count - 1; i >= 0; i--)
                    {
                        bool found = false;
                        for (int j = 0; j < commandId.Length; j++)
                            if (ret.CommandsStore[i].ServerId == commandId[j])
                            {
                                found = true;
                                break;
                            }
                        if (!found)
                            ret.CommandsStore.RemoveAt(i);
                    }
                }

                // Inclusive range: a command is kept when dateStart <= CmdDt <= dateEnd.
                if (filterDate == true && ret != null && ret.CommandsStore != null)
                {
                    for (int i = ret.CommandsStore.Count - 1; i >= 0; i--)
                    {
                        if ((ret.CommandsStore[i].CmdDt < dateStart) || (ret.CommandsStore[i].CmdDt > dateEnd))
                            ret.CommandsStore.RemoveAt(i);
                    }
                }

                return ret;
            }
        }

        /// <summary>
        /// Loads everything Read finds for the first batch command's date, with no date or ServerId
        /// filter. It drops stored commands whose ServerId matches any new command and prepends the
        /// rest. A new command therefore replaces a stored one with the same ServerId: stored ids
        /// 1, 2, 3 and a batch with ids 2, 4 give 1, 3, 2, 4.
        /// </summary>
        private void InsertOldData(string meterID, ConsumerPowerManagementStore consumerPower)
        {
            if (consumerPower == null || consumerPower.CommandsStore.Count == 0)
                return;

            ConsumerPowerManagementStore oldData = this.Read(meterID, consumerPower.CommandsStore[0].CmdDt, consumerPower.CommandsStore[0].CmdDt, null, false);
            if (oldData == null)
                return;
            for (int i = oldData.CommandsStore.Count - 1; i >= 0; i--)
            {
                bool remove = false;
                for (int j = 0; j < consumerPower.CommandsStore.Count; j++)
                {
                    if (oldData.CommandsStore[i].ServerId == consumerPower.CommandsStore[j].ServerId)
                    {
                        remove = true;
                        break;
                    }
                }
                if (remove)
                    oldData.CommandsStore.RemoveAt(i);
            }
            consumerPower.CommandsStore.InsertRange(0, oldData.CommandsStore);
        }

        /// <summary>
        /// Deletes any existing file named for the first command's date and writes the merged batch
        /// plus a trailing CRC16 over the written bytes, the form Read verifies. A null or empty
        /// batch returns before the folder is created.
        /// </summary>
        private void WriteData(string meterID, ConsumerPowerManagementStore consumerPower)
        {
            if (consumerPower == null || consumerPower.CommandsStore == null || consumerPower.CommandsStore.Count == 0)
                return;

            string meterPath = Common.GetMeterPath(this._dataRoot, this._concentratorID, meterID);
            if (!System.IO.Directory.Exists(meterPath))
                System.IO.Directory.CreateDirectory(meterPath);

            string file = System.IO.Path.Combine(meterPath, Common.GetFileName(consumerPower.CommandsStore[0].CmdDt, ConsumerPower._extension, this._version));
            if (System.IO.File.Exists(file))
                System.IO.File.Delete(file);

            int wrote = 0;
            ConsumerPower.ConsumerPowerToData(consumerPower, ref this._buffer, ref wrote, this._firstHigh);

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
        private static void PowerCommandToData(ConsumerPowerManagementCommand value, ref byte[] data, ref int offset, bool firstHigh)
        {
            // Reserves a two-byte length that is patched at the end. A null command leaves it at 0
            // with nothing after it. Otherwise the record starts with CmdType as Int32 and the
            // common fields from Common.CommandToData.
            int offsetBegin = offset;
            DataUtils.UInt16ToData(0, ref data, ref offset, firstHigh);
            if (value == null)
                return;

            DataUtils.Int32ToData((int)value.CmdType, ref data, ref offset, firstHigh);
            Common.CommandToData(value, ref data, ref offset, firstHigh);

            // The subtype picks the extra fields: PowerLimit and LimitMode for a power limit, and
            // ReleMode for a relay mode. A month limit stores MonthEnergyLimit, a UInt16 count,
            // each tariff limit as Int32, then LimitMode. Any other type gets no extra fields.
            if (value is ConsumerPowerManagementCommandSetPowerLimit)
            {
                ConsumerPowerManagementCommandSetPowerLimit cmd = value as ConsumerPowerManagementCommandSetPowerLimit;
                DataUtils.Int32ToData(cmd.PowerLimit, ref data, ref offset, firstHigh);
                DataUtils.Int32ToData((int)cmd.LimitMode, ref data, ref offset, firstHigh);
            }
            else if (value is ConsumerPowerManagementCommandSetEnergyMonthLimit)
            {
                ConsumerPowerManagementCommandSetEnergyMonthLimit cmd = value as ConsumerPowerManagementCommandSetEnergyMonthLimit;
                DataUtils.Int32ToData(cmd.MonthEnergyLimit, ref data, ref offset, firstHigh);
                // The tariff-limit count is stored as UInt16. The cast keeps only the low 16 bits
                // of a larger count, and the loop then writes that many limits.
                ushort len = 0;
                if (cmd.MonthEnergyTariffLimits != null)
                    len = (ushort)cmd.MonthEnergyTariffLimits.Count;
                DataUtils.UInt16ToData(len, ref data, ref offset, firstHigh);
                for (int i = 0; i < len; i++)
                    DataUtils.Int32ToData(cmd.MonthEnergyTariffLimits[i], ref data, ref offset, firstHigh);

                DataUtils.Int32ToData((int)cmd.LimitMode, ref data, ref offset, firstHigh);
            }
            else if (value is ConsumerPowerManagementCommandSetReleMode)
            {
                ConsumerPowerManagementCommandSetReleMode cmd = value as ConsumerPowerManagementCommandSetReleMode;
                DataUtils.Int32ToData((int)cmd.ReleMode, ref data, ref offset, firstHigh);
            }
            
            // The patched length counts the bytes after the two-byte prefix, so the reader can
            // jump to the next record.
            ushort len2 = (ushort)(offset - offsetBegin - 2);
            DataUtils.UInt16ToData(len2, ref data, ref offsetBegin, firstHigh);
        }

        /// <param name="firstHigh">false - младший в первом</param>
        private static bool DataToPowerCommand(byte[] data, ref int offset, bool firstHigh, out ConsumerPowerManagementCommand value)
        {
            // A stored length of 0 returns true with a null command. The Int32 type code selects
            // the subtype to construct. An unknown code keeps a plain
            // ConsumerPowerManagementCommand, and its remaining bytes are passed over by the final
            // jump to offsetBegin + 2 + len.
            value = null;

            int offsetBegin = offset;
            ushort len = 0;
            if (!DataUtils.DataToUInt16(data, ref offset, firstHigh, out len))
                return false;
            if (len == 0)
                return true;

            value = new ConsumerPowerManagementCommand();
            int code = 0;
            if (!DataUtils.DataToInt32(data, ref offset, firstHigh, out code))
                return false;
            if (code == (int)EConsumerPowerManagementCommandType.SetPowerLimit)
                value = new ConsumerPowerManagementCommandSetPowerLimit();
            else if (code == (int)EConsumerPowerManagementCommandType.SetEnergyMonthLimit)
                value = new ConsumerPowerManagementCommandSetEnergyMonthLimit();
            else if (code == (int)EConsumerPowerManagementCommandType.SetReleMode)
                value = new ConsumerPowerManagementCommandSetReleMode();
            // Common.DataToCommand reads the common fields that Common.CommandToData wrote,
            // through a base-type reference passed by ref.
            ConsumerMeterCommand command = value;
            if (!Common.DataToCommand(data, ref offset, firstHigh, ref command))
                return false;

            if (value is ConsumerPowerManagementCommandSetPowerLimit)
            {
                ConsumerPowerManagementCommandSetPowerLimit cmd = value as ConsumerPowerManagementCommandSetPowerLimit;
                if (!DataUtils.DataToInt32(data, ref offset, firstHigh, out cmd.PowerLimit))
                    return false;
                if (!DataUtils.DataToInt32(data, ref offset, firstHigh, out code))
                    return false;
                cmd.LimitMode = (ELimitExceedMode)code;
            }
            else if (value is ConsumerPowerManagementCommandSetEnergyMonthLimit)
            {
                ConsumerPowerManagementCommandSetEnergyMonthLimit cmd = value as ConsumerPowerManagementCommandSetEnergyMonthLimit;
                if (!DataUtils.DataToInt32(data, ref offset, firstHigh, out cmd.MonthEnergyLimit))
                    return false;
                ushort count = 0;
                if (!DataUtils.DataToUInt16(data, ref offset, firstHigh, out count))
                    return false;
                // Clears the list first so it holds exactly the stored limits. The loop runs for
                // the stored UInt16 count.
                cmd.MonthEnergyTariffLimits.Clear();
                for (int i = 0; i < count; i++)
                {
                    if (!DataUtils.DataToInt32(data, ref offset, firstHigh, out code))
                        return false;
                    cmd.MonthEnergyTariffLimits.Add(code);
                }
                if (!DataUtils.DataToInt32(data, ref offset, firstHigh, out code))
                    return false;
                cmd.LimitMode = (ELimitExceedMode)code;
            }
            else if (value is ConsumerPowerManagementCommandSetReleMode)
            {
                ConsumerPowerManagementCommandSetReleMode cmd = value as ConsumerPowerManagementCommandSetReleMode;
                if (!DataUtils.DataToInt32(data, ref offset, firstHigh, out code))
                    return false;
                cmd.ReleMode = (EMeterReleMode)code;
            }
            // Jumping to the record end skips any bytes beyond the fields read here, so records
            // with extra trailing data still decode.
            offset = offsetBegin + 2 + len;
            return true;
        }

        #endregion
    }
}
