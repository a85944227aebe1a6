//
// des codes for c#
//
using System.Runtime.InteropServices;

namespace Quarerio.Common.Shared
{
    /// <summary>
    /// Single-block DES on 8-byte blocks. Init must run first; the key schedule kept in _initSeed
    /// is copied for every block, so one Init serves any number of blocks.
    /// </summary>
    public class DES_ENC
    {
        // для работы в рамках visual studio, где c#
        
        // структура, которая по байтам имеет разложение на ulong


        /// <summary>
        /// для отображения
        /// </summary>
        private class strull
        {
            private ulong _n;
            private byte[] _str = new byte[8];

            public byte[] str
            {
                get { return _str; }
                set { _str = value; _n = System.BitConverter.ToUInt64(_str, 0);  }
            }

            public ulong n
            {
                // The getter rereads _str because callers fill str in place through the returned
                // array, which bypasses the setter. The array must hold 8 bytes.
                get { _n = System.BitConverter.ToUInt64(_str, 0); return _n; }
                set { _n = value; _str = System.BitConverter.GetBytes(_n); }
            }
        }

        // структура, которая по байтам имеет разложение на 2 целых числа: старшее и младшее
        // структура используется в инициализации полей
        [StructLayout(LayoutKind.Explicit)]  // объединение полей структур в памяти
        private class hilo
        {
            /// <summary>
            /// _l overlaps _i0 and _i1, so on little-endian machines _i0 is the low and _i1 the
            /// high 32 bits. The array _i is the working copy: the l getter copies it into the
            /// overlapped fields before reading and the setter copies back, so code may write i[0]
            /// and i[1] and then read l.
            /// </summary>
            [FieldOffset(0)]
            private ulong _l;
            [FieldOffset(0)]
            private uint _i0;
            [FieldOffset(4)]
            private uint _i1;
            [FieldOffset(8)]
            private uint[] _i = new uint[2];

            public ulong l
            {
                get 
                {
                    _i0 = _i[0];
                    _i1 = _i[1];
                    return _l;
                }
                set 
                {
                    _l = value; 
                    _i[0] = _i0;
                    _i[1] = _i1;
                }
            }

            public uint[] i
            {
                get { return _i; }
                set
                {
                    _i = value;
                    _i0 = _i[0];
                    _i1 = _i[1];
                }
            }
        }
        //структура, которая содержит начальные данные о ключе, т е инициализирует и 
        // задает ключ на подстановку.
        private delegate ulong key_func_delegate(ref seed _seed);  // ВНИМАНИЕ, С ССЫЛКАМИ
        private  struct seed
        {
            public uint left;
            public uint right;
            /* Round sequence index inside the seed */
            public uint i;
        }


        private DES_ENC.seed _initSeed;


        // ДАЛЬШЕ БЕГУТ ФУНКЦИИ, ДОБАВЛЕН ОПЕРАТОР fixed В МЕСТЕ ВЗЯТИЯ АДРЕСА ЭЛЕМЕНТА МАССИВА, т.к. где-то
        // используются указатели на обрабатываемые массивы
        // Каждой функции соответствует свой тип указателя. Это следует понимать следующим образом: функции
        // не просто вычисляют различные значения, но еще и обращаются к массиву sor/rez/user_key, а они встречены
        // при объявлении методов в программе на с# с атрибутом unsafe. Это значит, что программное обработка через указатели
        // буфера (массива байт) будет признана программой небезопасной.
        private unsafe ulong str2ull(byte* str)
        {
            ulong s;

            
            strull st = new strull();
            for (int i = 0; i < 8; i++)
            {
                // Bytes go in reversed, so on little-endian machines str[0] becomes the most
                // significant byte and a block is read big-endian. Exactly 8 bytes are read.
                st.str[i] = str[7 - i];
            }
            s = st.n;
            
            return s;
        }

        private unsafe void ull2str(ulong ll, byte* str)
        {
             
            strull st = new strull();
            st.n = ll;
            for (int i = 0; i < 8; i++)
            {
                // Inverse of str2ull: the most significant byte lands in str[0].
                str[i] = st.str[7 - i];
            }
        }

