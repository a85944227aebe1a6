/*
 * Selects which socket condition to test: connected, readable or writable.
 */
namespace Quarerio.Common.Shared
{
    public enum TypeCheckSocket
    {
        Connected   = 0,
        Readable    = 1,
        Writable    = 2,
    }
}
