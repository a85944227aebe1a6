/*
 * Holds the state behind the work-journal view, namely the last journal read and the DataTable the
 * grid shows, and hands itself to WorkStorePLCControl.ShowData when displayed. Both are marked
 * XmlIgnore, so XML serialization carries neither.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Xml.Serialization;
using Quarerio.Common.Shared;
using Quarerio.Energy.PLC.M225;

namespace ClientTK16L.Modules.PLC
{
    [Serializable]
    [ExcludeObfuscation]
    [DataAttribute]
    public class WorkStorePLCParams: IParams
    {
        [XmlIgnore]
        public M225JournalWork WorkStore = new M225JournalWork();

        private DataTable _data = new DataTable();

        public WorkStorePLCParams()
        { }

        public void Show(Control ownerControl, IUpdateParams updateParams)
        {
            // The local copy is needed because ShowData takes its argument by ref, and this cannot
            // be passed that way.
            WorkStorePLCParams _workStorePLCParams = this;

            WorkStorePLCControl.ShowData(ownerControl, ref _workStorePLCParams);
        }

        public string Name
        {
            get { return "Журнал работы"; }
        }

        public string Tooltip
        {
            get { return "Журнала работы концентратора"; }
        }

        [XmlIgnore]
        public DataTable Data
        {
            get { return _data; }
            set { _data = value; }
        }

        private bool _isParamsChange;
        public bool IsParamsChange
        {
            get { return _isParamsChange; }
            set { _isParamsChange = value; }
        }
    }
}
