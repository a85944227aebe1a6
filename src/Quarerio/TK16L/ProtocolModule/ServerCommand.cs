/*
 * Decodes client request byte arrays and builds response byte arrays for three exchanges: reading
 * the event journal, reading the time-source state and writing a file in blocks. Each decoder
 * first calls Common.CheckCommand, then reads fields in layout order through DataUtils, advancing
 * one offset, and returns false at the first failed read. Each encoder writes a result code into
 * the shared instance field _buffer, adds the payload only when the code is OK, and passes the
 * buffer and the written length to Common.GetCommand. File blocks build up in an array the caller
 * keeps between calls, and the block that reaches the total size triggers decompression.
 */
using System;
using System.Collections.Generic;
using Quarerio.Common.Shared;
using Quarerio.TK_16L.Kernel;
using System.IO;
using Quarerio.Common.Zlib;

namespace Quarerio.TK16L.ProtocolModule
{
    /// <summary>
    /// Класс представляет команды, посылаемые устройством ТК_16Е
    /// </summary>
    public class ServerCommand
    {
        /// <summary>
        /// Если true, то первый байт входит в перечень старших значащих бит, иначе в список старших байт входят байты после первого.
        /// </summary>
        private const bool _firstHigh = false;
        /// <summary>
        /// Буффер команд
        /// </summary>
        private byte[] _buffer = new byte[100];

        #region ReadJournal

        /// <summary>
        /// Метод раскодирует входной массив байт принятый устройтвом ТК-16Е от моделируемого клиента в команду ReadJournal.
        /// ReadJournal 
        /// Клмиент -> TK_16L
        /// {
        ///     ushort AccountCommand.ReadJournal,
        ///     UInt32  startTimeSpan,
        ///     UInt32  endTimeSpan,
        ///     ushort  maxEvents
        /// }
        /// </summary>
        public bool DecodeReadJournal(byte[] cmnd, out DateTime? startDT, out DateTime? endDT, out ushort maxEvents)
        {
            // Outputs are set before any check, so a false return still leaves defined values:
            // null dates and zero events.
            startDT = null;
            endDT = null;
            maxEvents = 0;
            int offset = 0;
            if (cmnd == null)
                return false;
            // Moves offset past the leading command code, so the reads below start at
            // startTimeSpan.
            if (!Common.CheckCommand(AccountCommand.ReadJournal, cmnd, ref offset))
                return false;
            // Reads must follow the request layout: start time, end time, then maxEvents.
            if (!DataUtils.DataToDateTime1900(cmnd, ref offset, _firstHigh, out startDT))
                return false;
            if (!DataUtils.DataToDateTime1900(cmnd, ref offset, _firstHigh, out endDT))
                return false;
            if (!DataUtils.DataToUInt16(cmnd, ref offset, _firstHigh, out maxEvents))
                return false;
            return true;
        }

