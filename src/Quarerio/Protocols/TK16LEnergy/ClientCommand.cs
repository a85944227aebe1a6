/*
 * Builds outgoing request frames and parses incoming answer frames for a binary account and meter
 * protocol. Each Command method writes its fields into the shared _buffer from offset 0 and
 * returns only the bytes written. Each Decode method walks a received byte array with a running
 * offset, using DataUtils and Common readers, and returns false only when a read fails or a check
 * does not match. Most answers begin with a command result byte, then the expected answer code,
 * often a serial number, and an operation result byte; the payload follows only when both result
 * codes are OK. The six consumer answers begin instead with a ushort answer code. Nested
 * initialisation structures are written as blocks whose length prefix is filled in after their
 * content is written. Calls on one instance must not overlap, because every Command method reuses
 * the same _buffer.
 */
using System;
using System.Collections.Generic;
using Quarerio.Common.Shared;
using Quarerio.Energy.Common;
using Quarerio.Energy.PLC.ConsumerData;
using Quarerio.Energy.PLC.DM.Protocol;
using Quarerio.Energy.PLC.IO;

namespace Quarerio.Protocols.TK16LEnergy
{
    /// <summary>
    /// Holds no state other than the scratch buffer, so one instance can build and parse any
    /// sequence of frames as long as each build finishes before the next one starts.
    /// </summary>
    public class ClientCommand {
        /// <summary>
        /// Scratch area that every Command method writes into from offset 0. It starts at 100 bytes
        /// and is passed by ref to the DataUtils and Common writers, so a writer may replace it,
        /// and whatever array they leave is the one the next command reuses. Results are always cut
        /// out of it by length and never returned as the field itself.
        /// </summary>
        private byte[] _buffer = new byte[100];

        #region Сменить параметры коммуникации, инициализировать учетную запись
        /// <summary>
        /// Формирует команду инициализации учетной записи и точек учета
        /// </summary>
        /// <param name="initBlock"></param>
        /// <returns></returns>
        public byte[] CommandInitMeterAccountPoint(AccountInitParams initBlock) {
          // Null input yields null rather than a frame. Unlike the other Command methods, no
          // command code is written: the frame starts directly with the three wide strings, then
          // the transform block, a meter count byte, one length-prefixed block per meter, and the
          // four-byte-length additional-info block.
          if (initBlock == null)
            return null;
          int offsetBuf = 0;
          Common.WideStringToData(initBlock.MountingPlace, ref _buffer, ref offsetBuf);
          Common.WideStringToData(initBlock.Marking, ref _buffer, ref offsetBuf);
          Common.WideStringToData(initBlock.BarCode, ref _buffer, ref offsetBuf);
          TransformKoeffToData(initBlock.TransformKoeff, ref _buffer, ref offsetBuf);
          byte countPoints = 0;
          // The meter count is narrowed to one byte, and the loop below runs to the narrowed
          // value. A list of 300 meters is therefore written as 44 (300 mod 256) and only the
          // first 44 meter blocks follow; a null list gives 0 and no blocks.
          if (initBlock.MetersArray != null) countPoints = (byte)initBlock.MetersArray.Count;
          DataUtils.ByteToData(countPoints, ref _buffer, ref offsetBuf);
          // Each meter block carries its own ushort length prefix, filled in by
          // MeterInitParamsToData. A null list entry still produces two zero bytes, so the number
          // of blocks always equals the count byte written above.
          for (int i = 0; i < countPoints; i++) MeterInitParamsToData(initBlock.MetersArray[i], ref _buffer, ref offsetBuf);
          AccountPointAddInfoToData(initBlock.AddInfo, ref _buffer, ref offsetBuf);
          // The result array is sized to exactly offsetBuf bytes and filled from the start of
          // _buffer. The caller therefore gets a separate array that later commands writing into
          // _buffer do not touch.
          byte[] res = new byte[offsetBuf];
          int offsetRes = 0;
          DataUtils.ArrayToData(_buffer, 0, ref res, ref offsetRes, offsetBuf);
          return res;
        }

        /// <summary>
        /// Декодирует ответ на команду инициализации учетной записи и точек учета
        /// </summary>
        /// <param name="cmnd">ответ - буфер одной команды</param>
        /// <param name="resultCode">общий результат выполнения команды</param>
        /// <param name="meters">список результатов инициализации счетчиков</param>
        /// <returns>Вернет false, только в случае ошибок при парсинге ответа</returns>
        public bool DecodeInitMeterAccountPoint(byte[] cmnd, out ResultCode resultCode, out List<AccountPointMeterInitResult>
          meters) {
          // Outputs are set before anything is read so that every early return leaves them
          // defined. Unlike the other decoders, this answer carries no answer code and no serial
          // number, and the result code is not used to stop parsing: the meter count is read
          // whatever code arrives.
          resultCode = ResultCode.OK;
          meters = null;
          int offsetBuf = 0;
          if (cmnd == null) return false;
          // результат выполнения команды 
          byte code = 0;
          if (!DataUtils.DataToByte(cmnd, ref offsetBuf, out code)) return false;
          resultCode = (ResultCode)code;
          // количество точек учета
          byte countPoints = 0;
          // The number of meter results is a single byte. A count of zero returns true with an
          // empty list; a false return after the list was created leaves it partly filled.
          if (!DataUtils.DataToByte(cmnd, ref offsetBuf, out countPoints)) return false;
          meters = new List<AccountPointMeterInitResult>();
          for (int i = 0; i < countPoints; i++) {
            AccountPointMeterInitResult initResult = null;
            // Each record is read by DataToAccountPointMeterInitResult, which moves the offset to
            // the end of its length-prefixed record. Extra bytes inside a record therefore do not
            // shift the records after it. A record with length 0 adds a null entry to the list.
            if (!DataToAccountPointMeterInitResult(cmnd, ref offsetBuf, out initResult)) return false;
            meters.Add(initResult);
          }
          return true;
        }

        #endregion Сменить параметры коммуникации, инициализировать учетную запись

        
        #region Чтение истории состояния линка
        /// <summary>
        /// Формирует команду chr = 6 Чтение истории состояния линка
        /// </summary>
        /// <param name="serialNumber"></param>
        /// <param name="startDT"></param>
        /// <param name="endDT"></param>
        /// <param name="maxBlocks"></param>
        /// <returns></returns>
        public byte[] CommandReadLinkStateHistory(string serialNumber, DateTime? startDT, DateTime? endDT, ushort maxBlocks) {
          // Frame layout: ushort command code, wide serial string, start and end as 1900-based
          // dates, and the ushort block limit. The false argument is passed the same way to every
          // multi-byte writer and reader in this class, so that flag must match on both ends of
          // the link.
          int offsetBuf = 0;
          DataUtils.UInt16ToData((ushort)AccountCommand.ReadJournal, ref _buffer, ref offsetBuf, false);
          Common.WideStringToData(serialNumber, ref _buffer, ref offsetBuf);
          DataUtils.DateTime1900ToData(startDT, ref _buffer, ref offsetBuf, false);
          DataUtils.DateTime1900ToData(endDT, ref _buffer, ref offsetBuf, false);
          DataUtils.UInt16ToData(maxBlocks, ref _buffer, ref offsetBuf, false);          
          // GetData takes only the first offsetBuf bytes. Bytes left in _buffer by a longer
          // earlier command are never sent.
          byte[] buf = DataUtils.GetData(_buffer, 0, offsetBuf);
          return buf;
        }

        /// <summary>
        /// Декодирует ответ на команду chr = 6 Чтение истории состояния линка
        /// </summary>
        /// <param name="cmnd"></param>
        /// <param name="cmndCode"></param>
        /// <param name="serialNumber"></param>
        /// <param name="resultCode"></param>
        /// <param name="isNotFull"></param>
        /// <param name="journal"></param>
        /// <returns></returns>
        public bool DecodeReadLinkStateHistory(byte[] cmnd, out ResultCode cmndCode, out string serialNumber, out ResultCode resultCode,
          out bool isNotFull, out EnergyServerEventLogBook journal) {
          // Follows the two-level result scheme. The first byte is the command result; a non-OK
          // value returns true at once with serial, journal and flags still at their defaults. The
          // byte after the answer code and serial is the journal read result, with the same
          // early-true rule. Callers must check both codes, since journal stays null unless both
          // are OK.
          cmndCode = ResultCode.OK;
          serialNumber = string.Empty;
          resultCode = ResultCode.OK;
          isNotFull= false;
          journal = null;
          int offsetBuf = 0;
          if (cmnd == null) return false;
          // код результата выполнения команды
          byte codeByte;
          if (!DataUtils.DataToByte(cmnd, ref offsetBuf, out codeByte)) return false;
          cmndCode = (ResultCode)codeByte;
          if (cmndCode != ResultCode.OK) return true;
          // код ответа
          if (!Common.CheckCommand(AccountCommandAnswer.ReadStateHistory, cmnd, ref offsetBuf)) return false;
          // серийный номер
          if (!Common.DataToWideString(cmnd, ref offsetBuf, 1, out serialNumber)) return false;
          // результат выполнения чтения журнала
          if (!DataUtils.DataToByte(cmnd, ref offsetBuf, out codeByte)) return false;
          resultCode = (ResultCode)codeByte;
          if (resultCode != ResultCode.OK) return true;
          // результаты выполнения
          if (!DataUtils.DataToBool(cmnd, ref offsetBuf, out isNotFull)) return false;
          // The event count is a ushort, so up to 65535 records can follow. Each record is read in
          // this fixed order: date, event code byte, ushort sub-code, float parameter, wide
          // string, and two more dates.
          ushort cntEvents;
          if (!DataUtils.DataToUInt16(cmnd, ref offsetBuf, false, out cntEvents)) return false;
          journal = new EnergyServerEventLogBook();
          for (int i = 0; i < cntEvents; i++) {
            EnergyMeterSessionEvent item = new EnergyMeterSessionEvent();
            // A null date leaves evt_dt at its default instead of failing. This differs from the
            // TI and event journal decoders, where a null event date makes the whole decode return
            // false.
            DateTime? itemDT = null;
            if (!DataUtils.DataToDateTime1900(cmnd, ref offsetBuf, false, out itemDT)) return false;
            if (itemDT != null) item.evt_dt = itemDT.Value;
            if (!DataUtils.DataToByte(cmnd, ref offsetBuf, out codeByte)) return false;
            item.evt_code = (enum_MeterSessionEventCodes)codeByte;
            ushort sub_Code;
            if (!DataUtils.DataToUInt16(cmnd, ref offsetBuf, false, out sub_Code)) return false;
            item.evt_subcode = (enum_StandartError)sub_Code;
            // Parameter and strParameter are filled through out directly on the item. The read
            // order here must match the byte layout of a record exactly, or every later field is
            // misaligned.
            if (!DataUtils.DataToSingle(cmnd, ref offsetBuf, false, out item.Parameter)) return false;
            if (!Common.DataToWideString(cmnd, ref offsetBuf, 2, out item.strParameter)) return false;
            // itemDT is reused for all three dates of a record. A null value leaves time1 or time2
            // at its default, following the same rule as evt_dt.
            if (!DataUtils.DataToDateTime1900(cmnd, ref offsetBuf, false, out itemDT)) return false;
            if (itemDT != null) item.time1 = itemDT.Value;
            if (!DataUtils.DataToDateTime1900(cmnd, ref offsetBuf, false, out itemDT)) return false;
            if (itemDT != null) item.time2 = itemDT.Value;
            journal.Add(item);
          }
          return true;
        }
        #endregion Чтение истории состояния линка

        #region Чтение профиля 30 минутного
        /// <summary>
        /// Формирует команду chr = 9 Чтение профиля 30 минутного
        /// </summary>
        /// <param name="serialNumber"></param>
        /// <param name="startDT"></param>
        /// <param name="endDT"></param>
        /// <param name="channelMask"></param>
        /// <returns></returns>
        public byte[] CommandReadProfile30Minute(string serialNumber, DateTime? startDT, DateTime? endDT, 
          ushort channelMask) {
          // Frame layout: command code, serial, start, end, and a ushort channel mask, so at most
          // sixteen channel bits can be requested in one call.
          int offsetBuf=0;
          DataUtils.UInt16ToData((ushort)AccountCommand.ReadProfile30Minute,ref _buffer, ref offsetBuf, false);
          Common.WideStringToData(serialNumber, ref _buffer, ref offsetBuf);
          DataUtils.DateTime1900ToData(startDT, ref _buffer, ref offsetBuf, false);
          DataUtils.DateTime1900ToData(endDT, ref _buffer, ref offsetBuf, false);
          DataUtils.UInt16ToData(channelMask, ref _buffer, ref offsetBuf, false);
          // выделяем для отправки только действительные данные
          byte[] buf = DataUtils.GetData(_buffer, 0, offsetBuf);
          return buf;
        }

