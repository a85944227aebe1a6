/*
 * Reads and writes a controller's TMDA device configuration from a WinForms panel, then updates
 * the device's session ID after a write. One shared instance is docked into a host control and
 * bound to a TMDAParams by Init, which resolves the controller. A read or write connects,
 * registers a completion callback on the controller, sends the request and arms a timeout timer.
 * Each callback moves itself onto the UI thread, stops the timer, and then either reports the
 * error or updates the configuration tree. A successful write goes on to a session ID update, and
 * Complete ends each operation by restoring the buttons and disconnecting.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Quarerio.Common.Shared;
using Quarerio.DM.TMDA;
using Quarerio.Public.Exceptions;
using RemoteAdmin.Client;

namespace ClientTK16L.Modules.TMDA
{
	public class TMDAControl : UserControl
	{
		/// <summary>
		/// The callback signatures as delegates, so each callback can call itself again through
		/// Invoke on the UI thread.
		/// </summary>
		private delegate void OnReadConfigHandler(TMy_Exception exc, Quarerio.Public.ErrorCode errorCode, Quarerio.DM.TMDA.DeviceParams[] devicesParams);

		private delegate void OnWriteConfigHandler(TMy_Exception exc, Quarerio.Public.ErrorCode errorCode, int countTMDA);

		private delegate void OnSessionIdUpdateHandler(TMy_Exception exc, Quarerio.Public.ErrorCode errorCode);

		/// <summary>
		/// The static ShowData reuses this one instance, so every host shows the same control, and
		/// its fields carry over between bindings.
		/// </summary>
		private static readonly TMDAControl _tmdaControl = new TMDAControl();

		/// <summary>
		/// Set by Init from the bound params; the button and callback handlers use it directly.
		/// </summary>
		private ControllerBase _controller;

		private IUpdateParams _updateParams;

		private TMDAParams _tmdaParams = new TMDAParams();

		/// <summary>
		/// Progress splash shown during a read; RestartTimeout(true) creates it and StopTimeout
		/// disposes it.
		/// </summary>
		private FrmProcessSplash _frmProcessSplash;

		/// <summary>
		/// Success text from the write, held until OnSessionIdUpdate shows it once the follow-up
		/// request succeeds.
		/// </summary>
		private string _messageComplete = string.Empty;

		/// <summary>
		/// Operation title shown on the splash and in the protocol version message.
		/// </summary>
		private string _headerProcess = string.Empty;

		/// <summary>
		/// Set when the user cancels from the splash, so OnReadConfig only logs; it is reset when
		/// each read's progress starts.
		/// </summary>
		private bool _isCancel;

		private IContainer components;

		private GroupBox gbxParams;

		private ImageList imageList;

		private Timer tmTimeout;

		private Button btnWrite;

		private Button btnRead;

		private Button btnConfig;

		public TMDAControl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Does nothing when either argument is null; otherwise replaces every child of the owner
		/// with the shared instance and rebinds it.
		/// </summary>
		public static void ShowData(Control ownerControl, ref TMDAParams tmdaParams, IUpdateParams updateParams)
		{
			if (ownerControl == null || tmdaParams == null)
			{
				return;
			}
			ownerControl.Controls.Clear();
			ownerControl.Controls.Add(_tmdaControl);
			_tmdaControl.Dock = DockStyle.Fill;
			_tmdaControl.Init(ref tmdaParams, updateParams);
		}

		public void ShowData(ref TMDAParams tmdaParams, IUpdateParams updateParams)
		{
			Init(ref tmdaParams, updateParams);
		}

		private void btnRead_Click(object sender, EventArgs e)
		{
			// Becomes true only once the request is sent; until then, any return or exception
			// reaches Complete in finally, which restores the buttons and disconnects.
			bool flag = false;
			try
			{
				Common.Log(string.Format("Чтение конфигурации ТМДА, LineInfoTK16L={0}, AnswerTimeout={1}, MaxPortionSize={2}", _controller.LineInfoTK16L, _controller.AnswerTimeout, Common.GetMaxPortionSize(_controller)));
				Common.SetEnabled(btnRead, enabled: false);
				Common.SetEnabled(btnWrite, enabled: false);
				// Connects only when not already connected; if connecting fails, the read stops
				// here.
				if (!_controller.Connected && !_controller.Connect(true))
				{
					return;
				}
				_headerProcess = "Чтение конфигурации ModbusUniversal";
				// Controllers reporting a protocol version below 1.30 are refused with a message
				// before any callback is registered.
				if (!Common.CheckProtocolVersion(_controller.ProtocolVersion, "1.30"))
				{
					MessageBoxLink.Show(string.Format("{0}\r\nподдерживается для версии контроллера\r\nне ниже {1}. Обновите ПО контроллера.", _headerProcess, "1.30"), _headerProcess, "http://www.vendor.example/support/download/");
					return;
				}
				// The controller reports the read's end through this slot.
				_controller.OnReadConfigTMDAHnd = OnReadConfig;
				if (!_controller.ClientTMDA.ReadConfig(Common.GetMaxPortionSize(_controller), OnProgress))
				{
					Common.LogError("Ошибка чтения конфигурации ТМДА");
				}
				else
				{
					// Arms the timeout and opens the cancellable progress splash at 0%.
					RestartTimeout(startProgress: true);
					flag = true;
				}
			}
			catch (Exception ex)
			{
				Common.ShowException("Чтение конфигурации ТМДА", ex);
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
			if (MessageBox.Show("Сохранить конфигурацию ТМДА в TK16L ?", "Сохранение", MessageBoxButtons.OKCancel, MessageBoxIcon.Question) != DialogResult.OK)
			{
				return;
			}
			bool flag = false;
			try
			{
				Common.Log(string.Format("Сохранение конфигурации ТМДА, LineInfoTK16L={0}, AnswerTimeout={1}", _controller.LineInfoTK16L, _controller.AnswerTimeout));
				Common.SetEnabled(btnRead, enabled: false);
				Common.SetEnabled(btnWrite, enabled: false);
				// Taken from the configuration tree before connecting; a missing TMDA node yields
				// an empty array.
				Quarerio.DM.TMDA.DeviceParams[] devicesParams = GetDevicesParams();
				if (!_controller.Connected && !_controller.Connect(true))
				{
					return;
				}
				_controller.OnWriteConfigTMDAHnd = OnWriteConfig;
				if (!_controller.ClientTMDA.WriteConfig(devicesParams))
				{
					Common.LogError("Ошибка сохранения конфигурации ТМДА");
				}
				else
				{
					RestartTimeout(startProgress: false);
					flag = true;
				}
			}
			catch (Exception ex)
			{
				Common.ShowException("Сохранение конфигурации ТМДА", ex);
				// Only this exception path disconnects; the finally block below restores button
				// states alone.
				_controller.Disconnect();
			}
			finally
			{
				if (!flag)
				{
					SetState(Config.Params.UserType);
				}
			}
		}

		/// <summary>
		/// Called per received portion: it restarts the deadline from the latest progress, then
		/// computes a percentage, e.g. 30 of 120 gives 30*100/120 = 25.
		/// </summary>
		private void OnProgress(int readed, int total)
		{
			RestartTimeout(startProgress: false);
			int procent = readed * 100 / total;
			ProgressProcent(procent);
		}

		/// <summary>
		/// Invoked from the splash's cancel action; it stops the timer, closes the splash and
		/// disconnects if connected.
		/// </summary>
		private void OnCancel()
		{
			_isCancel = true;
			StopTimeout();
			if (_controller.ClientManager.Connected)
			{
				_controller.Disconnect();
			}
		}

		private void OnReadConfig(TMy_Exception exc, Quarerio.Public.ErrorCode errorCode, Quarerio.DM.TMDA.DeviceParams[] devicesParams)
		{
			// Completion may arrive off the UI thread; Invoke runs this method again synchronously
			// on it.
			if (base.InvokeRequired)
			{
				OnReadConfigHandler method = OnReadConfig;
				Invoke(method, exc, errorCode, devicesParams);
				return;
			}
			try
			{
				Common.Log(string.Format("Завершение чтения конфигурации ТМДА, Exception={0}, ErrorCode={1}, DevicesParams=({2}), IsCancel={3}", (exc != null) ? exc.Message : string.Empty, (int)errorCode, ListDeviceParamsToStr(devicesParams), _isCancel));
				// Closes the splash before any dialog appears.
				StopTimeout();
				if (_isCancel)
				{
					Common.Log("Чтение конфигурации ТМДА - OK, Отмена операции");
					return;
				}
				if (exc != null)
				{
					Common.ShowException("Чтение конфигурации ТМДА", exc);
					return;
				}
				// Zero means success; any other code is shown through ErrorMessage.
				if (errorCode != 0)
				{
					Common.LogError(string.Format("Ошибка чтения конфигурации ТМДА, ErrorCode={0}", (int)errorCode));
					Common.ShowError(string.Format("Ошибка чтения конфигурации ТМДА.\r\n {0}", ErrorMessage.GetErrorMessage(errorCode)));
					return;
				}
				// The params keep the array as received, even if null, while the tree is rebuilt
				// from an empty array in that case, which clears its device nodes.
				_tmdaParams.DevicesParams = devicesParams;
				FillDevicesTMDA(devicesParams ?? new Quarerio.DM.TMDA.DeviceParams[0], _controller);
				// The params now match the device, so they are marked unchanged, the host is
				// refreshed and saving is enabled.
				Common.SetChangeParams(value: false, _tmdaParams, ItemType.TMDA);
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
				Common.ShowInfo(string.Format("Чтение конфигурации ТМДА - OK.\r\nКол-во ТМДА={0}", num));
			}
			catch (Exception ex2)
			{
				Common.ShowException("Чтение конфигурации ТМДА", ex2);
			}
			finally
			{
				// Runs on every path, including cancel and errors.
				Complete();
			}
		}

		public void OnWriteConfig(TMy_Exception exc, Quarerio.Public.ErrorCode errorCode, int countTMDA)
		{
			if (base.InvokeRequired)
			{
				OnWriteConfigHandler method = OnWriteConfig;
				Invoke(method, exc, errorCode, countTMDA);
				return;
			}
			// Stays false on every failure path so that finally calls Complete; on success, the
			// session ID update finishes the operation instead.
			bool flag = false;
			try
			{
				Common.Log(string.Format("Завершение записи конфигурации ТМДА, Exception={0}, ErrorCode={1}, CountTMDA={2}", (exc != null) ? exc.Message : string.Empty, (int)errorCode, countTMDA));
				StopTimeout();
				if (exc != null)
				{
					Common.ShowException("Запись конфигурации ТМДА", exc);
					return;
				}
				if (errorCode != 0)
				{
					Common.LogError(string.Format("Ошибка записи конфигурации ТМДА, ErrorCode={0}", (int)errorCode));
					Common.ShowError(string.Format("Ошибка записи конфигурации ТМДА.\r\n {0}", ErrorMessage.GetErrorMessage(errorCode)));
					return;
				}
				Common.SetChangeParams(value: false, _tmdaParams, ItemType.TMDA);
				if (_updateParams != null)
				{
					_updateParams.UpdateParams();
				}
				flag = true;
				string text = string.Format("Запись конфигурации ТМДА - OK.\r\nКол-во ТМДА={0}", countTMDA);
				Common.Log(text);
				// The connection stays open for this follow-up request, and the success text waits
				// until it completes.
				SessionIdUpdate(text);
			}
			catch (Exception ex2)
			{
				Common.ShowException("Запись конфигурации ТМДА", ex2);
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
				// Session ID is a fixed prefix plus the current local time, to milliseconds.
				string text = string.Format("ConfigTK16L, {0:dd.MM.yy HH:mm:ss.fff}", DateTime.Now);
				Common.Log(string.Format("Обновление идентификатора сессии, LineInfoTK16L={0}, AnswerTimeout={1}, SessionID={2}", _controller.LineInfoTK16L, _controller.AnswerTimeout, text));
				_messageComplete = messageComplete;
				_controller.OnUpdateSessionIDTMDAHnd = OnSessionIdUpdate;
				if (!_controller.ClientTMDA.UpdateSessionID(text))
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

		/// <summary>
		/// Ends the write sequence: shows the stored write message only if the update succeeds, and
		/// always calls Complete.
		/// </summary>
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
		/// Fires when no callback or progress arrives within the deadline; it reports no answer and
		/// ends the operation.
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
		/// Rebuilds the TMDA node under the controller's node: it clears its children, adds one
		/// DeviceTMDA item per device in array order, then refreshes the main view; it does nothing
		/// on null input or a missing node.
		/// </summary>
		public static void FillDevicesTMDA(Quarerio.DM.TMDA.DeviceParams[] devicesParams, ControllerBase controller)
		{
			if (devicesParams == null || controller == null)
			{
				return;
			}
			Item childItem = Common.GetChildItem(Config.Params.RootItem, controller);
			childItem = Common.GetChildItem(childItem, ItemType.TMDA);
			if (childItem != null)
			{
				childItem.Items.Clear();
				for (int i = 0; i < devicesParams.Length; i++)
				{
					DeviceTMDAParams itemParams = new DeviceTMDAParams
					{
						DeviceParams = devicesParams[i]
					};
					Common.AddItem(childItem, ItemType.DeviceTMDA, itemParams);
				}
				Main.This.ShowConfig();
			}
		}

		private void btnConfig_Click(object sender, EventArgs e)
		{
			// Only ControllerParams controllers have an IP address to open the external
			// configuration with.
			if (_controller is ControllerParams controllerParams)
			{
				ConfigTMDA.ShowConfig(controllerParams.IPAddress);
			}
		}

		/// <summary>
		/// Clamps the value to 0..100, e.g. 150 becomes 100; it is ignored when no splash is open.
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
		/// Interval is AnswerTimeout plus 1000 ms, e.g. 3000 gives 4000; disabling the timer first
		/// restarts the countdown. With startProgress, it also clears cancel and replaces any open
		/// splash.
		/// </summary>
		private void RestartTimeout(bool startProgress)
		{
			tmTimeout.Enabled = false;
			tmTimeout.Interval = _controller.AnswerTimeout + 1000;
			tmTimeout.Enabled = true;
			if (startProgress)
			{
				_isCancel = false;
				_frmProcessSplash?.Dispose();
				_frmProcessSplash = new FrmProcessSplash(string.Empty, OnCancel);
				_frmProcessSplash.ShowInfo(_headerProcess, 0);
				_frmProcessSplash.Show(Main.This, false);
			}
		}

		/// <summary>
		/// Also closes the splash, so stopping the timer ends any visible progress.
		/// </summary>
		private void StopTimeout()
		{
			tmTimeout.Enabled = false;
			_frmProcessSplash?.Dispose();
			_frmProcessSplash = null;
		}

		/// <summary>
		/// Collects the DeviceParams of DeviceTMDA children under the node bound to _tmdaParams, in
		/// tree order, and skips other items.
		/// </summary>
		private Quarerio.DM.TMDA.DeviceParams[] GetDevicesParams()
		{
			List<Quarerio.DM.TMDA.DeviceParams> list = new List<Quarerio.DM.TMDA.DeviceParams>();
			Item childItem = Common.GetChildItem(Config.Params.RootItem, _tmdaParams);
			if (childItem == null)
			{
				return list.ToArray();
			}
			for (int i = 0; i < childItem.Items.Count; i++)
			{
				Item item = childItem.Items[i];
				if (item.ItemType != ItemType.DeviceTMDA || !(item.ItemParams is DeviceTMDAParams deviceTMDAParams))
				{
					continue;
				}
				list.Add(deviceTMDAParams.DeviceParams);
			}
			return list.ToArray();
		}

		/// <summary>
		/// Log text is the count in brackets and then the devices joined by "; ", e.g. "[2] a; b";
		/// null gives "[0]".
		/// </summary>
		private string ListDeviceParamsToStr(Quarerio.DM.TMDA.DeviceParams[] devicesParams)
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
				text += Quarerio.DM.TMDA.Common.DeviceParamsToStr(devicesParams[i]);
			}
			return text;
		}

		/// <summary>
		/// Final step of an operation: restores the buttons, clears handler slots on the controller
		/// and disconnects if still connected.
		/// </summary>
		private void Complete()
		{
			SetState(Config.Params.UserType);
			if (_controller != null)
			{
				_controller.OnReadInitHnd = null;
				_controller.OnWriteInitHnd = null;
				_controller.OnUpdateSessionIDTMDAHnd = null;
				if (_controller.ClientManager.Connected)
				{
					_controller.Disconnect();
				}
			}
		}

		/// <summary>
		/// Read is always enabled; write needs Admin or Support, and Configure also needs a
		/// ControllerParams controller.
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

		/// <summary>
		/// The ref parameter is only read; the controller is resolved before the buttons are set.
		/// </summary>
		private void Init(ref TMDAParams tmdaParams, IUpdateParams updateParams)
		{
			_tmdaParams = tmdaParams;
			_updateParams = updateParams;
			_controller = Common.GetController(_tmdaParams);
			SetState(Config.Params.UserType);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ClientTK16L.Modules.TMDA.TMDAControl));
			this.gbxParams = new System.Windows.Forms.GroupBox();
			this.btnWrite = new System.Windows.Forms.Button();
			this.imageList = new System.Windows.Forms.ImageList(this.components);
			this.btnRead = new System.Windows.Forms.Button();
			this.tmTimeout = new System.Windows.Forms.Timer(this.components);
			this.btnConfig = new System.Windows.Forms.Button();
			this.gbxParams.SuspendLayout();
			base.SuspendLayout();
			this.gbxParams.Controls.Add(this.btnConfig);
			this.gbxParams.Controls.Add(this.btnWrite);
			this.gbxParams.Controls.Add(this.btnRead);
			this.gbxParams.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gbxParams.Location = new System.Drawing.Point(0, 0);
			this.gbxParams.Name = "gbxParams";
			this.gbxParams.Size = new System.Drawing.Size(308, 159);
			this.gbxParams.TabIndex = 2;
			this.gbxParams.TabStop = false;
			this.gbxParams.Text = "Параметры модуля ТМДА";
			this.btnWrite.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.btnWrite.ImageKey = "pencil_16.bmp";
			this.btnWrite.ImageList = this.imageList;
			this.btnWrite.Location = new System.Drawing.Point(103, 33);
			this.btnWrite.Name = "btnWrite";
			this.btnWrite.Size = new System.Drawing.Size(80, 23);
			this.btnWrite.TabIndex = 9;
			this.btnWrite.Text = "Сохранить";
			this.btnWrite.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.btnWrite.UseVisualStyleBackColor = true;
			this.btnWrite.Click += new System.EventHandler(btnWrite_Click);
			this.imageList.ImageStream = (System.Windows.Forms.ImageListStreamer)resources.GetObject("imageList.ImageStream");
			this.imageList.TransparentColor = System.Drawing.Color.Magenta;
			this.imageList.Images.SetKeyName(0, "refresh_16.bmp");
			this.imageList.Images.SetKeyName(1, "pencil_16.bmp");
			this.imageList.Images.SetKeyName(2, "config_16.bmp");
			this.btnRead.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.btnRead.ImageIndex = 0;
			this.btnRead.ImageList = this.imageList;
			this.btnRead.Location = new System.Drawing.Point(22, 33);
			this.btnRead.Name = "btnRead";
			this.btnRead.Size = new System.Drawing.Size(75, 23);
			this.btnRead.TabIndex = 8;
			this.btnRead.Text = "Считать ";
			this.btnRead.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.btnRead.UseVisualStyleBackColor = true;
			this.btnRead.Click += new System.EventHandler(btnRead_Click);
			this.tmTimeout.Interval = 1000;
			this.tmTimeout.Tick += new System.EventHandler(tmTimeout_Tick);
			this.btnConfig.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.btnConfig.ImageKey = "config_16.bmp";
			this.btnConfig.ImageList = this.imageList;
			this.btnConfig.Location = new System.Drawing.Point(189, 33);
			this.btnConfig.Name = "btnConfig";
			this.btnConfig.Size = new System.Drawing.Size(80, 23);
			this.btnConfig.TabIndex = 10;
			this.btnConfig.Text = "Настроить";
			this.btnConfig.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.btnConfig.UseVisualStyleBackColor = true;
			this.btnConfig.Click += new System.EventHandler(btnConfig_Click);
			base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
			base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			base.AutoScroll = true;
			base.Controls.Add(this.gbxParams);
			base.Name = "TMDAControl";
			base.Size = new System.Drawing.Size(308, 159);
			this.gbxParams.ResumeLayout(false);
			base.ResumeLayout(false);
		}
	}
}
