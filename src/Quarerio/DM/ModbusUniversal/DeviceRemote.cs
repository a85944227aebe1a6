/*
 * Connects a device reached through a chain of routing addresses to Modbus client modules, which
 * are shared through a dictionary keyed by route and port. Start checks the route and makes or
 * reuses one module per hop. Each hop's channel wraps the transfer of the module before it, and
 * the timeout grows with each hop. Every module used gets a reference. Stop works out the same
 * keys in the same order and drops those references. DoWork hands the device's command queue to
 * the base class's ProcessCommands.
 */
using ChannelCommon;
using Quarerio.Common.Shared;
using Quarerio.DM.Channel.Protocol;
using Quarerio.Public.TK_16L;
using System;
using System.Collections.Generic;

namespace Quarerio.DM.ModbusUniversal
{
	class DeviceRemote : Device
	{
		/// <summary>
		/// Timeout added for each IP hop; the root TCP channel also starts with this value.
		/// </summary>
		const int _tcpTimeout = 20000;
		/// <summary>
		/// Timeout added for each hop whose address type is not Ip. It is twice the IP value.
		/// </summary>
		const int _plcTimeout = 20000 * 2;

		private readonly DeviceParams _deviceParams;
		private readonly ProcessProtocol _processProtocol;
		private readonly Dictionary<String, ClientModule> _clientsModule;
		/// <summary>
		/// This flag lets each Start add references only once until a Stop, so repeated Start or
		/// Stop calls leave the shared counts unchanged.
		/// </summary>
		private Boolean _isStart;

		public DeviceRemote(DeviceParams deviceParams, ProcessProtocol processProtocol, Dictionary<String, ClientModule> clientsModule)
			: base(deviceParams, processProtocol)
		{
			_deviceParams = deviceParams;
			_processProtocol = processProtocol;
			_clientsModule = clientsModule;
		}

		public override bool Start(ITK16_L_WatchDog watchdog)
		{
			Common.Log(String.Format("DeviceRemote.Start, DeviceID={0}", _deviceParams.DeviceID), watchdog);
			if (_isStart)
			{
				Common.Log("DeviceRemote.Start - OK, Device already start", watchdog);
				return true;
			}

			// Start fails if remote addressing is off, the route has no addresses, or any address
			// in it is empty.
			Boolean incorrectParams = false;
			for (int i = 0; i < DataUtils.Length(_deviceParams.RemoteAddress.Route.Addresses); i++)
			{
				if (DataUtils.Length(_deviceParams.RemoteAddress.Route.Addresses[i].Address) == 0)
				{
					incorrectParams = true;
				}
			}
			if (!_deviceParams.RemoteAddress.UseRemoteAddress ||
				incorrectParams ||
				DataUtils.Length(_deviceParams.RemoteAddress.Route.Addresses) == 0)
			{
				Common.LogError(String.Format("DeviceRemote.Start - Fail, Incorrect channel params, RemoteAddress=({0})", LogHelper.RemoteAddressToStr(_deviceParams.RemoteAddress)), watchdog);
				return false;
			}

			// The empty route plus the device's TcpPort is the key of the root module, which owns
			// a direct TCP channel to IpAddress.
			RouteParams route = new RouteParams();
			UInt16 tcpPort = _deviceParams.RemoteAddress.TcpPort;
			UInt32 timeout = _tcpTimeout;

			ClientModule clientModule = DeviceHelper.GetClientModule(_clientsModule, route, tcpPort);
			ChannelClient channel;
			if (clientModule == null)
			{
				channel = new ChannelClient(_deviceParams.RemoteAddress.IpAddress, tcpPort, timeout);
				clientModule = new ClientModule(_processProtocol, channel, null, tcpPort, timeout);
				DeviceHelper.SetClientModule(_clientsModule, route, tcpPort, clientModule);
			}
			// A reference is added whether the module was just made or found in the dictionary.
			clientModule.AddReference();
			channel = clientModule.ChannelClient;

			// Covers every address except the last. Each pass makes the route one address longer
			// and adds that hop's timeout. For example, with [Ip, other], only index 0 runs, and
			// timeout becomes 20000 + 20000 = 40000.
			for (int i = 0; i < DataUtils.Length(_deviceParams.RemoteAddress.Route.Addresses) - 1; i++)
			{
				AddressParams addressParams = _deviceParams.RemoteAddress.Route.Addresses[i];
				route = Quarerio.DM.Channel.Protocol.ProtocolCommon.AddRouteAddress(route, addressParams.AddressType, addressParams.Address);
				timeout += GetTimeout(addressParams.AddressType);

				clientModule = DeviceHelper.GetClientModule(_clientsModule, route, tcpPort);
				if (clientModule == null)
				{
					// A new hop module is given the channel built on the previous hop, so the
					// modules form a chain.
					clientModule = new ClientModule(_processProtocol, channel, addressParams.Address, tcpPort, timeout);
					DeviceHelper.SetClientModule(_clientsModule, route, tcpPort, clientModule);
				}
				// A new ChannelClient over this hop's transfer is made every time, even when the
				// module was reused, and it becomes the parent channel for the next hop.
				channel = new ChannelClient(clientModule.ChannelTransfer, timeout);
				clientModule.AddReference();
			}

			// The final hop is stored under the full route with the fixed port 4660, not the
			// device's TcpPort.
			tcpPort = 4660;

			clientModule = DeviceHelper.GetClientModule(_clientsModule, _deviceParams.RemoteAddress.Route, tcpPort);
			if (clientModule == null)
			{
				// The last hop's timeout is added only when its module is first made. In the [Ip,
				// other] example this gives 40000 + 40000 = 80000.
				AddressParams addressParams = _deviceParams.RemoteAddress.Route.Addresses[_deviceParams.RemoteAddress.Route.Addresses.Length - 1];
				timeout += GetTimeout(addressParams.AddressType);
				clientModule = new ClientModule(_processProtocol, channel, addressParams.Address, tcpPort, timeout);
				DeviceHelper.SetClientModule(_clientsModule, _deviceParams.RemoteAddress.Route, tcpPort, clientModule);
			}
			clientModule.AddReference();

			_isStart = true;
			Common.Log("DeviceRemote.Start - OK", watchdog);
			return true;
		}

