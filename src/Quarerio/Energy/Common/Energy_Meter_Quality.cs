/*
 * Holds one timestamped snapshot of instantaneous meter readings and turns reading codes into
 * text. ParamType gives each kind of reading an explicit code and a Settings label whose text
 * after the last comma is a unit. QualityChToString fetches that label through
 * SettingsAttribute.EnumToStr and can cut the unit off. QualityChToACIIString gives a Latin
 * identifier instead. ToString joins the timestamp, the reading count and one name=value pair per
 * reading, taking the names from QualityChToACIIString.
 */
using System;
using System.Text;
using Quarerio.Common.Shared;


namespace Quarerio.Energy.Common
{
#region мгновенные параметры с квалификацией

    /// <summary>
    /// dt and aray are public and set directly by callers; nothing keeps them in step, and ToString
    /// is the only member here that reads them.
    /// </summary>
    [ExcludeObfuscation]
    public class Energy_Meter_Quality
    {
        /// <summary>
        /// Not initialised, so it holds default(DateTime), the same as DateTime.MinValue, until a
        /// caller sets it.
        /// </summary>
        public DateTime dt;
        /// <summary>
        /// Null until assigned; ToString checks for null and prints "null" in place of a count, so
        /// a snapshot with no readings still formats.
        /// </summary>
        public InstantaneousParameter[] aray;

        /// <summary>
        /// Every code is assigned explicitly, so adding a member cannot renumber the others, and
        /// the ranges between groups, such as 106 to 109 or 221 to 223, are unused. In the power
        /// groups the tens step picks measure and phase and the units digit picks direction, so
        /// ReactiveL2Q3 is 140 + 20 + 4 = 164.
        /// </summary>
        [ExcludeObfuscation]
        public enum ParamType
        {


            /// <summary>
            /// не определено
            /// </summary>
            [Settings("???")]
            UnknownParamType        =0,


            /// <summary>
            /// The text after the last comma of each label is the unit that QualityChToString
            /// removes when WithDefDim is false; in this block only Import and Export carry
            /// FilterParam="104", while the quadrant members Q1 to Q4 carry none.
            /// </summary>
            [Settings("A+, Вт",FilterParam="104")]
            ActiveAggImport         = 100,
            [Settings("A-, Вт",FilterParam="104")]
            ActiveAggExport         = 101,
            [Settings("A Q1, Вт")]
            ActiveAggQ1             = 102,
            [Settings("A Q2, Вт")]
            ActiveAggQ2             = 103,
            [Settings("A Q3, Вт")]
            ActiveAggQ3             = 104,
            [Settings("A Q4, Вт")]
            ActiveAggQ4             = 105,


            /// <summary>
            /// The phase blocks repeat the aggregate pattern ten codes apart: L1 is 110 to 115, L2
            /// 120 to 125 and L3 130 to 135, with offset 0 for Import, 1 for Export and 2 to 5 for
            /// Q1 to Q4.
            /// </summary>
            [Settings("A+ Фаза 1, Вт",FilterParam="104")]
            ActiveL1Import          = 110,
            [Settings("A- Фаза 1, Вт", FilterParam = "104")]
            ActiveL1Export          = 111,
            [Settings("A Фаза 1 Q1, Вт")]
            ActiveL1Q1              = 112,
            [Settings("A Фаза 1 Q2, Вт")]
            ActiveL1Q2              = 113,
            [Settings("A Фаза 1 Q3, Вт")]
            ActiveL1Q3              = 114,
            [Settings("A Фаза 1 Q4, Вт")]
            ActiveL1Q4              = 115,


            [Settings("A+ Фаза 2, Вт", FilterParam = "104")]
            ActiveL2Import          = 120,
            [Settings("A- Фаза 2, Вт", FilterParam = "104")]
            ActiveL2Export          = 121,
            [Settings("A Фаза 2 Q1, Вт")]
            ActiveL2Q1              = 122,
            [Settings("A Фаза 2 Q2, Вт")]
            ActiveL2Q2              = 123,
            [Settings("A Фаза 2 Q3, Вт")]
            ActiveL2Q3              = 124,
            [Settings("A Фаза 2 Q4, Вт")]
            ActiveL2Q4              = 125,


