/*
 * Pairs registry data with the RegistryValueType that says how ParamValue is read.
 */
namespace RemoteAdmin.Protocol
{
	public struct RegistryParamValue
	{
		public RegistryValueType ParamType;
		public object ParamValue;
	}
}
