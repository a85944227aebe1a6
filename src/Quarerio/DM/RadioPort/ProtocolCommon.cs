using System;

namespace Quarerio.DM.RadioPort
{
    /// <summary>Общие для сервера и клиента процедуры и функции протокола обмена</summary>
    public static class ProtocolCommon
    {
        /// <summary>Установить размер массива</summary>
        /// <typeparam name="T">Тип массива</typeparam>
        /// <param name="array">Массив</param>
        /// <param name="maxSize">необходимый размер массива</param>
        public static void SetArrayMaxSize<T>(ref T[] array, int maxSize)
        {
            // The array is only ever shrunk. A null array or one no longer than maxSize is left
            // untouched; otherwise a new array keeps the first maxSize elements.
            if (array == null)
                return;
            if (array.Length <= maxSize)
                return;
            T[] array1 = new T[maxSize];
            Array.Copy(array, array1, maxSize);
            array = array1;
        }

        #region GetMask... - Формирование бит-масок из массива параметров
        /// <summary>Вычислить бит-маску для массива структур параметров 2-х позиционных сигналов</summary>
        /// <param name="paramsTS">Массив структур параметров 2-х позиционных сигналов</param>
        /// <returns>Бит-маска</returns>
        public static uint GetMaskTS(ParamsTS[] paramsTS)
        {
            uint mask = 0;
            if (paramsTS != null)
                for (int i = 0; i < paramsTS.Length; i++)
                {
                    // Number n maps to bit n-1; Numbers outside 1..32 are dropped and duplicates
                    // merge through the OR. Subtraction binds tighter than <<, so the shift is by
                    // Number - 1. Example: Numbers 1 and 3 give 0x5. For Number 32 the int shift
                    // is negative, and the uint cast keeps it as 0x80000000.
                    if (paramsTS[i].Number > 0 && paramsTS[i].Number <= 32)
                        mask |= (uint)(1 << paramsTS[i].Number - 1);
                }
            return mask;
        }

        /// <summary>Вычислить массив параметров 2-х позиционных сигналов по входной бит-маске</summary>
        /// <param name="mask">Входная бит-маска</param>
        /// <returns>Массив структур параметров 2-х позиционных сигналов</returns>
        public static ParamsTS[] GetParamsTS(uint mask)
        {
            // A full 32-slot array is filled from the front in ascending channel order, then
            // trimmed to the count found. Only Number is set; other fields keep defaults. Example:
            // mask 0x5 gives channels 1 and 3; mask 0 gives an empty array.
            int len = 32;
            ParamsTS[] paramsTS = new ParamsTS[len];
            int index = 0;
            for (int i = 0; i < len; i++)
            {
                // For i = 31 the int shift is negative, but uint & int is evaluated as long, so
                // bit 31 is still tested correctly.
                if ((mask & (1 << i)) != 0)
                {
                    paramsTS[index].Number = ((byte)(i + 1));
                    index++;
                }
            }
            SetArrayMaxSize<ParamsTS>(ref paramsTS, index);
            return paramsTS;
        }

        /// <summary>Вычислить бит-маску для массива структур параметров измерения времени интервалов</summary>
        /// <param name="paramsTIR">Массив структур параметров измерения времени интервалов</param>
        /// <returns>Бит-маска</returns>
        public static uint GetMaskTIR(ParamsTIR[] paramsTIR)
        {
            uint mask = 0;
            if (paramsTIR != null)
                for (int i = 0; i < paramsTIR.Length; i++)
                {
                    // Same mapping as for two-position signals: Number n to bit n-1, Numbers
                    // outside 1..32 dropped.
                    if (paramsTIR[i].Number > 0 && paramsTIR[i].Number <= 32)
                        mask |= (uint)(1 << paramsTIR[i].Number - 1);
                }
            return mask;
        }

