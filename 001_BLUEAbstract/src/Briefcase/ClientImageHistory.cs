/*
 * Records one note or change made to a client image, with the date, the user and an old and new
 * value, and turns it into a one-line English sentence. Value1 and Value2 carry the old and new
 * value for change entries, the note text for notes, and the reason and its detail for retakes.
 */
using System;
using Newtonsoft.Json;

namespace BLUE.Abstract.Briefcase
{
    public class ClientImageHistory
    {
        DateTime _date;
        ClientImageHistoryTypes _historyType;
        string _userName;

        [JsonProperty("_cih1")]
        public DateTime             Date
        {
            get { return _date; }
            set { _date = value; }
        }

        [JsonProperty("_cih2")]
        public ClientImageHistoryTypes HistoryType
        {
            get { return _historyType; }
            set { _historyType = value; }
        }

        [JsonProperty("_cih3")]
        public string               UserName
        {
            get { return _userName; }
            set { _userName = value; }
        }

        [JsonProperty("_cih4")]
        public String               Value1 
        {
            get { return _value1; }
            set { _value1 = value; }
        }
        string _value1 = String.Empty;

        [JsonProperty("_cih5")]
        public String               Value2
        {
            get { return _value2; }
            set { _value2 = value; }
        }
        string _value2 = String.Empty;

        public ClientImageHistory()
        {
           
        }

        /// <summary>
        /// A note entry keeps its text in Value1 and leaves Value2 empty.
        /// </summary>
        public ClientImageHistory(DateTime iDate, string iUserName, string iNote)
            : this(iDate, ClientImageHistoryTypes.Note, iUserName, iNote, String.Empty)
        {
        }

        public ClientImageHistory(DateTime iDate, ClientImageHistoryTypes iType, string iUserName, string iOldValue, string iNewValue)
        {
            Date = iDate;
            HistoryType = iType;
            UserName = iUserName;
            Value1 = iOldValue;
            Value2 = iNewValue;
        }

        /// <summary>
        /// Each sentence starts with the date in the current culture's short format. A HistoryType
        /// with no matching case returns an empty string.
        /// </summary>
        public override string ToString()
        {
            string note = string.Empty;
            string date = Date.ToShortDateString();

            switch (HistoryType)
            {
                case ClientImageHistoryTypes.Note:
                    note = string.Format("{0} {1} added note: {2}", date, UserName, Value1);
                    break;

                case ClientImageHistoryTypes.Title:
                    note = string.Format("{0} {1} changed Title from {2} to {3}", date, UserName, Value1, Value2);
                    break;

                case ClientImageHistoryTypes.Doctor:
                    note = string.Format("{0} {1} changed Taken By from {2} to {3}", date, UserName, Value1, Value2);
                    break;

                case ClientImageHistoryTypes.DateTaken:
                    note = string.Format("{0} {1} changed Date Taken from {2} to {3}", date, UserName, Value1, Value2);
                    break;

                case ClientImageHistoryTypes.Category:
                    note = string.Format("{0} {1} changed Category from {2} to {3}", date, UserName, Value1, Value2);
                    break;

                case ClientImageHistoryTypes.Machine:
                    note = string.Format("{0} {1} changed Machine from {2} to {3}", date, UserName, Value1, Value2);
                    break;

                // For retakes, UserName packs two names as "a|b": the first is shown as the
                // requester and the second after "by". A value with no bar gets one appended, so
                // "a" becomes "a|" and the "by" part is empty; this change is written back to
                // UserName. A value with more than one bar splits into more than two pieces and
                // leaves the note empty.
                case ClientImageHistoryTypes.Retaken:

                    if (UserName.IndexOf("|") < 0)
                        UserName += "|";

                    var un = UserName.Split(new char[] { '|' });

                    if (un.Length == 2)
                    {
                        note = string.Format("{0} {1} requested a retake. Reason: {2} ( {3} ) [ by: {4} ]", date, un[0], Value1, Value2, un[1]);
                    }
                    break;

                case ClientImageHistoryTypes.Archive:
                    note = string.Format("{0} archived by {1}", date, UserName, Value1);
                    break;
            }
            return note;
        }

    }



}
