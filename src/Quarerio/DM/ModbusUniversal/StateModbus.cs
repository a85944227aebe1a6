/*
 * Poll state of one command: its parameters, a nullable timestamp, a result code, and the command
 * bytes.
 */
using System;

namespace Quarerio.DM.ModbusUniversal
{
    public struct StateModbus
    {
        public CmndParams CmndParams;
        public DateTime? DateTime;
        public AnswerResultCode ResultCode;
        public Byte[] СmndModbus;
    }
}
