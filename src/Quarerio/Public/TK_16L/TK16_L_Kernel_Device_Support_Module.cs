/*
 * Base device-support module whose virtual members hold default behavior: Init stores the kernel
 * interface, server callback and two directory paths; DoWork does nothing; Close releases the
 * kernel interface; ModuleType and FileDescription return 0 and an empty string.
 */
using System;
using System.IO.Ports;
using System.Net.Sockets;
using System.Net.NetworkInformation;

namespace Quarerio.Public.TK_16L
{
	public class TK16_L_Kernel_Device_Support_Module 
	{
		public ITK16_L_Kernel_Serial_Ports_Functions _kernelInterface;
		public String _initializationDataDirectory;
		public String _archiveDataDirectory;
		public ServerConnectDisconnect OnConnect;
		public ServerConnectDisconnect OnDisconnect;
		public ServerDataRequestReceived OnStartSendData;
		public ServerDataRequestReceived OnStopSendData;
		public ITK16_L_KDSM_Server_Protocol_Callback _serverCallback = null;

		public virtual void Init(ITK16_L_Kernel_Serial_Ports_Functions kernelInterface,
			out ITK16_L_KDSM_Server_Protocol_Support networkCommandsInterface,
			ITK16_L_KDSM_Server_Protocol_Callback serverCallback, String initializationDataDirectory,
			String archiveDataDirectory, ITK16_L_WatchDog watchdog)
		{
			_kernelInterface = kernelInterface;
			// An out parameter must be assigned, so this base version hands back null rather than
			// a command interface.
			networkCommandsInterface = null;
			_serverCallback = serverCallback;
			_initializationDataDirectory = initializationDataDirectory;
			_archiveDataDirectory = archiveDataDirectory;
		}
		public virtual void DoWork(ITK16_L_WatchDog watchdog)
		{
		}
		public virtual void Close()
		{
			// Any later use of _kernelInterface after Close sees null.
			_kernelInterface = null;
		}
		public virtual ushort ModuleType()
		{
			return 0;
		}
		public virtual String FileDescription()
		{
			return String.Empty;
		}
	}
}
