/*
 * Stages from applicant to graduate: -1 is All, 0 is Not_Set, applicant outcomes are 1 to 3, and
 * student states are 4 to 7.
 */
namespace BLUE.Abstract.School
{
    /// <summary>
    /// StudentProgress
    /// </summary>
    public enum StudentProgress
    {
        All = -1,
        Not_Set = 0,
        Applicant_Not_Qualified = 1,
        Applicant_Qualified = 2,
        Applicant_Withdrew = 3,
        Student_Active = 4,
        Student_Repeating = 5,
        Student_Released = 6,
        Graduated = 7
    }
}
