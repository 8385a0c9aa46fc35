/*
 * Implicit ordered levels from None (0) to Hi (3), so levels can be compared numerically.
 */
namespace BLUE.Global.Abstract
{
    public enum SecurityType
    {
        None, 
        Low,
        Medium,
        Hi
    }
}
