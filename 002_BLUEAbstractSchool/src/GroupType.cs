/*
 * Group kinds, where -1 means All and 2 means Not_Set.
 */
namespace BLUE.Abstract.School
{
    /// <summary>
    /// GroupType
    /// </summary>
    public enum GroupType
    {
        All = -1,
        Class = 0,
        Group = 1,
        Not_Set = 2,
    }
}