            [Settings("A+ Фаза 3, Вт", FilterParam = "104")]
            ActiveL3Import          = 130,
            [Settings("A- Фаза 3, Вт", FilterParam = "104")]
            ActiveL3Export          = 131,
            [Settings("A Фаза 3 Q1, Вт")]
            ActiveL3Q1              = 132,
            [Settings("A Фаза 3 Q2, Вт")]
            ActiveL3Q2              = 133,
            [Settings("A Фаза 3 Q3, Вт")]
            ActiveL3Q3              = 134,
            [Settings("A Фаза 3 Q4, Вт")]
            ActiveL3Q4              = 135,


            /// <summary>
            /// Reactive power reuses the same offsets starting at 140, so ReactiveAggExport is 141
            /// and ReactiveL3Q4 is 140 + 30 + 5 = 175; these labels end in var.
            /// </summary>
            [Settings("R+, вар", FilterParam = "104")]
            ReactiveAggImport       = 140,
            [Settings("R-, вар", FilterParam = "104")]
            ReactiveAggExport       = 141,
            [Settings("R Q1, вар")]
            ReactiveAggQ1           = 142,
            [Settings("R Q2, вар")]
            ReactiveAggQ2           = 143,
            [Settings("R Q3, вар")]
            ReactiveAggQ3           = 144,
            [Settings("R Q4, вар")]
            ReactiveAggQ4           = 145,


            [Settings("R+ Фаза 1, вар", FilterParam = "104")]
            ReactiveL1Import        = 150,
            [Settings("R- Фаза 1, вар", FilterParam = "104")]
            ReactiveL1Export        = 151,
            [Settings("R Фаза 1 Q1, вар")]
            ReactiveL1Q1            = 152,
            [Settings("R Фаза 1 Q2, вар")]
            ReactiveL1Q2            = 153,
            [Settings("R Фаза 1 Q3, вар")]
            ReactiveL1Q3            = 154,
            [Settings("R Фаза 1 Q4, вар")]
            ReactiveL1Q4            = 155,


            [Settings("R+ Фаза 2, вар", FilterParam = "104")]
            ReactiveL2Import        = 160,
            [Settings("R- Фаза 2, вар", FilterParam = "104")]
            ReactiveL2Export        = 161,
            [Settings("R Фаза 2 Q1, вар")]
            ReactiveL2Q1            = 162,
            [Settings("R Фаза 2 Q2, вар")]
            ReactiveL2Q2            = 163,
            [Settings("R Фаза 2 Q3, вар")]
            ReactiveL2Q3            = 164,
            [Settings("R Фаза 2 Q4, вар")]
            ReactiveL2Q4            = 165,


            [Settings("R+ Фаза 3, вар", FilterParam = "104")]
            ReactiveL3Import        = 170,
            [Settings("R- Фаза 3, вар", FilterParam = "104")]
            ReactiveL3Export        = 171,
            [Settings("R Фаза 3 Q1, вар")]
            ReactiveL3Q1            = 172,
            [Settings("R Фаза 3 Q2, вар")]
            ReactiveL3Q2            = 173,
            [Settings("R Фаза 3 Q3, вар")]
            ReactiveL3Q3            = 174,
            [Settings("R Фаза 3 Q4, вар")]
            ReactiveL3Q4            = 175,


            /// <summary>
            /// Apparent power follows the same layout from 180 to 215, and these labels use VA as
            /// the unit after the comma.
            /// </summary>
            [Settings("S+, VA",FilterParam="104")]
            TotalAggImport          = 180,
            [Settings("S-, VA",FilterParam="104")]
            TotalAggExport          = 181,
            [Settings("S Q1, VA")]
            TotalAggQ1              = 182,
            [Settings("S Q2, VA")]
            TotalAggQ2              = 183,
            [Settings("S Q3, VA")]
            TotalAggQ3              = 184,
            [Settings("S Q4, VA")]
            TotalAggQ4              = 185,


            [Settings("S+ Фаза 1, VA",FilterParam="104")]
            TotalL1Import           = 190,
            [Settings("S- Фаза 1, VA",FilterParam="104")]
            TotalL1Export           = 191,
            [Settings("S Фаза 1 Q1, VA")]
            TotalL1Q1               = 192,
            [Settings("S Фаза 1 Q2, VA")]
            TotalL1Q2               = 193,
            [Settings("S Фаза 1 Q3, VA")]
            TotalL1Q3               = 194,
            [Settings("S Фаза 1 Q4, VA")]
            TotalL1Q4               = 195,

            
            [Settings("S+ Фаза 2, VA", FilterParam = "104")]
            TotalL2Import           = 200,
            [Settings("S- Фаза 2, VA", FilterParam = "104")]
            TotalL2Export           = 201,
            [Settings("S Фаза 2 Q1, VA")]
            TotalL2Q1               = 202,
            [Settings("S Фаза 2 Q2, VA")]
            TotalL2Q2               = 203,
            [Settings("S Фаза 2 Q3, VA")]
            TotalL2Q3               = 204,
            [Settings("S Фаза 2 Q4, VA")]
            TotalL2Q4               = 205,


