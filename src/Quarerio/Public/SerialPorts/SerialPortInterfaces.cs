/*
 * Layers the serial-port contracts: a host port adds Open and Close to the client contract, and a
 * synchronized port adds Lock and UnLock.
 */
namespace Quarerio.Public.SerialPorts
{
    public interface IHost_Serial_Port_Interface : IClient_Serial_Port_Interface
    {
        void Open();
        void Close();
    }

    public interface ISynchronizeSerialPort : IHost_Serial_Port_Interface, IClient_Serial_Port_Interface
    {
        bool Lock(int waitTimeout);
        void UnLock();
    }
}
