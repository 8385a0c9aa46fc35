/*
 * Shared status codes with explicit numbers from -1 to 58. Values 34, 42, 43 and 57 have no name,
 * so casting those integers produces an unnamed value. CANCELED repeats Cancelled's value of 32.
 */
using System;
using System.ComponentModel;

namespace BLUE.Global.Abstract
{
    public enum StatusType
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
        /// <summary>
        /// The DescriptionAttribute supplies the text "Lead" to code that reads it, but ToString
        /// still returns "Pending".
        /// </summary>
        [Description("Lead")]
        Pending = 15,
        ActiveOnRelayServer = 16,
        UploadedFromRelayServer = 17,
        CrossedOut = 18,
        Completed = 19,
        Sent = 20,
        Invalid = 21,
        Modified = 22,
        AttemptFailed = 23,
        Administrative = 24,
        UnShared = 25, 
        Void = 26,
        Converted = 27, 
        Referral = 28,
        Restricted = 29,
        Available = 30,
        Booked = 31,
        Cancelled = 32,
        CheckingIn = 33,
        /// <summary>
        /// There is no member with value 34; the numbering continues at 35.
        /// </summary>
        IMPORTED = 35,
        InProgress = 36,
        Locked = 37,
        MessageError = 38,
        MessageQued = 39,
        MessageSent = 40,
        New = 41,
        /// <summary>
        /// Values 42 and 43 are skipped before Protected.
        /// </summary>
        Protected = 44,
        QueueItemsSubQueued = 45,
        QueueOrgInRemote = 46,
        QueueRelayServerInRemote = 47,
        Ready = 48,
        Received = 49,
        Released = 50,
        Removed = 51,
        Replied = 52,
        Revision = 53,
        SL = 54,
        SL_Processed = 55,
        ToSchedule = 56,
        /// <summary>
        /// No member is defined for 57.
        /// </summary>
        Unverified = 58,
        /// <summary>
        /// This alias shares 32 with Cancelled, so ToString on 32 may return either name.
        /// </summary>
        CANCELED = Cancelled,
    }
}
