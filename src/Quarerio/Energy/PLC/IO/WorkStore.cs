using System;
using Quarerio.Common.Shared;
using Quarerio.Energy.PLC.M225;

namespace Quarerio.Energy.PLC.IO
{
    /// <summary>
    /// Serialization of the concentrator's work journal (M225JournalWork) for the PLC protocol:
    /// Int32 M225ID, UInt16 record count, then one length-prefixed record per event, as the other
    /// stores of this folder write theirs.
    /// </summary>
    public static class WorkStore
    {
        /// <param name="firstHigh">false - младший в первом</param>
        public static void WorkStoreToData(M225JournalWork value, ref byte[] data, ref int offset, bool firstHigh)
        {
            DataUtils.Int32ToData(value == null ? 0 : value.M225ID, ref data, ref offset, firstHigh);

            ushort count = 0;
            if (value != null && value.EventsList != null)
                count = (ushort)value.EventsList.Count;
            DataUtils.UInt16ToData(count, ref data, ref offset, firstHigh);

            for (int i = 0; i < count; i++)
                ItemToData(value.EventsList[i], ref data, ref offset, firstHigh);
        }

        /// <summary>
        /// Fills workStore, which the caller creates. Returns false as soon as a field cannot be
        /// read; the events read so far stay in the list.
        /// </summary>
        public static bool DataToWorkStore(byte[] data, ref int offset, bool firstHigh, M225JournalWork workStore)
        {
            if (!DataUtils.DataToInt32(data, ref offset, firstHigh, out workStore.M225ID))
                return false;

            ushort count = 0;
            if (!DataUtils.DataToUInt16(data, ref offset, firstHigh, out count))
                return false;

            for (int i = 0; i < count; i++)
            {
                M225JournalWorkItem item;
                if (!DataToItem(data, ref offset, firstHigh, out item))
                    return false;
                if (item != null)
                    workStore.EventsList.Add(item);
            }
            return true;
        }

        /// <summary>
        /// A 2-byte length placeholder is written first and patched with the body size; a null
        /// record leaves length 0.
        /// </summary>
        private static void ItemToData(M225JournalWorkItem value, ref byte[] data, ref int offset, bool firstHigh)
        {
            int offsetBegin = offset;
            DataUtils.UInt16ToData(0, ref data, ref offset, firstHigh);
            if (value == null)
                return;

            DataUtils.DateTime2000ToData(value.EvtDt, ref data, ref offset, firstHigh);
            DataUtils.Int32ToData((int)value.EvtCode, ref data, ref offset, firstHigh);
            DataUtils.Int32ToData((int)value.EvtErrCode, ref data, ref offset, firstHigh);
            DataUtils.SingleToData(value.Parameter, ref data, ref offset, firstHigh);
            DataUtils.String2ToData(value.StrParameter ?? string.Empty, ref data, ref offset);
            DataUtils.DateTime2000ToData(value.Time1, ref data, ref offset, firstHigh);
            DataUtils.DateTime2000ToData(value.Time2, ref data, ref offset, firstHigh);

            ushort len = (ushort)(offset - offsetBegin - 2);
            DataUtils.UInt16ToData(len, ref data, ref offsetBegin, firstHigh);
        }

        private static bool DataToItem(byte[] data, ref int offset, bool firstHigh, out M225JournalWorkItem value)
        {
            value = null;

            int offsetBegin = offset;
            ushort len = 0;
            if (!DataUtils.DataToUInt16(data, ref offset, firstHigh, out len))
                return false;
            if (len == 0)
                return true;

            value = new M225JournalWorkItem();
            if (!DataUtils.DataToDateTime2000(data, ref offset, firstHigh, out value.EvtDt))
                return false;
            int code = 0;
            if (!DataUtils.DataToInt32(data, ref offset, firstHigh, out code))
                return false;
            value.EvtCode = (EM225JournalWorkItemEventType)code;
            if (!DataUtils.DataToInt32(data, ref offset, firstHigh, out code))
                return false;
            value.EvtErrCode = (EPLCIIErrorCode)code;
            if (!DataUtils.DataToSingle(data, ref offset, firstHigh, out value.Parameter))
                return false;
            if (!DataUtils.DataToString2(data, ref offset, out value.StrParameter))
                return false;
            if (!DataUtils.DataToDateTime2000(data, ref offset, firstHigh, out value.Time1))
                return false;
            if (!DataUtils.DataToDateTime2000(data, ref offset, firstHigh, out value.Time2))
                return false;

            // The stored length skips any bytes beyond the fields read here.
            offset = offsetBegin + 2 + len;
            return true;
        }
    }
}
