/*
 * Three refresh modes; TimeSpan is an alias with Timed's value of 2.
 */
namespace BLUE.Global.Abstract
{
    public enum ScheduleRefreshOption
    { 
        Manual,
        Broadcast,
        Timed,
        TimeSpan = Timed,
    }

}
