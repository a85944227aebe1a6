/*
 * Holds mutable state for one PLC channel. Each PhaseParams belongs to one phase and keeps a list
 * of addresses and an answer timer, and each address carries its own timers.
 */
using System.Collections.Generic;
using Quarerio.Public;

namespace PlcSprint
{
    public class PhaseParams
    {
        public List<AddressParams> AddressList = new List<AddressParams>();
        public Stopwatch WaitAnswer = new Stopwatch();
        public uint WaitSerialNumber;

        /// <summary>
        /// The phase is fixed here, since the setter is private.
        /// </summary>
        public PhaseParams(Protocol.PlcPhase phase)
        {
            Phase = phase;
        }

        public Protocol.PlcPhase Phase { get; private set; }
    }

    public class AddressParams
    {
        public uint Address;
        /// <summary>
        /// Started at creation through StartNew, while the other two timers are only constructed.
        /// </summary>
        public Stopwatch DeleteTimer = Stopwatch.StartNew();
        public Stopwatch WriteDataTimer = new Stopwatch();
        public Stopwatch ReadDataTimer = new Stopwatch();
    }

    public class ChannelParams
    {
        public Protocol.ProcessProtocol ProcessProtocol;
        public uint SerialNumber;
        public Protocol.InitParamsOutput InitParams = new Protocol.InitParamsOutput();
        /// <summary>
        /// Starts as an empty array rather than null, so it can be enumerated before any phases are
        /// assigned.
        /// </summary>
        public PhaseParams[] Phases = new PhaseParams[0];
    }
}
