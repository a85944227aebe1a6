using System.Windows.Forms;
using System.Xml.Serialization;
using System.Data;

namespace ClientTK16L.Modules.Energy
{
    /// <summary>
    /// Настройки окна объекта "Барабаны"
    /// </summary>	
    [System.Serializable]
	[Quarerio.Common.Shared.ExcludeObfuscation]
	[ClientTK16L.DataAttribute]
	public class DrumsEnergyParams : IParams
	{
		#region Переменные-члены класса
		private bool _isParamsChange;

        /// <summary>
        /// Shared with the control, which clears rows and columns before each read. It is excluded
        /// from XML serialization.
        /// </summary>
        private DataTable _data = new DataTable();
		#endregion Переменные-члены класса

		public DrumsEnergyParams()
		{
		}

		/// <summary>
		/// Показать параметры в компоненте.
		/// </summary>
		/// <param name="ownerControl">Компонент</param>
		/// <param name="updateParams">Интерфейс обновления отображения параметров в дереве</param>
		public void Show(Control ownerControl, IUpdateParams updateParams)
		{
			// In a class, this cannot be passed by reference, so a local copy goes to ShowData.
			// The control keeps that object and fills its table.
			DrumsEnergyParams drumsEnergyParams = this;
			// Окно
			DrumsEnergyControl.ShowData(ownerControl, ref drumsEnergyParams); 
		}

		#region Члены класса IParams
		/// <summary>
		/// Наименование параметра	
		/// </summary>
		public string Name
		{
			get { return "Барабаны"; }
		}

        /// <summary>
        /// Всплывающая подсказка
        /// </summary>
        public string Tooltip
        {
            // Also passed to the HTML report export.
            get { return "Показания барабанов"; }
        }

        /// <summary>
        /// Датасет
        /// </summary>
        [XmlIgnore]
        public DataTable Data
        {
            get { return _data; }
            set { _data = value; }
        }

		/// <summary>
		/// Флаг, что параметры изменил пользователь
		/// </summary>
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
		#endregion Члены класса IParams
	}
}
