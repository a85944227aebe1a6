/*
 * Defines how a process's progress is shown. The ShowInfo overloads take a header with a message,
 * a progress number, extra output, or exit status together with output and error text. ShowError,
 * Completed and IsCancel cover errors, completion and cancellation.
 */
#region Using directives

using System;
using System.Windows.Forms;

#endregion

namespace RemoteAdmin.Client
{
    /// <summary>
    /// Интерфейс отображения информации о ходе процесса.
    /// </summary>
    public interface IQuarerioProcessShow
    {
        void ShowInfo(String header, String message);
        void ShowInfo(String header, Int32 progress);
        void ShowInfo(String header, String message, String outputInfo);
        void ShowInfo(String header, String message, Boolean hasExited, Int32 exitCode, String outputInfo, String errorInfo);
        void ShowError(String header, String message);
        void Completed();

        Boolean IsCancel { get; }
    }
}
