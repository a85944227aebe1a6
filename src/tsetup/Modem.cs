namespace Quarerio.Common.Shared
{
    /// <summary>
    /// Параметры модема ТСетапа, общие для его частей.
    /// </summary>
    public static class Modem
    {
        /// <summary>
        /// Флаг модема cache: журналы сеансов связи пишутся в каталог кэша (tsetup.Common.TraceCacheDirectory).
        /// </summary>
        public static bool TraceCache { get; set; }
    }
}
