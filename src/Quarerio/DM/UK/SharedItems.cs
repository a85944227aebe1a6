/*
 * Turns device state into batches of Item values and pushes them to a script kernel through
 * OnDataChange. Init takes the kernel from the server callback when it implements
 * ITK16LScriptKernel; until that happens, every Set method logs "False" and returns. Each Set
 * method clears the shared _items buffer, fills it with items for the numbers it handles, and
 * sends the buffer to the kernel as an array. SetItems and SetItemsTS share _lastTsMask, so a TS
 * value within its first 32 bits is resent only when it differs from the last value stored by
 * either method.
 */
using System;
using System.Collections.Generic;
using Quarerio.Common;
using Quarerio.Common.Shared;
using Quarerio.Public.TK_16L;

namespace Quarerio.DM.UK
{
	internal class SharedItems
	{
		/// <summary>
		/// Stays null until Init receives a callback that implements ITK16LScriptKernel, and each
		/// Set method checks it before doing any work.
		/// </summary>
		private ITK16LScriptKernel _scriptKernel;
		private readonly ProcessCommand _processCommand;
		/// <summary>
		/// Bit i holds the last reported TS value. While it is null, no mask has been stored yet,
		/// so every configured TS in the 32-bit range is reported.
		/// </summary>
		private uint? _lastTsMask = null;
		/// <summary>
		/// Reused working buffer. Each Set method clears it first, so it only ever holds the batch
		/// being built, and ExistItem searches it.
		/// </summary>
		private readonly List<Item> _items = new List<Item>();

		public SharedItems(ProcessCommand processCommand)
		{
			_processCommand = processCommand;
		}

		public void Init(ITK16_L_KDSM_Server_Protocol_Callback serverCallback, ITK16_L_WatchDog watchdog)
		{
			Common.Log("SharedItems.Init", watchdog);

			// If the callback does not implement the interface, _scriptKernel keeps its previous
			// value.
			if (serverCallback is ITK16LScriptKernel)
			{
				_scriptKernel = serverCallback as ITK16LScriptKernel;
			}

			Common.Log("SharedItems.Init - OK", watchdog);
		}

		public void SetItems(ITK16_L_WatchDog watchdog)
		{
			Common.Log("SharedItems.SetItems", watchdog);

			if (_scriptKernel == null)
			{
				Common.Log("SharedItems.SetItems - False", watchdog);
				return;
			}

			_items.Clear();

			DateTime dateTime;
			StateUK state;
			// Fills both out values from one poll, so every item in this batch gets the same
			// timestamp.
			_processCommand.PollStateUK(watchdog, out dateTime, out state);

			uint mask = 0;
			for (int i = 0; i < DataUtils.Length(state.ValuesTS); i++)
			{
				if (ExistTS(state.ValuesTS[i].Number))
				{
					// Only indexes 0 to 31 fit in the uint mask. For example, a true value at
					// index 3 sets 0x8.
					if (i < 32 && state.ValuesTS[i].Value)
					{
						mask |= (uint)(1 << i);
					}

					// Не передаем состояния, которые не были изменены (или сменило состояние при номером, большим 32)
					if (i >= 32 || !_lastTsMask.HasValue || (((_lastTsMask.Value & (1 << i)) > 0) != state.ValuesTS[i].Value))
					{
						// Entries at index 32 or above are always sent. Lower ones are sent on the
						// first poll or when the stored bit differs from the value, for example
						// stored mask 0x8 with index 3 now false.
						var item = new Item
						{
							ItemID = GetTSItemID(state.ValuesTS[i].Number),
							Type = System.TypeCode.Boolean,
							Value = state.ValuesTS[i].Value,
							Quality = Quality.Good,
							DateTime = dateTime,
						};
						_items.Add(item);
					}
				}
			}
			// The mask is stored for every call, even one that sent nothing. Bits for unconfigured
			// numbers stay 0.
			_lastTsMask = mask;

			// TIT, TU and TIR values are sent on every poll without change filtering, but only for
			// numbers found in the ProcessCommand parameter arrays.
			for (int i = 0; i < DataUtils.Length(state.ValuesTIT); i++)
			{
				if (ExistTIT(state.ValuesTIT[i].Number))
				{
					var item = new Item
					{
						ItemID = GetTITItemID(state.ValuesTIT[i].Number),
						Type = System.TypeCode.UInt16,
						Value = state.ValuesTIT[i].Value,
						Quality = Quality.Good,
						DateTime = dateTime,
					};
					_items.Add(item);
				}
			}

			for (int i = 0; i < DataUtils.Length(state.ValuesTU); i++)
			{
				if (ExistTU(state.ValuesTU[i].Number))
				{
					var item = new Item
					{
						ItemID = GetTUItemID(state.ValuesTU[i].Number),
						Type = System.TypeCode.Boolean,
						Value = state.ValuesTU[i].Value,
						Quality = Quality.Good,
						DateTime = dateTime,
					};
					_items.Add(item);
				}
			}

			for (int i = 0; i < DataUtils.Length(state.ValuesTIR); i++)
			{
				if (ExistTIR(state.ValuesTIR[i].Number))
				{
					var item = new Item
					{
						ItemID = GetTIRItemID(state.ValuesTIR[i].Number),
						Type = System.TypeCode.UInt32,
						Value = state.ValuesTIR[i].Value,
						Quality = Quality.Good,
						DateTime = dateTime,
					};
					_items.Add(item);
				}
			}

			Item[] itemList = _items.ToArray();
			// The kernel is notified only when at least one item was built.
			if (itemList.Length > 0)
			{
				_scriptKernel.OnDataChange(itemList);
			}

			Common.Log(string.Format("SharedItems.SetItems - OK, Items=({0})", ItemListToStr(itemList)), watchdog);
		}

