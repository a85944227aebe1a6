/*
 * Holds the device Discovery settings as a serializable item named "Discovery", and opens
 * DiscoveryControl on itself to display and edit them.
 */
using Quarerio.DM.Discovery;
using System;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace ClientTK16L.Modules.Discovery
{
    [Serializable]
    [Quarerio.Common.Shared.ExcludeObfuscation]
    [DataAttribute]
    public class DiscoveryParams : IParams
    {
        /// <summary>
        /// Serialized as an XML element in the given namespace.
        /// </summary>
        [XmlElement(Namespace = "Quarerio.DM.Discovery")]
        public DeviceParams DeviceParams = new DeviceParams();

        [Browsable(false)]
        public string Name { get { return "Discovery"; } }

        [Browsable(false)]
        public string Tooltip { get { return "Поиск ТК с динамическими IP адресами"; } }

        /// <summary>
        /// This item has no table data: the getter always returns null and the setter ignores its
        /// value.
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
        public DataTable Data { get { return null; } set { } }

        [Browsable(false)]
        public bool IsParamsChange { get; set; }

        public void Show(Control ownerControl, IUpdateParams updateParams)
        {
            // this cannot be passed by ref, so a local copy of the reference is passed instead.
            DiscoveryParams dataParams = this;
            DiscoveryControl.ShowData(ownerControl, ref dataParams, updateParams);
        }
    }
}
