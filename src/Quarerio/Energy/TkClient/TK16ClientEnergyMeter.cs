namespace Quarerio.Energy.TkClient
{
    /// <summary>
    /// Описание счетчика для ТК16Л.
    /// </summary>
    public class TK16ClientEnergyMeter
    {
        public string Serial;
        /// <summary>
        /// Clock offset in whole hours, zero by default. Fractional offsets cannot be expressed.
        /// </summary>
        public int ClockShiftH = 0;
    }
}
