/*
 * Gives access to the device-level settings of one device in an XPathXml document and hands out
 * XmlCommandParams objects for that device's commands. Device settings live under
 * deviceParams/param and are read and written one key at a time, with LineAddress bundling the six
 * line settings. Command objects are kept in a private list guarded by _syncObject, so repeated
 * requests for the same command ID return the same instance. GetCommandsIDs, by contrast, reads
 * the IDs from the document rather than from that list.
 */
using System;
using System.IO.Ports;
using System.Xml;

using Quarerio.Common.Shared;

namespace Quarerio.DM.ModbusUniversal.Old
{
    [Serializable]
    [ExcludeObfuscation]
    public class XmlDeviceParams
    {
        #region Пути к элементам

        const string _xpath = "configuration/device[@id=\"{0}\"]/deviceParams/param[@key=\"{1}\"]/@value";

        #endregion

        public XmlDeviceParams(Quarerio.Common.Shared.XPathXml xpathXml, string deviceID)
        {
            _deviceID = deviceID;
            _xpathXml = xpathXml;
        }

        internal string DeviceID
        {
            get { return _deviceID; }
        }

        private readonly Quarerio.Common.Shared.XPathXml _xpathXml;

        internal object GetValue(string name, Type type, object defaultValue)
        {
            return _xpathXml.GetValue(string.Format(_xpath, DeviceID, name), type, defaultValue);
        }

        internal void SetValue(string name, object value)
        {
            _xpathXml.SetValue(string.Format(_xpath, DeviceID, name), value, false);
        }

        /// <summary>
        /// Returns the id attribute of every device element exactly as written, in document order.
        /// A null node list gives an empty array.
        /// </summary>
        internal static string[] GetDevicesIDs(Quarerio.Common.Shared.XPathXml xpathXml)
        {
            XmlNodeList nodeList = xpathXml.GetNodes(@"configuration/device/@id");
            int itemCount = 0;
            if (nodeList != null)
            {
                itemCount = nodeList.Count;
            }
            string[] deviceIDs = new string[itemCount];
            for (int i = 0; i < itemCount; i++)
            {
                deviceIDs[i] = nodeList[i].Value;
            }
            return deviceIDs;
        }

        internal void Remove()
        {
            // Passes the path of the whole device element, which also holds the device's command
            // elements.
            _xpathXml.RemoveValues(string.Format(@"configuration/device[@id=""{0}""]", DeviceID));
        }

        public LineAddress LineAddress
        {
            // Each get reads the six settings from the document into a new LineAddress. Edits to
            // that object are stored only by assigning it back to this property.
            get
            {
                LineAddress lineAddress = new LineAddress() 
                {
                    LineType = LineType, 
                    Rs485Number = Rs485Number, 
                    IPAddress = IPAddress, 
                    TcpPort = TcpPort,
                    IP485LineNumber = IP485LineNumber,
                    RS232Number = RS232Number,
                };
                return lineAddress; 
            }
            set
            {
                LineType = value.LineType;
                Rs485Number = value.Rs485Number;
                IPAddress = value.IPAddress;
                TcpPort = value.TcpPort;
                IP485LineNumber = value.IP485LineNumber;
                RS232Number = value.RS232Number;
            }
        }
        private LineType LineType
        {
            get
            {
                // The fallback handed to GetValue is the raw number 2, which is cast to LineType
                // just like any stored value.
                int lt = Convert.ToInt32(GetValue("LineType", typeof(Int32), 2));
                return (LineType)lt;
            }
            set
            {
                SetValue("LineType", (Int32)value);
            }
        }
        private byte Rs485Number
        {
            get
            {
                // Rs485Number defaults to 1, while the other numeric line settings default to 0.
                return Convert.ToByte(GetValue("Rs485Number", typeof(Byte), (Byte)1));
            }
            set
            {
                SetValue("Rs485Number", value);
            }
        }
        private string IPAddress
        {
            get
            {
                return Convert.ToString(GetValue("IPAddress", typeof(String), string.Empty));
            }
            set
            {
                SetValue("IPAddress", value);
            }
        }
        private UInt16 TcpPort
        {
            get
            {
                return Convert.ToUInt16(GetValue("TcpPort", typeof(UInt16), (UInt16)0));
            }
            set
            {
                SetValue("TcpPort", value);
            }
        }
        private byte IP485LineNumber
        {
            get 
            {
                return Convert.ToByte(GetValue("IP485LineNumber", typeof(Byte), (Byte)0));
            }
            set
            {
                SetValue("IP485LineNumber", value);
            }
        }

        private byte RS232Number
        {
            get
            {
                return Convert.ToByte(GetValue("RS232Number", typeof(Byte), (Byte)0));
            }
            set
            {
                SetValue("RS232Number", value);
            }
        }

        /// <summary>
        /// Looks up the cached object for cmndID and creates and caches one if none exists, all
        /// under the lock so two threads cannot add duplicates. Every cached entry was created with
        /// this device's ID, so the DeviceID test always matches and the search is in effect by
        /// command ID alone. Creating the object does not touch the XML.
        /// </summary>
        public XmlCommandParams CommandParams(UInt16 cmndID)
        {
            XmlCommandParams param = null;
            lock (_syncObject)
            {
                for (int i = 0; i < _commandsParams.Count; i++)
                {
                    if (_commandsParams[i].DeviceID == DeviceID && _commandsParams[i].CommandID == cmndID)
                    {
                        param = _commandsParams[i];
                        break;
                    }
                }
                if (param == null)
                {
                    param = new XmlCommandParams(_xpathXml, DeviceID, cmndID);
                    _commandsParams.Add(param);
                }
                return param;
            }
        }

        /// <summary>
        /// Goes through CommandParams first, so there is an instance to remove even when none was
        /// cached. It then deletes the command element from the document and drops the instance
        /// from the list.
        /// </summary>
        public void RemoveCommand(UInt16 cmndID)
        {
            XmlCommandParams param = this.CommandParams(cmndID);
            lock (_syncObject)
            {
                param.Remove();
                _commandsParams.Remove(param);
            }
        }

        public UInt16[] GetCommandsIDs()
        {
            ushort[] commandsIDs;
            lock (_syncObject)
            {
                // The IDs come from the document, not from the cached list, so the two can differ.
                commandsIDs = XmlCommandParams.GetCommandsIDs(_xpathXml, DeviceID);
            }
            return commandsIDs;
        }

        private readonly string _deviceID = string.Empty;
        private readonly System.Collections.Generic.List<XmlCommandParams> _commandsParams = new System.Collections.Generic.List<XmlCommandParams>();

        private readonly object _syncObject = new object();
    }
}
