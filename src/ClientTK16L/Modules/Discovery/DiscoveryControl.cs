/*
 * Shows one Discovery settings object in a property grid and runs its read and write exchanges
 * with a controller. ShowData places the shared control in an owner, and Init binds it to the
 * params, their controller and an optional IUpdateParams listener. Each button sends a request,
 * registers a reply callback on the controller and starts tmTimeout. The callback, or the timer if
 * no reply comes, ends the exchange through Complete. A successful write is followed by a session
 * ID update before the exchange ends, and grid edits are copied back into the params as the user
 * makes them.
 */
using System;
using System.Windows.Forms;

using ClientTK16L.PropertyGrid;
using Quarerio.Public;
using Quarerio.DM.Discovery;
using Quarerio.Public.Exceptions;

namespace ClientTK16L.Modules.Discovery
{
    public partial class DiscoveryControl : UserControl
    {
        /// <summary>
        /// Set from the params in Init and null until then; every exchange and Complete go through
        /// it.
        /// </summary>
        private ControllerBase _controller;
        /// <summary>
        /// Init replaces this default with the caller's own object, so reads and grid edits write
        /// straight into the caller's data.
        /// </summary>
        private DiscoveryParams _discoveryParams = new DiscoveryParams();
        /// <summary>
        /// Grid-facing copy of the params: ParamsToEdit fills it and EditToParams copies it back.
        /// </summary>
        private EditDiscoveryParams _editDiscoveryParams = new EditDiscoveryParams();
        /// <summary>
        /// One shared instance serves every owner; each ShowData call re-targets it through Init.
        /// While it waits for a reply a new one is made, so the reply reaches its own params.
        /// </summary>
        private static DiscoveryControl _discoveryControl = new DiscoveryControl();
        /// <summary>
        /// Text shown once a session ID update succeeds; SessionIdUpdate sets it.
        /// </summary>
        private string _messageComplete = string.Empty;
        /// <summary>
        /// Optional listener told after each change-flag update; may be null.
        /// </summary>
        private IUpdateParams _updateParams;

        /// <summary>
        /// These delegate types let each reply callback re-invoke itself on the UI thread with the
        /// same arguments.
        /// </summary>
        private delegate void OnReadConfigHandler(TMy_Exception exc, ErrorCode errorCode, DeviceParams deviceParams);
        private delegate void OnSessionIdUpdateHandler(TMy_Exception exc, ErrorCode errorCode);
        private delegate void OnWriteConfigHandler(TMy_Exception exc, ErrorCode errorCode, Quarerio.DM.Discovery.Protocol.InitResult initResult);

        public DiscoveryControl()
        {
            InitializeComponent();

            tabControl.SelectedIndex = 0;
        }

        /// <summary>
        /// Null owner or null params are ignored. The owner's existing controls are cleared first,
        /// so only this control is shown in it.
        /// </summary>
        public static void ShowData(Control ownerControl, ref DiscoveryParams discoveryParams, IUpdateParams updateParams)
        {
            if (ownerControl == null || discoveryParams == null)
                return;

            ownerControl.Controls.Clear();
            // A running timer means an exchange is still awaiting a reply, so a fresh instance is
            // used and the pending reply keeps its own params and controller.
            if (_discoveryControl.tmTimeout.Enabled)
                _discoveryControl = new DiscoveryControl();
            ownerControl.Controls.Add(_discoveryControl);
            _discoveryControl.Dock = System.Windows.Forms.DockStyle.Fill;
            _discoveryControl.Init(ref discoveryParams, updateParams);
        }

        /// <summary>
        /// Re-binds this instance without touching any owner or the shared instance.
        /// </summary>
        public void ShowData(ref DiscoveryParams discoveryParams, IUpdateParams updateParams)
        {
            Init(ref discoveryParams, updateParams);
        }

