/*
 * Activity categories with explicit values from 0 to 13, so adding members does not renumber the
 * existing ones.
 */
namespace BLUE.Global.Abstract
{
    public enum WebActivityType
    {
        None = 0,
        SmartPresenter = 1, 
        Deal = 2,
        Generic = 3,
        Correspondence = 4,
        Ip_Blocked_In_Trial_Registration = 5,
        Ip_Blocked_In_Purchase_Forms = 6,
        Ip_WhiteListed = 7,
        CpWeb_Dashboard = 8,
        CpWeb_Chairside = 9, 
        CpWeb_Document = 10,
        CpWeb_SPTV = 11, 
        CpWeb_Report = 12,
        OrgApp = 13,
    }
}