        /// <summary>
        /// Декодирует ответ на команду chr = 9 Чтение профиля 30 минутного
        /// </summary>
        /// <param name="cmnd"></param>
        /// <param name="cmndCode"></param>
        /// <param name="serialNumber"></param>
        /// <param name="resultCode"></param>
        /// <param name="refreshDT"></param>
        /// <param name="startDT"></param>
        /// <param name="endDT"></param>
        /// <param name="profileChannels"></param>
        /// <returns></returns>
        public bool DecodeReadProfile30Minute(byte[] cmnd, out ResultCode cmndCode, out string serialNumber, 
          out ResultCode resultCode, out DateTime? refreshDT, out DateTime? startDT, out DateTime? endDT,
          out List<ProfileChannelValues> profileChannels) {
          // Same two-level result scheme as the link history answer. On success the payload is
          // refresh, start and end dates, then a channel count byte. Each channel has a type byte,
          // a value-type byte and a ushort value count, followed by all flags, all values, and an
          // additional-values block.
          cmndCode= ResultCode.OK;
          serialNumber = string.Empty;
          resultCode = ResultCode.OK;
          refreshDT = null;  startDT = null; endDT = null;
          profileChannels = null;
          int offsetBuf = 0;
          if (cmnd == null) return false;
          // код результата выполнения команды
          byte codeByte;
          if (!DataUtils.DataToByte(cmnd, ref offsetBuf, out codeByte)) return false;
          cmndCode = (ResultCode)codeByte;
          if (cmndCode != ResultCode.OK) return true;
          // код ответа
          if (!Common.CheckCommand(AccountCommandAnswer.ReadProfile30Minute, cmnd, ref offsetBuf)) return false;
          // серийный номер
          if (!Common.DataToWideString(cmnd, ref offsetBuf, 1, out serialNumber)) return false;
          // результат выполнения чтения журнала
          if (!DataUtils.DataToByte(cmnd, ref offsetBuf, out codeByte)) return false;
          resultCode = (ResultCode) codeByte;
          if (resultCode != ResultCode.OK) return true;
          // результаты выполнения
          if (!DataUtils.DataToDateTime1900(cmnd, ref offsetBuf, false, out refreshDT)) return false;
          if (!DataUtils.DataToDateTime1900(cmnd, ref offsetBuf, false, out startDT)) return false;
          if (!DataUtils.DataToDateTime1900(cmnd, ref offsetBuf, false, out endDT)) return false;
          // количество прочитанных каналов профиля 
          byte cntChannelsIssue;
          if (!DataUtils.DataToByte(cmnd, ref offsetBuf, out cntChannelsIssue)) return false;
          // profileChannels is created only after both result codes are OK and the three dates are
          // parsed. It is therefore null on an early true return, and may be partly filled when a
          // later read returns false.
          profileChannels=new List<ProfileChannelValues>();
          for (int i = 0; i < cntChannelsIssue; i++) {
            ProfileChannelValues item = new ProfileChannelValues();
            if (!DataUtils.DataToByte(cmnd, ref offsetBuf, out codeByte)) return false;
            item.ChannelType = (enum_Energy_Meter_ChannelType)codeByte;
            if (!DataUtils.DataToByte(cmnd, ref offsetBuf, out codeByte)) return false;
            item.ValueType = (enum_Energy_Meter_Profile_Channel_Stored_Value_Type)codeByte;
            // All flags of a channel come before its values, one byte per value. A float channel
            // with CountValues 3 takes three flag bytes followed by three floats.
            if (!DataUtils.DataToUInt16(cmnd, ref offsetBuf, false, out item.CountValues)) return false;
            for (int j = 0; j < item.CountValues; j++) {
              if (!DataUtils.DataToByte(cmnd, ref offsetBuf, out codeByte)) return false;
              item.ValuesFlags.Add((Energy_Meter_Profile_Channel.ProfileFlags)codeByte);
            }
            // The value type also sets the width of the additional values parsed for this channel.
            // Both must come from the same ValueType byte, which is why it is passed on to
            // DataToProfileChannelAddValues.
            if(item.ValueType == enum_Energy_Meter_Profile_Channel_Stored_Value_Type.value_Type_Float){
              float valueFloat = 0;
              for (int j = 0; j < item.CountValues; j++) {
                if (!DataUtils.DataToSingle(cmnd, ref offsetBuf, false, out valueFloat)) return false;
                item.ValuesFloat.Add(valueFloat);
              }
            } else if(item.ValueType == enum_Energy_Meter_Profile_Channel_Stored_Value_Type.value_Type_Double){
              double valueDouble = 0;
              for (int j = 0; j < item.CountValues; j++) {
                if (!DataUtils.DataToDouble(cmnd, ref offsetBuf, false, out valueDouble)) return false;
                item.ValuesDouble.Add(valueDouble);
              }
            } else {
              // в случае ошибки - integer64
              Int64 valueInt64 = 0;
              for (int j = 0; j < item.CountValues; j++) {
                if (!DataUtils.DataToInt64(cmnd, ref offsetBuf, false, out valueInt64)) return false;
                item.ValuesInt64.Add(valueInt64);
              }
            }
            // The additional-values block follows every channel, and the parser always reads at
            // least its ushort count even when it is empty. It uses the same value type as the
            // main values, so the Int64 fallback applies there as well.
            if(!DataToProfileChannelAddValues(cmnd,ref offsetBuf, item.ValueType, item.AddValues)) return false;
            profileChannels.Add(item);
          }
          return true;
        }
        #endregion Чтение профиля 30 минутного

        #region Чтение профиля N минутного
        /// <summary>
        /// Формирует команду chr = 13 Чтение профиля N минутного
        /// </summary>
        /// <param name="serialNumber"></param>
        /// <param name="startDT"></param>
        /// <param name="endDT"></param>
        /// <param name="period"></param>
        /// <param name="channelMask"></param>
        /// <returns></returns>
        public byte[] CommandReadProfileNMinute(string serialNumber, DateTime? startDT, DateTime? endDT,  
          ushort period, ushort channelMask){
          // Differs from the 30-minute request only by the ushort period, which is placed right
          // after the serial and before the dates. The decoder reads the period back after the end
          // date.
          int offsetBuf = 0;
          DataUtils.UInt16ToData((ushort)AccountCommand.ReadProfile, ref _buffer, ref offsetBuf, false);
          Common.WideStringToData(serialNumber, ref _buffer, ref offsetBuf);
          DataUtils.UInt16ToData(period, ref _buffer, ref offsetBuf, false);
          DataUtils.DateTime1900ToData(startDT, ref _buffer, ref offsetBuf, false);
          DataUtils.DateTime1900ToData(endDT, ref _buffer, ref offsetBuf, false);
          DataUtils.UInt16ToData(channelMask, ref _buffer, ref offsetBuf, false);
          // выделяем для отправки только действительные данные
          byte[] buf = DataUtils.GetData(_buffer, 0, offsetBuf);
          return buf;
        }

        /// <summary>
        /// Декодирует ответ на команду chr = 13 Чтение профиля N минутного
        /// </summary>
        /// <param name="cmnd"></param>
        /// <param name="cmndCode"></param>
        /// <param name="serialNumber"></param>
        /// <param name="resultCode"></param>
        /// <param name="refreshDT"></param>
        /// <param name="startDT"></param>
        /// <param name="endDT"></param>
        /// <param name="period"></param>
        /// <param name="profileChannels"></param>
        /// <returns></returns>
        public bool DecodeReadProfileNMinute(byte[] cmnd, out ResultCode cmndCode, out string serialNumber,
          out ResultCode resultCode, out DateTime? refreshDT, out DateTime? startDT, out DateTime? endDT, 
          out ushort period, out List<ProfileChannelValues> profileChannels) {
          // Parses like the 30-minute answer except for the ushort period read after the end date.
          // The two methods share only DataToProfileChannelAddValues, so any change to the channel
          // layout must be made in both.
          cmndCode = ResultCode.OK;
          serialNumber = string.Empty;
          resultCode = ResultCode.OK;
          refreshDT = null; startDT = null; endDT = null;
          profileChannels = null;
          period = 0;
          int offsetBuf = 0;
          if(cmnd==null) return false;
          // код результата выполнения команды
          byte codeByte;
          if (!DataUtils.DataToByte(cmnd, ref offsetBuf, out codeByte)) return false;
          cmndCode = (ResultCode)codeByte;
          if (cmndCode != ResultCode.OK) return true;
          // код ответа
          if (!Common.CheckCommand(AccountCommandAnswer.ReadProfile, cmnd, ref offsetBuf)) return false;
          // серийный номер
          if (!Common.DataToWideString(cmnd, ref offsetBuf, 1, out serialNumber)) return false;
          // результат выполнения чтения журнала
          if (!DataUtils.DataToByte(cmnd, ref offsetBuf, out codeByte)) return false;
          resultCode = (ResultCode) codeByte;
          if (resultCode != ResultCode.OK) return true;
          // результаты выполнения
          if (!DataUtils.DataToDateTime1900(cmnd, ref offsetBuf, false, out refreshDT)) return false;
          if (!DataUtils.DataToDateTime1900(cmnd, ref offsetBuf, false, out startDT)) return false;
          if (!DataUtils.DataToDateTime1900(cmnd, ref offsetBuf, false, out endDT)) return false;
          // period was set to 0 at the start and keeps that value on any early return before this
          // read.
          if (!DataUtils.DataToUInt16(cmnd, ref offsetBuf, false, out period)) return false;
          // количество прочитанных каналов профиля 
          byte cntChannelsIssue;
          if (!DataUtils.DataToByte(cmnd, ref offsetBuf, out cntChannelsIssue)) return false;
          profileChannels = new List<ProfileChannelValues>();
          for (int i = 0; i < cntChannelsIssue; i++) {
            ProfileChannelValues item = new ProfileChannelValues();
            if (!DataUtils.DataToByte(cmnd, ref offsetBuf, out codeByte)) return false;
            item.ChannelType = (enum_Energy_Meter_ChannelType) codeByte;
            if (!DataUtils.DataToByte(cmnd, ref offsetBuf, out codeByte)) return false;
            item.ValueType = (enum_Energy_Meter_Profile_Channel_Stored_Value_Type) codeByte;
            if (!DataUtils.DataToUInt16(cmnd, ref offsetBuf, false, out item.CountValues)) return false;
            for (int j = 0; j < item.CountValues; j++) {
              if (!DataUtils.DataToByte(cmnd, ref offsetBuf, out codeByte)) return false;
              item.ValuesFlags.Add((Energy_Meter_Profile_Channel.ProfileFlags) codeByte);
            }
            if (item.ValueType == enum_Energy_Meter_Profile_Channel_Stored_Value_Type.value_Type_Float) {
              float valueFloat = 0;
              for (int j = 0; j < item.CountValues; j++) {
                if (!DataUtils.DataToSingle(cmnd, ref offsetBuf, false, out valueFloat)) return false;
                item.ValuesFloat.Add(valueFloat);
              }
            } else if (item.ValueType == enum_Energy_Meter_Profile_Channel_Stored_Value_Type.value_Type_Double) {
              double valueDouble = 0;
              for (int j = 0; j < item.CountValues; j++) {
                if (!DataUtils.DataToDouble(cmnd, ref offsetBuf, false, out valueDouble)) return false;
                item.ValuesDouble.Add(valueDouble);
              }
            } else {
              // в случае ошибки - integer64
              Int64 valueInt64 = 0;
              for (int j = 0; j < item.CountValues; j++) {
                if (!DataUtils.DataToInt64(cmnd, ref offsetBuf, false, out valueInt64)) return false;
                item.ValuesInt64.Add(valueInt64);
              }
            }
            if (!DataToProfileChannelAddValues(cmnd, ref offsetBuf, item.ValueType, item.AddValues)) return false;
            profileChannels.Add(item);
          }
          return true;
        }

        #endregion Чтение профиля N минутного

        #region Чтение профиля технического интерфейса
        /// <summary>
        /// Формирует команду chr = 14 Чтение профиля технического интерфейса
        /// </summary>
        /// <param name="NminProfile"></param>
        /// <param name="startDT"></param>
        /// <param name="endDT"></param>
        /// <param name="UseKT"></param>
        /// <param name="UseBypass"></param>
        /// <returns></returns>
        public byte[] CommandReadTiProfile(bool NminProfile, DateTime? startDT, DateTime? endDT, bool UseKT, bool UseBypass){
          // Unlike the serial-based reads, this frame carries no serial number. It contains the
          // code, the NminProfile flag byte, start, end, and the UseKT and UseBypass bytes; each
          // flag is written as 1 for true and 0 for false.
          int offsetBuf = 0;
          DataUtils.UInt16ToData((ushort)AccountCommand.ReadTiProfile, ref _buffer, ref offsetBuf, false);
          DataUtils.ByteToData(NminProfile ? (byte)1 : (byte) 0, ref _buffer, ref offsetBuf);
          DataUtils.DateTime1900ToData(startDT, ref _buffer, ref offsetBuf, false);
          DataUtils.DateTime1900ToData(endDT, ref _buffer, ref offsetBuf, false);
          DataUtils.ByteToData(UseKT ? (byte)1 : (byte)0, ref _buffer, ref offsetBuf);
          DataUtils.ByteToData(UseBypass ? (byte)1 : (byte)0, ref _buffer, ref offsetBuf);
          // выделяем для отправки только действительные данные
          byte[] buf = DataUtils.GetData(_buffer, 0, offsetBuf);
          return buf;

        }

        /// <summary>
        /// Декодирует ответ на команду chr = 14 Чтение профиля технического интерфейса
        /// </summary>
        /// <param name="cmnd"></param>
        /// <param name="cmndCode"></param>
        /// <param name="resultCode"></param>
        /// <param name="startDT"></param>
        /// <param name="endDT"></param>
        /// <param name="period"></param>
        /// <param name="profileChannels"></param>
        /// <returns></returns>
        public bool DecodeReadTiProfile(byte[] cmnd, out ResultCode cmndCode, out ResultCode resultCode,
          out DateTime? startDT, out DateTime? endDT, out ushort period, 
          out List<TiProfileChannelValues> profileChannels) {
          // The TI answer has no serial number between the answer code and the result byte. On
          // success it holds start, end and period, then channels whose flags are kept as raw
          // bytes and whose values are always doubles. There is no value-type byte and no
          // additional-values block per channel.
          cmndCode = ResultCode.OK;
          resultCode = ResultCode.OK;
          startDT = null; endDT = null;
          profileChannels = null;
          period = 0;
          int offsetBuf = 0;
          if (cmnd == null) return false;
          // код результата выполнения команды
          byte codeByte;
          if (!DataUtils.DataToByte(cmnd, ref offsetBuf, out codeByte)) return false;
          cmndCode = (ResultCode) codeByte;
          if (cmndCode != ResultCode.OK) return true;
          // код ответа
          if (!Common.CheckCommand(AccountCommandAnswer.ReadTiProfile, cmnd, ref offsetBuf)) return false;
          // результат выполнения чтения журнала
          if (!DataUtils.DataToByte(cmnd, ref offsetBuf, out codeByte)) return false;
          resultCode = (ResultCode) codeByte;
          if (resultCode != ResultCode.OK) return true;
          // результаты выполнения
          if (!DataUtils.DataToDateTime1900(cmnd, ref offsetBuf, false, out startDT)) return false;
          if (!DataUtils.DataToDateTime1900(cmnd, ref offsetBuf, false, out endDT)) return false;
          if (!DataUtils.DataToUInt16(cmnd, ref offsetBuf, false, out period)) return false;
          // количество прочитанных каналов профиля 
          byte cntChannelsIssue;
          if (!DataUtils.DataToByte(cmnd, ref offsetBuf, out cntChannelsIssue)) return false;
          profileChannels = new List<TiProfileChannelValues>();
          for (int i = 0; i < cntChannelsIssue; i++) {
            TiProfileChannelValues item = new TiProfileChannelValues();
            if (!DataUtils.DataToByte(cmnd, ref offsetBuf, out codeByte)) return false;
            item.ChannelType = (enum_Energy_Meter_ChannelType) codeByte;
            // A channel with CountValues 4 is read as one type byte, the ushort count, four flag
            // bytes, and four doubles, in that order.
            if (!DataUtils.DataToUInt16(cmnd, ref offsetBuf, false, out item.CountValues)) return false;
            for (int j = 0; j < item.CountValues; j++) {
              if (!DataUtils.DataToByte(cmnd, ref offsetBuf, out codeByte)) return false;
              item.ValuesFlags.Add(codeByte);
            }
            double valueDouble = 0;
            for (int j = 0; j < item.CountValues; j++) {
              if (!DataUtils.DataToDouble(cmnd, ref offsetBuf, false, out valueDouble)) return false;
              item.ValuesDouble.Add(valueDouble);
            }
            profileChannels.Add(item);
          }
          return true;
        }

