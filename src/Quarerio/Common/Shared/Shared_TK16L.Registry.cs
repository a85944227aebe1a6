/*
 * Stores device settings, platform info and per-meter energy readings in the local machine
 * registry. Most methods open a fixed key under SOFTWARE\NPF QUARERIO\TK16L through
 * GetRegistryKey, read or write named values, and close the key. The PLATFORM key is only opened,
 * never created. Every public method catches its exceptions, so getters return their preset
 * defaults on failure and setters fail silently. Meter readings go under
 * ENERGY\DATA\<meterid>\<group>, with numbers stored as strings using '.' and times as "dd-MM-yyyy
 * HH:mm:ss", the same format their getters parse back.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Globalization;
using System.Windows.Forms;


namespace Quarerio.Common.Shared
{
    public static class Shared_TK16L_Registry
    {
        #region "Set/Get Methods"
        /// <summary>
        /// Shared by all meter-data methods, which set its decimal separator to '.' before use so
        /// numbers stored as strings round-trip the same way. For example, 1234.5 is written and
        /// parsed as "1234.5", whatever the user's regional overrides.
        /// </summary>
        static IFormatProvider culture = new CultureInfo("en-US", true);
        const string _keyTK16L = "SOFTWARE\\NPF QUARERIO\\TK16L";
        const string _keyTK16L_Energy = "SOFTWARE\\NPF QUARERIO\\TK16L\\ENERGY";
        const string _keyTK16L_EnergyTI = "SOFTWARE\\NPF QUARERIO\\TK16L\\ENERGY\\TI";
        const string _keyTK16L_EnergyData = "SOFTWARE\\NPF QUARERIO\\TK16L\\ENERGY\\DATA";

        /// <summary>
        /// CreateSubKey opens the key if it exists and creates it otherwise, so even getters leave
        /// the path behind. A getter called with a new meter id therefore adds that id to the list
        /// GetMetersList returns.
        /// </summary>
        private static RegistryKey GetRegistryKey(string path) {
            return Registry.LocalMachine.CreateSubKey(path);
        }

        /// <summary>
        /// Example: GetKeyPath(_keyTK16L_EnergyData, "M1", "QUAL") gives "SOFTWARE\NPF
        /// QUARERIO\TK16L\ENERGY\DATA\M1\QUAL".
        /// </summary>
        private static string GetKeyPath(string path, string path2) {
            return path + @"\" + path2;
        }
        private static string GetKeyPath(string path, string path2, string path3) {
            return path + @"\" + path2 + @"\" + path3;
        }

        public static void SetTK16LStartUpParams(string StartUpFolder, string InitFolder, string ArchiveFolder)
        {
            try
            {
                // A null path makes SetValue throw, which ends the write there; values set before
                // it stay written.
                RegistryKey key = GetRegistryKey(_keyTK16L);
                key.SetValue("StartUpFolder", StartUpFolder, RegistryValueKind.String);
                key.SetValue("InitFolder", InitFolder, RegistryValueKind.String);
                key.SetValue("ArchiveFolder", ArchiveFolder, RegistryValueKind.String);
                key.Close();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Each out value stays empty when the key, the value or the read fails.
        /// </summary>
        public static void GetTK16LStartUpParams(out string StartUpFolder, out string InitFolder, out string ArchiveFolder)
        {
            StartUpFolder = string.Empty;
            InitFolder = string.Empty;
            ArchiveFolder = string.Empty;
            try
            {
                RegistryKey key = GetRegistryKey(_keyTK16L);
                StartUpFolder = (string)key.GetValue("StartUpFolder", "");
                InitFolder = (string)key.GetValue("InitFolder", "");
                ArchiveFolder = (string)key.GetValue("ArchiveFolder", "");
                key.Close();
            }
            catch (Exception) { }
        }

        public static void SetTK16LTimeSourceInfo(TimeSyncType SyncTimeType, TimeSyncLinkState syncState)
        {
            try
            {
                RegistryKey key = GetRegistryKey(_keyTK16L);
                key.SetValue("SyncTimeType", (int)SyncTimeType, RegistryValueKind.DWord);
                key.SetValue("SyncTimeState", (int)syncState, RegistryValueKind.DWord);
                key.Close();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Both values are stored as DWORDs holding the enum's integer value, and missing values
        /// read as 0.
        /// </summary>
        public static void GetTK16LTimeSourceInfo(out TimeSyncType SyncTimeType, out TimeSyncLinkState syncState)
        {
            syncState = TimeSyncLinkState.None;
            SyncTimeType = TimeSyncType.None;
            try
            {
                RegistryKey key = GetRegistryKey(_keyTK16L);
                SyncTimeType = (TimeSyncType)key.GetValue("SyncTimeType", 0);
                syncState = (TimeSyncLinkState)key.GetValue("SyncTimeState", 0);
                key.Close();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Writes one snapshot: DT and the four readings overwrite the previous values in this
        /// meter's CURR_DRM key, as strings. A null or empty meter id writes nothing.
        /// </summary>
        public static void SetMeterCurrentDrumsData(string meterid, DateTime dt, double AI, double AO, double RI, double RO) {
            if (meterid == null || meterid == string.Empty) {
                return;
            }
            try {
                ((CultureInfo)culture).NumberFormat.NumberDecimalSeparator = ".";
                RegistryKey key = GetRegistryKey(GetKeyPath(_keyTK16L_EnergyData, meterid, "CURR_DRM"));
                key.SetValue("DT", dt.ToString("dd-MM-yyyy HH:mm:ss"), RegistryValueKind.String);
                key.SetValue("AI", AI.ToString(culture), RegistryValueKind.String);
                key.SetValue("AO", AO.ToString(culture), RegistryValueKind.String);
                key.SetValue("RI", RI.ToString(culture), RegistryValueKind.String);
                key.SetValue("RO", RO.ToString(culture), RegistryValueKind.String);
                key.Close();
            }
            catch { }
        }

        /// <summary>
        /// Every out value starts null, so a null or empty id or any failure leaves the values not
        /// yet read as null.
        /// </summary>
        public static void GetMeterCurrentDrumsData(string meterid, out DateTime? dt, out double? AI, out double? AO, out double? RI, out double? RO) {
            dt = null;
            AI = null;
            AO = null;
            RI = null;
            RO = null;
            if (meterid == null || meterid == string.Empty) {
                return;
            }
            try {
                ((CultureInfo)culture).NumberFormat.NumberDecimalSeparator = ".";
                RegistryKey key = GetRegistryKey(GetKeyPath(_keyTK16L_EnergyData, meterid, "CURR_DRM"));
                // A missing value comes back null and makes the parse throw, which stops the reads
                // there. Values already parsed keep their result and the rest stay null; e.g. with
                // DT present but AI missing, dt is set and all four readings are null.
                dt = DateTime.ParseExact((string)key.GetValue("DT"), "dd-MM-yyyy HH:mm:ss", culture);
                AI = Double.Parse((string)key.GetValue("AI"), culture);
                AO = Double.Parse((string)key.GetValue("AO"), culture);
                RI = Double.Parse((string)key.GetValue("RI"), culture);
                RO = Double.Parse((string)key.GetValue("RO"), culture);
                key.Close();
            }
            catch { }
        }

        /// <summary>
        /// Same layout as the current drums data, but kept in the MONTH_DRM key, so the two
        /// snapshots are stored apart.
        /// </summary>
        public static void SetMeterMonthDrumsData(string meterid, DateTime dt, double AI, double AO, double RI, double RO) {
            if (meterid == null || meterid == string.Empty) {
                return;
            }
            try {
                ((CultureInfo)culture).NumberFormat.NumberDecimalSeparator = ".";
                RegistryKey key = GetRegistryKey(GetKeyPath(_keyTK16L_EnergyData, meterid, "MONTH_DRM"));
                key.SetValue("DT", dt.ToString("dd-MM-yyyy HH:mm:ss"), RegistryValueKind.String);
                key.SetValue("AI", AI.ToString(culture), RegistryValueKind.String);
                key.SetValue("AO", AO.ToString(culture), RegistryValueKind.String);
                key.SetValue("RI", RI.ToString(culture), RegistryValueKind.String);
                key.SetValue("RO", RO.ToString(culture), RegistryValueKind.String);
                key.Close();
            }
            catch { }
        }

        public static void GetMeterMonthDrumsData(string meterid, out DateTime? dt, out double? AI, out double? AO, out double? RI, out double? RO) {
            dt =  null;
            AI =  null;
            AO =  null;
            RI =  null;
            RO =  null;
            if (meterid == null || meterid == string.Empty) {
                return;
            }
            try {
                ((CultureInfo)culture).NumberFormat.NumberDecimalSeparator = ".";
                RegistryKey key = GetRegistryKey(GetKeyPath(_keyTK16L_EnergyData, meterid, "MONTH_DRM"));
                dt = DateTime.ParseExact((string)key.GetValue("DT"), "dd-MM-yyyy HH:mm:ss", culture);
                AI = Double.Parse((string)key.GetValue("AI"), culture);
                AO = Double.Parse((string)key.GetValue("AO"), culture);
                RI = Double.Parse((string)key.GetValue("RI"), culture);
                RO = Double.Parse((string)key.GetValue("RO"), culture);
                key.Close();
            }
            catch { }
        }

        /// <summary>
        /// All quality parameters of a meter share one DT value, so DT records the time of the
        /// latest write of any parameter, not just of param_name.
        /// </summary>
        public static void SetMeterQualityParameter(string meterid, DateTime dt, string param_name, float param_value) {
            if (string.IsNullOrEmpty(meterid) || string.IsNullOrEmpty(param_name)) {
                return;
            }
            try {
                ((CultureInfo)culture).NumberFormat.NumberDecimalSeparator = ".";
                RegistryKey key = GetRegistryKey(GetKeyPath(_keyTK16L_EnergyData, meterid, "QUAL"));
                key.SetValue("DT", dt.ToString("dd-MM-yyyy HH:mm:ss"), RegistryValueKind.String);
                key.SetValue(param_name, param_value.ToString(culture), RegistryValueKind.String);
                key.Close();
            }
            catch { }
        }
        /// <summary>
        /// Lists the parameter names stored in the meter's QUAL key, minus the shared DT entry. The
        /// list is null for an empty id or a failure, and empty for a meter with no parameters.
        /// </summary>
        public static void GetMeterQualityParametersList(string meterid, out List<string> QualityParamsList) {
            QualityParamsList = null;
            if (string.IsNullOrEmpty(meterid)) {
                return;
            }
            try {
                RegistryKey key = GetRegistryKey(GetKeyPath(_keyTK16L_EnergyData, meterid, "QUAL"));
                QualityParamsList = new List<string>();
                QualityParamsList.AddRange(key.GetValueNames());
                QualityParamsList.Remove("DT");
                key.Close();
            }
            catch { }
        }

        /// <summary>
        /// Meter ids are the subkey names of ENERGY\DATA; the array is null if the key can't be
        /// read.
        /// </summary>
        public static void GetMetersList(out string[] MeterList)
        {
            MeterList = null;
            try {
                RegistryKey key = GetRegistryKey(_keyTK16L_EnergyData);
                MeterList = key.GetSubKeyNames();
                key.Close();
            } catch {}
        }

        public static void GetMeterQualityParameter(string meterid, string param_name, out DateTime? dt, out float? param_value) {
            dt = null;
            param_value = null;
            if (string.IsNullOrEmpty(meterid) || string.IsNullOrEmpty(param_name)) {
                return;
            }
            try {
                ((CultureInfo)culture).NumberFormat.NumberDecimalSeparator = ".";
                RegistryKey key = GetRegistryKey(GetKeyPath(_keyTK16L_EnergyData, meterid, "QUAL"));
                // The returned DT is the one shared by all of the meter's parameters. If the named
                // parameter is missing, dt is still set and param_value stays null.
                dt = DateTime.ParseExact((string)key.GetValue("DT"), "dd-MM-yyyy HH:mm:ss", culture);
                param_value = float.Parse((string)key.GetValue(param_name), culture);
                key.Close();
            } catch { }
        }

        public static int GetTK16LBSPVersion()
        {
            int Version = 0;
            try
            {
                // OpenSubKey, unlike GetRegistryKey, does not create the PLATFORM key; if the key
                // is absent the method returns 0, as it does when the value is not stored as an
                // integer.
                RegistryKey key = Registry.LocalMachine.OpenSubKey("PLATFORM");
                if (key != null)
                {
                    Version = (int)key.GetValue("BSP_version", 0);
                    key.Close();
                }
            }
            catch { }
            return Version;
        }

        public static string GetBoardID()
        {
            // Null means the PLATFORM key is missing or the read failed; an empty string means the
            // key exists but has no Board_ID value.
            string BSP_Board_ID = null;
            try
            {
                RegistryKey key = Registry.LocalMachine.OpenSubKey("PLATFORM");
                if (key != null)
                {
                    BSP_Board_ID = (string)key.GetValue("Board_ID", string.Empty);
                    key.Close();
                }
            }
            catch { }
            return BSP_Board_ID;
        }

        public static string GetBoardName()
        {
            string BSP_Board_Name = null;
            try
            {
                RegistryKey key = Registry.LocalMachine.OpenSubKey("PLATFORM");
                if (key != null)
                {
                    BSP_Board_Name = (string)key.GetValue("BoardName", string.Empty);
                    key.Close();
                }
            }
            catch { }
            return BSP_Board_Name;
        }

        /// <summary>
        /// Same pattern as the BSP version: the rev value comes from PLATFORM, and 0 is returned
        /// when the key or value is missing or the read fails.
        /// </summary>
        public static int GetTK16LBSPrev() {
            int Rev = 0;
            try {
                RegistryKey key = Registry.LocalMachine.OpenSubKey("PLATFORM");
                if (key != null) {
                    Rev = (int)key.GetValue("rev", 0);
                    key.Close();
                }
            } catch { }
            return Rev;
        }

        public static void SetPlatformType(int ptype) {
            try {
                RegistryKey key = GetRegistryKey(_keyTK16L);
                key.SetValue("PLATFORM_TYPE", ptype);
                key.Close();
            } catch {}
        }

        public static int GetPlatformType() {
            int ptype = 0;
            try {
                RegistryKey key = GetRegistryKey(_keyTK16L);
                ptype = (int)key.GetValue("PLATFORM_TYPE", 0);
                key.Close();
            } catch { }
            return ptype;
        }

        public static int GetTK16LMetrologyDllStatus() {
            // -1 stands for a status that was never stored or could not be read.
            int MetrologyDllstatus = -1;
            try {
                RegistryKey key = GetRegistryKey(_keyTK16L);
                MetrologyDllstatus = (int)key.GetValue("METROLOGY_DLL_STATUS", -1);
                key.Close();
            }
            catch { }
            return MetrologyDllstatus;
        }

        public static void SetRebootReason(bool watchdog) {
            try {
                RegistryKey key = GetRegistryKey(_keyTK16L);
                key.SetValue("REBOOT_REASON_WD", watchdog ? 1 : 0);
                key.Close();
            }
            catch { }
        }

        /// <summary>
        /// The return value says whether a reason was stored at all: it is false if the value is
        /// missing or the read fails, and watchdog stays false. Otherwise watchdog is true only
        /// when the stored number equals 1, the value SetRebootReason writes for a watchdog reboot.
        /// </summary>
        public static bool GetRebootReason(out bool watchdog) {
            watchdog = false;
            try {
                RegistryKey key = GetRegistryKey(_keyTK16L);
                Object value = key.GetValue("REBOOT_REASON_WD");
                key.Close();
                if (value == null) {
                    return false;
                }
                watchdog = value.Equals(1);
            } catch {
                return false;
            }
            return true;
        }

        public static void SetTK16LMetrologyDllStatus(int sts)
        {
            try
            {
                RegistryKey key = GetRegistryKey(_keyTK16L);
                key.SetValue("METROLOGY_DLL_STATUS", sts);
                key.Close();
            }
            catch { }
        }

        public static void SetTK16LMetrologyDllVersion(string version) {
            try {
                RegistryKey key = GetRegistryKey(_keyTK16L);
                key.SetValue("METROLOGY_DLL_VERSION", version);
                key.Close();
            } catch { }
        }

        /// <summary>
        /// Keeps the expected and the computed MD5 strings side by side as two values; no
        /// comparison is done here.
        /// </summary>
        public static void SetTK16LMetrologyDllMd5(string validMd5, string calcMd5) {
            try {
                RegistryKey key = GetRegistryKey(_keyTK16L);
                key.SetValue("METROLOGY_DLL_VALID_MD5", validMd5);
                key.SetValue("METROLOGY_DLL_CALC_MD5", calcMd5);
                key.Close();
            }
            catch { }
        }

        /// <summary>
        /// Stored as text in dd-MM-yyyy HH:mm:ss, the format GetTK16LDateTimeParams parses back.
        /// </summary>
        public static void SetTK16LDateTimeParams(DateTime LastDateTimeCorrect)
        {
            try
            {
                RegistryKey key = GetRegistryKey(_keyTK16L);
                key.SetValue("LastDateTimeCorrect", LastDateTimeCorrect.ToString("dd-MM-yyyy HH:mm:ss"), RegistryValueKind.String);
                key.Close();
            }
            catch (Exception) { }
        }

        public static void GetTK16LDateTimeParams(out DateTime? LastDateTimeCorrect)
        {
            LastDateTimeCorrect = null;
            try
            {
                RegistryKey key = GetRegistryKey(_keyTK16L);
                string strLastDTCorrect = (string)key.GetValue("LastDateTimeCorrect", "");
                key.Close();
                // A missing value yields the empty default, which makes ParseExact throw, so the
                // result stays null.
                LastDateTimeCorrect = DateTime.ParseExact(strLastDTCorrect, "dd-MM-yyyy HH:mm:ss", culture, DateTimeStyles.NoCurrentDateDefault);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Link state of each energy TI, kept as a DWORD in the ENERGY\TI key. etils_Unknown at
        /// 0xFF fits in one byte, matching the byte cast used when the state is read back.
        /// </summary>
        public enum enum_EnergyTI_LinkState
        {
            etils_OK = 0,
            etils_Failed,
            etils_Errors,
            etils_offline,
            etils_OkMeterBadTime,
            etils_Unknown = 0xFF
        }

        /// <summary>
        /// Replaces the TI set: every existing value in the TI key is deleted first, then each name
        /// is added with 255, the etils_Unknown value, until SetTK16LEnergyMeterLinkState records a
        /// real state. Duplicate names end up as one value.
        /// </summary>
        public static void SetTK16LEnergyTIList(string[] tiList)
        {
            try
            {
                RegistryKey key = GetRegistryKey(_keyTK16L_EnergyTI);
                string[] valueNames = key.GetValueNames();
                foreach (string valueName in valueNames)
                {
                    key.DeleteValue(valueName, false);
                }
                foreach (string tiName in tiList)
                {
                    key.SetValue(tiName, (byte)255, RegistryValueKind.DWord);
                }
                key.Close();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// The names are the value names of the TI key: the list written by SetTK16LEnergyTIList
        /// plus any name given a state since.
        /// </summary>
        public static void GetTK16LEnergyTIList(out string[] tiList)
        {
            tiList = null;
            try
            {
                RegistryKey key = GetRegistryKey(_keyTK16L_EnergyTI);
                tiList = key.GetValueNames();
                key.Close();
            }
            catch (Exception) { }
        }

        public static void SetTK16LEnergyMeterLinkState(string tiName, enum_EnergyTI_LinkState linkState)
        {
            try
            {
                RegistryKey key = GetRegistryKey(_keyTK16L_EnergyTI);
                // Writing a name that is not in the list adds it to the TI key as a new value.
                key.SetValue(tiName, (int)linkState, RegistryValueKind.DWord);
                key.Close();
            }
            catch (Exception) { }
        }

        public static void GetTK16LEnergyMeterLinkState(string tiName, out enum_EnergyTI_LinkState linkState)
        {
            int defaultValue = 0xFF;
            linkState = enum_EnergyTI_LinkState.etils_Unknown;
            try
            {
                RegistryKey key = GetRegistryKey(_keyTK16L_EnergyTI);
                // A missing name reads as 0xFF, which is etils_Unknown. Only the low byte of the
                // stored number is kept, e.g. 0x102 becomes 2, etils_Errors.
                int val_raw = (int)key.GetValue(tiName, defaultValue);
                linkState = (enum_EnergyTI_LinkState)(byte)val_raw;
                key.Close();
            }
            catch (Exception) { }
        }

        public static void SetTK16LEnergySupportedMeter(string meterName, int meterType)
        {
            try
            {
                // Meter types go into the MetersTypes subkey under ENERGY, one value per meter
                // name.
                RegistryKey key = GetRegistryKey(_keyTK16L_Energy);
                key.CreateSubKey("MetersTypes").SetValue(meterName, meterType.ToString(), RegistryValueKind.DWord);
                key.Close();
            }
            catch (Exception) { }
        }

        public static void SetTK16LVersion(string version)
        {
            try
            {
                RegistryKey key = GetRegistryKey(_keyTK16L);
                key.SetValue("Version", version, RegistryValueKind.String);
                key.Close();
            }
            catch (Exception) { }
        }

        public static void GetTK16LVersion(out string version)
        {
            version = string.Empty;
            try
            {
                RegistryKey key = GetRegistryKey(_keyTK16L);
                version = (string)key.GetValue("Version", "");
                key.Close();
            }
            catch (Exception) { }
        }

        public static void SetSettingsFolder(string settingsFolder)
        {
            try
            {
                RegistryKey key = GetRegistryKey(_keyTK16L);
                key.SetValue("SettingsFolder", settingsFolder, RegistryValueKind.String);
                key.Close();
            }
            catch (Exception) { }
        }

        public static void GetSettingsFolder(out string settingsFolder)
        {
            settingsFolder = string.Empty;
            try
            {
                RegistryKey key = GetRegistryKey(_keyTK16L);
                settingsFolder = (string)key.GetValue("SettingsFolder", "");
                key.Close();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Kept as a separate value from SettingsFolder in the same key, so the two folders are set
        /// and read independently.
        /// </summary>
        public static void SetRchSettingsFolder(string settingsFolder)
        {
            try
            {
                RegistryKey key = GetRegistryKey(_keyTK16L);
                key.SetValue("RchSettingsFolder", settingsFolder, RegistryValueKind.String);
                key.Close();
            }
            catch (Exception) { }
        }

        public static void GetRchSettingsFolder(out string settingsFolder)
        {
            settingsFolder = string.Empty;
            try
            {
                RegistryKey key = GetRegistryKey(_keyTK16L);
                settingsFolder = (string)key.GetValue("RchSettingsFolder", "");
                key.Close();
            }
            catch (Exception) { }
        }

        public static void SetRchVersion(string ver)
        {
            try
            {
                RegistryKey key = GetRegistryKey(_keyTK16L);
                key.SetValue("RchVersion", ver, RegistryValueKind.String);
                key.Close();
            }
            catch { }
        }

        /// <summary>
        /// ver is null only when the read throws; a missing value gives an empty string.
        /// </summary>
        public static void GetRchVersion(out string ver)
        {
            ver = null;
            try
            {
                RegistryKey key = GetRegistryKey(_keyTK16L);
                ver = (string)key.GetValue("RchVersion", "");
                key.Close();
            }
            catch { }
        }

        public static bool GetUsePorts(bool defaultValue)
        {
            try
            {
                RegistryKey key = GetRegistryKey(_keyTK16L);
                object o_val = key.GetValue("UsePorts", defaultValue);
                // Convert.ToBoolean treats a DWORD as true when it is nonzero, and accepts a
                // string only as "True" or "False". Any other string, such as "1", throws, and the
                // caller's default is returned.
                bool val = Convert.ToBoolean(o_val);
                key.Close();
                return val;
            }
            catch
            {
                return defaultValue;
            }
        }

        #endregion
    }
}
