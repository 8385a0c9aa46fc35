/*
 * Only None is given an explicit value. The other members count up from 1 in declaration order,
 * ending with Navigation at 22.
 */
namespace BLUE.Global.Abstract
{
    public enum WebActivityAction
    {
        None = 0,
        Click,
        Open,
        Close,
        View,       
        Request,
        Complete,
        Update,
        Register,
        Postpone,
        Purchase,
        Login,
        Logout,
        Authenticate,
        /// <summary>
        /// These values are implicit, so inserting a member above any of them shifts the numbers of
        /// every later member.
        /// </summary>
        Confirmation_Email_Sent_successfully,
        Confirmation_Email_Sent_Failed,
        Confirmation_Email_Link_Clicked,
        Email_Confirmed,
        Search, 
        Save, 
        Print,
        Assign,
        Navigation,
    }
}
