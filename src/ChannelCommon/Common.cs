/*
 * Shared timing constants, plus helpers that compare two addresses and wait for a named
 * synchronisation event.
 */
using System.Threading;
using Quarerio.Common.Shared;
using Quarerio.Public;

namespace ChannelCommon
{
  public static class Common
  {
    public const int ReceiveDataTimeout = 10;
    public const int PauseProcess = 50;
    public const int TransmitDelay = 200;

    public static bool IsEqualAddress(string address1, string address2)
    {
      if (DataUtils.Length(address1) != DataUtils.Length(address2))
        return false;
      // Both lengths are zero here, so two empty addresses are treated as equal.
      if (DataUtils.Length(address1) == 0)
        return true;
      return DataUtils.EqualString(address1, address2, true);
    }

    public static bool WaitEvent(string[] eventNames, uint timeout, out string eventName)
    {
      eventName = string.Empty;
      var synchronizeEvent = new SynchronizeEvent();
      var stopwatch = Stopwatch.StartNew();
      // Polls every 100 ms until one of the named events can be opened, then waits on that first
      // one for the full timeout again; false is returned if none opens before the timeout runs
      // out.
      do
      {
        Thread.Sleep(100);
        for (int i = 0; i < DataUtils.Length(eventNames); i++)
        {
          if (synchronizeEvent.OpenEvent(eventNames[i]))
          {
            eventName = eventNames[i];
            return synchronizeEvent.WaitOne((int) timeout);
          }
        }
      } while (stopwatch.ElapsedMilliseconds < timeout);
      return false;
    }
  }
}
