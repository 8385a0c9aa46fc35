namespace ZenleVio.GoToMeeting.Api.Common {

  /// <summary>
  /// The recording attached to a past meeting. No field of it is read here.
  /// </summary>
  public class MeetingRecording {
  }
}
