/*
 * Declares the shared enumerations the program uses for settings, requests, resource kinds,
 * serialization levels, device data and indexes into language and server text. Most values are
 * implicit and count up from the first member, so inserting or reordering a member shifts every
 * later number that may already be stored or sent. Many enums give a second name to an existing
 * value, and for such a value Enum.ToString may return any of the names that share it, so compare
 * values rather than strings. Several enums carry a DescriptionAttribute holding display text or a
 * code that the identifier cannot spell.
 */
using System;
using System.ComponentModel;

namespace BLUE.Global.Abstract
{
    /// <summary>
    /// None is 0, Tx 1 and Rx 2; Up and Upload share 1 and Down and Download share 2, so parsing
    /// "Upload" and "Tx" gives the same value.
    /// </summary>
    public enum MediaDirection
    {
        None,
        Tx,
        Rx,
        Up = Tx,
        Upload = Tx,
        Down = Rx,
        Download = Rx,
    }

    /// <summary>
    /// Values run Not_Set 0, Monthly 1, Bi_Weekly 2, Weekly 3, Semi_Monthly 4, Daily 5, which is
    /// not an order of length or frequency, so comparing them with &lt; or &gt; means nothing. The
    /// Description holds the display text with hyphens and spaces that the identifiers cannot
    /// contain.
    /// </summary>
    public enum PeriodTypes
    {
        [Description("Not Set")]
        Not_Set,
        [Description("Monthly")]
        Monthly,
        [Description("Bi-Weekly")]
        Bi_Weekly,
        [Description("Weekly")]
        Weekly,
        [Description("Semi-Monthly")]
        Semi_Monthly,
        [Description("Daily")]
        Daily,
    }
    /// <summary>
    /// Values run None 0 to Verify 5, so default(OpenWindowType) is None.
    /// </summary>
    public enum OpenWindowType
    {
        None,
        New,
        View,
        Select,
        Edit,
        Verify,
    }

