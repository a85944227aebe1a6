/*
 * Plain data record for a device, with its address space and a hash of it; the strings and arrays
 * start empty, not null.
 */
namespace Quarerio.DM.Script
{
  using Quarerio.Common.Shared;

  public class DeviceHashParams
  {
    public AddressSpaceType AddressSpaceType;
    public uint AddressSpaceLength;
    public string DeviceID = string.Empty;
    public string Project = string.Empty;
    public byte[] InitData = new byte[0];
    public byte[] AddressSpaceHash = new byte[0];
  }
}
