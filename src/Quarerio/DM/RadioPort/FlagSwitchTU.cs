using Quarerio.Common.Shared;

namespace Quarerio.DM.RadioPort
{
    /// <summary>
    /// Битовые флаги, описывающие параметры управления ТУ
    /// </summary>
    [System.Serializable]
    [System.Flags]
    [ExcludeObfuscation]
    public enum FlagSwitchTU : byte
    {
        /// <summary>
        /// Values are single bits of one byte and may be combined, e.g. On | RestoreTU gives 9.
        /// </summary>
        [Settings("None")]
        None = 0,

        [Settings("On")]
        On = 1, //1-включить, 0-выключить

        [Settings("UseHoldTime")]
        UseHoldTime = 2, //1-int, 0-long длительность удержания

        [Settings("CyclicSwitch")]
        CyclicSwitch = 4, //1-включить, 0-выключить

        //выполнить автоматическое включение ТУ по таймауту
        [Settings("RestoreTU")]
        RestoreTU = 8
    }
}
