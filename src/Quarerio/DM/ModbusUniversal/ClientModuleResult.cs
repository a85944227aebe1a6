/*
 * Bundles the exception, ErrorCode, per-item write results and raw answer bytes of a client module
 * call.
 */
using System;
using Quarerio.Public;
using Quarerio.Public.Exceptions;

namespace Quarerio.DM.ModbusUniversal
{
    public struct ClientModuleResult
    {
        public TMy_Exception Exception;
        public ErrorCode ErrorCode;
        public SynchronizeDescriptionResult[] WriteResult;
        public Byte[] Answer;
    }
}
