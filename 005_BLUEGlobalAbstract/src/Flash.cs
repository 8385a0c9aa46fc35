namespace BLUE.Global.Abstract
{
    public static class Flash
    {
        /// <summary>
        /// The value, in hexadecimal, that the hardware key is looked up by: the one stored under
        /// "flashRes" in the program's registry folder, "0" when none is stored.
        /// </summary>
        public static string GetFlashScreenResolution
        {
            get { return Tools.GetFromRegistryRoot("flashRes") as string ?? "0"; }
        }
    }
}
