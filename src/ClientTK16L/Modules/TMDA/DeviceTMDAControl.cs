/*
 * A WinForms user control shows a TMDA device's parameters in a property grid and reads the
 * device's live state through a controller. One static instance is shared: the static ShowData
 * clears the owner, docks that instance and calls Init, which binds the caller's params, resolves
 * the controller and fills both tabs. A state read runs from the button click through connect,
 * version check, callback registration, poll request and a timeout timer; either OnPollStateTMDA
 * or the timer tick then calls Complete. Grid edits flow back through EditToParams into the bound
 * params object and mark the configuration as changed.
 */
using System;
using System.Windows.Forms;
using ClientTK16L.PropertyGrid;
using Quarerio.Common.Shared;
using Quarerio.Public;
using Quarerio.Public.Exceptions;
using Quarerio.DM.TMDA;
using Quarerio.DM.TMDA.Protocol;
using Quarerio.DM.TMDA.Protocol.Commands;

namespace ClientTK16L.Modules.TMDA
{
	public partial class DeviceTMDAControl : UserControl
    {
        #region Constructors (1) 

        public DeviceTMDAControl()
        {
            InitializeComponent();
			// Index 0 is the state tab, because the designer adds tabPage2 to the tab control
			// before tabPage1.
			tabControl.SelectedIndex = 0;
        }

        #endregion Constructors 

        #region Fields (5) 

        /// <summary>
        /// Set by Init from the bound params. The click handler and Complete dereference it without
        /// a null check, so Init must run before either of them.
        /// </summary>
        private ControllerBase _controller;
        /// <summary>
        /// May be null. When present, SetChangeParams notifies it after marking the params changed.
        /// </summary>
        private IUpdateParams _updateParams;
        /// <summary>
        /// Init replaces this with the object passed by the caller, so EditToParams and a
        /// successful state read write into the caller's object.
        /// </summary>
        private DeviceTMDAParams _deviceTMDAParams = new DeviceTMDAParams();
        /// <summary>
        /// Model shown in the property grid. ParamsToEdit refills it in place, so the grid's
        /// SelectedObject keeps pointing at the same instance.
        /// </summary>
        private EditTMDAParams _editTMDAParams = new EditTMDAParams();
        /// <summary>
        /// Every owner passed to the static ShowData receives this same instance. Adding it to a
        /// new owner's Controls moves it out of its previous parent.
        /// </summary>
        private static readonly DeviceTMDAControl _deviceTMDAControl = new DeviceTMDAControl();

        #endregion Fields 

        #region Methods (24) 

        // Public Methods (2) 

        public static void ShowData(Control ownerControl, ref DeviceTMDAParams deviceTMDAParams, IUpdateParams updateParams)
        {
            // A null owner or null params returns at once, leaving the owner's controls as they
            // were.
            if (ownerControl == null || deviceTMDAParams == null)
            {
                return;
            }

            // The owner's existing children are removed so the shared control is its only child.
            ownerControl.Controls.Clear();
            ownerControl.Controls.Add(_deviceTMDAControl);
            _deviceTMDAControl.Dock = DockStyle.Fill;
            _deviceTMDAControl.Init(ref deviceTMDAParams, updateParams);
        }

        /// <summary>
        /// Overload for a caller that hosts its own instance. It rebinds the data without touching
        /// any parent.
        /// </summary>
        public void ShowData(ref DeviceTMDAParams deviceTMDAParams, IUpdateParams updateParams)
        {
            Init(ref deviceTMDAParams, updateParams);
        }

        // Private Methods (20) 

