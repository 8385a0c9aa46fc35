/*
 * Codes for how a grade was obtained, numbered 0 to 4 with Regular as 0.
 */
namespace BLUE.Abstract.School
{
    /// <summary>
    /// GradeTypes
    /// </summary>
    public enum GradeTypes
    {
        Regular = 0,
        Retaken = 1,
        ReGraded = 2,
        Not_Taken = 3,
        Dismissed = 4
    }
}
