using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Quarerio.Common.Shared;
using Quarerio.DM.PIKA16;
using Quarerio.Public.Exceptions;
using RemoteAdmin.Client;

namespace ClientTK16L.Modules.PIKA16
{
	public partial class PIKA16Control : UserControl
	{
		private delegate void OnReadConfigHandler(TMy_Exception exc, Quarerio.Public.ErrorCode errorCode, Quarerio.DM.PIKA16.DeviceParams[] devicesParams);

		private delegate void OnWriteConfigHandler(TMy_Exception exc, Quarerio.Public.ErrorCode errorCode, int countPIKA16);

		private delegate void OnSessionIdUpdateHandler(TMy_Exception exc, Quarerio.Public.ErrorCode errorCode);

		/// <summary>
		/// One shared instance serves every panel; each ShowData call moves it into the new owner
		/// and rebinds it through Init.
		/// </summary>
		private static readonly PIKA16Control _pika16Control = new PIKA16Control();

		private ControllerBase _controller;

		private IUpdateParams _updateParams;

		private PIKA16Params _pika16Params = new PIKA16Params();

		private FrmProcessSplash _frmProcessSplash;

		private string _messageComplete = string.Empty;

		private string _headerProcess = string.Empty;

		private bool _isCancel;

		public PIKA16Control()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Null owner or params leaves the panel untouched. The owner's existing controls are
		/// removed first, so this control is its only child.
		/// </summary>
		public static void ShowData(Control ownerControl, ref PIKA16Params pika16Params, IUpdateParams updateParams)
		{
			if (ownerControl == null || pika16Params == null)
			{
				return;
			}
			ownerControl.Controls.Clear();
			ownerControl.Controls.Add(_pika16Control);
			_pika16Control.Dock = DockStyle.Fill;
			_pika16Control.Init(ref pika16Params, updateParams);
		}