            [Settings("S+ Фаза 3, VA", FilterParam = "104")]
            TotalL3Import           = 210,
            [Settings("S- Фаза 3, VA", FilterParam = "104")]
            TotalL3Export           = 211,
            [Settings("S Фаза 3 Q1, VA")]
            TotalL3Q1               = 212,
            [Settings("S Фаза 3 Q2, VA")]
            TotalL3Q2               = 213,
            [Settings("S Фаза 3 Q3, VA")]
            TotalL3Q3               = 214,
            [Settings("S Фаза 3 Q4, VA")]
            TotalL3Q4               = 215,


            /// <summary>
            /// From Frequency on, members leave the ten-step layout and take single codes with
            /// gaps, such as 221 to 223 before Voltage0 and 228 between VoltageL3 and Current0.
            /// </summary>
            [Settings("F, Hz", FilterParam = "104")]
            Frequency               = 220,


            /// <summary>
            /// Voltage0 is not among the members QualityChToACIIString checks, so there it reaches
            /// the final p.ToString() call; Current0 and CurrentDif do the same.
            /// </summary>
            [Settings("U нулевого провода, V"  ,FilterParam="104")]
            Voltage0                = 224,
            [Settings("U Фаза 1, V"  ,FilterParam="104")]
            VoltageL1               = 225,
            [Settings("U Фаза 2, V"  ,FilterParam="104")]
            VoltageL2               = 226,
            [Settings("U Фаза 3, V"  ,FilterParam="104")]
            VoltageL3               = 227,


            [Settings("I нулевого провода, A", FilterParam = "104")]
            Current0                = 229,
            [Settings("I Фаза 1, A"          ,FilterParam="104")]
            CurrentL1               = 230,
            [Settings("I Фаза 2, A"          ,FilterParam="104")]
            CurrentL2               = 231,
            [Settings("I Фаза 3, A"          ,FilterParam="104")]
            CurrentL3               = 232,


            [Settings("Дифференциальный I, A", FilterParam = "104")]
            CurrentDif              =233,


            /// <summary>
            /// The Cos(Ф) labels contain no comma, so QualityChToString returns them unchanged for
            /// either value of WithDefDim.
            /// </summary>
            [Settings("Cos(Ф)", FilterParam = "104")]
            CosFi                   = 234,
            [Settings("Cos(Ф) Фаза 1", FilterParam = "104")]
            CosFiL1                 = 235,
            [Settings("Cos(Ф) Фаза 2", FilterParam = "104")]
            CosFiL2                 = 236,
            [Settings("Cos(Ф) Фаза 3", FilterParam = "104")]
            CosFiL3                 = 237,


            [Settings("U Межфазное 1-2, V", FilterParam = "104")]
            VoltageL12              =240,
            [Settings("U Межфазное 1-3, V", FilterParam = "104")]
            VoltageL13              =241,
            [Settings("U Межфазное 2-3, V", FilterParam = "104")]
            VoltageL23              =242,


            /// <summary>
            /// The angle labels have no comma and no unit, so QualityChToString never shortens
            /// them; unlike the angle members from 260 on, these three carry FilterParam="104".
            /// </summary>
            [Settings("Угол между векторами напряжений 1-2 фаз", FilterParam = "104")]
            AnglePhaseVoltageL12    =250,
            [Settings("Угол между векторами напряжений 1-3 фаз", FilterParam = "104")]
            AnglePhaseVoltageL13    =251,
            [Settings("Угол между векторами напряжений 2-3 фаз", FilterParam = "104")]
            AnglePhaseVoltageL23    =252,


            [Settings("Угол сдвига между векторами тока и напряжения Фаза 1", FilterParam = "104")]
            AngleUIL1               = 253,
            [Settings("Угол сдвига между векторами тока и напряжения Фаза 2", FilterParam = "104")]
            AngleUIL2               =254,
            [Settings("Угол сдвига между векторами тока и напряжения Фаза 3", FilterParam = "104")]
            AngleUIL3               =255,


