using System;
using System.ComponentModel;
using System.Windows.Forms;
using ClientTK16L.PropertyGrid;
using Quarerio.Common.Shared;
using Quarerio.DM.UK;
using Quarerio.Public.Exceptions;
using RemoteAdmin.Client;

namespace ClientTK16L
{
	/// <summary>
	/// Модуль УК16L: чтение и запись конфигурации (ТС, ТИР, ТУ, ТИТ) и состояние устройства
	/// </summary>
	public partial class UKControl : UserControl
	{
		/// <summary>
		/// These delegates match the answer callbacks so each can pass itself to Invoke.
		/// </summary>
		private delegate void OnReadConfigHandler(TMy_Exception exc, Quarerio.Public.ErrorCode errorCode, DeviceParams deviceParams);

		private delegate void OnWriteConfigHandler(TMy_Exception exc, Quarerio.Public.ErrorCode errorCode, InitResultCode initResultCode);

		private delegate void OnPollStateHandler(TMy_Exception exc, Quarerio.Public.ErrorCode errorCode, DateTime? dateTime, StateUK stateUK);

		private delegate void OnSessionIdUpdateHandler(TMy_Exception exc, Quarerio.Public.ErrorCode errorCode);

		/// <summary>
		/// One shared instance serves every panel; each ShowData call moves it into the new owner
		/// and rebinds it through Init.
		/// </summary>
		private static readonly UKControl _ukControl = new UKControl();

		private ControllerBase _controller;

		private IUpdateParams _updateParams;

		private UKParams _ukParams = new UKParams();

		private readonly EditUKParams _editUKParams = new EditUKParams();

		private string _messageComplete = string.Empty;

		public UKControl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Null owner or params leaves the panel untouched.
		/// </summary>
		public static void ShowData(Control ownerControl, ref UKParams ukParams, IUpdateParams updateParams)
		{
			if (ownerControl == null || ukParams == null)
			{
				return;
			}
			// A control has one parent, so adding the shared instance here detaches it from any
			// previous owner.
			ownerControl.Controls.Clear();
			ownerControl.Controls.Add(_ukControl);
			_ukControl.Dock = DockStyle.Fill;
			_ukControl.Init(ref ukParams, updateParams);
		}

		private void btnRead_Click(object sender, EventArgs e)
		{
			// True only once a request is sent and the timeout armed; from then on the answer
			// callback or tmTimeout_Tick calls Complete. Every other exit, including the return
			// after a failed connect, runs Complete in finally.
			bool flag = false;
			try
			{
				Common.Log(string.Format("Чтение конфигурации УК, LineInfoTK16L={0}, AnswerTimeout={1}", _controller.LineInfoTK16L, _controller.AnswerTimeout));
				// Buttons go off before connecting, so a second click cannot start another request
				// while this one is pending.
				SetButtons(false);
				if (!_controller.Connected && !_controller.Connect(true))
				{
					return;
				}
				// The handler is attached before the request goes out, so an early answer still
				// finds it.
				_controller.OnReadConfigUKHnd = OnReadConfig;
				if (!_controller.ClientUK.ReadConfig(Common.GetMaxPortionSize(_controller)))
				{
					Common.LogError("Ошибка чтения конфигурации УК");
				}
				else
				{
					RestartTimeout();
					flag = true;
				}
			}
			catch (Exception ex)
			{
				Common.ShowException("Чтение конфигурации УК", ex);
			}
			finally
			{
				if (!flag)
				{
					Complete();
				}
			}
		}

		private void btnWrite_Click(object sender, EventArgs e)
		{
			// Cancel returns before SetButtons, so the buttons are left as they were.
			if (MessageBox.Show("Сохранить конфигурацию УК в TK16L ?", "Сохранение", MessageBoxButtons.OKCancel, MessageBoxIcon.Question) != DialogResult.OK)
			{
				return;
			}
			bool flag = false;
			try
			{
				Common.Log(string.Format("Сохранение конфигурации УК, LineInfoTK16L={0}, AnswerTimeout={1}", _controller.LineInfoTK16L, _controller.AnswerTimeout));
				SetButtons(false);
				if (!_controller.Connected && !_controller.Connect(true))
				{
					return;
				}
				_controller.OnWriteConfigUKHnd = OnWriteConfig;
				// Grid edits already went into DeviceParams through EditToParams, so this writes
				// what the grid shows.
				if (!_controller.ClientUK.WriteConfig(_ukParams.DeviceParams))
				{
					Common.LogError("Ошибка сохранения конфигурации УК");
				}
				else
				{
					RestartTimeout();
					flag = true;
				}
			}
			catch (Exception ex)
			{
				Common.ShowException("Сохранение конфигурации УК", ex);
			}
			finally
			{
				if (!flag)
				{
					Complete();
				}
			}
		}

