/*
 * Extends the base command with bytes sent to the meter, bytes received back and a priority. Clone
 * copies the base fields through CloneTo and gives the copy its own byte arrays. ToString prints
 * each array's length and hex bytes.
 */
using System;
using System.Linq;
using Quarerio.Common.Shared;

namespace Quarerio.Energy.PLC.ConsumerData
{
    [ExcludeObfuscation]
    public class ConsumerMeterDirectCommand : ConsumerMeterCommand
    {
        public byte[] outData = new byte[0];
        /// <summary>
        /// Starts null, and both Clone and ToString allow for that.
        /// </summary>
        public byte[] inData;
        public ECommandPriority priority;

        public ConsumerMeterDirectCommand Clone()
        {
            var copy = new ConsumerMeterDirectCommand();
            CloneTo(copy);
            if (outData != null) copy.outData = outData.ToList().ToArray();
            if (inData != null) copy.inData = inData.ToList().ToArray();
            copy.priority = priority;
            return copy;
        }

        public override string ToString()
        {
            // For outData {0x01, 0x02} the request part reads [2]>>01-02, and a null array shows
            // as [0]>>null.
            return string.Format("запрос: [{0}]>>{1} ответ: [{2}]<<{3}",
                                 outData == null ? 0 : outData.Length,
                                 outData == null ? "null" : BitConverter.ToString(outData),
                                 inData == null ? 0 : inData.Length,
                                 inData == null ? "null" : BitConverter.ToString(inData));
        }
    }
}
