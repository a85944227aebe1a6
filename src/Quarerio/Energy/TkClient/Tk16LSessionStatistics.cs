namespace Quarerio.Energy.TkClient
{
    public class Tk16LSessionStatistics
    {
        /// <summary>
        /// Сбрасывает счетчики.
        /// </summary>
        public void Reset()
        {
            // Zeroes the existing Stat objects in place. References taken earlier will read zero,
            // while results of Copy keep their values.
            TotalStat.Reset();
            DrumsStat.Reset();
            MeterEventsStat.Reset();
            MeterProfileStat.Reset();
        }

        /// <summary>
        /// Статистика за сессию.
        /// </summary>
        public Stat TotalStat = new Stat();

        /// <summary>
        /// Статистика чтения дневного архива.
        /// </summary>
        public Stat DrumsStat = new Stat();

        /// <summary>
        /// Статистика чтения журналов событий.
        /// </summary>
        public Stat MeterEventsStat = new Stat();

        /// <summary>
        /// Статистика чтения профилей нагрузки.
        /// </summary>
        public Stat MeterProfileStat = new Stat();

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>
        /// A new object that is a copy of this instance.
        /// </returns>
        public Tk16LSessionStatistics Copy()
        {
            // Each Stat is copied rather than shared, so a later Reset or further counting on this
            // instance leaves the copy unchanged.
            return new Tk16LSessionStatistics
            {
                TotalStat = TotalStat.Copy(),
                DrumsStat = DrumsStat.Copy(),
                MeterEventsStat = MeterEventsStat.Copy(),
                MeterProfileStat = MeterProfileStat.Copy()
            };
        }

        /// <summary>
        /// Byte counters for one category. Both start at zero.
        /// </summary>
        public class Stat
        {
            public int SentBytes { get; set; }
            public int ReceiveBytes { get; set; }

            public void Reset()
            {
                SentBytes = 0;
                ReceiveBytes = 0;
            }

            /// <summary>
            /// Returns a detached snapshot of both counters.
            /// </summary>
            public Stat Copy()
            {
                return new Stat
                {
                    ReceiveBytes = this.ReceiveBytes,
                    SentBytes = this.SentBytes
                };
            }
        }
    }
}