		public void SetItemsTS(EventTSData[] eventTSData, ITK16_L_WatchDog watchdog)
		{
			Common.Log("SharedItems.SetItemsTS", watchdog);

			if (_scriptKernel == null || DataUtils.Length(eventTSData) == 0)
			{
				Common.Log("SharedItems.SetItemsTS - False", watchdog);
				return;
			}

			// Keeps only the latest event. Because the comparison is >=, a later array entry with
			// an equal timestamp replaces an earlier one.
			EventTSData eventTS = eventTSData[0];
			for (int i = 1; i < eventTSData.Length; i++)
			{
				if (eventTSData[i].DateTime >= eventTS.DateTime)
				{
					eventTS = eventTSData[i];
				}
			}

			_items.Clear();
			// Bit i maps to TS number i + 1, so bit 0 becomes TS1 and bit 31 becomes TS32.
			for (int i = 0; i < 32; i++)
			{
				byte number = (byte)(i + 1);
				if (ExistTS(number))
				{
					// Не передаем состояния, которые не были изменены
					if (!_lastTsMask.HasValue || ((_lastTsMask.Value & (1 << i)) != (eventTS.Mask & (1 << i))))
					{
						// Built only when this TS's bit in the event mask differs from the stored
						// mask, or when no mask is stored yet.
						var item = new Item
						{
							ItemID = GetTSItemID(number),
							Type = System.TypeCode.Boolean,
							Value = eventTS.Mask.IsSetBit(i),
							Quality = Quality.Good,
							DateTime = eventTS.DateTime,
						};
						_items.Add(item);
					}
				}
			}
			// The whole event mask is stored, including bits of unconfigured numbers, and the next
			// SetItems or SetItemsTS compares against it.
			_lastTsMask = eventTS.Mask;

			Item[] itemList = _items.ToArray();
			if (itemList.Length > 0)
			{
				_scriptKernel.OnDataChange(itemList);
			}

			Common.Log(string.Format("SharedItems.SetItemsTS - OK, Items=({0})", ItemListToStr(itemList)), watchdog);
		}

		public void SetItemsTU(EventTUData[] eventTUData, ITK16_L_WatchDog watchdog)
		{
			Common.Log("SharedItems.SetItemsTU", watchdog);

			if (_scriptKernel == null || DataUtils.Length(eventTUData) == 0)
			{
				Common.Log("SharedItems.SetItemsTU - False", watchdog);
				return;
			}

			EventTUData eventTU = eventTUData[0];
			for (int i = 1; i < eventTUData.Length; i++)
			{
				// The comparison is strict, so among events with equal timestamps the earliest in
				// the array is kept.
				if (eventTUData[i].DateTime > eventTU.DateTime)
				{
					eventTU = eventTUData[i];
				}
			}

			_items.Clear();
			// Only bits 0 and 1 are read, giving TU1 and TU2, and they are sent without change
			// filtering.
			for (int i = 0; i < 2; i++)
			{
				byte number = (byte)(i + 1);
				if (ExistTU(number))
				{
					var item = new Item
					{
						ItemID = GetTUItemID(number),
						Type = System.TypeCode.Boolean,
						Value = eventTU.Mask.IsSetBit(i),
						Quality = Quality.Good,
						DateTime = eventTU.DateTime,
					};
					_items.Add(item);
				}
			}

			Item[] itemList = _items.ToArray();
			if (itemList.Length > 0)
			{
				_scriptKernel.OnDataChange(itemList);
			}

			Common.Log(string.Format("SharedItems.SetItemsTU - OK, Items=({0})", ItemListToStr(itemList)), watchdog);
		}

