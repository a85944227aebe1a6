using System.Windows.Forms;
using System.Xml.Serialization;
using System.Data;

namespace ClientTK16L.Modules.Energy
{
    /// <summary>
    /// Настройки окна объекта "Журнал работы"
    /// </summary>	
    [System.Serializable]
	[Quarerio.Common.Shared.ExcludeObfuscation]
	[ClientTK16L.DataAttribute]
	public class JournalWorkParams : IParams
	{
		#region Переменные-члены класса
		private bool _isParamsChange;

        /// <summary>
        /// Starts as an empty table, so Data is not null unless a caller sets null.
        /// </summary>
        private DataTable _data = new DataTable();
		#endregion Переменные-члены класса

		public JournalWorkParams()
		{
		}

		/// <summary>
		/// Показать параметры в компоненте.
		/// </summary>
		/// <param name="ownerControl">Компонент</param>
		/// <param name="updateParams">Интерфейс обновления отображения параметров в дереве</param>
		public void Show(Control ownerControl, IUpdateParams updateParams)
		{
			// In a class, this cannot be passed by reference, so a local copy of the reference
			// goes to ShowData.
			JournalWorkParams journalWorkParams = this;
			// Окно
			JournalWorkControl.ShowData(ownerControl, ref journalWorkParams); 
		}

		#region Члены класса IParams
		/// <summary>
		/// Наименование параметра	
		/// </summary>
		public string Name
		{
			get { return "Журнал работы"; }
		}

        /// <summary>
        /// Всплывающая подсказка
        /// </summary>
        public string Tooltip
        {
            get { return "Журнал работы со счетчиком"; }
        }

        /// <summary>
        /// Датасет
        /// </summary>
        [XmlIgnore]
        public DataTable Data
        {
            get
            {
                // Only reads and writes of the table reference take the lock on this object. The
                // table's contents are not guarded.
                lock (this)
                {
                    return _data;		
                }		
            }		
            set
            {
                lock (this)
                {
                    _data = value;		
                }
            }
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
