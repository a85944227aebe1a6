/*
 * Encodes and decodes the binary messages that the application server exchanges with clients for
 * energy-meter accounting. Each Decode method walks a received byte array with a running offset,
 * fills its out parameters and returns false at the first field it cannot read. Each answer
 * builder writes into the shared _buffer field from offset 0, so one answer must be fully produced
 * before the next builder runs. Most builders call TruncBuffer afterwards. Nested account-point
 * settings are read by private DataTo* helpers, most of which read a length prefix and skip any
 * unread tail of their block.
 */
using System;
using System.Collections.Generic;
using Quarerio.Public.TK_16L;
using Quarerio.Common;
using Quarerio.Common.Shared;
using Quarerio.Energy.Common;
using Quarerio.Energy.PLC.ConsumerData;
using Quarerio.Energy.PLC.DM;
using Quarerio.Energy.PLC.DM.Protocol;
using Quarerio.Energy.PLC.IO;

namespace Quarerio.Protocols.TK16LEnergy
{
    /// <summary>
    /// Командный протокол взаимодействия сервера приложения с клиентом
    /// </summary>
    public class ServerCommand
    {
        /// <summary>
        /// Размер буфера для отправки команд
        /// </summary>
        private const int BufferSize = 512;


        #region InitMeterAccountPoint

