/*
 * Callback contract through which a TKClientModule reports finished connect, disconnect, config
 * read and write, command and set-time operations; each call passes the module and an exception,
 * and most also pass an ErrorCode. OnCommandAsync instead delivers a command tagged with a device
 * id, with no exception or error code.
 */
using System;
using Quarerio.Public;
using Quarerio.Public.Exceptions;

namespace Quarerio.DM.Channel.TkClientModule
{
    public interface IModuleReceive
    {
        void OnConnected(TKClientModule clientModule, TMy_Exception exception, UInt16 protocolVersion, String info);
        
        void OnDisconnected(TKClientModule clientModule, TMy_Exception exception);

        void OnReadConfig(TKClientModule clientModule, TMy_Exception exception, ErrorCode errorCode, Byte[] config);

        void OnWriteConfig(TKClientModule clientModule, TMy_Exception exception, ErrorCode errorCode,
            SynchronizeDescriptionResult[] writeResult);

        void OnCommand(TKClientModule clientModule, TMy_Exception exception, ErrorCode errorCode, Byte[] command);

        void OnCommandAsync(TKClientModule clientModule, Byte[] deviceID, Byte[] command);

        void OnSetTime(TKClientModule clientModule, TMy_Exception exception, ErrorCode errorCode,
            Int64 timeDeviation, UInt16 channelDelay);
    }
}
