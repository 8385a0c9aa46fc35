using Microsoft.Win32;

namespace WindowsRegistryUpdater
{
    /// <summary>
    /// Writes values under one subkey of a base registry key.
    /// </summary>
    public class ModifyRegistry
    {
        public RegistryKey BaseRegistryKey { get; set; } = Registry.LocalMachine;

        public string SubKey { get; set; }

        /// <summary>
        /// Writes the value under SubKey, creating the subkey when it is missing.
        /// </summary>
        public void Write(string keyName, object value)
        {
            using (var key = BaseRegistryKey.CreateSubKey(SubKey))
                key.SetValue(keyName, value);
        }
    }
}
