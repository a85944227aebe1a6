using System.Collections.Generic;

namespace Quarerio.TK_16L.Common
{
    /// <summary>
    /// Запущенные сторожевые таймеры процесса.
    /// </summary>
    public static class TTK16L_WatchDog_List
    {
        private static readonly List<TTK16L_WatchDog> _list = new List<TTK16L_WatchDog>();

        /// <summary>
        /// Добавить таймер; повторный запуск того же таймера не добавляет его второй раз.
        /// </summary>
        public static void Add_WatchDog(TTK16L_WatchDog watchdog)
        {
            lock (_list)
            {
                if (!_list.Contains(watchdog))
                    _list.Add(watchdog);
            }
        }

        public static void Remove_WatchDog(TTK16L_WatchDog watchdog)
        {
            lock (_list)
            {
                _list.Remove(watchdog);
            }
        }
    }
}
