/*
 * Reads and writes the settings of one command of one device as param entries in an XPathXml
 * document, keyed by device ID, command ID and parameter key. Every typed private property fills
 * in the same XPath template and goes through GetValue or SetValue, so each read or write goes
 * straight to the document and nothing is kept in memory besides the two IDs. The CommandParams
 * property gathers all thirteen settings into a CommandParams object on read and spreads one back
 * into the document on write. The static GetCommandsIDs and the instance Remove work on whole
 * command elements rather than on their params.
 */
using System;
using System.IO.Ports;
using System.Xml;

using Quarerio.Common.Shared;

namespace Quarerio.DM.ModbusUniversal.Old
{
    [Serializable]
    [ExcludeObfuscation]
    public class XmlCommandParams
    {
        #region Пути к элементам
        const string _xpath = "configuration/device[@id=\"{0}\"]/command[@id=\"{1}\"]/param[@key=\"{2}\"]/@value";
        #endregion

        /// <summary>
        /// Only stores the document and the two IDs; no XML is read or written until a property is
        /// accessed.
        /// </summary>
        public XmlCommandParams(Quarerio.Common.Shared.XPathXml xpathXml, string deviceID, UInt16 commandID)
        {
            _deviceID = deviceID;
            _commandID = commandID;
            _xpathXml = xpathXml;
        }

        internal string DeviceID
        {
            get { return _deviceID; }
        }

        internal UInt16 CommandID
        {
            get { return _commandID; }
        }

        private readonly UInt16 _commandID;
        private readonly Quarerio.Common.Shared.XPathXml _xpathXml;

        /// <summary>
        /// Builds the full attribute path for the key and hands the target type and the default to
        /// XPathXml. Each property then converts the returned object itself with Convert.
        /// </summary>
        internal object GetValue(string name, Type type, object defaultValue)
        {
            return _xpathXml.GetValue(string.Format(_xpath, DeviceID, CommandID, name), type, defaultValue);
        }

        /// <summary>
        /// Writes one key through the same path that GetValue reads, so a value stored here is what
        /// the property with the same key reads back.
        /// </summary>
        internal void SetValue(string name, object value)
        {
            _xpathXml.SetValue(string.Format(_xpath, DeviceID, CommandID, name), value, false);
        }

        /// <summary>
        /// Collects the id attribute of every command element under the given device, in document
        /// order, and a null node list gives an empty array. An id that is not a decimal number in
        /// 0..65535 makes Convert.ToUInt16 throw; for example "70000" raises OverflowException and
        /// "abc" raises FormatException.
        /// </summary>
        internal static UInt16[] GetCommandsIDs(Quarerio.Common.Shared.XPathXml xpathXml, string deviceID)
        {
            XmlNodeList nodeList = xpathXml.GetNodes(string.Format(@"configuration/device[@id=""{0}""]/command/@id", deviceID));
            int itemCount = 0;
            if (nodeList != null)
            {
                itemCount = nodeList.Count;
            }
            UInt16[] commandIDs = new UInt16[itemCount];
            for (int i = 0; i < itemCount; i++)
            {
                commandIDs[i] = Convert.ToUInt16(nodeList[i].Value);
            }
            return commandIDs;
        }

        internal void Remove()
        {
            // Passes the path of the command element itself, not of a single param, so the call
            // covers all of that command's keys and not only the ones known to this class.
            _xpathXml.RemoveValues(string.Format(@"configuration/device[@id=""{0}""]/command[@id=""{1}""]", DeviceID, CommandID));
        }

        private readonly string _deviceID = string.Empty;
        /// <summary>
        /// Each get reads the thirteen keys from the document one by one and returns a new object.
        /// Changing the returned object writes nothing back; it has to be assigned to this property
        /// to be stored.
        /// </summary>
        internal CommandParams CommandParams
        {
            get
            {
                CommandParams param = new CommandParams()
                {
                    CmndID = CmndID,
                    CmndModbus = CmndModbus,
                    OnePoll = OnePoll,
                    PermanentPoll = PermanentPoll,
                    PollPeriod = PollPeriod, 
                    AnswerTimeout = AnswerTimeout,
                    Baud = Baud,
                    Parity = Parity,
                    StopBits = StopBits,
                    DataBits = DataBits,
                    Mask = Mask,
                    MaskOffset = MaskOffset,
                    Trace = Trace,
                };
                return param; 
            }
            // Writes every field of value, so value must not be null. CmndID is stored as an
            // ordinary param under this command's node and is independent of the CommandID used in
            // the path.
            set
            {
                CmndModbus = value.CmndModbus;
                OnePoll = value.OnePoll;
                PermanentPoll = value.PermanentPoll;
                PollPeriod = value.PollPeriod;
                AnswerTimeout = value.AnswerTimeout;
                Baud = value.Baud;
                Parity = value.Parity;
                StopBits = value.StopBits;
                DataBits = value.DataBits;
                CmndID = value.CmndID;
                Mask = value.Mask;
                MaskOffset = value.MaskOffset;
                Trace = value.Trace;
            }
        }

