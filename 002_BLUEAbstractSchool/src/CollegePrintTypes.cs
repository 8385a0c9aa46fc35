/*
 * Codes for printable college documents and reports, numbered from 0 and having no All or Not_Set
 * value.
 */
namespace BLUE.Abstract.School
{
    /// <summary>
    /// CollegePrintTypes
    /// </summary>
    public enum CollegePrintTypes
    {
        Transcript = 0,
        ClassListSheet = 1,
        StudentInformation = 2,
        Orientation = 3,
        Overall = 4,
        Attendance = 5,
        ClasslistReport = 6,
    }
}
