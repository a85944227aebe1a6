using Quarerio.Public;

namespace ChannelCommon
{
  /// <summary>
  /// Класс предназначен для асинхронного опроса адреса.
  /// Каждые AdvancedParams.MinimumPeriodTransmit опрашивается удаленная сторона.
  /// AdvancedParams.MinimumPeriodTransmit = 0 - опрос адресов выключен
  /// </summary>
  public class AddressStateParams
  {
    public ProtocolChannel.AddressState AddressState;
    public int PeriodTransmit;
    /// <summary>
    /// Each instance gets its own timer, created together with the object.
    /// </summary>
    public Stopwatch TransmitTimer = new Stopwatch();
  }
}
