using System;
using System.Data;
using System.Windows.Forms;
using System.Xml.Serialization;
using Quarerio.Common.Shared;

namespace ClientTK16L.Modules.Energy
{
    /// <summary>
    /// Общие параметры для группы счетчиков энергоресурсов (элемент корня дерева)
    /// </summary>
    [Serializable]
    [ExcludeObfuscation]
    [ClientTK16L.Data]
    public class AdminGlobalParams : IParams
    {
        private bool _isParamsChange;

        public void Show(Control ownerControl, IUpdateParams updateParams)
        {
            // A local copy is needed because this cannot be passed by ref.
            AdminGlobalParams adminGlobalParams = this;
            AdminGlobalControl.ShowData(ownerControl, ref adminGlobalParams);
        }

        public string Name
        {
            get { return "Общие параметры"; }
        }

        public string Tooltip
        {
            get { return "Общие параметры группы счетчиков энергоресурсов"; }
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
    }
}
