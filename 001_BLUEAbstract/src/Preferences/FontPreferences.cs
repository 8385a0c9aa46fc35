/*
 * Holds the font sizes for the history note and three note-module areas. They are stored through
 * ValueDB as four enum integers separated by commas.
 */
using System;

using BLUE.Abstract.Briefcase;
using BLUE.Global.Abstract;

using Newtonsoft.Json;

namespace BLUE.Abstract.Preferences
{
    [ModulePreferencesAttribute(AppType.PrefsFontPreferences)]
    public class FontPreferences : ModulePreferences
    {
        [JsonProperty("_fp1")]
        public override AppType AppType
        {
            get
            {
                return AppType.PrefsFontPreferences;
            }
        }
        [JsonProperty("_fp2")]
        public override string ValueDB
        {
            get
            {
                // Example: the defaults give the numbers of Medium, Medium and then the zero value
                // of FontSize twice.
                return string.Format("{0},{1},{2},{3}", (int)HistoryNote, (int)NoteModeuleNewNote, (int)NoteModeuleTemplate, (int)NoteModeuleWorkPad);
            }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    int fontNo;
                    string[] values = value.Split(',');
                    // The first two sizes are set only as a pair, so a one-value string changes
                    // nothing. Example: "2" is ignored, while "2,1" sets HistoryNote and
                    // NoteModeuleNewNote.
                    if (values.Length > 1)
                    {
                        int.TryParse(values[0], out fontNo);
                        HistoryNote = (FontSize)fontNo;
                        int.TryParse(values[1], out fontNo);
                        NoteModeuleNewNote = (FontSize)fontNo;
                    }
                    if (values.Length > 2)
                    {
                        int.TryParse(values[2], out fontNo);
                        NoteModeuleTemplate = (FontSize)fontNo;
                    }
                    if (values.Length > 3)
                    {
                        int.TryParse(values[3], out fontNo);
                        NoteModeuleWorkPad = (FontSize)fontNo;
                    }
                }
            }
        }

        [JsonProperty("_fp3")]
        public FontSize HistoryNote = FontSize.Medium;
        [JsonProperty("_fp4")]
        public FontSize NoteModeuleNewNote = FontSize.Medium;
        /// <summary>
        /// Without an initializer, this field and the next start at FontSize's zero value.
        /// </summary>
        [JsonProperty("_fp5")]
        public FontSize NoteModeuleTemplate;
        [JsonProperty("_fp6")]
        public FontSize NoteModeuleWorkPad;
    }
}
