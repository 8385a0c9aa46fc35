using System;
using System.Collections.Generic;
using System.Linq;
using BLUE.Global.Abstract;

namespace BLUE.Global.Tools
{
    /// <summary>
    /// Small helpers shared by the parts of the program.
    /// </summary>
    public static class Utils
    {
        private static readonly TimeZoneInfo _eastern = TimeZoneInfo.FindSystemTimeZoneById("Eastern Standard Time");

        /// <summary>
        /// True where the DAOs reach the data through the application server's web API (a
        /// network terminal) instead of the database.
        /// </summary>
        public static bool IsRemoting
        {
            get { return AppSettings.IsNetwork && !AppSettings.IsServer; }
        }

        /// <summary>
        /// An id that names no stored user, such as that of a user not saved yet.
        /// </summary>
        public static bool IsDefaultUser(int iUserId)
        {
            return iUserId <= 0;
        }

        /// <summary>
        /// An id that names no stored patient, such as that of a patient not saved yet.
        /// </summary>
        public static bool IsDefaultClient(int iClientId)
        {
            return iClientId <= 0;
        }

        public static T Clamp<T>(T iValue, T iMin, T iMax) where T : IComparable<T>
        {
            if (iValue.CompareTo(iMin) < 0) return iMin;
            if (iValue.CompareTo(iMax) > 0) return iMax;
            return iValue;
        }

        /// <summary>
        /// The Description attribute's text, or the member name where it has none.
        /// </summary>
        public static string GetDescription(Enum iValue)
        {
            return Abstract.Tools.GetEnumDescription(iValue);
        }

        public static bool ListIsEmptyOrNull<T>(ICollection<T> iList)
        {
            return iList == null || iList.Count == 0;
        }

        /// <summary>
        /// first[0], second[0], first[1], second[1], ...
        /// </summary>
        public static IEnumerable<T> InterleaveEnumerationsOfEqualLength<T>(IEnumerable<T> iFirst, IEnumerable<T> iSecond)
        {
            return iFirst.Zip(iSecond, (first, second) => new[] { first, second }).SelectMany(pair => pair);
        }

        /// <summary>
        /// The times are stored in Eastern time; this gives the same moment in the zone given.
        /// </summary>
        public static DateTime ConvertEasternTimeTo(DateTime iEasternTime, TimeZoneInfo iTimeZone)
        {
            if (iTimeZone == null || iEasternTime == DateTime.MinValue || iEasternTime == DateTime.MaxValue)
            {
                return iEasternTime;
            }
            return TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(iEasternTime, DateTimeKind.Unspecified), _eastern, iTimeZone);
        }

        /// <summary>
        /// As above, for a zone named by its id; no id leaves the time as it is.
        /// </summary>
        public static DateTime ConvertEasternTimeTo(DateTime iEasternTime, string iTimeZoneId)
        {
            return string.IsNullOrEmpty(iTimeZoneId) ? iEasternTime : ConvertEasternTimeTo(iEasternTime, TimeZoneInfo.FindSystemTimeZoneById(iTimeZoneId));
        }

        /// <summary>
        /// A time of the zone given, as the Eastern time it is stored in.
        /// </summary>
        public static DateTime ConvertLocalToEastern(DateTime iLocalTime, TimeZoneInfo iTimeZone)
        {
            if (iTimeZone == null || iLocalTime == DateTime.MinValue || iLocalTime == DateTime.MaxValue)
            {
                return iLocalTime;
            }
            return TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(iLocalTime, DateTimeKind.Unspecified), iTimeZone, _eastern);
        }

        /// <summary>
        /// The link to put in a text message. No shortening service is reached from here, so the
        /// link comes back whole.
        /// </summary>
        public static string ShortenURL(string iUrl)
        {
            return iUrl;
        }
    }
}
