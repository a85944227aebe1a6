namespace Quarerio.TK_16L.Common
{
    /// <summary>
    /// Сообщение о необходимости остановки работы дочернего потока
    /// </summary>
    /// <param name="message">Причина необходимости остановки</param>
    public delegate void WatchdogCauseSuspendHandler(out string message);
}
