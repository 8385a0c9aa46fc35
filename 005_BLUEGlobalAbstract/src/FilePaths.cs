/*
 * Keeps the application's folder and file paths as static strings and creates folders as the paths
 * are assigned. Assigning AppPath drives most of it: it picks a common data root, derives each
 * folder from that root, and assigns Res, Xray and WebView2 through setters that build their own
 * subfolders, so the order of assignments matters. PatientImages and OrgPath are set on their own
 * and create their Forms folders the same way.
 */
using System;
using System.IO;

namespace BLUE.Global.Abstract
{
    public static class FilePaths
    {
        public static string _appPath;
        /// <summary>
        /// AppSettings.IsEnterpriseServer is read only when AppPath is assigned, so set it first.
        /// Pass AppPath with no trailing separator, because '\\' is appended; e.g. 'C:\\App' on an
        /// enterprise server gives CommonAppData 'C:\\App\\', RegFolder 'C:\\App\\Reg\\' and
        /// ResImplants 'C:\\App\\Res\\Implants\\'.
        /// </summary>
        public static string AppPath
        {
            get { return _appPath; }
            set
            {
                _appPath = value;
                if(!AppSettings.IsEnterpriseServer)
                    CommonAppData = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "\\TelnoNor\\";
                else
                    CommonAppData = _appPath + "\\";
                // CommonAppData has to be set before these lines, since every folder below is
                // built from it.
                RegFolder = CommonAppData + "Reg\\";
                ConfirmDirectory(RegFolder);

                Res = CommonAppData + "Res\\";
                ConfirmDirectory(Res);
                Xray = CommonAppData + "Xray\\";
                ConfirmDirectory(Xray);
                WebView2 = CommonAppData + "EdgeBrowserData\\";
                ConfirmDirectory(WebView2);
                SwfPath = _appPath + "\\swf\\";
                ConfirmDirectory(SwfPath);

                XMLDir = CommonAppData + "XML\\";
                ConfirmDirectory(XMLDir);

                // LogDir depends on XMLDir being set just above; QueueFile and LoggerFile are only
                // paths, and LoggerFile's xml folder under the application path is not created
                // here.
                LogDir = XMLDir + "Logs\\";
                ConfirmDirectory(LogDir);
                QueueFile = XMLDir + "Queue.xml";

                LoggerFile = _appPath + "\\xml\\Log.xml";

                // The Backup setter only stores the value, so the folder is created here.
                Backup = CommonAppData + "Backup\\";
                ConfirmDirectory(Backup);
            }
        }
        public static string DBFile;
        /// <summary>
        /// The database file of the drug and provider lists that the drug and provider searches
        /// open; set it where that file is installed.
        /// </summary>
        public static string XtraDBFile = "C:\\Source Control\\Dental\\Projects\\Dental\\BLUE.DB\\DBs\\XtraDB.mdf";
        public static string ConnString;
        public static string SwfPath;
        public static string _res;
        /// <summary>
        /// _res is stored before the subpaths that read it; the value should end with a separator,
        /// e.g. 'C:\\D\\Res\\' gives ResImplants 'C:\\D\\Res\\Implants\\' and
        /// 'C:\\D\\Res\\CS\\Audio'.
        /// </summary>
        public static string Res
        {
            get { return _res; }
            set
            {
                _res = value;
                ConfirmDirectory(Res);
                ResImplants = Res + "Implants\\";
                ConfirmDirectory(ResImplants);
                AppResImages = Res + "AppImg\\";
                ConfirmDirectory(AppResImages);
                ResMedProd = Res + "MedProd\\";
                ConfirmDirectory(ResMedProd);
                CSPath = Res + "CS\\";
                ConfirmDirectory(CSPath);
                EmailPath = Res + "Email\\";
                ConfirmDirectory(EmailPath);

                ConfirmDirectory(CSPath + "Audio");
                ConfirmDirectory(CSPath + "Images");
                ConfirmDirectory(CSPath + "Videos");

                IconFile = Res + "Icon.ico";
            }
        }
        public static string _xray;
        public static string Xray
        {
            get { return _xray; }
            set
            {
                _xray = value;
                ConfirmDirectory(_xray);
            }
        }
        public static string AppResImages;
        public static string ResImplants;
        public static string ResMedProd;
        public static string CSPath;
        public static string LoggerFile;

        public static string SecondResourcePath;
        public static string FormImagesPath;
        public static string FormImageBackupPath;
        public static string XMLDir;

        public static string LogDir;
        public static string QueueFile;

        public static string SharedFolder;
        public static string IconFile;

        private static string _patientImages;
        public static string PatientFormImages;
        /// <summary>
        /// Unlike ConfirmDirectory, Directory errors here reach the caller; 'Forms\\' is appended
        /// directly, so 'D:\\P\\' gives PatientFormImages 'D:\\P\\Forms\\'.
        /// </summary>
        public static string PatientImages {
            get { return _patientImages; }
            set
            {
                _patientImages = value;
                if(!Directory.Exists(_patientImages))
                    Directory.CreateDirectory(_patientImages);

                PatientFormImages = value + "Forms\\";
                if(!Directory.Exists(PatientFormImages))
                    Directory.CreateDirectory(PatientFormImages);
            }
        }

        public static string ExePath;
        public static string CommonAppData;
        public static string RegFolder;
        public static string EmailPath;
        public static string _backup;
        public static string Backup
        {
            get { return _backup; }
            set { _backup = value; }
        }

        private static string _webView2;
        public static string WebView2
        {
            get { return _webView2; }
            set
            {
                _webView2 = value;
                ConfirmDirectory(_webView2);
            }
        }
        private static string _orgPath;
        /// <summary>
        /// Same pattern as PatientImages: 'D:\\Org\\' creates 'D:\\Org\\Forms\\' and
        /// 'D:\\Org\\Forms\\Backup\\', and errors reach the caller.
        /// </summary>
        public static string OrgPath
        {
            get { return _orgPath; }
            set
            {
                _orgPath = value;
                FormImagesPath = _orgPath + "Forms\\";
                if(!Directory.Exists(FormImagesPath))
                    Directory.CreateDirectory(FormImagesPath);

                FormImageBackupPath = FormImagesPath + "Backup\\";
                if(!Directory.Exists(FormImageBackupPath))
                    Directory.CreateDirectory(FormImageBackupPath);
            }
        }
        /// <summary>
        /// Returns false only when the existence check or creation throws; a null, empty or
        /// whitespace path does nothing and returns true. The setters ignore the result, so the
        /// path is stored even if its folder couldn't be made.
        /// </summary>
        public static bool ConfirmDirectory(string iPath)
        {
            try
            {
                if(!string.IsNullOrWhiteSpace(iPath))
                {
                    if(!Directory.Exists(iPath))
                        Directory.CreateDirectory(iPath);
                }
            }
            catch
            {
                return false;
            }
            return true;
        }
    }
}
