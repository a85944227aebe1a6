/*
 * Callback contract for PIKA16 client results; connect and disconnect pass an exception, and the
 * others also pass an ErrorCode. A poll delivers a nullable timestamp and one StatePIKA16, a
 * config read an array of DeviceParams, and a config write a count of PIKA16 devices.
 */
using System;
using Quarerio.DM.PIKA16.Protocol;
using Quarerio.Public;
using Quarerio.Public.Exceptions;

namespace Quarerio.DM.PIKA16.TkClientModule
{
    public interface IPIKA16DataReceive
    {
        void OnConnected(TMy_Exception except, UInt16 protocolVersion, String info);

        void OnDisconnected(TMy_Exception except);

        void OnPollStatePIKA16(TMy_Exception exc, ErrorCode errorCode, DateTime? dateTime, StatePIKA16 statePIKA16);
        
        void OnReadConfigPIKA16(TMy_Exception exc, ErrorCode errorCode, DeviceParams[] devicesParams);

        void OnWriteConfigPIKA16(TMy_Exception exc, ErrorCode errorCode, Int32 countPIKA16);

        void OnUpdateSessionIDPIKA16(TMy_Exception exc, ErrorCode errorCode);
    }
}
