/*
 * Lets the user edit a list of virtual ports and switch them on or off; each port becomes a local
 * TCP listener served by a ConnectionManager over the parent radio modem. VirtualPortsParams.Show
 * hands its own object to the static ShowData. ShowData puts one shared control instance into the
 * owner, and Init binds it to that object and looks up the parent modem and controller settings.
 * The add and delete handlers edit PortsParams, redraw the list and set Config.SaveEnabled. Start
 * opens the modem and one listener per port, and Stop closes every stored manager and then the
 * modem. The Started flag and the managers are kept on the params object, not on the control.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using ClientTK16L;
using Quarerio.Common.Shared;
using Radiokanal;
using Radiokanal.Client;
using Radiokanal.Protocol;

#endregion

namespace ClientTK16L
{
    /// <summary>
    /// A single static instance of this control is reused for every VirtualPortsParams shown, so
    /// its fields always describe the most recently shown object.
    /// </summary>
    public class VirtualPortsControl : UserControl
    {
        #region Construction and Destruction

        public VirtualPortsControl()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Public

        /// <summary>
        /// Does nothing if the owner or the params are null. Otherwise it clears the owner's
        /// children so the shared control is the only one, fills it, and rebinds it through Init.
        /// </summary>
        public static void ShowData(Control ownerControl, ref VirtualPortsParams virtualPortsParams, IUpdateParams updateParams)
        {
            if (ownerControl == null || virtualPortsParams == null)
            {
                return;
            }

            ownerControl.Controls.Clear();
            ownerControl.Controls.Add(_virtualPortsControl);
            _virtualPortsControl.Dock = DockStyle.Fill;
            _virtualPortsControl.Init(ref virtualPortsParams, updateParams);
        }

        /// <summary>
        /// Rebinds the control without an IUpdateParams, so _updateParams becomes null.
        /// </summary>
        public void ShowData(ref VirtualPortsParams virtualPortsParams)
        {
            Init(ref virtualPortsParams, null);
        }

        #endregion

        #region Private, Protected

        /// <summary>
        /// Makes Enter act like Tab: it moves focus forward among tab-stop controls, including
        /// nested ones, and wraps from the last control to the first.
        /// </summary>
        private void Control_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                SelectNextControl(sender as Control, true, true, true, true);
            }
        }

        /// <summary>
        /// If the dialog is cancelled, nothing changes. A port added here is not listening until
        /// Start runs again.
        /// </summary>
        private void btnAddPort_Click(object sender, EventArgs e)
        {
            VirtualPortParams portParams;
            if (!AddVirtualPort.ShowAddVirtualPort(out portParams))
            {
                return;
            }

            _virtualPortsParams.PortsParams.Add(portParams);
            ShowPortsParams(_virtualPortsParams.PortsParams);
            Config.SaveEnabled = true;
        }

        /// <summary>
        /// Walks the selected indices from last to first so that each RemoveAt leaves the lower
        /// indices valid. For example, with rows 1 and 3 selected out of 5, row 3 is removed before
        /// row 1. Indices outside PortsParams are skipped.
        /// </summary>
        private void btnDeletePort_Click(object sender, EventArgs e)
        {
            if (lvPorts.SelectedIndices == null || lvPorts.SelectedIndices.Count == 0)
            {
                return;
            }

            for (int i = lvPorts.SelectedIndices.Count - 1; i >= 0; i--)
            {
                if (lvPorts.SelectedIndices[i] < 0 ||
                    lvPorts.SelectedIndices[i] >= _virtualPortsParams.PortsParams.Count)
                {
                    continue;
                }

                _virtualPortsParams.PortsParams.RemoveAt(lvPorts.SelectedIndices[i]);
            }

            ShowPortsParams(_virtualPortsParams.PortsParams);
            Config.SaveEnabled = true;
        }

        /// <summary>
        /// Stop runs first so existing listeners and the modem are closed before reopening, and its
        /// result is ignored. Started is set only when Start reports success.
        /// </summary>
        private void btnStart_Click(object sender, EventArgs e)
        {
            Stop();

            if (Start())
            {
                _virtualPortsParams.Started = true;
                SetState();

                MessageBox.Show("Включение виртуальных портов - OK.\r\nДля использования виртуального порта, нужно\r\nлокально подключиться к соответствующему TCP порту.", "Виртуальные порты", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                MessageBox.Show("Ошибка при включение виртуальных портов", "Виртуальные порты", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Started is cleared only when Stop returns true, so after a failure the buttons keep
        /// their previous state.
        /// </summary>
        private void btnStop_Click(object sender, EventArgs e)
        {
            if (Stop())
            {
                _virtualPortsParams.Started = false;
                SetState();

                MessageBox.Show("Выключение виртуальных портов - OK", "Виртуальные порты", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                MessageBox.Show("Ошибка при выключении виртуальных портов", "Виртуальные порты", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        #endregion

        #region Test Correctly

        public event CorrectEventHandler CorrectEvent;

        /// <summary>
        /// ValidateChildren raises Validating on the child controls first, so the errorProvider
        /// holds current errors when Common.IsCorrect reads it.
        /// </summary>
        public bool IsCorrect()
        {
            ValidateChildren();
            return Common.IsCorrect(this, errorProvider);
        }

        /// <summary>
        /// Returns false at once if either parent's settings were not found. After that, only an
        /// exception makes it return false. A modem whose Open returns false, or a listener that
        /// fails to open, is only logged, and the loop goes on.
        /// </summary>
        private bool Start()
        {
            if (_modem == null || _controller == null)
            {
                return false;
            }

            try
            {
                Common.Log(string.Format("VirtualPortsControl.Start"));

                if (!_modem.Modem.IsOpen)
                {
                    Common.Log(string.Format("VirtualPortsControl.Start, Open modem, ModemParams={0}", Radiokanal.Client.Common.ModemParamsToStr(_modem.Modem.ModemParams)));
                    if (_modem.Modem.Open(true))
                    {
                        Common.Log(string.Format("VirtualPortsControl.Start, Open modem - OK"));
                    }
                }

                for (int i = 0; i < _virtualPortsParams.PortsParams.Count; i++)
                {
                    LineParams lineParams = new LineParams();
                    lineParams.TcpPort = _virtualPortsParams.PortsParams[i].TcpPort;
                    lineParams.ListenTimeout = 0;
                    lineParams.NumberTK = _controller.NumberTK;
                    lineParams.PathToTK = _controller.PathToTK;

                    ProtocolType protocolType;
                    byte version;

                    // Version carries the line number for RS485 and RS232 ports and is 0 for the
                    // others.
                    GetProtocolType(_virtualPortsParams.PortsParams[i], out protocolType, out version);

                    lineParams.ProtocolType = protocolType;
                    lineParams.Version = version;

                    ConnectionManager connectionManager = null;

                    // An existing manager whose LineParams match under DataUtils.EqualStruct is
                    // reused. Repeated starts therefore open the same manager again instead of
                    // adding another, and two identical port entries share one manager.
                    for (int j = 0; j < _virtualPortsParams.ConnectionManagers.Count; j++)
                    {
                        if (DataUtils.EqualStruct(lineParams, _virtualPortsParams.ConnectionManagers[j].LineParams))
                        {
                            connectionManager = _virtualPortsParams.ConnectionManagers[j];
                            break;
                        }
                    }

                    // New managers are stored on the params object so that Stop and Dispose can
                    // reach them. Deleting a port does not remove its manager from this list.
                    if (connectionManager == null)
                    {
                        connectionManager = new ConnectionManager(lineParams, _modem.Modem);
                        _virtualPortsParams.ConnectionManagers.Add(connectionManager);
                    }

                    Common.Log(string.Format("VirtualPortsControl.Start, Open listen socket, TcpPort={0}", lineParams.TcpPort));

                    if (!connectionManager.Open())
                    {
                        Common.LogError(string.Format("VirtualPortsControl.Start, Open listen socket - Fail"));
                        continue;
                    }

                    Common.Log(string.Format("VirtualPortsControl.Start, Open listen socket - OK"));
                }

                Common.Log(string.Format("VirtualPortsControl.Start - OK"));
                return true;
            }
            catch (Exception exception)
            {
                Common.LogException("VirtualPortsControl.Start", exception);
                return false;
            }
        }

        /// <summary>
        /// Needs only the modem settings, not the controller settings. It closes every stored
        /// manager, including managers for ports that have since been deleted, and then closes the
        /// modem. An exception from any Close skips the rest and returns false.
        /// </summary>
        private bool Stop()
        {
            if (_modem == null)
            {
                return false;
            }

            try
            {
                Common.Log(string.Format("VirtualPortsControl.Stop"));

                for (int i = 0; i < _virtualPortsParams.ConnectionManagers.Count; i++)
                {
                    Common.Log(string.Format("VirtualPortsControl.Stop, Close listen socket, TcpPort={0}", _virtualPortsParams.ConnectionManagers[i].LineParams.TcpPort));

                    _virtualPortsParams.ConnectionManagers[i].Close();
                    Common.Log(string.Format("VirtualPortsControl.Stop, Close listen socket - OK"));
                }

                Common.Log(string.Format("VirtualPortsControl.Stop, Close modem, ModemParams={0}", Radiokanal.Client.Common.ModemParamsToStr(_modem.Modem.ModemParams)));
                _modem.Modem.Close();
                Common.Log(string.Format("VirtualPortsControl.Stop, Close modem - OK"));

                Common.Log(string.Format("VirtualPortsControl.Stop - OK"));
                return true;
            }
            catch (Exception exception)
            {
                Common.LogException("VirtualPortsControl.Stop", exception);
                return false;
            }
        }

        #endregion

        #region Private, Protected

        /// <summary>
        /// Keeps a reference to the caller's object rather than a copy, so PortsParams and Started
        /// changes made here are seen by the tree node. The explicit casts throw if the parent
        /// lookup returns an object of another type.
        /// </summary>
        private void Init(ref VirtualPortsParams virtualPortsParams, IUpdateParams updateParams)
        {
            _virtualPortsParams = virtualPortsParams;
            _updateParams = updateParams;

            _modem = (RadioModemParams)Common.GetParentParams(_virtualPortsParams, ItemType.RadioModem);
            _controller = (ControllerModemParams)Common.GetParentParams(_virtualPortsParams, ItemType.ControllerModem);

            SetState();
        }

        /// <summary>
        /// The buttons mirror Started, so exactly one of Start and Stop is enabled.
        /// </summary>
        private void SetState()
        {
            ShowPortsParams(_virtualPortsParams.PortsParams);
            btnStart.Enabled = !_virtualPortsParams.Started;
            btnStop.Enabled = _virtualPortsParams.Started;
        }

        /// <summary>
        /// Rebuilds every row from scratch with the columns type, line number and TCP port. A null
        /// list leaves the view empty.
        /// </summary>
        private void ShowPortsParams(List<VirtualPortParams> portsParams)
        {
            lvPorts.Items.Clear();

            if (portsParams == null)
            {
                return;
            }

            for (int i = 0; i < portsParams.Count; i++)
            {
                string[] values;

                // Only serial ports have a line number, so other types get an empty second column.
                if (portsParams[i].PortType == PortType.RS485 || portsParams[i].PortType == PortType.RS232)
                {
                    values = new[]
                        {
                            SettingsAttribute.EnumToStr(portsParams[i].PortType),
                            portsParams[i].LineNumber.ToString(),
                            portsParams[i].TcpPort.ToString(),
                        };
                }
                else
                {
                    values = new[]
                        {
                            SettingsAttribute.EnumToStr(portsParams[i].PortType),
                            string.Empty,
                            portsParams[i].TcpPort.ToString(),
                        };
                }

                ListViewItem lvi = new ListViewItem(values);
                lvPorts.Items.Add(lvi);
            }
        }

        /// <summary>
        /// Raises CorrectEvent, if it has subscribers, with the validity currently shown by the
        /// errorProvider.
        /// </summary>
        private void SetCorrect()
        {
            bool correct = Common.IsCorrect(this, errorProvider);

            if (CorrectEvent != null)
            {
                CorrectEvent(this, correct);
            }
        }

        /// <summary>
        /// Any PortType not listed leaves ProtocolType.None and version 0.
        /// </summary>
        private void GetProtocolType(VirtualPortParams portParams, out ProtocolType protocolType, out byte version)
        {
            protocolType = ProtocolType.None;
            version = 0;

            switch (portParams.PortType)
            {
                case PortType.TK16L:
                    protocolType = ProtocolType.TK16L;
                    return;
                case PortType.RemoteAdmin:
                    protocolType = ProtocolType.RemoteAdmin;
                    return;
                case PortType.Telnet:
                    protocolType = ProtocolType.Telnet;
                    return;
                case PortType.RS485:
                    protocolType = ProtocolType.RS485;
                    version = portParams.LineNumber;
                    return;
                case PortType.RS232:
                    protocolType = ProtocolType.RS232;
                    version = portParams.LineNumber;
                    return;
            }
        }

        /// <summary>
        /// Created once when the type is initialized and shared by every static ShowData call.
        /// </summary>
        private static readonly VirtualPortsControl _virtualPortsControl = new VirtualPortsControl();

        private IUpdateParams _updateParams;
        /// <summary>
        /// Starts as an empty object so SetState and the handlers have something to work on before
        /// Init replaces it.
        /// </summary>
        private VirtualPortsParams _virtualPortsParams = new VirtualPortsParams();

        /// <summary>
        /// Both stay null if Common.GetParentParams finds no such parent, which makes Start return
        /// false.
        /// </summary>
        private RadioModemParams _modem;               // Параметры радиомодема
        private ControllerModemParams _controller;     // Параметры контроллера

        #endregion

        #region Component Designer generated code

        private IContainer components;
        private ErrorProvider errorProvider;
        private ImageList imageList;
        private ToolTip toolTip;
        private GroupBox groupBox1;
        private Label label1;
        private ListView lvPorts;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
        private Button btnAddPort;
        private Button btnDeletePort;
        private Button btnStop;
        private Button btnStart;
        private ColumnHeader columnHeader3;

        /// <summary>
        /// The image keys are added in the order add, delete, play, stop, which matches the
        /// ImageIndex values 0 to 3 used by the four buttons below.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(VirtualPortsControl));
            imageList = new ImageList(components);
            errorProvider = new ErrorProvider(components);
            toolTip = new ToolTip(components);
            groupBox1 = new GroupBox();
            btnStop = new Button();
            btnStart = new Button();
            btnDeletePort = new Button();
            btnAddPort = new Button();
            lvPorts = new ListView();
            columnHeader1 = new ColumnHeader();
            columnHeader2 = new ColumnHeader();
            label1 = new Label();
            columnHeader3 = new ColumnHeader();
            ((ISupportInitialize)errorProvider).BeginInit();
            groupBox1.SuspendLayout();
            SuspendLayout();
            // 
            // imageList
            // 
            imageList.ImageStream = (ImageListStreamer)resources.GetObject("imageList.ImageStream");
            imageList.TransparentColor = Color.Magenta;
            imageList.Images.SetKeyName(0, "add_16.bmp");
            imageList.Images.SetKeyName(1, "delete_16.bmp");
            imageList.Images.SetKeyName(2, "play_16.bmp");
            imageList.Images.SetKeyName(3, "stop_16.bmp");
            // 
            // errorProvider
            // 
            errorProvider.ContainerControl = this;
            // 
            // groupBox1
            // 
            groupBox1.Controls.Add(btnStop);
            groupBox1.Controls.Add(btnStart);
            groupBox1.Controls.Add(btnDeletePort);
            groupBox1.Controls.Add(btnAddPort);
            groupBox1.Controls.Add(lvPorts);
            groupBox1.Controls.Add(label1);
            groupBox1.Location = new Point(3, 3);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new Size(437, 177);
            groupBox1.TabIndex = 1;
            groupBox1.TabStop = false;
            groupBox1.Text = "Параметры виртуальных портов";
            // 
            // btnStop
            // 
            btnStop.ImageAlign = ContentAlignment.MiddleLeft;
            btnStop.ImageIndex = 3;
            btnStop.ImageList = imageList;
            btnStop.Location = new Point(301, 126);
            btnStop.Name = "btnStop";
            btnStop.Size = new Size(90, 23);
            btnStop.TabIndex = 10;
            btnStop.Text = "Выключить";
            btnStop.TextAlign = ContentAlignment.MiddleRight;
            btnStop.UseVisualStyleBackColor = true;
            btnStop.Click += new EventHandler(btnStop_Click);
            // 
            // btnStart
            // 
            btnStart.ImageAlign = ContentAlignment.MiddleLeft;
            btnStart.ImageIndex = 2;
            btnStart.ImageList = imageList;
            btnStart.Location = new Point(301, 97);
            btnStart.Name = "btnStart";
            btnStart.Size = new Size(90, 23);
            btnStart.TabIndex = 9;
            btnStart.Text = "Включить";
            btnStart.TextAlign = ContentAlignment.MiddleRight;
            btnStart.UseVisualStyleBackColor = true;
            btnStart.Click += new EventHandler(btnStart_Click);
            // 
            // btnDeletePort
            // 
            btnDeletePort.ImageAlign = ContentAlignment.MiddleLeft;
            btnDeletePort.ImageIndex = 1;
            btnDeletePort.ImageList = imageList;
            btnDeletePort.Location = new Point(301, 68);
            btnDeletePort.Name = "btnDeletePort";
            btnDeletePort.Size = new Size(90, 23);
            btnDeletePort.TabIndex = 8;
            btnDeletePort.Text = "Удалить";
            btnDeletePort.TextAlign = ContentAlignment.MiddleRight;
            btnDeletePort.UseVisualStyleBackColor = true;
            btnDeletePort.Click += new EventHandler(btnDeletePort_Click);
            // 
            // btnAddPort
            // 
            btnAddPort.ImageAlign = ContentAlignment.MiddleLeft;
            btnAddPort.ImageIndex = 0;
            btnAddPort.ImageList = imageList;
            btnAddPort.Location = new Point(301, 39);
            btnAddPort.Name = "btnAddPort";
            btnAddPort.Size = new Size(90, 23);
            btnAddPort.TabIndex = 7;
            btnAddPort.Text = "Добавить";
            btnAddPort.TextAlign = ContentAlignment.MiddleRight;
            btnAddPort.UseVisualStyleBackColor = true;
            btnAddPort.Click += new EventHandler(btnAddPort_Click);
            // 
            // lvPorts
            // 
            lvPorts.Alignment = ListViewAlignment.Default;
            lvPorts.Columns.AddRange(new ColumnHeader[] { columnHeader1, columnHeader2, columnHeader3 });
            lvPorts.FullRowSelect = true;
            lvPorts.HideSelection = false;
            lvPorts.Location = new Point(25, 40);
            lvPorts.MultiSelect = false;
            lvPorts.Name = "lvPorts";
            lvPorts.Size = new Size(270, 110);
            lvPorts.TabIndex = 4;
            lvPorts.UseCompatibleStateImageBehavior = false;
            lvPorts.View = View.Details;
            // 
            // columnHeader1
            // 
            columnHeader1.Text = "Тип порта";
            columnHeader1.Width = 80;
            // 
            // columnHeader2
            // 
            columnHeader2.Text = "Номер линии";
            columnHeader2.Width = 80;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new Point(22, 24);
            label1.Name = "label1";
            label1.Size = new Size(40, 13);
            label1.TabIndex = 3;
            label1.Text = "Порты";
            // 
            // columnHeader3
            // 
            columnHeader3.Text = "Номер TCP порта";
            columnHeader3.Width = 105;
            // 
            // VirtualPortsControl
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(groupBox1);
            Name = "VirtualPortsControl";
            Size = new Size(500, 272);
            ((ISupportInitialize)errorProvider).EndInit();
            groupBox1.ResumeLayout(false);
            groupBox1.PerformLayout();
            ResumeLayout(false);
        }

        #endregion
    }

    /// <summary>
    /// Holds the settings node for virtual ports. Only PortsParams is saved to XML. Started and
    /// ConnectionManagers are runtime-only, so a freshly loaded object is stopped and has no
    /// managers.
    /// </summary>
    [DataAttribute]
    [ExcludeObfuscation]
    [Serializable]
    public class VirtualPortsParams : IParams, IDisposable
    {
        [System.Xml.Serialization.XmlIgnore]
        public bool Started;

        #region IParams

        /// <summary>
        /// `this` cannot be passed by ref, so it is copied into a local before calling ShowData.
        /// </summary>
        public void Show(Control ownerControl, IUpdateParams updateParams)
        {
            VirtualPortsParams virtualPortsParams = this;
            VirtualPortsControl.ShowData(ownerControl, ref virtualPortsParams, updateParams);
        }

        public string Name { get { return "Порты"; } }
        public string Tooltip { get { return "Виртуальные порты"; } }

        /// <summary>
        /// Always returns null, and any value assigned is discarded.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public System.Data.DataTable Data { get { return null; } set { } }

        bool _isParamsChange;
        public bool IsParamsChange
        {
            get { return _isParamsChange; }
            set { _isParamsChange = value; }
        }

        #endregion

        public List<VirtualPortParams> PortsParams = new List<VirtualPortParams>();

        [System.Xml.Serialization.XmlIgnore]
        public List<ConnectionManager> ConnectionManagers = new List<ConnectionManager>();

        #region IDisposable Members

        /// <summary>
        /// Disposes every stored manager but leaves the list populated and does not touch the
        /// modem.
        /// </summary>
        public void Dispose()
        {
            for (int i = 0; i < ConnectionManagers.Count; i++)
            {
                ConnectionManagers[i].Dispose();
            }
        }

        #endregion
    }
}
