namespace Quarerio.DM.UK
{
    /// <summary>
    /// Результат выполнения команды ReadCpuId
    /// </summary>
    public enum EReadCpuIdErrorCode
    {
        /// <summary>
        /// Reported with the cpuId string in IUKReceive.OnReadCpuId; OK is 0, the default.
        /// </summary>
        OK = 0,

        /// <summary>
        /// Код ошибки, при котором указанная команда не поддерживается блоком УК
        /// </summary>
        NotSupported = 1,

        /// <summary>
        /// Код ошибки, указывающий на ошибку, которая произошла во время выполнения команды командной сборкой
        /// </summary>
        ErrorUK = 2
    }
}
