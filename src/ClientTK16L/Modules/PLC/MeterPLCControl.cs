/*
 * Shows one PLC meter's settings in a Windows Forms control and sends it power-management
 * commands, raw direct commands and current-state reads. ShowData docks one shared instance into
 * the caller's panel, and Init finds the controller and the parent PLC and device parameters
 * before ShowParamsPLC fills the four property grids. Each button connects if needed, hooks a
 * completion callback on the controller, sends a request keyed by the device Id and starts
 * tmTimeout. Whichever comes first, the callback (moved onto the UI thread) or the timer tick,
 * reports the outcome and calls Complete. Complete unhooks the callbacks, resets the buttons and
 * disconnects when the connection is idle.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Quarerio.Public;
using Quarerio.Public.Exceptions;
using Quarerio.Common.Shared;
using Quarerio.Energy.Common;
using static Quarerio.Energy.PLC.IO.PLC_DESC.M225;
using Quarerio.Energy.PLC.ConsumerData;
using Quarerio.Energy.PLC.M225;
using Quarerio.Energy.PLC.PlcMeter.Commands;
using Quarerio.Energy.PLC.DM;
using Quarerio.Energy.PLC.DM.Protocol;
using ClientTK16L.PropertyGrid;

namespace ClientTK16L.Modules.PLC
{
    /// <summary>
    /// The control keeps a reference to the caller's MeterPLCParams, not a copy, so edits made in
    /// the device grid are written straight into the caller's object.
    /// </summary>
    public class MeterPLCControl : UserControl
    {
        /// <summary>
        /// One instance is shared by every call to the static ShowData, so selecting another meter
        /// reuses this control and Init replaces its state.
        /// </summary>
        static MeterPLCControl _meterPLCControl = new MeterPLCControl();
        /// <summary>
        /// Set by Init; the button handlers and callbacks use it without a null check, so Init must
        /// run before any button is clicked.
        /// </summary>
        private ControllerBase _controller = null;
        private IUpdateParams _updateParams = null;
        /// <summary>
        /// These defaults keep the fields non-null before Init runs. Init replaces the first three,
        /// and ShowParamsPLC fills the two edit objects.
        /// </summary>
        private MeterPLCParams _meterPLCParams = new MeterPLCParams();
        private PLCParams _plcParams = new PLCParams();
        private DevicePLCParams _devicePLCParams = new DevicePLCParams();
        /// <summary>
        /// Editable mirror of DeviceParams shown in propsDeviceParams; ParamsToEdit fills it and
        /// EditToParams copies it back.
        /// </summary>
        private EditMeterPLCParams _editMeterPLCParams = new EditMeterPLCParams();
        /// <summary>
        /// StateToEdit sets this to null when no state has been read, and builds a new one on a
        /// later read.
        /// </summary>
        private EditStateListPLCParams _editStateListPLCParams = new EditStateListPLCParams();

        private IContainer components = null;
        private ImageList imageList;
        private TabControl tabControl;
        private TabPage tabPage1;
        private Splitter splitter1;
        private System.Windows.Forms.PropertyGrid propsDeviceParams;
        private TabPage tabPage2;
        /// <summary>
        /// Started after each request is sent. If it ticks before the controller's callback
        /// arrives, the user sees a no-answer error.
        /// </summary>
        private Timer tmTimeout;
        private TabPage tabPage3;
        private Panel panel1;
        private Button btnRunCommand;
        private Splitter splitter2;
        private System.Windows.Forms.PropertyGrid propsCommandParams;
        private Panel panel2;
        private Button btnReadState;
        private Label label2;
        private DateTimePicker dtpDateEnd;
        private Label label1;
        private DateTimePicker dtpDateStart;
        private GroupBox groupBox1;
        private System.Windows.Forms.PropertyGrid propsCurrentState;
        private TabPage tabPage4;
        private Panel panel3;
        private Button btnRunMeterCommand;
        private Splitter splitter3;
        private System.Windows.Forms.PropertyGrid propsMeterCommand;

        public MeterPLCControl()
        {
            InitializeComponent();
            // Opens on the meter-parameters tab.
            tabControl.SelectedIndex = 0;
        }
        #region Public methods
        /// <summary>
        /// Entry point used by the caller to show a meter. It does nothing when the owner or the
        /// params are null.
        /// </summary>
        public static void ShowData(Control ownerControl, ref MeterPLCParams meterPLCParams, IUpdateParams updateParams)
        {
            if (ownerControl == null || meterPLCParams == null)
                return;
            // Clears whatever the owner panel held before and puts the shared control into it.
            ownerControl.Controls.Clear();
            ownerControl.Controls.Add(_meterPLCControl);
            _meterPLCControl.Dock = DockStyle.Fill;
            // Init does not reassign the ref parameter, so the caller's variable still points to
            // the same object.
            _meterPLCControl.Init(ref meterPLCParams, updateParams);
        }
        /// <summary>
        /// Re-initialises this instance in place, without moving it to another parent.
        /// </summary>
        public void ShowData(ref MeterPLCParams meterPLCParams, IUpdateParams updateParams)
        {
            Init(ref meterPLCParams, updateParams);
        }
        #endregion
        #region Other methods
        /// <summary>
        /// Handles PropertyValueChanged from propsDeviceParams and propsCommandParams, which are
        /// wired in InitializeComponent. ShowParamsPLC also installs it as NotifyCollectionEditor's
        /// hook.
        /// </summary>
        private void PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {
            // Only a real value change counts. Device-grid edits are copied back into DeviceParams
            // and flag the PLC item as changed, while command-grid edits only enable saving,
            // because those grids edit objects owned by _meterPLCParams directly.
            if (Common.IsValueChanged(e))
            {
                if (s == propsDeviceParams)
                {
                    EditToParams(_editMeterPLCParams, ref _meterPLCParams);
                    SetChangeParams(true);
                }
                Config.SaveEnabled = true;
            }
            // The grid that raised the event is refreshed even when nothing changed, so that
            // dependent fields redraw.
            if (s == propsDeviceParams)
                propsDeviceParams.Refresh();
            if (s == propsCommandParams)
                propsCommandParams.Refresh();
            if (s == propsMeterCommand)
                propsMeterCommand.Refresh();
        }
        /// <summary>
        /// Sends the power-management command configured on the command tab, after the user
        /// confirms. Cancelling returns before the try, so the button state stays as it was.
        /// </summary>
        private void btnRunCommand_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("Выполнить команду PLC ?", "Выполнить", MessageBoxButtons.OKCancel, MessageBoxIcon.Question) != DialogResult.OK)
                return;
            // Becomes true only once the request is accepted and the timer is armed. In every
            // other case, such as a failed connect, a rejected request or an exception, the
            // finally block calls Complete to re-enable the buttons.
            bool isStart = false;
            try
            {
                Common.Log(string.Format("Выполнение команды PLC, LineInfoTK16L={0}, AnswerTimeout={1}",
                    _controller.LineInfoTK16L, _controller.AnswerTimeout));

                // Stays disabled until Complete runs, from here, from the callback or from the
                // timer.
                Common.SetEnabled(btnRunCommand, false);

                // The store is built before connecting, so an exception while building it is
                // caught below without a connection attempt.
                ConsumerPowerManagementStore store = GetCommands();
                // Connects only when not already connected; if Connect fails, the early return
                // still reaches Complete through the finally block.
                if (!_controller.Connected && !_controller.Connect(true))
                    return;
                // The handler is hooked before the request is sent, so a reply that comes back
                // quickly still finds it.
                _controller.OnAddCommandsPLCHnd = OnAddCommands;
                // The request goes to the device identified by its Id in string form. A false
                // return means it was not accepted, and no callback is expected.
                if (!_controller.ClientPLC.AddCommands(_devicePLCParams.DeviceParams.Id.ToString(), store))
                {
                    Common.LogError("Ошибка выполнения команды PLC");
                    return;
                }
                // Disabling, setting the interval and enabling again restarts the countdown from
                // zero. With AnswerTimeout = 5000 the interval becomes 6000 ms, one second more
                // than the controller's own answer timeout.
                tmTimeout.Enabled = false;
                tmTimeout.Interval = _controller.AnswerTimeout + 1000;
                tmTimeout.Enabled = true;
                isStart = true;
            }
            catch (Exception ex)
            {
                Common.ShowException("Выполнение команды PLC", ex);
                // After an exception the connection is dropped, and then the finally block calls
                // Complete.
                _controller.Disconnect();
            }
            finally
            {
                if (!isStart)
                    Complete();
            }
        }
        /// <summary>
        /// Same flow as btnRunCommand_Click, but it sends the raw meter command from the
        /// meter-command tab through AddMeterCommands.
        /// </summary>
        private void btnRunMeterCommand_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("Выполнить команду счетчика PLC ?", "Выполнить", MessageBoxButtons.OKCancel, MessageBoxIcon.Question) != DialogResult.OK)
                return;
            bool isStart = false;
            try
            {
                Common.Log(string.Format("Выполнение команды счетчика PLC, LineInfoTK16L={0}, AnswerTimeout={1}",
                    _controller.LineInfoTK16L, _controller.AnswerTimeout));

                Common.SetEnabled(btnRunMeterCommand, false);

                // The hex text is converted to bytes here, inside the try, so any exception during
                // the conversion is shown and no request is sent.
                ConsumerMeterDirectCommandsStore store = GetMeterCommands();
                if (!_controller.Connected && !_controller.Connect(true))
                    return;
                _controller.OnAddMeterCommandsPLCHnd = OnAddMeterCommands;
                if (!_controller.ClientPLC.AddMeterCommands(_devicePLCParams.DeviceParams.Id.ToString(), store))
                {
                    Common.LogError("Ошибка выполнения команды счетчика PLC");
                    return;
                }
                tmTimeout.Enabled = false;
                tmTimeout.Interval = _controller.AnswerTimeout + 1000;
                tmTimeout.Enabled = true;
                isStart = true;
            }
            catch (Exception ex)
            {
                Common.ShowException("Выполнение команды счетчика PLC", ex);
                _controller.Disconnect();
            }
            finally
            {
                if (!isStart)
                    Complete();
            }
        }
        /// <summary>
        /// Reads the meter's current state for the chosen date range. It asks for no confirmation,
        /// unlike the two command buttons.
        /// </summary>
        private void btnReadState_Click(object sender, EventArgs e)
        {
            bool isStart = false;
            try
            {
                Common.Log(string.Format("Чтение состояние счетчика PLC, LineInfoTK16L={0}, AnswerTimeout={1}",
                    _controller.LineInfoTK16L, _controller.AnswerTimeout));

                Common.SetEnabled(btnReadState, false);

                if (!_controller.Connected && !_controller.Connect(true))
                    return;
                _controller.OnReadMeterStatePLCHnd = OnReadMeterState;
                
                // Both dates are passed by ref so that Common.SetDateRange can adjust them before
                // they go into the request.
                DateTime dtStart = dtpDateStart.Value;
                DateTime dtEnd = dtpDateEnd.Value;
                Common.SetDateRange(ref dtStart, ref dtEnd);
                
                // The request always holds exactly one entry, identified by this meter's serial
                // number.
                MeterParams[] metersParams = new MeterParams[1];
                metersParams[0] = new MeterParams();
                metersParams[0].MeterID = _meterPLCParams.DeviceParams.Serial;
                metersParams[0].StartDT = dtStart;
                metersParams[0].EndDT = dtEnd;
                if (!_controller.ClientPLC.ReadMeterState(_devicePLCParams.DeviceParams.Id.ToString(), true, metersParams))
                {
                    Common.LogError("Ошибка чтения состояния счетчика PLC");
                    return;
                }
                tmTimeout.Enabled = false;
                tmTimeout.Interval = _controller.AnswerTimeout + 1000;
                tmTimeout.Enabled = true;
                isStart = true;
            }
            catch (Exception ex)
            {
                Common.ShowException("Чтение состояние счетчика PLC", ex);
                _controller.Disconnect();
            }
            finally
            {
                if (!isStart)
                    Complete();
            }
        }
        /// <summary>
        /// Builds a store for this meter with one command of the selected type, either power limit
        /// or relay mode. For any other type the store stays empty and is still returned.
        /// </summary>
        private ConsumerPowerManagementStore GetCommands()
        {
            ConsumerPowerManagementStore commands = new ConsumerPowerManagementStore();
            commands.MeterSerial = _meterPLCParams.DeviceParams.Serial;

            if (_meterPLCParams.EditCommandParams.Command == EditCommandPLCParams.TypeCommand.SetPowerLimit)
            {
                ConsumerPowerManagementCommandSetPowerLimit command = new ConsumerPowerManagementCommandSetPowerLimit();
                // Each command gets a fresh ServerId from GetCommandServerID.
                command.ServerId = GetCommandServerID();
                command.LifeTimeDt = _meterPLCParams.EditCommandParams.LifeDateTime;
                command.PowerLimit = _meterPLCParams.EditCommandParams.PowerLimit;
                command.LimitMode = _meterPLCParams.EditCommandParams.LimitMode;
                // Stamped with local time when the command is built, not when it is sent.
                command.CmdDt = DateTime.Now;
                
                commands.CommandsStore.Add(command);
            }
            else if (_meterPLCParams.EditCommandParams.Command == EditCommandPLCParams.TypeCommand.SetReleMode)
            {
                ConsumerPowerManagementCommandSetReleMode command = new ConsumerPowerManagementCommandSetReleMode();
                command.ServerId = GetCommandServerID();
                command.LifeTimeDt = _meterPLCParams.EditCommandParams.LifeDateTime;
                command.ReleMode = _meterPLCParams.EditCommandParams.ReleMode;
                command.CmdDt = DateTime.Now;

                commands.CommandsStore.Add(command);
            }

            return commands;
        }
        /// <summary>
        /// Always builds a store with exactly one direct command for this meter.
        /// </summary>
        private ConsumerMeterDirectCommandsStore GetMeterCommands()
        {
            ConsumerMeterDirectCommandsStore commands = new ConsumerMeterDirectCommandsStore();
            commands.MeterSerial = _meterPLCParams.DeviceParams.Serial;

            ConsumerMeterDirectCommand command = new ConsumerMeterDirectCommand();
            command.ServerId = GetCommandServerID();
            command.LifeTimeDt = _meterPLCParams.EditMeterCommandParams.LifeDateTime;
            // The command is entered as hex text in the grid and sent as the resulting byte array.
            command.outData = DataUtils.StrHexToArray(_meterPLCParams.EditMeterCommandParams.Command);
            command.priority = _meterPLCParams.EditMeterCommandParams.CommandPriority;
            command.CmdDt = DateTime.Now;

            commands.CommandsStore.Add(command);

            return commands;
        }
        /// <summary>
        /// Environment.TickCount is the number of milliseconds since the system started. It wraps
        /// to negative after about 24.9 days, and two calls within the same millisecond return the
        /// same value.
        /// </summary>
        private int GetCommandServerID()
        {
            return Environment.TickCount;
        }
        /// <summary>
        /// Delegate used to re-invoke the callback on the UI thread.
        /// </summary>
        private delegate void OnAddCommandsHandler(TMy_Exception exc, ErrorCode errorCode, CommandResult commandResult);
        /// <summary>
        /// Completion callback for btnRunCommand_Click. It can be raised from a non-UI thread, in
        /// which case it calls itself synchronously through Invoke and returns.
        /// </summary>
        private void OnAddCommands(TMy_Exception exc, ErrorCode errorCode, CommandResult commandResult)
        {
            if (this.InvokeRequired)
            {
                OnAddCommandsHandler hnd = new OnAddCommandsHandler(OnAddCommands);
                this.Invoke(hnd, new object[] { exc, errorCode, commandResult });
                return;
            }
            try
            {
                Common.Log(string.Format("Завершение выполнения команд PLC, Exception={0}, ErrorCode={1}, CommandResult={2}",
                    exc != null ? exc.Message : "", (int)errorCode, (int)commandResult));

                // The timer is stopped first so that a late tick does not add a no-answer error on
                // top of this result.
                tmTimeout.Enabled = false;
                // Checks are made in order: exception, then transport error code, then command
                // result. The first failure shows its message and returns. The finally block
                // always calls Complete.
                if (exc != null)
                {
                    Common.ShowException("Выполнение команды PLC", exc);
                    return;
                }
                if (errorCode != ErrorCode.OK)
                {
                    Common.LogError(string.Format("Ошибка выполнения команд PLC, ErrorCode={0}", (int)errorCode));
                    Common.ShowError(string.Format("Ошибка выполнения команд PLC.\r\n {0}", ErrorMessage.GetErrorMessage(errorCode)));
                    return;
                }
                // CommandResultToMessage turns the command result into readable text for the error
                // message.
                if (commandResult != CommandResult.OK)
                {
                    Common.ShowError(string.Format("Ошибка выполнения команды PLC.\r\n{0}", CommandResultToMessage(commandResult)));
                    return;
                }
                Common.ShowInfo("Выполнение команды PLC - OK");
            }
            catch (Exception ex)
            {
                Common.ShowException("Выполнение команды PLC", ex);
            }
            finally
            {
                Complete();
            }

        }
        /// <summary>
        /// Delegate used to re-invoke OnAddMeterCommands on the UI thread.
        /// </summary>
        private delegate void OnAddMeterCommandsHandler(TMy_Exception exc, ErrorCode errorCode, CommandResult commandResult);
        /// <summary>
        /// Completion callback for btnRunMeterCommand_Click, with the same thread hop, check order
        /// and cleanup as OnAddCommands.
        /// </summary>
        private void OnAddMeterCommands(TMy_Exception exc, ErrorCode errorCode, CommandResult commandResult)
        {
            if (this.InvokeRequired)
            {
                OnAddMeterCommandsHandler hnd = new OnAddMeterCommandsHandler(OnAddMeterCommands);
                this.Invoke(hnd, new object[] { exc, errorCode, commandResult });
                return;
            }
            try
            {
                Common.Log(string.Format("Завершение выполнения команды счетчика PLC, Exception={0}, ErrorCode={1}, CommandResult={2}",
                    exc != null ? exc.Message : "", (int)errorCode, (int)commandResult));

                // Stops the timeout before the outcome is shown, for the same reason as in
                // OnAddCommands.
                tmTimeout.Enabled = false;
                if (exc != null)
                {
                    Common.ShowException("Выполнение команды PLC", exc);
                    return;
                }
                if (errorCode != ErrorCode.OK)
                {
                    Common.LogError(string.Format("Ошибка выполнения команды счетчика PLC, ErrorCode={0}", (int)errorCode));
                    Common.ShowError(string.Format("Ошибка выполнения команды счетчика PLC.\r\n {0}", ErrorMessage.GetErrorMessage(errorCode)));
                    return;
                }
                if (commandResult != CommandResult.OK)
                {
                    Common.ShowError(string.Format("Ошибка выполнения команды счетчика PLC.\r\n{0}", CommandResultToMessage(commandResult)));
                    return;
                }
                Common.ShowInfo("Выполнение команды PLC - OK");
            }
            catch (Exception ex)
            {
                Common.ShowException("Выполнение команды PLC", ex);
            }
            finally
            {
                Complete();
            }
        }
        /// <summary>
        /// Delegate used to re-invoke OnReadMeterState on the UI thread.
        /// </summary>
        private delegate void OnReadMeterStateHandler(TMy_Exception exc, ErrorCode errorCode, ConsumerMeterCurrentState[] meterStateList);
        /// <summary>
        /// Completion callback for btnReadState_Click. On success it stores the returned states in
        /// the meter params and redraws the grids.
        /// </summary>
        private void OnReadMeterState(TMy_Exception exc, ErrorCode errorCode, ConsumerMeterCurrentState[] meterStateList)
        {
            if (this.InvokeRequired)
            {
                OnReadMeterStateHandler hnd = new OnReadMeterStateHandler(OnReadMeterState);
                this.Invoke(hnd, new object[] { exc, errorCode, meterStateList });
                return;
            }
            try
            {
                Common.Log(string.Format("Завершение чтения состояния счетчика PLC, Exception={0}, ErrorCode={1}, MeterStateList=({2})",
                    exc != null ? exc.Message : "", (int)errorCode, Quarerio.Energy.PLC.DM.Common.MeterStateListToStr(meterStateList)));
                
                // Stops the timeout before the outcome is shown, as in the other callbacks.
                tmTimeout.Enabled = false;
                if (exc != null)
                {
                    Common.ShowException("Чтение состояния счетчика PLC", exc);
                    return;
                }
                if (errorCode != ErrorCode.OK)
                {
                    Common.LogError(string.Format("Ошибка чтения состояния счетчика PLC, ErrorCode={0}", (int)errorCode));
                    Common.ShowError(string.Format("Ошибка чтения состояния счетчика PLC.\r\n {0}", ErrorMessage.GetErrorMessage(errorCode)));
                    return;
                }
                // When the list has zero length, the message is shown and the previously stored
                // CurrentState and grids are left unchanged.
                if (DataUtils.Length(meterStateList) == 0)
                {
                    Common.ShowInfo("Отсутствует текущее состояние счетчика PLC");
                    return;
                }
                // Replaces the stored state with the new array, so only the latest read is kept.
                _meterPLCParams.CurrentState = meterStateList;
                // Rebuilds every grid, including the device-parameter grid from DeviceParams, not
                // only the state grid.
                ShowParamsPLC();
                Common.ShowInfo("Чтение состояния счетчика PLC - OK");
            }
            catch (Exception ex)
            {
                Common.ShowException("Чтение состояния счетчика PLC", ex);
            }
            finally
            {
                Complete();
            }
        }
        /// <summary>
        /// Gives text for two known results and falls back to the numeric code for any other, so a
        /// code of 7 becomes "Код ошибки: 7".
        /// </summary>
        private string CommandResultToMessage(CommandResult commandResult)
        {
            if (commandResult == CommandResult.MetetNotExist)
                return "Счетчик не найден";
            if (commandResult == CommandResult.NotSupported)
                return "Команда не поддерживается";
            return 
                string.Format("Код ошибки: {0}", (int)commandResult);
        }
        /// <summary>
        /// Fires once, because it disables itself. When there is no controller it returns without
        /// showing anything.
        /// </summary>
        private void tmTimeout_Tick(object sender, EventArgs e)
        {
            tmTimeout.Enabled = false;
            if (_controller == null)
                return;
            Common.ShowError("Нет ответа");
            // Releases the buttons and the handlers, so that a reply arriving later finds no
            // callback hooked.
            Complete();
        }
        /// <summary>
        /// Shared cleanup that every request path reaches: immediate failure, callback or timeout.
        /// </summary>
        private void Complete()
        {
            // Puts the buttons back into the state allowed for the current user type.
            SetState(Config.Params.UserType);
            if (_controller != null)
            {
                // The three callbacks are unhooked together, whichever request was running.
                _controller.OnAddCommandsPLCHnd = null;
                _controller.OnAddMeterCommandsPLCHnd = null;
                _controller.OnReadMeterStatePLCHnd = null;
                // Disconnects only when connected and nothing else is in progress on the client
                // manager, which leaves other running work undisturbed.
                if (_controller.ClientManager.Connected && !_controller.ClientManager.IsAnyWorkInProcess)
                {
                    _controller.Disconnect();
                }
            }
        }
        private delegate void SetStateHandler(UserType userType);
        /// <summary>
        /// Can be called from any thread; off the UI thread it re-enters itself through Invoke.
        /// </summary>
        private void SetState(UserType userType)
        {
            if (this.InvokeRequired)
            {
                SetStateHandler hnd = new SetStateHandler(SetState);
                this.Invoke(hnd, new object[] { userType });
                return;
            }
            // Reading state is always allowed, while both command buttons are enabled only for
            // Admin and Support users.
            btnReadState.Enabled = true;
            btnRunCommand.Enabled = (userType == UserType.Admin || userType == UserType.Support);
            btnRunMeterCommand.Enabled = (userType == UserType.Admin || userType == UserType.Support);
            
        }
        /// <summary>
        /// Marks this meter as changed through Common.SetChangeParams and then asks the owner, if
        /// there is one, to update its view.
        /// </summary>
        private void SetChangeParams(bool isChange)
        {
            Common.SetChangeParams(isChange, _meterPLCParams, ItemType.PLC);
            if (_updateParams != null)
                _updateParams.UpdateParams();
        }
        /// <summary>
        /// Fills all four grids from _meterPLCParams. It needs _plcParams to be set for the tariff
        /// list, so Init resolves the parents first.
        /// </summary>
        private void ShowParamsPLC()
        {
            ParamsToEdit(_meterPLCParams.DeviceParams, ref _editMeterPLCParams);
            // Set here so that collection editors opened from the grids report their edits through
            // the same handler.
            NotifyCollectionEditor.PropertyValueChanged = PropertyValueChanged;
            propsDeviceParams.SelectedObject = _editMeterPLCParams;
            
            // StateToEdit may set the edit object to null, and a null SelectedObject leaves the
            // state grid empty.
            StateToEdit(_meterPLCParams.CurrentState, ref _editStateListPLCParams);
            propsCurrentState.SelectedObject = _editStateListPLCParams;
            
            // The two command grids are bound directly to objects inside _meterPLCParams, so their
            // edits need no conversion back.
            propsCommandParams.SelectedObject = _meterPLCParams.EditCommandParams;
            propsMeterCommand.SelectedObject = _meterPLCParams.EditMeterCommandParams;            
        }
        /// <summary>
        /// Converts stored device fields into edit form. The integer flags become booleans, where
        /// any value above 0 is true and 0 or a negative value is false.
        /// </summary>
        private void ParamsToEdit(Quarerio.Energy.PLC.IO.PLC_DESC.M225.METER deviceParams, ref EditMeterPLCParams editMeterPLCParams)
        {
            editMeterPLCParams.Act = false;
            if (deviceParams.Act > 0)
                editMeterPLCParams.Act = true;
            editMeterPLCParams.DoTimeSync = false;
            if (deviceParams.DoTimeSync > 0)
                editMeterPLCParams.DoTimeSync = true;
            editMeterPLCParams.Desc = deviceParams.Desc;
            // The stored meter type is an integer cast to the enum; EditToParams casts it back.
            editMeterPLCParams.MeterType = (EPLCIIMeterType)deviceParams.mType;
            editMeterPLCParams.Password = deviceParams.Password;
            editMeterPLCParams.Serial = deviceParams.Serial;
            editMeterPLCParams.InDt = deviceParams.InDt;
            editMeterPLCParams.OutDt = deviceParams.OutDt;
            editMeterPLCParams.TatiffID = deviceParams.TariffID;
            // Cleared first, then refilled from the parent PLC's tariff list, so repeated calls
            // produce no duplicates.
            editMeterPLCParams.TariffIDList.Clear();
            if (_devicePLCParams != null)
            {
                for (int i = 0; i < _plcParams.Config.TARIFF_LIST.TariffsList.Count; i++)
                    editMeterPLCParams.TariffIDList.Add(_plcParams.Config.TARIFF_LIST.TariffsList[i].TariffID);
            }
            editMeterPLCParams.ReadDataMask = deviceParams.ReadDataMask;
            // Called last, after every field of the edit object has been filled.
            editMeterPLCParams.SetState();
        }
        /// <summary>
        /// Reverse of ParamsToEdit. A true flag is stored as 1 and false as 0, so a stored Act of 2
        /// becomes 1 after one edit round trip.
        /// </summary>
        private void EditToParams(EditMeterPLCParams editMeterPLCParams, ref MeterPLCParams meterPLCParams)
        {
            meterPLCParams.DeviceParams.Act = 0;
            if (editMeterPLCParams.Act)
                meterPLCParams.DeviceParams.Act = 1;
            meterPLCParams.DeviceParams.DoTimeSync = 0;
            if (editMeterPLCParams.DoTimeSync)
                meterPLCParams.DeviceParams.DoTimeSync = 1;
            meterPLCParams.DeviceParams.Desc = editMeterPLCParams.Desc;
            meterPLCParams.DeviceParams.mType = (int)editMeterPLCParams.MeterType;
            meterPLCParams.DeviceParams.Password = editMeterPLCParams.Password;
            meterPLCParams.DeviceParams.Serial = editMeterPLCParams.Serial;
            meterPLCParams.DeviceParams.InDt = editMeterPLCParams.InDt;
            meterPLCParams.DeviceParams.OutDt = editMeterPLCParams.OutDt;
            meterPLCParams.DeviceParams.TariffID = editMeterPLCParams.TatiffID;
            meterPLCParams.DeviceParams.ReadDataMask = editMeterPLCParams.ReadDataMask;
        }
        /// <summary>
        /// Flattens the state array into the editable list shown in propsCurrentState. A null array
        /// yields a null edit object.
        /// </summary>
        private void StateToEdit(ConsumerMeterCurrentState[] currentState, ref EditStateListPLCParams editStateListPLCParams)
        {
            if (currentState == null)
            {
                editStateListPLCParams = null;
                return;
            }
            // Creates the edit object again after an earlier call set it to null.
            if (editStateListPLCParams == null)
                editStateListPLCParams = new EditStateListPLCParams();
            // Cleared so that repeated reads replace the list instead of adding to it.
            editStateListPLCParams.StateList.Clear();
            for (int i = 0; i < currentState.Length; i++)
            {
                // Null entries in the array are skipped, so the list can be shorter than the
                // array.
                if (currentState[i] == null)
                    continue;
                EditStateListPLCParams.EditStatePLCParams editStatePLCParams = new EditStateListPLCParams.EditStatePLCParams();
                editStatePLCParams.MeterSerial = currentState[i].MeterSerial;
                editStatePLCParams.StatePower.PowerLimit = currentState[i].PowerCurrState.PowerLimit;
                editStatePLCParams.StatePower.LimitMode = currentState[i].PowerCurrState.LimitMode;
                // A MonthEnergyLimit of int.MaxValue is shown as NotExist. The raw value is still
                // copied into ValueEnergyLimit.
                editStatePLCParams.StatePower.EnergyLimit = ExistMode.Exist;
                if (currentState[i].PowerCurrState.MonthEnergyLimit == int.MaxValue)
                    editStatePLCParams.StatePower.EnergyLimit = ExistMode.NotExist;
                editStatePLCParams.StatePower.ValueEnergyLimit = currentState[i].PowerCurrState.MonthEnergyLimit;
                editStatePLCParams.StatePower.MeterReleMode = currentState[i].PowerCurrState.MeterReleMode;
                editStatePLCParams.LastErrCode = currentState[i].LastErrCode;
                editStatePLCParams.LastReadDt = currentState[i].LastReadDt;
                editStatePLCParams.QualityDt = currentState[i].QualityDt;
                editStatePLCParams.MeterErrCode = currentState[i].MeterErrCode;
                editStatePLCParams.MeterErrorDt = currentState[i].MeterErrDt;
                editStatePLCParams.MeterClockOffset = currentState[i].MeterClockOffset_s;
                // Each entry's tariff list is cleared and refilled; null tariff values are
                // skipped.
                editStatePLCParams.TariffValueList.Clear();
                for (int j = 0; j < DataUtils.Length(currentState[i].CurrTariffsValues); j++)
                {
                    if (currentState[i].CurrTariffsValues[j] == null)
                        continue;
                    EditStateListPLCParams.EditTariffValuePLCParams editTariffValuePLCParams = new EditStateListPLCParams.EditTariffValuePLCParams();
                    editTariffValuePLCParams.AI = currentState[i].CurrTariffsValues[j].AI;
                    editTariffValuePLCParams.AO = currentState[i].CurrTariffsValues[j].AO;
                    editTariffValuePLCParams.RI = currentState[i].CurrTariffsValues[j].RI;
                    editTariffValuePLCParams.RO = currentState[i].CurrTariffsValues[j].RO;
                    editStatePLCParams.TariffValueList.Add(editTariffValuePLCParams);
                }
                // The aggregate fields are reset to null first, so an entry without CurrAggValues
                // shows them empty.
                editStatePLCParams.CurrAggValues.AI = null;
                editStatePLCParams.CurrAggValues.AO = null;
                editStatePLCParams.CurrAggValues.RI = null;
                editStatePLCParams.CurrAggValues.RO = null;
                if (currentState[i].CurrAggValues != null)
                {
                    editStatePLCParams.CurrAggValues.AI = currentState[i].CurrAggValues.AI;
                    editStatePLCParams.CurrAggValues.AO = currentState[i].CurrAggValues.AO;
                    editStatePLCParams.CurrAggValues.RI = currentState[i].CurrAggValues.RI;
                    editStatePLCParams.CurrAggValues.RO = currentState[i].CurrAggValues.RO;
                }
                // One instantaneous value is added per quality parameter, in the array's order.
                editStatePLCParams.InstantaneousValueList.Clear();
                for (int j = 0; j < DataUtils.Length(currentState[i].QualityParams); j++)
                {
                    EditStateListPLCParams.EditInstantaneousValuePLCParams editInstantaneousValuePLCParams = new EditStateListPLCParams.EditInstantaneousValuePLCParams();
                    editInstantaneousValuePLCParams.ParameterType = currentState[i].QualityParams[j].ParameterType;
                    editInstantaneousValuePLCParams.ParameterValue = currentState[i].QualityParams[j].ParameterValue;                    
                    editStatePLCParams.InstantaneousValueList.Add(editInstantaneousValuePLCParams);
                }
                // Each finished entry is added to the list once all its fields are filled.
                editStatePLCParams.TariffErrCode = currentState[i].TariffErrCode;
                editStateListPLCParams.StateList.Add(editStatePLCParams);
            }
        }
        /// <summary>
        /// Stores the caller's objects, resolves the controller and the parent PLC and device
        /// params, replacing missing parents with empty defaults, then sets the buttons and fills
        /// the grids.
        /// </summary>
        private void Init(ref MeterPLCParams meterPLCParams, IUpdateParams updateParams)
        {
            _meterPLCParams = meterPLCParams;
            _updateParams = updateParams;
            // The controller is looked up for this meter; the button handlers and Complete use it
            // afterwards.
            _controller = Common.GetController(_meterPLCParams);
            _plcParams = (PLCParams)Common.GetParentParams(_meterPLCParams, ItemType.PLC);
            if (_plcParams == null)
                _plcParams = new PLCParams();
            _devicePLCParams = (DevicePLCParams)Common.GetParentParams(_meterPLCParams, ItemType.DevicePLC);
            if (_devicePLCParams == null)
                _devicePLCParams = new DevicePLCParams();
            SetState(Config.Params.UserType);
            ShowParamsPLC();
        }
        #endregion
        #region Component Designer generated code
        /// <summary>
        /// Disposes the designer's components container, which owns the image list and the timer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }
        /// <summary>
        /// Builds the four tabs: device parameters, current state with the date range and read
        /// button, control command, and meter command. It also wires the grid, button and timer
        /// events.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(MeterPLCControl));
            this.imageList = new ImageList(this.components);
            this.tabControl = new TabControl();
            this.tabPage1 = new TabPage();
            this.splitter1 = new Splitter();
            this.propsDeviceParams = new System.Windows.Forms.PropertyGrid();
            this.tabPage2 = new TabPage();
            this.groupBox1 = new GroupBox();
            this.propsCurrentState = new System.Windows.Forms.PropertyGrid();
            this.panel2 = new Panel();
            this.btnReadState = new Button();
            this.label2 = new Label();
            this.dtpDateEnd = new DateTimePicker();
            this.label1 = new Label();
            this.dtpDateStart = new DateTimePicker();
            this.tabPage3 = new TabPage();
            this.panel1 = new Panel();
            this.btnRunCommand = new Button();
            this.splitter2 = new Splitter();
            this.propsCommandParams = new System.Windows.Forms.PropertyGrid();
            this.tabPage4 = new TabPage();
            this.panel3 = new Panel();
            this.btnRunMeterCommand = new Button();
            this.splitter3 = new Splitter();
            this.propsMeterCommand = new System.Windows.Forms.PropertyGrid();
            this.tmTimeout = new Timer(this.components);
            this.tabControl.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.tabPage3.SuspendLayout();
            this.panel1.SuspendLayout();
            this.tabPage4.SuspendLayout();
            this.panel3.SuspendLayout();
            this.SuspendLayout();
            // 
            // imageList
            // 
            this.imageList.ImageStream = (ImageListStreamer)resources.GetObject("imageList.ImageStream");
            this.imageList.TransparentColor = Color.Magenta;
            this.imageList.Images.SetKeyName(0, "refresh_16.bmp");
            this.imageList.Images.SetKeyName(1, "pencil_16.bmp");
            // 
            // tabControl
            // 
            this.tabControl.Controls.Add(this.tabPage1);
            this.tabControl.Controls.Add(this.tabPage2);
            this.tabControl.Controls.Add(this.tabPage3);
            this.tabControl.Controls.Add(this.tabPage4);
            this.tabControl.Dock = DockStyle.Fill;
            this.tabControl.Location = new Point(0, 0);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new Size(590, 336);
            this.tabControl.TabIndex = 0;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.splitter1);
            this.tabPage1.Controls.Add(this.propsDeviceParams);
            this.tabPage1.Location = new Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new Padding(3);
            this.tabPage1.Size = new Size(582, 310);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "Параметры счетчика";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // splitter1
            // 
            this.splitter1.Location = new Point(347, 3);
            this.splitter1.Name = "splitter1";
            this.splitter1.Size = new Size(3, 304);
            this.splitter1.TabIndex = 21;
            this.splitter1.TabStop = false;
            // 
            // propsDeviceParams
            // 
            this.propsDeviceParams.Dock = DockStyle.Left;
            this.propsDeviceParams.HelpBackColor = SystemColors.Info;
            this.propsDeviceParams.Location = new Point(3, 3);
            this.propsDeviceParams.Name = "propsDeviceParams";
            this.propsDeviceParams.Size = new Size(344, 304);
            this.propsDeviceParams.TabIndex = 19;
            this.propsDeviceParams.PropertyValueChanged += new PropertyValueChangedEventHandler(this.PropertyValueChanged);
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.groupBox1);
            this.tabPage2.Controls.Add(this.panel2);
            this.tabPage2.Location = new Point(4, 22);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new Padding(3);
            this.tabPage2.Size = new Size(582, 310);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "Текущее состояние";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.propsCurrentState);
            this.groupBox1.Location = new Point(4, 71);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size(350, 188);
            this.groupBox1.TabIndex = 30;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Текущее состояние счетчика";
            // 
            // propsCurrentState
            // 
            this.propsCurrentState.Dock = DockStyle.Fill;
            this.propsCurrentState.HelpBackColor = SystemColors.Info;
            this.propsCurrentState.Location = new Point(3, 16);
            this.propsCurrentState.Name = "propsCurrentState";
            this.propsCurrentState.Size = new Size(344, 169);
            this.propsCurrentState.TabIndex = 28;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.btnReadState);
            this.panel2.Controls.Add(this.label2);
            this.panel2.Controls.Add(this.dtpDateEnd);
            this.panel2.Controls.Add(this.label1);
            this.panel2.Controls.Add(this.dtpDateStart);
            this.panel2.Dock = DockStyle.Top;
            this.panel2.Location = new Point(3, 3);
            this.panel2.Name = "panel2";
            this.panel2.Size = new Size(576, 67);
            this.panel2.TabIndex = 29;
            // 
            // btnReadState
            // 
            this.btnReadState.ImageAlign = ContentAlignment.MiddleLeft;
            this.btnReadState.ImageIndex = 0;
            this.btnReadState.ImageList = this.imageList;
            this.btnReadState.Location = new Point(311, 25);
            this.btnReadState.Name = "btnReadState";
            this.btnReadState.Size = new Size(75, 23);
            this.btnReadState.TabIndex = 9;
            this.btnReadState.Text = "Считать";
            this.btnReadState.TextAlign = ContentAlignment.MiddleRight;
            this.btnReadState.UseVisualStyleBackColor = true;
            this.btnReadState.Click += new EventHandler(this.btnReadState_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(164, 10);
            this.label2.Name = "label2";
            this.label2.Size = new Size(81, 13);
            this.label2.TabIndex = 8;
            this.label2.Text = "Конечная дата";
            // 
            // dtpDateEnd
            // 
            this.dtpDateEnd.CustomFormat = "dd.MM.yyyy HH:mm:ss";
            this.dtpDateEnd.Location = new Point(167, 26);
            this.dtpDateEnd.Name = "dtpDateEnd";
            this.dtpDateEnd.Size = new Size(132, 20);
            this.dtpDateEnd.TabIndex = 7;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(13, 10);
            this.label1.Name = "label1";
            this.label1.Size = new Size(88, 13);
            this.label1.TabIndex = 6;
            this.label1.Text = "Начальная дата";
            // 
            // dtpDateStart
            // 
            this.dtpDateStart.CustomFormat = "dd.MM.yyyy HH:mm:ss";
            this.dtpDateStart.Location = new Point(16, 26);
            this.dtpDateStart.Name = "dtpDateStart";
            this.dtpDateStart.Size = new Size(132, 20);
            this.dtpDateStart.TabIndex = 5;
            // 
            // tabPage3
            // 
            this.tabPage3.Controls.Add(this.panel1);
            this.tabPage3.Controls.Add(this.splitter2);
            this.tabPage3.Controls.Add(this.propsCommandParams);
            this.tabPage3.Location = new Point(4, 22);
            this.tabPage3.Name = "tabPage3";
            this.tabPage3.Padding = new Padding(3);
            this.tabPage3.Size = new Size(582, 310);
            this.tabPage3.TabIndex = 2;
            this.tabPage3.Text = "Команда управления";
            this.tabPage3.UseVisualStyleBackColor = true;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.btnRunCommand);
            this.panel1.Dock = DockStyle.Fill;
            this.panel1.Location = new Point(350, 3);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(229, 304);
            this.panel1.TabIndex = 26;
            // 
            // btnRunCommand
            // 
            this.btnRunCommand.ImageAlign = ContentAlignment.MiddleLeft;
            this.btnRunCommand.ImageIndex = 1;
            this.btnRunCommand.ImageList = this.imageList;
            this.btnRunCommand.Location = new Point(29, 28);
            this.btnRunCommand.Name = "btnRunCommand";
            this.btnRunCommand.Size = new Size(88, 23);
            this.btnRunCommand.TabIndex = 9;
            this.btnRunCommand.Text = "Выполнить";
            this.btnRunCommand.TextAlign = ContentAlignment.MiddleRight;
            this.btnRunCommand.UseVisualStyleBackColor = true;
            this.btnRunCommand.Click += new EventHandler(this.btnRunCommand_Click);
            // 
            // splitter2
            // 
            this.splitter2.Location = new Point(347, 3);
            this.splitter2.Name = "splitter2";
            this.splitter2.Size = new Size(3, 304);
            this.splitter2.TabIndex = 25;
            this.splitter2.TabStop = false;
            // 
            // propsCommandParams
            // 
            this.propsCommandParams.Dock = DockStyle.Left;
            this.propsCommandParams.HelpBackColor = SystemColors.Info;
            this.propsCommandParams.Location = new Point(3, 3);
            this.propsCommandParams.Name = "propsCommandParams";
            this.propsCommandParams.Size = new Size(344, 304);
            this.propsCommandParams.TabIndex = 24;
            this.propsCommandParams.PropertyValueChanged += new PropertyValueChangedEventHandler(this.PropertyValueChanged);
            // 
            // tabPage4
            // 
            this.tabPage4.Controls.Add(this.panel3);
            this.tabPage4.Controls.Add(this.splitter3);
            this.tabPage4.Controls.Add(this.propsMeterCommand);
            this.tabPage4.Location = new Point(4, 22);
            this.tabPage4.Name = "tabPage4";
            this.tabPage4.Padding = new Padding(3);
            this.tabPage4.Size = new Size(582, 310);
            this.tabPage4.TabIndex = 3;
            this.tabPage4.Text = "Команда счетчика";
            this.tabPage4.UseVisualStyleBackColor = true;
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.btnRunMeterCommand);
            this.panel3.Dock = DockStyle.Fill;
            this.panel3.Location = new Point(350, 3);
            this.panel3.Name = "panel3";
            this.panel3.Size = new Size(229, 304);
            this.panel3.TabIndex = 29;
            // 
            // btnRunMeterCommand
            // 
            this.btnRunMeterCommand.ImageAlign = ContentAlignment.MiddleLeft;
            this.btnRunMeterCommand.ImageIndex = 1;
            this.btnRunMeterCommand.ImageList = this.imageList;
            this.btnRunMeterCommand.Location = new Point(29, 28);
            this.btnRunMeterCommand.Name = "btnRunMeterCommand";
            this.btnRunMeterCommand.Size = new Size(88, 23);
            this.btnRunMeterCommand.TabIndex = 9;
            this.btnRunMeterCommand.Text = "Выполнить";
            this.btnRunMeterCommand.TextAlign = ContentAlignment.MiddleRight;
            this.btnRunMeterCommand.UseVisualStyleBackColor = true;
            this.btnRunMeterCommand.Click += new EventHandler(this.btnRunMeterCommand_Click);
            // 
            // splitter3
            // 
            this.splitter3.Location = new Point(347, 3);
            this.splitter3.Name = "splitter3";
            this.splitter3.Size = new Size(3, 304);
            this.splitter3.TabIndex = 28;
            this.splitter3.TabStop = false;
            // 
            // propsMeterCommand
            // 
            this.propsMeterCommand.Dock = DockStyle.Left;
            this.propsMeterCommand.HelpBackColor = SystemColors.Info;
            this.propsMeterCommand.Location = new Point(3, 3);
            this.propsMeterCommand.Name = "propsMeterCommand";
            this.propsMeterCommand.Size = new Size(344, 304);
            this.propsMeterCommand.TabIndex = 27;
            // 
            // tmTimeout
            // 
            this.tmTimeout.Interval = 1000;
            this.tmTimeout.Tick += new EventHandler(this.tmTimeout_Tick);
            // 
            // MeterPLCControl
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.AutoScroll = true;
            this.Controls.Add(this.tabControl);
            this.Name = "MeterPLCControl";
            this.Size = new Size(590, 336);
            this.tabControl.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage2.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.tabPage3.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.tabPage4.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
