using Quarerio.Common.Shared;

namespace Quarerio.DM.RadioPort.ProtocolRP
{
    /// <summary>
    /// Команды, посылаемые клиентом
    /// </summary>
    public enum CommandClient
    {
        /// <summary>
        /// Codes 1..7 are the requests. Each answer in ProtocolRP.CommandServer is the same code
        /// plus 0x80, e.g. Init 1 answers as 0x81.
        /// </summary>
        [Settings("None")]
        None = 0,

        //конфигурирование РП
        [Settings("Init")]
        Init = 1,

        //запрос состояния РП
        [Settings("State")]
        State = 2,

        //опрос ТС
        [Settings("PollTS")]
        PollTS = 3,

        //опрос ТИТ
        [Settings("PollTIT")]
        PollTIT = 4,

        //опрос ТИР
        [Settings("PollTIR")]
        PollTIR = 5,


        //управление ТУ
        [Settings("SwitchTU")]
        SwitchTU = 6,

        /// <summary>
        /// Опрос значения отдельного TIT
        /// </summary>
        [Settings("PollValueTIT")]
        PollValueTIT = 7
    }
}
