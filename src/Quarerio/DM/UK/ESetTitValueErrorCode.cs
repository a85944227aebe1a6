namespace Quarerio.DM.UK
{
    /// <summary>
    /// Результат выполнения команды SetTitValueMask
    /// </summary>
    public enum ESetTitValueErrorCode
    {
        /// <summary>
        /// Reported through IUKReceive.OnSetTitValueMask; ErrorUK shares value 2 with
        /// EReadCpuIdErrorCode.ErrorUK.
        /// </summary>
        OK = 0,

        /// <summary>
        /// Код ошибки, указывающий, что задаваемое значение превышает максимально допустимое значение доп. параметра
        /// </summary>
        ExceedMaxValue = 1,

        /// <summary>
        /// Код ошибки, указывающий на ошибку, которая произошла во время выполнения команды командной сборкой
        /// </summary>
        ErrorUK = 2
    }
}
