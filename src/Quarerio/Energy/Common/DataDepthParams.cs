/*
 * Pairs a start and an end DateTime as a mutable value type; nothing checks their order.
 */
using System;

namespace Quarerio.Energy.Common {
    public struct DataDepthParams {
        public DateTime StartDateTime;
        public DateTime EndDateTime;

        public DataDepthParams(DateTime StartDateTime, DateTime EndDateTime) {
            this.StartDateTime = StartDateTime;
            this.EndDateTime = EndDateTime;
        }
    }
}
