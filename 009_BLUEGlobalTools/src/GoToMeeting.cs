/*
 * Wraps a GoToMeeting web API client in static members so callers can create, start, update and
 * delete online meetings tied to appointments. Static state carries data between calls.
 * Autenticate fills AccessToken and OrganizerId from Credentials. CreateMeeting stores its result
 * in MeetingInfo, which CreateGoToMeeting then returns. Failures come back through an out or ref
 * Exception instead of being thrown. Appointment times are read as wall-clock times in the office
 * time zone and converted to UTC before sending, and CreateConnectItem serializes the resulting
 * MeetingInformation into a record for the appointment.
 */
using System;
using System.Net;
using BLUE.Global.Abstract;
using BLUE.Global.Tools;
using ZenleVio.GoToCoreLib.Api;
using ZenleVio.GoToCoreLib.Api.Model;
using ZenleVio.GoToMeeting.Api;
using ZenleVio.GoToMeeting.Api.Model;
using BLUE.Abstract;
using BLUE.Abstract.Generic;
using BLUE.Abstract.Schedule;
using Newtonsoft.Json;
using System.Linq;


namespace BLUE.Global.Tools
{
    /// <summary>
    /// GetSubject is the only instance member, so CreateGoToMeeting builds an instance just to
    /// reach it.
    /// </summary>
    public class GoToMeeting
    {
        /// <summary>
        /// Read by Autenticate for the login, and its GoToUserId is copied into each
        /// MeetingInformation that CreateMeeting builds.
        /// </summary>
        public static Credentials Credentials = new Credentials();

        /// <summary>
        /// Stays empty until Autenticate runs, so the CreateMeeting overloads rely on an earlier
        /// call having authenticated.
        /// </summary>
        public static string AccessToken = "";

        /// <summary>
        /// Holds -1 until Autenticate parses organizer_key, and Convert.ToInt64 throws if that key
        /// is not numeric.
        /// </summary>
        public static long OrganizerId = -1;

        /// <summary>
        /// Overwritten only when CreateMeeting succeeds, so after a failure it still holds the
        /// previous meeting, or null.
        /// </summary>
        public static MeetingInformation MeetingInfo;

        /// <summary>
        /// Evaluated once, on first use of the class; an unknown id makes FindSystemTimeZoneById
        /// throw, which then surfaces as a TypeInitializationException.
        /// </summary>
        public static TimeZoneInfo TimeZoneInfo = string.IsNullOrWhiteSpace(AppProperties.CurrentOffice.TimeZoneInfoId)
                                                ? TimeZoneInfo.Local
                                                : TimeZoneInfo.FindSystemTimeZoneById(AppProperties.CurrentOffice.TimeZoneInfoId);

        public static void Initial()
        {
            // These ServicePointManager settings are process-wide and apply to every later web
            // request, not only to these API calls.
            ServicePointManager.Expect100Continue = true;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
        }

        public static void Autenticate()
        {
            Initial();
            var OAuth2Api = new OAuth2Api(Credentials.ConsumerKey, Credentials.ConsumerSecret);
            // Trades the username and password for a token in one request.
            TokenResponse tokenData = OAuth2Api.DirectLogin(Credentials.Username, Credentials.Password);
            AccessToken = tokenData.access_token.Trim();
            OrganizerId = Convert.ToInt64(tokenData.organizer_key);
        }

        public static void CreateMeeting(MeetingType iMeetingType, Conferencecallinfo iConferencecallinfo, out Exception iErr)
        {
            // An empty subject, with start and end both set to the current time.
            CreateMeeting(iMeetingType, iConferencecallinfo, "", out iErr);
        }

        public static void CreateMeeting(MeetingType iMeetingType, Conferencecallinfo iConferencecallinfo, string iSubject, out Exception iErr)
        {
            // DateTime.Now is machine time, but below it is read as office time.
            CreateMeeting(iMeetingType, iConferencecallinfo, iSubject, DateTime.Now, DateTime.Now, out iErr);
        }

