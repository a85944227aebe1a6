using System;
using System.Data;
using System.Windows.Forms;
using System.Xml.Serialization;
using Quarerio.Common.Shared;
using Quarerio.Energy.TkClient;
using RemoteAdmin.Client;
using Radiokanal.Client;

namespace ClientTK16L
{
    /// <summary>
    /// Параметры контроллера, доступного через радиомодем. Связь идет через радиомодем
    /// родительского элемента по адресу контроллера в радиосети (NumberTK, PathToTK).
    /// </summary>
    [Serializable]
    [ExcludeObfuscation]
    [Data]
    public class ControllerModemParams : ControllerBase, IParams
    {
        /// <summary>
        /// Номер контроллера в радиосети
        /// </summary>
        public byte NumberTK;

        /// <summary>
        /// Маршрут до контроллера (номера ретрансляторов)
        /// </summary>
        public byte[] PathToTK = new byte[0];

        private bool _isParamsChange;

        /// <summary>
        /// Каналы связи через радиомодем с ТК16Л и с RemoteAdmin
        /// </summary>
        private ModemTransfer _transferTK16L;
        private ModemTransfer _transferRemoteAdmin;

        #region IParams

        public void Show(Control ownerControl, IUpdateParams updateParams)
        {
            // A local copy is needed because this cannot be passed by ref.
            ControllerModemParams controllerModemParams = this;
            // If ShowData assigns a different object to the ref argument, only the local variable
            // changes and this instance stays where it is.
            ControllerModemControl.ShowData(ownerControl, ref controllerModemParams, updateParams);
        }

        public string Name
        {
            get
            {
                // A non-empty Header takes precedence. Otherwise the name is built from the radio
                // address, so NumberTK 5 gives "ТК 5".
                if (!string.IsNullOrEmpty(Header)) return Header;
                return string.Format("ТК {0}", NumberTK);
            }
        }

        public string Tooltip
        {
            get { return string.Format("Контроллер {0} (радиомодем)", NumberTK); }
        }

        [XmlIgnore]
        public DataTable Data
        {
            // This element has no table data. The getter always returns null and assignments are
            // ignored.
            get { return null; }
            set { }
        }

        public bool IsParamsChange
        {
            get { return _isParamsChange; }
            set { _isParamsChange = value; }
        }

        #endregion

        #region ControllerBase

        [XmlIgnore]
        public override ProcessProtocol ProcessProtocol
        {
            get
            {
                // Each read re-checks the channel, so a changed modem or address is picked up
                // before the protocol object is returned.
                InitRemoteAdmin();
                return _processProtocol;
            }
        }

        [XmlIgnore]
        public override TK16ClientModuleManager ClientManager
        {
            get
            {
                InitManager();
                return _clientManager;
            }
        }

        [XmlIgnore]
        public override string LineInfoTK16L
        {
            get
            {
                InitManager();
                // Returns empty text when no parent radio modem was found and no channel was ever
                // built.
                return _transferTK16L == null ? string.Empty : _transferTK16L.LineInfo;
            }
        }

        [XmlIgnore]
        public override string LineInfoRemoteAdmin
        {
            get
            {
                InitRemoteAdmin();
                return _transferRemoteAdmin == null ? string.Empty : _transferRemoteAdmin.LineInfo;
            }
        }

        public override bool Connect(bool showMessage)
        {
            // Runs first so that a changed modem, address or timeout replaces the manager before
            // Connected is tested against it.
            InitManager();
            if (Connected)
                return true;
            if (_clientEnergy == null)
            {
                Common.ShowError(Main.This, string.Format("Не найден радиомодем контроллера {0}", NumberTK), showMessage);
                return false;
            }
            string point = string.Format("NumberTK={0}, AnswerTimeout={1}", NumberTK, AnswerTimeout);
            // Reset before connecting so that a signal left from an earlier attempt cannot end the
            // wait below early.
            _waitConnect.Reset();
            Common.Log(string.Format("Connect, {0}", point));
            if (!_clientEnergy.Connect(Common.TkClientServerId, Config.Params.Password))
            {
                Common.ShowError(Main.This, string.Format("Ошибка подключения, {0}", point), showMessage);
                return false;
            }
            // AnswerTimeout is used as milliseconds here.
            if (!_waitConnect.WaitOne(AnswerTimeout, false))
            {
                Common.ShowError(Main.This, string.Format("Таймаут ответа при подключении, {0}", point), showMessage);
                return false;
            }
            // The wait can end with an error recorded instead of success. The link is then closed
            // before failure is reported.
            if (_lastException != null)
            {
                Common.ShowException(Main.This, string.Format("Подключение, {0}", point), _lastException, showMessage);
                _clientEnergy.Disconnect();
                return false;
            }
            // The password is stored only after full success. Connected compares it with the
            // configured password, so changing the password makes the controller read as
            // disconnected.
            _password = Config.Params.Password;
            Common.Log(string.Format("Connect - OK, {0}", point));
            return true;
        }

