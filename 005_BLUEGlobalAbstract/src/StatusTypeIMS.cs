/*
 * Status codes whose values from -1 to 19 match StatusType name for name. From 20 on they differ:
 * 20 is Halted here but Sent in StatusType, so a cast between the two enums changes the meaning.
 */
namespace BLUE.Global.Abstract
{
    public enum StatusTypeIMS
    {
        All = -1,
        None = 0,
        Active = 1,
        Hidden = 2,
        Archeived = 3,
        Deleted = 4,
        Unavailable = 5,
        MissingItems = 6,
        InActive = 7,
        TrialInActive = 8,
        TrialActive = 9,
        Expired = 10,
        Uploaded = 11,
        MissingResource = 12,
        Linked = 13,
        Dismiss = 14,
        Pending = 15,
        ActiveOnRelayServer = 16,
        UploadedFromRelayServer = 17,
        CrossedOut = 18,
        Completed = 19,
        /// <summary>
        /// From this point on, each value has a different meaning in StatusType.
        /// </summary>
        Halted = 20,
        Failed = 21,
        Declined = 22,
        Duplicate = 23,
        Processing = 24,
        Uploading = 25,
        UploadFail = 26,
        EmailError = 27,
        EmailSent = 28,
        Compiled = 29,
    }
}
