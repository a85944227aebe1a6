/*
 * Builds request packets for the TK-16L device and parses its replies. Every builder writes a
 * ushort command code and its fields into the shared `_buffer` from index 0, then returns
 * `DataUtils.GetData(_buffer, 0, offset)`, so each call reuses the bytes the previous command left
 * there. Every decoder first calls `Common.CheckCommand` to match the leading answer code, then
 * reads a result byte. It parses the payload only when that byte is OK, and returns false as soon
 * as any field cannot be read. File writing is split into chunks: the first chunk (offset 0)
 * compresses the whole payload with zlib, and later chunks slice that compressed array.
 */
using System;
using System.Collections.Generic;
using Quarerio.Common.Shared;
using Quarerio.TK_16L.Kernel;
using Quarerio.Common.Zlib;
using System.IO;

namespace Quarerio.TK16L.ProtocolModule
{
    /// <summary>
    /// Класс представляет команды, посылаемые сервером и исходящие из сервера.
    /// </summary>
    public class ClientCommand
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
        /// Метод формирует массив байт, представляющий команду чтения журнала событий.
        /// ReadJournal 
        /// Клмиент -> TK_16L
        /// {
        ///     ushort AccountCommand.ReadJournal,
        ///     UInt32  startTimeSpan,
        ///     UInt32  endTimeSpan,
        ///     ushort  maxEvents
        /// }
        /// </summary>
        /// <returns></returns>
        public byte[] CommandReadJournal(DateTime? startDT, DateTime? endDT, ushort maxEvents)
        {
            // Fields are appended in the fixed order code, start, end, maxEvents, and `offset`
            // ends as the packet length.
            int offset = 0;
            DataUtils.UInt16ToData((ushort)AccountCommand.ReadJournal, ref _buffer, ref offset, _firstHigh);
            // A null start or end is handed to `DateTime1900ToData` as is, so its wire encoding is
            // whatever that helper writes for null.
            DataUtils.DateTime1900ToData(startDT, ref _buffer, ref offset, _firstHigh);
            DataUtils.DateTime1900ToData(endDT, ref _buffer, ref offset, _firstHigh);
            DataUtils.UInt16ToData(maxEvents, ref _buffer, ref offset, _firstHigh);
            byte[] cmnd = DataUtils.GetData(_buffer, 0, offset);
            return cmnd;
        }

