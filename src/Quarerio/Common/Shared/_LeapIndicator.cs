/*
 * Two-bit leap indicator values 0 through 3, as in the NTP header field.
 */
namespace Quarerio.Common.Shared
{
    public enum _LeapIndicator
    {
       NoWarning        = 0,
       LastMinute61     = 1,
       LastMinute59     = 2,
       Alarm            = 3
    }
}
