/*
 * Period units from Day (1) to Year (4), plus ASAP (5); Months aliases Month (3).
 */
namespace BLUE.Global.Abstract
{
    public enum TimeMajorTypes
    {
        NotSet = 0,
        Day = 1,
        Week  = 2,
        Month = 3, 
        Year = 4,
        ASAP = 5,
        Months = Month,
    }
}
