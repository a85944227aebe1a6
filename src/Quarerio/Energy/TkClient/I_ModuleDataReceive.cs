/*
 * Declares the handlers a receiver implements to take results back from the TK16 client, with one
 * handler per kind of result: connection state, profile, drum and logbook loads, session
 * parameters, time setting and time source state, quality reads, file writes, and the consumer
 * power, tariff and direct command stores. Most handlers pair a payload with an ErrorCode and a
 * TMy_Exception. The data-load handlers also pass two ResultCode values. The interface holds no
 * state and fixes no order of calls.
 */
using System;
using System.Collections.Generic;

using Quarerio.Energy.IO;
using Quarerio.Protocols.TK16LEnergy;
using Quarerio.Protocols.TK16L;
using Quarerio.Public.Exceptions;
using Quarerio.Public;
using Quarerio.Energy.PLC;
using Quarerio.Energy.PLC.DM.Protocol;
using Quarerio.Energy.PLC.ConsumerData;
using Quarerio.TK_16L.Kernel;
using Quarerio.Common.Shared;
using Quarerio.Energy.PLC.DM;

namespace Quarerio.Energy.TkClient
{
    public interface I_ModuleDataReceive
    {
        /// <summary>
        /// Unlike most handlers, exc comes first here and there is no ErrorCode. protocolVersion is
        /// an unsigned 16-bit value.
        /// </summary>
        void _OnConnected(TMy_Exception exc, UInt16 protocolVersion, string Info);
        void _OnDisconnected(TMy_Exception exc);
        /// <summary>
        /// ResCode comes before CmdCode here, while the quality, hash and direct XML handlers take
        /// the command code first. Both parameters have the ResultCode type, so a swapped order
        /// still compiles.
        /// </summary>
        void _OnProfiles(ProfileLoadData ProfileData, ResultCode ResCode, ResultCode CmdCode, ErrorCode ProcessErr, TMy_Exception exc);
        void _OnDrums(DrumsData DrmData, ResultCode ResCode, ResultCode CmdCode, ErrorCode ProcessErr, TMy_Exception exc);
        void _OnLogBook(EventLogData LogData, ResultCode ResCode, ResultCode CmdCode, ErrorCode ProcessErr, TMy_Exception exc);
        void _OnMeterSessionLog(MeterSessionLogData MeterLogData, ResultCode ResCode, ResultCode CmdCode, ErrorCode ProcessErr, TMy_Exception exc);

        /// <summary>
        /// Результат записи параметров сеансов связи в модуль
        /// </summary>
        /// <param name="TiSyncRes">Список сеансов связи</param>
        void _OnSyncDesc(List<TI_SyncResult> TiSyncRes, ErrorCode ProcessErr, TMy_Exception exc);
        void _OnModuleDesc(ENERGY_STRUCTURE ModuleDesc, ErrorCode ProcessErr, TMy_Exception exc);
        /// <summary>
        /// TimeDelay is a signed 64-bit value, so it can carry a negative number. ChannelDelay is
        /// an unsigned 16-bit value.
        /// </summary>
        void _OnSetTime(Int64 TimeDelay, UInt16 ChannelDelay, ErrorCode ProcessErr, TMy_Exception exc);
        /// <summary>
        /// NullModuleResCode is the ResultCode from Quarerio.TK16L.ProtocolModule. That is a
        /// different type from the imported ResultCode used by the other callbacks, so it is
        /// written with its full name.
        /// </summary>
        void _OnUspdLogBook(List<EventJournal> Events, bool isNotFull, Quarerio.TK16L.ProtocolModule.ResultCode NullModuleResCode, ErrorCode ProcessErr, TMy_Exception exc);
        /// <summary>
        /// Both DateTime parameters are nullable, so an implementation must handle a missing last
        /// set time or a missing TK time.
        /// </summary>
        void _OnTimeSourceState(TimeSyncType ClockSrcType, DateTime? LastSetDtUtc, TimeSyncLinkState SrcLinkState, double LastClockOffset, DateTime? TkTimeDataUtc, string TkTimeZone, Quarerio.TK16L.ProtocolModule.ResultCode NullModuleResCode, ErrorCode ProcessErr, TMy_Exception exc);

        void _OnStartReadQuality(ResultCode cmndCode, ResultCode resultCode, ErrorCode ProcessErr, TMy_Exception exc);
        void _OnStopReadQuality(ResultCode cmndCode, ResultCode resultCode, ErrorCode ProcessErr, TMy_Exception exc);
        /// <summary>
        /// Carries only the data array. It is the one handler with neither an ErrorCode nor an
        /// exception.
        /// </summary>
        void _OnQualityDataReceived(QualityData[] QualityData);
        void _OnWriteFileComplete(ErrorCode ProcessErr, TMy_Exception exc);
        void _OnTiProfiles(TiProfileLoadData ProfileData, ResultCode ResCode, ResultCode CmdCode, ErrorCode ProcessErr, TMy_Exception exc);
        void _OnSessionIdUpdateComplete(ErrorCode ProcessErr, TMy_Exception exc);
        void _OnGetModuleDescriptionHash(string hash, ResultCode cmndCode, ResultCode resultCode, ErrorCode ProcessErr, TMy_Exception exc);
        void _OnSyncDescriptionDirectXml(ResultCode cmndCode, ResultCode resultCode, ErrorCode ProcessErr, TMy_Exception exc);
        /// <summary>
        /// From here on the order is exception first, then ErrorCode, then payload, which reverses
        /// the order of the handlers above.
        /// </summary>
        void _OnAddPowerCommands(TMy_Exception exc, ErrorCode errorCode, CommandResult commandResult);
        void _OnAddMeterDirectCommands(TMy_Exception exc, ErrorCode errorCode, CommandResult commandResult);
        /// <summary>
        /// Each of the three store readers pairs its array with an overflow flag.
        /// </summary>
        void _OnReadConsumerPower(TMy_Exception exc, ErrorCode errorCode, bool overflow, ConsumerPowerManagementStore[] meterPowerList);
        void _OnReadMeterDirectCommandsStore(TMy_Exception exc, ErrorCode errorCode, bool overflow, ConsumerMeterDirectCommandsStore[] meterCommandList);
        void _OnReadTariffStore(TMy_Exception exc, ErrorCode errorCode, bool overflow, ConsumerMeterTariffStore[] meterTariffList);
        void _OnPollMeterCommand(TMy_Exception exc, ErrorCode errorCode, CommandResult commandResult);
    }
}
