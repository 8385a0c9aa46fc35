/*
 * Kinds of question group. Test (1) is QuestionGroup's default.
 */
namespace BLUE.Abstract.School
{
    /// <summary>
    /// QuestionGroupTypes
    /// </summary>
    public enum QuestionGroupTypes
    {
        Questionnaire = 0,
        Test = 1,
        Quiz = 2,
        Practice = 3
    }
}
