namespace Quarerio.TK_16L.Common
{
    /// <summary>
    /// Linux: системного сторожевого таймера с именами нет, поэтому вызовы дают результат
    /// базового класса, а время с последнего старта или обновления отсчитывает секундомер
    /// TTK16L_WatchDog.
    /// </summary>
    internal class TTK16L_WatchDogAPI_Linux : TTK16L_WatchDogAPI
    {
    }
}
