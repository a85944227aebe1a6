/*
 * Bit flags for event handling that combine, e.g. Create|AutoReset is 17.
 */
using System;

namespace RemoteAdmin.Protocol
{
	[Flags]
	public enum EventMode
	{
		Create = 1,

		Open = 2,

		SetOn = 4,

		SetOff = 8,

		AutoReset = 16
	}
}
