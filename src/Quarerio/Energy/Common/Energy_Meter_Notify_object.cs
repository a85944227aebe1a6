/*
 * A callback contract that reports an integer progress value during a meter operation. Because
 * cancelOperation is an out parameter, every implementation has to assign it on each call.
 */
using Quarerio.Common.Shared;

namespace Quarerio.Energy.Common
{
    #region NotifyOperationEnergy

    [ExcludeObfuscation]
    public interface Energy_Meter_Notify_object
    {
        void Refresh_Link_State(int progress, out bool cancelOperation);
    }
    #endregion

}
