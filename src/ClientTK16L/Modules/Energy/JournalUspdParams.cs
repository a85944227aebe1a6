using System;
using System.Data;
using System.Windows.Forms;
using System.Xml.Serialization;
using Quarerio.Common.Shared;

namespace ClientTK16L.Modules.Energy
{
    /// <summary>
    /// Настройки окна объекта "Журнал УСПД"
    /// </summary>
    [Serializable]
    [ExcludeObfuscation]
    [ClientTK16L.Data]
    public class JournalUspdParams : IParams
    {
        private bool _isParamsChange;

        /// <summary>
        /// Starts as an empty table; not saved in the configuration.
        /// </summary>
        private DataTable _data = new DataTable();

        public void Show(Control ownerControl, IUpdateParams updateParams)
        {
            // A local copy is needed because this cannot be passed by ref.
            JournalUspdParams journalUspdParams = this;
            JournalUspdControl.ShowData(ownerControl, ref journalUspdParams);
        }

        public string Name
        {
            get { return "Журнал УСПД"; }
        }

        public string Tooltip
        {
            get { return "Журнал событий контроллера"; }
        }

        [XmlIgnore]
        public DataTable Data
        {
            get { lock (this) { return _data; } }
            set { lock (this) { _data = value; } }
        }

        public bool IsParamsChange
        {
            get { return _isParamsChange; }
            set { _isParamsChange = value; }
        }
    }
}
