/*
 * Converts between endpoint strings in URI form, channel settings made of a channel type, host and
 * port, and broad endpoint categories, and builds transfers for endpoints. Channel types and URI
 * schemes are mapped both ways through one switch, and the reverse lookup scans every ChannelType
 * value against that switch. EndPointToTransfer only succeeds after the shared ChannelClient has
 * been assigned, because every ChannelTransfer it creates uses that single client.
 */
using System;
using Quarerio.Common.Shared;
using ChannelCommon.ProtocolChannel;

namespace ChannelCommon
{
    public static class TransferFactory
    {
        private const string _serverUriMask = "urn:{0}:Quarerio.TK16L";

        /// <summary>
        /// Shared by every transfer made here; while it is null, EndPointToTransfer returns false
        /// even for a well-formed endpoint.
        /// </summary>
        public static ChannelClient ChannelClient;

        public static bool EndPointToTransfer(string endPoint, out ITransfer transfer)
        {
            transfer = null;
            if (string.IsNullOrEmpty(endPoint))
                return false;
            Uri uri;
            // The result of TryCreate is not checked, because uri is null whenever parsing fails,
            // and the next test catches that.
            Uri.TryCreate(endPoint, UriKind.Absolute, out uri);
            if (uri == null)
                return false;
            if (ChannelClient != null)
            {
                transfer = new ChannelTransfer(uri.Host, (ushort)uri.Port, ChannelClient);
                return true;
            }
            return false;
        }

        public static void ChannelParamsToEndPoint(ChannelType channelType, string address, ushort tcpPort, out string endPoint)
        {
            endPoint = string.Empty;
            string scheme = ChannelTypeToScheme(channelType);
            Uri uri;
            if (!Uri.TryCreate(scheme + Uri.SchemeDelimiter + string.Format("{0}:{1}", address, tcpPort), UriKind.Absolute, out uri))
                return;
            if (uri == null)
                return;
            endPoint = uri.ToString();
        }

        public static bool EndPointToChannelParams(string endPoint, out ChannelType channelType, out string address, out ushort tcpPort)
        {
            channelType = ChannelType.None;
            address = string.Empty;
            tcpPort = 0;
            if (string.IsNullOrEmpty(endPoint))
                return false;
            Uri uri;
            Uri.TryCreate(endPoint, UriKind.Absolute, out uri);
            if (uri == null)
                return false;
            channelType = SchemeToChannelType(uri.Scheme);
            address = uri.Host;
            tcpPort = (ushort)uri.Port;
            return true;
        }

        public static string GetServerUri(string serialNumber)
        {
            // For example, serial number "123" gives "urn:123:Quarerio.TK16L".
            return string.Format(_serverUriMask, serialNumber);
        }

        /// <summary>
        /// A null or unparsable string gives EndPointType.None, since TryCreate then leaves uri
        /// null. Both PLC schemes fold into EndPointType.Plc.
        /// </summary>
        public static EndPointType GetEndPointType(string endPoint)
        {
            Uri uri;
            Uri.TryCreate(endPoint, UriKind.Absolute, out uri);
            if (uri == null)
                return EndPointType.None;
            ChannelType channelType = SchemeToChannelType(uri.Scheme);
            if (channelType == ChannelType.Tcp)
                return EndPointType.Tcp;
            if ((channelType == ChannelType.PlcSprint) || (channelType == ChannelType.TcpPlc))
                return EndPointType.Plc;
            return EndPointType.None;
        }

        private static string ChannelTypeToScheme(ChannelType channelType)
        {
            switch (channelType)
            {
                case ChannelType.PlcSprint:
                    return "plc.spr";
                case ChannelType.TcpPlc:
                    return "tcp.plc";
                case ChannelType.Tcp:
                    return "tcp";
                // Any channel type without its own case, None included, maps to "none".
                default:
                    return "none";
            }
        }

        /// <summary>
        /// The first enum value whose scheme string equals the input wins; a scheme that nothing
        /// matches gives None.
        /// </summary>
        private static ChannelType SchemeToChannelType(string scheme)
        {
            Array channelTypeArr = DataUtils.GetEnumValues(typeof(ChannelType));
            foreach (ChannelType channelType in channelTypeArr)
                if (scheme == ChannelTypeToScheme(channelType))
                    return channelType;
            return ChannelType.None;
        }
    }
}
