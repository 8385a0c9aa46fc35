/*
 * Reference target kinds, where -1 means All and 3 means Not_Set.
 */
namespace BLUE.Abstract.School
{
    /// <summary>
    /// RefType
    /// </summary>
    public enum RefType
    {
        All = -1,
        Class = 0,
        Course = 1,
        CourseTemplate = 2,
        Not_Set = 3,
    }
}
