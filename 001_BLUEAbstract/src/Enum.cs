/*
 * Declares the fixed value sets for the BLUE.Abstract namespace, covering printing, reports,
 * insurance claims, charting, messaging, scheduling and purchasable modules; the file holds enums
 * only and no methods. Every member is backed by an int, so a member's meaning is tied to its
 * number: adding, removing or reordering an implicitly numbered member changes the values of the
 * members after it. Many enums reserve -1 for All or None and 0 for a not-set state. Several
 * declare second names for existing values, and many attach System.ComponentModel.Description
 * text, which ToString ignores and which can only be read through reflection.
 */
using System;
using System.Collections.Generic;

namespace BLUE.Abstract
{
    /// <summary>
    /// None is -1, so an uninitialised FinancialPrintTypes defaults to Bill (0), not None; only Tax
    /// has Description text that differs from its name ("Tax Receipt").
    /// </summary>
    public enum FinancialPrintTypes
    {
        [System.ComponentModel.Description("None")]
        None = -1,
        [System.ComponentModel.Description("Bill")]
        Bill = 0,
        [System.ComponentModel.Description("Statement")]
        Statement = 1,
        [System.ComponentModel.Description("Receipt")]
        Receipt = 2,
        [System.ComponentModel.Description("InsraunceForm")]
        InsraunceForm = 3,
        [System.ComponentModel.Description("Estimate")]
        Estimate = 4,
        [System.ComponentModel.Description("Tax Receipt")]
        Tax = 5
    }

    public enum FontPreferenceType
    {
        HistoryNote,
        NoteModeuleNewNote,
        NoteModeuleTemplate,
        NoteModeuleWorkPad
    }
    public enum FontSize
    {
        Small,
        Medium,
        Large
    }
    public enum FormDocumentType
    {
        SmartForm,
        CompletedForm
    }
    public enum FormProFileType
    {
        Completed,
        Template,
        Office
    }
    public enum FormType
    {
        LabFee,
        Surface,
        Initial,
        TypeCode,
        Import,
        School
    }
    /// <summary>
    /// Values are implicit and sequential from NotSet = 0, so the numbers in the names are not the
    /// stored values: Every_2_Hours is 9, Every_24_Hours is 15 and One_Time is 22.
    /// </summary>
    public enum FrequencyTypes
    {
        NotSet,
        One_Time_Per_Day,
        One_Time_Per_Day_In_The_Morning,
        One_Time_Per_Day_In_The_Evening,
        One_Time_Per_Day_At_Bedtime,
        Two_Times_Per_Day,
        Three_Times_Per_Day,
        Four_Times_Per_Day,
        Every_Hour,
        Every_2_Hours,
        Every_3_Hours,
        Every_4_Hours,
        Every_6_Hours,
        Every_8_Hours,
        Every_12_Hours,
        Every_24_Hours,
        Every_Other_Day,
        One_Time_Per_Week,
        Every_Two_Weeks,
        Every_28_Days,
        Every_30_Days,
        As_Needed,
        One_Time,
        /// <summary>
        /// None is an alias with the value 0, so it equals NotSet; ToString and Enum.GetName on 0
        /// may return either name.
        /// </summary>
        None = NotSet,
    }
    public enum FurcationTypes
    {
        None,
        ClassOne,
        ClassTwo,
        ClassThree,
        ClassFour
    }
    public enum GainfileType
    {
        None, Ortho, Sigma, SigmaM
    }

    /// <summary>
    /// FeeAndPayment is 0 here, so it is also the default value, while None is -1; the same report
    /// names carry different numbers in GetReportTypes.
    /// </summary>
    public enum GetBillingReportTypes
    {
        [System.ComponentModel.Description("None")]
        None = -1,
        [System.ComponentModel.Description("FeeAndPayment")]
        FeeAndPayment = 0,
        [System.ComponentModel.Description("ProviderReconciliation")]
        ProviderReconciliation = 1,
        [System.ComponentModel.Description("ServiceCodes")]
        ServiceCodes = 2,
        [System.ComponentModel.Description("Reconciliation")]
        Reconciliation = 3,
        /// <summary>
        /// These upper-case names are aliases with no values of their own, for example
        /// FEE_AND_PAYMENT == FeeAndPayment == 0 and USERS_RECONCILIATION == ProviderReconciliation
        /// == 1; they carry no Description.
        /// </summary>
        FEE_AND_PAYMENT = FeeAndPayment,
        RECONCILIATION = Reconciliation,
        SERVICE_CODES_DETAILED = ServiceCodes,
        USERS_RECONCILIATION = ProviderReconciliation,
    }

    /// <summary>
    /// As in the billing enum, the upper-case members are aliases: ALLOCATED_DEPOSIT == 1 and
    /// UNALLOCATED_PAYMENT == 0, which is also the default.
    /// </summary>
    public enum GetPaymentReportTypes
    {
        [System.ComponentModel.Description("None")]
        None = -1,
        [System.ComponentModel.Description("UnallocatedPayment")]
        UnallocatedPayment = 0,
        [System.ComponentModel.Description("AllocatedDeposit")]
        AllocatedDeposit = 1,
        ALLOCATED_DEPOSIT = AllocatedDeposit,
        UNALLOCATED_PAYMENT = UnallocatedPayment,
    }

