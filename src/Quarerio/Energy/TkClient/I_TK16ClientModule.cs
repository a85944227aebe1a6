using System;

namespace Quarerio.Energy.TkClient
{
    /// <summary>
    /// Implemented by each module attached through I_TK16Manager.ATTACH_MODULE. ModuleType is a
    /// UInt16, the same type the manager's calls take as their ModuleType argument.
    /// </summary>
    public interface I_TK16ClientModule
    {
        /// <summary>Receive data from the client module</summary>
        /// <param name="task">Data received</param>
        /// <returns>True - Continue, False - remove task from pool avoid Callback called </returns>
        bool OnModuleTaskComplete(TkClientTask task);

        /// <summary>Send data to client module</summary>
        /// <param name="commands">Data received</param>
        void OnModuleDataReceived(ModuleData[] commands);

        /// <summary>Type of client module</summary>
        UInt16 ModuleType{get;}


    }
}
