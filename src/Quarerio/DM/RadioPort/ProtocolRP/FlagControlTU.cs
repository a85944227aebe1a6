using System;
using Quarerio.Common.Shared;

namespace Quarerio.DM.RadioPort.ProtocolRP
{
    /// <summary>
    /// Битовые флаги, описывающие параметры управления ТУ
    /// </summary>
    [Flags]
    public enum FlagControlTU : byte
    {
        /// <summary>
        /// Same bits as FlagSwitchTU, minus RestoreTU (8). Combine them with |, e.g. On |
        /// CyclicSwitch is 5.
        /// </summary>
        [Settings("None")]
        None = 0,

        [Settings("On")]
        On = 0x01, //1-включить, 0-выключить

        [Settings("UseHoldTime")]
        UseHoldTime = 0x02, //1-int, 0-long длительность удержания

        [Settings("CyclicSwitch")]
        CyclicSwitch = 0x04 //1-включить, 0-выключить
    }
}