		private void btnState_Click(object sender, EventArgs e)
		{
			bool flag = false;
			try
			{
				Common.Log(string.Format("Чтение состояния УК, LineInfoTK16L={0}, AnswerTimeout={1}", _controller.LineInfoTK16L, _controller.AnswerTimeout));
				SetButtons(false);
				if (!_controller.Connected && !_controller.Connect(true))
				{
					return;
				}
				_controller.OnPollStateUKHnd = OnPollState;
				if (!_controller.ClientUK.PollStateUK())
				{
					Common.LogError("Ошибка чтения состояния УК");
				}
				else
				{
					RestartTimeout();
					flag = true;
				}
			}
			catch (Exception ex)
			{
				Common.ShowException("Чтение состояния УК", ex);
			}
			finally
			{
				if (!flag)
				{
					Complete();
				}
			}
		}

		private void OnReadConfig(TMy_Exception exc, Quarerio.Public.ErrorCode errorCode, DeviceParams deviceParams)
		{
			// Answers can arrive on another thread; Invoke re-enters this method on the UI thread
			// and waits for it, so controls are touched only there.
			if (InvokeRequired)
			{
				OnReadConfigHandler method = OnReadConfig;
				Invoke(method, exc, errorCode, deviceParams);
				return;
			}
			try
			{
				Common.Log(string.Format("Завершение чтения конфигурации УК, Exception={0}, ErrorCode={1}, DeviceParams=({2})", (exc != null) ? exc.Message : string.Empty, (int)errorCode, deviceParams != null ? Quarerio.DM.UK.Common.DeviceParamsToStr(deviceParams) : string.Empty));
				// Stopped first so the no-answer message cannot fire while this answer is being
				// handled.
				tmTimeout.Enabled = false;
				if (exc != null)
				{
					Common.ShowException("Чтение конфигурации УК", exc);
					return;
				}
				if (errorCode != Quarerio.Public.ErrorCode.OK)
				{
					Common.LogError(string.Format("Ошибка чтения конфигурации УК, ErrorCode={0}", (int)errorCode));
					Common.ShowError(string.Format("Ошибка чтения конфигурации УК.\r\n {0}", ErrorMessage.GetErrorMessage(errorCode)));
					return;
				}
				// Null counts as an empty configuration.
				_ukParams.DeviceParams = deviceParams ?? new DeviceParams();
				// The edit lists are refilled in place, so the grid, already bound to them, only
				// needs a Refresh.
				ParamsToEdit(_ukParams.DeviceParams, _editUKParams);
				propsDeviceParams.Refresh();
				// Freshly read values match the device, so the change mark is cleared.
				Common.SetChangeParams(false, _ukParams, ItemType.UK);
				if (_updateParams != null)
				{
					_updateParams.UpdateParams();
				}
				Config.SaveEnabled = true;
				Common.ShowInfo("Чтение конфигурации УК - OK.");
			}
			catch (Exception ex)
			{
				Common.ShowException("Чтение конфигурации УК", ex);
			}
			finally
			{
				Complete();
			}
		}

