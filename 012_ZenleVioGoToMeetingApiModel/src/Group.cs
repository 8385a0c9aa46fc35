using System;
using System.Text;
using ZenleVio.GoToMeeting.Api.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ZenleVio.GoToMeeting.Api.Model {
  /// <summary>
  /// Holds one organizer group. parentKey is a long? and may point at another Group's groupkey.
  /// Every field is nullable, so a missing value stays null.
  /// </summary>
  public class Group {

    /// <summary>
    /// Gets or Sets groupkey
    /// </summary>
    public long? groupkey { get; set; }

    /// <summary>
    /// Gets or Sets groupName
    /// </summary>
    public string groupName { get; set; }

    /// <summary>
    /// Gets or Sets parentKey
    /// </summary>
    public long? parentKey { get; set; }

    /// <summary>
    /// Gets or Sets status
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public Status? status { get; set; }

    /// <summary>
    /// Gets or Sets numOrganizers
    /// </summary>
    public int? numOrganizers { get; set; }

    /// <summary>
    /// Get the string presentation of the object
    /// </summary>
    /// <returns>String presentation of the object</returns>
    public override string ToString()  {
      // Prints only the fields whose Utils.Stringify result is non-empty.
      var sb = new StringBuilder();
      sb.Append("class Group {\n");
      string groupkeyString = Utils.Stringify(groupkey);
      if (!string.IsNullOrEmpty(groupkeyString)) {
        sb.AppendFormat("  groupkey: {0}\n", groupkeyString);
      }
      string groupNameString = Utils.Stringify(groupName);
      if (!string.IsNullOrEmpty(groupNameString)) {
        sb.AppendFormat("  groupName: {0}\n", groupNameString);
      }
      string parentKeyString = Utils.Stringify(parentKey);
      if (!string.IsNullOrEmpty(parentKeyString)) {
        sb.AppendFormat("  parentKey: {0}\n", parentKeyString);
      }
      // status is read and written as the Status member name because of the StringEnumConverter.
      // Unknown text fails to deserialize.
      string statusString = Utils.Stringify(status);
      if (!string.IsNullOrEmpty(statusString)) {
        sb.AppendFormat("  status: {0}\n", statusString);
      }
      string numOrganizersString = Utils.Stringify(numOrganizers);
      if (!string.IsNullOrEmpty(numOrganizersString)) {
        sb.AppendFormat("  numOrganizers: {0}\n", numOrganizersString);
      }
      sb.Append("}\n");
      return sb.ToString();
    }
  }
}
