/*
 * Offers helpers that decide whether a Modbus answer counts as a change, and that store and look
 * up shared client modules. The change test runs every check set on a command, meaning the single
 * float check and each typed check in the list. Each check is passed by ref, so it updates its own
 * stored CurrentValue. If no check applies, the test falls back to comparing raw bytes. The typed
 * checks copy their value bytes out of the answer, reorder them by the configured byte and
 * register order, and decode them. Then they compare the value with the stored one, either by
 * delta or by range crossing. Client modules are kept in a dictionary keyed by route key and TCP
 * port.
 */
using System;
using System.Collections.Generic;
using ChannelCommon;
using Quarerio.Common.Shared;
using Quarerio.DM.Channel.Protocol;

namespace Quarerio.DM.ModbusUniversal
{
	public static class DeviceHelper
	{
		public static bool IsCheckValue(CommandParams commandParams)
		{
			// True when the single float check is enabled or the typed check list has at least one
			// entry.
			return commandParams.CheckValue.CheckValue || DataUtils.Length(commandParams.CheckValueList) > 0;
		}

		/// <summary>
		/// Result is the OR of all check results when some check is set and both current and answer
		/// are non-empty. Otherwise it is whether the two byte arrays differ. For example, with
		/// checks set but an empty answer, it returns !IsEqual(current, empty). When setValue is
		/// false, a check reports a change but leaves its stored value as it was.
		/// </summary>
		public static bool IsValueChange(CommandParams commandParams, byte[] current, byte[] answer, bool setValue)
		{
			bool valueChange = false;
			bool checkValue = false;

			if (commandParams.CheckValue.CheckValue)
			{
				checkValue = true;
				if (IsValueChange(ref commandParams.CheckValue, answer, setValue))
				{
					valueChange = true;
				}
			}

			if (DataUtils.Length(commandParams.CheckValueList) > 0)
			{
				checkValue = true;
				// There is no early break, because every entry must run so that each one seeds or
				// updates its own CurrentValue.
				for (int i = 0; i < commandParams.CheckValueList.Length; i++)
				{
					if (IsValueChange(ref commandParams.CheckValueList[i], answer, setValue))
					{
						valueChange = true;
					}
				}
			}

			// The check results are used only when both buffers hold data; otherwise the byte
			// comparison below decides.
			if (checkValue && DataUtils.Length(current) > 0 && DataUtils.Length(answer) > 0)
			{
				return valueChange;
			}

			return !DataUtils.IsEqual(current, answer);
		}

		/// <summary>
		/// Returns null when no module is stored for this route and port.
		/// </summary>
		public static ClientModule GetClientModule(Dictionary<String, ClientModule> clientsModule, RouteParams routeParams, UInt16 tcpPort)
		{
			String key = GetKeyClientModule(routeParams, tcpPort);
			ClientModule clientModule;
			if (!clientsModule.TryGetValue(key, out clientModule))
			{
				clientModule = null;
			}
			return clientModule;
		}

		public static void SetClientModule(Dictionary<String, ClientModule> clientsModule, RouteParams routeParams, UInt16 tcpPort, ClientModule clientModule)
		{
			String key = GetKeyClientModule(routeParams, tcpPort);
			// The indexer adds a new entry or replaces an existing one without throwing.
			clientsModule[key] = clientModule;
		}

		private static String GetKeyClientModule(RouteParams routeParams, UInt16 tcpPort)
		{
			// The port is part of the key, so one route used with two ports maps to two separate
			// modules.
			return String.Format("{0}, TcpPort={1}", routeParams.Key, tcpPort);
		}

		/// <summary>
		/// An empty answer clears the stored value. A successful read seeds it on first use, so the
		/// first reading compares with itself, gives a difference of 0 and reports no change if
		/// DeltaValue is positive. For example, stored 10.0 with DeltaValue 0.5: an answer of 10.3
		/// gives false, and an answer of 10.6 gives true.
		/// </summary>
		private static bool IsValueChange(ref CheckValueParams checkParams, byte[] answer, bool setValue)
		{
			if (DataUtils.Length(answer) == 0)
			{
				checkParams.CurrentValue = null;
			}

			int offset = checkParams.OffsetValue;
			Single answerValue;
			// If the float cannot be read at OffsetValue, the result is "no change" and the stored
			// value is left alone.
			if (!DataUtils.DataToSingle(answer, ref offset, true, out answerValue))
			{
				return false;
			}

			if (!checkParams.CurrentValue.HasValue)
			{
				checkParams.CurrentValue = answerValue;
			}

			if (Math.Abs(checkParams.CurrentValue.Value - answerValue) < checkParams.DeltaValue)
			{
				return false;
			}

			if (setValue)
			{
				checkParams.CurrentValue = answerValue;
			}
			return true;
		}

