/*
 * Defines two drum kinds, monthly as 0 and daily as 1, with Settings attributes carrying Russian
 * labels for the type and each value.
 */
namespace Quarerio.Energy.Common
{
    [Quarerio.Common.Shared.Settings("Тип барабана")]
    [Quarerio.Common.Shared.ExcludeObfuscation]
    public enum enum_Energy_Meter_Drum_Type
    {
        /// <summary>
        /// Месячный
        /// </summary>
        [Quarerio.Common.Shared.Settings("Месячный")]
        MonthDrum = 0,

        /// <summary>
        /// Суточный
        /// </summary>
        [Quarerio.Common.Shared.Settings("Суточный")]
        DayDrum = 1
    }
}