        /// <summary>
        /// Buttons stay disabled for the whole exchange. bComplete is set only after the request is
        /// sent and the timer is armed, so any earlier return or exception runs Complete in finally
        /// and re-enables them. On success they stay disabled until OnReadConfig or the timeout
        /// runs Complete.
        /// </summary>
        private void btnReadConfig_Click(object sender, EventArgs e)
        {
            bool bComplete = false;

            try
            {
                Common.Log(string.Format("Чтение конфигурации Discovery, LineInfoTK16L={0}, AnswerTimeout={1}, MaxPortionSize={2}",
                    _controller.LineInfoTK16L, _controller.AnswerTimeout, Common.GetMaxPortionSize(_controller)));

                Common.SetEnabled(btnReadConfig, false);
                Common.SetEnabled(btnWriteConfig, false);

                // Connects only when not already connected; a failed connect returns, and finally
                // calls Complete.
                if (!_controller.Connected)
                    if (!_controller.Connect(true))
                        return;

                // The callback is registered before the request is sent, so a reply cannot arrive
                // without a handler.
                _controller.OnReadConfigDiscoveryHnd = OnReadConfig;

                if (!_controller.ClientDiscovery.ReadConfig(Common.GetMaxPortionSize(_controller)))
                {
                    Common.LogError("Ошибка чтения конфигурации Discovery");
                    return;
                }

                // Disabling and then enabling restarts the timer with the new interval, which
                // allows one second beyond the controller's answer timeout: with AnswerTimeout
                // 3000 the interval is 4000 ms.
                tmTimeout.Enabled = false;
                tmTimeout.Interval = _controller.AnswerTimeout + 1000;
                tmTimeout.Enabled = true;

                bComplete = true;
            }
            catch (Exception ex)
            {
                Common.ShowException("Чтение конфигурации Discovery", ex);
            }
            finally
            {
                if (!bComplete)
                    Complete();
            }
        }

        /// <summary>
        /// Reply to ReadConfig, which may arrive on another thread; it re-invokes itself on the UI
        /// thread. Every path, errors included, ends in Complete.
        /// </summary>
        private void OnReadConfig(TMy_Exception exc, ErrorCode errorCode, DeviceParams deviceParams)
        {
            if (InvokeRequired)
            {
                OnReadConfigHandler _delegate = new OnReadConfigHandler(OnReadConfig);
                Invoke(_delegate, new object[] { exc, errorCode, deviceParams });
                return;
            }

            try
            {
                Common.Log(string.Format("Завершение чтения конфигурации Discovery, Exception={0}, ErrorCode={1}, DevicesParams=({2})",
                    exc != null ? exc.Message : "", errorCode, Quarerio.DM.Discovery.Common.DeviceParamsToStr(deviceParams)));

                // The timeout is stopped first so it cannot also report a missing answer.
                tmTimeout.Enabled = false;

                if (exc != null)
                {
                    Common.ShowException("Чтение конфигурации Discovery", exc);
                    return;
                }

                if (errorCode != ErrorCode.OK)
                {
                    Common.LogError(string.Format("Ошибка чтения конфигурации Discovery, ErrorCode={0}", errorCode));
                    Common.ShowError(string.Format("Ошибка чтения конфигурации Discovery.\r\n {0}",
                        ErrorMessage.GetErrorMessage(errorCode)));
                    return;
                }

                // The received params are stored only after both checks pass. They then refill the
                // grid, clear the change flag and enable saving.
                _discoveryParams.DeviceParams = deviceParams;

                ShowParamsDiscovery();
                SetChangeParams(false);

                Config.SaveEnabled = true;

                Common.Log("Чтение конфигурации Discovery - ОК");
                MessageBox.Show("Чтение конфигурации Discovery - OK", "Чтение конфигурации Discovery",
                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            catch (Exception ex)
            {
                Common.ShowException("Чтение конфигурации Discovery", ex);
            }
            finally
            {
                Complete();
            }
        }

        /// <summary>
        /// Confirmation is asked before anything is disabled or sent, and cancelling leaves all
        /// state untouched. Otherwise this follows the same pattern as btnReadConfig_Click and
        /// sends the current DeviceParams.
        /// </summary>
        private void btnWriteConfig_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("Сохранить конфигурацию Discovery в TK16L ?", "Сохранение",
                MessageBoxButtons.OKCancel, MessageBoxIcon.Question) != DialogResult.OK)
                return;

            bool bComplete = false;

            try
            {
                Common.Log(string.Format("Запись конфигурации Discovery, LineInfoTK16L={0}, AnswerTimeout={1}", 
                    _controller.LineInfoTK16L, _controller.AnswerTimeout));

                Common.SetEnabled(btnReadConfig, false);
                Common.SetEnabled(btnWriteConfig, false);

                if (!_controller.Connected)
                    if (!_controller.Connect(true))
                        return;

                _controller.OnWriteConfigDiscoveryHnd = OnWriteConfig;

                if (!_controller.ClientDiscovery.WriteConfig(_discoveryParams.DeviceParams))
                {
                    Common.LogError("Ошибка записи конфигурации Discovery");
                    return;
                }

                tmTimeout.Enabled = false;
                tmTimeout.Interval = _controller.AnswerTimeout + 1000;
                tmTimeout.Enabled = true;

                bComplete = true;
            }
            catch (Exception ex)
            {
                Common.ShowException("Запись конфигурации Discovery", ex);
            }
            finally
            {
                if (!bComplete)
                    Complete();
            }
        }

