/*
 * Holds what a start-up reply reports: a four-part version, the modem mode, and receive and
 * transmit sizes.
 */
namespace PlcSprint.Protocol
{
    /// <summary>
    /// Holds four one-byte parts, each from 0 to 255.
    /// </summary>
    public struct VersionParams
    {
        public byte Major;
        public byte Minor;
        public byte Release;
        public byte Build;
    }

    public struct InitParamsOutput
    {
        public VersionParams Version;
        public ModemMode ModemMode;
        public ushort SizeRx;
        public ushort SizeTx;
    }
}
