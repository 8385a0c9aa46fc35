/*
 * Numeric codes for announcement kinds: All is -1, five real kinds follow from 0, and Not_Set is
 * 5.
 */
namespace BLUE.Abstract.School
{
    /// <summary>
    /// AnnouncementType
    /// </summary>
    public enum AnnouncementType
    {
        All = -1,
        Class = 0,
        Course = 1,
        Instructor = 2,
        Admin = 3,
        School = 4,
        Not_Set = 5,
    }
}
