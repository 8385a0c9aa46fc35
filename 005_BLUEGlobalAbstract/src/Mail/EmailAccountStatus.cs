/*
 * Account status codes where All (-1) sits outside the stored values 0 to 2.
 */
namespace BLUE.Global.Abstract.Mail
{
    public enum EmailAccountStatus
    {
        All = -1,
        Not_Set = 0,
        Active = 1,
        Deleted = 2
    }
}
