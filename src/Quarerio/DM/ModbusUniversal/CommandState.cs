/*
 * Serializable command status; it has no zero member, so default(CommandState) matches no name.
 */
using System;
using System.Xml.Serialization;
using Quarerio.Common.Shared;

namespace Quarerio.DM.ModbusUniversal
{
    [Serializable]
    [ExcludeObfuscation]
    public enum CommandState
    {
        OK          = 1,
        Complete    = 2
    }
}
