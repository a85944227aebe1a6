/*
 * Callback contract for the results of a discovery client. Connect and disconnect pass only an
 * exception, and connect also passes a protocol version and info; every other callback adds an
 * ErrorCode. The state, list and data callbacks all report a device id and a timestamp:
 * OnReadTKList delivers a TKState array, OnStateTK one device's address, serial number and link
 * state, and OnDataTK a raw payload for one serial number.
 */
using System;
using Quarerio.DM.Discovery.Protocol;
using Quarerio.Public.Exceptions;
using Quarerio.Public;

namespace Quarerio.DM.Discovery.TkClientModule
{
    public interface IDiscoveryReceive
    {
        void OnConnected(TMy_Exception except, UInt16 protocolVersion, String info);

        void OnDisconnected(TMy_Exception except);

        void OnUpdateSessionID(TMy_Exception exc, ErrorCode errorCode);

        void OnReadConfig(TMy_Exception exc, ErrorCode errorCode, DeviceParams deviceParams);

        void OnWriteConfig(TMy_Exception exc, ErrorCode errorCode, InitResult initResult);
        
        void OnStateDiscoveryServer(TMy_Exception exc, ErrorCode errorCode,
            String deviceID, DateTime dateTime, LinkState linkState);

        void OnStateDiscoveryClient(TMy_Exception exc, ErrorCode errorCode, String deviceID, 
            DateTime dateTime, LinkState linkState);

        void OnReadTKList(TMy_Exception exc, ErrorCode errorCode, String deviceID, 
            DateTime dateTime, TKState[] tkList);
        
        void OnStateTK(TMy_Exception exc, ErrorCode errorCode, String deviceID, 
            DateTime dateTime, String ipAddress, String serialNumber, LinkState linkState);

        void OnDataTK(TMy_Exception exc, ErrorCode errorCode, String deviceID, 
            DateTime dateTime, String serialNumber, LinkState linkState, Byte[] data);
    }
}
