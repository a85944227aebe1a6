using Quarerio.Common.Shared;

namespace Quarerio.DM.RadioPort.ProtocolRP
{
    /// <summary>
    /// Команды посылаемые сервером
    /// </summary>
    public enum CommandServer
    {
        /// <summary>
        /// Answer code equals the request code | 0x80, so the high bit tells answers from requests.
        /// PollValueTIT 7 comes back as 0x87.
        /// </summary>
        [Settings("None")]
        None = 0,

        //конфигурирование РП
        [Settings("Init")]
        Init = 0x81,

        //ответ состояния РП
        [Settings("State")]
        State = 0x82,

        //опрос ТС
        [Settings("PollTS")]
        PollTS = 0x83,

        /// <summary>
        /// Answer to PollTIT, request code 4.
        /// </summary>
        [Settings("PollTIT")]
        PollTIT = 0x84,

        /// <summary>
        /// ответ
        /// </summary>
        [Settings("PollTIR")]
        PollTIR = 0x85,

        /// <summary>
        /// ответ
        /// </summary>
        [Settings("SwitchTU")]
        SwitchTU = 0x86,

        /// <summary>
        /// ответ
        /// </summary>
        [Settings("PollValueTIT")]
        PollValueTIT = 0x87
    }
}
