/*
 * Names a registry value by its root, subkey and parameter name, without the data.
 */
namespace RemoteAdmin.Protocol
{
	public struct RegistryParamName
	{
		public RegistryRoot Root;
		public string SubKey;
		public string ParamName;
	}
}
