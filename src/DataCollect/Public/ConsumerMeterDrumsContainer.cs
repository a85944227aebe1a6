/*
 * Holds one meter's drum readings under its MeterID; Common.AddDrumValue finds or creates these
 * containers and appends drums to DrumsArray.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace DataCollect.Public
{
    public class ConsumerMeterDrumsContainer<T> where T : IComparable
    {
        public T MeterID = default(T);
        public List<ConsumerMeterDrum> DrumsArray = new List<ConsumerMeterDrum>();

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // Prints the meter id and drum count, then each drum's own ToString in brackets.
            sb.Append(string.Format("Meter:{0} DrmCount:{1} Data:", MeterID, DrumsArray.Count));
            foreach (ConsumerMeterDrum item in DrumsArray)
            {
                sb.Append(string.Format("[{0}]", item));
            }

            return sb.ToString();
        }
    }
}
