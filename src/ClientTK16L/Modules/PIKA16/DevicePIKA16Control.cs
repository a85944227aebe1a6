/*
 * Shows one PIKA16 device in a two-tab WinForms control: a state tab that polls the device through
 * its controller, and a parameters tab that edits its settings in a property grid. Callers pass a
 * device params object to ShowData, which docks one shared instance into the owner and runs Init
 * to pick the controller and fill both tabs. A state read is asynchronous: the button sends a poll
 * and arms a timeout timer, and either the poll callback or the timer tick ends the read by
 * calling Complete. Grid edits are copied from an editable mirror object back into the device
 * params, which are then flagged as changed and saveable.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using ClientTK16L.PropertyGrid;
using Quarerio.Common;
using Quarerio.Common.Shared;
using Quarerio.DM.PIKA16;
using Quarerio.DM.PIKA16.Protocol;
using Quarerio.Public;
using Quarerio.Public.Exceptions;
using DataUtils = Quarerio.Common.Shared.DataUtils;
using EditArrayAlignment = ClientTK16L.PropertyGrid.EditArrayAlignment;

namespace ClientTK16L.Modules.PIKA16
{
    public class DevicePIKA16Control : UserControl
    {
        /// <summary>
        /// Same signature as the poll callback, so OnPollStatePIKA16 can pass itself to Invoke when
        /// it is called off the UI thread.
        /// </summary>
        private delegate void OnPollStatePIKA16Handler(TMy_Exception exc, ErrorCode errorCode, DateTime? dateTime, StatePIKA16 statePIKA16);

        /// <summary>
        /// A single instance shared by every static ShowData call; each call re-parents it and
        /// replaces its device, controller and update target through Init.
        /// </summary>
        private static readonly DevicePIKA16Control _devicePIKA16Control = new DevicePIKA16Control();

        /// <summary>
        /// Chosen in Init from the current device params; the read button, the timeout tick and
        /// Complete all act on it.
        /// </summary>
        private ControllerBase _controller;
        /// <summary>
        /// Holds the object passed to Init itself, so grid edits written by EditToParams land in
        /// the caller's object.
        /// </summary>
        private DevicePIKA16Params _devicePIKA16Params = new DevicePIKA16Params();
        /// <summary>
        /// Editable mirror shown in the property grid; filled by ParamsToEdit and read back by
        /// EditToParams.
        /// </summary>
        private EditPIKA16Params _editPIKA16Params = new EditPIKA16Params();
        /// <summary>
        /// May be null; SetChangeParams then skips the notification.
        /// </summary>
        private IUpdateParams _updateParams;

        private IContainer components;
        private ImageList imageList;
        private System.Windows.Forms.Timer tmTimeout;
        private TabControl tabControl;
        private TabPage tabPage2;
        private Button btnReadState;
        private GroupBox groupBox1;
        private TabPage tabPage1;
        private System.Windows.Forms.PropertyGrid propsDeviceParams;
        private Splitter splitter1;
        private ListBox lbxStateTIR;
        private Label lblStateTIR;
        private ListBox lbxStateTIT;
        private Label lblStateTIT;
        private ListBox lbxStateTS;
        private Label lblStateTS;
        private TextBox tbxState;
        private Label label6;
        private TextBox tbxDateTime;
        private Label label1;

        public DevicePIKA16Control()
        {
            InitializeComponent();
            // Index 0 is the state tab, since it is added to the tab control first.
            tabControl.SelectedIndex = 0;
        }

        /// <summary>
        /// Clears the owner's controls before adding the shared instance, so it is the owner's only
        /// child, docked to fill it. A null owner or params leaves the owner untouched.
        /// </summary>
        public static void ShowData(Control ownerControl, ref DevicePIKA16Params devicePIKA16Params, IUpdateParams updateParams)
        {
            if (ownerControl == null || devicePIKA16Params == null)
                return;

            ownerControl.Controls.Clear();
            ownerControl.Controls.Add(_devicePIKA16Control);
            _devicePIKA16Control.Dock = DockStyle.Fill;

            _devicePIKA16Control.Init(ref devicePIKA16Params, updateParams);
        }

        /// <summary>
        /// Instance form of ShowData: reloads this control in place without re-parenting it.
        /// </summary>
        public void ShowData(ref DevicePIKA16Params devicePIKA16Params, IUpdateParams updateParams)
        {
            Init(ref devicePIKA16Params, updateParams);
        }

        /// <summary>
        /// Starts a state read. The complete flag turns true only after the poll is sent and the
        /// timer is armed. Every earlier return or exception leaves it false, so the finally block
        /// calls Complete to re-enable the button and drop an idle connection. On success the
        /// button stays disabled until the callback or the timeout ends the read.
        /// </summary>
        private void btnReadState_Click(object sender, EventArgs e)
        {
            bool complete = false;
            try
            {
                Common.Log(string.Format("Чтение состояния ПИКА16, LineInfoTK16L={0}, AnswerTimeout={1}", _controller.LineInfoTK16L, _controller.AnswerTimeout));
                Common.SetEnabled(btnReadState, false);

                // Connect is tried only when not already connected; a failed connect ends the read
                // through the finally block.
                if (!_controller.Connected && (!_controller.Connect(true)))
                    return;

                // Controllers reporting a protocol below 1.30 get a message with a download link
                // and no poll.
                if (!Common.CheckProtocolVersion(_controller.ProtocolVersion, "1.30"))
                {
                    MessageBoxLink.Show(string.Format("{0}\r\nподдерживается для версии контроллера\r\nне ниже {1}. Обновите ПО контроллера.", "Чтение состояния ПИКА16",
                        "1.30"), "Чтение состояния ПИКА16", "http://www.vendor.example/support/download/");
                    return;
                }

                // The handler is set before the poll is sent, so a fast answer still finds it.
                _controller.OnPollStatePIKA16Hnd = OnPollStatePIKA16;
                if (!_controller.ClientPIKA16.PollStatePIKA16(_devicePIKA16Params.DeviceParams.DeviceID))
                {
                    Common.LogError("Ошибка чтения состояния ПИКА16");
                    return;
                }

                tmTimeout.Enabled = false;
                // The timer gets one extra second beyond the controller's own answer timeout, e.g.
                // 3000 ms gives 4000 ms, so the controller's answer or error normally arrives
                // first. It is disabled before the interval changes and enabled after.
                tmTimeout.Interval = _controller.AnswerTimeout + 1000;
                tmTimeout.Enabled = true;
                complete = true;
            }
            catch (Exception ex)
            {
                Common.ShowException("Чтение состояния ПИКА16", ex);
            }
            finally
            {
                if (!complete)
                    Complete();
            }
        }

        /// <summary>
        /// Poll result callback. It may arrive on a non-UI thread, so it re-enters itself through a
        /// synchronous Invoke. It stops the timer first, so a timeout cannot also report. An
        /// exception or a non-OK code is reported and nothing is stored. On success the time and
        /// state are saved into the device params and shown. Complete runs in every case.
        /// </summary>
        private void OnPollStatePIKA16(TMy_Exception exc, ErrorCode errorCode, DateTime? dateTime, StatePIKA16 statePIKA16)
        {
            if (InvokeRequired)
            {
                OnPollStatePIKA16Handler method = OnPollStatePIKA16;
                Invoke(method, exc, errorCode, dateTime, statePIKA16);
                return;
            }

            try
            {
                Common.Log(string.Format("Завершение чтения состояния ПИКА16, Exception={0}, ErrorCode={1}, DateTime={2}, StatePIKA16=({3})",
                    exc != null ? exc.Message : "", (int)errorCode, dateTime, Quarerio.DM.PIKA16.Common.StatePIKA16ToStr(statePIKA16)));

                tmTimeout.Enabled = false;

                if (exc != null)
                {
                    Common.ShowException("Чтение состояния ПИКА16", exc);
                    return;
                }

                if (errorCode != ErrorCode.OK)
                {
                    Common.LogError(string.Format("Ошибка чтения состояния ПИКА16, ErrorCode={0}", (int)errorCode));
                    Common.ShowError(string.Format("Ошибка чтения состояния ПИКА16.\r\n {0}", ErrorMessage.GetErrorMessage(errorCode)));
                    return;
                }

                // Kept in the params object so Init can show the last read state again when the
                // device is reselected.
                _devicePIKA16Params.DateTime = dateTime;
                _devicePIKA16Params.StatePIKA16 = statePIKA16;

                ShowStatePIKA16(_devicePIKA16Params.DateTime, _devicePIKA16Params.StatePIKA16);

                Common.Log("Чтение состояния ПИКА16 - ОК");
                MessageBox.Show("Чтение состояния ПИКА16 - OK", "Чтение состояния ПИКА16", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                Common.ShowException("Завершение чтения состояния ПИКА16", ex);
            }
            finally
            {
                Complete();
            }
        }

        /// <summary>
        /// Ends a read that got no answer in time. It disables itself first so it fires once per
        /// read. With no controller it only stops.
        /// </summary>
        private void tmTimeout_Tick(object sender, EventArgs e)
        {
            tmTimeout.Enabled = false;

            if (_controller == null)
                return;

            Common.ShowError("Нет ответа");
            Complete();
        }

        /// <summary>
        /// Also installed as the collection editors' change hook in ShowParamsPIKA16. When a value
        /// really changed, the whole mirror is copied back, the device is marked changed and saving
        /// is enabled. The grid is refreshed in every case.
        /// </summary>
        private void propsDeviceParams_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {
            if (Common.IsValueChanged(e))
            {
                EditToParams(_editPIKA16Params, ref _devicePIKA16Params);
                SetChangeParams(true);
                Config.SaveEnabled = true;
            }

            propsDeviceParams.Refresh();
        }

        /// <summary>
        /// Marks the device's change state through Common, then lets the update target refresh.
        /// </summary>
        private void SetChangeParams(bool isChange)
        {
            Common.SetChangeParams(isChange, _devicePIKA16Params, ItemType.PIKA16);

            if (_updateParams != null)
                _updateParams.UpdateParams();
        }

        private void ShowParamsPIKA16()
        {
            ParamsToEdit(_devicePIKA16Params, ref _editPIKA16Params);

            // Collection edits in the grid go through the same handler as plain property edits.
            NotifyCollectionEditor.PropertyValueChanged = propsDeviceParams_PropertyValueChanged;
            propsDeviceParams.SelectedObject = _editPIKA16Params;
        }

        /// <summary>
        /// Fills the mirror from the device params. It converts units on the way: poll periods ×125
        /// and TS minimum impulse delay ×10. Lists are cleared and rebuilt, so repeated calls do
        /// not accumulate entries. DataUtils.Length is used for the counts, so the loops run over
        /// its reported length for each array.
        /// </summary>
        private void ParamsToEdit(DevicePIKA16Params devicePIKA16Params, ref EditPIKA16Params editPIKA16Params)
        {
            editPIKA16Params.DeviceID = devicePIKA16Params.DeviceParams.DeviceID;
            editPIKA16Params.LineAddress.LineType = devicePIKA16Params.DeviceParams.LineAddress.LineType;
            // The RS-485 number is the default; RS-232 and IP-485 lines replace it with their own
            // number.
            editPIKA16Params.LineAddress.LineNumber = devicePIKA16Params.DeviceParams.LineAddress.RS485Number;
            if (devicePIKA16Params.DeviceParams.LineAddress.LineType == LineType.RS232)
                editPIKA16Params.LineAddress.LineNumber = devicePIKA16Params.DeviceParams.LineAddress.RS232Number;
            if (devicePIKA16Params.DeviceParams.LineAddress.LineType == LineType.IP485)
                editPIKA16Params.LineAddress.LineNumber = devicePIKA16Params.DeviceParams.LineAddress.IP485LineNumber;

            editPIKA16Params.LineAddress.IPAddress = devicePIKA16Params.DeviceParams.LineAddress.IPAddress;
            // The device type is derived from the stored TCP port; EditToParams derives the port
            // back from the line number and device type.
            editPIKA16Params.LineAddress.DeviceType = Common.GetDeviceType(devicePIKA16Params.DeviceParams.LineAddress.TcpPort);
            editPIKA16Params.LineAddress.SetParams(devicePIKA16Params.DeviceParams.LineAddress.Baud, devicePIKA16Params.DeviceParams.LineAddress.DataBits,
                devicePIKA16Params.DeviceParams.LineAddress.Parity, devicePIKA16Params.DeviceParams.LineAddress.StopBits);

            editPIKA16Params.BaseAddress = devicePIKA16Params.DeviceParams.BaseAddress;

            // A stored 4 shows as 500. At most 255 × 125 = 31875, which fits a ushort.
            editPIKA16Params.PeriodPollTS = (ushort)(devicePIKA16Params.DeviceParams.PeriodPollTS*125);
            editPIKA16Params.PeriodPollTIR = (ushort)(devicePIKA16Params.DeviceParams.PeriodPollTIR*125);

            editPIKA16Params.ParamsTS.Clear();
            int count = DataUtils.Length(devicePIKA16Params.DeviceParams.ParamsTS);
            for (int i = 0; i < count; i++)
            {
                EditPIKA16Params.EditParamsTS editParamsTS = new EditPIKA16Params.EditParamsTS();
                editParamsTS.Number = devicePIKA16Params.DeviceParams.ParamsTS[i].Number;
                // A stored 5 shows as 50. EditToParams divides by 10, so only multiples of 10
                // survive a round trip.
                editParamsTS.MinDelayImpulse = (ushort)(devicePIKA16Params.DeviceParams.ParamsTS[i].MinDelayImpulse * 10);

                editPIKA16Params.ParamsTS.Add(editParamsTS);
            }

            editPIKA16Params.ParamsTIR.Clear();
            count = DataUtils.Length(devicePIKA16Params.DeviceParams.ParamsTIR);
            for (int i = 0; i < count; i++)
            {
                EditPIKA16Params.EditParamsTIR editParamsTIR = new EditPIKA16Params.EditParamsTIR();
                editParamsTIR.Number = devicePIKA16Params.DeviceParams.ParamsTIR[i].Number;
                editParamsTIR.MeasureTime = devicePIKA16Params.DeviceParams.ParamsTIR[i].MeasureTime;
                editParamsTIR.UseAbsoluteTime = devicePIKA16Params.DeviceParams.ParamsTIR[i].UseAbsoluteTime;
                editParamsTIR.ShiftTime = devicePIKA16Params.DeviceParams.ParamsTIR[i].ShiftTime;
                editParamsTIR.MinDelayImpulse = devicePIKA16Params.DeviceParams.ParamsTIR[i].MinDelayImpulse;

                editPIKA16Params.ParamsTIR.Add(editParamsTIR);
            }

            editPIKA16Params.ParamsTIT.Clear();
            count = DataUtils.Length(devicePIKA16Params.DeviceParams.ParamsTIT);
            for (int i = 0; i < count; i++)
            {
                EditPIKA16Params.EditParamsTIT editParamsTIT = new EditPIKA16Params.EditParamsTIT();
                editParamsTIT.Number = devicePIKA16Params.DeviceParams.ParamsTIT[i].Number;
                editParamsTIT.PollPeriod = devicePIKA16Params.DeviceParams.ParamsTIT[i].PollPeriod;
                editParamsTIT.UseAbsoluteTime = devicePIKA16Params.DeviceParams.ParamsTIT[i].UseAbsoluteTime;
                editParamsTIT.ShiftTime = devicePIKA16Params.DeviceParams.ParamsTIT[i].ShiftTime;
                editParamsTIT.KoeffGain = devicePIKA16Params.DeviceParams.ParamsTIT[i].KoeffGain;
                editParamsTIT.KoeffCalibr = devicePIKA16Params.DeviceParams.ParamsTIT[i].KoeffCalibr;
                editParamsTIT.MaxMaxADC = devicePIKA16Params.DeviceParams.ParamsTIT[i].MaxMaxADC;
                editParamsTIT.MaxADC = devicePIKA16Params.DeviceParams.ParamsTIT[i].MaxADC;
                editParamsTIT.MinADC = devicePIKA16Params.DeviceParams.ParamsTIT[i].MinADC;
                editParamsTIT.MinMinADC = devicePIKA16Params.DeviceParams.ParamsTIT[i].MinMinADC;

                editPIKA16Params.ParamsTIT.Add(editParamsTIT);
            }
        }

        /// <summary>
        /// Writes the mirror back into the device params, replacing the three parameter arrays with
        /// new ones sized to the edited lists. Integer division undoes the unit scaling from
        /// ParamsToEdit: a TS poll period of 510 stores 4, which reads back as 500 when the editor
        /// is next filled. A quotient above 255 does not fit the byte cast.
        /// </summary>
        private void EditToParams(EditPIKA16Params editPIKA16Params, ref DevicePIKA16Params devicePIKA16Params)
        {
            devicePIKA16Params.DeviceParams.DeviceID = editPIKA16Params.DeviceID;
            devicePIKA16Params.DeviceParams.LineAddress.LineType = editPIKA16Params.LineAddress.LineType;
            // The line number always goes to the RS-485 field, also for RS-232 and IP-485 lines,
            // which then write their own field as well.
            devicePIKA16Params.DeviceParams.LineAddress.RS485Number = editPIKA16Params.LineAddress.LineNumber;
            if (editPIKA16Params.LineAddress.LineType == LineType.RS232)
                devicePIKA16Params.DeviceParams.LineAddress.RS232Number = editPIKA16Params.LineAddress.LineNumber;
            if (editPIKA16Params.LineAddress.LineType == LineType.IP485)
                devicePIKA16Params.DeviceParams.LineAddress.IP485LineNumber = editPIKA16Params.LineAddress.LineNumber;

            devicePIKA16Params.DeviceParams.LineAddress.IPAddress = editPIKA16Params.LineAddress.IPAddress;
            devicePIKA16Params.DeviceParams.LineAddress.TcpPort = Common.GetTcpPort(editPIKA16Params.LineAddress.LineNumber, editPIKA16Params.LineAddress.DeviceType);
            // Serial settings come back through out parameters straight into the line address
            // fields.
            editPIKA16Params.LineAddress.GetParams(out devicePIKA16Params.DeviceParams.LineAddress.Baud, out devicePIKA16Params.DeviceParams.LineAddress.DataBits,
                out devicePIKA16Params.DeviceParams.LineAddress.Parity, out devicePIKA16Params.DeviceParams.LineAddress.StopBits);

            devicePIKA16Params.DeviceParams.BaseAddress = editPIKA16Params.BaseAddress;

            devicePIKA16Params.DeviceParams.PeriodPollTS = (byte)(editPIKA16Params.PeriodPollTS/125);
            devicePIKA16Params.DeviceParams.PeriodPollTIR = (byte) (editPIKA16Params.PeriodPollTIR / 125);

            devicePIKA16Params.DeviceParams.ParamsTS = new ParamsTS[editPIKA16Params.ParamsTS.Count];
            for (int i = 0; i < devicePIKA16Params.DeviceParams.ParamsTS.Length; i++)
            {
                devicePIKA16Params.DeviceParams.ParamsTS[i].Number = editPIKA16Params.ParamsTS[i].Number;
                devicePIKA16Params.DeviceParams.ParamsTS[i].MinDelayImpulse = (byte)(editPIKA16Params.ParamsTS[i].MinDelayImpulse / 10);
            }

            devicePIKA16Params.DeviceParams.ParamsTIR = new ParamsTIR[editPIKA16Params.ParamsTIR.Count];
            for (int i = 0; i < devicePIKA16Params.DeviceParams.ParamsTIR.Length; i++)
            {
                devicePIKA16Params.DeviceParams.ParamsTIR[i].Number = editPIKA16Params.ParamsTIR[i].Number;
                devicePIKA16Params.DeviceParams.ParamsTIR[i].MeasureTime = editPIKA16Params.ParamsTIR[i].MeasureTime;
                devicePIKA16Params.DeviceParams.ParamsTIR[i].UseAbsoluteTime = editPIKA16Params.ParamsTIR[i].UseAbsoluteTime;
                devicePIKA16Params.DeviceParams.ParamsTIR[i].ShiftTime = editPIKA16Params.ParamsTIR[i].ShiftTime;
                devicePIKA16Params.DeviceParams.ParamsTIR[i].MinDelayImpulse = editPIKA16Params.ParamsTIR[i].MinDelayImpulse;
            }

            devicePIKA16Params.DeviceParams.ParamsTIT = new ParamsTIT[editPIKA16Params.ParamsTIT.Count];
            for (int i = 0; i < devicePIKA16Params.DeviceParams.ParamsTIT.Length; i++)
            {
                devicePIKA16Params.DeviceParams.ParamsTIT[i].Number = editPIKA16Params.ParamsTIT[i].Number;
                devicePIKA16Params.DeviceParams.ParamsTIT[i].PollPeriod = editPIKA16Params.ParamsTIT[i].PollPeriod;
                devicePIKA16Params.DeviceParams.ParamsTIT[i].UseAbsoluteTime = editPIKA16Params.ParamsTIT[i].UseAbsoluteTime;
                devicePIKA16Params.DeviceParams.ParamsTIT[i].ShiftTime = editPIKA16Params.ParamsTIT[i].ShiftTime;
                devicePIKA16Params.DeviceParams.ParamsTIT[i].KoeffGain = editPIKA16Params.ParamsTIT[i].KoeffGain;
                devicePIKA16Params.DeviceParams.ParamsTIT[i].KoeffCalibr = editPIKA16Params.ParamsTIT[i].KoeffCalibr;
                devicePIKA16Params.DeviceParams.ParamsTIT[i].MaxMaxADC = editPIKA16Params.ParamsTIT[i].MaxMaxADC;
                devicePIKA16Params.DeviceParams.ParamsTIT[i].MaxADC = editPIKA16Params.ParamsTIT[i].MaxADC;
                devicePIKA16Params.DeviceParams.ParamsTIT[i].MinADC = editPIKA16Params.ParamsTIT[i].MinADC;
                devicePIKA16Params.DeviceParams.ParamsTIT[i].MinMinADC = editPIKA16Params.ParamsTIT[i].MinMinADC;
            }
        }

        /// <summary>
        /// Shows a read state. The time is converted to local time and formatted day-first; null
        /// leaves the box empty. Each list is cleared and refilled as "number - value" lines, with
        /// TS values passed through Common.StateToStr. A null array leaves its list empty. The
        /// lists and their labels are enabled only for a connected link, but they are filled either
        /// way.
        /// </summary>
        private void ShowStatePIKA16(DateTime? dateTime, StatePIKA16 statePIKA16)
        {
            tbxDateTime.Text = "";
            if (dateTime != null)
                tbxDateTime.Text = ((DateTime) dateTime).ToLocalTime().ToString("dd.MM.yyyy HH:mm:ss");

            tbxState.Text = SettingsAttribute.EnumToStr(statePIKA16.StateLink);

            lblStateTS.Enabled = (statePIKA16.StateLink == StateLink.Connected);
            lbxStateTS.Enabled = (statePIKA16.StateLink == StateLink.Connected);
            lbxStateTS.Items.Clear();
            if (statePIKA16.ValuesTS != null)
            {
                for (int i = 0; i < statePIKA16.ValuesTS.Length; i++)
                {
                    lbxStateTS.Items.Add(string.Format("{0} - {1}", statePIKA16.ValuesTS[i].Number, Common.StateToStr(statePIKA16.ValuesTS[i].Value)));
                }
            }

            lblStateTIT.Enabled = (statePIKA16.StateLink == StateLink.Connected);
            lbxStateTIT.Enabled = (statePIKA16.StateLink == StateLink.Connected);
            lbxStateTIT.Items.Clear();
            if (statePIKA16.ValuesTIT != null)
            {
                for (int i = 0; i < statePIKA16.ValuesTIT.Length; i++)
                {
                    lbxStateTIT.Items.Add(string.Format("{0} - {1}", statePIKA16.ValuesTIT[i].Number, statePIKA16.ValuesTIT[i].Value));
                }
            }

            lblStateTIR.Enabled = (statePIKA16.StateLink == StateLink.Connected);
            lbxStateTIR.Enabled = (statePIKA16.StateLink == StateLink.Connected);
            lbxStateTIR.Items.Clear();
            if (statePIKA16.ValuesTIR != null)
            {
                for (int i = 0; i < statePIKA16.ValuesTIR.Length; i++)
                {
                    lbxStateTIR.Items.Add(string.Format("{0} - {1}", statePIKA16.ValuesTIR[i].Number, statePIKA16.ValuesTIR[i].Value));
                }
            }
        }

        /// <summary>
        /// Ends a read on every path. It re-enables the button and clears the controller's
        /// read-init handler. It disconnects only when the client manager is connected and has no
        /// other work in progress, so a connection in use by other work stays open.
        /// </summary>
        private void Complete()
        {
            Common.SetEnabled(btnReadState, true);
            _controller.OnReadInitHnd = null;

            if (_controller.ClientManager.Connected && (!_controller.ClientManager.IsAnyWorkInProcess))
                _controller.Disconnect();
        }

        /// <summary>
        /// Order matters: the fields are set and the controller is chosen first, then the saved
        /// state and the parameter grid are shown from the new params.
        /// </summary>
        private void Init(ref DevicePIKA16Params devicePIKA16Params, IUpdateParams updateParams)
        {
            _devicePIKA16Params = devicePIKA16Params;
            _updateParams = updateParams;

            _controller = Common.GetController(_devicePIKA16Params);

            ShowStatePIKA16(_devicePIKA16Params.DateTime, _devicePIKA16Params.StatePIKA16);
            ShowParamsPIKA16();
        }

        /// <summary>
        /// Disposes the designer container, which owns the image list and the timer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();

            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout. The state tab is added first and holds the read button, the time and
        /// state boxes, and the TS, TIT and TIR lists. The parameters tab holds the property grid
        /// docked left beside a splitter. The timer's 1000 ms interval is replaced before each
        /// read.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(DevicePIKA16Control));
            this.imageList = new ImageList(this.components);
            this.tmTimeout = new System.Windows.Forms.Timer(this.components);
            this.tabControl = new TabControl();
            this.tabPage2 = new TabPage();
            this.groupBox1 = new GroupBox();
            this.tbxState = new TextBox();
            this.label6 = new Label();
            this.tbxDateTime = new TextBox();
            this.label1 = new Label();
            this.lbxStateTIR = new ListBox();
            this.lblStateTIR = new Label();
            this.lbxStateTIT = new ListBox();
            this.lblStateTIT = new Label();
            this.lbxStateTS = new ListBox();
            this.lblStateTS = new Label();
            this.btnReadState = new Button();
            this.tabPage1 = new TabPage();
            this.splitter1 = new Splitter();
            this.propsDeviceParams = new System.Windows.Forms.PropertyGrid();
            this.tabControl.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.SuspendLayout();

            // imageList
            this.imageList.ImageStream = ((ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
            this.imageList.TransparentColor = Color.Magenta;
            this.imageList.Images.SetKeyName(0, "refresh_16.bmp");
            this.imageList.Images.SetKeyName(1, "pencil_16.bmp");

            // tmTimeout
            this.tmTimeout.Interval = 1000;
            this.tmTimeout.Tick += new EventHandler(this.tmTimeout_Tick);

            // tabControl
            this.tabControl.Controls.Add(this.tabPage2);
            this.tabControl.Controls.Add(this.tabPage1);
            this.tabControl.Dock = DockStyle.Fill;
            this.tabControl.Location = new Point(0, 0);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new Size(455, 289);
            this.tabControl.TabIndex = 0;

            // tabPage2
            this.tabPage2.Controls.Add(this.groupBox1);
            this.tabPage2.Controls.Add(this.btnReadState);
            this.tabPage2.Location = new Point(4, 22);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new Padding(3);
            this.tabPage2.Size = new Size(447, 263);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "Состояние ПИКА16";
            this.tabPage2.UseVisualStyleBackColor = true;

            // groupBox1
            this.groupBox1.Controls.Add(this.tbxState);
            this.groupBox1.Controls.Add(this.label6);
            this.groupBox1.Controls.Add(this.tbxDateTime);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.lbxStateTIR);
            this.groupBox1.Controls.Add(this.lblStateTIR);
            this.groupBox1.Controls.Add(this.lbxStateTIT);
            this.groupBox1.Controls.Add(this.lblStateTIT);
            this.groupBox1.Controls.Add(this.lbxStateTS);
            this.groupBox1.Controls.Add(this.lblStateTS);
            this.groupBox1.Location = new Point(6, 61);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size(332, 176);
            this.groupBox1.TabIndex = 22;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Состояние ПИКА16";

            // tbxState
            this.tbxState.Location = new Point(142, 40);
            this.tbxState.Name = "tbxState";
            this.tbxState.ReadOnly = true;
            this.tbxState.Size = new Size(150, 20);
            this.tbxState.TabIndex = 45;

            // label6
            this.label6.AutoSize = true;
            this.label6.Location = new Point(139, 24);
            this.label6.Name = "label6";
            this.label6.Size = new Size(61, 13);
            this.label6.TabIndex = 44;
            this.label6.Text = "Состояние";

            // tbxDateTime
            this.tbxDateTime.Location = new Point(14, 40);
            this.tbxDateTime.Name = "tbxDateTime";
            this.tbxDateTime.ReadOnly = true;
            this.tbxDateTime.Size = new Size(120, 20);
            this.tbxDateTime.TabIndex = 43;

            // label1
            this.label1.AutoSize = true;
            this.label1.Location = new Point(11, 24);
            this.label1.Name = "label1";
            this.label1.Size = new Size(87, 13);
            this.label1.TabIndex = 42;
            this.label1.Text = "Текущее время";

            // lbxStateTIR
            this.lbxStateTIR.FormattingEnabled = true;
            this.lbxStateTIR.Location = new Point(215, 79);
            this.lbxStateTIR.Name = "lbxStateTIR";
            this.lbxStateTIR.Size = new Size(100, 82);
            this.lbxStateTIR.TabIndex = 41;

            // lblStateTIR
            this.lblStateTIR.AutoSize = true;
            this.lblStateTIR.Location = new Point(212, 63);
            this.lblStateTIR.Name = "lblStateTIR";
            this.lblStateTIR.Size = new Size(80, 13);
            this.lblStateTIR.TabIndex = 40;
            this.lblStateTIR.Text = "Значение ТИР";

            // lbxStateTIT
            this.lbxStateTIT.FormattingEnabled = true;
            this.lbxStateTIT.Location = new Point(114, 79);
            this.lbxStateTIT.Name = "lbxStateTIT";
            this.lbxStateTIT.Size = new Size(100, 82);
            this.lbxStateTIT.TabIndex = 37;

            // lblStateTIT
            this.lblStateTIT.AutoSize = true;
            this.lblStateTIT.Location = new Point(111, 63);
            this.lblStateTIT.Name = "lblStateTIT";
            this.lblStateTIT.Size = new Size(80, 13);
            this.lblStateTIT.TabIndex = 36;
            this.lblStateTIT.Text = "Значение ТИТ";

            // lbxStateTS
            this.lbxStateTS.BackColor = SystemColors.Window;
            this.lbxStateTS.FormattingEnabled = true;
            this.lbxStateTS.Location = new Point(13, 79);
            this.lbxStateTS.Name = "lbxStateTS";
            this.lbxStateTS.Size = new Size(100, 82);
            this.lbxStateTS.TabIndex = 35;

            // lblStateTS
            this.lblStateTS.AutoSize = true;
            this.lblStateTS.Location = new Point(10, 63);
            this.lblStateTS.Name = "lblStateTS";
            this.lblStateTS.Size = new Size(78, 13);
            this.lblStateTS.TabIndex = 34;
            this.lblStateTS.Text = "Состояние ТС";

            // btnReadState
            this.btnReadState.ImageAlign = ContentAlignment.MiddleLeft;
            this.btnReadState.ImageIndex = 0;
            this.btnReadState.ImageList = this.imageList;
            this.btnReadState.Location = new Point(21, 21);
            this.btnReadState.Name = "btnReadState";
            this.btnReadState.Size = new Size(75, 23);
            this.btnReadState.TabIndex = 8;
            this.btnReadState.Text = "Считать";
            this.btnReadState.TextAlign = ContentAlignment.MiddleRight;
            this.btnReadState.UseVisualStyleBackColor = true;
            this.btnReadState.Click += new EventHandler(this.btnReadState_Click);

            // tabPage1
            this.tabPage1.Controls.Add(this.splitter1);
            this.tabPage1.Controls.Add(this.propsDeviceParams);
            this.tabPage1.Location = new Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new Padding(3);
            this.tabPage1.Size = new Size(447, 263);
            this.tabPage1.TabIndex = 2;
            this.tabPage1.Text = "Параметры ПИКА16";
            this.tabPage1.UseVisualStyleBackColor = true;

            // splitter1
            this.splitter1.Location = new Point(353, 3);
            this.splitter1.Name = "splitter1";
            this.splitter1.Size = new Size(3, 257);
            this.splitter1.TabIndex = 15;
            this.splitter1.TabStop = false;

            // propsDeviceParams
            this.propsDeviceParams.Dock = DockStyle.Left;
            this.propsDeviceParams.HelpBackColor = SystemColors.Info;
            this.propsDeviceParams.Location = new Point(3, 3);
            this.propsDeviceParams.Name = "propsDeviceParams";
            this.propsDeviceParams.Size = new Size(350, 257);
            this.propsDeviceParams.TabIndex = 14;
            this.propsDeviceParams.PropertyValueChanged += new PropertyValueChangedEventHandler(this.propsDeviceParams_PropertyValueChanged);

            // DevicePIKA16Control
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.AutoScroll = true;
            this.Controls.Add(this.tabControl);
            this.Name = "DevicePIKA16Control";
            this.Size = new Size(455, 289);
            this.tabControl.ResumeLayout(false);
            this.tabPage2.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.tabPage1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
