/*
 * Enumerates task states from None and Created through Ready, Running and Completed to FreeForUse.
 */
namespace Quarerio.TK_16L.Kernel
{
  public enum BelrilixTaskState
  {
    None,
    Created,
    Ready,
    Running,
    Completed,
    FreeForUse
  }
}
