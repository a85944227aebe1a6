using System.IO.Ports;
using Quarerio.Common.Shared;

namespace Quarerio.Energy.Common
{
    /// <summary>
    /// Расширенные параметры доступа, применяемые при построении линии связи 
    /// (используются для доступа РК и при работе с ИК счетчика).
    /// Добавляемые параметры должны по умолчанию (вызов без параметров) содержать дефольтное значение!
    /// </summary>
    [ExcludeObfuscation]
    public struct Advanced_Settings
    {
        /// <summary>
        /// default(Advanced_Settings) gives Parity.None, StopBits.None, port_dataBits 0 and both
        /// RTS and DTR off.
        /// </summary>
        public Parity port_parity;
        public StopBits port_stopBits;
        public int port_dataBits;

        public bool RTS_enable;
        public bool DTR_enable;
    }
}
