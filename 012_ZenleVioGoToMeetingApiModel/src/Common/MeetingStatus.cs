namespace ZenleVio.GoToMeeting.Api.Common {

  /// <summary>
  /// The state of a meeting, read and written as its member name.
  /// </summary>
  public enum MeetingStatus {
    NEW,
    INACTIVE,
    ACTIVE
  }
}
