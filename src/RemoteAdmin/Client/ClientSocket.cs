using System;
using Quarerio.Common.Shared;
using RemoteAdmin.Protocol;

namespace Quarerio.Common.Server
{
    /// <summary>
    /// Клиентский сокет RemoteAdmin поверх ITransfer: отдаёт кадры целиком (см. ClientCommand).
    /// </summary>
    public class ClientSocket : IDisposable
    {
        private readonly ITransfer _transfer;

        public ClientSocket(ITransfer transfer)
        {
            _transfer = transfer;
            _transfer.OnCompleteReceive = CompleteReceive;
        }

        public void Connect()
        {
            _transfer.Connect();
        }

        public void Disconnect()
        {
            // Skipped when already disconnected, so calling Disconnect and then Dispose reaches
            // the transfer's Disconnect once.
            if (_transfer.Connected)
                _transfer.Disconnect();
        }

        public bool Connected
        {
            get { return _transfer.Connected; }
        }

        public string LineInfo
        {
            get { return _transfer.LineInfo; }
        }

        public void Write(byte[] data)
        {
            if (data != null)
                _transfer.Write(data, 0, data.Length);
        }

        /// <summary>
        /// Прочитать кадр ответа; null, если за timeout мс кадр не пришёл.
        /// </summary>
        public byte[] Read(int timeout, out CommandAnswer command)
        {
            // Set first so that a timeout, an empty read or an unmarked frame all report Unknown.
            command = CommandAnswer.Unknown;
            byte[] data = _transfer.Read(timeout);
            if (data == null || data.Length == 0)
                return null;
            // A command code is read only from frames of at least 4 bytes whose first two bytes
            // equal ClientCommand.Marker; bytes 2–3 hold the code, in machine byte order.
            if (data.Length >= 4 && BitConverter.ToUInt16(data, 0) == ClientCommand.Marker)
                command = (CommandAnswer)BitConverter.ToUInt16(data, 2);
            return data;
        }

        public void Dispose()
        {
            Disconnect();
            IDisposable disposable = _transfer as IDisposable;
            if (disposable != null)
                disposable.Dispose();
        }

        private bool CompleteReceive(byte[] data, ref int length, out int packetLength)
        {
            return RemoteAdmin.Common.ComleteReceive(ref data, ref length, out packetLength);
        }
    }
}