    public enum GetReceivableReportTypes
    {
        [System.ComponentModel.Description("None")]
        None = -1,
        [System.ComponentModel.Description("Receivable")]
        Receivable = 0,
        [System.ComponentModel.Description("Receivable Ins")]
        ReceivableIns = 1,
    }

    /// <summary>
    /// Numbering differs from GetBillingReportTypes: FeeAndPayment is 2 here but 0 there, and
    /// SERVICE_CODES_DETAILED is 3 here but 2 there. Casting an int between the two enums therefore
    /// switches reports, so convert by name.
    /// </summary>
    public enum GetReportTypes
    {
        [System.ComponentModel.Description("None")]
        None = -1,
        [System.ComponentModel.Description("ServiceCodeGroup")]
        ServiceCodeGroup = 0,
        [System.ComponentModel.Description("Appointment")]
        Appointment = 1,
        [System.ComponentModel.Description("Fee And Payment")]
        FeeAndPayment = 2,
        [System.ComponentModel.Description("ServiceCodes")]
        ServiceCode = 3,
        /// <summary>
        /// Aliases follow the same pattern as the billing enum, for example APPOINTMENT ==
        /// Appointment == 1 and SERVICE_CODE_GROUP == ServiceCodeGroup == 0.
        /// </summary>
        APPOINTMENT = Appointment,
        FEE_AND_PAYMENT = FeeAndPayment,
        SERVICE_CODES_DETAILED = ServiceCode,
        SERVICE_CODE_GROUP = ServiceCodeGroup,
    }
    /// <summary>
    /// Both is 3, which is numerically Bleed (1) | Sup (2), but the enum has no Flags attribute and
    /// Both is declared as a value of its own.
    /// </summary>
    public enum GumConditionTypes
    {
        None,
        Bleed,
        Sup,
        Both
    }
    public enum HistRevActionTypes
    {
        NotSet,
        Crossed_Out,
        Uncrossed_Out,
        Note_Type_Changed,
        Time_Changed,
    }
    public enum ImageProFileType
    {
        ClientImage,
        Layout
    }
    public enum InAppDecisionPoints
    {
        Has_Suite,
        Has_FormPro,
        Has_DocumentPro,
        Has_ImagePro,
        Has_PunchClock,
        Has_ChartPro,
        Has_NotePro,
        Has_SchedulePro,
        Has_Treatment,
        Has_MessagePro,
        Term_Has_FormPro,
        Has_Chairside,
        Has_Weblink
    }
    /// <summary>
    /// Implicit numbering from Not_Set = 0 reaches ClickDisabledModule = 8, so the explicit 9 on
    /// UserExitSelection_Click is the same value it would get implicitly; All is -1.
    /// </summary>
    public enum InAppPurchaseActionTypes
    {
        All = -1,
        Not_Set,
        Open_InAppPurchase,
        Request_Learn_More,
        Make_Selection,
        Make_DeSelection,
        UnsuccsessfulLogin,
        NotGeneralAdmin,
        MakePurchase,
        ClickDisabledModule,
        UserExitSelection_Click = 9,
    }
    /// <summary>
    /// Clients is an alias for WorkPadPendingItems (1), so both names compare equal.
    /// </summary>
    public enum InMemSessGrpTypes
    {
        All = -1,
        NotSet,
        WorkPadPendingItems,
        WorkPadCurrentNote,
        FillingSettings,
        AnestheticsSettings,
        Clients = WorkPadPendingItems,
    }
    public enum InsCodeClassTypes
    {
        Basic,
        Major,
        Ortho,
        Preventative,
        Unclassified
    }
    public enum InsCodeCoverageTypes
    {
        Percent,
        Lookup,
        Maximum_Annual,
        Maximum_One_Time
    }
    /// <summary>
    /// Values start at 1, so default(InsuranceEncryptionType) is 0, which has no name, and
    /// Enum.IsDefined returns false for it.
    /// </summary>
    public enum InsuranceEncryptionType
    {
        No_encrypt = 1,
        Type_1 = 2,
        Type_2 = 3
    }
    public enum InsuranceFieldType
    {
        None,
        Numeric,
        AlphaNumeric
    }
    public enum InsuranceFormTypes
    {
        Default,
        ADA,
        AHC,
        CDA,
        CAO,
        DAO,
        CDHA,
        PreDe,
        ADA_Old
    }

