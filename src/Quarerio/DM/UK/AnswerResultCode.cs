using Quarerio.Common.Shared;

namespace Quarerio.DM.UK
{
    /// <summary>
    /// Код завершения команды
    /// </summary>
    public enum AnswerResultCode
    {
        /// <summary>
        /// Fail is implicitly 1, and the settings keys match the member names.
        /// </summary>
        [Settings("OK")]
        OK = 0,

        [Settings("Fail")]
        Fail
    }
}