        #endregion Чтение профиля технического интерфейса

        #region Чтение ТИ журнала
        /// <summary>
        /// Формирует команду chr = 16 Чтение ТИ журнала
        /// </summary>
        /// <param name="startDT"></param>
        /// <param name="endDT"></param>
        /// <param name="maxEvents"></param>
        /// <returns></returns>
        public byte[] CommandReadTiEvents(DateTime? startDT, DateTime? endDT, ushort maxEvents) {
          // No serial is sent: the frame is the code, start date, end date, and a ushort cap on
          // the number of events.
          int offsetBuf = 0;
          DataUtils.UInt16ToData((ushort)AccountCommand.ReadTiEvents, ref _buffer, ref offsetBuf, false);
          DataUtils.DateTime1900ToData(startDT, ref _buffer, ref offsetBuf, false);
          DataUtils.DateTime1900ToData(endDT, ref _buffer, ref offsetBuf, false);
          DataUtils.UInt16ToData(maxEvents, ref _buffer, ref offsetBuf, false);
          byte[] buf = DataUtils.GetData(_buffer, 0, offsetBuf);
          return buf;
        }

        /// <summary>
        /// Декодирует ответ на команду chr = 16 Чтение ТИ журнала
        /// </summary>
        /// <param name="cmnd"></param>
        /// <param name="cmndCode"></param>
        /// <param name="resultCode"></param>
        /// <param name="isNotFull"></param>
        /// <param name="events"></param>
        /// <returns></returns>
        public bool DecodeReadTiEvents(byte[] cmnd, out ResultCode cmndCode, out ResultCode resultCode, 
          out bool isNotFull, out Energy_Meter_Profile_Events_State events) {
          // events is created only after both result codes are OK, and isNotFull is read after
          // that. A record with a null date makes the whole decode return false, because
          // event_datetime cannot hold null.
          cmndCode = ResultCode.OK;
          resultCode= ResultCode.OK;
          isNotFull = false;
          events = null;
          int offsetBuf = 0;
          if (cmnd == null) return false;
          // код результата выполнения команды
          byte codeByte;
          if (!DataUtils.DataToByte(cmnd, ref offsetBuf, out codeByte)) return false;
          cmndCode = (ResultCode) codeByte;
          if (cmndCode != ResultCode.OK) return true;
          // код ответа
          if (!Common.CheckCommand(AccountCommandAnswer.ReadTiEvents, cmnd, ref offsetBuf)) return false;
          // результат выполнения чтения журнала
          if (!DataUtils.DataToByte(cmnd, ref offsetBuf, out codeByte)) return false;
          resultCode = (ResultCode) codeByte;
          if (resultCode != ResultCode.OK) return true;
          // результаты выполнения
          events = new Energy_Meter_Profile_Events_State();
          if (!DataUtils.DataToBool(cmnd, ref offsetBuf, out isNotFull)) return false;
          ushort cntItems;
          if (!DataUtils.DataToUInt16(cmnd, ref offsetBuf, false, out cntItems)) return false;
          // Each record is a date, an event code byte, an int32 meter-specific code and a wide
          // string. The string is read into a local so that the offset reaches the next record; it
          // is not stored in the item.
          for (int i = 0; i < cntItems; i++) {
            Event_struct item = new Event_struct();
            DateTime? dt = null;
            if (!DataUtils.DataToDateTime1900(cmnd, ref offsetBuf, false, out dt)) return false;
            if (dt == null) return false;
            item.event_datetime = dt.Value;
            if (!DataUtils.DataToByte(cmnd, ref offsetBuf, out codeByte)) return false;
            item.Event_code = (enum_Energy_Meter_Event_Code)codeByte;
            if (!DataUtils.DataToInt32(cmnd, ref offsetBuf, false, out item.MeterSpecificEventCode)) return false;
            string itemString=string.Empty;
            if (!Common.DataToWideString(cmnd, ref offsetBuf, 2, out itemString)) return false;
            events.Event_array.Add(item);
          }
          // определим искомый период
          events.date_start = DateTime.MinValue; events.date_end=DateTime.MaxValue;
          // The range scan uses MinValue and MaxValue as "not set yet" markers. For events at
          // 10:00, 08:00 and 12:00, the first pass sets both ends to 10:00, then the start drops
          // to 08:00 and the end rises to 12:00. With no events, date_start stays MinValue and
          // date_end stays MaxValue.
          for (int i = 0; i < events.Event_array.Count; i++) {
            if (events.date_start == DateTime.MinValue || events.date_start > events.Event_array[i].event_datetime) 
              events.date_start = events.Event_array[i].event_datetime;
            if (events.date_end == DateTime.MaxValue || events.date_end < events.Event_array[i].event_datetime)
              events.date_end = events.Event_array[i].event_datetime;
          }
          return true;
        }

        #endregion Чтение ТИ журнала

        #region Чтение ТИ архива показаний
        /// <summary>
        /// Формирует команду chr = 15 Чтение ТИ архива показаний
        /// </summary>
        /// <param name="startDT"></param>
        /// <param name="endDT"></param>
        /// <param name="UseKT"></param>
        /// <returns></returns>
        public byte[] CommandReadTiDrums(DateTime? startDT, DateTime? endDT, bool UseKT) {
          // Frame layout: code, start, end, and one UseKT byte (1 or 0). Unlike the serial-based
          // drum read, there is no serial, drum type or channel mask.
          int offsetBuf = 0;
          DataUtils.UInt16ToData((ushort)AccountCommand.ReadTiDrums, ref _buffer, ref offsetBuf, false);
          DataUtils.DateTime1900ToData(startDT, ref _buffer, ref offsetBuf, false);
          DataUtils.DateTime1900ToData(endDT, ref _buffer, ref offsetBuf, false);
          DataUtils.ByteToData(UseKT ? (byte)1 : (byte)0, ref _buffer, ref offsetBuf);
          byte[] buf = DataUtils.GetData(_buffer, 0, offsetBuf);
          return buf;
        }

        /// <summary>
        /// Декодирует ответ на команду chr = 15 Чтение ТИ архива показаний
        /// </summary>
        /// <param name="cmnd"></param>
        /// <param name="cmndCode"></param>
        /// <param name="resultCode"></param>
        /// <param name="drumValues"></param>
        /// <returns></returns>
        public bool DecodeReadTiDrums(byte[] cmnd, out ResultCode cmndCode, out ResultCode resultCode, 
          out  Energy_Meter_Drums_Container drumValues) {
          // Parses like the serial drum answer but without serial, refresh date or drum type.
          // After the two OK codes comes a snapshot count byte. Each snapshot has a non-null date
          // and a channel count byte, and each channel has a type byte, an extra byte, a double
          // value, a bool and a double consumption.
          cmndCode = ResultCode.OK;
          resultCode = ResultCode.OK;
          drumValues = null;
          int offsetBuf = 0;
          if (cmnd == null) return false;
          // код результата выполнения команды
          byte codeByte;
          if (!DataUtils.DataToByte(cmnd, ref offsetBuf, out codeByte)) return false;
          cmndCode = (ResultCode)codeByte;
          if (cmndCode != ResultCode.OK) return true;
          // код ответа
          if (!Common.CheckCommand(AccountCommandAnswer.ReadTiDrums, cmnd, ref offsetBuf)) return false;
          // результат выполнения чтения журнала
          if (!DataUtils.DataToByte(cmnd, ref offsetBuf, out codeByte)) return false;
          resultCode = (ResultCode)codeByte;
          if (resultCode != ResultCode.OK) return true;
          // Архив показаний контейнер
          drumValues = new Energy_Meter_Drums_Container();
          byte cntDrum;
          if (!DataUtils.DataToByte(cmnd, ref offsetBuf, out cntDrum)) return false;
          for (int i = 0; i < cntDrum; i++) {
            // один срез
            Energy_Meter_Drum item = new Energy_Meter_Drum();
            DateTime? itemDT;
            if (!DataUtils.DataToDateTime1900(cmnd, ref offsetBuf, false, out itemDT)) return false;
            if (itemDT == null) return false;
            item.Date_Check = itemDT.Value;
            byte cntChannels;
            if (!DataUtils.DataToByte(cmnd, ref offsetBuf, out cntChannels)) return false;
            for (int j = 0; j < cntChannels; j++) {
              // один канал
              Energy_Meter_Drum_Channel channel = new Energy_Meter_Drum_Channel();
              // The second byte of each channel is read into codeByte only to move the offset to
              // the double that follows; it is not stored in the channel.
              if (!DataUtils.DataToByte(cmnd, ref offsetBuf, out codeByte)) return false;
              channel.Drum_ChannelType = (enum_Energy_Meter_ChannelType)codeByte;
              if (!DataUtils.DataToByte(cmnd, ref offsetBuf, out codeByte)) return false;
              if (!DataUtils.DataToDouble(cmnd, ref offsetBuf, false, out channel.Drum_value)) return false;
              // The consumption-support flag is read into a local so the offset stays aligned.
              // This method does not return it, unlike the serial drum decoder.
              bool supportConsumption;
              if (!DataUtils.DataToBool(cmnd, ref offsetBuf, out supportConsumption)) return false;
              if (!DataUtils.DataToDouble(cmnd, ref offsetBuf, false, out channel.Interval_Consumption)) return false;
              item.DataByChannels.Add(channel);
            }
            drumValues.Drums_Array.Add(item);
          }
          // определим искомый период
          drumValues.Date_Start = DateTime.MinValue; drumValues.Date_End = DateTime.MaxValue;
          // Fills the container's range from the earliest and latest Date_Check. For snapshots
          // dated the 1st, 3rd and 2nd, Date_Start ends at the 1st and Date_End at the 3rd. With
          // no snapshots, they stay MinValue and MaxValue.
          for (int i = 0; i < drumValues.Drums_Array.Count; i++) {
            if (drumValues.Date_Start == DateTime.MinValue || drumValues.Date_Start > drumValues.Drums_Array[i].Date_Check)
              drumValues.Date_Start = drumValues.Drums_Array[i].Date_Check;
            if (drumValues.Date_End == DateTime.MaxValue || drumValues.Date_End < drumValues.Drums_Array[i].Date_Check)
              drumValues.Date_End = drumValues.Drums_Array[i].Date_Check;
          }
          return true;
        }
        #endregion Чтение ТИ архива показаний

        #region Чтение архива показаний
        /// <summary>
        /// Формирует команду chr = 10 Чтение архива показаний
        /// </summary>
        /// <returns></returns>
        public byte[] CommandReadDrums(string serialNumber, DateTime? startDT, DateTime? endDT,  
          enum_Energy_Meter_Drum_Type drumType, ushort channelMask) {
          // Frame layout: code, serial, start, end, the drum type narrowed to one byte, and the
          // ushort channel mask.
          int offsetBuf = 0;
          DataUtils.UInt16ToData((ushort)AccountCommand.ReadDrums, ref _buffer, ref offsetBuf, false);
          Common.WideStringToData(serialNumber, ref _buffer, ref offsetBuf);
          DataUtils.DateTime1900ToData(startDT, ref _buffer, ref offsetBuf, false);
          DataUtils.DateTime1900ToData(endDT, ref _buffer, ref offsetBuf, false);
          DataUtils.ByteToData((byte)drumType,ref _buffer, ref offsetBuf);
          DataUtils.UInt16ToData(channelMask, ref _buffer, ref offsetBuf, false);
          // выделяем для отправки только действительные данные
          byte[] buf = DataUtils.GetData(_buffer, 0, offsetBuf);
          return buf;
        }

        /// <summary>
        /// Декодирует ответ на команду chr = 10 Чтение архива показаний
        /// </summary>
        /// <param name="cmnd"></param>
        /// <param name="cmndCode"></param>
        /// <param name="serialNumber"></param>
        /// <param name="resultCode"></param>
        /// <param name="refreshDT"></param>
        /// <param name="drumValues"></param>
        /// <param name="supportConsumption"></param>
        /// <returns></returns>
        public bool DecodeReadDrums(byte[] cmnd, out ResultCode cmndCode, out string serialNumber, out ResultCode resultCode, 
          out DateTime? refreshDT, out  Energy_Meter_Drums_Container drumValues, out bool supportConsumption) {
          // supportConsumption starts as true and is overwritten by every channel read. After a
          // successful decode it holds the flag of the last channel of the last snapshot, and it
          // stays true when no channel was present.
          cmndCode=ResultCode.OK;
          serialNumber=string.Empty;
          resultCode=ResultCode.OK;
          refreshDT = null;
          drumValues = null;
          supportConsumption = true;
          int offsetBuf = 0;
          if(cmnd==null) return false;
          // код результата выполнения команды
          byte codeByte;
          if(!DataUtils.DataToByte(cmnd, ref offsetBuf, out codeByte)) return false;
          cmndCode = (ResultCode) codeByte;
          if(cmndCode!=ResultCode.OK) return true;
          // код ответа
          if(!Common.CheckCommand(AccountCommandAnswer.ReadDrums, cmnd, ref offsetBuf)) return false;
          // серийный номер
          if (!Common.DataToWideString(cmnd, ref offsetBuf, 1, out serialNumber)) return false;
          // результат выполнения чтения журнала
          if(!DataUtils.DataToByte(cmnd, ref offsetBuf, out codeByte)) return false;
          resultCode = (ResultCode) codeByte;
          if(resultCode!=ResultCode.OK) return true;
          // Архив показаний контейнер
          drumValues=new Energy_Meter_Drums_Container();
          // After the two OK codes the payload starts with the refresh date and one drum type
          // byte. The drum type is stored once on the container, not per snapshot.
          if (!DataUtils.DataToDateTime1900(cmnd, ref offsetBuf, false, out refreshDT)) return false;
          if(!DataUtils.DataToByte(cmnd,ref offsetBuf, out codeByte)) return false;
          drumValues.DrumType = (enum_Energy_Meter_Drum_Type) codeByte;
          byte cntDrum;
          if(!DataUtils.DataToByte(cmnd,ref offsetBuf, out cntDrum)) return false;
          for (int i = 0; i < cntDrum; i++) {
            // один срез
            Energy_Meter_Drum item=new Energy_Meter_Drum();
            DateTime? itemDT;
            if (!DataUtils.DataToDateTime1900(cmnd, ref offsetBuf, false, out itemDT)) return false;
            // A snapshot without a date makes the decode return false rather than being skipped,
            // because Date_Check is a plain DateTime.
            if (itemDT == null) return false;
            item.Date_Check = itemDT.Value;
            byte cntChannels;
            if (!DataUtils.DataToByte(cmnd, ref offsetBuf, out cntChannels)) return false;
            for (int j = 0; j < cntChannels; j++) {
              // один канал
              Energy_Meter_Drum_Channel channel=new Energy_Meter_Drum_Channel();
              if (!DataUtils.DataToByte(cmnd, ref offsetBuf, out codeByte)) return false;
              channel.Drum_ChannelType = (enum_Energy_Meter_ChannelType) codeByte;
              // The byte after the channel type is read without being stored, which keeps the
              // offset on the double value that follows.
              if (!DataUtils.DataToByte(cmnd, ref offsetBuf, out codeByte)) return false;
              if (!DataUtils.DataToDouble(cmnd, ref offsetBuf, false, out channel.Drum_value)) return false;
              if (!DataUtils.DataToBool(cmnd, ref offsetBuf, out supportConsumption)) return false;
              if (!DataUtils.DataToDouble(cmnd, ref offsetBuf, false, out channel.Interval_Consumption)) return false;
              item.DataByChannels.Add(channel);
            }
            drumValues.Drums_Array.Add(item);
          }
          // определим искомый период
          drumValues.Date_Start = DateTime.MinValue; drumValues.Date_End = DateTime.MaxValue;
          // The same MinValue/MaxValue scan as in the TI drum decoder sets the range from the
          // earliest and latest snapshot dates.
          for (int i = 0; i < drumValues.Drums_Array.Count; i++) {
            if (drumValues.Date_Start == DateTime.MinValue || drumValues.Date_Start > drumValues.Drums_Array[i].Date_Check)
              drumValues.Date_Start = drumValues.Drums_Array[i].Date_Check;
            if (drumValues.Date_End == DateTime.MaxValue || drumValues.Date_End < drumValues.Drums_Array[i].Date_Check)
              drumValues.Date_End = drumValues.Drums_Array[i].Date_Check;
          }
          return true;
        }
        #endregion Чтение архива показаний