    /// <summary>
    /// Numbering starts at 1, so default(GoogleLanguage), which is 0, matches no member and has no
    /// Description. Each Description has the form code=label; splitting at the first '=' gives, for
    /// example, "pt-PT_pt" and "Portugal". The codes mix underscores, hyphens and case.
    /// </summary>
    public enum GoogleLanguage
    {
        /// <summary>
        /// ArabWorld is fixed at 1 and every later member counts up from it, so Australia is 2 and
        /// China is 4.
        /// </summary>
        [Description("ar_me=Arab world")]
        ArabWorld = 1,
        [Description("au=Australia")]
        Australia,
        [Description("bn_bd=Bangladesh")]
        Bangladesh,
        [Description("cn=China")]
        China,
        [Description("hk=Hong Kong")]
        HongKong,
        [Description("in=India (English)")]
        India_English,
        [Description("hi_in=India (Hindi)")]
        India_Hindi,
        [Description("ml_in=India (Malayalam)")]
        India_Malayalam,
        [Description("ta_in=India (Tamil)")]
        India_Tamil,
        [Description("te_in=India (Telugu)")]
        India_Telugu,
        [Description("id_id=Indonesia")]
        Indonesia,
        [Description("en_il=Israel (English)")]
        Israel_English,
        [Description("iw_il=Israel (Hebrew)")]
        Israel_Hebrew,
        [Description("jp=Japan")]
        Japan,
        [Description("ar_LB=Lebanon")]
        Lebanon,
        [Description("en_my=Malaysia")]
        Malaysia,
        [Description("nz=New Zealand")]
        NewZealand,
        [Description("en_pk=Pakistan")]
        Pakistan,
        [Description("en_ph=Philippines")]
        Philippines,
        [Description("ar_sa=Saudi Arabia")]
        SaudiArabia,
        [Description("en_sg=Singapore")]
        Singapore,
        [Description("kr=South Korea")]
        SouthKorea,
        [Description("tw=Taiwan")]
        Taiwan,
        [Description("th_th=Thailand")]
        Thailand,
        [Description("ar_ae=United Arab Emirates")]
        UnitedArabEmirates,
        [Description("vi_vn=Vietnam")]
        Vietnam,
        [Description("de_at=Austria")]
        Austria,
        [Description("nl_be=Belgium (Dutch)")]
        Belgium_Dutch,
        [Description("fr_be=Belgium (French)")]
        Belgium_French,
        [Description("en_bw=Botswana")]
        Botswana,
        [Description("bg_bg=Bulgaria")]
        Bulgaria,
        [Description("cs_cz=Czech Republic")]
        CzechRepublic,
        [Description("ar_eg=Egypt")]
        Egypt,
        [Description("en_et=Ethiopia")]
        Ethiopia,
        [Description("fr=France")]
        France,
        [Description("de=Germany")]
        Germany,
        [Description("en_gh=Ghana")]
        Ghana,
        [Description("el_gr=Greece")]
        Greece,
        [Description("en_ie=Ireland")]
        Ireland,
        [Description("it=Italy")]
        Italy,
        [Description("en_ke=Kenya")]
        Kenya,
        [Description("lv_lv=Latvia")]
        Latvia,
        [Description("lt_lt=Lithuania")]
        Lithuania,
        [Description("hu_hu=Hungary")]
        Hungary,
        [Description("fr_ma=Morocco")]
        Morocco,
        [Description("en_na=Namibia")]
        Namibia,
        [Description("nl_nl=Netherlands")]
        Netherlands,
        [Description("en_ng=Nigeria")]
        Nigeria,
        [Description("no_no=Norway")]
        Norway,
        [Description("pl_pl=Poland")]
        Poland,
        [Description("pt-PT_pt=Portugal")]
        Portugal,
        [Description("ro_ro=Romania")]
        Romania,
        [Description("ru_ru=Russia")]
        Russia,
        [Description("de_ch=Switzerland (German)")]
        Switzerland_German,
        [Description("fr_sn=Senegal")]
        Senegal,
        [Description("sr_rs=Serbia")]
        Serbia,
        [Description("sl_si=Slovenia")]
        Slovenia,
        [Description("sk_sk=Slovakia")]
        Slovakia,
        [Description("en_za=South Africa")]
        SouthAfrica,
        [Description("fr_ch=Switzerland (French)")]
        Switzerland_French,
        [Description("sv_se=Sweden")]
        Sweden,
        [Description("en_tz=Tanzania")]
        Tanzania,
        [Description("tr_tr=Turkey")]
        Turkey,
        [Description("en_ug=Uganda")]
        Uganda,
        [Description("ru_ua=Ukraine (Russian)")]
        Ukraine_Russian,
        [Description("uk_ua=Ukraine (Ukranian)")]
        Ukraine_Ukranian,
        [Description("uk=United Kingdom")]
        UnitedKingdom,
        [Description("en_zw=Zimbabwe")]
        Zimbabwe,
        [Description("es_ar=Argentina")]
        Argentina,
        [Description("pt-BR_br=Brazil")]
        Brazil,
        [Description("ca=Canada (English)")]
        Canada_English,
        [Description("fr_ca=Canada (French)")]
        Canada_French,
        [Description("es_cl=Chile")]
        Chile,
        [Description("es_co=Colombia")]
        Colombia,
        [Description("es_cu=Cuba")]
        Cuba,
        [Description("es_mx=Mexico")]
        Mexico,
        [Description("es_pe=Peru")]
        Peru,
        [Description("us=United States (English)")]
        UnitedStates_English,
        [Description("es_us=United States (Spanish)")]
        UnitedStates_Spanish,
        [Description("es_ve=Venezuela")]
        Venezuela,
        /// <summary>
        /// Finnish has its own value, distinct from FI_FI further down, though both describe the
        /// same language.
        /// </summary>
        [Description("fi_fi=Finnish")]
        Finnish,
        [Description("cantonese=Cantonese")]
        Cantonese,
        /// <summary>
        /// From here the codes follow a language-region form with a hyphen, such as "af-ZA", unlike
        /// the country codes above.
        /// </summary>
        [Description("af-ZA=Afrikaans (South Africa)")]
        AF_ZA,
        [Description("am-ET=Amharic (Ethiopia)")]
        AM_ET,
        [Description("ar-AE=Arabic (United Arab Emirates)")]
        AR_AE,
        [Description("ar-BH=Arabic (Bahrain)")]
        AR_BH,
        [Description("ar-DZ=Arabic (Algeria)")]
        AR_DZ,
        [Description("ar-EG=Arabic (Egypt)")]
        AR_EG,
        [Description("ar-IQ=Arabic (Iraq)")]
        AR_IQ,
        [Description("ar-JO=Arabic (Jordan)")]
        AR_JO,
        [Description("ar-KW=Arabic (Kuwait)")]
        AR_KW,
        [Description("ar-SA=Arabic (Saudi Arabia)")]
        AR_SA,
        [Description("az-AZ=Azerbaijani (Azerbaijan)")]
        AZ_AZ,
        [Description("bg-BG=Bulgarian (Bulgaria)")]
        BG_BG,
        [Description("bn-BD=Bangla (Bangladesh)")]
        BN_BD,
        [Description("bn-IN=Bangla (India)")]
        BN_IN,
        [Description("ca-ES=Catalan (Spain)")]
        CA_ES,
        [Description("cmn-Hans-CN=Chinese, Mandarin (Simplified, China)")]
        CMN_HANS_CN,
        [Description("cmn-Hant-TW=Chinese, Mandarin (Traditional, Taiwan)")]
        CMN_HANT_TW,
        [Description("cs-CZ=Czech (Czech Republic)")]
        CS_CZ,
        [Description("da-DK=Danish (Denmark)")]
        DA_DK,
        [Description("de-AT=German (Austria)")]
        DE_AT,
        [Description("de-DE=German (Germany)")]
        DE_DE,
        [Description("el-GR=Greek (Greece)")]
        EL_GR,
        [Description("en-AU=English (Australia)")]
        EN_AU,
        [Description("en-CA=English (Canada)")]
        EN_CA,
        [Description("en-GB=English (United Kingdom)")]
        EN_GB,
        [Description("en-GH=English (Ghana)")]
        EN_GH,
        [Description("en-IE=English (Ireland)")]
        EN_IE,
        [Description("en-IN=English (India)")]
        EN_IN,
        [Description("en-KE=English (Kenya)")]
        EN_KE,
        [Description("en-NG=English (Nigeria)")]
        EN_NG,
        [Description("en-NZ=English (New Zealand)")]
        EN_NZ,
        [Description("en-PH=English (Philippines)")]
        EN_PH,
        [Description("en-SG=English (Singapore)")]
        EN_SG,
        [Description("en-TZ=English (Tanzania)")]
        EN_TZ,
        [Description("en-US=English (United States)")]
        EN_US,
        [Description("en-ZA=English (South Africa)")]
        EN_ZA,
        [Description("es-AR=Spanish (Argentina)")]
        ES_AR,
        [Description("es-CL=Spanish (Chile)")]
        ES_CL,
        [Description("es-CO=Spanish (Colombia)")]
        ES_CO,
        [Description("es-ES=Spanish (Spain)")]
        ES_ES,
        [Description("es-MX=Spanish (Mexico)")]
        ES_MX,
        [Description("es-US=Spanish (United States)")]
        ES_US,
        [Description("et-EE=Estonian (Estonia)")]
        ET_EE,
        [Description("eu-ES=Basque (Spain)")]
        EU_ES,
        /// <summary>
        /// English sits among the region codes in alphabetical position, so its number depends on
        /// every member above it.
        /// </summary>
        [Description("en=English")]
        English,
        [Description("fa-IR=Persian (Iran)")]
        FA_IR,
        [Description("fil-PH=Filipino (Philippines)")]
        FIL_PH,
        [Description("fi-FI=Finnish (Finland)")]
        FI_FI,
        [Description("fr-CA=French (Canada)")]
        FR_CA,
        [Description("fr-FR=French (France)")]
        FR_FR,
        [Description("gl-ES=Galician (Spain)")]
        GL_ES,
        [Description("gu-IN=Gujarati (India)")]
        GU_IN,
        [Description("he-IL=Hebrew (Israel)")]
        HE_IL,
        [Description("hi-IN=Hindi (India)")]
        HI_IN,
        [Description("hr-HR=Croatian (Croatia)")]
        HR_HR,
        [Description("hu-HU=Hungarian (Hungary)")]
        HU_HU,
        [Description("hy-AM=Armenian (Armenia)")]
        HY_AM,
        [Description("id-ID=Indonesian (Indonesia)")]
        ID_ID,
        [Description("is-IS=Icelandic (Iceland)")]
        IS_IS,
        [Description("it-IT=Italian (Italy)")]
        IT_IT,
        [Description("ja-JP=Japanese (Japan)")]
        JA_JP,
        [Description("ka-GE=Georgian (Georgia)")]
        KA_GE,
        [Description("kn-IN=Kannada (India)")]
        KN_IN,
        [Description("ko-KR=Korean (South Korea)")]
        KO_KR,
        [Description("lt-LT=Lithuanian (Lithuania)")]
        LT_LT,
        [Description("lv-LV=Latvian (Latvia)")]
        LV_LV,
        [Description("ms-MY=Malay (Malaysia)")]
        MS_MY,
        [Description("nb-NO=Norwegian Bokmål (Norway)")]
        NB_NO,
        [Description("nl-BE=Dutch (Belgium)")]
        NL_BE,
        [Description("nl-NL=Dutch (Netherlands)")]
        NL_NL,
        [Description("pl-PL=Polish (Poland)")]
        PL_PL,
        [Description("pt-BR=Portuguese (Brazil)")]
        PT_BR,
        [Description("pt-PT=Portuguese (Portugal)")]
        PT_PT,
        [Description("ro-RO=Romanian (Romania)")]
        RO_RO,
        [Description("ru-RU=Russian (Russia)")]
        RU_RU,
        [Description("sk-SK=Slovak (Slovakia)")]
        SK_SK,
        [Description("sv-SE=Swedish (Sweden)")]
        SV_SE,
        [Description("th-TH=Thai (Thailand)")]
        TH_TH,
        [Description("tr-TR=Turkish (Turkey)")]
        TR_TR,
        [Description("yue-Hant-HK=Chinese, Cantonese (Traditional, Hong Kong)")]
        YUE_HANT_HK,
        [Description("zh=Chinese")]
        ZH,
        [Description("zh-Hans=Chinese (Simplified)")]
        ZH_HANS,
        [Description("zh-Hant=Chinese (Traditional)")]
        ZH_HANT,
        //reference: http://code.google.com/intl/en/apis/maps/faq.html#languagesupport
    }

