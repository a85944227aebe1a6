using System;

namespace Quarerio.DM.TMDA.Protocol
{
    /// <summary>
    /// Converts between signal lists and bit masks in which bit i stands for signal number i+1. TS
    /// and TIR masks are 16 bits and TIT masks are 8 bits.
    /// </summary>
    public static class Common
    {
        /// <summary>
        /// Устанавливает максимальный размер массива
        /// </summary>
        public static void SetArrayMaxSize<T>(ref T[] array,
            int maxSize)
        {
            // A null array, or one already no longer than maxSize, is left as it is. Otherwise the
            // first maxSize elements are kept in a new array, and maxSize 0 gives an empty one.
            if (array == null || array.Length <= maxSize)
                return;
            T[] arrayOut = new T[maxSize];
            Array.Copy(array, arrayOut, maxSize);
            array = arrayOut;
        }

        /// <summary>
        /// Преобразование в маску опрашиваемых ТС
        /// </summary>
        /// <param name="paramsTS">Параметры ТС</param>
        /// <returns>маска опроса</returns>
        public static UInt16 GetMaskTS(ParamsTS[] paramsTS)
        {
            UInt16 maskTS = 0;
            if (paramsTS != null)
            {
                for (int i = 0; i < paramsTS.Length; i++)
                {
                    // Numbers outside 1..16 are ignored, and a repeated number sets the same bit
                    // once. For example, numbers 1 and 3 give 0x0005.
                    if (paramsTS[i].Number > 0 && paramsTS[i].Number <= 16)
                        maskTS |= (UInt16)(1 << (paramsTS[i].Number - 1));
                }
            }
            return maskTS;
        }

        /// <summary>
        /// Преобразование из маски опрашиваемых ТС
        /// </summary>
        /// <param name="mask"> маска ТС</param>
        /// <returns>Массив параметров ТС</returns>
        public static ParamsTS[] GetParamsTS(UInt16 mask)
        {
            // Only Number is filled, and the other fields keep their defaults. Entries come out in
            // ascending order, and mask 0x0005 gives numbers 1 and 3.
            ParamsTS[] paramsTS = new ParamsTS[16];
            int cnt = 0;
            for (int i = 0; i < 16; i++)
            {
                if ((mask & (1 << i)) != 0)
                {
                    paramsTS[cnt].Number = (byte)(i + 1);
                    cnt++;
                }
            }
            // Trims the 16-slot array down to the set bits, so a zero mask returns an empty array.
            SetArrayMaxSize<ParamsTS>(ref paramsTS, cnt);
            return paramsTS;
        }

        /// <summary>
        /// Преобразование в маску опрашиваемых ТИР
        /// </summary>
        /// <param name="paramsTIR">Параметры ТИР</param>
        /// <returns>маска опроса</returns>
        public static UInt16 GetMaskTIR(ParamsTIR[] paramsTIR)
        {
            UInt16 maskTIR = 0;
            if (paramsTIR != null)
            {
                for (int i = 0; i < paramsTIR.Length; i++)
                {
                    if (paramsTIR[i].Number > 0 && paramsTIR[i].Number <= 16)
                        maskTIR |= (UInt16)(1 << (paramsTIR[i].Number - 1));
                }
            }
            return maskTIR;
        }

        /// <summary>
        /// Преобразование из маски опрашиваемых ТИР
        /// </summary>
        /// <param name="mask"> маска ТИР</param>
        /// <returns>Массив параметров ТИР</returns>
        public static ParamsTIR[] GetParamsTIR(UInt16 mask)
        {
            // Same scheme as GetParamsTS, applied to TIR.
            ParamsTIR[] paramsTIR = new ParamsTIR[16];
            int cnt = 0;
            for (int i = 0; i < 16; i++)
            {
                if ((mask & (1 << i)) != 0)
                {
                    paramsTIR[cnt].Number = (byte)(i + 1);
                    cnt++;
                }
            }
            SetArrayMaxSize<ParamsTIR>(ref paramsTIR, cnt);
            return paramsTIR;
        }