        #region Старт/стоп трансляции данных качества
        /// <summary>
        /// Формирует команду chr = 7 Старт трансляции данных качества
        /// </summary>
        /// <param name="serialNumber"></param>
        /// <param name="StopDataTransmitOnDisconnect"></param>
        /// <returns></returns>
        public byte[] CommandStartReadQuaility(string serialNumber, bool StopDataTransmitOnDisconnect) {
          // Two overloads share this name. This one sends the ReadQuality code with a
          // stop-on-disconnect byte (1 for true). The other sends the ReadQuality2 code with a
          // ushort period in seconds. DecodeStartReadQuaility checks only the ReadQuality answer
          // code.
          int offsetBuf = 0;
          DataUtils.UInt16ToData((ushort)AccountCommand.ReadQuality, ref _buffer, ref offsetBuf, false);
          Common.WideStringToData(serialNumber, ref _buffer, ref offsetBuf);
          DataUtils.ByteToData(StopDataTransmitOnDisconnect == false ? (byte)0 : (byte)1, ref _buffer, ref offsetBuf);
          byte[] buf = DataUtils.GetData(_buffer, 0, offsetBuf);
          return buf;
        }

        /// <summary>
        /// Формирует команду chr = 17 Старт трансляции данных качества
        /// </summary>
        /// <param name="serialNumber"></param>
        /// <param name="Period_sec"></param>
        /// <returns></returns>
        public byte[] CommandStartReadQuaility(string serialNumber, ushort Period_sec) {
          // Choosing this overload changes the command code itself, not just an option. For
          // example, Period_sec 60 is written as a ushort right after the serial.
          int offsetBuf = 0;
          DataUtils.UInt16ToData((ushort)AccountCommand.ReadQuality2, ref _buffer, ref offsetBuf, false);
          Common.WideStringToData(serialNumber, ref _buffer, ref offsetBuf);
          DataUtils.UInt16ToData(Period_sec, ref _buffer, ref offsetBuf, false);
          byte[] buf = DataUtils.GetData(_buffer, 0, offsetBuf);
          return buf;
        }

        /// <summary>
        /// Декодирует ответ на Формирует команду chr = 7 Старт трансляции данных качества
        /// </summary>
        /// <param name="cmnd"></param>
        /// <param name="cmndCode"></param>
        /// <param name="resultCode"></param>
        /// <returns></returns>
        public bool DecodeStartReadQuaility(byte[] cmnd, out ResultCode cmndCode, out ResultCode resultCode) {
          // Parses a short acknowledgement: result byte, answer code, then the queueing result
          // byte. resultCode is returned as read even when it is not OK, because no payload
          // follows it.
          cmndCode=ResultCode.OK;
          resultCode=ResultCode.OK;
          int offsetBuf = 0;
          if(cmnd==null) return false;
          // код результата выполнения команды
          byte codeByte;
          if(!DataUtils.DataToByte(cmnd, ref offsetBuf, out codeByte)) return false;
          cmndCode = (ResultCode) codeByte;
          if(cmndCode!=ResultCode.OK) return true;
          // код ответа
          if(!Common.CheckCommand(AccountCommandAnswer.ReadQuality, cmnd, ref offsetBuf)) return false;
          // результат постановки команды в очередь
          if(!DataUtils.DataToByte(cmnd, ref offsetBuf, out codeByte)) return false;
          resultCode = (ResultCode) codeByte;
          return true;
        }

        /// <summary>
        /// Формирует команду chr = 8 Стоп трансляции данных качества
        /// </summary>
        /// <param name="serialNumber"></param>
        /// <returns></returns>
        public byte[] CommandStopReadQuality(string serialNumber) {
          // Only the command code and the serial are sent. DecodeStopReadQuality parses the answer
          // and checks the CancelReadQuality answer code.
          int offsetBuf = 0;
          DataUtils.UInt16ToData((ushort)AccountCommand.CancelReadQuality, ref _buffer, ref offsetBuf, false);
          Common.WideStringToData(serialNumber, ref _buffer, ref offsetBuf);
          byte[] buf = DataUtils.GetData(_buffer, 0, offsetBuf);
          return buf;
        }

        /// <summary>
        /// Декодирует ответ на chr = 8 Стоп трансляции данных качества
        /// </summary>
        /// <param name="cmnd"></param>
        /// <param name="cmndCode"></param>
        /// <param name="resultCode"></param>
        /// <returns></returns>
        public bool DecodeStopReadQuality(byte[] cmnd, out ResultCode cmndCode, out ResultCode resultCode) {
          // Same acknowledgement layout as the start answer. A false return means the frame was
          // too short or carried a different answer code.
          cmndCode = ResultCode.OK;
          resultCode = ResultCode.OK;
          int offsetBuf = 0;
          if (cmnd == null) return false;
          // код результата выполнения команды
          byte codeByte;
          if (!DataUtils.DataToByte(cmnd, ref offsetBuf, out codeByte)) return false;
          cmndCode = (ResultCode) codeByte;
          if (cmndCode != ResultCode.OK) return true;
          // код ответа
          if (!Common.CheckCommand(AccountCommandAnswer.CancelReadQuality, cmnd, ref offsetBuf)) return false;
          // результат постановки команды в очередь
          if (!DataUtils.DataToByte(cmnd, ref offsetBuf, out codeByte)) return false;
          resultCode = (ResultCode) codeByte;
          return true;
        }
        #endregion Старт/стоп трансляции данных качества

        #region Получить данные трансляции качества
        /// <summary>
        /// Декодирует ответ на callback 1 Получить данные трансляции качества
        /// </summary>
        /// <param name="cmnd"></param>
        /// <param name="cmndCode"></param>
        /// <param name="resultCode"></param>
        /// <param name="serial"></param>
        /// <param name="Dt"></param>
        /// <param name="quality"></param>
        /// <returns></returns>
        public bool DecodeReadQualityCallback1(byte[] cmnd, out ResultCode cmndCode, out ResultCode resultCode, out string serial, 
          out DateTime? Dt, out InstantaneousParameter[] quality) {
          // No Command method in this class builds a request for this frame. Its layout is: result
          // byte, callback answer code, serial, result byte, timestamp, a parameter count byte,
          // and for each parameter a type byte and a float.
          serial = string.Empty;
          Dt = null;
          quality = null;
          cmndCode = ResultCode.OK;
          resultCode = ResultCode.OK;
          int offsetBuf = 0;
          if (cmnd == null) return false;
          // код результата выполнения команды
          byte codeByte;
          if (!DataUtils.DataToByte(cmnd, ref offsetBuf, out codeByte)) return false;
          cmndCode = (ResultCode) codeByte;
          if (cmndCode!=ResultCode.OK) return true;
          // код ответа
          if(!Common.CheckCommand(AccountCommandAnswer.ReadQualityCallback1, cmnd, ref offsetBuf)) return false;
          // серийный номер
          if(!Common.DataToWideString(cmnd, ref offsetBuf, 1, out serial)) return false;
          // результат выполнения чтения журнала
          if(!DataUtils.DataToByte(cmnd, ref offsetBuf, out codeByte)) return false;
          resultCode = (ResultCode) codeByte;
          if(resultCode!=ResultCode.OK) return true;
          // результаты выполнения
          if(!DataUtils.DataToDateTime1900(cmnd, ref offsetBuf, false, out Dt)) return false;
          // количество прочитанных параметров качества
          if(!DataUtils.DataToByte(cmnd, ref offsetBuf, out codeByte)) return false;
          // The array is allocated from the count byte before any element is read. A count of 5
          // gives five elements; a short frame returns false with the array partly filled.
          // Elements are written in place through the array index.
          quality=new InstantaneousParameter[codeByte];
          for (int i = 0; i < quality.Length; i++) {
            if (!DataUtils.DataToByte(cmnd, ref offsetBuf, out codeByte)) return false;
            quality[i].ParameterType = (Energy_Meter_Quality.ParamType) codeByte;
            if(!DataUtils.DataToSingle(cmnd, ref offsetBuf, false,  out quality[i].ParameterValue)) return false;
          }
          return true;
        }

        /// <summary>
        /// Декодирует ответ на callback 2 Получить данные трансляции качества
        /// </summary>
        /// <param name="cmnd"></param>
        /// <param name="cmndCode"></param>
        /// <param name="serial"></param>
        /// <param name="resultCode"></param>
        /// <param name="tkDateTime"></param>
        /// <param name="meterDateTime"></param>
        /// <param name="quality"></param>
        /// <returns></returns>
        public bool DecodeReadQualityCallback2(byte[] cmnd, out ResultCode cmndCode, out ResultCode resultCode, out string serial,
          out DateTime? tkDateTime, out DateTime? meterDateTime, out InstantaneousParameter[] quality)
        {
          // Differs from the first callback in two ways: it carries two timestamps, and each
          // parameter has a presence byte before its value. A presence byte of 1 means a float
          // follows, 2 or 3 ends the decode with false, and any other value leaves ParameterValue
          // at its default and moves to the next parameter.
          serial = string.Empty;
          tkDateTime = null;
          meterDateTime = null;
          quality = null;
          cmndCode = ResultCode.OK;
          resultCode = ResultCode.OK;
          int offsetBuf = 0;
          if (cmnd == null) return false;
          // код результата выполнения команды
          byte codeByte;
          if (!DataUtils.DataToByte(cmnd, ref offsetBuf, out codeByte)) return false;
          cmndCode = (ResultCode)codeByte;
          if (cmndCode != ResultCode.OK) return true;
          // код ответа
          if (!Common.CheckCommand(AccountCommandAnswer.ReadQualityCallback2, cmnd, ref offsetBuf)) return false;
          // серийный номер
          if (!Common.DataToWideString(cmnd, ref offsetBuf, 1, out serial)) return false;
          // результат выполнения чтения журнала
          if (!DataUtils.DataToByte(cmnd, ref offsetBuf, out codeByte)) return false;
          resultCode = (ResultCode)codeByte;
          if (resultCode != ResultCode.OK) return true;
          // результаты выполнения
          if (!DataUtils.DataToDateTime1900(cmnd, ref offsetBuf, false, out tkDateTime)) return false;
          if (!DataUtils.DataToDateTime1900(cmnd, ref offsetBuf, false, out meterDateTime)) return false;
          // количество прочитанных параметров качества
          if (!DataUtils.DataToByte(cmnd, ref offsetBuf, out codeByte)) return false;
          // With count 2 and presence bytes 1 then 0, the first element gets its float and the
          // second keeps its default value. Each element consumes two or six bytes accordingly.
          quality = new InstantaneousParameter[codeByte];
          for (int i = 0; i < quality.Length; i++) {
            if (!DataUtils.DataToByte(cmnd, ref offsetBuf, out codeByte)) return false;
            quality[i].ParameterType = (Energy_Meter_Quality.ParamType)codeByte;
            if (!DataUtils.DataToByte(cmnd, ref offsetBuf, out codeByte)) return false;
            if (codeByte == 1)
            {
              if (!DataUtils.DataToSingle(cmnd, ref offsetBuf, false, out quality[i].ParameterValue)) return false;
            }
            else
              if (codeByte == 2)
              {
                return false;
              }
              else
                if (codeByte == 3)
                  return false;
          }
          return true;
        }
        #endregion Получить данные трансляции качества

        #region Чтение журнала событий

        /// <summary>
        /// Формирует команду chr = 11 Чтение журнала событий
        /// </summary>
        /// <returns></returns>
        public byte[] CommandReadEvents(string serialNumber, DateTime? startDT, DateTime? endDT,  ushort maxEvents) {
          // Same layout as the link history request apart from the command code: code, serial,
          // start, end, and a ushort event limit.
          int offsetBuf = 0;
          DataUtils.UInt16ToData((ushort)AccountCommand.ReadEvents, ref _buffer, ref offsetBuf, false);
          Common.WideStringToData(serialNumber, ref _buffer, ref offsetBuf);
          DataUtils.DateTime1900ToData(startDT, ref _buffer, ref offsetBuf, false);
          DataUtils.DateTime1900ToData(endDT, ref _buffer, ref offsetBuf, false);
          DataUtils.UInt16ToData(maxEvents, ref _buffer, ref offsetBuf, false);
          // выделяем для отправки только действительные данные
          byte[] buf = DataUtils.GetData(_buffer, 0, offsetBuf);
          return buf;
        }

