/*
 * Sets up a program's folder and machine for its dependencies: it downloads support files from a
 * fixed web folder, installs runtimes, registers DirectShow filter DLLs and writes a
 * browser-emulation registry value. Main first derives the shared folder path into the static
 * filePath field, which every other method uses to build its paths, so it must run before anything
 * else. Download switches are handled first, then a fixed sequence of checks and installs runs in
 * one try block. Each helper catches its own errors and prints them, so a failed download or
 * install usually lets later steps continue.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Reflection;

namespace WindowsRegistryUpdater
{
    /// <summary>
    /// Console entry class; all members are static and share the folder held in filePath.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Executable name passed as the value name when UpdateIEWebControl writes the
        /// browser-emulation setting.
        /// </summary>
        private const string _prodVersionName = "TelnoNor Enterprise.exe";

        private const string _devVersionName = "TelnoNor.exe";

        /// <summary>
        /// Application folder, set once at the start of Main; every download target and installer
        /// path is built by appending a backslash and a file name to it.
        /// </summary>
        private static string filePath;

        private static void Main(string[] args)
        {
            // With no arguments, all three download groups run, as if "/g /f /o" had been given.
            if (args == null || args.Length == 0)
                args = new[] { "/g", "/f", "/o" };
            filePath = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase.Remove(0, 8));

            foreach (var arg in args)
            {
                // An empty or blank argument stops the loop, so any switches after it are ignored.
                if (string.IsNullOrWhiteSpace(arg))
                    break;

                // Only the first two characters count and case is ignored, so "/G" and "/gall"
                // both select the "/g" group; unknown switches fall to default and do nothing.
                switch (arg.Substring(0, 2).ToLower()) 
                {
                    case "/g":
                        // Speech-recognition and audio libraries plus a config file, downloaded
                        // unconditionally into the program folder, replacing any existing copies.
                        var googleSpeechFiles = new[]  
                        { 
                            "TelnoNor Enterprise.exe.config",
                            "Google.Api.CommonProtos.dll",
                            "Google.Api.Gax.dll",
                            "Google.Api.Gax.Grpc.dll",
                            "Google.Apis.Auth.dll",
                            "Google.Apis.Auth.PlatformServices.dll",
                            "Google.Apis.Core.dll",
                            "Google.Apis.dll",
                            "Google.Cloud.Speech.V1.dll",
                            "Google.LongRunning.dll",
                            "Google.Protobuf.dll",
                            "Grpc.Auth.dll",
                            "Grpc.Core.dll",
                            "grpc_csharp_ext.x64.dll",
                            "grpc_csharp_ext.x86.dll",
                            "NAudio.dll"
                        };

                        for (int i = 0; i < googleSpeechFiles.Length; i++)
                        {
                            var fileName = googleSpeechFiles[i];
                            DownloadFile(fileName, filePath + "\\" + fileName);
                        }
                        break;

                    case "/f":
                        // Flash files go into an Swf subfolder; CreateDirectory does nothing if it
                        // already exists, so repeated runs are fine.
                        var flashKeys = new[] { "VAnestheticsTool.swf", "VFillingTool.swf", "VSyringe.swf" };
                        System.IO.Directory.CreateDirectory(filePath + "\\Swf");

                        for (int i = 0; i < flashKeys.Length; i++)
                        {
                            var fileName = flashKeys[i];
                            DownloadFile(fileName, filePath + "\\Swf\\" + fileName);
                        }
                        break;

                    case "/o":
                        // WebView2 managed and loader DLLs, downloaded into the program folder
                        // like the "/g" group.
                        var files = new[] 
                        { 
                            "Microsoft.Web.WebView2.Core.dll", 
                            "Microsoft.Web.WebView2.WinForms.dll", 
                            "Microsoft.Web.WebView2.Wpf.dll", 
                            "WebView2Loader.dll" 
                        };

                        for (int i = 0; i < files.Length; i++)
                        {
                            var fileName = files[i];
                            DownloadFile(fileName, filePath + "\\" + fileName);
                        }
                        break;

                    default:
                        break;
                }
            }

            // The steps below run in this order on every start. An exception that escapes one of
            // them skips all remaining steps and prints a single failure message.
            try
            {
                if (!DotNetVersion48IsInstalled())
                    InstallDotNet48Runtime();
                else
                    Console.WriteLine(".NET Framework 4.8 already exist.");

                Console.WriteLine("***********************************************************");

                // Sets the browser-emulation registry value for the executable; this writes under
                // HKLM, so the process needs rights to modify it.
                UpdateIEWebControl();
                Console.WriteLine("Registry Installed!");

                Console.WriteLine("***********************************************************");

                // Registers the 32-bit filter DLLs, which must already be in the folder because
                // nothing downloads them.
                InstallRegSvr();
                Console.WriteLine("DirectShow Filters Installed!");

                Console.WriteLine("***********************************************************");

                //TWAIN
                if (!System.IO.File.Exists(filePath + "\\TWAINDSM32.dll"))
                    DownloadFile("TWAINDSM32.dll", filePath + "\\TWAINDSM32.dll");
                // Printed even if the download failed, because DownloadFile only reports errors
                // and does not return a status.
                Console.WriteLine("TWAIN 32 bit dll copied!");

                Console.WriteLine("***********************************************************");

                // The 64-bit runtime, filters and TWAIN DLL are handled only on a 64-bit OS.
                if (Environment.Is64BitOperatingSystem)
                    Install64BitRequirements();
                Console.WriteLine("***********************************************************");

                //EDGE WebView 2 Runtime
                if (!WebViewRuntimeIsInstalled())
                    InstallWebViewRuntime();
                else
                    Console.WriteLine("Microsoft Edge Webview2 Runtime already exist.");

                Console.WriteLine("***********************************************************");
            }
            catch (Exception ex)
            {
                Console.WriteLine("Unable to update registry! " + ex.Message);
            }
        }


        /// <summary>
        /// Fetches one file from a fixed base URL by appending fileName, so names must match the
        /// server's file names exactly. Errors are printed and swallowed, so callers cannot tell
        /// whether the file arrived.
        /// </summary>
        private static void DownloadFile(string fileName, string destinationPath)
        {
            try 
            {
                using (var client = new WebClient())
                   client.DownloadFile(new Uri("https://downloads.example/rf/" + fileName), destinationPath);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Unable to download " + fileName + "! " + ex.Message);
            }
        }


        /// <summary>
        /// Installs the Visual C++ 2013 x64 redistributable if it is not detected, then fetches and
        /// registers the 64-bit filter DLLs and fetches the 64-bit TWAIN DLL. Any exception ends
        /// this method only, not the caller's sequence.
        /// </summary>
        private static void Install64BitRequirements()
        { 
            try
            {
                // ProgramVersion.x64 is passed with the display name to the detection helper.
                if (!CheckAppIfInstalled.IsSoftwareInstalled("Microsoft Visual C++ 2013 Redistributable (x64)", ProgramVersion.x64))
                {
                    string path = filePath + "\\vcredist_x64.exe";
                    // An installer already in the folder is reused instead of downloaded again.
                    if (!System.IO.File.Exists(path))
                        DownloadFile("vcredist_x64.exe", path);

                    Process process = new Process();
                    process.StartInfo.FileName = path;
                    // Quiet install without reboot; WaitForExit blocks until the installer
                    // finishes, and its exit code is not read.
                    process.StartInfo.Arguments = " /install /quiet /norestart";
                    process.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.CreateNoWindow = true;
                    process.StartInfo.RedirectStandardOutput = true;
                    process.Start();
                    process.WaitForExit();
                    process.Close();

                    Console.WriteLine("C++ 2013 Redistributable Installed!");
                }
                
                string fileASYNC = filePath + "\\Async64.dll";
                string fileMP4 = filePath + "\\mp4demux64.dll";
                string fileTWAIN64 = filePath + "\\TWAINDSM64.dll";

                if (!System.IO.File.Exists(fileASYNC))
                    DownloadFile("Async64.dll", fileASYNC);
                // Registration is attempted even if the download failed; regsvr32 runs silently,
                // so a missing file produces no message.
                Registar_Dlls(fileASYNC);

                if (!System.IO.File.Exists(fileMP4))
                    DownloadFile("mp4demux64.dll", fileMP4);
                Registar_Dlls(fileMP4);

                Console.WriteLine("DirectShow Filters 64 bit Installed!");

                //TWAIN
                if (!System.IO.File.Exists(fileTWAIN64))
                    DownloadFile("TWAINDSM64.dll", fileTWAIN64);
                // The 64-bit TWAIN DLL is only copied, not registered.
                Console.WriteLine("TWAIN 64 bit dll copied!");
            }
            catch (Exception ex)
            {
                Console.WriteLine("Unable to update registry for 64 bit! " + ex.Message);
            }
        }


        private static void InstallRegSvr()
        {
            string filePathWithBackslash = filePath + "\\";

            Registar_Dlls(filePathWithBackslash + "Async.dll");
            Registar_Dlls(filePathWithBackslash + "mp4demux.dll");
        }


        /// <summary>
        /// Runs regsvr32 in silent mode on the given path and waits for it to exit. The path is
        /// quoted so folders containing spaces work. This parameter hides the static filePath field
        /// inside this method.
        /// </summary>
        private static void Registar_Dlls(string filePath)
        {
            try
            {
                string arguments = "/s " + string.Format("\"{0}\"", filePath);

                Process process = new Process();
                process.StartInfo.FileName = "regsvr32";
                process.StartInfo.Arguments = arguments;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.RedirectStandardOutput = true;
                process.Start();
                process.WaitForExit();
                process.Close();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }


        /// <summary>
        /// Reads the installed Internet Explorer version and writes that major version times 1000
        /// as the emulation value. For example, svcVersion "11.0.9600" gives major 11, so 11000 is
        /// written.
        /// </summary>
        private static void UpdateIEWebControl()
        {
            var archtitecture = OSVersionInfo.ProcessorBits.ToString();
            var osVersion = Environment.OSVersion.Version.Major;

            // OpenSubKey returns null when the key is absent, and then the method does nothing.
            var regVersionKey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Internet Explorer");

            if (regVersionKey != null)
            {
                var version = "";

                // svcVersion is preferred, and Version is the fallback.
                if (regVersionKey.GetValue("svcVersion") != null)
                    version = regVersionKey.GetValue("svcVersion").ToString();
                else if (regVersionKey.GetValue("Version") != null)
                    version = regVersionKey.GetValue("Version").ToString();

                // Versions of two characters or fewer are skipped.
                if (version.Length > 2)
                {
                    int ieVersion = -1;
                    // If the first segment is not a number, TryParse sets ieVersion to 0, which
                    // fails the check below and writes nothing.
                    int.TryParse(version.Split('.')[0], out ieVersion);
                    // Requires an OS major version of at least 5 and IE 8 or later.
                    if (osVersion >= 5 && ieVersion >= 8)
                    {
                        var regr = new ModifyRegistry();
                        regr.BaseRegistryKey = Registry.LocalMachine;
                        var exeName = _prodVersionName;

                        // The key path depends on the processor-bits text: one containing "64"
                        // uses the Wow6432Node branch, one containing "32" uses the native branch,
                        // and anything else writes nothing.
                        if (archtitecture.Contains("64"))
                        {
                            regr.SubKey = @"SOFTWARE\Wow6432Node\Microsoft\Internet Explorer\MAIN\FeatureControl\FEATURE_BROWSER_EMULATION";
                            regr.Write(exeName, ieVersion * 1000);
                        }
                        else if (archtitecture.Contains("32"))
                        {
                            regr.SubKey = @"SOFTWARE\Microsoft\Internet Explorer\MAIN\FeatureControl\FEATURE_BROWSER_EMULATION";
                            regr.Write(exeName, ieVersion * 1000);
                        }
                    }
                }
            }
            
        }


        /// <summary>
        /// Check if Microsoft Edge WebView2 Runtime is installed
        /// </summary>
        private static bool WebViewRuntimeIsInstalled()
        {
            string string32 = @"SOFTWARE\WOW6432Node\Microsoft\EdgeUpdate\Clients";
            string string64 = @"SOFTWARE\Microsoft\EdgeUpdate\Clients";

            // On a 64-bit OS the WOW6432Node view is searched; otherwise the native Clients key is
            // used.
            using (RegistryKey clients = Registry.LocalMachine.OpenSubKey(Environment.Is64BitOperatingSystem ? string32 : string64))
            {
                if (clients != null)
                {
                    // Compares subkey names to this identifier with exact, case-sensitive string
                    // equality.
                    if (clients.GetSubKeyNames().Any(key => key.Equals("{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}")))
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Install Microsoft Edge Webview2 Runtime
        /// </summary>
        private static void InstallWebViewRuntime()
        {
            Console.WriteLine("Waiting to Install Microsoft Edge Webview2 Runtime ...");

            // The bootstrapper is reused if it is already present, and downloaded otherwise.
            string webView2MsiPath = filePath + "\\MicrosoftEdgeWebview2Setup.exe";
            if (!System.IO.File.Exists(webView2MsiPath))
                DownloadFile("MicrosoftEdgeWebview2Setup.exe", webView2MsiPath);

            Process process = new Process();
            process.StartInfo.FileName = webView2MsiPath;
            // Silent install. This method has no try/catch, so a failure to start the process
            // propagates to Main and skips the steps after it.
            process.StartInfo.Arguments = " /silent /install";
            process.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.RedirectStandardOutput = true;
            process.Start();
            process.WaitForExit();
            process.Close();

            Console.WriteLine("Microsoft Edge Webview2 Runtime Installed!");
        }

        /// <summary>
        /// Determine whether .NET Framework 4.8 or later is installed
        /// </summary>
        private static bool DotNetVersion48IsInstalled()
        {
            string string32 = @"SOFTWARE\wow6432Node\Microsoft\NET Framework Setup\NDP\v4\Full\";
            string string64 = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\";

            // As with the WebView2 check, the WOW6432Node view is read on a 64-bit OS.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Environment.Is64BitOperatingSystem ? string32 : string64))
            {
                if (key != null && key.GetValue("Release") != null)
                {
                    // The Release value is cast directly to int, and 528040 or higher counts as
                    // installed.
                    if ((int)key.GetValue("Release") >= 528040)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Install .NET Framework 4.8
        /// </summary>
        private static void InstallDotNet48Runtime()
        {
            Console.WriteLine("Waiting to Install .NET Framework 4.8 ...");

            // The web installer is reused if present; /q runs it quietly and /norestart suppresses
            // the reboot.
            string dotNet48RtPath = filePath + "\\ndp48-web.exe";
            if (!System.IO.File.Exists(dotNet48RtPath))
                DownloadFile("ndp48-web.exe", dotNet48RtPath);

            Process process = new Process();
            process.StartInfo.FileName = dotNet48RtPath;
            process.StartInfo.Arguments = " /q /norestart";
            process.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.CreateNoWindow = true;
            // Output is not redirected here, unlike the other installers. Any exception propagates
            // to Main's catch.
            process.Start();
            process.WaitForExit();
            process.Close();

            Console.WriteLine(".NET Framework 4.8 Installed!");   
        }        
    }

    /// <summary>
    /// Architecture selector passed to the installed-software check in Install64BitRequirements.
    /// </summary>
    public enum ProgramVersion
    {
        x86,
        x64
    }
}