        /// <summary>Вычислить массив параметров измерения времени интервалов по входной бит-маске</summary>
        /// <param name="mask">Входная бит-маска</param>
        /// <returns>Массив структур параметров измерения времени интервалов</returns>
        public static ParamsTIR[] GetParamsTIR(uint mask)
        {
            // Same scheme as GetParamsTS: 32 slots, ascending order, trimmed to the set bits.
            int len = 32;
            ParamsTIR[] paramsTIR = new ParamsTIR[len];
            int index = 0;
            for (int i = 0; i < len; i++)
            {
                if ((mask & (1 << i)) != 0)
                {
                    paramsTIR[index].Number = ((byte)(i + 1));
                    index++;
                }
            }
            SetArrayMaxSize<ParamsTIR>(ref paramsTIR, index);
            return paramsTIR;
        }

        /// <summary>Вычислить бит-маску для массива структур параметров измерения температуры</summary>
        /// <param name="paramsTIT">Массив структур параметров измерения температуры</param>
        /// <returns>Бит-маска</returns>
        public static ushort GetMaskTIT(ParamsTIT[] paramsTIT)
        {
            ushort mask = 0;
            if (paramsTIT != null)
                for (int i = 0; i < paramsTIT.Length; i++)
                {
                    // Only Numbers 1..16 fit the 16-bit mask; others are dropped.
                    if (paramsTIT[i].Number > 0 && paramsTIT[i].Number <= 16)
                        mask |= (ushort)(1 << paramsTIT[i].Number - 1);
                }
            return mask;
        }

        /// <summary>Вычислить массив параметров измерения температуры по входной бит-маске</summary>
        /// <param name="mask">Входная бит-маска</param>
        /// <returns>Массив структур параметров измерения температуры</returns>
        public static ParamsTIT[] GetParamsTIT(ushort mask)
        {
            // There are 16 slots to match the 16-bit mask; trimmed to the set bits.
            const int len = 16;
            ParamsTIT[] paramsTIT = new ParamsTIT[len];
            int index = 0;
            for (int i = 0; i < len; i++)
            {
                if ((mask & (1 << i)) != 0)
                {
                    paramsTIT[index].Number = ((byte)(i + 1));
                    index++;
                }
            }
            SetArrayMaxSize<ParamsTIT>(ref paramsTIT, index);
            return paramsTIT;
        }
        #endregion

        #region GetMask...,GetEnabled...
        /// <summary>Вычислить количество 2-х позиционных сигналов, установленных в входной бит-маске</summary>
        /// <param name="mask">Входная бит-маска</param>
        /// <returns>Массив включенных 2-х позиционных сигналов</returns>
        public static EnabledTS[] GetEnabledTS(uint mask)
        {
            // Same scheme as GetParamsTS; it yields the channel list decoded from a two-position
            // mask reply.
            int len = 32;
            EnabledTS[] enabledTS = new EnabledTS[len];
            int index = 0;
            for (int i = 0; i < len; i++)
            {
                if ((mask & (1 << i)) != 0)
                {
                    enabledTS[index].Number = ((byte)(i + 1));
                    index++;
                }
            }
            SetArrayMaxSize<EnabledTS>(ref enabledTS, index);
            return enabledTS;
        }

        /// <summary>Вычислить бит-маску для входного массива включенных 2-х позиционных сигналов</summary>
        /// <param name="enabledTS">Входной массив включенных 2-х позиционных сигналов</param>
        /// <returns>Бит-маска</returns>
        public static uint GetMaskTS(EnabledTS[] enabledTS)
        {
            uint mask = 0;
            if (enabledTS != null)
                for (int i = 0; i < enabledTS.Length; i++)
                {
                    // Bits are added rather than ORed, so the mask matches the channel set only
                    // when each Number appears once. Two entries with Number 2 give 4, which reads
                    // back as channel 3.
                    if ((enabledTS[i].Number > 0) && (enabledTS[i].Number <= 32))
                        mask += (uint)(1 << enabledTS[i].Number - 1);
                }
            return mask;
        }

        /// <summary>Вычислить бит-маску для входного массива включенных ТУ</summary>
        /// <param name="enabledTU">Входной массив включенных ТУ</param>
        /// <returns>Бит-маска</returns>
        public static ushort GetMaskTU(EnabledTU[] enabledTU)
        {
            ushort mask = 0;
            if (enabledTU != null)
                for (int i = 0; i < enabledTU.Length; i++)
                {
                    // Bits are added, so each Number must appear only once. Only 1..16 fit the
                    // 16-bit mask.
                    if ((enabledTU[i].Number > 0) && (enabledTU[i].Number <= 16))
                        mask += (ushort)(1 << enabledTU[i].Number - 1);
                }
            return mask;
        }

