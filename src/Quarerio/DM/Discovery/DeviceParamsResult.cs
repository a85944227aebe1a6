/*
 * Per-device outcome: the device id, the operation performed, and its ErrorCode.
 */
using System;
using Quarerio.Public;

namespace Quarerio.DM.Discovery
{
    public struct DeviceParamsResult
    {
        public String DeviceID;
        public SychronizeDescriptionOperation2 Operation;
        public ErrorCode ErrorCode;
    }
}
