/*
 * Collects the callbacks for TMDA client events, each taking a TMy_Exception first. Configuration
 * writes report an int count rather than per-device results. Polls deliver a Protocol.StateTMDA
 * with a nullable timestamp.
 */
using System;
using Quarerio.Public;
using Quarerio.Public.Exceptions;
using Quarerio.Public.TK_16L;

namespace Quarerio.DM.TMDA.TkClientModule
{
    public interface ITMDADataReceive
    {
        void OnConnected(TMy_Exception except, ushort protocolVersion, String info);

        void OnDisconnected(TMy_Exception except);

        void OnPollStateTMDA(TMy_Exception exc, ErrorCode errorCode, DateTime? dateTime, Protocol.StateTMDA stateTMDA);

        void OnReadConfigTMDA(TMy_Exception exc, ErrorCode errorCode, DeviceParams[] devicesParams);

        void OnWriteConfigTMDA(TMy_Exception exc, ErrorCode errorCode, int countTMDA);

        void OnUpdateSessionIDTMDA(TMy_Exception exc, ErrorCode errorCode);
    }
}
