using System.Collections.Generic;

namespace Radiokanal.Client
{
    /// <summary>
    /// Параметры канала связи
    /// </summary>
    [System.Serializable]
    [Quarerio.Common.Shared.ExcludeObfuscation]
    public class ChannelParams
    {
        /// <summary>
        /// Параметры модема
        /// </summary>
        public ModemParams ModemParams = new ModemParams();

        /// <summary>
        /// Параметры линий связи
        /// </summary>
        public List<LineParams> LinesParams = new List<LineParams>();
    }
}
