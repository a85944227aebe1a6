/*
 * Shows a remote controller's GSM/GPRS/VPN connection state and modem signal level in two property
 * grids. One static instance is shared: the static ShowData empties the owner control, docks that
 * instance in it and calls Init. Init takes the caller's ModemParams, gets the controller for it
 * through Common.GetController, and redraws both grids from the state already cached there. The
 * state button reads a fixed list of registry values through the controller protocol, parses them
 * in GetStateConnection and stores the result in the shared ModemParams. The level button repeats
 * that state read as a check, then raises an event on the controller and waits for the
 * signal-level values, which GetParamValue matches to their names by array index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using RemoteAdmin.Protocol;
using ClientTK16L.PropertyGrid;
using tsetup.RAS_v2;

namespace ClientTK16L
{
  // контроллер котрый отображает состояние модема
  public partial class ModemControl : UserControl
  {
    /// <summary>
    /// Every static ShowData call re-adds this same instance, so its grids and fields carry over
    /// from one display to the next.
    /// </summary>
    static ModemControl _timeControl = new ModemControl();

    /// <summary>
    /// Init replaces this with the caller's object, so whatever the buttons read is written into
    /// the caller's ModemParams.
    /// </summary>
    private ModemParams _modemParams = new ModemParams();
    /// <summary>
    /// Assigned only in Init; both button handlers use it, so Init must run before a button is
    /// pressed.
    /// </summary>
    private ControllerBase _controller;
    /// <summary>
    /// A fixed en-US culture for parsing controller timestamps, so the result does not depend on
    /// the PC's regional settings.
    /// </summary>
    static IFormatProvider _culture = new System.Globalization.CultureInfo("en-US", true);
    /// <summary>
    /// Milliseconds to wait for the signal-level event result: 60 * 1000 = 60000, one minute.
    /// </summary>
    int _timeoutReadSignal = 60 * 1000;

    public ModemControl()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Отображает параметры подключения
    /// </summary>
    /// <param name="ownerControl"></param>
    /// <param name="modemParams"></param>
    public static void ShowData(Control ownerControl, ref ModemParams modemParams)
    {
      // With a null owner or null params nothing happens and the owner keeps its current content.
      if (ownerControl == null || modemParams == null)
        return;

      // Adding the shared instance to a new owner also takes it out of its previous parent.
      ownerControl.Controls.Clear();
      ownerControl.Controls.Add(_timeControl);
      _timeControl.Dock = DockStyle.Fill;
      _timeControl.Init(ref modemParams);
    }

    /// <summary>
    /// Отображает параметры подключения
    /// </summary>
    /// <param name="modemParams"></param>
    public void ShowData( ref ModemParams modemParams )
    {
      // For callers that have already placed this instance; it only rebinds the data and redraws.
      this.Init( ref modemParams );
    }

    // чтение текущего состояния подключения
    private void btnReadState_Click( object sender, EventArgs e )
    {
      // Used as the log prefix, the dialog header and the success message.
      string msgError = "Чтение текущего состояния подключения";
      try
      {
        // If Init has not run, the null _controller throws here; the catch below logs it like any
        // other failure.
        Common.Log(
          string.Format("{0}, LineInfoRemoteAdmin={1}, AnswerTimeout={2}",
          msgError,
          _controller.LineInfoRemoteAdmin,
          _controller.AnswerTimeout));

        StateConnection stateConnection;
        StateConnection stateConnection2;
        StateVPN stateVPN;

        // считываем значения из реестра
        if (! ReadState(msgError, out stateConnection, out stateConnection2, out stateVPN ))
          return;

        // The primary connection is stored even when the key read returned default values for it.
        _modemParams.StateConnection = stateConnection;

        // GetStateConnection leaves the second timestamp empty when its key is absent, and that is
        // taken to mean there is no second modem. Clearing the cached value then makes the grid
        // use the single-modem layout.
        if (stateConnection2.DateTime != string.Empty)
          _modemParams.StateConnection2 = stateConnection2;
        else
          _modemParams.StateConnection2 = null;

        _modemParams.StateVPN = stateVPN;

        // The second argument comes from the cache, so it is null here when no second modem was
        // found.
        ShowStateConnection(stateConnection, _modemParams.StateConnection2, stateVPN);
        Common.ShowInfo(
          string.Format("{0} - OK", msgError));
      }
      catch ( Exception ex )
      {
        Common.LogException(msgError, ex);
      }
    }

    // чтение состояния из реестра контроллера
    private bool ReadState( string header,
      out StateConnection stateConnection, out StateConnection stateConnection2,  out StateVPN stateVPN)
    {
      // Out values must be set before the early returns below, so empty defaults are created
      // first.
      stateConnection = new StateConnection();
      stateConnection2 = new StateConnection();
      stateVPN = new StateVPN();

      // чтение необходимых ключей из реестра контроллера
      RegistryParamName[] paramsName = GetConnectRegParams();
      RegistryParamValue[] paramsValue = null;
      // A failed transport read is reported as a generic key-read error and stops here.
      if ( ! _controller.ProcessProtocol.ReadRegistryKeys(header, paramsName, false, out paramsValue ) ) 
      {
        Common.ShowError( string.Format("{0}\r\n Ошибка чтения ключей реестра", header) );
        return false;
      }

      // Compared as text with String.Compare, so for example "1.35" sorts before "1.36" and leads
      // to the update prompt.
      const string versionSupport = "1.36";

      string error = string.Empty;
      // On a parse failure there are two cases: nothing came back at all (checked through
      // ExistData), or data came back but one required key was missing.
      if ( ! GetStateConnection( paramsName, paramsValue, out stateConnection, out stateConnection2, out stateVPN, out error ) )
      {
        // если нет данных
        if ( ! ExistData( paramsValue ) ) 
        {
          // получаем версию
          object version = null;
          // Version is the first key in GetConnectRegParams, under a different subkey from the
          // modem keys.
          if( GetParamValue( "Version", paramsName, paramsValue, out version ) )
          {
            // если версия ниже
            if(String.Compare( Convert.ToString( version ), versionSupport )< 0 )
            {
              // The controller software is too old to publish these keys, so the user is asked to
              // update it.
              MessageBoxLink.Show(
                string.Format("{0}\r\nподдерживается для версии контроллера\r\nне ниже {1}. Обновите ПО контроллера.", header, versionSupport ),
                header, "http://www.quarerio.com/support/download/");
            }
            else
              Common.ShowInfo("Нет данных.\r\n Попробуйте попозже.");
          }
          else
            Common.ShowInfo("Нет данных.\r\n Попробуйте попозже.");

          // Every no-data branch returns false after showing its own message, with no error text.
          return false;
        }
        // Some values came back but a required key was missing; error names that key.
        Common.ShowError(
            string.Format("{0}\r\n, Ошибка={1}", header, error));
        return false;
      }

      return true;
    }

    // чтение текущего уровня сигнала
    private void btnReadLevel_Click( object sender, EventArgs e )
    {
      string msgError = "Чтение текущего уровня сигнала";
      try
      {
        // Reading the level drops the GSM/GPRS/VPN connection, so the user must confirm; Cancel
        // stops before any request is sent.
        if (MessageBox.Show(Main.This, "При чтении текущего уровня сигнала\r\nбудет разоравно текущее соединение GSM/GPRS/VPN.\r\nСоединение будет восстановлено через 2 минуты.\r\nПродолжить ?", "Предупреждение", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.Cancel)
           return;

        Common.Log(
          string.Format("{0}, LineInfoRemoteAdmin={1}, AnswerTimeout={2}",
          msgError,
          _controller.LineInfoRemoteAdmin,
          _controller.AnswerTimeout));

        StateConnection stateConnection;
        StateConnection stateConnection2;
        StateVPN stateVPN;

        // считываем значения из реестра
        if ( !ReadState( msgError, out stateConnection, out stateConnection2, out stateVPN) )
          return;

        // The fresh state read is used only as a check: the level read goes on only when at least
        // one modem has a connection type other than UNKNOWN. This read is not stored in
        // _modemParams.
        if( stateConnection.ConnectionType == ERasConnectionType.RAS_CONNECTION_TYPE_UNKNOWN  && 
          stateConnection2.ConnectionType == ERasConnectionType.RAS_CONNECTION_TYPE_UNKNOWN )
        {
          Common.ShowError(
            string.Format( "{0}\r\n Не задано GSM/GPRS подключение", msgError ));
          return;
        }
        // чтение необходимых ключей из реестра контроллера
        RegistryParamName[] lvlParams = GetLevelRegParams();
        RegistryParamValue[] lvlValues = null;

        // Raises the named event on the controller and waits up to _timeoutReadSignal for the
        // level keys to be returned.
        if ( !_controller.ProcessProtocol.ReadEventRegistryKeys(
          msgError, "RasCheckSignalLevelEvent", lvlParams, _timeoutReadSignal, // ожидать результат
          false, out lvlValues ) )
        {
          Common.ShowError( string.Format("{0}\r\n Ошибка чтения ключей реестра", msgError) );
          return;
        }

        StateSignal stateSignal = new StateSignal();
        string error = string.Empty;
        // A missing level or timestamp key is reported by name; a non-numeric level throws and is
        // logged by the catch.
        if ( !GetStateLevel( lvlParams, lvlValues, out stateSignal, out error ) ) 
        {
          Common.ShowError(
            string.Format("{0}\r\n, Ошибка={1}", msgError, error));
          return;
        }

        // Cached so that a later Init shows this reading again without sending a new request.
        _modemParams.StateSignal = stateSignal;
        ShowSignalLevel(stateSignal);

        Common.ShowInfo(
          string.Format("{0} - OK", msgError));
      }
      catch ( Exception ex )
      {
        Common.LogException(msgError, ex);
      }
    }

    // чтение уровня сигнала из полученных параметров
    private bool GetStateLevel( RegistryParamName[] paramsName, RegistryParamValue[] paramsValue, 
      out StateSignal stateSignal, out string error)
    {
      // Both outs are set before any return, as the language requires.
      stateSignal = new StateSignal();
      error = string.Empty;

      object val = null;

      // дата/время
      if (!GetParamValue("ModemModemSignalLevelUpdateDt", paramsName, paramsValue, out val))
      {
        // The timestamp key is required, but its format is not: an unparseable value only leaves
        // DateTime empty.
        error = "Не найден параметр - ModemModemSignalLevelUpdateDt";
        return false;
      }

      stateSignal.DateTime = string.Empty;
      // RAS_FMT_DATETIME = "%d-%m-%Y %H:%M:%S";
      DateTime dt = DateTime.MinValue;
      // The parsed value has Unspecified kind, which ToLocalTime treats as UTC. The controller
      // time is therefore shifted by the PC's UTC offset and shown as dd.MM.yyyy HH:mm:ss.
      if (DateTime.TryParseExact(Convert.ToString(val), "dd-MM-yyyy HH:mm:ss", _culture,
          System.Globalization.DateTimeStyles.None, out dt))
        stateSignal.DateTime = dt.ToLocalTime().ToString("dd.MM.yyyy HH:mm:ss");

      // Уровень сигнала
      if (!GetParamValue("ModemModemSignalLevel", paramsName, paramsValue, out val))
      {
        error = "Не найден параметр - ModemModemSignalLevel";
        return false;
      }
      // Convert.ToInt32 throws on a non-numeric value; the caller's catch handles it.
      stateSignal.SignalLevel = Convert.ToInt32(val);

      return true;
    }


    // существуют ли значения в полученных парметрах
    // хотя бы один параметр, который имеет значение
    private bool ExistData(RegistryParamValue[] paramsValue)
    {
      // A null array counts as no data, the same as an array where every entry has type None.
      if ( paramsValue == null )
        return false;
      // Returns true at the first entry whose type is not None; it does not matter which key that
      // is.
      for ( int i = 0; i < paramsValue.Length; i++ )
      {
        // A value of type None marks a key that returned nothing.
        if ( paramsValue[i].ParamType != RegistryValueType.None )
          return true;
      }
      return false;
    }

    // чтение состояния из реестра контроллера
    private bool GetStateConnection(
      RegistryParamName[] paramsName, RegistryParamValue[] paramsValue,
      out StateConnection stateConnection, 
      out StateConnection stateConnection2, 
      out StateVPN stateVPN, 
      out string error)
    {

      // Empty defaults let every early return leave the outs assigned; the caller throws them away
      // on false.
      stateConnection = new StateConnection();
      stateConnection2 = new StateConnection();
      stateVPN = new StateVPN();
      error = string.Empty;

      object val = null;

      // состояние подключения канала связи GSM/GPRS
      // дата/время
      if( ! GetParamValue( "ModemConnectionUpdateDt", paramsName, paramsValue, out val ) )
      {
        // Each primary GSM/GPRS key is required, and the first one missing stops parsing with that
        // key's name in error.
        error = "Не найден параметр - ModemConnectionUpdateDt";
        return false;
      }

      // Stays empty when the timestamp does not match dd-MM-yyyy HH:mm:ss; parsing still goes on.
      stateConnection.DateTime = string.Empty;
      // RAS_FMT_DATETIME = "%d-%m-%Y %H:%M:%S";
      DateTime dt = DateTime.MinValue;
      if ( DateTime.TryParseExact(Convert.ToString(val), "dd-MM-yyyy HH:mm:ss", _culture,
          System.Globalization.DateTimeStyles.None, out dt))
        stateConnection.DateTime = dt.ToLocalTime().ToString("dd.MM.yyyy HH:mm:ss");

      // тип подключения канала связи
      if( ! GetParamValue( "ModemConnectionType", paramsName, paramsValue, out val ) )
      {
        error = "Не найден параметр - ModemConnectionType";
        return false;
      }
      // The raw integer is cast to the enum with no range check, so an unknown code is kept as an
      // unnamed enum value.
      stateConnection.ConnectionType = (ERasConnectionType) Convert.ToInt32(val);

      // состояние соединения канала связи
      if( ! GetParamValue( "ModemConnectionStatus", paramsName, paramsValue, out val ) )
      {
        error = "Не найден параметр - ModemConnectionStatus";
        return false;
      }
      stateConnection.Status = (ERasConnectionStatus) Convert.ToInt32(val);

      // IP-адрес
      if( ! GetParamValue( "ModemConnectionIp", paramsName, paramsValue, out val ) )
      {
        error = "Не найден параметр - ModemConnectionIp";
        return false;
      }
      stateConnection.IPAddress = Convert.ToString(val);

      // адрес шлюза
      if( ! GetParamValue( "ModemConnectionGateway", paramsName, paramsValue, out val ) )
      {
        error = "Не найден параметр - ModemConnectionGateway";
        return false;
      }
      stateConnection.Gateway = Convert.ToString(val);

      // для двойного модема
      if (GetParamValue("ModemConnectionUpdateDt2", paramsName, paramsValue, out val))
      {
        // All second-modem keys are optional. A present but unparseable timestamp leaves DateTime
        // at its default rather than empty.
        if (DateTime.TryParseExact(Convert.ToString(val), "dd-MM-yyyy HH:mm:ss", _culture,
          System.Globalization.DateTimeStyles.None, out dt))
          stateConnection2.DateTime = dt.ToLocalTime().ToString("dd.MM.yyyy HH:mm:ss");
      }
      else
        stateConnection2.DateTime = string.Empty;

      // A missing type becomes UNKNOWN, which btnReadLevel_Click uses to decide whether any modem
      // is configured.
      if (GetParamValue("ModemConnectionType2", paramsName, paramsValue, out val))
        stateConnection2.ConnectionType = (ERasConnectionType)Convert.ToInt32(val);
      else
        stateConnection2.ConnectionType = ERasConnectionType.RAS_CONNECTION_TYPE_UNKNOWN;

      // Status, IP and gateway keep their defaults when their keys are absent.
      if (GetParamValue("ModemConnectionStatus2", paramsName, paramsValue, out val))
        stateConnection2.Status = (ERasConnectionStatus)Convert.ToInt32(val);

      if (GetParamValue("ModemConnectionIp2", paramsName, paramsValue, out val))
        stateConnection2.IPAddress = Convert.ToString(val);

      if (GetParamValue("ModemConnectionGateway2", paramsName, paramsValue, out val))
        stateConnection2.Gateway =  Convert.ToString(val);

      // состояние подключения канала связи VPN
      // дата/время
      if( ! GetParamValue( "VpnConnectionUpdateDt", paramsName, paramsValue, out val ) )
      {
        // The VPN keys are required in the same way as the primary modem keys.
        error = "Не найден параметр - VpnConnectionUpdateDt";
        return false;
      }

      stateVPN.DateTime = string.Empty;
      // RAS_FMT_DATETIME = "%d-%m-%Y %H:%M:%S";
      if ( DateTime.TryParseExact(Convert.ToString(val), "dd-MM-yyyy HH:mm:ss", _culture,
          System.Globalization.DateTimeStyles.None, out dt))
        stateVPN.DateTime = dt.ToLocalTime().ToString("dd.MM.yyyy HH:mm:ss");

      // состояние соединения канала связи
      if( ! GetParamValue( "VpnConnectionStatus", paramsName, paramsValue, out val ) )
      {
        error = "Не найден параметр - VpnConnectionStatus";
        return false;
      }
      // Cast with no range check, like the other status codes.
      stateVPN.Status = (ERasConnectionStatus) Convert.ToInt32(val);

      // IP-адрес
      if( ! GetParamValue( "VpnConnectionIp", paramsName, paramsValue, out val ) )
      {
        error = "Не найден параметр - VpnConnectionIp";
        return false;
      }
      stateVPN.IPAddress = Convert.ToString(val);

      // адрес шлюза
      if( ! GetParamValue( "VpnConnectionGateway", paramsName, paramsValue, out val ) )
      {
        error = "Не найден параметр - VpnConnectionGateway";
        return false;
      }
      stateVPN.Gateway = Convert.ToString(val);

      return true;
    }

    // вернуть параметры реестра 
    private RegistryParamName[] GetConnectRegParams()
    {
      // GetParamValue pairs names with values by index, so the returned values are expected in the
      // same order as this list.
      List<RegistryParamName> paramsName = new List<RegistryParamName>();

      // One instance is reused, changing only ParamName before each Add.
      RegistryParamName paramName = new RegistryParamName();

      // Every key is read from HKEY_LOCAL_MACHINE.
      paramName.Root = RegistryRoot.HKEY_LOCAL_MACHINE;

      // Version is the only key under this subkey; every key added after it uses the modem branch.
      paramName.SubKey = "SOFTWARE\\NPF QUARERIO\\TK16L";
      paramName.ParamName = "Version";
      paramsName.Add(paramName);

      // ветка для модема
      paramName.SubKey = "SOFTWARE\\NPF QUARERIO\\TSETUP";

      // состояние подключения канала связи GSM/GPRS
      paramName.ParamName = "ModemConnectionType";
      paramsName.Add(paramName);

      paramName.ParamName = "ModemConnectionStatus";
      paramsName.Add(paramName);

      paramName.ParamName = "ModemConnectionIp";
      paramsName.Add(paramName);

      paramName.ParamName = "ModemConnectionGateway";
      paramsName.Add(paramName);

      paramName.ParamName = "ModemConnectionUpdateDt";
      paramsName.Add(paramName);

      // для двойного модема
      paramName.ParamName = "ModemConnectionType2";
      // The second-modem keys are requested every time; on a single-modem controller they come
      // back with type None.
      paramsName.Add(paramName);

      paramName.ParamName = "ModemConnectionStatus2";
      paramsName.Add(paramName);

      paramName.ParamName = "ModemConnectionIp2";
      paramsName.Add(paramName);

      paramName.ParamName = "ModemConnectionGateway2";
      paramsName.Add(paramName);

      paramName.ParamName = "ModemConnectionUpdateDt2";
      paramsName.Add(paramName);

      // состояние подключения канала связи VPN
      paramName.ParamName = "VpnConnectionStatus";
      // VPN keys come last; GetStateConnection finds each one by name, not by position.
      paramsName.Add(paramName);

      paramName.ParamName = "VpnConnectionIp";
      paramsName.Add(paramName);

      paramName.ParamName = "VpnConnectionGateway";
      paramsName.Add(paramName);

      paramName.ParamName = "VpnConnectionUpdateDt";
      paramsName.Add(paramName);

      return paramsName.ToArray();
    }

    // вернуть параметры реестра 
    private RegistryParamName[] GetLevelRegParams()
    {
      // Only the two level keys are requested, and they are read through the event call instead of
      // a plain key read.
      List<RegistryParamName> paramsName = new List<RegistryParamName>();

      RegistryParamName paramName = new RegistryParamName();

      paramName.Root = RegistryRoot.HKEY_LOCAL_MACHINE;

      // ветка текущего уровня сигнала
      paramName.SubKey = "SOFTWARE\\NPF QUARERIO\\TSETUP";

      // уровень сигнала
      paramName.ParamName = "ModemModemSignalLevel";
      paramsName.Add(paramName);

      // дата обновления состояния
      paramName.ParamName = "ModemModemSignalLevelUpdateDt";
      paramsName.Add(paramName);

      return paramsName.ToArray();
    }


    // вернуть параметр по имени
    private bool GetParamValue( string paramName,
      RegistryParamName[] paramsName, RegistryParamValue[] paramsValue, out object value )
    {
      // value is null whenever the result is false.
      value = null;
      // A null array or name means the key is treated as not found, with no exception.
      if ( paramName == null || paramsName == null || paramsValue == null )
        return false;

      // Names are matched by exact, case-sensitive equality, and the first match wins. A match
      // whose value has type None returns false without trying a later duplicate.
      for ( int i = 0; i < paramsName.Length; i++ )
      {
        // The index bound covers a values array shorter than the names array; type None counts as
        // not returned.
        if ( paramsName[i].ParamName == paramName && 
          i < paramsValue.Length && paramsValue[i].ParamType != RegistryValueType.None )
        {
          value = paramsValue[i].ParamValue;
          return true;
        }
      }
      return false;
    }

    // состояние подключения
    private void ShowStateConnection(StateConnection? stateConnection, StateConnection? stateConnection2, StateVPN? stateVPN)
    {
      // All three present gives the dual-modem view; only the second missing gives the single
      // view; anything else clears the grid. A null StateVPN clears it even when the primary state
      // is set.
      if (stateConnection.HasValue && stateVPN.HasValue && stateConnection2.HasValue)
        propsStateModem.SelectedObject = new ParamsConnectionDuoModem(stateConnection.Value, stateConnection2.Value, stateVPN.Value);
      else if (stateConnection.HasValue && stateVPN.HasValue)
        propsStateModem.SelectedObject = new ParamsConnection(stateConnection.Value, stateVPN.Value);
      else
        propsStateModem.SelectedObject = null;
    }

    // уровель сигнала
    private void ShowSignalLevel( StateSignal? stateSignal )
    {
      // A null reading leaves paramsSignal null, which empties the grid.
      ParamsSignal paramsSignal = null;
      if( stateSignal.HasValue )
        paramsSignal = new ParamsSignal(stateSignal.Value);

      propsSignalLevel.SelectedObject = paramsSignal;
    }

    // инициализация
    private void Init( ref ModemParams modemParams )
    {
      // The caller's object itself is kept, so reads made later show up in its fields.
      _modemParams = modemParams;
      _controller = Common.GetController( _modemParams );

      // Redraws from cached values; nothing is requested from the controller here.
      ShowStateConnection( _modemParams.StateConnection, _modemParams.StateConnection2, _modemParams.StateVPN );
      ShowSignalLevel( _modemParams.StateSignal );
    }
  }
}