        /// <summary>
        /// Метод формирует массив байт, представляющий команду ответа ReadJournal.
        /// ReadJournalResponse ResultCode=Ok
        /// ТК-16M  -> Клиент
        /// {
        ///     AccountCommandAnswer.ReadJournal,
        ///     byte            ResultCode,                     //(Ok/...)
        ///     bool            isNotFull,
        ///     ushort          length,
        ///     struct[]
        ///     {
        ///         ushort      length,
        ///         uint        time,
        ///         ushort      event type,
        ///         struct?     extended_data_event_N
        ///     }
        /// }
        /// </summary>
        public byte[] ComandReadJournal(ResultCode resultCode, bool isNotFull, List<EventJournal> events)
        {
            int offset = 0;
            DataUtils.ByteToData((byte)resultCode, ref _buffer, ref offset);
            if (resultCode == ResultCode.OK)
            {
                // The position of isNotFull is kept so the flag can be rewritten to true if the
                // event list is cut short below.
                int flagIndex = offset;
                DataUtils.BoolToData(isNotFull, ref _buffer, ref offset);
                ushort evCount = 0;
                if (events != null)
                    evCount = (ushort)events.Count;
                // The count position is kept for the same reason: after truncation it is
                // overwritten with the number of events actually written.
                int evCountIndex = offset;
                DataUtils.UInt16ToData(evCount, ref _buffer, ref offset, _firstHigh);
                // A null events list gives evCount 0, so the loop never dereferences it.
                for (int i = 0; i < evCount; i++)
                {
                    DataUtils.CheckBufferSize(ref _buffer, offset + 1, true);
                    int lenIndex = offset;
                    // A zero length is written as a placeholder, because the record size is known
                    // only after the type-specific extended data is written.
                    DataUtils.UInt16ToData(0, ref _buffer, ref offset, _firstHigh);
                    DataUtils.DateTime1900ToData(events[i].DateTime, ref _buffer, ref offset, _firstHigh);
                    DataUtils.UInt16ToData((ushort)events[i].EventType, ref _buffer, ref offset, _firstHigh);
                    // Only these six event types carry extended data after the type code. Any
                    // other type is sent as length, time and type only.
                    if (events[i].EventType == EventJournalType.CorrectTimeDevice)
                    {
                        EventJournalCorrectTimeDevice evt = events[i] as EventJournalCorrectTimeDevice;
                        DataUtils.DoubleToData(evt.ShiftTime, ref _buffer, ref offset, _firstHigh);
                    }
                    else
                        if (events[i].EventType == EventJournalType.Parameterize)
                        {
                            EventJournalParameterize evt = events[i] as EventJournalParameterize;
                            Common.WideStringToData(evt.UserName, ref _buffer, ref offset);
                        }
                        else
                            if (events[i].EventType == EventJournalType.CorrectPassword)
                            {
                                EventJournalCorrectPassword evt = events[i] as EventJournalCorrectPassword;
                                Common.WideStringToData(evt.UserName, ref _buffer, ref offset);
                            }
                            else
                                if (events[i].EventType == EventJournalType.CorrectTimeMeter)
                                {
                                    EventJournalCorrectTimeMeter evt = events[i] as EventJournalCorrectTimeMeter;
                                    Common.WideStringToData(evt.PointName, ref _buffer, ref offset);
                                    DataUtils.Int32ToData(evt.MeterType, ref _buffer, ref offset, _firstHigh);
                                    Common.WideStringToData(evt.MeterNumber, ref _buffer, ref offset);
                                    DataUtils.DoubleToData(evt.ShiftTime, ref _buffer, ref offset, _firstHigh);
                                }
                                else
                                    if (events[i].EventType == EventJournalType.ChangeDaylightSavingTime)
                                    {
                                        EventJournalChangeDaylightSavingTime evt = events[i] as EventJournalChangeDaylightSavingTime;
                                        DataUtils.BoolToData(evt.IsDaylightSavingTime, ref _buffer, ref offset);
                                    }
                                    else
                                        if (events[i].EventType == EventJournalType.ChangeMeterLinkState)
                                        {
                                            EventJournalMeterStateChange evt = events[i] as EventJournalMeterStateChange;
                                            Common.WideStringToData(evt.PointName, ref _buffer, ref offset);
                                            DataUtils.Int32ToData(evt.MeterType, ref _buffer, ref offset, _firstHigh);
                                            Common.WideStringToData(evt.MeterNumber, ref _buffer, ref offset);
                                            DataUtils.BoolToData(evt.MeterOnline, ref _buffer, ref offset);
                                        }
                    // If this event pushes the message past Common.MaxCommandSize, offset returns
                    // to lenIndex, which drops the partial record. The flag is set to true and the
                    // count is set to i. For example, an overflow on the third event (i = 2)
                    // leaves a count of 2.
                    if (offset > Common.MaxCommandSize)
                    {
                        offset = lenIndex;
                        DataUtils.BoolToData(true, ref _buffer, ref flagIndex);
                        DataUtils.UInt16ToData((ushort)i, ref _buffer, ref evCountIndex, _firstHigh);
                        break;
                    }
                    else
                    {
                        // The length covers only time, type and extended data, not the two-byte
                        // length field. With lenIndex 10 and offset 30, len is 18.
                        int len = offset - lenIndex - 2;
                        DataUtils.UInt16ToData((ushort)len, ref _buffer, ref lenIndex, _firstHigh);
                    }
                }
            }

            // The length passed is offset, so bytes past it left from earlier calls are not sent.
            return Common.GetCommand(AccountCommandAnswer.ReadJournal, _buffer, offset);
        }