        /// <summary>
        /// Метод раскодирует входной массив байт принятый сервером от ТК-16M в команду ответа ReadJournal.
        /// ReadJournalResponse ResultCode=Ok
        /// ТК-16M  -> Клиент
        /// {
        ///     byte            AccountCommandAnswer.ReadJournal,
        ///     byte            ResultCode,                     //(Ok/...)
        ///     bool            isNotFull,
        ///     ushort          length,
        ///     List<struct>
        ///     {
        ///         ushort      length,
        ///         uint        time,
        ///         ushort      event type,
        ///         struct?     extended_data_event_N
        ///     }
        /// }
        /// </summary>
        public bool DecodeReadJournal(byte[] cmnd, out ResultCode resultCode, out bool isNotFull, out List<EventJournal> events)
        {
            // Outputs are set before any check so every early false return leaves defined values;
            // `events` stays null unless the result is OK.
            resultCode = ResultCode.OK;
            isNotFull = false;
            events = null;
            int offset = 0;
            if (cmnd == null)
                return false;
            if (!Common.CheckCommand(AccountCommandAnswer.ReadJournal, cmnd, ref offset))
                return false;
            byte code;
            if (!DataUtils.DataToByte(cmnd, ref offset, out code))
                return false;
            resultCode = (ResultCode)code;
            // A non-OK device result is a successfully decoded answer, so this returns true with
            // `events` null and `isNotFull` false.
            if (resultCode != ResultCode.OK)
                return true;

            // The list is created before the remaining reads, so a later false return still leaves
            // the events parsed so far in `events`.
            events = new List<EventJournal>();
            if (!DataUtils.DataToBool(cmnd, ref offset, out isNotFull))
                return false;

            ushort evCount;
            if (!DataUtils.DataToUInt16(cmnd, ref offset, _firstHigh, out evCount))
                return false;
            for (int i = 0; i < evCount; i++)
            {
                ushort len;
                if (!DataUtils.DataToUInt16(cmnd, ref offset, _firstHigh, out len))
                    return false;
                // A zero-length record ends the loop early, and the method still returns true with
                // the events read up to that point.
                if (len == 0)
                    break;
                // `len` counts the bytes after the length field. For example, with `offset` at 40
                // after reading `len` = 12, the next record starts at 52 however many bytes the
                // type branch below consumes.
                int nextIndex = offset + len;

                DateTime? date;
                if (!DataUtils.DataToDateTime1900(cmnd, ref offset, _firstHigh, out date))
                    return false;
                // A record whose time decodes to null fails the whole decode rather than being
                // skipped.
                if (!date.HasValue)
                    return false;
                ushort type;
                if (!DataUtils.DataToUInt16(cmnd, ref offset, _firstHigh, out type))
                    return false;
                // Known types read their extra fields in the order shown in each branch; changing
                // that order breaks alignment with the device's record layout.
                if (type == (ushort)EventJournalType.CorrectTimeDevice)
                {
                    EventJournalCorrectTimeDevice evt = new EventJournalCorrectTimeDevice();
                    evt.DateTime = date.Value;
                    evt.EventType = (EventJournalType)type;
                    if (!DataUtils.DataToDouble(cmnd, ref offset, _firstHigh, out evt.ShiftTime))
                        return false;
                    events.Add(evt);
                }
                else if (type == (ushort)EventJournalType.Parameterize)
                {
                    EventJournalParameterize evt = new EventJournalParameterize();
                    evt.DateTime = date.Value;
                    evt.EventType = (EventJournalType)type;
                    if (!Common.DataToWideString(cmnd, ref offset, out evt.UserName))
                        return false;
                    events.Add(evt);
                }
                else if (type == (ushort)EventJournalType.CorrectPassword)
                {
                    EventJournalCorrectPassword evt = new EventJournalCorrectPassword();
                    evt.DateTime = date.Value;
                    evt.EventType = (EventJournalType)type;
                    if (!Common.DataToWideString(cmnd, ref offset, out evt.UserName))
                        return false;
                    events.Add(evt);
                }
                else if (type == (ushort)EventJournalType.CorrectTimeMeter)
                {
                    EventJournalCorrectTimeMeter evt = new EventJournalCorrectTimeMeter();
                    evt.DateTime = date.Value;
                    evt.EventType = (EventJournalType)type;
                    if (!Common.DataToWideString(cmnd, ref offset, out evt.PointName))
                        return false;
                    if (!DataUtils.DataToInt32(cmnd, ref offset, _firstHigh, out evt.MeterType))
                        return false;
                    if (!Common.DataToWideString(cmnd, ref offset, out evt.MeterNumber))
                        return false;
                    if (!DataUtils.DataToDouble(cmnd, ref offset, _firstHigh, out evt.ShiftTime))
                        return false;
                    events.Add(evt);
                }
                else if (type == (ushort)EventJournalType.ChangeDaylightSavingTime)
                {
                    EventJournalChangeDaylightSavingTime evt = new EventJournalChangeDaylightSavingTime();
                    evt.DateTime = date.Value;
                    evt.EventType = (EventJournalType)type;
                    if (!DataUtils.DataToBool(cmnd, ref offset, out evt.IsDaylightSavingTime))
                        return false;
                    events.Add(evt);
                }
                else if (type == (ushort)EventJournalType.ChangeMeterLinkState)
                {
                    EventJournalMeterStateChange evt = new EventJournalMeterStateChange();
                    evt.DateTime = date.Value;
                    evt.EventType = (EventJournalType)type;
                    if (!Common.DataToWideString(cmnd, ref offset, out evt.PointName))
                        return false;
                    if (!DataUtils.DataToInt32(cmnd, ref offset, _firstHigh, out evt.MeterType))
                        return false;
                    if (!Common.DataToWideString(cmnd, ref offset, out evt.MeterNumber))
                        return false;
                    if (!DataUtils.DataToBool(cmnd, ref offset, out evt.MeterOnline))
                        return false;
                    events.Add(evt);
                }
                else
                {
                    // An unrecognised type keeps only time and type, and its extended data is
                    // skipped by the jump to `nextIndex` below.
                    EventJournal evt = new EventJournal();
                    evt.DateTime = date.Value;
                    evt.EventType = (EventJournalType)type;
                    events.Add(evt);
                }
                // Realigns to the declared record end, which skips trailing bytes the branch did
                // not read. It would also step backwards if the branch read past `len`.
                offset = nextIndex;
            }

            return true;
        }
        #endregion

