namespace Quarerio.DM.TMDA.Protocol
{
    /// <summary>
    /// Типы сообщений, посылаемых клиентом серверу
    /// </summary>
    public enum CommandClient
    {
        /// <summary>
        /// Команда конфигурирования ТМДА
        /// </summary>
        InitTS = 0x01,

        /// <summary>
        /// PollTIR 0x02 and PollTIT 0x03 are answered by server codes 0x82 and 0x83.
        /// </summary>
        PollTIR = 0x02,
        PollTIT = 0x03,
        PollTMDA = 0x04,
        PollTS = 0x05,


        /// <summary>
        /// Запросить состояние ТМДА
        /// </summary>
        PollStateTMDA = 0x06
    }
}