    /// <summary>
    /// Not_Set (-1) has no Description and the default value is ABC (0); each network's display
    /// label is held in its Description.
    /// </summary>
    public enum InsuranceNetworkTypes
    {
        Not_Set = -1,
        [System.ComponentModel.Description("Alberta Blue Cross (ABC)")]
        ABC = 0,
        [System.ComponentModel.Description("CDCS (BATCH)")]
        CDCS = 1,
        [System.ComponentModel.Description("Instream")]
        instream = 2,
        [System.ComponentModel.Description("Manitoba Blue Cross (MBC)")]
        MBC = 3,
        [System.ComponentModel.Description("Pacific Blue Cross (PBC)")]
        PBC = 4,
        [System.ComponentModel.Description("TELUS Health Solutions - Group A (THSA)")]
        THSA = 5,
        [System.ComponentModel.Description("TELUS Health Solutions - Group B (THSB)")]
        THSB = 6
    }
    /// <summary>
    /// Subscriber (1) and Third_Party (2) have the same numbers as in InsurancePayeeType_v2, but
    /// Dentist is 4 here and 0 there. Casting v2 Dentist gives an unnamed 0 here, so map Dentist
    /// explicitly.
    /// </summary>
    public enum InsurancePayeeType
    {
        Subscriber = 1,
        Third_Party = 2,
        Reserved = 3,
        Dentist = 4
    }
    /// <summary>
    /// Starts at 0, so the default value is Dentist, whereas the default for InsurancePayeeType is
    /// unnamed.
    /// </summary>
    public enum InsurancePayeeType_v2
    {
        Dentist,
        Subscriber,
        Third_Party
    }
    /// <summary>
    /// Not_Set is -1 and Insurance_Carrier is implicitly 0, so an uninitialised value reads as
    /// Insurance_Carrier rather than Not_Set.
    /// </summary>
    public enum InsuranceSubmissionType
    {
        Not_Set = -1,
        Insurance_Carrier,
        Employer,
        Plan_Administrator,
    }
    /// <summary>
    /// Two negative sentinels sit below Not_Set = 0: Other (-2) and All (-1).
    /// </summary>
    public enum InsuranceTypes
    {
        Other = -2,
        All = -1,
        Not_Set = 0,
        Primary = 1,
        Secondary = 2,
        Old = 3
    }
    /// <summary>
    /// Both members have explicit values, so the default 0 has no name.
    /// </summary>
    public enum InsuredLanguage
    {
        English = 69,
        French = 70
    }
    /// <summary>
    /// Provider through Status (0–5) have the same names and values as PayChangeType, but after
    /// that the two enums diverge: Note_Add is 17 here and 12 in PayChangeType.
    /// </summary>
    public enum InvChangeType
    {
        Provider,
        Time,
        Number,
        Note,
        Created,
        Status,
        Procedure_Add,
        Procedure_Remove,
        Procedure_Update,
        Payment_Add,
        Payment_Remove,
        Void,
        Claim,
        Delete,
        Convert,
        Insurance,
        Confirm,
        Note_Add,
        Insurance_Add
    }
    /// <summary>
    /// Implicit values run from None = 0 to TreatmentTool = 9; GeneralDoc is set to 12, so 10 and
    /// 11 have no member.
    /// </summary>
    public enum ItemType
    {
        None,
        Presentation,
        Series,
        Patient,
        MedProduct,
        NoteTemplate,
        ServiceCode,
        TreatmentSmartForm,
        SmartForm,
        TreatmentTool,
        GeneralDoc = 12,
    }
    public enum LanguageLUT
    {
        None,
        Category,
        Presentation,
        Scene,
        MediaItem,
        Series,
        ServiceCode
    }
    public enum LayoutItemTypes
    {
        Image,
        Text
    }
    /// <summary>
    /// Implicit values run from Merge = 1 to UserFile = 10, and the explicit values continue from
    /// AUTHORIZEDFOR = 11 to FAMILY = 17, then jump to INSURED = 20, leaving 18 and 19 unnamed.
    /// Referred_By and Referred_To display as "Referred In" and "Referred Out".
    /// </summary>
    public enum LinkTypes
    {
        All = -1,
        None,
        Merge,
        [System.ComponentModel.Description("Referred In")]
        Referred_By,
        [System.ComponentModel.Description("Referred Out")]
        Referred_To,
        Assistance,
        Primary_Provider,
        Secondary_Provider,
        Physician,
        Consultant,
        EPortfolio,
        UserFile,
        AUTHORIZEDFOR = 11,
        CHARGETOCASE = 12,
        COVEREDBYPOLICY = 13,
        ClientWithCaseMgr = 14,
        DOCTOR = 15,
        EXTERNALLYREFENCED = 16,
        FAMILY = 17,
        INSURED = 20,
        MANAGEDBY = 21,
        USER = 22,
    }
    /// <summary>
    /// ColorCodings = 8 matches the value it would get implicitly after OrgReminderSetting (7);
    /// Not_Set is an alias for NotSet (0).
    /// </summary>
    public enum ListBaseTypes
    {
        All = -1,
        NotSet,
        AppReasons,
        ProgramTypes,
        Accommodation,
        StudentDocument,
        UserDocument,
        TreatmentType,
        OrgReminderSetting,
        ColorCodings = 8,
        Not_Set = NotSet,
    }
    public enum ListerSortType
    {
        DateCreated,
        DateTaken,
        Category
    }
    public enum ListerViewType
    {
        Thumbnail,
        List
    }
    /// <summary>
    /// Values are ordinals, not month counts: Every_6_Months is 5 and Every_24_Months is 8. Casting
    /// a number of months, such as (MajorFrequencyTypes)6, gives Every_9_Months.
    /// </summary>
    public enum MajorFrequencyTypes
    {
        Other = -2,
        Not_Set = 0,
        Every_1_Month = 1,
        Every_2_Months = 2,
        Every_3_Months = 3,
        Every_4_Months = 4,
        Every_6_Months = 5,
        Every_9_Months = 6,
        Every_12_Months = 7,
        Every_24_Months = 8,
    }
    public enum MaritalStatusTypes
    {
        NotSet,
        Single,
        Married,
        CommonLaw,
        Divorced,
        Widowed,
    }
    /// <summary>
    /// Combinations are separate sequential values, not bit flags: E_Mail (1) | Correspondence (2)
    /// gives 3, which is Models, while E_and_C is 6. Test a combination by equality, not with
    /// HasFlag or bitwise operators.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public enum Materials_Forwarded
    {
        None,
        E_Mail,
        Correspondence,
        Models,
        X_rays,
        Images,
        E_and_C,
        E_and_M,
        E_and_X,
        E_and_I,
        C_and_M,
        C_and_X,
        C_and_I,
        M_and_X,
        M_and_I,
        X_and_I,
        E_and_C_and_M,
        E_and_C_and_X,
        E_and_C_and_I,
        C_and_M_and_X,
        C_and_M_and_I,
        M_and_X_and_I,
        E_and_C_and_M_and_X,
        E_and_C_and_M_and_I,
        E_and_C_and_X_and_I,
        C_and_M_and_X_and_I,
        E_and_C_and_M_and_X_and_I
    }
    /// <summary>
    /// Length is implicitly 0 and so is the default value; All is -1.
    /// </summary>
    public enum MedProductPropertyTypes
    {
        All = -1,
        Length,
        Width,
        Height,
        Material,
        Location,
        Unit,
        Surface,
        GenericPrimary,
        GenericSecondary,
        GenericTertiary,
        Eruption,
        Resorption
    }
    /// <summary>
    /// DynamicProperty = 14 is the value that would follow OTC (13) implicitly.
    /// </summary>
    public enum MedProductTypes
    {
        All = -1,
        NotSet,
        Anesthetics,
        Restortive,
        Endodontics,
        Pariodontics,
        Implants,
        Graphting,
        OralSurgery,
        Paedodontics,
        Orthodontics,
        CrownAndBridge,
        Medication,
        RX,
        OTC,
        DynamicProperty = 14,
    }
    /// <summary>
    /// Movie is an alias for Video (1), so either name may come back from ToString.
    /// </summary>
    public enum MediaItemType
    {
        Text,
        Video,
        Image,
        Sound,
        Line,
        Box,
        Circle,
        Rectangle,
        Arrow,
        Ruler,
        Object,
        ObjectGroup,
        Annotation,
        FMSTemplateItem,
        FMSTemplateSubmitResult,
        FMSTemplateBlueprint,
        Chalk,
        Movie = Video,
    }
    public enum MessageDistributionTypes
    {
        Public,
        Instant,
    }
    public enum MessagePriority
    {
        Low,
        Normal,
        High,
        Urgent
    }
    public enum MessageStatus
    {
        All = -1,
        Not_Set,
        UnAlerted,
        UnRead,
        Read,
        Replied,
        Addressed
    }
    public enum MessageStatusUpdater
    {
        None,
        User,
        Patient
    }
    /// <summary>
    /// Values are implicit from Generic = 0, so Patient_File_Open is 10.
    /// </summary>
    public enum MessageTypes
    {
        Generic,
        CallWaiting,
        CallWaitingUrgent,
        PatientWaiting,
        PatientWaitingLong,
        BrokenTooth,
        MedicalEmergency,
        NeedAtFront,
        MoneyIssue,
        AssistanceRequired,
        Patient_File_Open,
    }
    /// <summary>
    /// NotSet is -1, so an uninitialised value reads as Regular (0).
    /// </summary>
    public enum ModeOfOperation
    {
        NotSet = -1,
        Regular = 0,
        EPortfolio = 1,
        UserFile = 2,
        Brochures = 3,
        Unlock = 4,
        Report = 5,
    }
    public enum MonthsOfYear
    {
        /// <summary>
        /// Values 1–12 line up with DateTime.Month, so (MonthsOfYear)date.Month gives the matching
        /// member; the default 0 has no name.
        /// </summary>
        January = 1, February = 2, March = 3, April = 4, May = 5, June = 6, July = 7, August = 8, September = 9, October = 10, November = 11, December = 12
    }
    public enum MouthDivision
    {
        None,
        Top,
        Bottom,
    }
    /// <summary>
    /// The quadrant values 1–4 run upper right, upper left, lower left, lower right, the same order
    /// as the OralCavity quadrant members 4–7, whose descriptions carry the codes 10, 20, 30 and
    /// 40.
    /// </summary>
    public enum MouthQuadrant
    {
        None,
        UpperRight,
        UpperLeft,
        LowerLeft,
        LowerRight,
    }
    /// <summary>
    /// UpperRight is set to 3, so the sextants take 3–8 and the values 1 and 2 have no member.
    /// </summary>
    public enum MouthSextant
    {
        None,
        UpperRight = 3,
        UpperMid,
        UpperLeft,
        LowerRight,
        LowerMid,
        LowerLeft,
    }
    /// <summary>
    /// Members come in left/right pairs with the left nerve on odd values (InfraOrbitalL = 1,
    /// InfraOrbitalR = 2) up to MentalR = 12. Incisal = 13 breaks the pattern, so from
    /// SuperiorAlveolarL = 14 onward the left nerves take even values.
    /// </summary>
    public enum NerveTypes
    {
        None,
        InfraOrbitalL,
        InfraOrbitalR,
        GreaterPalatineL,
        GreaterPalatineR,
        LingualL,
        LingualR,
        InferiorAlveolarL,
        InferiorAlveolarR,
        LongBuccalL,
        LongBuccalR,
        MentalL,
        MentalR,
        Incisal,
        SuperiorAlveolarL,
        SuperiorAlveolarR,
        GowGatesL,
        GowGatesR,
        VaziraniAkinosiL,
        VaziraniAkinosiR,
        MiddleSuperiorAlveolarL,
        MiddleSuperiorAlveolarR,
    }
    /// <summary>
    /// Values are implicit from Other = 0 across all the declaration lines, ending at Payment = 19;
    /// the default value is Other.
    /// </summary>
    public enum NoteTypes
    {
        Other, Personal, Medical_General, Medical_History, Drug_History, Drug_Alergy, Other_Alergy, Procedural_Comment, NoteText,
        Insurance, Referred_To, Referred_By, Staff_Note, FeeGuidePricing,
        EOBNote,
        IPCheckOut,
        IPPreOp,
        IPSurgical,
        Normal,
        Payment,
    }
    public enum NotificationType
    {
        All = -1,
        None = 0,
        Broadcast = 1,
        PublicBroadcast = 2,
        PatientVerification = 3,
        Referral = 4,
        InternalMessage = 5,

    }
    [System.Reflection.Obfuscation(Exclude = true)]
    public enum NumberSystem
    {
        Off, US, Universal
    }
    public enum ObjectLinkTypes
    {
        NotSet,
        RelatedLink,
        GroupLink
    }
    /// <summary>
    /// Slide_Presentation to Screen_Presentation take 1–6, matching Slides to Screen in
    /// PresentationType; PreOp_Document restarts at 10, so 7–9 have no member, and values continue
    /// without gaps up to ViewPresentation = 25.
    /// </summary>
    public enum ObjectTypes
    {
        All = -1,
        NotSet,
        Slide_Presentation,
        Movie_Presentation,
        Brochure_Presentation,
        Custom_Presentation,
        Clinical_Presentation,
        Screen_Presentation,
        PreOp_Document = 10,
        PostOp_Document,
        SmartForm,
        Presentation,
        ServiceCode,
        CriticallyAppraisedTopics,
        MedProductProperty,
        ClientImage = 17,
        ClientIntraoralImage = 18,
        DiagSetupPresentation = 19,
        ExampleImage = 20,
        Patient = 21,
        Person = 22,
        SimulationPresentation = 23,
        TreatmentPresentation = 24,
        ViewPresentation = 25,
    }
    /// <summary>
    /// OralCavity and OralCavityCode share member names and values 0–7, so an int cast between them
    /// keeps the same region. Only the Description differs: a labelled name here and the bare
    /// two-digit code there.
    /// </summary>
    public enum OralCavity
    {
        [System.ComponentModel.Description("None")]
        None = 0,
        [System.ComponentModel.Description("Entire Oral Cavity (00)")]
        entire_oral_cavity = 1,
        [System.ComponentModel.Description("Maxillary Arch (01)")]
        maxillary_arch = 2,
        [System.ComponentModel.Description("Mandibular Arch (02)")]
        mandibular_arch = 3,
        [System.ComponentModel.Description("Upper Right Quadrant (10)")]
        upper_right_quadrant = 4,
        [System.ComponentModel.Description("Upper Left Quadrant (20)")]
        upper_left_quadrant = 5,
        [System.ComponentModel.Description("lower left quadrant (30)")]
        lower_left_quadrant = 6,
        [System.ComponentModel.Description("lower right quadrant (40)")]
        lower_right_quadrant = 7
    }
    public enum OralCavityCode
    {
        [System.ComponentModel.Description("None")]
        None = 0,
        [System.ComponentModel.Description("00")]
        entire_oral_cavity = 1,
        [System.ComponentModel.Description("01")]
        maxillary_arch = 2,
        [System.ComponentModel.Description("02")]
        mandibular_arch = 3,
        [System.ComponentModel.Description("10")]
        upper_right_quadrant = 4,
        [System.ComponentModel.Description("20")]
        upper_left_quadrant = 5,
        [System.ComponentModel.Description("30")]
        lower_left_quadrant = 6,
        [System.ComponentModel.Description("40")]
        lower_right_quadrant = 7
    }

