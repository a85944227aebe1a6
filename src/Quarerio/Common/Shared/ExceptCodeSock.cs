/*
 * Numeric error codes for socket operations: connect and close, read and write failures, response
 * timeouts, bad responses, and connected, readable or writable checks.
 */
namespace Quarerio.Common.Shared
{
    public enum ExceptCodeSock
    {
        ConnectError            = 1,
        CloseError              = 2,
        WriteError              = 3,
        ReadError               = 4,
        ResponseTimeout         = 5,
        IncorrectResponse       = 6,
        NotConnected            = 7,
        SocketError             = 8,
        SocketNotReadable       = 9,
        SocketNotWritable       = 10
    }
}