        private void btnReadState_Click(object sender, EventArgs e)
		{
			// Stays false on every early return or exception, so the finally block calls Complete
			// to re-enable the button and release the connection. It becomes true only once the
			// poll is sent and the timer is running; from then on the callback or the timer tick
			// finishes the read.
			bool completeState = false;
            try
            {
			    Common.Log(string.Format("Чтение состояния ТМДА, LineInfoTK16L={0}, AnswerTimeout={1}", _controller.LineInfoTK16L, _controller.AnswerTimeout));

				// The button stays disabled until Complete runs, so a second poll cannot start
				// while one is pending.
				Common.SetEnabled(btnReadState, false);

                if (!_controller.Connected)
                {
                    // If the connection fails, the method returns and the finally block cleans up.
                    if (!_controller.Connect(true))
                    {
                        return;
                    }
                }

                // Controllers that report a protocol version below "1.30" get a message and the
                // read is aborted.
                if (!Common.CheckProtocolVersion(_controller.ProtocolVersion, "1.30"))
                {
                    MessageBoxLink.Show(
                        string.Format("{0}\r\nподдерживается для версии контроллера\r\nне ниже {1}. Обновите ПО контроллера.", "Чтение состояния ТМДА", "1.30"),
						"Чтение состояния ТМДА", "http://www.vendor.example/support/download/");
                    return;
                }

                // The handler is registered before the poll is sent, so a fast reply always finds
                // a callback.
                _controller.OnPollStateTMDAHnd = new ControllerBase.OnPollStateTMDAHandler(OnPollStateTMDA);
                if (!_controller.ClientTMDA.PollStateTMDA(_deviceTMDAParams.DeviceParams.DeviceID))
                {
					Common.LogError("Ошибка чтения состояния ТМДА");
                    return;
                }

				// Disabling and then re-enabling the timer restarts the countdown. The interval is
				// the answer timeout plus one second: an AnswerTimeout of 3000 gives 4000 ms,
				// which leaves the controller's own timeout reply time to arrive before the tick.
				tmTimeout.Enabled = false;
				tmTimeout.Interval = _controller.AnswerTimeout + 1000;
				tmTimeout.Enabled = true;

		        completeState = true;
			}
			catch (Exception exception)
			{
				Common.ShowException("Чтение состояния ТМДА", exception);
			}
			finally
			{
				if (!completeState)
				{
					Complete();
				}
			}
		}