        private ulong permutate(ulong T, sbyte[] table, int size_src, int size_dest)
        {
            int i = 0;
            int _off;
            hilo T1 = new hilo();
            hilo TRez = new hilo();

            T1.l = T;
            TRez.l = 0;
            // Table entries are 1-based bit positions counted from the top of a size_src-bit
            // value; size_src - table[i] turns them into shifts from bit 0. Output fills the low
            // size_dest bits, high word first: for size_dest 56, _off runs 8 to 63, giving 24 bits
            // to i[1] and 32 to i[0]. An entry of 0 reads bit size_src, which every caller leaves
            // zero, so it yields a 0 bit.
            for(i = 0, _off = 64 - size_dest; i < size_dest; i++, _off++)
                {
                    int idx = size_src - table[i];
                    TRez.i[_off < 32 ? 1 : 0] <<= 1;
                    TRez.i[_off < 32 ? 1 : 0] |= ((T1.i[idx >> 5] >> (idx & 31)) & 1);
                }
            return TRez.l;
        }

        public void Init(byte[] user_key)
        {
            _initSeed = new seed();
            key_init(user_key, ref _initSeed);
        }
                
        private unsafe void key_init(byte[] user_key, ref seed _seed)
        {
            // user_key must hold at least 8 bytes; only the first 8 are read.
            fixed (byte* ptr_user_key = user_key)
            {
                ulong tT;

                tT = str2ull(ptr_user_key);
                tT = permutate(tT, pc1_tab, 64, 56);

                // PC1 leaves 56 bits: the top 28 form the left half, the low 28 the right half,
                // and the round count restarts at 0.
                _seed.left = (uint)(tT >> 28);
                _seed.right = (uint)(tT & 0xfffffff);

                _seed.i = 0;
            }
        }

        private ulong key_enc(ref seed _seed)
        {
            uint tt;
            hilo TRez = new hilo();

            // Rotate left within 28 bits: tt >> 28 brings back the bits pushed past bit 27. Shifts
            // are at most 2, so tt stays within 30 bits. The 16 shift_tab entries sum to 28, a
            // full turn.
            tt = _seed.left << shift_tab[_seed.i];
            _seed.left = (tt | (tt >> 28)) & (0xfffffff);

            tt = _seed.right << shift_tab[_seed.i];
            _seed.right = (tt | (tt >> 28)) & (0xfffffff);

            _seed.i++;
            // The halves sit at bits 0-27 and 32-59 with a 4-bit gap, which is why size_src is 60
            // and the PC2 positions for the right half run from 33 to 60.
            TRez.i[0] = (_seed.right);
            TRez.i[1] = (_seed.left);

            return permutate(TRez.l, pc2_tab, 56 + 4, 64);
        }

        /// <summary>
        /// Walks the encryption schedule backwards. After 16 encode rounds the halves have turned a
        /// full 28 bits, so the first decode key uses them unrotated (shift_tab2 starts at 0) and
        /// each later entry undoes shift_tab in reverse order. x &lt;&lt; 28 | x keeps only 4 low
        /// bits above bit 27, enough because no shift exceeds 2.
        /// </summary>
        private ulong key_dec(ref seed _seed)
        {
            hilo TRez = new hilo();

            /* no warnings with it! Shift left for encode and shift right for decode */
            _seed.left = ((_seed.left << 28 | _seed.left) >> shift_tab2[_seed.i]) & 0xfffffff;
            _seed.right = ((_seed.right << 28 | _seed.right) >> shift_tab2[_seed.i]) & 0xfffffff;

            _seed.i++;
            TRez.i[0] = _seed.right;
            TRez.i[1] = _seed.left;

            return permutate(TRez.l, pc2_tab, 56 + 4, 64);
        }

