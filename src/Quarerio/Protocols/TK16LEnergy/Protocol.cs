/*
 * Defines the energy protocol's result codes, plus the enums and the struct that describe a poll
 * mode and serial link settings; several members carry Settings captions.
 */
using System;

namespace Quarerio.Protocols.TK16LEnergy
{
    [Quarerio.Common.Shared.ExcludeObfuscation]
    public enum ResultCode
    {
        /// <summary>
        /// Members up to MeterInSilentTime take the implicit values 0 to 9, and 10 to 15 are
        /// unassigned before QualityNotSupportenForThisMeter = 16.
        /// </summary>
        OK,
        NotExistActiveMeter,
        EncorrectFormatCommand,
        UnknownNumberCommand,
        DataBaseError,
        DataReadError,
        PortThreadWaitTimeOut,
        MeterBusyByAnotherServer,
        MeterAlreadyInWork,
        MeterInSilentTime,
        QualityNotSupportenForThisMeter = 16,

        FailOpenComPort = 17,

        Fail = 255
    }

    [Serializable]
    [Quarerio.Common.Shared.ExcludeObfuscation]
    [Quarerio.Common.Shared.Settings("Тип опроса")]
    public enum QualityRequestMode
    {
        None = 0,
        [Quarerio.Common.Shared.Settings("Оперативный")]
        RefreshRateOut = 1,
        [Quarerio.Common.Shared.Settings("Постоянный")]
        Mode2 = 2,
        /// <summary>
        /// Mode3, like None, carries no Settings caption.
        /// </summary>
        Mode3 = 3,
        [Quarerio.Common.Shared.Settings("Фоновый")]
        Mac = 4
    }

    [Serializable]
    [Quarerio.Common.Shared.ExcludeObfuscation]
    [Quarerio.Common.Shared.Settings("Биты данных")]
    public enum LinkDataBits
    {
        /// <summary>
        /// The stored value is not the bit count: 0 means 8 bits and each step up removes one, so
        /// bit5 is 3.
        /// </summary>
        [Quarerio.Common.Shared.Settings("8")]
        bit8 = 0,
        [Quarerio.Common.Shared.Settings("7")]
        bit7 = 1,
        [Quarerio.Common.Shared.Settings("6")]
        bit6 = 2,
        [Quarerio.Common.Shared.Settings("5")]
        bit5 = 3
    }

    [Serializable]
    [Quarerio.Common.Shared.ExcludeObfuscation]
    [Quarerio.Common.Shared.Settings("Стоп-биты")]
    public enum LinkStopBits
    {
        [Quarerio.Common.Shared.Settings("1")]
        bitOne = 0,
        /// <summary>
        /// bitHalf stands for 1.5 stop bits, as its caption shows, not half a bit.
        /// </summary>
        [Quarerio.Common.Shared.Settings("1.5")]
        bitHalf = 1,
        [Quarerio.Common.Shared.Settings("2")]
        bitTwo = 2
    }

    [Serializable]
    [Quarerio.Common.Shared.ExcludeObfuscation]
    public struct LinkParams
    {
        public LinkBaudRate BaudRate;
        public LinkParity Parity;
        public LinkStopBits StopBits;
        public LinkDataBits DataBits;
    }
}
