/*
 * Funding source codes. Each value except All carries a Description attribute with display text,
 * and Not_Set displays as "None". Nothing is an alias of Not_Set, so both equal 0.
 */
using System.ComponentModel;

namespace BLUE.Abstract.School
{
    /// <summary>
    /// Funding Status
    /// </summary>
    public enum FundingStatus
    {
        All = -1,
        [Description("None")]
        Not_Set = 0,
        [Description("International")]
        International = 1,
        [Description("Second Carrier")]
        Second_Carrier = 2,
        [Description("Workplace Safety And Insurance Board")]
        Workplace_Safety_And_Insurance_Board = 3,
        [Description("Aborginal")]
        Aborginal = 4,
        [Description("Self Funded")]
        Self_Funded = 5,
        [Description("100% OSAP Funded")]
        Full_OSAP_Funded = 6,
        [Description("ThirdParty Funded")]
        ThirdParty_Funded = 7,
        [Description("Other")]
        Other = 8,
        /// <summary>
        /// Shares value 0 with Not_Set, so the two compare equal. Enum.ToString on 0 may return
        /// either name.
        /// </summary>
        Nothing = Not_Set,
    }
}
