/*
 * Test outcome where OK is 0 and Fail is 1, matching ResultCommand's first two codes.
 */
namespace RemoteAdmin.Public
{
	public enum TestResult
	{
		OK = 0,
		Fail = 1
	}
}