		/// <summary>
		/// Reads GetValueSize(ValueType) bytes starting at OffsetValue into a new array, then puts
		/// them in the order the decoder expects. It decodes them with DataToValue, seeds
		/// CurrentValue on first read and passes the comparison to the type-specific overload.
		/// </summary>
		private static bool IsValueChange(ref CheckValueParams2 checkParams, byte[] answer, bool setValue)
		{
			if (DataUtils.Length(answer) == 0)
			{
				checkParams.CurrentValue = null;
			}

			int offset = checkParams.OffsetValue;
			int size = GetValueSize(checkParams.ValueType);
			bool firstHighByte = (checkParams.OrderData & OrderData.HighByte) != 0;
			bool firstHighRegister = (checkParams.OrderData & OrderData.HighRegister) != 0;
			byte[] data = null;
			// This fails, meaning no change is reported, when the answer is too short to hold the
			// value at that offset.
			if (!DataUtils.DataToArray(answer, ref offset, ref data, 0, size))
			{
				return false;
			}

			SetLowOrder(data, firstHighByte, firstHighRegister);

			// Decoding starts again at 0 because data is the extracted copy, not the whole answer.
			offset = 0;
			object answerValue;
			if (!ProtocolCommon.DataToValue(data, ref offset, checkParams.ValueType, false, out answerValue))
			{
				return false;
			}

			if (checkParams.CurrentValue == null)
			{
				checkParams.CurrentValue = answerValue;
			}

			if (!IsValueChange(checkParams, answerValue))
			{
				return false;
			}

			if (setValue)
			{
				checkParams.CurrentValue = answerValue;
			}
			return true;
		}

