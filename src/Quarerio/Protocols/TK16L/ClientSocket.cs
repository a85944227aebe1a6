/*
 * Wraps an ITransfer as a TK16L client connection. The constructor hooks
 * Common.ClientComleteReceive into the transfer so that incoming bytes are cut into whole packets.
 * Write passes raw bytes on to the transfer. Read returns one packet together with the command
 * code taken from its first two bytes.
 */
using Quarerio.Common.Shared;

namespace Quarerio.Protocols.TK16L
{
	#region classClientSocket

	public class ClientSocket
	{
		private ITransfer _transfer = null;
		public ClientSocket(ITransfer transfer)
		{
			_transfer = transfer;
			// The transfer calls this back with its buffered bytes to ask whether a whole packet
			// has arrived and how long it is.
			_transfer.OnCompleteReceive = CompleteReceive;
		}
		public ClientSocket(string ipAddress, int port)
			: this(new SocketTransfer(ipAddress, port))
		{
		}
		/// <summary>
		/// Соединиться
		/// </summary>
		public void Connect()
		{
			_transfer.Connect();
		}
		/// <summary>
		/// Отсоединиться
		/// </summary>
		public void Disconnect()
		{
			if (_transfer.Connected)
				_transfer.Disconnect();
		}
		/// <summary>
		/// Установлено ли соединение
		/// </summary>
		public bool Connected
		{ get { return _transfer.Connected; } }
		/// <summary>
		/// Записать данные
		/// </summary>
		/// <param name="data">данные</param>
		public void Write(byte[] data)
		{
			if (data != null) {
				_transfer.Write(data, 0, data.Length);
			}
		}
		public void Write(byte[] data, int offset, int length)
		{
			_transfer.Write(data, offset, length);
		}
		/// <summary>
		/// Прочитать данные
		/// </summary>
		/// <param name="timeout">таймаут ожидания, милисек</param>
		/// <returns>данные</returns>
		public byte[] Read(int timeout, out CommandReceive command)
		{
			command = CommandReceive.Unкnown;
			byte[] data = _transfer.Read(timeout);
			if (data == null || data.Length <= 0)
				return null;
			// A one-byte packet is still returned but keeps the Unкnown command. Two or more bytes
			// give the command from bytes 0-1, high byte first, so 01 02 gives 0x0102.
			if (data.Length >= 2)
				command = (CommandReceive)DataUtils.DataToUInt16(data, 0);
			return data;
		}
		public string LineInfo
		{ get { return _transfer.LineInfo; } }

		public ITransfer GetTransfer
		{ get { return _transfer; } }

		#region методы для сборки пакета, пришедшего по TCP
		private bool CompleteReceive(byte[] data, ref int length, out int packetLength)
		{
			return Common.ClientComleteReceive(ref data, ref length, out packetLength);
		}

		#endregion
	}
	#endregion
}
