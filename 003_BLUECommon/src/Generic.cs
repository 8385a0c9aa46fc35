/*
 * Static helpers for a desktop client that send form or survey links to a client by SMS, and keep
 * eConsult meeting records in step with appointments. The link senders find mobile contacts first.
 * They then save a broadcast item without notification so that it gets an Id, build the link from
 * that Id, and save the item again with SMS-only notification. The meeting helpers read and write
 * eConsult connect items whose Val holds serialized MeetingInformation. Several of them share the
 * static GoToMeeting.Credentials, which GetCredential loads lazily and GetMeetinginfo can swap for
 * another account. Most errors come back through out or ref Exception parameters, and many paths
 * also show a message box.
 */
using BLUE.Abstract.Generic;
using BLUE.Abstract.Schedule;
using BLUE.DB.Generic;
using BLUE.DB.Schedule;
using BLUE.Global.Abstract;
using BLUE.Global.Tools;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Appointment = BLUE.Abstract.Schedule.Appointment;
using Calendar = BLUE.Abstract.Schedule.Calendar;


namespace BLUE.Common
{
    public static class Generic
    {
        /// <summary>
        /// Builds a form link for the client and then sends the form through the SmartForm branch
        /// of SendLinkToClient. Only the client's mobile contacts are passed on. If the client has
        /// none, SendLinkToClient loads them from the store.
        /// </summary>
        public static void SendSmartForm(int iOrgId, int iOffId, int iUserId, int iFormId, Client iClient)
        {
            Tools.Generic.GetLinkForFormForNewClient(iOrgId, iOffId, iUserId, iClient.Id, iFormId, null);
            var phones = iClient.Contacts.Where(c => c.Type == Abstract.ContactType.Mobile).ToList();
            SendLinkToClient(iOrgId, iOffId, iClient.Id, iFormId, iUserId, "", Abstract.BroadcastItemTypes.SmartFormSent, Abstract.ConnectNotifyReason.SmartForm, phones, true);
        }


