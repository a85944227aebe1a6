/*
 * Implements ByteString, a growable byte buffer whose logical length (FLength) is kept apart from
 * the allocated array size (FCapacity). It supports append, search, slice, in-place replace,
 * remove and bit access. Every append goes through Recreate_Array, which grows the array to
 * exactly the size requested and copies only the live bytes; nothing shrinks it, and Clear or
 * Remove only lower FLength. Text goes in and out either through Encoding.Default (the string
 * constructor and ToString) or through a direct char-to-byte cast (Add(string), IndexOf(string),
 * SubString).
 */
using System;
using System.Collections.Generic;
using System.Text;

#pragma warning disable 1591

namespace Quarerio.Public.Routines
{
    public class ByteString
    {
        public string debug_comment = "";
        // размер массива данных, длина ByteString на самом деле меньше Capacity
        private uint FCapacity = 30;

        // массив данных
        public byte[] FArray;

        // длина данных в массиве
        private uint FLength;

        /// <summary>
        /// Sizes the array to the character count and encodes with Encoding.Default; FLength is
        /// also taken from the character count, so it equals the number of encoded bytes only when
        /// that encoding writes one byte per character.
        /// </summary>
        public ByteString(string aString)
        {
            FCapacity = (uint) aString.Length;
            Create_Array();
            Encoding.Default.GetBytes(aString, 0, aString.Length, FArray, 0);
            FLength = (uint) aString.Length;
        }

        /// <summary>
        /// Allocates Capacity bytes but leaves Length at zero; a capacity of 0 is allowed, and the
        /// first Add then grows the array.
        /// </summary>
        public ByteString(uint Capacity)
        {
            FCapacity = Capacity;
            Create_Array();
        }

        /// <summary>
        /// Starts from the field's default capacity of 30 and copies the source's live bytes; a
        /// longer source makes Add grow the array to exactly its length.
        /// </summary>
        public ByteString(ByteString aByteString)
        {
            Create_Array();
            Add(aByteString);
        }

        public ByteString()
        {
            Create_Array();
        }

        public uint Length
        {
            get { return FLength; }
        }

        /// <summary>
        /// Both accessors accept only positions below Length, not below the array size, so bytes
        /// left past the end cannot be reached through here.
        /// </summary>
        public byte this[int index]
        {
            get
            {
                if (index < FLength)
                    return FArray[index];
                throw new Exception("invalid index");
            }
            set
            {
                if (index < FLength)
                    FArray[index] = value;
                else
                    throw new Exception("invalid index");
            }
        }

        private void Create_Array()
        {
            FArray = new byte[FCapacity];
        }


        /// <summary>
        /// Grows only when size exceeds the current capacity, and then to exactly size with no
        /// spare room: with capacity 30, a 31st byte gives capacity 31 and a 32nd gives 32, each a
        /// new copy. Only the first FLength bytes are carried over.
        /// </summary>
        private void Recreate_Array(uint size)
        {
            if (size > FCapacity)
            {
                FCapacity = size;
                var ar = new byte[FCapacity];
                if (FArray != null)
                {
                    for (uint i = 0; i < FLength; i++)
                        ar[i] = FArray[i];
                    FArray = ar;
                }
                else
                    FLength = 0;
            }
        }

        public override string ToString()
        {
            // Decodes only the live bytes, the inverse of the string constructor.
            return Encoding.Default.GetString(FArray, 0, (int)FLength);
        }


        /// <summary>
        /// Reads FArray directly without checking Length, so the range is limited only by the array
        /// size and may include bytes past the logical end.
        /// </summary>
        public string ToString(int startindex, int count)
        {
            return Encoding.Default.GetString(FArray, startindex, count);
        }


        /// <summary>
        /// Each byte becomes two upper-case hex digits followed by a space, the last one included:
        /// bytes 0x0A, 0xFF give "0A FF ".
        /// </summary>
        public string ToHexString()
        {
            var sb = new StringBuilder();
            for (int i = 0; i < FLength; i++)
            {
                sb.Append(FArray[i].ToString("X2"));
                sb.Append(' ');
            }
            return sb.ToString();
        }

        public byte[] ToArray()
        {
            // Returns a new array holding exactly the live bytes, never FArray itself.
            return SubArray(0, (int) Length);
        }

        /// <summary>
        /// A count of zero returns before the index check. When the range reaches the end the
        /// buffer is truncated at startindex; otherwise the tail is shifted left. Example: Length
        /// 10, Remove(2, 3) moves bytes 5..9 to 2..6 and leaves Length 7; Remove(8, 5) just sets
        /// Length to 8.
        /// </summary>
        public void Remove(int startindex, int count)
        {
            if (count == 0)
                return;
            if (startindex < 0 || startindex >= FLength)
                throw new Exception("invalid index ");

            if (startindex + count >= FLength)
                FLength = (uint) startindex;
            else
            {
                for (int i = startindex + count; i < FLength; i++)
                    FArray[i - count] = FArray[i];

                if (FLength - count >= 0)
                    FLength -= (uint) count;
                else
                    FLength = 0;
            }
        }