            /// <summary>
            /// No member from the quadrants down to the end of the enum has a FilterParam, unlike
            /// the Import, Export, voltage, current and cos members above.
            /// </summary>
            [Settings("Мгновенный квадрант Фаза 1")]
            QuadrantL1              =256,
            [Settings("Мгновенный квадрант Фаза 2")]
            QuadrantL2              =257,
            [Settings("Мгновенный квадрант Фаза 3")]
            QuadrantL3              =258,
            [Settings("Мгновенный квадрант")]
            QuadrantAgg             =259,


            [Settings("Угол сдвига фазы напряжения Фаза 1")]
            AnglePhaseUL1           =260,
            [Settings("Угол сдвига фазы напряжения Фаза 2")]
            AnglePhaseUL2           =261,
            [Settings("Угол сдвига фазы напряжения Фаза 3")]
            AnglePhaseUL3           =262,
            [Settings("Угол сдвига фазы тока Фаза 1")]
            AnglePhaseIL1           =263,
            [Settings("Угол сдвига фазы тока Фаза 2")]
            AnglePhaseIL2           =264,
            [Settings("Угол сдвига фазы тока Фаза 3")]
            AnglePhaseIL3           =265,


            /// <summary>
            /// The sum and delta labels hold one comma before the unit, so with WithDefDim false
            /// "(A+)+(A-) Фаза 1, Вт" becomes "(A+)+(A-) Фаза 1".
            /// </summary>
            [Settings("(A+)+(A-), Вт")]
            ActiveSummAgg           =266,
            [Settings("(A+)+(A-) Фаза 1, Вт")]
            ActiveSummL1            =267,
            [Settings("(A+)+(A-) Фаза 2, Вт")]
            ActiveSummL2            =268,
            [Settings("(A+)+(A-) Фаза 3, Вт")]
            ActiveSummL3            =269,


            [Settings("(R+)+(R-), вар")]
            ReactiveSummAgg         =270,
            [Settings("(R+)+(R-) Фаза 1, вар")]
            ReactiveSummL1          =271,
            [Settings("(R+)+(R-) Фаза 2, вар")]
            ReactiveSummL2          =272,
            [Settings("(R+)+(R-) Фаза 3, вар")]
            ReactiveSummL3          =273,


            [Settings("(R+)-(R-), вар")]
            ReactiveDeltaAgg        =274,
            [Settings("(R+)-(R-) Фаза 1, вар")]
            ReactiveDeltaL1         =275,
            [Settings("(R+)-(R-) Фаза 2, вар")]
            ReactiveDeltaL2         =276,
            [Settings("(R+)-(R-) Фаза 3, вар")]
            ReactiveDeltaL3         =277,


            [Settings("Cos(Ф) экспорт")]
            CosFiExport             =278,
            [Settings("Cos(Ф) экспорт Фаза 1")]
            CosFiL1Export           =279,
            [Settings("Cos(Ф) экспорт Фаза 2")]
            CosFiL2Export           =280,
            [Settings("Cos(Ф) экспорт Фаза 3")]
            CosFiL3Export           =281,


            /// <summary>
            /// ActiveDeltaAgg resumes at 290 after the export cos members end at 281, which leaves
            /// 282 to 289 unused.
            /// </summary>
            [Settings("(A+)-(A-), Вт")]
            ActiveDeltaAgg          =290,
            [Settings("(A+)-(A-) Фаза 1, Вт")]
            ActiveDeltaL1           =291,
            [Settings("(A+)-(A-) Фаза 2, Вт")]
            ActiveDeltaL2           =292,
            [Settings("(A+)-(A-) Фаза 3, Вт")]
            ActiveDeltaL3           =293,

        } //enum ParamType


        /// <summary>
        /// Перевести параметр мгновенных параметров в строку как в квалификации
        /// </summary>
        public static string QualityChToString(ParamType Ch, bool WithDefDim)
        {
            // The label text comes from SettingsAttribute.EnumToStr; when WithDefDim is true it is
            // returned as it comes.
            string s = SettingsAttribute.EnumToStr(Ch);

            if (!WithDefDim)
            {
                // LastIndexOf finds the final comma, so only the trailing unit is cut: in "A+ Фаза
                // 1, Вт" the comma sits at index 9, and Substring(0, 9) gives "A+ Фаза 1".
                int i = s.LastIndexOf(',');
                // A result of -1 means there is no comma, and the whole text falls through to the
                // return below; a comma at index 0 is also left in place, since cutting there
                // would leave an empty string.
                if (i > 0)
                {
                    string s1  = s.Substring(0, i);
                    return s1;
                }
            }

            return s;
        }

