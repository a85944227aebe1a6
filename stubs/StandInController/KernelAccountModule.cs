// Part of the stand-in for a TK-16L controller (see Program.cs): the kernel account, the null
// module (type 0). It answers the controller journal and the time-source state from the data
// file (StandInData.Kernel) with the project's own Quarerio.TK16L.ProtocolModule.ServerCommand;
// the controller's clock is the kernel's (kernel/clock-offset, kernel/time-zone).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Quarerio.Protocols.TK16L;
using Quarerio.Public;
using Quarerio.TK16L.ProtocolModule;
using ServerCommand = Quarerio.TK16L.ProtocolModule.ServerCommand;
using ResultCode = Quarerio.TK16L.ProtocolModule.ResultCode;
using Quarerio.TK_16L.Kernel;

namespace StandInController
{
    public class KernelAccountModule : IStandInModule
    {
        private readonly State _state;
        private readonly ServerCommand _serverCommand = new ServerCommand();

        public KernelAccountModule(State state)
        {
            _state = state;
        }

        public ushort ModuleType
        {
            get { return 0; }
        }

        public SynchronizeDescriptionBlockResult2[] SynchronizeDescription(SynchronizeDescriptionBlock2[] blocks, out ErrorCode errorCode)
        {
            errorCode = ErrorCode.ModuleUnknownCommand;
            return null;
        }

        public byte[] DeviceTransaction(byte[] deviceID, byte[] command, out ErrorCode errorCode)
        {
            errorCode = ErrorCode.OK;
            if (command == null || command.Length < 2)
            {
                errorCode = ErrorCode.ModuleCommandDecodeError;
                return null;
            }
            // the account commands start with their code, low byte first
            AccountCommand code = (AccountCommand)(command[0] | (command[1] << 8));
            lock (_serverCommand)
            {
                switch (code)
                {
                    case AccountCommand.ReadJournal:
                        {
                            DateTime? startDT;
                            DateTime? endDT;
                            ushort maxEvents;
                            if (!_serverCommand.DecodeReadJournal(command, out startDT, out endDT, out maxEvents))
                                return _serverCommand.ComandReadJournal(ResultCode.EncorrectFormatCommand, false, null);
                            StandInData data = StandInData.Load(_state);
                            List<EventJournal> events = data.Kernel.Journal
                                .Where(e => (!startDT.HasValue || e.DateTime >= startDT.Value) && (!endDT.HasValue || e.DateTime <= endDT.Value))
                                .OrderBy(e => e.DateTime).ToList();
                            bool isNotFull = maxEvents > 0 && events.Count > maxEvents;
                            if (isNotFull)
                                events = events.Take(maxEvents).ToList();
                            return _serverCommand.ComandReadJournal(ResultCode.OK, isNotFull, events);
                        }
                    case AccountCommand.ReadTimeSourceState:
                        {
                            if (!_serverCommand.DecodeReadTimeSourceState(command))
                                return _serverCommand.CommandReadTimeSourceState(ResultCode.EncorrectFormatCommand, 0, null, 0, 0, null, null);
                            TimeSourceData source = StandInData.Load(_state).Kernel.TimeSource;
                            DateTime? lastSet = source.LastSet == DateTime.MinValue ? (DateTime?)null : source.LastSet;
                            return _serverCommand.CommandReadTimeSourceState(ResultCode.OK, source.SourceType, lastSet, source.LinkState,
                                source.LastClockOffset, DateTime.UtcNow.AddSeconds(ClockOffset()), TimeZone());
                        }
                    default:
                        errorCode = ErrorCode.ModuleUnknownCommand;
                        return null;
                }
            }
        }

        /// <summary>
        /// Seconds the controller clock runs ahead of this machine, as the kernel keeps them.
        /// </summary>
        private double ClockOffset()
        {
            double offset;
            string path = _state.PathOf(Path.Combine("kernel", "clock-offset"));
            if (File.Exists(path) && double.TryParse(File.ReadAllText(path).Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out offset))
                return offset;
            return 0;
        }

        private string TimeZone()
        {
            string path = _state.PathOf(Path.Combine("kernel", "time-zone"));
            if (File.Exists(path))
                return File.ReadAllText(path).Trim();
            TimeSpan offset = System.TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now);
            return string.Format("{0}{1:00}-{2:00}", offset < TimeSpan.Zero ? "-" : "+", Math.Abs(offset.Hours), Math.Abs(offset.Minutes));
        }
    }
}
