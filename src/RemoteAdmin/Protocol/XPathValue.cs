/*
 * Pairs an XPath expression with its text value for XML reads and writes.
 */
namespace RemoteAdmin.Protocol
{
	public struct XPathValue
	{
		public string XPath;
		public string Value;
	}
}
