/*
 * Checks that the updater's non-public static UpdateIEWebControl, called through reflection,
 * records browser emulation value 11000 for "TelnoNor Enterprise.exe" once an IE 11 svcVersion
 * exists under HKLM.
 */
using System.Reflection;
using Microsoft.Win32;
using Xunit;

namespace Enterprise.Tests
{
    public class WindowsRegistryUpdaterTests
    {
        [Fact]
        public void IeUpdateWritesBrowserEmulationForTheMainProgram()
        {
            const string ieKey = @"Software\Microsoft\Internet Explorer";
            // On a 64-bit OS the value is expected under the Wow6432Node branch.
            string emulationKey = (System.Environment.Is64BitOperatingSystem ? @"SOFTWARE\Wow6432Node" : "SOFTWARE")
                + @"\Microsoft\Internet Explorer\MAIN\FeatureControl\FEATURE_BROWSER_EMULATION";
            // The test gives svcVersion an IE 11 version before calling the method.
            using (var ie = Registry.LocalMachine.CreateSubKey(ieKey))
                ie.SetValue("svcVersion", "11.0.9600.19596");
            try
            {
                var program = typeof(WindowsRegistryUpdater.ModifyRegistry).Assembly.GetType("WindowsRegistryUpdater.Program");
                program.GetMethod("UpdateIEWebControl", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);

                using (var emulation = Registry.LocalMachine.OpenSubKey(emulationKey))
                    Assert.Equal(11000, emulation.GetValue("TelnoNor Enterprise.exe"));
            }
            finally
            {
                // With false as the second argument, DeleteSubKeyTree does not throw for a missing
                // key, so cleanup still completes if the method never created the emulation key.
                Registry.LocalMachine.DeleteSubKeyTree(ieKey, false);
                Registry.LocalMachine.DeleteSubKeyTree(emulationKey, false);
            }
        }
    }
}
