/*
 * Register address paired with a Single delta value.
 */
using System;

namespace Quarerio.DM.ModbusUniversal
{
    public struct DeltaParams
    {
        public UInt16 AddressReg;
        public Single DeltaValue;
    }
}
