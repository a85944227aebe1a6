/*
 * Converts between lists of numbered channels and bit masks: channel number n maps to bit n-1,
 * with 32 bits for TS and TIR and 8 bits for TU and TIT. The packing methods skip numbers outside
 * those ranges, and a null list gives 0. The unpacking methods scan bits from low to high into a
 * full-size array, fill only Number, and then trim the array with SetArrayMaxSize. This gives
 * entries in ascending number order, and mask 0 gives an empty array.
 */
namespace Quarerio.DM.UK
{
    using System;

    public static class ProtocolCommon
    {
        /// <summary>
        /// Округлить массив с указанием заполненного кол-ва.
        /// </summary>
        /// <param name="array">Массив.</param>
        /// <param name="maxSize">Кол-во заполененных элементов.</param>
		public static void SetArrayMaxSize<T>(ref T[] array, int maxSize)
        {
             // Null arrays and arrays no longer than maxSize are left as they are. Otherwise the
             // reference is replaced by a new array holding the first maxSize elements: 32 slots
             // with size 3 become 3 elements, and size 0 becomes an empty array.
             if (array == null || array.Length <= maxSize) return;
             T[] newArray = new T[maxSize];
             Array.Copy(array, newArray, maxSize);
             array = newArray;
        }


        /// <summary>
        /// Упаковать в число информацию о масках ТС.
        /// </summary>
        public static uint GetMaskTS(ParamsTS[] paramsTS)
        {
            uint result = 0;
            if (paramsTS != null)
            {
                for (int i = 0; i < paramsTS.Length; i++)
                {
                    // Number 1 sets bit 0 and Number 32 sets bit 31; 0 and values above 32 are
                    // dropped. With |=, a repeated number sets its bit only once.
                    if (paramsTS[i].Number > 0 && paramsTS[i].Number <= 32)
                        result |= (uint)(1 << (paramsTS[i].Number - 1));
                }
            }
            return result;
        }


        /// <summary>
        /// Распаковать массив параметров ТС 
        /// </summary>
        public static ParamsTS[] GetParamsTS(uint mask)
        {
            int maxNumber = 32;
            ParamsTS[] arrayTS = new ParamsTS[maxNumber];
            int size = 0;
            for (int i = 0; i < maxNumber; i++)
            {
                // Bit i becomes channel i+1 in the next free slot, so mask 0x05 gives numbers 1
                // and 3 in slots 0 and 1.
                if ((mask & (1 << i)) != 0)
                {
                    arrayTS[size].Number = (byte)(i + 1);
                    size++;
                }
            }
            // Trims the 32 slots down to the filled count, so Length equals the number of set
            // bits.
            SetArrayMaxSize(ref arrayTS, size);
            return arrayTS;
        }


        /// <summary>
        /// Упаковать в число информацию о масках ТИР.
        /// </summary>
        public static uint GetMaskTIR(ParamsTIR[] paramsTIR)
        {
            uint result = 0;
            if (paramsTIR != null)
            {
                for (int i = 0; i < paramsTIR.Length; i++)
                {
                    // Same mapping as the TS packer, with its own 32-bit range.
                    if (paramsTIR[i].Number > 0 && paramsTIR[i].Number <= 32)
                        result |= (uint)(1 << (paramsTIR[i].Number - 1));
                }
            }
            return result;
        }


        /// <summary>
        /// Распаковать массив параметров ТИР 
        /// </summary>
        public static ParamsTIR[] GetParamsTIR(uint mask)
        {
            int maxNumber = 32;
            ParamsTIR[] arrayTIR = new ParamsTIR[maxNumber];
            int size = 0;
            for (int i = 0; i < maxNumber; i++)
            {
                if ((mask & (1 << i)) != 0)
                {
                    // Only Number is filled; the TIR timing fields keep their default values.
                    arrayTIR[size].Number = (byte)(i + 1);
                    size++;
                }
            }
            SetArrayMaxSize(ref arrayTIR, size);
            return arrayTIR;
        }


        /// <summary>
        /// Упаковать в число информацию о масках ТУ.
        /// </summary>
        public static byte GetMaskTU(ParamsTU[] paramsTU)
        {
            byte result = 0;
            if (paramsTU != null)
            {
                for (int i = 0; i < paramsTU.Length; i++)
                {
                    // TU uses an 8-bit mask, so only numbers 1 to 8 count: Number 8 sets 0x80.
                    if (paramsTU[i].Number > 0 && paramsTU[i].Number <= 8)
                        result |= (byte)(1 << (paramsTU[i].Number - 1));
                }
            }
            return result;
        }


        /// <summary>
        /// Распаковать массив параметров ТУ 
        /// </summary>
        public static ParamsTU[] GetParamsTU(byte mask)
        {
            int maxNumber = 8;
            ParamsTU[] arrayTU = new ParamsTU[maxNumber];
            int size = 0;
            for (int i = 0; i < maxNumber; i++)
            {
                if ((mask & (1 << i)) != 0)
                {
                    // Only the low 8 bits are scanned, matching the byte mask.
                    arrayTU[size].Number = (byte)(i + 1);
                    size++;
                }
            }
            SetArrayMaxSize(ref arrayTU, size);
            return arrayTU;
        }