		/// <summary>
		/// The flag is set only once the request is sent. Until then, any early return or exception
		/// falls through to Complete, which restores the buttons and disconnects. After that,
		/// OnReadConfig or the timeout finishes the operation.
		/// </summary>
		private void btnRead_Click(object sender, EventArgs e)
		{
			bool flag = false;
			try
			{
				Common.Log(string.Format("Чтение конфигурации ПИКА16, LineInfoTK16L={0}, AnswerTimeout={1}, MaxPortionSize={2}", _controller.LineInfoTK16L, _controller.AnswerTimeout, Common.GetMaxPortionSize(_controller)));
				Common.SetEnabled(btnRead, enabled: false);
				Common.SetEnabled(btnWrite, enabled: false);
				if (!_controller.Connected && !_controller.Connect(true))
				{
					return;
				}
				_headerProcess = "Чтение конфигурации ПИКА16";
				// Controllers with protocol versions below 1.30 are refused before any request is
				// sent.
				if (!Common.CheckProtocolVersion(_controller.ProtocolVersion, "1.30"))
				{
					MessageBoxLink.Show(string.Format("{0}\r\nподдерживается для версии контроллера\r\nне ниже {1}. Обновите ПО контроллера.", _headerProcess, "1.30"), _headerProcess, "http://www.vendor.example/support/download/");
					return;
				}
				// The handler is attached before the request starts, so the reply always has a
				// target.
				_controller.OnReadConfigPIKA16Hnd = OnReadConfig;
				if (!_controller.ClientPIKA16.ReadConfig(Common.GetMaxPortionSize(_controller), OnProgress))
				{
					Common.LogError("Ошибка чтения конфигурации ПИКА16");
				}
				else
				{
					// Only reading opens the progress window with a cancel button. This also
					// clears any earlier cancel.
					RestartTimeout(startProgress: true);
					flag = true;
				}
			}
			catch (Exception ex)
			{
				Common.ShowException("Чтение конфигурации ПИКА16", ex);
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
			if (MessageBox.Show("Сохранить конфигурацию ПИКА16 в TK16L ?", "Сохранение", MessageBoxButtons.OKCancel, MessageBoxIcon.Question) != DialogResult.OK)
			{
				return;
			}
			bool flag = false;
			try
			{
				Common.Log(string.Format("Сохранение конфигурации ПИКА16, LineInfoTK16L={0}, AnswerTimeout={1}", _controller.LineInfoTK16L, _controller.AnswerTimeout));
				Common.SetEnabled(btnRead, enabled: false);
				Common.SetEnabled(btnWrite, enabled: false);
				// The device list is taken from the tree before connecting, so it reflects the
				// tree at the moment of confirmation.
				Quarerio.DM.PIKA16.DeviceParams[] devicesParams = GetDevicesParams();
				if (!_controller.Connected && !_controller.Connect(true))
				{
					return;
				}
				_controller.OnWriteConfigPIKA16Hnd = OnWriteConfig;
				if (!_controller.ClientPIKA16.WriteConfig(devicesParams))
				{
					Common.LogError("Ошибка сохранения конфигурации ПИКА16");
				}
				else
				{
					RestartTimeout(startProgress: false);
					flag = true;
				}
			}
			catch (Exception ex)
			{
				Common.ShowException("Сохранение конфигурации ПИКА16", ex);
				_controller.Disconnect();
			}
			finally
			{
				// If the request was never sent, only the buttons are restored here. The catch
				// block disconnects on its own.
				if (!flag)
				{
					SetState(Config.Params.UserType);
				}
			}
		}

		/// <summary>
		/// Each portion restarts the timer, so the timeout limits silence between portions, not the
		/// total time. Integer percent, for example 3 of 8 gives 37.
		/// </summary>
		private void OnProgress(int readed, int total)
		{
			RestartTimeout(startProgress: false);
			int procent = readed * 100 / total;
			ProgressProcent(procent);
		}

		private void OnCancel()
		{
			// The flag is set before disconnecting, so the read callback caused by the dropped
			// link is logged as a cancel instead of shown as an error.
			_isCancel = true;
			StopTimeout();
			if (_controller.ClientManager.Connected)
			{
				_controller.Disconnect();
			}
		}

		private void OnReadConfig(TMy_Exception exc, Quarerio.Public.ErrorCode errorCode, Quarerio.DM.PIKA16.DeviceParams[] devicesParams)
		{
			// Replies can arrive on another thread. Invoke runs the handler on the UI thread and
			// waits for it.
			if (base.InvokeRequired)
			{
				OnReadConfigHandler method = OnReadConfig;
				Invoke(method, exc, errorCode, devicesParams);
				return;
			}
			try
			{
				Common.Log(string.Format("Завершение чтения конфигурации ПИКА16, Exception={0}, ErrorCode={1}, DevicesParams=({2}), IsCancel={3}", (exc != null) ? exc.Message : string.Empty, (int)errorCode, ListDeviceParamsToStr(devicesParams), _isCancel));
				StopTimeout();
				if (_isCancel)
				{
					Common.Log("Чтение конфигурации ПИКА16 - OK, Отмена операции");
					return;
				}
				if (exc != null)
				{
					Common.ShowException("Чтение конфигурации ПИКА16", exc);
					return;
				}
				if (errorCode != 0)
				{
					Common.LogError(string.Format("Ошибка чтения конфигурации ПИКА16, ErrorCode={0}", (int)errorCode));
					Common.ShowError(string.Format("Ошибка чтения конфигурации ПИКА16.\r\n {0}", ErrorMessage.GetErrorMessage(errorCode)));
					return;
				}
				// The stored array replaces the old list and is what the tree is rebuilt from.
				// Null counts as zero devices.
				_pika16Params.DevicesParams = devicesParams;
				FillDevicesPIKA16(devicesParams ?? new Quarerio.DM.PIKA16.DeviceParams[0], _controller);
				Common.SetChangeParams(false, _pika16Params, ItemType.PIKA16);
				if (_updateParams != null)
				{
					_updateParams.UpdateParams();
				}
				Config.SaveEnabled = true;
				int num = 0;
				if (devicesParams != null)
				{
					num = devicesParams.Length;
				}
				Common.ShowInfo(string.Format("Чтение конфигурации ПИКА16 - OK.\r\nКол-во ПИКА16={0}", num));
			}
			catch (Exception ex2)
			{
				Common.ShowException("Чтение конфигурации ПИКА16", ex2);
			}
			finally
			{
				Complete();
			}
		}

		public void OnWriteConfig(TMy_Exception exc, Quarerio.Public.ErrorCode errorCode, int countPIKA16)
		{
			if (base.InvokeRequired)
			{
				OnWriteConfigHandler method = OnWriteConfig;
				Invoke(method, exc, errorCode, countPIKA16);
				return;
			}
			// The flag means the session ID step took over, and OnSessionIdUpdate calls Complete.
			bool flag = false;
			try
			{
				Common.Log(string.Format("Завершение записи конфигурации ПИКА16, Exception={0}, ErrorCode={1}, CountPIKA16={2}", (exc != null) ? exc.Message : string.Empty, (int)errorCode, countPIKA16));
				StopTimeout();
				if (exc != null)
				{
					Common.ShowException("Запись конфигурации ПИКА16", exc);
					return;
				}
				if (errorCode != 0)
				{
					Common.LogError(string.Format("Ошибка записи конфигурации ПИКА16, ErrorCode={0}", (int)errorCode));
					Common.ShowError(string.Format("Ошибка записи конфигурации ПИКА16.\r\n {0}", ErrorMessage.GetErrorMessage(errorCode)));
					return;
				}
				Common.SetChangeParams(false, _pika16Params, ItemType.PIKA16);
				if (_updateParams != null)
				{
					_updateParams.UpdateParams();
				}
				flag = true;
				string text = string.Format("Запись конфигурации ПИКА16 - OK.\r\nКол-во ПИКА16={0}", countPIKA16);
				Common.Log(text);
				// A save ends by stamping a session ID. The success text is shown only after the
				// stamp is confirmed.
				SessionIdUpdate(text);
			}
			catch (Exception ex2)
			{
				Common.ShowException("Запись конфигурации ПИКА16", ex2);
			}
			finally
			{
				if (!flag)
				{
					Complete();
				}
			}
		}

		private void SessionIdUpdate(string messageComplete)
		{
			bool flag = false;
			try
			{
				// The ID uses local time with two-digit year and milliseconds.
				string text = string.Format("ConfigTK16L, {0:dd.MM.yy HH:mm:ss.fff}", DateTime.Now);
				Common.Log(string.Format("Обновление идентификатора сессии, LineInfoTK16L={0}, AnswerTimeout={1}, SessionID={2}", _controller.LineInfoTK16L, _controller.AnswerTimeout, text));
				_messageComplete = messageComplete;
				_controller.OnUpdateSessionIDPIKA16Hnd = OnSessionIdUpdate;
				if (!_controller.ClientPIKA16.UpdateSessionID(text))
				{
					Common.LogError("Ошибка обновления идентификатора сессии");
				}
				else
				{
					RestartTimeout(startProgress: false);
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
			if (base.InvokeRequired)
			{
				OnSessionIdUpdateHandler method = OnSessionIdUpdate;
				Invoke(method, exc, errorCode);
				return;
			}
			try
			{
				Common.Log(string.Format("Завершение обновления идентификатора сессии, Exception={0}, ErrorCode={1}", (exc != null) ? exc.Message : string.Empty, (int)errorCode));
				StopTimeout();
				if (exc != null)
				{
					Common.ShowException("Обновление идентификатора сессии", exc);
					return;
				}
				if (errorCode != 0)
				{
					Common.LogError(string.Format("Ошибка обновления идентификатора сессии, ErrorCode={0}", (int)errorCode));
					Common.ShowError(string.Format("Ошибка обновления идентификатора сессии.\r\n {0}", ErrorMessage.GetErrorMessage(errorCode)));
					return;
				}
				Common.Log("Обновление идентификатора сессии - OK");
				Common.ShowInfo(_messageComplete);
			}
			catch (Exception ex2)
			{
				Common.ShowException("Обновление идентификатора сессии", ex2);
			}
			finally
			{
				Complete();
			}
		}

		/// <summary>
		/// Fires when no reply or progress arrives within the interval.
		/// </summary>
		private void tmTimeout_Tick(object sender, EventArgs e)
		{
			StopTimeout();
			if (_controller != null)
			{
				Common.ShowError("Нет ответа");
				Complete();
			}
		}

		/// <summary>
		/// Replaces all device items under the controller's PIKA16 node, keeping array order. Does
		/// nothing if that node is missing.
		/// </summary>
		public static void FillDevicesPIKA16(Quarerio.DM.PIKA16.DeviceParams[] devicesParams, ControllerBase controller)
		{
			if (devicesParams == null || controller == null)
			{
				return;
			}
			Item childItem = Common.GetChildItem(Config.Params.RootItem, controller);
			childItem = Common.GetChildItem(childItem, ItemType.PIKA16);
			if (childItem != null)
			{
				childItem.Items.Clear();
				for (int i = 0; i < devicesParams.Length; i++)
				{
					DevicePIKA16Params itemParams = new DevicePIKA16Params
					{
						DeviceParams = devicesParams[i]
					};
					Common.AddItem(childItem, ItemType.DevicePIKA16, itemParams);
				}
				Main.This.ShowConfig();
			}
		}

		private void btnConfig_Click(object sender, EventArgs e)
		{
			if (_controller is ControllerParams controllerParams)
			{
				ConfigPIKA16.ShowConfig(controllerParams.IPAddress);
			}
		}

		/// <summary>
		/// Clamps to 0..100 before display.
		/// </summary>
		private void ProgressProcent(int procent)
		{
			if (procent < 0)
			{
				procent = 0;
			}
			if (procent > 100)
			{
				procent = 100;
			}
			_frmProcessSplash?.ShowInfo(_headerProcess, procent);
		}

		/// <summary>
		/// Disabling and re-enabling restarts the countdown. There is a one-second margin over the
		/// answer timeout, for example 3000 ms gives 4000.
		/// </summary>
		private void RestartTimeout(bool startProgress)
		{
			tmTimeout.Enabled = false;
			tmTimeout.Interval = _controller.AnswerTimeout + 1000;
			tmTimeout.Enabled = true;
			if (startProgress)
			{
				_isCancel = false;
				// Any earlier progress window is disposed so only one is ever open.
				_frmProcessSplash?.Dispose();
				_frmProcessSplash = new FrmProcessSplash(string.Empty, OnCancel);
				_frmProcessSplash.ShowInfo(_headerProcess, 0);
				_frmProcessSplash.Show(Main.This, false);
			}
		}

		private void StopTimeout()
		{
			tmTimeout.Enabled = false;
			_frmProcessSplash?.Dispose();
			_frmProcessSplash = null;
		}

		/// <summary>
		/// Collects DevicePIKA16 items in tree order and skips any other item. Returns an empty array
		/// if the node is missing.
		/// </summary>
		private Quarerio.DM.PIKA16.DeviceParams[] GetDevicesParams()
		{
			List<Quarerio.DM.PIKA16.DeviceParams> list = new List<Quarerio.DM.PIKA16.DeviceParams>();
			Item childItem = Common.GetChildItem(Config.Params.RootItem, _pika16Params);
			if (childItem == null)
			{
				return list.ToArray();
			}
			for (int i = 0; i < childItem.Items.Count; i++)
			{
				Item item = childItem.Items[i];
				if (item.ItemType != ItemType.DevicePIKA16 || !(item.ItemParams is DevicePIKA16Params devicePIKA16Params))
				{
					continue;
				}
				list.Add(devicePIKA16Params.DeviceParams);
			}
			return list.ToArray();
		}

		/// <summary>
		/// Produces "[count] a; b" for the log. Null gives "[0]".
		/// </summary>
		private string ListDeviceParamsToStr(Quarerio.DM.PIKA16.DeviceParams[] devicesParams)
		{
			if (devicesParams == null)
			{
				return "[0]";
			}
			string text = $"[{devicesParams.Length}] ";
			for (int i = 0; i < devicesParams.Length; i++)
			{
				if (i > 0)
				{
					text += "; ";
				}
				text += Quarerio.DM.PIKA16.Common.DeviceParamsToStr(devicesParams[i]);
			}
			return text;
		}

		/// <summary>
		/// Every end of an operation comes here: buttons are restored, handlers are detached and
		/// the link is closed.
		/// </summary>
		private void Complete()
		{
			SetState(Config.Params.UserType);
			if (_controller != null)
			{
				_controller.OnReadConfigPIKA16Hnd = null;
				_controller.OnWriteConfigPIKA16Hnd = null;
				_controller.OnUpdateSessionIDPIKA16Hnd = null;
				if (_controller.ClientManager.Connected)
				{
					_controller.Disconnect();
				}
			}
		}

		/// <summary>
		/// Reading is always allowed. Saving and configuring need Admin or Support, and configuring
		/// also needs a ControllerParams, for its IP address.
		/// </summary>
		private void SetState(UserType userType)
		{
			if (InvokeRequired)
			{
				SetStateHandler method = SetState;
				Invoke(method, userType);
				return;
			}
			btnRead.Enabled = true;
			btnWrite.Enabled = userType == UserType.Admin || userType == UserType.Support;
			btnConfig.Enabled = _controller is ControllerParams && (userType == UserType.Admin || userType == UserType.Support);
		}

		private void Init(ref PIKA16Params pika16Params, IUpdateParams updateParams)
		{
			_pika16Params = pika16Params;
			_updateParams = updateParams;
			_controller = Common.GetController(_pika16Params);
			SetState(Config.Params.UserType);
		}
	}
}
