/*
 * Describes a disposable client process that is started on a given socket, can be closed, and
 * reports whether it is free.
 */
#region Using directives

using System;
using System.Windows.Forms;

using Quarerio.Public;

#endregion

namespace RemoteAdmin
{
    public interface IClientProcess : IDisposable
    {
        void Close();
        void StartProcess(System.Net.Sockets.Socket socket);
        bool IsFree { get; }
    }
}
