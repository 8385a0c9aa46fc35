/*
 * Holds only the filter value All (-1) and Not_Set (0).
 */
namespace BLUE.Abstract.School
{
    /// <summary>
    /// MaterialType
    /// </summary>
    public enum MaterialType
    {
        All = -1,
        Not_Set = 0
    }
}
