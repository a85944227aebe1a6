using System;

namespace Quarerio.Common.Shared
{
    /// <summary>
    /// Помечает тип или член, имена которого должны сохраниться (сериализация, отражение).
    /// Только метка: сам атрибут ничего не делает.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = false)]
    public class ExcludeObfuscationAttribute : Attribute
    {
    }
}
