using System;

namespace WindowsRegistryUpdater
{
    public enum SoftwareArchitecture
    {
        Bit32 = 1,
        Bit64 = 2
    }

    /// <summary>
    /// Facts about the operating system the program runs on.
    /// </summary>
    public static class OSVersionInfo
    {
        /// <summary>
        /// Whether the operating system is 32 or 64 bit.
        /// </summary>
        public static SoftwareArchitecture ProcessorBits
        {
            get { return Environment.Is64BitOperatingSystem ? SoftwareArchitecture.Bit64 : SoftwareArchitecture.Bit32; }
        }
    }
}