        /// <summary>
        /// Returns true only when contacts are found, both broadcast saves succeed and the email
        /// send reports success. Every failure path returns false and shows no message. The
        /// caller's iSmsText is kept in front of the link, unlike the SmartForm branch of
        /// SendLinkToClient.
        /// </summary>
        public static bool SendLinkToClientweb(int iOrgId, int iOffId, int iClientId, int iFormId, int iUserId, string iSmsText,  string iRefrence, Abstract.BroadcastItemTypes iBroadcastItemType, Abstract.ConnectNotifyReason iConnectNotifyReason, List<Contact> iContact, bool iCheckExist)
        {
            System.Exception ex = null;
            var contact = GetContact(iClientId, iContact, ref ex);
            if (ex == null && contact.Count > 0)
            {
                var firstPhone = contact.First();
                BroadcastItem broadcastItem = new BroadcastItem
                {
                    Sender = new User { Id = iUserId },
                    OrgId = iOrgId,
                    OffId = iOffId,
                    ReceiverOrgId = iOrgId,
                    Patient = new Client { Id = iClientId },
                    Content = iSmsText,
                    BroadcastItemType = iBroadcastItemType
                };
                // This first save uses ConnectNotifyPreference.None, so nothing is sent yet. It
                // only stores the item so that broadcastItem.Id exists for the link built below.
                broadcastItem = BroadcastDAO.BroadcastItemSave(broadcastItem, null, Abstract.ConnectNotifyPreference.None, iConnectNotifyReason, -1, true, out ex);
                if (ex == null)
                {
                    var linkandFormName = 
                        Tools.Generic.GetLinkForFormForNewClient(broadcastItem.Id, iFormId, iUserId, iRefrence, true, broadcastItem.OrgId);
                    // If iSmsText is empty, the content starts with a space followed by the link.
                    broadcastItem.Content = iSmsText + " " + linkandFormName.Item1;
                    // FileNames holds the form Id and the second tuple element joined by '|'. For
                    // example, form 12 and a second element "X" give "12|X".
                    broadcastItem.FileNames = iFormId.ToString() + "|" + linkandFormName.Item2;
                    // The second save uses SmsOnly with the filled-in content, and this is the
                    // save that triggers the SMS.
                    BroadcastDAO.BroadcastItemSave(broadcastItem, null, Abstract.ConnectNotifyPreference.SmsOnly, iConnectNotifyReason, -1, true, out ex);
                    if (ex == null)
                    {
                        // The form link is also emailed to the client, and the result of that send
                        // becomes the method's result.
                        return SendEmail.SendSmartForm(iOrgId, iOffId, iUserId, linkandFormName.Item1,iClientId,null, iFormId);
                    }
                }

                return false;
            }
            else if (ex != null)
            {
                return false;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Delegates to the full overload with form Id 0, user Id 2, no contact list and no
        /// existence check. Because no list is passed, the mobile contacts are always loaded from
        /// the store.
        /// </summary>
        public static bool SendLinkToClient(int iOrgId, int iOffId, int iClientId, string iSmsText, Abstract.BroadcastItemTypes iBroadcastItemType, Abstract.ConnectNotifyReason iConnectNotifyReason, List<Contact> iContact, bool iCheckExist)
        {
            return SendLinkToClient(iOrgId, iOffId, iClientId, 0,2 , iSmsText, iBroadcastItemType, iConnectNotifyReason, null, false);
        }

        /// <summary>
        /// Interactive version of the link sender: it reports each outcome in a message box and
        /// returns true only after a successful SMS-preference save. When iCheckExist is set and
        /// items of the same type already exist for the client, the user is asked to confirm.
        /// Answering No returns false before anything is saved.
        /// </summary>
        public static bool SendLinkToClient(int iOrgId, int iOffId, int iClientId, int iFormId, int iUserId, string iSmsText, Abstract.BroadcastItemTypes iBroadcastItemType, Abstract.ConnectNotifyReason iConnectNotifyReason, List<Contact> iContact, bool iCheckExist)
        {
            bool flag = false;
            System.Exception ex = null;
            var contact = GetContact(iClientId, iContact, ref ex);
            if (ex == null && contact.Count > 0)
            {
                if (iCheckExist)
                {
                    var listBc = BroadcastDAO.GetItemByType(iOrgId, iOffId, iClientId, Abstract.MessageStatus.All, iBroadcastItemType, out ex);
                    if (ex == null && listBc.Count > 0)
                    {
                        // Any existing item of this broadcast type counts, whatever its status,
                        // because MessageStatus.All is used.
                        if (VMessageBoxWPF.Show("The Link has already been sent to the patient. Do you want to send it again?", "Send Link", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                        {
                            return false;
                        }
                    }
                    else if (ex != null)
                    {
                        // If the existence lookup fails, the error is shown but sending still
                        // continues.
                        VMessageBoxWPF.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }
                    
                }
                var firstPhone = contact.First();
                BroadcastItem broadcastItem = new BroadcastItem
                {
                    Sender = new User { Id = iUserId },
                    OrgId = iOrgId,
                    OffId = iOffId,
                    ReceiverOrgId = iOrgId,
                    Patient = new Client {Id = iClientId },
                    Content = iSmsText,
                    BroadcastItemType = iBroadcastItemType
                };
                // Only SmartForm sends need the two-step save, because the link is built from the
                // saved item's Id. Here the content is replaced by the link alone, so iSmsText is
                // not sent.
                if (iConnectNotifyReason == Abstract.ConnectNotifyReason.SmartForm)
                {
                    broadcastItem = BroadcastDAO.BroadcastItemSave(broadcastItem, null, Abstract.ConnectNotifyPreference.None, iConnectNotifyReason, -1, true, out ex);
                    if (ex == null)
                    {
                        var linkandFormName = Tools.Generic.GetLinkForFormForNewClient(broadcastItem.Id, iFormId, iUserId, null, true, broadcastItem.OrgId);
                        broadcastItem.Content = linkandFormName.Item1;
                        broadcastItem.FileNames = iFormId.ToString() +"|"+ linkandFormName.Item2;
                        BroadcastDAO.BroadcastItemSave(broadcastItem, null, Abstract.ConnectNotifyPreference.SmsOnly, iConnectNotifyReason, -1, true, out ex);
                        if (ex == null)
                        {
                            // The box title is the enum name of the item type. Any type other than
                            // SurveySent is reported as a questionnaire.
                            VMessageBoxWPF.Show(iBroadcastItemType == Abstract.BroadcastItemTypes.SurveySent ? "Survey was sent" : "Questionnaire was sent", iBroadcastItemType.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Information);

                            flag = true;
                        }
                        else
                        {
                            VMessageBoxWPF.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        }
                    }
                    else
                    {
                        VMessageBoxWPF.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }
                }
                else
                {
                    // Types other than SmartForm are sent in one SMS-only save with iSmsText as
                    // the content.
                    BroadcastDAO.BroadcastItemSave(broadcastItem, null, Abstract.ConnectNotifyPreference.SmsOnly, iConnectNotifyReason, -1, true, out ex);
                    if (ex == null)
                    {
                        VMessageBoxWPF.Show(iBroadcastItemType == Abstract.BroadcastItemTypes.SurveySent ? "Survey was sent" : "Questionnaire was sent", iBroadcastItemType == Abstract.BroadcastItemTypes.SurveySent ? "Survey" : "Questionnaire", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        flag = true;
                    }
                    else
                    {
                        VMessageBoxWPF.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }
                }
            }
            else 
            {
                if(ex != null)
                    VMessageBoxWPF.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                else
                {
                    // This is reached when the lookup succeeds but returns no contacts, or when an
                    // empty list comes back.
                    VMessageBoxWPF.Show(String.Format("Patient does not have mobile number to send {0}!", iConnectNotifyReason.ToString()), "No Mobile Number", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            return flag;
        }

        /// <summary>
        /// An explicit non-empty list is returned as it is, and err is left untouched. A null or
        /// empty list makes it query the client's contacts filtered by the Mobile type code passed
        /// as a string. Callers set err to null beforehand and test it afterwards.
        /// </summary>
        private static List<Contact> GetContact(int iClientId, List<Contact> iContact, ref System.Exception err)
        {
            if (iContact == null || iContact.Count <= 0)
                return ClientDAO.ClientGetContacts(iClientId, ((short)Abstract.ContactType.Mobile).ToString(), out err);
            return iContact;
        }

        /// <summary>
        /// Returns true once GoToMeeting.StartMeeting reports no error, even if writing the history
        /// entry fails afterwards. A meeting Id of -1 or lower, or missing credentials
        /// (GetMeetinginfo returns null), leaves the result false.
        /// </summary>
        public static bool StartGoToMeeting(ConnectItem connect, bool iSaveHisotry)
        {
            bool retVal = false;
            if (connect != null)
            {
                var meetingInformation = GetMeetinginfo(connect);
                if (meetingInformation != null && meetingInformation.MeetingId > -1)
                {
                    System.Exception ex;
                    GoToMeeting.StartMeeting(meetingInformation, out ex);
                    if (ex == null)
                    {
                        retVal = true;
                        if (iSaveHisotry)
                        {
                            // The history entry records the current session user and points to the
                            // connect item only by its Id.
                            var historyItem = new HistoryItem(connect.ClientId, Abstract.AppSession.CurrentUser.Id, Abstract.ActionTypes.StartGoToMeeting);
                            historyItem.RefPrimaryObject = new ConnectItem() { Id = connect.Id };
                            ClientDAO.HistoryItemAdd(historyItem, out ex);
                        }
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Returns null without setting err when no GoTo credentials can be found. If creating the
        /// meeting fails, it returns an empty ConnectItem with err set, so callers must check err
        /// and not just test for null.
        /// </summary>
        public static ConnectItem CreateGoToMeeting(Appointment iAppointment, out System.Exception err)
        {
            ConnectItem retVal = new ConnectItem();
            err = null;
            if (!GetCredential())
                return null;
            var meetingInformation = GoToMeeting.CreateGoToMeeting(iAppointment, ref err);
            if (err == null)
            {
                retVal = CreateConnectItem(iAppointment, meetingInformation, Abstract.ConnectNotifyReason.CreateeConsult, out err);
            }
            return retVal;
        }

        /// <summary>
        /// If no stored meeting is found for the appointment, it returns an empty ConnectItem with
        /// err still null. Otherwise the meeting is deleted remotely and the record is re-saved
        /// with the DeleteeConsult reason.
        /// </summary>
        public static ConnectItem DeleteGoToMeeting(Appointment iAppointment, out System.Exception err)
        {
            err = null;
            ConnectItem retVal = new ConnectItem();
            var meetingInformation = GetMeetinginfo(iAppointment);
            if (meetingInformation != null)
            {
                GoToMeeting.DeleteMeeting(meetingInformation, ref err);
                if (err == null)
                {
                    retVal = CreateConnectItem(iAppointment, meetingInformation, Abstract.ConnectNotifyReason.DeleteeConsult, out err);
                }
            }
            return retVal;
        }

        public static ConnectItem UpdateGoToMeeting(Appointment iAppointment, out System.Exception err)
        {
            err = null;
            ConnectItem retVal = new ConnectItem();
            var meetingInformation = GetMeetinginfo(iAppointment);
            if (meetingInformation != null)
            {
                // The meeting is moved to the appointment's current AppFrom and AppTo, and the
                // returned information replaces the stored copy.
                meetingInformation = GoToMeeting.UpdateMeeting(meetingInformation, iAppointment.AppFrom, iAppointment.AppTo, ref err);
                if (err == null)
                {
                    retVal = CreateConnectItem(iAppointment, meetingInformation, Abstract.ConnectNotifyReason.UpdateeConsult, out err);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Looks up the active eConsult connect item for the appointment and builds a fresh item
        /// from the meeting information. The fresh item keeps the existing record's Id, then it is
        /// saved with SMS and email notification. If the lookup fails, the save is skipped, the
        /// error is shown, and the unsaved item is returned. A null appointment skips the lookup,
        /// and the session's client and user are used instead.
        /// </summary>
        public static ConnectItem CreateConnectItem(Appointment iAppointment, MeetingInformation iMeetingInformation, Abstract.ConnectNotifyReason iConnectNotifyReason, out System.Exception err)
        {
            err = null;
            ConnectItem retVal = null;
            if (iAppointment != null)
            {
                var connectItems = ConnectDAO.ConnectItemGetByRefId(Abstract.AppProperties.OrgId, iAppointment.OfficeId, iAppointment.ClientId,
                    Abstract.ConnectItemTypes.eConsult, ((short)Abstract.OnOrOff.On).ToString(), iAppointment.Id, false, out err);
                if (connectItems?.Count > 0)
                {
                    retVal = connectItems.FirstOrDefault();
                }
            }
            var newConnect = CreateConnectItem(iAppointment, iMeetingInformation);
            // The Id is copied only when an active record was found, so an existing row carries
            // over its Id rather than starting a new item.
            if (retVal != null && retVal.Id > -1)
            {
                newConnect.Id = retVal.Id;
            }
            if (err == null)
            {
                newConnect = ConnectDAO.ConnectItemSave(newConnect, false, Abstract.ConnectNotifyPreference.SmsEmail, out err, iConnectNotifyReason);
            }
            if (err == null)
            {
                VMessageBoxWPF.Show("eConsult message was sent", EnumDescription.GetDescriptionFromEnumValue(iConnectNotifyReason), MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                VMessageBoxWPF.Show(err.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            return newConnect;
        }

        /// <summary>
        /// Any exception, including one from a missing appointment, is swallowed and turns into
        /// null. A lookup error reported through err is not checked either, and a null list also
        /// gives null.
        /// </summary>
        public static MeetingInformation GetMeetinginfo(Appointment iAppointment)
        {
            try
            {
                var connectItems = ConnectDAO.ConnectItemGetByRefId(Abstract.AppProperties.OrgId, iAppointment.OfficeId, iAppointment.ClientId ,
                    Abstract.ConnectItemTypes.eConsult, ((short)Abstract.OnOrOff.On).ToString(), iAppointment.Id, false, out var err);
                if (connectItems?.Count > 0)
                {
                    return GetMeetinginfo(connectItems.FirstOrDefault());
                }
            }catch
            {
                //ignore
            }
            return null;
        }

        /// <summary>
        /// The stored meeting may belong to a different GoTo account than the one now loaded. When
        /// it does, GoToUserId is read as the Id of a connect item whose Val holds that account's
        /// credentials, and those replace the shared static credentials. GetCredential then makes
        /// sure some credentials are loaded.
        /// </summary>
        private static MeetingInformation GetMeetinginfo(ConnectItem iConnectItem)
        {
            MeetingInformation meetingInformation = JsonConvert.DeserializeObject<MeetingInformation>(iConnectItem.Val);
            if (meetingInformation.MeetingId > -1 && !string.IsNullOrWhiteSpace(GoToMeeting.Credentials.GoToUserId) && GoToMeeting.Credentials.GoToUserId != meetingInformation.GoToUserId)
            { 
                var connectItem = ConnectDAO.ConnectItemGetById(Convert.ToInt32(meetingInformation.GoToUserId), Abstract.AppProperties.OrgId,
                    1, false, out var err);
                if (err == null)
                {
                    GoToMeeting.Credentials = JsonConvert.DeserializeObject<Credentials>(connectItem.Val);
                }
            }
            if (!GetCredential())
                return null;
            return meetingInformation;
        }

        /// <summary>
        /// Does nothing and returns true once a username is loaded. Otherwise it first tries the
        /// active GoToMeetingUsers items of the current org, preferring the one whose RefObj
        /// matches this terminal. It then tries items under org 0 and moves the first one to the
        /// current org. Lookup errors are not inspected. With nothing found, it shows a message and
        /// returns false.
        /// </summary>
        public static bool GetCredential()
        {
            if (String.IsNullOrWhiteSpace(GoToMeeting.Credentials.Username))
            {
                //first check if there is one with the same Terminal
                var connectItems = ConnectDAO.ConnectItemGetByRefId(Abstract.AppProperties.OrgId, -1, -1,
                    Abstract.ConnectItemTypes.GoToMeetingUsers, ((short)Abstract.OnOrOff.On).ToString(), -1, false, out var err1);
                if (connectItems?.Count > 0)
                {
                    // The terminal match is only a preference. When no item is tied to this
                    // terminal, the first item of the org is used.
                    var connectItem = connectItems.FirstOrDefault(x => x.RefObj.Id == AppSettings.Terminal.Id);
                    if (connectItem == null)
                        connectItem = connectItems.FirstOrDefault();
                    GoToMeeting.Credentials = JsonConvert.DeserializeObject<Credentials>(connectItem.Val);
                    return true;
                }
                //if still didn't find check any item that is not assign to any org
                connectItems = ConnectDAO.ConnectItemGetByRefId(0, -1, -1,
                    Abstract.ConnectItemTypes.GoToMeetingUsers, ((short)Abstract.OnOrOff.On).ToString(), -1, false, out var err2);
                if (connectItems?.Count > 0)
                {
                    var connectItem = connectItems.FirstOrDefault();
                    GoToMeeting.Credentials = JsonConvert.DeserializeObject<Credentials>(connectItem.Val);
                    //assigned to Org
                    ConnectDAO.ConnectItemUpdateOrgTer(connectItem.Id, Abstract.AppProperties.OrgId, out err2);
                    return true;
                }
                VMessageBoxWPF.Show("Please contact support about eConsult user", "eConsult user error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds an unsaved eConsult item. Each field comes from the appointment when there is
        /// one, and otherwise from the current session and the app properties. iMeetingInformation
        /// must not be null, because its JoinUrl and MeetingId are read directly. Val keeps the
        /// full JSON that GetMeetinginfo later deserializes, while TempVal and Val2 repeat the join
        /// URL and meeting Id as plain strings.
        /// </summary>
        public static ConnectItem CreateConnectItem(Appointment iAppointment, MeetingInformation iMeetingInformation)
        {
            var newConnect = new ConnectItem()
            {
                OrgId = Abstract.AppProperties.OrgId,
                OffId = iAppointment != null ? iAppointment.OfficeId : Abstract.AppProperties.OffId,
                ConnectItemType = Abstract.ConnectItemTypes.eConsult,
                Val = JsonConvert.SerializeObject(iMeetingInformation),
                TempVal = iMeetingInformation.JoinUrl,
                ClientId = iAppointment != null ? iAppointment.ClientId : Abstract.AppSession.CurrentClient.Id,
                UserId = iAppointment != null ? iAppointment.ProviderId : Abstract.AppSession.CurrentUser.Id,
                ByUserId = iAppointment != null ? iAppointment.AppPlacedByUserId : Abstract.AppSession.CurrentUser.Id,
                LangId= Abstract.Preference.Language.Id,
                RefObj = iAppointment ?? new ClassBase(),
                Val2 = iMeetingInformation.MeetingId.ToString()
            };
            return newConnect;

        }

        /// <summary>
        /// Saves a new active calendar named "eConsult" for the provider, then adds seven daily
        /// working windows starting today. Each window is added to the saved calendar's Schedules
        /// and also saved on its own.
        /// </summary>
        public static void CreateCalendarAndUserSchedule(int iOrgId, int iOffId, int iUserId, CalendarTypes iCalendarTypes)
        {
            var cal = new Calendar();
            cal.CalendarType = iCalendarTypes;
            cal.Name = "eConsult";
            cal.OfficeId = iOffId;
            cal.ProviderId = iUserId;
            cal.ProviderType = ProviderTypes.Provider;
            cal.Status = StatusType.Active;
            cal = ScheduleDAO.CalendarSave(cal, out var err);

            // The day count starts from the current date, so the first window is today even if it
            // has already begun. For example, a call on a Monday at 15:30 creates windows from
            // Monday 07:00–19:00 through Sunday 07:00–19:00.
            DateTime date = DateTime.Now;
            for (int i = 0; i < 7; i++)
            {
                var userSchedule = new UserSchedule();
                // An Id of -1 with Changed set marks each schedule as new for UserScheduleSave. It
                // uses the Id of the calendar returned by CalendarSave.
                userSchedule.Id = -1;
                userSchedule.OfficeId = cal.OfficeId;
                userSchedule.CalendarId = cal.Id;
                userSchedule.Status = StatusType.Active;
                userSchedule.ScheduleType = Abstract.ScheduleTypes.Standard;
                userSchedule.EventType = Abstract.UserStatusTypes.Active;
                userSchedule.From = date.AddDays(i).Date + new TimeSpan(7, 0, 0);
                userSchedule.To = date.AddDays(i).Date + new TimeSpan(19, 0, 0);
                userSchedule.Changed = true;
                cal.Schedules.Add(userSchedule);
                ScheduleDAO.UserScheduleSave(userSchedule, out err);
            }
        }
    }
}
