using System;
using System.Data;
using System.Windows.Forms;

namespace ClientTK16L.Modules.Energy
{
	/// <summary>
	/// Общие параметры группы счетчиков энергоресурсов: контроллеры конфигурации с числом точек
	/// учета и счетчиков модуля энергоучета каждого
	/// </summary>
	public partial class AdminGlobalControl : UserControl
	{
		/// <summary>
		/// One instance is created when the type is first used and is moved into each owner that
		/// calls ShowData.
		/// </summary>
		private static readonly AdminGlobalControl _adminGlobalControl = new AdminGlobalControl();

		public AdminGlobalControl()
		{
			InitializeComponent();
		}

		public static void ShowData(Control ownerControl, ref AdminGlobalParams adminGlobalParams)
		{
			if (ownerControl == null || adminGlobalParams == null)
			{
				return;
			}
			ownerControl.Controls.Clear();
			ownerControl.Controls.Add(_adminGlobalControl);
			_adminGlobalControl.Dock = DockStyle.Fill;
			_adminGlobalControl.ShowGroup();
		}

		/// <summary>
		/// One row per controller under the root, counted from the tree as it stands.
		/// </summary>
		private void ShowGroup()
		{
			DataTable dataTable = new DataTable();
			dataTable.Columns.Add("colController", typeof(string)).Caption = "Контроллер";
			dataTable.Columns.Add("colLine", typeof(string)).Caption = "Линия связи";
			dataTable.Columns.Add("colPoints", typeof(int)).Caption = "Точек учета";
			dataTable.Columns.Add("colMeters", typeof(int)).Caption = "Счетчиков";
			foreach (Item item in Config.Params.RootItem.Items)
			{
				ControllerBase controller = item.ItemParams as ControllerBase;
				if (controller == null)
				{
					continue;
				}
				int points = 0;
				int meters = 0;
				// A controller with no Energy child still gets a row, with zero points and zero
				// meters.
				Item itemEnergy = Common.GetChildItem(item, ItemType.Energy);
				if (itemEnergy != null)
				{
					foreach (Item itemPoint in itemEnergy.Items)
					{
						if (itemPoint.ItemType != ItemType.PointEnergy)
						{
							continue;
						}
						points++;
						// Only direct children of each point are counted. Example: points holding
						// 3 and 1 meters give 2 points and 4 meters.
						meters += itemPoint.Items.FindAll(i => i.ItemType == ItemType.MeterEnergy).Count;
					}
				}
				dataTable.Rows.Add(item.Name, controller.LineInfoTK16L, points, meters);
			}
			dataGridView.DataSource = dataTable;
			foreach (DataGridViewColumn column in dataGridView.Columns)
			{
				column.HeaderText = dataTable.Columns[column.DataPropertyName].Caption;
			}
		}
	}
}
