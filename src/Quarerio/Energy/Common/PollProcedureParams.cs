/*
 * Gathers the settings for one poll of a meter: how many re-ask tries to allow, which data sets to
 * read and to what depth, which serial, profile-period, DST and clock checks to run, and a
 * callback for text messages.
 */
namespace Quarerio.Energy.Common
{
    public delegate void ShowMessageDelegate(string msg);

    /// <summary>
    /// A struct, so assigning or passing it copies every field; changes to a copy leave the
    /// original unchanged.
    /// </summary>
    public struct PollProcedureParams {
        public uint NumReAskTries;
        public bool CloseMeterSessionAfterCommunication;

        public bool ReadCurrentDrums;
        public bool SaveCurrentDrums;

        public bool ReadDrums;
        public DataDepthParams DrumsParams;

        public bool ReadProfiles;
        public DataDepthParams ProfilesParams;

        public bool ReadLogBook;
        public DataDepthParams LogBookParams;

        public bool ReturnMeterWorkLogBook;
        public bool CheckMeterSerial;
        public string MeterSerial;
        public bool CheckProfilePeriod;
        public bool CheckMeterDstParams;
        public bool DoReadClockDifference;
        public bool DoMeterDifferenceAnalyse;
        public bool DoMeterClockCorrection;
        public uint MaxClockDifference_sec;
        public uint MaxAllowableClockDifference_sec;
        /// <summary>
        /// Null in a default-initialized struct, so callers must check it before invoking.
        /// </summary>
        public ShowMessageDelegate ShowMessageCallBack;
        public bool LowChannel;
  }
}
