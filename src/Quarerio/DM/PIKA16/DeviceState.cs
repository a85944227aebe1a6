/*
 * Serializable PIKA16 device status: OK, no answer, an incorrect answer, or a reset, with None as
 * zero.
 */
using System;
using Quarerio.Common.Shared;
using System.Xml.Serialization;

namespace Quarerio.DM.PIKA16
{
    [Serializable]
    [ExcludeObfuscation]
    public enum DeviceState
    {
        None                = 0x00,
        OK                  = 0x01,
        NotAnswer           = 0x02,
        AnswerNotCorrect    = 0x03,
        Reset               = 0x04
    }
}
