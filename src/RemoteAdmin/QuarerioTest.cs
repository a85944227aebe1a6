namespace Quarerio.Common.Shared
{
    /// <summary>
    /// Базовый класс теста контроллера: сборка теста содержит тип, унаследованный от него
    /// напрямую, с открытым конструктором без параметров (RemoteAdmin.Common.GetTest).
    /// </summary>
    public abstract class QuarerioTest
    {
    }
}
