/*
 * Parameter object that exposes the controller administration panel to a host through IParams.
 * Show passes itself to AdminControl.ShowData, which places the shared panel into the given
 * control. Name and Tooltip are fixed display texts, Data carries no table, and only
 * IsParamsChange holds state.
 */
using System;
using System.Xml.Serialization;
using System.Data;
using System.Windows.Forms;
using Quarerio.Common.Shared;

namespace ClientTK16L
{    
    [Serializable]
    [DataAttribute]
    [ExcludeObfuscation]
    public class AdminParams : IParams
    {
        bool _isParamsChange = false;
        
        public AdminParams()
        {
        }

        public void Show(Control ownerControl, IUpdateParams updateParams)
        {
            // ShowData takes its argument by ref, and this cannot be passed by ref, so a local
            // copy of the reference is used; updateParams is not used.
            AdminParams adminParams = this;
            AdminControl.ShowData(ownerControl, ref adminParams);
        }

        public string Name
        {
            get
            {
                return "Управление";
            }
        }

        public string Tooltip
        {
            get
            {
                return "Управление контроллером";
            }
        }

        [XmlIgnore]
        public DataTable Data
        {
            get
            {
                return null;
            }
            set
            {
            }
        }

        public bool IsParamsChange
        {
            get
            {
                return _isParamsChange;
            }
            set
            {
                _isParamsChange = value;
            }
        }
    }
}
