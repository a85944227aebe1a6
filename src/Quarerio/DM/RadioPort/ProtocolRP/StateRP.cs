using System;
using Quarerio.Common.Shared;

namespace Quarerio.DM.RadioPort.ProtocolRP
{
    /// <summary>
    /// Битовые флаги, описывающие состояние РП
    /// Добавляемые элементы должны наследовать StateRP
    /// </summary>
    [Flags]
    public enum StateRP
    {
        /// <summary>
        /// Unlike the quality flags, this is not backed by byte; only bit 0x01 is defined.
        /// </summary>
        [Settings("None")]
        None = 0x00,

        //был ли в этот цикл отключен ввод питания
        [Settings("PowerOff")]
        PowerOff = 0x01
    }
}