		/// <summary>
		/// Converts the stored value, the new value and the limits to the check's value type, then
		/// applies CheckType. With Delta, if MinValue &lt; MaxValue then an answer outside that
		/// range is never a change; otherwise the change must be at least DeltaValue. With Border,
		/// there is a change only when the value moves across a bound. For example, with min 10 and
		/// max 20, going from 15 to 25 is true and going from 5 to 8 is false. A value type or
		/// check type not listed here ends as true.
		/// </summary>
		private static bool IsValueChange(CheckValueParams2 checkParams, object value)
		{
			if (checkParams.ValueType == ValueType.Byte || checkParams.ValueType == ValueType.BCD8)
			{
				// The BCD8 value is compared as a plain Byte, after DataToValue has decoded it.
				Byte current = Convert.ToByte(checkParams.CurrentValue);
				Byte answer = Convert.ToByte(value);
				Byte delta = Convert.ToByte(checkParams.DeltaValue);
				Byte minValue = Convert.ToByte(checkParams.MinValue);
				Byte maxValue = Convert.ToByte(checkParams.MaxValue);
				switch (checkParams.CheckType)
				{
					case CheckValueType.Delta:   // Проверять на изменение параметра
						// If MinValue >= MaxValue, for example when both are 0, the range filter
						// is skipped and only the delta applies.
						if (minValue < maxValue)
						{
							if (answer < minValue || answer > maxValue)
							{
								return false; // Значения не в пределах нормы
							}
						}
						// Byte operands are promoted to int, so 5 - 200 gives -195 and not a
						// wrapped byte; the absolute value is 195.
						if (Math.Abs(current - answer) < delta)
						{
							return false; // Значение не поменялось
						}
						break;
					case CheckValueType.Border:   // Проверять на пересечение диапазона
						// No change if both values are below min, both are above max, or both are
						// inside [min, max]. Only a move between these zones counts as a change.
						if ((current < minValue && answer < minValue) ||
							(current > maxValue && answer > maxValue) ||
							(current >= minValue && current <= maxValue && answer >= minValue && answer <= maxValue))
						{
							return false;
						}
						break;
				}
			}
			else if (checkParams.ValueType == ValueType.SByte)
			{
				SByte current = Convert.ToSByte(checkParams.CurrentValue);
				SByte answer = Convert.ToSByte(value);
				SByte delta = Convert.ToSByte(checkParams.DeltaValue);
				SByte minValue = Convert.ToSByte(checkParams.MinValue);
				SByte maxValue = Convert.ToSByte(checkParams.MaxValue);
				switch (checkParams.CheckType)
				{
					case CheckValueType.Delta:   // Проверять на изменение параметра
						if (minValue < maxValue)
						{
							if (answer < minValue || answer > maxValue)
							{
								return false; // Значения не в пределах нормы
							}
						}
						// SByte operands are promoted to int before subtracting, so -100 - 100 =
						// -200 does not wrap.
						if (Math.Abs(current - answer) < delta)
						{
							return false; // Значение не поменялось
						}
						break;
					case CheckValueType.Border:   // Проверять на пересечение диапазона
						if ((current < minValue && answer < minValue) ||
							(current > maxValue && answer > maxValue) ||
							(current >= minValue && current <= maxValue && answer >= minValue && answer <= maxValue))
						{
							return false;
						}
						break;
				}
			}
			else if (checkParams.ValueType == ValueType.UInt16 || checkParams.ValueType == ValueType.BCD16)
			{
				UInt16 current = Convert.ToUInt16(checkParams.CurrentValue);
				UInt16 answer = Convert.ToUInt16(value);
				UInt16 delta = Convert.ToUInt16(checkParams.DeltaValue);
				UInt16 minValue = Convert.ToUInt16(checkParams.MinValue);
				UInt16 maxValue = Convert.ToUInt16(checkParams.MaxValue);
				switch (checkParams.CheckType)
				{
					case CheckValueType.Delta:   // Проверять на изменение параметра
						if (minValue < maxValue)
						{
							if (answer < minValue || answer > maxValue)
							{
								return false; // Значения не в пределах нормы
							}
						}
						// UInt16 values are also subtracted as int, so a smaller current minus a
						// larger answer comes out negative and Math.Abs gives the distance.
						if (Math.Abs(current - answer) < delta)
						{
							return false; // Значение не поменялось
						}
						break;
					case CheckValueType.Border:   // Проверять на пересечение диапазона
						if ((current < minValue && answer < minValue) ||
							(current > maxValue && answer > maxValue) ||
							(current >= minValue && current <= maxValue && answer >= minValue && answer <= maxValue))
						{
							return false;
						}
						break;
				}
			}
			else if (checkParams.ValueType == ValueType.Int16)
			{
				Int16 current = Convert.ToInt16(checkParams.CurrentValue);
				Int16 answer = Convert.ToInt16(value);
				Int16 delta = Convert.ToInt16(checkParams.DeltaValue);
				Int16 minValue = Convert.ToInt16(checkParams.MinValue);
				Int16 maxValue = Convert.ToInt16(checkParams.MaxValue);
				switch (checkParams.CheckType)
				{
					case CheckValueType.Delta:   // Проверять на изменение параметра
						if (minValue < maxValue)
						{
							if (answer < minValue || answer > maxValue)
							{
								return false; // Значения не в пределах нормы
							}
						}
						// Int16 values are promoted to int here as well, like the other 16-bit
						// branch.
						if (Math.Abs(current - answer) < delta)
						{
							return false; // Значение не поменялось
						}
						break;
					case CheckValueType.Border:   // Проверять на пересечение диапазона
						if ((current < minValue && answer < minValue) ||
							(current > maxValue && answer > maxValue) ||
							(current >= minValue && current <= maxValue && answer >= minValue && answer <= maxValue))
						{
							return false;
						}
						break;
				}
			}
			else if (checkParams.ValueType == ValueType.UInt32 || checkParams.ValueType == ValueType.BCD32)
			{
				UInt32 current = Convert.ToUInt32(checkParams.CurrentValue);
				UInt32 answer = Convert.ToUInt32(value);
				UInt32 delta = Convert.ToUInt32(checkParams.DeltaValue);
				UInt32 minValue = Convert.ToUInt32(checkParams.MinValue);
				UInt32 maxValue = Convert.ToUInt32(checkParams.MaxValue);
				switch (checkParams.CheckType)
				{
					case CheckValueType.Delta:   // Проверять на изменение параметра
						if (minValue < maxValue)
						{
							if (answer < minValue || answer > maxValue)
							{
								return false; // Значения не в пределах нормы
							}
						}
						// answer is widened to Int64, so the subtraction is signed. For example, 3
						// - 10 gives -7 and not a wrapped UInt32 near 4.29 billion.
						if (Math.Abs(current - (Int64)answer) < delta)
						{
							return false; // Значение не поменялось
						}
						break;
					case CheckValueType.Border:   // Проверять на пересечение диапазона
						if ((current < minValue && answer < minValue) ||
							(current > maxValue && answer > maxValue) ||
							(current >= minValue && current <= maxValue && answer >= minValue && answer <= maxValue))
						{
							return false;
						}
						break;
				}
			}
			else if (checkParams.ValueType == ValueType.Int32)
			{
				Int32 current = Convert.ToInt32(checkParams.CurrentValue);
				Int32 answer = Convert.ToInt32(value);
				Int32 delta = Convert.ToInt32(checkParams.DeltaValue);
				Int32 minValue = Convert.ToInt32(checkParams.MinValue);
				Int32 maxValue = Convert.ToInt32(checkParams.MaxValue);
				switch (checkParams.CheckType)
				{
					case CheckValueType.Delta:   // Проверять на изменение параметра
						if (minValue < maxValue)
						{
							if (answer < minValue || answer > maxValue)
							{
								return false; // Значения не в пределах нормы
							}
						}
						// Int32 values are subtracted directly as int.
						if (Math.Abs(current - answer) < delta)
						{
							return false; // Значение не поменялось
						}
						break;
					case CheckValueType.Border:   // Проверять на пересечение диапазона
						if ((current < minValue && answer < minValue) ||
							(current > maxValue && answer > maxValue) ||
							(current >= minValue && current <= maxValue && answer >= minValue && answer <= maxValue))
						{
							return false;
						}
						break;
				}
			}
			else if (checkParams.ValueType == ValueType.UInt64 || checkParams.ValueType == ValueType.BCD64)
			{
				UInt64 current = Convert.ToUInt64(checkParams.CurrentValue);
				UInt64 answer = Convert.ToUInt64(value);
				UInt64 delta = Convert.ToUInt64(checkParams.DeltaValue);
				UInt64 minValue = Convert.ToUInt64(checkParams.MinValue);
				UInt64 maxValue = Convert.ToUInt64(checkParams.MaxValue);
				switch (checkParams.CheckType)
				{
					case CheckValueType.Delta:   // Проверять на изменение параметра
						if (minValue < maxValue)
						{
							if (answer < minValue || answer > maxValue)
							{
								return false; // Значения не в пределах нормы
							}
						}
						// Decimal is used so that UInt64 values can be subtracted without unsigned
						// wraparound; delta is widened to Decimal for the comparison.
						if (Math.Abs(current - (Decimal)answer) < delta)
						{
							return false; // Значение не поменялось
						}
						break;
					case CheckValueType.Border:   // Проверять на пересечение диапазона
						if ((current < minValue && answer < minValue) ||
							(current > maxValue && answer > maxValue) ||
							(current >= minValue && current <= maxValue && answer >= minValue && answer <= maxValue))
						{
							return false;
						}
						break;
				}
			}
			else if (checkParams.ValueType == ValueType.Int64)
			{
				Int64 current = Convert.ToInt64(checkParams.CurrentValue);
				Int64 answer = Convert.ToInt64(value);
				Int64 delta = Convert.ToInt64(checkParams.DeltaValue);
				Int64 minValue = Convert.ToInt64(checkParams.MinValue);
				Int64 maxValue = Convert.ToInt64(checkParams.MaxValue);
				switch (checkParams.CheckType)
				{
					case CheckValueType.Delta:   // Проверять на изменение параметра
						if (minValue < maxValue)
						{
							if (answer < minValue || answer > maxValue)
							{
								return false; // Значения не в пределах нормы
							}
						}
						if (Math.Abs(current - answer) < delta)
						{
							return false; // Значение не поменялось
						}
						break;
					case CheckValueType.Border:   // Проверять на пересечение диапазона
						if ((current < minValue && answer < minValue) ||
							(current > maxValue && answer > maxValue) ||
							(current >= minValue && current <= maxValue && answer >= minValue && answer <= maxValue))
						{
							return false;
						}
						break;
				}
			}
			else if (checkParams.ValueType == ValueType.Single)
			{
				Single current = Convert.ToSingle(checkParams.CurrentValue);
				Single answer = Convert.ToSingle(value);
				Single delta = Convert.ToSingle(checkParams.DeltaValue);
				Single minValue = Convert.ToSingle(checkParams.MinValue);
				Single maxValue = Convert.ToSingle(checkParams.MaxValue);
				switch (checkParams.CheckType)
				{
					case CheckValueType.Delta:   // Проверять на изменение параметра
						if (minValue < maxValue)
						{
							if (answer < minValue || answer > maxValue)
							{
								return false; // Значения не в пределах нормы
							}
						}
						// Float comparison: with delta 0, any difference other than exactly 0
						// counts as a change.
						if (Math.Abs(current - answer) < delta)
						{
							return false; // Значение не поменялось
						}
						break;
					case CheckValueType.Border:   // Проверять на пересечение диапазона
						if ((current < minValue && answer < minValue) ||
							(current > maxValue && answer > maxValue) ||
							(current >= minValue && current <= maxValue && answer >= minValue && answer <= maxValue))
						{
							return false;
						}
						break;
				}
			}
			else if (checkParams.ValueType == ValueType.Double)
			{
				Double current = Convert.ToDouble(checkParams.CurrentValue);
				Double answer = Convert.ToDouble(value);
				Double delta = Convert.ToDouble(checkParams.DeltaValue);
				Double minValue = Convert.ToDouble(checkParams.MinValue);
				Double maxValue = Convert.ToDouble(checkParams.MaxValue);
				switch (checkParams.CheckType)
				{
					case CheckValueType.Delta:   // Проверять на изменение параметра
						if (minValue < maxValue)
						{
							if (answer < minValue || answer > maxValue)
							{
								return false; // Значения не в пределах нормы
							}
						}
						if (Math.Abs(current - answer) < delta)
						{
							return false; // Значение не поменялось
						}
						break;
					case CheckValueType.Border:   // Проверять на пересечение диапазона
						if ((current < minValue && answer < minValue) ||
							(current > maxValue && answer > maxValue) ||
							(current >= minValue && current <= maxValue && answer >= minValue && answer <= maxValue))
						{
							return false;
						}
						break;
				}
			}

			// Reached by every case that was not ruled out above, and also by unlisted types.
			return true;
		}