        #endregion

        #region ReadTimeSourceState
        /// <summary>
        /// Метод раскодирует входной массив байт принятый устройтвом ТК-16Е от моделируемого клиента в команду ReadTimeSourceState.
        /// ReadTimeSourceState
        /// Клиент  -> TK_16L
        /// {
        ///     ushort AccountCommand.ReadTimeSourceState
        /// }
        /// </summary>
        public bool DecodeReadTimeSourceState(byte[] cmnd)
        {
            int offset = 0;
            if (cmnd == null)
                return false;
            if (!Common.CheckCommand(AccountCommand.ReadTimeSourceState, cmnd, ref offset))
                return false;
            return true;
        }

        /// <summary>
        /// Метод формирует массив байт, представляющий команду ответа ReadTimeSourceState.
        /// ReadTimeSourceStateResponse 
        /// ТК-16M  -> Клиент
        /// {
        ///     AccountCommandAnswer.ReadTimeSourceState,
        ///     byte           ResultCode,             //(Ok/...)
        ///     byte           SrcType,                //(GPS/NTP/...)
        ///     DateTime       LastSetDt,              //дата последней успешной синхронизации
        ///     byte           SrcLinkState,           //(Connected/...)
        ///     double         LastClockOffset,        //смещение системных часов относительно абсолютного времени
        ///     DateTime       TkTime,                 //текущее системное время ТК-16M
        ///     string         TkTimeZone,             //таймзона
        /// }
        /// </summary>
        public byte[] CommandReadTimeSourceState(ResultCode resultCode, TimeSyncType SrcType, DateTime? LastSetDt,
            TimeSyncLinkState SrcLinkState, double LastClockOffset, DateTime? UtcNow, string CurrentTimeZone)
        {
            int offset = 0;
            DataUtils.ByteToData((byte)resultCode, ref _buffer, ref offset);
            // For any result other than OK, the response carries only the result code.
            if (resultCode == ResultCode.OK)
            {
                DataUtils.ByteToData((byte)SrcType, ref _buffer, ref offset);
                DataUtils.DateTime1900ToData(LastSetDt, ref _buffer, ref offset, _firstHigh);
                DataUtils.ByteToData((byte)SrcLinkState, ref _buffer, ref offset);
                DataUtils.DoubleToData(LastClockOffset, ref _buffer, ref offset, _firstHigh);
                // The UtcNow argument fills the TkTime field of the layout.
                DataUtils.DateTime1900ToData(UtcNow, ref _buffer, ref offset, _firstHigh);
                Common.WideStringToData(CurrentTimeZone, ref _buffer, ref offset);
            }
            return Common.GetCommand(AccountCommandAnswer.ReadTimeSourceState, _buffer, offset);
        }
        #endregion

