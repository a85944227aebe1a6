using System;
using Quarerio.Common.Shared;

namespace Quarerio.DM.TMDA
{
    /// <summary>
    /// Статус работы ТМДА 
    /// </summary>
    [Serializable]
    [ExcludeObfuscation]
    public enum DeviceState
    {
        //Статус неопределенный
        None = 0,

        /// <summary>
        /// Values run 1..4, and 0 stays None, the enum's default.
        /// </summary>
        OK = 1,

        NotAnswer = 2,

        AnswerNotCorrect = 3,

        Reset = 4
    }
}