		private void OnWriteConfig(TMy_Exception exc, Quarerio.Public.ErrorCode errorCode, InitResultCode initResultCode)
		{
			if (InvokeRequired)
			{
				OnWriteConfigHandler method = OnWriteConfig;
				Invoke(method, exc, errorCode, initResultCode);
				return;
			}
			// The flag means the session ID step took over, and OnSessionIdUpdate calls Complete.
			bool flag = false;
			try
			{
				Common.Log(string.Format("Завершение записи конфигурации УК, Exception={0}, ErrorCode={1}, InitResultCode={2}", (exc != null) ? exc.Message : string.Empty, (int)errorCode, initResultCode));
				tmTimeout.Enabled = false;
				if (exc != null)
				{
					Common.ShowException("Запись конфигурации УК", exc);
					return;
				}
				if (errorCode != Quarerio.Public.ErrorCode.OK || initResultCode != InitResultCode.OK)
				{
					Common.LogError(string.Format("Ошибка записи конфигурации УК, ErrorCode={0}, InitResultCode={1}", (int)errorCode, initResultCode));
					Common.ShowError(string.Format("Ошибка записи конфигурации УК.\r\n {0}", errorCode != Quarerio.Public.ErrorCode.OK ? ErrorMessage.GetErrorMessage(errorCode) : SettingsAttribute.EnumToStr(initResultCode)));
					return;
				}
				// The change mark is cleared before the session ID step, so the write counts as
				// saved even if that step then fails.
				Common.SetChangeParams(false, _ukParams, ItemType.UK);
				if (_updateParams != null)
				{
					_updateParams.UpdateParams();
				}
				// Set before the call because SessionIdUpdate runs Complete itself when its
				// request is not sent; leaving this false would run Complete twice.
				flag = true;
				// A save ends by stamping a session ID; the success text is shown once it is
				// confirmed.
				SessionIdUpdate("Запись конфигурации УК - OK.");
			}
			catch (Exception ex)
			{
				Common.ShowException("Запись конфигурации УК", ex);
			}
			finally
			{
				if (!flag)
				{
					Complete();
				}
			}
		}

		private void OnPollState(TMy_Exception exc, Quarerio.Public.ErrorCode errorCode, DateTime? dateTime, StateUK stateUK)
		{
			if (InvokeRequired)
			{
				OnPollStateHandler method = OnPollState;
				Invoke(method, exc, errorCode, dateTime, stateUK);
				return;
			}
			try
			{
				Common.Log(string.Format("Завершение чтения состояния УК, Exception={0}, ErrorCode={1}, State={2}", (exc != null) ? exc.Message : string.Empty, (int)errorCode, stateUK.StateDeviceUK));
				tmTimeout.Enabled = false;
				if (exc != null)
				{
					Common.ShowException("Чтение состояния УК", exc);
					return;
				}
				if (errorCode != Quarerio.Public.ErrorCode.OK)
				{
					Common.LogError(string.Format("Ошибка чтения состояния УК, ErrorCode={0}", (int)errorCode));
					Common.ShowError(string.Format("Ошибка чтения состояния УК.\r\n {0}", ErrorMessage.GetErrorMessage(errorCode)));
					return;
				}
				_ukParams.DateTime = dateTime;
				_ukParams.StateUK = stateUK;
				ShowState();
			}
			catch (Exception ex)
			{
				Common.ShowException("Чтение состояния УК", ex);
			}
			finally
			{
				// Polling has no follow-up step, so every outcome ends the operation here.
				Complete();
			}
		}

		private void SessionIdUpdate(string messageComplete)
		{
			bool flag = false;
			try
			{
				// The ID is the program tag plus the local save time to the millisecond, with a
				// two-digit year.
				string text = string.Format("ConfigTK16L, {0:dd.MM.yy HH:mm:ss.fff}", DateTime.Now);
				Common.Log(string.Format("Обновление идентификатора сессии, LineInfoTK16L={0}, AnswerTimeout={1}, SessionID={2}", _controller.LineInfoTK16L, _controller.AnswerTimeout, text));
				// Stored before the request, since only OnSessionIdUpdate shows it, and only on
				// success.
				_messageComplete = messageComplete;
				_controller.OnUpdateSessionIDUKHnd = OnSessionIdUpdate;
				if (!_controller.ClientUK.UpdateSessionID(text))
				{
					Common.LogError("Ошибка обновления идентификатора сессии");
				}
				else
				{
					RestartTimeout();
					flag = true;
				}
			}
			catch (Exception ex)
			{
				Common.ShowException("Обновление идентификатора сессии", ex);
			}
			finally
			{
				if (!flag)
				{
					Complete();
				}
			}
		}

		private void OnSessionIdUpdate(TMy_Exception exc, Quarerio.Public.ErrorCode errorCode)
		{
			if (InvokeRequired)
			{
				OnSessionIdUpdateHandler method = OnSessionIdUpdate;
				Invoke(method, exc, errorCode);
				return;
			}
			try
			{
				Common.Log(string.Format("Завершение обновления идентификатора сессии, Exception={0}, ErrorCode={1}", (exc != null) ? exc.Message : string.Empty, (int)errorCode));
				tmTimeout.Enabled = false;
				if (exc != null)
				{
					Common.ShowException("Обновление идентификатора сессии", exc);
					return;
				}
				if (errorCode != Quarerio.Public.ErrorCode.OK)
				{
					Common.ShowError(string.Format("Ошибка обновления идентификатора сессии.\r\n {0}", ErrorMessage.GetErrorMessage(errorCode)));
					return;
				}
				Common.ShowInfo(_messageComplete);
			}
			catch (Exception ex)
			{
				Common.ShowException("Обновление идентификатора сессии", ex);
			}
			finally
			{
				Complete();
			}
		}

