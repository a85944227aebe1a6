/*
 * Exposes the state of two built-in GSM modem connections and one VPN connection as read-only
 * properties for a property grid. The constructor stores three state objects. Each getter reads
 * one member of one of those objects on every access, so nothing is cached or computed here.
 * System.ComponentModel attributes give each property its label, description and group, and
 * PropertyOrder values feed the PropertySorter converter set on the class.
 */
using System;
using System.ComponentModel;
using ClientTK16L.PropertyGrid;
using tsetup.RAS_v2;
using Quarerio.Common.Shared;

namespace ClientTK16L
{
    [Settings("Параметры подключения")]
    [TypeConverter(typeof(PropertySorter))]
    [ExcludeObfuscation]
    public class ParamsConnectionDuoModem
    {
        /// <summary>
        /// Source of the first modem group. Properties ending in 2 read _stateConnection2 instead,
        /// and the VPN group reads _stateVPN.
        /// </summary>
        private StateConnection _stateConnection;
        private StateConnection _stateConnection2;
        private StateVPN _stateVPN;

        /// <summary>
        /// Argument order matters: the first connection feeds category 1 and the second feeds
        /// category 2, so swapping them swaps the two modem groups on screen. The references are
        /// stored as given, without checks.
        /// </summary>
        public ParamsConnectionDuoModem(StateConnection stateConnection, StateConnection stateConnection2, StateVPN stateVPN)
        {
            _stateConnection = stateConnection;
            _stateConnection2 = stateConnection2;
            _stateVPN = stateVPN;
        }

        /// <summary>
        /// The numeric prefix in each category name keeps the three groups in 1, 2, 3 order when
        /// categories are sorted by name.
        /// </summary>
        [DisplayName("Дата/время")]
        [PropertyOrder(10)]
        [Description("Дата/время обновления состояния подключения")]
        [Category("1. Состояние GSM/GPRS встр. модем GSM1")]
        public string ConnectionDateTime
        {
            get { return _stateConnection.DateTime; }
        }


        /// <summary>
        /// Enum-typed properties set EnumTypeConverter, so the grid renders their values through
        /// that converter instead of the default enum converter.
        /// </summary>
        [Category("1. Состояние GSM/GPRS встр. модем GSM1")]
        [Description("Тип подключения")]
        [DisplayName("Тип подключения")]
        [PropertyOrder(20)]
        [TypeConverter(typeof(EnumTypeConverter))]
        public ERasConnectionType ConnectionType
        {
            get { return _stateConnection.ConnectionType; }
        }

        [Category("1. Состояние GSM/GPRS встр. модем GSM1")]
        [Description("Состояние соединения")]
        [DisplayName("Состояние соединения")]
        [PropertyOrder(30)]
        [TypeConverter(typeof(EnumTypeConverter))]
        public ERasConnectionStatus ConnectionStatus
        {
            get { return _stateConnection.Status; }
        }

        [DisplayName("IP адрес")]
        [Description("IP адрес")]
        [Category("1. Состояние GSM/GPRS встр. модем GSM1")]
        [PropertyOrder(40)]
        public string ConnectionIPAddress
        {
            get { return _stateConnection.IPAddress; }
        }

        [Category("1. Состояние GSM/GPRS встр. модем GSM1")]
        [DisplayName("Шлюз")]
        [Description("Шлюз")]
        [PropertyOrder(50)]
        public string ConnectionGateway
        {
            get { return _stateConnection.Gateway; }
        }

        /// <summary>
        /// The second modem group reuses the first group's display names and order values 10–50.
        /// The category is what tells the two groups apart, and these getters differ only in
        /// reading _stateConnection2.
        /// </summary>
        [Category("2. Состояние GSM/GPRS встр. модем GSM2")]
        [Description("Дата/время обновления состояния подключения")]
        [DisplayName("Дата/время")]
        [PropertyOrder(10)]
        public string ConnectionDateTime2
        {
            get { return _stateConnection2.DateTime; }
        }

        [DisplayName("Тип подключения")]
        [Description("Тип подключения")]
        [Category("2. Состояние GSM/GPRS встр. модем GSM2")]
        [PropertyOrder(20)]
        [TypeConverter(typeof(EnumTypeConverter))]
        public ERasConnectionType ConnectionType2
        {
            get { return _stateConnection2.ConnectionType; }
        }

        [Description("Состояние соединения")]
        [DisplayName("Состояние соединения")]
        [Category("2. Состояние GSM/GPRS встр. модем GSM2")]
        [PropertyOrder(30)]
        [TypeConverter(typeof(EnumTypeConverter))]
        public ERasConnectionStatus ConnectionStatus2
        {
            get { return _stateConnection2.Status; }
        }

        [Category("2. Состояние GSM/GPRS встр. модем GSM2")]
        [DisplayName("IP адрес")]
        [Description("IP адрес")]
        [PropertyOrder(40)]
        public string ConnectionIPAddress2
        {
            get { return _stateConnection2.IPAddress; }
        }

        [Description("Шлюз")]
        [DisplayName("Шлюз")]
        [PropertyOrder(50)]
        [Category("2. Состояние GSM/GPRS встр. модем GSM2")]
        public string ConnectionGateway2
        {
            get { return _stateConnection2.Gateway; }
        }

        /// <summary>
        /// VPN order values continue at 60–90 instead of restarting at 10. The VPN group has no
        /// connection-type property.
        /// </summary>
        [DisplayName("Дата/время")]
        [PropertyOrder(60)]
        [Description("Дата/время обновления состояния VPN")]
        [Category("3. Состояние VPN")]
        public string VPNDateTime
        {
            get { return _stateVPN.DateTime; }
        }

        [Description("Состояние соединения")]
        [TypeConverter(typeof(EnumTypeConverter))]
        [PropertyOrder(70)]
        [DisplayName("Состояние соединения")]
        [Category("3. Состояние VPN")]
        public ERasConnectionStatus VPNStatus
        {
            get { return _stateVPN.Status; }
        }

        [DisplayName("IP адрес")]
        [Category("3. Состояние VPN")]
        [PropertyOrder(80)]
        [Description("IP адрес")]
        public string VPNIPAddress
        {
            get { return _stateVPN.IPAddress; }
        }

        [PropertyOrder(90)]
        [DisplayName("Шлюз")]
        [Description("Шлюз")]
        [Category("3. Состояние VPN")]
        public string VPNGateway
        {
            get { return _stateVPN.Gateway; }
        }
    }
}
