/*
 * Parameters node for the PLC module in the configuration tree: Show hands itself to the shared
 * PLCControl, Config holds the device descriptor that is read and written, and IsParamsChange
 * tracks unsaved edits.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Xml.Serialization;
using Quarerio.Energy.PLC.IO;
using Quarerio.Common.Shared;

namespace ClientTK16L.Modules.PLC
{
    [Serializable, ExcludeObfuscation]
    [Data]
    public class PLCParams : IParams
    {
        private bool _isParamsChange = false;

        public void Show(Control ownerControl, IUpdateParams updateParams)
        {
            // A local copy is needed because the ref parameter cannot take this.
            PLCParams plcParams = this;
            PLCControl.ShowData(ownerControl, ref plcParams, updateParams);
        }

        public string Name
        {
            get { return "PLC"; }
        }

        public string Tooltip
        {
            get { return "PLC"; }
        }

        [XmlIgnore]
        public DataTable Data
        {
            // No table data: always null, setter ignores values, excluded from XML.
            get { return null; }
            set { }
        }

        public bool IsParamsChange
        {
            get { return _isParamsChange; }
            set { _isParamsChange = value; }
        }

        public PLC_DESC Config = new PLC_DESC();

        public PLCParams()
        {
        }
    }
}
