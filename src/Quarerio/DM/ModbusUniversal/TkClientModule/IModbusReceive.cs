/*
 * Callback contract for Modbus client results; connect and disconnect pass an exception, and the
 * others add an ErrorCode. Poll state comes as a nullable timestamp with one StateModbus per
 * command, a config read as DeviceParams per device, and a config write as one InitResultCode per
 * entry.
 */
using System;
using Quarerio.Public;
using Quarerio.Public.Exceptions;

namespace Quarerio.DM.ModbusUniversal.TkClientModule
{
    public interface IModbusReceive
    {
        void OnConnected(TMy_Exception except, UInt16 protocolVersion, String info);

        void OnDisconnected(TMy_Exception except);

        void OnPollStateModbus(TMy_Exception exc, ErrorCode errorCode, DateTime? dateTime, StateModbus[] stateModbus);
        
        void OnReadConfigModbus(TMy_Exception exc, ErrorCode errorCode, DeviceParams[] devicesParams);

        void OnWriteConfigModbus(TMy_Exception exc, ErrorCode errorCode, InitResultCode[] initResult);
        
        void OnAddCommandModbus(TMy_Exception exc, ErrorCode errorCode);

        void OnUpdateSessionIDModbus(TMy_Exception exc, ErrorCode errorCode);
    }
}
