using Quarerio.Common.Shared;

namespace Quarerio.DM.RadioPort.ProtocolRP
{
    /// <summary>
    /// Класс работы с TCP/IP устройством.
    /// </summary>
    public class Socket : BaseSocket
    {
        /// <summary>
        /// Only forwards to BaseSocket; this class adds no behaviour of its own.
        /// </summary>
        public Socket()
            : base()
        {
        }
    }
}
