/*
 * Static helpers shared across the program: settings stored as small typed text files under
 * FilePaths.RegFolder, name formatting from separate parts or pipe-delimited strings, process
 * launching, processor architecture detection through kernel32, and two validators. Per-app
 * settings go through RegistrySubPath, which appends SubPathExtend only after CheckForSubExt has
 * loaded it. CheckForSubExt must therefore run before those reads and writes for them to reach the
 * extended folder; the Root variants skip the sub-path. Values are stored as Type:value text and
 * read back as int, bool or string.
 */
using System;
using System.Text;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.IO;
using System.Web;
using System.Text.RegularExpressions;
using System.ComponentModel;
using System.Net;
using Microsoft.Win32;

namespace BLUE.Global.Abstract
{
    public class Tools
    {
        /// <summary>
        /// Field order and sizes mirror the Windows SYSTEM_INFO structure that both kernel32 calls
        /// fill. Pointer-sized members are IntPtr, so the layout fits 32- and 64-bit processes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct SystemInfo
        {
            internal ushort wProcessorArchitecture;
            internal ushort wReserved;
            internal uint dwPageSize;
            internal IntPtr lpMinimumApplicationAddress;
            internal IntPtr lpMaximumApplicationAddress;
            internal IntPtr dwActiveProcessorMask;
            internal uint dwNumberOfProcessors;
            internal uint dwProcessorType;
            internal uint dwAllocationGranularity;
            internal ushort wProcessorLevel;
            internal ushort wProcessorRevision;
        }

        internal const ushort PROCESSOR_ARCHITECTURE_INTEL = 0;
        internal const ushort PROCESSOR_ARCHITECTURE_IA64 = 6;
        internal const ushort PROCESSOR_ARCHITECTURE_AMD64 = 9;
        internal const ushort PROCESSOR_ARCHITECTURE_UNKNOWN = 0xffff;


        /// <summary>
        /// Reports the real machine architecture even to a 32-bit process on 64-bit Windows, where
        /// GetSystemInfo reports the emulated x86 view.
        /// </summary>
        [DllImport("kernel32.dll")]
        internal static extern void GetNativeSystemInfo(ref SystemInfo lpSystemInfo);

        [DllImport("kernel32.dll")]
        internal static extern void GetSystemInfo(ref SystemInfo lpSystemInfo);
        
        private static string RegistryRoot = string.Empty;
        private static string _registrySubPath = string.Empty;
        private static string registryPath = string.Empty;
        /// <summary>
        /// Null means no extension; CheckForSubExt sets it from SubExt.txt in the application
        /// folder.
        /// </summary>
        public static string SubPathExtend = null;
        public static bool Is64 = false;

        public static void CheckForSubExt()
        {
            string subPath = FilePaths.AppPath + "\\SubExt.txt";
            if (File.Exists(subPath))
            {
                // The whole file text is used without trimming and appended directly to the
                // sub-path.
                Tools.SubPathExtend = File.ReadAllText(subPath);
            }
        }