    /// <summary>
    /// Current is 0, Daily 1 and Periodical 2.
    /// </summary>
    public enum OpenWeatherSpan
    {
        Current,
        Daily,
        Periodical,
    }
    /// <summary>
    /// XML is 0, so an unset value reads as XML.
    /// </summary>
    public enum OpenWeatherResponseType
    {
        XML,
        JSON

    }
    /// <summary>
    /// The Description holds the short language code; English is 0, so an unset value reads as
    /// English with code "en".
    /// </summary>
    public enum OpenWeatherLang
    {
        [Description("en")]
        English,
        [Description("ru")]
        Russian,
        [Description("it")]
        Italian,
        [Description("es")]
        Spanish,
        [Description("uk")]
        Ukrainian,
        [Description("de")]
        German,
        [Description("pt")]
        Portuguese,
        [Description("ro")]
        Romanian,
        [Description("pl")]
        Polish,
        [Description("fi")]
        Finnish,
        [Description("nl")]
        Dutch,
        [Description("fr")]
        French,
        [Description("bg")]
        Bulgarian,
        [Description("sv")]
        Swedish,
        /// <summary>
        /// This code uses an underscore, "zh_tw", while ChineseSimplified below is plain "zh".
        /// </summary>
        [Description("zh_tw")]
        ChineseTraditional,
        [Description("zh")]
        ChineseSimplified,
        [Description("tr")]
        Turkish,
        [Description("hr")]
        Croatian,
        [Description("ca")]
        Catalan,
        /// <summary>
        /// These last two members are named by their codes rather than by a language name.
        /// </summary>
        [Description("ar")]
        ar,
        [Description("da")]
        da,
    }

