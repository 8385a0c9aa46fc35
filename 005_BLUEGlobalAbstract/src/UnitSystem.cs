/*
 * Measurement systems Metric (1) and Imperial (2), with None (0) as the default.
 */
namespace BLUE.Global.Abstract
{
    public enum UnitSystem
    {
        None,
        Metric,
        Imperial
    }
}