        /// <summary>
        /// Декодирует ответ на команду chr = 11 Чтение журнала событий
        /// </summary>
        /// <param name="cmnd"></param>
        /// <param name="cmndCode"></param>
        /// <param name="serialNumber"></param>
        /// <param name="resultCode"></param>
        /// <param name="refreshDT"></param>
        /// <param name="events"></param>
        /// <returns></returns>
        public bool DecodeReadEvents(byte[] cmnd, out ResultCode cmndCode, out string serialNumber, 
          out ResultCode resultCode, out DateTime? refreshDT, out bool isNotFull, out Energy_Meter_Profile_Events_State events) {
          // Extends the TI journal layout in two places: a serial follows the answer code, and a
          // refresh date comes before isNotFull. The answer code checked is ReadJournal.
          cmndCode=ResultCode.OK;
          serialNumber=string.Empty;
          resultCode=ResultCode.OK;
          refreshDT = null;
          isNotFull = false;
          events = null;
          int offsetBuf = 0;
          if(cmnd==null) return false;
          // код результата выполнения команды
          byte codeByte;
          if(!DataUtils.DataToByte(cmnd, ref offsetBuf, out codeByte)) return false;
          cmndCode = (ResultCode) codeByte;
          if(cmndCode!=ResultCode.OK) return true;
          // код ответа
          if(!Common.CheckCommand(AccountCommandAnswer.ReadJournal, cmnd, ref offsetBuf)) return false;
          // серийный номер
          if (!Common.DataToWideString(cmnd, ref offsetBuf, 1, out serialNumber)) return false;
          // результат выполнения чтения журнала
          if(!DataUtils.DataToByte(cmnd, ref offsetBuf, out codeByte)) return false;
          resultCode = (ResultCode) codeByte;
          if(resultCode!=ResultCode.OK) return true;
          // результаты выполнения
          events=new Energy_Meter_Profile_Events_State();
          if (!DataUtils.DataToDateTime1900(cmnd, ref offsetBuf, false, out refreshDT)) return false;
          if (!DataUtils.DataToBool(cmnd, ref offsetBuf, out isNotFull)) return false;
          ushort cntItems;
          if(!DataUtils.DataToUInt16(cmnd,ref offsetBuf, false, out cntItems)) return false;
          for (int i = 0; i < cntItems; i++) {
            Event_struct item=new Event_struct();
            DateTime? dt=null;
            if (!DataUtils.DataToDateTime1900(cmnd, ref offsetBuf, false, out dt)) return false;
            // A null event date aborts with false, leaving events partly filled and the range
            // fields not yet set.
            if (dt == null) return false;
            item.event_datetime = dt.Value;
            if(!DataUtils.DataToByte(cmnd, ref offsetBuf, out codeByte)) return false;
            item.Event_code=(enum_Energy_Meter_Event_Code) codeByte;
            if(!DataUtils.DataToInt32(cmnd, ref offsetBuf, false, out item.MeterSpecificEventCode)) return false;
            string itemString=string.Empty;
            if (!Common.DataToWideString(cmnd, ref offsetBuf, 2, out itemString)) return false;
            events.Event_array.Add(item);
          }
          // определим искомый период
          events.date_start = DateTime.MinValue; events.date_end=DateTime.MaxValue;
          // Same range scan as the TI journal: the earliest and latest event dates become
          // date_start and date_end, and an empty journal keeps MinValue and MaxValue.
          for (int i = 0; i < events.Event_array.Count; i++) {
            if (events.date_start == DateTime.MinValue || events.date_start > events.Event_array[i].event_datetime) 
              events.date_start = events.Event_array[i].event_datetime;
            if (events.date_end == DateTime.MaxValue || events.date_end < events.Event_array[i].event_datetime)
              events.date_end = events.Event_array[i].event_datetime;
          }
          return true;
        }
        #endregion Чтение журнала событий

        #region Обновить данные
        /// <summary>
        /// Формирует команду chr = 12 Обновить данные
        /// </summary>
        /// <returns></returns>
        public byte[] CommandRefreshData(string serialNumber, DateTime? startDT, DateTime? endDT) {
          // Frame layout: code, serial, start and end; no count or mask follows.
          int offsetBuf = 0;
          DataUtils.UInt16ToData((ushort)AccountCommand.RefreshData, ref _buffer, ref offsetBuf, false);
          Common.WideStringToData(serialNumber, ref _buffer, ref offsetBuf);
          DataUtils.DateTime1900ToData(startDT, ref _buffer, ref offsetBuf, false);
          DataUtils.DateTime1900ToData(endDT, ref _buffer, ref offsetBuf, false);
          // выделяем для отправки только действительные данные
          byte[] buf = DataUtils.GetData(_buffer, 0, offsetBuf);
          return buf;
        }

        /// <summary>
        /// Декодирует ответ на команду chr = 12 Обновить данные
        /// </summary>
        /// <param name="cmnd"></param>
        /// <param name="cmndCode"></param>
        /// <param name="serialNumber"></param>
        /// <param name="resultCode"></param>
        /// <returns></returns>
        public bool DecodeRefreshData(byte[] cmnd, out ResultCode cmndCode, out string serialNumber, 
          out ResultCode resultCode) {
          // This answer has no payload. After the answer code and serial, the final result byte is
          // returned as resultCode whatever its value.
          cmndCode=ResultCode.OK;
          serialNumber=string.Empty;
          resultCode=ResultCode.OK;
          int offsetBuf = 0;
          if(cmnd==null) return false;
          // код результата выполнения команды
          byte codeByte;
          if(!DataUtils.DataToByte(cmnd, ref offsetBuf, out codeByte)) return false;
          cmndCode = (ResultCode) codeByte;
          if(cmndCode!=ResultCode.OK) return true;
          // код ответа
          if(!Common.CheckCommand(AccountCommandAnswer.RefreshData, cmnd, ref offsetBuf)) return false;
          // серийный номер
          if (!Common.DataToWideString(cmnd, ref offsetBuf, 1, out serialNumber)) return false;
          // результат выполнения чтения журнала
          if(!DataUtils.DataToByte(cmnd, ref offsetBuf, out codeByte)) return false;
          resultCode = (ResultCode) codeByte;
          if(resultCode!=ResultCode.OK) return true;
          return true;
        }
        #endregion Обновить данные

        #region Команды синхронизации XML файла сервера доменов
        /// <summary>
        /// Формирует команду chr = 18 Синхронизация XML файла сервера доменов
        /// </summary>
        /// <param name="xmlBinData"></param>
        /// <returns></returns>
        public byte[] CommandSyncXmlDesc(byte[] xmlBinData) {
          // Null input is sent as an empty array rather than compressed, giving a length of zero.
          // The compressed length is narrowed to ushort, so the length prefix matches the appended
          // bytes only while the compressed data stays under 65536 bytes.
          byte[] compressData = ((xmlBinData != null) ? Common.CompressData(xmlBinData, 0, xmlBinData.Length) :
            new byte[0]);
          int offsetBuf = 0;
          // Frame layout: code, a fixed byte 1, the ushort length of the compressed data, and the
          // compressed bytes.
          DataUtils.UInt16ToData((ushort)AccountCommand.SyncCompressXmlData, ref _buffer, ref offsetBuf, false);
          DataUtils.ByteToData(1, ref _buffer, ref offsetBuf);
          DataUtils.UInt16ToData((ushort)compressData.Length, ref _buffer, ref offsetBuf, false);
          DataUtils.ArrayToData(compressData, 0, ref _buffer, ref offsetBuf, compressData.Length);
          byte[] buf = DataUtils.GetData(_buffer, 0, offsetBuf);
          return buf;
        }

        /// <summary>
        /// Декодирует ответ на chr = 18 Синхронизация XML файла сервера доменов
        /// </summary>
        /// <param name="cmnd"></param>
        /// <param name="cmndCode"></param>
        /// <param name="resultCode"></param>
        /// <returns></returns>
        public bool DecodeSyncXmlDesc(byte[] cmnd, out ResultCode cmndCode, out ResultCode resultCode) {
          // Acknowledgement layout: result byte, answer code, then the queueing result, which is
          // returned as read.
          cmndCode=ResultCode.OK;
          resultCode=ResultCode.OK;
          int offsetBuf = 0;
          if(cmnd==null) return false;
          // код результата выполнения команды
          byte codeByte;
          if(!DataUtils.DataToByte(cmnd, ref offsetBuf, out codeByte)) return false;
          cmndCode = (ResultCode) codeByte;
          if(cmndCode!=ResultCode.OK) return true;
          // код ответа
          if(!Common.CheckCommand(AccountCommandAnswer.SyncCompressXmlData, cmnd, ref offsetBuf)) return false;
          // результат постановки команды в очередь
          if(!DataUtils.DataToByte(cmnd, ref offsetBuf, out codeByte)) return false;
          resultCode = (ResultCode) codeByte;
          return true;
        }
        #endregion Команды синхронизации XML файла сервера доменов

        #region Команды получения хеша XML файла сервера доменов
        /// <summary>
        /// Формирует команду chr = 19 Получения хеша XML файла сервера доменов
        /// </summary>
        /// <returns></returns>
        public byte[] CommandGetXmlDescHash() {
          // The request consists of the command code alone.
          int offsetBuf = 0;
          DataUtils.UInt16ToData((ushort)AccountCommand.GetXmlDescHash, ref _buffer, ref offsetBuf, false);
          byte[] buf = DataUtils.GetData(_buffer, 0, offsetBuf);
          return buf;
        }

        /// <summary>
        /// Декодирует ответ на chr = 19 Получения хеша XML файла сервера доменов
        /// </summary>
        /// <param name="cmnd"></param>
        /// <param name="cmndCode"></param>
        /// <param name="resultCode"></param>
        /// <param name="hash"></param>
        /// <returns></returns>
        public bool DecodeGetXmlDescHash(byte[] cmnd, out ResultCode cmndCode, out ResultCode resultCode, out string hash) {
          // hash stays null on every early return, including a non-OK result. On success, a ushort
          // count precedes the hash text and is passed to DataToString as the length to read.
          cmndCode=ResultCode.OK;
          resultCode=ResultCode.OK;
          hash = null;
          int offsetBuf = 0;
          if(cmnd==null) return false;
          // код результата выполнения команды
          byte codeByte;
          if(!DataUtils.DataToByte(cmnd, ref offsetBuf, out codeByte)) return false;
          cmndCode = (ResultCode) codeByte;
          if(cmndCode!=ResultCode.OK) return true;
          // код ответа
          if(!Common.CheckCommand(AccountCommandAnswer.GetXmlDescHash, cmnd, ref offsetBuf)) return false;
          // результат постановки команды в очередь
          if(!DataUtils.DataToByte(cmnd, ref offsetBuf, out codeByte)) return false;
          resultCode = (ResultCode) codeByte;
          if (resultCode != ResultCode.OK) return true;
          ushort cnt;
          if (!DataUtils.DataToUInt16(cmnd, ref offsetBuf, false, out cnt)) return false;
          if (!DataUtils.DataToString(cmnd, ref offsetBuf, cnt, out hash)) return false;
          return true;
        }
        #endregion Команды получения хеша XML файла сервера доменов
        
        #region Команды получения/отправки информации по потребителям
        /// <summary>
        /// Формирует команду chr = 20: ReadConsumerPower (Чтение состояние управления потребителей)
        /// </summary>
        /// <param name="compress"></param>
        /// <param name="maxCount"></param>
        /// <param name="meterList"></param>
        /// <returns></returns>
        public byte[] CommandReadConsumerPower(bool compress, ushort maxCount, MeterCommandParams[]
          meterList) {
          // Frame layout: code, compress flag, then the compressible part. That part holds the
          // ushort maxCount and the ushort meter count, and for each meter an int32 id, two
          // 2000-based dates, a ushort count of command ids, and the ids as int32.
          int offsetBuf = 0;
          // код комады
          DataUtils.UInt16ToData((ushort)AccountCommand.ReadConsumerPower, ref _buffer, ref offsetBuf, false);
          // compress flag
          DataUtils.BoolToData(compress, ref _buffer, ref offsetBuf);
          // startCompress marks the first byte after the flag. When compress is set, everything
          // from here to the end is compressed in place, while the code and the flag stay
          // readable.
          int startCompress = offsetBuf;
          //maxCount
          DataUtils.UInt16ToData(maxCount, ref _buffer, ref offsetBuf, false);
          // кол-во счетчиков
          ushort lenMeters = (ushort)DataUtils.Length(meterList);
          // The meter count is narrowed to ushort, and the loop runs to the narrowed value. A list
          // of 70000 meters would be written as 4464, and only that many entries follow.
          DataUtils.UInt16ToData(lenMeters, ref _buffer, ref offsetBuf, false);
          for (int i = 0; i < lenMeters; i++)
          {
            // ID счетчика
            DataUtils.Int32ToData(meterList[i].MeterID, ref _buffer, ref offsetBuf, false);
            // начало периода
            DataUtils.DateTime2000ToData(meterList[i].StartDT, ref _buffer, ref offsetBuf, false);
            // конец периода
            DataUtils.DateTime2000ToData(meterList[i].EndDT, ref _buffer, ref offsetBuf, false);
            // кол-во состояний
            ushort lenState = (ushort)DataUtils.Length(meterList[i].CommandIDList);
            // The per-meter id count is narrowed to ushort in the same way, so the count written
            // always matches the ids that follow.
            DataUtils.UInt16ToData(lenState, ref _buffer, ref offsetBuf, false);
            for (int j = 0; j < lenState; j++)
            {
              DataUtils.Int32ToData(meterList[i].CommandIDList[j], ref _buffer, ref offsetBuf, false);
            }// for j
          }// for i
          // compress test
          if(compress)
            Common.CompressCommand(ref _buffer, ref offsetBuf, startCompress, offsetBuf - startCompress, false);
          // выделяем для отправки только действительные данные
          return DataUtils.GetData(_buffer, 0, offsetBuf);
        }

        /// <summary>
        /// Декодирует AccountCommandAnswer.ReadConsumerPower (Чтение состояния управления потребителей)
        /// </summary>
        /// <param name="cmnd"></param>
        /// <param name="overflow"></param>
        /// <param name="meterPowerList"></param>
        /// <returns></returns>
        public bool DecodeReadConsumerPower(byte[] cmnd, out bool overflow,
          out ConsumerPowerManagementStore[] meterPowerList){
          // This answer has no leading result byte: it starts with the ushort answer code, and any
          // other code returns false. When the compress flag is set, DecompressCommand receives
          // cmnd and offsetBuf by ref, and the rest of the parse reads from whatever array and
          // offset it leaves.
          overflow = false;
          meterPowerList = null;
          if (cmnd == null)
            return false;
          int offsetBuf = 0;
          ushort codeComand = 0;
          // проверка команды
          if (!DataUtils.DataToUInt16(cmnd, ref offsetBuf, false, out codeComand) ||
              codeComand != (ushort)AccountCommandAnswer.ReadConsumerPower)
            return false;
          bool compress = false;
          // Получить компрессор
          if(!DataUtils.DataToBool(cmnd, ref offsetBuf, out compress))
            return false;
          // Распаковать массив
          if (compress && !Common.DecompressCommand(ref cmnd, ref offsetBuf, false))
            return false;
          // Получить переполнение
          if (!DataUtils.DataToBool(cmnd, ref offsetBuf, out overflow))
            return false;
          ushort lenMeter = 0;
          // Получить кол-во записей
          if (!DataUtils.DataToUInt16(cmnd, ref offsetBuf, false, out lenMeter))
            return false;
          // The array is allocated from the record count before parsing. A false return can leave
          // the trailing elements at their default; each record is parsed by
          // ConsumerPower.DataToConsumerPower.
          meterPowerList = new ConsumerPowerManagementStore[lenMeter];
          for (int i = 0; i < lenMeter; i++ )
          {
            if (!Quarerio.Energy.PLC.IO.ConsumerPower.DataToConsumerPower(cmnd, ref offsetBuf, false, out meterPowerList[i]))
              return false;
          }
          return true;
        }

