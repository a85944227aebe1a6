/*
 * Shows and edits one Modbus device's settings, and reads its live poll state from the controller.
 * Init binds a DeviceModbusParams object, looks up its controller and fills both tabs.
 * ParamsToEdit copies the stored settings into an EditModbusParams object shown in the property
 * grid. Grid edits that change a value are copied back by EditToParams and flagged as unsaved. The
 * read button sends a poll request and starts a timeout timer. The reply arrives through
 * OnPollStateModbus, possibly on another thread, and either the reply or the timer ends in
 * Complete, which re-enables the button and may drop the connection.
 */
using System;
using System.Windows.Forms;
using Quarerio.Common.Shared;
using Quarerio.DM.Channel.Protocol;
using Quarerio.DM.ModbusUniversal;
using Quarerio.Public;
using Quarerio.Public.Exceptions;
using ClientTK16L.PropertyGrid;
using ErrorCode = Quarerio.Public.ErrorCode;

namespace ClientTK16L
{
	public partial class DeviceModbusControl : UserControl
	{
		#region fields

		/// <summary>
		/// The default instance is replaced by Init with the caller's object, so later edits change
		/// that shared object directly.
		/// </summary>
		private DeviceModbusParams _deviceModbusParams = new DeviceModbusParams();
		/// <summary>
		/// Resolved from the device parameters in Init; the read button, the reply handler and
		/// Complete all use it, so Init must run before any of them.
		/// </summary>
		private ControllerBase _controller;
		private IUpdateParams _updateParams;
		/// <summary>
		/// The object bound to propsDeviceParams, and a flattened, editable mirror of
		/// _deviceModbusParams.DeviceParams.
		/// </summary>
		private EditModbusParams _editModbusParams = new EditModbusParams();

		#endregion

		#region Constructors

		public DeviceModbusControl()
		{
			InitializeComponent();
			// Index 0 is the state tab, because the layout adds tabPage2 to the tab control before
			// tabPage1.
			tabControl.SelectedIndex = 0;
		}

		#endregion

		#region public methods

		/// <summary>
		/// Uses one static control instance for every device: it is moved into ownerControl after
		/// the owner's other children are cleared, then rebound to the given parameters. A null
		/// owner or null parameters leaves everything unchanged.
		/// </summary>
		public static void ShowData(Control ownerControl, ref DeviceModbusParams deviceModbusParams, IUpdateParams updateParams)
		{
			if ((ownerControl == null) || (deviceModbusParams == null)) return;

			ownerControl.Controls.Clear();
			ownerControl.Controls.Add(_deviceModbusControl);
			_deviceModbusControl.Dock = DockStyle.Fill;
			_deviceModbusControl.Init(ref deviceModbusParams, updateParams);
		}

		public void ShowData(ref DeviceModbusParams deviceModbusParams, IUpdateParams updateParams)
		{
			Init(ref deviceModbusParams, updateParams);
		}

		#endregion

		#region private methods

		/// <summary>
		/// Sends the state poll and returns without waiting for the answer. If the request goes
		/// out, isErrorInProcessing becomes true so the finally block skips Complete, leaving the
		/// reply handler or the timeout to finish. Any early return or exception re-enables the
		/// button at once through Complete.
		/// </summary>
		private void btnReadState_Click(object sender, EventArgs e)
		{
			var isErrorInProcessing = false;
			try
			{
				Common.Log(string.Format("Чтение состояния ModbusUniversal, LineInfoTK16L={0}, AnswerTimeout={1}",
																				 _controller.LineInfoTK16L, _controller.AnswerTimeout));
				// Disabled before connecting so a second click cannot start another poll while
				// this one is pending.
				Common.SetEnabled(btnReadState, false);
				if (!_controller.Connected && !_controller.Connect(true)) return;
				// Controllers below protocol 1.35 cannot answer this request, so the user is told
				// to update and the read stops.
				if (!Common.CheckProtocolVersion(_controller.ProtocolVersion, "1.35"))
				{
					MessageBoxLink.Show(string.Format("{0}" + "\r\n" +
																						"поддерживается для версии контроллера" + "\r\n" +
																						"не ниже {1}. Обновите ПО контроллера.",
																						"Чтение состояния ModbusUniversal",
																						"1.35"),
															"Чтение состояния ModbusUniversal",
															"http://www.vendor.example/support/download/");
					return;
				}
				// The handler is registered before the request is sent, so a fast reply cannot
				// arrive with no handler set.
				_controller.OnPollStateModbusHnd = OnPollStateModbus;
				if (!_controller.ClientModbus.PollStateModbus(_deviceModbusParams.DeviceParams.DeviceID))
				{
					Common.LogError("Ошибка чтения состояния ModbusUniversal");
					return;
				}
				// Turning the timer off and on restarts its countdown. The limit is the
				// controller's answer timeout plus one second, e.g. 3000 ms gives 4000 ms before
				// "Нет ответа" is shown.
				tmTimeout.Enabled = false;
				tmTimeout.Interval = _controller.AnswerTimeout + 1000;
				tmTimeout.Enabled = true;
				isErrorInProcessing = true;
			}
			catch (Exception exception)
			{
				Common.ShowException("Чтение состояния ModbusUniversal", exception);
			}
			finally
			{
				if (!isErrorInProcessing) Complete();
			}
		}