    /// <summary>
    /// All is -1 and None is 0, so default(ProductType) is None; the four ChairSide members are
    /// fixed at 1 to 4 and are unaffected by any reordering.
    /// </summary>
    public enum ProductType
    {
        All = -1,
        None = 0,
        ChairSidePremium = 1,
        ChairSideImplant = 2,
        ChairSideGeneral = 3,
        ChairSideOralHygiene = 4,
    }

    /// <summary>
    /// None is 0, Dentist 1, Hygenist 2.
    /// </summary>
    public enum PerioLayoutMode
    {
        None,
        Dentist,
        Hygenist,
    }

    /// <summary>
    /// None is set to -1, so Messaging is 0 and default(LoginType) reads as Messaging, not None.
    /// </summary>
    public enum LoginType
    {
        None = -1,
        Messaging,
        SPTV,
        College,
    }

    /// <summary>
    /// All is -1 and Low is 0, so default(PriorityTypes) is Low rather than an unset state.
    /// </summary>
    public enum PriorityTypes
    {
        All = -1,
        Low,
        Medium,
        High
    }
    /// <summary>
    /// None is 0 and the others are fixed at 1 to 6; only None and members 1 to 3 carry a
    /// Description, so Direct, IndependentPractice and SqlMachine have none to read.
    /// </summary>
    public enum NetworkType
    {
        [Description("")]
        None,
        [Description("Single")]
        Single = 1,
        [Description("Network")]
        Network = 2,
        [Description("Enterprise")]
        Enterprise = 3,
        Direct = 4,
        IndependentPractice = 5,
        SqlMachine = 6,
    }
    /// <summary>
    /// Symm is 0 and ASymm is 1; Symmetric and Asymmetric are second names for the same two values.
    /// </summary>
    public enum KilidTypes
    {
        Symm = 0,
        ASymm = 1,
        Symmetric = Symm,
        Asymmetric = ASymm,
    }
    /// <summary>
    /// Values are fixed at 0 to 4, with JPG as the default.
    /// </summary>
    public enum ImageTypes { JPG = 0, LossyJPG = 1, PNG = 2, GIF = 3, TIFF = 4 };
    /// <summary>
    /// Each member is its own bit, so editions combine with |, e.g. Full | Lite is 3. Because None
    /// is 0, HasFlag(None) is true for every value, so test None with == instead.
    /// </summary>
    [Flags]
    public enum ModuleEdition
    {
        None = 0x0,
        Full = 0x1,
        Lite = 0x2,
        Basic = 0x4,
    }