        /// <summary>
        /// Формирует команду chr = 21: AddMeterDirectCommands (Добавить команду на управления потребителя)
        /// </summary>
        /// <param name="commands"></param>
        /// <returns></returns>
        public byte[] CommandAddMeterDirectCommands(ConsumerMeterDirectCommandsStore commands){
          // The command store is written by CommandStore.CommandsStoreToData right after the code;
          // this frame has no compress flag.
          int offsetBuf = 0;
          DataUtils.UInt16ToData((ushort)AccountCommand.AddMeterDirectCommands, ref _buffer, ref offsetBuf, false);
          Quarerio.Energy.PLC.IO.CommandStore.CommandsStoreToData(commands, ref _buffer, ref offsetBuf, false);
          // выделяем для отправки только действительные данные
          return DataUtils.GetData(_buffer, 0, offsetBuf);
        }

        /// <summary>
        /// Декодирует AccountCommandAnswer.AddMeterDirectCommands (Echo команды)
        /// </summary>
        /// <param name="cmnd"></param>
        /// <param name="commandResult"></param>
        /// <returns></returns>
        public bool DecodeAddMeterDirectCommands(byte[] cmnd, out CommandResult commandResult){
          // commandResult starts as Fail, so every false return leaves a failure value. The answer
          // is the ushort answer code followed by one result byte, which is cast to CommandResult.
          commandResult = CommandResult.Fail;
          if (cmnd == null)
            return false;
          int offsetBuf = 0;
          ushort codeComand = 0;
          // проверка команды
          if (!DataUtils.DataToUInt16(cmnd, ref offsetBuf, false, out codeComand) ||
              codeComand != (ushort) AccountCommandAnswer.AddMeterDirectCommands)
            return false;
          byte result = 0;
          // код выолнения
          if (!DataUtils.DataToByte(cmnd, ref offsetBuf, out result))
            return false;
          commandResult = (CommandResult)result;
          return true;
        }

        /// <summary>
        /// Формирует команду chr = 22 ReadTariffStore 
        /// </summary>
        /// <param name="compress"></param>
        /// <param name="maxCount"></param>
        /// <param name="meterList"></param>
        /// <returns></returns>
        public byte[] CommandReadTariffStore(bool compress, ushort maxCount, Quarerio.Energy.PLC.DM.Protocol.MeterParams[] meterList){
          // Same framing as the consumer power read, including compression starting right after
          // the flag. Each meter carries only its id and two 2000-based dates, with no command id
          // list.
          int offsetBuf = 0;
          // код комады
          DataUtils.UInt16ToData((ushort)AccountCommand.ReadTariffStore, ref _buffer, ref offsetBuf, false);
          // compress flag
          DataUtils.BoolToData(compress, ref _buffer, ref offsetBuf);
          int startCompress = offsetBuf;
          //maxCount
          DataUtils.UInt16ToData(maxCount, ref _buffer, ref offsetBuf, false);
          // кол-во счетчиков
          ushort lenMeters = (ushort)DataUtils.Length(meterList);
          DataUtils.UInt16ToData(lenMeters, ref _buffer, ref offsetBuf, false);
          for (int i = 0; i < lenMeters; i++)
          {
            // ID счетчика
            DataUtils.Int32ToData(meterList[i].MeterID, ref _buffer, ref offsetBuf, false);
            // начало периода
            DataUtils.DateTime2000ToData(meterList[i].StartDT, ref _buffer, ref offsetBuf, false);
            // конец периода
            DataUtils.DateTime2000ToData(meterList[i].EndDT, ref _buffer, ref offsetBuf, false);
          }// for i
          // compress test
          if (compress)
            Common.CompressCommand(ref _buffer, ref offsetBuf, startCompress, offsetBuf - startCompress, false);
          // выделяем для отправки только действительные данные
          return DataUtils.GetData(_buffer, 0, offsetBuf);
        }

        /// <summary>
        /// Декодирует AccountCommandAnswer.ReadTariffStore (Чтение тарифных сеток)
        /// </summary>
        /// <param name="cmnd"></param>
        /// <param name="overflow"></param>
        /// <param name="meterTariffList"></param>
        /// <returns></returns>
        public bool DecodeReadTariffStore(byte[] cmnd, out bool overflow,
          out ConsumerMeterTariffStore[] meterTariffList){
          // Mirrors the consumer power decode: answer code check, compress flag, optional in-place
          // decompression, overflow flag, and ushort record count. Each record is parsed by
          // TariffStore.DataToTariffStore.
          overflow = false;
          meterTariffList = null;
          if (cmnd == null)
            return false;
          int offsetBuf = 0;
          ushort codeComand = 0;
          // проверка команды
          if (!DataUtils.DataToUInt16(cmnd, ref offsetBuf, false, out codeComand) ||
              codeComand != (ushort)AccountCommandAnswer.ReadTariffStore)
            return false;
          bool compress = false;
          // Получить компрессор
          if (!DataUtils.DataToBool(cmnd, ref offsetBuf, out compress))
            return false;
          // Распаковать массив
          if (compress  && !Common.DecompressCommand(ref cmnd, ref offsetBuf, false))
            return false;
          // Получить переполнение
          if (!DataUtils.DataToBool(cmnd, ref offsetBuf, out overflow))
            return false;
          ushort lenMeter = 0;
          // Получить кол-во записей
          if (!DataUtils.DataToUInt16(cmnd, ref offsetBuf, false, out lenMeter))
            return false;
          meterTariffList = new ConsumerMeterTariffStore[lenMeter];
          for (int i = 0; i < lenMeter; i++)
          {
            if (!Quarerio.Energy.PLC.IO.TariffStore.DataToTariffStore(cmnd, ref offsetBuf, false, out meterTariffList[i]))
              return false;
          }
          return true;
        }


        /// <summary>
        /// Формирует команду chr = 23 ReadMeterDirectCommands (Чтение очереди команд для прямого подключения)
        /// </summary>
        /// <param name="compress"></param>
        /// <param name="maxCount"></param>
        /// <param name="meterList"></param>
        /// <returns></returns>
        public byte[] CommandReadMeterDirectCommandsStore(bool compress, ushort maxCount, MeterCommandParams[] meterList)
        {
          // The byte layout matches the consumer power read exactly, including the per-meter
          // command id lists and compression after the flag; only the command code differs.
          int offsetBuf = 0;
          // код комады
          DataUtils.UInt16ToData((ushort)AccountCommand.ReadDirectCommandStore, ref _buffer, ref offsetBuf, false);
          // compress flag
          DataUtils.BoolToData(compress, ref _buffer, ref offsetBuf);
          int startCompress = offsetBuf;
          //maxCount
          DataUtils.UInt16ToData(maxCount, ref _buffer, ref offsetBuf, false);
          // кол-во счетчиков
          ushort lenMeters = (ushort)DataUtils.Length(meterList);
          DataUtils.UInt16ToData(lenMeters, ref _buffer, ref offsetBuf, false);
          for (int i = 0; i < lenMeters; i++)
          {
            // ID счетчика
            DataUtils.Int32ToData(meterList[i].MeterID, ref _buffer, ref offsetBuf, false);
            // начало периода
            DataUtils.DateTime2000ToData(meterList[i].StartDT, ref _buffer, ref offsetBuf, false);
            // конец периода
            DataUtils.DateTime2000ToData(meterList[i].EndDT, ref _buffer, ref offsetBuf, false);
            // кол-во состояний
            ushort lenState = (ushort)DataUtils.Length(meterList[i].CommandIDList);
            DataUtils.UInt16ToData(lenState, ref _buffer, ref offsetBuf, false);
            for (int j = 0; j < lenState; j++)
            {
              DataUtils.Int32ToData(meterList[i].CommandIDList[j], ref _buffer, ref offsetBuf, false);
            }// for j
          }// for i
          // compress test
          if (compress)
            Common.CompressCommand(ref _buffer, ref offsetBuf, startCompress, offsetBuf - startCompress, false);
          // выделяем для отправки только действительные данные
          return DataUtils.GetData(_buffer, 0, offsetBuf);
        }

        /// <summary>
        /// Декодирует AccountCommandAnswer.ReadCommandStore (Декодирование ответа)
        /// </summary>
        /// <param name="cmnd"></param>
        /// <param name="overflow"></param>
        /// <param name="meterCommandList"></param>
        /// <returns></returns>
        public bool DecodeReadDirectCommandStore(byte[] cmnd, out bool overflow,
          out ConsumerMeterDirectCommandsStore[] meterCommandList){
          // Accepts only the ReadCommandStore answer code. Otherwise it follows the same compress,
          // overflow and count steps as the other store reads, parsing each record with
          // CommandStore.DataToCommandsStore.
          overflow = false;
          meterCommandList = null;
          if (cmnd == null)
            return false;
          int offsetBuf = 0;
          ushort codeComand = 0;
          // проверка команды
          if (!DataUtils.DataToUInt16(cmnd, ref offsetBuf, false, out codeComand) ||
              codeComand != (ushort)AccountCommandAnswer.ReadCommandStore)
            return false;
          bool compress = false;
          // Получить компрессор
          if (!DataUtils.DataToBool(cmnd, ref offsetBuf, out compress))
            return false;
          // Распаковать массив
          if (compress && !Common.DecompressCommand(ref cmnd, ref offsetBuf, false))
            return false;
          // Получить переполнение
          if (!DataUtils.DataToBool(cmnd, ref offsetBuf, out overflow))
            return false;
          ushort lenMeter = 0;
          // Получить кол-во записей
          if (!DataUtils.DataToUInt16(cmnd, ref offsetBuf, false, out lenMeter))
            return false;
          meterCommandList = new ConsumerMeterDirectCommandsStore[lenMeter];
          for (int i = 0; i < lenMeter; i++)
          {
            if (!Quarerio.Energy.PLC.IO.CommandStore.DataToCommandsStore(cmnd, ref offsetBuf, false, out meterCommandList[i]))
              return false;
          }
          return true;
        }

        /// <summary>
        /// Формирует команду chr = 24 AddPowerCommands (Добавить команду на  управления потребителя)
        /// </summary>
        /// <param name="commands"></param>
        /// <returns></returns>
        public byte[] CommandAddPowerCommands(ConsumerPowerManagementStore commands){
          // The power management store is written by ConsumerPower.ConsumerPowerToData right after
          // the code, with no compress flag.
          int offsetBuf = 0;
          DataUtils.UInt16ToData((ushort)AccountCommand.AddPowerCommands, ref _buffer, ref offsetBuf, false);
          Quarerio.Energy.PLC.IO.ConsumerPower.ConsumerPowerToData(commands, ref _buffer, ref offsetBuf, false);
          // выделяем для отправки только действительные данные
          return DataUtils.GetData(_buffer, 0, offsetBuf);
        }

        /// <summary>
        /// Декодирует AccountCommand.AddPowerCommands (Echo команды)
        /// </summary>
        /// <param name="cmnd"></param>
        /// <param name="commandResult"></param>
        /// <returns></returns>
        public bool DecodeAddPowerCommands(byte[] cmnd, out CommandResult commandResult){
          // Same echo layout as the direct commands answer: the ushort answer code
          // (AddPowerCommands) and one result byte. commandResult stays Fail on any false return.
          commandResult = CommandResult.Fail;
          if (cmnd == null)
            return false;
          int offsetBuf = 0;
          ushort codeComand = 0;
          // проверка команды
          if (!DataUtils.DataToUInt16(cmnd, ref offsetBuf, false, out codeComand) ||
              codeComand != (ushort)AccountCommandAnswer.AddPowerCommands)
            return false;
          byte result = 0;
          // код выолнения
          if (!DataUtils.DataToByte(cmnd, ref offsetBuf, out result))
            return false;
          commandResult = (CommandResult) result;
          return true;
        }

        /// <summary>
        /// Формирует команду chr = 25 PollMeterNow (Немедленный опрос)
        /// </summary>
        /// <param name="serialNumber"></param>
        /// <param name="pollData"></param>
        /// <returns></returns>
        public byte[] CommandPollMeterNow(string serialNumber, byte[] pollData){
          // Frame layout: code, serial, a ushort length, and the raw poll bytes. A null pollData
          // writes length 0 and appends nothing.
          int offsetBuf = 0;
          // код комады
          DataUtils.UInt16ToData((ushort)AccountCommand.PollMeterNow, ref _buffer, ref offsetBuf, false);
          // serialNumber
          Common.WideStringToData(serialNumber, ref _buffer, ref offsetBuf);
          // Длинна пакета
          int len = (pollData != null) ? pollData.Length : 0;
          // The length is narrowed to ushort while the full array is appended. For example, 70000
          // bytes would be announced as 4464, so pollData must stay under 65536 bytes for the
          // prefix to match.
          DataUtils.UInt16ToData((ushort)len, ref _buffer, ref offsetBuf, false);
          // данные опроса
          if (len > 0)
            DataUtils.ArrayToData(pollData, 0, ref _buffer, ref offsetBuf, len);
          // выделяем для отправки только действительные данные
          byte[] buf = DataUtils.GetData(_buffer, 0, offsetBuf);
          return buf;
        }

        /// <summary>
        /// Декодирует AccountCommand.PollMeterNow (Echo команды)
        /// </summary>
        /// <param name="cmnd"></param>
        /// <param name="commandResult"></param>
        /// <returns></returns>
        public bool DecodePollMeterNow(byte[] cmnd, out CommandResult commandResult){
          // Accepts only the PollMeterNowCommand answer code, then reads one result byte into
          // commandResult; commandResult remains Fail when the method returns false.
          commandResult = CommandResult.Fail;
          if (cmnd == null)
            return false;
          int offsetBuf = 0;
          ushort codeComand = 0;
          // проверка команды
          if (!DataUtils.DataToUInt16(cmnd, ref offsetBuf, false, out codeComand) ||
              codeComand != (ushort)AccountCommandAnswer.PollMeterNowCommand)
            return false;
          byte result = 0;
          // код выолнения
          if (!DataUtils.DataToByte(cmnd, ref offsetBuf, out result))
            return false;
          commandResult = (CommandResult) result;
          return true;
        }
        #endregion Команды получения/отправки информации по потребителям
        
