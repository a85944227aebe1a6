/*
 * Holds the state of one command sent to an address and port: its bytes, packet number, transmit
 * count and timers, plus flags marking acknowledgement entries and empty state entries.
 */
using Quarerio.Public;

namespace ChannelCommon
{
  public class CommandParams
  {
    /// <summary>
    /// 86,400,000 ms; a command counts as alive for this long after it is constructed.
    /// </summary>
    private const int _aliveTimeout = 24 * 60 * 60 * 1000; // - Сутки
    // Данные структуры представляют состояние для конкретной команды
    public StateCommand State;
    public byte[] Command;
    public byte NumberPacket;
    public Stopwatch AnswerTimer;
    public byte CountTransmit;
    private readonly Stopwatch _aliveTimer;

    public CommandParams(string address, ushort tcpPort, StateCommand state, bool quittance, bool empty)
    {
      Address = address;
      TcpPort = tcpPort;
      State = state;
      IsQuittance = quittance;
      IsEmpty = empty;
      _aliveTimer = Stopwatch.StartNew();
    }

    public string Address { get; private set; }
    public ushort TcpPort { get; private set; }

    public bool IsAlive
    {
      get { return _aliveTimer.ElapsedMilliseconds < _aliveTimeout; }
    }
    // Данная команда пуста - сборник ее состояния, предназначен для работы с TCP
    public bool IsEmpty { get; private set; }
    // Данная структура предназначена для квитанции - она обрабатывается отдельно
    public bool IsQuittance { get; private set; }

    /// <summary>
    /// The copy shares the same Command array, starts its own alive timer, and gets a new unstarted
    /// AnswerTimer only if the source had one, so elapsed times are not carried over.
    /// </summary>
    public CommandParams Clone()
    {
      var commandParams = new CommandParams(
        Address, TcpPort, State, IsQuittance, IsEmpty
        ) {Command = Command, NumberPacket = NumberPacket, CountTransmit = CountTransmit};

      if (AnswerTimer != null)
        commandParams.AnswerTimer = new Stopwatch();

      return commandParams;
    }
  }
}
