namespace Quarerio.DM.UK
{
    /// <summary>
    /// Типы сообщений, посылаемых клиентом серверу
    /// </summary>
    public enum CommandClient
    {
        /// <summary>
        /// Codes 3..6 are unused, and ReadCpuId 13 is answered by server code 0x8D.
        /// </summary>
        None = 0,

        PollTIR = 1,

        ControlTU = 2,

        PollTIT = 7,

        PollTS = 8,

        PollResourceTK = 9,

        /// <summary>
        /// Запросить состояние блока УК
        /// </summary>
        PollStateUK = 10,

        SetTuMask = 11,

        SetTITValueMask = 12,

        ReadCpuId = 13
    }
}
