/*
 * Output sink with separate channels for normal lines and error lines.
 */
namespace RemoteAdmin.Public
{
	public interface IQuarerioStream
	{
		void WriteLine(string info);

		void WriteErrors(string info);
	}
}
