/*
 * Bundles line settings, data bytes, packet numbers and a receive callback that takes a byte
 * array, so they can be passed as one value.
 */
namespace Radiokanal.Client
{
    public struct ModemProcessData
    {
        public LineParams LineParams;
        public byte[] Data;
        public ReceiveDataHandler OnReceive;
        public byte[] SendNumberPackets;
    }

    /// <summary>
    /// Делегат приема данных
    /// </summary>
    public delegate void ReceiveDataHandler(byte[] data);

}
