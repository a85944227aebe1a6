/*
 * Plain serializable value structs that carry per-channel settings, each keyed by a byte Number.
 * They hold no logic, so any range or consistency checks happen wherever they are filled or read.
 */
using System;
using System.Drawing.Design;

using Quarerio.Common.Shared;

namespace Quarerio.DM.UK
{
    [Serializable]
    [ExcludeObfuscation]
    public struct ParamsTS
    {
        /// <summary>
        /// A byte, so the number can only run from 0 to 255.
        /// </summary>
        public byte Number;
    }


    [Serializable]
    [ExcludeObfuscation]
    public struct ParamsTU
    {
        public byte Number;
    }


    [Serializable]
    [ExcludeObfuscation]
    public struct ParamsTIR
    {
        public byte Number;

        public ushort MeasureTime;

        public bool UseAbsoluteTime;

        public ushort ShiftTime;
    }


    [Serializable]
    [ExcludeObfuscation]
    public struct ParamsTIT
    {
        public byte Number;

        public ushort PollPeriod;

        public ushort MaxADC;

        public ushort MinADC;

        public bool UseAbsoluteTime;

        public ushort ShiftTime;
    }


    [Serializable]
    [ExcludeObfuscation]
    public struct ParamsControlTU
    {
        public byte Number;

        /// <summary>
        /// Holds a combination of FlagControlTU bits packed in one byte.
        /// </summary>
        public FlagControlTU FlagControlTU;

        public ushort HoldTimeOn;

        public ushort HoldTimeOff;
    }
}