        #region WriteFile
        /// <summary>
        /// Раскодирует команду записи файлов
        /// </summary>
        /// <param name="cmnd"></param>
        /// <param name="path"></param>
        /// <param name="data"></param>
        /// <param name="offset"></param>
        /// <param name="blocksize"></param>
        /// <param name="totalsize"></param>
        /// <returns></returns>
        public bool DecodeWriteFile(byte[] cmnd, out string path, ref byte[] data, out int offset, out ushort blocksize, out int totalsize)
        {
            path = null;
            offset = 0;
            blocksize = 0;
            totalsize = 0;
            int dataOffset = 0;
            if (cmnd == null)
                return false;
            if (!Common.CheckCommand(AccountCommand.WriteFile, cmnd, ref dataOffset))
                return false;
            // The path is prefixed by a single length byte, so it can be at most 255 units long.
            byte l;
            if (!DataUtils.DataToByte(cmnd, ref dataOffset, out l))
                return false;
            if (!DataUtils.DataToString(cmnd, ref dataOffset, l, out path))
                return false;
            // offset is where this block goes in the whole payload, and totalsize is the full
            // payload length.
            if (!DataUtils.DataToInt32(cmnd, ref dataOffset, _firstHigh, out offset))
                return false;            
            if (!DataUtils.DataToInt32(cmnd, ref dataOffset, _firstHigh, out totalsize))
                return false;
            if (!DataUtils.DataToUInt16(cmnd, ref dataOffset, _firstHigh, out blocksize))
                return false;
            // Rejects a block that would run past the end. With totalsize 5000, offset 4000 and
            // blocksize 1500, the check fails because 1500 > 1000. Comparing against totalsize -
            // offset cannot overflow, since offset ≤ totalsize here.
            if (totalsize < 0 || offset < 0 || offset > totalsize || blocksize > totalsize - offset)
                return false;
            // A block at offset 0 starts a new payload. Later blocks need the caller's array to
            // already hold at least offset bytes from earlier calls, so blocks must arrive in
            // order.
            if (offset == 0)
                data = new byte[0];
            else if (data == null || data.Length < offset)
                return false;
            // Copies blocksize bytes from the request into data at offset.
            if (!DataUtils.DataToArray(cmnd, ref dataOffset, ref data, offset, blocksize))
            {
                return false;
            }
            if (offset + blocksize > totalsize)
                return false;
            // When this block ends exactly at totalsize, the whole compressed payload has arrived,
            // and data is replaced by its decompressed content.
            if (offset + blocksize == totalsize)
                try
                {
                    data = DecompressData(data);
                }
                catch
                {
                    // Any exception during decompression is reported as a failed decode, not
                    // propagated.
                    Console.WriteLine("Decompress FAIL!");
                    return false;//дата несжимается.
                }
            return true;
        }

        /// <summary>
        /// Формирует команду ответа для записи файлов
        /// </summary>
        /// <param name="resultCode"></param>
        /// <returns></returns>
        public byte[] CommandWriteFile(ResultCode resultCode)
        {

            // Only the result code follows the command header.
            int offset = 0;
            DataUtils.ByteToData((byte)resultCode, ref _buffer, ref offset);
            return Common.GetCommand(AccountCommandAnswer.WriteFile, _buffer, offset);
        }

        /// <summary>
        /// Метод выполняет декомпрессию входящего массива.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private byte[] DecompressData(byte[] data)
        {
            byte[] buffer = null;

            // Output from the zlib stream collects in this memory stream, which is read once the
            // input is fully written.
            MemoryStream stream = new MemoryStream();
            ZOutputStream inflate = new ZOutputStream(stream);
            try
            {
                // Input is fed in 2000-byte chunks, and the last chunk is trimmed. 4500 bytes go
                // in as 2000, 2000 and 500.
                int block = 2000;
                int i = 0;
                while (i < data.Length)
                {
                    if (i + block > data.Length)
                        block = data.Length - i;
                    inflate.Write(data, i, block);
                    i += block;
                }

                // Complete must run before ToArray, or output still held by the zlib stream would
                // be missing from the result.
                inflate.Complete();
                buffer = stream.ToArray();
            }
            finally
            {
                // Both streams are closed even when a write throws. The exception still propagates
                // to the catch in DecodeWriteFile.
                inflate.Close();
                stream.Close();
            }
            return buffer;
        }

        #endregion
    }
}
