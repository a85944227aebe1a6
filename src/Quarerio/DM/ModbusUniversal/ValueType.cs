/*
 * Data type of a value read from registers, numbered 1 to 14, with None as 0. The BCD members name
 * binary-coded decimal widths, where each 4-bit nibble holds one decimal digit, so 0x1234 read as
 * BCD16 stands for 1234.
 */
using System;
using Quarerio.Common.Shared;

namespace Quarerio.DM.ModbusUniversal
{
    [ExcludeObfuscation]
    public enum ValueType
    {
        [Settings("None")]
        None    = 0,
        [Settings("Byte")]
        Byte    = 1,
        [Settings("SByte")]
        SByte   = 2,
        [Settings("UInt16")]
        UInt16  = 3,
        [Settings("Int16")]
        Int16   = 4,
        [Settings("UInt32")]
        UInt32  = 5,
        [Settings("Int32")]
        Int32   = 6,
        [Settings("UInt64")]
        UInt64  = 7,
        [Settings("Int64")]
        Int64   = 8,
        [Settings("Single")]
        Single  = 9,
        [Settings("Double")]
        Double  = 10,
        [Settings("BCD8")]
        BCD8    = 11,
        [Settings("BCD16")]
        BCD16   = 12,
        [Settings("BCD32")]
        BCD32   = 13,
        [Settings("BCD64")]
        BCD64   = 14,
    }
}
