using System;
using System.Collections.Generic;
using BLUE.Abstract.Generic;
using BLUE.Global.Abstract;

namespace BLUE.Abstract
{
    /// <summary>
    /// The organisation and office the program runs for.
    /// </summary>
    public static class AppProperties
    {
        public static Organization Org;

        public static Office CurrentOffice = new Office();

        /// <summary>
        /// The loaded organisation's id, else the one this terminal is registered to.
        /// </summary>
        public static int OrgId
        {
            get { return Org != null && Org.Id > 0 ? Org.Id : AppSettings.Terminal.OrganizationId; }
        }

        /// <summary>
        /// The current office's id, else the one this terminal is registered to.
        /// </summary>
        public static int OffId
        {
            get { return CurrentOffice != null && CurrentOffice.Id > 0 ? CurrentOffice.Id : AppSettings.Terminal.OfficeId; }
        }

        /// <summary>
        /// The address of the patient portal (Connect) that an organisation's patients use.
        /// </summary>
        public static string GetConnectUrl(int iOrgId)
        {
            return GenericAbstract.GetMessagingURL(false);
        }
    }

    /// <summary>
    /// The signed-in user, the patient and customer being worked with, and the key that encrypts
    /// the users' privileges. The program sets them as it signs in and opens records.
    /// </summary>
    public static class AppSession
    {
        public static User CurrentUser = new User();

        public static Client CurrentClient = new Client();

        public static Customer CurrentCustomer = new Customer();

        public static byte[] SecretKey;

        public static byte[] InitializationVector;

        public static string KeyId = string.Empty;
    }

    /// <summary>
    /// The user's preferences that the whole program follows.
    /// </summary>
    public static class Preference
    {
        public static Language Language = new Language();
    }

    /// <summary>
    /// Settings of organisations kept in the program's registry folder.
    /// </summary>
    public static class OrgProperties
    {
        /// <summary>
        /// The organisations whose network terminals see only their own office: the ids stored
        /// comma-separated under "excOrgs", none when nothing is stored.
        /// </summary>
        public static List<int> GetExceptionOrgs()
        {
            List<int> orgs = new List<int>();
            foreach (string part in (Tools.GetFromRegistryRoot("excOrgs") as string ?? string.Empty).Split(','))
            {
                int id;
                if (int.TryParse(part.Trim(), out id))
                {
                    orgs.Add(id);
                }
            }
            return orgs;
        }
    }
}
