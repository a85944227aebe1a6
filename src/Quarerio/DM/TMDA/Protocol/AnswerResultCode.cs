namespace Quarerio.DM.TMDA.Protocol
{
    /// <summary>
    /// Код завершения команды
    /// </summary>
    public enum AnswerResultCode
    {
        /// <summary>
        /// Fail is implicitly 1, the next value after OK.
        /// </summary>
        OK = 0,
        Fail
    }
}