    /// <summary>
    /// Patient | Staff gives 3, a module with both; None (0) is the empty set, with the same
    /// HasFlag caveat as above.
    /// </summary>
    [Flags]
    public enum MessagingModuleEdition
    {
        None = 0x0,
        Patient = 0x1,
        Staff = 0x2
    }

    /// <summary>
    /// Values are fixed explicitly, so members can be reordered without changing them; None is 13,
    /// not 0, so default(ResourceType) is ClientProfileImage.
    /// </summary>
    public enum ResourceType
    {
        // Summary:
        //     Client profile image.
        ClientProfileImage = 0,
        //
        // Summary:
        //     Client image.
        ClientImage = 1,
        //
        // Summary:
        //     Client document.
        ClientDocument = 2,
        //
        // Summary:
        //     User profile image.
        UserProfileImage = 3,
        //
        // Summary:
        //     PowerForm image.
        FormImage = 4,
        //
        // Summary:
        //     Completed PowerForm image.
        ClientFormImage = 5,
        //
        // Summary:
        //     Organization Logo.
        OrganizationLogo = 6,
        //
        // Summary:
        //     Office logo.
        OfficeLogos = 7,
        //
        // Summary:
        //     Chairside Image.
        ChairsideImage = 8,
        //
        // Summary:
        //     Chairside Custom content.
        ChairsideCustom = 9,
        //
        // Summary:
        //     Chairside Video.
        ChairsideVideo = 10,
        //
        // Summary:
        //     Chairside Audio.
        ChairsideAudio = 11,
        //
        // Summary:
        //     Chairside Update.
        ChairsideUpdate = 12,
        //
        // Summary:
        //     None.
        None = 13,
        //
        // Summary:
        //     Medical Product
        MedProduct = 14,
        //
        // Summary:
        //     Adobe document.
        PDF = 15,
        //
        // Summary:
        //     Word document.
        WordDoc = 16,
        //
        // Summary:
        //     Text file.
        TextFile = 17,
        //
        // Summary:
        //     Signature.
        Signature = 18,
        //
        // Summary:
        //     CPLogo
        CPLogo = 19,
        //
        // Summary:
        //     App Updater Tool
        AppUpdater = 20,
        //
        // Summary:
        //     Chairside encrypted video.
        ChairsideVideoEnc = 21,
        //
        // Summary:
        //    AppResources Images
        AppResImages = 22,
        //
        // Summary:
        //    XmlFile
        XmlFile = 23,
        /// <summary>
        /// Members from here on have no summary; their numbers continue one by one up to 52.
        /// </summary>
        XmlLangFile = 24,

