/*
 * Maps a GoogleLanguage to related language settings: a CPLang, an OpenWeatherLang, a CultureInfo
 * and two pieces of description text. A static constructor builds two tables once, before first
 * use. One holds every culture the runtime knows; the other pairs each GoogleLanguage with a
 * CPLang and an OpenWeatherLang. GetTelnoNorLang and GetWeatherLang read that pair, and
 * GetCultureInfo combines the language's description text, the culture table and the pair's
 * CPLang. The prefix and description methods split the text that Utils.GetDescription returns on
 * '='.
 */
using System.Collections.Generic;
using System.Linq;
using BLUE.Global.Abstract;
using System.Globalization;

namespace BLUE.Global.Tools
{
    public class LanguageHelper
    {
        /// <summary>
        /// Every culture from GetCultures(AllCultures), neutral and specific alike, keyed by the
        /// culture object with its Name as the value. GetCultureInfo scans it in enumeration order
        /// and takes the first match, so that order settles ties between cultures.
        /// </summary>
        private static Dictionary<CultureInfo, string> Formats;
        /// <summary>
        /// Pairs each GoogleLanguage with Item1, a CPLang, and Item2, an OpenWeatherLang. It is
        /// private and only written in the static constructor, so after type initialization it is
        /// only read.
        /// </summary>
        private static Dictionary<GoogleLanguage, System.Tuple<CPLang, OpenWeatherLang>> xDictionary = new Dictionary<GoogleLanguage, System.Tuple<CPLang, OpenWeatherLang>>();