        public static string GetEnumDescription(Enum value)
        {
            // The value must be a single named member. GetField looks up the name that ToString
            // returns, so an undefined number or a flag combination finds no field and throws
            // NullReferenceException. A member with a Description attribute returns that text; any
            // other member returns its name.
            DescriptionAttribute[] attributes = (DescriptionAttribute[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);
            
            if (attributes != null && attributes.Length > 0)
                return attributes[0].Description;
            else
                return value.ToString();
        }

        /// <summary>
        /// Escapes &lt;, &gt;, " and &amp; as entities, doubles each backslash, and turns each char
        /// above 159 into a decimal entity; other chars, including the single quote, pass through.
        /// Null returns null. Example: a&lt;é becomes a&amp;lt;&amp;#233;.
        /// </summary>
        public static string HtmlEncode(string text)
        {            
            if (text == null)
            {
                return null;
            }

            StringBuilder sb = new StringBuilder(text.Length);

            int length = text.Length;
            for (int i = 0; i < length; i++)
            {
                switch (text[i])
                {
                    case '<': sb.Append("&lt;"); break;
                    case '\\': sb.Append(@"\\"); break;
                    case '>': sb.Append("&gt;"); break;
                    case '"': sb.Append("&quot;"); break;

                    case '&': sb.Append("&amp;"); break;
                    default:
                        if (text[i] > 159)
                        {
                            // decimal numeric entity
                            sb.Append("&#");
                            sb.Append(((int)text[i]).ToString(System.Globalization.CultureInfo.InvariantCulture));
                            sb.Append(";");
                        }
                        else
                            sb.Append(text[i]);
                        break;
                }
            }
            return sb.ToString();            
        }

        /// <summary>
        /// Removes spaces, parentheses, dots and hyphens, then prefixes 1 unless the result already
        /// starts with 1: "(555) 123-4567" becomes "5551234567" and then "15551234567". Null or
        /// empty input is returned unchanged. Input made only of removed characters leaves an empty
        /// string, and the [0] index throws IndexOutOfRangeException.
        /// </summary>
        public static string CleanPhoneNumber(string iNumber)
        {
            if (iNumber == null || iNumber.Length < 1)
            {
                return iNumber;
            }
            string lPhoneNumber = iNumber.Replace(" ", "");
            lPhoneNumber = lPhoneNumber.Replace("(", "");
            lPhoneNumber = lPhoneNumber.Replace(")", "");
            lPhoneNumber = lPhoneNumber.Replace(".", "");
            lPhoneNumber = lPhoneNumber.Replace("-", "");

            if (lPhoneNumber[0] != '1')
            {
                lPhoneNumber = "1" + lPhoneNumber;
            }

            return lPhoneNumber;
        }

        /// <summary>
        /// The extension is joined with no separator, so sub-path App with SubPathExtend 2 gives
        /// App2.
        /// </summary>
        public static string RegistrySubPath
        {
            get
            {
                if (SubPathExtend == null) return _registrySubPath;
                return _registrySubPath + SubPathExtend;
            }
            set
            {
                _registrySubPath = value;
            }
        }

        /// <summary>
        /// Returns the RegistryKey as Object, or null when the key does not exist; disposing it is
        /// left to the caller.
        /// </summary>
        public static Object GetFromLocalMachineRegistry(string iPath)
        {
            return Microsoft.Win32.Registry.LocalMachine.OpenSubKey(iPath);
        }

        /// <summary>
        /// Reads RegFolder + iProperty + .dat, the file SaveToRegistry writes when iRoot is true.
        /// The text must split on ':' into exactly two parts: "Int:42" gives 42 (0 if not numeric),
        /// "Boolean:1" gives true, and any other prefix returns the text. "String:a:b" or a missing
        /// file returns null.
        /// </summary>
        public static Object GetFromRegistryRoot(string iProperty)
        {
            string lPath = FilePaths.RegFolder + iProperty + ".dat";
            if (File.Exists(lPath))
            {
                string[] lRet = File.ReadAllText(lPath).Split(':');
                if (lRet.Length == 2)
                {
                    if (lRet[0] == "Int")
                    {
                        int r;
                        int.TryParse(lRet[1], out r);
                        return r;
                    }
                    else if (lRet[0] == "Boolean")
                    {
                        return lRet[1] == "1";
                    }
                    else return lRet[1];
                }
            }
            return null;            
        }

        public static Object GetFromRegistry(string iProperty)
        {
            // Uses the same format as GetFromRegistryRoot, but under the RegistrySubPath folder.
            string lPath = FilePaths.RegFolder + RegistrySubPath + "\\" + iProperty + ".dat";
            if (File.Exists(lPath))
            {
                string[] lRet = File.ReadAllText(lPath).Split(':');
                if (lRet.Length == 2)
                {
                    if (lRet[0] == "Int")
                    {
                        int r;
                        int.TryParse(lRet[1], out r);
                        return r;
                    }
                    else if (lRet[0] == "Boolean")
                    {
                        return lRet[1] == "1";
                    }
                    else return lRet[1];
                }
            }
            return null;
        }

        public static Boolean SaveToRegistry(string iProperty, Object iValue)
        {
            return SaveToRegistry(iProperty, iValue, false);
        }

        /// <summary>
        /// A bool is stored as Boolean 1 or 0, an int as Int, and anything else as String via
        /// ToString, so a long reads back as a string. A null value writes "String:" and reads back
        /// as an empty string, not null. Any exception is swallowed and reported as false.
        /// </summary>
        public static Boolean SaveToRegistry(string iProperty, Object iValue, bool iRoot)
        {
            try
            {
                string lType = "";

                if (iValue is bool)
                {
                    lType = "Boolean";
                    iValue = (bool)iValue == true ? 1 : 0;
                }
                else if (iValue is int)
                {
                    lType = "Int";
                }
                else 
                {
                    lType = "String";
                }

                string lPath = FilePaths.RegFolder + (!iRoot ? RegistrySubPath + "\\" : "");

                if (!Directory.Exists(lPath))
                {
                    Directory.CreateDirectory(lPath);
                }
                File.WriteAllText(lPath + iProperty + ".dat", lType + ":" + (iValue != null ? iValue.ToString() : null));
                return true;
            }
            catch
            {
            }
            return false;
        }

        static IPEndPoint _entSrvEndPoint = null;
        /// <summary>
        /// Parses the EntSrv root setting as ip,port and builds the endpoint only when the address
        /// parses and the port is above zero; fields after the port are ignored. A success is
        /// cached for the process, while a failure returns null and is retried on the next access.
        /// </summary>
        public static IPEndPoint EntServerEndPoint
        {
            get 
            {
                if (_entSrvEndPoint == null)
                {
                    object ip = Tools.GetFromRegistryRoot("EntSrv");
                    if (ip!= null && ip is string)
                    {
                        string[] vals = ((string)ip).Split(',');
                        if (vals.Length > 1 && vals[0].Length > 0)
                        {
                            int ePort = 0;
                            int.TryParse(vals[1], out ePort);
                            if (ePort > 0)
                            {
                                IPAddress eIp = null;
                                IPAddress.TryParse(vals[0], out eIp);
                                if (eIp != null)
                                {
                                    _entSrvEndPoint = new IPEndPoint(eIp, ePort);
                                }
                            }
                        }
                    }
                }
                return _entSrvEndPoint;
            }
        }

        public static string UpdaterServerIP
        {
            get      
            {
                // Returns null when the file is missing; the cast throws if the file holds an Int
                // or Boolean entry.
                return (string)Tools.GetFromRegistryRoot("UpdaterIP");
            }
        }

        public static int UpdaterServerPort
        {
            get
            {
                object uPort = Tools.GetFromRegistryRoot("UpdaterPort");
                if (uPort != null && uPort is int) return (int)uPort;
                return 0;
            }
        }

        public static bool HasSignPad
        {
            get
            {
                // The setter stores an int, so this reads back as Int and the cast holds.
                object sig = Tools.GetFromRegistry("sgnpad");
                if (sig != null)
                {
                    return (int)sig == 1;
                }
                return false;
            }
            set
            {
                Tools.SaveToRegistry("sgnpad", value ? 1 : 0);
            }
        }

        /// <summary>
        /// Expects the pipe layout salutation|first|last read by the helpers below and returns the
        /// first name plus the last initial: "1|Ann|Lee" gives "Ann L". Fewer than three fields
        /// gives an empty string; an empty last field throws on ss[2][0].
        /// </summary>
        public static string GetShortName(string iString)
        {
            if (string.IsNullOrEmpty(iString)) return string.Empty;
            string[] ss = iString.Split('|');
            if (ss.Length > 2)
            {
                return ss[1] + " " + ss[2][0];
            }
            return String.Empty;
        }


        /// <summary>
        /// Uses the raw enum name with no UpdateTitle step, so Mrs stays Mrs; for example, Dr, Ann,
        /// Lee gives "Dr AL".
        /// </summary>
        public static string GetShortName(Salutation iTitle, string iFirstName, string iLastName)
        {
            string fn = "";
            if (iFirstName.Length > 0) { fn = iFirstName[0].ToString(); }
            string ln = "";
            if (iLastName.Length > 0) { ln = iLastName[0].ToString(); }
            return String.Format("{0} {1}{2}", iTitle.ToString(), fn, ln);
        }

        public static string GetTinyName(string iFirstName, string iLastName)
        {
            string fn = "";
            if (iFirstName.Length > 0) { fn = iFirstName[0].ToString(); }
            string ln = "";
            if (iLastName.Length > 0) { ln = iLastName[0].ToString(); }
            return String.Format("{0}{1}", fn, ln);
        }

        public static string GetLastName(string iString)
        {
            if (iString == "") { return ""; }
            string[] fca = iString.Split('|');
            if (fca.Length > 2) { return fca[2]; }
            return "";
        }

        public static string GetFirstName(string iString)
        {
            if (iString == "") { return ""; }
            string[] fca = iString.Split('|');
            if (fca.Length > 1) { return fca[1]; }
            return "";
        }

        /// <summary>
        /// Codes 2 and 3 both map to Ms, and any other number is cast directly even if Salutation
        /// has no member for it. A non-numeric first field gives None, and "3|Ann|Lee" gives Ms.
        /// </summary>
        public static Salutation GetSalutation(string iString)
        {
            if (iString == "") { return Salutation.None; }
            string[] fca = iString.Split('|');
            int sal = 0;
            if (Int32.TryParse(fca[0], out sal))
            {
                if (sal == 3 || sal == 2) { return Salutation.Ms; }
                return (Salutation)sal;
            }
            return Salutation.None;            
        }

        public static string GetTitle(Salutation iSal)
        {
            if (iSal == Salutation.None) { return ""; }
            return iSal.ToString() + ". ";
        }

        /// <summary>
        /// Needs at least three fields, or fca[2] throws. A fourth field goes to the
        /// provider-initials overload, so "1|Ann|Lee|AB~CD" ends with " (AB,CD)". The number is
        /// cast directly, without the 2 and 3 mapping that GetSalutation applies.
        /// </summary>
        public static string GetFullName(string iString)
        {
            if (iString == "") { return ""; }
            string[] fca = iString.Split('|');
            int ii = 0;
            Int32.TryParse(fca[0], out ii);
            if (fca.Length > 3)
            { return Tools.GetFullName(Gender.Undefined, (Salutation)ii, fca[1], fca[2], fca[3]); }
            return Tools.GetFullName(Gender.Undefined, (Salutation)ii, fca[1], fca[2]);
        }

        public static string GetFullNameWithAbbreviationLastName(Salutation iTitle, string iFirstName, string iLastName)
        {
            // The title is neither remapped nor checked for None, and an empty last name leaves a
            // space before the period; for example, Dr, Ann, Lee gives "Dr. Ann L.".
            return iTitle.ToString() + ". " + iFirstName + " " + (iLastName.Length > 0 ? iLastName[0] : ' ') + ".";
        }

        public static string GetUserTitleLastName(Gender iGender, Salutation iTitle, string iLastname)
        {
            iTitle = Tools.UpdateTitle(iGender, iTitle);
            return (iTitle != Salutation.None ? iTitle.ToString() + ". " : "") + iLastname;
        }

        /// <summary>
        /// Dr abbreviates the first name, and any other title abbreviates the last: Dr, Ann, Lee
        /// gives "Dr. A. Lee", while Mrs, Ann, Lee gives "Ms. Ann L.".
        /// </summary>
        public static string GetUserFullName(Gender iGender, Salutation iTitle, string iFirstname, string iLastname)
        {
            iTitle = Tools.UpdateTitle(iGender, iTitle);
            if (iTitle != Salutation.Dr)
            {
                if (iLastname.Length > 0) iLastname = iLastname[0].ToString() + ".";                
            }
            else
            {
                if (iFirstname.Length > 0) iFirstname = iFirstname[0].ToString() + ".";
            }

            return ((iTitle != Salutation.None ? iTitle.ToString() + ". " : "") +
                    (iFirstname.Length > 0 ? iFirstname.Trim() + " " : "") +
                    (iLastname.Length > 0 ? iLastname.Trim() : ""));
        }

        /// <summary>
        /// Each part is trimmed and dropped when blank, so no double spaces appear. Mrs, Ann,
        /// Marie, Lee, Annie gives "Ms. Ann Marie Lee (Annie)", or "Ms. Ann Lee (Annie)" when
        /// iShowMiddle is false.
        /// </summary>
        public static string GetFullName(Gender iGender, Salutation iTitle, string iFirstname, string iMiddlename, string iLastname, string iNickname, Boolean iShowMiddle = true)
        {
            iTitle = Tools.UpdateTitle(iGender, iTitle);
            if (iShowMiddle)
            {
                return ((iTitle != Salutation.None ? iTitle.ToString() + ". " : "") + 
                    (iFirstname.Trim() != "" ? iFirstname.Trim() + " " : "") + 
                    (iMiddlename.Trim() != "" ? iMiddlename.Trim() + " " : "") + 
                    (iLastname.Trim() != "" ? iLastname.Trim() : "") + 
                    (iNickname.Trim() != "" ? " (" + iNickname.Trim() + ")": ""));
            }
            else
            {
                  return ((iTitle != Salutation.None ? iTitle.ToString() + ". " : "") + 
                    (iFirstname.Trim() != "" ? iFirstname.Trim() + " " : "") + 
                    (iLastname.Trim() != "" ? iLastname.Trim() : "") + 
                    (iNickname.Trim() != "" ? " (" + iNickname.Trim() + ")" : ""));
            }
        }

        public static string GetFullName(Gender iGender, Salutation iTitle, string iFirstname, string iMiddlename, string iLastname, Boolean iShowMiddle)
        {
            iTitle = Tools.UpdateTitle(iGender, iTitle);
            if (iShowMiddle)
            {
                return ((iTitle != Salutation.None ? iTitle.ToString() + ". " : "") + 
                    (iFirstname.Trim() != "" ? iFirstname.Trim() + " " : "") + 
                    (iMiddlename.Trim() != "" ? iMiddlename.Trim() + " " : "") + 
                    (iLastname.Trim() != "" ? iLastname.Trim() : ""));
            }
            else
            {
                return ((iTitle != Salutation.None ? iTitle.ToString() + ". " : "") + 
                    (iFirstname.Trim() != "" ? iFirstname.Trim() + " " : "") + 
                    (iLastname.Trim() != "" ? iLastname.Trim() : ""));
            }
        }

        public static string GetFullName(Gender iGender, Salutation iTitle, string iFirstname, string iLastname)
        {
            iTitle = Tools.UpdateTitle(iGender, iTitle);
            return ((iTitle != Salutation.None ? iTitle.ToString() + ". " : "") + 
                (iFirstname.Trim() != "" ? iFirstname.Trim() + " " : "") + 
                (iLastname.Trim() != "" ? iLastname.Trim() : ""));
        }

        /// <summary>
        /// Tildes become commas, so "AB~CD" shows as " (AB,CD)"; an empty string adds nothing, and
        /// null throws on Replace.
        /// </summary>
        public static string GetFullName(Gender iGender, Salutation iTitle, string iFirstname, string iLastname, string iProviderInitials)
        {
            iTitle = Tools.UpdateTitle(iGender, iTitle);
            return ((iTitle != Salutation.None ? iTitle.ToString() + ". " : "") + 
                (iFirstname.Trim() != "" ? iFirstname.Trim() + " " : "") + 
                (iLastname.Trim() != "" ? iLastname.Trim() : "") + 
                (iProviderInitials != "" ? " (" + iProviderInitials.Replace('~', ',') + ")" : ""));
        }

        /// <summary>
        /// iGender is not consulted; only Miss and Mrs change, both to Ms.
        /// </summary>
        private static Salutation UpdateTitle(Gender iGender, Salutation iTitle)
        {
            // Set from Miss | Mrs to Ms if required
            if (iTitle == Salutation.Miss || iTitle == Salutation.Mrs)
            {
                iTitle = Salutation.Ms;
            }
            return iTitle;
        }

        public static string GetFullName(string iFirstname, string iLastname)
        {
            return ((iFirstname.Trim() != "" ? iFirstname.Trim() + " " : "") + (iLastname.Trim() != "" ? iLastname.Trim() : ""));
        }

        public static int StartApplication(string iAppPath, string iArgs, Boolean iWait)
        {
            return StartApplication(iAppPath, false, iArgs, iWait);
        }

        /// <summary>
        /// iGlobal skips the File.Exists check, so a name the shell resolves can be launched. The
        /// exit code is returned only when iWait is true and the process starts. The result is -1
        /// when not waiting, when Start returns false or after a logged exception, and -2 when the
        /// file is missing.
        /// </summary>
        public static int StartApplication(string iAppPath, Boolean iGlobal, string iArgs, Boolean iWait)
        {
            Process p = null;
            int ecode = -1;
            try
            {
                if (iGlobal || File.Exists(iAppPath))
                {
                    p = new Process();

                    p.EnableRaisingEvents = false;
                    p.StartInfo.Arguments = iArgs;
                    p.StartInfo.FileName = iAppPath;

                    System.OperatingSystem os = System.Environment.OSVersion;
                    // The runas verb, which asks for elevation, is set only when the OS reports
                    // version 10.0 or 6.1.
                    if (os.Version.Major == 10 && os.Version.Minor == 0)
                    {
                        p.StartInfo.Verb = "runas";
                    }
                    else if (os.Version.Major == 6 && os.Version.Minor == 1)
                    {
                        p.StartInfo.Verb = "runas";
                    }

                    if (p.Start())
                    {
                        if (iWait)
                        {
                            p.WaitForExit();
                            ecode = p.ExitCode;
                        }
                    }
                }
                else
                {
                    // Set before the throw, so -2 survives the catch and is returned.
                    ecode = -2;
                    throw new Exception("Could not launch Application (" + iAppPath + ")");
                }
            }
            catch (Exception ex)
            {
                Logger.Write("StartApplication", "BLUE", ex, EventLogEntryType.Error);
            }
            finally
            {
                if (p != null)
                {
                    // Releases only the Process handle; a process that was not waited on keeps
                    // running.
                    p.Close();
                    p.Dispose();
                }
            }

            return ecode;
        }

        public static Platform GetPlatform()
        {
            SystemInfo lInfo = new SystemInfo();
            if ((Environment.OSVersion.Version.Major > 5) ||
                ((Environment.OSVersion.Version.Major == 5) && (Environment.OSVersion.Version.Minor >= 1)))
            {
                GetNativeSystemInfo(ref lInfo);
            }
            else
            {
                GetSystemInfo(ref lInfo);
            }

            // Any other value, including PROCESSOR_ARCHITECTURE_UNKNOWN, falls through to
            // Platform.Unknown.
            switch (lInfo.wProcessorArchitecture)
            {
                case PROCESSOR_ARCHITECTURE_IA64:
                    return Platform.IA64;

                case PROCESSOR_ARCHITECTURE_AMD64:
                    return Platform.X64;
                
                case PROCESSOR_ARCHITECTURE_INTEL:
                    return Platform.X86;
            }

            return Platform.Unknown;
        }

        public static Boolean IsEmailValid(string iEmailAddress)
        {
            if (iEmailAddress != null)
            {
                // The local part allows letters, digits, underscore, hyphen and dot. The domain is
                // dot-terminated labels or a bracketed dotted-number prefix, ending in 2 to 4
                // letters or 1 to 3 digits plus an optional bracket. A plus sign or a final label
                // longer than four letters fails.
                Regex r = new Regex("^([a-zA-Z0-9_\\-\\.]+)@((\\[[0-9]{1,3}\\.[0-9]{1,3}\\.[0-9]{1,3}\\.)|(([a-zA-Z0-9\\-]+\\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\\]?)$");
                if (r.IsMatch(iEmailAddress))
                {
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// From index 2 on, each username digit times a multiplier, modulo 10, must equal the
        /// password digit two places earlier. The multiplier is the year value at even indexes and
        /// 3 at odd ones. Example: for 2015 the value is 1+5 = 6, and for username AB123 the
        /// products are 1×6=6, 2×3=6 and 3×6=18, giving 8, so password 668 passes. Usernames of two
        /// chars or fewer return false, and a non-digit char throws FormatException.
        /// </summary>
        public static Boolean IsODAMembershipVerified(string iUsername, string iPassword, Int32 iYear)
        {
            Boolean lRet = false;
            Int32 lValue = 3;
            // Subtracts 1900 for years before 2000 and 2000 otherwise, so 1998 gives 98;
            // lYearValue then adds the tens and units digits.
            iYear = (iYear < 2000) ? iYear - 1900 : iYear - 2000;
            Int32 lYearValue = (iYear / 10) + (iYear % 10);

            for (Int32 lR = 2; lR < iUsername.Length; lR++)
            {
                Int32 lMultiplier = (lR % 2 == 0) ? lYearValue : lValue;
                if ((Convert.ToInt32(iUsername[lR].ToString()) * lMultiplier) % 10 != Convert.ToInt32(iPassword[lR-2].ToString()))
                {
                    break;
                }
                // lRet becomes true only when the last index is reached, because any mismatch
                // breaks out first.
                if (lR == iUsername.Length - 1)
                {
                    lRet = true;
                }
            }
            return lRet;
        }
    }
}