        UserImage = 25,
        LayoutImage = 26,
        ClientLayoutImage = 27,
        UserLayoutImage = 28,
        UserFormImage = 29,
        GenericImage = 30,
        Generic = 31,
        Dashboard = 32,
        ClientTreatmentImage = 33,
        TemplateTreatmentImage = 34,
        Attachment = 35,
        ClientFormAutoSave = 36,
        ShortcutTreatmentImage = 37,
        ScanXrayTempImage = 38,
        PatientFolder = 39,
        WhatsNew = 40,
        CommonFolder = 41,
        UserDocument = 42,
        CourseDocument = 43,
        Announcement = 44,
        UserSubmission = 45,
        EmailAttachment = 46,
        Image = 47,
        ImageSingle = 48,
        Media = 49,
        PatientForm = 50,
        PatientFormPendingSignature = 51,
        Upgrade = 52,
        /// <summary>
        /// The number 53 has no member here, so casting 53 gives an unnamed value.
        /// </summary>
        ePortfolio = 54,
    }

    /// <summary>
    /// X86 is 0, so an unset value reads as X86, not Unknown (3).
    /// </summary>
    public enum Platform
    {
        X86,
        X64,
        IA64,
        Unknown,
    }


    /// <summary>
    /// Post is 0, Get 1, Put 2 and Delete 3; every other name is a second name for Post or Get.
    /// Seven names share 0 and five share 1, so ToString on 0 may give any of them, such as "SEND".
    /// Because "POST", "Post" and "post" are all declared, a case-sensitive Enum.Parse accepts each
    /// of them.
    /// </summary>
    public enum MethodType
    {
        Post,
        Get,
        Put,
        Delete,
        Insert = Post,
        Read = Get,
        GetListBySelect = Get,
        SaveNewRecord = Post,
        SEND = Post,
        SENDRECEIVE = Post,
        POST = Post,
        post = Post,
        GET = Get,
        get = Get,
    }

    /// <summary>
    /// Values run None 0, Standard 1, XLarge 2 down to XSmall 6, so a larger number is not a larger
    /// icon except from XLarge onward.
    /// </summary>
    public enum IconSize
    {
        None,
        Standard,
        XLarge,
        Large,
        Medium,
        Small,
        XSmall,
    }

    /// <summary>
    /// All is -1 and Not_Set is 0; Transaction shares 2 with Information, so a log stored as
    /// Transaction reads back as Information.
    /// </summary>
    public enum LogTypes
    {
        All = -1,
        Not_Set,
        Error,
        Information,
        Transaction = Information,
    }

    /// <summary>
    /// None is 0, Warning 1, Invalid 2, Error 3.
    /// </summary>
    public enum MessageType
    {
        None,
        Warning,
        Invalid,
        Error,
    }

    /// <summary>
    /// All is -1 and NotSet is 0, with None as a second name for it; Provider and Doctor share 1
    /// with User, and Chair is 2.
    /// </summary>
    public enum ProviderTypes
    {
        All = -1,
        NotSet,
        User,
        Chair,
        None = NotSet,
        Provider = User,
        Doctor = User,
    }

