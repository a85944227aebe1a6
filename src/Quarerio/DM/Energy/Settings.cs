/*
 * Builds one XPathXml over settings3082.xml in InitDir and one AppParams that reads through it,
 * both once per process. Load makes that same XPathXml reload the file, and AppParams reads from
 * it.
 */
namespace Quarerio.DM.Energy {
	using Quarerio.Common.Shared;
	using System.IO;

	public static class Settings {
		private static XPathXml _xpathXml;
		
		private static AppParams _appParams;

		static Settings() {
			_xpathXml = new XPathXml(Path.Combine(Common.InitDir, Common.SettingsFileName));
			_appParams = new AppParams(_xpathXml);
		}

		public static AppParams AppParams {
			get {
				lock(typeof(Settings)) {
					return _appParams;
				}
			}
		}

		public static void Load() {
			_xpathXml.LoadSettings();
		}

		public static string FileName {
			get {
				return _xpathXml.FileName;
			}
		}
	}
}