    /// <summary>
    /// Portrait is 0 and so is the default value.
    /// </summary>
    public enum PageOrientation
    {
        Portrait,
        Landscape
    }
    /// <summary>
    /// The upper-case members are aliases: EXAMINED_BY_USER == SeenPatient (1), HISTORY_IN_TIME ==
    /// HistoryPatient (2) and PATIENT_INFO == NewPatient (0).
    /// </summary>
    public enum PatientReportType
    {
        [System.ComponentModel.Description("None")]
        None = -1,
        [System.ComponentModel.Description("New Patient")]
        NewPatient = 0,
        [System.ComponentModel.Description("Seen Patient")]
        SeenPatient = 1,
        [System.ComponentModel.Description("Patient By History")]
        HistoryPatient = 2,
        EXAMINED_BY_USER = SeenPatient,
        HISTORY_IN_TIME = HistoryPatient,
        PATIENT_INFO = NewPatient,
    }
    /// <summary>
    /// Provider through Status (0–5) match InvChangeType, and Reversed starts a list of its own at
    /// 6.
    /// </summary>
    public enum PayChangeType
    {
        Provider,
        Time,
        Number,
        Note,
        Created,
        Status,
        Reversed,
        Unallocated,
        Value,
        PaymentType,
        TransactionType,
        Allocated,
        Note_Add,
    }
    /// <summary>
    /// Monthly is 1 and the rest follow implicitly up to Every_four_months = 4, so 0 has no member;
    /// only the last member has Description text.
    /// </summary>
    public enum PaymentMode
    {
        Monthly = 1,
        Bimonthly,
        Quarterly,
        [System.ComponentModel.Description("Every four months")]
        Every_four_months
    }
    /// <summary>
    /// Values fall into two ranges, 1–10 for patient sources and 101–109 for provider specialties.
    /// ORGANISATION (112) is a separate value from Organization (3), and several descriptions
    /// relabel members, for example Client as "Current Patient" and Organization as "Hospital".
    /// </summary>
    public enum PeopleTypes
    {