        /// <summary>
        /// Checks p against the listed members one by one, and the first match returns; each
        /// returned string equals the member's own name, so for a listed member the result is the
        /// same as p.ToString().
        /// </summary>
        public static string QualityChToACIIString(ParamType p)
        {
            // UnknownParamType gives its identifier here rather than its "???" label.
            if (p == ParamType.UnknownParamType) return "UnknownParamType"; 

            if (p == ParamType.ActiveAggImport) return "ActiveAggImport";
            if (p == ParamType.ActiveAggExport) return "ActiveAggExport";
            if (p == ParamType.ActiveAggQ1) return "ActiveAggQ1";
            if (p == ParamType.ActiveAggQ2) return "ActiveAggQ2";
            if (p == ParamType.ActiveAggQ3) return "ActiveAggQ3";
            if (p == ParamType.ActiveAggQ4) return "ActiveAggQ4";

            if (p == ParamType.ActiveL1Import) return "ActiveL1Import";
            if (p == ParamType.ActiveL1Export) return "ActiveL1Export";
            if (p == ParamType.ActiveL1Q1) return "ActiveL1Q1";
            if (p == ParamType.ActiveL1Q2) return "ActiveL1Q2";
            if (p == ParamType.ActiveL1Q3) return "ActiveL1Q3";
            if (p == ParamType.ActiveL1Q4) return "ActiveL1Q4";

            if (p == ParamType.ActiveL2Import) return "ActiveL2Import";
            if (p == ParamType.ActiveL2Export) return "ActiveL2Export";
            if (p == ParamType.ActiveL2Q1) return "ActiveL2Q1";
            if (p == ParamType.ActiveL2Q2) return "ActiveL2Q2";
            if (p == ParamType.ActiveL2Q3) return "ActiveL2Q3";
            if (p == ParamType.ActiveL2Q4) return "ActiveL2Q4";

            if (p == ParamType.ActiveL3Import) return "ActiveL3Import";
            if (p == ParamType.ActiveL3Export) return "ActiveL3Export";
            if (p == ParamType.ActiveL3Q1) return "ActiveL3Q1";
            if (p == ParamType.ActiveL3Q2) return "ActiveL3Q2";
            if (p == ParamType.ActiveL3Q3) return "ActiveL3Q3";
            if (p == ParamType.ActiveL3Q4) return "ActiveL3Q4";

            if (p == ParamType.ReactiveAggImport) return "ReactiveAggImport";
            if (p == ParamType.ReactiveAggExport) return "ReactiveAggExport";
            if (p == ParamType.ReactiveAggQ1) return "ReactiveAggQ1";
            if (p == ParamType.ReactiveAggQ2) return "ReactiveAggQ2";
            if (p == ParamType.ReactiveAggQ3) return "ReactiveAggQ3";
            if (p == ParamType.ReactiveAggQ4) return "ReactiveAggQ4";

            if (p == ParamType.ReactiveL1Import) return "ReactiveL1Import";
            if (p == ParamType.ReactiveL1Export) return "ReactiveL1Export";
            if (p == ParamType.ReactiveL1Q1) return "ReactiveL1Q1";
            if (p == ParamType.ReactiveL1Q2) return "ReactiveL1Q2";
            if (p == ParamType.ReactiveL1Q3) return "ReactiveL1Q3";
            if (p == ParamType.ReactiveL1Q4) return "ReactiveL1Q4";

            if (p == ParamType.ReactiveL2Import) return "ReactiveL2Import";
            if (p == ParamType.ReactiveL2Export) return "ReactiveL2Export";
            if (p == ParamType.ReactiveL2Q1) return "ReactiveL2Q1";
            if (p == ParamType.ReactiveL2Q2) return "ReactiveL2Q2";
            if (p == ParamType.ReactiveL2Q3) return "ReactiveL2Q3";
            if (p == ParamType.ReactiveL2Q4) return "ReactiveL2Q4";

            if (p == ParamType.ReactiveL3Import) return "ReactiveL3Import";
            if (p == ParamType.ReactiveL3Export) return "ReactiveL3Export";
            if (p == ParamType.ReactiveL3Q1) return "ReactiveL3Q1";
            if (p == ParamType.ReactiveL3Q2) return "ReactiveL3Q2";
            if (p == ParamType.ReactiveL3Q3) return "ReactiveL3Q3";
            if (p == ParamType.ReactiveL3Q4) return "ReactiveL3Q4";

            if (p == ParamType.TotalAggImport) return "TotalAggImport";
            if (p == ParamType.TotalAggExport) return "TotalAggExport";
            if (p == ParamType.TotalAggQ1) return "TotalAggQ1";
            if (p == ParamType.TotalAggQ2) return "TotalAggQ2";
            if (p == ParamType.TotalAggQ3) return "TotalAggQ3";
            if (p == ParamType.TotalAggQ4) return "TotalAggQ4";

            if (p == ParamType.TotalL1Import) return "TotalL1Import";
            if (p == ParamType.TotalL1Export) return "TotalL1Export";
            if (p == ParamType.TotalL1Q1) return "TotalL1Q1";
            if (p == ParamType.TotalL1Q2) return "TotalL1Q2";
            if (p == ParamType.TotalL1Q3) return "TotalL1Q3";
            if (p == ParamType.TotalL1Q4) return "TotalL1Q4";

            if (p == ParamType.TotalL2Import) return "TotalL2Import";
            if (p == ParamType.TotalL2Export) return "TotalL2Export";
            if (p == ParamType.TotalL2Q1) return "TotalL2Q1";
            if (p == ParamType.TotalL2Q2) return "TotalL2Q2";
            if (p == ParamType.TotalL2Q3) return "TotalL2Q3";
            if (p == ParamType.TotalL2Q4) return "TotalL2Q4";

            if (p == ParamType.TotalL3Import) return "TotalL3Import";
            if (p == ParamType.TotalL3Export) return "TotalL3Export";
            if (p == ParamType.TotalL3Q1) return "TotalL3Q1";
            if (p == ParamType.TotalL3Q2) return "TotalL3Q2";
            if (p == ParamType.TotalL3Q3) return "TotalL3Q3";
            if (p == ParamType.TotalL3Q4) return "TotalL3Q4";

            // Only Frequency and the per-phase voltage, current, cos and line-voltage members are
            // listed from here on; Voltage0, Current0, CurrentDif, CosFi, the angles, quadrants,
            // sums, deltas and export cos members go on to the final return.
            if (p == ParamType.Frequency) return "Frequency";

            if (p == ParamType.VoltageL1) return "VoltageL1";
            if (p == ParamType.VoltageL2) return "VoltageL2";
            if (p == ParamType.VoltageL3) return "VoltageL3";

            if (p == ParamType.CurrentL1) return "CurrentL1";
            if (p == ParamType.CurrentL2) return "CurrentL2";
            if (p == ParamType.CurrentL3) return "CurrentL3";

            if (p == ParamType.CosFiL1) return "CosFiL1";
            if (p == ParamType.CosFiL2) return "CosFiL2";
            if (p == ParamType.CosFiL3) return "CosFiL3";

            if (p == ParamType.VoltageL12) return "VoltageL12";
            if (p == ParamType.VoltageL13) return "VoltageL13";
            if (p == ParamType.VoltageL23) return "VoltageL23";

            // Any value not matched above lands here: a defined member gives its name, so
            // QuadrantL1 yields "QuadrantL1", while a number with no member, such as
            // (ParamType)999, yields "999".
            return p.ToString();
        }

        /// <summary>
        /// Builds a single line with no line breaks: the timestamp, the reading count in brackets,
        /// then the pairs; with two readings it reads like "…[2]:ActiveAggImport=…;VoltageL1=…;".
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // In this custom format "/" is replaced by the current culture's date separator and HH
            // is the 24-hour clock; the brackets hold "null" when aray is null and the array
            // length otherwise.
            sb.Append(string.Format("{0:dd/MM/yyyy HH:mm:ss} [{1}]", dt,(aray==null?"null":aray.Length.ToString())));
            // The colon and pairs are added only for a non-null array, so an empty array gives
            // "[0]:" with nothing after it, and a null one ends at "[null]".
            if (aray != null)
            {
                sb.Append(":");
                foreach(InstantaneousParameter param in aray)
                {
                    // Names come from QualityChToACIIString, not QualityChToString, so the line
                    // holds identifiers such as VoltageL1 rather than labels; every pair, the last
                    // included, ends with ";", and string.Format writes ParameterValue using the
                    // current culture.
                    sb.Append(string.Format("{0}={1};", QualityChToACIIString(param.ParameterType), param.ParameterValue));
                }
            }
            return sb.ToString();
        }

    }

#endregion
}
