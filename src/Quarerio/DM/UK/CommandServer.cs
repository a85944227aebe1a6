namespace Quarerio.DM.UK
{
    /// <summary>
    /// Типы сообщений-ответов, посылаемых Clientом Серверу
    /// </summary>
    public enum CommandServer
    {
        /// <summary>
        /// Регистрация канала
        /// </summary>
        StateTS = 0x81,

        PollTIR = 0x82,
        ControlTU = 0x83,
        PollTIT = 0x87,
        ResourceTK = 0x90,
        CompleteControlTU = 0x84,

        /// <summary>
        /// Ответ состояния УК
        /// </summary>
        PollStateUK = 0x8A,

        /// <summary>
        /// SetTITValueMask 12 answers as 0x8C and ReadCpuId 13 as 0x8D, each the request plus 0x80.
        /// </summary>
        SetTITValueMask = 0x8C,
        ReadCpuId = 0x8D
    }
}
