/*
 * A three-value link status whose Settings attributes carry Russian display labels. None is pinned
 * to 0, so it is the default.
 */
using Quarerio.Common.Shared;

namespace Quarerio.DM.UK
{
    public enum StateDeviceUK
    {
        [Settings("Неопределенное")]
        None = 0,
        [Settings("Связь есть")]
        OK,
        [Settings("Связи нет")]
        Fail
    }
}
