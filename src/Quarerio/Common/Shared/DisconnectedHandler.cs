/*
 * Parameterless callback type that ITransfer exposes as its OnDisconnected property.
 */
namespace Quarerio.Common.Shared
{
    public delegate void DisconnectedHandler();
}