        /// <summary>Вычислить бит-маску для массива структур параметров ТУ</summary>
        /// <param name="paramsTU">Массив структур параметров ТУ</param>
        /// <returns>Бит-маска</returns>
        public static ushort GetMaskTU(ParamsTU[] paramsTU)
        {
            ushort mask = 0;
            if (paramsTU != null)
                for (int i = 0; i < paramsTU.Length; i++)
                {
                    // Numbers 1..16 map to bits 0..15; duplicates merge through the OR.
                    if (paramsTU[i].Number > 0 && paramsTU[i].Number <= 16)
                        mask |= (ushort)(1 << paramsTU[i].Number - 1);
                }
            return mask;
        }

        /// <summary>Вычислить массив параметров ТУ по входной бит-маске</summary>
        /// <param name="mask">Входная бит-маска</param>
        /// <returns>Массив структур параметров ТУ</returns>
        public static ParamsTU[] GetParamsTU(ushort mask)
        {
            // There are 16 slots to match the 16-bit mask, filled in ascending order and trimmed.
            const int len = 16;
            ParamsTU[] paramsTU = new ParamsTU[len];
            int index = 0;
            for (int i = 0; i < len; i++)
            {
                if ((mask & (1 << i)) != 0)
                {
                    paramsTU[index].Number = ((byte)(i + 1));
                    index++;
                }
            }
            SetArrayMaxSize<ParamsTU>(ref paramsTU, index);
            return paramsTU;
        }

        /// <summary>Вычислить массив включенных ТУ по входной бит-маске</summary>
        /// <param name="mask">Входная бит-маска</param>
        /// <returns>Массив включенных ТУ</returns>
        public static EnabledTU[] GetEnabledTU(ushort mask)
        {
            // Same scheme as GetParamsTU; used to turn the 16-bit mask of a remote-control list
            // reply into channel numbers.
            const int len = 16;
            EnabledTU[] enabledTU = new EnabledTU[len];
            int index = 0;
            for (int i = 0; i < len; i++)
            {
                if ((mask & (1 << i)) != 0)
                {
                    enabledTU[index].Number = ((byte)(i + 1));
                    index++;
                }
            }
            SetArrayMaxSize<EnabledTU>(ref enabledTU, index);
            return enabledTU;
        }

        /// <summary>Вычислить бит-маску для входного массива значений 2-х позиционных сигналов</summary>
        /// <param name="valueTS">Входной массив значений 2-х позиционных сигналов</param>
        /// <returns>Бит-маска</returns>
        public static uint GetMaskTS(ValueTS[] valueTS)
        {
            uint mask = 0;
            if (valueTS != null)
                for (int i = 0; i < valueTS.Length; i++)
                {
                    // Only entries whose Value is true set a bit. False entries and Numbers
                    // outside 1..32 add nothing, and each Number must appear once because bits are
                    // added.
                    if (valueTS[i].Value && (valueTS[i].Number > 0) && (valueTS[i].Number <= 32))
                        mask += (uint)(1 << valueTS[i].Number - 1);
                }
            return mask;
        }

        /// <summary>Вычислить бит-маску для входного массива значений телесигналов</summary>
        /// <param name="valueTU">Входной массив значений телесигналов</param>
        /// <returns>Бит-маска</returns>
        public static byte GetMaskTU(ValueTU[] valueTU)
        {
            byte mask = 0;
            if (valueTU != null)
                for (int i = 0; i < valueTU.Length; i++)
                {
                    // The result is one byte, so only channels 1..8 are kept. This matches the
                    // one-byte output bitmap DecodePollStateRP reads.
                    if (valueTU[i].Value && (valueTU[i].Number > 0) && (valueTU[i].Number <= 8))
                        mask += (byte)(1 << valueTU[i].Number - 1);
                }
            return mask;
        }
        #endregion
    }
}
