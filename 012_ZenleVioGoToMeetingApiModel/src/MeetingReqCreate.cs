using System;
using System.Text;
using ZenleVio.GoToMeeting.Api.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ZenleVio.GoToMeeting.Api.Model {

  /// <summary>
  /// The request that creates a meeting. Times are in UTC.
  /// </summary>
  public class MeetingReqCreate {

    /// <summary>
    /// Gets or Sets subject
    /// </summary>
    public string subject { get; set; }

    /// <summary>
    /// Gets or Sets starttime
    /// </summary>
    public DateTime? starttime { get; set; }

    /// <summary>
    /// Gets or Sets endtime
    /// </summary>
    public DateTime? endtime { get; set; }

    /// <summary>
    /// Gets or Sets passwordrequired
    /// </summary>
    public bool? passwordrequired { get; set; }

    /// <summary>
    /// Gets or Sets conferencecallinfo
    /// </summary>
    public string conferencecallinfo { get; set; }

    /// <summary>
    /// Gets or Sets meetingtype
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public MeetingType? meetingtype { get; set; }

    /// <summary>
    /// Get the string presentation of the object
    /// </summary>
    /// <returns>String presentation of the object</returns>
    public override string ToString()  {
      var sb = new StringBuilder();
      sb.Append("class " + GetType().Name + " {\n");
      sb.AppendFormat("  subject: {0}\n", Utils.Stringify(subject));
      sb.AppendFormat("  starttime: {0}\n", Utils.Stringify(starttime));
      sb.AppendFormat("  endtime: {0}\n", Utils.Stringify(endtime));
      sb.AppendFormat("  passwordrequired: {0}\n", Utils.Stringify(passwordrequired));
      sb.AppendFormat("  conferencecallinfo: {0}\n", Utils.Stringify(conferencecallinfo));
      sb.AppendFormat("  meetingtype: {0}\n", Utils.Stringify(meetingtype));
      sb.Append("}\n");
      return sb.ToString();
    }
  }

  /// <summary>
  /// The request that changes a meeting; it carries the same fields as the one that created it.
  /// </summary>
  public class MeetingReqUpdate : MeetingReqCreate {
  }
}
