namespace Quarerio.DM.TMDA.Protocol
{
    /// <summary>
    /// Типы сообщений-ответов, посылаемых Clientом Серверу
    /// </summary>
    public enum CommandServer
    {
        /// <summary>
        /// Every answer code has the high bit 0x80 set, e.g. PollStateTMDA 0x86.
        /// </summary>
        StateTS = 0x81,
        PollTIR = 0x82,
        PollTIT = 0x83,
        EventTMDA = 0x84,
        StateLink = 0x85,
        PollStateTMDA = 0x86
    }
}