        /// <summary>
        /// Scans for the first start position or returns -1. The bound is computed in long
        /// arithmetic, so with Length 5 and a 2-char pattern only positions 0..3 are tried. Each
        /// char is compared by its low 8 bits, not through Encoding.Default.
        /// </summary>
        public int IndexOf(string aString)
        {
            int result = -1;
            for (int i = 0; i < FLength; i++)
            {
                if (i > (FLength - aString.Length))
                    return result;
                bool found = true;
                for (int j = 0; j < aString.Length; j++)
                {
                    if ((byte) aString[j] != FArray[i + j])
                    {
                        found = false;
                        break;
                    }
                }
                if (found)
                    return i;
            }
            return result;
        }

        /// <summary>
        /// Same scan as the string overload, comparing raw bytes.
        /// </summary>
        public int IndexOf(byte[] aArray)
        {
            int result = -1;
            for (int i = 0; i < FLength; i++)
            {
                if (i > (FLength - aArray.Length))
                    return result;
                bool found = true;
                for (int j = 0; j < aArray.Length; j++)
                {
                    if (aArray[j] != FArray[i + j])
                    {
                        found = false;
                        break;
                    }
                }
                if (found)
                    return i;
            }
            return result;
        }

        /// <summary>
        /// Same scan again; pattern bytes come through the other ByteString's indexer, so only its
        /// live bytes take part.
        /// </summary>
        public int IndexOf(ByteString aArray)
        {
            int result = -1;
            for (int i = 0; i < FLength; i++)
            {
                if (i > ((long) FLength - aArray.Length))
                    return result;
                bool found = true;
                for (int j = 0; j < aArray.Length; j++)
                {
                    if (aArray[j] != FArray[i + j])
                    {
                        found = false;
                        break;
                    }
                }
                if (found)
                    return i;
            }
            return result;
        }

