using System;
using System.Text;
using ZenleVio.GoToMeeting.Api.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ZenleVio.GoToMeeting.Api.Model {
  /// <summary>
  /// Holds a meeting listed by group. It carries both organizerkey as a long? and organizerKey as a
  /// string. Since Newtonsoft matches names without regard to case by default, one JSON name can
  /// match both properties.
  /// </summary>
  public class HistoryMeetingByGroup {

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
    public string duration { get; set; }

    /// <summary>
    /// Gets or Sets email
    /// </summary>
    public string email { get; set; }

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
    /// Get the string presentation of the object
    /// </summary>
    /// <returns>String presentation of the object</returns>
    public override string ToString()  {
      // Prints only the fields whose Utils.Stringify text is non-empty, and always adds the
      // braces.
      var sb = new StringBuilder();
      sb.Append("class HistoryMeetingByGroup {\n");
      string lastNameString = Utils.Stringify(lastName);
      if (!string.IsNullOrEmpty(lastNameString)) {
        sb.AppendFormat("  lastName: {0}\n", lastNameString);
      }
      string groupNameString = Utils.Stringify(groupName);
      if (!string.IsNullOrEmpty(groupNameString)) {
        sb.AppendFormat("  groupName: {0}\n", groupNameString);
      }
      // numAttendees is an int? here, but duration is a string, so the two are typed differently
      // within this same class.
      string numAttendeesString = Utils.Stringify(numAttendees);
      if (!string.IsNullOrEmpty(numAttendeesString)) {
        sb.AppendFormat("  numAttendees: {0}\n", numAttendeesString);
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
      // organizerkey (long?) and organizerKey (string) differ only in case. Renaming either one
      // changes which JSON value ends up where.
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
      string emailString = Utils.Stringify(email);
      if (!string.IsNullOrEmpty(emailString)) {
        sb.AppendFormat("  email: {0}\n", emailString);
      }
      string organizerKeyString = Utils.Stringify(organizerKey);
      if (!string.IsNullOrEmpty(organizerKeyString)) {
        sb.AppendFormat("  organizerKey: {0}\n", organizerKeyString);
      }
      string meetingIdString = Utils.Stringify(meetingId);
      if (!string.IsNullOrEmpty(meetingIdString)) {
        sb.AppendFormat("  meetingId: {0}\n", meetingIdString);
      }
      // The StringEnumConverter keeps meetingType as its member-name text in JSON.
      string meetingTypeString = Utils.Stringify(meetingType);
      if (!string.IsNullOrEmpty(meetingTypeString)) {
        sb.AppendFormat("  meetingType: {0}\n", meetingTypeString);
      }
      string firstNameString = Utils.Stringify(firstName);
      if (!string.IsNullOrEmpty(firstNameString)) {
        sb.AppendFormat("  firstName: {0}\n", firstNameString);
      }
      sb.Append("}\n");
      return sb.ToString();
    }
  }
}
