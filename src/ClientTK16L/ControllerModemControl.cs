using System;
using System.Windows.Forms;
using Quarerio.Common.Shared;

namespace ClientTK16L
{
	/// <summary>
	/// Параметры контроллера, доступного через радиомодем: адрес в радиосети, маршрут, таймаут,
	/// описание; проверка связи через радиомодем
	/// </summary>
	public partial class ControllerModemControl : UserControl
	{
		/// <summary>
		/// One instance serves every call. ShowData moves it into the new owner and rebinds it to
		/// the given params.
		/// </summary>
		private static readonly ControllerModemControl _controllerModemControl = new ControllerModemControl();

		private IUpdateParams _updateParams;

		private ControllerModemParams _controllerParams;

		private bool _init;

		public ControllerModemControl()
		{
			InitializeComponent();
		}

		public static void ShowData(Control ownerControl, ref ControllerModemParams controllerParams, IUpdateParams updateParams)
		{
			if (ownerControl == null || controllerParams == null)
			{
				return;
			}
			ownerControl.Controls.Clear();
			ownerControl.Controls.Add(_controllerModemControl);
			_controllerModemControl.Dock = DockStyle.Fill;
			_controllerModemControl.Init(ref controllerParams, updateParams);
		}

		private void Init(ref ControllerModemParams controllerParams, IUpdateParams updateParams)
		{
			// Control_Validated ignores events while this flag is set.
			_init = true;
			_controllerParams = controllerParams;
			_updateParams = updateParams;
			numNumberTK.Value = _controllerParams.NumberTK;
			tbxPathToTK.Text = PathToStr(_controllerParams.PathToTK);
			// AnswerTimeout is in milliseconds, shown in whole seconds and capped at the field's
			// Maximum: 2500 ms shows 2, and 750000 ms shows 600. The next Validated event then
			// finds a difference and writes back 2000 or 600000.
			numTimeout.Value = Math.Min(600, _controllerParams.AnswerTimeout/1000);
			tbxHeader.Text = _controllerParams.Header;
			tbxComment.Text = _controllerParams.Comment;
			errorProvider.SetError(tbxPathToTK, string.Empty);
			_init = false;
		}

		private static string PathToStr(byte[] path)
		{
			string[] parts = new string[DataUtils.Length(path)];
			for (int i = 0; i < parts.Length; i++)
			{
				parts[i] = path[i].ToString();
			}
			return string.Join(" ", parts);
		}

		/// <summary>
		/// The route is repeater numbers 0..255 separated by spaces or commas; a wrong one is not
		/// taken.
		/// </summary>
		private void Control_Validated(object sender, EventArgs e)
		{
			if (_init)
			{
				return;
			}
			// Spaces, commas and semicolons all separate entries. Empty text gives an empty route,
			// which is accepted.
			string[] parts = tbxPathToTK.Text.Split(new[] {' ', ',', ';'}, StringSplitOptions.RemoveEmptyEntries);
			byte[] path = new byte[parts.Length];
			string message = string.Empty;
			for (int i = 0; i < parts.Length; i++)
			{
				if (!byte.TryParse(parts[i], out path[i]))
				{
					message = "Маршрут - номера ретрансляторов от 0 до 255 через пробел";
					break;
				}
			}
			errorProvider.SetError(tbxPathToTK, message);
			if (message != string.Empty)
			{
				return;
			}
			// Routes are compared as text because the arrays themselves would compare by
			// reference. With nothing changed, no save is flagged and no update is sent.
			if (_controllerParams.NumberTK == (byte) numNumberTK.Value && PathToStr(_controllerParams.PathToTK) == PathToStr(path) &&
				_controllerParams.AnswerTimeout == 1000*(int) numTimeout.Value && _controllerParams.Header == tbxHeader.Text &&
				_controllerParams.Comment == tbxComment.Text)
			{
				return;
			}
			_controllerParams.NumberTK = (byte) numNumberTK.Value;
			_controllerParams.PathToTK = path;
			_controllerParams.AnswerTimeout = 1000*(int) numTimeout.Value;
			_controllerParams.Header = tbxHeader.Text;
			_controllerParams.Comment = tbxComment.Text;
			Config.SaveEnabled = true;
			if (_updateParams != null)
			{
				_updateParams.UpdateParams();
			}
		}

		private void btnConnect_Click(object sender, EventArgs e)
		{
			try
			{
				Common.SetEnabled(btnConnect, false);
				// Any open connection is dropped first, and the finally block drops the test
				// connection, so the check always ends disconnected.
				if (_controllerParams.Connected)
				{
					_controllerParams.Disconnect();
				}
				if (_controllerParams.Connect(true))
				{
					Common.ShowInfo(string.Format("Связь с контроллером есть.\r\n{0}", _controllerParams.LineInfoTK16L));
				}
			}
			catch (Exception ex)
			{
				Common.ShowException("Проверка связи", ex);
			}
			finally
			{
				if (_controllerParams.Connected)
				{
					_controllerParams.Disconnect();
				}
				Common.SetEnabled(btnConnect, true);
			}
		}
	}
}
