/*
 * Kinds of registry data, with None as 0 for unset. These decide what object
 * RegistryParam.ParamValue holds.
 */
using Quarerio.Common.Shared;

namespace RemoteAdmin.Protocol
{
	public enum RegistryValueType
	{
		[Settings("None")]
		None = 0,

		[Settings("String")]
		String = 1,

		[Settings("UInt32")]
		UInt32 = 2,

		[Settings("UInt64")]
		UInt64 = 3,

		[Settings("Binary")]
		Binary = 4,

		[Settings("MultiString")]
		MultiString = 5
	}
}
