using System;
using System.Collections.Generic;
using BLUE.Abstract;
using BLUE.Abstract.Briefcase;
using BLUE.Abstract.Generic;
using BLUE.DB;
using BLUE.DB.Briefcase;
using BLUE.DB.Generic;
using BLUE.Global.Abstract;

namespace BLUE.Common
{
    public static class SendEmail
    {
        /// <summary>
        /// E-mails the link of a smart form to each of the patient's addresses (loaded when none
        /// are given), each saved as an e-mail row first, from the sending user's name and address
        /// (which MailDAO.SendEmail checks) and under the form's name. True when every one was sent.
        /// </summary>
        public static bool SendSmartForm(int iOrgId, int iOffId, int iUserId, string iLink, int iClientId, List<Contact> iEmails, int iFormId)
        {
            Exception err = null;
            List<Contact> emails = iEmails ?? ClientDAO.ClientGetContacts(iClientId, ((short)ContactType.Email).ToString(), out err);
            if (err != null || emails == null || emails.Count == 0)
            {
                return false;
            }
            User user = UserDAO.GetUserById(iUserId, iOrgId, CompactType.None, false, out err, false);
            SmartForm form = err == null ? FormDAO.SmartFormGetById(iFormId, iOrgId, iUserId, false, out err) : null;
            if (err != null)
            {
                return false;
            }
            bool sent = true;
            foreach (Contact email in emails)
            {
                EmailTransaction transaction = MailDAO.EmailTransactionSave(new EmailTransaction
                {
                    OrgId = iOrgId,
                    UserId = iUserId,
                    UserName = user.FullName,
                    UserEmail = user.Email,
                    PersonId = iClientId,
                    PersonType = PeopleTypes.Client,
                    Type = EmailContentTypes.PatientForm,
                    EmailAddress = email.Value,
                    RefId = iFormId,
                    RefName = form == null ? "" : form.Name,
                    MailBody = iLink,
                    Files = new string[0]
                }, out err);
                sent &= err == null && MailDAO.SendEmail(transaction, out err);
            }
            return sent;
        }
    }
}
