/*
 * Holds the line address CommandInit encodes: LineType selects which fields are written, and
 * SetDefault picks RS485 number 1 with the rest cleared.
 */
using System;
using Quarerio.Common.Shared;

namespace Quarerio.DM.ModbusUniversal
{
	[Serializable]
	[ExcludeObfuscation]
	public struct LineAddress
	{
		public LineType LineType;
		
		public byte Rs485Number;

		public string IPAddress;			
		public ushort TcpPort;
		public byte IP485LineNumber;

		public byte RS232Number;
		
		public void SetDefault() 
		{
			LineType = LineType.RS485;
			Rs485Number = 1;
			IPAddress = string.Empty;
			TcpPort = 0;
			IP485LineNumber = 0;
			RS232Number = 0;
		}
	}
}
