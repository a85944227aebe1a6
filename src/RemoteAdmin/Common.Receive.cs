namespace RemoteAdmin
{
    using System;

    public static partial class Common
    {
        /// <summary>
        /// Кадр RemoteAdmin собран, когда пришли 8 байт заголовка и u32 длина тела из байтов 4-7
        /// (little-endian), см. Quarerio.Common.Server.ClientCommand. dataSize - длина кадра.
        /// </summary>
        public static bool ComleteReceive(ref byte[] receivedData, ref int receivedCount, out int dataSize)
        {
            dataSize = 0;
            if (receivedCount < 8)
                return false;
            long size = 8L + BitConverter.ToUInt32(receivedData, 4);
            if (size > int.MaxValue)
                size = int.MaxValue;
            dataSize = (int)size;
            return receivedCount >= dataSize;
        }
    }
}
