using System;

namespace Quarerio.Common.Shared
{
    /// <summary>
    /// Уровень трассировки. Сообщение пишется, если его уровень не больше заданного
    /// (BelrilixDiagnose.IsTrace), поэтому All пропускает всё.
    /// </summary>
    [Serializable]
    [ExcludeObfuscation]
    public enum TraceLevel
    {
        [Settings("Сервисная информация")]
        Service = 0,
        [Settings("Обмен данными")]
        DataTransmit = 1,
        [Settings("Отладка")]
        Debug = 2,
        [Settings("Все")]
        All = 3
    }
}
