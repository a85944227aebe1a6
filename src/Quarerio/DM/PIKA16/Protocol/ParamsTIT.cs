/*
 * Settings for one TIT channel: poll period and timing shift, gain and calibration coefficients,
 * and four ADC limits named MaxMax, Max, Min and MinMin.
 */
using System;
using Quarerio.Common.Shared;

namespace Quarerio.DM.PIKA16.Protocol
{
    [Serializable]
    [ExcludeObfuscation]
    public struct ParamsTIT
    {
        public Byte Number;
        public UInt16 PollPeriod;
        public Boolean UseAbsoluteTime;
        public UInt16 ShiftTime;
        public Byte KoeffGain;
        public UInt16 KoeffCalibr;
        public UInt16 MaxMaxADC;
        public UInt16 MaxADC;
        public UInt16 MinADC;
        public UInt16 MinMinADC;
    }
}
