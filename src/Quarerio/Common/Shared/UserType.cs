using System;

namespace Quarerio.Common.Shared
{
    /// <summary>
    /// Тип пользователя. Значения - биты, права доступа к настройкам задаются их сочетанием.
    /// </summary>
    [Flags]
    [Serializable]
    [ExcludeObfuscation]
    public enum UserType
    {
        None = 0,
        [Settings("Пользователь")]
        User = 1,
        [Settings("Поддержка")]
        Support = 2,
        [Settings("Администратор")]
        Admin = 4
    }
}
