/*
 * Computes an Adler-32 style running checksum: s1 sums the bytes and s2 sums the successive values
 * of s1, both reduced modulo 65521. The previous checksum is split into these two halves, so a
 * long input can be processed in several calls.
 */
namespace Quarerio.Common.Zlib
{
    sealed class Adler32
    {
        private const int BASE = 65521;
        /// <summary>
        /// Largest number of bytes added between modulo reductions, which keeps s1 and s2 bounded.
        /// </summary>
        private const int NMAX = 5552;   

        internal long adler32(long adler, byte[] buf, int index, int len)
        {
            // 1 is the starting value of the checksum, so a null buffer yields a fresh one.
            if (buf == null) return 1L;   

            long s1 = (adler & 0xffff);   
            long s2 = ((adler >> 16) & 0xffff);   

            while (len > 0)
            {

                int k = len < NMAX ? len : NMAX;   
                len -= k;   
                // Unrolled by 16; the do-while below handles the remainder of the chunk.
                while (k >= 16)
                {
                    s1 += (buf[index++] & 0xff); s2 += s1;
                    s1 += (buf[index++] & 0xff); s2 += s1;
                    s1 += (buf[index++] & 0xff); s2 += s1;
                    s1 += (buf[index++] & 0xff); s2 += s1;
                    s1 += (buf[index++] & 0xff); s2 += s1;
                    s1 += (buf[index++] & 0xff); s2 += s1;
                    s1 += (buf[index++] & 0xff); s2 += s1;
                    s1 += (buf[index++] & 0xff); s2 += s1;
                    s1 += (buf[index++] & 0xff); s2 += s1;
                    s1 += (buf[index++] & 0xff); s2 += s1;
                    s1 += (buf[index++] & 0xff); s2 += s1;
                    s1 += (buf[index++] & 0xff); s2 += s1;
                    s1 += (buf[index++] & 0xff); s2 += s1;
                    s1 += (buf[index++] & 0xff); s2 += s1;
                    s1 += (buf[index++] & 0xff); s2 += s1;
                    s1 += (buf[index++] & 0xff); s2 += s1;
                    k -= 16;   
                }
                if (k != 0)
                {
                    do
                    {
                        s1 += (buf[index++] & 0xff); s2 += s1;
                    }
                    while (--k != 0);
                }
                s1 %= BASE;
                s2 %= BASE;
            }
            // For example, starting from adler 1 and adding one byte of value 1 gives s1 = 2 and
            // s2 = 2, so the result is 131074.
            return ((s2) << 16) | s1;
        }   
    } // class Adler32
}
