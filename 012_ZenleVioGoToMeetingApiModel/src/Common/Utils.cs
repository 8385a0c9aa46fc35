using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ZenleVio.GoToMeeting.Api.Common {

  /// <summary>
  /// Helpers shared by the GoToMeeting models.
  /// </summary>
  public static class Utils {

    /// <summary>
    /// Text of one model field for the models' ToString: empty for null, the member name for an
    /// enum, the plain text of a string or other value, and JSON for a list or nested object.
    /// </summary>
    public static string Stringify(object value) {
      if (value == null) {
        return string.Empty;
      }
      if (value is string || value.GetType().IsValueType) {
        return value.ToString();
      }
      return JsonConvert.SerializeObject(value, new StringEnumConverter());
    }
  }
}
