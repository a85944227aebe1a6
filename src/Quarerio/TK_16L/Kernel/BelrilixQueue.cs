/*
 * Pools reusable tasks and queues them by priority for worker threads, keeping every task in one
 * list that is guarded by a lock on that list. A producer gets an instance of a type with
 * GetFreeTask and submits it with ExecuteTask, which marks it Ready and signals the event; the
 * producer may then wait on the task itself. A consumer claims Ready tasks as Running through
 * WaitTaskForProcess and calls CompleteProcess on them. Completed tasks are found with
 * GetCompleteTask or GetCompleteTasks and return to the pool through SetFreeTask.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Quarerio.TK_16L.Kernel
{
    public class BelrilixQueue: IDisposable
    {
        /// <summary>
        /// Holds every task handed out, whatever its state, so it acts as both the reuse pool and
        /// the priority order, and it is the lock object too.
        /// </summary>
        private List<BelrilixTaskBase> _tasks = new List<BelrilixTaskBase> ();
        
        /// <summary>
        /// ExecuteTask sets it when tasks become Ready, and consumers reset it before they look, so
        /// a waiting consumer wakes on the next submission.
        /// </summary>
        private ManualResetEvent _eventAddTask = new ManualResetEvent (false);

        public BelrilixQueue()
        {
            
        }

        /// <summary>
        /// Disposes each held task and closes the event, then nulls both fields so a second call,
        /// such as the finalizer's, does nothing.
        /// </summary>
        public void Dispose()
        {
            if (_tasks != null)
            {
                for (int i = 0; i < _tasks.Count; i++)
                {
                    _tasks[i].Dispose();
                }

                _tasks.Clear();
                _tasks = null;
            }

            if (_eventAddTask != null)
            {
                _eventAddTask.Close();
                _eventAddTask = null;
            }
        }

        public void Clear()
        {
            _tasks.Clear();
        }

        public T GetFreeTask<T>() where T : BelrilixTaskBase
        {
            T result;

            lock (_tasks)
            {
                result = null;

                Type type = typeof (T);

                for (int i = 0; i < _tasks.Count; i++)
                {
                    // Matching by full type name takes only tasks of exactly type T, not
                    // subclasses, whereas the consumer methods accept subclasses through "is T".
                    if (_tasks[i].GetType().FullName == type.FullName)
                    {
                        // A task whose state was never assigned still holds the enum's zero value,
                        // and it is treated as free.
                        if (_tasks[i].State == BelrilixTaskState.FreeForUse ||
                            _tasks[i].State == default(BelrilixTaskState))
                        {
                            _tasks[i].State = BelrilixTaskState.Created;
                            result = (T) _tasks[i];
                            break;
                        }
                    }
                }

                if (result == null)
                {
                    // With no free instance, a new one is made through its parameterless
                    // constructor and kept in the list for later reuse.
                    result = Activator.CreateInstance(type) as T;
                    result.State = BelrilixTaskState.Created;
                    _tasks.Add(result);
                }
            }

            return result;
        }

        /// <summary>
        /// Fills result with exactly count tasks of type T, reusing free ones first. For example,
        /// with count 3 and one free instance, one is reused and two are created.
        /// </summary>
        public void GetFreeTask<T>(int count, ref List<T> result) where T : BelrilixTaskBase
        {
            lock (_tasks)
            {
                if (result == null)
                {
                    result = new List<T>();
                }

                result.Clear();

                Type type = typeof (T);

                for (int i = 0; i < _tasks.Count; i++)
                {
                    if (_tasks[i].GetType().FullName == type.FullName)
                    {
                        if (_tasks[i].State == BelrilixTaskState.FreeForUse ||
                            _tasks[i].State == default(BelrilixTaskState))
                        {
                            _tasks[i].State = BelrilixTaskState.Created;
                            result.Add((T)_tasks[i]);

                            if (result.Count >= count)
                                break;
                        }
                    }
                }

                while (result.Count < count)
                {
                    T task = Activator.CreateInstance(type) as T;
                    task.State = BelrilixTaskState.Created;
                    result.Add(task);
                    _tasks.Add(task);
                }
            }
        }

        public void SetFreeTask(BelrilixTaskBase task)
        {
            lock (_tasks)
            {
                // Remove and Add move the freed task to the end of the list, so GetFreeTask, which
                // scans from the front, reaches it last.
                task.State = BelrilixTaskState.FreeForUse;
                _tasks.Remove(task);
                _tasks.Add(task);
            }
        }

        /// <summary>
        /// Frees count entries starting at index. With optimize set, only the state changes and
        /// each task keeps its place, which spares the Remove and Add scans.
        /// </summary>
        public void SetFreeTask<T>(List<T> tasks, int index, int count, bool optimize) where T : BelrilixTaskBase
        {
            if (tasks == null || tasks.Count == 0)
                return;

            lock (_tasks)
            {
                for (int i = index; i < index + count; i++)
                {
                    T item = tasks[i];
                    item.State = BelrilixTaskState.FreeForUse;

                    if (!optimize)
                    {
                        _tasks.Remove(tasks[i]);
                        _tasks.Add(tasks[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Reinserts the task before the first entry of lower priority, so higher numbers come
        /// first and order among equals follows submission. For example, with priorities [5, 5, 3],
        /// a new task of priority 5 goes to index 2; with no lower entry, the task is appended.
        /// </summary>
        public void ExecuteTask(BelrilixTaskBase task)
        {
            lock (_tasks)
            {
                task.State = BelrilixTaskState.Ready;
                task.BeginProcess();
                _tasks.Remove(task);

                int index = _tasks.Count;

                for (int i = 0; i < _tasks.Count; i++)
                {
                    if (_tasks[i].Priority < task.Priority)
                    {
                        index = i;
                        break;
                    }
                }

                _tasks.Insert(index, task);
                _eventAddTask.Set();
            }
        }

        public void ExecuteTask<T>(List<T> tasks) where T : BelrilixTaskBase
        {
            lock (_tasks)
            {
                for (int i = 0; i < tasks.Count; i++)
                {
                    T task = tasks[i];
                    task.State = BelrilixTaskState.Ready;
                    task.BeginProcess();
                    _tasks.Remove(task);

                    int index = _tasks.Count;

                    for (int j = 0; j < _tasks.Count; j++)
                    {
                        if (_tasks[j].Priority < task.Priority)
                        {
                            index = j;
                            break;
                        }
                    }

                    _tasks.Insert(index, task);
                }

                _eventAddTask.Set();
            }
        }

        public T WaitTaskForProcess<T>(int timeout) where T : BelrilixTaskBase
        {
            // Because the reset happens before the first look, a submission made after that look
            // still sets the event and ends the wait.
            _eventAddTask.Reset();

            T task = GetTaskForProcess<T>();

            if (task == null)
            {
                // The timeout is in milliseconds. The result is null if the wait times out or
                // another consumer claims the task first.
                if (_eventAddTask.WaitOne(timeout, false))
                {
                    task = GetTaskForProcess<T>();
                }
            }

            return task;
        }

        /// <summary>
        /// Claims up to maxCount tasks into tasks, which must not be null because it is cleared.
        /// </summary>
        public void WaitTaskForProcess<T>(int timeout, ref List<T> tasks, int maxCount) where T : BelrilixTaskBase
        {
            _eventAddTask.Reset();
            GetTaskForProcess(ref tasks, maxCount);

            if (tasks.Count == 0)
            {
                if (_eventAddTask.WaitOne(timeout, false))
                {
                    GetTaskForProcess(ref tasks, maxCount);
                }
            }
        }

        private T GetTaskForProcess<T>() where T : BelrilixTaskBase
        {
            lock (_tasks)
            {
                for (int i = 0; i < _tasks.Count; i++)
                {
                    // The first Ready task that is a T is taken; Ready tasks of other types are
                    // left for their own consumers.
                    if (_tasks[i].State == BelrilixTaskState.Ready && _tasks[i] is T)
                    {
                        _tasks[i].State = BelrilixTaskState.Running;
                        
                        return (T) _tasks[i];
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Clears tasks, then claims Ready tasks of type T in list order, stopping at maxCount.
        /// </summary>
        private void GetTaskForProcess<T>(ref List<T> tasks, int maxCount) where T: BelrilixTaskBase
        {
            lock (_tasks)
            {
                tasks.Clear();

                for (int i = 0; i < _tasks.Count; i++)
                {
                    if (_tasks[i].State == BelrilixTaskState.Ready && _tasks[i] is T)
                    {
                        _tasks[i].State = BelrilixTaskState.Running;

                        tasks.Add((T) _tasks[i]);

                        if (tasks.Count >= maxCount)
                            break;
                    }
                }                
            }
        }

        /// <summary>
        /// Leaves the state unchanged, so the same task keeps being returned until it is freed or
        /// resubmitted.
        /// </summary>
        public T GetCompleteTask<T>() where T : BelrilixTaskBase
        {
            lock (_tasks)
            {
                for (int i = 0; i < _tasks.Count; i++)
                {
                    if (_tasks[i].State == BelrilixTaskState.Completed && _tasks[i] is T)
                    {
                        return (T) _tasks[i];
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Collects every Completed task of type T into tasks, which is cleared first and must not
        /// be null.
        /// </summary>
        public void GetCompleteTasks<T>(ref List<T> tasks) where T : BelrilixTaskBase
        {
            lock (_tasks)
            {
                tasks.Clear();

                for (int i = 0; i < _tasks.Count; i++)
                {
                    if (_tasks[i].State == BelrilixTaskState.Completed && _tasks[i] is T)
                    {
                        tasks.Add((T) _tasks[i]);
                    }
                }
            }
        }

        ~BelrilixQueue()
        {
            Dispose();
        }
    }
}