        [System.ComponentModel.Description("All")]
        All = -1,
        [System.ComponentModel.Description("Not Set")]
        NotSet = 0,
        [System.ComponentModel.Description("Current Patient")]
        Client = 1,
        [System.ComponentModel.Description("Doctors / Hygienists")]
        Provider = 2,
        [System.ComponentModel.Description("Hospital")]
        Organization = 3,
        [System.ComponentModel.Description("Office")]
        Office = 4,
        [System.ComponentModel.Description("Drive-By / Walk-In")]
        InPerson = 5,
        [System.ComponentModel.Description("Internet Ads")]
        EAdvertisement = 6,
        [System.ComponentModel.Description("Advertisement")]
        Advertisement = 7,
        [System.ComponentModel.Description("Other")]
        OtherIn = 8,
        [System.ComponentModel.Description("College")]
        Colledge = 9,
        [System.ComponentModel.Description("Student")]
        Student = 10,
        [System.ComponentModel.Description("General Dentist")]
        Dentist = 101,
        [System.ComponentModel.Description("Periodontist")]
        Periodontist = 102,
        [System.ComponentModel.Description("Oral Surgeon")]
        Surgeon = 103,
        [System.ComponentModel.Description("Pathologist")]
        Pathologist = 104,
        [System.ComponentModel.Description("Endodontist")]
        Endodontist = 105,
        [System.ComponentModel.Description("Oral Radiologist")]
        Radiologist = 106,
        [System.ComponentModel.Description("Pedodontist")]
        Peadodontist = 107,
        [System.ComponentModel.Description("Prosthodontist")]
        Prosthodontist = 108,
        [System.ComponentModel.Description("Other")]
        OtherOut = 109,
        ORGANISATION = 112,
    }

