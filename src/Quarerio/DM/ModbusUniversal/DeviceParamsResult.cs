/*
 * Per-device init outcome: the device id, the operation performed, and its InitResultCode.
 */
using System;
using Quarerio.Public;

namespace Quarerio.DM.ModbusUniversal
{
    public struct DeviceParamsResult
    {
        public String DeviceID;
        public SychronizeDescriptionOperation2 Operation;
        public InitResultCode InitResult;
    }
}
