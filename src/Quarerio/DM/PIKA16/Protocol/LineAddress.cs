/*
 * Serializable line address. LineType selects which fields matter: RS485Number, IPAddress with
 * TcpPort and IP485LineNumber, or RS232Number. Baud, Parity, StopBits and DataBits are the serial
 * settings that ClientCommand encodes after the address.
 */
using System;
using Quarerio.Common.Shared;
using System.IO.Ports;

namespace Quarerio.DM.PIKA16.Protocol
{
	/// <summary>
	/// адрес линии
	/// </summary>
	[System.Serializable]
	[ExcludeObfuscation]
	public struct LineAddress
	{
		#region поля

		//общие
		public LineType LineType;
		//RSxxx
		public byte RS485Number;
		//IP
		public string IPAddress;
		public UInt16 TcpPort;
		//IP485
		public byte IP485LineNumber;
		//RS232
		public byte RS232Number;
		//LinkParams
		public uint Baud;
		public Parity Parity;
		public StopBits StopBits;
		public byte DataBits;

		#endregion
		
		#region методы

		/// <summary>
		/// значения по умолчанию
		/// </summary>
		public void SetDefault()
		{
			LineType = LineType.RS485; RS485Number = 1; IPAddress = ""; TcpPort = 0; IP485LineNumber = 0; RS232Number = 0;
			Baud = 19200;
			Parity = Parity.None;
			StopBits = StopBits.One;
			DataBits = 8;
		}

		#endregion
	}
}