        #region Функции, используемые при инициализации учетной записи
        /// <summary>
        /// Коэффициенты трансформации (TransformKoeff)
        /// </summary>
        /// <param name="transformKoeff"></param>
        /// <param name="data"></param>
        /// <param name="offset"></param>
        private void TransformKoeffToData(TransformKoeff transformKoeff, ref byte[] data, ref int offset) {
          // Reserves a one-byte length, writes four floats, then fills in the length. A null value
          // leaves only the zero length byte. startOfsBlock is passed by ref to the final write,
          // so that write moves only the local, and offset stays just after the block.
          int startOfsBlock = offset;
          DataUtils.ByteToData(0, ref data, ref offset);
          if (transformKoeff == null) return;
          DataUtils.SingleToData(transformKoeff.CurrentPrimaryWinding, ref data, ref offset, false);
          DataUtils.SingleToData(transformKoeff.CurrentSecondaryWinding, ref data, ref offset, false);
          DataUtils.SingleToData(transformKoeff.VoltagePervichnoiObmotki, ref data, ref offset, false);
          DataUtils.SingleToData(transformKoeff.VoltageVtorichnoiObmotki, ref data, ref offset, false);
          // The length excludes the prefix byte itself, hence the minus 1. If each float takes
          // four bytes, the stored length is 16.
          byte currentLength = (byte)(offset - startOfsBlock - 1);
          DataUtils.ByteToData(currentLength, ref data, ref startOfsBlock);
        }

        /// <summary>
        /// одна запись об инициализации счетчика (MeterInitParams)
        /// </summary>
        /// <param name="meterInitParams"></param>
        /// <param name="data"></param>
        /// <param name="offset"></param>
        private void MeterInitParamsToData(MeterInitParams meterInitParams, ref byte[] data, ref int offset) {
          // Uses a two-byte length prefix, unlike the one-byte nested blocks, because it encloses
          // four strings plus the link and processing blocks. Those blocks have their own
          // prefixes, so the total easily exceeds 255. A null entry writes only the zero ushort.
          int startOfsBlock = offset;
          DataUtils.UInt16ToData(0, ref data, ref offset, false);
          if (meterInitParams == null) return;
          // серийный номер
          Common.WideStringToData(meterInitParams.SerialNumber, ref data, ref offset);
          // место установки
          Common.WideStringToData(meterInitParams.MountingPlace, ref data, ref offset);
          // маркировка точки учета
          Common.WideStringToData(meterInitParams.Marking, ref data, ref offset);
          // штрих код
          Common.WideStringToData(meterInitParams.BarCode, ref data, ref offset);

          // параметры канала связи со счетчиком
          MeterLinkParamsToData(meterInitParams.LinkParams, ref data, ref offset);
          // параметры обработки данных
          MeterParamsToData(meterInitParams.MeterParams, ref data, ref offset);
          // обратная вставка длины блока
          ushort currentLength = (ushort)(offset - startOfsBlock - 2);
          // The length excludes the two prefix bytes. The write through startOfsBlock overwrites
          // the placeholder without moving offset.
          DataUtils.UInt16ToData(currentLength, ref data, ref startOfsBlock, false);
        }

        /// <summary>
        /// параметры обработки данных (MeterParams)
        /// </summary>
        /// <param name="meterParams"></param>
        /// <param name="data"></param>
        /// <param name="offset"></param>
        private void MeterParamsToData(MeterParams meterParams, ref byte[] data, ref int offset) {
          // Writes a status byte followed by six sub-blocks in a fixed order. Every sub-block
          // writer emits at least its own length byte, even for null input, so a reader can step
          // over any absent part.
          int startOfsBlock = offset;
          DataUtils.UInt16ToData(0, ref data, ref offset, false);
          if (meterParams == null) return;
          // флаг: работать или нет со счетчиком
          DataUtils.ByteToData((byte)meterParams.ActiveStatus, ref data, ref offset);
          // профильные параметры
          MeterProfileParamsToData(meterParams.ProfileParams, ref data, ref offset);
          // параметры журнала событий
          MeterEventsJournalParamsToData(meterParams.EventsJournalParams, ref data, ref offset);
          // параметры архива показаний
          MeterDrumsParamsToData(meterParams.DrumsParams, ref data, ref offset);
          // параметры качества
          MeterQualityParamsToData(meterParams.QualityParams, ref data, ref offset);
          // коэффициенты
          MeterCoefParamsToData(meterParams.CoefParams, ref data, ref offset);
          // общие параметры 
          MeterCommonParamsToData(meterParams.CommonParams, ref data, ref offset);
          // обратная вставка длины блока
          ushort currentLength = (ushort)(offset - startOfsBlock - 2);
          DataUtils.UInt16ToData(currentLength, ref data, ref startOfsBlock, false);
        }

        /// <summary>
        /// Общие параметры opm.MeterParams.CommonParams
        /// </summary>
        /// <param name="meterCommonParams"></param>
        /// <param name="data"></param>
        /// <param name="offset"></param>
        private void MeterCommonParamsToData(MeterCommonParams meterCommonParams, ref byte[] data, ref int offset) {
          // The one-byte length is filled in from everything written after it: the read-mode
          // ushort, work periods, limits, timezone string and additional array. Because of the
          // byte cast, 260 bytes of content would be recorded as 4, so the content must stay under
          // 256 bytes.
          int startOfsBlock = offset;
          DataUtils.ByteToData(0, ref data, ref offset);
          if (meterCommonParams == null) return;
          // Признак режима считывания
          DataUtils.UInt16ToData((ushort)meterCommonParams.DataRead, ref data, ref offset, false);
          // рабочие периоды
          byte cntPeriods=0;
          // Work periods are counted in one byte, and the loop runs to that narrowed count. Each
          // period is written as a start and a finish 1900-based date.
          if (meterCommonParams.WorkPeriods != null) cntPeriods = (byte)meterCommonParams.WorkPeriods.Count;
          DataUtils.ByteToData(cntPeriods, ref data, ref offset);
          for (int i = 0; i < cntPeriods; i++) {
            DataUtils.DateTime1900ToData(meterCommonParams.WorkPeriods[i].StartWork, ref data, ref offset, false);
            DataUtils.DateTime1900ToData(meterCommonParams.WorkPeriods[i].FinishWork, ref data, ref offset, false);
          }
          // глубина хранения профилей
          DataUtils.UInt16ToData(meterCommonParams.DepthStorageDataDays, ref data, ref offset, false);
          // глубина хранения линка
          DataUtils.ByteToData(meterCommonParams.DepthStorageLinkStateDays, ref data, ref offset);
          // кол-во повтнорных попыток
          DataUtils.ByteToData(meterCommonParams.CountLinkRetry, ref data, ref offset);
          // порог максимальной разницы дат
          DataUtils.UInt16ToData(meterCommonParams.MaximumDiffrenceDateTimeMin, ref data, ref offset, false);
          // порог минимальной разницы дат
          DataUtils.UInt16ToData(meterCommonParams.MinimumDiffrenceDateTimeSec, ref data, ref offset, false);
          // задержка считывания последней записи профиля
          DataUtils.UInt16ToData(meterCommonParams.DelayLastProfileReadSec, ref data, ref offset, false);
          // таймзона
          Common.WideStringToData(meterCommonParams.TimeZoneInfo, ref data, ref offset);
          // Дополнительный набор параметров
          Common.ArrayToData(meterCommonParams.AdditionalParams, ref data, ref offset);
          // обратная вставка длины блока
          byte currentLength = (byte)(offset - startOfsBlock - 1);
          DataUtils.ByteToData(currentLength, ref data, ref startOfsBlock);
        }
      
        /// <summary>
        /// Параметры коэффициентов
        /// </summary>
        /// <param name="meterCoefParams"></param>
        /// <param name="data"></param>
        /// <param name="offset"></param>
        private void MeterCoefParamsToData(MeterCoefParams meterCoefParams, ref byte[] data, ref int offset) {
          // Writes three uint32 coefficients and the additional array, followed by the same
          // one-byte length fill-in. A null value leaves just the zero length byte.
          int startOfsBlock = offset;
          DataUtils.ByteToData(0, ref data, ref offset);
          if (meterCoefParams == null) return;
          // СCOEF_SCALE Масштабный коэффициент
          DataUtils.UInt32ToData(meterCoefParams.CoefScale, ref data, ref offset, false);
          // CoefImpulseKWt - содержит количество импульсов на кВт*ч
          DataUtils.UInt32ToData(meterCoefParams.CoefImpulseKWt, ref data, ref offset, false);
          // CoefImpulseVR - содержит количество импульсов на варч
          DataUtils.UInt32ToData(meterCoefParams.CoefImpulseVR, ref data, ref offset, false);
          // Дополнительный набор данных
          Common.ArrayToData(meterCoefParams.AdditionalParams, ref data, ref offset);
          // обратная вставка длины блока
          byte currentLength = (byte)(offset - startOfsBlock - 1);
          DataUtils.ByteToData(currentLength, ref data, ref startOfsBlock);
        }

        /// <summary>
        /// Параметры качества
        /// </summary>
        /// <param name="meterQualityParams"></param>
        /// <param name="data"></param>
        /// <param name="offset"></param>
        private void MeterQualityParamsToData(MeterQualityParams meterQualityParams, ref byte[] data, ref int offset) {
          // Writes the mode byte, the uint32 refresh period in milliseconds, the ushort record
          // count and the additional array. The length byte excludes itself, as in the other
          // one-byte blocks.
          int startOfsBlock = offset;
          DataUtils.ByteToData(0, ref data, ref offset);
          if (meterQualityParams == null) return;
          // 1 - отсутствует запрос, 2 - получение данных по запросу, 
          // 3 - выдача данных по запросу, 4 - cамостоятельная выдача данных с периодом
          DataUtils.ByteToData((byte)meterQualityParams.RequestAndOutMode, ref data, ref offset);
          // PERIOD - записывается период обновления данных в мс (8.11.12.9.4.3)
          DataUtils.UInt32ToData(meterQualityParams.RefreshRateMsec, ref data, ref offset, false);
          // строк в журнале, описанном в 8.11.12.9.4.1, при RequestAndOutMode = 2 или 3
          DataUtils.UInt16ToData(meterQualityParams.RecordsCount, ref data, ref offset, false);
          // Дополнительный набор параметров
          Common.ArrayToData(meterQualityParams.AdditionalParams, ref data, ref offset);
          byte currentLength = (byte)(offset - startOfsBlock - 1);
          DataUtils.ByteToData(currentLength, ref data, ref startOfsBlock);
        }

        /// <summary>
        /// Параметры архива показаний
        /// </summary>
        /// <param name="meterDrumsParams"></param>
        /// <param name="data"></param>
        /// <param name="offset"></param>
        private void MeterDrumsParamsToData(MeterDrumsParams meterDrumsParams, ref byte[] data, ref int offset) {
          // Writes the drum bit mask narrowed to a byte, the ushort request interval and the
          // additional array, followed by the one-byte length fill-in.
          int startOfsBlock = offset;
          DataUtils.ByteToData(0, ref data, ref offset);
          if (meterDrumsParams == null) return;
          // ACTIVEDRUMS - битовая маска включения активных архивов 1-1/2 2-1/3 4-1/4  8-1/6 16-1/8 32-1/12
          DataUtils.ByteToData((byte)meterDrumsParams.ActiveDrums, ref data, ref offset);
          // REQUEST_TIME - период времени в секундах, через который ТК опрашивает  счетчик на предмет обнаружения изменений в архиве
          DataUtils.UInt16ToData(meterDrumsParams.RequestIntervalSec, ref data, ref offset, false);
          // Дополнительный набор параметров
          Common.ArrayToData(meterDrumsParams.AdditionalParams, ref data, ref offset);
          byte currentLength = (byte)(offset - startOfsBlock - 1);
          DataUtils.ByteToData(currentLength, ref data, ref startOfsBlock);
        }

        /// <summary>
        /// Параметры журнала событий
        /// </summary>
        /// <param name="meterEventsJournalParams"></param>
        /// <param name="data"></param>
        /// <param name="offset"></param>
        private void MeterEventsJournalParamsToData(MeterEventsJournalParams meterEventsJournalParams,
          ref byte[] data, ref int offset) {
          // Holds only the ushort request interval and the additional array, so the length is 2
          // plus the size of that array.
          int startOfsBlock = offset;
          DataUtils.ByteToData(0, ref data, ref offset);
          if (meterEventsJournalParams == null) return;
          // REQUEST_TIME - период времени в секундах, через который ТК опрашивает счетчик на предмет обнаружения изменений в журнале событий.
          DataUtils.UInt16ToData(meterEventsJournalParams.RequestIntervalSec, ref data, ref offset, false);
          // Дополнительный набор параметров
          Common.ArrayToData(meterEventsJournalParams.AdditionalParams, ref data, ref offset);
          byte currentLength = (byte)(offset - startOfsBlock - 1);
          DataUtils.ByteToData(currentLength, ref data, ref startOfsBlock);
        }

        /// <summary>
        /// Параметры профиля
        /// </summary>
        /// <param name="meterProfileParams"></param>
        /// <param name="data"></param>
        /// <param name="offset"></param>
        private void MeterProfileParamsToData(MeterProfileParams meterProfileParams, ref byte[] data, 
          ref int offset) {
          // The profile count byte and the length-prefixed block of each configuration all count
          // toward this block's one-byte length. Many profiles with large additional data can push
          // the total past 255, and the stored length then wraps.
          int startOfsBlock = offset;
          DataUtils.ByteToData(0, ref data, ref offset);
          if (meterProfileParams == null) return;
          byte cntProfiles=0;
          // Конфигурации профилей в приборе
          if (meterProfileParams.ProfilesConfig != null) cntProfiles = (byte) meterProfileParams.ProfilesConfig.Count;
          DataUtils.ByteToData(cntProfiles, ref data, ref offset);
          // The loop runs to the byte-narrowed count, so at most 255 configurations are written,
          // and each null entry contributes a single zero length byte.
          for (int i = 0; i < cntProfiles; i++) MeterProfileConfigToData(meterProfileParams.ProfilesConfig[i],
            ref data, ref offset);
          // Дополнительный набор параметров
          Common.ArrayToData(meterProfileParams.AdditinalProfileParams, ref data, ref offset);
          byte currentLength = (byte)(offset - startOfsBlock - 1);
          DataUtils.ByteToData(currentLength, ref data, ref startOfsBlock);
        }

