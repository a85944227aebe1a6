/*
 * Encodes and decodes routes as bytes for the channel protocol, and builds routes one address at a
 * time. A route goes out as a one-byte address count followed by each address. Every address is a
 * type byte plus a body whose layout depends on that type, and decoding reads the same layout back
 * in the same order. The add and remove helpers never modify their input and return a new
 * RouteParams instead. RouteParams compares by a text key built by LogHelper, which is cached
 * until the address array is replaced.
 */
namespace Quarerio.DM.Channel.Protocol
{
    using ChannelCommon;
    using ProtocolChannel = ChannelCommon.ProtocolChannel;
    using Common.Shared;
    using Quarerio.DM.Channel;
    using System;
    using System.Text;

    public static class ProtocolCommon
    {
        /// <summary>
        /// Shared by the encoder and decoder for string addresses, so both sides use UTF-8.
        /// </summary>
        public static readonly Encoding Encoding = Encoding.UTF8;

        #region Работа с данными для отправки на сервер и получения с сервера

        public static void RouteParamsToData(RouteParams routeParams, ref byte[] data, ref int offset, bool firstHigh)
        {
            int addressCount = DataUtils.Length(routeParams.Addresses);
            // The count goes out as a single byte, and DataToRouteParams reads it back with
            // DataToByte before the addresses.
            DataUtils.ByteToData((byte)addressCount, ref data, ref offset);
            for(int i = 0; i < addressCount; i++)
            {
                AddressParamsToData(routeParams.Addresses[i], ref data, ref offset, firstHigh);
            }
        }

        public static bool DataToRouteParams(byte[] data, ref int offset, bool firstHigh, out RouteParams routeParams)
        {
            // The out value is assigned first, so on a false return it holds a partly filled route
            // with the addresses decoded so far.
            routeParams = new RouteParams();
            byte addressCount;
            if(!DataUtils.DataToByte(data, ref offset, out addressCount))
                return false;
            routeParams.Addresses = new AddressParams[addressCount];
            for(int i = 0; i < addressCount; i++)
            {
                if(!DataToAddressParams(data, ref offset, firstHigh, out routeParams.Addresses[i]))
                    return false;
            }
            return true;
        }

        public static void AddressParamsToData(AddressParams addressParams, ref byte[] data, ref int offset, bool firstHigh)
        {
            // The type byte comes before the body. For an AddressType with no case below only that
            // byte is written, and the decoder likewise reads nothing more for it.
            DataUtils.ByteToData((byte)addressParams.AddressType, ref data, ref offset);
            switch (addressParams.AddressType)
            {
                case AddressType.Ip:
                    DataUtils.IpAddressToData(addressParams.Address, ref data, ref offset);
                    break;
                case AddressType.PlcStrint:
                    // PLC addresses travel as a 32-bit number converted by PlcSprint.Common, with
                    // firstHigh passed through to the number writer.
                    uint plcAddress = PlcSprint.Common.GetAddress(addressParams.Address);
                    DataUtils.UInt32ToData(plcAddress, ref data, ref offset, firstHigh);
                    break;
                case AddressType.String:
                    DataUtils.String2ToData(addressParams.Address, ref data, ref offset, Encoding, 1, firstHigh);
                    break;
            }
        }

        public static bool DataToAddressParams(byte[] data, ref int offset, bool firstHigh, out AddressParams addressParams)
        {
            addressParams = new AddressParams();
            if(!DataUtils.DataToEnum<AddressType>(data, ref offset, 1, out addressParams.AddressType))
                return false;
            switch(addressParams.AddressType)
            {
                case AddressType.Ip:
                    if(!DataUtils.DataToIpAddress(data, ref offset, out addressParams.Address))
                        return false;
                    break;
                case AddressType.PlcStrint:
                    uint plcAddress;
                    if(!DataUtils.DataToUInt32(data, ref offset, firstHigh, out plcAddress))
                        return false;
                    addressParams.Address = PlcSprint.Common.GetPlcAddress(plcAddress);
                    break;
                case AddressType.String:
                    if(!DataUtils.DataToString2(data, ref offset, Encoding, 1, firstHigh, false, out addressParams.Address))
                        return false;
                    break;
            }
            return true;
        }

        #endregion

        #region Функции для заполнения RouteParams

        public static RouteParams AddRouteAddress(RouteParams routeParams, ProtocolChannel.ChannelType channelType, string address)
        {
            return AddRouteAddress(routeParams, GetAddressType(channelType), address);
        }

        public static RouteParams AddRouteAddress(RouteParams routeParams, AddressType addressType, string address)
        {
            // Example: a route with two addresses yields a new route with a three-element array,
            // with the first two copied and the new address last.
            RouteParams newRouteParams = new RouteParams();
            newRouteParams.Addresses = new AddressParams[DataUtils.Length(routeParams.Addresses) + 1];
            if(DataUtils.Length(routeParams.Addresses) > 0)
                Array.Copy(routeParams.Addresses, newRouteParams.Addresses, routeParams.Addresses.Length);
            newRouteParams.Addresses[newRouteParams.Addresses.Length - 1] = new AddressParams()
                       {
                           AddressType = addressType,
                           Address = address
                       };
            return newRouteParams;
        }

        public static RouteParams RemoveRouteAddress(RouteParams routeParams)
        {
            // With no addresses the same instance is returned. Otherwise a new route keeps all but
            // the last address, which undoes the most recent AddRouteAddress.
            if(DataUtils.Length(routeParams.Addresses) == 0)
                return routeParams;
            RouteParams newRouteParams = new RouteParams();
            newRouteParams.Addresses = new AddressParams[DataUtils.Length(routeParams.Addresses) - 1];
            Array.Copy(routeParams.Addresses, newRouteParams.Addresses, newRouteParams.Addresses.Length);
            return newRouteParams;
        }

        public static AddressType GetAddressType(ProtocolChannel.ChannelType channelType)
        {
            // Tcp and TcpPlc channels use IP addresses, PlcSprint uses the PLC number form, and
            // every other channel type falls back to a plain string address.
            if(channelType == ProtocolChannel.ChannelType.Tcp ||
               channelType == ProtocolChannel.ChannelType.TcpPlc)
                return AddressType.Ip;
            else if(channelType == ProtocolChannel.ChannelType.PlcSprint)
                return AddressType.PlcStrint;
            else
                return AddressType.String;
        }

        #endregion
    }

    [Serializable]
    [ExcludeObfuscation]
    public class RouteParams : IEquatable<RouteParams>
    {
        /// <summary>
        /// Starts empty, and the setter turns null into an empty array, so Addresses is not null.
        /// </summary>
        private AddressParams[] _addresses = new AddressParams[0];
        private string _key = null;

        public AddressParams[] Addresses
        {
            get { return _addresses; }
            set
            {
                _addresses = value ?? new AddressParams[0];
                // Clearing the key makes the next Key read rebuild it from the new array. Changes
                // made to elements of the current array do not clear it.
                _key = null;
            }
        }

        public string Key
        {
            get
            {
                if(_key == null)
                    _key = LogHelper.RouteParamsToStr(this);
                return _key;
            }
        }

        #region IEquatable<RouteParams> Members

        /// <summary>
        /// Two routes are equal when their text keys match, that is, the same address types and
        /// addresses in the same order.
        /// </summary>
        public bool Equals(RouteParams other)
        {
            return Key.Equals(other.Key);
        }

        #endregion
    }
}
