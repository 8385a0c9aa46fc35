/*
 * Attendance codes where -1 means All and 0 means not set; the real statuses start at 1.
 */
namespace BLUE.Abstract.School
{
    /// <summary>
    /// Attendance Status
    /// </summary>
    public enum AttendanceStatus
    {
        All = -1,
        Not_set = 0,
        Present = 1,
        Absent = 2,
        NA = 3,
        Late = 4
    }
}
