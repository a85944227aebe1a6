using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using ClientTK16L.PropertyGrid;
using Quarerio.Common.Shared;
using Quarerio.DM.Discovery.Protocol;

namespace ClientTK16L.Modules.Discovery
{
    /// <summary>
    /// Параметры модуля Discovery для редактирования в PropertyGrid
    /// </summary>
    [ExcludeObfuscation]
    [TypeConverter(typeof(PropertySorter))]
    public class EditDiscoveryParams
    {
        /// <summary>
        /// The nested objects are created once and exposed without setters, so the grid edits these
        /// instances in place and they are never replaced.
        /// </summary>
        private EditServerParams _serverParams = new EditServerParams();
        private EditClientParams _clientParams = new EditClientParams();
        private List<EditStaticTKParams> _tkStaticParams = new List<EditStaticTKParams>();

        /// <summary>
        /// PropertyOrder values set the row order in the grid; a new property takes a number
        /// between the existing ones.
        /// </summary>
        [Category("Параметры Discovery")]
        [DisplayName("Режим работы")]
        [Description("Режим работы модуля Discovery")]
        [PropertyOrder(10)]
        [TypeConverter(typeof(EnumTypeConverter))]
        public DiscoveryType DiscoveryType { get; set; }

        [Category("Параметры Discovery")]
        [DisplayName("Сервер")]
        [Description("Параметры сервера")]
        [PropertyOrder(20)]
        public EditServerParams ServerParams
        {
            get { return _serverParams; }
        }

        [Category("Параметры Discovery")]
        [DisplayName("Клиент")]
        [Description("Параметры клиента")]
        [PropertyOrder(30)]
        public EditClientParams ClientParams
        {
            get { return _clientParams; }
        }

        [Category("Параметры Discovery")]
        [DisplayName("Список контроллеров")]
        [Description("Статический список контроллеров")]
        [PropertyOrder(40)]
        [Editor(typeof(NotifyCollectionEditor), typeof(UITypeEditor))]
        [TypeConverter(typeof(CollectionTextConverter))]
        public List<EditStaticTKParams> TKStaticParams
        {
            // No setter, so the collection editor adds and removes entries in this same list
            // instance.
            get { return _tkStaticParams; }
        }

        /// <summary>
        /// Параметры сервера
        /// </summary>
        [ExcludeObfuscation]
        [TypeConverter(typeof(PropertySorter))]
        public class EditServerParams
        {
            [DisplayName("TCP порт")]
            [PropertyOrder(10)]
            public UInt16 TcpPort { get; set; }

            [DisplayName("Передавать состояние")]
            [PropertyOrder(20)]
            public Boolean SendState { get; set; }

            public override string ToString()
            {
                // Short text for the whole object, e.g. port 502 gives "Порт 502".
                return string.Format("Порт {0}", TcpPort);
            }
        }

        /// <summary>
        /// Параметры клиента
        /// </summary>
        [ExcludeObfuscation]
        [TypeConverter(typeof(PropertySorter))]
        public class EditClientParams
        {
            [DisplayName("IP адрес")]
            [PropertyOrder(10)]
            public String IpAddress { get; set; }

            [DisplayName("TCP порт")]
            [PropertyOrder(20)]
            public UInt16 TcpPort { get; set; }

            [DisplayName("Передавать состояние")]
            [PropertyOrder(30)]
            public Boolean SendState { get; set; }

            public override string ToString()
            {
                // string.Format writes a null IpAddress as empty, so an unset address with port
                // 502 gives ":502".
                return string.Format("{0}:{1}", IpAddress, TcpPort);
            }
        }

        /// <summary>
        /// Контроллер статического списка
        /// </summary>
        [ExcludeObfuscation]
        [TypeConverter(typeof(PropertySorter))]
        public class EditStaticTKParams
        {
            [DisplayName("IP адрес")]
            [PropertyOrder(10)]
            public String IpAddress { get; set; }

            [DisplayName("TCP порт")]
            [PropertyOrder(20)]
            public UInt16 TcpPort { get; set; }

            public override string ToString()
            {
                // Same host:port form as the client entry, with the same empty-address case.
                return string.Format("{0}:{1}", IpAddress, TcpPort);
            }
        }
    }
}
