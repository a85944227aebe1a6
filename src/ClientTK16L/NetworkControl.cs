/*
 * Shows the network settings of one controller and lets the user edit them, read them from the
 * device and write them back. Init binds the control to a NetworkParams object, and ShowNetwork
 * fills the name box and the interface list from it. Each selection in the list then shows that
 * interface's fields through ShowCurrentNetworkSettings. Each Validated handler checks its field,
 * writes the value straight into the bound object, marks the configuration as changed and calls
 * the optional IUpdateParams callback. The read and write buttons go through the controller's
 * ProcessProtocol. After a successful exchange they clear the change mark on the matching config
 * item.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Quarerio.Common.Shared;

namespace ClientTK16L
{
    /// <summary>
    ///  Элемент управления для отображения и редактирования сетевых параметров
    /// </summary>
    public partial class NetworkControl : UserControl
    {
        // ShowNetwork
        private delegate void ShowNetworkHandler(string controllerName, RemoteAdmin.Client.NetworkSettings[] networkSettings);

        /// <summary>
        /// One shared instance, created when the type is first used. The static ShowData moves this
        /// same object into whatever owner it is given, so its state carries over from one call to
        /// the next until Init replaces it.
        /// </summary>
        private static NetworkControl _networkControl = new NetworkControl();
        /// <summary>
        /// Resolved from the bound parameters in Init. While it is null, both the read and the
        /// write button return without doing anything.
        /// </summary>
        private ControllerBase _controller = null;
        /// <summary>
        /// The bound parameter object. Init replaces it with the caller's instance, so edits made
        /// in this control land directly in the caller's data.
        /// </summary>
        private NetworkParams _networkParams = new NetworkParams();
        /// <summary>
        /// Optional callback, run after every accepted edit and after each successful read or
        /// write. The instance ShowData passes null, so nothing is notified in that case.
        /// </summary>
        private IUpdateParams _updateParams = null;

        /// <summary>
        /// Создает экземпляр класса NetworkControl
        /// </summary>
        public NetworkControl()
        {
            // Builds the child controls and wires their event handlers, as laid out in the
            // designer part.
            InitializeComponent();
        }

        /// <summary>
        /// Отображает сетевые параметры в заданном элементе управления
        /// </summary>
        /// <param name="ownerControl"></param>
        /// <param name="networkParams"></param>
        public static void ShowData(Control ownerControl, ref NetworkParams networkParams, IUpdateParams updateParams)
        {
            // Nothing happens without both an owner and parameters. A null updateParams is
            // allowed.
            if (ownerControl == null || networkParams == null) return;
            // Any previous content of the owner is removed, so the shared control becomes its only
            // child.
            ownerControl.Controls.Clear();
            ownerControl.Controls.Add(_networkControl);
            _networkControl.Dock = DockStyle.Fill;
            _networkControl.Init(ref networkParams, updateParams);
        }

        /// <summary>
        /// Отображает сетевые параметры
        /// </summary>
        /// <param name="networkParams"></param>
        public void ShowData(ref NetworkParams networkParams)
        {
            // Binds without an update callback, so edits are stored but no listener is notified.
            Init(ref networkParams, null);
        }

        // Чтение сетевых настроек
        private void btnReadNetwork_Click(object sender, EventArgs e)
        {
            if (_controller == null) return;
            // Built once here and reused in both log lines.
            string info = string.Format("LineInfoRemoteAdmin={0}, AnswerTimeout={1}", _controller.LineInfoRemoteAdmin, _controller.AnswerTimeout);
            string controllerName = string.Empty;
            RemoteAdmin.Client.NetworkSettings[] networkSettings = null;
            Common.Log(string.Format("Чтение сетевых настроек, {0}", info));
            // On failure nothing is shown, logged or changed here.
            if (_controller.ProcessProtocol.ReadNetworkSettings(false, out controllerName, out networkSettings))
            {
                // Interfaces whose MAC is not 12 characters long get one derived from their IP.
                // This happens before display, so the UI never shows the bad value.
                CheckNetworkSettings(networkSettings);
                ShowNetwork(controllerName, networkSettings);
                Config.SaveEnabled = true;
                // The config item that owns this parameter object. Its change mark is cleared
                // because the data now matches the device.
                Item item = Common.GetChildItem(Config.Params.RootItem, _networkParams);
                Common.SetChangeParams(false, item, true);
                if (_updateParams != null) _updateParams.UpdateParams();
                Common.Log(string.Format("Чтение сетевых настроек - OK, {0}, ControllerName={1}, NetworkSettings=({2})", info, controllerName, NetworkSettingsToStr(networkSettings)));
                Common.ShowInfo("Чтение сетевых настроек - OK");
            }
        }

        // Установка сетевых настроек
        private void btnWriteNetwork_Click(object sender, EventArgs e)
        {
            if (_controller == null) return;
            // The log text is taken from the values before the confirmation dialog, so it records
            // exactly what is about to be sent.
            string info = string.Format("LineInfoRemoteAdmin={0}, AnswerTimeout={1}, ControllerName={2}, NetworkSettings=({3})",
                                        _controller.LineInfoRemoteAdmin, _controller.AnswerTimeout, _networkParams.ControllerName, NetworkSettingsToStr(_networkParams.NetworkSettings));
            bool restart = false;
            RemoteAdmin.Client.FrmSetNetworkSettings frmSetNetworkSettings = new RemoteAdmin.Client.FrmSetNetworkSettings();
            // The dialog both confirms the write and supplies the restart flag. Cancelling it
            // aborts with nothing sent.
            if (!frmSetNetworkSettings.ShowSetNetworkSettings(out restart)) return;
            Common.Log(string.Format("Установка сетевых настроек, {0}", info));
            if (_controller.ProcessProtocol.WriteNetworkSettings(_networkParams.ControllerName, _networkParams.NetworkSettings, restart, false))
            {
                Item item = Common.GetChildItem(Config.Params.RootItem, _networkParams);
                Common.SetChangeParams(false, item, true);
                // Если был изменен IP-адрес и контроллер будет перезагружаться, то меняем соответствующий параметр в конфигурации
                if (restart && _networkParams.NetworkSettings != null && _networkParams.NetworkSettings.Length > 0 && !_networkParams.NetworkSettings[0].EnableDHCP &&
                    _networkParams.NetworkSettings[0].IpAddress != null && _networkParams.NetworkSettings[0].IpAddress.Length > 0)
                {
                    // The connection is dropped first, so the next connect uses the new address
                    // written on the following line.
                    _controller.Disconnect();
                    if (_controller is ControllerParams) (_controller as ControllerParams).IPAddress = _networkParams.NetworkSettings[0].IpAddress;
                    Config.SaveEnabled = true;
                }
                if (_updateParams != null) _updateParams.UpdateParams();
                Common.Log(string.Format("Установка сетевых настроек - OK, {0}", info));
                Common.ShowInfo("Установка сетевых настроек - OK");
            }
        }

        #region Обработка событий элементов управления

        /// <summary>
        /// Shared by the DHCP and manual radio pairs and the manual-MAC button. It re-applies the
        /// enabled state of the dependent text boxes for the current user type.
        /// </summary>
        private void rbtnSettings_CheckedChanged(object sender, EventArgs e)
        {
            SetState(Config.Params.UserType);
        }

        /// <summary>
        /// Setting SelectedIndex in code also raises this event.
        /// </summary>
        private void lbxListInterfaces_SelectedIndexChanged(object sender, EventArgs e)
        {
            ShowCurrentNetworkSettings();
        }

        private void tbxControllerName_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Every key is suppressed by default. Only letters, digits, backspace, '.' and the two
            // other listed codes get through.
            e.Handled = true;
            if (char.IsLetterOrDigit(e.KeyChar) || e.KeyChar == (char)8 || e.KeyChar == (char)46 || e.KeyChar == (char)36 || e.KeyChar == (char)35) e.Handled = false;
        }

        private void tbxIpAddress_KeyPress(object sender, KeyPressEventArgs e)
        {
            e.Handled = true;
            // Digits, '.', backspace and the two other listed codes are allowed. This keeps typed
            // input close to a dotted address, but CheckIPAddress still decides validity on
            // Validated.
            if (char.IsDigit(e.KeyChar) || e.KeyChar == (char)46 || e.KeyChar == (char)8 || e.KeyChar == (char)46 || e.KeyChar == (char)36 || e.KeyChar == (char)35) e.Handled = false;
        }

        private void tbxMACAddress_KeyPress(object sender, KeyPressEventArgs e)
        {
            e.Handled = true;
            // Hex digits in either case are accepted, along with backspace, '.' and the two other
            // listed codes. The length rule is enforced later by IsCorrectMAC.
            if (char.IsDigit(e.KeyChar) || (char.ToUpper(e.KeyChar) >= 'A' && char.ToUpper(e.KeyChar) <= 'F') || e.KeyChar == (char)8 || e.KeyChar == (char)46 || e.KeyChar == (char)36 || e.KeyChar == (char)35) e.Handled = false;
        }

        private void rbtnMACFromIP_CheckedChanged(object sender, EventArgs e)
        {
            if (rbtnMACFromIP.Checked)
            {
                // Derives the MAC from the IP text currently in the box and stores it at once,
                // rather than waiting for focus to leave the MAC box.
                tbxMACAddress.Text = MACFromIP(_networkParams.NetworkSettings[0].InterfaceName, tbxIpAddress.Text);
                tbxMACAddress_Validated(null, null);
            }
            // Called in both directions, so the MAC box gets disabled when derivation is switched
            // on.
            rbtnSettings_CheckedChanged(null, null);
        }

        private void tbxControllerName_Validated(object sender, EventArgs e)
        {
            // The comparison runs before the assignment, so the change is only marked when the
            // text actually differs.
            if (_networkParams.ControllerName != tbxControllerName.Text)
            {
                Config.SaveEnabled = true;
                Common.SetChangeParams(true, _networkParams, ItemType.Network);
            }
            _networkParams.ControllerName = tbxControllerName.Text;
            if (_updateParams != null) _updateParams.UpdateParams();
        }

        /// <summary>
        /// Attached to the Validated event of both the DHCP and manual radio buttons. Only the DHCP
        /// one's Checked state is stored, because the two are mutually exclusive.
        /// </summary>
        private void rbtnEnableDHCP_Validated(object sender, EventArgs e)
        {
            RemoteAdmin.Client.NetworkSettings networkSettings;
            // With no interface selected there is nowhere to store the value, so the edit is
            // ignored.
            if (!GetCurrentNetworkSettings(out networkSettings)) return;
            if (networkSettings.EnableDHCP != rbtnEnableDHCP.Checked)
            {
                Config.SaveEnabled = true;
                Common.SetChangeParams(true, _networkParams, ItemType.Network);
            }
            networkSettings.EnableDHCP = rbtnEnableDHCP.Checked;
            if (_updateParams != null) _updateParams.UpdateParams();
        }

        private void tbxIpAddress_Validated(object sender, EventArgs e)
        {
            RemoteAdmin.Client.NetworkSettings networkSettings;
            if (!GetCurrentNetworkSettings(out networkSettings)) return;
            string error = string.Empty;
            // An empty field is accepted. The hint label on the panel says an empty field means
            // the default value.
            if (tbxIpAddress.Text.Length > 0 && !CheckIPAddress(tbxIpAddress.Text)) error = "Некорректный IP-адрес";
            errorProvider.SetError(tbxIpAddress, error);
            // Correctness is recomputed and CorrectEvent raised before the early return, so
            // listeners also hear about invalid input.
            SetCorrect();
            if (error != string.Empty) return;
            if (networkSettings.IpAddress != tbxIpAddress.Text)
            {
                Config.SaveEnabled = true;
                Common.SetChangeParams(true, _networkParams, ItemType.Network);
            }
            // The trimmed text is stored, while the change test above uses the raw text.
            networkSettings.IpAddress = tbxIpAddress.Text.Trim();
            if (rbtnMACFromIP.Checked)
            {
                tbxMACAddress.Text = MACFromIP(_networkParams.NetworkSettings[0].InterfaceName, tbxIpAddress.Text);
                tbxMACAddress_Validated(null, null);
            }
            if (_updateParams != null) _updateParams.UpdateParams();
        }

        private void tbxSubnetMask_Validated(object sender, EventArgs e)
        {
            RemoteAdmin.Client.NetworkSettings networkSettings;
            if (!GetCurrentNetworkSettings(out networkSettings)) return;
            string error = string.Empty;
            // Uses the same dotted-quad check as the IP address, including its error text.
            if (tbxSubnetMask.Text.Length > 0 && !CheckIPAddress(tbxSubnetMask.Text)) error = "Некорректный IP-адрес";
            errorProvider.SetError(tbxSubnetMask, error);
            SetCorrect();
            if (error != string.Empty) return;
            if (networkSettings.SubnetMask != tbxSubnetMask.Text)
            {
                Config.SaveEnabled = true;
                Common.SetChangeParams(true, _networkParams, ItemType.Network);
            }
            networkSettings.SubnetMask = tbxSubnetMask.Text;
            if (_updateParams != null) _updateParams.UpdateParams();
        }

        private void tbxDefaultGateway_Validated(object sender, EventArgs e)
        {
            RemoteAdmin.Client.NetworkSettings networkSettings;
            if (!GetCurrentNetworkSettings(out networkSettings)) return;
            string error = string.Empty;
            if (tbxDefaultGateway.Text.Length > 0 && !CheckIPAddress(tbxDefaultGateway.Text)) error = "Некорректный IP-адрес";
            errorProvider.SetError(tbxDefaultGateway, error);
            SetCorrect();
            if (error != string.Empty) return;
            if (networkSettings.DefaultGateway != tbxDefaultGateway.Text)
            {
                Config.SaveEnabled = true;
                Common.SetChangeParams(true, _networkParams, ItemType.Network);
            }
            networkSettings.DefaultGateway = tbxDefaultGateway.Text;
            if (_updateParams != null) _updateParams.UpdateParams();
        }

        private void tbxMACAddress_Validated(object sender, EventArgs e)
        {
            RemoteAdmin.Client.NetworkSettings networkSettings;
            if (!GetCurrentNetworkSettings(out networkSettings)) return;
            string error = string.Empty;
            // Only the length is checked here. An empty box skips the check and counts as valid.
            if (tbxMACAddress.Text.Length > 0) IsCorrectMAC(tbxMACAddress.Text, out error);
            errorProvider.SetError(tbxMACAddress, error);
            SetCorrect();
            if (error != string.Empty) return;
            if (networkSettings.MACAddress != tbxMACAddress.Text)
            {
                Config.SaveEnabled = true;
                Common.SetChangeParams(true, _networkParams, ItemType.Network);
            }
            networkSettings.MACAddress = tbxMACAddress.Text;
            if (_updateParams != null) _updateParams.UpdateParams();
        }

        private void tbxDefaultDNS_Validated(object sender, EventArgs e)
        {
            RemoteAdmin.Client.NetworkSettings networkSettings;
            if (!GetCurrentNetworkSettings(out networkSettings)) return;
            string error = string.Empty;
            if (tbxDefaultDNS.Text.Length > 0 && !CheckIPAddress(tbxDefaultDNS.Text)) error = "Некорректный IP-адрес";
            errorProvider.SetError(tbxDefaultDNS, error);
            SetCorrect();
            if (error != string.Empty) return;
            if (networkSettings.DefaultDNS != tbxDefaultDNS.Text)
            {
                Config.SaveEnabled = true;
                Common.SetChangeParams(true, _networkParams, ItemType.Network);
            }
            networkSettings.DefaultDNS = tbxDefaultDNS.Text;
            if (_updateParams != null) _updateParams.UpdateParams();
        }

        private void tbxReserveDNS_Validated(object sender, EventArgs e)
        {
            RemoteAdmin.Client.NetworkSettings networkSettings;
            if (!GetCurrentNetworkSettings(out networkSettings)) return;
            string error = string.Empty;
            if (tbxReserveDNS.Text.Length > 0 && !CheckIPAddress(tbxReserveDNS.Text)) error = "Некорректный IP-адрес";
            errorProvider.SetError(tbxReserveDNS, error);
            SetCorrect();
            if (error != string.Empty) return;
            if (networkSettings.ReserveDNS != tbxReserveDNS.Text)
            {
                Config.SaveEnabled = true;
                Common.SetChangeParams(true, _networkParams, ItemType.Network);
            }
            networkSettings.ReserveDNS = tbxReserveDNS.Text;
            if (_updateParams != null) _updateParams.UpdateParams();
        }

        #endregion

        #region События

        /// <summary>
        /// Событие об изменении состояния корректности данных
        /// </summary>
        public event CorrectEventHandler CorrectEvent;

        #endregion

        # region Вспомогательные функции

        // Проверяет корректность сетевых настроек
        private void CheckNetworkSettings(RemoteAdmin.Client.NetworkSettings[] networkSettings)
        {
            // The array is changed in place. Entries with a valid-length MAC are left alone.
            if (networkSettings == null) return;
            for (int i = 0; i < networkSettings.Length; i++)
            {
                string error = string.Empty;
                // Uses each entry's own interface name to pick the MAC prefix.
                if (!IsCorrectMAC(networkSettings[i].MACAddress, out error)) networkSettings[i].MACAddress = MACFromIP(networkSettings[i].InterfaceName, networkSettings[i].IpAddress);
            }
        }

        // Проверяет IP-адрес
        private bool CheckIPAddress(string ipAddress)
        {
            if (ipAddress == null) return false;
            string[] arr = ipAddress.Split('.');
            if (arr == null || arr.Length != 4) return false;
            int val = 0;
            for (int i = 0; i < arr.Length; i++)
            {
                if (!int.TryParse(arr[i], out val)) return false;
                if (val < 0 || val > 255) return false;
            }
            return true;
        }

        // Проверяет корректность MAC-адреса
        private bool IsCorrectMAC(string macAddress, out string error)
        {
            error = string.Empty;
            // Accepts any 12-character string, so hex content is not verified here. A null input
            // gives the same error as a wrong length.
            if (macAddress == null || macAddress.Length != 12) 
            {
                error = "Длина MAC-адреса должна быть 12 символов";
                return false;
            }
            return true;
        }

        // Перемещает курсор при нажатии Enter
        private void Control_KeyDown(object sender, KeyEventArgs e)
        {
            // Moving focus forward also fires Validated on the box being left, so Enter commits
            // the field.
            if (e.KeyCode == Keys.Enter) SelectNextControl(sender as Control, true, true, true, true);
        }

        // Устанавливает состояние (корректность настроек)
        private void SetCorrect()
        {
            // Overall state comes from Common.IsCorrect over this control and its error provider.
            // The event is raised only if someone has subscribed.
            bool correct = Common.IsCorrect(this, errorProvider);
            if (CorrectEvent != null) CorrectEvent(this, correct);
        }

        // Возвращает настройки выбранного из списка интерфейса
        bool GetCurrentNetworkSettings(out RemoteAdmin.Client.NetworkSettings networkSettings)
        {
            // A fresh object is assigned even on failure, because C# requires every out parameter
            // to be set.
            networkSettings = new RemoteAdmin.Client.NetworkSettings();
            // The list index matches the array index because ShowNetwork adds the descriptions in
            // array order.
            if (_networkParams.NetworkSettings != null && lbxListInterfaces.SelectedIndex >= 0 && lbxListInterfaces.SelectedIndex < _networkParams.NetworkSettings.Length)
            {
                networkSettings = _networkParams.NetworkSettings[lbxListInterfaces.SelectedIndex];
                return true;
            }
            return false;
        }

        // Формирует строку со значениями параметров сетевых настроек
        private string NetworkSettingsToStr(RemoteAdmin.Client.NetworkSettings[] networkSettings)
        {
            // A null array gives "[0] ". Two interfaces give "[2] " followed by both entries
            // joined with "; ".
            int count = 0;
            if (networkSettings != null) count = networkSettings.Length;
            string result = string.Format("[{0}] ", count);
            if (networkSettings != null)
            {
                for (int i = 0; i < networkSettings.Length; i++)
                {
                    if (i > 0) result += "; ";
                    result += string.Format("InterfaceName={0}, Description={1}, EnableDHCP={2}, IpAddress={3}, SubnetMask={4}, DefaultGateway={5}, MACAddress={6}, DefaultDNS={7}, ReserveDNS={8}",
                                           networkSettings[i].InterfaceName, networkSettings[i].Description, networkSettings[i].EnableDHCP, networkSettings[i].IpAddress,
                                           networkSettings[i].SubnetMask, networkSettings[i].DefaultGateway, networkSettings[i].MACAddress, networkSettings[i].DefaultDNS, networkSettings[i].ReserveDNS);
                }
            }
            return result;
        }

        // Отображает сетевые настройки выбранного интерфейса
        private void ShowCurrentNetworkSettings()
        {
            RemoteAdmin.Client.NetworkSettings networkSettings;
            // With no valid selection, for example an empty list, the three setting groups are
            // disabled but keep their old text.
            if (!GetCurrentNetworkSettings(out networkSettings))
            {
                gbxIpAddress.Enabled = false;
                gbxMACAddress.Enabled = false;
                gbxDNS.Enabled = false;
                return;
            }
            gbxIpAddress.Enabled = true;
            gbxMACAddress.Enabled = true;
            gbxDNS.Enabled = true;
            rbtnEnableDHCP.Checked = networkSettings.EnableDHCP;
            rbtnManualIP.Checked = !rbtnEnableDHCP.Checked;
            // The address fields are editable only in manual mode, matching what SetState does
            // later.
            tbxIpAddress.Enabled = rbtnManualIP.Checked;
            tbxIpAddress.Text = networkSettings.IpAddress;
            tbxSubnetMask.Enabled = rbtnManualIP.Checked;
            tbxSubnetMask.Text = networkSettings.SubnetMask;
            tbxDefaultGateway.Enabled = rbtnManualIP.Checked;
            tbxDefaultGateway.Text = networkSettings.DefaultGateway;
            // Reset first, so a null MAC or a null derived value leaves manual mode selected.
            rbtnMACFromIP.Checked = false;
            // The prefix choice depends on the first interface's name, whichever interface is
            // selected.
            string macFromIp = MACFromIP(_networkParams.NetworkSettings[0].InterfaceName, networkSettings.IpAddress);
            // Derive mode is selected when the stored MAC equals the one computed from the IP,
            // ignoring case. Setting Checked to true raises rbtnMACFromIP_CheckedChanged, which
            // reads tbxIpAddress.Text. That is why the IP box is filled before this point.
            if (macFromIp != null && networkSettings.MACAddress != null) rbtnMACFromIP.Checked = (macFromIp.ToUpper() == networkSettings.MACAddress.ToUpper());
            rbtnManualMAC.Checked = !rbtnMACFromIP.Checked;
            tbxMACAddress.Text = networkSettings.MACAddress;
            tbxDefaultDNS.Text = networkSettings.DefaultDNS;
            tbxReserveDNS.Text = networkSettings.ReserveDNS;
        }

        // Формирует MAC-адрес контроллера по умолчанию исходя из его IP-адреса
        private string MACFromIP(string interfaceName, string ipAddress)
        {
            // Either of the two listed interface names selects the alternative "0012" prefix
            // instead of "00EC".
            bool iMX28 = (interfaceName == RemoteAdmin.Client.Settings.AppParams.NetworkiMX28 || interfaceName == RemoteAdmin.Client.Settings.AppParams.NetworkiMX28_2);
            // Fallback result: the prefix followed by eight zeros. It is returned for a null IP,
            // for fewer than four parts, or when a part fails to convert.
            string macAddress = "00EC00000000";
            if (iMX28) macAddress = "001200000000";
            try
            {
                if (ipAddress == null) return macAddress;
                string[] arrAddress = ipAddress.Split('.');
                if (arrAddress == null || arrAddress.Length < 4) return macAddress;
                string cont = "00EC";
                if (iMX28) cont = "0012";
                for (int i = 0; i < 4; i++)
                    cont += Convert.ToInt32(arrAddress[i]).ToString("X2");
                // Assigned only after the loop finishes, so an exception partway through still
                // returns the fallback.
                macAddress = cont;
            }
            catch
            { }
            return macAddress;
        }

        // Устанавливает состояние
        private void SetState(UserType userType)
        {
            // May be called from another thread, so it re-invokes itself synchronously on the UI
            // thread through the SetStateHandler delegate.
            if (InvokeRequired)
            {
                SetStateHandler handler = new SetStateHandler(SetState);
                Invoke(handler, new object[] { userType });
            }
            else
            {
                btnReadNetwork.Enabled = true;
                // Reading is always allowed. Writing is allowed only for the Admin and Support
                // user types.
                btnWriteNetwork.Enabled = (userType == UserType.Admin || userType == UserType.Support);
                tbxIpAddress.Enabled = rbtnManualIP.Checked;
                tbxSubnetMask.Enabled = rbtnManualIP.Checked;
                tbxDefaultGateway.Enabled = rbtnManualIP.Checked;
                // The MAC box is editable only in manual MAC mode.
                tbxMACAddress.Enabled = rbtnManualMAC.Checked;
            }
        }

        // Отображает сетевые настройки
        private void ShowNetwork(string controllerName, RemoteAdmin.Client.NetworkSettings[] networkSettings)
        {
            // Marshals to the UI thread in the same way SetState does.
            if (InvokeRequired)
            {
                ShowNetworkHandler handler = new ShowNetworkHandler(ShowNetwork);
                Invoke(handler, new object[] { controllerName, networkSettings });
            }
            else
            {
                _networkParams.ControllerName = controllerName;
                _networkParams.NetworkSettings = networkSettings;
                // The box is cleared first, so a null name shows as empty rather than keeping the
                // old text.
                tbxControllerName.Text = string.Empty;
                if (_networkParams.ControllerName != null) tbxControllerName.Text = _networkParams.ControllerName;
                lbxListInterfaces.Items.Clear();
                if (_networkParams.NetworkSettings != null)
                {
                    for (int i = 0; i < _networkParams.NetworkSettings.Length; i++)
                        lbxListInterfaces.Items.Add(_networkParams.NetworkSettings[i].Description);
                }
                // Selecting index 0 already fires SelectedIndexChanged. The explicit call on the
                // next line covers an empty list, where no event fires and the groups must still
                // be disabled.
                if (lbxListInterfaces.Items.Count > 0) lbxListInterfaces.SelectedIndex = 0;
                ShowCurrentNetworkSettings();
            }
        }

        // Инициализирует сетевые параметры и отображает их
        private void Init(ref NetworkParams networkParams, IUpdateParams updateParams)
        {
            _networkParams = networkParams;
            _updateParams = updateParams;
            _controller = Common.GetController(_networkParams);
            // Shows the bound data, then sets the enabled states, which depend on the radio
            // buttons that ShowNetwork has just set.
            ShowNetwork(_networkParams.ControllerName, _networkParams.NetworkSettings);
            SetState(Config.Params.UserType);
        }

        #endregion

    }
}
