using Quarerio.Common.Shared;

namespace Quarerio.DM.RadioPort.ProtocolRP
{
    /// <summary>
    /// Client end of the Radioport link. Framing and transport are delegated to ITransfer.
    /// </summary>
    public class ClientSocket
    {
        private ITransfer _transfer;
		
		public ClientSocket(ITransfer transfer)
		{
            _transfer = transfer;
            // The transfer calls this handler to learn whether its buffer holds a whole frame, so
            // Read returns one complete packet.
            _transfer.OnCompleteReceive = new CompleteReceiveHandler(CompleteReceive);
		}

		public ClientSocket(string ipAddress, int port) : this(new SocketTransfer(ipAddress, port))
		{}

        /// <summary>
        /// Установить связь с Радиопортом.
        /// </summary>
        public void Connect()
		{
            _transfer.Connect();
		}

        /// <summary>
        /// Прервать связь с Радопортом.
        /// </summary>
        public void Disconnect()
        {
            // Disconnect on a closed link does nothing.
            if (_transfer.Connected) _transfer.Disconnect();
        }

        /// <summary>
        /// Признак связи с сервером.
        /// </summary>
        public bool Connected
        {
            get { return _transfer.Connected; }
        }

        /// <summary>
        /// Отправить данные.
        /// </summary>
        /// <param name="data">Данные.</param>
        public void Write(byte[] data)
        {
            if (data == null) return;

            // Stale received bytes are dropped before sending, so the next Read sees only the
            // reply to this request.
            _transfer.PurgeBuffer();
            _transfer.Write(data, 0, data.Length);
        }
		
		/// <summary>
        /// Ожидание приема данных в течении timeout миллисекунд, 
        /// если данные придут, чтение буфера.
        /// </summary>
        /// <param name="timeout">Время ожидания данных.</param>
        /// <param name="command">Код команды.</param>
        /// <returns>Полученные данные.</returns>
        public byte[] Read(int timeout, out CommandServer command)
        {
            byte[] data = _transfer.Read(timeout);

            command = CommandServer.None;
            // The command code is the first frame byte. A null or empty read gives
            // CommandServer.None.
            if ((data != null) && (data.Length >= 1))
                command = (CommandServer)data[0];

            return data;
		}

        public string LineInfo
        {
            get { return _transfer.LineInfo; }
        }

        /// <summary>
        /// Метод определения - получен ли полной пакет.
        /// </summary>
        /// <param name="data">Полученные данные.</param>
        /// <param name="length">Длина полученных данных.</param>
        /// <param name="packetLength">Длина пакета.</param>
        /// <returns>Признак получения полного пакета.</returns>
        private bool CompleteReceive(byte[] data, ref int length, out int packetLength)
        {
            return ProtocolCommon.ComleteReceive(ref data, ref length, out packetLength);
        }
    }
}