        private uint f(uint R, ulong K)
        {
            ulong T;
            uint rez = 0, i;

            strull Rr = new strull();

            // bs_tab expands R into eight 6-bit groups, one per byte with the top two bits 0; K
            // from pc2_tab has the same layout, so after the XOR every byte is one 6-bit S-box
            // input.
            T = permutate(R, bs_tab, 32, 64);
            Rr.n =  T ^ K;

            for (i = 0; i < 4; i++)
            {
                /* Each byte from seed_block used as address in sbox table */
                /* therefore, sizeof(sbox) is equvivalent to 256 and have */
                /* an index shift left 6 times -- this done so as */
                /* 6-bit block are used to address 4-bit block */
                rez <<= 8;
                // Each 64-entry quarter of sbox packs two S-boxes, high nibble for one byte of the
                // pair and low nibble for the other. On little-endian machines Rr.str[7] is the
                // most significant byte, so i = 0 takes the top two bytes and ends in the top byte
                // of rez.
                rez |= (sbox[((i << 6) & 0xff) | Rr.str[(7 - (i << 1))]] & 0xf0u);
                rez |= (sbox[((i << 6) & 0xff) | Rr.str[(6 - (i << 1))]] & 0x0fu);
            }

            // size_dest 32 keeps the result in the low word, so the cast to uint loses nothing.
            return (uint)permutate(rez, fp_tab, 32, 32);
        }

        private unsafe void des_crypt(byte* text, key_func_delegate key_func)
        {
            ulong T;
            uint L0, R0, F;
            hilo TRez = new hilo();
            int i;

            seed s;
            // Copying the struct starts every block at round 0 and leaves _initSeed untouched;
            // passing the copy by ref lets each key_func call advance it.
            s = _initSeed;

            T = str2ull(text);
            
            TRez.l = permutate(T, ip_tab1, 64, 64);
            R0 = TRez.i[0];
            L0 = TRez.i[1]; 

            // Fifteen rounds swap the halves and the sixteenth below does not, so L0 ends as R16
            // and R0 as L16, the order ip_tab2 expects. key_func runs 16 times, as many as
            // shift_tab allows.
            for (i = 0; i < 15; i++)
            {
                F = R0;
                
                R0 = L0 ^ f(R0, key_func(ref s));
                
                
                L0 = F;
            }
            L0 = L0 ^ f(R0, key_func(ref s));
            
            TRez.i[0] = (R0);
            TRez.i[1] = (L0);

            // The result overwrites the same 8 bytes, so both directions work in place.
            ull2str(permutate(TRez.l, ip_tab2, 64 , 64), text);
        }
                
        /// <summary>
        /// The pointer must address 8 writable bytes that stay pinned for the call.
        /// </summary>
        public unsafe void des_encrypt(byte* ptext)
        {
            des_crypt(ptext, key_enc);
        }

        public unsafe void des_encrypt(byte[] text)
        {

            // Pins the array for the call; it must hold at least 8 bytes and only the first 8 are
            // processed, so longer data needs one call per block.
            fixed (byte* ptext = text)
            {
                des_crypt(ptext, key_enc);
            }
        }

        public unsafe void des_decrypt(byte* ptext)
        {
            des_crypt(ptext, key_dec);
        }

        public unsafe void des_decrypt(byte[] text)
        {
            fixed (byte* ptext = text)
            {
                des_crypt(ptext, key_dec);
            }
         }

