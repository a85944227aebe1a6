namespace Quarerio.Common.Shared
{
    /// <summary>
    /// Базовый класс теста, загружаемого из сборки (RemoteAdmin.Common.GetTest ищет в сборке
    /// первый тип, прямо унаследованный от него).
    /// </summary>
    public abstract class QuarerioTest
    {
    }
}
