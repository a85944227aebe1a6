/*
 * Stratum categories of a time source: unspecified, primary, secondary, reserved.
 */
namespace Quarerio.Common.Shared
{
    public enum _Stratum
    {
      Unspecified            = 0,
      PrimaryReference       = 1,
      SecondaryReference     = 2,
      Reserved               = 3            
    }
}