        #region ReadTimeSourceState
        /// <summary>
        /// Метод формирует массив байт, представляющий команду чтения состояния источника времени устройства ТК_16Е.
        /// ReadTimeSourceState
        /// Клиент  -> TK_16L
        /// {
        ///     ushort AccountCommand.ReadTimeSourceState
        /// }
        /// </summary>
        /// <returns></returns>
        public byte[] CommandReadTimeSourceState()
        {
            int offset = 0;
            DataUtils.UInt16ToData((ushort)AccountCommand.ReadTimeSourceState, ref _buffer, ref offset, _firstHigh);
            byte[] cmnd = DataUtils.GetData(_buffer, 0, offset);
            return cmnd;
        }

        /// <summary>
        /// Метод раскодирует входной массив байт принятый сервером от ТК-16M в команду ответа ReadTimeSourceState.
        /// ReadTimeSourceStateResponse 
        /// ТК-16M  -> Клиент
        /// {
        ///     byte           AccountCommandAnswer.ReadTimeSourceState,
        ///     byte           ResultCode,             //(Ok/...)
        ///     byte           SrcType,                //(GPS/NTP/...)
        ///     DateTime       LastSetDt,              //дата последней успешной синхронизации
        ///     byte           SrcLinkState,           //(Connected/...)
        ///     double         LastClockOffset,        //смещение системных часов относительно абсолютного времени
        ///     DateTime       TkTime,                 //текущее системное время ТК-16M
        ///     string         TkTimeZone,             //таймзона
        /// }
        /// </summary>
        public bool DecodeReadTimeSourceState(byte[] cmnd, out ResultCode resultCode, out TimeSyncType SrcType,
            out DateTime? LastSetDt, out TimeSyncLinkState SrcLinkState, out double LastClockOffset, out DateTime? TkTime, out string TkTimeZone)
        {
            // Every output gets a default first, so a false return or a non-OK result leaves None,
            // null or 0 in the fields that were not reached.
            resultCode = ResultCode.OK;
            SrcType = TimeSyncType.None;
            LastSetDt = null;
            TkTime = null;
            TkTimeZone = null;
            SrcLinkState = TimeSyncLinkState.None;
            LastClockOffset = 0;
            int offset = 0;
            if (cmnd == null)
                return false;
            if (!Common.CheckCommand(AccountCommandAnswer.ReadTimeSourceState, cmnd, ref offset))
                return false;
            byte code;
            if (!DataUtils.DataToByte(cmnd, ref offset, out code))
                return false;
            resultCode = (ResultCode)code;
            if (resultCode != ResultCode.OK)
                return true;

            // One scratch byte is reused for both enum fields, each cast straight from the wire
            // value without range checking.
            byte b;
            if (!DataUtils.DataToByte(cmnd, ref offset, out b))
                return false;
            SrcType = (TimeSyncType)b;
            // `LastSetDt` and `TkTime` are nullable because `DataToDateTime1900` may yield null,
            // and unlike the journal decoder a null is accepted here.
            if (!DataUtils.DataToDateTime1900(cmnd, ref offset, _firstHigh, out LastSetDt))
                return false;
            if (!DataUtils.DataToByte(cmnd, ref offset, out b))
                return false;
            SrcLinkState = (TimeSyncLinkState)b;
            if (!DataUtils.DataToDouble(cmnd, ref offset, _firstHigh, out LastClockOffset))
                return false;
            if (!DataUtils.DataToDateTime1900(cmnd, ref offset, _firstHigh, out TkTime))
                return false;
            if (!Common.DataToWideString(cmnd, ref offset, out TkTimeZone))
                return false;

            return true;
        }
        #endregion