        /// <summary>
        /// Преобразование из маски опрашиваемых ТИТ
        /// </summary>
        /// <param name="mask"> маска ТИТ</param>
        /// <returns>Массив параметров ТИТ</returns>
        public static ParamsTIT[] GetParamsTIT(byte mask)
        {
            // The TIT mask has 8 bits, so at most 8 entries come out.
            ParamsTIT[] paramsTIT = new ParamsTIT[8];
            int cnt = 0;
            for (int i = 0; i < 8; i++)
            {
                if ((mask & (1 << i)) != 0)
                {
                    paramsTIT[cnt].Number = (byte)(i+ 1);
                    cnt++;
                }
            }
            SetArrayMaxSize<ParamsTIT>(ref paramsTIT, cnt);
            return paramsTIT;
        }

        /// <summary>
        /// Преобразование в маску опрашиваемых ТИT
        /// </summary>
        /// <param name="paramsTIT">Параметры ТИТ</param>
        /// <returns>маска опроса</returns>
        public static byte GetMaskTIT(ParamsTIT[] paramsTIT)
        {
            byte maskTIT = 0;
            if (paramsTIT != null)
            {
                for (int i = 0; i < paramsTIT.Length; i++)
                {
                    // Numbers outside 1..8 are ignored, because they have no bit in a byte mask.
                    if (paramsTIT[i].Number > 0 && paramsTIT[i].Number <= 8)
                        maskTIT |= (byte)(1 << (paramsTIT[i].Number - 1));
                }
            }
            return maskTIT;
        }


        /// <summary>
        /// Преобразование из маски ТС в массив состояния ТС
        /// </summary>
        /// <param name="mask"> маска ТС</param>
        /// <returns>Массив состояний ТС</returns>
        public static EnabledTS[] GetEnabledTS(UInt16 mask)
        {
            // Only Number is set, and entries follow bit order.
            EnabledTS[] enabledTS = new EnabledTS[16];
            int cnt = 0;
            for (int i = 0; i < 16; i++)
            {
                if ((mask & (1 << i)) != 0)
                {
                    enabledTS[cnt].Number = (byte)(i + 1);
                    cnt++;
                }
            }
            SetArrayMaxSize<EnabledTS>(ref enabledTS, cnt);
            return enabledTS;
        }

        /// <summary>
        /// Преобразование состояния ТС в маску
        /// </summary>
        /// <param name="enabledTS">Массив состояния ТС</param>
        /// <returns>Маска состояния ТС</returns>
        public static UInt16 GetMaskTS(EnabledTS[] enabledTS)
        {
            UInt16 mask = 0;
            if (enabledTS != null)
            {
                for (int i = 0; i < enabledTS.Length; i++)
                {
                    // Numbers outside 1..16 are ignored.
                    if (enabledTS[i].Number > 0 && enabledTS[i].Number <= 16)
                        mask += (UInt16)(1 << (enabledTS[i].Number - 1));
                }
            }
            return mask;
        }

        /// <summary>
        /// Преобразование значений ТС в маску
        /// </summary>
        /// <param name="valueTS">Массив значений ТС</param>
        /// <returns>маска</returns>
        public static UInt16 GetMaskTS(ValueTS[] valueTS)
        {
            UInt16 mask = 0;
            if (valueTS != null)
            {
                for (int i = 0; i < valueTS.Length; i++)
                {
                    // Only TS whose Value is true contribute, so the mask lists the signals that
                    // are set. For example, TS1 true and TS2 false give 0x0001.
                    if (valueTS[i].Value && valueTS[i].Number > 0 && valueTS[i].Number <= 16)
                        mask += (UInt16)(1 << (valueTS[i].Number - 1));
                }
            }
            return mask;
        }

    }
}