        public static void CreateMeeting(MeetingType iMeetingType, Conferencecallinfo iConferencecallinfo, string iSubject, DateTime iStartTime, DateTime iEndTime, out Exception iErr)
        {
            iErr = null;
            try
            {
                 // Unspecified is needed because ConvertTimeToUtc throws when a Local-kind value
                 // is paired with a non-local zone. For example, 14:00 in a zone fixed at UTC-5
                 // becomes 19:00 UTC.
                 iStartTime = DateTime.SpecifyKind(iStartTime, DateTimeKind.Unspecified);
                 iEndTime = DateTime.SpecifyKind(iEndTime, DateTimeKind.Unspecified);
                var meetingReqCreate = new MeetingReqCreate
                {
                    conferencecallinfo = iConferencecallinfo.ToString(),
                    starttime = TimeZoneInfo.ConvertTimeToUtc(iStartTime,TimeZoneInfo),
                    endtime = TimeZoneInfo.ConvertTimeToUtc(iEndTime,TimeZoneInfo),
                    meetingtype = iMeetingType,
                    passwordrequired = false,
                    subject = iSubject
                };

                var meetingsApi = new MeetingsApi();
                // If the API returns no meeting, reqMeetingCreate is null and the read below
                // throws; the catch then reports that error.
                var reqMeetingCreate = meetingsApi.createMeeting(AccessToken, meetingReqCreate).FirstOrDefault();
                
                // Keeps the local times, not the UTC values that were sent.
                MeetingInfo = new MeetingInformation() { Conferencecallinfo = iConferencecallinfo, 
                                                         MeetingType = iMeetingType, 
                                                         Subject = iSubject, 
                                                         StartTime = iStartTime, 
                                                         EndTime = iEndTime, 
                                                         MeetingId = reqMeetingCreate.meetingid, 
                                                         JoinUrl = reqMeetingCreate.joinURL,
                                                         GoToUserId = Credentials.GoToUserId};
                
            }
            catch (Exception err)
            {
                iErr = err;
            }
        }

        public static void StartMeeting(MeetingInformation iMeetingInformation, out Exception err)
        {
            err = null;
            try
            {
                // Authenticates on every call, so each start uses a fresh token.
                Autenticate();
                var meetingsApi = new MeetingsApi();
                var startedMeeting = meetingsApi.startMeeting(AccessToken, iMeetingInformation.MeetingId);

                Generic.CallURL(startedMeeting.hostURL);
            }
            catch (Exception error)
            {
                err = error;
            }
        }

        public static void GetOrganizer(out Exception err)
        {
            err = null;
            try
            {
                var gotoMeeting = new GoToMeeting();
                Autenticate();
                var groupApi = new GroupsApi();
                // The response is discarded. The method only reports whether authenticating or
                // this request raised an exception.
                groupApi.getGroups(AccessToken);
            }
            catch (Exception error)
            {
                err = error;
            }
        }

        public static void DeleteMeeting(MeetingInformation iMeetingInformation, ref Exception err)
        {
            // Although err is passed by ref, its incoming value is overwritten.
            err = null;
            try
            {
                var gotoMeeting = new GoToMeeting();
                Autenticate();
                var meetingsApi = new MeetingsApi();
                meetingsApi.deleteMeeting(AccessToken, iMeetingInformation.MeetingId);

        }
            catch (Exception error)
            {
                err = error;
            }
        }

        /// <summary>
        /// Returns the object it was given. The times change only if the API update succeeds.
        /// </summary>
        public static MeetingInformation UpdateMeeting(MeetingInformation iMeetingInformation, DateTime iStartTime, DateTime iEndTime, ref Exception err)
        {
            err = null;
            try
            {
                iStartTime = DateTime.SpecifyKind(iStartTime, DateTimeKind.Unspecified);
                iEndTime = DateTime.SpecifyKind(iEndTime, DateTimeKind.Unspecified);
                // The request is built before authenticating, so a time-conversion error fails
                // before any network call.
                var meetingReqUpdate = new MeetingReqUpdate()
                {
                    conferencecallinfo = iMeetingInformation.Conferencecallinfo.ToString(),
                    starttime = TimeZoneInfo.ConvertTimeToUtc(iStartTime, TimeZoneInfo),
                    endtime = TimeZoneInfo.ConvertTimeToUtc(iEndTime, TimeZoneInfo),
                    meetingtype = iMeetingInformation.MeetingType,
                    passwordrequired = false,
                    subject = iMeetingInformation.Subject
                };

                var gotoMeeting = new GoToMeeting();
                Autenticate();
                var meetingsApi = new MeetingsApi();
                meetingsApi.updateMeeting(AccessToken, iMeetingInformation.MeetingId, meetingReqUpdate);
                iMeetingInformation.StartTime = iStartTime;
                iMeetingInformation.EndTime = iEndTime;
        }
            catch (Exception error)
        {
                err = error;
        }

            return iMeetingInformation;
        }

