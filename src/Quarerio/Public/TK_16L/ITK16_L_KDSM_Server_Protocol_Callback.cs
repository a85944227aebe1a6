/*
 * Declares the calls a server protocol makes back into its host: forwarding module commands,
 * listing servers, getting a time for correction, starting a watchdog, reporting meter time shifts
 * and link state, and fetching archive strings.
 */
using System;

namespace Quarerio.Public.TK_16L
{
    public interface ITK16_L_KDSM_Server_Protocol_Callback
    {
        /// <summary>
        /// The three overloads add serverName, then moduleType, ahead of the shared priority,
        /// buffer mode and commands.
        /// </summary>
        void CommandFromDevice(Priority priority, BufferMode bufferMode, ModuleCommands[] commands);
        void CommandFromDevice(string serverName, Priority priority, BufferMode bufferMode, ModuleCommands[] commands);
        void CommandFromDevice(string serverName, UInt16 moduleType, Priority priority, BufferMode bufferMode, ModuleCommands[] commands);

        void GetServers(out String[] serversName);

        /// <summary>
        /// timeForCorrect is nullable, so the host can return null.
        /// </summary>
        void GetTimeForCorrect(out DateTime? timeForCorrect);

        bool StartModuleWatchDog(out ITK16_L_WatchDog wd, String WdName, UInt32 RefreshPeriod);

        void CorrectTimeMeter(string pointName, int meterType, string meterNumber, double shiftTime);
        /// <summary>
        /// Same as CorrectTimeMeter, with the event time added.
        /// </summary>
        void CorrectTimeMeter2(string pointName, int meterType, string meterNumber, double shiftTime, DateTime eventDt);
        void SetMeterLinkState(string pointName, int meterType, string meterNumber, bool meterOnLine);

        void Parameterize();
        string GetModuleCachArchive(ushort ModuleType);
        string GetSettingsArchive();
    }
}
