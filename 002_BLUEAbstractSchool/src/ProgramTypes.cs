/*
 * Program codes whose Description attributes give display names. All (-1) and Not_Set (0) carry no
 * Description, so they have no display text of their own.
 */
using System.ComponentModel;

namespace BLUE.Abstract.School
{
    /// <summary>
    /// Program Types
    /// </summary>
    public enum ProgramTypes
    {
        All = -1,
        Not_Set = 0,
        [Description("Dental Hygiene")]
        Dental_Hygiene = 1,
        [Description("Dental Assistant Level I")]
        Dental_Assistant_Level_I = 2,
        [Description("Dental Assistant Level II")]
        Dental_Assistant_Level_II = 3
    }
}
