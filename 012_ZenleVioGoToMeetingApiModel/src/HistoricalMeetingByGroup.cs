using System;
using System.Text;
using ZenleVio.GoToMeeting.Api.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ZenleVio.GoToMeeting.Api.Model {
  /// <summary>
  /// Holds a past meeting listed by group. It has the same string-typed duration, numAttendees and
  /// key fields as HistoricalMeeting, plus groupName, and has no sessionId, conferenceCallInfo or
  /// recording.
  /// </summary>
  public class HistoricalMeetingByGroup {

    /// <summary>
    /// Gets or Sets startTime
    /// </summary>
    public DateTime? startTime { get; set; }

    /// <summary>
    /// Gets or Sets lastName
    /// </summary>
    public string lastName { get; set; }

    /// <summary>
    /// Gets or Sets duration
    /// </summary>
    public string duration { get; set; }

    /// <summary>
    /// Gets or Sets numAttendees
    /// </summary>
    public string numAttendees { get; set; }

    /// <summary>
    /// Gets or Sets accountKey
    /// </summary>
    public string accountKey { get; set; }

    /// <summary>
    /// Gets or Sets email
    /// </summary>
    public string email { get; set; }

    /// <summary>
    /// Gets or Sets subject
    /// </summary>
    public string subject { get; set; }

    /// <summary>
    /// Gets or Sets locale
    /// </summary>
    public string locale { get; set; }

    /// <summary>
    /// Gets or Sets organizerKey
    /// </summary>
    public string organizerKey { get; set; }

    /// <summary>
    /// Gets or Sets meetingId
    /// </summary>
    public string meetingId { get; set; }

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
    /// Gets or Sets endTime
    /// </summary>
    public DateTime? endTime { get; set; }

    /// <summary>
    /// Gets or Sets groupName
    /// </summary>
    public string groupName { get; set; }

    /// <summary>
    /// Get the string presentation of the object
    /// </summary>
    /// <returns>String presentation of the object</returns>
    public override string ToString()  {
      // Lines come out in property order. Fields whose Utils.Stringify result is null or empty are
      // skipped.
      var sb = new StringBuilder();
      sb.Append("class HistoricalMeetingByGroup {\n");
      string startTimeString = Utils.Stringify(startTime);
      if (!string.IsNullOrEmpty(startTimeString)) {
        sb.AppendFormat("  startTime: {0}\n", startTimeString);
      }
      string lastNameString = Utils.Stringify(lastName);
      if (!string.IsNullOrEmpty(lastNameString)) {
        sb.AppendFormat("  lastName: {0}\n", lastNameString);
      }
      string durationString = Utils.Stringify(duration);
      if (!string.IsNullOrEmpty(durationString)) {
        sb.AppendFormat("  duration: {0}\n", durationString);
      }
      string numAttendeesString = Utils.Stringify(numAttendees);
      if (!string.IsNullOrEmpty(numAttendeesString)) {
        sb.AppendFormat("  numAttendees: {0}\n", numAttendeesString);
      }
      string accountKeyString = Utils.Stringify(accountKey);
      if (!string.IsNullOrEmpty(accountKeyString)) {
        sb.AppendFormat("  accountKey: {0}\n", accountKeyString);
      }
      string emailString = Utils.Stringify(email);
      if (!string.IsNullOrEmpty(emailString)) {
        sb.AppendFormat("  email: {0}\n", emailString);
      }
      string subjectString = Utils.Stringify(subject);
      if (!string.IsNullOrEmpty(subjectString)) {
        sb.AppendFormat("  subject: {0}\n", subjectString);
      }
      string localeString = Utils.Stringify(locale);
      if (!string.IsNullOrEmpty(localeString)) {
        sb.AppendFormat("  locale: {0}\n", localeString);
      }
      string organizerKeyString = Utils.Stringify(organizerKey);
      if (!string.IsNullOrEmpty(organizerKeyString)) {
        sb.AppendFormat("  organizerKey: {0}\n", organizerKeyString);
      }
      string meetingIdString = Utils.Stringify(meetingId);
      if (!string.IsNullOrEmpty(meetingIdString)) {
        sb.AppendFormat("  meetingId: {0}\n", meetingIdString);
      }
      // meetingType goes to and from JSON as its enum member name. Unmatched text fails to
      // deserialize.
      string meetingTypeString = Utils.Stringify(meetingType);
      if (!string.IsNullOrEmpty(meetingTypeString)) {
        sb.AppendFormat("  meetingType: {0}\n", meetingTypeString);
      }
      string firstNameString = Utils.Stringify(firstName);
      if (!string.IsNullOrEmpty(firstNameString)) {
        sb.AppendFormat("  firstName: {0}\n", firstNameString);
      }
      string endTimeString = Utils.Stringify(endTime);
      if (!string.IsNullOrEmpty(endTimeString)) {
        sb.AppendFormat("  endTime: {0}\n", endTimeString);
      }
      string groupNameString = Utils.Stringify(groupName);
      if (!string.IsNullOrEmpty(groupNameString)) {
        sb.AppendFormat("  groupName: {0}\n", groupNameString);
      }
      sb.Append("}\n");
      return sb.ToString();
    }
  }
}
