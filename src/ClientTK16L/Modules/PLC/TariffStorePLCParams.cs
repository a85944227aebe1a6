/*
 * Holds the state of the tariff journal node: a fixed name and tooltip, the result table filled by
 * TariffStorePLCControl, and a change flag. Show hands this object to the shared control.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Xml.Serialization;
using Quarerio.Common.Shared;

namespace ClientTK16L.Modules.PLC
{
  /// <summary>
  /// Параметры чтения журнала тарификации PLC
  /// </summary>
  [Serializable]
  [ExcludeObfuscation]
  [DataAttribute()]
  public class TariffStorePLCParams : IParams
  {
    /// <summary>
    /// Отображение параметров
    /// </summary>
    /// <param name="ownerControl">Родительский компонент</param>
    /// <param name="updateParams">Интерфейс для обновления параметров(якорь/дерево)</param>
    public void Show(Control ownerControl, IUpdateParams updateParams)
    {
      // A local is needed because ShowData takes the params by ref, and this cannot be passed by
      // ref.
      TariffStorePLCParams tariffStorePLCParams = this;
      TariffStorePLCControl.ShowData(ownerControl, ref tariffStorePLCParams);
    }

    #region Поля

    private bool _isParamsChange = false;
    private DataTable _data = new DataTable();

    #endregion Поля

    #region Свойства

    public string Name
    {
      get { return "Журнал тарифов"; }
    }

    public string Tooltip
    {
      get { return "Журнал управления тарифными расписаниями"; }
    }

    /// <summary>
    /// Excluded from XML, so read results are not serialized with the params.
    /// </summary>
    [XmlIgnore]
    public DataTable Data
    {
      get { return _data; }
      set { _data = value; }
    }

    public bool IsParamsChange
    {
      get { return _isParamsChange; }
      set { _isParamsChange = value; }
    }

    #endregion Свойства
  }
}
