using System;
using System.Text;
using ZenleVio.GoToMeeting.Api.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ZenleVio.GoToMeeting.Api.Model {
  /// <summary>
  /// Holds one attendee record listed under an organizer. Every value type is nullable, so a field
  /// the JSON leaves out stays null and is not set to 0, false or DateTime.MinValue.
  /// </summary>
  public class AttendeeByOrganizer {

    /// <summary>
    /// Gets or Sets lastName
    /// </summary>
    public string lastName { get; set; }

    /// <summary>
    /// Gets or Sets groupName
    /// </summary>
    public string groupName { get; set; }

    /// <summary>
    /// Gets or Sets numAttendees
    /// </summary>
    public int? numAttendees { get; set; }

    /// <summary>
    /// Gets or Sets attendeeName
    /// </summary>
    public string attendeeName { get; set; }

    /// <summary>
    /// Gets or Sets subject
    /// </summary>
    public string subject { get; set; }

    /// <summary>
    /// Gets or Sets endTime
    /// </summary>
    public DateTime? endTime { get; set; }

    /// <summary>
    /// Gets or Sets conferenceCallInfo
    /// </summary>
    public string conferenceCallInfo { get; set; }

    /// <summary>
    /// Gets or Sets organizerkey
    /// </summary>
    public long? organizerkey { get; set; }

    /// <summary>
    /// Gets or Sets startTime
    /// </summary>
    public DateTime? startTime { get; set; }

    /// <summary>
    /// Gets or Sets meetingInstanceKey
    /// </summary>
    public long? meetingInstanceKey { get; set; }

    /// <summary>
    /// Gets or Sets duration
    /// </summary>
    public int? duration { get; set; }

    /// <summary>
    /// Gets or Sets newMeetingId
    /// </summary>
    public string newMeetingId { get; set; }

    /// <summary>
    /// Gets or Sets email
    /// </summary>
    public string email { get; set; }

    /// <summary>
    /// Gets or Sets joinTime
    /// </summary>
    public DateTime? joinTime { get; set; }

    /// <summary>
    /// Gets or Sets name
    /// </summary>
    public string name { get; set; }

    /// <summary>
    /// Gets or Sets leaveTime
    /// </summary>
    public DateTime? leaveTime { get; set; }

    /// <summary>
    /// Gets or Sets attendeeEmail
    /// </summary>
    public string attendeeEmail { get; set; }

    /// <summary>
    /// Gets or Sets meetingId
    /// </summary>
    public long? meetingId { get; set; }

    /// <summary>
    /// Gets or Sets meetingType
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public MeetingType? meetingType { get; set; }

    /// <summary>
    /// Gets or Sets firstName
    /// </summary>
    public string firstName { get; set; }

    /// <summary>
    /// Get the string presentation of the object
    /// </summary>
    /// <returns>String presentation of the object</returns>
    public override string ToString()  {
      // Builds the summary line by line. A field shows up only when Utils.Stringify gives back a
      // non-empty string for it, so unset nullable fields leave no line.
      var sb = new StringBuilder();
      sb.Append("class AttendeeByOrganizer {\n");
      string lastNameString = Utils.Stringify(lastName);
      if (!string.IsNullOrEmpty(lastNameString)) {
        sb.AppendFormat("  lastName: {0}\n", lastNameString);
      }
      string groupNameString = Utils.Stringify(groupName);
      if (!string.IsNullOrEmpty(groupNameString)) {
        sb.AppendFormat("  groupName: {0}\n", groupNameString);
      }
      // numAttendees and duration are int? here, but in the historical meeting models they are
      // strings. Code that copies values between these classes has to convert them.
      string numAttendeesString = Utils.Stringify(numAttendees);
      if (!string.IsNullOrEmpty(numAttendeesString)) {
        sb.AppendFormat("  numAttendees: {0}\n", numAttendeesString);
      }
      string attendeeNameString = Utils.Stringify(attendeeName);
      if (!string.IsNullOrEmpty(attendeeNameString)) {
        sb.AppendFormat("  attendeeName: {0}\n", attendeeNameString);
      }
      string subjectString = Utils.Stringify(subject);
      if (!string.IsNullOrEmpty(subjectString)) {
        sb.AppendFormat("  subject: {0}\n", subjectString);
      }
      string endTimeString = Utils.Stringify(endTime);
      if (!string.IsNullOrEmpty(endTimeString)) {
        sb.AppendFormat("  endTime: {0}\n", endTimeString);
      }
      string conferenceCallInfoString = Utils.Stringify(conferenceCallInfo);
      if (!string.IsNullOrEmpty(conferenceCallInfoString)) {
        sb.AppendFormat("  conferenceCallInfo: {0}\n", conferenceCallInfoString);
      }
      // The property is spelled organizerkey, with a lower-case k. Newtonsoft matches names
      // without regard to case by default, but serializing writes exactly this spelling.
      string organizerkeyString = Utils.Stringify(organizerkey);
      if (!string.IsNullOrEmpty(organizerkeyString)) {
        sb.AppendFormat("  organizerkey: {0}\n", organizerkeyString);
      }
      string startTimeString = Utils.Stringify(startTime);
      if (!string.IsNullOrEmpty(startTimeString)) {
        sb.AppendFormat("  startTime: {0}\n", startTimeString);
      }
      string meetingInstanceKeyString = Utils.Stringify(meetingInstanceKey);
      if (!string.IsNullOrEmpty(meetingInstanceKeyString)) {
        sb.AppendFormat("  meetingInstanceKey: {0}\n", meetingInstanceKeyString);
      }
      string durationString = Utils.Stringify(duration);
      if (!string.IsNullOrEmpty(durationString)) {
        sb.AppendFormat("  duration: {0}\n", durationString);
      }
      string newMeetingIdString = Utils.Stringify(newMeetingId);
      if (!string.IsNullOrEmpty(newMeetingIdString)) {
        sb.AppendFormat("  newMeetingId: {0}\n", newMeetingIdString);
      }
      string emailString = Utils.Stringify(email);
      if (!string.IsNullOrEmpty(emailString)) {
        sb.AppendFormat("  email: {0}\n", emailString);
      }
      string joinTimeString = Utils.Stringify(joinTime);
      if (!string.IsNullOrEmpty(joinTimeString)) {
        sb.AppendFormat("  joinTime: {0}\n", joinTimeString);
      }
      string nameString = Utils.Stringify(name);
      if (!string.IsNullOrEmpty(nameString)) {
        sb.AppendFormat("  name: {0}\n", nameString);
      }
      string leaveTimeString = Utils.Stringify(leaveTime);
      if (!string.IsNullOrEmpty(leaveTimeString)) {
        sb.AppendFormat("  leaveTime: {0}\n", leaveTimeString);
      }
      string attendeeEmailString = Utils.Stringify(attendeeEmail);
      if (!string.IsNullOrEmpty(attendeeEmailString)) {
        sb.AppendFormat("  attendeeEmail: {0}\n", attendeeEmailString);
      }
      string meetingIdString = Utils.Stringify(meetingId);
      if (!string.IsNullOrEmpty(meetingIdString)) {
        sb.AppendFormat("  meetingId: {0}\n", meetingIdString);
      }
      // meetingType has a StringEnumConverter, so in JSON it is read and written as the enum
      // member name and not as its number. A text value that matches no MeetingType member fails
      // to deserialize.
      string meetingTypeString = Utils.Stringify(meetingType);
      if (!string.IsNullOrEmpty(meetingTypeString)) {
        sb.AppendFormat("  meetingType: {0}\n", meetingTypeString);
      }
      string firstNameString = Utils.Stringify(firstName);
      if (!string.IsNullOrEmpty(firstNameString)) {
        sb.AppendFormat("  firstName: {0}\n", firstNameString);
      }
      // The closing brace is always written, so a record with no fields set still prints "class
      // AttendeeByOrganizer {\n}\n".
      sb.Append("}\n");
      return sb.ToString();
    }
  }
}
