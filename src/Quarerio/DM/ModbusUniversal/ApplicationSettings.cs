/*
 * Holds the XML-serialized settings of one Modbus device and of each command it polls, along with
 * runtime state kept next to each command. Byte-array fields are marked XmlIgnore and reach the
 * settings file only through string properties that convert with ArrayToStr and StrToArray. After
 * a CommandParams is loaded or built, Init fills its ProcessData with the protocol and the
 * complete frame for the device's line type. ProcessData itself is never written to XML.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using Quarerio.Common.Shared;
using Quarerio.Public;
using System.Xml.Serialization;

namespace Quarerio.DM.ModbusUniversal
{
    [Serializable, ExcludeObfuscation]
    public class DeviceParams
    {
        /// <summary>
        /// Back reference to the runtime device; XmlIgnore keeps it out of the settings file.
        /// </summary>
        [XmlIgnore]
        internal Device Device;

        public string DeviceID = string.Empty;
        public LineAddress LineAddress = new LineAddress();
        public RemoteAddress RemoteAddress = new RemoteAddress();
        public List<CommandParams> Commands = new List<CommandParams>();
        public RemoteActionParams RemoteAction = new RemoteActionParams();
        public List<byte[]> RemoteCommands = new List<byte[]>();
    }

    [Serializable, ExcludeObfuscation]
    public class CommandParams
    {
        public UInt16 CmndID;
        /// <summary>
        /// Raw command bytes, persisted only through CmndModbusStr; Mask and CmndModbusResult
        /// follow the same pattern.
        /// </summary>
        [XmlIgnore]
        public byte[] CmndModbus;
        public bool OnePoll;
        public bool PermanentPoll;
        public byte PollPeriod; //в секундах
        public UInt16 AnswerTimeout; //в миллисекундах
        public bool Trace = true;  //нужно ли логировать эту команду

        public UInt32 Baud;
        public Parity Parity;
        public StopBits StopBits;
        public byte DataBits;

        [XmlIgnore]
        public byte[] Mask;
        public byte MaskOffset;

        public CheckValueParams CheckValue = new CheckValueParams();
        public CheckValueParams2[] CheckValueList = new CheckValueParams2[0];
        public RemoteActionParams RemoteAction = new RemoteActionParams();
        [XmlIgnore]
        public byte[] CmndModbusResult;
        [XmlIgnore]
        internal CommandProcessData ProcessData = new CommandProcessData();
        
        /// <summary>
        /// A new command starts with value checking off and no current value, so it checks nothing
        /// until settings switch the check on.
        /// </summary>
        public CommandParams()
        {
            CheckValue.CheckValue = false;
            CheckValue.CurrentValue = null;
        }
        
        public string CmndModbusStr
        {
            get { return CmndModbus.ArrayToStr(); }
            set { CmndModbus = value.StrToArray<byte>(); }
        }
        public string MaskStr
        {
            get { return Mask.ArrayToStr(); }
            set { Mask = value.StrToArray<byte>(); }
        }
        public string CmndModbusResultStr
        {
            get { return CmndModbusResult.ArrayToStr(); }
            set { CmndModbusResult = value.StrToArray<byte>(); }
        }
        /// <summary>
        /// Builds ProcessData.CmndModbusFull from CmndModbus. ModbusTCP lines get the TCP header
        /// from GetCommandTcp, and every other line type gets an RTU frame with a CRC. The property
        /// setters do not call it, so run it again after changing CmndModbus or CmndTcpId.
        /// </summary>
        internal void Init(DeviceParams deviceParams)
        {
            if (deviceParams.LineAddress.LineType == LineType.ModbusTCP)
            {
                ProcessData.ModbusProtocol = ModbusProtocol.Tcp;
                // CmndTcpId becomes the TCP transaction identifier; a freshly created instance
                // leaves it at 0.
                ProcessData.CmndModbusFull = Common.GetCommandTcp(ProcessData.CmndTcpId, CmndModbus);
            }
            else
            {
                ProcessData.ModbusProtocol = ModbusProtocol.Rtu;
                ProcessData.CmndModbusFull = Common.GetCommandRtu(CmndModbus);
            }
        }
    }
    [Serializable, ExcludeObfuscation]
    public class CommandProcessData
    {
        public CommandState State = CommandState.OK;
        /// <summary>
        /// DateTime.MinValue marks that no poll has been made yet.
        /// </summary>
        public DateTime LastTimePoll = DateTime.MinValue;
        public StateModbus StateModbus = new StateModbus { ResultCode = AnswerResultCode.None };
        public Stopwatch SendTimeout = new Stopwatch();
        public byte[] CmndModbusFull;
        public byte[] CurrentAnswer;
        public Int32 CountAnswerConfirm;
        public Int32 CountResetAnswerConfirm;

        public ModbusProtocol ModbusProtocol;
        public UInt16 CmndTcpId;
    }
}
