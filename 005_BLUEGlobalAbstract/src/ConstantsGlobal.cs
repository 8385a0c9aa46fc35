namespace BLUE.Global.Abstract
{
    public static class ConstantsGlobal
    {
        /// <summary>
        /// The source name the log entries carry.
        /// </summary>
        public const string ApplicationName = "BLUE";
    }
}
