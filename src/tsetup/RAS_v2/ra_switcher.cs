/*
 * Holds two RAS connection enums, one for link state and one for link kind. Each has a zero member
 * for the undefined case, so a default value reads as undefined.
 */
using System.Xml.Serialization;
using System.MobileTelephony;
using Quarerio.Common.Shared;

namespace tsetup.RAS_v2
{
    public enum ERasConnectionStatus
    {
        [Settings("Неопределеное")]
        RAS_CONNECTION_STATUS_OFFLINE       = 0,
        [Settings("Отключен")]
        RAS_CONNECTION_STATUS_DISCONNECTED  = 1,
        [Settings("Подключен")]
        RAS_CONNECTION_STATUS_ONLINE        = 2
    }

    /// <summary>
    /// The kind is separate from the status, so an online link still reports whether it is GSM,
    /// GPRS or VPN.
    /// </summary>
    public enum ERasConnectionType
    {
        [Settings("Неопределеное")]
        RAS_CONNECTION_TYPE_UNKNOWN = 0,
        [Settings("GSM")]
        RAS_CONNECTION_TYPE_GSM     = 1,
        [Settings("GPRS")]
        RAS_CONNECTION_TYPE_GPRS    = 2,
        [Settings("VPN")]
        RAS_CONNECTION_TYPE_VPN     = 3
    }
}
