/*
 * Holds the TV player settings. They are stored in the database as one comma string through
 * ValueDB, in the order Unit, ImageScreenTimeInSeconds, Language, Keywords, Channels, Audio,
 * MediaQueuePattern. The text fields are escaped on write and unescaped on read, so commas inside
 * them do not split the record. The setter accepts shorter strings and keeps current values for
 * any missing trailing fields.
 */
using System;

using BLUE.Abstract.Briefcase;

using BLUE.Global.Abstract;

using Newtonsoft.Json;

namespace BLUE.Abstract.Preferences
{
    /// <summary>
    /// The attribute and the AppType override both name TVPlayer, so this class is tied to one
    /// module.
    /// </summary>
    [ModulePreferencesAttribute(AppType.TVPlayer)]
    public class CPTVPreferences : ModulePreferences
    {
        [JsonProperty("_cptvp1")]
        public UnitSystem Unit;
        [JsonProperty("_cptvp2")]
        public int ImageScreenTimeInSeconds = 15;
        [JsonProperty("_cptvp3")]
        public GoogleLanguage Language = GoogleLanguage.English;
        [JsonProperty("_cptvp4")]
        public override AppType AppType
        {
            get
            {
                return AppType.TVPlayer;
            }
        }
        [JsonProperty("_cptvp5")]
        public string Keywords = string.Empty;
        [JsonProperty("_cptvp6")]
        public string Channels = string.Empty;
        [JsonProperty("_cptvp7")]
        public short Audio;
        [JsonProperty("_cptvp8")]
        public override string ValueDB
        {
            get
            {
                // Keywords, Channels and MediaQueuePattern have their commas escaped, so a list of
                // keywords doesn't shift the later fields on read.
                return string.Format("{0},{1},{2},{3},{4},{5},{6}", (int)Unit, ImageScreenTimeInSeconds, (int)Language, Escape(Keywords), Escape(Channels), Audio, Escape(MediaQueuePattern));
            }
            // A null or empty value keeps every current setting. Example: "1,20" sets Unit to 1
            // and ImageScreenTimeInSeconds to 20 and leaves the rest unchanged.
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    int temp;
                    string[] values = value.Split(',');
                    int.TryParse(values[0], out temp);
                    Unit = (UnitSystem)temp;
                    if (values.Length > 1)
                        int.TryParse(values[1], out ImageScreenTimeInSeconds);
                    if (values.Length > 2)
                    {
                        int.TryParse(values[2], out temp);
                        Language = (GoogleLanguage)temp;
                    }
                    if (values.Length > 3)
                    {
                        // This reverses Escape. Example: "a%2Cb" becomes "a,b". Any other %xx
                        // sequence is decoded as well.
                        Keywords = Uri.UnescapeDataString(values[3]);
                    }
                    if (values.Length > 4)
                    {
                        Channels = Uri.UnescapeDataString(values[4]);
                    }
                    if (values.Length > 5)
                    {
                        // Unlike the other number fields, Audio uses Convert.ToInt16, which throws
                        // on text that is not a number. Nothing here catches that exception.
                        Audio = Convert.ToInt16(values[5]);
                    }
                    if (values.Length > 6)
                    {
                        MediaQueuePattern = Uri.UnescapeDataString(values[6]);
                    }
                }
            }
        }

        [JsonProperty("_cptvp9")]
        public string MediaQueuePattern = string.Empty;

        /// <summary>
        /// A field's text with "%" and "," written as %25 and %2C; text without them stays as it is.
        /// </summary>
        private static string Escape(string iText)
        {
            // "%" is replaced first, so the "%2C" added for commas is not escaped a second time.
            // Example: "50%,x" becomes "50%25%2Cx".
            return (iText ?? string.Empty).Replace("%", "%25").Replace(",", "%2C");
        }
    }
}
