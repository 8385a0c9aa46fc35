/*
 * Declares the enumerations that the rest of the BLUE.Abstract namespace uses: drawing and imaging
 * modes, device properties and messages for capture hardware, EDI transaction kinds and connection
 * status codes, dental conditions and procedure code groups, and client, contact and portal
 * settings. Many members carry a System.ComponentModel Description attribute that holds display
 * text. Callers can read that text through reflection on the member's field, while members without
 * one expose only their name. Several enums give two names the same value or leave gaps in their
 * numbering. An integer cast can therefore yield a value with no member, and ToString on an
 * aliased value may return either name.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace BLUE.Abstract
{
    public enum Command
    {
        ClearTop = 0,
        ClearBot = 1,
        ResetTop = 2,
        ResetBot = 3
    }

    public enum ColorType
    {
        None = 0,
        Red = 1,
        Green = 2,
        Yellow = 3,
        Cyan = 4,
        Blue = 5,
    }

    /// <summary>
    /// Values after Chairside are implicit and count up by one, so WebLink is 1, ImagePRO is 2 and
    /// SPTV is 17. Inserting or reordering a member changes the stored number of every later
    /// member. The Description text often differs from the member name, as with ImagePRO described
    /// as "Images", so name-based and description-based lookups give different strings.
    /// </summary>
    public enum CPModules
    {
        [Description("None")]
        None = -1,
        [Description("Chairside")]
        Chairside = 0,
        [Description("WebLink")]
        WebLink,
        [Description("Images")]
        ImagePRO ,
        [Description("Forms-Brochures")]
        FormPRO,
        [Description("Documents")]
        DocumentPRO,
        [Description("Notes")]
        NotePRO,
        [Description("Procedure")]
        ProcedurePRO,
        [Description("Schedule")]
        SchedulePRO,
        [Description("Broadcast")]
        BroadcastPRO,
        [Description("Charts")]
        ChartPRO,
        [Description("EduLink")]
        EduLink,
        [Description("Punch Clock")]
        PunchClock,
        [Description("Referral")]
        Referral,
        [Description("Plan-Treat")]
        TreatmentPRO,
        [Description("Message")]
        MessagePRO,
	    [Description("Connect")]
        Connect,
        [Description("ePF")]
        ePF,
        [Description("SPTV")]
        SPTV,

    }

    /// <summary>
    /// All at -1 and NotSet at 0 lie outside the 1–10 range that names concrete kinds.
    /// </summary>
    public enum ClassTypes
    {
        All = -1,
        NotSet = 0,
        NoteTemplate = 1,
        ProcedureTemplate = 2,
        Note = 3,
        Anesthetics = 4,
        Filling = 5,
        NextAppointment = 6,
        NeedsMoreWork = 7,
        Appointment = 8,
        ClientIdQuestionnaire = 9,
        ClientMotivation = 10,
    }

    public enum DrawInputMode
    {
        Default = 0,
        Drawing = 1,
        Resizing = 2,
        Moving = 3,
        Panning = 4,
        Rotating = 5,
        Pathing = 6
    }

    /// <summary>
    /// Undefined (-1) and None (0) are separate values, so a zero-initialised field reads as None,
    /// not Undefined.
    /// </summary>
    public enum DrawItemType
    {
        Undefined = -1,
        None = 0,
        Move = 1,
        RectSelection = 2,
        PathSelection = 3,
        Rotate = 4,
        Resize = 5,
        Crop = 6,
        Arrow = 7,
        Line = 8,
        Pencil = 9,
        Image = 10,
        Polygon = 11,
        Text = 12,
        Ellipse = 13,
        Rectangle = 14,
        Measure = 15,
        Annotation = 16,
        Cosmetic = 17,
        Marquee = 18,
        MarqueeCircle = 19,
        MarqueeRectangle = 20
    }

    public enum DrawToolMode
    {
        Bitmap = 0,
        ClientImage = 1
    }

    public enum DriverType
    {
        DSD = 0,
        DICC = 1,
        TWAIN = 2
    }

    /// <summary>
    /// Numbering has gaps: 9, 10, 17, 19, 20 and 22 have no member, and casting one of them gives
    /// an undefined value. The response-style names sit ten above their request counterparts: Claim
    /// 1 pairs with Claim_Acknowledgment 11, Eligibility 8 with Eligibility_Response 18, and
    /// Predetermination 3 with 13 and, for its explanation of benefits, 23.
    /// default(EDI_Transactions) is 0, which has no member.
    /// </summary>
    public enum EDI_Transactions
    {
        Claim = 1,
        Claim_Reversal = 2,
        Predetermination = 3,
        Outstanding_Transactions = 4,
        Summary_Reconciliation = 5,
        Payment_Reconciliation = 6,
        COB_Claim = 7,
        Eligibility = 8,
        Claim_Acknowledgment = 11,
        Reversal_Response = 12,
        Predeterminiation_Acknowledgment = 13,
        Response_Outstanding_Transactions = 14,
        Summary_Reconciliation_Transaction = 15,
        Payment_Reconciliation_Transaction = 16,
        Eligibility_Response = 18,
        Explanation_Benefit = 21,
        Predetermination_Explanation_Benefit = 23,
        Email_Response = 24
    }

    /// <summary>
    /// Shares numbers with EDI_SendTransactions only in part. Values 1 to 3 have the same names in
    /// both, but 0 is Eligibility here and Eligibility_v2 there, and 4 is Request_for_Pended here
    /// and Outstanding_Transactions there. A plain integer cast from
    /// EDI_SendTransactions.Eligibility (8) lands outside this enum's range.
    /// </summary>
    public enum EDI_SendTransactions_v2
    {
        Eligibility = 0,
        Claim = 1,
        Claim_Reversal = 2,
        Predetermination = 3,
        Request_for_Pended = 4
    }

    /// <summary>
    /// Description text is the readable label for each transaction, with spaces in place of
    /// underscores and "Eligibility v2" for value 0.
    /// </summary>
    public enum EDI_SendTransactions
    {
        [Description("Eligibility v2")]
        Eligibility_v2 = 0,
        [Description("Claim")]
        Claim = 1,
        [Description("Claim Reversal")]
        Claim_Reversal = 2,
        [Description("Predetermination")]
        Predetermination = 3,
        [Description("Outstanding Transactions")]
        Outstanding_Transactions = 4,
        [Description("Summary Reconciliation")]
        Summary_Reconciliation = 5,
        [Description("Payment Reconciliation")]
        Payment_Reconciliation = 6,
        [Description("COB Claim")]
        COB_Claim = 7,
        [Description("Eligibility")]
        Eligibility = 8
    }

    /// <summary>
    /// Values are 2, 3 and 8, not consecutive. A zero or any other number cast to this type matches
    /// no member, and Enum.IsDefined returns false for it.
    /// </summary>
    public enum Eligibility_Response_Status
    {
        [Description("The patient is eligible.")]
        E = 2,
        [Description("Data was in error or the patient is not eligible.")]
        R = 3,
        [Description("Employer certification is required.")]
        M = 8
    }

    /// <summary>
    /// Starts at 1, so default(EligibilityException) is 0 and matches no member.
    /// </summary>
    public enum EligibilityException
    {
        FullTime_Student = 1,
        Disabled = 2,
        Disabled_Student = 3,
        Not_Applicable = 4
    }

    [Obfuscation(Exclude = true)]
    public enum Email_Flag
    {
        No_Addition = 0,
        EMail = 1,
        Letter = 2
    }

    /// <summary>
    /// PatientForm and SingleImage are aliases that equal Form (5) and Image (6), not new values.
    /// Enum.GetName or ToString on 5 may return either Form or PatientForm, so code that compares
    /// names rather than values can see either one.
    /// </summary>
    public enum EmailContentTypes
    {
        None = 0,
        Presentation = 1,
        PostOp = 2,
        PreOp = 3,
        Promotional = 4,
        Form = 5,
        Image = 6,
        PatientForm = Form,
        SingleImage = Image,
    }

    public enum EmailReplyBackTypes
    {
        Organization = 0,
        Office = 1,
        User = 2
    }

    public enum EventType
    {
        New = 0,
        Update = 1
    }

    /// <summary>
    /// Client, User, Organization and Global run from 0 to 3 in that order.
    /// </summary>
    public enum FileSourceType
    {
        Client = 0,
        User = 1,
        Organization = 2,
        Global = 3
    }

    public enum FillingColors
    {
        NotSet = 0,
        White = 1,
        Silver = 2,
        Gold = 3

    }

    /// <summary>
    /// FillingDetailTypeUnknown is an alias of All, so both names mean -1, and None (0) is distinct
    /// from them.
    /// </summary>
    public enum FillingDetailType
    {
        All = -1,
        None = 0,
        Simple = 1,
        Complex = 2,
        FillingDetailTypeUnknown = All,
    }

    public enum FillingMaterialType
    {
        NotSet = 0,
        Amalgam = 1,
        Resin = 2,
        Gold = 3,
        Porcelain = 4
    }

    /// <summary>
    /// Success at 0 carries no Description. Every error description packs two parts separated by
    /// '|': a short title before the bar and a longer explanation after it. Splitting on the first
    /// '|' gives, for 1002, "Connection timeout" and the sentence about the time frame. Error codes
    /// start at 1001 and are sparse.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public enum Connection_Status_Codes
    {
        Success = 0,
        [Description("Error|A general or Internal error occurred")]
        Error = 1001,
        [Description("Connection timeout|The iCA was not able to establish a connection with the remote site during the specified time frame.")]
        Connection_timeout = 1002,
        [Description("Remote certificate invalid|An invalid certificate has been supplied by the remote site, or the certificate issuer is otherwise unable to validate.")]
        Remote_certificate_invalid = 1011,
        [Description("Local certificate invalid|An invalid certificate has been supplied to the remote site, or the certificate issuer is otherwise unable to validate.")]
        Local_certificate_invalid = 1012,
        [Description("Certificate not found|The connection requires a valid X.509 certificate for each sending provider and office combination.")]
        Certificate_not_found = 1013,
        [Description("Connection refused|The iCA could not connect to the remote server, check the address.")]
        Connection_refused = 1021,
        [Description("Circuit Reset|The connection was broken or terminated by the remote site.")]
        Circuit_Reset = 1024,
        [Description("Host Has Refused Connection|You’ve attempted to connect to the wrong site/Invalid authentication information in the iCA.INI for the specified carrier(s)")]
        Host_Has_Refused_Connection = 1025,
        [Description("Invalid Carrier|Incorrect or Invalid Carrier ID.")]
        Invalid_Carrier = 1026,
        [Description("Request invalid|The dental claim is not a valid CDAnet request.")]
        Request_invalid = 1034,
        [Description("ACK timeout|The message was sent to the remote site but not acknowledged within the specified time frame.")]
        ACK_timeout = 1041,
        [Description("Server timeout|The message was sent and acknowledged but no message response came back from the host’s server.")]
        Server_timeout = 1042,
        /// <summary>
        /// Server_Timeout (1045) and Server_timeout (1042) differ only in letter case. A
        /// case-sensitive Enum.Parse tells them apart, while an ignore-case parse of either
        /// spelling resolves to just one of the two.
        /// </summary>
        [Description("Server Timeout|The iCA has received a message, but is unable to send the message.")]
        Server_Timeout  = 1045
    }

    /// <summary>
    /// Secondary entries take 7 and 8, after Pager 6. They are not placed next to Mobile and Email.
    /// The SQL picks e-mail addresses as type 4 and phones as 1 to 3.
    /// </summary>
    public enum ContactType
    {
        /// <summary>
        /// Values 9 and 10 have no member. The 11–13 group is numbered apart from the 1–8 contact
        /// kinds.
        /// </summary>
        None = 0,
        Home = 1,
        Mobile = 2,
        Office = 3,
        Email = 4,
        Fax = 5,
        Pager = 6,
        SecondaryMobile = 7,
        SecondaryEmail = 8,
        ClientPhone = 11,
        CoParentCellPhone = 12,
        CoParentHomePhone = 13,
    }

    public enum Ethnicity
    {
        None = 0,
        Caucasian = 1,
        Asian = 2,
        African = 3,
        Native = 4

    }

    /// <summary>
    /// Numbering starts at 1, so default(DICCDeviceID) is 0 and names no device. Small and large
    /// variants of a model take consecutive values, such as 11 and 12 or 18 and 19.
    /// </summary>
    public enum DICCDeviceID
    {
        Sigma = 1,
        OPD = 2,
        OCD = 3,
        Tact = 4,
        PP1P = 5,
        PP1C = 6,
        OP200D = 7,
        OC200D = 8,
        OP200DTCP = 9,
        OC200DTCP = 10,
        SigmaMSmall = 11,
        SigmaMLarge = 12,
        CranexPanTCP = 13,
        CranexCephTCP = 14,
        OPCC = 15,
        SnapshotSmall = 16,
        SnapshotLarge = 17,
        TotoSmall = 18,
        TotoLarge = 19
    }
    /// <summary>
    /// Only Success (0) is named. Any other status number cast to this type is valid as an integer
    /// but has no member name, and ToString prints the number.
    /// </summary>
    public enum DICCErrorID
    {
        Success=0,
    }
    /// <summary>
    /// Values 5 and 10–14 are skipped, so the numbers are not contiguous and casting one of them
    /// yields an unnamed value.
    /// </summary>
    public enum DICCMessage
    {
        NewCaptureData = 1,
        ImageReady = 2,
        StartCapture = 3,
        CaptureReady = 4,
        StartProgram = 6,
        EndProgram = 7,
        ProgramInterrupted = 8,
        StopProgram = 9,
        SystemReadyForCapture = 15,
        CaptureWaitTimeout = 16,
        NearCaptureWaitTimeout = 17,
        CaptureEnabled = 18
    }
    /// <summary>
    /// Starts at 1, so the default 0 is not a member. Each value tags the kind of data carried by a
    /// property from DICCProperty.
    /// </summary>
    public enum DICCPropertyType
    {
        I2 = 1,
        Long = 2,
        ULong = 3,
        R4 = 4,
        Double = 5,
        Boolean = 6,
        AppTime = 7,
        SysTime = 8,
        String = 9,
        Unicode = 10,
        I8 = 11,
        Binary = 12,
    }
    /// <summary>
    /// Values fall into bands with gaps between them: 1–24, 30–36, 80–84, 90–91 and 101–102. A
    /// number in a gap has no member.
    /// </summary>
    public enum DICCProperty
    {
        ConnectionStatus = 1,
        HwID = 2,
        GainFile = 3,
        GainPath = 4,
        LocalBasePath = 5,
        CameraStatus = 6,
        CheckHwID = 7,
        DeviceVersionInfo = 8,
        DeviceSpecificInfo = 9,
        SensorBinning = 10,
        IntegrationTime = 11,
        Timeout = 12,
        GetStatus = 13,
        CanEnableCapture = 14,
        CanAbortCapture = 15,
        CheckVersion = 16,
        ImageOperations = 17,
        UseImageXmlInfo = 18,
        AllowSensorHotSwap = 19,
        EnableDevice = 20,
        GetAllDevicesOnDeviceQuery = 21,
        CanCloseDevice = 22,
        CaptureMode = 23,
        DeviceImageOperations = 24,
        ChargeBattery = 30,
        StartBatteryRefresh = 31,
        AbortBatteryRefresh = 32,
        ClearBatteryWear = 33,
        GetBatteryStatus = 34,
        GetBatteryStatus2 = 35,
        ConfirmMsgboxCaption = 36,
        TestImageMode = 80,
        RawImagePath = 81,
        DoCheckGain = 82,
        DoFixBlemish = 83,
        DoFillUnusedAreas = 84,
        OCFlipLateral = 90,
        OCFlipPAAP = 91,
        PciResetDriver = 101,
        PciLinkTest = 102
    }
    /// <summary>
    /// Only the multi-word members carry a Description, which swaps underscores for spaces.
    /// Single-word members such as Decayed have none, so display code reading the attribute needs a
    /// fallback to the name. All (-1) sits below Normal (0).
    /// </summary>
    public enum DentalConditionTypes
    {
        All = -1,
        Normal = 0,
        Juvenile = 1,
        Missing = 2,
        Impacted = 3,
        Denture = 4,
        Partial = 5,
        Implant = 6,
        RotatedCw = 7,
        RotatedCcw = 8,
        [Description("Tipped Lingual")]
        Tipped_Lingual = 9,
        [Description("Tipped Facial")]
        Tipped_Facial = 10,
        [Description("Drifted Mesial")]
        Drifted_Mesial = 11,
        [Description("Drifted Distal")]
        Drifted_Distal = 12,
        [Description("Supra Erupt")]
        Supra_Erupt = 13,
        Decayed = 14,
        Restored = 15,
        Defective = 16,
        [Description("Missing Areac")]
        Missing_Areac = 17,
        Hemisect = 18,
        Endodont = 19,
        Faceted = 20,
        Cracked = 21,
        Chipped = 22,
        [Description("Under Cont")]
        Under_Cont = 23,
        [Description("Over Cont")]
        Over_Cont = 24,
        Overhang = 25,
        Abfract = 26,
        Lesion = 27,
        Calculus = 28,
        Plaque = 29,
        Crown = 30,
        Bridge = 31,
        Clean = 32,
        Perio = 33,
        Diag = 34,
        Misc = 35,
        OpenCont = 36,
        [Description("Implant Post")]
        Implant_Post = 37,
        [Description("Crown Def")]
        Crown_Def = 38,
        [Description("Whole Decay")]
        Whole_Decay = 39,
        [Description("Incip Decay")]
        Incip_Decay = 40,
        [Description("Curr Restored")]
        Curr_Restored = 41,
        [Description("Sub Erupt")]
        Sub_Erupt = 42,
        [Description("Surf Impact")]
        Surf_Impact = 43,
        Pontic = 44,
        [Description("Bridge Abut")]
        Bridge_Abut = 45,
        Adult = 46,
        [Description("Juvenile All")]
        Juvenile_All = 47,
        Watch = 48,
        Sealant = 49,
        [Description("Tipped None")]
        Tipped_None = 50,
        [Description("Erupted Normal")]
        Erupted_Normal = 51,
        [Description("Rotated None")]
        Rotated_None = 52,
        [Description("Drifted None")]
        Drifted_None=53,
        Inlay=54,
        Onlay=55,
        Pin=56,
        Post=57,
        Veneer=58,
        [Description("Root Canal")]
        Root_Canal=59,
        Apicoectomy=60,
        [Description("Gingival Decay")]
        Gingival_Decay=61,
        [Description("Crown 34")]
        Crown_34=62,
        [Description("Bridge Maryland Abutment")]
        Bridge_Maryland_Abutment=63
    }

    /// <summary>
    /// Description gives the label shown for each qualifier, with Not_Set at 0 as the default
    /// value.
    /// </summary>
    public enum DiagnosisCodeListQualifier
    {
        [Description("Not Set")]
        Not_Set = 0,
        [Description("ICD-9-CM (B)")]
        B = 1,
        [Description("ICD-10-CM (AB)")]
        AB = 2
    }
    /// <summary>
    /// Values 0–9 line up with the ten-thousands digit of most CodeSubGroupTypes values. For
    /// example, Root_Canal_Therapy is 33000, and 33000 / 10000 = 3, which is Endodontic.
    /// </summary>
    public enum CodeGroupTypes
    {
        [Description("None")]
        None=-1,
        [Description("Diagnostic")]
        Diagnostic=0,
        [Description("Preventive")]
        Preventive=1,
        [Description("Restorative")]
        Restorative=2,
        [Description("Endodontic")]
        Endodontic=3,
        [Description("Periodontic")]
        Periodontic=4,
        [Description("Prosthodontics Removable")]
        Prosthodontics_Removable=5,
        [Description("Prosthodontics Fixed")]
        Prosthodontics_Fixed=6,
        [Description("Oral/Maxillofacial Surgery")]
        Oral_Maxillofacial_Surgery=7,
        [Description("Orthodontic")]
        Orthodontic=8,
        [Description("Adjunctive General")]
        Adjunctive_General=9
    }

    /// <summary>
    /// Initial is an alias of Invite, so both mean 0. Value 4 is skipped between Connect (3) and
    /// Reimburse (5).
    /// </summary>
    public enum CodeSendReason
    {
        Invite = 0,
        ResendPassword = 1,
        ShareInviteCombo = 2,
        Connect = 3,
        Initial = Invite,
        Reimburse = 5,
        ResendInvitationSameDay = 6,
    }

    /// <summary>
    /// Values 100–111 form one block, and the thousands values form a second block. In the second
    /// block, integer division by 10000 gives a CodeGroupTypes number whose description matches the
    /// sub-group: 1000–5000 give 0 Diagnostic, 11000–16000 give 1 Preventive, and 92000 gives 9
    /// Adjunctive General. Integrated_Implant (40000) also lands on 4 Periodontic. The 100–111
    /// block does not follow that rule, since 100 / 10000 is 0 for all of them.
    /// </summary>
    public enum CodeSubGroupTypes
    {
        [Description("None")]
        None=-1,
        [Description("Diagnostic Treatment")]
        Diagnostic_Treatment=100,
        [Description("Radiographs/Diagnostic Imaging (X-Rays)")]
        Radiographs_Diagnostic_Imaging=101,
        [Description("Tests and Examination")]
        Tests_and_Examinations=102,
        [Description("Preventative Services")]
        Preventative_Services=103,
        [Description("Restorative Treatment")]
        Restorative_Treatment=104,
        [Description("Crowns")]
        Crowns=105,
        [Description("Endodontics")]
        Endodontics=106,
        [Description("Periodontics")]
        Periodontics=107,
        [Description("Removable Prosthodontics")]
        Removable_Prosthodontics=108,
        [Description("Crowns/Fixed Bridges")]
        Crowns_Fixed_Bridges=109,
        [Description("Oral Surgery")]
        Oral_Surgery=110,
        [Description("Adjunctive General Services")]
        Adjunctive_General_Services=111,
        [Description("Oral Examinations")]
        Oral_Examinations=1000,
        [Description("Radiographs")]
        Radiographs=2000,
        [Description("Surgical Template")]
        Surgical_Template=3000,
        [Description("Tests and Laboratory Examinations")]
        Tests_and_Laboratory_Examinations=4000,
        [Description("Case Presentation/Treatment Planning")]
        Case_Presentation_Treatment_Planning=5000,
        [Description("Preventative Recall Packages")]
        Preventative_Recall_Packages=11000,
        [Description("Fluoride Treatments")]
        Fluoride_Treatments=12000,
        [Description("Other Preventative Services")]
        Other_Preventative_Services=13000,
        [Description("Control of Oral Habits")]
        Control_Oral_Habits=14000,
        [Description("Space Maintainers")]
        Space_Maintainers=15000,
        [Description("Modifications")]
        Modifications=16000,
        [Description("Caries, Trauma and Pain Control")]
        Caries_Trauma_Pain_Control=20000,
        [Description("Amalgam Restorations")]
        Amalgam_Restorations=21000,
        [Description("Full Coverage Prefabricated Restoration")]
        Full_Coverage_Prefabricated_Restoration=22000,
        [Description("Tooth Colored Restorations")]
        Tooth_Colored_Restorations=23000,
        [Description("Gold Foil Restorations")]
        Gold_Foil_Restorations=24000,
        [Description("Inlays Restorations")]
        Inlays_Restorations=25000,
        [Description("Onlay Restoration")]
        Onlay_Restorations=25500,
        [Description("Pins")]
        Pins=25600,
        [Description("Posts")]
        Posts=25700,
        [Description("Mesostructures")]
        Mesostructures=26000,
        [Description("Single Unit Crowns")]
        Single_Unit_Crowns=27000,
        [Description("Overdentures Restorative Procedures")]
        Overdentures_Restorative_Procedures=28000,
        [Description("Other Restorative Procedures")]
        Other_Restorative_Procedures=29000,
        [Description("Treatment of Pulp Chamber")]
        Treatment_Pulp_Chamber=32000,
        [Description("Root Canal Therapy")]
        Root_Canal_Therapy=33000,
        [Description("Periapical Services")]
        Periapical_Services=34000,
        [Description("Miscellaneous Endodontic Procedures")]
        Miscellaneous_Endodontic_Procedures=39000,
        [Description("Integrated Implant")]
        Integrated_Implant=40000,
        [Description("Non Surgical Periodontal Services")]
        Non_Surgical_Periodontal_Services=41000,
        [Description("Surgical Periodontal Services")]
        Surgical_Periodontal_Services=42000,
        [Description("Adjunctive Periodonal Procedures")]
        Adjunctive_Periodonal_Procedures=43000,
        [Description("Miscellaneous Periodontal Services")]
        Miscellaneous_Periodontal_Services=49000,
        [Description("Complete Dentures")]
        Complete_Dentures=51000,
        [Description("Acrylic Partial Dentures")]
        Acrylic_Partial_Dentures=52000,
        [Description("Cast with Acrylic Base Partial Dentures")]
        Cast_Acrylic_Partial_Dentures=53000,
        [Description("Adjustments Dentures ")]
        Adjustments_Dentures=54000,
        [Description("Repairs/Additions Dentures")]
        Repairs_Additions_Dentures=55000,
        [Description("Relining and Rebasing Duplication Dentures")]
        Relining_Rebasing_Duplication_Dentures=56000,
        [Description("Maxillofacial Prosthesis")]
        Maxillofacial_Prosthesis=57000,
        [Description("Removable Partial Denture")]
        Removable_Partial_Denture=58000,
        [Description("Bridge Pontics")]
        Bridge_Pontics=62000,
        [Description("Recontouring of Retainers/Pontics")]
        Recontouring_Retainers_Pontics=63000,
        [Description("Master Cast Techniques")]
        Master_Cast_Techniques=64000,
        [Description("Repairs")]
        Repairs=66000,
        [Description("Fixed Bridge Retainers")]
        Fixed_Bridge_Retainers=67000,
        [Description("Other Fixed Prosthetics")]
        Other_Fixed_Prosthetics=69000,
        [Description("Erupted Teeth Removals")]
        Erupted_Teeth_Removals=71000,
        [Description("Surgical Removals")]
        Surgical_Removals=72000,
        [Description("Remodelling and Recontouring Oral Tissues")]
        Remodelling_Recontouring_Oral_Tissues=73000,
        [Description("Surgical Excision")]
        Surgical_Excision=74000,
        [Description("Surgical Incisions")]
        Surgical_Incisions=75000,
        [Description("Treatment of Fractures")]
        Treatment_Fractures=76000,
        [Description("Treatment of Maxillofacial Deformities")]
        Treatment_Maxillofacial_Deformities=77000,
        [Description("Treatment of Temporomandibular Joint Dysfunctions")]
        Treatment_emporomandibular_Joint_Dysfunctions=78000,
        [Description("Other Oral Surgery Procedures")]
        Other_Oral_Surgery_Procedures=79000,
        [Description("Miscellaneous Orthodontic Services")]
        Miscellaneous_Orthodontic_Services=80000,
        [Description("Active Appliances")]
        Active_Appliances=81000,
        [Description("Orthodontic Retaining Appliances")]
        Orthodontic_Retaining_Appliances=83000,
        [Description("Fixed Permanent Dentition")]
        Fixed_Permanent_Dentition=84000,
        [Description("Fixed Mixed Dentition")]
        Fixed_Mixed_Dentition=85000,
        [Description("Fixed Primary Dentition")]
        Fixed_Primary_Dentition=86000,
        [Description("Removable Permanent Dentition")]
        Removable_Permanent_Dentition=87000,
        [Description("Removable Mixed Dentition")]
        Removable_Mixed_Dentition=88000,
        [Description("Removable Primary Dentition ")]
        Removable_Primary_Dentition=89000,
        [Description("Unclassified Treatments")]
        Unclassified_Treatments=91000,
        [Description("Anesthesia")]
        Anesthesia=92000,
        [Description("Professional Consultations")]
        Professional_Consultations=93000,
        [Description("Professional Visits")]
        Professional_Visits=94000,
        [Description("Forensic Dental Services")]
        Forensic_Dental_Services=95000,
        [Description("Dispensing Drugs/Medication")]
        Dispensing_Drugs_Medication=96000,
        [Description("Bleaching Vital")]
        Bleaching_Vital=97000,
        [Description("Counselling")]
        Counselling=98000,
        [Description("Laboratory and Expense Procedures")]
        Laboratory_Expense_Procedures=99000
    }

    /// <summary>
    /// All is 3, a separate value, and is not formed from Adult (1) and Juvenile (2) by any flag
    /// operation, since the enum is not marked Flags.
    /// </summary>
    public enum DentitionType
    {
        None = 0,
        Adult = 1,
        Juvenile = 2,
        All = 3
    }

    public enum DoctorTypes
    {
        All = -1,
        NotSet = 0,
        Dentist = 1,
        MD = 2,
        Specialist = 3
    }

    /// <summary>
    /// Numbering runs 0 to 6 with no gaps; None is the zero default.
    /// </summary>
    public enum ClientType
    {
        None = 0,
        Regular = 1,
        Student = 2,
        Retired = 3,
        Professional = 4,
        Child = 5,
        Virtual = 6,
    }

    public enum ClientObjectLinkTypes
    {
        NotSet = 0,
        ImageFolder = 1
    }

    public enum ClientSessionTypes
    {
        NotSet = 0,
        Dental = 1,
    }

    /// <summary>
    /// No explicit values are given, so Out is 0 and GoingOut is 5. GoingOut has no Description,
    /// unlike the others, so a description lookup on it finds no attribute.
    /// </summary>
    public enum ClientCurrentStatus
    {
        [Description("Not Arrived")]
        Out,
        [Description("Waiting")]
        Waiting,
        [Description("Seated")]
        Seated,
        [Description("At Reception")]
        Reception,
        [Description("Seated For Another Appointment")]
        SeatedForAnotherAppointment,
        GoingOut,
    }

    /// <summary>
    /// The only member, None, takes the implicit value 0.
    /// </summary>
    public enum ClientListerSortType
    {
        None

    }

    public enum ClientCallTransactionTypes
    {
        NotSet = 0,
        AppointmentReminder = 1,
        Confirmation = 2,
        OneTripleEight = 3
    }

    public enum ClientCallReferenceType
    {
        NotSet = 0,
        Appointment = 1
    }

    /// <summary>
    /// DND (3) equals DND_Important (1) combined with DND_UnImportant (2) bitwise. Because the enum
    /// is not marked Flags, ToString on 3 gives "DND" rather than a list of both. Each value is a
    /// distinct setting rather than a set of bits to test.
    /// </summary>
    public enum CommunicationStatusTypes
    {
        [Description("All")]
        All = -1,
        [Description("Not Set")]
        Not_Set = 0,
        [Description("No Auto-Reminders")]
        DND_Important = 1,
        [Description("No Promotions/Newsletters")]
        DND_UnImportant = 2,
        [Description("No Correspondance")]
        DND = 3,
    }

    /// <summary>
    /// Value 3 is skipped between Invited (2) and ForgotPassword (4), so casting 3 gives an unnamed
    /// status.
    /// </summary>
    public enum ConnectStatusTypes
    {
	    All = -1,
        Not_Set = 0,
        Active = 1,
        Invited = 2,
        ForgotPassword = 4,
        InProgress = 5
    }

    /// <summary>
    /// None is -1, so a zero-initialised value reads as SharedPresentation, not None. Numbers 21,
    /// 22, 25 and 28–30 have no member. Only the eConsult members carry a Description.
    /// </summary>
    public enum ConnectNotifyReason
    {
        None = -1,
        SharedPresentation = 0,
        SharedForm = 1,
        SharedImage = 2,
        SuggestAppointment = 3,
        ConfirmAppointment = 4,
        ConversationMessage = 5,
        ReferralPending = 6,
        ReferralActive = 7,
        ReferralComplete = 8,
        SharedDocument = 9,
        Survey = 10,
        SmartForm = 11,
        [Description("Create eConsult")]
        CreateeConsult = 12,
        [Description("Update eConsult")]
        UpdateeConsult = 13,
        [Description("Delete eConsult")]
        DeleteeConsult = 14,
        EhfileInvitation = 15,
        Collab = 16,
        CollabDelete = 17,
        CollabShare = 18,
        CollabShareDelete = 19,
        CollabShareUpdate = 20,
        Message = 23,
        MessageNotify = 24,
        Referral = 26,
        ReferralUpdate = 27,
        Share = 31,
        ShareDelete = 32,
        ShareUpdate = 33,
        TxnReviewCreate = 34,
        TxnReviewResult = 35,
        TxnReviewUpdate = 36,
    }

    /// <summary>
    /// Numbering runs from -1 to 42 without gaps. It then jumps to Connect (44) and Milestone (48),
    /// so 43 and 45–47 have no member.
    /// </summary>
    public enum ConnectItemTypes
    {
        All = -1,
        Not_Set = 0,
        Org_Info = 1,
        Off_Info = 2,
        User_Info = 3,
        Weblink = 4,
        Presentation = 5,
        SmartForm = 6,
        CompletedForm = 7,
        ClientImage = 8,
        Referral = 9,
        Office_Hours = 10,
        Highlighted_Users = 11,
        Laboratory_Client = 12,
        Insruance_Path = 13,
        Fee_Guide = 14,
        HowToVideos = 15,
        SurveyCodes = 16,
        eConsult = 17,
        GoToMeetingUsers = 18,
        AdminEmail = 19,
        SpeakerId = 20,
        ParkingLot = 21,
        Lockers = 22,
        Assignment = 23,
        Announcement = 24,
        Mails = 25,
        StudentAssignment = 26,
        CourseDocument = 27,
        StudentAdmission = 28,
        Accommodation = 29,
        MedicalAlert = 30,
        Attendance = 31,
        StudentDocument = 32,
        AssessmentEvent = 33,
        CourseDocExtra = 34,
        StickyNote = 35,
        HtmlPage = 36,
        TreatmentTypeMessage = 37,
        PartTimeStudent=38,
        BReferor = 39,
        BReview = 40,
        Card_Video_Report_PhotoBook_Url = 41,
        Class = 42,
        Connect = 44,
        Milestone = 48,
    }

    /// <summary>
    /// Both (3) equals Mobile (1) plus Email (2). EmailAndSms and SmsEmail are aliases of Both, Sms
    /// and SmsOnly are aliases of Mobile, and Undefined is an alias of None. ToString on 1 may
    /// therefore print any of Mobile, Sms or SmsOnly. Comparing by value is the reliable way to
    /// test a preference.
    /// </summary>
    public enum ConnectNotifyPreference
    {
        None = 0,
        Mobile = 1,
        Email = 2,
        Both = 3,
        EmailAndSms = Both,
        Sms = Mobile,
        SmsEmail = Both,
        SmsOnly = Mobile,
        Undefined = None,
    }

    public enum ComponentItemButtontype
    {
        None = 0,
        TipoftheDay = 1,
    }

    public enum ComponentItemLinktype
    {
        None = 0,
        ButtonType = 1,
    }

    /// <summary>
    /// The Description holds a short code for each item kind, such as "ct" for ComponentItemText.
    /// None (5) and ComponentItemClock (9) carry no code, so a code lookup on either finds no
    /// attribute. Mapping codes back to members needs every code to be distinct, which holds for
    /// the ones listed.
    /// </summary>
    public enum ComponentBaseItems
    {
        [Description("cb")]
        ComponentBase = 0,
        [Description("cl")]
        ComponentItemLink = 1,
        [Description("csr")]
        ComponentShapeItemRectangle = 2,
        [Description("ci")]
        ComponentItemImage = 3,
        [Description("ct")]
        ComponentItemText = 4,
        None = 5,
        [Description("cs")]
        ComponentScreen = 6,
        [Description("ceb")]
        ComponentItemEmailbox = 7,
        [Description("cis")]
        ComponentItemImageSlideShow = 8,
        ComponentItemClock = 9,
        [Description("cr")]
        ComponentItemRegion = 10,
        [Description("cse")]
        ComponentItemSelection = 11,
        [Description("cdr")]
        ComponentItemDaysRemaining = 12,
        [Description("cir")]
        ComponentItemRandomImage = 13,
        [Description("cib")]
        ComponentItemButton = 14
    }

    public enum DashboardMode
    {
        Edit = 0,
        View = 1
    }

    /// <summary>
    /// Not_Set (0) is the default, and Individual and Family are the two real choices.
    /// </summary>
    public enum DeductiblePerTypes
    {
        Not_Set = 0,
        Individual = 1,
        Family = 2
    }

    /// <summary>
    /// Starts at 1, so default(ConcentrationTypes) is 0 and names no concentration form.
    /// </summary>
    public enum ConcentrationTypes
    {
        MassPerVolPercentage = 1,
        MassPerVol_mg_mL = 2,
        PartsPer = 3
    }

    /// <summary>
    /// The kind of a document sent to the patient portal.
    /// </summary>
    public enum DocTypes
    {
        /// <summary>
        /// Document is the only member and has the implicit value 0, so every zero-initialised
        /// field of this type reads as Document.
        /// </summary>
        Document,
    }

    /// <summary>
    /// Whether the doctor has completed the notes of an appointment; stored as a number. No
    /// member is named in the code.
    /// </summary>
    public enum DrHasCompletedNotes
    {
    }
}