        /// <summary>
        /// Parses an account-point init block that starts directly at byte 0, with no command
        /// header check. It holds three wide strings, a transform-coefficient block, a one-byte
        /// meter count, that many meter blocks and an optional additional-info block. initBlock is
        /// created before the null check, so the caller always gets an object, partly filled when
        /// false is returned. Every reader advances the same offset, so reordering these calls
        /// would shift every later field.
        /// </summary>
        public bool DecodeInitMeterAccountPoint(byte[] cmnd, out AccountInitParams initBlock)
        {
            initBlock = new AccountInitParams();
            int offset = 0;

            // A null packet fails before any read; initBlock stays a freshly constructed object.
            if (cmnd == null)
            {
                return false;
            }

            if (!Common.DataToWideString(cmnd, ref offset, 1, out initBlock.MountingPlace))
            {
                return false;
            }

            if (!Common.DataToWideString(cmnd, ref offset, 1, out initBlock.Marking))
            {
                return false;
            }

            if (!Common.DataToWideString(cmnd, ref offset, 1, out initBlock.BarCode))
            {
                return false;
            }

            // A zero-length coefficient block succeeds and leaves TransformKoeff null.
            if (!DataToTransformKoeff(cmnd, ref offset, out initBlock.TransformKoeff))
            {
                return false;
            }

            byte count = 0;

            if (!DataUtils.DataToByte(cmnd, ref offset, out count))
            {
                return false;
            }

            // Cleared so that only meters from this packet remain; with a count of 0 the loop is
            // skipped and the list stays empty.
            initBlock.MetersArray.Clear();

            MeterInitParams meterInitParams = null;

            for (int i = 0; i < count; i++)
            {
                // DataToMeterInitParams returns true with a null result for a zero-length meter
                // block, and that null is added as it is. Any other failure aborts the whole
                // decode, and the meters read so far stay in the list.
                if (DataToMeterInitParams(cmnd, ref offset, out meterInitParams))
                {
                    initBlock.MetersArray.Add(meterInitParams);
                }
                else
                {
                    return false;
                }
            }

            // The additional-info block is optional: if the packet ends exactly here,
            // DataToAddInfo succeeds and AddInfo stays null.
            if (!DataToAddInfo(cmnd, ref offset, out initBlock.AddInfo))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds the answer to an init request: a result-code byte and, only for OK, a one-byte
        /// meter count followed by one length-prefixed record per meter from
        /// AccountPointInitResultToData. It is not wrapped by Common.GetCommandAnswer.
        /// ExtractBuffer returns the first offset bytes of _buffer and then lets TruncBuffer drop
        /// an oversized buffer.
        /// </summary>
        public byte[] CommandInitMeterAccountPoint(ResultCode resultCode, List<AccountPointMeterInitResult> meters)
        {
            int offset = 0;
            // The result code always comes first; for any result other than OK it is the whole
            // answer.
            DataUtils.ByteToData((byte)resultCode, ref _buffer, ref offset);

            if (resultCode == ResultCode.OK)
            {
                byte count = 0;

                // A null list encodes as count 0, so an OK answer without meters is two bytes: the
                // result code at offset 0 and the zero count at offset 1.
                if (meters != null)
                {
                    count = (byte)meters.Count;
                }

                DataUtils.ByteToData(count, ref _buffer, ref offset);

                for (int i = 0; i < count; i++)
                {
                    // Each record carries its own length byte, so a null entry in the list still
                    // produces one byte, a zero length, rather than failing.
                    AccountPointInitResultToData(meters[i], ref _buffer, ref offset);
                }
            }

            return ExtractBuffer(offset);
        }

        #endregion InitMeterAccountPoint


        #region ReadJournal

        /// <summary>
        /// Parses a journal request under the ReadJournal header: meter serial number, start and
        /// end times in the 1900-based date format, and a two-byte maximum block count. Out values
        /// are preset, so a false return leaves defined values; fields read before the failure keep
        /// what was decoded.
        /// </summary>
        public bool DecodeReadLinkStateHistory(byte[] cmnd, out string serialNumber, out DateTime? startDT, out DateTime? endDT, out UInt16 maxBlocks)
        {
            serialNumber = string.Empty;
            startDT = null;
            endDT = null;
            maxBlocks = 0;

            int offset = 0;

            if (cmnd == null)
            {
                return false;
            }

            if (!Common.CheckCommand(AccountCommand.ReadJournal, cmnd, ref offset))
            {
                return false;
            }

            if (!Common.DataToWideString(cmnd, ref offset, 1, out serialNumber))
            {
                return false;
            }

            if (!DataUtils.DataToDateTime1900(cmnd, ref offset, false, out startDT))
            {
                return false;
            }

            if (!DataUtils.DataToDateTime1900(cmnd, ref offset, false, out endDT))
            {
                return false;
            }

            if (!DataUtils.DataToUInt16(cmnd, ref offset, false, out maxBlocks))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes the link-state journal answer: serial number, result byte and, when OK, a "more"
        /// flag, a UInt16 record count and the records. offsetMore and offsetCount remember where
        /// the flag and the count sit, so both can be patched if the records do not fit. The
        /// payload is wrapped by Common.GetCommandAnswer with the caller's command code.
        /// TruncBuffer runs in finally, even if the wrapping throws.
        /// </summary>
        public byte[] CommandReadLinkStateHistory(ResultCode cmndCode, string serialNumber, ResultCode resultCode, bool isNotFull, EnergyServerEventLogBook journal, ITK16_L_WatchDog watchdog)
        {
            int offset = 0;

            Common.WideStringToData(serialNumber, ref _buffer, ref offset, 1);
            DataUtils.ByteToData((byte)resultCode, ref _buffer, ref offset);

            if (resultCode == ResultCode.OK)
            {
                // Saved before isNotFull is written, so that this flag can later be overwritten
                // with true if the record loop stops early.
                int offsetMore = offset;

                DataUtils.BoolToData(isNotFull, ref _buffer, ref offset);

                UInt16 count = 0;
                if (journal != null)
                {
                    // A null journal writes count 0 and the loop writes nothing. The answer is
                    // then serial, result, flag and a zero count.
                    count = (UInt16)journal.Count;
                }

                int offsetCount = offset;
                DataUtils.UInt16ToData(count, ref _buffer, ref offset, false);

                // Passes 33 times the record count to DataUtils.CheckBufferSize before any record
                // is written; for 100 records that is 3300. Inside the loop each record is checked
                // again at offset + 1.
                DataUtils.CheckBufferSize(ref _buffer, 33 * count);


                for (int i = 0; i < count; i++)
                {
                    DataUtils.CheckBufferSize(ref _buffer, offset + 1, true);

                    // Start of this record, kept so that a record crossing the size limit can be
                    // dropped whole.
                    int offsetNext = offset;

                    // Record layout, in this order: event time, one-byte event code, UInt16
                    // subcode, Single parameter, wide-string parameter, then two more 1900-based
                    // times. A reader must take the fields in the same order.
                    DataUtils.DateTime1900ToData(journal[i].evt_dt, ref _buffer, ref offset, false);
                    DataUtils.ByteToData((byte)journal[i].evt_code, ref _buffer, ref offset);
                    DataUtils.UInt16ToData((UInt16)journal[i].evt_subcode, ref _buffer, ref offset, false);
                    DataUtils.SingleToData(journal[i].Parameter, ref _buffer, ref offset, false);
                    Common.WideStringToData(journal[i].strParameter, ref _buffer, ref offset, 2);

                    DataUtils.DateTime1900ToData(journal[i].time1, ref _buffer, ref offset, false);
                    DataUtils.DateTime1900ToData(journal[i].time2, ref _buffer, ref offset, false);

                    // When the running size passes 65485, the record just written is discarded by
                    // moving offset back to its start. The saved "more" flag is set to true, and
                    // the saved count is rewritten to i, the number of whole records kept.
                    // Example: if record 250 pushes offset past the limit, offset returns to where
                    // record 250 began and the count field reads 250, covering records 0 to 249.
                    if (offset > 65485)
                    {
                        offset = offsetNext;

                        DataUtils.BoolToData(true, ref _buffer, ref offsetMore);
                        DataUtils.UInt16ToData((UInt16)i, ref _buffer, ref offsetCount, false);

                        break;
                    }

                    // The optional watchdog is toggled once per record kept; the loop breaks
                    // before this point for the dropped record, so that one gets no toggle.
                    if (watchdog != null)
                    {
                        watchdog.ToggleWatchDog();
                    }
                }
            }

            try
            {
                return Common.GetCommandAnswer((byte)cmndCode, AccountCommandAnswer.ReadStateHistory, _buffer, offset);
            }
            finally
            {
                TruncBuffer();
            }
        }
        #endregion ReadJournal


        #region ReadQuality

        /// <summary>
        /// Parses the ReadQuality request: serial number, then one byte that sets
        /// StopDataTransmitOnDisconnect. This overload and the one with a UInt16 out parameter are
        /// chosen by the type of the caller's out variable. Each accepts only its own command code
        /// through Common.CheckCommand.
        /// </summary>
        public bool DecodeReadQuality(byte[] cmnd, out string serialNumber, out bool StopDataTransmitOnDisconnect)
        {
            int offset = 0;
            serialNumber = null;
            StopDataTransmitOnDisconnect = false;

            if (cmnd == null)
			{
				return false;
			}

			if (!Common.CheckCommand(AccountCommand.ReadQuality, cmnd, ref offset))
			{
				return false;
			}

            if (!Common.DataToWideString(cmnd, ref offset, 1, out serialNumber))
            {
                return false;
            }

            byte val=0;
            if (!DataUtils.DataToByte(cmnd, ref offset, out val))
            {
                return false;
            }
            // A byte of 0 yields true; a byte of 1 or 255 yields false.
            StopDataTransmitOnDisconnect = val == 0;
            return true;
        }

        /// <summary>
        /// Parses the ReadQuality2 request: serial number followed by a two-byte period in seconds.
        /// serialNumber starts as null here, whereas the journal and profile decoders start from an
        /// empty string.
        /// </summary>
        public bool DecodeReadQuality(byte[] cmnd, out string serialNumber, out UInt16 period_sec)
        {
            int offset = 0;
            serialNumber = null;
            period_sec = 0;

            if (cmnd == null)
            {
                return false;
            }

            if (!Common.CheckCommand(AccountCommand.ReadQuality2, cmnd, ref offset))
            {
                return false;
            }

            if (!Common.DataToWideString(cmnd, ref offset, 1, out serialNumber))
            {
                return false;
            }

            if (!DataUtils.DataToUInt16(cmnd, ref offset, false, out period_sec))
            {
                return false;
            }

            return true;
        }
        

        /// <summary>
        /// The payload is only the result byte, sent under the ReadQuality answer code with the
        /// client's command code passed through.
        /// </summary>
        public byte[] CommandReadQuality(ResultCode cmndCode, ResultCode resultCode)
        {
            int offset = 0;
			DataUtils.ByteToData((byte)resultCode, ref _buffer, ref offset);

            return Common.GetCommandAnswer((byte)cmndCode, AccountCommandAnswer.ReadQuality, _buffer, offset);
		}

        /// <summary>
        /// Результат: качество электроэнергии 
        /// мгновенные значения параметров 
        /// без указания параметра “Состояние учетного блока”
        /// </summary>
        /// <param name="cmndCode"></param>
        /// <param name="resultCode"></param>
        /// <param name="serialNumber"></param>
        /// <param name="dateTime"></param>
        /// <param name="quality"></param>
        /// <returns></returns>
        public byte[] ComandReadQualityCallback1(ResultCode cmndCode, ResultCode resultCode, string serialNumber, DateTime? dateTime, InstantaneousParameter[] quality)
        {
            // Layout: serial number, result byte and, when OK, a timestamp, a one-byte parameter
            // count and, per parameter, a type byte and a Single value.
            int offset = 0;

            Common.WideStringToData(serialNumber, ref _buffer, ref offset, 1);

            DataUtils.ByteToData((byte)resultCode, ref _buffer, ref offset);

            if (resultCode == ResultCode.OK)
            {
                DataUtils.DateTime1900ToData(dateTime, ref _buffer, ref offset, false);
                byte count = 0;

                // A null array writes count 0, so an OK answer ends right after the timestamp and
                // the count.
                if (quality != null)
                {
                    count = (byte)quality.Length;
                }

                DataUtils.ByteToData(count, ref _buffer, ref offset);

                for (int i = 0; i < count; i++)
                {
                    // Each item first calls DataUtils.CheckBufferSize with offset + 1, the same
                    // per-item call made by every list writer here.
                    DataUtils.CheckBufferSize(ref _buffer, offset + 1, true);

                    DataUtils.ByteToData((byte)quality[i].ParameterType, ref _buffer, ref offset);
                    DataUtils.SingleToData(quality[i].ParameterValue, ref _buffer, ref offset, false);
                }
            }
            // finally runs TruncBuffer after the answer has been built. A buffer enlarged by a
            // long list is thus replaced by a 512-byte one before the next call.
            try
            {
                return Common.GetCommandAnswer((byte)cmndCode, AccountCommandAnswer.ReadQualityCallback1, _buffer, offset);
            }
            finally
            {
                TruncBuffer();
            }
        }


        /// <summary>
        /// Like the first callback, but it writes two timestamps, TkDateTime then MeterDateTime,
        /// and three fields per parameter: a type byte, the constant byte 1 and a Single value. The
        /// wrapping uses the ReadQualityCallback2 answer code.
        /// </summary>
        public byte[] ComandReadQualityCallback2(ResultCode cmndCode, ResultCode resultCode, string serialNumber, DateTime? TkDateTime, DateTime? MeterDateTime, InstantaneousParameter[] quality)
        {
            int offset = 0;

            Common.WideStringToData(serialNumber, ref _buffer, ref offset, 1);

            DataUtils.ByteToData((byte)resultCode, ref _buffer, ref offset);

            if (resultCode == ResultCode.OK)
            {
                DataUtils.DateTime1900ToData(TkDateTime, ref _buffer, ref offset, false);
                DataUtils.DateTime1900ToData(MeterDateTime, ref _buffer, ref offset, false);
                byte count = 0;

                if (quality != null)
                {
                    count = (byte)quality.Length;
                }

                DataUtils.ByteToData(count, ref _buffer, ref offset);

                for (int i = 0; i < count; i++)
                {
                    DataUtils.CheckBufferSize(ref _buffer, offset + 1, true);

                    // Parameter types above 255 do not fit the byte field and are sent as 0. For
                    // example, type 17 is sent as 17 and type 300 as 0.
                    DataUtils.ByteToData(((int)quality[i].ParameterType > 255) ? (byte)0 : (byte)quality[i].ParameterType, ref _buffer, ref offset);
                    // The constant 1 precedes every Single value here; ComandReadDrums writes 2 in
                    // the same place before its Double values.
                    DataUtils.ByteToData(1, ref _buffer, ref offset);
                    DataUtils.SingleToData(quality[i].ParameterValue, ref _buffer, ref offset, false);
                }
            }
            try
            {
                return Common.GetCommandAnswer((byte)cmndCode, AccountCommandAnswer.ReadQualityCallback2, _buffer, offset);
            }
            finally
            {
                TruncBuffer();
            }
        }
        

        /// <summary>
        /// Accepts only the CancelReadQuality header followed by a serial number; any bytes after
        /// the serial number are not read.
        /// </summary>
        public bool DecodeCancelReadQuality(byte[] cmnd, out string serialNumber)
        {
            serialNumber = null;
            int offset = 0;

            if (cmnd == null)
			{
				return false;
			}

            if (!Common.CheckCommand(AccountCommand.CancelReadQuality, cmnd, ref offset))
			{
				return false;
			}

            if (!Common.DataToWideString(cmnd, ref offset, 1, out serialNumber))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The answer is only the result byte, under the CancelReadQuality answer code.
        /// </summary>
        public byte[] ComandCancelReadQuality(ResultCode cmndCode, ResultCode resultCode)
        {
            int offset = 0;
            DataUtils.ByteToData((byte)resultCode, ref _buffer, ref offset);

            return Common.GetCommandAnswer((byte)cmndCode, AccountCommandAnswer.CancelReadQuality, _buffer, offset);
        }

        #endregion ReadQuality


        #region ReadProfile30Minute

        /// <summary>
        /// Same field order as the journal request, except that the last UInt16 is a channel mask
        /// rather than a block limit: serial, start, end, mask.
        /// </summary>
        public bool DecodeReadProfile30Minute(byte[] cmnd, out string serialNumber, out DateTime? startDT, out DateTime? endDT, out UInt16 channelMask)
        {
            serialNumber = string.Empty;
            startDT = null;
            endDT = null;
            channelMask = 0;

            int offset = 0;

            if (cmnd == null)
            {
                return false;
            }

            if (!Common.CheckCommand(AccountCommand.ReadProfile30Minute, cmnd, ref offset))
            {
                return false;
            }

            if (!Common.DataToWideString(cmnd, ref offset, 1, out serialNumber))
            {
                return false;
            }

            if (!DataUtils.DataToDateTime1900(cmnd, ref offset, false, out startDT))
            {
                return false;
            }

            if (!DataUtils.DataToDateTime1900(cmnd, ref offset, false, out endDT))
            {
                return false;
            }

            if (!DataUtils.DataToUInt16(cmnd, ref offset, false, out channelMask))
            {
                return false;
            }

            return true;
        }


        /// <summary>
        /// Writes serial, result and, when OK, the refresh, start and end times, a one-byte channel
        /// count and each channel's block. A channel block is a type byte, a value-type byte, a
        /// UInt16 CountValues, one byte per flag, the values in the width chosen by the value type,
        /// and then the additional values from ProfileChannelAddValuesToData.
        /// </summary>
        public byte[] ComandReadProfile30Minute(ResultCode cmndCode, string serialNumber, ResultCode resultCode, DateTime? refreshDT, DateTime? startDT, DateTime? endDT, List<ProfileChannelValues> profileChannels, ITK16_L_WatchDog watchdog)
        {
            int offset = 0;

            Common.WideStringToData(serialNumber, ref _buffer, ref offset, 1);

            DataUtils.ByteToData((byte)resultCode, ref _buffer, ref offset);

            if (resultCode == ResultCode.OK)
            {
                DataUtils.DateTime1900ToData(refreshDT, ref _buffer, ref offset, false);
                DataUtils.DateTime1900ToData(startDT, ref _buffer, ref offset, false);
                DataUtils.DateTime1900ToData(endDT, ref _buffer, ref offset, false);

                byte count = 0;

                if (profileChannels != null)
                {
                    count = (byte)profileChannels.Count;
                }

                DataUtils.ByteToData(count, ref _buffer, ref offset);

                // The loop runs over profileChannels.Count directly; with a null list nothing
                // follows the zero count byte.
                if (profileChannels != null)
                {
                    for (int i = 0; i < profileChannels.Count; i++)
                    {
                        DataUtils.CheckBufferSize(ref _buffer, offset + 1, true);

                        DataUtils.ByteToData((byte)profileChannels[i].ChannelType, ref _buffer, ref offset);
                        DataUtils.ByteToData((byte)profileChannels[i].ValueType, ref _buffer, ref offset);
                        // CountValues is taken from the channel object as it is. The flag and
                        // value lists below are written in full whatever their own lengths, so a
                        // reader depends on these agreeing.
                        DataUtils.UInt16ToData(profileChannels[i].CountValues, ref _buffer, ref offset, false);

                        if (profileChannels[i].ValuesFlags != null)
                        {
                            for (int j = 0; j < profileChannels[i].ValuesFlags.Count; j++)
                            {
                                DataUtils.ByteToData((byte)profileChannels[i].ValuesFlags[j], ref _buffer, ref offset);
                            }
                        }

                        // The stored value type picks the encoding: float channels send four-byte
                        // Singles, double channels eight-byte Doubles, and every other type
                        // eight-byte Int64 values. Only the list that matches the type is written;
                        // the other two are ignored.
                        if (profileChannels[i].ValueType == enum_Energy_Meter_Profile_Channel_Stored_Value_Type.value_Type_Float)
                        {
                            if (profileChannels[i].ValuesFloat != null)
                            {
                                for (int j = 0; j < profileChannels[i].ValuesFloat.Count; j++)
                                {
                                    DataUtils.SingleToData((Single)profileChannels[i].ValuesFloat[j], ref _buffer, ref offset, false);
                                }
                            }
                        }
                        else if (profileChannels[i].ValueType == enum_Energy_Meter_Profile_Channel_Stored_Value_Type.value_Type_Double)
                        {
                            if (profileChannels[i].ValuesDouble != null)
                            {
                                for (int j = 0; j < profileChannels[i].ValuesDouble.Count; j++)
                                {
                                    DataUtils.DoubleToData(profileChannels[i].ValuesDouble[j], ref _buffer, ref offset, false);
                                }
                            }
                        }
                        else
                        {
                            if (profileChannels[i].ValuesInt64 != null)
                            {
                                for (int j = 0; j < profileChannels[i].ValuesInt64.Count; j++)
                                {
                                    DataUtils.Int64ToData(profileChannels[i].ValuesInt64[j], ref _buffer, ref offset, false);
                                }
                            }
                        }

                        // The additional values follow the main values and get the channel's value
                        // type, so their width matches the channel's.
                        ProfileChannelAddValuesToData(profileChannels[i].ValueType, profileChannels[i].AddValues, ref _buffer, ref offset);

                        // One watchdog toggle per channel written, so a long answer keeps
                        // signalling progress.
                        if (watchdog != null)
                        {
                            watchdog.ToggleWatchDog();
                        }
                    }
                }
            }
            try
            {
                return Common.GetCommandAnswer((byte)cmndCode, AccountCommandAnswer.ReadProfile30Minute, _buffer, offset);
            }
            finally
            {
                TruncBuffer();
            }
        }
        #endregion ReadProfile30Minute


        #region ReadDrums
        
        /// <summary>
        /// Parses serial, start, end, a drum-type byte and a channel mask after the ReadDrums
        /// header. The drum-type byte is cast to enum_Energy_Meter_Drum_Type as it is, so values
        /// outside the named members arrive as plain numbers. On failure drumType keeps its preset
        /// MonthDrum.
        /// </summary>
        public bool DecodeReadDrums(byte[] cmnd, out string serialNumber, out DateTime? startDT, out DateTime? endDT, out enum_Energy_Meter_Drum_Type drumType, out UInt16 channelMask)
        {
            serialNumber = string.Empty;
            startDT = null;
            endDT = null;
            drumType = enum_Energy_Meter_Drum_Type.MonthDrum;
            channelMask = 0;

            byte val = 0;
            int offset = 0;

            if (cmnd == null)
            {
                return false;
            }

            if (!Common.CheckCommand(AccountCommand.ReadDrums, cmnd, ref offset))
            {
                return false;
            }

            if (!Common.DataToWideString(cmnd, ref offset, 1, out serialNumber))
            {
                return false;
            }

            if (!DataUtils.DataToDateTime1900(cmnd, ref offset, false, out startDT))
            {
                return false;
            }

            if (!DataUtils.DataToDateTime1900(cmnd, ref offset, false, out endDT))
            {
                return false;
            }

            if (!DataUtils.DataToByte(cmnd, ref offset, out val))
            {
                return false;
            }

            drumType = (enum_Energy_Meter_Drum_Type)val;

            if (!DataUtils.DataToUInt16(cmnd, ref offset, false, out channelMask))
            {
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// Writes serial, result and, when OK, the refresh time, the drum type, a one-byte drum
        /// count and, per drum, its check date and a one-byte channel count. Each channel is a type
        /// byte, the constant 2, the Double drum value, the supportConsumption flag and the Double
        /// interval consumption. The consumption Double is written whatever the flag says; only the
        /// flag byte before it changes.
        /// </summary>
        public byte[] ComandReadDrums(ResultCode cmndCode, string serialNumber, ResultCode resultCode, DateTime? refreshDT, enum_Energy_Meter_Drum_Type drumType, Energy_Meter_Drums_Container drumValues, bool supportConsumption, ITK16_L_WatchDog watchdog)
        {
            int offset = 0;

            Common.WideStringToData(serialNumber, ref _buffer, ref offset, 1);

            DataUtils.ByteToData((byte)resultCode, ref _buffer, ref offset);

            if (resultCode == ResultCode.OK)
            {
                DataUtils.DateTime1900ToData(refreshDT, ref _buffer, ref offset, false);

                DataUtils.ByteToData((byte)drumType, ref _buffer, ref offset);

                byte count = 0;

                // Either a null container or a null array writes count 0 and no drum data.
                if (drumValues != null && drumValues.Drums_Array != null)
                {
                    count = (byte)drumValues.Drums_Array.Count;
                }

                DataUtils.ByteToData(count, ref _buffer, ref offset);

                for (int i = 0; i < count; i++)
                {
                    DataUtils.DateTime1900ToData(drumValues.Drums_Array[i].Date_Check, ref _buffer, ref offset, false);

                    byte countChennels = 0;

                    // A drum with null channel data is written as its date plus a zero channel
                    // count.
                    if (drumValues.Drums_Array[i].DataByChannels != null)
                    {
                        countChennels = (byte)drumValues.Drums_Array[i].DataByChannels.Count;
                    }

                    DataUtils.ByteToData(countChennels, ref _buffer, ref offset);

                    for (int j = 0; j < countChennels; j++)
                    {
                        DataUtils.CheckBufferSize(ref _buffer, offset + 1, true);

                        DataUtils.ByteToData((byte)drumValues.Drums_Array[i].DataByChannels[j].Drum_ChannelType, ref _buffer, ref offset);
                        DataUtils.ByteToData(2, ref _buffer, ref offset);
                        DataUtils.DoubleToData(drumValues.Drums_Array[i].DataByChannels[j].Drum_value, ref _buffer, ref offset, false);

                        DataUtils.BoolToData(supportConsumption, ref _buffer, ref offset);
                        DataUtils.DoubleToData(drumValues.Drums_Array[i].DataByChannels[j].Interval_Consumption, ref _buffer, ref offset, false);

                        // The watchdog is toggled per channel, not per drum, so a drum with no
                        // channels causes no toggle.
                        if (watchdog != null)
                        {
                            watchdog.ToggleWatchDog();
                        }
                    }
                }
            }
            try
            {
                return Common.GetCommandAnswer((byte)cmndCode, AccountCommandAnswer.ReadDrums, _buffer, offset);
            }
            finally
            {
                TruncBuffer();
            }
        }
        #endregion ReadDrums


        #region ReadEvents

        /// <summary>
        /// Same field order as DecodeReadLinkStateHistory, under the ReadEvents header: serial,
        /// start, end and a UInt16 maximum event count.
        /// </summary>
        public bool DecodeReadEvents(byte[] cmnd, out string serialNumber, out DateTime? startDT, out DateTime? endDT, out UInt16 maxEvents)
        {
            serialNumber = string.Empty;
            startDT = null;
            endDT = null;
            maxEvents = 0;

            int offset = 0;

            if (cmnd == null)
            {
                return false;
            }

            if (!Common.CheckCommand(AccountCommand.ReadEvents, cmnd, ref offset))
            {
                return false;
            }

            if (!Common.DataToWideString(cmnd, ref offset, 1, out serialNumber))
            {
                return false;
            }

            if (!DataUtils.DataToDateTime1900(cmnd, ref offset, false, out startDT))
            {
                return false;
            }

            if (!DataUtils.DataToDateTime1900(cmnd, ref offset, false, out endDT))
            {
                return false;
            }

            if (!DataUtils.DataToUInt16(cmnd, ref offset, false, out maxEvents))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes serial, result and, when OK, the refresh time, a "more" flag and a UInt16 event
        /// count. Events follow until the list ends or the 65485 limit is passed. Each event is a
        /// time, a one-byte code, the Int32 meter-specific code and the text returned by
        /// CodeToInfoString for that code. The wrapping uses AccountCommandAnswer.ReadJournal as
        /// the answer code.
        /// </summary>
        public byte[] ComandReadEvents(ResultCode cmndCode, string serialNumber, ResultCode resultCode, DateTime? refreshDT, bool isNotFull, Energy_Meter_Profile_Events_State events, ITK16_L_WatchDog watchdog)
        {
            int offset = 0;

            Common.WideStringToData(serialNumber, ref _buffer, ref offset, 1);

            DataUtils.ByteToData((byte)resultCode, ref _buffer, ref offset);

            if (resultCode == ResultCode.OK)
            {
                DataUtils.DateTime1900ToData(refreshDT, ref _buffer, ref offset, false);

                // The flag position is recorded after the refresh time, so the later patch lands
                // on the flag and not on the date.
                int offsetMore = offset;

                DataUtils.BoolToData(isNotFull, ref _buffer, ref offset);

                UInt16 count = 0;

                if (events != null && events.Event_array != null)
                {
                    count = (UInt16)events.Event_array.Count;
                }

                int offsetCount = offset;
                DataUtils.UInt16ToData(count, ref _buffer, ref offset, false);

                for (int i = 0; i < count; i++)
                {
                    DataUtils.CheckBufferSize(ref _buffer, offset + 1, true);

                    int offsetNext = offset;

                    DataUtils.DateTime1900ToData(events.Event_array[i].event_datetime, ref _buffer, ref offset, false);
                    DataUtils.ByteToData((byte)events.Event_array[i].Event_code, ref _buffer, ref offset);
                    DataUtils.Int32ToData(events.Event_array[i].MeterSpecificEventCode, ref _buffer, ref offset, false);
                    Common.WideStringToData(events.Event_array[i].CodeToInfoString(events.Event_array[i].MeterSpecificEventCode), ref _buffer, ref offset, 2);

                    // Same cut-off rule as the link-state journal: the overflowing event is
                    // removed, the flag becomes true and the count is rewritten to i. Example:
                    // with 1000 events, where event 600 crosses the limit, 600 events are sent
                    // with the flag set.
                    if (offset > 65485)
                    {
                        offset = offsetNext;

                        DataUtils.BoolToData(true, ref _buffer, ref offsetMore);
                        DataUtils.UInt16ToData((UInt16)i, ref _buffer, ref offsetCount, false);

                        break;
                    }

                    if (watchdog != null)
                    {
                        watchdog.ToggleWatchDog();
                    }
                }
            }

            try
            {
                return Common.GetCommandAnswer((byte)cmndCode, AccountCommandAnswer.ReadJournal, _buffer, offset);
            }
            finally
            {
                TruncBuffer();
            }
        }
        #endregion ReadEvents


        #region ServerRefreshData

        /// <summary>
        /// Parses a refresh request: serial and a start/end range, with no count or mask after
        /// them.
        /// </summary>
        public bool DecodeRefreshData(byte[] cmnd, out string serialNumber, out DateTime? startDT, out DateTime? endDT)
        {
            serialNumber = string.Empty;
            startDT = null;
            endDT = null;

            int offset = 0;

            if (cmnd == null)
            {
                return false;
            }

            if (!Common.CheckCommand(AccountCommand.RefreshData, cmnd, ref offset))
            {
                return false;
            }

            if (!Common.DataToWideString(cmnd, ref offset, 1, out serialNumber))
            {
                return false;
            }

            if (!DataUtils.DataToDateTime1900(cmnd, ref offset, false, out startDT))
            {
                return false;
            }

            if (!DataUtils.DataToDateTime1900(cmnd, ref offset, false, out endDT))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Acknowledges a refresh with serial and result only; no data follows, even when the
        /// result is OK.
        /// </summary>
        public byte[] ComandRefreshData(ResultCode cmndCode, string serialNumber, ResultCode resultCode)
        {
            int offset = 0;

            Common.WideStringToData(serialNumber, ref _buffer, ref offset, 1);
            DataUtils.ByteToData((byte)resultCode, ref _buffer, ref offset);

            return Common.GetCommandAnswer((byte)cmndCode, AccountCommandAnswer.RefreshData, _buffer, offset);
        }

        #endregion ServerRefreshData


        #region ReadProfile

        /// <summary>
        /// Like the 30-minute request, but with a UInt16 period read right after the serial number
        /// and before the dates; the channel mask still comes last.
        /// </summary>
        public bool DecodeReadProfile(byte[] cmnd, out string serialNumber, out UInt16 period, out DateTime? startDT, out DateTime? endDT, out UInt16 channelMask)
        {
            serialNumber = string.Empty;
            period = 0;
            startDT = null;
            endDT = null;
            channelMask = 0;

            int offset = 0;

            if (cmnd == null)
            {
                return false;
            }

            if (!Common.CheckCommand(AccountCommand.ReadProfile, cmnd, ref offset))
            {
                return false;
            }

            if (!Common.DataToWideString(cmnd, ref offset, 1, out serialNumber))
            {
                return false;
            }

            if (!DataUtils.DataToUInt16(cmnd, ref offset, false, out period))
            {
                return false;
            }

            if (!DataUtils.DataToDateTime1900(cmnd, ref offset, false, out startDT))
            {
                return false;
            }

            if (!DataUtils.DataToDateTime1900(cmnd, ref offset, false, out endDT))
            {
                return false;
            }

            if (!DataUtils.DataToUInt16(cmnd, ref offset, false, out channelMask))
            {
                return false;
            }

            return true;
        }


        /// <summary>
        /// Same answer as ComandReadProfile30Minute, with two differences. The period is written
        /// after the three times and before the channel count. The channel loop is bounded by the
        /// count byte instead of the list's Count, and a null list still writes the zero count.
        /// </summary>
        public byte[] ComandReadProfile(ResultCode cmndCode, string serialNumber, UInt16 period, ResultCode resultCode, DateTime? refreshDT, DateTime? startDT, DateTime? endDT, List<ProfileChannelValues> profileChannels, ITK16_L_WatchDog watchdog)
        {
            int offset = 0;

            Common.WideStringToData(serialNumber, ref _buffer, ref offset, 1);

            DataUtils.ByteToData((byte)resultCode, ref _buffer, ref offset);

            if (resultCode == ResultCode.OK)
            {
                DataUtils.DateTime1900ToData(refreshDT, ref _buffer, ref offset, false);
                DataUtils.DateTime1900ToData(startDT, ref _buffer, ref offset, false);
                DataUtils.DateTime1900ToData(endDT, ref _buffer, ref offset, false);
                DataUtils.UInt16ToData(period, ref _buffer, ref offset, false);

                byte count = 0;

                if (profileChannels != null)
                {
                    count = (byte)profileChannels.Count;
                }

                DataUtils.ByteToData(count, ref _buffer, ref offset);

                for (int i = 0; i < count; i++)
                {
                    DataUtils.CheckBufferSize(ref _buffer, offset + 1, true);

                    DataUtils.ByteToData((byte)profileChannels[i].ChannelType, ref _buffer, ref offset);
                    DataUtils.ByteToData((byte)profileChannels[i].ValueType, ref _buffer, ref offset);
                    DataUtils.UInt16ToData(profileChannels[i].CountValues, ref _buffer, ref offset, false);

                    if (profileChannels[i].ValuesFlags != null)
                    {
                        for (int j = 0; j < profileChannels[i].ValuesFlags.Count; j++)
                        {
                            DataUtils.ByteToData((byte)profileChannels[i].ValuesFlags[j], ref _buffer, ref offset);
                        }
                    }

                    if (profileChannels[i].ValueType == enum_Energy_Meter_Profile_Channel_Stored_Value_Type.value_Type_Float)
                    {
                        if (profileChannels[i].ValuesFloat != null)
                        {
                            for (int j = 0; j < profileChannels[i].ValuesFloat.Count; j++)
                            {
                                DataUtils.SingleToData((Single)profileChannels[i].ValuesFloat[j], ref _buffer, ref offset, false);
                            }
                        }
                    }
                    else if (profileChannels[i].ValueType == enum_Energy_Meter_Profile_Channel_Stored_Value_Type.value_Type_Double)
                    {
                        if (profileChannels[i].ValuesDouble != null)
                        {
                            for (int j = 0; j < profileChannels[i].ValuesDouble.Count; j++)
                            {
                                DataUtils.DoubleToData(profileChannels[i].ValuesDouble[j], ref _buffer, ref offset, false);
                            }
                        }
                    }
                    else
                    {
                        if (profileChannels[i].ValuesInt64 != null)
                        {
                            for (int j = 0; j < profileChannels[i].ValuesInt64.Count; j++)
                            {
                                DataUtils.Int64ToData(profileChannels[i].ValuesInt64[j], ref _buffer, ref offset, false);
                            }
                        }
                    }

                    ProfileChannelAddValuesToData(profileChannels[i].ValueType, profileChannels[i].AddValues, ref _buffer, ref offset);

                    if (watchdog != null)
                    {
                        watchdog.ToggleWatchDog();
                    }
                }
            }
            try
            {
                return Common.GetCommandAnswer((byte)cmndCode, AccountCommandAnswer.ReadProfile, _buffer, offset);
            }
            finally
            {
                TruncBuffer();
            }
        }
        #endregion ReadProfile


        #region ReadTi Profile

        /// <summary>
        /// Parses a request with no serial number: a byte selecting NminProfile, then start and
        /// end, then the UseKT and UseBypass bytes. Each flag byte is true for any non-zero value,
        /// such as 1 or 255, and false only for 0.
        /// </summary>
        public bool DecodeReadTiProfile(byte[] cmnd, out bool NminProfile, out DateTime? startDT,
            out DateTime? endDT, out bool UseKT, out bool UseBypass)
        {
            UseKT = false;
            UseBypass = false;
            NminProfile = false;
            startDT = null;
            endDT = null;

            int offset = 0;

            if (cmnd == null)
            {
                return false;
            }

            if (!Common.CheckCommand(AccountCommand.ReadTiProfile, cmnd, ref offset))
            {
                return false;
            }

            byte val = 0;
            if (!DataUtils.DataToByte(cmnd, ref offset, out val))
            {
                return false;
            }

            NminProfile = val > 0;

            if (!DataUtils.DataToDateTime1900(cmnd, ref offset, false, out startDT))
            {
                return false;
            }

            if (!DataUtils.DataToDateTime1900(cmnd, ref offset, false, out endDT))
            {
                return false;
            }

            if (!DataUtils.DataToByte(cmnd, ref offset, out val))
            {
                return false;
            }

            UseKT = val > 0;

            if (!DataUtils.DataToByte(cmnd, ref offset, out val))
            {
                return false;
            }

            UseBypass = val > 0;

            return true;
        }


        /// <summary>
        /// Writes the result and, when OK, start, end, period, a channel count and, per channel, a
        /// type byte, a UInt16 CountValues, the flag bytes and the Double values. There is no
        /// serial number, no value-type byte and no additional-values section, because every value
        /// written here is a Double.
        /// </summary>
        public byte[] ComandReadTiProfile(ResultCode cmndCode, UInt16 period, ResultCode resultCode, DateTime? startDT, DateTime? endDT, List<TiProfileChannelValues> profileChannels, ITK16_L_WatchDog watchdog)
        {
            int offset = 0;

            DataUtils.ByteToData((byte)resultCode, ref _buffer, ref offset);

            if (resultCode == ResultCode.OK)
            {
                DataUtils.DateTime1900ToData(startDT, ref _buffer, ref offset, false);
                DataUtils.DateTime1900ToData(endDT, ref _buffer, ref offset, false);
                DataUtils.UInt16ToData(period, ref _buffer, ref offset, false);

                byte count = 0;

                if (profileChannels != null)
                {
                    count = (byte)profileChannels.Count;
                }

                DataUtils.ByteToData(count, ref _buffer, ref offset);

                for (int i = 0; i < count; i++)
                {
                    DataUtils.CheckBufferSize(ref _buffer, offset + 1, true);

                    DataUtils.ByteToData((byte)profileChannels[i].ChannelType, ref _buffer, ref offset);
                    DataUtils.UInt16ToData(profileChannels[i].CountValues, ref _buffer, ref offset, false);

                    if (profileChannels[i].ValuesFlags != null)
                    {
                        for (int j = 0; j < profileChannels[i].ValuesFlags.Count; j++)
                        {
                            DataUtils.ByteToData(profileChannels[i].ValuesFlags[j], ref _buffer, ref offset);
                        }
                    }

                    if (profileChannels[i].ValuesDouble != null)
                    {
                        for (int j = 0; j < profileChannels[i].ValuesDouble.Count; j++)
                        {
                            DataUtils.DoubleToData(profileChannels[i].ValuesDouble[j], ref _buffer, ref offset, false);
                        }
                    }

                    if (watchdog != null)
                    {
                        watchdog.ToggleWatchDog();
                    }
                }
            }
            try
            {
                return Common.GetCommandAnswer((byte)cmndCode, AccountCommandAnswer.ReadTiProfile, _buffer, offset);
            }
            finally
            {
                TruncBuffer();
            }
        }
        #endregion ReadProfile



        #region ReadTI Drums

        /// <summary>
        /// Parses start, end and one UseKT byte, where any non-zero value means true, after the
        /// ReadTiDrums header; there is no serial number or channel mask.
        /// </summary>
        public bool DecodeReadTiDrums(byte[] cmnd, out DateTime? startDT, out DateTime? endDT, out bool UseKT)
        {
            UseKT = false;
            startDT = null;
            endDT = null;

            byte val = 0;
            int offset = 0;

            if (cmnd == null)
            {
                return false;
            }

            if (!Common.CheckCommand(AccountCommand.ReadTiDrums, cmnd, ref offset))
            {
                return false;
            }

            if (!DataUtils.DataToDateTime1900(cmnd, ref offset, false, out startDT))
            {
                return false;
            }

            if (!DataUtils.DataToDateTime1900(cmnd, ref offset, false, out endDT))
            {
                return false;
            }

            if (!DataUtils.DataToByte(cmnd, ref offset, out val))
            {
                return false;
            }

            UseKT = (val > 0);

            return true;
        }


        /// <summary>
        /// Writes the drum block of ComandReadDrums without serial, refresh time or drum type, and
        /// without watchdog calls. The consumption flag is always written as false, but the
        /// interval consumption Double still follows it. Each channel record therefore keeps the
        /// same shape as in ComandReadDrums.
        /// </summary>
        public byte[] ComandReadTiDrums(ResultCode cmndCode, ResultCode resultCode, Energy_Meter_Drums_Container drumValues)
        {
            int offset = 0;

            DataUtils.ByteToData((byte)resultCode, ref _buffer, ref offset);

            if (resultCode == ResultCode.OK)
            {
                byte count = 0;

                if (drumValues != null && drumValues.Drums_Array != null)
                {
                    count = (byte)drumValues.Drums_Array.Count;
                }

                DataUtils.ByteToData(count, ref _buffer, ref offset);

                for (int i = 0; i < count; i++)
                {
                    DataUtils.DateTime1900ToData(drumValues.Drums_Array[i].Date_Check, ref _buffer, ref offset, false);

                    byte countChennels = 0;

                    if (drumValues.Drums_Array[i].DataByChannels != null)
                    {
                        countChennels = (byte)drumValues.Drums_Array[i].DataByChannels.Count;
                    }

                    DataUtils.ByteToData(countChennels, ref _buffer, ref offset);

                    for (int j = 0; j < countChennels; j++)
                    {
                        DataUtils.CheckBufferSize(ref _buffer, offset + 1, true);

                        DataUtils.ByteToData((byte)drumValues.Drums_Array[i].DataByChannels[j].Drum_ChannelType, ref _buffer, ref offset);
                        DataUtils.ByteToData(2, ref _buffer, ref offset);
                        DataUtils.DoubleToData(drumValues.Drums_Array[i].DataByChannels[j].Drum_value, ref _buffer, ref offset, false);

                        DataUtils.BoolToData(false, ref _buffer, ref offset);
                        DataUtils.DoubleToData(drumValues.Drums_Array[i].DataByChannels[j].Interval_Consumption, ref _buffer, ref offset, false);
                    }
                }
            }
            try
            {
                return Common.GetCommandAnswer((byte)cmndCode, AccountCommandAnswer.ReadTiDrums, _buffer, offset);
            }
            finally
            {
                TruncBuffer();
            }
        }
        #endregion ReadTI Drums


        #region ReadTiEvents

        /// <summary>
        /// Reads start, end and a UInt16 maximum event count after the ReadTiEvents header, with no
        /// serial number.
        /// </summary>
        public bool DecodeReadTiEvents(byte[] cmnd, out DateTime? startDT, out DateTime? endDT, out UInt16 maxEvents)
        {
            startDT = null;
            endDT = null;
            maxEvents = 0;

            int offset = 0;

            if (cmnd == null)
            {
                return false;
            }

            if (!Common.CheckCommand(AccountCommand.ReadTiEvents, cmnd, ref offset))
            {
                return false;
            }

            if (!DataUtils.DataToDateTime1900(cmnd, ref offset, false, out startDT))
            {
                return false;
            }

            if (!DataUtils.DataToDateTime1900(cmnd, ref offset, false, out endDT))
            {
                return false;
            }

            if (!DataUtils.DataToUInt16(cmnd, ref offset, false, out maxEvents))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same event layout and 65485 cut-off as ComandReadEvents, but without serial number,
        /// refresh time or watchdog. The flag position is saved right after the result byte.
        /// </summary>
        public byte[] ComandReadTiEvents(ResultCode cmndCode, ResultCode resultCode, bool isNotFull, Energy_Meter_Profile_Events_State events)
        {
            int offset = 0;

            DataUtils.ByteToData((byte)resultCode, ref _buffer, ref offset);

            if (resultCode == ResultCode.OK)
            {
                int offsetMore = offset;

                DataUtils.BoolToData(isNotFull, ref _buffer, ref offset);

                UInt16 count = 0;

                if (events != null && events.Event_array != null)
                {
                    count = (UInt16)events.Event_array.Count;
                }

                int offsetCount = offset;
                DataUtils.UInt16ToData(count, ref _buffer, ref offset, false);

                for (int i = 0; i < count; i++)
                {
                    DataUtils.CheckBufferSize(ref _buffer, offset + 1, true);

                    int offsetNext = offset;

                    DataUtils.DateTime1900ToData(events.Event_array[i].event_datetime, ref _buffer, ref offset, false);
                    DataUtils.ByteToData((byte)events.Event_array[i].Event_code, ref _buffer, ref offset);
                    DataUtils.Int32ToData(events.Event_array[i].MeterSpecificEventCode, ref _buffer, ref offset, false);
                    Common.WideStringToData(events.Event_array[i].CodeToInfoString(events.Event_array[i].MeterSpecificEventCode), ref _buffer, ref offset, 2);

                    if (offset > 65485)
                    {
                        offset = offsetNext;

                        DataUtils.BoolToData(true, ref _buffer, ref offsetMore);
                        DataUtils.UInt16ToData((UInt16)i, ref _buffer, ref offsetCount, false);

                        break;
                    }
                }
            }
            try
            {
                return Common.GetCommandAnswer((byte)cmndCode, AccountCommandAnswer.ReadTiEvents, _buffer, offset);
            }
            finally
            {
                TruncBuffer();
            }
        }
        #endregion ReadTiEvents


        #region SyncXmlDesc

        /// <summary>
        /// Декодировать XML-файл технологического описания базы данных
        /// </summary>
        /// <param name="cmnd">входной пакет SyncCompressXmlData</param>
        /// <param name="xmlBinData">раскодированный BIN-файл</param>
        /// <returns>true=проверка и декодирование выполнены успешно</returns>
        public bool DecodeSyncXmlDesc(byte[] cmnd, out byte[] xmlBinData)
        {
            // Layout after the SyncCompressXmlData header: a compress-flag byte, a UInt16 size and
            // that many data bytes. When the flag is 1, the bytes are passed to
            // Common.DecompressData and its output is returned in xmlBinData.
            xmlBinData = null;
            if (cmnd == null)
            {
                return false;
            }
            int offset = 0;

            // тип команды, должен быть SyncCompressXmlData
            if (!Common.CheckCommand(AccountCommand.SyncCompressXmlData, cmnd, ref offset))
            {
                return false;
            }

            byte[] data;
            byte compressFlag;
            ushort origSize;

            // compress flag
            if (!DataUtils.DataToByte(cmnd, ref offset, out compressFlag))
            {
                return false;
            }

            // размер оригинального файла
            if (!DataUtils.DataToUInt16(cmnd, ref offset, false, out origSize))
            {
                return false;
            }

            // массив сжатых данных
            data = new byte[origSize];
            // The size field is a UInt16, so at most 65535 bytes can be declared and copied into
            // data from the current offset.
            if (!DataUtils.DataToArray(cmnd, ref offset, ref data, 0, origSize))
            {
                return false;
            }

            if (compressFlag == 1)
            {
                // приходит запакованный XML
                if (!Common.DecompressData(data, 0, origSize, out xmlBinData))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Сервер: результат синхронизации сжатого XML-файла технологического описания бд
        /// </summary>
        /// <param name="cmndCode">код команды клиента</param>
        /// <param name="resultCode">код результата</param>
        /// <returns>результат</returns>
        public byte[] CommandSyncXmlDesc(ResultCode cmndCode, ResultCode resultCode)
        {
            // Only the result byte is sent back, under the SyncCompressXmlData answer code.
            int offset = 0;
            DataUtils.ByteToData((byte)resultCode, ref _buffer, ref offset);

            return Common.GetCommandAnswer((byte)cmndCode, AccountCommandAnswer.SyncCompressXmlData, _buffer, offset);
        }

        /// <summary>
        /// Декодировать запрос клиента о версии описания базы данных
        /// </summary>
        /// <param name="cmnd">пакет клиента</param>
        /// <returns>результат декодирования</returns>
        public bool DecodeGetXmlDescHash(byte[] cmnd)
        {
            // The request carries nothing beyond its header, so success only means that the header
            // matched GetXmlDescHash.
            int offset = 0;
            if (cmnd == null)
            {
                return false;
            }

            // тип команды, должен быть GetXmlDescHash
            if (!Common.CheckCommand(AccountCommand.GetXmlDescHash, cmnd, ref offset))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Сервер: результат вычисления md5-хэша описания БД в формате XML
        /// </summary>
        /// <param name="cmndCode">код команды клиента</param>
        /// <param name="resultCode">код результата</param>
        /// <param name="hash">md5-хэш файла XML</param>
        /// <returns>результат</returns>
        public byte[] CommandGetXmlDescHash(ResultCode cmndCode, ResultCode resultCode, string hash)
        {
            // Layout: result byte, a UInt16 length of the hash string, then the string written by
            // DataUtils.StringToData. For a 32-character hex MD5 string the length field is 32; a
            // null hash gives length 0.
            int offset = 0;
            DataUtils.ByteToData((byte)resultCode, ref _buffer, ref offset);

            // если md5-хэша нет, то выдать длину md5-хэша равной нулю
            ushort length = (ushort)(hash == null ? 0 : hash.Length);
            DataUtils.UInt16ToData(length, ref _buffer, ref offset, false);

            // строка - хэш
            DataUtils.StringToData(hash, ref _buffer, ref offset);

            return Common.GetCommandAnswer((byte)cmndCode, AccountCommandAnswer.GetXmlDescHash, _buffer, offset);
        }

        #endregion SyncXmlDesc


        //read tariff store
        #region ConsumerData

        #region ConsumerPower

        /// <summary>
        /// Декодировать запрос о мощности потребителей
        /// </summary>
        /// <param name="cmnd">входной пакет</param>
        /// <param name="compress">true=результат будет упакован</param>
        /// <param name="maxCount">максимально допустимое количество записей о мощности потребителей</param>
        /// <param name="meterList">список запрашиваемых приборов</param>
        /// <returns>результат декодирования</returns>
        public bool DecodeReadConsumerPower(byte[] cmnd, out bool compress, out UInt16 maxCount, out MeterCommandParams[] meterList)
        {
            // Reads a raw UInt16 command code instead of calling Common.CheckCommand, then a
            // compress flag. When the flag is set, Common.DecompressCommand receives cmnd and
            // offset by ref, so the rest of the parse reads from whatever array and position it
            // leaves. Then come maxCount, a UInt16 meter count and, per meter, an Int32 link ID,
            // start and end in the 2000-based date format and a UInt16-counted list of Int32
            // command IDs.
            compress = false;
            maxCount = 0;
            meterList = null;

            if (cmnd == null)
            {
                return false;
            }
            int offset = 0;

            UInt16 cmndCode;
            // тип команды, должен быть ClientReadPower
            if (!DataUtils.DataToUInt16(cmnd, ref offset, false, out cmndCode))
            {
                return false;
            }
            // должна быть команда ClientReadPower
            if (cmndCode != (UInt16)AccountCommand.ReadConsumerPower)
            {
                return false;
            }
            if (!DataUtils.DataToBool(cmnd, ref offset, out compress))
            {
                return false;
            }

            // если нужно, распаковать пакет
            if (compress && !Common.DecompressCommand(ref cmnd, ref offset, false))
            {
                return false;
            }

            // макс. количество запрошенных показаний
            if (!DataUtils.DataToUInt16(cmnd, ref offset, false, out maxCount))
            {
                return false;
            }

            // количество счётчиков
            UInt16 count = 0;
            if (!DataUtils.DataToUInt16(cmnd, ref offset, false, out count))
            {
                return false;
            }
            // массив счётчиков
            meterList = new MeterCommandParams[count];

            // данные счётчиков
            for (int i = 0; i < count; i++)
            {
                // The array was allocated for the full count first, so on a false return the slots
                // after the failing meter are still null.
                meterList[i] = new MeterCommandParams();

                // ID завязки прибор-точка учёта
                if (!DataUtils.DataToInt32(cmnd, ref offset, false, out meterList[i].MeterID))
                {
                    return false;
                }

                // интервал дат опроса
                if (!DataUtils.DataToDateTime2000(cmnd, ref offset, false, out meterList[i].StartDT))
                {
                    return false;
                }
                if (!DataUtils.DataToDateTime2000(cmnd, ref offset, false, out meterList[i].EndDT))
                {
                    return false;
                }

                UInt16 cmndCount;
                // список ID команд
                if (!DataUtils.DataToUInt16(cmnd, ref offset, false, out cmndCount))
                {
                    return false;
                }
                // A command count of 0 gives an empty, non-null ID array.
                meterList[i].CommandIDList = new Int32[cmndCount];
                for (int j = 0; j < cmndCount; j++)
                {
                    if (!DataUtils.DataToInt32(cmnd, ref offset, false, out meterList[i].CommandIDList[j]))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Сервер: результат запроса о мощности потребителей
        /// </summary>
        /// <param name="compress">true=результат будет упакован</param>
        /// <param name="overflow">true=имеются данные ещё о мощностях</param>
        /// <param name="meterPowerList">массив данных о мощностях</param>
        /// <returns>результат</returns>
        public byte[] CommandReadConsumerPower(bool compress, bool overflow, ConsumerPowerManagementStore[] meterPowerList)
        {
            // Writes the UInt16 answer code, the compress flag, the overflow flag, a UInt16 record
            // count and the records from ConsumerPower.ConsumerPowerToData. compressParamOffset
            // marks the byte after the compress flag. With compression on, everything from the
            // overflow flag to the end goes to Common.CompressCommand, while the code and the
            // compress flag stay uncompressed. The request decoders likewise decompress only after
            // reading their compress flag.
            int offset = 0;

            // код ответа команды ClientReadPower
            DataUtils.UInt16ToData((UInt16)AccountCommandAnswer.ReadConsumerPower, ref _buffer, ref offset, false);

            // признак упаковки пакета
            DataUtils.BoolToData(compress, ref _buffer, ref offset);
            int compressParamOffset = offset;

            // признак переполнения пакета - что это ещё не все показания о мощности потребителей
            DataUtils.BoolToData(overflow, ref _buffer, ref offset);

            // записи о мощности
            UInt16 count = (UInt16)DataUtils.Length(meterPowerList);
            DataUtils.UInt16ToData(count, ref _buffer, ref offset, false);
            for (int i = 0; i < count; i++)
            {
                ConsumerPower.ConsumerPowerToData(meterPowerList[i], ref _buffer, ref offset, false);
            }

            if (compress)
            {
                // The span passed runs from the overflow flag to the current end. offset goes in
                // by ref, so CompressCommand can change the length that ExtractBuffer then takes.
                Common.CompressCommand(ref _buffer, ref offset, compressParamOffset, offset - compressParamOffset, false);
            }
            return ExtractBuffer(offset);
        }

        #endregion ConsumerPower


        #region AddPower

        /// <summary>
        /// Декодировать запрос об добавлении данных о мощностях
        /// </summary>
        /// <param name="cmnd">входной пакет</param>
        /// <param name="commands">команды, созданные удаленным планом</param>
        /// <returns>результат декодирования</returns>
        public bool DecodeAddPowerCommands(byte[] cmnd, out ConsumerPowerManagementStore commands)
        {
            // Checks the UInt16 AddPowerCommands code and hands the rest to
            // ConsumerPower.DataToConsumerPower. No compress flag is read for this command, and
            // commands stays null if the header does not match.
            commands = null;

            if (cmnd == null)
            {
                return false;
            }
            int offset = 0;

            UInt16 cmndCode;
            // тип команды, должен быть ClientAddPower
            if (!DataUtils.DataToUInt16(cmnd, ref offset, false, out cmndCode))
            {
                return false;
            }
            // должна быть команда ClientAddPower
            if (cmndCode != (UInt16)AccountCommand.AddPowerCommands)
            {
                return false;
            }
            if (!ConsumerPower.DataToConsumerPower(cmnd, ref offset, false, out commands))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Сервер: результат запроса о мощностях по прибору
        /// </summary>
        /// <param name="commandResult">результат запроса</param>
        /// <returns>результат</returns>
        public byte[] CommandAddPowerCommands(CommandResult commandResult)
        {
            // The UInt16 answer code, two bytes, is followed by one CommandResult byte, three
            // bytes in total.
            int offset = 0;

            // код ответа команды AddConsumerPower 
            DataUtils.UInt16ToData((UInt16)AccountCommandAnswer.AddPowerCommands, ref _buffer, ref offset, false);

            // результат запроса
            DataUtils.ByteToData((byte)commandResult, ref _buffer, ref offset);

            return ExtractBuffer(offset);
        }

        #endregion RequestPower
         
        #region ReadTariffStore


        /// <summary>
        /// Same header, decompression step and meter list as DecodeReadConsumerPower, but each
        /// meter has only its Int32 ID and the start/end pair, with no command ID list.
        /// </summary>
        public bool DecodeReadTariffStore(byte[] cmnd, out bool compress, out UInt16 maxCount, out Quarerio.Energy.PLC.DM.Protocol.MeterParams[] meterList)
        {
            compress = false;
            maxCount = 0;
            meterList = null;

            if (cmnd == null)
            {
                return false;
            }
            int offset = 0;

            UInt16 cmndCode;
            if (!DataUtils.DataToUInt16(cmnd, ref offset, false, out cmndCode))
            {
                return false;
            }
            if (cmndCode != (UInt16)AccountCommand.ReadTariffStore)
            {
                return false;
            }
            if (!DataUtils.DataToBool(cmnd, ref offset, out compress))
            {
                return false;
            }
            if (compress && !Common.DecompressCommand(ref cmnd, ref offset, false))
            {
                return false;
            }
            // макс. количество запрошенных показаний
            if (!DataUtils.DataToUInt16(cmnd, ref offset, false, out maxCount))
            {
                return false;
            }
            // количество счётчиков
            UInt16 count = 0;
            if (!DataUtils.DataToUInt16(cmnd, ref offset, false, out count))
            {
                return false;
            }
            // массив счётчиков
            meterList = new Quarerio.Energy.PLC.DM.Protocol.MeterParams[count];
            // данные счётчиков
            for (int i = 0; i < count; i++)
            {
                meterList[i] = new Quarerio.Energy.PLC.DM.Protocol.MeterParams();

                if (!DataUtils.DataToInt32(cmnd, ref offset, false, out meterList[i].MeterID))
                {
                    return false;
                }
                // интервал дат опроса
                if (!DataUtils.DataToDateTime2000(cmnd, ref offset, false, out meterList[i].StartDT))
                {
                    return false;
                }
                if (!DataUtils.DataToDateTime2000(cmnd, ref offset, false, out meterList[i].EndDT))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Сервер: результат запроса о тарифном расписании
        /// </summary>
        /// <param name="compress">true=результат будет упакован</param>
        /// <param name="overflow">true=имеются данные ещё о тарифах</param>
        /// <param name="meterTariffList">массив тарифов</param>
        /// <returns>результат</returns>
        public byte[] CommandReadTariffStore(bool compress, bool overflow, ConsumerMeterTariffStore[] meterTariffList)
        {
            // Same envelope as CommandReadConsumerPower, with records from
            // TariffStore.TariffStoreToData under the ReadTariffStore answer code. Compression
            // again covers everything from the overflow flag onward.
            int offset = 0;

            // код ответа команды ReadConsumerTariff 
            DataUtils.UInt16ToData((UInt16)AccountCommandAnswer.ReadTariffStore, ref _buffer, ref offset, false);

            // признак упаковки пакета
            DataUtils.BoolToData(compress, ref _buffer, ref offset);
            int compressParamOffset = offset;

            // признак переполнения пакета - что это ещё не все показания о тарифах
            DataUtils.BoolToData(overflow, ref _buffer, ref offset);

            // тарифы для приборов
            UInt16 count = (UInt16)DataUtils.Length(meterTariffList);
            DataUtils.UInt16ToData(count, ref _buffer, ref offset, false);
            for (int i = 0; i < count; i++)
            {
                TariffStore.TariffStoreToData(meterTariffList[i], ref _buffer, ref offset, false);
            }

            if (compress)
            {
                Common.CompressCommand(ref _buffer, ref offset, compressParamOffset, offset - compressParamOffset, false);
            }
            return ExtractBuffer(offset);
        }

        #endregion ReadTariffStore


        #region ReadMeterDirectCommandsStore


        /// <summary>
        /// Field for field the same layout as DecodeReadConsumerPower, including the per-meter
        /// command ID list, but accepted only under the ReadDirectCommandStore code.
        /// </summary>
        public bool DecodeCommandReadMeterDirectCommandsStore(byte[] cmnd, out bool compress, out UInt16 maxCount, out MeterCommandParams[] meterList)
        {
            compress = false;
            maxCount = 0;
            meterList = null;

            if (cmnd == null)
            {
                return false;
            }
            int offset = 0;

            UInt16 cmndCode;
            // тип команды, должен быть ClientReadDirectCommands
            if (!DataUtils.DataToUInt16(cmnd, ref offset, false, out cmndCode))
            {
                return false;
            }
            // должна быть команда ClientReadDirectCommands
            if (cmndCode != (UInt16)AccountCommand.ReadDirectCommandStore)
            {
                return false;
            }

            if (!DataUtils.DataToBool(cmnd, ref offset, out compress))
            {
                return false;
            }
            // если нужно, распаковать пакет
            if (compress && !Common.DecompressCommand(ref cmnd, ref offset, false))
            {
                return false;
            }

            // макс. количество запрошенных показаний
            if (!DataUtils.DataToUInt16(cmnd, ref offset, false, out maxCount))
            {
                return false;
            }

            // количество счётчиков
            UInt16 count = 0;
            if (!DataUtils.DataToUInt16(cmnd, ref offset, false, out count))
            {
                return false;
            }
            // массив счётчиков
            meterList = new MeterCommandParams[count];

            // данные счётчиков
            for (int i = 0; i < count; i++)
            {
                meterList[i] = new MeterCommandParams();

                // ID завязки прибор-точка учёта
                if (!DataUtils.DataToInt32(cmnd, ref offset, false, out meterList[i].MeterID))
                {
                    return false;
                }

                // интервал дат опроса
                if (!DataUtils.DataToDateTime2000(cmnd, ref offset, false, out meterList[i].StartDT))
                {
                    return false;
                }
                if (!DataUtils.DataToDateTime2000(cmnd, ref offset, false, out meterList[i].EndDT))
                {
                    return false;
                }

                UInt16 cmndCount;
                // список ID команд
                if (!DataUtils.DataToUInt16(cmnd, ref offset, false, out cmndCount))
                {
                    return false;
                }
                meterList[i].CommandIDList = new Int32[cmndCount];
                for (int j = 0; j < cmndCount; j++)
                {
                    if (!DataUtils.DataToInt32(cmnd, ref offset, false, out meterList[i].CommandIDList[j]))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Сервер: результат запроса о прямых командах к прибору
        /// </summary>
        /// <param name="compress">true=результат будет упакован</param>
        /// <param name="overflow">true=имеются данные ещё о командах</param>
        /// <param name="meterCommandList">массив ответов по приборам</param>
        /// <returns>результат</returns>
        public byte[] CommandReadMeterDirectCommandsStore(bool compress, bool overflow, ConsumerMeterDirectCommandsStore[] meterCommandList)
        {
            // Same envelope as the power and tariff answers, with records from
            // CommandStore.CommandsStoreToData under the ReadCommandStore answer code.
            int offset = 0;

            // код ответа команды ClientReadDirectCommands
            DataUtils.UInt16ToData((UInt16)AccountCommandAnswer.ReadCommandStore, ref _buffer, ref offset, false);

            // признак упаковки пакета
            DataUtils.BoolToData(compress, ref _buffer, ref offset);
            int compressParamOffset = offset;

            // признак переполнения пакета - что это ещё не все команды
            DataUtils.BoolToData(overflow, ref _buffer, ref offset);

            // команды для приборов
            UInt16 count = (UInt16)DataUtils.Length(meterCommandList);
            DataUtils.UInt16ToData(count, ref _buffer, ref offset, false);
            for (int i = 0; i < count; i++)
            {
                CommandStore.CommandsStoreToData(meterCommandList[i], ref _buffer, ref offset, false);
            }

            if (compress)
            {
                Common.CompressCommand(ref _buffer, ref offset, compressParamOffset, offset - compressParamOffset, false);
            }
            return ExtractBuffer(offset);
        }

        #endregion ReadMeterDirectCommandsStore


        #region AddMeterDirectCommands

        /// <summary>
        /// Декодировать запрос о прямых командах к приборам
        /// </summary>
        /// <param name="cmnd">входной пакет</param>
        /// <param name="commands">прямые команды, созданные удаленным планом</param>
        /// <returns>результат декодирования</returns>
        public bool DecodeAddMeterDirectCommands(byte[] cmnd, out ConsumerMeterDirectCommandsStore commands)
        {
            // Reads the UInt16 AddMeterDirectCommands code, then has
            // CommandStore.DataToCommandsStore parse the whole store. commands stays null on any
            // failure before that call.
            commands = null;

            if (cmnd == null)
            {
                return false;
            }
            int offset = 0;

            UInt16 cmndCode;
            // тип команды, должен быть ClientAddDirectCommands
            if (!DataUtils.DataToUInt16(cmnd, ref offset, false, out cmndCode))
            {
                return false;
            }
            // должна быть команда ClientAddDirectCommands
            if (cmndCode != (UInt16)AccountCommand.AddMeterDirectCommands)
            {
                return false;
            }

            if (!CommandStore.DataToCommandsStore(cmnd, ref offset, false, out commands))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Сервер: результат запроса о прямых командах по прибору
        /// </summary>
        /// <param name="commandResult">результат запроса</param>
        /// <returns>результат</returns>
        public byte[] CommandAddMeterDirectCommands(CommandResult commandResult)
        {
            // A UInt16 answer code and one result byte, the same three-byte shape as
            // CommandAddPowerCommands.
            int offset = 0;

            // код ответа команды ClientAddDirectCommands
            DataUtils.UInt16ToData((UInt16)AccountCommandAnswer.AddMeterDirectCommands, ref _buffer, ref offset, false);

            // результат запроса
            DataUtils.ByteToData((byte)commandResult, ref _buffer, ref offset);

            return ExtractBuffer(offset);
        }

        #endregion AddMeterDirectCommands


        #region PollMeterNow

        /// <summary>
        /// Сервер: результат опроса прибора или счётчика
        /// </summary>
        /// <param name="commandResult">результат опроса</param>
        /// <returns>результат</returns>
        public byte[] CommandPollMeterNow(CommandResult commandResult)
        {
            // The same three-byte shape, with the PollMeterNowCommand answer code and the
            // CommandResult byte, built with ExtractBuffer rather than Common.GetCommandAnswer.
            int offset = 0;

            // код ответа команды PollMeterNow
            DataUtils.UInt16ToData((UInt16)AccountCommandAnswer.PollMeterNowCommand, ref _buffer, ref offset, false);

            // результат опроса
            DataUtils.ByteToData((byte)commandResult, ref _buffer, ref offset);

            return ExtractBuffer(offset);
        }


        /// <summary>
        /// Раскодировать запрос на опрос прибора
        /// </summary>
        /// <param name="cmnd">входной пакет запроса на опрос</param>
        /// <param name="serialNumber">серийный номер прибора</param>
        /// <param name="pollData">данные для команды, если есть</param>
        /// <returns>результат</returns>
        public bool DecodeCommandPollMeterNow(byte[] cmnd, out string serialNumber, out byte[] pollData)
        {
            // Unlike the other consumer-data requests, this one uses Common.CheckCommand and a
            // wide-string serial number. They are followed by a UInt16 size and that many data
            // bytes.
            serialNumber = null;
            pollData = null;

            int offset = 0;

            if (cmnd == null)
            {
                return false;
            }

            if (!Common.CheckCommand(AccountCommand.PollMeterNow, cmnd, ref offset))
            {
                return false;
            }

            if (!Common.DataToWideString(cmnd, ref offset, 1, out serialNumber))
            {
                return false;
            }

            // размер массива данных
            UInt16 pollDataSize;
            if (!DataUtils.DataToUInt16(cmnd, ref offset, false, out pollDataSize))
            {
                return false;
            }
            pollData = new byte[pollDataSize];
            // A size of 0 gives an empty, non-null pollData and skips the array read.
            if (pollDataSize > 0 && !DataUtils.DataToArray(cmnd, ref offset, ref pollData, 0, pollDataSize))
            {
                return false;
            }
            return true;
        }
        #endregion PollMeterNow

        #endregion ConsumerData


        #region DataToClasses

        private bool DataToTransformKoeff(byte[] data, ref int offset, out TransformKoeff transformKoeff)
        {
            // Reads a block with a one-byte length holding four Single values: the current primary
            // and secondary windings, then the two voltage values. Example: a length of 20 sets
            // maxOffset to offset + 20. The four Singles consume 16 bytes, and the final step
            // skips the remaining 4, so extra trailing bytes in the block are stepped over.
            transformKoeff = null;

            byte length = 0;
            int maxOffset = 0;

            if (!DataUtils.DataToByte(data, ref offset, out length))
            {
                return false;
            }

            // The declared length must fit inside the packet; a length that runs past the end
            // fails before anything is allocated.
            if (offset + length > data.Length)
            {
                return false;
            }

            maxOffset = offset + length;

            // A zero length means the block is absent: success with a null result.
            if (offset == maxOffset)
            {
                return true;
            }

            transformKoeff = new TransformKoeff();

            if (!DataUtils.DataToSingle(data, ref offset, false, out transformKoeff.CurrentPrimaryWinding))
            {
                return false;
            }

            if (!DataUtils.DataToSingle(data, ref offset, false, out transformKoeff.CurrentSecondaryWinding))
            {
                return false;
            }

            if (!DataUtils.DataToSingle(data, ref offset, false, out transformKoeff.VoltagePervichnoiObmotki))
            {
                return false;
            }

            if (!DataUtils.DataToSingle(data, ref offset, false, out transformKoeff.VoltageVtorichnoiObmotki))
            {
                return false;
            }

            // Offset only moves forward here: unread bytes at the end of the block are skipped, so
            // the next field is read from the right place.
            if (maxOffset > offset)
            {
                offset = maxOffset;
            }

            return true;
        }

        private bool DataToAddInfo(byte[] data, ref int offset, out AccountPointAdditionalInfo addinfo)
        {
            // Optional trailing block with an Int32 length. Reaching the exact end of the packet,
            // or reading a length of 0, both give success with a null result. Otherwise two Int32
            // fields, Voltage and SectionNumber, are read.
            addinfo = null;

            if (offset == data.Length)
            {
                return true;
            }

            int length;

            if (!DataUtils.DataToInt32(data, ref offset, false, out length) || offset + length > data.Length)
            {
                return false;
            }

            if (length == 0)
            {
                return true;
            }

            addinfo = new AccountPointAdditionalInfo();

            if (!DataUtils.DataToInt32(data, ref offset, false, out addinfo.Voltage))
            {
                return false;
            }

            if (!DataUtils.DataToInt32(data, ref offset, false, out addinfo.SectionNumber))
            {
                return false;
            }

            return true;
        }

        private bool DataToMeterInitParams(byte[] data, ref int offset, out MeterInitParams meterInitParams)
        {
            // Reads a meter block with a UInt16 length: four wide strings (serial, mounting place,
            // marking, bar code), the link-parameters block and the meter-parameters block, then
            // skips any unread tail. The UInt16 length allows blocks of up to 65535 bytes, whereas
            // most nested blocks here use a one-byte length capped at 255.
            meterInitParams = null;

            UInt16 length = 0;
            int maxOffset = 0;

            if (!DataUtils.DataToUInt16(data, ref offset, false, out length))
            {
                return false;
            }

            if (offset + length > data.Length)
            {
                return false;
            }

            maxOffset = offset + length;

            if (offset == maxOffset)
            {
                return true;
            }

            meterInitParams = new MeterInitParams();

            if (!Common.DataToWideString(data, ref offset, 1, out meterInitParams.SerialNumber))
            {
                return false;
            }

            if (!Common.DataToWideString(data, ref offset, 1, out meterInitParams.MountingPlace))
            {
                return false;
            }

            if (!Common.DataToWideString(data, ref offset, 1, out meterInitParams.Marking))
            {
                return false;
            }

            if (!Common.DataToWideString(data, ref offset, 1, out meterInitParams.BarCode))
            {
                return false;
            }

            if (!DataToMeterLinkParams(data, ref offset, out meterInitParams.LinkParams))
            {
                return false;
            }

            if (!DataToMeterParams(data, ref offset, out meterInitParams.MeterParams))
            {
                return false;
            }

            if (maxOffset > offset)
            {
                offset = maxOffset;
            }

            return true;
        }

        private bool DataToMeterLinkParams(byte[] data, ref int offset, out MeterLinkParams meterLinkParams)
        {
            // Reads a block with a one-byte length: the UInt16 meter type, four line-address
            // blocks in fixed order, four one-byte serial settings, the address and password
            // strings, and an additional byte array. The line-address blocks come as common data,
            // reserve data, common snapshot, then reserve snapshot. Once maxOffset is fixed, the
            // local length is reused to hold each settings byte.
            meterLinkParams = null;

            byte length = 0;
            int maxOffset = 0;

            if (!DataUtils.DataToByte(data, ref offset, out length))
            {
                return false;
            }

            if (offset + length > data.Length)
            {
                return false;
            }

            maxOffset = offset + length;

            if (offset == maxOffset)
            {
                return true;
            }

            meterLinkParams = new MeterLinkParams();

            if (!DataUtils.DataToUInt16(data, ref offset, false, out meterLinkParams.MeterType))
            {
                return false;
            }

            if (!DataToLineAddress(data, ref offset, out meterLinkParams.LineAddressCommonData))
            {
                return false;
            }

            if (!DataToLineAddress(data, ref offset, out meterLinkParams.LineAddressReservData))
            {
                return false;
            }

            if (!DataToLineAddress(data, ref offset, out meterLinkParams.LineAddressCommonSnapshot))
            {
                return false;
            }

            if (!DataToLineAddress(data, ref offset, out meterLinkParams.LineAddressReservSnapshot))
            {
                return false;
            }

            if (!DataUtils.DataToByte(data, ref offset, out length))
            {
                return false;
            }

            // Each setting is a single byte cast to its enum as it is; for example, a byte of 3
            // becomes (LinkBaudRate)3 whether or not that value is named.
            meterLinkParams.LinkParams.BaudRate = (LinkBaudRate)length;

            if (!DataUtils.DataToByte(data, ref offset, out length))
            {
                return false;
            }

            meterLinkParams.LinkParams.Parity = (LinkParity)length;

            if (!DataUtils.DataToByte(data, ref offset, out length))
            {
                return false;
            }

            meterLinkParams.LinkParams.StopBits = (LinkStopBits)length;

            if (!DataUtils.DataToByte(data, ref offset, out length))
            {
                return false;
            }

            meterLinkParams.LinkParams.DataBits = (LinkDataBits)length;

            if (!Common.DataToWideString(data, ref offset, 1, out meterLinkParams.MeterAddress))
            {
                return false;
            }

            if (!Common.DataToWideString(data, ref offset, 1, out meterLinkParams.Password))
            {
                return false;
            }

            if (!Common.DataToArray(data, ref offset, out meterLinkParams.AdditionalLinkParams))
            {
                return false;
            }

            if (maxOffset > offset)
            {
                offset = maxOffset;
            }

            return true;
        }

        private bool DataToLineAddress(byte[] data, ref int offset, out LineAddress lineAddress)
        {
            // Reads a block with a one-byte length whose content depends on the line-type byte.
            // RS485 adds one line-number byte; TCPIP and IP485 add a four-byte IP, a UInt16 port
            // and a line-number byte; RS232 adds one COM-number byte. Any other type reads nothing
            // more, and the maxOffset step skips the rest of the block.
            lineAddress = null;

            byte length = 0;
            int maxOffset = 0;

            if (!DataUtils.DataToByte(data, ref offset, out length))
            {
                return false;
            }

            if (offset + length > data.Length)
            {
                return false;
            }

            maxOffset = offset + length;

            if (offset == maxOffset)
            {
                return true;
            }

            lineAddress = new LineAddress();

            if (!DataUtils.DataToByte(data, ref offset, out length))
            {
                return false;
            }

            lineAddress.LineType = (LineType)length;

            switch (lineAddress.LineType)
            {
                case LineType.RS485:
                    if (!DataUtils.DataToByte(data, ref offset, out lineAddress.RsNumber))
                    {
                        return false;
                    }
                    break;
                case LineType.TCPIP:
                case LineType.IP485:
                    if (!DataToIpAddress(data, ref offset, out lineAddress.IP))
                    {
                        return false;
                    }

                    if (!DataUtils.DataToUInt16(data, ref offset, false, out lineAddress.TcpPort))
                    {
                        return false;
                    }

                    if (!DataUtils.DataToByte(data, ref offset, out lineAddress.IP485LineNumber))
                    {
                        return false;
                    }
                    break;
                case LineType.RS232:
                    if (!DataUtils.DataToByte(data, ref offset, out lineAddress.ComNumber))
                    {
                        return false;
                    }
                    break;
            }

            if (maxOffset > offset)
            {
                offset = maxOffset;
            }

            return true;
        }

        private bool DataToIpAddress(byte[] data, ref int offset, out string value)
        {
            // Turns four raw bytes into dotted-decimal text, one decimal number per byte in order,
            // and advances offset by 4. With fewer than four bytes left it fails, and value stays
            // empty.
            value = string.Empty;

            if (offset + 4 > data.Length)
            {
                return false;
            }

            value = string.Format("{0}.{1}.{2}.{3}", data[offset], data[offset + 1], data[offset + 2], data[offset + 3]);

            offset += 4;

            return true;
        }

        private bool DataToMeterParams(byte[] data, ref int offset, out MeterParams meterParams)
        {
            // Reads a block with a UInt16 length: an activity-status byte, then six sub-blocks in
            // fixed order: profile, events journal, drums, quality, coefficients and common
            // settings. Each sub-block has its own length prefix, so an empty one leaves its
            // member null while the later ones still parse.
            meterParams = null;

            byte val;
            UInt16 length = 0;
            int maxOffset = 0;

            if (!DataUtils.DataToUInt16(data, ref offset, false, out length))
            {
                return false;
            }

            if (offset + length > data.Length)
            {
                return false;
            }

            maxOffset = offset + length;

            if (offset == maxOffset)
            {
                return true;
            }

            meterParams = new MeterParams();

            if (!DataUtils.DataToByte(data, ref offset, out val))
            {
                return false;
            }

            meterParams.ActiveStatus = (MeterActiveStatus)val;

            if (!DataToMeterProfileParams(data, ref offset, out meterParams.ProfileParams))
            {
                return false;
            }

            if (!DataToMeterEventsJournalParams(data, ref offset, out meterParams.EventsJournalParams))
            {
                return false;
            }

            if (!DataToMeterDrumsParams(data, ref offset, out meterParams.DrumsParams))
            {
                return false;
            }

            if (!DataToMeterQualityParams(data, ref offset, out meterParams.QualityParams))
            {
                return false;
            }

            if (!DataToMeterCoefParams(data, ref offset, out meterParams.CoefParams))
            {
                return false;
            }

            if (!DataToMeterCommonParams(data, ref offset, out meterParams.CommonParams))
            {
                return false;
            }

            if (maxOffset > offset)
            {
                offset = maxOffset;
            }

            return true;
        }

        private bool DataToMeterProfileParams(byte[] data, ref int offset, out MeterProfileParams meterProfileParams)
        {
            // Reads a block with a one-byte length holding a one-byte count of profile configs,
            // then a trailing additional byte array. Each config sits in its own sub-block with a
            // one-byte length: integration period, storage depth, a channel set read as a UInt16
            // and cast to PowerType, and additional bytes. Example: an inner length of 10 whose
            // fields use 8 bytes makes the loop step over the last 2 before the next config.
            meterProfileParams = null;

            byte length = 0;
            byte count = 0;
            int maxOffset = 0;

            if (!DataUtils.DataToByte(data, ref offset, out length))
            {
                return false;
            }

            if (offset + length > data.Length)
            {
                return false;
            }

            maxOffset = offset + length;

            if (offset == maxOffset)
            {
                return true;
            }

            meterProfileParams = new MeterProfileParams();

            if (!DataUtils.DataToByte(data, ref offset, out count))
            {
                return false;
            }

            // Cleared so that only configs from this packet are present; a count of 0 leaves the
            // list empty.
            meterProfileParams.ProfilesConfig.Clear();

            for (int i = 0; i < count; i++)
            {
                MeterProfileConfig meterProfileConfig = new MeterProfileConfig();

                if (!DataUtils.DataToByte(data, ref offset, out length))
                {
                    return false;
                }

                if (offset + length > data.Length)
                {
                    return false;
                }

                // The end of this config's sub-block, kept separately from maxOffset so that both
                // the inner and the outer tail can be skipped.
                int maxInnerOffset = offset + length;

                if (!DataUtils.DataToUInt16(data, ref offset, false, out meterProfileConfig.IntegrationPeriodMin))
                {
                    return false;
                }

                if (!DataUtils.DataToUInt16(data, ref offset, false, out meterProfileConfig.StorageDepthDays))
                {
                    return false;
                }
                UInt16 val;
                if (!DataUtils.DataToUInt16(data, ref offset, false, out val))
                {
                    return false;
                }
                meterProfileConfig.Channels = (PowerType)val;

                if (!Common.DataToArray(data, ref offset, out meterProfileConfig.AdditionalData))
                {
                    return false;
                }

                if (maxInnerOffset > offset)
                {
                    offset = maxInnerOffset;
                }

                meterProfileParams.ProfilesConfig.Add(meterProfileConfig);
            }

            if (!Common.DataToArray(data, ref offset, out meterProfileParams.AdditinalProfileParams))
            {
                return false;
            }

            if (maxOffset > offset)
            {
                offset = maxOffset;
            }

            return true;
        }

        private bool DataToMeterEventsJournalParams(byte[] data, ref int offset, out MeterEventsJournalParams meterEventsJournalParams)
        {
            // Reads a block with a one-byte length: a UInt16 request interval in seconds and an
            // additional byte array, with any trailing bytes skipped.
            meterEventsJournalParams = null;

            byte length = 0;
            int maxOffset = 0;

            if (!DataUtils.DataToByte(data, ref offset, out length))
            {
                return false;
            }

            if (offset + length > data.Length)
            {
                return false;
            }

            maxOffset = offset + length;

            if (offset == maxOffset)
            {
                return true;
            }

            meterEventsJournalParams = new MeterEventsJournalParams();

            if (!DataUtils.DataToUInt16(data, ref offset, false, out meterEventsJournalParams.RequestIntervalSec))
            {
                return false;
            }

            if (!Common.DataToArray(data, ref offset, out meterEventsJournalParams.AdditionalParams))
            {
                return false;
            }

            if (maxOffset > offset)
            {
                offset = maxOffset;
            }

            return true;
        }

        private bool DataToMeterDrumsParams(byte[] data, ref int offset, out MeterDrumsParams meterDrumsParams)
        {
            // Reads a block with a one-byte length: the active drums as one byte cast to
            // PowerType, a UInt16 request interval and an additional byte array. Profile configs
            // send the same enum type as a UInt16.
            meterDrumsParams = null;

            byte length = 0;
            int maxOffset = 0;

            if (!DataUtils.DataToByte(data, ref offset, out length))
            {
                return false;
            }

            if (offset + length > data.Length)
            {
                return false;
            }

            maxOffset = offset + length;

            if (offset == maxOffset)
            {
                return true;
            }

            meterDrumsParams = new MeterDrumsParams();

            if (!DataUtils.DataToByte(data, ref offset, out length))
            {
                return false;
            }

            meterDrumsParams.ActiveDrums = (PowerType)length;

            if (!DataUtils.DataToUInt16(data, ref offset, false, out meterDrumsParams.RequestIntervalSec))
            {
                return false;
            }

            if (!Common.DataToArray(data, ref offset, out meterDrumsParams.AdditionalParams))
            {
                return false;
            }

            if (maxOffset > offset)
            {
                offset = maxOffset;
            }

            return true;
        }

        private bool DataToMeterQualityParams(byte[] data, ref int offset, out MeterQualityParams meterQualityParams)
        {
            // Reads a block with a one-byte length: a request/output mode byte, a UInt32 refresh
            // rate in milliseconds, a UInt16 record count and an additional byte array.
            meterQualityParams = null;

            byte length = 0;
            int maxOffset = 0;

            if (!DataUtils.DataToByte(data, ref offset, out length))
            {
                return false;
            }

            if (offset + length > data.Length)
            {
                return false;
            }

            maxOffset = offset + length;

            if (offset == maxOffset)
            {
                return true;
            }

            meterQualityParams = new MeterQualityParams();

            if (!DataUtils.DataToByte(data, ref offset, out length))
            {
                return false;
            }

            meterQualityParams.RequestAndOutMode = (QualityRequestMode)length;

            if (!DataUtils.DataToUInt32(data, ref offset, false, out meterQualityParams.RefreshRateMsec))
            {
                return false;
            }

            if (!DataUtils.DataToUInt16(data, ref offset, false, out meterQualityParams.RecordsCount))
            {
                return false;
            }

            if (!Common.DataToArray(data, ref offset, out meterQualityParams.AdditionalParams))
            {
                return false;
            }

            if (maxOffset > offset)
            {
                offset = maxOffset;
            }

            return true;
        }

        private bool DataToMeterCoefParams(byte[] data, ref int offset, out MeterCoefParams meterCoefParams)
        {
            // Reads a block with a one-byte length holding three UInt32 values (CoefScale,
            // CoefImpulseKWt, CoefImpulseVR) and an additional byte array.
            meterCoefParams = null;

            byte length = 0;
            int maxOffset = 0;

            if (!DataUtils.DataToByte(data, ref offset, out length))
            {
                return false;
            }

            if (offset + length > data.Length)
            {
                return false;
            }

            maxOffset = offset + length;

            if (offset == maxOffset)
            {
                return true;
            }

            meterCoefParams = new MeterCoefParams();

            if (!DataUtils.DataToUInt32(data, ref offset, false, out meterCoefParams.CoefScale))
            {
                return false;
            }

            if (!DataUtils.DataToUInt32(data, ref offset, false, out meterCoefParams.CoefImpulseKWt))
            {
                return false;
            }

            if (!DataUtils.DataToUInt32(data, ref offset, false, out meterCoefParams.CoefImpulseVR))
            {
                return false;
            }

            if (!Common.DataToArray(data, ref offset, out meterCoefParams.AdditionalParams))
            {
                return false;
            }

            if (maxOffset > offset)
            {
                offset = maxOffset;
            }

            return true;
        }

        private bool DataToMeterCommonParams(byte[] data, ref int offset, out MeterCommonParams meterCommonParams)
        {
            // Reads a block with a one-byte length. It holds a UInt16 data-read set, a one-byte
            // count of work periods, each made of two 1900-based times, and then the storage
            // depths. The retry count, the two time-difference limits, the profile-read delay, the
            // time-zone text and the additional bytes follow, in that order.
            meterCommonParams = null;

            byte length = 0;
            UInt16 val = 0;
            int maxOffset = 0;

            if (!DataUtils.DataToByte(data, ref offset, out length))
            {
                return false;
            }

            if (offset + length > data.Length)
            {
                return false;
            }

            maxOffset = offset + length;

            if (offset == maxOffset)
            {
                return true;
            }

            meterCommonParams = new MeterCommonParams();

            if (!DataUtils.DataToUInt16(data, ref offset, false, out val))
            {
                return false;
            }

            meterCommonParams.DataRead = (DataRead)val;

            // Cleared before filling, so a period count of 0 gives an empty list.
            meterCommonParams.WorkPeriods.Clear();

            if (!DataUtils.DataToByte(data, ref offset, out length))
            {
                return false;
            }

            // length now holds the period count, not the block length; the block end is already
            // fixed in maxOffset.
            for (int i = 0; i < length; i++)
            {
                StartFinish sf = new StartFinish();

                if (!DataUtils.DataToDateTime1900(data, ref offset, false, out sf.StartWork))
                {
                    return false;
                }

                if (!DataUtils.DataToDateTime1900(data, ref offset, false, out sf.FinishWork))
                {
                    return false;
                }

                meterCommonParams.WorkPeriods.Add(sf);
            }

            if (!DataUtils.DataToUInt16(data, ref offset, false, out meterCommonParams.DepthStorageDataDays))
            {
                return false;
            }

            if (!DataUtils.DataToByte(data, ref offset, out meterCommonParams.DepthStorageLinkStateDays))
            {
                return false;
            }

            if (!DataUtils.DataToByte(data, ref offset, out meterCommonParams.CountLinkRetry))
            {
                return false;
            }

            if (!DataUtils.DataToUInt16(data, ref offset, false, out meterCommonParams.MaximumDiffrenceDateTimeMin))
            {
                return false;
            }

            if (!DataUtils.DataToUInt16(data, ref offset, false, out meterCommonParams.MinimumDiffrenceDateTimeSec))
            {
                return false;
            }

            if (!DataUtils.DataToUInt16(data, ref offset, false, out meterCommonParams.DelayLastProfileReadSec))
            {
                return false;
            }

            if (!Common.DataToWideString(data, ref offset, 1, out meterCommonParams.TimeZoneInfo))
            {
                return false;
            }

            if (!Common.DataToArray(data, ref offset, out meterCommonParams.AdditionalParams))
            {
                return false;
            }

            if (maxOffset > offset)
            {
                offset = maxOffset;
            }

            return true;
        }

        #endregion DataToClasses


        #region AccountToData

        private void AccountPointInitResultToData(AccountPointMeterInitResult accountPointInitResult, ref byte[] data, ref int offset)
        {
            // Writes one length-prefixed record. A placeholder length byte goes first, the record
            // follows, and the last line patches the placeholder with the number of bytes after
            // it. data is passed by ref, so the patch writes into whatever array the helpers left
            // in data.
            int startOffset = offset;
            DataUtils.ByteToData(0, ref data, ref offset);

            // For a null entry the placeholder stays 0, giving a one-byte empty record.
            if (accountPointInitResult == null)
            {
                return;
            }

            Common.WideStringToData(accountPointInitResult.SerialNumber, ref data, ref offset, 1);

            // The result sub-block has its own length byte. For OK it is a single 0 byte;
            // otherwise the length is 1 plus OperationResultParams.Length, followed by the result
            // code and the parameter text. Example: parameters of length 5 give a length byte of
            // 6.
            if (accountPointInitResult.OperationResult == InitResult.OK)
            {
                DataUtils.ByteToData(0, ref data, ref offset);
            }
            else
            {
                byte length = 1;

                if (accountPointInitResult.OperationResultParams != null)
                {
                    length = (byte)(length + accountPointInitResult.OperationResultParams.Length);
                }

                DataUtils.ByteToData(length, ref data, ref offset);
                DataUtils.ByteToData((byte)accountPointInitResult.OperationResult, ref data, ref offset);
                DataUtils.WideStringToData(accountPointInitResult.OperationResultParams, ref data, ref offset);
            }

            // The status fields and three times follow only for OK results, so a failed record
            // ends right after its result sub-block.
            if (accountPointInitResult.OperationResult == InitResult.OK)
            {
                DataUtils.UInt32ToData((UInt32)accountPointInitResult.ParamsUpdatedSet, ref data, ref offset, false);
                DataUtils.ByteToData((byte)accountPointInitResult.ActiveStatus, ref data, ref offset);
                DataUtils.ByteToData(accountPointInitResult.OkServerAndMetersParams, ref data, ref offset);
                DataUtils.ByteToData(accountPointInitResult.LastLinkState, ref data, ref offset);
                DataUtils.ByteToData(accountPointInitResult.LastSessionErrorCode, ref data, ref offset);
                DataUtils.ByteToData(accountPointInitResult.CurrentOperation, ref data, ref offset);

                DataUtils.DateTime1900ToData(accountPointInitResult.RegisterDateTime, ref data, ref offset, false);
                DataUtils.DateTime1900ToData(accountPointInitResult.ProfileStartDateTime, ref data, ref offset, false);
                DataUtils.DateTime1900ToData(accountPointInitResult.ProfileFinishDateTime, ref data, ref offset, false);
            }

            // Example: a record whose content after the placeholder takes 40 bytes stores 40 at
            // startOffset.
            data[startOffset] = (byte)(offset - startOffset - 1);
        }

        #endregion AccountToData

        private void ProfileChannelAddValuesToData(enum_Energy_Meter_Profile_Channel_Stored_Value_Type valueType, List<ProfileChannelAddValue> addValues, ref byte[] data, ref int offset)
        {
            // Writes a UInt16 count, then for each additional value three 1900-based times, the
            // value and the LibraryObject bytes through Common.ArrayToData. The value's width is
            // chosen by valueType: Single, Double, otherwise Int64. A null or empty list writes
            // only the zero count.
            UInt16 count = 0;

            if (addValues != null)
            {
                count = (UInt16)addValues.Count;
            }

            DataUtils.UInt16ToData(count, ref data, ref offset, false);

            if (count == 0)
            {
                return;
            }

            for (int i = 0; i < addValues.Count; i++)
            {
                DataUtils.DateTime1900ToData(addValues[i].DateTime, ref data, ref offset, false);
                DataUtils.DateTime1900ToData(addValues[i].StartDT, ref data, ref offset, false);
                DataUtils.DateTime1900ToData(addValues[i].EndDT, ref data, ref offset, false);

                if (valueType == enum_Energy_Meter_Profile_Channel_Stored_Value_Type.value_Type_Float)
                {
                    DataUtils.SingleToData(addValues[i].AddValueFloat, ref data, ref offset, false);
                }
                else if (valueType == enum_Energy_Meter_Profile_Channel_Stored_Value_Type.value_Type_Double)
                {
                    DataUtils.DoubleToData(addValues[i].AddValueDouble, ref data, ref offset, false);
                }
                else
                {
                    DataUtils.Int64ToData(addValues[i].AddValueInt64, ref data, ref offset, false);
                }

                Common.ArrayToData(addValues[i].LibraryObject, ref data, ref offset, 2);
            }
        }

        #region Utilities

        /// <summary>
        /// Сбросить буфер
        /// </summary>
        private void TruncBuffer()
        {
            // Helpers take _buffer by ref and can replace it with a larger array. Once it exceeds
            // 1024 bytes it is swapped for a fresh BufferSize array of 512 bytes; anything up to
            // 1024 is kept for reuse. Example: after a 40000-byte journal answer, the next call
            // starts again from 512 bytes.
            if (_buffer.Length > 1024)
            {
                _buffer = new byte[BufferSize];
            }
        }

        /// <summary>
        /// Отрезать от буфера часть
        /// </summary>
        /// <param name="count">длина отрезаной части</param>
        /// <returns>массив</returns>
        private byte[] ExtractBuffer(int count)
        {
            // The first count bytes are taken through DataUtils.GetData before TruncBuffer may
            // replace _buffer, so these two steps must stay in this order.
            byte[] data = DataUtils.GetData(_buffer, 0, count);

            // проверить размер буфера
            TruncBuffer();

            return data;
        }

        #endregion
        /// <summary>
        /// Буфер для отправки команд
        /// </summary>
        private byte[] _buffer = new byte[BufferSize];
    }
}
