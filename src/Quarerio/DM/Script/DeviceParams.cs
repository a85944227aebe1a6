/*
 * A device entry stored in the settings XML; the serializer skips InitData and writes it through
 * InitDataStr as space-separated hex bytes.
 */
namespace Quarerio.DM.Script
{
  using System.Xml.Serialization;
  using Quarerio.Common.Shared;

  [ExcludeObfuscation]
  public class DeviceParams
  {
    public string DeviceID = string.Empty;
    public string Project = string.Empty;
    [XmlIgnore]
    public byte[] InitData = new byte[0];

    public string InitDataStr
    {
      get { return DataUtils.DataToStrHex(InitData, ' '); }
      set { InitData = DataUtils.StrHexToArray(value, ' '); }
    }
  }
}
