namespace Quarerio.DM.RadioPort.ProtocolRP
{
    /// <summary>
    /// Holds only the value range, with no number or ADC limits.
    /// </summary>
    public struct ParamsTIT
    {
        //минимальное значение ТИТ
        public double MinValue;

        //максимальное значение ТИТ
        public double MaxValue;
    }
}
