/*
 * Describes one dated period with a pay day, an interval kind and a period number. It has helpers
 * to shift its three dates between Eastern time and a named zone, and to render it as JSON for
 * display. The copy constructor copies every field, and CurrentPeriod is computed from the clock
 * each time it is read.
 */
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using BLUE.Global.Tools;

using Newtonsoft.Json;

using System;
using System.Data.SqlClient;
using System.Text;

namespace BLUE.Abstract.Generic
{
    public class PeriodBase
    {
        [JsonProperty("_pb1")]
        public DateTime Start = DateTime.MinValue;
        [JsonProperty("_pb2")]
        public DateTime End = DateTime.MinValue;
        [JsonProperty("_pb5")]
        public DateTime PayDay = DateTime.MinValue;
        [JsonProperty("_pb3")]
        public PeriodTypes Interval;
        [JsonProperty("_pb6")]
        public int PayDayAfterEndDay = 1;
        [JsonProperty("_pb4")]
        public int PeriodNumber;

        /// <summary>
        /// Start is inclusive and End is exclusive, tested against today's date at midnight; with
        /// Start on day 1 and End on day 15, the property is true from day 1 to day 14 and false on
        /// day 15.
        /// </summary>
        [JsonProperty("_pb7")]
        public bool CurrentPeriod
        {
            get
            {
                if (DateTime.Now.Date >= this.Start)
                    return DateTime.Now.Date < this.End;
                else
                    return false;
            }
        }

        public PeriodBase()
        {
        }

        public PeriodBase(PeriodBase iPeriodBase)
        {
            Start = iPeriodBase.Start;
            End = iPeriodBase.End;
            PayDay = iPeriodBase.PayDay;
            this.Interval = iPeriodBase.Interval;
            PayDayAfterEndDay = iPeriodBase.PayDayAfterEndDay;
            PeriodNumber = iPeriodBase.PeriodNumber;
        }

        /// <summary>
        /// An unknown zone id makes FindSystemTimeZoneById throw before any date changes; each call
        /// converts all three dates again, so calling it twice shifts them twice.
        /// </summary>
        public void ConvertFromEasternToLocal(string iTimeZoneId)
        {
            TimeZoneInfo iTZI = TimeZoneInfo.FindSystemTimeZoneById(iTimeZoneId);
            Start = Utils.ConvertEasternTimeTo(Start, iTZI);
            End = Utils.ConvertEasternTimeTo(End, iTZI);
            PayDay = Utils.ConvertEasternTimeTo(PayDay, iTZI);
        }

        public void ConvertFromLocalToEastern(string iTimeZoneId)
        {
            TimeZoneInfo iTZI = TimeZoneInfo.FindSystemTimeZoneById(iTimeZoneId);
            Start = Utils.ConvertLocalToEastern(Start, iTZI);
            End = Utils.ConvertLocalToEastern(End, iTZI);
            PayDay = Utils.ConvertLocalToEastern(PayDay, iTZI);
        }

        public string ToJsonString()
        {
            StringBuilder sb = new StringBuilder();
            try
            {
                // Ticks give exact values for round-tripping, and the "MMM dd, yyyy" strings are
                // for display and use the current culture's month names; unset dates print as "Jan
                // 01, 0001" in an English culture.
                sb.Append("{\"st\":\"" + Start.Ticks.ToString()
                            + "\",\"et\":\"" + End.Ticks.ToString()
                            + "\",\"s\":\"" + Start.ToString("MMM dd, yyyy")
                            + "\",\"e\":\"" + End.ToString("MMM dd, yyyy")
                            + "\",\"p\":\"" + PayDay.ToString("MMM dd, yyyy")
                            + "\",\"n\":\"" + PeriodNumber.ToString()
                            + "\",\"i\":\"" + Interval.ToString() + "\"}");
            }
            catch (Exception e)
            {
                LogDAO.Write("PeriodBase.ToJsonString", "BLUE", e, System.Diagnostics.EventLogEntryType.Error);
            }
            return sb.ToString();
        }

        public override string ToString()
        {
            // Prints the pay day's year and the period number, e.g. a period 3 paid in year Y
            // prints "Y: 3".
            return PayDay.Year.ToString() + ": " + PeriodNumber.ToString();
        }
    }
}
