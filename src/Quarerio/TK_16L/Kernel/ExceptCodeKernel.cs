/*
 * Defines kernel error codes; StartRASError is the only member and is set to 1.
 */
namespace Quarerio.TK_16L.Kernel
{
    public enum ExceptCodeKernel { StartRASError = 1 }
}