    /// <summary>
    /// Implicit values run from Mobility = 0 to MAG = 10; the descriptions repeat the names except
    /// for Prob, which reads "Prob Depth".
    /// </summary>
    public enum PerioControlType
    {
        [System.ComponentModel.Description("Mobility")]
        Mobility = 0,
        [System.ComponentModel.Description("Recession")]
        Recession,
        [System.ComponentModel.Description("Prob Depth")]
        Prob,
        [System.ComponentModel.Description("Bleed")]
        Bleed,
        [System.ComponentModel.Description("Sup")]
        Sup,
        [System.ComponentModel.Description("Plaque")]
        Plaque,
        [System.ComponentModel.Description("Furcation")]
        Furcation,
        [System.ComponentModel.Description("AttachmentLevel")]
        AttachmentLevel,
        [System.ComponentModel.Description("Spacing")]
        Spacing,
        [System.ComponentModel.Description("AttachmentLoss")]
        AttachmentLoss,
        [System.ComponentModel.Description("MAG")]
        MAG,

    }



    public enum PerioMouthView
    {
        [System.ComponentModel.Description("None")]
        None = 0,
        [System.ComponentModel.Description("Facial")]
        Facial = 1,
        [System.ComponentModel.Description("Lingual")]
        Lingual = 2,
        [System.ComponentModel.Description("Occlusal")]
        Occlusal = 3,
    }
    /// <summary>
    /// All three values are explicit and are not powers of two, so combining them with | gives
    /// unnamed numbers; compare members by equality. The default 0 has no name.
    /// </summary>
    public enum PlanFlags
    {
        None = 32,
        Newfoundland_MCP_Plan_Provincial_Medical_Plan = 65,
        Veteran_Affairs_Plan = 86
    }
    /// <summary>
    /// Values are implicit: NotSet is 0, Drug is 1 and Other is 2.
    /// </summary>
    public enum PrescriptionTypes
    {
        NotSet,
        Drug,
        Other
    }
    public enum PresentationSizeType
    {
        None,
        MaximumWithText,
        MaximumNoText
    }
    public enum PresentationType
    {
        None,
        Slides,
        Video,
        Brochure,
        Custom,
        Clinical,
        Screen
    }
    /// <summary>
    /// Values start at 1, so the default 0 has no member.
    /// </summary>
    public enum PrintTypes
    {
        Manual_Form = 1,