        /// <summary>
        /// Конфигурация профиля (prof.MeterProfileConfig)
        /// </summary>
        /// <param name="meterProfileConfig"></param>
        /// <param name="data"></param>
        /// <param name="offset"></param>
        private void MeterProfileConfigToData(MeterProfileConfig meterProfileConfig, ref byte[] data, 
          ref int offset){
          // Writes the ushort integration period, the ushort storage depth, the channel mask
          // narrowed to ushort and the additional array. Without the additional array, the content
          // is six bytes.
          int startOfsBlock = offset;
          DataUtils.ByteToData(0, ref data, ref offset);
          if (meterProfileConfig == null) return;
          // s_POWER - период интегрирования в минутах.
          DataUtils.UInt16ToData(meterProfileConfig.IntegrationPeriodMin, ref data, ref offset, false);
          // s_DEPTH - глубина хранения в днях.
          DataUtils.UInt16ToData(meterProfileConfig.StorageDepthDays, ref data, ref offset, false);
          // RD_MASK - битовая маска считывания в соответствии с оригинальной таблицей XML настроек. 
          DataUtils.UInt16ToData((ushort)meterProfileConfig.Channels, ref data, ref offset, false);
          // Дополнительный набор параметров
          Common.ArrayToData(meterProfileConfig.AdditionalData, ref data, ref offset);
          byte currentLength = (byte)(offset - startOfsBlock - 1);
          DataUtils.ByteToData(currentLength, ref data, ref startOfsBlock);
        }

        /// <summary>
        /// Параметры канала связи с прибором (MeterLinkParams)
        /// </summary>
        /// <param name="meterLinkParams"></param>
        /// <param name="data"></param>
        /// <param name="offset"></param>
        private void MeterLinkParamsToData(MeterLinkParams meterLinkParams, ref byte[] data, ref int offset) {
          // Writes the ushort meter type, then four LineAddress blocks in a fixed order, each with
          // its own length byte. Next come the serial port settings as four raw bytes without a
          // prefix, then the address, password and additional array. The outer length byte covers
          // all of them.
          int startOfsBlock = offset;
          DataUtils.ByteToData(0, ref data, ref offset);
          if (meterLinkParams == null) return;
          // Тип счетчика в соответствии с 7.4.1 примером реализации ОПМ 
          DataUtils.UInt16ToData(meterLinkParams.MeterType, ref data, ref offset, false);
          // Линия связи ОБЩИЕ данные (LineAddress)
          LineAddressToData(meterLinkParams.LineAddressCommonData, ref data, ref offset);
          // Резервная линия связи ОБЩИЕ данные (LineAddress)
          LineAddressToData(meterLinkParams.LineAddressReservData, ref data, ref offset);
          // Линия связи МГНОВЕННЫЕ данные (LineAddress)
          LineAddressToData(meterLinkParams.LineAddressCommonSnapshot, ref data, ref offset);
          // Резервная линия связи МГНОВЕННЫЕ данные (LineAddress)
          LineAddressToData(meterLinkParams.LineAddressReservSnapshot, ref data, ref offset);
          // параметры последовательного порта(а.2.1.15.6.2.1) и IP(а.2.1.15.6.3.2)
          LinkParamsToData(meterLinkParams.LinkParams, ref data, ref offset);
          // адрес точки учета в линии коммуникаций
          Common.WideStringToData(meterLinkParams.MeterAddress, ref data, ref offset);
          // пароль для работы со счетчиком
          Common.WideStringToData(meterLinkParams.Password, ref data, ref offset);
          // Дополнительный набор параметров
          Common.ArrayToData(meterLinkParams.AdditionalLinkParams, ref data, ref offset);
          byte currentLength = (byte)(offset - startOfsBlock - 1);
          DataUtils.ByteToData(currentLength, ref data, ref startOfsBlock);
        }

        /// <summary>
        /// Линия связи (LineParams)
        /// </summary>
        /// <param name="linkParams"></param>
        /// <param name="data"></param>
        /// <param name="offset"></param>
        private void LinkParamsToData(LinkParams linkParams, ref byte[] data, ref int offset) {
          // BaudRate 
          DataUtils.ByteToData((byte)linkParams.BaudRate, ref data, ref offset);
          // Parity 
          DataUtils.ByteToData((byte)linkParams.Parity, ref data, ref offset);
          // StopBits 
          DataUtils.ByteToData((byte)linkParams.StopBits, ref data, ref offset);
          // DataBits 
          DataUtils.ByteToData((byte)linkParams.DataBits, ref data, ref offset);
        }

        /// <summary>
        /// Линия связи (LineAddress)
        /// </summary>
        /// <param name="lineAddress"></param>
        /// <param name="data"></param>
        /// <param name="offset"></param>
        private void LineAddressToData(LineAddress lineAddress, ref byte[] data, ref int offset) {
          // The payload after the type byte depends on the line type. RS485 writes a port byte;
          // IP485 and TCPIP share four address bytes, a ushort TCP port and a line byte; RS232
          // writes a COM byte; any other type writes nothing more. The stored length includes the
          // type byte: 2 for RS485 or RS232, 8 for IP485 or TCPIP, 1 otherwise.
          int startOfsBlock = offset;
          DataUtils.ByteToData(0, ref data, ref offset);
          if (lineAddress == null) return;
          // тип линии
          DataUtils.ByteToData((byte) lineAddress.LineType, ref data, ref offset);
          switch (lineAddress.LineType) {
            case LineType.RS485:
              // Номер RS485 порта
              DataUtils.ByteToData(lineAddress.RsNumber, ref data, ref offset);
              break;
            case LineType.IP485:
              case LineType.TCPIP:
              // IP
              IpAddressToData(lineAddress.IP, ref data, ref offset);
              // TCP порт
              DataUtils.UInt16ToData(lineAddress.TcpPort, ref data, ref offset, false);
              // при IP485 номер линии на tp1223
              DataUtils.ByteToData(lineAddress.IP485LineNumber, ref data, ref offset);
              break;
            case LineType.RS232:
              // Номер COM порта
              DataUtils.ByteToData(lineAddress.ComNumber, ref data, ref offset);
              break;
            default:
              break;
          }
          byte currentLength = (byte)(offset - startOfsBlock - 1);
          DataUtils.ByteToData(currentLength, ref data, ref startOfsBlock);
        }

        /// <summary>
        /// Дополнительная информация по точке учета (AccountPointAdditionalInfo)
        /// </summary>
        /// <param name="addInfo">может быть null, Обязательно заполнены все поля</param>
        /// <param name="data"></param>
        /// <param name="offset"></param>
        private void AccountPointAddInfoToData(AccountPointAdditionalInfo addInfo, ref byte[] data, ref int offset) {
          // Unlike the nested blocks, this one has a four-byte length, written as a uint32
          // placeholder and filled in as int32. With its two int32 fields the stored length is 8,
          // and a null value leaves a zero length.
          int startOfsBlock = offset;
          DataUtils.UInt32ToData(0, ref data, ref offset, false);
          if (addInfo == null) return;
          // класс напряжения
          DataUtils.Int32ToData(addInfo.Voltage, ref data, ref offset, false);
          // номер участка
          DataUtils.Int32ToData(addInfo.SectionNumber, ref data, ref offset, false);
          int currentLength = offset - startOfsBlock - 4;
          DataUtils.Int32ToData(currentLength, ref data, ref startOfsBlock, false);
        }

        /// <summary>
        /// Упаковка IP адреса, формат = "xxx.xxx.xxx.xxx"
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <param name="data"></param>
        /// <param name="offset"></param>
        private void IpAddressToData(string ipAddress, ref byte[] data, ref int offset) {
          string[] strAddr = null;
          if (ipAddress != null) strAddr = ipAddress.Split('.');
          if (strAddr == null || strAddr.Length != 4) strAddr = new[] {"0", "0", "0", "0"};
          for (int i = 0; i < strAddr.Length; i++) {
            byte addr = 0;
            try {
              addr = Convert.ToByte(strAddr[i]);
            } catch {
              addr = 0;
            }
            DataUtils.ByteToData(addr, ref data, ref offset);
          }
        }
        #endregion Функции, используемые при инициализации учетной записи

        #region Функции, используемые при чтении прифилей, журналов и т.д.
        /// <summary>
        /// Разбор значений из пакета для каналов профилей
        /// </summary>
        /// <param name="data"></param>
        /// <param name="offset"></param>
        /// <param name="valueType"></param>
        /// <param name="addValues"></param>
        /// <returns></returns>
        private bool DataToProfileChannelAddValues(byte[] data, ref int offset,
          enum_Energy_Meter_Profile_Channel_Stored_Value_Type valueType, List<ProfileChannelAddValue> addValues) {
          // Reads a ushort count, then for each item three 1900-based dates, one value, and a
          // typed array read into LibraryObject with the ProfileAdditionalParam.SetType tag. A
          // null date leaves that field at its default. Items are appended to the caller's list,
          // which must be non-null and is left partly filled on a false return.
          ushort cntItems = 0;
          if (!DataUtils.DataToUInt16(data, ref offset, false, out cntItems)) return false;
          for (int i = 0; i < cntItems; i++) {
            ProfileChannelAddValue item=new ProfileChannelAddValue();
            DateTime? DT = null;
            if (!DataUtils.DataToDateTime1900(data, ref offset, false, out DT)) return false;
            if (DT != null) item.DateTime = DT.Value;
            if (!DataUtils.DataToDateTime1900(data, ref offset, false, out DT)) return false;
            if (DT != null) item.StartDT = DT.Value;
            if (!DataUtils.DataToDateTime1900(data, ref offset, false, out DT)) return false;
            if (DT != null) item.EndDT = DT.Value;
            // The value width follows valueType in the same way as the channel values: float,
            // double, or Int64 for any other type code.
            if (valueType == enum_Energy_Meter_Profile_Channel_Stored_Value_Type.value_Type_Float) {
              if (!DataUtils.DataToSingle(data, ref offset, false, out item.AddValueFloat)) return false;
            } else if (valueType == enum_Energy_Meter_Profile_Channel_Stored_Value_Type.value_Type_Double) {
              if (!DataUtils.DataToDouble(data, ref offset, false, out item.AddValueDouble)) return false;
            } else if (!DataUtils.DataToInt64(data, ref offset, false, out item.AddValueInt64)) return false;
            // дополнительный набор параметров
            if (!Common.DataToArray(data, ref offset, out item.LibraryObject,
              (byte) ProfileAdditionalParam.SetType)) return false;
            addValues.Add(item);
          }
          return true;
        }

        #endregion Функции, используемые при чтении прифилей, журналов и т.д.

        #region Функции, используемые при инициализации учетной записи
        /// <summary>
        /// Распаковка данных AccountPointMeterInitResult
        /// </summary>
        /// <param name="data"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        private bool DataToAccountPointMeterInitResult(byte[] data, ref int offset,
          out AccountPointMeterInitResult meterInitResult) {
          // Each record is a byte length followed by that many bytes. The length is checked
          // against data.Length before anything inside is read, and initEndOffset is used at the
          // end to skip fields that this parser does not read. A length of 0 returns true with
          // meterInitResult null and the offset just past the length byte.
          meterInitResult = null;
          // общая длинна пакета
          int initEndOffset = 0;
          // размер пакета
          byte len = 0;
          if (!DataUtils.DataToByte(data, ref offset, out len)) return false;
          // For example, with offset 10, len 20 and a 25-byte array, 30 exceeds 25 and the method
          // returns false before parsing any field.
          if (offset + len > data.Length) return false;
          // норма пакета - переход на концовку 
          initEndOffset = offset + len;
          if (offset == initEndOffset) return true;
          meterInitResult = new AccountPointMeterInitResult();
          // Маркер применения конфигураций по счетчику
          byte markerAccept = 0;
          // серийный номер 
          if (!Common.DataToWideString(data, ref offset, 1, out meterInitResult.SerialNumber)) return false;
          // Количество байт отведённое под ошибку
          byte cntError = 0;
          if (!DataUtils.DataToByte(data, ref offset, out cntError)) return false;
          int operationErrorCnt;
          // A non-zero cntError marks an error record. Its first byte is the operation result, and
          // the remaining cntError minus 1 bytes, if any, are read by DataUtils.DataToWideString
          // with that count; cntError 1 means only the result byte is present. A zero cntError
          // marks a status record, parsed in the branch below.
          if (cntError > 0) {
            // Результат выполнения операции
            if (!DataUtils.DataToByte(data, ref offset, out markerAccept)) return false;
            meterInitResult.OperationResult = (InitResult) markerAccept;
            // Код с параметрами выполнения операции (если есть еще байты под ошибку)
            operationErrorCnt = cntError - 1;
            if (operationErrorCnt > 0 &&
                !DataUtils.DataToWideString(data, ref offset, operationErrorCnt, out meterInitResult.OperationResultParams)
              ) return false;
            // The jump to initEndOffset only moves forward. If parsing already went past the
            // record end, the offset is left where parsing stopped.
            if (initEndOffset > offset) offset = initEndOffset;
            return true;
          } else {
            // Признак, что изменены какие то параметры
            uint flagParamsUpdated = 0;
            // The status branch reads a uint32 set of changed-parameter bits, four status bytes
            // and three 1900-based dates. The dates are stored as nullable values, so a null date
            // does not fail this record, unlike the journal decoders.
            if (!DataUtils.DataToUInt32(data, ref offset, false, out flagParamsUpdated)) return false;
            meterInitResult.ParamsUpdatedSet = (InitUpdatedParam) flagParamsUpdated;
            // Cтатус активности счетчика
            if (!DataUtils.DataToByte(data, ref offset, out markerAccept)) return false;
            meterInitResult.ActiveStatus = (MeterActiveStatus) markerAccept;
            // Маркер применения конфигураций к счетчику и серверу (0 - все хорошо, конфигурации совместимы и можно производить работу)
            if (!DataUtils.DataToByte(data, ref offset, out meterInitResult.OkServerAndMetersParams)) return false;
            // Состояние связи с точкой учета (последний результат опроса канала связи точки учета  (8.11.5.10))
            if (!DataUtils.DataToByte(data, ref offset, out meterInitResult.LastLinkState)) return false;
            // Код ошибки, вернувшийся при последнем диалоге со счетчиком (0 - ошибок не было)
            if (!DataUtils.DataToByte(data, ref offset, out meterInitResult.LastSessionErrorCode)) return false;
            // Информация о текущей операции
            if (!DataUtils.DataToByte(data, ref offset, out meterInitResult.CurrentOperation)) return false;
            // Дата регистрации счетчика в АСКУЭ
            if (!DataUtils.DataToDateTime1900(data, ref offset, false, out meterInitResult.RegisterDateTime))
              return false;
            // Дата начала считывания последней записи профиля
            if (!DataUtils.DataToDateTime1900(data, ref offset, false, out meterInitResult.ProfileStartDateTime))
              return false;
            // Дата конца считывания последней записи профиля
            if (!DataUtils.DataToDateTime1900(data, ref offset, false, out meterInitResult.ProfileFinishDateTime))
              return false;
          }
          // Переход на конец пакета
          if (initEndOffset > offset) offset = initEndOffset;
          // Reached only by status records, after the same forward-only jump to the record end
          // that error records take in their branch.
          return true;
        }
        #endregion Функции, используемые при инициализации учетной записи
    }
}