		public override void Stop(ITK16_L_WatchDog watchdog)
		{
			Common.Log(String.Format("DeviceRemote.Stop, DeviceID={0}", _deviceParams.DeviceID), watchdog);
			if (!_isStart)
			{
				Common.Log("DeviceRemote.Stop - OK, Device not start", watchdog);
				return;
			}

			// Works out the same keys that Start used. Modules that are no longer in the
			// dictionary are skipped.
			RouteParams route = new RouteParams();
			UInt16 tcpPort = _deviceParams.RemoteAddress.TcpPort;

			ClientModule clientModule = DeviceHelper.GetClientModule(_clientsModule, route, tcpPort);
			if (clientModule != null)
			{
				clientModule.DeleteReference();
			}

			for (int i = 0; i < DataUtils.Length(_deviceParams.RemoteAddress.Route.Addresses) - 1; i++)
			{
				AddressParams addressParams = _deviceParams.RemoteAddress.Route.Addresses[i];
				route = Quarerio.DM.Channel.Protocol.ProtocolCommon.AddRouteAddress(route, addressParams.AddressType, addressParams.Address);

				clientModule = DeviceHelper.GetClientModule(_clientsModule, route, tcpPort);
				if (clientModule != null)
				{
					clientModule.DeleteReference();
				}
			}

			tcpPort = 4660;

			clientModule = DeviceHelper.GetClientModule(_clientsModule, _deviceParams.RemoteAddress.Route, tcpPort);
			if (clientModule != null)
			{
				clientModule.DeleteReference();
			}

			_isStart = false;
			Common.Log("DeviceRemote.Stop - OK", watchdog);
		}

		public void DoWork(ITK16_L_WatchDog watchdog)
		{
			ProcessCommands(watchdog);
		}

		/// <summary>
		/// Ip hops get _tcpTimeout; every other address type gets _plcTimeout.
		/// </summary>
		private uint GetTimeout(AddressType addressType)
		{
			switch (addressType)
			{
				case AddressType.Ip:
					return _tcpTimeout;
				default:
					return _plcTimeout;
			}
		}

	}

}
