/*
 * Kinds of graded work, numbered 0 to 14. Other is 0, so a field that was never set reads as
 * Other.
 */
namespace BLUE.Abstract.School
{
    /// <summary>
    /// GradingCriteria
    /// </summary>
    public enum GradingCriteria
    {
        Other = 0,
        Quiz = 1,
        Test = 2,
        Exam = 3,
        MidTerm_Exam = 4,
        Final_Exam = 5,
        Assignment = 6,
        Project = 7,
        Paper = 8,
        Abstract = 9,
        Literature_Review = 10,
        Participation = 11,
        Presentation = 12,
        Case_Study = 13,
        Satisfactory_Unsatisfactory = 14
    }
}
