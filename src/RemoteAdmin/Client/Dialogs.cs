#region Using directives

using System;
using System.Windows.Forms;


#endregion

namespace RemoteAdmin.Client
{
    /// <summary>
    /// Делегат лога сообщения
    /// </summary>
    /// <param name="message">Сообщение</param>
    public delegate void LogEventHandler(String message);

    /// <summary>
    /// Делегат для внешней функции, выбирающей IP адреса
    /// </summary>
    /// <param name="caption">Заголовок диалога</param>
    /// <param name="ipAddreses">IP адреса</param>
    public delegate bool SelectIpAddresesHandler (String caption, ref BelrilixIPEndPoint[] ipAddreses, Boolean multiLine);

    /// <summary>
    /// None is 0, so it is the default value of an unassigned MessageBoxType.
    /// </summary>
    public enum MessageBoxType { None, Info, Retry }
}
