/*
 * Holds one load-profile item: its name and tooltip, the DataTable of read results, and a change
 * flag. Show passes the item to the shared ProfileEnergyControl, which reads into Data and binds
 * the grid to it.
 */
using System;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.Data;
using Quarerio.Common.Shared;


namespace ClientTK16L.Modules.Energy
{
	/// <summary>
	/// Профиль нагрузки
	/// </summary>
	[Serializable]
	[DataAttribute]
	[ExcludeObfuscation]
    public class ProfileEnergyParams : IParams
	{
        public ProfileEnergyParams()
        {
        }

        #region IParams Members

		public void Show(Control ownerControl, IUpdateParams updateParams)
		{
            // Copied into a local because `this` cannot be passed by ref in a class.
            ProfileEnergyParams profileEnergyParams = this;
            ProfileEnergyControl.ShowData(ownerControl, ref profileEnergyParams);
        }

		public string Name
		{
			get
			{ 
				return "Профиль";
			}
		}

		public string Tooltip
		{
			get
			{ 
				return "Профиль нагрузки";
			}
		}

        private DataTable _data = new DataTable();
        /// <summary>
        /// XmlIgnore keeps the read results out of XML serialization, so they are not saved with
        /// the settings.
        /// </summary>
        [XmlIgnore]
        public DataTable Data
        {
            get { return _data; }
            set { _data = value; }
        }

        private bool _isParamsChange = false;
        public bool IsParamsChange
        {
            get { return _isParamsChange; }
            set { _isParamsChange = value; }
        }

		#endregion
	}

}