		/// <summary>
		/// Can be called from a non-UI thread. In that case it marshals itself onto the UI thread
		/// with a blocking Invoke and returns, so the body runs once, on the UI thread.
		/// </summary>
		private void OnPollStateTMDA(TMy_Exception exc, ErrorCode errorCode, DateTime? dateTime, StateTMDA stateTMDA)
		{
			if (this.InvokeRequired)
			{
				OnPollStateTMDAHandler onReadInit = new OnPollStateTMDAHandler(OnPollStateTMDA);
				this.Invoke(onReadInit, new object[] { exc, errorCode, dateTime, stateTMDA });
				return;
			}

		    try
		    {
				Common.Log(string.Format("Завершение чтения состояния ТМДА, Exception={0}, ErrorCode={1}, DateTime={2}, StateTMDA=({3})", 
					(exc != null) ? exc.Message : "", errorCode, dateTime, Quarerio.DM.TMDA.Common.StateTMDAToStr(stateTMDA)));

                // Stopped first so a late tick cannot report "no answer" after a result has
                // arrived.
                tmTimeout.Enabled = false;

		        // An exception is checked before the error code. Neither failure path changes the
		        // stored date or state.
		        if (exc != null)
		        {
					Common.ShowException("Чтение состояния ТМДА", exc);
					return;
		        }

		        if (errorCode != ErrorCode.OK)
		        {
					Common.LogError(string.Format("Ошибка чтения состояния ТМДА, ErrorCode={0}", errorCode));
					Common.ShowError(string.Format("Ошибка чтения состояния ТМДА.\r\n {0}", ErrorMessage.GetErrorMessage(errorCode)));
					return;
		        }

		        // Only an OK result is stored in the bound params, so a later Init shows the last
		        // state read successfully.
		        _deviceTMDAParams.DateTime = dateTime;
		        _deviceTMDAParams.StateTMDA = stateTMDA;
				ShowStateTMDA(_deviceTMDAParams.DateTime, _deviceTMDAParams.StateTMDA);

				Common.Log("Чтение состояния ТМДА - ОК");
				MessageBox.Show("Чтение состояния ТМДА - OK", "Чтение состояния ТМДА", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception exception)
            {
				Common.ShowException("Завершение чтения состояния ТМДА", exception);
            }
		    finally
		    {
				// Runs for every result on the UI thread and ends the read started by the click.
				Complete();
		    }
		}

		/// <summary>
		/// Fires only if no callback has stopped the timer in time. It reports no answer and ends
		/// the read.
		/// </summary>
		private void tmTimeout_Tick(object sender, EventArgs e)
		{
			tmTimeout.Enabled = false;

			// Guards against a tick arriving before Init has set a controller.
			if (_controller == null)
			{
				return;
			}

			Common.ShowError("Нет ответа");

			Complete();
		}

        #region Params (6) 

		/// <summary>
		/// Also registered as the collection editor's change handler, so edits inside the TS, TIR
		/// and TIT lists reach this method too.
		/// </summary>
		private void propsDeviceParams_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {
            // Only a real change copies values back, marks the item changed and enables saving.
            // The grid is redrawn in either case.
            if (Common.IsValueChanged(e))
            {
                // Значение поля изменилось - перенос в параметры устройства
                EditToParams(_editTMDAParams, ref _deviceTMDAParams);
                SetChangeParams(true);
                Config.SaveEnabled = true;
            }

            propsDeviceParams.Refresh();
        }

        private void SetChangeParams(bool isChange)
        {
			// Marks the bound params as changed under the TMDA item type, then notifies the
			// optional update callback.
			Common.SetChangeParams(isChange, _deviceTMDAParams, ItemType.TMDA);

            if (_updateParams != null)
            {
                _updateParams.UpdateParams();
            }
        }

        /// <summary>
        /// Загрузки параметров ТМДА
        /// </summary>
        private void ShowParamsTMDA()
        {
            // Параметры ТМДА
            ParamsToEdit(_deviceTMDAParams, ref _editTMDAParams);
            // A static hook. Whichever control called this most recently receives the collection
            // edits.
            ClientTK16L.PropertyGrid.NotifyCollectionEditor.PropertyValueChanged = new PropertyValueChangedEventHandler(propsDeviceParams_PropertyValueChanged);
            propsDeviceParams.SelectedObject = _editTMDAParams;
        }

        /// <summary>
        /// Copies the device params into the editable model, converting units for display.
        /// EditToParams performs the reverse.
        /// </summary>
        private void ParamsToEdit(DeviceTMDAParams deviceTMDAParams, ref EditTMDAParams editTMDAParams)
        {
            editTMDAParams.DeviceID = deviceTMDAParams.DeviceParams.DeviceID;

			editTMDAParams.LineAddress.LineType = deviceTMDAParams.DeviceParams.LineAddress.LineType;
			// The RS485 number is the default. It is overwritten for RS232 and IP485 lines, and
			// every other line type keeps the RS485 number.
			editTMDAParams.LineAddress.LineNumber = deviceTMDAParams.DeviceParams.LineAddress.RS485Number; 
			if (deviceTMDAParams.DeviceParams.LineAddress.LineType == LineType.RS232)
			{
				editTMDAParams.LineAddress.LineNumber = deviceTMDAParams.DeviceParams.LineAddress.RS232Number; 
			}
			if (deviceTMDAParams.DeviceParams.LineAddress.LineType == LineType.IP485)
			{
				editTMDAParams.LineAddress.LineNumber = deviceTMDAParams.DeviceParams.LineAddress.IP485LineNumber; 
			}
			editTMDAParams.LineAddress.IPAddress = deviceTMDAParams.DeviceParams.LineAddress.IPAddress;
			// The device type is derived from the TCP port. EditToParams rebuilds the port from
			// the line number and this type.
			editTMDAParams.LineAddress.DeviceType = Common.GetDeviceType(deviceTMDAParams.DeviceParams.LineAddress.TcpPort);

			editTMDAParams.LineAddress.SetParams(deviceTMDAParams.DeviceParams.LineAddress.Baud, deviceTMDAParams.DeviceParams.LineAddress.DataBits,
				deviceTMDAParams.DeviceParams.LineAddress.Parity, deviceTMDAParams.DeviceParams.LineAddress.StopBits); 

			editTMDAParams.BaseAddress = deviceTMDAParams.DeviceParams.BaseAddress;
            // Poll periods are stored in steps of 125 and shown multiplied: a stored 4 shows as
            // 500.
            editTMDAParams.PeriodPollTS = (ushort)(deviceTMDAParams.DeviceParams.PeriodPollTS * 125);
			editTMDAParams.PeriodPollTIR = (ushort)(deviceTMDAParams.DeviceParams.PeriodPollTIR * 125);

			editTMDAParams.ParamsTS.Clear();
			int length = DataUtils.Length(deviceTMDAParams.DeviceParams.ParamsTS);
			for (int i = 0; i < length; i++)
			{
				EditTMDAParams.EditParamsTS paramsTS = new EditTMDAParams.EditParamsTS();
				paramsTS.Number = deviceTMDAParams.DeviceParams.ParamsTS[i].Number;
				// TS delays are shown multiplied by 10, a stored 3 shows as 30. TIR delays are
				// copied without scaling.
				paramsTS.MinDelayImpulse = (ushort)(deviceTMDAParams.DeviceParams.ParamsTS[i].MinDelayImpulse * 10);
				editTMDAParams.ParamsTS.Add(paramsTS);
			}

			editTMDAParams.ParamsTIR.Clear();
			length = DataUtils.Length(deviceTMDAParams.DeviceParams.ParamsTIR);
			for (int i = 0; i < length; i++)
			{
				EditTMDAParams.EditParamsTIR paramsTIR = new EditTMDAParams.EditParamsTIR();
				paramsTIR.Number = deviceTMDAParams.DeviceParams.ParamsTIR[i].Number;
				paramsTIR.MeasureTime = deviceTMDAParams.DeviceParams.ParamsTIR[i].MeasureTime;
				paramsTIR.UseAbsoluteTime = deviceTMDAParams.DeviceParams.ParamsTIR[i].UseAbsoluteTime;
				paramsTIR.ShiftTime = deviceTMDAParams.DeviceParams.ParamsTIR[i].ShiftTime;
				paramsTIR.MinDelayImpulse = deviceTMDAParams.DeviceParams.ParamsTIR[i].MinDelayImpulse;
				editTMDAParams.ParamsTIR.Add(paramsTIR);
			}

			editTMDAParams.ParamsTIT.Clear();
			length = DataUtils.Length(deviceTMDAParams.DeviceParams.ParamsTIT);
			for (int i = 0; i < length; i++)
			{
				EditTMDAParams.EditParamsTIT paramsTIT = new EditTMDAParams.EditParamsTIT();
				paramsTIT.Number = deviceTMDAParams.DeviceParams.ParamsTIT[i].Number;
				paramsTIT.PollPeriod = deviceTMDAParams.DeviceParams.ParamsTIT[i].PollPeriod;
				paramsTIT.UseAbsoluteTime = deviceTMDAParams.DeviceParams.ParamsTIT[i].UseAbsoluteTime;
				paramsTIT.ShiftTime = deviceTMDAParams.DeviceParams.ParamsTIT[i].ShiftTime;
				paramsTIT.KoeffGain = deviceTMDAParams.DeviceParams.ParamsTIT[i].KoeffGain;
				paramsTIT.KoeffCalibr = deviceTMDAParams.DeviceParams.ParamsTIT[i].KoeffCalibr;
				paramsTIT.MaxMaxADC = deviceTMDAParams.DeviceParams.ParamsTIT[i].MaxMaxADC;
				paramsTIT.MaxADC = deviceTMDAParams.DeviceParams.ParamsTIT[i].MaxADC;
				paramsTIT.MinADC = deviceTMDAParams.DeviceParams.ParamsTIT[i].MinADC;
				paramsTIT.MinMinADC = deviceTMDAParams.DeviceParams.ParamsTIT[i].MinMinADC;
				editTMDAParams.ParamsTIT.Add(paramsTIT);
			}
        }

        /// <summary>
        /// Writes the edit model back into the device params. Each list becomes a new array sized
        /// to the edit list's count, replacing the previous array.
        /// </summary>
        private void EditToParams(EditTMDAParams editTMDAParams, ref DeviceTMDAParams deviceTMDAParams)
        {
            deviceTMDAParams.DeviceParams.DeviceID = editTMDAParams.DeviceID;

			deviceTMDAParams.DeviceParams.LineAddress.LineType = editTMDAParams.LineAddress.LineType;
			// RS485Number receives the line number for every line type. RS232Number or
			// IP485LineNumber is written as well when the line type matches.
			deviceTMDAParams.DeviceParams.LineAddress.RS485Number = editTMDAParams.LineAddress.LineNumber; 
			if (editTMDAParams.LineAddress.LineType == LineType.RS232)
			{
				deviceTMDAParams.DeviceParams.LineAddress.RS232Number = editTMDAParams.LineAddress.LineNumber; 
			}
			if (editTMDAParams.LineAddress.LineType == LineType.IP485)
			{
				deviceTMDAParams.DeviceParams.LineAddress.IP485LineNumber = editTMDAParams.LineAddress.LineNumber; 
			}
			deviceTMDAParams.DeviceParams.LineAddress.IPAddress = editTMDAParams.LineAddress.IPAddress;
			deviceTMDAParams.DeviceParams.LineAddress.TcpPort = Common.GetTcpPort(editTMDAParams.LineAddress.LineNumber, editTMDAParams.LineAddress.DeviceType);

			editTMDAParams.LineAddress.GetParams(out deviceTMDAParams.DeviceParams.LineAddress.Baud, out deviceTMDAParams.DeviceParams.LineAddress.DataBits,
				out deviceTMDAParams.DeviceParams.LineAddress.Parity, out deviceTMDAParams.DeviceParams.LineAddress.StopBits); 

			deviceTMDAParams.DeviceParams.BaseAddress = editTMDAParams.BaseAddress;
			// Integer division truncates: 500 and 510 both store 4. Results above 255 wrap in the
			// byte cast, so 32000/125 = 256 stores 0.
			deviceTMDAParams.DeviceParams.PeriodPollTS = (byte)(editTMDAParams.PeriodPollTS / 125);
			deviceTMDAParams.DeviceParams.PeriodPollTIR = (byte)(editTMDAParams.PeriodPollTIR / 125);

            deviceTMDAParams.DeviceParams.ParamsTS = new ParamsTS[editTMDAParams.ParamsTS.Count];
			for (int i = 0; i < deviceTMDAParams.DeviceParams.ParamsTS.Length; i++)
            {
				deviceTMDAParams.DeviceParams.ParamsTS[i].Number = editTMDAParams.ParamsTS[i].Number;
				// Division by 10 truncates: an entered 25 stores 2, which ParamsToEdit later shows
				// as 20.
				deviceTMDAParams.DeviceParams.ParamsTS[i].MinDelayImpulse = (byte)(editTMDAParams.ParamsTS[i].MinDelayImpulse / 10);
            }

			deviceTMDAParams.DeviceParams.ParamsTIR = new ParamsTIR[editTMDAParams.ParamsTIR.Count];
			for (int i = 0; i < deviceTMDAParams.DeviceParams.ParamsTIR.Length; i++)
			{
				deviceTMDAParams.DeviceParams.ParamsTIR[i].Number = editTMDAParams.ParamsTIR[i].Number;
				deviceTMDAParams.DeviceParams.ParamsTIR[i].MeasureTime = editTMDAParams.ParamsTIR[i].MeasureTime;
				deviceTMDAParams.DeviceParams.ParamsTIR[i].UseAbsoluteTime = editTMDAParams.ParamsTIR[i].UseAbsoluteTime;
				deviceTMDAParams.DeviceParams.ParamsTIR[i].ShiftTime = editTMDAParams.ParamsTIR[i].ShiftTime;
				deviceTMDAParams.DeviceParams.ParamsTIR[i].MinDelayImpulse = editTMDAParams.ParamsTIR[i].MinDelayImpulse;
			}

			deviceTMDAParams.DeviceParams.ParamsTIT = new ParamsTIT[editTMDAParams.ParamsTIT.Count];
			for (int i = 0; i < deviceTMDAParams.DeviceParams.ParamsTIT.Length; i++)
			{
				deviceTMDAParams.DeviceParams.ParamsTIT[i].Number = editTMDAParams.ParamsTIT[i].Number;
				deviceTMDAParams.DeviceParams.ParamsTIT[i].PollPeriod = editTMDAParams.ParamsTIT[i].PollPeriod;
				deviceTMDAParams.DeviceParams.ParamsTIT[i].UseAbsoluteTime = editTMDAParams.ParamsTIT[i].UseAbsoluteTime;
				deviceTMDAParams.DeviceParams.ParamsTIT[i].ShiftTime = editTMDAParams.ParamsTIT[i].ShiftTime;
				deviceTMDAParams.DeviceParams.ParamsTIT[i].KoeffGain = editTMDAParams.ParamsTIT[i].KoeffGain;
				deviceTMDAParams.DeviceParams.ParamsTIT[i].KoeffCalibr = editTMDAParams.ParamsTIT[i].KoeffCalibr;
				deviceTMDAParams.DeviceParams.ParamsTIT[i].MaxMaxADC = editTMDAParams.ParamsTIT[i].MaxMaxADC;
				deviceTMDAParams.DeviceParams.ParamsTIT[i].MaxADC = editTMDAParams.ParamsTIT[i].MaxADC;
				deviceTMDAParams.DeviceParams.ParamsTIT[i].MinADC = editTMDAParams.ParamsTIT[i].MinADC;
				deviceTMDAParams.DeviceParams.ParamsTIT[i].MinMinADC = editTMDAParams.ParamsTIT[i].MinMinADC;
			}
        }

        #endregion Params 

		/// <summary>
		/// Fills the state tab. A null dateTime clears the time box, and a null values array leaves
		/// its list empty.
		/// </summary>
		private void ShowStateTMDA(DateTime? dateTime, StateTMDA stateTMDA)
		{
			tbxDateTime.Text = "";
			if (dateTime.HasValue)
			{
				// Converted to local time and formatted as day.month.year with a 24-hour clock.
				tbxDateTime.Text = dateTime.Value.ToLocalTime().ToString("dd.MM.yyyy HH:mm:ss");
			}

			tbxState.Text = SettingsAttribute.EnumToStr(stateTMDA.StateLink);

			// The labels and lists are disabled unless the link state is Connected, but the lists
			// are still filled.
			lblStateTS.Enabled = (stateTMDA.StateLink == StateLink.Connected);
			lbxStateTS.Enabled = (stateTMDA.StateLink == StateLink.Connected);

			lbxStateTS.Items.Clear();
			if (stateTMDA.ValuesTS != null)
			{
				for (int i = 0; i < stateTMDA.ValuesTS.Length; i++)
				{
					lbxStateTS.Items.Add(string.Format("{0} - {1}", stateTMDA.ValuesTS[i].Number, Common.StateToStr(stateTMDA.ValuesTS[i].Value)));
				}
			}

			lblStateTIT.Enabled = (stateTMDA.StateLink == StateLink.Connected);
			lbxStateTIT.Enabled = (stateTMDA.StateLink == StateLink.Connected);

			lbxStateTIT.Items.Clear();
			if (stateTMDA.ValuesTIT != null)
			{
				for (int i = 0; i < stateTMDA.ValuesTIT.Length; i++)
				{
					lbxStateTIT.Items.Add(string.Format("{0} - {1}", stateTMDA.ValuesTIT[i].Number, stateTMDA.ValuesTIT[i].Value));
				}
			}

			lblStateTIR.Enabled = (stateTMDA.StateLink == StateLink.Connected);
			lbxStateTIR.Enabled = (stateTMDA.StateLink == StateLink.Connected);

			lbxStateTIR.Items.Clear();
			if (stateTMDA.ValuesTIR != null)
			{
				for (int i = 0; i < stateTMDA.ValuesTIR.Length; i++)
				{
					lbxStateTIR.Items.Add(string.Format("{0} - {1}", stateTMDA.ValuesTIR[i].Number, stateTMDA.ValuesTIR[i].Value));
				}
			}
		}

		/// <summary>
		/// Ends a read. It disconnects only when the client manager is connected and no other work
		/// is in process, so a connection still in use elsewhere stays open.
		/// </summary>
		private void Complete()
		{
			Common.SetEnabled(btnReadState, true);
			_controller.OnReadInitHnd = null;
			if (_controller.ClientManager.Connected && !_controller.ClientManager.IsAnyWorkInProcess)
			{
				_controller.Disconnect();
			}
		}

		private void Init(ref DeviceTMDAParams deviceTMDAParams, IUpdateParams updateParams)
		{
			_deviceTMDAParams = deviceTMDAParams;
			_updateParams = updateParams;
            // The controller is resolved before anything is displayed, because the click handler
            // and Complete depend on it.
            _controller = Common.GetController(_deviceTMDAParams);
			ShowStateTMDA(_deviceTMDAParams.DateTime, _deviceTMDAParams.StateTMDA);
			// Rebuilds the grid model from the newly bound params and rewires the collection
			// editor hook to this instance.
			ShowParamsTMDA();
		}

        #endregion Methods 

		#region Descriptions

		// типы делегатов
		private delegate void OnPollStateTMDAHandler(TMy_Exception exc, ErrorCode errorCode, DateTime? dateTime, StateTMDA stateTMDA);

		#endregion Descriptions
	}
}