        public override void Disconnect()
        {
            // Does nothing unless both the manager and the energy client exist.
            if (_clientManager != null && _clientEnergy != null)
            {
                _clientEnergy.Disconnect();
                Common.Log(string.Format("Disconnect - OK, LineInfo={0}", _clientManager.LineInfo));
            }
        }

        public override bool Connected
        {
            get { return _clientManager != null && _clientManager.Connected && _password == Config.Params.Password; }
        }

        public override void Dispose()
        {
            // Disposes the two radio channels built by this class before base.Dispose runs.
            if (_transferRemoteAdmin != null) _transferRemoteAdmin.Dispose();
            if (_transferTK16L != null) _transferTK16L.Dispose();
            base.Dispose();
        }

        #endregion

        /// <summary>
        /// Радиомодем, через который доступен контроллер (родительский элемент дерева)
        /// </summary>
        private Radiokanal.Client.Modem GetModem()
        {
            // Null when the element has no radio-modem ancestor, or when that ancestor is of
            // another params type.
            RadioModemParams radioModem = Common.GetParentParams(this, ItemType.RadioModem) as RadioModemParams;
            return radioModem == null ? null : radioModem.Modem;
        }

        private Radiokanal.Client.LineParams GetLineParams(Radiokanal.Protocol.ProtocolType protocolType)
        {
            Radiokanal.Client.LineParams lineParams = new Radiokanal.Client.LineParams();
            lineParams.NumberTK = NumberTK;
            lineParams.PathToTK = PathToTK;
            lineParams.ProtocolType = protocolType;
            return lineParams;
        }

        /// <summary>
        /// The channel is rebuilt when the modem, the address or the timeout changed.
        /// </summary>
        protected override bool InitManager()
        {
            Radiokanal.Client.Modem modem = GetModem();
            // Without a parent radio modem nothing is built or replaced, and false is returned.
            if (modem == null) return false;
            // PathToTK is compared by reference, so assigning a new array rebuilds the channel
            // even if its bytes are equal. Returns the result of base.InitManager only after a
            // rebuild, and false otherwise.
            if (_clientManager == null || _transferTK16L == null || _transferTK16L.Modem != modem ||
                _transferTK16L.LineParams.NumberTK != NumberTK || _transferTK16L.LineParams.PathToTK != PathToTK ||
                _clientManager.Timeout != AnswerTimeout)
            {
                // The manager is disposed before the transfer it was created on.
                if (_clientManager != null) _clientManager.Dispose();
                if (_transferTK16L != null) _transferTK16L.Dispose();
                _transferTK16L = new ModemTransfer(modem, GetLineParams(Radiokanal.Protocol.ProtocolType.TK16L));
                _clientManager = new TK16ClientModuleManager(_transferTK16L, (uint)AnswerTimeout);
                return base.InitManager();
            }
            return false;
        }

        private void InitRemoteAdmin()
        {
            Radiokanal.Client.Modem modem = GetModem();
            if (modem == null) return;
            // Unlike InitManager, this check does not include AnswerTimeout, because
            // ProcessProtocol is not given a timeout here.
            if (_processProtocol == null || _transferRemoteAdmin == null || _transferRemoteAdmin.Modem != modem ||
                _transferRemoteAdmin.LineParams.NumberTK != NumberTK || _transferRemoteAdmin.LineParams.PathToTK != PathToTK)
            {
                if (_processProtocol != null) _processProtocol.Dispose();
                if (_transferRemoteAdmin != null) _transferRemoteAdmin.Dispose();
                _transferRemoteAdmin = new ModemTransfer(modem, GetLineParams(Radiokanal.Protocol.ProtocolType.RemoteAdmin));
                _processProtocol = new ProcessProtocol(_transferRemoteAdmin, GetPassword);
            }
        }
    }
}
