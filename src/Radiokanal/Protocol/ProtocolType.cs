/*
 * Lists the exchange protocols with explicit values 0 to 6, and gives each one a Settings
 * attribute string.
 */
using System;
using System.Net.Sockets;
using System.Xml.Serialization;
using Quarerio.Common.Shared;
using Radiokanal.Protocol;

namespace Radiokanal.Protocol
{
    /// <summary>
    /// Протоколы для обмена с ТК
    /// </summary>
    [Serializable]
    [ExcludeObfuscation]
    public enum ProtocolType
    {
        [Settings("None")]
        None = 0,
        [Settings("TK16L")]
        TK16L = 1,
        [Settings("RemoteAdmin")]
        RemoteAdmin = 2,
        [Settings("FTP")]
        FTP = 3,
        [Settings("Telnet")]
        Telnet = 4,
        /// <summary>
        /// The attribute strings for RS485 and RS232 are hyphenated ("RS-485", "RS-232"), so they
        /// differ from the member names.
        /// </summary>
        [Settings("RS-485")]
        RS485 = 5,
        [Settings("RS-232")]
        RS232 = 6,
    }

}