        /// <summary>
        /// Распаковать массив параметров ТИТ 
        /// </summary>
        public static ParamsTIT[] GetParamsTIT(byte mask)
        {
            int maxNumber = 8;
            ParamsTIT[] arrayTIT = new ParamsTIT[maxNumber];
            int size = 0;
            for (int i = 0; i < maxNumber; i++)
            {
                if ((mask & (1 << i)) != 0)
                {
                    // Unpacked TIT entries carry only Number; poll period, ADC limits and shift
                    // time stay at their defaults.
                    arrayTIT[size].Number = (byte)(i + 1);
                    size++;
                }
            }
            SetArrayMaxSize(ref arrayTIT, size);
            return arrayTIT;
        }


        /// <summary>
        /// Упаковать в число информацию о масках ТИТ.
        /// </summary>
        public static byte GetMaskTIT(ParamsTIT[] paramsTIT)
        {
            byte result = 0;
            if (paramsTIT != null)
            {
                for (int i = 0; i < paramsTIT.Length; i++)
                {
                    // Same 1 to 8 rule as GetMaskTU, giving the byte that CommandInit writes after
                    // the TU mask.
                    if (paramsTIT[i].Number > 0 && paramsTIT[i].Number <= 8)
                        result |= (byte)(1 << (paramsTIT[i].Number - 1));
                }
            }
            return result;
        }


        /// <summary>
        /// Распаковать массив EnabledTS 
        /// </summary>
        public static EnabledTS[] GetEnabledTS(uint mask)
        {
            int maxNumber = 32;
            EnabledTS[] arrayTS = new EnabledTS[maxNumber];
            int size = 0;
            for (int i = 0; i < maxNumber; i++)
            {
                // Same scan as GetParamsTS; DecodeStateTS uses this to turn the reply mask into
                // channel numbers.
                if ((mask & (1 << i)) != 0)
                {
                    arrayTS[size].Number = (byte)(i + 1);
                    size++;
                }
            }
            SetArrayMaxSize(ref arrayTS, size);
            return arrayTS;
        }


        /// <summary>
        /// Распаковать массив EnabledTU 
        /// </summary>
        public static EnabledTU[] GetEnabledTU(byte mask)
        {
            int maxNumber = 8;
            EnabledTU[] arrayTU = new EnabledTU[maxNumber];
            int size = 0;
            for (int i = 0; i < maxNumber; i++)
            {
                if ((mask & (1 << i)) != 0)
                {
                    // Eight-bit counterpart used by DecodeStateTU.
                    arrayTU[size].Number = (byte)(i + 1);
                    size++;
                }
            }
            SetArrayMaxSize(ref arrayTU, size);
            return arrayTU;
        }


        /// <summary>
        /// Упаковать в число информацию о масках EnabledTS.
        /// </summary>
        public static uint GetMaskTS(EnabledTS[] enabledTS)
        {
            uint result = 0;
            if (enabledTS != null)
            {
                for (int i = 0; i < enabledTS.Length; i++)
                {
                    // Reverses GetEnabledTS for lists with distinct numbers: numbers 2 and 3 give
                    // 0x06, which unpacks back to 2 and 3.
                    if (enabledTS[i].Number > 0 && enabledTS[i].Number <= 32)
                        result += (uint)(1 << (enabledTS[i].Number - 1));
                }
            }
            return result;
        }


        /// <summary>
        /// Упаковать в число информацию о масках EnabledTU.
        /// </summary>
        public static byte GetMaskTU(EnabledTU[] enabledTU)
        {
            byte result = 0;
            if (enabledTU != null)
            {
                for (int i = 0; i < enabledTU.Length; i++)
                {
                    // Byte counterpart of the EnabledTS packer; numbers outside 1 to 8 are
                    // skipped.
                    if (enabledTU[i].Number > 0 && enabledTU[i].Number <= 8)
                        result += (byte)(1 << (enabledTU[i].Number - 1));
                }
            }
            return result;
        }

        /// <summary>
        /// Упаковать в число информацию о масках ValueTS.
        /// </summary>
        public static uint GetMaskTS(ValueTS[] valueTS)
        {
            uint result = 0;
            if (valueTS != null)
            {
                for (int i = 0; i < valueTS.Length; i++)
                {
                    // Only entries whose Value is true set a bit, so channels that are listed but
                    // false stay 0: TS1 true and TS2 false give 0x01.
                    if (valueTS[i].Value && valueTS[i].Number > 0 && valueTS[i].Number <= 32)
                        result += (uint)(1 << (valueTS[i].Number - 1));
                }
            }
            return result;
        }


        /// <summary>
        /// Упаковать в число информацию о масках ValueTU.
        /// </summary>
        public static byte GetMaskTU(ValueTU[] valueTU)
        {
            byte result = 0;
            if (valueTU != null)
            {
                for (int i = 0; i < valueTU.Length; i++)
                {
                    // Same rule for TU: a bit is set only for entries that are true and numbered 1
                    // to 8.
                    if (valueTU[i].Value && valueTU[i].Number > 0 && valueTU[i].Number <= 8)
                        result += (byte)(1 << (valueTU[i].Number - 1));
                }
            }
            return result;
        }
    }
}
