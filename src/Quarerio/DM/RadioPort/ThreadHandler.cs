/*
 * Declares a void callback that receives an ITK16_L_WatchDog instance.
 */
using Quarerio.Public.TK_16L;

namespace Quarerio.DM.RadioPort
{
    public delegate void ThreadHandler(ITK16_L_WatchDog watchdog);
}
