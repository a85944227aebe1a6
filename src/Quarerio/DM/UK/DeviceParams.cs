/*
 * Holds one device's ID, its TS, TIR, TU and TIT parameter arrays and an optional initial TU
 * state; Common reads it from settings, and XmlIgnore keeps State out of XML serialization.
 */
using System;
using System.Xml.Serialization;
using Quarerio.Common.Shared;

namespace Quarerio.DM.UK
{
    [Serializable]
    [ExcludeObfuscation]
    public class DeviceParams
    {
        [XmlIgnore]
        public DeviceState State
        {
            get { return _state; }
            set { _state = value; }
        }

        public ParamsTS[] ParamsTS;
        public ParamsTIR[] ParamsTIR;
        public ParamsTU[] ParamsTU;
        public ParamsTIT[] ParamsTIT;
        public ParamsControlTU? InitStateTU = null;

        private DeviceState _state;

        /// <summary>
        /// Empty only when DeviceID is null or empty and all four arrays are null; InitStateTU and
        /// State are not checked, and an empty array counts as set.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                if (String.IsNullOrEmpty(DeviceID) &&
                    ParamsTS == null &&
                    ParamsTIR == null &&
                    ParamsTU == null &&
                    ParamsTIT == null)
                {
                    return true;
                }
                return false;
            }
        }

        public String DeviceID = String.Empty;
    }
}
