/*
 * Implicit values run from Mr (0) to None (5), so default(Salutation) is Mr.
 */
namespace BLUE.Global.Abstract 
{
    public enum Salutation
    {
        Mr,
        Ms,
        Mrs,
        Miss,
        Dr,
        None,
    }
}
