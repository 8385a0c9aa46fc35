/*
 * Enrolment stages. -1 is All, and PreEnrolled takes 0, so it is the default.
 */
namespace BLUE.Abstract.School
{
    /// <summary>
    /// StudentStatus
    /// </summary>
    public enum StudentStatus
    {
        All = -1,
        PreEnrolled = 0,
        Enrolled = 1,
        Graduated = 2,
        Withdrew = 3,
        Released = 4
    }
}
