/*
 * Numbers each reply as its Command value plus 32768, which sets the top bit of a 16-bit code. For
 * example, BrowseFiles is 1 and Browse is 32769, and GetDateTime is 24 and its answer is 32792.
 */
namespace RemoteAdmin.Protocol
{
	public enum CommandAnswer
	{
		Unknown = 32768,

		Browse = 32769,
		FileInfo = 32770,
		Upload = 32771,
		Download = 32772,
		Run = 32773,
		CompleteRun = 32774,
		DeleteFile = 32775,
		RunTests = 32776,
		Shutdown = 32777,
		SetDateTime = 32778,
		CreateDirectory = 32779,
		DeleteDirectory = 32780,
		UploadCompressFile = 32781,
		DownloadCompressFile = 32782,
		BrowseCompressFiles = 32783,

		ReadRegistryKey = 32784,

		WriteRegistryKey = 32785,

		CreateEvent = 32786,

		GetProtocolVersion = 32787,

		ReadXmlValue = 32788,

		WriteXmlValue = 32789,

		ReadRegistryKeys = 32790,

		WriteRegistryKeys = 32791,

		GetDateTime = 32792
	}
}
