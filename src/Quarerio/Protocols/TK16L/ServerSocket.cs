/*
 * Wraps a server-side socket for the TK16L protocol: it reads framed messages through the base
 * class, decodes the leading 16-bit command code, and hands frame-completion checks to a shared
 * server helper.
 */
using System.Net.Sockets;
using Quarerio.Common.Shared;

namespace Quarerio.Protocols.TK16L
{
    public class ServerSocket : BaseSocket
    {
        #region Конструкторы

        public ServerSocket(Socket dataSocket) : base(dataSocket)
        {
            OnLogWarning += BelrilixDiagnose.WriteWarning;
            OnLogException += BelrilixDiagnose.WriteException;
        }

        #endregion


        #region Свойства
        public Socket Socket
        {
            get { return DataSocket; }
            set { DataSocket = value; }
        }

        #endregion


        #region Чтение

        public byte[] Read(out CommandTransmit command)
        {
            return Read(_timeout, out command);
        }

        /// <summary>
        /// Calls the base read with its flag set to false. A null reply, or one shorter than 2
        /// bytes, leaves command as UnAssigned, but the raw bytes are still returned.
        /// </summary>
        public byte[] Read(int timeout, out CommandTransmit command)
        {
            byte[] result = base.Read(timeout, false);

            command = CommandTransmit.UnAssigned;
            if (result != null && result.Length >= 2)
            {
                command = (CommandTransmit)result.DataToUInt16(0, false);
            }

            return result;
        }

        #endregion


        #region Методы

        protected override bool ComleteReceive(out int dataSize)
        {
            return Common.ServerComleteReceive(ref _receivedData, ref _receivedCount, out dataSize);
        }

        #endregion
    }
}
