namespace ZenleVio.GoToMeeting.Api.Model {

  /// <summary>
  /// The kind of a meeting, read and written as its member name. The default, immediate, is a
  /// meeting that starts now.
  /// </summary>
  public enum MeetingType {
    immediate,
    scheduled
  }
}