        Paper_Claim = 2,

        Exist_Claims = 3,

        All_Claims = 4
    }
    public enum PrivilegeType
    {
        Role,
        Privilege
    }
    /// <summary>
    /// A is 1 and the letters follow implicitly up to X = 7; None is set to 8, its implicit
    /// position anyway, so 0 is unnamed.
    /// </summary>
    public enum ProcedureTypeCode
    {
        [System.ComponentModel.Description("repair of a prior service or installation, if not specified then this is an initial placement.")]
        A = 1,
        [System.ComponentModel.Description("temporary placement or service, if not specified.")]
        B,
        [System.ComponentModel.Description("Service for correction of TMJ.")]
        C,
        [System.ComponentModel.Description("Service is an implant or is performed in conjunction with implants.")]
        E,
        [System.ComponentModel.Description("Appliance lost.")]
        L,
        [System.ComponentModel.Description("Appliance stolen.")]
        S,
        [System.ComponentModel.Description("None of the others are applicable.")]
        X,
        None = 8,
    }
    /// <summary>
    /// Values run 1–6 with display text in Description, so the default 0 has no member.
    /// </summary>
    public enum ProsthesisMaterial
    {
        [System.ComponentModel.Description("Fixed Bridge")]
        Fixed_Bridge = 1,
        [System.ComponentModel.Description("Maryland Bridge")]
        Maryland_Bridge = 2,
        [System.ComponentModel.Description("Denture(Acrylic)")]
        Denture_Acrylic = 3,
        [System.ComponentModel.Description("Denture(Chrome Cobalt)")]
        Denture_Chrome_Cobalt = 4,
        [System.ComponentModel.Description("Implant(Fixed)")]
        Implant_Fixed = 5,
        [System.ComponentModel.Description("Implant(Removable)")]
        Implant_Removable = 6
    }
    /// <summary>
    /// Members are ordered by the full name in their Description, not by abbreviation, which is why
    /// NT (5) comes before NS (6); the default value is AB.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public enum Provinces
    {
        [System.ComponentModel.Description("Alberta")]
        AB = 0,
        [System.ComponentModel.Description("British Columbia")]
        BC = 1,
        [System.ComponentModel.Description("Manitoba")]
        MB = 2,
        [System.ComponentModel.Description("New Brunswick")]
        NB = 3,
        [System.ComponentModel.Description("Newfoundland and Labrador")]
        NL = 4,
        [System.ComponentModel.Description("Northwest Territories")]
        NT = 5,
        [System.ComponentModel.Description("Nova Scotia")]
        NS = 6,
        [System.ComponentModel.Description("Nunavut")]
        NU = 7,
        [System.ComponentModel.Description("Ontario")]
        ON = 8,
        [System.ComponentModel.Description("Prince Edward Island")]
        PE = 9,
        [System.ComponentModel.Description("Quebec")]
        QC = 10,
        [System.ComponentModel.Description("Saskatchewan")]
        SK = 11,
        [System.ComponentModel.Description("Yukon")]
        YT = 12,
    }
    /// <summary>
    /// All is -1 and Not_Set is 0, so an uninitialised source reads as Not_Set.
    /// </summary>
    public enum PunchInSourceTypes
    {
        All = -1,
        Not_Set = 0,
        Finger_Print = 1,
        User = 2
    }
    /// <summary>
    /// Values are explicit from Not_Set = 0 to adjustment = 6.
    /// </summary>
    public enum PunchInTypes
    {
        All = -1,
        Not_Set = 0,
        Checked_In = 1,
        Checked_Out = 2,
        On_Lunch = 3,
        On_Break = 4,
        On_Emergency_Leave = 5,
        adjustment =6,
    }
    /// <summary>
    /// Implicit values run from Suite = 0 to EduPro = 20, and CPTV is set to 23, leaving 21 and 22
    /// unnamed; CPTV's Description reads "SPTV", so its display text and member name differ.
    /// </summary>
    public enum PurchaseSelection
    {
        [System.ComponentModel.Description("Suite")]
        Suite,
        [System.ComponentModel.Description("Forms")]
        FormPro,
        [System.ComponentModel.Description("Documents")]
        DocumentPro,
        [System.ComponentModel.Description("Images")]
        ImagePro,
        [System.ComponentModel.Description("Punch Clock")]
        PunchClock,
        [System.ComponentModel.Description("Treatment")]
        Treatment,
        [System.ComponentModel.Description("Notes")]
        NotePro,
        [System.ComponentModel.Description("Broadcast")]
        BroadcastPro,
        [System.ComponentModel.Description("EduLink")]
        EduLink,
        [System.ComponentModel.Description("Procedures")]
        ProcedurePro,
        [System.ComponentModel.Description("Referral")]
        Referral,
        [System.ComponentModel.Description("Weblink")]
        Weblink,
        [System.ComponentModel.Description("Scheduler")]
        SchedulePro,
        [System.ComponentModel.Description("Messages")]
        MessagePro,
        [System.ComponentModel.Description("Chairside")]
        Chairside,
        [System.ComponentModel.Description("Brochures")]
        Brochures,
        [System.ComponentModel.Description("Connect")]
        Connect,
        [System.ComponentModel.Description("Charts")]
        ChartPro,
        [System.ComponentModel.Description("Medication")]
        Medication,
        [System.ComponentModel.Description("Reports")]
        Reports,
        [System.ComponentModel.Description("Education")]
        EduPro,
        [System.ComponentModel.Description("SPTV")]
        CPTV =  23,
    }
    public enum PurchaseType
    {
        Trial,
        Purchase,
    }
    /// <summary>
    /// All is -1 and None is 0, so an uninitialised value reads as None.
    /// </summary>
    public enum PurposeOfView
    {
        All = -1,
        None = 0,
        View = 1,
        Email = 2,
    }
    /// <summary>
    /// NotSet is implicitly 0 and is the default value; each member's display text is in its
    /// Description.
    /// </summary>
    public enum QuestionStatus
    {
        [System.ComponentModel.Description("Not Set")]
        NotSet,
        [System.ComponentModel.Description("Sent")]
        Sent,
        [System.ComponentModel.Description("Negative")]
        Negative,
        [System.ComponentModel.Description("Positive")]
        Positive,
    }
    /// <summary>
    /// BW is 1 and RGB is 2, so the default 0 has no member.
    /// </summary>
    public enum RawImageType
    {
        BW = 1,
        RGB = 2,
    }
    /// <summary>
    /// Implicit values run from NotSet = 0 to TemplateForm = 6, and
    /// PatientFormEmailed_PendingSignature is set to 9, so 7 and 8 have no member.
    /// </summary>
    public enum ReferenceTypes
    {
        NotSet,
        Presentation,
        ClientForm,
        Document,
        NoteTemplate,
        Image,
        TemplateForm,
        PatientFormEmailed_PendingSignature = 9,
    }
    /// <summary>
    /// Values are implicit from None = 0 to Behavioral_Management = 13.
    /// </summary>
    public enum ReferralReason
    {
        None,
        Pathological_Anomalies,
        Disabled,
        Complexity_of_Treatment,
        Seizure_Disorders,
        Extensive_Surgery,
        Surgical_Complexity,
        Rampant_decay,
        Medical_History,
        Temporal_Mandibular_Joint_Anomalies,
        Accidental_Injury,
        Anaesthesia_complications,
        Developmental_Anomalies,
        Behavioral_Management
    }

