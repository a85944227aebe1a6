/*
 * Groups modem connection settings (port name, baud rate, IP address, TCP port, type), net and
 * terminal numbers, and two flags for taking time from a marker.
 */
using Quarerio.TK_16L.RK;

namespace Radiokanal
{
    public struct ModemParams
    {
        public string PortName;
        public RK_Modem_Support.ModemBaudRate BaudRate;
        public string IpAddress;
        public int TcpPort;
        public RK_Modem_Support.eRK_Modem_Type ModemType;
        public byte NetNumber;
        public byte TerminalNumber;
        public bool CorrectDateTimeFromMarker;
        public bool SetRTCFromMarker;
        public ushort SwitchTimeRS;// время переключения между приемом и передачей
    }
}
