/*
 * Configuration-tree item for the radio port: Show hands itself to the shared RadioPortControl.
 * The device list is held only in memory and excluded from XML. Data is always null and ignores
 * assignments, and the change flag lives in a plain field.
 */
using System;
using System.Data;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.Drawing.Design;
using Quarerio.DM.RadioPort;
using Quarerio.Public;
using Quarerio.Common.Shared;

namespace ClientTK16L
{
    [Serializable]
    [DataAttribute]
    [ExcludeObfuscation]
    public class RadioPortParams : IParams
    {
        #region IParams Members

        [XmlIgnore]
        public DeviceParams[] DevicesParams;

        private bool _isParamsChange = false;

        public void Show(Control ownerControl, IUpdateParams updateParams)
        {
            // A local copy is needed because a ref argument cannot be this.
            RadioPortParams radioPortParams = this;
            RadioPortControl.ShowData(ownerControl, ref radioPortParams, updateParams);
        }

        public string Name
        {
            get { return "РП-422"; }
        }

        public string Tooltip
        {
            get { return "Радиопорт"; }
        }

        [XmlIgnore]
        public DataTable Data
        {
            get { return null; }
            set { }
        }
            
        public bool IsParamsChange
        {
            get { return _isParamsChange; }
            set { _isParamsChange = value; }
        }
        #endregion
    }
}