		public void SetItemsTIT(EventTITData[] eventTITData, ITK16_L_WatchDog watchdog)
		{
			Common.Log("SharedItems.SetItemsTIT", watchdog);

			if (_scriptKernel == null || DataUtils.Length(eventTITData) == 0)
			{
				Common.Log("SharedItems.SetItemsTIT - False", watchdog);
				return;
			}

			_items.Clear();
			for (int i = 0; i < eventTITData.Length; i++)
			{
				var eventTIT = eventTITData[i];
				string itemID = GetTITItemID(eventTIT.Number);
				// The first occurrence of a number scans the later entries for the newest
				// timestamp, and later occurrences are skipped because their ID is already in the
				// batch. Entries (5,t1,10), (5,t3,30), (5,t2,20) give one TIT5 with value 30.
				// These numbers are not checked against ParamsTIT.
				if (!ExistItem(itemID))
				{
					for (int j = i + 1; j < eventTITData.Length; j++)
					{
						if (eventTITData[j].Number == eventTIT.Number && eventTITData[j].DateTime > eventTIT.DateTime)
						{
							eventTIT = eventTITData[j];
						}
					}

					var item = new Item
					{
						ItemID = itemID,
						Type = System.TypeCode.UInt16,
						Value = eventTIT.Value,
						Quality = Quality.Good,
						DateTime = eventTIT.DateTime,
					};
					_items.Add(item);
				}
			}

			Item[] itemList = _items.ToArray();
			if (itemList.Length > 0)
			{
				_scriptKernel.OnDataChange(itemList);
			}

			Common.Log(string.Format("SharedItems.SetItemsTIT - OK, Items=({0})", ItemListToStr(itemList)), watchdog);
		}

		public void SetItemTIR(DateTime dateTime, byte number, UInt16 measureTime, UInt32 countImpulse, QualityTIR qualityTIR, ITK16_L_WatchDog watchdog)
		{
			Common.Log("SharedItems.SetItemTIR", watchdog);

			// A reading whose quality is anything other than OK is dropped, and nothing is sent.
			if (_scriptKernel == null || qualityTIR != QualityTIR.OK)
			{
				Common.Log("SharedItems.SetItemTIR - False", watchdog);
				return;
			}

			_items.Clear();
			var item = new Item
			{
				ItemID = GetTIRItemID(number),
				Type = System.TypeCode.UInt32,
				Value = countImpulse,
				Quality = Quality.Good,
				DateTime = dateTime,
			};
			_items.Add(item);

			Item[] itemList = _items.ToArray();
			if (itemList.Length > 0)
			{
				_scriptKernel.OnDataChange(itemList);
			}

			Common.Log(string.Format("SharedItems.SetItemTIR - OK, Items=({0})", ItemListToStr(itemList)), watchdog);
		}

		/// <summary>
		/// Produces "[n] " followed by each item's fields separated by "; ", with Quality written
		/// as its integer value. Null input gives "[0]".
		/// </summary>
		private string ItemListToStr(Item[] itemList)
		{
			if (itemList == null)
			{
				return "[0]";
			}
			
			string str = string.Format("[{0}] ", itemList.Length);
			for (int i = 0; i < itemList.Length; i++)
			{
				if (i > 0)
				{
					str += "; ";
				}
				str += string.Format("ItemID={0}, Type={1}, Value={2}, Quality={3}, DateTime={4}",
					itemList[i].ItemID, itemList[i].Type, itemList[i].Value, (int)itemList[i].Quality, itemList[i].DateTime);
			}
			return str;
		}

		/// <summary>
		/// Linear scan of the configured TS parameters. ExistTIT, ExistTU and ExistTIR below follow
		/// the same pattern over their own arrays.
		/// </summary>
		private bool ExistTS(byte numberTS)
		{
			for (int i = 0; i < DataUtils.Length(_processCommand.ParamsTS); ++i)
			{
				if (_processCommand.ParamsTS[i].Number == numberTS)
				{
					return true;
				}
			}
			return false;
		}

		private bool ExistTIT(byte numberTIT)
		{
			for (int i = 0; i < DataUtils.Length(_processCommand.ParamsTIT); ++i)
			{
				if (_processCommand.ParamsTIT[i].Number == numberTIT)
				{
					return true;
				}
			}
			return false;
		}

		private bool ExistTU(byte numberTU)
		{
			for (int i = 0; i < DataUtils.Length(_processCommand.ParamsTU); ++i)
			{
				if (_processCommand.ParamsTU[i].Number == numberTU)
				{
					return true;
				}
			}
			return false;
		}

		private bool ExistTIR(byte numberTIR)
		{
			for (int i = 0; i < DataUtils.Length(_processCommand.ParamsTIR); ++i)
			{
				if (_processCommand.ParamsTIR[i].Number == numberTIR)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Item IDs are the kind prefix followed by the decimal number, for example "TS7". The
		/// kernel receives these IDs, and ExistItem matches on them.
		/// </summary>
		private string GetTSItemID(int number)
		{
			return string.Format("TS{0}", number);
		}

		private string GetTUItemID(int number)
		{
			return string.Format("TU{0}", number);
		}

		private string GetTITItemID(int number)
		{
			return string.Format("TIT{0}", number);
		}

		private string GetTIRItemID(int number)
		{
			return string.Format("TIR{0}", number);
		}

		/// <summary>
		/// Linear search over the batch currently being built, which SetItemsTIT uses to skip
		/// numbers already added.
		/// </summary>
		private bool ExistItem(string itemID)
		{
			for (int i = 0; i < _items.Count; ++i)
			{
				if (_items[i].ItemID == itemID)
				{
					return true;
				}
			}
			return false;
		}
	}
}
