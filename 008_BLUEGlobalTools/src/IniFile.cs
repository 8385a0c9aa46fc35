using System;
using System.Runtime.InteropServices;
using System.Text;

namespace BLUE.Global.Tools
{
    /// <summary>
    /// Represents a collection of basic methods for the interaction with PROFILE INI files.
    /// Useful for handling app settings, profiles, configurations and script data. 
    /// </summary>
    public static class IniFile
    {

        /// <summary>
        /// Writes a string value into an INI file with the specified section and key.
        /// </summary>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <param name="val"></param>
        /// <param name="filePath"></param>
        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

        /// <summary>
        /// Retrieves a string value from an INI file with the specified section and key.
        /// </summary>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <param name="def"></param>
        /// <param name="retVal"></param>
        /// <param name="size"></param>
        /// <param name="filePath"></param>
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        /// <summary>
        /// Writes a string value into an INI file with the specified section and key.
        /// </summary>
        /// <param name="iPath">The portable path to a profile INI file.</param>
        /// <param name="iSection">The section within the profile to write to.</param>
        /// <param name="iKey">The key within the profile section to write to.</param>
        /// <param name="iValue">The string representation of the value to enter.</param>
        public static void WriteValue(string iPath, string iSection, string iKey, string iValue)
        {
            // The result from kernel32 is ignored, so a failed write goes unreported.
            WritePrivateProfileString(iSection, iKey, iValue, iPath);
        }

        /// <summary>
        /// Writes a signed integer value into an INI file with the specified section and key.
        /// </summary>
        /// <param name="iPath">The portable path to a profile INI file.</param>
        /// <param name="iSection">The section within the profile to write to.</param>
        /// <param name="iKey">The key within the profile section to write to.</param>
        /// <param name="iValue">The 32-bit signed integer value to enter.</param>
        public static void WriteValue(string iPath, string iSection, string iKey, int iValue)
        {
            // The value is stored as its decimal text, and the integer ReadValue parses that same
            // form back.
            WriteValue(iPath, iSection, iKey, iValue.ToString());
        }

        /// <summary>
        /// Retrieves a string value from an INI file with the specified section and key.
        /// Optionally accepts a default value to return in case of a null or empty value.
        /// </summary>
        /// <param name="iPath">The portable path to a profile INI file.</param>
        /// <param name="iSection">The section within the profile to read from.</param>
        /// <param name="iKey">The key within the profile section to read from.</param>
        /// <param name="iDef">The default string to return if no valid value is found.</param>
        public static string ReadValue(string iPath, string iSection, string iKey, string iDef)
        {
            // The buffer holds 255 characters, so longer values come back cut short by the API.
            StringBuilder sb = new StringBuilder(255);
            // A null default is passed as empty text, so a missing key reads back as an empty
            // string.
            GetPrivateProfileString(iSection, iKey, iDef != null ? iDef : string.Empty, sb, 255, iPath);
            return sb.ToString();
        }

        /// <summary>
        /// Retrieves an 32-bit signed integer value from an INI file with the specified section and key.
        /// Optionally accepts a default value to return in case of a null or empty value.
        /// </summary>
        /// <param name="iPath">The portable path to a profile INI file.</param>
        /// <param name="iSection">The section within the profile to write to.</param>
        /// <param name="iKey">The key within the profile section to write to.</param>
        /// <param name="iDef">The default 32-bit signed integer to return if no valid value is found.</param>
        public static int ReadValue(string iPath, string iSection, string iKey, int? iDef)
        {
            // A missing key with no default reads as empty text, which fails to parse and throws.
            // The same happens when the stored text is not an integer, even if a default was
            // given.
            if (Int32.TryParse(ReadValue(iPath, iSection, iKey, iDef.HasValue ? iDef.ToString() : null), out int val))
            {
                return val;
            }
            else
            {
                throw new Exception("Tried to retrieve invalid value type from INI.");
            }
        }

    }
}
