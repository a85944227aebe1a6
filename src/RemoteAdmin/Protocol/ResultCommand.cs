/*
 * Result codes for commands; OK is 0, so a default-initialized result reads as success.
 */
namespace RemoteAdmin.Protocol
{
	public enum ResultCommand
	{
		OK = 0,
		Fail = 1,
		DirectoryNotExist = 2,
		FileNotExist = 3,
		FileNotRun = 4,
		IncorrectArgument = 5,
		ErrorSetDateTime = 6,
		RegistryValueNotExist = 7,
		EventNotExist = 8,
		UnknownCommand = 9
	}
}
