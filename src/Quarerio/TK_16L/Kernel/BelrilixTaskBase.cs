/*
 * Base for tasks run through BelrilixQueue. Priority orders a task in the queue, State is read and
 * written under a lock on the instance, and a manual-reset event lets a submitter wait for
 * CompleteProcess.
 */
using System.Threading;

namespace Quarerio.TK_16L.Kernel
{
    public class BelrilixTaskBase : System.IDisposable
    {
        public byte Priority;

        BelrilixTaskState _state;

        ManualResetEvent _complete = new ManualResetEvent (false);

        public BelrilixTaskState State
        {
            get
            {
                BelrilixTaskState result;

                lock (this)
                {
                    result = _state;
                }

                return result;
            }
            
            set
            {
                lock (this)
                {
                   _state = value;
                }
            }
        }

        public void CompleteProcess()
        {
            // The state is set before the event, so a waiter that wakes already sees Completed.
            State = BelrilixTaskState.Completed;
            _complete.Set();
        }

        public void BeginProcess()
        {
            _complete.Reset();
        }

        /// <summary>
        /// Returns false if the timeout in milliseconds passes first.
        /// </summary>
        public bool WaitForComplete(int timeout)
        {
            return _complete.WaitOne(timeout, false);
        }

        ~BelrilixTaskBase ()
        {
            Dispose();
        }

        public void Dispose()
        {
            if (_complete != null)
            {
                _complete.Close();
                _complete = null;
            }
        }
    }
}