        /// <summary>
        /// Unlike OnReadConfig, success here does not end the exchange: bComplete keeps Complete
        /// from running and SessionIdUpdate continues, so the handlers and the connection stay in
        /// place. An exception, an error code or a non-OK InitResult each end the exchange through
        /// finally.
        /// </summary>
        private void OnWriteConfig(TMy_Exception exc, ErrorCode errorCode, Quarerio.DM.Discovery.Protocol.InitResult initResult)
        {
            if (InvokeRequired)
            {
                OnWriteConfigHandler _delegate = new OnWriteConfigHandler(OnWriteConfig);
                Invoke(_delegate, new object[] { exc, errorCode, initResult });
                return;
            }

            bool bComplete = false;

            try
            {
                Common.Log(string.Format("Завершение записи конфигурации Discovery, Exception={0}, ErrorCode={1}, InitResultCode={2}",
                    exc != null ? exc.Message : "", errorCode, Quarerio.Common.Shared.SettingsAttribute.EnumToStr(initResult)));

                tmTimeout.Enabled = false;

                if (exc != null)
                {
                    Common.ShowException("Запись конфигурации Discovery", exc);
                    return;
                }

                if (errorCode != ErrorCode.OK)
                {
                    Common.LogError(string.Format("Ошибка записи конфигурации Discovery, ErrorCode={0}", errorCode));
                    Common.ShowError(string.Format("Ошибка записи конфигурации Discovery.\r\n {0}",
                        ErrorMessage.GetErrorMessage(errorCode)));
                    return;
                }

                // A transport-level OK is not enough; the device's InitResult must also be OK.
                if (initResult != Quarerio.DM.Discovery.Protocol.InitResult.OK)
                {
                    Common.LogError(string.Format("Ошибка записи конфигурации Discovery, InitResultCode={0}",
                        Quarerio.Common.Shared.SettingsAttribute.EnumToStr(initResult)));
                    Common.ShowError(string.Format("Ошибка записи конфигурации Discovery."));
                    return;
                }

                // The change flag is cleared before the session step, so it stays cleared even if
                // that step fails.
                SetChangeParams(false);
                bComplete = true;

                Common.Log("Запись конфигурации Discovery - ОК");

                SessionIdUpdate("Запись конфигурации Discovery - ОК");
            }
            catch (Exception ex)
            {
                Common.ShowException("Запись конфигурации Discovery", ex);
            }
            finally
            {
                if (!bComplete)
                    Complete();
            }
        }

        /// <summary>
        /// Second step after a successful write. The success text is kept for OnSessionIdUpdate to
        /// show. If the request cannot be sent, Complete ends the whole exchange here.
        /// </summary>
        private void SessionIdUpdate(string messageComplete)
        {
            bool bComplete = false;

            try
            {
                // The ID combines a fixed prefix with the local time to the millisecond.
                string sessionID = string.Format("ConfigTK16L, {0:dd.MM.yy HH:mm:ss.fff}", DateTime.Now);

                Common.Log(string.Format("Обновление идентификатора сессии, LineInfoTK16L={0}, AnswerTimeout={1}, SessionID={2}",
                    _controller.LineInfoTK16L, _controller.AnswerTimeout, sessionID));

                _messageComplete = messageComplete;

                _controller.OnUpdateSessionIDHnd = OnSessionIdUpdate;

                if (!_controller.ClientDiscovery.UpdateSessionID(sessionID))
                {
                    Common.LogError("Ошибка обновления идентификатора сессии");
                    return;
                }

                tmTimeout.Enabled = false;
                tmTimeout.Interval = _controller.AnswerTimeout + 1000;
                tmTimeout.Enabled = true;


                bComplete = true;
            }
            catch (Exception ex)
            {
                Common.ShowException("Обновление идентификатора сессии", ex);
            }
            finally
            {
                if (!bComplete)
                    Complete();
            }
        }

