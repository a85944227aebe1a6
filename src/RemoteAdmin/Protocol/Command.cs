/*
 * Numbers each remote-admin request from 0 to 24 with no gaps. Unknown is 0, so an unset value
 * reads as Unknown, and each request pairs with the CommandAnswer value 32768 higher.
 */
namespace RemoteAdmin.Protocol
{
	public enum Command
	{
		Unknown = 0,

		BrowseFiles = 1,
		FileInfo = 2,
		UploadFile = 3,
		DownloadFile = 4,
		RunFile = 5,
		CompleteRun = 6,
		DeleteFile = 7,
		RunTests = 8,
		Shutdown = 9,
		SetDateTime = 10,
		CreateDirectory = 11,
		DeleteDirectory = 12,
		UploadCompressFile = 13,
		DownloadCompressFile = 14,
		BrowseCompressFiles = 15,

		ReadRegistryKey = 16,

		WriteRegistryKey = 17,

		CreateEvent = 18,

		GetProtocolVersion = 19,

		ReadXmlValue = 20,

		WriteXmlValue = 21,

		ReadRegistryKeys = 22,

		WriteRegistryKeys = 23,

		GetDateTime = 24
	}
}
