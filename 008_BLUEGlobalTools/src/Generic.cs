using System.Diagnostics;
using BLUE.Global.Abstract;

namespace BLUE.Global.Tools
{
    /// <summary>
    /// The licence and installation details kept in the program's registry folder, and opening
    /// a link.
    /// </summary>
    public static class Generic
    {
        public static object GetFromRegistry(string iProperty)
        {
            return Abstract.Tools.GetFromRegistry(iProperty);
        }

        public static object RegistryCustomerId
        {
            get { return GetFromRegistry("cusId"); }
        }

        /// <summary>
        /// The company the licence was issued to.
        /// </summary>
        public static object RegistryC
        {
            get { return GetFromRegistry("c"); }
        }

        /// <summary>
        /// The city the licence was issued to.
        /// </summary>
        public static object RegistryCC
        {
            get { return GetFromRegistry("cc"); }
        }

        /// <summary>
        /// The serial number of this installation.
        /// </summary>
        public static object RegistrySrn
        {
            get { return GetFromRegistry("srn"); }
        }

        /// <summary>
        /// The number of licences; 0 when none is stored.
        /// </summary>
        public static int RegistryNumLic
        {
            get { return GetFromRegistry("numLic") as int? ?? 0; }
        }

        /// <summary>
        /// The organization of this installation; 0 when none is stored.
        /// </summary>
        public static int RegistryOrganizationId
        {
            get { return GetFromRegistry("orgId") as int? ?? 0; }
            set { Abstract.Tools.SaveToRegistry("orgId", value); }
        }

        /// <summary>
        /// Opens the link in the default browser.
        /// </summary>
        public static void CallURL(string iUrl)
        {
            Process.Start(iUrl);
        }
    }
}
