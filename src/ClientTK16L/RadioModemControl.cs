/*
 * Edits the connection settings of one radio modem in a WinForms user control, and keeps them in a
 * RadioModemParams object that also builds and caches a Radiokanal modem client.
 * RadioModemParams.Show passes itself to the static ShowData, which places one shared control
 * instance in the owner, and Init copies the fields into the widgets. Each widget's Validated
 * handler writes its value back into that same object, turns on Config.SaveEnabled when the value
 * differs and Common.ControlInMain(this) holds, and then calls the IUpdateParams callback.
 * Choosing a modem type enables either the serial fields or the IP fields, clears errors on
 * disabled fields and raises CorrectEvent.
 */
using System;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.IO.Ports;
using Radiokanal.Client;
using static Quarerio.TK_16L.RK.RK_Modem_Support;
using Quarerio.Common.Shared;
using System.Data;

namespace ClientTK16L
{
    public partial class RadioModemControl : UserControl
    {
        /// <summary>
        /// Init replaces this with the caller's object, so every handler writes straight into the
        /// caller's params. The initial instance is used only until Init runs.
        /// </summary>
        private RadioModemParams _modemParams = new RadioModemParams();
        /// <summary>
        /// Optional callback invoked after each accepted edit. It is null when the control is bound
        /// through the instance ShowData overload.
        /// </summary>
        private IUpdateParams _updateParams;
        
        public RadioModemControl()
        {
            InitializeComponent();   
        }

        /// <summary>
        /// Returns silently on a null owner or null params. The owner's existing controls are
        /// cleared, and the single static _modemControl is added; adding it to a new parent takes
        /// it out of its previous one, so every owner shares the same control.
        /// </summary>
        public static void ShowData(Control ownerControl, ref RadioModemParams modemParams, IUpdateParams updateParams)
        {
            if (ownerControl == null || modemParams == null)
                return;
            ownerControl.Controls.Clear();
            ownerControl.Controls.Add(_modemControl);
            _modemControl.Dock = DockStyle.Fill;
            _modemControl.Init(ref modemParams, updateParams);
        }

        /// <summary>
        /// Binds without an update callback, so edits change only the params object and the save
        /// flag.
        /// </summary>
        public void ShowData(ref RadioModemParams modemParams)
        {
            Init(ref modemParams, null);
        }

        /// <summary>
        /// ValidateChildren runs the Validated handlers, so pending edits are committed and error
        /// icons refreshed before Common.IsCorrect reads errorProvider.
        /// </summary>
        public bool IsCorrect()
        {
            this.ValidateChildren();
            return Common.IsCorrect(this, errorProvider);
        }

        /// <summary>
        /// With no selection the error is set and the handler stops before the model changes.
        /// Otherwise the shown text is turned back into the enum by StrToEnum, the reverse of the
        /// EnumToStr used in Init.
        /// </summary>
        private void cbxModemType_Validated(object sender, EventArgs e)
        {
            string msg = string.Empty;
            if (this.cbxModemType.SelectedIndex < 0)
                msg = "Введите тип модема";
            errorProvider.SetError(this.cbxModemType, msg);
            SetCorrect();
            if (msg != string.Empty)
                return;

            eRK_Modem_Type modemType = (eRK_Modem_Type)SettingsAttribute.StrToEnum(this.cbxModemType.Text, typeof(eRK_Modem_Type));
            // The save flag is only ever switched on here, never cleared.
            if (_modemParams.ModemType != modemType && Common.ControlInMain(this))
                Config.SaveEnabled = true;
            _modemParams.ModemType = modemType;

            if (_updateParams != null)
                _updateParams.UpdateParams();
        }

        /// <summary>
        /// The port name is stored as displayed, e.g. "COM3"; GetModemParams adds the device prefix
        /// later.
        /// </summary>
        private void cbxPortName_Validated(object sender, EventArgs e)
        {
            string msg = string.Empty;
            if (this.cbxPortName.SelectedIndex < 0)
                msg = "Выберите COM порт";
            errorProvider.SetError(this.cbxPortName, msg);
            SetCorrect();
            if (msg != string.Empty)
                return;

            if (_modemParams.PortName != this.cbxPortName.Text && Common.ControlInMain(this))
                Config.SaveEnabled = true;
            _modemParams.PortName = this.cbxPortName.Text;

            if (_updateParams != null)
                _updateParams.UpdateParams();
        }