    /// <summary>
    /// Appointment is 0 through Referral 4.
    /// </summary>
    public enum ReportType
    {
        Appointment,
        Financial,
        Patient,
        Compliance,
        Referral,
    }

    /// <summary>
    /// How much of an object ToXmlString writes. Sent as a number, so members keep their order;
    /// the upper-case names stand for the same values as their mixed-case ones.
    /// </summary>
    public enum CompactType
    {
        /// <summary>
        /// Values count up from None 0 to Base 41; for example, Compact is 2, Simple 36 and Base
        /// 41. Min (6) and Minimum (7) are separate values and not aliases.
        /// </summary>
        None,
        Full,
        Compact,
        Off,
        Medium,
        Small,
        Min,
        Minimum,
        Short,
        Long,
        CompactWithoutChildrenHistory,
        Completely_Compact,
        Complete,
        SingleNode,
        Literal,
        Type1,
        Type2,
        User,
        User2,
        User2Outpost,
        Super,
        Standard,
        SqlSmall,
        Slim,
        Partial,
        Mid,
        Lite,
        FullPopup,
        FullCompact,
        Enhanced,
        Custom,
        Compact1,
        Compact2,
        BasicAttributes,
        All,
        Tiny,
        Simple,
        Normal,
        Maximum,
        Lazy,
        Generic,
        Base,
        /// <summary>
        /// These three are second names for existing values: COMPACT is 2, FULL is 1 and SIMPLE is
        /// 36.
        /// </summary>
        COMPACT = Compact,
        FULL = Full,
        SIMPLE = Simple,
    }

    /// <summary>
    /// The program or module; stored and sent as a number.
    /// </summary>
    public enum AppType
    {
        /// <summary>
        /// BLUE is 0 through PrefsFontPreferences 7; adding a member anywhere but the end changes
        /// the stored numbers.
        /// </summary>
        BLUE,
        TelnoNor,
        AppTelnoNor,
        SchedulePro,
        ScheduleProII,
        TVPlayer,
        CCAPI,
        PrefsFontPreferences,
    }

    /// <summary>
    /// The application's edition.
    /// </summary>
    public enum AppEdition
    {
        /// <summary>
        /// Premium is the only member and is 0, so every default value is Premium.
        /// </summary>
        Premium,
    }

    /// <summary>
    /// How the application runs; None until a connection sets it.
    /// </summary>
    public enum AppMode
    {
        /// <summary>
        /// None is 0 and Enterprise is 1.
        /// </summary>
        None,
        Enterprise,
    }

    /// <summary>
    /// Sent as a number in the auth and socket packets.
    /// </summary>
    public enum ConnectionType
    {
        /// <summary>
        /// Single is 0, Continuous 1, Enterprise 2, FromServer 3, Local 4, HttpFormPost 5.
        /// </summary>
        Single,
        Continuous,
        Enterprise,
        FromServer,
        Local,
        HttpFormPost,
    }

    /// <summary>
    /// The module that opens a connection; sent as a number.
    /// </summary>
    public enum ConnectingModule
    {
        /// <summary>
        /// EnterpriseService is 0 and RequestMail is 1.
        /// </summary>
        EnterpriseService,
        RequestMail,
    }

    /// <summary>
    /// The kind of device; stored and sent as a number.
    /// </summary>
    public enum DeviceType
    {
        /// <summary>
        /// PC is the only member and is 0, so any unset value reads as PC.
        /// </summary>
        PC,
    }

    /// <summary>
    /// Stored as a number; 0 is what a missing value reads as.
    /// </summary>
    public enum Gender
    {
        /// <summary>
        /// Undefined is 0, Male 1, Female 2.
        /// </summary>
        Undefined,
        Male,
        Female,
    }