        /// <summary>
        /// Runs once, before the first member access. It fills Formats first, then adds a key for
        /// each GoogleLanguage value, then overwrites those keys with the language pairs.
        /// </summary>
        static LanguageHelper()
        {
            Formats = CultureInfo.GetCultures(CultureTypes.AllCultures).ToDictionary(x => x, x => x.Name);
            foreach (GoogleLanguage xLang in System.Enum.GetValues(typeof(GoogleLanguage)).Cast<GoogleLanguage>())
            {
                // A null placeholder puts each declared enum value in the table as a key. Because
                // of this, ContainsKey in the getters is true for every declared member.
                xDictionary.Add(xLang, null);
            }
            // The indexer replaces the null placeholder. If a key were assigned twice, the later
            // pair would win. Item1 and Item2 are chosen independently: TR_TR gets FORCE_EN_US
            // with OpenWeatherLang.Turkish, JA_JP gets FORCE_JA_JP with English weather, and many
            // regional variants share one pair (ES_MX, ES_AR and ES_US all give FORCE_ES_ES with
            // Spanish).
            xDictionary[GoogleLanguage.ZH_HANT] = new System.Tuple<CPLang, OpenWeatherLang>(CPLang.FORCE_ZH_TW, OpenWeatherLang.English);
            xDictionary[GoogleLanguage.AF_ZA] = new System.Tuple<CPLang, OpenWeatherLang>(CPLang.FORCE_EN_US, OpenWeatherLang.English);
            xDictionary[GoogleLanguage.AM_ET] = new System.Tuple<CPLang, OpenWeatherLang>(CPLang.FORCE_EN_US, OpenWeatherLang.English);
            xDictionary[GoogleLanguage.PT_BR] = new System.Tuple<CPLang, OpenWeatherLang>(CPLang.FORCE_PT_BR, OpenWeatherLang.Portuguese);
            xDictionary[GoogleLanguage.PT_PT] = new System.Tuple<CPLang, OpenWeatherLang>(CPLang.FORCE_PT_BR, OpenWeatherLang.Portuguese);
            xDictionary[GoogleLanguage.AZ_AZ] = new System.Tuple<CPLang, OpenWeatherLang>(CPLang.FORCE_EN_US, OpenWeatherLang.English);
            xDictionary[GoogleLanguage.BG_BG] = new System.Tuple<CPLang, OpenWeatherLang>(CPLang.FORCE_EN_US, OpenWeatherLang.English);
            xDictionary[GoogleLanguage.BN_BD] = new System.Tuple<CPLang, OpenWeatherLang>(CPLang.FORCE_EN_US, OpenWeatherLang.English);
            xDictionary[GoogleLanguage.BN_IN] = new System.Tuple<CPLang, OpenWeatherLang>(CPLang.FORCE_EN_US, OpenWeatherLang.English);
            xDictionary[GoogleLanguage.CA_ES] = new System.Tuple<CPLang, OpenWeatherLang>(CPLang.FORCE_EN_US, OpenWeatherLang.English);
            xDictionary[GoogleLanguage.CS_CZ] = new System.Tuple<CPLang, OpenWeatherLang>(CPLang.FORCE_EN_US, OpenWeatherLang.English);
            xDictionary[GoogleLanguage.EN_AU] = new System.Tuple<CPLang, OpenWeatherLang>(CPLang.FORCE_EN_US, OpenWeatherLang.English);
            xDictionary[GoogleLanguage.EN_CA] = new System.Tuple<CPLang, OpenWeatherLang>(CPLang.FORCE_EN_US, OpenWeatherLang.English);
            xDictionary[GoogleLanguage.JA_JP] = new System.Tuple<CPLang, OpenWeatherLang>(CPLang.FORCE_JA_JP, OpenWeatherLang.English);
            xDictionary[GoogleLanguage.EN_GB] = new System.Tuple<CPLang, OpenWeatherLang>(CPLang.FORCE_EN_US, OpenWeatherLang.English);
            xDictionary[GoogleLanguage.EN_GH] = new System.Tuple<CPLang, OpenWeatherLang>(CPLang.FORCE_EN_US, OpenWeatherLang.English);
            xDictionary[GoogleLanguage.EN_IE] = new System.Tuple<CPLang, OpenWeatherLang>(CPLang.FORCE_EN_US, OpenWeatherLang.English);
            xDictionary[GoogleLanguage.EN_IN] = new System.Tuple<CPLang, OpenWeatherLang>(CPLang.FORCE_EN_US, OpenWeatherLang.English);
            xDictionary[GoogleLanguage.EN_KE] = new System.Tuple<CPLang, OpenWeatherLang>(CPLang.FORCE_EN_US, OpenWeatherLang.English);
            xDictionary[GoogleLanguage.EN_NG] = new System.Tuple<CPLang, OpenWeatherLang>(CPLang.FORCE_EN_US, OpenWeatherLang.English);
            xDictionary[GoogleLanguage.EN_NZ] = new System.Tuple<CPLang, OpenWeatherLang>(CPLang.FORCE_EN_US, OpenWeatherLang.English);
            xDictionary[GoogleLanguage.KO_KR] = new System.Tuple<CPLang, OpenWeatherLang>(CPLang.FORCE_KO_KR, OpenWeatherLang.English);
            xDictionary[GoogleLanguage.EN_PH] = new System.Tuple<CPLang, OpenWeatherLang>(CPLang.FORCE_EN_US, OpenWeatherLang.English);
            xDictionary[GoogleLanguage.EN_SG] = new System.Tuple<CPLang, OpenWeatherLang>(CPLang.FORCE_EN_US, OpenWeatherLang.English);
            xDictionary[GoogleLanguage.CMN_HANT_TW] = new System.Tuple<CPLang, OpenWeatherLang>(CPLang.FORCE_ZH_TW, OpenWeatherLang.English);
            xDictionary[GoogleLanguage.EN_TZ] = new System.Tuple<CPLang, OpenWeatherLang>(CPLang.FORCE_EN_US, OpenWeatherLang.English);
            xDictionary[GoogleLanguage.ZH] = new System.Tuple<CPLang, OpenWeatherLang>(CPLang.FORCE_ZH_CN, OpenWeatherLang.ChineseSimplified);
            xDictionary[GoogleLanguage.NL_NL] = new System.Tuple<CPLang, OpenWeatherLang>(CPLang.FORCE_NL_NL, OpenWeatherLang.Dutch);
            xDictionary[GoogleLanguage.ES_ES] = new System.Tuple<CPLang, OpenWeatherLang>(CPLang.FORCE_ES_ES, OpenWeatherLang.Spanish);
            xDictionary[GoogleLanguage.EN_US] = new System.Tuple<CPLang, OpenWeatherLang>(CPLang.FORCE_EN_US, OpenWeatherLang.English);
            xDictionary[GoogleLanguage.EN_ZA] = new System.Tuple<CPLang, OpenWeatherLang>(CPLang.FORCE_EN_US, OpenWeatherLang.English);
            xDictionary[GoogleLanguage.ET_EE] = new System.Tuple<CPLang, OpenWeatherLang>(CPLang.FORCE_EN_US, OpenWeatherLang.English);
            xDictionary[GoogleLanguage.YUE_HANT_HK] = new System.Tuple<CPLang, OpenWeatherLang>(CPLang.FORCE_ZH_TW, OpenWeatherLang.English);
            xDictionary[GoogleLanguage.EU_ES] = new System.Tuple<CPLang, OpenWeatherLang>(CPLang.FORCE_EN_US, OpenWeatherLang.English);
            xDictionary[GoogleLanguage.ES_US] = new System.Tuple<CPLang, OpenWeatherLang>(CPLang.FORCE_ES_ES, OpenWeatherLang.Spanish);
            xDictionary[GoogleLanguage.ZH_HANS] = new System.Tuple<CPLang, OpenWeatherLang>(CPLang.FORCE_ZH_CN, OpenWeatherLang.ChineseSimplified);
            xDictionary[GoogleLanguage.FA_IR] = new System.Tuple<CPLang, OpenWeatherLang>(CPLang.FORCE_EN_US, OpenWeatherLang.English);
            xDictionary[GoogleLanguage.TH_TH] = new System.Tuple<CPLang, OpenWeatherLang>(CPLang.FORCE_TH_TH, OpenWeatherLang.English);
            xDictionary[GoogleLanguage.FIL_PH] = new System.Tuple<CPLang, OpenWeatherLang>(CPLang.FORCE_EN_US, OpenWeatherLang.English);
            xDictionary[GoogleLanguage.DA_DK] = new System.Tuple<CPLang, OpenWeatherLang>(CPLang.FORCE_DA_DK, OpenWeatherLang.da);
            xDictionary[GoogleLanguage.GL_ES] = new System.Tuple<CPLang, OpenWeatherLang>(CPLang.FORCE_EN_US, OpenWeatherLang.English);
            xDictionary[GoogleLanguage.GU_IN] = new System.Tuple<CPLang, OpenWeatherLang>(CPLang.FORCE_EN_US, OpenWeatherLang.English);
            xDictionary[GoogleLanguage.HE_IL] = new System.Tuple<CPLang, OpenWeatherLang>(CPLang.FORCE_EN_US, OpenWeatherLang.English);
            xDictionary[GoogleLanguage.HU_HU] = new System.Tuple<CPLang, OpenWeatherLang>(CPLang.FORCE_HU_HU, OpenWeatherLang.English);
            xDictionary[GoogleLanguage.ES_MX] = new System.Tuple<CPLang, OpenWeatherLang>(CPLang.FORCE_ES_ES, OpenWeatherLang.Spanish);
            xDictionary[GoogleLanguage.HI_IN] = new System.Tuple<CPLang, OpenWeatherLang>(CPLang.FORCE_EN_US, OpenWeatherLang.English);
            xDictionary[GoogleLanguage.NL_BE] = new System.Tuple<CPLang, OpenWeatherLang>(CPLang.FORCE_NL_NL, OpenWeatherLang.Dutch);
            xDictionary[GoogleLanguage.HR_HR] = new System.Tuple<CPLang, OpenWeatherLang>(CPLang.FORCE_EN_US, OpenWeatherLang.English);
            xDictionary[GoogleLanguage.HY_AM] = new System.Tuple<CPLang, OpenWeatherLang>(CPLang.FORCE_EN_US, OpenWeatherLang.English);
            xDictionary[GoogleLanguage.PL_PL] = new System.Tuple<CPLang, OpenWeatherLang>(CPLang.FORCE_PL_PL, OpenWeatherLang.Polish);
            xDictionary[GoogleLanguage.FR_FR] = new System.Tuple<CPLang, OpenWeatherLang>(CPLang.FORCE_FR_FR, OpenWeatherLang.French);
            xDictionary[GoogleLanguage.ID_ID] = new System.Tuple<CPLang, OpenWeatherLang>(CPLang.FORCE_EN_US, OpenWeatherLang.English);
            xDictionary[GoogleLanguage.DE_DE] = new System.Tuple<CPLang, OpenWeatherLang>(CPLang.FORCE_DE_DE, OpenWeatherLang.German);
            xDictionary[GoogleLanguage.CMN_HANS_CN] = new System.Tuple<CPLang, OpenWeatherLang>(CPLang.FORCE_ZH_CN, OpenWeatherLang.ChineseSimplified);
            xDictionary[GoogleLanguage.ES_AR] = new System.Tuple<CPLang, OpenWeatherLang>(CPLang.FORCE_ES_ES, OpenWeatherLang.Spanish);
            xDictionary[GoogleLanguage.IS_IS] = new System.Tuple<CPLang, OpenWeatherLang>(CPLang.FORCE_EN_US, OpenWeatherLang.English);
            xDictionary[GoogleLanguage.EL_GR] = new System.Tuple<CPLang, OpenWeatherLang>(CPLang.FORCE_EL_GR, OpenWeatherLang.English);
            xDictionary[GoogleLanguage.KA_GE] = new System.Tuple<CPLang, OpenWeatherLang>(CPLang.FORCE_EN_US, OpenWeatherLang.English);
            xDictionary[GoogleLanguage.KN_IN] = new System.Tuple<CPLang, OpenWeatherLang>(CPLang.FORCE_EN_US, OpenWeatherLang.English);
            xDictionary[GoogleLanguage.ES_CO] = new System.Tuple<CPLang, OpenWeatherLang>(CPLang.FORCE_ES_ES, OpenWeatherLang.Spanish);
            xDictionary[GoogleLanguage.IT_IT] = new System.Tuple<CPLang, OpenWeatherLang>(CPLang.FORCE_IT_IT, OpenWeatherLang.Italian);
            xDictionary[GoogleLanguage.LT_LT] = new System.Tuple<CPLang, OpenWeatherLang>(CPLang.FORCE_EN_US, OpenWeatherLang.English);
            xDictionary[GoogleLanguage.FI_FI] = new System.Tuple<CPLang, OpenWeatherLang>(CPLang.FORCE_FI_FI, OpenWeatherLang.Finnish);
            xDictionary[GoogleLanguage.LV_LV] = new System.Tuple<CPLang, OpenWeatherLang>(CPLang.FORCE_EN_US, OpenWeatherLang.English);
            xDictionary[GoogleLanguage.DE_AT] = new System.Tuple<CPLang, OpenWeatherLang>(CPLang.FORCE_DE_DE, OpenWeatherLang.German);
            xDictionary[GoogleLanguage.TR_TR] = new System.Tuple<CPLang, OpenWeatherLang>(CPLang.FORCE_EN_US, OpenWeatherLang.Turkish);
            xDictionary[GoogleLanguage.MS_MY] = new System.Tuple<CPLang, OpenWeatherLang>(CPLang.FORCE_EN_US, OpenWeatherLang.English);
            xDictionary[GoogleLanguage.NB_NO] = new System.Tuple<CPLang, OpenWeatherLang>(CPLang.FORCE_EN_US, OpenWeatherLang.English);
            xDictionary[GoogleLanguage.AR_AE] = new System.Tuple<CPLang, OpenWeatherLang>(CPLang.FORCE_AR_SY, OpenWeatherLang.ar);
            xDictionary[GoogleLanguage.FR_CA] = new System.Tuple<CPLang, OpenWeatherLang>(CPLang.FORCE_FR_FR, OpenWeatherLang.French);
            xDictionary[GoogleLanguage.RO_RO] = new System.Tuple<CPLang, OpenWeatherLang>(CPLang.FORCE_EN_US, OpenWeatherLang.English);
            xDictionary[GoogleLanguage.ES_CL] = new System.Tuple<CPLang, OpenWeatherLang>(CPLang.FORCE_ES_ES, OpenWeatherLang.Spanish);
            xDictionary[GoogleLanguage.AR_BH] = new System.Tuple<CPLang, OpenWeatherLang>(CPLang.FORCE_AR_SY, OpenWeatherLang.ar);
            xDictionary[GoogleLanguage.AR_DZ] = new System.Tuple<CPLang, OpenWeatherLang>(CPLang.FORCE_AR_SY, OpenWeatherLang.ar);
            xDictionary[GoogleLanguage.AR_EG] = new System.Tuple<CPLang, OpenWeatherLang>(CPLang.FORCE_AR_SY, OpenWeatherLang.ar);
            xDictionary[GoogleLanguage.AR_IQ] = new System.Tuple<CPLang, OpenWeatherLang>(CPLang.FORCE_AR_SY, OpenWeatherLang.ar);
            xDictionary[GoogleLanguage.AR_JO] = new System.Tuple<CPLang, OpenWeatherLang>(CPLang.FORCE_AR_SY, OpenWeatherLang.ar);
            xDictionary[GoogleLanguage.SK_SK] = new System.Tuple<CPLang, OpenWeatherLang>(CPLang.FORCE_EN_US, OpenWeatherLang.English);
            xDictionary[GoogleLanguage.AR_KW] = new System.Tuple<CPLang, OpenWeatherLang>(CPLang.FORCE_AR_SY, OpenWeatherLang.ar);
            xDictionary[GoogleLanguage.AR_SA] = new System.Tuple<CPLang, OpenWeatherLang>(CPLang.FORCE_AR_SY, OpenWeatherLang.ar);
            xDictionary[GoogleLanguage.SV_SE] = new System.Tuple<CPLang, OpenWeatherLang>(CPLang.FORCE_SV_SE, OpenWeatherLang.Swedish);
            xDictionary[GoogleLanguage.RU_RU] = new System.Tuple<CPLang, OpenWeatherLang>(CPLang.FORCE_RU_RU, OpenWeatherLang.Russian);
        }

