/*
 * Lists registry hives with None as 0, so an unset root reads as None. Each Settings label matches
 * its member name.
 */
using Quarerio.Common.Shared;

namespace RemoteAdmin.Protocol
{
	public enum RegistryRoot
	{
		[Settings("None")]
		None = 0,

		[Settings("HKEY_CLASSES_ROOT")]
		HKEY_CLASSES_ROOT = 1,

		[Settings("HKEY_CURRENT_USER")]
		HKEY_CURRENT_USER = 2,

		[Settings("HKEY_LOCAL_MACHINE")]
		HKEY_LOCAL_MACHINE = 3,

		[Settings("HKEY_USERS")]
		HKEY_USERS = 4,
	}
}
