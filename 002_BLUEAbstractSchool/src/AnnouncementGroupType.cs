/*
 * Numeric codes for announcement target groups: -1 means All and 4 means Not_Set.
 */
namespace BLUE.Abstract.School
{
    /// <summary>
    /// AnnouncementGroupType
    /// </summary>
    public enum AnnouncementGroupType
    {
        All = -1,
        Student = 0,
        Instructor = 1,
        Admin = 2,
        Course = 3,
        Not_Set = 4,
    }
}
