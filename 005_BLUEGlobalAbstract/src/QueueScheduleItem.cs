using Newtonsoft.Json;
using System;

namespace BLUE.Global.Abstract {
    /// <summary>
    /// A single sub-class for queued port rotations
    /// </summary>
    public class QueueScheduleItem {
        [JsonProperty("_qsi1")]
        public DayOfWeek WeekDay = DayOfWeek.Monday;
        [JsonProperty("_qsi2")]
        public TimeSpan FromTime = TimeSpan.MinValue;
        [JsonProperty("_qsi3")]
        public TimeSpan EndTime = TimeSpan.MinValue;

        /// <summary>
        /// Basic constructor for the class, parses the input string
        /// </summary>
        /// <param name="iWeekDay">Week day this QueueScheduleItem belongs to</param>
        /// <param name="iString">Time information in <code>HH:mm-HH:mm</code> form</param>
        public QueueScheduleItem(DayOfWeek iWeekDay, string iString) {
            WeekDay = iWeekDay;
            string[] itms = iString.Split('-');
            if (itms.Length > 1) {
                string[] from = itms[0].Split(':');
                string[] until = itms[1].Split(':');
                int hrs;
                int mins;
                int.TryParse(from[0], out hrs);
                int.TryParse(from[1], out mins);
                FromTime = new TimeSpan(hrs, mins, 0);
                int.TryParse(until[0], out hrs);
                int.TryParse(until[1], out mins);
                EndTime = new TimeSpan(hrs, mins, 0);
            }
        }

        /// <summary>
        /// Brief display of this object
        /// </summary>
        /// <returns>String presentation</returns>
        public override string ToString() {
            return WeekDay.ToString() + " " + FromTime.ToString() + "-" + EndTime.ToString();
        }
    }
}
