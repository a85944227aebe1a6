/*
 * Verbatim device path ending in a backslash, so file names append directly.
 */
namespace RemoteAdmin.Public
{
	public static class Common
	{
		public const string RemotePathToConfig = @"\NANDFlash2\RemoteAdmin\";
	}
}
