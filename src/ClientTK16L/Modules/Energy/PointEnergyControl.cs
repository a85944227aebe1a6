using System;
using System.Windows.Forms;

namespace ClientTK16L.Modules.Energy
{
	/// <summary>
	/// Параметры точки учета: идентификатор, описание, коэффициенты трансформации. Изменения
	/// сразу попадают в параметры и помечают модуль энергоучета измененным.
	/// </summary>
	public partial class PointEnergyControl : UserControl
	{
		/// <summary>
		/// One shared instance serves every ShowData call, rebound through Init.
		/// </summary>
		private static readonly PointEnergyControl _pointEnergyControl = new PointEnergyControl();

		private IUpdateParams _updateParams;

		private PointEnergyParams _pointEnergyParams = new PointEnergyParams();

		/// <summary>
		/// Set while Init fills the fields, so filling them is not taken for an edit.
		/// </summary>
		private bool _init;

		public PointEnergyControl()
		{
			InitializeComponent();
		}

		public static void ShowData(Control ownerControl, ref PointEnergyParams pointEnergyParams, IUpdateParams updateParams)
		{
			if (ownerControl == null || pointEnergyParams == null)
			{
				return;
			}
			ownerControl.Controls.Clear();
			ownerControl.Controls.Add(_pointEnergyControl);
			_pointEnergyControl.Dock = DockStyle.Fill;
			_pointEnergyControl.Init(ref pointEnergyParams, updateParams);
		}

		private void Init(ref PointEnergyParams pointEnergyParams, IUpdateParams updateParams)
		{
			_init = true;
			_pointEnergyParams = pointEnergyParams;
			_updateParams = updateParams;
			tbxID.Text = _pointEnergyParams.ID;
			tbxDescription.Text = _pointEnergyParams.Description;
			numI1.Value = Math.Max(1, _pointEnergyParams.CoefTransfI1);
			numI2.Value = Math.Max(1, _pointEnergyParams.CoefTransfI2);
			numU1.Value = Math.Max(1, _pointEnergyParams.CoefTransfU1);
			numU2.Value = Math.Max(1, _pointEnergyParams.CoefTransfU2);
			errorProvider.SetError(tbxID, string.Empty);
			_init = false;
		}

		/// <summary>
		/// The identifier names the point in the tree and in the controller, so an empty one is
		/// not taken.
		/// </summary>
		private void Control_Validated(object sender, EventArgs e)
		{
			if (_init)
			{
				return;
			}
			string message = tbxID.Text.Trim() == string.Empty ? "Введите идентификатор точки учета" : string.Empty;
			errorProvider.SetError(tbxID, message);
			if (message != string.Empty)
			{
				return;
			}
			if (_pointEnergyParams.ID == tbxID.Text.Trim() && _pointEnergyParams.Description == tbxDescription.Text &&
				_pointEnergyParams.CoefTransfI1 == (int) numI1.Value && _pointEnergyParams.CoefTransfI2 == (int) numI2.Value &&
				_pointEnergyParams.CoefTransfU1 == (int) numU1.Value && _pointEnergyParams.CoefTransfU2 == (int) numU2.Value)
			{
				return;
			}
			_pointEnergyParams.ID = tbxID.Text.Trim();
			_pointEnergyParams.Description = tbxDescription.Text;
			_pointEnergyParams.CoefTransfI1 = (int) numI1.Value;
			_pointEnergyParams.CoefTransfI2 = (int) numI2.Value;
			_pointEnergyParams.CoefTransfU1 = (int) numU1.Value;
			_pointEnergyParams.CoefTransfU2 = (int) numU2.Value;
			Config.SaveEnabled = true;
			Common.SetChangeParams(true, _pointEnergyParams, ItemType.Energy);
			if (_updateParams != null)
			{
				_updateParams.UpdateParams();
			}
		}
	}
}
