/*
 * Event journal kinds are numbered implicitly from None at 0, so ProgramReset is 1 and
 * CorrectPassword is 15. Inserting a member shifts every later value.
 */
using Quarerio.Common.Shared;

namespace Quarerio.Energy.Common
{
    [ExcludeObfuscation]
    public enum EventJournalType
    {
        None = 0,
        ProgramReset,
        DeviceReset,
        SelfTestOK,
        SelfTestFail,
        DeviceOff,
        DeviceOn,
        CorrectTimeDevice,
        BeginPowerOffMain,
        EndPowerOffMain,
        SwitchMainToReserve,
        SwitchReserveToMain,
        Parameterize,
        CorrectTimeMeter,
        AccessDenied,
        CorrectPassword
    }
}
