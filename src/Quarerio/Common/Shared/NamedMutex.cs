using System;
using System.Threading;

namespace Quarerio.Common.Shared
{
    /// <summary>
    /// Именованный мьютекс, общий для процессов с одним именем.
    /// </summary>
    public class NamedMutex
    {
        private Mutex _mutex;
        private bool _owned;

        /// <summary>
        /// Создаёт мьютекс. Возвращает false, если мьютекс с таким именем уже существует; как и
        /// в Win32, объект тогда всё равно ссылается на этот мьютекс, а OpenMutex его подтверждает.
        /// </summary>
        public bool CreateMutex(string name, bool initiallyOwned)
        {
            bool createdNew;
            _mutex = new Mutex(initiallyOwned, GetName(name), out createdNew);
            _owned = initiallyOwned && createdNew;
            return createdNew;
        }

        /// <summary>
        /// Открывает существующий мьютекс.
        /// </summary>
        public void OpenMutex(string name, bool initiallyOwned)
        {
            if (_mutex == null)
                _mutex = Mutex.OpenExisting(GetName(name));
            if (initiallyOwned)
                WaitOne(Timeout.Infinite);
        }

        /// <summary>
        /// Ждёт мьютекс не дольше timeout мс. Если время вышло, мьютекс не захвачен и
        /// ReleaseMutex ничего не делает.
        /// </summary>
        public void WaitOne(int timeout)
        {
            try
            {
                _owned = _mutex.WaitOne(timeout, false);
            }
            catch (AbandonedMutexException)
            {
                _owned = true;
            }
        }

        public void ReleaseMutex()
        {
            if (!_owned)
                return;
            _owned = false;
            _mutex.ReleaseMutex();
        }

        /// <summary>
        /// Windows reads a backslash in a mutex name as a namespace separator, and the names here
        /// carry file paths.
        /// </summary>
        private static string GetName(string name)
        {
            return name.Replace('\\', '/');
        }
    }
}
