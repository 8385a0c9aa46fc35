/*
 * Semester lifecycle codes: Not_Set (0), then Scheduled, Commenced and Terminated.
 */
namespace BLUE.Abstract.School
{
    /// <summary>
    /// SemesterStatus
    /// </summary>
    public enum SemesterStatusType
    {
        All = -1,
        Not_Set = 0,
        Scheduled = 1,
        Commenced = 2,
        Terminated = 3
    }
}
