/*
 * Search modes, where -1 means All and 2 means Not_Set.
 */
namespace BLUE.Abstract.School
{
    /// <summary>
    /// SearchType
    /// </summary>
    public enum SearchType
    {
        All = -1,
        PreEnroll = 0,
        Groups = 1,
        Not_Set = 2,
    }
}
