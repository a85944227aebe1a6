/*
 * Converts between arrays of numbered channel records and 16-bit masks, where channel number n
 * (1–16) maps to bit n-1, and trims arrays to size. ClientCommand writes the masks from the
 * GetMask* overloads into frames and uses GetEnabledTS to expand a received mask. The GetParams*
 * and GetEnabledTS builders fill only Number, leaving other fields at their defaults, and list
 * entries in ascending bit order. Numbers outside 1–16 are skipped when masks are built.
 */
using System;
using Quarerio.Common.Shared;

namespace Quarerio.DM.PIKA16.Protocol
{
	/// <summary>
	/// обслуживание пользовательских типов данных
	/// </summary>
	public static class Common
	{
		#region общие

        /// <summary>
        /// задать максимальный размер массива
        /// </summary>
        public static void SetArrayMaxSize<T>(ref T[] array, int maxSize)
        {
            // Only shrinks. A null array, or one no longer than maxSize, is left as it is.
            // Otherwise the first maxSize elements are copied into a new array, which replaces the
            // caller's reference.
            if (array == null || array.Length <= maxSize)
            {
                return;
            }
            T[] newArray = new T[maxSize];
            Array.Copy(array, newArray, maxSize);
            array = newArray;
        }


		#region ТС

		/// <summary>
		/// замаскированные параметры ТС
		/// </summary>
		public static ushort GetMaskTS(ParamsTS[] paramsTS)
		{
			ushort mask = 0;
			//номер ТС
			if (paramsTS != null)
			{
				for (int i = 0; i < paramsTS.Length; i++)
				{
					// Skips numbers outside 1–16 so the shift stays inside 16 bits; e.g. number 3
					// sets 0x0004. With |= a repeated number sets its bit only once.
					if (paramsTS[i].Number > 0 && paramsTS[i].Number <= 16)
					{
						mask |= (UInt16)(1 << (paramsTS[i].Number - 1));
					}
				}
			}
			return mask;
		}

		/// <summary>
		/// параметры ТС
		/// </summary>
		public static ParamsTS[] GetParamsTS(ushort mask)
		{
			// The array is sized for all 16 bits, filled from the front, then trimmed to the
			// count. E.g. mask 0x0005 gives numbers 1 and 3, and mask 0 gives an empty array.
			ParamsTS[] paramsTS = new ParamsTS[16];
			int count = 0;
			for (int i = 0; i < 16; i++)
			{
				if ((mask & (1 << i)) != 0)
				{
					paramsTS[count].Number = (byte)(i + 1);
					count++;
				}
			}
			SetArrayMaxSize<ParamsTS>(ref paramsTS, count);
			return paramsTS;
		}

		#endregion

		#region ТИР

		/// <summary>
		/// замаскированные параметры ТИ
		/// </summary>
		public static ushort GetMaskTIR(ParamsTIR[] paramsTIR)
		{
			ushort mask = 0;
			//номер ТИ
			if (paramsTIR != null)
			{
				for (int i = 0; i < paramsTIR.Length; i++)
				{
					// Uses the same 1–16 range check and OR as the TS mask.
					if (paramsTIR[i].Number > 0 && paramsTIR[i].Number <= 16)
					{
						mask |= (UInt16)(1 << (paramsTIR[i].Number - 1));
					}
				}
			}
			return mask;
		}

		/// <summary>
		/// параметры ТИ
		/// </summary>
		public static ParamsTIR[] GetParamsTIR(ushort mask)
		{
			// Expands the mask the same way as GetParamsTS, so the result is in ascending number
			// order.
			ParamsTIR[] paramsTIR = new ParamsTIR[16];
			int count = 0;
			for (int i = 0; i < 16; i++)
			{
				if ((mask & (1 << i)) != 0)
				{
					paramsTIR[count].Number = (byte)(i + 1);
					count++;
				}
			}
			SetArrayMaxSize<ParamsTIR>(ref paramsTIR, count);
			return paramsTIR;
		}

        #endregion

        #region ТИТ

        /// <summary>
        /// параметры ТИТ
        /// </summary>
        public static ParamsTIT[] GetParamsTIT(ushort mask)
        {
            // Expands the mask the same way as GetParamsTS, trimming to the number of set bits.
            ParamsTIT[] paramsTIT = new ParamsTIT[16];
            int count = 0;
            for (int i = 0; i < 16; i++)
            {
                if ((mask & (1 << i)) != 0)
                {
                    paramsTIT[count].Number = (byte)(i + 1);
                    count++;
                }
            }
            SetArrayMaxSize<ParamsTIT>(ref paramsTIT, count);
            return paramsTIT;
        }

        /// <summary>
        /// замаскированные параметры ТИТ
        /// </summary>
        public static ushort GetMaskTIT(ParamsTIT[] paramsTIT)
        {
            ushort mask = 0;
            //номер ТИТ
            if (paramsTIT != null)
            {
                for (int i = 0; i < paramsTIT.Length; i++)
                {
                    // Uses the same 1–16 range check and OR as the TS and TIR masks.
                    if (paramsTIT[i].Number > 0 && paramsTIT[i].Number <= 16)
                    {
                        mask |= (UInt16)(1 << (paramsTIT[i].Number - 1));
                    }
                }
            }
            return mask;
        }
        #endregion
   
        #region разрешённые ТС

        /// <summary>
        /// разрешённые ТС
        /// </summary>
        public static EnabledTS[] GetEnabledTS(ushort mask)
        {
            // Used by DecodeStateTS to turn a received mask into numbered entries, filled as in
            // GetParamsTS.
            EnabledTS[] enabledTS = new EnabledTS[16];
            int count = 0;
            for (int i = 0; i < 16; i++)
            {
                if ((mask & (1 << i)) != 0)
                {
                    enabledTS[count].Number = (byte)(i + 1);
                    count++;
                }
            }
            SetArrayMaxSize<EnabledTS>(ref enabledTS, count);
            return enabledTS;
        }

        /// <summary>
		/// замаскированные разрешённые ТС
		/// </summary>
		public static ushort GetMaskTS(EnabledTS[] enabledTS)
		{
			ushort mask = 0;
			if (enabledTS != null)
			{
				for (int i = 0; i < enabledTS.Length; i++)
				{
					if (enabledTS[i].Number > 0 && enabledTS[i].Number <= 16)
					{
						// Adds bit n-1 for each entry numbered 1–16.
						mask += (ushort)(1 << (enabledTS[i].Number - 1));
					}
				}
			}
			return mask;
		}

		#endregion


		#region состояние ТС

		/// <summary>
		/// замаскированные состояния ТС
		/// </summary>
		public static ushort GetMaskTS(ValueTS[] valueTS)
		{
			ushort mask = 0;
			if (valueTS != null)
			{
				for (int i = 0; i < valueTS.Length; i++)
				{
					// Only entries whose Value is true set a bit, which is the reverse of how
					// DecodePollStatePIKA16 reads TS values from a mask.
					if (valueTS[i].Value == true && valueTS[i].Number > 0 && valueTS[i].Number <= 16)
					{
						mask += (ushort)(1 << (valueTS[i].Number - 1));
					}
				}
			}
			return mask;
		}
		#endregion

		#endregion
	}
}
