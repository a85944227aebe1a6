/*
 * One Modbus command to poll: raw request bytes, one-shot or permanent polling with a period,
 * answer timeout, serial line settings, and a mask with its offset.
 */
using System;
using System.IO.Ports;

namespace Quarerio.DM.ModbusUniversal
{
    public struct CmndParams
    {
        public UInt16 CmndID;
        public Byte[] CmndModbus;
        public Boolean OnePoll;
        public Boolean PermanentPoll;
        public Byte PollPeriod;
        public UInt16 AnswerTimeout;
        public UInt32 Baudrate;
        public Parity Parity;
        public StopBits StopBits;
        public Byte DataBits;
        public Byte[] Mask;
        public Byte MaskOffset;
    }
}
