/*
 * Encodes and decodes the byte frames of a radio-port protocol. The Decode methods parse incoming
 * server commands by walking a position cursor through the array with DataUtils readers, and
 * return false at the first field that cannot be read or on a wrong command code. The Command
 * methods build replies in the shared _buffer starting at position 0 and return DataUtils.GetData
 * over the bytes written. Every reply except CommandInit starts with the command code OR'ed with
 * _responseFlag, followed by a DateTime2000 timestamp. All methods lock on the instance because
 * the builders share one buffer.
 */
using System;
using Quarerio.Common.Shared;

namespace Quarerio.DM.RadioPort
{
    public class ServerCommand
    {
        /// <summary>
        /// Every multi-byte read and write passes this flag, so all messages use one byte order;
        /// changing it changes the wire format in both directions at once.
        /// </summary>
        const bool _firstHigh = true;
        /// <summary>
        /// Top bit OR'ed into the command code of each reply. A command code of 0x03 would go out
        /// as 0x83. The decoders compare the received byte with the bare code, without this bit.
        /// </summary>
        const byte _responseFlag = 0x80;
        /// <summary>
        /// Scratch space shared by all Command methods. Each call overwrites it from offset 0, so
        /// concurrent builders would corrupt each other's frames without the lock.
        /// </summary>
        private byte[] _buffer = new byte[100];