		private void tmTimeout_Tick(object sender, EventArgs e)
		{
			tmTimeout.Enabled = false;
			if (_controller != null)
			{
				Common.ShowError("Нет ответа");
				// Complete detaches all four answer handlers and closes the link, ending the
				// pending request from this side.
				Complete();
			}
		}

		/// <summary>
		/// One second over the controller's answer timeout.
		/// </summary>
		private void RestartTimeout()
		{
			// Disabling first makes the countdown restart from zero even when the timer was
			// already running.
			tmTimeout.Enabled = false;
			// AnswerTimeout is taken in milliseconds: 3000 gives an interval of 4000. The sum must
			// stay at least 1, or setting Interval throws.
			tmTimeout.Interval = _controller.AnswerTimeout + 1000;
			tmTimeout.Enabled = true;
		}

		/// <summary>
		/// Every end of an operation comes here: buttons restored, handlers detached, link closed.
		/// </summary>
		private void Complete()
		{
			SetButtons(true);
			if (_controller != null)
			{
				_controller.OnReadConfigUKHnd = null;
				_controller.OnWriteConfigUKHnd = null;
				_controller.OnPollStateUKHnd = null;
				_controller.OnUpdateSessionIDUKHnd = null;
				// Complete also runs after a failed connect, so the link is closed only if it is
				// open.
				if (_controller.ClientManager.Connected)
				{
					_controller.Disconnect();
				}
			}
		}

		/// <summary>
		/// Reading is always allowed; saving and editing need Admin or Support.
		/// </summary>
		private void SetButtons(bool enabled)
		{
			bool admin = Config.Params.UserType == UserType.Admin || Config.Params.UserType == UserType.Support;
			Common.SetEnabled(btnRead, enabled && _controller != null);
			Common.SetEnabled(btnState, enabled && _controller != null);
			Common.SetEnabled(btnWrite, enabled && _controller != null && admin);
			// The grid follows the role only, not enabled, so it stays editable during a request.
			propsDeviceParams.Enabled = admin;
		}

		private void ShowState()
		{
			lblState.Text = string.Format("Состояние: {0}{1}", SettingsAttribute.EnumToStr(_ukParams.StateUK.StateDeviceUK),
				_ukParams.DateTime.HasValue ? string.Format(", {0:dd.MM.yyyy HH:mm:ss}", _ukParams.DateTime.Value) : string.Empty);
		}

		/// <summary>
		/// An edit in the grid goes straight into the params and marks the configuration changed.
		/// </summary>
		private void propsDeviceParams_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
		{
			// The device arrays are replaced whole and rebuilt from the edit lists; only the
			// fields those lists carry survive.
			EditToParams(_editUKParams, _ukParams.DeviceParams);
			Config.SaveEnabled = true;
			Common.SetChangeParams(true, _ukParams, ItemType.UK);
			if (_updateParams != null)
			{
				_updateParams.UpdateParams();
			}
		}