        public static MeetingInformation CreateGoToMeeting(Appointment iAppointment, ref Exception iErr)
        {
            try
        {
                var gotoMeeting = new GoToMeeting();
                string subject = gotoMeeting.GetSubject(iAppointment);

                // The reason falls back to "eConsult" both when there is no appointment and when
                // its Reason is null.
                String conferenceType = " ( " + (iAppointment?.Reason ?? "eConsult") + " )";
                // With no appointment, this sets up an immediate meeting from 10 to 25 minutes
                // after now.
                var startTime = iAppointment?.AppFrom ?? DateTime.Now.AddMinutes(10);
                var endTime = iAppointment?.AppTo ?? DateTime.Now.AddMinutes(25);
                var meetingType = (iAppointment != null) ? MeetingType.scheduled : MeetingType.immediate;

                // A past start moves to 3 minutes from now, truncated to the minute. At 10:00:30 a
                // 09:30–10:15 booking becomes 10:03–10:15, since its end is still later. A
                // 09:00–09:30 booking ends before 10:03, so it keeps its 30 minutes: 10:03–10:33.
                if (startTime < DateTime.Now)
                {
                    var duration = endTime - startTime;
                    startTime = DateTime.Now.AddMinutes(3);
                    startTime = new DateTime(startTime.Year, startTime.Month, startTime.Day, startTime.Hour, startTime.Minute, 0);
                    if (endTime <= startTime)
                        endTime = startTime + duration;
                }
          
                GoToMeeting.Autenticate();

                // CreateMeeting sets iErr itself. On failure, MeetingInfo still holds any earlier
                // meeting, so callers must check iErr before using the returned value.
                GoToMeeting.CreateMeeting(meetingType, Conferencecallinfo.none, subject + conferenceType, startTime, endTime, out iErr);

                return GoToMeeting.MeetingInfo;
            }
            catch (Exception error)
            {
                iErr = error;
                return null;
            }
        }

        public static ConnectItem CreateConnectItem(Appointment iAppointment, MeetingInformation iMeetingInformation)
        {
            // Without an appointment, the office, client and user come from AppProperties and
            // AppSession, and RefObj becomes an empty ClassBase. JoinUrl is read here, so the
            // meeting argument must not be null.
            return new ConnectItem
            {
                    OrgId = AppProperties.OrgId,
                    OffId = iAppointment?.OfficeId ?? AppProperties.OffId,
                    ConnectItemType = ConnectItemTypes.eConsult,
                    Val = JsonConvert.SerializeObject(iMeetingInformation),
                    TempVal = iMeetingInformation.JoinUrl,
                    ClientId = iAppointment?.ClientId ?? AppSession.CurrentClient.Id,
                    UserId = iAppointment?.ProviderId ?? AppSession.CurrentUser.Id,
                    ByUserId = iAppointment?.AppPlacedByUserId ?? AppSession.CurrentUser.Id,
                    LangId = Preference.Language.Id,
                    RefObj = iAppointment ?? new ClassBase()
            };

        }

        private String GetSubject(Appointment iAppointment)
    {     
            // A name containing '|' goes through Tools.GetFullName. Anything from the first '[' is
            // then cut, so "Client [12]" becomes "Client " and the subject reads "Client  meeting
            // with …". An empty result falls back to the current session client.
            String arr = ((iAppointment?.ClientFullName.Contains('|') ?? false) ? BLUE.Global.Abstract.Tools.GetFullName(iAppointment.ClientFullName) : (iAppointment?.ClientFullName ?? ""));

            if (arr.IndexOf('[') > -1)
                arr = arr.Remove(arr.IndexOf('['));

            arr = (string.IsNullOrEmpty(arr)) ? AppSession.CurrentClient.FullName : arr;
            
            return arr + " meeting with " + (iAppointment?.ProviderFullName ?? AppSession.CurrentUser.FullName);
            
        }

    }

    /// <summary>
    /// The kind of telephone conference a meeting offers.
    /// </summary>
    public enum Conferencecallinfo
    {
        /// <summary>
        /// ToString sends the member name to the API, so the name itself is the value sent.
        /// </summary>
        none,
    }

    /// <summary>
    /// Json.NET reads and writes these fields under the short _c keys, so the field names can
    /// change but the keys must match existing JSON.
    /// </summary>
    public class Credentials
    {
        [JsonProperty("_c1")]
        public string Username;

        [JsonProperty("_c2")]
        public string Password;

        [JsonProperty("_c3")]
        public string ConsumerKey;

        [JsonProperty("_c4")]
        public string ConsumerSecret;

        [JsonProperty("_c5")]
        public string GoToUserId;
    }

    /// <summary>
    /// Serialized into ConnectItem.Val under the _mi keys. StartTime and EndTime are office
    /// wall-clock times, not UTC. MeetingId is nullable because it comes straight from the API's
    /// create response.
    /// </summary>
    public class MeetingInformation
    {
        [JsonProperty("_mi1")]
        public Conferencecallinfo Conferencecallinfo;

        [JsonProperty("_mi2")]
        public MeetingType MeetingType;

        [JsonProperty("_mi3")]
        public string Subject;

        [JsonProperty("_mi4")]
        public DateTime StartTime;

        [JsonProperty("_mi5")]
        public DateTime EndTime;

        [JsonProperty("_mi6")]
        public Nullable<long> MeetingId;

        [JsonProperty("_mi7")]
        public String JoinUrl;

        [JsonProperty("_mi8")]
        public String GoToUserId;
    }
}
