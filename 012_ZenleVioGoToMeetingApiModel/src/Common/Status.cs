namespace ZenleVio.GoToMeeting.Api.Common {

  /// <summary>
  /// The state of an organizer group, read and written as its member name.
  /// </summary>
  public enum Status {
    active,
    inactive
  }
}
