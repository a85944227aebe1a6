/*
 * Data types for the radio port module: per-device configuration that is XML-serialized with
 * settings, and per-channel runtime state classes that pair their parameters with the last value
 * and the time it was taken.
 */
using System;
using System.Xml.Serialization;
using Quarerio.Public.Exceptions;
using Quarerio.Common.Shared;

namespace Quarerio.DM.RadioPort
{
    [Quarerio.Common.Shared.ExcludeObfuscation]
    [Serializable]
    public class DeviceParams
    {
        public string DeviceID = string.Empty;
        public string IpAddress = string.Empty;
        public ushort TcpPort;
        public ushort PeriodPollTS;
        public ushort PeriodPollTIR;
        public ParamsTS[] ParamsTS;
        public ParamsTIR[] ParamsTIR;
        public ParamsTU[] ParamsTU;
        public ParamsTIT[] ParamsTIT;
        public CommandSwitchTU[] RestoreTU;
        /// <summary>
        /// Runtime-only data, excluded from XML so saving settings does not write connection state;
        /// every DeviceParams starts with its own empty instance.
        /// </summary>
        [XmlIgnore]
        public ProcessData ProcessData = new ProcessData();
    }

    public class ProcessData
    {
        public RadioPort RadioPort;
    }

    public class StateTS
    {
        public ParamsTS Params = new ParamsTS();
        /// <summary>
        /// null means no value has been read yet; DateTime.MinValue means the state was never
        /// updated.
        /// </summary>
        public bool? Value = null;
        public DateTime DateTime = DateTime.MinValue;
    }

    public class StateTIT
    {
        public int PollPeriod;
        public int PollPhase;

        public ParamsTIT Params = new ParamsTIT();
        public DateTime LastTimePoll = DateTime.MinValue;
        public ushort? Value = null;
        public DateTime DateTime = DateTime.MinValue;
    }

    public class StateTIR
    {
        public int PollPeriod;
        public int PollPhase;
        public bool PowerReset;

        public ParamsTIR Params = new ParamsTIR();
        public DateTime LastTimePoll = DateTime.MinValue;
        /// <summary>
        /// Value and StartValue start at 0 rather than null, unlike the other state classes.
        /// </summary>
        public uint? Value = 0;
        public DateTime DateTime = DateTime.MinValue;
        public uint? StartValue = 0;
    }

    public class StateTU
    {
        public ParamsTU Params;
        public bool? Value;
        public DateTime DateTime = DateTime.MinValue;
    }
}