        private void cbxBaudRate_Validated(object sender, EventArgs e)
        {
            string msg = string.Empty;
            if (this.cbxBaudRate.SelectedIndex < 0)
                msg = "Выберите скорость";
            errorProvider.SetError(this.cbxBaudRate, msg);
            SetCorrect();
            if (msg != string.Empty)
                return;

            ModemBaudRate baudRate = (ModemBaudRate)SettingsAttribute.StrToEnum(this.cbxBaudRate.Text, typeof(ModemBaudRate));
            if (_modemParams.BaudRate != baudRate && Common.ControlInMain(this))
                Config.SaveEnabled = true;
            _modemParams.BaudRate = baudRate;

            if (_updateParams != null)
                _updateParams.UpdateParams();
        }

        /// <summary>
        /// Only emptiness is checked; any non-empty text is stored as typed.
        /// </summary>
        private void tbxIpAddress_Validated(object sender, EventArgs e)
        {
            string msg = string.Empty;
            if (this.tbxIpAddress.Text == string.Empty)
                msg = "Введите IP адрес";
            errorProvider.SetError(this.tbxIpAddress, msg);
            SetCorrect();
            if (msg != string.Empty)
                return;

            if (_modemParams.IpAddress != this.tbxIpAddress.Text && Common.ControlInMain(this))
                Config.SaveEnabled = true;
            _modemParams.IpAddress = this.tbxIpAddress.Text;

            if (_updateParams != null)
                _updateParams.UpdateParams();
        }

        /// <summary>
        /// The designer limits the value to 0..65535, so the int cast cannot overflow. No error
        /// state exists for numeric fields, so these handlers do not call SetCorrect.
        /// </summary>
        private void numTcpPort_Validated(object sender, EventArgs e)
        {
            if (_modemParams.TcpPort != (int)this.numTcpPort.Value && Common.ControlInMain(this))
                Config.SaveEnabled = true;
            _modemParams.TcpPort = (int)this.numTcpPort.Value;

            if (_updateParams != null)
                _updateParams.UpdateParams();
        }

        private void numNetNumber_Validated(object sender, EventArgs e)
        {
            // The designer range 0..255 fits a byte exactly.
            if (_modemParams.NetNumber != (byte)this.numNetNumber.Value && Common.ControlInMain(this))
                Config.SaveEnabled = true;
            _modemParams.NetNumber = (byte)this.numNetNumber.Value;
            
            if (_updateParams != null)
                _updateParams.UpdateParams();
        }

        private void numRsSwitchTime_Validated(object sender, EventArgs e)
        {
            if (_modemParams.RsSwitchTime != (int)this.numRsSwitchTime.Value && Common.ControlInMain(this))
                Config.SaveEnabled = true;
            _modemParams.RsSwitchTime = (int)this.numRsSwitchTime.Value;

            if (_updateParams != null)
                _updateParams.UpdateParams();
        }

        private void numMaxCommandSize_Validated(object sender, EventArgs e)
        {
            if (_modemParams.MaxCommandSize != (int)this.numMaxCommandSize.Value && Common.ControlInMain(this))
                Config.SaveEnabled = true;
            _modemParams.MaxCommandSize = (int)this.numMaxCommandSize.Value;

            if (_updateParams != null)
                _updateParams.UpdateParams();
        }

        private void numAnswerTimeout_Validated(object sender, EventArgs e)
        {
            if (_modemParams.AnswerTimeout != (int)this.numAnswerTimeout.Value && Common.ControlInMain(this))
                Config.SaveEnabled = true;
            _modemParams.AnswerTimeout = (int)this.numAnswerTimeout.Value;

            if (_updateParams != null)
                _updateParams.UpdateParams();
        }

        /// <summary>
        /// Enter moves focus forward like Tab. Leaving the control fires its Validated handler,
        /// which commits the value.
        /// </summary>
        private void Control_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
                this.SelectNextControl(sender as Control, true, true, true, true);
        }

        /// <summary>
        /// Raised by SetCorrect with the result of Common.IsCorrect after error icons change.
        /// </summary>
        public event CorrectEventHandler CorrectEvent;
        #region Закрытые методы

        /// <summary>
        /// Wired only to cbxModemType.SelectedIndexChanged, so it runs both on a user choice and
        /// when Init sets the index.
        /// </summary>
        private void ParamsChanged(object sender, EventArgs e)
        {
            SetState();
        }