        /// <summary>
        /// Returns Item1 of the pair. The constructor keys every declared GoogleLanguage, so the
        /// FORCE_EN_US fallback is reached only for a value outside the enum's declared members,
        /// such as an integer cast to GoogleLanguage.
        /// </summary>
        public static CPLang GetTelnoNorLang(GoogleLanguage iLang)
        {
            if (xDictionary.ContainsKey(iLang))
            {
                return xDictionary[iLang].Item1;
            }
            return CPLang.FORCE_EN_US;
        }

        /// <summary>
        /// Same lookup as GetTelnoNorLang, but returns Item2. The English fallback likewise applies
        /// only to values outside the declared members.
        /// </summary>
        public static OpenWeatherLang GetWeatherLang(GoogleLanguage iLang)
        {
            if (xDictionary.ContainsKey(iLang))
            {
                return xDictionary[iLang].Item2;
            }
            return OpenWeatherLang.English;
        }

        /// <summary>
        /// Picks a culture by matching words of the language description against English culture
        /// names: a culture whose name holds every word, else one whose name holds any word. A
        /// culture whose name holds the interface language's text has the final say. If no pass
        /// matches, the current thread culture is returned.
        /// </summary>
        public static CultureInfo GetCultureInfo(GoogleLanguage iLanguage)
        {
            // Starts from the calling thread's current culture. It is returned unchanged when none
            // of the three matching passes below finds a culture.
            var newCulture = CultureInfo.CurrentCulture;
            string xDescription = GetDescription(iLanguage);
            // Splits on parentheses and spaces, drops the empty pieces that adjacent separators
            // leave, and upper-cases each piece invariantly so matching ignores case. For a
            // description "Name (Place)" the keywords are NAME and PLACE. The sequence is lazy, so
            // it is split again for each culture tested.
            IEnumerable<string> xKeywords = xDescription.Split(new char[3]
            {
                '(',
                ')',
                ' '
            }).Where(x => !string.IsNullOrEmpty(x)).Select(x => x.ToUpperInvariant());
            // The method group calls string.Contains, an ordinal, case-sensitive test, on the
            // upper-cased English name. If the description yields no keywords, All is true for
            // every culture and the first culture in Formats is taken.
            List<KeyValuePair<CultureInfo, string>> list = Formats.Where(x => xKeywords.All(x.Key.EnglishName.ToUpperInvariant().Contains)).ToList();
            if (!Utils.ListIsEmptyOrNull(list))
            {
                // Builds a fresh CultureInfo from the matched culture's Name rather than returning
                // the object stored in Formats. The same applies in the two passes below.
                newCulture = new CultureInfo(list.FirstOrDefault().Key.Name);
            }
            // Only when no culture holds every keyword: a culture whose English name contains any
            // one keyword, whichever comes first in Formats.
            else if (!Utils.ListIsEmptyOrNull(list = Formats.Where(x => xKeywords.Any(x.Key.EnglishName.ToUpperInvariant().Contains)).ToList()))
            {
                newCulture = new CultureInfo(list.FirstOrDefault().Key.Name);
            }
            // Looks up the CPLang for the same language through the pair table.
            CPLang xNewLang = GetTelnoNorLang(iLanguage);
            // Compares the enum member's name text from ToString, such as "FORCE_DE_DE" for
            // CPLang.FORCE_DE_DE, with EnglishName as it stands. Unlike the keyword passes,
            // nothing is upper-cased, so the test is case-sensitive. Any match replaces whatever
            // the earlier passes chose.
            list = Formats.Where(x => x.Key.EnglishName.Contains(xNewLang.ToString())).ToList();
            if (!Utils.ListIsEmptyOrNull(list))
            {
                newCulture = new CultureInfo(list.FirstOrDefault().Key.Name);
            }
            return newCulture;
        }

        /// <summary>
        /// Returns the text before the first '='. For "ab=Name (Place)" this is "ab". When the text
        /// has no '=', Split yields one element and the whole text comes back.
        /// </summary>
        public static string GetLangPrefix(GoogleLanguage iLanguage)
        {
            return Utils.GetDescription(iLanguage).Split('=')[0];
        }

        /// <summary>
        /// Returns the text between the first and second '='. For "ab=Name (Place)" this is "Name
        /// (Place)", the input GetCultureInfo splits into keywords. When the text has no '=', Split
        /// yields one element and index 1 throws IndexOutOfRangeException.
        /// </summary>
        public static string GetDescription(GoogleLanguage iLanguage)
        {
            return Utils.GetDescription(iLanguage).Split('=')[1];
        }

        /// <summary>
        /// Maps the language to its OpenWeatherLang through the pair table and returns that value's
        /// full description text. Unlike GetLangPrefix, it does not split on '='.
        /// </summary>
        public static string GetWeatherPrefix(GoogleLanguage iLanguage)
        {
            return Utils.GetDescription(GetWeatherLang(iLanguage));
        }
    }
}
