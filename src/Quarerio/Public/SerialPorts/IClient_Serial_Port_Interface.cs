using System.IO.Ports;

namespace Quarerio.Public.SerialPorts
{
    public interface IClient_Serial_Port_Interface
    {
        bool IsOpen { get; }

        void ClearReadBuffer();
        void ClearWriteBuffer();

        void Write(byte[] buffer, int offset, int length);
        ///<summary> Отпрвляет, потом GetCommResult - time critical - используется для точной синхронизации часов </summary>
        void WriteTimeCritical(byte[] buffer, int startIndex, int length);

        /// <summary>
        /// buffer is passed by ref, so an implementation may replace the array. Read from the
        /// variable after the call, not from a copy taken earlier.
        /// </summary>
        int Read(ref byte[] buffer, int offset, int length);

        /// <summary>
        /// Parity here is System.IO.Ports.Parity, whose numbers differ from LinkParity.
        /// </summary>
        bool SetReadPortSettings(int baudrate, byte databits, StopBits stopbits, Parity parity, bool rts, bool dtr, bool setEqualToSend);
        bool GetReadPortSettings(out int baudrate, out byte databits, out StopBits stopbits, out Parity parity, out bool rts, out bool dtr);

        bool SetWritePortSettings(int baudrate, byte databits, StopBits stopbits, Parity parity, bool rts, bool dtr, bool setEqualToReceive);
        bool GetWritePortSettings(out int baudrate, out byte databits, out StopBits stopbits, out Parity parity, out bool rts, out bool dtr);

        /// <summary>
        /// All timeouts are unsigned, so a negative value such as -1 cannot be passed.
        /// </summary>
        bool SetPortTimeouts(uint readIntervalTimeout, uint readTotalTimeoutMultiplier, uint readTotalTimeoutConstant/*throw exception when TimeOut*/, uint writeTotalTimeoutMultiplier, uint writeTotalTimeoutConstant);

        ///<summary> Флаг готовности передачика (Note: drivers capable of monitoring THR only at baud-rates 14400, 9600, and 4800.) </summary>
        bool Init_THR_Monitoring();
        bool Wait_For_THR_Empty();
        bool IsRemote { get; }
        bool IsGsm { get; }
    }
}
