using System;
using System.Collections.Generic;
using System.Threading;
using Quarerio.Public.TK_16L;

namespace Quarerio.DM.RadioPort
{
    /// <summary>
    /// Потоки опроса устройств РП: один поток на идентификатор; обработчики с одним
    /// идентификатором вызываются по очереди в одном потоке.
    /// </summary>
    public class ListThreadRP : IDisposable
    {
        /// <summary>
        /// Pause in ms after each pass over the handlers, so a thread whose handlers return at once
        /// does not spin.
        /// </summary>
        private const int _sleepPeriod = 10;

        private class ThreadRP
        {
            public Thread Thread;
            /// <summary>
            /// Volatile so the worker sees a stop set from another thread without taking a lock.
            /// </summary>
            public volatile bool IsAlive = true;
            public List<Action<ITK16_L_WatchDog>> Handlers = new List<Action<ITK16_L_WatchDog>>();
            public ITK16_L_WatchDog Watchdog;
        }

        private readonly Dictionary<string, ThreadRP> _threads = new Dictionary<string, ThreadRP>();

        /// <summary>Добавить обработчик в поток с идентификатором ident (поток создается при необходимости)</summary>
        public void AddHandler(string ident, Action<ITK16_L_WatchDog> handler, ITK16_L_WatchDog watchdog)
        {
            lock (_threads)
            {
                ThreadRP threadRP;
                if (!_threads.TryGetValue(ident, out threadRP))
                {
                    threadRP = new ThreadRP();
                    // The watchdog comes from the first AddHandler for this ident. Later calls'
                    // watchdog arguments are ignored.
                    threadRP.Watchdog = watchdog;
                    _threads.Add(ident, threadRP);
                    ThreadRP current = threadRP;
                    threadRP.Thread = new Thread(() => ThreadProcess(current)) { IsBackground = true };
                    threadRP.Thread.Start();
                }
                // The Handlers lock is taken inside the _threads lock here and in RemoveHandler.
                // The worker takes only the Handlers lock, so the lock order stays consistent.
                lock (threadRP.Handlers)
                {
                    threadRP.Handlers.Add(handler);
                }
            }
        }

        /// <summary>Удалить обработчик; поток без обработчиков завершается</summary>
        public void RemoveHandler(string ident, Action<ITK16_L_WatchDog> handler, ITK16_L_WatchDog watchdog)
        {
            ThreadRP threadRP;
            lock (_threads)
            {
                if (!_threads.TryGetValue(ident, out threadRP))
                    return;
                lock (threadRP.Handlers)
                {
                    threadRP.Handlers.Remove(handler);
                    if (threadRP.Handlers.Count > 0)
                        return;
                }
                // The entry is dropped and the thread stopped inside the lock, so a concurrent
                // AddHandler for the same ident starts a new thread instead of joining a stopping
                // one.
                _threads.Remove(ident);
                threadRP.IsAlive = false;
            }
            // Join happens outside the lock and is skipped when a handler removes itself from its
            // own thread; joining its own thread would never return.
            if (threadRP.Thread != Thread.CurrentThread)
                threadRP.Thread.Join();
        }

        public void Dispose()
        {
            List<ThreadRP> threads;
            lock (_threads)
            {
                // Snapshot and clear under the lock, then stop and join outside it, as in
                // RemoveHandler.
                threads = new List<ThreadRP>(_threads.Values);
                _threads.Clear();
            }
            foreach (ThreadRP threadRP in threads)
            {
                threadRP.IsAlive = false;
                if (threadRP.Thread != Thread.CurrentThread)
                    threadRP.Thread.Join();
            }
        }

        private void ThreadProcess(ThreadRP threadRP)
        {
            while (threadRP.IsAlive)
            {
                Action<ITK16_L_WatchDog>[] handlers;
                lock (threadRP.Handlers)
                {
                    // Handlers run on a copy, so they can add or remove handlers without blocking
                    // on this lock.
                    handlers = threadRP.Handlers.ToArray();
                }
                // A stop takes effect after the currently running handler returns.
                for (int i = 0; i < handlers.Length && threadRP.IsAlive; i++)
                {
                    try
                    {
                        handlers[i](threadRP.Watchdog);
                    }
                    catch (Exception e)
                    {
                        // A throwing handler is logged; the rest still run, and it is called again
                        // on the next pass.
                        Common.LogException("ListThreadRP.ThreadProcess", e, threadRP.Watchdog);
                    }
                }
                Thread.Sleep(_sleepPeriod);
            }
        }
    }
}
