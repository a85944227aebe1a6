namespace Quarerio.DM.TMDA.Protocol
{
    /// <summary>
    /// ResetTMDA is 0, so a default EventTMDA value reads as a reset.
    /// </summary>
    public enum EventTMDA
    {
        /// <summary>
        /// перезагрузка по питанию
        /// </summary>
        ResetTMDA = 0,
    }
}