		private static void ParamsToEdit(DeviceParams deviceParams, EditUKParams editUKParams)
		{
			// Lists are cleared in place rather than replaced, because the grid stays bound to
			// this same EditUKParams object.
			editUKParams.ParamsTS.Clear();
			for (int i = 0; i < DataUtils.Length(deviceParams.ParamsTS); i++)
			{
				EditUKParams.EditParamsTS ts = new EditUKParams.EditParamsTS();
				ts.Number = deviceParams.ParamsTS[i].Number;
				editUKParams.ParamsTS.Add(ts);
			}
			editUKParams.ParamsTIR.Clear();
			for (int i = 0; i < DataUtils.Length(deviceParams.ParamsTIR); i++)
			{
				EditUKParams.EditParamsTIR tir = new EditUKParams.EditParamsTIR();
				tir.Number = deviceParams.ParamsTIR[i].Number;
				tir.MeasureTime = deviceParams.ParamsTIR[i].MeasureTime;
				tir.UseAbsoluteTime = deviceParams.ParamsTIR[i].UseAbsoluteTime;
				tir.ShiftTime = deviceParams.ParamsTIR[i].ShiftTime;
				editUKParams.ParamsTIR.Add(tir);
			}
			editUKParams.ParamsTU.Clear();
			for (int i = 0; i < DataUtils.Length(deviceParams.ParamsTU); i++)
			{
				EditUKParams.EditParamsTU tu = new EditUKParams.EditParamsTU();
				tu.Number = deviceParams.ParamsTU[i].Number;
				editUKParams.ParamsTU.Add(tu);
			}
			editUKParams.ParamsTIT.Clear();
			for (int i = 0; i < DataUtils.Length(deviceParams.ParamsTIT); i++)
			{
				EditUKParams.EditParamsTIT tit = new EditUKParams.EditParamsTIT();
				tit.Number = deviceParams.ParamsTIT[i].Number;
				tit.PollPeriod = deviceParams.ParamsTIT[i].PollPeriod;
				tit.MaxADC = deviceParams.ParamsTIT[i].MaxADC;
				tit.MinADC = deviceParams.ParamsTIT[i].MinADC;
				tit.UseAbsoluteTime = deviceParams.ParamsTIT[i].UseAbsoluteTime;
				tit.ShiftTime = deviceParams.ParamsTIT[i].ShiftTime;
				editUKParams.ParamsTIT.Add(tit);
			}
		}

		private static void EditToParams(EditUKParams editUKParams, DeviceParams deviceParams)
		{
			deviceParams.ParamsTS = new ParamsTS[editUKParams.ParamsTS.Count];
			for (int i = 0; i < deviceParams.ParamsTS.Length; i++)
			{
				deviceParams.ParamsTS[i].Number = editUKParams.ParamsTS[i].Number;
			}
			deviceParams.ParamsTIR = new ParamsTIR[editUKParams.ParamsTIR.Count];
			for (int i = 0; i < deviceParams.ParamsTIR.Length; i++)
			{
				deviceParams.ParamsTIR[i].Number = editUKParams.ParamsTIR[i].Number;
				deviceParams.ParamsTIR[i].MeasureTime = editUKParams.ParamsTIR[i].MeasureTime;
				deviceParams.ParamsTIR[i].UseAbsoluteTime = editUKParams.ParamsTIR[i].UseAbsoluteTime;
				deviceParams.ParamsTIR[i].ShiftTime = editUKParams.ParamsTIR[i].ShiftTime;
			}
			deviceParams.ParamsTU = new ParamsTU[editUKParams.ParamsTU.Count];
			for (int i = 0; i < deviceParams.ParamsTU.Length; i++)
			{
				deviceParams.ParamsTU[i].Number = editUKParams.ParamsTU[i].Number;
			}
			deviceParams.ParamsTIT = new ParamsTIT[editUKParams.ParamsTIT.Count];
			for (int i = 0; i < deviceParams.ParamsTIT.Length; i++)
			{
				deviceParams.ParamsTIT[i].Number = editUKParams.ParamsTIT[i].Number;
				deviceParams.ParamsTIT[i].PollPeriod = editUKParams.ParamsTIT[i].PollPeriod;
				deviceParams.ParamsTIT[i].MaxADC = editUKParams.ParamsTIT[i].MaxADC;
				deviceParams.ParamsTIT[i].MinADC = editUKParams.ParamsTIT[i].MinADC;
				deviceParams.ParamsTIT[i].UseAbsoluteTime = editUKParams.ParamsTIT[i].UseAbsoluteTime;
				deviceParams.ParamsTIT[i].ShiftTime = editUKParams.ParamsTIT[i].ShiftTime;
			}
		}

		private void Init(ref UKParams ukParams, IUpdateParams updateParams)
		{
			// The ref is never reassigned; the panel works on the caller's object itself, so edits
			// reach it directly.
			_ukParams = ukParams;
			_updateParams = updateParams;
			// Without a controller SetButtons keeps every request button off.
			_controller = Common.GetController(_ukParams);
			ParamsToEdit(_ukParams.DeviceParams, _editUKParams);
			// The hook is static; each Init points it at this panel, so edits made in collection
			// editors take the same path as grid edits.
			NotifyCollectionEditor.PropertyValueChanged = propsDeviceParams_PropertyValueChanged;
			// Bound after the lists are filled so the grid shows the new params at once.
			propsDeviceParams.SelectedObject = _editUKParams;
			ShowState();
			SetButtons(true);
		}
	}
}
