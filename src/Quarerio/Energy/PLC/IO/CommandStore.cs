/*
 * Persists direct meter commands to binary files, one per month, under
 * dataRoot/concentratorID/meterID. Each file is named by Common.GetFileName with the cms extension
 * and the current Version. Write splits the incoming commands by month file, merges each group
 * with the commands already stored in that file through a non-filtering Read, and rewrites the
 * file. Read loads every month file in range and skips any whose trailing CRC16 does not match. It
 * then joins their commands, drops duplicate ServerIds and applies the command and date filters.
 * Reads and writes share one byte buffer, one file stream and the Write scratch lists, so both run
 * under lock(this), which Write re-enters when it reads old data.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Quarerio.Public;
using Quarerio.Energy.PLC.ConsumerData;
using Quarerio.Common.Shared;
using System.Xml.Serialization;

namespace Quarerio.Energy.PLC.IO
{
    /// <summary>
    /// Хранит все данные о командах в файле.
    /// Имя файла: Год_МесяцВерсия.cms.
    /// </summary>
    public class CommandStore
    {
        /// <summary>
        /// Shared serialization buffer for both reading and writing; it is passed by ref to the
        /// DataUtils writers and to CheckBufferSize, so whichever array they leave here is the one
        /// the next call uses.
        /// </summary>
        private byte[] _buffer = new byte[100];
        /// <summary>
        /// Single stream reused for every file; each use opens it with CreateFile and closes it in
        /// a finally block, so calls must not overlap, which the locks in Read and Write ensure.
        /// </summary>
        BelrilixFileStream _stream = new BelrilixFileStream();

        private const string _extension = "cms";

        /// <summary>
        /// Byte-order flag passed to every DataUtils conversion; it is never assigned in this
        /// class, so files are written and read with its default value false, and reader and writer
        /// must agree on it.
        /// </summary>
        private bool _firstHigh;
        private string _dataRoot = String.Empty;
        private string _concentratorID = String.Empty;
        private string _version = String.Empty;

        #region Public Properties

        /// <summary>
        /// Каталог для данных
        /// </summary>
        public string DataRoot
        {
            get { return _dataRoot; }
            set { _dataRoot = value; }
        }

        /// <summary>
        /// Идентификатор концентратора
        /// </summary>
        public string ConcentratorID
        {
            get { return _concentratorID; }
            set { _concentratorID = value; }
        }

        /// <summary>
        /// Версия файла, которая будет записываться
        /// </summary>
        public string Version
        {
            get { return _version; }
            set { _version = value; }
        }

        #endregion 

        /// <summary>
        /// Конструктор
        /// </summary>
        public CommandStore(string dataRoot, string concentratorID)
        {
            _dataRoot = dataRoot;
            _concentratorID = concentratorID;
            // OptimizeBufferAlloc is reached through the DataUtils type, so constructing a store
            // changes this setting for every user of DataUtils, not just this instance.
            DataUtils.OptimizeBufferAlloc = true;
        }

        /// <summary>
        /// Записывет данные в файл
        /// </summary>
        /// <param name="meterID"></param>
        /// <param name="commandStore"></param>
        public void Write(string meterID, ConsumerMeterDirectCommandsStore commandStore)
        {
            lock (this)
            {
                // Сохранение данных место для восстановления данных 

                _saveCommandsStore.Clear();
                // Keeps a copy of the caller's commands: the caller's CommandsStore list is reused
                // below as the per-file batch and is restored from this copy in the finally block,
                // even when a write throws.
                _saveCommandsStore.AddRange(commandStore.CommandsStore);
                // Holds the file names already handled in this call, so each month file is written
                // in exactly one pass.
                _processFiles.Clear();
                try
                {
                    do
                    {
                        commandStore.CommandsStore.Clear();
                        string currenNewFile = string.Empty;
                        // Each pass takes the file of the first command whose file is not yet
                        // processed and collects every command mapped to that same file, keeping
                        // input order. Example: commands falling in months A, B, A give pass one
                        // the two A commands, pass two the B command, and pass three an empty
                        // batch, which ends the loop.
                        for (int i = 0; i < _saveCommandsStore.Count; i++)
                        {
                            string fileNew = Common.GetFileName(_saveCommandsStore[i].CmdDt, _extension, _version);
                            if (!_processFiles.Contains(fileNew))
                            {
                                if (currenNewFile == string.Empty)
                                {
                                    currenNewFile = fileNew;
                                }
                                if (currenNewFile == fileNew)
                                {
                                   commandStore.CommandsStore.Add(_saveCommandsStore[i]);
                                }
                            }
                        }
                        // An empty batch means every command's file has been written.
                        if (commandStore.CommandsStore.Count == 0)
                        {
                            break;
                        }
                        // Marking the file here makes the next pass skip all commands that map to
                        // it.
                        _processFiles.Add(currenNewFile);
                        // Prepends the commands already stored in that month file, minus those
                        // whose ServerId is in the batch, so the rewrite keeps old entries and the
                        // new copy of each command replaces the stored one.
                        InsertOldData(meterID, commandStore);
                        // Replaces the month file with the merged batch; the caller's MeterSerial
                        // is written into every file.
                        WriteData(meterID, commandStore);
                    } while (true); 
                }
                finally
                {
                    // Restores the caller's original list, undoing the batching and the merged old
                    // data.
                    commandStore.CommandsStore.Clear();
                    commandStore.CommandsStore.AddRange(_saveCommandsStore);
                }
            }
        }

        /// <summary>
        /// Чтение всех данных
        /// </summary>
        /// <param name="meterID"></param>
        /// <returns></returns>
        public ConsumerMeterDirectCommandsStore Read(string meterID)
        {
            // The MinValue to MaxValue span exceeds twelve months, so Common.GetFiles lists every
            // month file of the current version by pattern instead of probing month by month.
            return this.Read(meterID, DateTime.MinValue, DateTime.MaxValue);
        }

        /// <summary>
        /// Чтение данных по интервалу
        /// </summary>
        /// <param name="meterID"></param>
        /// <param name="dateStart"></param>
        /// <param name="dateEnd"></param>
        /// <returns></returns>
        public ConsumerMeterDirectCommandsStore Read(string meterID, DateTime dateStart, DateTime dateEnd)
        {
            // Passes null as the command-id list, so only the date range restricts the result.
            return this.Read(meterID, dateStart, dateEnd, null);
        }

        public ConsumerMeterDirectCommandsStore Read(string meterID, DateTime dateStart, DateTime dateEnd, int[] commandId)
        {
            // Public reads always filter by exact command date; only InsertOldData uses the form
            // that skips it.
            return Read(meterID, dateStart, dateEnd, commandId, true);
        }

        /// <summary>
        /// Чтение данных по интервалу и дополнительно по идентификаторам команд
        /// </summary>
        /// <param name="meterID"></param>
        /// <param name="dateStart"></param>
        /// <param name="dateEnd"></param>
        /// <returns></returns>
        private ConsumerMeterDirectCommandsStore Read(string meterID, DateTime dateStart, DateTime dateEnd, int[] commandId, bool filterDate)
        {
            // Locked because the shared buffer and stream are used; Write re-enters this lock
            // through InsertOldData, which works because Monitor locks are re-entrant on the same
            // thread.
            lock (this)
            {
                string meterPath = Common.GetMeterPath(_dataRoot, _concentratorID, meterID);
                string[] files = Common.GetFiles(meterPath, _extension, _version, dateStart, dateEnd);
                // Returns null, not an empty store, when the meter folder or every matching file
                // is missing; InsertOldData checks for this.
                if (files == null || files.Length == 0)
                {
                    return null;
                }
                ConsumerMeterDirectCommandsStore result = new ConsumerMeterDirectCommandsStore();
                // Year_month prefixes such as 0987_03, matching the start of the file names so
                // FileNameInRange can compare them as strings.
                string dateCompareStart = String.Format("{0:D4}_{1:D2}", dateStart.Year, dateStart.Month); ;
                string dateCompareEnd = String.Format("{0:D4}_{1:D2}", dateEnd.Year, dateEnd.Month);
                string fileName = String.Empty;
                int offset = 0;
                for (int i = 0; i < files.Length; i++)
                {
                    fileName = files[i];
                    // Drops files outside the months of the range, such as an extra month GetFiles
                    // probes when the end day is later in its month than the start day.
                    if (!Common.FileNameInRange(fileName, dateCompareStart, dateCompareEnd))
                    {
                        continue;
                    }
                    int length = 0;
                    // The whole file is read into the shared buffer in one call; the finally block
                    // closes the stream even if the read throws.
                    this._stream.CreateFile(fileName, FileModeEx.OpenAlways, FileAccessEx.Read, FileShareEx.Read);
                    try
                    {
                        length = (int)this._stream.Length;
                        DataUtils.CheckBufferSize(ref this._buffer, length);
                        this._stream.Read(this._buffer, 0, length);
                    }
                    finally
                    {
                        this._stream.Close();
                    }
                    // A file of two bytes or fewer holds at most the checksum, so there is nothing
                    // to parse.
                    if (length <= 2)
                    {
                        continue;
                    }
                    UInt16 sizeCalc = 0;
                    UInt16 sizeLoad = 0;
                    // The last two bytes hold the CRC16 that WriteData appended over everything
                    // before them; a file whose stored and computed values differ is skipped
                    // rather than failing the whole read.
                    offset = length - 2;
                    if (!DataUtils.DataToUInt16(this._buffer, ref offset, this._firstHigh, out sizeLoad))
                    {
                        continue;
                    }
                    sizeCalc = DataUtils.CRC16(this._buffer, length - 2);
                    if (sizeLoad != sizeCalc)
                    {
                        continue;
                    }
                    length -= 2;
                    offset = 0;
                    // The first file that parses becomes the result object itself and so supplies
                    // the MeterSerial; later files only add their commands.
                    if (result.CommandsStore.Count == 0)
                    {
                        if (!DataToCommandsStore(this._buffer, ref offset, this._firstHigh, out result))
                        {
                            continue;
                        }
                    }
                    else
                    {
                        ConsumerMeterDirectCommandsStore commandStore = new ConsumerMeterDirectCommandsStore();
                        if (DataToCommandsStore(this._buffer, ref offset, this._firstHigh, out commandStore))
                        {
                            result.CommandsStore.AddRange(commandStore.CommandsStore);
                        }
                    }
                }
				// Удаление дубликатов
                if (result != null && result.CommandsStore != null)
                {
                    // Scanning from the end and removing an entry when a later one has the same
                    // ServerId keeps the last occurrence, so with files in month order the latest
                    // copy survives. Example: ServerIds 5, 7, 5 become 7, 5.
                    for (int i = result.CommandsStore.Count - 1; i >= 0; i--)
                    {
                        bool exists = false;
                        for (int j = i + 1; j < result.CommandsStore.Count; j++)
                        {
                            if (result.CommandsStore[i].ServerId == result.CommandsStore[j].ServerId)
                            {
                                exists = true;
                                break;
                            }
                        }
                        if (exists)
                        {
                            result.CommandsStore.RemoveAt(i);
                        }
                    }
                }
                // Фильтр по команде
                if (DataUtils.Length<int>(commandId) > 0 && result != null && result.CommandsStore != null)
                {
                    // Keeps only commands whose ServerId appears in commandId; a list with no
                    // entries leaves the result unchanged.
                    for (int i = result.CommandsStore.Count - 1; i >= 0; i--)
                    {
                        bool exists = false;
                        for (int j = 0; j < commandId.Length; j++)
                        {
                            if (result.CommandsStore[i].ServerId == commandId[j])
                            {
                                exists = true;
                                break;
                            }
                        }
                        if (!exists)
                        {
                            result.CommandsStore.RemoveAt(i);
                        }
                    }

                }
                // Exact timestamp filter on CmdDt with inclusive bounds, since file selection
                // above only narrows to whole months.
                if (filterDate && result != null && result.CommandsStore != null)
                {
                    for (int i = result.CommandsStore.Count - 1; i >= 0; i--)
                    {
                        if (result.CommandsStore[i].CmdDt < dateStart || result.CommandsStore[i].CmdDt > dateEnd)
                        {
                            result.CommandsStore.RemoveAt(i);
                        }
                    }

                }
                return result;
            }
        }

        /// <summary>
        /// Scratch lists for Write, kept as fields and cleared at the start of each call; they are
        /// only touched under the lock.
        /// </summary>
        private List<ConsumerMeterDirectCommand> _saveCommandsStore = new List<ConsumerMeterDirectCommand>();
        private List<string> _processFiles = new List<string>();


        /// <summary>
        /// Проверка существования старых данных
        /// и добавление их, если нужно
        /// </summary>
        /// <param name="meterID"></param>
        /// <param name="commandsStore"></param>
        private void InsertOldData(string meterID, ConsumerMeterDirectCommandsStore commandsStore)
        {
            // An empty batch has nothing to merge.
            if (commandsStore == null || commandsStore.CommandsStore.Count == 0)
            {
                return;
            }
            // Получение всех данных.
            ConsumerMeterDirectCommandsStore allStore = Read(meterID, commandsStore.CommandsStore[0].CmdDt, commandsStore.CommandsStore[0].CmdDt, null, false);
            // The read covers only the batch's month and skips the date filter: with start and end
            // both equal to the first command's CmdDt, filtering would keep only entries stamped
            // at exactly that moment. Null means no stored file exists yet.
            if (allStore == null)
            {
                return;
            }
            // Удаляем дубликаты
            for (int i = allStore.CommandsStore.Count - 1; i >= 0; i--)
            {
                // Stored entries whose ServerId is also in the batch are dropped so the batch's
                // copy replaces them.
                bool exists = false;
                for (int j = 0; j < commandsStore.CommandsStore.Count; j++)
                {
                    if (allStore.CommandsStore[i].ServerId == commandsStore.CommandsStore[j].ServerId)
                    {
                        exists = true;
                        break;
                    }
                }
                if (exists)
                {
                    allStore.CommandsStore.RemoveAt(i);
                }
            }
            // Old entries go first and the batch after them, so the rewritten file lists stored
            // commands ahead of new ones.
            commandsStore.CommandsStore.InsertRange(0, allStore.CommandsStore);
        }

        /// <summary>
        /// Запись основных данных
        /// </summary>
        /// <param name="meterID"></param>
        /// <param name="commandsStore"></param>
        private void WriteData(string meterID, ConsumerMeterDirectCommandsStore commandsStore)
        {
            if (commandsStore == null || commandsStore.CommandsStore == null || commandsStore.CommandsStore.Count == 0)
            {
                return;
            }
            string meterPath = Common.GetMeterPath(_dataRoot, _concentratorID, meterID);
            // Creates the meter folder on the first write for that meter.
            if (!Directory.Exists(meterPath))
            {
                Directory.CreateDirectory(meterPath);
            }
            // The file is named from the month of the first command, which after InsertOldData may
            // be an entry taken from that same month file.
            string storePathCom = Path.Combine(meterPath, Common.GetFileName(commandsStore.CommandsStore[0].CmdDt, _extension, _version));
            // The old file is deleted and rebuilt from scratch, because the batch already contains
            // its surviving entries.
            if (File.Exists(storePathCom))
            {
                File.Delete(storePathCom);
            }
            int offset = 0;
            CommandsStoreToData(commandsStore, ref this._buffer, ref offset, this._firstHigh);
            // The CRC16 covers bytes 0 to offset and is appended in the same byte order, giving
            // the layout Read checks: store body, then two checksum bytes.
            UInt16 size = DataUtils.CRC16(this._buffer, 0, offset);
            DataUtils.UInt16ToData(size, ref this._buffer, ref offset, this._firstHigh);
            this._stream.CreateFile(storePathCom, FileModeEx.OpenAlways, FileAccessEx.Write, FileShareEx.Read);
            try
            {
                this._stream.Write(this._buffer, 0, offset);
            }
            finally
            {
                this._stream.Close();
            }
        }

        #region Функции конвертации данных
        
        /// <summary>
        /// Writes MeterSerial as Int32, the command count as Int32, then each command as
        /// CommandToData lays it out; a null store writes nothing and leaves offset unchanged, and
        /// a null list is written as count 0.
        /// </summary>
        public static void CommandsStoreToData(ConsumerMeterDirectCommandsStore commandsStore, ref byte[] data, ref int offset, bool firstHigh)
        {
            if (commandsStore == null)
            {
                return;
            }
            DataUtils.Int32ToData(commandsStore.MeterSerial, ref data, ref offset, firstHigh);
            int count = 0;
            if (commandsStore.CommandsStore != null)
            {
                count = commandsStore.CommandsStore.Count;
            }
            DataUtils.Int32ToData(count, ref data, ref offset, firstHigh);
            for (int i = 0; i < count; i++)
            {
                CommandToData(commandsStore.CommandsStore[i], ref data, ref offset, firstHigh);
            }
        }

        /// <summary>
        /// Reverses CommandsStoreToData; returns false at the first field that cannot be read,
        /// leaving commandsStore with the commands parsed so far.
        /// </summary>
        public static bool DataToCommandsStore(byte[] data, ref int offset, bool firstHigh, out ConsumerMeterDirectCommandsStore commandsStore)
        {
            commandsStore = new ConsumerMeterDirectCommandsStore();
            if (!DataUtils.DataToInt32(data, ref offset, firstHigh, out commandsStore.MeterSerial))
            {
                return false;
            }
            int count = 0;
            if (!DataUtils.DataToInt32(data, ref offset, firstHigh, out count))
            {
                return false;
            }
            for (int i = 0; i < count; i++)
            {
                ConsumerMeterDirectCommand command = null;
                if (!DataToCommand(data, ref offset, firstHigh, out command))
                {
                    return false;
                }
                commandsStore.CommandsStore.Add(command);
            }
            return true;
        }

        /// <summary>
        /// Each record starts with a UInt16 body length: zero is written first as a placeholder and
        /// later overwritten at offsetStart. The body holds the common fields, outData and inData
        /// each as an Int32 length plus bytes, and priority as Int32. A null command keeps length 0
        /// and has no body.
        /// </summary>
        private static void CommandToData(ConsumerMeterDirectCommand value, ref byte[] data, ref int offset, bool firstHigh)
        {
            int offsetStart = offset;
            DataUtils.UInt16ToData(0, ref data, ref offset, firstHigh);
            if (value == null)
            {
                return;
            }
            Common.CommandToData(value, ref data, ref offset, firstHigh);
            int length = DataUtils.Length(value.outData);
            DataUtils.Int32ToData(length, ref data, ref offset, firstHigh);
            DataUtils.ArrayToData(value.outData, 0, ref data, ref offset, length);
            length = DataUtils.Length(value.inData);
            DataUtils.Int32ToData(length, ref data, ref offset, firstHigh);
            DataUtils.ArrayToData(value.inData, 0, ref data, ref offset, length);
            DataUtils.Int32ToData((int)value.priority, ref data, ref offset, firstHigh);
            // The length excludes its own two bytes; the cast keeps only the low 16 bits, so a
            // body must stay under 65536 bytes for the stored length to match.
            UInt16 lengthCmd = (UInt16)(offset - offsetStart - 2);
            DataUtils.UInt16ToData(lengthCmd, ref data, ref offsetStart, firstHigh);
        }

        private static bool DataToCommand(byte[] data, ref int offset, bool firstHigh, out ConsumerMeterDirectCommand value)
        {
            value = null;
            int offsetStart = offset;
            UInt16 lengthCmd = 0;
            if (!DataUtils.DataToUInt16(data, ref offset, firstHigh, out lengthCmd))
            {
                return false;
            }
            // A zero length marks a null command: it is returned as success with value null and
            // added to the list as null.
            if (lengthCmd == 0)
            {
                return true;
            }
            value = new ConsumerMeterDirectCommand();
            // Passed as the base type so Common.DataToCommand fills the common fields of this same
            // instance.
            ConsumerMeterCommand pvalue = value;
            if (!Common.DataToCommand(data, ref offset, firstHigh, ref pvalue))
            {
                return false;
            }
            int length = 0;
            if (!DataUtils.DataToInt32(data, ref offset, firstHigh, out length))
            {
                return false;
            }
            if (!DataUtils.DataToArray(data, ref offset, ref value.outData, 0, length))
            {
                return false;
            }
            if (!DataUtils.DataToInt32(data, ref offset, firstHigh, out length))
            {
                return false;
            }
            if (!DataUtils.DataToArray(data, ref offset, ref value.inData, 0, length))
            {
                return false;
            }
            int priority = 0;
            if (!DataUtils.DataToInt32(data, ref offset, firstHigh, out priority))
            {
                return false;
            }
            value.priority = (ECommandPriority)priority;
            // Moves to the end given by the stored length instead of the parsed position, so any
            // bytes in the record beyond the known fields are skipped.
            offset = offsetStart + 2 + lengthCmd;
            return true;
        }

        /// <summary>
        /// Удаление данных по потребителю.
        /// </summary>
        /// <param name="meterID"></param>
        public void Delete(string meterID)
        {
            // Removes every cms file in the meter folder whatever its version, leaving other files
            // and the folder itself.
            string meterPath = Common.GetMeterPath(_dataRoot, _concentratorID, meterID);
            if (!Directory.Exists(meterPath))
            {
                return;
            }
            string[] files = Directory.GetFiles(meterPath);
            foreach (string file in files)
            {
                // Path.GetExtension includes the dot, hence the comparison with .cms.
                if (Path.GetExtension(file) != ("." + _extension))
                {
                    continue;
                }
                if (File.Exists(file))
                {
                    File.Delete(file);
                }
            }
        }
        #endregion
    }
}
