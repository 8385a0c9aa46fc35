/*
 * Checks that a meeting object read from JSON with Newtonsoft.Json takes its enum fields from
 * their names. It also checks that the object's ToString and serialised form show the same values.
 */
using Newtonsoft.Json;
using ZenleVio.GoToMeeting.Api.Common;
using ZenleVio.GoToMeeting.Api.Model;
using Xunit;

namespace Enterprise.Tests
{
    public class GoToMeetingModelTests
    {
        [Fact]
        public void MeetingIsReadFromJsonWithEnumNamesAndPrinted()
        {
            const string json = "{\"subject\":\"Check-up\",\"status\":\"ACTIVE\",\"meetingType\":\"scheduled\","
                + "\"meetingId\":123456789,\"passwordRequired\":false,\"coorganizerKeys\":[\"a1\",\"b2\"]}";

            var meeting = JsonConvert.DeserializeObject<MeetingById>(json);

            // The status and meetingType strings must bind to enum members by name, including the
            // lower-case "scheduled".
            Assert.Equal(MeetingStatus.ACTIVE, meeting.status);
            Assert.Equal(MeetingType.scheduled, meeting.meetingType);
            // ToString uses a fixed field order unlike the JSON's, "\n" line breaks, the bool as
            // "False" and the key list as a JSON array.
            Assert.Equal("class MeetingById {\n  passwordRequired: False\n  status: ACTIVE\n  subject: Check-up\n"
                + "  meetingId: 123456789\n  meetingType: scheduled\n  coorganizerKeys: [\"a1\",\"b2\"]\n}\n", meeting.ToString());
            // Serialising writes the enum as its name, not its number.
            Assert.Contains("\"meetingType\":\"scheduled\"", JsonConvert.SerializeObject(meeting));
        }
    }
}
