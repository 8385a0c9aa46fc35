/*
 * Smaller time units numbered 1 to 3, with NotSet as 0.
 */
namespace BLUE.Global.Abstract
{
    public enum TimeMinorTypes
    {
        NotSet = 0,
        Minute = 1,
        Hour = 2,
        Day = 3
    }

}
