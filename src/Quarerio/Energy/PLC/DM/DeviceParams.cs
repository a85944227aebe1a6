/*
 * Holds a device identifier, empty by default, and raw initialization bytes.
 */
using System;
using Quarerio.Common.Shared;

namespace Quarerio.Energy.PLC.DM
{
	[ExcludeObfuscation]
	public class DeviceParams
	{
		public string DeviceID = String.Empty;
		public Byte[] InitData;
	}
}
