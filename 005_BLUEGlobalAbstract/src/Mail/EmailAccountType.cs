/*
 * Only All (-1) and Not_Set (0) are defined, so every other integer value is unnamed.
 */
namespace BLUE.Global.Abstract.Mail
{
    public enum EmailAccountType
    {
        All = -1,
        Not_Set = 0
    }
}
