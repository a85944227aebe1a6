namespace Quarerio.Common.Zlib
{
    /// <summary>
    /// Константы zlib.
    /// </summary>
    public sealed class zlibConst
    {
        /// <summary>
        /// Наибольший уровень сжатия.
        /// </summary>
        public const int Z_BEST_COMPRESSION = 9;
    }
}