        /// <summary>
        /// The params are stored before the selections are set. Setting cbxModemType.SelectedIndex
        /// raises SelectedIndexChanged and so SetState, which makes the enabled fields follow the
        /// loaded type.
        /// </summary>
        private void Init(ref RadioModemParams modemParams, IUpdateParams updateParams)
        {
            _modemParams = modemParams;
            _updateParams = updateParams;
            FillComboBoxes();

            this.cbxModemType.SelectedIndex = this.cbxModemType.Items.IndexOf(SettingsAttribute.EnumToStr(_modemParams.ModemType));
            // If the stored port is missing, e.g. "COM5" while only COM1 and COM3 exist, IndexOf
            // gives -1. That clears the selection, overriding the default index 0 chosen by
            // FillComboBoxes, and cbxPortName_Validated flags it later.
            this.cbxPortName.SelectedIndex = this.cbxPortName.Items.IndexOf(_modemParams.PortName);
            this.cbxBaudRate.SelectedIndex = this.cbxBaudRate.Items.IndexOf(SettingsAttribute.EnumToStr(_modemParams.BaudRate));
            this.tbxIpAddress.Text = _modemParams.IpAddress;
            // Setting Value outside Minimum..Maximum throws ArgumentOutOfRangeException, so the
            // stored TcpPort must lie in 0..65535.
            this.numTcpPort.Value = _modemParams.TcpPort;

            // Likewise RsSwitchTime must be 0..250, MaxCommandSize 10..65535 and AnswerTimeout
            // 100..10000; the defaults 100, 200 and 3000 fit. These assignments do not write back,
            // because Validated fires only when focus leaves.
            this.numNetNumber.Value = _modemParams.NetNumber;
            this.numRsSwitchTime.Value = _modemParams.RsSwitchTime;
            this.numMaxCommandSize.Value = _modemParams.MaxCommandSize;
            this.numAnswerTimeout.Value = _modemParams.AnswerTimeout;
        }

        private void SetCorrect()
        {
            bool isCorrect = Common.IsCorrect(this, errorProvider);
            if (CorrectEvent != null)
                CorrectEvent(this, isCorrect);
        }

        /// <summary>
        /// Only IP and RS232 enable fields; any other type disables both groups.
        /// </summary>
        private void SetState()
        {
            eRK_Modem_Type modemType = (eRK_Modem_Type)SettingsAttribute.StrToEnum(this.cbxModemType.Text, typeof(eRK_Modem_Type));

            this.lblPortName.Enabled = modemType == eRK_Modem_Type.RS232;
            this.cbxPortName.Enabled = modemType == eRK_Modem_Type.RS232;

            this.lblBaudRate.Enabled = modemType == eRK_Modem_Type.RS232;
            this.cbxBaudRate.Enabled = modemType == eRK_Modem_Type.RS232;

            this.lblIpAddress.Enabled = modemType == eRK_Modem_Type.IP;
            this.tbxIpAddress.Enabled = modemType == eRK_Modem_Type.IP;

            this.lblTcpPort.Enabled = modemType == eRK_Modem_Type.IP;
            this.numTcpPort.Enabled = modemType == eRK_Modem_Type.IP;

            // Clearing errors on fields that are now disabled stops a hidden error, such as an
            // empty IP address while RS232 is chosen, from counting against the form.
            ResetErrorDisabled(this);
            SetCorrect();
        }

        /// <summary>
        /// Recursive depth-first walk over all descendants of owner. It only clears errors and
        /// never sets them.
        /// </summary>
        private void ResetErrorDisabled(Control owner)
        {
            // The children are walked from a copy: under Mono SetError adds its error icon as a
            // child of the same parent, so the live collection grows while it is walked.
            Control[] controls = new Control[owner.Controls.Count];
            owner.Controls.CopyTo(controls, 0);
            for (int i = 0; i < controls.Length; i++)
            {
                if (!controls[i].Enabled)
                    this.errorProvider.SetError(controls[i], string.Empty);
                ResetErrorDisabled(controls[i]);
            }
        }

        /// <summary>
        /// Refilled on every Init, so ports added since the last display appear. Sorted is set
        /// after AddRange and sorts the list; the first port becomes the default until Init
        /// overrides it.
        /// </summary>
        private void FillComboBoxes()
        {
            Common.FillValues(this.cbxModemType, typeof(eRK_Modem_Type));
            Common.FillValues(this.cbxBaudRate, typeof(ModemBaudRate));

            this.cbxPortName.Items.Clear();
            this.cbxPortName.Items.AddRange(SerialPort.GetPortNames());
            this.cbxPortName.Sorted = true;
            if (this.cbxPortName.Items.Count > 0)
                this.cbxPortName.SelectedIndex = 0;
        }

