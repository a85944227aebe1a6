/*
 * Computes a 16-bit CRC with polynomial 0x1021, using a 256-entry lookup table that the
 * constructor builds once. Each GetCrcString overload starts from 0xFFFF and passes the first
 * Length_S items of a string, byte array or ByteString through UpdateCRC one at a time. Length_S
 * must not exceed the input length.
 */
using Quarerio.Public.Routines;

namespace Quarerio.TK_16L.RK
{
    /// <summary>
    /// Класс содержит процедуры и методы для подсчета контрольной суммы
    /// </summary>
    public class RK_CRC16
    {
        private const int POLY = 0x1021;
        /// <summary>
        /// Entry i is the register value produced by byte value i when it sits in the top byte of
        /// the register.
        /// </summary>
        private ushort[] CRCTable = new ushort[256];

        /// <summary>
        /// Конструктор объекта
        /// </summary>
        public RK_CRC16()
        {
            for (ushort i = 0; i <= 255; i++)
            {
                CRCTable[i] = CalcTable(i, POLY, 0);
            }
        }

        /// <summary>
        /// Вычисляет элемент таблицы
        /// </summary>
        private ushort CalcTable(ushort data, ushort genpoly, ushort accum)
        {
            // Shifts the byte through the register most significant bit first, eight times,
            // applying genpoly whenever the top bit of data XOR accum is set.
            ushort i;
            data = (ushort)(data << 8);
            for (i = 8; i >= 1; i--)
            {
                if (((data ^ accum) & 0x8000) != 0)
                {
                    accum = (ushort)((accum << 1) ^ genpoly);
                }
                else
                {
                    accum = (ushort)(accum << 1);
                }
                data = (ushort)(data << 1);
            }
            return accum;
        }

        /// <summary>
        /// Обновляет контрольную сумму crc таблицей и байтом данных data
        /// </summary>
        public ushort UpdateCRC(ushort crc, byte data)
        {
            // Table step: the high byte of crc XOR data picks the entry, and the low byte of crc
            // moves up to the high byte. Example: crc 0xFFFF with data 0x00 uses entry 0xFF.
            ushort newcrc = (ushort)(((crc & 0xff) << 8) ^ CRCTable[((crc >> 8) ^ (data))]);
            return newcrc;
        }

        public ushort GetCrcString(string s, int Length_S)
        {
            ushort str = 0xFFFF;
            for (int i = 0; i <= Length_S - 1; i++)
            {
                // The cast keeps only the low 8 bits of each char.
                str = UpdateCRC(str, (byte)s[i]);
            }

            return str;
        }

        public ushort GetCrcString(byte[] s, int Length_S)
        {
            ushort str = 0xFFFF;
            for (int i = 0; i <= Length_S - 1; i++)
            {
                str = UpdateCRC(str, s[i]);
            }

            return str;
        }

        public ushort GetCrcString(ByteString s, int Length_S)
        {
            ushort str = 0xFFFF;
            for (int i = 0; i <= Length_S - 1; i++)
            {
                str = UpdateCRC(str, s[i]);
            }

            return str;
        }
    }
}
