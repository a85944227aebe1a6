/*
 * Defines command objects that one thread can queue for a device and then block on until another
 * thread marks them done. Each subclass fixes its CommandDeviceType in its constructor and adds
 * fields for that command's inputs or results. The caller fills those fields and calls WaitFor;
 * the handler writes any results and then calls Complete.
 */
using System;
using Quarerio.Common.Shared;
using Quarerio.DM.Channel.Protocol;

namespace Quarerio.DM.ModbusUniversal
{
	public class CommandDevice
	{
		/// <summary>
		/// WaitFor waits at most this many milliseconds, which is 60 seconds.
		/// </summary>
		private const int _commandTimeout = 60000;

		public CommandDeviceType Command;
		/// <summary>
		/// Nothing in these classes reads this flag; it is only data for callers to set and check.
		/// </summary>
		public bool WaitComplete;

		/// <summary>
		/// The event starts unsignalled and is never reset, so after Complete every later WaitFor
		/// returns true at once.
		/// </summary>
		private readonly System.Threading.ManualResetEvent _event = new System.Threading.ManualResetEvent(false);

		public CommandDevice()
		{
		}

		public CommandDevice(CommandDeviceType command) : this()
		{
			Command = command;
		}

		/// <summary>
		/// Returns true if Complete was called before the timeout and false if the 60-second wait
		/// ran out. A false result does not cancel the command.
		/// </summary>
		public bool WaitFor()
		{
			return _event.WaitOne(_commandTimeout, false);
		}

		public void Complete()
		{
			_event.Set();
		}

	}

	// CommandAddModbusCommand
	public class CommandAddModbusCommand : CommandDevice
	{
		public CmndParams CmndParams;

		public CommandAddModbusCommand()
			: base(CommandDeviceType.AddModbusCommand)
		{
		}

	}

	// CommandPollState
	public class CommandPollState : CommandDevice
	{
		public StateModbus[] StateModbus;
		public DateTime? DateTime;

		public CommandPollState()
			: base(CommandDeviceType.PollState)
		{
		}

	}

	// CommandClearCommands
	public class CommandClearCommands : CommandDevice
	{
		public CommandClearCommands()
			: base(CommandDeviceType.ClearCommands)
		{
		}

	}

	// CommandDeleteCommand
	public class CommandDeleteCommand : CommandDevice
	{
		public ushort CmndID;
		public ResultDelete ResultDelete;

		public CommandDeleteCommand()
			: base(CommandDeviceType.DeleteCommand)
		{
		}

	}

	// CommandAddCheckValue
	public class CommandAddCheckValue : CommandDevice
	{
		public CheckValueParams2[] CheckParamsList;

		public CommandAddCheckValue()
			: base(CommandDeviceType.AddCheckValue)
		{
		}

	}

}
