/*
 * Tax calculation modes with implicit values from None (0) to Other (4).
 */
namespace BLUE.Global.Abstract
{
    public enum TaxCalculationType
    {
        None,
        GST,
        GSTPST, 
        HST,
        Other
    }
}
