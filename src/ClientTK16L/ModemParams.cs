/*
 * Holds the modem tab's cached readings and a read-only view of them for a property grid.
 * ModemParams implements IParams: Show passes the object to ModemControl.ShowData, which binds the
 * shared control to it, and Name and Tooltip label the tab. The four nullable state fields are
 * XmlIgnore and start null, so a reading exists only after a button fills it in for the current
 * session. ParamsConnection takes a copy of one connection state and one VPN state and exposes
 * them as read-only properties, ordered and grouped for the grid.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using System.Xml.Serialization;

using Quarerio.Common.Shared;
using tsetup.RAS_v2;

namespace ClientTK16L
{
  [Serializable]
  [Data]
  [ExcludeObfuscation]
  public class ModemParams : IParams
  {
    /// <summary>
    /// Null means not read yet; ShowStateConnection and ShowSignalLevel decide what to show from
    /// HasValue.
    /// </summary>
    [XmlIgnore]
    public StateConnection? StateConnection = null;
    /// <summary>
    /// Set to null by the state read when no second-modem timestamp was returned.
    /// </summary>
    [XmlIgnore]
    public StateConnection? StateConnection2 = null; // для двойного модема
    [XmlIgnore]
    public StateVPN? StateVPN = null;
    [XmlIgnore]
    public StateSignal? StateSignal = null;

    // конструктор
    public ModemParams(  )
    {
    }

    // отображение параметров
    public void Show( Control ownerControl, IUpdateParams updateParams )
    {
      // A ref argument cannot be this, so the reference goes through a local; ShowData then keeps
      // this same object.
      ModemParams modemParams = this;
      ModemControl.ShowData( ownerControl, ref modemParams );
    }

    /// <summary>
    /// Имя закладки
    /// </summary>
    public string Name
    {
            get
            {
                return "Модем";
            }
    }

    public string Tooltip
    {
        get { return "GSM модем";}
            
    }

    /// <summary>
    /// Преобразование в таблицу DataTable
    /// </summary>
    /// <returns></returns>
    [XmlIgnore]
    public DataTable Data
    {
      get
      {
        // There is no table form for this tab; the getter always returns null and the setter
        // ignores its value.
        return null;
      }
      set
      {
      }
    }

    // заполнили ли настройками
    bool _isParamsChange;
    /// <summary>
    /// Only stored and returned in this file; nothing here sets it.
    /// </summary>
    public bool IsParamsChange
    {
      get
      {
        return _isParamsChange;
      }
      set
      {
        _isParamsChange = value;
      }
    }
  }

  // состояние подключения
  [Settings("Параметры подключения")]
  [TypeConverter(typeof(PropertyGrid.PropertySorter))]
  [ExcludeObfuscation]
  public class ParamsConnection
  {
    /// <summary>
    /// The state types are value types (they are used as Nullable), so these fields hold a copy and
    /// the grid does not follow later reads.
    /// </summary>
    StateConnection _stateConnection;
    StateVPN _stateVPN;
    public ParamsConnection(StateConnection stateConnection, StateVPN stateVPN)
    {
      _stateConnection = stateConnection;
      _stateVPN = stateVPN;
    }

    /// <summary>
    /// PropertySorter orders the grid by these numbers, 10 to 90. The "1." and "2." prefixes put
    /// the GSM/GPRS category above the VPN category.
    /// </summary>
    [PropertyGrid.PropertyOrder(10)]
    [DisplayName("Дата/время")]
    [Description("Дата/время обновления состояния подключения")]
    [Category("1. Состояние GSM/GPRS")]
    public string ConnectionDateTime
    {
      get
      {
        return _stateConnection.DateTime;
      }
    }

    /// <summary>
    /// EnumTypeConverter turns the raw enum value into its displayed text; the same converter is
    /// used on both status properties.
    /// </summary>
    [PropertyGrid.PropertyOrder(20)]
    [DisplayName("Тип подключения")]
    [Description("Тип подключения")]
    [Category("1. Состояние GSM/GPRS")]
    [TypeConverter(typeof(PropertyGrid.EnumTypeConverter))]
    public ERasConnectionType ConnectionType
    {
      get
      {
        return _stateConnection.ConnectionType;
      }
    }

    [PropertyGrid.PropertyOrder(30)]
    [DisplayName("Состояние соединения")]
    [Description("Состояние соединения")]
    [Category("1. Состояние GSM/GPRS")]
    [TypeConverter(typeof(PropertyGrid.EnumTypeConverter))]
    public ERasConnectionStatus ConnectionStatus
    {
      get
      {
        return _stateConnection.Status;
      }
    }

    [PropertyGrid.PropertyOrder(40)]
    [DisplayName("IP адрес")]
    [Description("IP адрес")]
    [Category("1. Состояние GSM/GPRS")]
    public string ConnectionIPAddress
    {
      get
      {
        return _stateConnection.IPAddress;
      }
    }

    [PropertyGrid.PropertyOrder(50)]
    [DisplayName("Шлюз")]
    [Description("Шлюз")]
    [Category("1. Состояние GSM/GPRS")]
    public string ConnectionGateway
    {
      get
      {
        return _stateConnection.Gateway;
      }
    }

    /// <summary>
    /// The VPN section has no connection-type property, because StateVPN carries no type.
    /// </summary>
    [PropertyGrid.PropertyOrder(60)]
    [DisplayName("Дата/время")]
    [Description("Дата/время обновления состояния VPN")]
    [Category("2. Состояние VPN")]
    public string VPNDateTime
    {
      get
      {
        return _stateVPN.DateTime;
      }
    }

    [PropertyGrid.PropertyOrder(70)]
    [DisplayName("Состояние соединения")]
    [Description("Состояние соединения")]
    [Category("2. Состояние VPN")]
    [TypeConverter(typeof(PropertyGrid.EnumTypeConverter))]
    public ERasConnectionStatus VPNStatus
    {
      get
      {
        return _stateVPN.Status;
      }
    }

    [PropertyGrid.PropertyOrder(80)]
    [DisplayName("IP адрес")]
    [Description("IP адрес")]
    [Category("2. Состояние VPN")]
    public string VPNIPAddress
    {
      get
      {
        return _stateVPN.IPAddress;
      }
    }

    [PropertyGrid.PropertyOrder(90)]
    [DisplayName("Шлюз")]
    [Description("Шлюз")]
    [Category("2. Состояние VPN")]
    public string VPNGateway
    {
      get
      {
        return _stateVPN.Gateway;
      }
    }
  }
}