        /// <summary>
        /// Parses the initialisation body, which has no leading command byte. It reads, in order:
        /// the IP address, the TCP port, and the TS and TIR poll periods. Then come a 32-bit TS
        /// mask with one 16-bit word per TS entry, and a 32-bit TIR mask with three words per TIR
        /// entry. A 16-bit TU mask follows with no per-entry data, and last a 16-bit TIT mask with
        /// per-entry records.
        /// </summary>
        public bool DecodeInit(byte[] cmnd,
            out string ipAddress, out ushort tcpPort, out ushort periodPollTS, out ushort periodPollTIR, out ParamsTS[] paramsTS, out ParamsTIR[] paramsTIR, out ParamsTU[] paramsTU,
            out ParamsTIT[] paramsTIT)
        {
            lock (this)
            {
                // Outputs are set first so every early return leaves them defined. Outputs parsed
                // before a failure keep their values, and arrays may be only partly filled.
                ipAddress = string.Empty;
                tcpPort = 0;
                periodPollTS = 0;
                periodPollTIR = 0;
                paramsTS = null;
                paramsTIR = null;
                paramsTU = null;
                paramsTIT = null;

                if (cmnd == null)
                    return false;

                // Each DataUtils read advances pos past the bytes it consumed, so the order of the
                // calls below is the wire layout.
                int pos = 0;
                if (!DataUtils.DataToIpAddress(cmnd, ref pos, out ipAddress))
                    return false;
                if (!DataUtils.DataToUInt16(cmnd, ref pos, _firstHigh, out tcpPort))
                    return false;
                if (!DataUtils.DataToUInt16(cmnd, ref pos, _firstHigh, out periodPollTS))
                    return false;
                if (!DataUtils.DataToUInt16(cmnd, ref pos, _firstHigh, out periodPollTIR))
                    return false;

                uint tsMask;
                if (!DataUtils.DataToUInt32(cmnd, ref pos, _firstHigh, out tsMask))
                    return false;
                // The number of 16-bit delay words that follow equals the length of the array
                // built from the mask. When it is null, no words are read and the TIR mask comes
                // next.
                paramsTS = ProtocolCommon.GetParamsTS(tsMask);
                if (paramsTS != null)
                {
                    for (int i = 0; i < paramsTS.Length; i++)
                    {
                        if (!DataUtils.DataToUInt16(cmnd, ref pos, _firstHigh, out paramsTS[i].MinDelayImpulse))
                            return false;
                    }
                }

                uint tirMask;
                if (!DataUtils.DataToUInt32(cmnd, ref pos, _firstHigh, out tirMask))
                    return false;
                // The TIR mask works the same way, but each entry is followed by three words:
                // measure time, a status word and a minimum impulse delay.
                paramsTIR = ProtocolCommon.GetParamsTIR(tirMask);
                if (paramsTIR != null)
                {
                    for (int i = 0; i < paramsTIR.Length; i++)
                    {
                        if (!DataUtils.DataToUInt16(cmnd, ref pos, _firstHigh, out paramsTIR[i].MeasureTime))
                            return false;
                        ushort st;
                        if (!DataUtils.DataToUInt16(cmnd, ref pos, _firstHigh, out st))
                            return false;
                        // Bit 15 of the status word is the absolute-time flag and bits 0–14 are
                        // the shift. For example, 0x8005 gives UseAbsoluteTime true and ShiftTime
                        // 5, while 0x0005 gives false and 5.
                        paramsTIR[i].UseAbsoluteTime = !((st & 0x8000) == 0);
                        paramsTIR[i].ShiftTime = (ushort)(st & 0x7FFF);
                        if (!DataUtils.DataToUInt16(cmnd, ref pos, _firstHigh, out paramsTIR[i].MinDelayImpulse))
                            return false;
                    }
                }

                ushort tuMask;
                if (!DataUtils.DataToUInt16(cmnd, ref pos, _firstHigh, out tuMask))
                    return false;
                // TU entries carry no per-entry fields, so the TIT mask is read straight after
                // this.
                paramsTU = ProtocolCommon.GetParamsTU(tuMask);

                ushort titMask;
                if (!DataUtils.DataToUInt16(cmnd, ref pos, _firstHigh, out titMask))
                    return false;
                paramsTIT = ProtocolCommon.GetParamsTIT(titMask);
                if (paramsTIT != null)
                {
                    for (int i = 0; i < paramsTIT.Length; i++)
                    {
                        // Each TIT record holds a poll period, a status word split like TIR's, the
                        // minimum and maximum ADC values, and the minimum and maximum values as
                        // doubles, all read in that order.
                        if (!DataUtils.DataToUInt16(cmnd, ref pos, _firstHigh, out paramsTIT[i].PollPeriod))
                            return false;
                        ushort st;
                        if (!DataUtils.DataToUInt16(cmnd, ref pos, _firstHigh, out st))
                            return false;
                        paramsTIT[i].UseAbsoluteTime = !((st & 0x8000) == 0);
                        paramsTIT[i].ShiftTime = (ushort)(st & 0x7FFF);
                        if (!DataUtils.DataToUInt16(cmnd, ref pos, _firstHigh, out paramsTIT[i].MinADC))
                            return false;
                        if (!DataUtils.DataToUInt16(cmnd, ref pos, _firstHigh, out paramsTIT[i].MaxADC))
                            return false;
                        if (!DataUtils.DataToDouble(cmnd, ref pos, _firstHigh, out paramsTIT[i].MinValue))
                            return false;
                        if (!DataUtils.DataToDouble(cmnd, ref pos, _firstHigh, out paramsTIT[i].MaxValue))
                            return false;
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// The init reply is a single byte holding the result code, with no command code and no
        /// timestamp.
        /// </summary>
        public byte[] CommandInit(InitResult result)
        {
            lock (this)
            {
                int pos = 0;

                DataUtils.ByteToData((byte)result, ref _buffer, ref pos);

                return DataUtils.GetData(_buffer, 0, pos);
            }
        }

        /// <summary>
        /// Succeeds when the first byte equals the PollTS code; any bytes after it are ignored.
        /// </summary>
        public bool DecodePollTS(byte[] cmnd)
        {
            lock (this)
            {
                if (cmnd == null)
                    return false;

                int pos = 0;

                byte cmnd2;
                if (!DataUtils.DataToByte(cmnd, ref pos, out cmnd2))
                    return false;
                if (cmnd2 != (byte)Commands.PollTS)
                    return false;

                return true;
            }
        }

        /// <summary>
        /// Reply layout: StateTS code with the response bit, the timestamp, then a 32-bit mask
        /// built from enabledTS.
        /// </summary>
        public byte[] CommandStateTS(DateTime? dateTime, EnabledTS[] enabledTS)
        {
            lock (this)
            {
                int pos = 0;

                // Applies a size limit of 32, the bit width of the uint mask written below.
                ProtocolCommon.SetArrayMaxSize(ref enabledTS, 32);

                DataUtils.ByteToData((byte)Commands.StateTS | _responseFlag, ref _buffer, ref pos);
                DataUtils.DateTime2000ToData(dateTime, ref _buffer, ref pos, _firstHigh);
                uint tsMask = ProtocolCommon.GetMaskTS(enabledTS);
                DataUtils.UInt32ToData(tsMask, ref _buffer, ref pos, _firstHigh);

                return DataUtils.GetData(_buffer, 0, pos);
            }
        }

        /// <summary>
        /// Expects the PollTIR code followed by one byte with the channel number. A frame that ends
        /// after the code fails with number left at 0.
        /// </summary>
        public bool DecodePollTIR(byte[] cmnd, out byte number)
        {
            lock (this)
            {
                number = 0;
                if (cmnd == null)
                    return false;

                int pos = 0;
                
                byte cmnd2;
                if (!DataUtils.DataToByte(cmnd, ref pos, out cmnd2))
                    return false;
                if (cmnd2 != (byte)Commands.PollTIR)
                    return false;

                if (!DataUtils.DataToByte(cmnd, ref pos, out number))
                    return false;

                return true;
            }
        }

        /// <summary>
        /// Reply layout: code with the response bit, the timestamp, the channel number byte, a
        /// 16-bit measure time, a 32-bit counter value and a quality byte.
        /// </summary>
        public byte[] CommandPollTIR(DateTime? dateTime, byte number, ushort measureTime, uint tirValue, QualityTIR qualityTIR)
        {
            lock (this)
            {
                int pos = 0;

                DataUtils.ByteToData((byte)Commands.PollTIR | _responseFlag, ref _buffer, ref pos);
                DataUtils.DateTime2000ToData(dateTime, ref _buffer, ref pos, _firstHigh);
                DataUtils.ByteToData(number, ref _buffer, ref pos);
                DataUtils.UInt16ToData(measureTime, ref _buffer, ref pos, _firstHigh);
                DataUtils.UInt32ToData(tirValue, ref _buffer, ref pos, _firstHigh);
                DataUtils.ByteToData((byte)qualityTIR, ref _buffer, ref pos);

                return DataUtils.GetData(_buffer, 0, pos);
            }
        }

        /// <summary>
        /// Same shape as DecodePollTIR: the PollTIT code, then the channel number byte.
        /// </summary>
        public bool DecodePollTIT(byte[] cmnd, out byte number)
        {
            lock (this)
            {
                number = 0;
                if (cmnd == null)
                    return false;

                int pos = 0;

                byte cmnd2;
                if (!DataUtils.DataToByte(cmnd, ref pos, out cmnd2))
                    return false;
                if (cmnd2 != (byte)Commands.PollTIT)
                    return false;

                if (!DataUtils.DataToByte(cmnd, ref pos, out number))
                    return false;

                return true;
            }
        }

        /// <summary>
        /// Reply layout: code with the response bit, the timestamp, the channel number, a 16-bit
        /// value and a quality byte.
        /// </summary>
        public byte[] CommandPollTIT(DateTime? dateTime, byte number, ushort titValue, QualityTIT qualityTIT)
        {
            lock (this)
            {
                int pos = 0;

                DataUtils.ByteToData((byte)Commands.PollTIT | _responseFlag, ref _buffer, ref pos);
                DataUtils.DateTime2000ToData(dateTime, ref _buffer, ref pos, _firstHigh);
                DataUtils.ByteToData(number, ref _buffer, ref pos);
                DataUtils.UInt16ToData(titValue, ref _buffer, ref pos, _firstHigh);
                DataUtils.ByteToData((byte)qualityTIT, ref _buffer, ref pos);

                return DataUtils.GetData(_buffer, 0, pos);
            }
        }

        /// <summary>
        /// Reply layout: StateTU code with the response bit, the timestamp, then a 16-bit mask from
        /// enabledTU.
        /// </summary>
        public byte[] CommandStateTU(DateTime? dateTime, EnabledTU[] enabledTU)
        {
            lock (this)
            {
                int pos = 0;

                // Applies a size limit of 8 entries before the mask is computed.
                ProtocolCommon.SetArrayMaxSize(ref enabledTU, 8);

                DataUtils.ByteToData((byte)Commands.StateTU | _responseFlag, ref _buffer, ref pos);
                DataUtils.DateTime2000ToData(dateTime, ref _buffer, ref pos, _firstHigh);
                ushort tsMask = ProtocolCommon.GetMaskTU(enabledTU);
                DataUtils.UInt16ToData(tsMask, ref _buffer, ref pos, _firstHigh);

                return DataUtils.GetData(_buffer, 0, pos);
            }
        }

        /// <summary>
        /// Expects the SwitchTU code, a channel number byte, a flag byte and two 16-bit hold times
        /// (on, then off).
        /// </summary>
        public bool DecodeSwitchTU(byte[] cmnd, out byte number, out FlagSwitchTU flagControlTU, out ushort holdTimeOn, out ushort holdTimeOff)
        {
            lock (this)
            {
                number = 0;
                flagControlTU = FlagSwitchTU.None;
                holdTimeOn = 0;
                holdTimeOff = 0;

                if (cmnd == null)
                    return false;

                int pos = 0;

                byte cmnd2;
                if (!DataUtils.DataToByte(cmnd, ref pos, out cmnd2))
                    return false;
                if (cmnd2 != (byte)Commands.SwitchTU)
                    return false;

                if (!DataUtils.DataToByte(cmnd, ref pos, out number))
                    return false;
                byte value;
                if (!DataUtils.DataToByte(cmnd, ref pos, out value))
                    return false;
                // The byte is cast without a range check, so a value with no FlagSwitchTU member
                // still passes through as an unnamed enum value.
                flagControlTU = (FlagSwitchTU)value;

                if (!DataUtils.DataToUInt16(cmnd, ref pos, _firstHigh, out holdTimeOn))
                    return false;
                if (!DataUtils.DataToUInt16(cmnd, ref pos, _firstHigh, out holdTimeOff))
                    return false;

                return true;
            }
        }

        /// <summary>
        /// Reply layout: code with the response bit, the timestamp and one result byte.
        /// </summary>
        public byte[] CommandSwitchTU(DateTime? dateTime, SwitchTUResult result)
        {
            lock (this)
            {
                int pos = 0;

                DataUtils.ByteToData((byte)Commands.SwitchTU | _responseFlag, ref _buffer, ref pos);
                DataUtils.DateTime2000ToData(dateTime, ref _buffer, ref pos, _firstHigh);

                DataUtils.ByteToData((byte)result, ref _buffer, ref pos);

                return DataUtils.GetData(_buffer, 0, pos);
            }
        }

        /// <summary>
        /// Succeeds when the first byte equals the StateRP code; trailing bytes are ignored.
        /// </summary>
        public bool DecodeStateRP(byte[] cmnd)
        {
            lock (this)
            {
                if (cmnd == null)
                    return false;

                int pos = 0;

                byte cmnd2;
                if (!DataUtils.DataToByte(cmnd, ref pos, out cmnd2))
                    return false;
                if (cmnd2 != (byte)Commands.StateRP)
                    return false;

                return true;
            }
        }

        /// <summary>
        /// Reply layout: code with the response bit, the timestamp and the device state byte.
        /// </summary>
        public byte[] CommandStateRP(DateTime? dateTime, StateDeviceRP stateRP)
        {
            lock (this)
            {
                int pos = 0;

                DataUtils.ByteToData((byte)Commands.StateRP | _responseFlag, ref _buffer, ref pos);
                DataUtils.DateTime2000ToData(dateTime, ref _buffer, ref pos, _firstHigh);

                DataUtils.ByteToData((byte)stateRP, ref _buffer, ref pos);

                return DataUtils.GetData(_buffer, 0, pos);
            }
        }

        /// <summary>
        /// Expects the MaskTS code followed by a 32-bit mask, which GetEnabledTS turns into the
        /// enabledTS array.
        /// </summary>
        public bool DecodeMaskTS(byte[] cmnd, out EnabledTS[] enabledTS)
        {
            lock (this)
            {
                enabledTS = null;
                if (cmnd == null)
                    return false;

                int pos = 0;

                byte cmnd2;
                if (!DataUtils.DataToByte(cmnd, ref pos, out cmnd2))
                    return false;
                if (cmnd2 != (byte)Commands.MaskTS)
                    return false;

                uint tsMask;
                if (!DataUtils.DataToUInt32(cmnd, ref pos, _firstHigh, out tsMask))
                    return false;
                enabledTS = ProtocolCommon.GetEnabledTS(tsMask);

                return true;
            }
        }
        
        /// <summary>
        /// Succeeds when the first byte equals the PollStateRP code.
        /// </summary>
        public bool DecodePollStateRP(byte[] cmnd)
        {
            lock (this)
            {
                if (cmnd == null)
                    return false;

                int pos = 0;

                byte cmnd2;
                if (!DataUtils.DataToByte(cmnd, ref pos, out cmnd2))
                    return false;
                if (cmnd2 != (byte)Commands.PollStateRP)
                    return false;

                return true;
            }
        }

        /// <summary>
        /// Reply layout after the code and timestamp: the device state byte, then four sections,
        /// each with a count byte. The TS section has a 32-bit mask, the TIT section 3-byte
        /// records, the TU section a one-byte mask, and the TIR section 5-byte records.
        /// </summary>
        public byte[] CommandPollStateRP(DateTime? dateTime, StateRP stateRP)
        {
            lock (this)
            {
                int pos = 0;

                DataUtils.ByteToData((byte)Commands.PollStateRP | _responseFlag, ref _buffer, ref pos);
                DataUtils.DateTime2000ToData(dateTime, ref _buffer, ref pos, _firstHigh);

                DataUtils.ByteToData((byte)stateRP.StateDeviceRP, ref _buffer, ref pos);

                byte count;

                count = 0;
                if (stateRP.ValuesTS != null)
                {
                    // The length is cast to byte, so arrays longer than 255 wrap; for example, 256
                    // entries would write a count of 0.
                    count = (byte)stateRP.ValuesTS.Length;
                }
                DataUtils.ByteToData(count, ref _buffer, ref pos);
                // The TS values are sent as a mask after the count, not as per-item records.
                uint tsMask = ProtocolCommon.GetMaskTS(stateRP.ValuesTS);
                DataUtils.UInt32ToData(tsMask, ref _buffer, ref pos, _firstHigh);

                count = 0;
                if (stateRP.ValuesTIT != null)
                {
                    count = (byte)stateRP.ValuesTIT.Length;
                }
                DataUtils.ByteToData(count, ref _buffer, ref pos);
                // Each TIT record is the number byte plus a 16-bit value, so two entries add 6
                // bytes after the count.
                for (int i = 0; i < count; i++)
                {
                    if (stateRP.ValuesTIT != null)
                    {
                        DataUtils.ByteToData(stateRP.ValuesTIT[i].Number, ref _buffer, ref pos);
                        DataUtils.UInt16ToData(stateRP.ValuesTIT[i].Value, ref _buffer, ref pos, _firstHigh);
                    }
                }

                count = 0;
                if (stateRP.ValuesTU != null)
                {
                    count = (byte)stateRP.ValuesTU.Length;
                }
                DataUtils.ByteToData(count, ref _buffer, ref pos);
                // The TU mask is a single byte here, whereas CommandStateTU writes a 16-bit TU
                // mask.
                byte tuMask = ProtocolCommon.GetMaskTU(stateRP.ValuesTU);
                DataUtils.ByteToData(tuMask, ref _buffer, ref pos);

                count = 0;
                if (stateRP.ValuesTIR != null)
                {
                    count = (byte)stateRP.ValuesTIR.Length;
                }
                DataUtils.ByteToData(count, ref _buffer, ref pos);
                // Each TIR record is the number byte plus a 32-bit value, 5 bytes per entry.
                for (int i = 0; i < count; i++)
                {
                    if (stateRP.ValuesTIR != null)
                    {
                        DataUtils.ByteToData(stateRP.ValuesTIR[i].Number, ref _buffer, ref pos);
                        DataUtils.UInt32ToData(stateRP.ValuesTIR[i].Value, ref _buffer, ref pos, _firstHigh);
                    }
                }

                // The reply length is pos, which depends on the TIT and TIR counts.
                return DataUtils.GetData(_buffer, 0, pos);
            }
        }
    }
}
