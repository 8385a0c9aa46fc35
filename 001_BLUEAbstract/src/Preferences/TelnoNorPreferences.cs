/*
 * Holds the two TelnoNor timeouts. They are round-tripped through ValueDB as a two-part comma
 * string and through JSON with short names.
 */
using System;

using BLUE.Abstract.Briefcase;
using BLUE.Global.Abstract;

using Newtonsoft.Json;

namespace BLUE.Abstract.Preferences
{
    /// <summary>
    /// TelnoNor settings, stored in the database as "AppTimeout,UserTimeout". Example: the
    /// defaults give "30,180".
    /// </summary>
    [ModulePreferencesAttribute(AppType.AppTelnoNor)]
    public class TelnoNorPreferences : ModulePreferences
    {
        [JsonProperty("_cpp1")]
        public int AppTimeout = 30;
        [JsonProperty("_cpp2")]
        public int UserTimeout = 180;
        [JsonProperty("_cpp3")]
        public override Global.Abstract.AppType AppType
        {
            get
            {
                return AppType.AppTelnoNor;
            }
        }

        [JsonProperty("_cpp4")]
        public override string ValueDB
        {
            get
            {
                return string.Format("{0},{1}", AppTimeout, UserTimeout);
            }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    // The string needs at least two parts. A single value sets AppTimeout and then
                    // throws when it reaches the second index. A part that is not a number sets
                    // its field to 0.
                    string[] values = value.Split(',');
                    int.TryParse(values[0], out AppTimeout);
                    int.TryParse(values[1], out UserTimeout);
                }
            }
        }
    }
}