    /// <summary>
    /// Fingers numbered as the reader does: right hand 1 to 5 and left hand 6 to 10, thumb first
    /// (FingerPrintBase.IsLeft relies on it).
    /// </summary>
    public enum FingerTypes
    {
        /// <summary>
        /// Unknown is 0, the right hand is 1 to 5 and the left is 6 to 10, so a value above 5 is a
        /// left finger. (value - 1) % 5 gives the same finger position on either hand; for example,
        /// Left_Middle is 8, giving 2, the same as Right_Middle, which is 3.
        /// </summary>
        Unknown,
        Right_Thumb,
        Right_Index,
        Right_Middle,
        Right_Ring,
        Right_Pinky,
        Left_Thumb,
        Left_Index,
        Left_Middle,
        Left_Ring,
        Left_Pinky,
    }

    /// <summary>
    /// The kind of calendar; stored as a number.
    /// </summary>
    public enum CalendarTypes
    {
        /// <summary>
        /// Public is 0 and Appointment is 1.
        /// </summary>
        Public,
        Appointment,
    }

    /// <summary>
    /// The kind of chair; stored as a number. No member is named in the code.
    /// </summary>
    public enum ChairTypes
    {
    }

    /// <summary>
    /// The currency of a bill or tax; stored as a number. No member is named in the code.
    /// </summary>
    public enum CurrencyTypes
    {
    }

    /// <summary>
    /// Result codes of the hardware key library.
    /// </summary>
    public enum ErrorCode
    {
        /// <summary>
        /// NoError is 0, so default(ErrorCode) means success; FailedToInitializeLibrary (2) and
        /// FailedToInitializeLibrary1 (3) are distinct codes.
        /// </summary>
        NoError,
        CannotLoadTheLibrary,
        FailedToInitializeLibrary,
        FailedToInitializeLibrary1,
        CannotFindDevice,
        ErrorLookingForDevice,
        CannotConnetToDevice,
        FailedToReadFromDevice,
    }

    /// <summary>
    /// The state of an object against the database; Read is an object loaded and not changed,
    /// which needs no save. The default (0) is not Read.
    /// </summary>
    public enum ObjectStatusType
    {
        /// <summary>
        /// Read is fixed at 1 and is the only name, so the default of 0 has no name and ToString
        /// gives "0".
        /// </summary>
        Read = 1,
    }

    /// <summary>
    /// Language text indexes named by their number, for LanguageText.GetLangText.
    /// </summary>
    public enum LangKey
    {
        /// <summary>
        /// Each name carries its own number, 1337, 1352 and 1363, so the cast value is the text
        /// index itself.
        /// </summary>
        VAR1337 = 1337,
        VAR1352 = 1352,
        VAR1363 = 1363,
    }

    /// <summary>
    /// Language text indexes of the messages that the hardware key check shows.
    /// </summary>
    public enum TextClass
    {
        /// <summary>
        /// Values are indexes 0 to 5 in declared order, with Warning at 0; reordering changes which
        /// text each one picks.
        /// </summary>
        Warning,
        DBErrorMsgId,
        MehdaHar,
        KilidSazehKharidariSthNistKH,
        ShomarehSazehKharidiSthNistKH,
        ShomarehSazehSalah,
    }

    /// <summary>
    /// Index of a node in the server text file, in the file's order.
    /// </summary>
    public enum ServerTextIndex
    {
        /// <summary>
        /// AdminNotificationTexts is 0 and InvitationTexts is 1; these must stay in the same order
        /// as the nodes in the file.
        /// </summary>
        AdminNotificationTexts,
        InvitationTexts,
    }

    /// <summary>
    /// Index of a subject or content in the AdminNotificationTexts node, in the file's order.
    /// </summary>
    public enum ServerTextIndexAdminNotificationTexts
    {
        /// <summary>
        /// The indexes run 0 to 3, with each subject followed by its body: NewPatientSubject 0,
        /// NewAccInvitationBody 1, RegenerateCodeSubject 2, RegenerateCodeBody 3.
        /// </summary>
        NewPatientSubject,
        NewAccInvitationBody,
        RegenerateCodeSubject,
        RegenerateCodeBody,
    }

    /// <summary>
    /// Index of a content in the InvitationTexts node, in the file's order.
    /// </summary>
    public enum ServerTextIndexInvitationTexts
    {
        /// <summary>
        /// NewPatientBody is 0 and SendCodeAgainBody is 1.
        /// </summary>
        NewPatientBody,
        SendCodeAgainBody,
    }
}
