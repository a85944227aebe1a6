/*
 * Holds a TK16L controller's connection settings and builds its communication channels on demand.
 * The channels are a socket for RemoteAdmin, and either a socket or a GSM modem for TK16L, chosen
 * by whether IPAddress looks like a phone number. Property getters and Connect call InitManager or
 * InitRemoteAdmin first, so channels are recreated whenever the address, port or timeout has
 * changed since the last build. The modem lives in a static field shared by every instance, and
 * each instance keeps its own reference to tell when another instance has replaced it. Connect
 * validates the reply from the controller, including its protocol version and the metrology fields
 * in its info string.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Threading;
using Quarerio.Common.Shared;
using RemoteAdmin.Client;
using RemoteAdmin.Shared;
using ClientTK16L.Properties;
using Quarerio.Energy.TkClient;
using DataCollect.Public;

namespace ClientTK16L
{
	/// <summary>
	/// Класс параметров модели контроллера
	/// </summary>
	[Serializable]
	[ExcludeObfuscation]
	[Data]
	public class ControllerParams : ControllerBase, IParams
	{


        #region Объявление переменных

        /// <summary>
        /// GSM Modem
        /// </summary>
		[XmlIgnore]
		public static GSMTransfer GSMTranster;

		/// <summary>
		/// The modem this controller's manager was built on, null for an IP address
		/// </summary>
		private GSMTransfer _gsmTransfer;

        /// <summary>
        /// Кеширование при записи не нужно
        /// </summary>
		private bool _isParamsChange;

        /// <summary>
        /// IP адрес контроллера
        /// </summary>
		public string IPAddress = "192.168.0.123";

        /// <summary>
        /// Порт для соединения с ТК16Л
        /// </summary>
		public int PortTK16L = 4660;

        /// <summary>
        /// Порт для соединения с RemoteAdmin
        /// </summary>
		public int PortRemoteAdmin = 3100;

        /// <summary>
        /// Канал связи с RemoteAdmin
        /// </summary>
		private SocketTransfer _transferRemoteAdmin;

        /// <summary>
        /// Канал связи с ТК16Л
        /// </summary>
		private SocketTransfer _transferTK16L;

        #endregion


        #region Реализация интерфейса IParams

        #region Реализация IDisposable

        /// <summary>
        /// Освобождение используемых ресурсов
        /// </summary>
		public override void Dispose()
		{
			if (_transferRemoteAdmin != null)
			{
				_transferRemoteAdmin.Dispose();
			}
			if (_transferTK16L != null)
			{
				_transferTK16L.Dispose();
			}
			// The modem is static, so this disconnects the modem shared by all instances; the
			// field itself is left set.
			if (GSMTranster != null)
			{
				GSMTranster.Disconnect();
			}
			base.Dispose();
		}

		#endregion

		#region Реализация интерфейса IParams

		/// <summary>
		/// Отображение объекта на контроле
		/// </summary>
		/// <param name="ownerControl">Контрол родитель</param>
		/// <param name="updateParams">Интерфейс для обновления списка параметров</param>
		public void Show(Control ownerControl, IUpdateParams updateParams)
		{
			// ShowData takes its argument by ref, and this cannot be passed by ref, so a local
			// copy of the reference is passed instead.
			ControllerParams Params = this;
			ControllerControl.ShowData(ownerControl, ref Params, updateParams);
		}

		#endregion

		#endregion

		#region Свойства

		#region IParams

		public string Name
		{
			get
			{
				// The header is used as the display name when it is set; otherwise the address, or
				// a phone number in modem mode, is shown.
				if (!string.IsNullOrEmpty(Header)) return Header;
				return IPAddress;
			}
		}

		public string Tooltip
		{
			get
			{
				return string.Format("Контроллер {0}", IPAddress);
			}
		}

		#endregion IParams

		[XmlIgnore]
		public DataTable Data
		{
			// Always null, and the setter discards the value, so this model carries no table data.
			get { return null; }
			set { }
		}

		/// <summary>
		/// Кеширование не нужно
		/// </summary>
		public bool IsParamsChange
		{
			get { return _isParamsChange; }
			set { _isParamsChange = value; }
		}
			
		[XmlIgnore]
		public override ProcessProtocol ProcessProtocol
		{
			get
			{
				// Lazily builds or rebuilds the RemoteAdmin channel so callers always get a
				// protocol bound to the current address and port.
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
				// In modem mode the line is identified by the modem's phone number rather than by
				// the socket's line info.
				if (GSMTranster != null)
				{
					return GSMTranster.PhoneNumber;
				}
				return _transferTK16L.LineInfo;
			}
		}

		[XmlIgnore]
		public override string LineInfoRemoteAdmin
		{
			get
			{
				InitRemoteAdmin();
				return _transferRemoteAdmin.LineInfo;
			}
		}

		#endregion

        #region Методы

        /// <summary>
        /// Создание соединения с контроллером
        /// </summary>
        /// <param name="showMessage">Вывод сообщений на экран</param>
        /// <returns>Результат выполнения</returns>
		public override bool Connect(bool showMessage)
		{
			// InitManager runs first so the Connected check below sees a manager built for the
			// current settings.
			InitManager();
			if (Connected)
				return true;

			// Reaching here while the client is still connected means the stored password no
			// longer matches the config, so the old session is dropped before logging in again.
			if (_clientEnergy.Connected)
			{
				_clientEnergy.Disconnect();
			}

			var point = string.Format("IP={0}, Port={1}, AnswerTimeout={2}",
										IPAddress, PortTK16L, AnswerTimeout);
			// Cleared before connecting so a signal left over from an earlier attempt cannot end
			// the wait below early.
			_waitConnect.Reset();

			Common.Log(string.Format("Connect, {0}", point));
			if (!_clientEnergy.Connect(Common.TkClientServerId, Config.Params.Password))
			{
				Common.ShowError(Main.This, string.Format("Ошибка подключения, {0}", point), showMessage);
				return false;
			}

			// The wait is in milliseconds.
			if (!_waitConnect.WaitOne(AnswerTimeout, false))
			{
				Common.ShowError(Main.This, string.Format("Таймаут ответа при подключении, {0}", point), showMessage);
				return false;
			}

			if (_lastException != null)
			{
                // Error code 7007 is reported as a wrong password; any other error is shown as a
                // general connection failure.
                if (_lastException.ErrorCode == 7007)
                    Common.ShowError(string.Format("Некорректный пароль"));
                else
				Common.ShowException(Main.This, string.Format("Подключение, {0}", point), _lastException, showMessage);
				_clientEnergy.Disconnect();
				return false;
			}

			// Protocol versions below 0x105 are refused, and the client is disconnected so no
			// half-open session remains.
			if (_protocolVersion < 0x105)
			{
				Common.ShowError(string.Format("Не поддерживается работа с версией протокола ниже {0}, {1}", GetProtocolVersion(0x105), point));
				_clientEnergy.Disconnect();
				return false;
			}

			if (!ProcessProtocolInfo(_protocolInfo))
			{
				_clientEnergy.Disconnect();
				return false;
			}
			// Recording the password only after every check passes keeps Connected false until a
			// fully validated connection exists.
			_password = Config.Params.Password;
			Common.Log(string.Format("Connect - OK, {0}", point));
			return true;
		}

		/// <summary>
		/// Отключение
		/// </summary>
		public override void Disconnect()
		{
			// In modem mode the energy client is left connected, because the modem channel is
			// handled by GoToDialUp and InitManager.
			if (_clientManager != null && _clientEnergy != null && GSMTranster == null)
			{
				_clientEnergy.Disconnect();
				Common.Log(string.Format("Disconnect - OK, LineInfo={0}", _clientManager.LineInfo));
			}
		}

		/// <summary>
		/// Признак наличия соединения с контроллером
		/// </summary>
		public override bool Connected
		{
			get
			{
				// Comparing against the configured password makes a password change in the config
				// count as disconnected, which forces Connect to log in again.
				if (_clientManager != null && _clientManager.Connected && _password == Config.Params.Password)
					return true;
				return false;
			}
		}


		#region Переход на дозвон
		/// <summary>
		/// дозвон
		/// </summary>
		/// <param name="errMsg">сообщение об ошибке</param>
		/// <returns>1-успешно</returns>
		public override bool GoToDialUp(out string errMsg)
		{
			errMsg = string.Empty;
			InitManager();
			// With an IP address there is no modem to switch, so the call counts as a success.
			if (GSMTranster == null)
				return true;
			try
			{
				// Any open modem session is closed first, and errors are ignored so that a modem
				// that was never open does not block the reconnect.
				GSMTranster.Disconnect();
			}
			catch
			{
			}
			try
			{
				GSMTranster.Connect();
				Thread.Sleep(2000);
				var buf = System.Text.Encoding.ASCII.GetBytes("GO DIALUP180");
				var f = false;
				// The command is sent at most twice; each attempt waits up to 7 × 1000 = 7000 for
				// a reply and stops as soon as the reply text contains "OK" past its first
				// character.
				for (var i = 0; i < 2; i++)
				{
					GSMTranster.Write(buf, 0, buf.Length);
					var readbuf = GSMTranster.Read(7 * 1000);
					if (readbuf != null && readbuf.Length > 0)
					{
						if (System.Text.Encoding.ASCII.GetString(readbuf).IndexOf("OK", StringComparison.Ordinal) > 0)
						{
							f = true;
							break;
						}
					}
				}
				return f;
			}
			catch (Exception exc)
			{
				errMsg = exc.Message;
				return false;
			}
			finally
			{
				try
				{
					// The modem is always disconnected afterwards, whether the command succeeded,
					// failed or threw, and errors from disconnecting are swallowed.
					GSMTranster.Disconnect();
				}
				catch
				{
				}
			}
		}
		#endregion



        #endregion

        private bool ProcessProtocolInfo(string protocolInfo)
		{
			// A missing info string is not an error, so the connection is accepted with no version
			// details.
			if (protocolInfo == null)
				return true;

			bool resProcess = true;

			// версия ПО, например APP_2.73.620.0
			_versionBSP = string.Empty;
			// When the string is not empty but has no BSP token, the whole string is taken as the
			// version.
			if (protocolInfo.Length > 0 && !GetParamValue(protocolInfo, "BSP", out _versionBSP))
				_versionBSP = protocolInfo;

			// серийный номер, например, 12370304
			GetParamValue(protocolInfo, "SERIAL_NUMBER", out _serialNumber);

			string ver;
			string sts;
			// The metrology status is judged only when both the version and the status are
			// present; 0 accepts the version, 1 and 2 fail the connection, and any other or
			// unparsable value is ignored.
			if (GetParamValue(protocolInfo, "METROLOGY_VER", out ver) && GetParamValue(protocolInfo, "METROLOGY_STS", out sts))
			{
                int iSts;
                if (int.TryParse(sts, out iSts))
                {
                    if (iSts == 0)
                    {
                        Common.Log(string.Format("Контрольная сумма метрологически значимой части ПО {0} верна", ver));
                        _metrologyVersion = ver;
                    }
                    else if (iSts == 1)
                    {
                        Common.ShowError(string.Format("Контрольная сумма метрологически значимой части ПО {0} неверна.\r\nОбновите ПО.", ver));
                        resProcess = false;
                    }
                    else if (iSts == 2)
                    {
                        Common.ShowError("Отсутствует метрологически значимая часть ПО.\r\nОбновите ПО.");
                        resProcess = false;
                    }
                }
			}
            Common.Log(protocolInfo);
            string platform;
            int iplatform;
            if (GetParamValue(protocolInfo, "PLATFORM_TYPE", out platform) && int.TryParse(platform, out iplatform))
            {			
                Common.Log(string.Format("Программное обеспечение: {0}", iplatform));
                // The numeric platform type is cast to the ProgramVersion enum and turned into its
                // display text.
                _programVersion = string.Format("{0} ПО", SettingsAttribute.EnumToStr((ProgramVersion)iplatform));
            }

            string md5;
            if (GetParamValue(protocolInfo, "MD5", out md5))
            {
                Common.Log(string.Format("MD5  метрологически значимой части ПО {0}", md5));
                _metrologyMD5 = md5;
            }
			return resProcess;
		}

		private bool GetParamValue(string listParams, string paramName, out string paramValue)
		{
			paramValue = string.Empty;
			if (listParams == null)
				return false;

			// Values are written as NAME(value); for "BSP(APP_2.73) SERIAL_NUMBER(12370304)" with
			// name SERIAL_NUMBER, the search finds "SERIAL_NUMBER(" and returns the text up to the
			// next ')', which is "12370304".
			string findName = string.Format("{0}(", paramName);
			int startPos = listParams.IndexOf(findName, StringComparison.InvariantCulture);
			if (startPos == -1)
				return false;

			startPos += findName.Length;
			// An opening token with no closing parenthesis counts as not found, and the value
			// stays empty.
			int endPos = listParams.IndexOf(')', startPos);
			if (endPos == -1)
				return false;

			paramValue = listParams.Substring(startPos, endPos - startPos);

			return true;
		}

		private void InitRemoteAdmin()
		{
			// Rebuilt only when nothing exists yet or the address or port has changed, so repeated
			// getter calls reuse the same channel.
			if (_processProtocol == null ||
				_transferRemoteAdmin == null || _transferRemoteAdmin.IpAddress != IPAddress || _transferRemoteAdmin.Port != PortRemoteAdmin)
			{
				// The old protocol is disposed before its transfer, because the protocol was built
				// on that transfer.
				if (_processProtocol != null)
				{
					_processProtocol.Dispose();
				}
				if (_transferRemoteAdmin != null)
				{
					_transferRemoteAdmin.Dispose();
				}
				
				_transferRemoteAdmin = new SocketTransfer(IPAddress, PortRemoteAdmin);
				_processProtocol = new ProcessProtocol(_transferRemoteAdmin, GetPassword);
			}
		}

		/// <summary>
		/// Инициализация менеджера
		/// </summary>
		/// <returns>Результат выполнения</returns>
		protected override bool InitManager()
		{
			// Rebuilds the channel only when the address, port or timeout changed, or another
			// controller replaced or dropped the modem this one used. It returns
			// false when nothing was rebuilt.
			if (_clientManager == null ||
				_transferTK16L == null || _transferTK16L.IpAddress != IPAddress || _transferTK16L.Port != PortTK16L || _clientManager.Timeout != AnswerTimeout || (_gsmTransfer != null && _gsmTransfer != GSMTranster))
			{
				if (_clientManager != null)
				{
					_clientManager.Dispose();
				}
				if (_transferTK16L != null)
				{
					_transferTK16L.Dispose();
				}
				// Any shared modem is dropped before the rebuild, so the static field never points
				// at a modem that belongs to a discarded manager.
				if (GSMTranster != null)
				{
					GSMTranster.Disconnect();
					GSMTranster = null;
				}
				
				// The socket is created even in modem mode, because the rebuild check above
				// compares against its address and port.
				_transferTK16L = new SocketTransfer(IPAddress, PortTK16L);

			    // A value of 11 or 12 characters, starting with '+' or '8' and containing no dot,
			    // is treated as a phone number to dial through the modem, not as an IP address.
			    if (!string.IsNullOrEmpty(IPAddress) && (IPAddress.Length == 11 || IPAddress.Length == 12) && (IPAddress[0] == '+' || IPAddress[0] == '8') && !IPAddress.Contains("."))
			    {
			        // The configured port gets the "\\.\" device prefix when it lacks one, so
			        // COM12 becomes \\.\COM12.
			        GSMTranster = new GSMTransfer(IPAddress,
			                                      Config.Params.ModemPort.Contains("\\\\.\\")
			                                          ? Config.Params.ModemPort
			                                          : "\\\\.\\" + Config.Params.ModemPort,
			                                      Config.Params.ModemSpeed);
			        _clientManager = new TK16ClientModuleManager(GSMTranster, (uint) AnswerTimeout);
			    }
			    else
			        _clientManager = new TK16ClientModuleManager(_transferTK16L, (uint)AnswerTimeout);
				// Records which modem this manager uses (null for a socket) so that a later call
				// can see another instance replaced the static modem.
				_gsmTransfer = GSMTranster;
				return base.InitManager();
			}
			return false;
		}
	}
}
