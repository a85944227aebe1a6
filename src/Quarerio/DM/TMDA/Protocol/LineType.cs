using Quarerio.Common.Shared;

namespace Quarerio.DM.TMDA.Protocol
{
    /// <summary>
    /// Описывает тип канала связи используемый для ТМДА
    /// </summary>
    [ExcludeObfuscation]
    public enum LineType
    {
        /// <summary>
        /// Values start at 0, so a default LineType is RS485.
        /// </summary>
        [Settings("RS485")]
        RS485 = 0,

        [Settings("IP485")]
        IP485 = 1,

        [Settings("RS232")]
        RS232 = 2
    }
}
