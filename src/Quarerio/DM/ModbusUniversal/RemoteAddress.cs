/*
 * Optional remote endpoint for CommandInit; with UseRemoteAddress false, the default, only a zero
 * length byte is sent.
 */
using System;
using Quarerio.Common.Shared;
using Quarerio.DM.Channel.Protocol;

namespace Quarerio.DM.ModbusUniversal
{
	[Serializable]
	[ExcludeObfuscation]
	public class RemoteAddress
	{
		public bool UseRemoteAddress = false;

		public string IpAddress = String.Empty;
		
		public ushort TcpPort;

		public RouteParams Route = new RouteParams();		
	}
}
