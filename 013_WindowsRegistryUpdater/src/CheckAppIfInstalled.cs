using Microsoft.Win32;
using System.Linq;

namespace WindowsRegistryUpdater
{
    /// <summary>
    /// Looks a program up among the installed programs that Windows lists for uninstalling.
    /// </summary>
    public static class CheckAppIfInstalled
    {
        private const string _uninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

        /// <summary>
        /// True when an installed program of the given bitness has this display name.
        /// </summary>
        public static bool IsSoftwareInstalled(string softwareName, ProgramVersion programVersion)
        {
            var view = programVersion == ProgramVersion.x64 ? RegistryView.Registry64 : RegistryView.Registry32;

            using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
            using (var uninstall = baseKey.OpenSubKey(_uninstallKey))
            {
                if (uninstall == null)
                    return false;

                return uninstall.GetSubKeyNames().Any(name =>
                {
                    using (var program = uninstall.OpenSubKey(name))
                        return program != null && softwareName.Equals(program.GetValue("DisplayName") as string);
                });
            }
        }
    }
}
