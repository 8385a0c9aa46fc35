// Stand-in for the GoToMeeting web service and its client library (ZenleVio.GoToCoreLib and
// ZenleVio.GoToMeeting.Api), which can't be had here. It keeps its meetings in memory: creating
// one gives its id and join link, starting one gives the host's link, updating changes it and
// deleting removes it. It signs in only with an account that a caller set up with
// OAuth2Api.SetUpAccount, and every call needs the token that sign-in gave. Only the members the
// program calls, and that set-up.
using System;
using System.Collections.Generic;
using ZenleVio.GoToCoreLib.Api.Model;
using ZenleVio.GoToMeeting.Api.Model;

namespace ZenleVio.GoToCoreLib.Api.Model
{
    public class TokenResponse
    {
        public string access_token { get; set; }

        public string organizer_key { get; set; }
    }
}

namespace ZenleVio.GoToCoreLib.Api
{
    public class OAuth2Api
    {
        private class Account
        {
            public string ConsumerKey, ConsumerSecret, Username, Password, OrganizerKey;
        }

        private static readonly List<Account> _accounts = new List<Account>();
        private static readonly Dictionary<string, string> _tokens = new Dictionary<string, string>();
        private readonly string _consumerKey;
        private readonly string _consumerSecret;

        public OAuth2Api(string iConsumerKey, string iConsumerSecret)
        {
            _consumerKey = iConsumerKey;
            _consumerSecret = iConsumerSecret;
        }

        /// <summary>
        /// Opens an account of the service: the application's key and secret, and the organizer
        /// who signs in.
        /// </summary>
        public static void SetUpAccount(string iConsumerKey, string iConsumerSecret, string iUsername, string iPassword, long iOrganizerKey)
        {
            lock (_accounts)
            {
                _accounts.Add(new Account { ConsumerKey = iConsumerKey, ConsumerSecret = iConsumerSecret, Username = iUsername, Password = iPassword, OrganizerKey = iOrganizerKey.ToString() });
            }
        }

        public TokenResponse DirectLogin(string iUsername, string iPassword)
        {
            lock (_accounts)
            {
                Account account = _accounts.Find(x => x.ConsumerKey == _consumerKey && x.ConsumerSecret == _consumerSecret && x.Username == iUsername && x.Password == iPassword);
                if (account == null)
                {
                    throw new UnauthorizedAccessException("The sign-in was refused.");
                }
                string token = Guid.NewGuid().ToString("N");
                _tokens[token] = account.OrganizerKey;
                return new TokenResponse { access_token = token, organizer_key = account.OrganizerKey };
            }
        }

        /// <summary>
        /// The organizer whose sign-in gave the token; a token the service did not give is refused.
        /// </summary>
        internal static string OrganizerOf(string iAccessToken)
        {
            lock (_accounts)
            {
                string organizer;
                if (iAccessToken == null || !_tokens.TryGetValue(iAccessToken, out organizer))
                {
                    throw new UnauthorizedAccessException("The access token is not valid.");
                }
                return organizer;
            }
        }
    }
}

namespace ZenleVio.GoToMeeting.Api.Model
{
    /// <summary>
    /// A meeting as the service created it.
    /// </summary>
    public class MeetingCreated
    {
        public long? meetingid { get; set; }

        public string joinURL { get; set; }
    }

    /// <summary>
    /// A started meeting: the link that opens it as its host.
    /// </summary>
    public class StartUrl
    {
        public string hostURL { get; set; }
    }
}

namespace ZenleVio.GoToMeeting.Api
{
    using ZenleVio.GoToCoreLib.Api;

    public class MeetingsApi
    {
        private static readonly Dictionary<long, MeetingReqCreate> _meetings = new Dictionary<long, MeetingReqCreate>();
        private static long _lastId = 100000000;

        private const string _site = "https://meet.localhost/";

        /// <summary>
        /// The meetings the service holds, by id.
        /// </summary>
        public static IDictionary<long, MeetingReqCreate> Meetings
        {
            get { return _meetings; }
        }

        public List<MeetingCreated> createMeeting(string iAccessToken, MeetingReqCreate iMeeting)
        {
            OAuth2Api.OrganizerOf(iAccessToken);
            lock (_meetings)
            {
                long id = ++_lastId;
                _meetings[id] = iMeeting;
                return new List<MeetingCreated> { new MeetingCreated { meetingid = id, joinURL = _site + "join/" + id } };
            }
        }

        public StartUrl startMeeting(string iAccessToken, long? iMeetingId)
        {
            OAuth2Api.OrganizerOf(iAccessToken);
            Find(iMeetingId);
            return new StartUrl { hostURL = _site + "start/" + iMeetingId + "?token=" + iAccessToken };
        }

        public void updateMeeting(string iAccessToken, long? iMeetingId, MeetingReqUpdate iMeeting)
        {
            OAuth2Api.OrganizerOf(iAccessToken);
            lock (_meetings)
            {
                Find(iMeetingId);
                _meetings[iMeetingId.Value] = iMeeting;
            }
        }

        public void deleteMeeting(string iAccessToken, long? iMeetingId)
        {
            OAuth2Api.OrganizerOf(iAccessToken);
            lock (_meetings)
            {
                Find(iMeetingId);
                _meetings.Remove(iMeetingId.Value);
            }
        }

        private static MeetingReqCreate Find(long? iMeetingId)
        {
            lock (_meetings)
            {
                MeetingReqCreate meeting;
                if (iMeetingId == null || !_meetings.TryGetValue(iMeetingId.Value, out meeting))
                {
                    throw new KeyNotFoundException("No meeting " + iMeetingId + ".");
                }
                return meeting;
            }
        }
    }

    public class GroupsApi
    {
        /// <summary>
        /// The organizer's groups: the one group the organizer belongs to.
        /// </summary>
        public List<Group> getGroups(string iAccessToken)
        {
            string organizer = OAuth2Api.OrganizerOf(iAccessToken);
            return new List<Group> { new Group { groupkey = Convert.ToInt64(organizer), groupName = "Organizer " + organizer, numOrganizers = 1 } };
        }
    }
}
