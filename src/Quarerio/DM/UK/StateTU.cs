using System;
using Quarerio.Common.Shared;

namespace Quarerio.DM.UK
{
    /// <summary>
    /// Mask is one byte, so at most eight channels can be flagged.
    /// </summary>
    [Serializable]
    [ExcludeObfuscation]
    public struct StateTU
    {
        /// <summary>
        /// по каким каналам пришла команда управлять ТУ (маска)
        /// </summary>
        public byte Mask;
    }
}
