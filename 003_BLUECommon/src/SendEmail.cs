using System;
using System.Collections.Generic;
using BLUE.Abstract;
using BLUE.Abstract.Generic;
using BLUE.DB;
using BLUE.DB.Generic;

namespace BLUE.Common
{
    public static class SendEmail
    {
        /// <summary>
        /// E-mails the link of a smart form to each of the patient's addresses (loaded when none
        /// are given). True when every one was sent.
        /// </summary>
        public static bool SendSmartForm(int iOrgId, int iOffId, int iUserId, string iLink, int iClientId, List<Contact> iEmails, int iFormId)
        {
            Exception err = null;
            List<Contact> emails = iEmails ?? ClientDAO.ClientGetContacts(iClientId, ((short)ContactType.Email).ToString(), out err);
            if (err != null || emails == null || emails.Count == 0)
            {
                return false;
            }
            bool sent = true;
            foreach (Contact email in emails)
            {
                EmailTransaction transaction = new EmailTransaction
                {
                    OrgId = iOrgId,
                    UserId = iUserId,
                    PersonId = iClientId,
                    PersonType = PeopleTypes.CLIENT,
                    Type = EmailContentTypes.Form,
                    EmailAddress = email.Value,
                    RefId = iFormId,
                    MailBody = iLink
                };
                sent &= MailDAO.SendEmail(transaction, out err);
            }
            return sent;
        }
    }
}
