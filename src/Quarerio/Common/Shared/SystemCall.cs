/*
 * Declares a counters-and-versions record of seven uint fields and a delegate for deciding whether
 * received bytes form a complete packet.
 */
using Quarerio.Common.Shared;

namespace Quarerio.Common.Shared
{
    public struct ContactorInfo
    {
        public uint CountTS;
        public uint CountTIT;
        public uint CountTU;
        public uint ContactorVersion;
        public uint ContactorModification;
        public uint DriverVersion;
        public uint DriverModification;
    }

    /// <summary>
    /// Length is passed by ref so a handler can change it, and packetLength is out, so every return
    /// path must assign it.
    /// </summary>
    public delegate bool CompleteReceiveHandler(byte[] data, ref int length, out int packetLength);
}
