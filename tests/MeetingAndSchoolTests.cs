/*
 * Exercises three separate pieces of the program: the lifecycle of an online meeting built from an
 * appointment, a course's round trip through its XML form, and a web media item's colour check and
 * JSON round trip. The meeting test drives the static meeting helper and checks each step's effect
 * on the store read through MeetingsApi.Meetings. Its steps must run in the order written, because
 * each call takes the MeetingInformation returned by the call before it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Xml;
using BLUE.Abstract.School;
using BLUE.Abstract.Schedule;
using BLUE.Global.Abstract;
using BLUE.Global.Tools;
using BLUE.Web.Abstract.CPWebModels;
using Newtonsoft.Json;
using ZenleVio.GoToCoreLib.Api;
using ZenleVio.GoToMeeting.Api;
using ZenleVio.GoToMeeting.Api.Model;
using Xunit;

namespace Enterprise.Tests
{
    public class MeetingAndSchoolTests
    {
        [Fact]
        public void GoToMeetingCreatesUpdatesStartsAndDeletesTheMeetingOfAnAppointment()
        {
            // The OAuth account and the helper's credentials get the same key, secret, user and
            // password. The last step changes only the helper's password, so that mismatch is what
            // makes the call fail.
            OAuth2Api.SetUpAccount("app-key", "app-secret", "dr.lee", "s3cret", 4242);
            GoToMeeting.Credentials = new Credentials { ConsumerKey = "app-key", ConsumerSecret = "app-secret", Username = "dr.lee", Password = "s3cret", GoToUserId = "u1" };
            // Ten o'clock tomorrow, so the appointment lies in the future whatever time the test
            // runs.
            DateTime from = DateTime.Now.AddDays(1).Date.AddHours(10);
            var appointment = new Appointment { AppFrom = from, AppTo = from.AddMinutes(30), Reason = "Follow-up", ClientFullName = "Ann Lee", ProviderFullName = "Dr Lee" };
            Exception err = null;

            MeetingInformation meeting = GoToMeeting.CreateGoToMeeting(appointment, ref err);

            Assert.Null(err);
            Assert.Equal(MeetingType.scheduled, meeting.MeetingType);
            Assert.EndsWith("join/" + meeting.MeetingId, meeting.JoinUrl);
            // The stored subject is the client name, "meeting with", the provider name, then the
            // reason in parentheses with a space inside each one.
            Assert.Equal("Ann Lee meeting with Dr Lee ( Follow-up )", MeetingsApi.Meetings[meeting.MeetingId.Value].subject);

            meeting = GoToMeeting.UpdateMeeting(meeting, from.AddHours(1), from.AddHours(2), ref err);
            Assert.Null(err);
            Assert.Equal(from.AddHours(1), meeting.StartTime);
            // After an update, the stored entry for the meeting id is a MeetingReqUpdate rather
            // than the object the create call stored.
            Assert.IsType<MeetingReqUpdate>(MeetingsApi.Meetings[meeting.MeetingId.Value]);

            // The service starts the meeting; opening its host link needs a desktop browser.
            GoToMeeting.StartMeeting(meeting, out err);
            Assert.True(err == null || err is Win32Exception);

            // DeleteMeeting takes err by ref and the start call may have left a Win32Exception in
            // it, so it is cleared first to keep the Null check about the delete alone.
            err = null;
            GoToMeeting.DeleteMeeting(meeting, ref err);
            Assert.Null(err);
            Assert.False(MeetingsApi.Meetings.ContainsKey(meeting.MeetingId.Value));
            // Once the meeting is gone from the store, starting it reports KeyNotFoundException
            // through the out parameter instead of throwing.
            GoToMeeting.StartMeeting(meeting, out err);
            Assert.IsType<KeyNotFoundException>(err);

            // The meeting is already deleted, yet the expected error is the authorization one, not
            // KeyNotFoundException.
            GoToMeeting.Credentials.Password = "wrong";
            GoToMeeting.DeleteMeeting(meeting, ref err);
            Assert.IsType<UnauthorizedAccessException>(err);
        }

        [Fact]
        public void CourseIsReadBackFromItsXml()
        {
            var course = new Course { Id = 3, OrgId = 1, Name = "Endodontics", Code = "ENDO-201", DateCreated = new DateTime(2026, 9, 1) };
            var doc = new XmlDocument();
            // Written with CompactType.Full and read back with XmlStringTypes.Full, so both sides
            // handle the full set of fields.
            doc.LoadXml(course.ToXmlString(CompactType.Full));

            var copy = new Course(doc.DocumentElement, XmlStringTypes.Full);

            Assert.Equal(3, copy.Id);
            Assert.Equal("Endodontics", copy.Name);
            Assert.Equal("ENDO-201", copy.Code);
            Assert.Equal(new DateTime(2026, 9, 1), copy.DateCreated);
        }

        [Fact]
        public void WebMediaKeepsAValidColourAndTravelsAsJson()
        {
            var media = new Media { ID = 8, Value = "Brush twice a day", ForeColor = "#FF8800" };

            // The setter stores the colour in lower case.
            Assert.Equal("#ff8800", media.ForeColor);
            // An unparseable colour is refused by the setter itself with a ValidationException.
            Assert.Throws<ValidationException>(() => media.ForeColor = "not a colour");
            // The JSON round trip keeps both the text and the lower-cased colour.
            var copy = JsonConvert.DeserializeObject<Media>(JsonConvert.SerializeObject(media));
            Assert.Equal("Brush twice a day", copy.Value);
            Assert.Equal("#ff8800", copy.ForeColor);
        }
    }
}
