/*
 * Backs the meter event log node. It holds the DataTable that MeterStorePLCControl fills and
 * displays, and its Show hands the object itself to the control's shared instance. The table is
 * marked XmlIgnore, so XmlSerializer never writes it.
 */
using System;
using System.Data;
using System.Windows.Forms;
using Quarerio.Common.Shared;
using System.Xml.Serialization;

namespace ClientTK16L.Modules.PLC
{
    /// <summary>
    /// Класс описывает структуру журнала событий счетчика PLC
    /// </summary>
    [Serializable]
    [Data]
    [ExcludeObfuscation]
    public class MeterStorePLCParams: IParams
    {
        #region Fields...

        /// <summary>
        /// Stored and returned by IsParamsChange. Nothing here sets it.
        /// </summary>
        private bool _isParamsChange = false;
        private DataTable _data = new DataTable();

        #endregion Fields

        #region Construction and destruction...

        public MeterStorePLCParams()
        {
        }

        #endregion  Construction and destruction

        #region Methods ...

        public void Show(Control ownerControl, IUpdateParams updateParams)
        {
            // A local copy is needed because "this" cannot be passed by ref.
            MeterStorePLCParams meterStorePLCParams = this;
            MeterStorePLCControl.ShowData(ownerControl, ref meterStorePLCParams);
        }

        #endregion Methods

        #region Properties ...

        public string Name
        {
            get { return "Журнал счетчика"; }
        }

        public string Tooltip
        {
            get { return "Журнала событий счетчика потребителя"; }
        }

        /// <summary>
        /// The grid's data source. Assigning a new table replaces what the control binds to on its
        /// next Init or read.
        /// </summary>
        [XmlIgnore]
        public DataTable Data
        {
            get { return _data; }
            set { _data = value; }
        }

        public bool IsParamsChange
        {
            get { return _isParamsChange; }
            set { _isParamsChange = value; }
        }

        #endregion Properties
    }
}
