/*
 * Callback contract through which the client module reports connection changes and the result of
 * each request. Every callback other than OnConnected and OnDisconnected takes a TMy_Exception and
 * an ErrorCode first, then its payload. Six of the store reads also receive an overflow flag next
 * to their array; OnReadMeterState and OnReadProfileStore do not. Callback names follow the
 * CommandClient request kinds, e.g. OnReadDrums for ReadDrums. WriteMsgLogDelegate is a separate
 * hook that takes an integer id and a message.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Xml.Serialization;
using System.Net.NetworkInformation;
using Quarerio.Energy.PLC.DM.Protocol;
using Quarerio.Common.Shared;
using Quarerio.Public.Exceptions;
using Quarerio.Public;
using Quarerio.Energy.PLC.IO;
using Quarerio.Energy.PLC.ConsumerData;

namespace Quarerio.Energy.PLC.DM.TkClientModule
{
    public interface IPLCReceive
    {
        /// <summary>
        /// The protocol version arrives as a 16-bit unsigned value (0 to 65535) together with
        /// free-form info text. No ErrorCode is passed here, so the exception argument is the only
        /// failure channel.
        /// </summary>
        void OnConnected(TMy_Exception except, UInt16 protocolVersion, string info
            );
        void OnDisconnected(TMy_Exception except);
        void OnReadConfig(Quarerio.Public.Exceptions.TMy_Exception exc,
                          Quarerio.Public.ErrorCode errorCode,
                          Quarerio.Energy.PLC.IO.PLC_DESC config);
        /// <summary>
        /// Reports an InitResult array that holds OK (0) or Fail (1) for each entry.
        /// </summary>
        void OnWriteConfig(Quarerio.Public.Exceptions.TMy_Exception exc,
                           Quarerio.Public.ErrorCode errorCode,
                           Quarerio.Energy.PLC.DM.Protocol.InitResult[] initResult);
        void OnUpdateSessionID(Quarerio.Public.Exceptions.TMy_Exception exc,
                               Quarerio.Public.ErrorCode errorCode);
        #region OnReadMeterState

        void OnReadMeterState(Quarerio.Public.Exceptions.TMy_Exception exc,
                              Quarerio.Public.ErrorCode errorCode,
                              Quarerio.Energy.PLC.ConsumerData.ConsumerMeterCurrentState[] meterStateList);
        #endregion
        #region OnReadConsumerPower

        void OnReadConsumerPower(
            Quarerio.Public.Exceptions.TMy_Exception exc,
            Quarerio.Public.ErrorCode errorCode,
            bool overflow,
            ConsumerPowerManagementStore[] meterPowerList);
        #endregion
        #region OnAddCommands

        /// <summary>
        /// Answers with a single CommandResult, which besides OK and Fail can be MetetNotExist or
        /// NotSupported.
        /// </summary>
        void OnAddCommands(Quarerio.Public.Exceptions.TMy_Exception exc,
                           Quarerio.Public.ErrorCode errorCode, CommandResult commandResult);
        #endregion

        #region OnReadDrums

        void OnReadDrums(Quarerio.Public.Exceptions.TMy_Exception exc, Quarerio.Public.ErrorCode errorCode,

                        bool overflow, ConsumerMeterDrumsContainer[] meterDrumsList);
        #endregion

        #region OnReadTariffStore

        void OnReadTariffStore(Quarerio.Public.Exceptions.TMy_Exception exc,
                          Quarerio.Public.ErrorCode errorCode,
            bool overflow, ConsumerMeterTariffStore[] meterTariffList);
        #endregion

        #region OnCheckConfigHash

        void OnCheckConfigHash(Quarerio.Public.Exceptions.TMy_Exception exc, Quarerio.Public.ErrorCode errorCode, bool hashEqual);
        #endregion
        #region OnReadWorkStore

        void OnReadWorkStore(Quarerio.Public.Exceptions.TMy_Exception exc, Quarerio.Public.ErrorCode errorCode,
            bool overflow, Quarerio.Energy.PLC.M225.M225JournalWork workStore);
        #endregion
        #region OnReadTopology

        /// <summary>
        /// dateRead is nullable, and each PlcTreeM225 in nodeList holds its own meters, so the
        /// topology arrives as a two-level tree.
        /// </summary>
        void OnReadTopology(Quarerio.Public.Exceptions.TMy_Exception exc, Quarerio.Public.ErrorCode errorCode, DateTime? dateRead,              
                List<PlcTreeM225> nodeList);

        #endregion
        #region OnReadProfileStore

        /// <summary>
        /// Unlike the other store reads that return arrays, this callback has no overflow flag.
        /// </summary>
        void OnReadProfileStore(Quarerio.Public.Exceptions.TMy_Exception exc, Quarerio.Public.ErrorCode errorCode,
                ConsumerMeterProfile[] meterProfileList);
        #endregion

        #region OnReadConsumerEvent

        void OnReadConsumerEvent(Quarerio.Public.Exceptions.TMy_Exception exc, Quarerio.Public.ErrorCode errorCode,
            bool overflow, ConsumerMeterEventBook[] meterEventList);
        #endregion

        #region OnReadCommandStore

        void OnReadCommandStore(Quarerio.Public.Exceptions.TMy_Exception exc, Quarerio.Public.ErrorCode errorCode,
            bool overflow, ConsumerMeterDirectCommandsStore[] meterCommandList);

        #endregion

        #region OnAddMeterCommands

        /// <summary>
        /// Same shape as OnAddCommands: both answer with one CommandResult.
        /// </summary>
        void OnAddMeterCommands(Quarerio.Public.Exceptions.TMy_Exception exc,
                         Quarerio.Public.ErrorCode errorCode, CommandResult commandResult);


        #endregion
    };

    /// <summary>
    /// Log hook that receives an integer id and a message string; it returns void, so the sender
    /// gets nothing back.
    /// </summary>
    public delegate void WriteMsgLogDelegate(int uspdId, string msg);
}
