/*
 * Collects the callbacks for radio-port client events: connect, disconnect, state polls,
 * configuration read and write, and session ID updates. Each method takes a TMy_Exception first,
 * and all but the connect pair also take an ErrorCode. The poll timestamp is nullable.
 */
using System;
using Quarerio.Public;
using Quarerio.Public.Exceptions;
using Quarerio.Public.TK_16L;

namespace Quarerio.DM.RadioPort.TkClientModule
{
    public interface IRadioPortReceive
    {
        void OnConnected(TMy_Exception except, ushort protocolVersion, String info);

        void OnDisconnected(TMy_Exception except);

        void OnPollStateRP(TMy_Exception exc, ErrorCode errorCode, DateTime? dateTime, StateRP stateRP);

        void OnReadConfigRP(TMy_Exception exc, ErrorCode errorCode, DeviceParams[] devicesParams);

        void OnWriteConfigRP(TMy_Exception exc, ErrorCode errorCode, InitResult[] initResult);

        void OnUpdateSessionIDRP(TMy_Exception exc, ErrorCode errorCode);
    }
}