        public int IndexOf(byte aByte)
        {
            for (int i = 0; i < FLength; i++)
            {
                if (FArray[i] == aByte)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Reserves room for count bytes first, then copies until count is reached or the source
        /// ends: Length 4, count 10 and only 3 bytes after startindex give Length 7 with capacity
        /// at least 14.
        /// </summary>
        public void Add(byte[] aArray, int startindex, int count)
        {
            Recreate_Array((uint)(FLength + count));
            uint ind = FLength;
            for (int i = 0; i < count; i++)
            {
                if ((startindex + i) >= (aArray.Length))
                    return;
                FLength++;
                FArray[ind + i] = aArray[startindex + i];
            }
        }

        public void Add(byte[] aArray)
        {
            Recreate_Array((uint)(FLength + aArray.Length));
            uint ind = FLength;
            for (int i = 0; i < aArray.Length; i++)
            {
                FLength++;
                FArray[ind + i] = aArray[i];
            }
        }

        /// <summary>
        /// Like the byte-array overload, but each char is stored as its low 8 bits with no encoding
        /// applied.
        /// </summary>
        public void Add(string aString, int startindex, int count)
        {
            Recreate_Array((uint)(FLength + count));
            uint ind = FLength;
            for (int i = 0; i < count; i++)
            {
                if ((startindex + i) >= (aString.Length))
                    return;
                FArray[ind + i] = (byte) aString[startindex + i];
                FLength++;
            }
        }

        /// <summary>
        /// Grows the array by one whenever it is already full.
        /// </summary>
        public void Add(byte aByte)
        {
            Recreate_Array(FLength + 1);
            FArray[FLength] = aByte;
            FLength++;
        }

        public void Add(ByteString aByteString)
        {
            Recreate_Array(FLength + aByteString.Length);
            uint ind = FLength;
            for (int i = 0; i < aByteString.Length; i++)
            {
                FArray[ind + i] = aByteString.FArray[i];
                FLength++;
            }
        }

        /// <summary>
        /// Copies through the source's indexer and stops at its Length, so a short source adds
        /// fewer than count bytes.
        /// </summary>
        public void Add(ByteString aByteString, int startindex, int count)
        {
            Recreate_Array((uint)(FLength + count));
            uint ind = FLength;
            for (int i = 0; i < count; i++)
            {
                if ((startindex + i) >= (aByteString.Length))
                    return;
                FArray[ind + i] = aByteString[startindex + i];
                FLength++;
            }
        }

        /// <summary>
        /// Returns null when startindex is past Length, an empty array when it equals Length, and
        /// otherwise a copy clipped at the end: Length 6, SubArray(4, 5) returns 2 bytes.
        /// </summary>
        public byte[] SubArray(int startindex, int count) //substring
        {
            byte[] aArr = null;
            if (startindex > FLength)
                return aArr;
            if ((startindex + count) > FLength)
                aArr = new byte[FLength - startindex];
            else
                aArr = new byte[count];
            for (int i = 0; i < aArr.Length; i++)
                aArr[i] = FArray[startindex + i];

            return aArr;
        }

        /// <summary>
        /// Clips like SubArray, but a start past Length yields an empty string, and each byte
        /// becomes the char with the same code (0..255) instead of being decoded.
        /// </summary>
        public string SubString(int startindex, int count)
        {
            var result = new StringBuilder("");
            if (startindex > FLength)
                return result.ToString();
            uint lcount = (uint) count;
            if ((startindex + count) > FLength)
                lcount = (uint) (FLength - startindex);
            for (int i = 0; i < lcount; i++)
                result.Append((char) FArray[startindex + i]);

            return result.ToString();
        }

        /// <summary>
        /// Returns null for a start past Length; the result is allocated with capacity count even
        /// when clipping copies fewer bytes.
        /// </summary>
        public ByteString SubByteString(int startindex, int count)
        {
            if (startindex > FLength)
                return null;
            var result = new ByteString((uint) count);
            uint lcount = (uint) count;
            if ((startindex + count) > FLength)
                lcount = (uint) (FLength - startindex);
            for (int i = 0; i < lcount; i++)
                result.Add(FArray[startindex + i]);
            return result;
        }

        public void Insert(byte[] aArray, int startindex1, int startindex2, int count)
        {
        }

        public void Insert(string aString, int startindex1, int startindex2, int count)
        {
        }

        public void Insert(byte aByte, int startindex1, int startindex2, int count)
        {
        }

        public void Clear()
        {
            // Only the logical length is reset; the array and its capacity are kept.
            FLength = 0;
        }

        /// <summary>
        /// Compares length, then every live byte; capacity and bytes past the end are ignored.
        /// </summary>
        public bool IsEqual(ByteString aByteString)
        {
            if (Length != aByteString.Length)
                return false;
            for (int i = 0; i < Length; i++)
            {
                if (this[i] != aByteString[i])
                    return false;
            }
            return true;
        }


        /// <summary>
        /// Overwrites only the first occurrence in place, and only when both patterns have the same
        /// length, so Length never changes.
        /// </summary>
        public bool Replace(ByteString search_pattern, ByteString new_pattern)
        {
            if (search_pattern.Length != new_pattern.Length)
                return false;
            int i = IndexOf(search_pattern);
            if (i == -1)
                return false;
            for (int j = 0; j < new_pattern.Length; j++)
                FArray[i + j] = new_pattern[j];
            return true;
        }


        /// <summary>
        /// Overwrites from index onward but stops at Length, so it never appends; -1 is ignored so
        /// an IndexOf result can be passed straight in.
        /// </summary>
        public void Replace(int index, ByteString new_pattern)
        {
            if (index == -1)
                return;
            for (int j = 0; j < new_pattern.Length; j++)
            {
                if ((j + index) >= FLength)
                    return;
                FArray[index + j] = new_pattern[j];
            }
        }


        /// <summary>
        /// Bit n lives in byte n / 8 at position n % 8, least significant first: bit 10 is byte 1,
        /// mask 0x04. Returns 0 or 1, and 0 for bits beyond Length.
        /// </summary>
        public byte GetBitValue(uint Bit_Number) // из bytestring получить значение бита
        {
            uint Byte_Number = Bit_Number/8;
            if (Byte_Number >= FLength)
                return 0;
            byte result = (byte) (FArray[Byte_Number] & (byte) (1 << (int) (Bit_Number%8)));
            if (result > 0)
                result = 1;
            return result;
        }

        /// <summary>
        /// Same bit numbering as GetBitValue; any nonzero Bit sets and zero clears. Neither Length
        /// nor capacity is checked, so the byte must already exist in FArray.
        /// </summary>
        public void SetBitValue(uint Bit_Number, byte Bit)
        {
            // в bytestring установить бит
            uint Byte_Number = Bit_Number/8;
            if (Bit > 1)
                Bit = 1;
            if (Bit > 0)
                FArray[Byte_Number] = (byte) (FArray[Byte_Number] | (byte) (1 << (int) (Bit_Number%8)));
            else
                FArray[Byte_Number] = (byte) (FArray[Byte_Number] & (byte) ~(1 << (int) (Bit_Number%8)));
        }

        /// <summary>
        /// Sums each element's Length as uint; an empty list gives 0.
        /// </summary>
        public static uint SizeOfByteStringList(List<ByteString> aList)
        {
            uint result = 0;
            for (int i = 0; i < aList.Count; i++)
                result += aList[i].Length;
            return result;
        }
    }
}
