/*
 * Stores each meter's tariff command list as binary files in a directory built by
 * Common.GetMeterPath, with one file for each name that Common.GetFileName derives from a
 * command's date, the extension and Version. Write splits the caller's commands by target file
 * name. It merges each group with the commands already in that file, then rewrites the file with a
 * CRC16 at the end. Read loads the files in a month range, skips any that fail the CRC or cannot
 * be decoded, joins their commands, then filters them by server id and exact date. Read and Write
 * lock the instance because they share one buffer and one stream.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Quarerio.Common.Shared;
using Quarerio.Energy.PLC.ConsumerData;
using Quarerio.Public;

namespace Quarerio.Energy.PLC.IO
{
  /// <summary>
  /// Работа с файлом хранения потребителей и данных устройств сервера
  /// </summary>
  public class TariffStore
  {
    private const string _extension = "trs";
    /// <summary>
    /// Byte order passed to every DataUtils call, including the CRC field; a file has to be read
    /// with the same value it was written with.
    /// </summary>
    private bool _firstHigh = false;
    private string _dataRoot = string.Empty;
    private string _concentratorID = string.Empty;
    private string _version = string.Empty;
    /// <summary>
    /// Scratch buffer shared by Read, which grows it with CheckBufferSize, and WriteData, which
    /// encodes into it by ref; the lock in Read and Write protects it.
    /// </summary>
    private byte[] _buffer = new byte[100];
    /// <summary>
    /// Single stream reused for every file; each use opens it and closes it in a finally block.
    /// </summary>
    private BelrilixFileStream _stream = new BelrilixFileStream();

    /// <summary>
    /// Snapshot of the caller's commands taken during Write, because the caller's own list is
    /// reused as the batch for each file and restored from here.
    /// </summary>
    private List<ConsumerMeterTariffCommand> _saveCommandsStore = new List<ConsumerMeterTariffCommand>();
    /// <summary>
    /// File names already written during the current Write, so each target file is handled exactly
    /// once.
    /// </summary>
    private List<string> _processFiles = new List<string>();

    /// <summary>
    /// Конструктор
    /// </summary>
    /// <param name="dataRoot">Дир. обменных файлов</param>
    /// <param name="concentratorID">Идентификатор концентратора</param>
    public TariffStore(string dataRoot, string concentratorID)
    {
      _dataRoot = dataRoot;
      _concentratorID = concentratorID;
      //* оптимизация работы
      DataUtils.OptimizeBufferAlloc = true;
    }

    public string DataRoot
    {
      get 
      {
        return _dataRoot;
      }
      set
      {
        _dataRoot = value;
      }
    }

    public string ConcentratorID
    {
      get 
      {
        return _concentratorID;
      }
      set
      {
        _concentratorID = value;
      }
    }

    /// <summary>
    /// Version goes into file names when writing and into the file search when reading, so files
    /// written under one value are not found under another.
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
    /// Each loop pass collects the commands whose file name is the first one not yet processed,
    /// then writes that file. With names A, B, A the first pass writes A with two commands, the
    /// second writes B, and the third finds nothing and stops. The lock can be re-entered, so the
    /// nested Read call inside InsertOldData does not block.
    /// </summary>
    public void Write(string meterID, ConsumerMeterTariffStore meterStore)
    {
      lock (this)
      {
        //* сохраним все обрабатываемые данные
        _saveCommandsStore.Clear();
        // The snapshot is taken before the list is cleared below; otherwise the commands would be
        // lost.
        _saveCommandsStore.AddRange(meterStore.CommandsStore);

        _processFiles.Clear();

        try
        {
          while (true)
          {
            //* очистим в списки
            meterStore.CommandsStore.Clear();

            string fileName = string.Empty;
            for (int i = 0; i < _saveCommandsStore.Count; i++)
            {
              // File names are recomputed for every command on every pass, so the cost grows with
              // commands times files.
              string currentFileName = Common.GetFileName(_saveCommandsStore[i].CmdDt, _extension, _version);
              if (_processFiles.Contains(currentFileName)) continue;

              // The first unprocessed name becomes this pass's target, and commands for other
              // names wait for later passes.
              if (fileName == string.Empty)
              {
                fileName = currentFileName;
              }

              if (fileName == currentFileName)
              {
                meterStore.CommandsStore.Add(_saveCommandsStore[i]);

              }
            }

            // No commands left for any unprocessed name, so every file has been written.
            if (meterStore.CommandsStore.Count == 0)
            {
              break;
            }

            //* добавим файл в список обработанных
            _processFiles.Add(fileName);

            //* вствим в начало старые данные
            this.InsertOldData(meterID, meterStore);

            //* запишем данные
            WriteData(meterID, meterStore);

          } // while
        }
        finally
        {
          // Restored in finally, so the caller gets back its original list in its original order
          // even if a write throws.
          meterStore.CommandsStore.Clear();
          meterStore.CommandsStore.AddRange(_saveCommandsStore);
        }
      }
    }

    public ConsumerMeterTariffStore Read(string meterID)
    {
      // Whole date range with no id filter; like every Read overload, it returns null when no
      // files match.
      return Read(meterID, DateTime.MinValue, DateTime.MaxValue);
    }

    public ConsumerMeterTariffStore Read(string meterID, DateTime dateStart, DateTime dateEnd)
    {
      return Read(meterID, dateStart, dateEnd, null);
    }

    /// <summary>
    /// Passes filterData true, so the result is also trimmed to the exact dateStart..dateEnd
    /// instants, not only to whole files.
    /// </summary>
    public ConsumerMeterTariffStore Read(string meterID, DateTime dateStart, DateTime dateEnd, int[] commandId)
    {
      return Read(meterID, dateStart, dateEnd, commandId, true);
    }

    /// <summary>
    /// Layout is Int32 meter serial, Int32 command count, then one length-prefixed record per
    /// command. A null store writes nothing, and a null command list writes a count of 0.
    /// </summary>
    public static void TariffStoreToData(ConsumerMeterTariffStore value, ref byte[] data, ref int offset, bool firstHigh)
    {
      if (value == null) return;

      //* записываем идентификатор потребителя
      DataUtils.Int32ToData(value.MeterSerial, ref data, ref offset, firstHigh);

      int count = 0;

      if (value.CommandsStore != null)
      {
        count = value.CommandsStore.Count;
      }

      //* количество команд
      DataUtils.Int32ToData(count, ref data, ref offset, firstHigh);

      for (int i = 0; i < count; i++)
      {
        TariffCommandToData(value.CommandsStore[i], ref data, ref offset, firstHigh);
      }
    }

    /// <summary>
    /// Reverse of TariffStoreToData. It returns false as soon as any field or record fails to
    /// decode, and value then holds only the records read before the failure. A count of zero or
    /// less reads no records.
    /// </summary>
    public static bool DataToTariffStore(byte[] data, ref int offset, bool firstHigh, out ConsumerMeterTariffStore value)
    {
      value = new ConsumerMeterTariffStore();

      if (!DataUtils.DataToInt32(data, ref offset, firstHigh, out value.MeterSerial)) return false;

      int count = 0;

      if (!DataUtils.DataToInt32(data, ref offset, firstHigh, out count)) return false;

      for (int i = 0; i < count; i++)
      {
        ConsumerMeterTariffCommand command = null;

        if (!DataToTariffCommand(data, ref offset, firstHigh, out command)) return false;

        value.CommandsStore.Add(command);
      }

      return true;
    }

    /// <summary>
    /// Удалить данные определенного потребителя
    /// </summary>
    public void Delete(string meterID)
    {
      // Removes every file with the .trs extension in the meter directory, whatever its version or
      // date.
      string meterPath = Common.GetMeterPath(_dataRoot, _concentratorID, meterID);
      if (!Directory.Exists(meterPath)) return;

      foreach (string file in Directory.GetFiles(meterPath))
      {
        if (Path.GetExtension(file) != ".trs") continue;

        if (File.Exists(file))
        {
          File.Delete(file);
        }
      }
    }

    /// <summary>
    /// Shared implementation of Read, also used by InsertOldData with filterData false so that a
    /// file's whole contents come back.
    /// </summary>
    private ConsumerMeterTariffStore Read(string meterID, DateTime dateStart, DateTime dateEnd, int[] commandId, bool filterData)
    {
      lock (this)
      {
        string meterPath = Common.GetMeterPath(_dataRoot, _concentratorID, meterID);

        string[] files = Common.GetFiles(meterPath, _extension, _version, dateStart, dateEnd);
        // The result is null, not an empty store, when no file matches; InsertOldData relies on
        // this.
        if ((files == null) || (files.Length == 0)) return null;

        ConsumerMeterTariffStore value = new ConsumerMeterTariffStore();

        // The year and month are zero-padded to four and two digits and joined by an underscore,
        // so month 3 ends in "_03". The range check is by month, and exact times are applied later
        // by filterData.
        string dateStartCompare = string.Format("{0:D4}_{1:D2}", dateStart.Year, dateStart.Month);
        string dateEndCompare = string.Format("{0:D4}_{1:D2}", dateEnd.Year, dateEnd.Month);

        string file = string.Empty;

        for (int i = 0; i < files.Length; i++)
        {
          file = files[i];

          if (!Common.FileNameInRange(file, dateStartCompare, dateEndCompare)) continue;

          //* считываем данные файла
          int length = 0;

          _stream.CreateFile(file, FileModeEx.OpenAlways, FileAccessEx.Read, FileShareEx.Read);

          try
          {
            // The whole file is read into _buffer, sized to the file length.
            length = (int)(_stream.Length);

            //* выделим достаточно памяти под буфер
            DataUtils.CheckBufferSize(ref _buffer, length);

            _stream.Read(_buffer, 0, length);
          }
          finally
          {
            _stream.Close();
          }

          //* проверим целостность данных
          if (length > 2)
          {
            ushort recCrc = 0;

            // Files of two bytes or less are skipped, because they cannot hold a CRC and data.
            int crcOffset = length - 2; // контрольная сумма указана в последних двух байтах

            if (DataUtils.DataToUInt16(_buffer, ref crcOffset, _firstHigh, out recCrc))
            {
              // The CRC is computed over every byte except the last two and compared with the
              // UInt16 stored in those two bytes; a file that does not match is silently skipped.
              if (recCrc == DataUtils.CRC16(_buffer, length - 2)) // crc считается без 2 последних байт
              {
                length = length - 2; // скорректируем длину данных, т.к. crc запишется в последних двух байтах

                int dataOffset = 0;

                // While nothing has been collected yet, the decoded store replaces value, so it
                // supplies the MeterSerial. After that, only the commands of later files are
                // appended, and a later file that fails to decode adds nothing.
                if (value.CommandsStore.Count == 0)
                {
                  if (!DataToTariffStore(_buffer, ref dataOffset, _firstHigh, out value))
                  {
                    continue;
                  }
                }
                else
                {
                  ConsumerMeterTariffStore valueTemp = new ConsumerMeterTariffStore();

                  if (DataToTariffStore(_buffer, ref dataOffset, _firstHigh, out valueTemp))
                  {
                    value.CommandsStore.AddRange(valueTemp.CommandsStore);
                  }
                }
              }
            }
          }
        }

        //* отбор команд по идентификатору
        if (DataUtils.Length(commandId) > 0)
        {
          // Iterates backwards so that RemoveAt does not shift entries still to be checked; only
          // commands whose ServerId appears in commandId are kept.
          for (int i = value.CommandsStore.Count - 1; i >= 0; i--)
          {
            bool restored = false;

            for (int idIndex = 0; idIndex < commandId.Length; idIndex++)
            {
              if (value.CommandsStore[i].ServerId == commandId[idIndex])
              {
                restored = true;
                break;
              }
            }

            if (!restored)
            {
              value.CommandsStore.RemoveAt(i);
            }
          }
        }

        //* дополнительная фильтрация данных в зависимости от диаппазона
        if (filterData)
        {
          if ((value != null) && (value.CommandsStore != null))
          {
            // Both bounds are inclusive, so a command exactly at dateStart or dateEnd is kept.
            for (int i = value.CommandsStore.Count - 1; i >= 0; i--)
            {
              if ((value.CommandsStore[i].CmdDt < dateStart) || (value.CommandsStore[i].CmdDt > dateEnd))
              {
                value.CommandsStore.RemoveAt(i);
              }
            }
          }
        }

        return value;
      }
    }

    /// <summary>
    /// Loads the file the batch will be written to, looked up by the first command's date. Old
    /// commands whose ServerId is also in the new batch are dropped, and the rest are placed in
    /// front. With old ids 1,2,3 and new ids 2,4, the result is 1,3,2,4, so new data replaces old
    /// for the same id.
    /// </summary>
    private void InsertOldData(string meterID, ConsumerMeterTariffStore meterStore)
    {
      if ((meterStore == null) ||
          (meterStore.CommandsStore.Count == 0)) return;

      // filterData is false, so every command in the file is returned, not only those at that
      // exact instant.
      ConsumerMeterTariffStore oldMeterStore = this.Read(meterID, meterStore.CommandsStore[0].CmdDt, meterStore.CommandsStore[0].CmdDt, null, false);

      if (oldMeterStore == null) return;

      //* удалим старые данные, которые есть в новой информации
      for (int i = oldMeterStore.CommandsStore.Count - 1; i >= 0; i--)
      {
        bool key = false;
        for (int n = 0; n < meterStore.CommandsStore.Count; n++)
        {
          if (oldMeterStore.CommandsStore[i].ServerId == meterStore.CommandsStore[n].ServerId)
          {
            key = true;
            break;
          }
        }
        if (key)
        {
          oldMeterStore.CommandsStore.RemoveAt(i);
        }
      }

      //* вставим старые данные в начало списка
      meterStore.CommandsStore.InsertRange(0, oldMeterStore.CommandsStore);
    }

    /// <summary>
    /// The file name comes from the first command in the list. The existing file is deleted, then
    /// the encoded store followed by its CRC16 is written in one call.
    /// </summary>
    private void WriteData(string meterID, ConsumerMeterTariffStore meterStore)
    {
      if ((meterStore == null) || (meterStore.CommandsStore == null) || (meterStore.CommandsStore.Count == 0))
      {
        return;
      }

      string meterPath = Common.GetMeterPath(_dataRoot, _concentratorID, meterID);

      if (!Directory.Exists(meterPath))
      {
        Directory.CreateDirectory(meterPath);
      }

      string file = Path.Combine(meterPath, Common.GetFileName(meterStore.CommandsStore[0].CmdDt, _extension, _version));

      // Deleting first means the file holds only the bytes written below.
      if (File.Exists(file))
      {
        File.Delete(file);
      }

      int offset = 0;

      TariffStoreToData(meterStore, ref _buffer, ref offset, _firstHigh);

      //* запишем циклическую контрольную сумму
      ushort crc = Quarerio.Common.Shared.DataUtils.CRC16(_buffer, 0L, offset);
      Quarerio.Common.Shared.DataUtils.UInt16ToData(crc, ref _buffer, ref offset, _firstHigh);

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
    /// Writes a UInt16 length placeholder, the Int32 CmdType, the common fields through
    /// Common.CommandToData, then fields specific to the subtype, and finally patches the length.
    /// For a tariffs-count command with N common bytes, the length is 4 + N + 4.
    /// </summary>
    public static void TariffCommandToData(ConsumerMeterTariffCommand value, ref byte[] data, ref int offset, bool firstHigh) 
    {
      if (value == null) return;

      //* запомним смещение для записи длины записи
      int recordOffset = offset;

      //* длина записи (без самого поля длины)
      DataUtils.UInt16ToData(0, ref data, ref offset, firstHigh);

      //tariff type
      DataUtils.Int32ToData((int)value.CmdType, ref data, ref offset, firstHigh);

      Common.CommandToData(value, ref data, ref offset, firstHigh);

      // The interval command writes a UInt16 count, then for each interval the start time, end
      // time and Int32 tariff number, followed by the Int32 days and months masks.
      if (value is ConsumerMeterTariffCommandSetIntervals)
      {
        var command = value as ConsumerMeterTariffCommandSetIntervals;

        ushort count = 0;
        if (command.TariffIntervalsList != null)
        {
          // The count is cast to ushort, so the header holds the list size modulo 65536.
          count = (ushort)command.TariffIntervalsList.Count;
        }

        DataUtils.UInt16ToData(count, ref data, ref offset, firstHigh);
        for (int i = 0; i < count; i++)
        {
          DataUtils.TimeSpanToData(command.TariffIntervalsList[i].StartTime, ref data, ref offset, firstHigh);
          DataUtils.TimeSpanToData(command.TariffIntervalsList[i].EndTime, ref data, ref offset, firstHigh);
          DataUtils.Int32ToData((int)command.TariffIntervalsList[i].TariffNum, ref data, ref offset, firstHigh);
        }

        DataUtils.Int32ToData((int)command.TariffsDays, ref data, ref offset, firstHigh);
        DataUtils.Int32ToData((int)command.TariffsMonths, ref data, ref offset, firstHigh);
      }
      else if (value is ConsumerMeterTariffCommandSetTariffsCount)
      {
        var command = value as ConsumerMeterTariffCommandSetTariffsCount;
        DataUtils.Int32ToData(command.TariffsCount, ref data, ref offset, firstHigh);
      }
      else if (value is ConsumerMeterTariffCommandSetHoliDays)
      {
        var command = value as ConsumerMeterTariffCommandSetHoliDays;

        // Each holiday takes four bytes: day byte, month byte, then UInt16 year.
        DataUtils.UInt16ToData((ushort)command.HoliDaysList.Count, ref data, ref offset, firstHigh);
        foreach (var item in command.HoliDaysList)
        {
          DataUtils.ByteToData(item.Day, ref data, ref offset);
          DataUtils.ByteToData(item.Month, ref data, ref offset);
          DataUtils.UInt16ToData(item.Year, ref data, ref offset, firstHigh);
        }
      }
      else if (value is ConsumerMeterTariffCommandSetHoliDaysOfMonth)
      {
        var command = value as ConsumerMeterTariffCommandSetHoliDaysOfMonth;

        // A month byte, a UInt16 day count, then one byte for each day.
        DataUtils.ByteToData((byte)command.Month, ref data, ref offset);

        DataUtils.UInt16ToData((ushort)command.HoliDaysList.Count, ref data, ref offset, firstHigh);
        foreach (var item in command.HoliDaysList)
        {
          DataUtils.ByteToData((byte)item, ref data, ref offset);
        }
      }

      //* запишем реальную длину без учета поля длины
      ushort length = (ushort)(offset - recordOffset - 2);
      // The length is written through the saved recordOffset copy, so offset stays at the end of
      // the record for the next one.
      DataUtils.UInt16ToData(length, ref data, ref recordOffset, firstHigh);
    }

    /// <summary>
    /// The type code selects the subclass, and codes other than 1..4 leave a plain
    /// ConsumerMeterTariffCommand that reads only the common fields. At the end, offset is set to
    /// recordOffset + 2 + recordLength, so the next record starts where the stored length says,
    /// even if this record has bytes that were not read.
    /// </summary>
    public static bool DataToTariffCommand(byte[] data, ref int offset, bool firstHigh, out ConsumerMeterTariffCommand value)
    {
      value = new ConsumerMeterTariffCommand();

      int recordOffset = offset;

      //* длина записи без учета самого поля
      ushort recordLength = 0;
      if (!DataUtils.DataToUInt16(data, ref offset, firstHigh, out recordLength)) return false;

      //тариф
      int intTariffCommand = 0;
      if (!DataUtils.DataToInt32(data, ref offset, firstHigh, out intTariffCommand)) return false;

      switch (intTariffCommand)
      {
        case 1:
          {
            value = new ConsumerMeterTariffCommandSetIntervals();
            break;
          }
        case 2:
          {
            value = new ConsumerMeterTariffCommandSetTariffsCount();
            break;
          }
        case 3:
          {
            value = new ConsumerMeterTariffCommandSetHoliDays();
            break;
          }
        case 4:
          {
            value = new ConsumerMeterTariffCommandSetHoliDaysOfMonth();
            break;
          }
      }

      // A local of the base type is needed because a ref argument must be a variable of exactly
      // ConsumerMeterCommand.
      ConsumerMeterCommand temp = value;
      if (!Common.DataToCommand(data, ref offset, firstHigh, ref temp)) return false;

      if (value is ConsumerMeterTariffCommandSetIntervals)
      {
        var command = value as ConsumerMeterTariffCommandSetIntervals;

        ushort count = 0;
        if (!DataUtils.DataToUInt16(data, ref offset, firstHigh, out count)) return false;
        for (int i = 0; i < count; i++)
        {
          TariffInterval item = new TariffInterval();
          if (!DataUtils.DataToTimeSpan(data, ref offset, firstHigh, out item.StartTime)) return false;
          if (!DataUtils.DataToTimeSpan(data, ref offset, firstHigh, out item.EndTime)) return false;
          // intTariffCommand is reused as scratch space for the tariff number and, below, for the
          // days and months masks.
          if (!DataUtils.DataToInt32(data, ref offset, firstHigh, out intTariffCommand)) return false;
          item.TariffNum = (ETariffNum)intTariffCommand;
          command.TariffIntervalsList.Add(item);
        }

        if (!DataUtils.DataToInt32(data, ref offset, firstHigh, out intTariffCommand)) return false;
        command.TariffsDays = (ETariffDaysOfWeek)intTariffCommand;

        if (!DataUtils.DataToInt32(data, ref offset, firstHigh, out intTariffCommand)) return false;
        command.TariffsMonths = (ETariffMonths)intTariffCommand;
      }
      else if (value is ConsumerMeterTariffCommandSetTariffsCount)
      {
        var command = value as ConsumerMeterTariffCommandSetTariffsCount;

        if (!DataUtils.DataToInt32(data, ref offset, firstHigh, out command.TariffsCount)) return false;
      }
      else if (value is ConsumerMeterTariffCommandSetHoliDays)
      {
        var command = value as ConsumerMeterTariffCommandSetHoliDays;

        ushort count = 0;
        if (!DataUtils.DataToUInt16(data, ref offset, firstHigh, out count)) return false;
        // Reads count entries of four bytes (day, month, UInt16 year), and any short read returns
        // false.
        while (count > 0)
        {
          byte day = 0;
          if (!DataUtils.DataToByte(data, ref offset, out day)) return false;

          byte month = 0;
          if (!DataUtils.DataToByte(data, ref offset, out month)) return false;

          ushort year = 0;
          if (!DataUtils.DataToUInt16(data, ref offset, firstHigh, out year)) return false;

          command.HoliDaysList.Add(new TariffSpecialDay { Day = day, Month = month, Year = year });

          count--;
        }
      }
      else if (value is ConsumerMeterTariffCommandSetHoliDaysOfMonth)
      {
        var command = value as ConsumerMeterTariffCommandSetHoliDaysOfMonth;

        byte month = 0;
        if (!DataUtils.DataToByte(data, ref offset, out month)) return false;
        command.Month = month;

        ushort count = 0;
        if (!DataUtils.DataToUInt16(data, ref offset, firstHigh, out count)) return false;
        // Reads one day byte for each count, after the month byte read above.
        while (count > 0)
        {
          byte day = 0;
          if (!DataUtils.DataToByte(data, ref offset, out day)) return false;

          command.HoliDaysList.Add(day);

          count--;
        }
      }

      //* скорректируем смещение согласно размеру прочитанной записи
      offset = recordOffset + 2 + recordLength;

      return true;
    }
  }
}