    /// <summary>
    /// Not_Set is -1 and Self starts at 1, so the default 0 has no name; the Description texts are
    /// French labels, not English.
    /// </summary>
    public enum RelationshipType
    {
        Not_Set = -1,
        [System.ComponentModel.Description("Lui-même")]
        Self = 1,
        [System.ComponentModel.Description("Conjoint")]
        Spouse = 2,
        [System.ComponentModel.Description("Enfant à charge")]
        Child = 3,
        [System.ComponentModel.Description("Conjoint de fait")]
        Common_Law = 4,
        [System.ComponentModel.Description("Autre")]
        Other = 5
    }
    /// <summary>
    /// Members are single letters whose values follow declaration order rather than the alphabet (Z
    /// = 0, A = 1, ... X = 9), so parse them by letter name. Z, described as not responded, is the
    /// default.
    /// </summary>
    public enum Response_Status
    {
        [System.ComponentModel.Description("Not Responded.")]
        Z = 0,
        [System.ComponentModel.Description("Transaction has been accepted.")]
        A = 1,
        [System.ComponentModel.Description("The patient is eligible.")]
        E = 2,
        [System.ComponentModel.Description("Claim is rejected because of errors. Response data contains the error codes.")]
        R = 3,
        [System.ComponentModel.Description("Claim is received successfully by the Carrier. Response will NOT be sent back to the Dentist electronically.")]
        H = 4,
        [System.ComponentModel.Description("Claim is received successfully by the Network. Response will NOT be sent back to the Dentist electronically.")]
        B = 5,
        [System.ComponentModel.Description("Claim is received successfully by the Carrier. Response may be sent back to the Dentist electronically.")]
        C = 6,
        [System.ComponentModel.Description("Claim is received successfully by the Network. Response may be sent back to the Dentist electronically.")]
        N = 7,
        [System.ComponentModel.Description("Manual claim form should be submitted by the patient or the dental office.")]
        M = 8,
        [System.ComponentModel.Description("No more outstanding responses to follow.")]
        X = 9,
    }
    /// <summary>
    /// All is -1, None is 0 and PorcelainFusedToMetal is 8; it is the only member with Description
    /// text.
    /// </summary>
    public enum RestorationMaterial
    {
        All = -1,
        None,
        Unknown,
        Amalgam,
        Gold,
        Metallic,
        Porcelain,
        Resin,
        GuttaPurcha,
        [System.ComponentModel.Description("Porcelain Fused To Metal")]
        PorcelainFusedToMetal
    }
    /// <summary>
    /// None is 0 and the reasons follow implicitly, ending at Under_or_Overexposed = 7.
    /// </summary>
    public enum RetakeReason
    {
        None,
        Positioning,
        WrongArea,
        ConeCut,
        DamagedFilm,
        Backwards,
        Other,
        Under_or_Overexposed
    }

    /// <summary>
    /// Off is 0, so an uninitialised OnOrOff is Off.
    /// </summary>
    public enum OnOrOff
    {
        Off,
        On,
    }
}
