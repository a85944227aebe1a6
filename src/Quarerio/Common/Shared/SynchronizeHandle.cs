/*
 * Pairs a native handle with a managed ManualResetEvent for signalling.
 */
using System;
using System.Threading;

namespace Quarerio.Common.Shared
{
    public struct SynchronizeHandle
    {
        public System.IntPtr Handle;
        public System.Threading.ManualResetEvent Event;
    }
}
