/*
 * Holds the display settings for a PLC meter's load profile and shows them. Show puts the shared
 * ProfileStorePLCControl into the owner control and binds it to this object. That control then
 * reads the profile into the Data table.
 */
using System;
using System.Windows.Forms;
using System.Xml.Serialization;
using Quarerio.Common.Shared;
using System.Data;
using Quarerio.Energy.PLC.ConsumerData;
using Quarerio.Energy.PLC.DM.Protocol;

namespace ClientTK16L.Modules.PLC
{
	/// <summary>
	/// Класс, содержащий параметры отображения профиля нагрузки счетчика PLC
	/// </summary>
	[global::System.Serializable()]
	[DataAttribute]
	[ExcludeObfuscation]
	public class ProfileStorePLCParams : IParams
    {

        #region --- Методы ---
		public void Show(Control ownerControl, IUpdateParams updateParams)
		{
            // A local copy is needed because ShowData takes the params by ref, and C# does not
            // allow passing this by ref inside a class.
            ProfileStorePLCParams profileStorePLCParams = this;
		    ProfileStorePLCControl.ShowData(ownerControl, ref profileStorePLCParams);
		}
        #endregion

        #region --- Данные ---

        public string Name
        {
			get { return "Профиль нагрузки"; }
		}
        /// <summary>
        /// The control's export button passes this text to HtmlTableExporter.MakeReport along with
        /// the grid.
        /// </summary>
        public string Tooltip
        {
            get { return "Профиль нагрузки счетчика"; }
		}

        #endregion

        #region --- Параметры ---
    
        /// <summary>
        /// Not written to XML. The control clears this table's rows and columns before each read
        /// and then refills it from the meter's reply.
        /// </summary>
        [XmlIgnore]
        public DataTable Data
        {
            get { return _data; }
            set { _data = value; }
        }
        private DataTable _data = new DataTable();

        #endregion

        #region ---**IsParamsChange**------------------------------------

        private Boolean _isParamsChange;

        /// <summary>
        /// Изменились параметры или нет
        /// </summary>
        public bool IsParamsChange
        {
            get
            {
                return this._isParamsChange;
            }
            set
            {
                _isParamsChange = value;
            }
        }

        #endregion
	}
}