		/// <summary>
		/// Byte width of each value type: 1, 2, 4 or 8. Any type not listed gives 0.
		/// </summary>
		private static int GetValueSize(ValueType valueType)
		{
			if (valueType == ValueType.Byte || valueType == ValueType.SByte || valueType == ValueType.BCD8)
			{
				return 1;
			}
			if (valueType == ValueType.UInt16 || valueType == ValueType.Int16 || valueType == ValueType.BCD16)
			{
				return 2;
			}
			if (valueType == ValueType.UInt32 || valueType == ValueType.Int32 || valueType == ValueType.BCD32 || valueType == ValueType.Single)
			{
				return 4;
			}
			if (valueType == ValueType.UInt64 || valueType == ValueType.Int64 || valueType == ValueType.BCD64 || valueType == ValueType.Double)
			{
				return 8;
			}
			return 0;
		}

		/// <summary>
		/// Reorders data in place, treating it as 2-byte registers. If firtsHighRegister is set,
		/// the register order is reversed. If firstHighByte is set, the two bytes inside each
		/// register are swapped. For example, 4 bytes A B C D become C D A B with only the first
		/// flag, and D C B A with both flags. A 1-byte value has zero registers and is left
		/// unchanged.
		/// </summary>
		private static void SetLowOrder(byte[] data, bool firstHighByte, bool firtsHighRegister)
		{
			int registerCount = DataUtils.Length(data) / 2;
			int half = registerCount / 2;
			if (firtsHighRegister)
			{
				// Swaps register i with its mirror register. For 8 bytes, half is 2, so register 0
				// swaps with 3 and register 1 swaps with 2.
				for (int i = 0; i < half; i++)
				{
					for (int j = 0; j < 2; j++)
					{
						byte value = data[i * 2 + j];
						data[i * 2 + j] = data[(registerCount - i - 1) * 2 + j];
						data[(registerCount - i - 1) * 2 + j] = value;
					}
				}
			}

			if (firstHighByte)
			{
				for (int k = 0; k < registerCount; k++)
				{
					// This loop runs once (j = 0), so each register's byte at k*2 swaps with the
					// byte at k*2+1.
					for (int j = 0; j < 1; j++)
					{
						byte value = data[k * 2 + j];
						data[k * 2 + j] = data[k * 2 + 2 - j - 1];
						data[k * 2 + 2 - j - 1] = value;
					}
				}
			}
		}
	}
}
