/*
 * Privilege levels numbered 0 to 5, with None as the default zero.
 */
namespace BLUE.Abstract.School
{
    /// <summary>
    /// Privilege
    /// </summary>
    public enum Privilege
    {
        None = 0,
        Instructor = 1,
        Student = 2,
        Admin = 3,
        ITAdmin = 4,
        User = 5
    }
}
