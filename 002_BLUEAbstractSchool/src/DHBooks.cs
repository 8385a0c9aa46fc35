/*
 * Three-way answer codes: Yes is 0, No is 1 and Some is 2.
 */
namespace BLUE.Abstract.School
{
    /// <summary>
    /// DHBooks
    /// </summary>
    public enum DHBooks
    {
        Yes = 0,
        No = 1,
        Some = 2,
    }
}
