/*
 * Lists the interface languages, each named by a language and region pair, such as FORCE_FR_FR for
 * French as used in France.
 */
namespace BLUE.Global.Tools
{
    /// <summary>
    /// The languages of the program's interface.
    /// </summary>
    public enum CPLang
    {
        /// <summary>
        /// Because it is first, FORCE_EN_US has the value 0, the default of any unset CPLang.
        /// </summary>
        FORCE_EN_US,
        FORCE_AR_SY,
        FORCE_DA_DK,
        FORCE_DE_DE,
        FORCE_EL_GR,
        FORCE_ES_ES,
        FORCE_FI_FI,
        FORCE_FR_FR,
        FORCE_HU_HU,
        FORCE_IT_IT,
        FORCE_JA_JP,
        FORCE_KO_KR,
        FORCE_NL_NL,
        FORCE_PL_PL,
        FORCE_PT_BR,
        FORCE_RU_RU,
        FORCE_SV_SE,
        FORCE_TH_TH,
        FORCE_ZH_CN,
        FORCE_ZH_TW,
    }
}
