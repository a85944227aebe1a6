using Quarerio.Common.Shared;

namespace Quarerio.Energy.Common
{
    /// <summary>
    /// Энергетические паамтеры текущего потребления "Quality Monitor"
    /// </summary>
    [ExcludeObfuscation]
    public struct InstantaneousParameter
    {
        //Тип данных, отображаемых в Quality Monitor
        public Energy_Meter_Quality.ParamType ParameterType;

        //Значение величины
        public float ParameterValue;
    }
}