		/// <summary>
		/// Matches the callback signature so the handler can re-post itself through Control.Invoke.
		/// </summary>
		private delegate void OnPollStateModbusHandler(TMy_Exception exc, ErrorCode errorCode, DateTime? dateTime, StateModbus[] stateModbus);

		/// <summary>
		/// Called with the poll result; when it runs off the UI thread it re-invokes itself on the
		/// UI thread and blocks the caller until that run ends. The timer is stopped first so the
		/// timeout cannot also report. An exception or a non-OK code is shown and the stored state
		/// is kept. Otherwise the time and states are saved into the parameters and displayed.
		/// Complete always runs at the end.
		/// </summary>
		private void OnPollStateModbus(TMy_Exception exc, ErrorCode errorCode, DateTime? dateTime, StateModbus[] stateModbus)
		{
			if (InvokeRequired)
			{
				var d = new OnPollStateModbusHandler(OnPollStateModbus);
				Invoke(d, new object[] { exc, errorCode, dateTime, stateModbus });
				return;
			}

			try
			{
				Common.Log(string.Format("Завершение чтения состояния ModbusUniversal, Exception={0}, ErrorCode={1}, DateTime={2}, StateModbus=({3})",
																				 (exc != null) ? exc.Message : "", (int)errorCode, dateTime,
																				 Quarerio.DM.ModbusUniversal.Common.StateModbusListToStr(stateModbus)));
				tmTimeout.Enabled = false;

				if (exc != null)
				{
					Common.ShowException("Чтение состояния ModbusUniversal", exc);
					return;
				}

				if (errorCode != ErrorCode.OK)
				{
					Common.LogError(string.Format("Ошибка чтения состояния ModbusUniversal, ErrorCode={0}", (int)errorCode));
					Common.ShowError(string.Format("Ошибка чтения состояния ModbusUniversal.\r\n {0}",
																					 ErrorMessage.GetErrorMessage(errorCode)));
					return;

				}

				_deviceModbusParams.DateTime = dateTime;
				_deviceModbusParams.StateModbus = stateModbus;

				ShowStateModbus(_deviceModbusParams.DateTime, _deviceModbusParams.StateModbus);

				Common.Log("Чтение состояния ModbusUniversal - ОК");
				MessageBox.Show("Чтение состояния ModbusUniversal - OK", "Чтение состояния ModbusUniversal", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			catch (Exception exception)
			{
				Common.ShowException("Завершение чтения состояния ModbusUniversal", exception);
			}
			finally
			{
				Complete();
			}
		}

		/// <summary>
		/// Fires only if no reply stopped the timer in time; it disables itself so the error is
		/// shown once, then releases the button and connection.
		/// </summary>
		private void tmTimeout_Tick(object sender, EventArgs e)
		{
			tmTimeout.Enabled = false;
			if (_controller == null) return;
			Common.ShowError("Нет ответа");
			Complete();
		}

		/// <summary>
		/// Also wired to the command collection editor by ShowParamsModbus. The grid is refreshed
		/// in every case so that values derived during the copy back appear.
		/// </summary>
		private void propsDeviceParams_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
		{
			if (Common.IsValueChanged(e))
			{
				EditToParams(_editModbusParams, ref _deviceModbusParams);
				SetChangeParams(true);
				Config.SaveEnabled = true;
			}
			propsDeviceParams.Refresh();
		}

		/// <summary>
		/// Marks this device item as changed or unchanged and asks the owner, if any, to redraw its
		/// view of the parameters.
		/// </summary>
		private void SetChangeParams(bool isChange)
		{
			Common.SetChangeParams(isChange, _deviceModbusParams, ItemType.Modbus);
			if (_updateParams != null) _updateParams.UpdateParams();
		}

		/// <summary>
		/// The edit object is filled before it is bound, so the grid never shows stale values.
		/// </summary>
		private void ShowParamsModbus()
		{
			ParamsToEdit(_deviceModbusParams, ref _editModbusParams);
			// Делегат для перехвата событий редактора коллекций команд
			NotifyCollectionEditor.PropertyValueChanged = propsDeviceParams_PropertyValueChanged;
			propsDeviceParams.SelectedObject = _editModbusParams;
		}

		/// <summary>
		/// Each line type keeps its line number in a separate field: Rs485Number is the default and
		/// is replaced for RS232 and IP485. DeviceType is worked out from the stored TCP port.
		/// Serial settings come from the first command only. A command with both OnePoll and
		/// PermanentPoll set shows as PermanentPoll, because that check runs last. Command bytes
		/// and masks become hex text.
		/// </summary>
		private void ParamsToEdit(DeviceModbusParams deviceModbusParams, ref EditModbusParams editModbusParams)
		{
			editModbusParams.DeviceID = deviceModbusParams.DeviceParams.DeviceID;
			editModbusParams.RemoteAddress.UseRemoteAddress = deviceModbusParams.DeviceParams.RemoteAddress.UseRemoteAddress;
			if (deviceModbusParams.DeviceParams.RemoteAddress.UseRemoteAddress)
			{
				editModbusParams.RemoteAddress.IPAddress = deviceModbusParams.DeviceParams.RemoteAddress.IpAddress;
				editModbusParams.RemoteAddress.TcpPort = deviceModbusParams.DeviceParams.RemoteAddress.TcpPort;
				editModbusParams.RemoteAddress.Route.Clear();
				for (var i = 0; i < DataUtils.Length(deviceModbusParams.DeviceParams.RemoteAddress.Route.Addresses); i++)
				{
					var eRR = deviceModbusParams.DeviceParams.RemoteAddress.Route.Addresses[i];
					var eRRAddress = new EditModbusParams.EditRemoteRoute
					{
						AddressType = eRR.AddressType,
						Address = eRR.Address
					};
					editModbusParams.RemoteAddress.Route.Add(eRRAddress);
				}
			}
			editModbusParams.LineAddress.LineType = deviceModbusParams.DeviceParams.LineAddress.LineType;
			editModbusParams.LineAddress.LineNumber = deviceModbusParams.DeviceParams.LineAddress.Rs485Number;
			if (deviceModbusParams.DeviceParams.LineAddress.LineType == LineType.RS232)
				editModbusParams.LineAddress.LineNumber = deviceModbusParams.DeviceParams.LineAddress.RS232Number;
			if (deviceModbusParams.DeviceParams.LineAddress.LineType == LineType.IP485)
				editModbusParams.LineAddress.LineNumber = deviceModbusParams.DeviceParams.LineAddress.IP485LineNumber;
			editModbusParams.LineAddress.IPAddress = deviceModbusParams.DeviceParams.LineAddress.IPAddress;
			editModbusParams.LineAddress.TcpPort = deviceModbusParams.DeviceParams.LineAddress.TcpPort;
			editModbusParams.LineAddress.DeviceType = Common.GetDeviceType(deviceModbusParams.DeviceParams.LineAddress.TcpPort);
			if (deviceModbusParams.DeviceParams.Commands.Count > 0)
			{
				editModbusParams.SetParams(deviceModbusParams.DeviceParams.Commands[0].Baud, deviceModbusParams.DeviceParams.Commands[0].DataBits,
																	 deviceModbusParams.DeviceParams.Commands[0].Parity, deviceModbusParams.DeviceParams.Commands[0].StopBits);
			}
			editModbusParams.CommandParams.Clear();
			var count = deviceModbusParams.DeviceParams.Commands.Count;
			for (var i = 0; i < count; i++)
			{
				var commandParams = new EditModbusParams.EditCommandParams();
				commandParams.CmndID = deviceModbusParams.DeviceParams.Commands[i].CmndID;
				commandParams.CmndModbus = DataUtils.DataToStrHex(deviceModbusParams.DeviceParams.Commands[i].CmndModbus, DeviceModbusParams.HexDivider);
				commandParams.PollType = TypePoll.PeriodPoll;
				if (deviceModbusParams.DeviceParams.Commands[i].OnePoll) commandParams.PollType = TypePoll.OnePoll;
				if (deviceModbusParams.DeviceParams.Commands[i].PermanentPoll) commandParams.PollType = TypePoll.PermanentPoll;
				commandParams.PollPeriod = deviceModbusParams.DeviceParams.Commands[i].PollPeriod;
				commandParams.AnswerTimeout = deviceModbusParams.DeviceParams.Commands[i].AnswerTimeout;
				commandParams.Mask = DataUtils.DataToStrHex(deviceModbusParams.DeviceParams.Commands[i].Mask, DeviceModbusParams.HexDivider);
				commandParams.MaskOffset = deviceModbusParams.DeviceParams.Commands[i].MaskOffset;
				editModbusParams.CommandParams.Add(commandParams);
			}
		}

		/// <summary>
		/// The reverse of ParamsToEdit. Rs485Number always receives the line number, and the RS232
		/// or IP485 field also gets it for those types. For TCPIP and ModbusTCP the typed port is
		/// kept; for other types the port is derived from the line number and device type. The
		/// command list is rebuilt, and every command gets the same serial settings from GetParams.
		/// </summary>
		private void EditToParams(EditModbusParams editModbusParams, ref DeviceModbusParams deviceModbusParams)
		{
			deviceModbusParams.DeviceParams.DeviceID = editModbusParams.DeviceID;
			deviceModbusParams.DeviceParams.RemoteAddress.UseRemoteAddress = editModbusParams.RemoteAddress.UseRemoteAddress;
			if (editModbusParams.RemoteAddress.UseRemoteAddress)
			{
				deviceModbusParams.DeviceParams.RemoteAddress.IpAddress = editModbusParams.RemoteAddress.IPAddress;
				deviceModbusParams.DeviceParams.RemoteAddress.TcpPort = editModbusParams.RemoteAddress.TcpPort;
				var newLength = editModbusParams.RemoteAddress.Route.Count;
				deviceModbusParams.DeviceParams.RemoteAddress.Route.Addresses = new AddressParams[newLength];
				for (var i = 0; i < newLength; i++)
				{
					deviceModbusParams.DeviceParams.RemoteAddress.Route.Addresses[i] = new AddressParams
					{
						AddressType = editModbusParams.RemoteAddress.Route[i].AddressType,
						Address = editModbusParams.RemoteAddress.Route[i].Address,
					};
				}
			}
			deviceModbusParams.DeviceParams.LineAddress.LineType = editModbusParams.LineAddress.LineType;
			deviceModbusParams.DeviceParams.LineAddress.Rs485Number = editModbusParams.LineAddress.LineNumber;
			if (editModbusParams.LineAddress.LineType == LineType.RS232)
				deviceModbusParams.DeviceParams.LineAddress.RS232Number = editModbusParams.LineAddress.LineNumber;
			if (editModbusParams.LineAddress.LineType == LineType.IP485)
				deviceModbusParams.DeviceParams.LineAddress.IP485LineNumber = editModbusParams.LineAddress.LineNumber;
			deviceModbusParams.DeviceParams.LineAddress.IPAddress = editModbusParams.LineAddress.IPAddress;
			if ((editModbusParams.LineAddress.LineType == LineType.TCPIP) || (editModbusParams.LineAddress.LineType == LineType.ModbusTCP))
				deviceModbusParams.DeviceParams.LineAddress.TcpPort = editModbusParams.LineAddress.TcpPort;
			else
				deviceModbusParams.DeviceParams.LineAddress.TcpPort = Common.GetTcpPort(editModbusParams.LineAddress.LineNumber, editModbusParams.LineAddress.DeviceType);
			deviceModbusParams.DeviceParams.Commands.Clear();
			for (var i = 0; i < editModbusParams.CommandParams.Count; i++)
			{
				var cmnd = new CommandParams();
				cmnd.CmndID = editModbusParams.CommandParams[i].CmndID;
				cmnd.CmndModbus = DataUtils.StrHexToArray(editModbusParams.CommandParams[i].CmndModbus, DeviceModbusParams.HexDivider);
				cmnd.OnePoll = (editModbusParams.CommandParams[i].PollType == TypePoll.OnePoll);
				cmnd.PermanentPoll = (editModbusParams.CommandParams[i].PollType == TypePoll.PermanentPoll);
				cmnd.PollPeriod = editModbusParams.CommandParams[i].PollPeriod;
				cmnd.AnswerTimeout = editModbusParams.CommandParams[i].AnswerTimeout;
				editModbusParams.GetParams(out cmnd.Baud, out cmnd.DataBits, out cmnd.Parity, out cmnd.StopBits);
				cmnd.Mask = DataUtils.StrHexToArray(editModbusParams.CommandParams[i].Mask, DeviceModbusParams.HexDivider);
				cmnd.MaskOffset = editModbusParams.CommandParams[i].MaskOffset;
				deviceModbusParams.DeviceParams.Commands.Add(cmnd);
			}
		}

		/// <summary>
		/// Empties the time box when no time is stored; otherwise it shows the time in local time,
		/// which ToLocalTime treats as UTC unless its Kind is Local. Each state is wrapped for the
		/// property grid, and the first entry is selected.
		/// </summary>
		private void ShowStateModbus(DateTime? dateTime, StateModbus[] stateModbus)
		{
			tbxDateTime.Text = "";
			if (dateTime != null)
				tbxDateTime.Text = dateTime.Value.ToLocalTime().ToString("dd.MM.yyyy HH:mm:ss");
			lbxCommands.Items.Clear();

			for (var i = 0; i < DataUtils.Length(stateModbus); i++)
			{
				var stateCommand = new StateCommandParams(stateModbus[i]);
				lbxCommands.Items.Add(stateCommand);
			}
			if (lbxCommands.Items.Count > 0) lbxCommands.SelectedIndex = 0;
			// Called directly so the state grid matches the selection whether or not the list
			// raised its event, e.g. it is cleared when the list is empty.
			lbxCommands_SelectedIndexChanged(this, null);
		}

		private void lbxCommands_SelectedIndexChanged(object sender, EventArgs e)
		{
			propsStateCommand.SelectedObject = null;
			if (lbxCommands.SelectedIndex >= 0) propsStateCommand.SelectedObject = lbxCommands.Items[lbxCommands.SelectedIndex];
		}

		/// <summary>
		/// Shared end point for every read outcome. The controller is disconnected only if it is
		/// connected and has no other work in progress, so a connection still used by another
		/// operation stays open.
		/// </summary>
		private void Complete()
		{
			Common.SetEnabled(btnReadState, true);
			_controller.OnReadInitHnd = null;
			if (_controller.ClientManager.Connected && (!_controller.ClientManager.IsAnyWorkInProcess)) _controller.Disconnect();
		}

		/// <summary>
		/// The parameters must be stored before the controller lookup, which reads them, and before
		/// both tabs are filled from them.
		/// </summary>
		private void Init(ref DeviceModbusParams deviceModbusParams, IUpdateParams updateParams)
		{
			_deviceModbusParams = deviceModbusParams;
			_updateParams = updateParams;
			_controller = Common.GetController(_deviceModbusParams);
			ShowStateModbus(_deviceModbusParams.DateTime, _deviceModbusParams.StateModbus);
			ShowParamsModbus();
		}
		#endregion
	}
}
