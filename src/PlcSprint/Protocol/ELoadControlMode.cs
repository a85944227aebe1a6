/*
 * Numbers three load-control modes implicitly: Off = 0, On = 1, AllowManualOn = 2.
 */
namespace PlcSprint.Protocol
{
    public enum ELoadControlMode
    {
        Off = 0,
        On,
        AllowManualOn
    }
}
