using System;
using System.Text;
using System.Collections.Generic;
using ZenleVio.GoToMeeting.Api.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ZenleVio.GoToMeeting.Api.Model {

  /// <summary>
  /// Holds one meeting fetched by its ID. meetingId, meetingKey and uniqueMeetingId are separate
  /// long? values, and coorganizerKeys is a list of strings.
  /// </summary>
  public class MeetingById {

    /// <summary>
    /// Gets or Sets createTime
    /// </summary>
    [Obsolete]
    public DateTime? createTime { get; set; }

    /// <summary>
    /// Gets or Sets passwordRequired
    /// </summary>
    public bool? passwordRequired { get; set; }

    /// <summary>
    /// Gets or Sets status
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public MeetingStatus? status { get; set; }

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
    /// Gets or Sets startTime
    /// </summary>
    public DateTime? startTime { get; set; }

    /// <summary>
    /// Gets or Sets duration
    /// </summary>
    public int? duration { get; set; }

    /// <summary>
    /// Gets or Sets maxParticipants
    /// </summary>
    public int? maxParticipants { get; set; }

    /// <summary>
    /// Gets or Sets meetingId
    /// </summary>
    public long? meetingId { get; set; }

    /// <summary>
    /// Gets or Sets meetingKey
    /// </summary>
    public long? meetingKey { get; set; }

    /// <summary>
    /// Gets or Sets meetingType
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public MeetingType? meetingType { get; set; }

    /// <summary>
    /// Gets or Sets uniqueMeetingId
    /// </summary>
    public long? uniqueMeetingId { get; set; }

    /// <summary>
    /// Gets or Sets coorganizerKeys
    /// </summary>
    public List<string> coorganizerKeys { get; set; }

    /// <summary>
    /// Get the string presentation of the object
    /// </summary>
    /// <returns>String presentation of the object</returns>
    public override string ToString()  {
      // Fields are appended in property order, and any field whose Utils.Stringify text is null or
      // empty is skipped.
      var sb = new StringBuilder();
      sb.Append("class MeetingById {\n");
      // createTime is marked [Obsolete], so this use gives a compiler warning. It still prints
      // whenever it is set.
      string createTimeString = Utils.Stringify(createTime);
      if (!string.IsNullOrEmpty(createTimeString)) {
        sb.AppendFormat("  createTime: {0}\n", createTimeString);
      }
      string passwordRequiredString = Utils.Stringify(passwordRequired);
      if (!string.IsNullOrEmpty(passwordRequiredString)) {
        sb.AppendFormat("  passwordRequired: {0}\n", passwordRequiredString);
      }
      // status uses a StringEnumConverter, so it is read and written as the MeetingStatus member
      // name. Unknown text fails to deserialize.
      string statusString = Utils.Stringify(status);
      if (!string.IsNullOrEmpty(statusString)) {
        sb.AppendFormat("  status: {0}\n", statusString);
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
      string startTimeString = Utils.Stringify(startTime);
      if (!string.IsNullOrEmpty(startTimeString)) {
        sb.AppendFormat("  startTime: {0}\n", startTimeString);
      }
      string durationString = Utils.Stringify(duration);
      if (!string.IsNullOrEmpty(durationString)) {
        sb.AppendFormat("  duration: {0}\n", durationString);
      }
      string maxParticipantsString = Utils.Stringify(maxParticipants);
      if (!string.IsNullOrEmpty(maxParticipantsString)) {
        sb.AppendFormat("  maxParticipants: {0}\n", maxParticipantsString);
      }
      string meetingIdString = Utils.Stringify(meetingId);
      if (!string.IsNullOrEmpty(meetingIdString)) {
        sb.AppendFormat("  meetingId: {0}\n", meetingIdString);
      }
      string meetingKeyString = Utils.Stringify(meetingKey);
      if (!string.IsNullOrEmpty(meetingKeyString)) {
        sb.AppendFormat("  meetingKey: {0}\n", meetingKeyString);
      }
      string meetingTypeString = Utils.Stringify(meetingType);
      if (!string.IsNullOrEmpty(meetingTypeString)) {
        sb.AppendFormat("  meetingType: {0}\n", meetingTypeString);
      }
      string uniqueMeetingIdString = Utils.Stringify(uniqueMeetingId);
      if (!string.IsNullOrEmpty(uniqueMeetingIdString)) {
        sb.AppendFormat("  uniqueMeetingId: {0}\n", uniqueMeetingIdString);
      }
      // The list line depends on how Utils.Stringify renders a List<string>. A null list gives no
      // line only if Stringify turns null into an empty string.
      string coorganizerKeysString = Utils.Stringify(coorganizerKeys);
      if (!string.IsNullOrEmpty(coorganizerKeysString)) {
        sb.AppendFormat("  coorganizerKeys: {0}\n", coorganizerKeysString);
      }
      sb.Append("}\n");
      return sb.ToString();
    }
  }
}
