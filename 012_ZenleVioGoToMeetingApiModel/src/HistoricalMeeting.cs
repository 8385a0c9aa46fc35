using System;
using System.Text;
using ZenleVio.GoToMeeting.Api.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ZenleVio.GoToMeeting.Api.Model {
  /// <summary>
  /// Holds one past meeting under an organizer. Here duration, numAttendees, accountKey,
  /// organizerKey and meetingId are strings, while other models use numbers for these, so a JSON
  /// number or string both fit but arithmetic needs parsing first.
  /// </summary>
  public class HistoricalMeeting {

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
    /// Gets or Sets sessionId
    /// </summary>
    public string sessionId { get; set; }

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
    /// Gets or Sets conferenceCallInfo
    /// </summary>
    public string conferenceCallInfo { get; set; }

    /// <summary>
    /// Gets or Sets recording
    /// </summary>
    public MeetingRecording recording { get; set; }

    /// <summary>
    /// Get the string presentation of the object
    /// </summary>
    /// <returns>String presentation of the object</returns>
    public override string ToString()  {
      // Only fields with a non-empty string from Utils.Stringify get a line. A string property
      // that holds "" is left out the same way as null.
      var sb = new StringBuilder();
      sb.Append("class HistoricalMeeting {\n");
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
      string sessionIdString = Utils.Stringify(sessionId);
      if (!string.IsNullOrEmpty(sessionIdString)) {
        sb.AppendFormat("  sessionId: {0}\n", sessionIdString);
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
      // meetingType is written as the MeetingType member name by the StringEnumConverter. Text
      // that matches no member fails to deserialize.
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
      string conferenceCallInfoString = Utils.Stringify(conferenceCallInfo);
      if (!string.IsNullOrEmpty(conferenceCallInfoString)) {
        sb.AppendFormat("  conferenceCallInfo: {0}\n", conferenceCallInfoString);
      }
      // recording is a nested object, and what shows up in this summary depends on what
      // Utils.Stringify does with a MeetingRecording. A null recording gives no line only if
      // Stringify turns null into an empty string.
      string recordingString = Utils.Stringify(recording);
      if (!string.IsNullOrEmpty(recordingString)) {
        sb.AppendFormat("  recording: {0}\n", recordingString);
      }
      sb.Append("}\n");
      return sb.ToString();
    }
  }
}
