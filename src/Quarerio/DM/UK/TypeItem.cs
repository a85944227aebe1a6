namespace Quarerio.DM.UK
{
    /// <summary>
    /// Типы опроса
    /// </summary>
    public enum TypeItem
    {
        /// <summary>
        /// None is 0 with implicit numbering, so TS through TIT are 1..4 by declaration order.
        /// </summary>
        None,

        /// <summary>
        /// Опрос ТС
        /// </summary>
        TS,

        /// <summary>
        /// Опрос ТИР
        /// </summary>
        TIR,

        /// <summary>
        /// Управление ТУ
        /// </summary>
        TU,

        /// <summary>
        /// Опрос ТИТ
        /// </summary>
        TIT
    }
}
