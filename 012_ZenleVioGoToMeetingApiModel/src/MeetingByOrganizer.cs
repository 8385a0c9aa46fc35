using System;
using System.Text;
using ZenleVio.GoToMeeting.Api.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ZenleVio.GoToMeeting.Api.Model {
  /// <summary>
  /// Holds a meeting listed under an organizer. The ID property is spelled meetingid in lower case,
  /// unlike meetingId in MeetingById, so JSON written from this class uses that spelling.
  /// </summary>
  public class MeetingByOrganizer {

    /// <summary>
    /// Gets or Sets startTime
    /// </summary>
    public DateTime? startTime { get; set; }

    /// <summary>
    /// Gets or Sets createTime
    /// </summary>
    [Obsolete]
    public DateTime? createTime { get; set; }

    /// <summary>
    /// Gets or Sets meetingid
    /// </summary>
    public long? meetingid { get; set; }

    /// <summary>
    /// Gets or Sets maxParticipants
    /// </summary>
    public int? maxParticipants { get; set; }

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
    /// Gets or Sets meetingType
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public MeetingType? meetingType { get; set; }

    /// <summary>
    /// Gets or Sets endTime
    /// </summary>
    public DateTime? endTime { get; set; }

    /// <summary>
    /// Gets or Sets uniqueMeetingId
    /// </summary>
    public long? uniqueMeetingId { get; set; }

    /// <summary>
    /// Gets or Sets conferenceCallInfo
    /// </summary>
    public string conferenceCallInfo { get; set; }

    /// <summary>
    /// Get the string presentation of the object
    /// </summary>
    /// <returns>String presentation of the object</returns>
    public override string ToString()  {
      // Only fields whose Utils.Stringify text is non-empty get a line, and the braces are always
      // written.
      var sb = new StringBuilder();
      sb.Append("class MeetingByOrganizer {\n");
      string startTimeString = Utils.Stringify(startTime);
      if (!string.IsNullOrEmpty(startTimeString)) {
        sb.AppendFormat("  startTime: {0}\n", startTimeString);
      }
      // createTime is [Obsolete], so this use gives a compiler warning. The value still prints
      // whenever it is set.
      string createTimeString = Utils.Stringify(createTime);
      if (!string.IsNullOrEmpty(createTimeString)) {
        sb.AppendFormat("  createTime: {0}\n", createTimeString);
      }
      string meetingidString = Utils.Stringify(meetingid);
      if (!string.IsNullOrEmpty(meetingidString)) {
        sb.AppendFormat("  meetingid: {0}\n", meetingidString);
      }
      string maxParticipantsString = Utils.Stringify(maxParticipants);
      if (!string.IsNullOrEmpty(maxParticipantsString)) {
        sb.AppendFormat("  maxParticipants: {0}\n", maxParticipantsString);
      }
      string passwordRequiredString = Utils.Stringify(passwordRequired);
      if (!string.IsNullOrEmpty(passwordRequiredString)) {
        sb.AppendFormat("  passwordRequired: {0}\n", passwordRequiredString);
      }
      // status and meetingType both use a StringEnumConverter, so they are read and written as
      // member-name text. Unknown names fail to deserialize.
      string statusString = Utils.Stringify(status);
      if (!string.IsNullOrEmpty(statusString)) {
        sb.AppendFormat("  status: {0}\n", statusString);
      }
      string subjectString = Utils.Stringify(subject);
      if (!string.IsNullOrEmpty(subjectString)) {
        sb.AppendFormat("  subject: {0}\n", subjectString);
      }
      string meetingTypeString = Utils.Stringify(meetingType);
      if (!string.IsNullOrEmpty(meetingTypeString)) {
        sb.AppendFormat("  meetingType: {0}\n", meetingTypeString);
      }
      string endTimeString = Utils.Stringify(endTime);
      if (!string.IsNullOrEmpty(endTimeString)) {
        sb.AppendFormat("  endTime: {0}\n", endTimeString);
      }
      string uniqueMeetingIdString = Utils.Stringify(uniqueMeetingId);
      if (!string.IsNullOrEmpty(uniqueMeetingIdString)) {
        sb.AppendFormat("  uniqueMeetingId: {0}\n", uniqueMeetingIdString);
      }
      string conferenceCallInfoString = Utils.Stringify(conferenceCallInfo);
      if (!string.IsNullOrEmpty(conferenceCallInfoString)) {
        sb.AppendFormat("  conferenceCallInfo: {0}\n", conferenceCallInfoString);
      }
      sb.Append("}\n");
      return sb.ToString();
    }
  }
}
