/*
 * Pairs a device ID string with a synchronization operation and an ErrorCode.
 */
using Quarerio.Public;

namespace Quarerio.DM.RadioPort
{
    public struct DeviceParamsResult
    {
        public string DeviceID;
        public SychronizeDescriptionOperation2 Operation;
        public ErrorCode ErrorCode;
    }
}