        #region WriteFile
        /// <summary>
        /// Формирование команды "записать файл в ТК-16L"
        /// </summary>
        /// <param name="path"></param>
        /// <param name="data"> Если null, то передаётся пустой массив </param>
        /// <param name="offset"> Смещение от начала массива data, с которого передавать данные </param>
        /// <param name="blocksize"> Максимальное количество байтов, которое перадается в одном пакете </param>
        /// <returns></returns>
        public byte[] CommandWriteFile(string path, ref byte[] data, int offset, ushort blocksize)
        {
            // `iOffset` tracks the packet position, while the `offset` parameter is the position
            // within `data`.
            int iOffset = 0;
            if (data == null)
                data = new byte[0];
            DataUtils.UInt16ToData((ushort)AccountCommand.WriteFile, ref _buffer, ref iOffset, _firstHigh);
            // The length prefix is `path.Length` cast to byte, i.e. the character count, written
            // just before the path bytes.
            DataUtils.ByteToData((byte)path.Length, ref _buffer, ref iOffset);
            DataUtils.StringToData(path, ref _buffer, ref iOffset);
            DataUtils.Int32ToData(offset, ref _buffer, ref iOffset, _firstHigh);
            // Only the first chunk compresses, and it replaces the caller's array through `ref`.
            // The caller must pass that compressed array back for later chunks, or their offsets
            // and the total length will not match.
            if (offset == 0)
                data = CompressData(data);
            // The total written is the compressed length whenever this chunk started at offset 0.
            DataUtils.Int32ToData(data.Length, ref _buffer, ref iOffset, _firstHigh);
            // Clamps the last chunk to the remaining bytes. For example, a 5000-byte compressed
            // array at offset 4096 with `blocksize` 1024 gives 4096 + 1024 = 5120 > 5000, so
            // `blocksize` becomes 904.
            if (offset + blocksize > data.Length)
                blocksize = (ushort)(data.Length - offset);
            DataUtils.UInt16ToData(blocksize, ref _buffer, ref iOffset, _firstHigh);
            // `offset` is a by-value parameter, so any advance made inside `DataToArray` stays
            // local. That is why `iOffset` is moved forward by hand on the next line.
            DataUtils.DataToArray(data, ref offset, ref _buffer, iOffset, blocksize);
            iOffset += blocksize;
            byte[] cmnd = DataUtils.GetData(_buffer, 0, iOffset);
            return cmnd;
        }

        /// <summary>
        /// Декодирование ответа "записать файл в ТК-16L"
        /// </summary>
        /// <param name="cmnd"></param>
        /// <param name="resultCode"></param>
        /// <returns></returns>
        public bool DecodeWriteFile(byte[] cmnd, out ResultCode resultCode)
        {
            // The only payload is the result byte; unlike the other decoders, any result code
            // returns true once it is read.
            resultCode = ResultCode.OK;
            int offset = 0;
            if (cmnd == null)
                return false;
            if (!Common.CheckCommand(AccountCommandAnswer.WriteFile, cmnd, ref offset))
                return false;
            byte code;
            if (!DataUtils.DataToByte(cmnd, ref offset, out code))
                return false;
            resultCode = (ResultCode)code;

            return true;
        }

        /// <summary>
        /// Метод выполняет сжатие входного массива.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private byte[] CompressData(byte[] data)
        {
            byte[] buffer = new byte[0];
            // Null or empty input yields an empty array with no zlib header rather than a
            // compressed empty stream.
            if ((data == null) || (data.Length == 0))
                return buffer;

            MemoryStream stream = new MemoryStream();
            ZOutputStream deflate = new ZOutputStream(stream, zlibConst.Z_BEST_COMPRESSION);
            try
            {
                // Input is fed to the deflater in 2000-byte slices, so 4500 bytes are written as
                // 2000, 2000 and then 500 after `block` shrinks for the final slice.
                int block = 2000;
                int i = 0;
                while (i < data.Length)
                {
                    if (i + block > data.Length)
                        block = data.Length - i;
                    deflate.Write(data, i, block);
                    i += block;
                }
                // `Complete` is called before `ToArray` so the deflater's remaining output is in
                // the stream when it is copied.
                deflate.Complete();
                buffer = stream.ToArray();
            }
            finally
            {
                // Both streams are closed even when compression throws, and the exception still
                // propagates to the caller.
                deflate.Close();
                stream.Close();
            }
            return buffer;
        }

        #endregion
    }
}
