/*
 * Holds a full registry entry: where it lives, plus its value and type.
 */
namespace RemoteAdmin.Protocol
{
	public struct RegistryParam
	{
		public RegistryRoot Root;
		public string SubKey;
		public string ParamName;
		public RegistryValueType ParamType;
		public object ParamValue;
	}
}
