namespace BLUE.Abstract
{
    /// <summary>
    /// Enums whose members are shown to the user by name.
    /// </summary>
    public static class LangEnums
    {
        /// <summary>
        /// How hard a patient is to treat; stored as a number. No member is named in the code.
        /// </summary>
        public enum ClientDifficultyFactor
        {
        }

        /// <summary>
        /// The name of a revision action as shown in the history: the member name with spaces for
        /// its underscores ("Crossed Out").
        /// </summary>
        public static string HistRevActionTypesName(HistRevActionTypes iType)
        {
            return iType.ToString().Replace('_', ' ');
        }
    }
}
