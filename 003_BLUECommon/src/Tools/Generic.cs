using System;
using BLUE.Abstract;
using BLUE.Abstract.Briefcase;
using BLUE.DB.Briefcase;
using BLUE.Global.Abstract;

namespace BLUE.Common.Tools
{
    public static class Generic
    {
        /// <summary>
        /// The patient portal's link to a smart form sent to a patient, and the form's name.
        /// </summary>
        public static Tuple<string, string> GetLinkForFormForNewClient(int iOrgId, int iOffId, int iUserId, int iClientId, int iFormId, string iReference)
        {
            return FormLink(iOrgId, iUserId, iFormId, "cid=" + GenericAbstract.EncryptUrlSafe(iClientId.ToString()) + "&ofid=" + GenericAbstract.EncryptUrlSafe(iOffId.ToString()), iReference, false);
        }

        /// <summary>
        /// The patient portal's link to a smart form sent in a broadcast item, and the form's name;
        /// shortened for a text message when iShortenLink is set.
        /// </summary>
        public static Tuple<string, string> GetLinkForFormForNewClient(int iBroadcastItemId, int iFormId, int iUserId, string iReference, bool iShortenLink, int iOrgId)
        {
            return FormLink(iOrgId, iUserId, iFormId, "id=" + GenericAbstract.EncryptUrlSafe(iBroadcastItemId.ToString()), iReference, iShortenLink);
        }

        private static Tuple<string, string> FormLink(int iOrgId, int iUserId, int iFormId, string iItem, string iReference, bool iShortenLink)
        {
            string link = AppProperties.GetConnectUrl(iOrgId) + "/resourcepage.aspx?" + iItem +
                "&f=" + GenericAbstract.EncryptUrlSafe(iFormId.ToString()) + "&u=" + GenericAbstract.EncryptUrlSafe(iUserId.ToString()) +
                (string.IsNullOrEmpty(iReference) ? string.Empty : "&ref=" + GenericAbstract.EncryptUrlSafe(iReference));
            Exception err;
            SmartForm form = FormDAO.SmartFormGetById(iFormId, iOrgId, iUserId, false, out err);
            return Tuple.Create(iShortenLink ? Global.Tools.Utils.ShortenURL(link) : link, form != null ? form.Name : string.Empty);
        }
    }
}
