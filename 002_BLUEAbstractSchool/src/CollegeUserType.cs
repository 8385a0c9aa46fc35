/*
 * College user roles, where -1 means All and 0 means Not_Set.
 */
namespace BLUE.Abstract.School
{
    /// <summary>
    /// CollegeUserType
    /// </summary>
    public enum CollegeUserType
    {
        All = -1,
        Not_Set = 0,
        Student = 1,
        Instructor = 2,
    }
}