        /* IP permutation table */
        private sbyte[] ip_tab1 = { 58, 50, 42, 34, 26, 18, 10, 2, 60, 52,
            44, 36, 28, 20, 12, 4, 62, 54, 46, 38, 30, 22, 14, 6, 64, 56, 48,
            40, 32, 24, 16, 8, 57, 49, 41, 33, 25, 17, 9, 1, 59, 51, 43, 35,
            27, 19, 11, 3, 61, 53, 45, 37, 29, 21, 13, 5, 63, 55, 47, 39, 31,
            23, 15, 7 };
        /* IP reverse permutation table */
        private sbyte[] ip_tab2 ={ 40, 8, 48, 16, 56, 24, 64, 32, 39,
            7, 47, 15, 55, 23, 63, 31, 38, 6, 46, 14, 54, 22, 62, 30, 37, 5,
            45, 13, 53, 21, 61, 29, 36, 4, 44, 12, 52, 20, 60, 28, 35, 3,
            43, 11, 51, 19, 59, 27, 34, 2, 42, 10, 50, 18, 58, 26, 33, 1,
            41, 9, 49, 17, 57, 25 };
        /* Compress permutation table */
        private sbyte[] pc1_tab = { 57, 49, 41, 33, 25, 17, 9, 1, 58,
        50, 42, 34, 26, 18, 10, 2, 59, 51, 43, 35, 27, 19, 11, 3, 60, 52,
        44, 36, 63, 55, 47, 39, 31, 23, 15, 7, 62, 54, 46, 38, 30, 22,
        14, 6, 61, 53, 45, 37, 29, 21, 13, 5, 28, 20, 12, 4 };
        /* Shift table for key encode */
        private sbyte[] shift_tab = { 1, 1, 2, 2, 2, 2, 2, 2, 1,
        2, 2, 2, 2, 2, 2, 1};
        /* Shift table for key decode */
        private sbyte[] shift_tab2 = { 0, 1, 2, 2, 2, 2, 2, 2, 1,
        2, 2, 2, 2, 2, 2, 1};
        /* This table is outraged, so because pc2 does not give */
        /* needed block: 64 bits instand of 48 */
        private sbyte[] pc2_tab = {  0,  0, 14,  5, 17, 11, 24, 1,
        0,  0,  3, 10, 28, 15,  6, 21,
        0,  0, 23,  8, 19, 12,  4, 26,
        0,  0, 16,  2,  7, 27, 20, 13,
        0,  0, 45, 59, 56, 35, 41, 51,
        0,  0, 34, 52, 44, 55, 49, 37,
        0,  0, 48, 57, 53, 43, 60, 38,
        0,  0, 50, 36, 46, 54, 40, 33};
        /* Bs permutation */
        private sbyte[] bs_tab = {
        0,  0, 32,  5,  1,  2,  3,  4,
        0,  0,  4,  9,  5,  6,  7,  8,
        0,  0,  8, 13,  9, 10, 11, 12,
        0,  0, 12, 17, 13, 14, 15, 16,
        0,  0, 16, 21, 17, 18, 19, 20,
        0,  0, 20, 25, 21, 22, 23, 24,
        0,  0, 24, 29, 25, 26, 27, 28,
        0,  0, 28,  1, 29, 30, 31, 32};

        /* Standart des sbox */
        private byte[] sbox = {239, 65, 216, 30, 38, 251, 179, 132, 57, 167, 98, 205, 92, 144, 5, 122, 3, 253, 116, 71, 239, 34, 216, 30, 172, 96, 193, 186, 150, 89, 59, 133, 64, 30, 231, 139, 218, 100, 45, 177, 245, 200, 156, 118, 57, 163, 82, 15, 253, 200, 138, 33, 67, 159, 20, 114, 91, 182, 55, 236, 160, 5, 110, 217, 167, 13, 158, 227, 96, 54, 249, 90, 17, 210, 200, 117, 187, 76, 36, 143, 221, 120, 11, 149, 54, 79, 96, 163, 36, 135, 82, 236, 193, 186, 254, 25, 218, 102, 73, 144, 140, 251, 55, 13, 191, 17, 35, 206, 85, 162, 232, 116, 19, 175, 208, 6, 106, 145, 141, 120, 73, 244, 229, 59, 188, 87, 34, 206, 44, 193, 74, 31, 121, 162, 182, 104, 128, 93, 51, 244, 222, 7, 229, 155, 234, 191, 36, 194, 71, 124, 217, 21, 86, 1, 253, 174, 48, 155, 131, 104, 73, 46, 31, 181, 162, 216, 124, 131, 247, 144, 196, 90, 97, 61, 11, 230, 180, 131, 194, 124, 25, 229, 47, 218, 107, 254, 1, 151, 166, 64, 88, 61, 77, 178, 40, 228, 246, 15, 139, 209, 58, 201, 147, 126, 85, 160, 108, 23, 209, 15, 189, 120, 74, 147, 23, 164, 236, 53, 86, 203, 32, 254, 137, 98, 23, 75, 180, 209, 201, 60, 126, 226, 160, 246, 106, 141, 15, 83, 149, 40, 98, 177, 222, 135, 20, 74, 168, 125, 159, 92, 9, 240, 227, 37, 54, 203};

        private sbyte[] fp_tab = {16, 7, 20,  21, 29, 12, 28, 17, 1,  15, 23,  26, 5,  18, 31, 10, 2,  8, 24,  14, 32, 27, 3,  9, 19, 13, 30, 6,  22, 11, 4, 25};
    }
}