        #endregion

        #region Custom Code

        /// <summary>
        /// One instance is created on first use of the class and shared for the application's
        /// lifetime; ShowData moves it between owners instead of creating new ones.
        /// </summary>
        private static RadioModemControl _modemControl = new RadioModemControl();
 
        #endregion
    }

    [Serializable, ExcludeObfuscation, DataAttribute]
    public class RadioModemParams : IParams, IDisposable
    {
        public byte NetNumber;
        public eRK_Modem_Type ModemType = eRK_Modem_Type.IP;
        public string PortName = "COM1";
        public ModemBaudRate BaudRate = ModemBaudRate.br1200;
        public string IpAddress = "127.0.0.1";
        public int TcpPort = 4660;
        public int RsSwitchTime = 100;
        public int MaxCommandSize = 200;
        public int AnswerTimeout = 3000;

        /// <summary>
        /// Only stored and exposed through IsParamsChange; no code here sets it.
        /// </summary>
        private bool _isParamsChange;
        private Radiokanal.Client.Modem _modem;

        public RadioModemParams() { }

        /// <summary>
        /// Disposes the cached client if one was built. The fields stay usable, and Modem builds a
        /// new client on its next access.
        /// </summary>
        public void Dispose()
        {
            if (_modem != null)
                _modem.Dispose();
        }

        public void Show(Control ownerControl, IUpdateParams updateParams)
        {
            // A local is needed because a ref argument must be a variable; the control then edits
            // this instance directly.
            RadioModemParams modemParams = this;
            RadioModemControl.ShowData(ownerControl, ref modemParams, updateParams);
        }

        public string Name
        {
            get 
            {
                if (ModemType == eRK_Modem_Type.IP)
                    return string.Format("РМ {0}:{1}", IpAddress, TcpPort);

                if (ModemType == eRK_Modem_Type.RS232)
                    return string.Format("РМ {0}", PortName);

                return "РМ";
            }
        }

        public string Tooltip
        {
            // Same choice as Name, with a longer prefix.
            get 
            {
                if (ModemType == eRK_Modem_Type.IP)
                    return string.Format("Радиомодем {0}:{1}", IpAddress, TcpPort);

                if (ModemType == eRK_Modem_Type.RS232)
                    return string.Format("Радиомодем {0}", PortName);

                return "Радиомодем";
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public DataTable Data
        {
            set { }
            get { return null; }
        }

        public bool IsParamsChange
        {
            get { return this._isParamsChange; }
            set { this._isParamsChange = value; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public Radiokanal.Client.Modem Modem
        {
            // Each read builds a fresh snapshot and compares it with the held client's ModemParams
            // through DataUtils.EqualStruct. On a mismatch the old client is disposed before a new
            // one is made, so at most one client is held, and references obtained before a field
            // edit may be disposed.
            get 
            {
                Radiokanal.Client.ModemParams modemParams = GetModemParams();

                if (_modem == null || !DataUtils.EqualStruct(_modem.ModemParams, modemParams))
                {
                    if (_modem != null)
                        _modem.Dispose();
                    _modem = new Radiokanal.Client.Modem(modemParams);
                }
                return _modem; 
            }
        }

        private bool IsEqualModemParams()
        {
            if (_modem == null)
                return false;
            
            return true;
        }

        /// <summary>
        /// Copies the current fields into a new struct. PortName gets the Win32 device-namespace
        /// prefix, e.g. "COM12" becomes \\.\COM12.
        /// </summary>
        private Radiokanal.Client.ModemParams GetModemParams()
        {
            return new Radiokanal.Client.ModemParams
            {
                ModemType = this.ModemType,
                NetNumber = this.NetNumber,
                PortName = string.Format(@"\\.\{0}", this.PortName),
                BaudRate = this.BaudRate,
                IpAddress = this.IpAddress,
                TcpPort = this.TcpPort,
                RsSwitchTime = this.RsSwitchTime,
                MaxCommandSize = this.MaxCommandSize,
                AnswerTimeout = this.AnswerTimeout,
            };
        }
    }
}