        /// <summary>
        /// Last step of a write. It always ends the exchange through Complete and shows the stored
        /// success text only when there is neither an exception nor an error code.
        /// </summary>
        private void OnSessionIdUpdate(TMy_Exception exc, ErrorCode errorCode)
        {
            if (InvokeRequired)
            {
                OnSessionIdUpdateHandler _delegate = new OnSessionIdUpdateHandler(OnSessionIdUpdate);
                Invoke(_delegate, new object[] { exc, errorCode });
                return;
            }

            try
            {
                Common.Log(string.Format("Завершение обновления идентификатора сессии, Exception={0}, ErrorCode={1}",
                    exc != null ? exc.Message : "", errorCode));

                tmTimeout.Enabled = false;

                if (exc != null)
                {
                    Common.ShowException("Обновление идентификатора сессии", exc);
                    return;
                }

                if (errorCode != ErrorCode.OK)
                {
                    Common.LogError(string.Format("Ошибка обновления идентификатора сессии, ErrorCode={0}", errorCode));
                    Common.ShowError(string.Format("Ошибка обновления идентификатора сессии.\r\n {0}",
                        ErrorMessage.GetErrorMessage(errorCode)));
                    return;
                }

                Common.Log("Обновление идентификатора сессии - OK");
                
                Common.ShowInfo(_messageComplete);
            }
            catch (Exception ex)
            {
                Common.ShowException("Обновление идентификатора сессии", ex);
            }
            finally
            {
                Complete();
            }
        }

        /// <summary>
        /// Fires when no reply arrived within the interval. The timer is stopped first so the error
        /// is reported once; with no controller bound, there is nothing to close.
        /// </summary>
        void tmTimeout_Tick(object sender, EventArgs e)
        {
            tmTimeout.Enabled = false;

            if (_controller == null)
                return;

            Common.ShowError("Нет ответа");

            // Complete clears the reply handlers and re-enables the buttons for the user's role.
            Complete();
        }

        /// <summary>
        /// Edits are copied back only when Common.IsValueChanged reports a real change, but the
        /// grid is refreshed in either case. Collection editors also reach this handler through
        /// NotifyCollectionEditor.
        /// </summary>
        void propsDeviceParams_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {
            if (Common.IsValueChanged(e))
            {
                EditToParams(_editDiscoveryParams, ref _discoveryParams);
                SetChangeParams(true);
                Config.SaveEnabled = true;
            }

            propsDeviceParams.Refresh();
        }

        /// <summary>
        /// Records the flag through Common and then notifies the listener, if one is set.
        /// </summary>
        private void SetChangeParams(bool isChange)
        {
            Common.SetChangeParams(isChange, _discoveryParams, ItemType.Discovery);

            if (_updateParams != null)
                _updateParams.UpdateParams();
        }

        /// <summary>
        /// Rebuilds the edit copy and rebinds the grid. The collection-editor handler is static and
        /// is assigned rather than added, so collection edits go to the most recently shown
        /// control.
        /// </summary>
        private void ShowParamsDiscovery()
        {
            ParamsToEdit(_discoveryParams, ref _editDiscoveryParams);
            NotifyCollectionEditor.PropertyValueChanged = new PropertyValueChangedEventHandler(propsDeviceParams_PropertyValueChanged);
            propsDeviceParams.SelectedObject = _editDiscoveryParams;
        }

