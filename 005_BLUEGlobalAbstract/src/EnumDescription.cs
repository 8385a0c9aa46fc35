using System;

namespace BLUE.Global.Abstract
{
    /// <summary>
    /// Enum helpers that read as members of the value.
    /// </summary>
    public static class EnumDescription
    {
        /// <summary>
        /// The Description attribute's text, or the member name where it has none.
        /// </summary>
        public static string GetDescriptionFromEnumValue(this Enum iValue)
        {
            return Tools.GetEnumDescription(iValue);
        }

        /// <summary>
        /// True when every bit of the flag is set in the value.
        /// </summary>
        public static bool HasFlagExt(this Enum iValue, Enum iFlag)
        {
            long flag = Convert.ToInt64(iFlag);
            return (Convert.ToInt64(iValue) & flag) == flag;
        }
    }
}
