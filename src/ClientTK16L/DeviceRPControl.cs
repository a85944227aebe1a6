/*
 * Hosts one shared WinForms control with two tabs. One tab asks a device for its current state and
 * lists the values that come back. The other edits the device's settings in a PropertyGrid.
 * ShowData points the control at a DeviceRPParams object through Init, which resolves the
 * controller and fills both tabs. A read goes from the button click to an asynchronous PollStateRP
 * call, then ends either in OnPollStateRP on the UI thread or in the tmTimeout watchdog, and both
 * of those end in Complete. Grid edits are copied back into the same DeviceRPParams object and
 * marked as unsaved changes.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using Quarerio.Common.Shared;
using Quarerio.Public.Exceptions;
using Quarerio.Public;
using Quarerio.DM.RadioPort;
using ClientTK16L.PropertyGrid;

namespace ClientTK16L
{
	public class DeviceRPControl : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Resolved from the current params in Init and null until then, which is why
		/// tmTimeout_Tick checks it.
		/// </summary>
		private ControllerBase _controller;

		/// <summary>
		/// Optional listener told after every settings edit; SetChangeParams skips it when null.
		/// </summary>
		private IUpdateParams _updateParams;

		private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ImageList imageList;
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
        private ListBox lbxStateTU;
        private Label lblStateTU;
        private ListBox lbxStateTIT;
        private Label lblStateTIT;
        private ListBox lbxStateTS;
        private Label lblStateTS;
        private TextBox tbxState;
        private Label label6;
        private TextBox tbxDateTime;
        private Label label1;

        /// <summary>
        /// One instance, created when the type is first used, is reused for every device that
        /// ShowData displays, so Init must replace all per-device state.
        /// </summary>
        private static DeviceRPControl _deviceRPControl = new DeviceRPControl();
        /// <summary>
        /// Replaced in Init by the caller's own object, so edits made through EditToParams land
        /// directly in that object.
        /// </summary>
        private DeviceRPParams _deviceRPParams = new DeviceRPParams();
        /// <summary>
        /// Reused grid model whose lists ParamsToEdit clears and refills on each Init.
        /// </summary>
        private EditRPParams _editRPParams = new EditRPParams();

		public DeviceRPControl()
		{
			InitializeComponent();

            // Opens the state tab, because tabPage2 is added to the tab control before tabPage1.
            tabControl.SelectedIndex = 0;
        }

		public static void ShowData(Control ownerControl, ref DeviceRPParams deviceRPParams, IUpdateParams updateParams)
		{
			// A null owner or null params leaves the current UI untouched.
			if ((ownerControl == null) || (deviceRPParams == null))
			{
				return;
			}

			// Clearing first leaves the shared control as the owner's only child, filling it.
			ownerControl.Controls.Clear();
			ownerControl.Controls.Add(_deviceRPControl);
			_deviceRPControl.Dock = DockStyle.Fill;
			_deviceRPControl.Init(ref deviceRPParams, updateParams);

            return;
		}

        public void ShowData(ref DeviceRPParams deviceRPParams, IUpdateParams updateParams)
        {
            Init(ref deviceRPParams, updateParams);

            return;
        }

        private void btnReadState_Click(object sender, EventArgs e)
        {
            // Stays false on every early return or exception, so the finally block re-enables the
            // UI at once; when it is true, the reply or the timeout calls Complete later.
            bool res = false;

            try
            {
                Common.Log(string.Format("Чтение состояния РП, LineInfoTK16L={0}, AnswerTimeout={1}", 
				    _controller.LineInfoTK16L, 
				    _controller.AnswerTimeout));

		        // Disabled until Complete runs, so a second read cannot start while one is
		        // pending.
		        Common.SetEnabled(btnReadState, false);
			
		        if (_controller.Connected == false)
		        {
			        if (_controller.Connect(true) == false)
			        {
				        return;
			        }
		        }

		        // Проверка версии протокола
		        string minVer = "1.30";
		        // Controllers reporting a protocol older than minVer cannot serve this request, so
		        // the read stops before anything is sent.
		        if (Common.CheckProtocolVersion(_controller.ProtocolVersion, minVer) == false)
		        {
			        string msg = "Чтение состояния РП";
			        MessageBoxLink.Show(string.Format("{0}\r\nподдерживается для версии контроллера\r\nне ниже {1}. Обновите ПО контроллера.", msg, minVer), 
				        msg, 
				        "http://www.vendor.example/support/download/");
			        return;
		        }
			
		        // The handler is set before the request goes out so an early reply is not lost.
		        _controller.OnPollStateRPHnd = new ControllerBase.OnPollStateRPHandler(OnPollStateRP);

		        if (_controller.ClientRP.PollStateRP(_deviceRPParams.DeviceParams.DeviceID) == false)
		        {
			        Common.LogError("Ошибка чтения состояния РП");
			        return;
		        }

		        // Toggling Enabled restarts the countdown; with an AnswerTimeout of 3000 the
		        // watchdog fires after 4000 ms if no reply has come.
		        tmTimeout.Enabled = false;
		        tmTimeout.Interval = _controller.AnswerTimeout + 1000;
		        tmTimeout.Enabled = true;

                res = true;
            }
            catch (Exception ex)
            {
                Common.ShowException("Чтение состояния РП", ex);
            }
            finally
            {
                if (res == false)
                {
                    Complete();
                }
            }

            return;

        }

        /// <summary>
        /// Signature matching the controller callback, used only to marshal the call through
        /// Control.Invoke.
        /// </summary>
        private delegate void OnPollStateRPHandler(TMy_Exception exc, ErrorCode errorCode, DateTime? dateTime, StateRP stateRP);
        private void OnPollStateRP(TMy_Exception exc, ErrorCode errorCode, DateTime? dateTime, StateRP stateRP)
        {
            // The callback can arrive on a non-UI thread; Invoke re-runs this method synchronously
            // on the UI thread and the outer call then returns.
            if (this.InvokeRequired)
            {
                OnPollStateRPHandler h = new OnPollStateRPHandler(OnPollStateRP);
                this.Invoke(h, new object[] { exc, errorCode, dateTime, stateRP, });
                return;
            }

            try
            {
                Common.Log(string.Format("Завершение чтения состояния РП, Exception={0}, ErrorCode={1}, DateTime={2}, StateRP=({3})", exc == null ? "" : exc.Message, errorCode, dateTime, Quarerio.DM.RadioPort.Common.StateRPToStr(stateRP)));

                // Stopping the watchdog first keeps it from reporting "no answer" after a reply
                // has been handled.
                tmTimeout.Enabled = false;

                if (exc != null)
                {
                    Common.ShowException("Чтение состояния РП", exc);
                    return;
                }

                if (errorCode != ErrorCode.OK)
		        {
                    Common.LogError(string.Format("Ошибка чтения состояния РП, ErrorCode={0}", errorCode));
                    Common.ShowError(string.Format("Ошибка чтения состояния РП.\r\n {0}", ErrorMessage.GetErrorMessage(errorCode)));
			        return;
		        }

                // The state is stored on the params object so it can be shown again when this
                // device is reselected.
                _deviceRPParams.DateTime = dateTime;
                _deviceRPParams.StateRP = stateRP;

                ShowStateRP(_deviceRPParams.DateTime, _deviceRPParams.StateRP);
					
				Common.Log("Чтение состояния РП - ОК");
		        System.Windows.Forms.MessageBox.Show("Чтение состояния РП - OK", "Чтение состояния РП", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
            }
            catch(Exception ex)
            {
                Common.ShowException("Завершение чтения состояния РП", ex);
            }
	        finally
	        {
                // Runs after the exception, error-code and success paths alike, releasing the
                // button and possibly the connection.
                Complete();
	        }

            return;
        }

        private void tmTimeout_Tick(object sender, EventArgs e)
		{
			tmTimeout.Enabled = false;

			// Without a controller there is nothing to report or disconnect.
			if (_controller == null)
			{
				return;
			}

			Common.ShowError("Нет ответа");
            Complete();
		}

		private void propsDeviceParams_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
		{
			// Only real value changes copy the whole edit model back and enable saving.
			if (Common.IsValueChanged(e))
			{
				EditToParams(_editRPParams, ref _deviceRPParams);
				SetChangeParams(true);
				Config.SaveEnabled = true;
			}
		}

		private void SetChangeParams(bool isChange)
		{
			// Common.SetChangeParams receives the device params with ItemType.RadioPort, and the
			// optional listener is notified afterwards.
			Common.SetChangeParams(isChange, _deviceRPParams, ItemType.RadioPort);

			if (_updateParams != null)
			{
				_updateParams.UpdateParams();
			}
		}

        private void ShowParamsRP()
        {
            ParamsToEdit(_deviceRPParams, ref _editRPParams);
            // Collection editors opened from the grid raise the same handler, so edits inside the
            // lists are saved like top-level ones.
            NotifyCollectionEditor.PropertyValueChanged = new PropertyValueChangedEventHandler(propsDeviceParams_PropertyValueChanged);
            propsDeviceParams.SelectedObject = _editRPParams;
        }

        /// <summary>
        /// Copies the scalar settings, then rebuilds each edit list from the matching array, with
        /// DataUtils.Length giving the element count.
        /// </summary>
        private void ParamsToEdit(DeviceRPParams deviceRPParams, ref EditRPParams editRPParams)
        {
            editRPParams.DeviceID = deviceRPParams.DeviceParams.DeviceID;
			editRPParams.IpAddress = deviceRPParams.DeviceParams.IpAddress;
			editRPParams.TcpPort = deviceRPParams.DeviceParams.TcpPort;
            editRPParams.PeriodPollTS = deviceRPParams.DeviceParams.PeriodPollTS;
            editRPParams.PeriodPollTIR = deviceRPParams.DeviceParams.PeriodPollTIR;
            
            editRPParams.ParamsTS.Clear();
            Int32 cnt = DataUtils.Length<ParamsTS>(deviceRPParams.DeviceParams.ParamsTS);
            for (int i = 0; i < cnt; i++)
            {
                var item = new EditRPParams.EditParamsTS();
                item.Number = deviceRPParams.DeviceParams.ParamsTS[i].Number;
                item.MinDelayImpulse = deviceRPParams.DeviceParams.ParamsTS[i].MinDelayImpulse;
                editRPParams.ParamsTS.Add(item);
            }

            editRPParams.ParamsTIR.Clear();
            cnt = DataUtils.Length<ParamsTIR>(deviceRPParams.DeviceParams.ParamsTIR);
            for (int i = 0; i < cnt; i++)
            {
                var item = new EditRPParams.EditParamsTIR();
                item.Number = deviceRPParams.DeviceParams.ParamsTIR[i].Number;
                item.MeasureTime = deviceRPParams.DeviceParams.ParamsTIR[i].MeasureTime;
                item.UseAbsoluteTime = deviceRPParams.DeviceParams.ParamsTIR[i].UseAbsoluteTime;
                item.ShiftTime = deviceRPParams.DeviceParams.ParamsTIR[i].ShiftTime;
                item.MinDelayImpulse = deviceRPParams.DeviceParams.ParamsTIR[i].MinDelayImpulse;
                editRPParams.ParamsTIR.Add(item);
            }

            editRPParams.ParamsTU.Clear();
            cnt = DataUtils.Length<ParamsTU>(deviceRPParams.DeviceParams.ParamsTU);
            for (int i = 0; i < cnt; i++)
            {
                var item = new EditRPParams.EditParamsTU();
                item.Number = deviceRPParams.DeviceParams.ParamsTU[i].Number;
                editRPParams.ParamsTU.Add(item);
            }

            editRPParams.ParamsTIT.Clear();
            cnt = DataUtils.Length<ParamsTIT>(deviceRPParams.DeviceParams.ParamsTIT);
            for (int i = 0; i < cnt; i++)
            {
                var item = new EditRPParams.EditParamsTIT();
                item.Number = deviceRPParams.DeviceParams.ParamsTIT[i].Number;
                item.PollPeriod = deviceRPParams.DeviceParams.ParamsTIT[i].PollPeriod;
                item.MaxADC = deviceRPParams.DeviceParams.ParamsTIT[i].MaxADC;
                item.MinADC = deviceRPParams.DeviceParams.ParamsTIT[i].MinADC;
                item.MaxValue = deviceRPParams.DeviceParams.ParamsTIT[i].MaxValue;
                item.MinValue = deviceRPParams.DeviceParams.ParamsTIT[i].MinValue;
                item.UseAbsoluteTime = deviceRPParams.DeviceParams.ParamsTIT[i].UseAbsoluteTime;
                item.ShiftTime = deviceRPParams.DeviceParams.ParamsTIT[i].ShiftTime;                
                editRPParams.ParamsTIT.Add(item);
            }
        }

		/// <summary>
		/// Reverse of ParamsToEdit: each array is reallocated to the edit list's size and filled in
		/// place field by field, so removing a row in the grid shrinks the stored array.
		/// </summary>
		private void EditToParams(EditRPParams editRPParams, ref DeviceRPParams deviceRPParams)
		{
			deviceRPParams.DeviceParams.DeviceID = editRPParams.DeviceID;
            deviceRPParams.DeviceParams.IpAddress = editRPParams.IpAddress;
            deviceRPParams.DeviceParams.TcpPort = editRPParams.TcpPort;
            deviceRPParams.DeviceParams.PeriodPollTS = editRPParams.PeriodPollTS;
            deviceRPParams.DeviceParams.PeriodPollTIR = editRPParams.PeriodPollTIR;

            deviceRPParams.DeviceParams.ParamsTS = new ParamsTS[editRPParams.ParamsTS.Count];
            int cnt = deviceRPParams.DeviceParams.ParamsTS.Length;
            for (int i = 0; i < cnt; i++)
            {
                deviceRPParams.DeviceParams.ParamsTS[i].Number = editRPParams.ParamsTS[i].Number;
                deviceRPParams.DeviceParams.ParamsTS[i].MinDelayImpulse = editRPParams.ParamsTS[i].MinDelayImpulse;
            }

            deviceRPParams.DeviceParams.ParamsTIR = new ParamsTIR[editRPParams.ParamsTIR.Count];
            cnt = deviceRPParams.DeviceParams.ParamsTIR.Length;
            for (int i = 0; i < cnt; i++)
            {
                deviceRPParams.DeviceParams.ParamsTIR[i].Number = editRPParams.ParamsTIR[i].Number;
                deviceRPParams.DeviceParams.ParamsTIR[i].MeasureTime = editRPParams.ParamsTIR[i].MeasureTime;
                deviceRPParams.DeviceParams.ParamsTIR[i].UseAbsoluteTime = editRPParams.ParamsTIR[i].UseAbsoluteTime;
                deviceRPParams.DeviceParams.ParamsTIR[i].ShiftTime = editRPParams.ParamsTIR[i].ShiftTime;
                deviceRPParams.DeviceParams.ParamsTIR[i].MinDelayImpulse = editRPParams.ParamsTIR[i].MinDelayImpulse;
            }

            deviceRPParams.DeviceParams.ParamsTU = new ParamsTU[editRPParams.ParamsTU.Count];
            cnt = deviceRPParams.DeviceParams.ParamsTU.Length;
            for (int i = 0; i < cnt; i++)
            {
                deviceRPParams.DeviceParams.ParamsTU[i].Number = editRPParams.ParamsTU[i].Number;
            }

            deviceRPParams.DeviceParams.ParamsTIT = new ParamsTIT[editRPParams.ParamsTIT.Count];
            cnt = deviceRPParams.DeviceParams.ParamsTIT.Length;
            for (int i = 0; i < cnt; i++)
            {
                deviceRPParams.DeviceParams.ParamsTIT[i].Number = editRPParams.ParamsTIT[i].Number;
                deviceRPParams.DeviceParams.ParamsTIT[i].PollPeriod = editRPParams.ParamsTIT[i].PollPeriod;
                deviceRPParams.DeviceParams.ParamsTIT[i].MaxADC = editRPParams.ParamsTIT[i].MaxADC;
                deviceRPParams.DeviceParams.ParamsTIT[i].MinADC = editRPParams.ParamsTIT[i].MinADC;
                deviceRPParams.DeviceParams.ParamsTIT[i].MaxValue = editRPParams.ParamsTIT[i].MaxValue;
                deviceRPParams.DeviceParams.ParamsTIT[i].MinValue = editRPParams.ParamsTIT[i].MinValue;
                deviceRPParams.DeviceParams.ParamsTIT[i].UseAbsoluteTime = editRPParams.ParamsTIT[i].UseAbsoluteTime;
                deviceRPParams.DeviceParams.ParamsTIT[i].ShiftTime = editRPParams.ParamsTIT[i].ShiftTime;                
            }                                   
        }

        private void ShowStateRP(DateTime? dateTime, StateRP stateRP)
        {
            // Cleared first so a missing timestamp does not leave the previous device's time on
            // screen.
            tbxDateTime.Text = "";
            if (dateTime != null)
            {
                // Converted to local time before formatting as day.month.year and 24-hour time.
                tbxDateTime.Text = dateTime.Value.ToLocalTime().ToString("dd.MM.yyyy HH:mm:ss");
            }

            tbxState.Text = SettingsAttribute.EnumToStr(stateRP.StateDeviceRP);

            // The value lists are enabled only in the Connected state, but they are filled from
            // whatever arrays are present; null arrays leave a list empty.
            lblStateTS.Enabled = (stateRP.StateDeviceRP == StateDeviceRP.Connected);
            lbxStateTS.Enabled = (stateRP.StateDeviceRP == StateDeviceRP.Connected);
            lbxStateTS.Items.Clear();
            if (stateRP.ValuesTS != null)
            {
                for (int i = 0; i < stateRP.ValuesTS.Length; i++)
                {
                    lbxStateTS.Items.Add(string.Format("{0} - {1}", stateRP.ValuesTS[i].Number, Common.StateToStr(stateRP.ValuesTS[i].Value)));
                }
            }

            lblStateTIT.Enabled = (stateRP.StateDeviceRP == StateDeviceRP.Connected);
            lbxStateTIT.Enabled = (stateRP.StateDeviceRP == StateDeviceRP.Connected);
            lbxStateTIT.Items.Clear();
            if (stateRP.ValuesTIT != null)
            {
                for (int i = 0; i < stateRP.ValuesTIT.Length; i++)
                {
                    lbxStateTIT.Items.Add(string.Format("{0} - {1}", stateRP.ValuesTIT[i].Number, stateRP.ValuesTIT[i].Value));
                }
            }

            lblStateTU.Enabled = (stateRP.StateDeviceRP == StateDeviceRP.Connected);
            lbxStateTU.Enabled = (stateRP.StateDeviceRP == StateDeviceRP.Connected);
            lbxStateTU.Items.Clear();
            if (stateRP.ValuesTU != null)
            {
                for (int i = 0; i < stateRP.ValuesTU.Length; i++)
                {
                    lbxStateTU.Items.Add(string.Format("{0} - {1}", stateRP.ValuesTU[i].Number, Common.StateToStr(stateRP.ValuesTU[i].Value)));
                }
            }

            lblStateTIR.Enabled = (stateRP.StateDeviceRP == StateDeviceRP.Connected);
            lbxStateTIR.Enabled = (stateRP.StateDeviceRP == StateDeviceRP.Connected);
            lbxStateTIR.Items.Clear();
            if (stateRP.ValuesTIR != null)
            {
                for (int i = 0; i < stateRP.ValuesTIR.Length; i++)
                {
                    lbxStateTIR.Items.Add(string.Format("{0} - {1}", stateRP.ValuesTIR[i].Number, stateRP.ValuesTIR[i].Value));
                }
            }            
        }

		private void Complete()
		{
            // Runs on every end of a read (failure, reply, timeout), so the button is always
            // re-enabled.
            Common.SetEnabled(btnReadState, true);

			_controller.OnReadInitHnd = null;
			
			// The connection is closed only if no other work is still using the client manager.
			if (_controller.ClientManager.Connected
				&& (_controller.ClientManager.IsAnyWorkInProcess == false))
			{
				_controller.Disconnect();
			}

            return;
		}

        private void Init(ref DeviceRPParams deviceRPParams, IUpdateParams updateParams)
		{
			// Stores the caller's object, not a copy, so later state reads and grid edits update
			// it.
			_deviceRPParams = deviceRPParams;
			_updateParams = updateParams;
			_controller = Common.GetController(_deviceRPParams);

            // Both tabs are refreshed from the new params, discarding whatever the previous device
            // showed.
            ShowStateRP(_deviceRPParams.DateTime, _deviceRPParams.StateRP);
            ShowParamsRP();
		}

		protected override void Dispose( bool disposing )
		{
			if (disposing)
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary>
		/// The watchdog timer starts disabled with a 1000 ms interval that btnReadState_Click
		/// overwrites; the button click, the timer tick and the grid change event are wired here.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DeviceRPControl));
			this.imageList = new System.Windows.Forms.ImageList(this.components);
			this.tmTimeout = new System.Windows.Forms.Timer(this.components);
			this.tabControl = new System.Windows.Forms.TabControl();
			this.tabPage2 = new System.Windows.Forms.TabPage();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.tbxState = new System.Windows.Forms.TextBox();
			this.label6 = new System.Windows.Forms.Label();
			this.tbxDateTime = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.lbxStateTIR = new System.Windows.Forms.ListBox();
			this.lblStateTIR = new System.Windows.Forms.Label();
			this.lbxStateTU = new System.Windows.Forms.ListBox();
			this.lblStateTU = new System.Windows.Forms.Label();
			this.lbxStateTIT = new System.Windows.Forms.ListBox();
			this.lblStateTIT = new System.Windows.Forms.Label();
			this.lbxStateTS = new System.Windows.Forms.ListBox();
			this.lblStateTS = new System.Windows.Forms.Label();
			this.btnReadState = new System.Windows.Forms.Button();
			this.tabPage1 = new System.Windows.Forms.TabPage();
			this.splitter1 = new System.Windows.Forms.Splitter();
			this.propsDeviceParams = new System.Windows.Forms.PropertyGrid();
			this.tabControl.SuspendLayout();
			this.tabPage2.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.tabPage1.SuspendLayout();
			this.SuspendLayout();
			// 
			// imageList
			// 
			this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
			this.imageList.TransparentColor = System.Drawing.Color.Magenta;
			this.imageList.Images.SetKeyName(0, "refresh_16.bmp");
			this.imageList.Images.SetKeyName(1, "pencil_16.bmp");
			// 
			// tmTimeout
			// 
			this.tmTimeout.Interval = 1000;
			this.tmTimeout.Tick += new System.EventHandler(this.tmTimeout_Tick);
			// 
			// tabControl
			// 
			this.tabControl.Controls.Add(this.tabPage2);
			this.tabControl.Controls.Add(this.tabPage1);
			this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabControl.Location = new System.Drawing.Point(0, 0);
			this.tabControl.Name = "tabControl";
			this.tabControl.SelectedIndex = 0;
			this.tabControl.Size = new System.Drawing.Size(479, 289);
			this.tabControl.TabIndex = 0;
			// 
			// tabPage2
			// 
			this.tabPage2.Controls.Add(this.groupBox1);
			this.tabPage2.Controls.Add(this.btnReadState);
			this.tabPage2.Location = new System.Drawing.Point(4, 22);
			this.tabPage2.Name = "tabPage2";
			this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
			this.tabPage2.Size = new System.Drawing.Size(471, 263);
			this.tabPage2.TabIndex = 1;
			this.tabPage2.Text = "Состояние РП";
			this.tabPage2.UseVisualStyleBackColor = true;
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.tbxState);
			this.groupBox1.Controls.Add(this.label6);
			this.groupBox1.Controls.Add(this.tbxDateTime);
			this.groupBox1.Controls.Add(this.label1);
			this.groupBox1.Controls.Add(this.lbxStateTIR);
			this.groupBox1.Controls.Add(this.lblStateTIR);
			this.groupBox1.Controls.Add(this.lbxStateTU);
			this.groupBox1.Controls.Add(this.lblStateTU);
			this.groupBox1.Controls.Add(this.lbxStateTIT);
			this.groupBox1.Controls.Add(this.lblStateTIT);
			this.groupBox1.Controls.Add(this.lbxStateTS);
			this.groupBox1.Controls.Add(this.lblStateTS);
			this.groupBox1.Location = new System.Drawing.Point(6, 61);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(430, 176);
			this.groupBox1.TabIndex = 22;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Состояние РП";
			// 
			// tbxState
			// 
			this.tbxState.Location = new System.Drawing.Point(142, 40);
			this.tbxState.Name = "tbxState";
			this.tbxState.ReadOnly = true;
			this.tbxState.Size = new System.Drawing.Size(150, 20);
			this.tbxState.TabIndex = 45;
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.Location = new System.Drawing.Point(139, 24);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(61, 13);
			this.label6.TabIndex = 44;
			this.label6.Text = "Состояние";
			// 
			// tbxDateTime
			// 
			this.tbxDateTime.Location = new System.Drawing.Point(14, 40);
			this.tbxDateTime.Name = "tbxDateTime";
			this.tbxDateTime.ReadOnly = true;
			this.tbxDateTime.Size = new System.Drawing.Size(120, 20);
			this.tbxDateTime.TabIndex = 43;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(11, 24);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(87, 13);
			this.label1.TabIndex = 42;
			this.label1.Text = "Текущее время";
			// 
			// lbxStateTIR
			// 
			this.lbxStateTIR.FormattingEnabled = true;
			this.lbxStateTIR.Location = new System.Drawing.Point(316, 79);
			this.lbxStateTIR.Name = "lbxStateTIR";
			this.lbxStateTIR.Size = new System.Drawing.Size(100, 82);
			this.lbxStateTIR.TabIndex = 41;
			// 
			// lblStateTIR
			// 
			this.lblStateTIR.AutoSize = true;
			this.lblStateTIR.Location = new System.Drawing.Point(313, 63);
			this.lblStateTIR.Name = "lblStateTIR";
			this.lblStateTIR.Size = new System.Drawing.Size(80, 13);
			this.lblStateTIR.TabIndex = 40;
			this.lblStateTIR.Text = "Значение ТИР";
			// 
			// lbxStateTU
			// 
			this.lbxStateTU.FormattingEnabled = true;
			this.lbxStateTU.Location = new System.Drawing.Point(215, 79);
			this.lbxStateTU.Name = "lbxStateTU";
			this.lbxStateTU.Size = new System.Drawing.Size(100, 82);
			this.lbxStateTU.TabIndex = 39;
			// 
			// lblStateTU
			// 
			this.lblStateTU.AutoSize = true;
			this.lblStateTU.Location = new System.Drawing.Point(212, 63);
			this.lblStateTU.Name = "lblStateTU";
			this.lblStateTU.Size = new System.Drawing.Size(79, 13);
			this.lblStateTU.TabIndex = 38;
			this.lblStateTU.Text = "Состояние ТУ";
			// 
			// lbxStateTIT
			// 
			this.lbxStateTIT.FormattingEnabled = true;
			this.lbxStateTIT.Location = new System.Drawing.Point(114, 79);
			this.lbxStateTIT.Name = "lbxStateTIT";
			this.lbxStateTIT.Size = new System.Drawing.Size(100, 82);
			this.lbxStateTIT.TabIndex = 37;
			// 
			// lblStateTIT
			// 
			this.lblStateTIT.AutoSize = true;
			this.lblStateTIT.Location = new System.Drawing.Point(111, 63);
			this.lblStateTIT.Name = "lblStateTIT";
			this.lblStateTIT.Size = new System.Drawing.Size(80, 13);
			this.lblStateTIT.TabIndex = 36;
			this.lblStateTIT.Text = "Значение ТИТ";
			// 
			// lbxStateTS
			// 
			this.lbxStateTS.BackColor = System.Drawing.SystemColors.Window;
			this.lbxStateTS.FormattingEnabled = true;
			this.lbxStateTS.Location = new System.Drawing.Point(13, 79);
			this.lbxStateTS.Name = "lbxStateTS";
			this.lbxStateTS.Size = new System.Drawing.Size(100, 82);
			this.lbxStateTS.TabIndex = 35;
			// 
			// lblStateTS
			// 
			this.lblStateTS.AutoSize = true;
			this.lblStateTS.Location = new System.Drawing.Point(10, 63);
			this.lblStateTS.Name = "lblStateTS";
			this.lblStateTS.Size = new System.Drawing.Size(78, 13);
			this.lblStateTS.TabIndex = 34;
			this.lblStateTS.Text = "Состояние ТС";
			// 
			// btnReadState
			// 
			this.btnReadState.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.btnReadState.ImageIndex = 0;
			this.btnReadState.ImageList = this.imageList;
			this.btnReadState.Location = new System.Drawing.Point(21, 21);
			this.btnReadState.Name = "btnReadState";
			this.btnReadState.Size = new System.Drawing.Size(75, 23);
			this.btnReadState.TabIndex = 8;
			this.btnReadState.Text = "Считать";
			this.btnReadState.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.btnReadState.UseVisualStyleBackColor = true;
			this.btnReadState.Click += new System.EventHandler(this.btnReadState_Click);
			// 
			// tabPage1
			// 
			this.tabPage1.Controls.Add(this.splitter1);
			this.tabPage1.Controls.Add(this.propsDeviceParams);
			this.tabPage1.Location = new System.Drawing.Point(4, 22);
			this.tabPage1.Name = "tabPage1";
			this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
			this.tabPage1.Size = new System.Drawing.Size(447, 263);
			this.tabPage1.TabIndex = 2;
			this.tabPage1.Text = "Параметры РП";
			this.tabPage1.UseVisualStyleBackColor = true;
			// 
			// splitter1
			// 
			this.splitter1.Location = new System.Drawing.Point(353, 3);
			this.splitter1.Name = "splitter1";
			this.splitter1.Size = new System.Drawing.Size(3, 257);
			this.splitter1.TabIndex = 15;
			this.splitter1.TabStop = false;
			// 
			// propsDeviceParams
			// 
			this.propsDeviceParams.Dock = System.Windows.Forms.DockStyle.Left;
			this.propsDeviceParams.HelpBackColor = System.Drawing.SystemColors.Info;
			this.propsDeviceParams.Location = new System.Drawing.Point(3, 3);
			this.propsDeviceParams.Name = "propsDeviceParams";
			this.propsDeviceParams.Size = new System.Drawing.Size(350, 257);
			this.propsDeviceParams.TabIndex = 14;
			this.propsDeviceParams.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this.propsDeviceParams_PropertyValueChanged);
			// 
			// DeviceRPControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoScroll = true;
			this.Controls.Add(this.tabControl);
			this.Name = "DeviceRPControl";
			this.Size = new System.Drawing.Size(479, 289);
			this.tabControl.ResumeLayout(false);
			this.tabPage2.ResumeLayout(false);
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.tabPage1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