        void ParamsToEdit(DiscoveryParams discoveryParams, ref EditDiscoveryParams editDiscoveryParams)
        {
            editDiscoveryParams.DiscoveryType = discoveryParams.DeviceParams.DiscoveryType;

            editDiscoveryParams.ServerParams.TcpPort = discoveryParams.DeviceParams.ServerParams.TcpPort;
            editDiscoveryParams.ServerParams.SendState = discoveryParams.DeviceParams.ServerParams.SendState;

            editDiscoveryParams.ClientParams.IpAddress = discoveryParams.DeviceParams.ClientParams.IpAddress;
            editDiscoveryParams.ClientParams.TcpPort = discoveryParams.DeviceParams.ClientParams.TcpPort;
            editDiscoveryParams.ClientParams.SendState = discoveryParams.DeviceParams.ClientParams.SendState;

            // The list is cleared first because _editDiscoveryParams is reused across Init calls,
            // and entries from earlier params must not remain.
            editDiscoveryParams.TKStaticParams.Clear();

            for (int i = 0; i < Quarerio.Common.Shared.DataUtils.Length(discoveryParams.DeviceParams.TKStaticList); i++)
            {
                EditDiscoveryParams.EditStaticTKParams par = new EditDiscoveryParams.EditStaticTKParams
                {
                    IpAddress = discoveryParams.DeviceParams.TKStaticList[i].IpAddress,
                    TcpPort = discoveryParams.DeviceParams.TKStaticList[i].TcpPort
                };

                editDiscoveryParams.TKStaticParams.Add(par);
            }
        }

        /// <summary>
        /// Inverse of ParamsToEdit. The static list is replaced by a new array sized to the edited
        /// list, so three edited entries give a three-element array and an empty list gives an
        /// empty array.
        /// </summary>
        void EditToParams(EditDiscoveryParams editDiscoveryParams, ref DiscoveryParams discoveryParams)
        {
            discoveryParams.DeviceParams.DiscoveryType = editDiscoveryParams.DiscoveryType;

            discoveryParams.DeviceParams.ServerParams.TcpPort = editDiscoveryParams.ServerParams.TcpPort;
            discoveryParams.DeviceParams.ServerParams.SendState = editDiscoveryParams.ServerParams.SendState;

            discoveryParams.DeviceParams.ClientParams.IpAddress = editDiscoveryParams.ClientParams.IpAddress;
            discoveryParams.DeviceParams.ClientParams.TcpPort = editDiscoveryParams.ClientParams.TcpPort;
            discoveryParams.DeviceParams.ClientParams.SendState = editDiscoveryParams.ClientParams.SendState;

            discoveryParams.DeviceParams.TKStaticList = new Quarerio.DM.Discovery.Protocol.TKStaticParams[editDiscoveryParams.TKStaticParams.Count];

            for (int i = 0; i < discoveryParams.DeviceParams.TKStaticList.Length; i++)
            {
                discoveryParams.DeviceParams.TKStaticList[i] = new Quarerio.DM.Discovery.Protocol.TKStaticParams
                {
                    IpAddress = editDiscoveryParams.TKStaticParams[i].IpAddress,
                    TcpPort = editDiscoveryParams.TKStaticParams[i].TcpPort
                };
            }
        }

        /// <summary>
        /// Read is always allowed; write is allowed only for Admin or Support users.
        /// </summary>
        private void SetState()
        {
            Quarerio.Common.Shared.UserType userType = Config.Params.UserType;

            btnReadConfig.Enabled = true;

            btnWriteConfig.Enabled = userType == Quarerio.Common.Shared.UserType.Admin ||
                userType == Quarerio.Common.Shared.UserType.Support;
        }

        /// <summary>
        /// Ends any exchange: restores the buttons and drops all three reply handlers. It
        /// disconnects only when the manager is connected and no other work is running, so other
        /// work in progress keeps its connection.
        /// </summary>
        private void Complete()
        {
            SetState();

            _controller.OnReadConfigDiscoveryHnd = null;
            _controller.OnWriteConfigDiscoveryHnd = null;
            _controller.OnUpdateSessionIDHnd = null;

            if (_controller.ClientManager.Connected && !_controller.ClientManager.IsAnyWorkInProcess)
                _controller.Disconnect();
        }

        /// <summary>
        /// Binds to the caller's params object itself, not a copy, and looks up the controller from
        /// those params.
        /// </summary>
        private void Init(ref DiscoveryParams discoveryParams, IUpdateParams updateParams)
        {
            _discoveryParams = discoveryParams;
            _updateParams = updateParams;
            _controller = Common.GetController(_discoveryParams);

            ShowParamsDiscovery();
            SetState();
        }
    }
}
