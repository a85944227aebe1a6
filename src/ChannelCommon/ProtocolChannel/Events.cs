/*
 * Result holders for asynchronous server replies about address lists, initialisation and address
 * state; strings and the list start empty rather than null.
 */
namespace ChannelCommon.ProtocolChannel
{
  public class EventGetAddressesParams
  {
    public ErrorCode ErrorCode;
    public string[] AddressList = new string[0];
  }
  // 
  public class EventInitParams
  {
    public ErrorCode ErrorCode;
    public string Address = string.Empty;
    public string SerialNumber = string.Empty;
  }
  //
  public class EventGetAddressStateParams
  {
    public ErrorCode ErrorCode;
    public AddressState AddressState;
    public string Address = string.Empty;
  }
}