        /// <summary>
        /// The bytes are kept as a Latin-1 string, one character per byte. A missing entry reads as
        /// an empty array, and a null array is written as an empty string, so both come back empty.
        /// </summary>
        private byte[] CmndModbus
        {
            get
            {
                object value = GetValue("CmndModbus", typeof(String), null);
                if (value == null)
                {
                    return new byte[] { };
                }
                string str = Convert.ToString(value);
                return System.Text.Encoding.GetEncoding("iso-8859-1").GetBytes(str);
            }
            set
            {
                string str = string.Empty;
                if (value != null)
                {
                    str = System.Text.Encoding.GetEncoding("iso-8859-1").GetString(value, 0, value.Length);
                }
                SetValue("CmndModbus", str);
            }
        }
        private bool OnePoll
        {
            get
            {
                // The default handed to GetValue is false here, as it is for PermanentPoll.
                return Convert.ToBoolean(GetValue("OnePoll", typeof(Boolean), false));
            }
            set
            {
                SetValue("OnePoll", value);
            }
        }
        private bool PermanentPoll
        {
            get
            {
                return Convert.ToBoolean(GetValue("PermanentPoll", typeof(Boolean), false));
            }
            set
            {
                SetValue("PermanentPoll", value);
            }
        }
        private byte PollPeriod
        {
            get
            {
                return Convert.ToByte(GetValue("PollPeriod", typeof(Byte), (Byte)0));
            }
            set
            {
                SetValue("PollPeriod", value);
            }
        }
        private UInt16 AnswerTimeout
        {
            get
            {
                return Convert.ToUInt16(GetValue("AnswerTimeout", typeof(UInt16), (UInt16)0));
            }
            set
            {
                SetValue("AnswerTimeout", value);
            }
        }
        private UInt32 Baud
        {
            get
            {
                return Convert.ToUInt32(GetValue("Baud", typeof(UInt32), (UInt32)0));
            }
            set
            {
                SetValue("Baud", value);
            }
        }
        private Parity Parity
        {
            get
            {
                // Parity and StopBits are stored as their integer enum values. The cast back does
                // not check that the number is a defined member, so any stored integer comes back
                // as that enum value.
                int par = Convert.ToInt32(GetValue("Parity", typeof(Int32), (Int32)Parity.None));
                return (Parity)par;
            }
            set
            {
                SetValue("Parity", (Int32)value);
            }
        }
        private StopBits StopBits
        {
            get
            {
                // The default handed over is StopBits.None, whose integer value is 0.
                int sb = Convert.ToInt32(GetValue("StopBits", typeof(Int32), (Int32)StopBits.None));
                return (StopBits)sb;
            }
            set
            {
                SetValue("StopBits", (Int32)value);
            }
        }
        private byte DataBits
        {
            get
            {
                return Convert.ToByte(GetValue("DataBits", typeof(Byte), (Byte)0));
            }
            set
            {
                SetValue("DataBits", value);
            }
        }
        private UInt16 CmndID
        {
            get
            {
                return Convert.ToUInt16(GetValue("CmndID", typeof(UInt16), (UInt16)0));
            }
            set
            {
                SetValue("CmndID", value);
            }
        }
        /// <summary>
        /// Stored the same way as CmndModbus: Latin-1 text, and empty when absent or null.
        /// </summary>
        private byte[] Mask
        {
            get
            {
                object value = GetValue("Mask", typeof(String), null);
                if (value == null)
                {
                    return new byte[] { };
                }
                string str = Convert.ToString(value);
                return System.Text.Encoding.GetEncoding("iso-8859-1").GetBytes(str);
            }
            set
            {
                string str = string.Empty;
                if (value != null)
                {
                    str = System.Text.Encoding.GetEncoding("iso-8859-1").GetString(value, 0, value.Length);
                }
                SetValue("Mask", str);
            }
        }
        private byte MaskOffset
        {
            get
            {
                return Convert.ToByte(GetValue("MaskOffset", typeof(Byte), (Byte)0));
            }
            set
            {
                SetValue("MaskOffset", value);
            }
        }

        private bool Trace
        {
            get
            {
                // Trace is the only setting in this class whose default passed to GetValue is
                // true; the other two flags default to false.
                return Convert.ToBoolean(GetValue("Trace", typeof(Boolean), true));
            }
            set
            {
                SetValue("Trace", value);
            }
        }
    }
}
