/*
 * Declares the numeric codes used for accidents, logged actions, alerts, anchors, appointments,
 * dental areas, body records, broadcasts and related settings. Most members carry explicit
 * numbers. The serializers in this document write enums as their numbers, so renumbering a member
 * changes how existing data reads back. ActionTypes gives many numbers a second or third name by
 * assigning one member to another, which also leaves unused values in its numbering.
 */
using System.ComponentModel;

using BLUE.Global.Abstract;

namespace BLUE.Abstract
{
  /// <summary>
  /// The Description texts can be read through DescriptionAttribute by reflection for display,
  /// while the member names themselves use underscores.
  /// </summary>
  public enum AccidentType
  {
    [Description("Not Set")]
    Not_Set = 0,
    [Description("Occupational injury")]
    Occupational = 1,
    [Description("Auto accident")]
    Auto = 2,
    [Description("Other accident")]
    Other = 3
  }

  /// <summary>
  /// Values 0 to 112 run without gaps. After that, members assigned another member share its
  /// number, and some numbers are skipped, so values such as 113, 131 and 145 are unused.
  /// </summary>
  public enum ActionTypes
  {
    None = 0,
    Shown_Presentation = 1,
    Shown_Series = 2,
    Shown_Scene = 3,
    Patient_Created = 4,
    Patient_Updated = 5,
    Alert_Added = 6,
    Alert_Updated = 7,
    Contact_Added = 8,
    Contact_Updated = 9,
    Location_Added = 10,
    Location_Updated = 11,
    Image_Added = 12,
    Image_Updated = 13,
    Note_Added = 14,
    Note_Updated = 15,
    Patient_Viewed = 16,
    Layout_Added = 17,
    Layout_Updated = 18,
    Layout_Image_Added_To = 19,
    Form_Added = 20,
    Form_Updated = 21,
    Office_New_Assignment = 22,
    Office_Update_Assignment = 23,
    Office_Unassigned = 24,
    Office_Set_Default = 25,
    Status_Changed = 26,
    Linked_To = 27,
    UnLinked_From = 28,
    Profile_Picture_Updated = 29,
    Anesthetics_Administrated = 30,
    Anesthetics_Updated = 31,
    Patient_Session_Opened = 32,
    Patient_Session_Altered = 33,
    Patient_Session_Closed = 34,
    Email_Sent = 35,
    Email_Viewed = 36,
    Height_Measured = 37,
    Weight_Measured = 38,
    Waist_Circumference_Measured = 39,
    Blood_Type_Recorded = 40,
    Eye_Color_Recorded = 41,
    Skin_Tone_Recorded = 42,
    Hair_Color_Recorded = 43,
    Call_Trax_Added = 44,
    Call_Trax_Updated = 45,
    Client_Logged_In = 46,
    Blood_Pressure_Recorded = 47,
    Heart_Beat_Recorded = 48,
    Sleep_Hours_Recorded = 49,
    Patient_Medication = 50,
    Medication_Added = 51,
    Prescription_Locked = 52,
    Prescription_UnLocked = 53,
    Prescription_Picked_Up = 54,
    Image_Category_Changed = 55,
    Current_Status_Changed = 56,
    Filling_Performed = 57,
    Filling_Updated = 58,
    Service_Bill_Created = 59,
    Service_Bill_Updated = 60,
    Patient_Appointment_Advised = 61,
    Patient_Appointment_Booked = 62,
    Patient_Medical_History_Added = 63,
    Patient_Medical_History_Updated = 64,
    Patient_Insurance_Note_Added = 65,
    Patient_Insurance_Note_Updated = 66,
    Patient_Referral_Note_Added = 67,
    Patient_Referral_Note_Updated = 68,
    Patient_Signature_Obtained = 69,
    Patient_Signature_Updated = 70,
    User_Signature_Obtained = 71,
    User_Signature_Updated = 72,
    Patient_Staff_Note_Added = 73,
    Patient_Staff_Note_Updated = 74,
    Patient_History_Printed = 75,
    Patient_Image_Printed = 76,
    Patient_Image_Edited = 77,
    Patient_Seen = 78,
    Provider_Added = 79,
    Provider_Removed = 80,
    Layout_Printed = 81,
    Form_Printed = 82,
    Presentation_Printed = 83,
    Treatment_Plan_Added = 84,
    Initial_State_Added = 85,
    Administrative_Form_Filled_Out = 86,
    Administrative_Form_Updated = 87,
    Administrative_Form_Printed = 88,
    Administrative_Image_Imported = 89,
    Administrative_Image_Edited = 90,
    Administrative_Image_Printed = 91,
    Shared_On_Connect = 92,
    UnShared_From_Connect = 93,
    Message_To_Patient = 94,
    Message_From_Patient = 95,
    Patient_Invited_To_Join_Connect = 96,
    Patient_Joined_Connect = 97,
    Patient_Viewed_Shared_Material = 98,
    Treatment_Performed = 99,
    Current_State_Charted = 100,
    Perio_Charted = 101,
    Patient_Claim_Printed = 102,
    Patient_Claim_Sent = 103,
    Patient_Invoice_Saved = 104,
    Patient_Payment_Saved = 105,
    Patient_Financial_Print = 106,
    Patient_Invoice_Edited = 107,
    Patient_Payment_Edited = 108,
    eConsult_Launched = 109,
    ALERT_CLOSED = 110,
    ALERT_OPEN = 111,
    ANALYSIS_ADDED = 112,
    /// <summary>
    /// Equals Anesthetics_Administrated (30). When several names share a value, Enum.ToString
    /// returns one of them and which one is not specified, so compare values, not names.
    /// </summary>
    ANESTHETICS_CREATED = Anesthetics_Administrated,
    ANESTHETICS_UPDATED = Anesthetics_Updated,
    APPOINTMENT_ADDED = 114,
    APPOINTMENT_MODIFIED = 115,
    ASSINATURE_ADDED = 116,
    ASSINATURE_DELETED = 117,
    ASSINATURE_SENDED = 118,
    ASSINATURE_UPDATED = 119,
    /// <summary>
    /// Anesthetics is a distinct value, 120, not an alias of 30. Medications further down is the
    /// alias of 30.
    /// </summary>
    Anesthetics = 120,
    ApplicationClosed = 121,
    BROADCAST_ANNONCEMENT_READ = 122,
    BROADCAST_ANNONCEMENT_SENT = 123,
    BROADCAST_EMAIL_READ = 124,
    BROADCAST_EMAIL_SENT = 125,
    BROADCAST_SMS_READ = 126,
    BROADCAST_SMS_REPLY = 127,
    BROADCAST_SMS_SENT = 128,
    BrochureSent = 129,
    CLIENT_BILL_CLOSE = 130,
    CLIENT_BILL_CREATE = Service_Bill_Created,
    CLIENT_BODY_COMP_ADD = 132,
    CLIENT_BODY_COMP_DELETE = 133,
    CLIENT_BODY_COMP_EDIT = 134,
    CLIENT_BODY_COMP_GOAL_ADD = 135,
    CLIENT_BODY_COMP_GOAL_DELETE = 136,
    CLIENT_BODY_COMP_GOAL_EDIT = 137,
    CLIENT_BODY_COMP_GOAL_SUCCESS = 138,
    CLIENT_BODY_COMP_MEASURE_ADD = 139,
    CLIENT_BODY_COMP_MEASURE_DELETE = 140,
    CLIENT_BODY_COMP_MEASURE_EDIT = 141,
    CLIENT_CALL_IN = 142,
    CLIENT_CALL_OUT = 143,
    CLIENT_ID_UPDATED = 144,
    CLIENT_MAIL_CREATED = Email_Sent,
    CLIENT_MAIL_DELETED = 146,
    CLIENT_MEDS_CREATE = Patient_Medication,
    CLIENT_MEDS_ITEM_AGREE = 148,
    CLIENT_MEDS_ITEM_NEW = Medication_Added,
    CLIENT_MEDS_ITEM_REMOVE = 150,
    CLIENT_MEDS_ITEM_UPDATE = 151,
    CLIENT_OFF_NEW_CLIENT = 152,
    CLOSE_CLIENT = 153,
    CLOSE_CLIENT_SESSION = 154,
    CLOSE_SESSION = 155,
    CONSENT_SENT = 156,
    /// <summary>
    /// Contact_Added (8) carries three names: itself, CONTACT_CREATED and ClientContactCreated.
    /// </summary>
    CONTACT_CREATED = Contact_Added,
    CONTACT_UPDATED = Contact_Updated,
    ChangeClientCurrentStatus = Current_Status_Changed,
    ChangeClientPicture = Profile_Picture_Updated,
    ChangeClientStatus = Status_Changed,
    ClaimTransactionUpdated = 161,
    ClientAddictionTypesUpdated = 162,
    ClientAddictionUpdated = 163,
    ClientAlertCreated = Alert_Added,
    ClientAlertUpdated = Alert_Updated,
    ClientApplyCorrespondence = 166,
    ClientBodyRecordsEmailed = 167,
    ClientBodyRecordsPrinted = 168,
    ClientCallEmailResent = 169,
    ClientCallEmailSent = 170,
    ClientClosedLayout = 171,
    ClientClosedPresentation = 172,
    ClientClosedSeries = 173,
    ClientContactCreated = Contact_Added,
    ClientContactUpdated = Contact_Updated,
    ClientCreated = Patient_Created,
    ClientDiagnosisCreated = 177,
    ClientDiagnosisDeleted = 178,
    ClientDiagnosisUpdated = 179,
    ClientLocationCreated = Location_Added,
    ClientLocationUpdated = Location_Updated,
    /// <summary>
    /// ClientMedsCreatedMed, CLIENT_MEDS_ITEM_NEW and Medication_Added all equal 51, while
    /// ClientMedsItemCreated below is a separate 184.
    /// </summary>
    ClientMedsCreatedMed = Medication_Added,
    ClientMedsDeleted = 183,
    ClientMedsItemCreated = 184,
    ClientMedsItemDeleted = 185,
    ClientMedsItemUpdated = 186,
    ClientMedsUpdatedStatus = 187,
    ClientNoteCreated = Note_Added,
    ClientNoteUpdated = Note_Updated,
    ClientOpenLayout = 190,
    ClientOpenPresentation = 191,
    ClientOpenSeries = 192,
    ClientPrintPresentation = 193,
    ClientPrintSeries = 194,
    ClientPrintedLayout = Layout_Printed,
    ClientRecord = 196,
    ClientRecordTreatmentPlanOnImage = 197,
    ClientRecordTreatmentProcOnImage = 198,
    ClientSignitureCreated = 199,
    ClientSignitureRequestCreated = 200,
    ClientSignitureRequestResent = 201,
    ClientSignitureViewedByClient = 202,
    ClientUpdated = Patient_Updated,
    ClientVitalsCreated = 204,
    ClientVitalsDeleted = 205,
    ClientVitalsUpdated = 206,
    ClinicalNote = 207,
    ClinicalNoteComplete = 208,
    ConnectCodeSentSMS = Patient_Invited_To_Join_Connect,
    ConnectItemChanged = 210,
    ConnectItemCreated = 211,
    ConnectItemDeleted = 212,
    /// <summary>
    /// Equals Prescription_Picked_Up (54).
    /// </summary>
    DisptenseMeds = Prescription_Picked_Up,
    EOB = 214,
    EOP = 215,
    ETWiseUpdated_PortfolioImageCatId = Image_Category_Changed,
    Email = 217,
    EmailCancelled = 218,
    EventAppointmentCreated = 219,
    EventNoteCreated = 220,
    FILLING_CREATED = Filling_Performed,
    FILLING_UPDATED = Filling_Updated,
    FaxSent = 222,
    /// <summary>
    /// Filling and FILLING_CREATED both equal Filling_Performed (57).
    /// </summary>
    Filling = Filling_Performed,
    FillingDeleted = 224,
    FillingNote = 225,
    FillingNoteComplete = 226,
    FillingPrinted = 227,
    FormAddedToBriefcase = 228,
    FormCompleted = 229,
    FormCreated = Form_Added,
    FormDeleted = 231,
    FormPageCompleted = 232,
    FormPrinted = Form_Printed,
    FormUpdated = Form_Updated,
    IMAGE_ADD_DIGNOSTIC = 233,
    IMAGE_CREATED = Image_Added,
    IMAGE_DELETED = 235,
    IMAGE_DELETE_DIGNOSTIC = 236,
    IMAGE_EDIT_DIGNOSTIC = 237,
    IMAGE_SAVED_PREVIEW = 238,
    IMAGE_UPDATED = Image_Updated,
    INFORMS_ACTIVATED = 239,
    INFORMS_COMPLETED = 240,
    INFORMS_DELETED = 241,
    INFORMS_DISABLED = 242,
    INFORMS_SIGNED = 243,
    INFORMS_TEMPLATE_CREATED = 244,
    INSURANCE_CLAIM_TRANSACTION = 245,
    IPCheckOutComplete = 246,
    IPCheckOutNote = 247,
    IPPreOpComplete = 248,
    IPPreOpNote = 249,
    ImageAddedToBriefcase = 250,
    /// <summary>
    /// Aliases IMAGE_DELETED (235), a member of the later block rather than of the first 0 to 112
    /// run.
    /// </summary>
    ImageDeleted = IMAGE_DELETED,
    ImagePrinted = 251,
    ImageRxLayoutPrinted = 252,
    ImageRxViewed = 253,
    ImageTagged = 254,
    ImageTaggedWithForm = 255,
    ImageToothChartViewed = 256,
    ItemCreate = 257,
    ItemCreate1 = 258,
    LAYOUT_CREATED = Layout_Added,
    LAYOUT_UPDATED = Layout_Updated,
    LOCATION_CREATED = Location_Added,
    LOCATION_UPDATED = Location_Updated,
    LOG_OFF = 261,
    LayoutOpenLayout = 262,
    LayoutOpenScene = 263,
    LayoutOpenSeries = 264,
    LayoutScene = 265,
    MERGE_CLIENT = 266,
    MESSAGE_READ = 267,
    MESSAGE_REPLIED = 268,
    MESSAGE_REPLY_SENT = 269,
    MESSAGE_SENT = 270,
    MagLinkOpened = Email_Viewed,
    MagLinkSent = Email_Sent,
    Mailed = 273,
    /// <summary>
    /// Medications equals Anesthetics_Administrated (30), not Medication_Added (51).
    /// </summary>
    Medications = Anesthetics_Administrated,
    NOTE_CREATED = Note_Added,
    NOTE_DELETED = 276,
    NOTE_STAR_UPDATED = 277,
    NOTE_UPDATED = Note_Updated,
    NextAppointment = Patient_Appointment_Advised,
    NextAppointmentCompleted = 279,
    NoteSeatDelete = 280,
    NoteSeatPrint = 281,
    NoteToothBreakdownDelete = 282,
    NoteToothBreakdownPrint = 283,
    NoteToothProcedureDeleteCode = 284,
    NoteToothProcedurePrintCode = 285,
    OFFICE_CHANGE_LOCK_STATE = 286,
    OFFICE_CREATED = 287,
    OFFICE_DELETED = 288,
    OFFICE_FILLED = 289,
    OFFICE_SIGNED = 290,
    OFFICE_UN_DELETED = 291,
    OFFICE_UPDATED = 292,
    OPEN_CLIENT = Patient_Viewed,
    OPEN_PRESENTATION = Shown_Presentation,
    OPEN_SCENE = Shown_Scene,
    OPEN_SERIES = Shown_Series,
    OPEN_SESSION = Patient_Session_Opened,
    OPEN_VIRTUAL_PRESENTATION = 298,
    OfficeCreated = OFFICE_CREATED,
    OfficeDeleted = OFFICE_DELETED,
    OfficeRestored = 299,
    OfficeUpdated = OFFICE_UPDATED,
    PAYMENT_CREATED = 300,
    PAYMENT_LIQUIDATED = 301,
    PAYMENT_REVERSAL_INSERTED = 302,
    PAYMENT_REVERSAL_PERFORMED = 303,
    PEOPLELINK_ADDED = Provider_Added,
    PEOPLELINK_REMOVED = Provider_Removed,
    PatientNotificationSent = 306,
    PatientReported = 307,
    PaymentPendingProcessing = 308,
    PaymentProcessed = 309,
    /// <summary>
    /// PeopleLinkedWithClient and PEOPLELINK_ADDED both equal Provider_Added (79), and the two
    /// unlink names both equal 80.
    /// </summary>
    PeopleLinkedWithClient = Provider_Added,
    PeopleUnlinkedWithClient = Provider_Removed,
    PostOpDisprove = 312,
    PostOpProve = 313,
    PreOpDisprove = 314,
    PreOpProve = 315,
    PresentationRemovedFromBriefcase = 316,
    Printed = 317,
    SMSSent = 318,
    SMSSentCancelled = 319,
    STAR_CREATED = 320,
    STAR_UPDATED = 321,
    Sent = Email_Sent,
    SeriesRemovedFromBriefcase = 323,
    ServiceBillByInsuranceCreated = 324,
    ServiceBillInsuranceCreated = 325,
    ServiceBillItemPosted = 326,
    ServiceBillUpdated = Service_Bill_Updated,
    ServicePaymentByInsuranceDelete = 327,
    ServicePaymentByStatementDelete = 328,
    Signature_Customer_Initial = 329,
    Signature_Supervisor = 330,
    StartGoToMeeting = eConsult_Launched,
    TREATMENT_ACTION_REMOVED = 332,
    TREATMENT_ACTION_UPDATED = 333,
    TREATMENT_ADDED = 334,
    TREATMENT_SKELETAL_ACTION_ADDED = 335,
    TREATMENT_TOOTH_ACTION_ADDED = 336,
    TransactionAuthorized = 337,
    TransactionCaptured = 338,
    TreatmentPlanningMailResendEmail = 339,
    TreatmentPlanningMailResendSms = 340,
    TreatmentPlanningMailSent = 341,
    UPDATE_CLIENT = Patient_Updated,
    UserNotificationSent = 343,
    VIDEO_ADDED = 344,
    VIDEO_UPDATED = 345,
    /// <summary>
    /// VIEW equals Patient_Viewed (16) but Viewed equals Shown_Presentation (1), so the two similar
    /// names map to different values.
    /// </summary>
    VIEW = Patient_Viewed,
    Viewed = Shown_Presentation,
    /// <summary>
    /// 348 is the highest value, so a member appended without an explicit value would take 349.
    /// </summary>
    WebAppRated = 348,
  }

  /// <summary>
  /// Values run 0 to 14 without gaps. Other is 0, so a default or unset alert type reads as Other.
  /// </summary>
  public enum AlertType
  {
    Other = 0,
    Medical_Condition = 1,
    Health = 2,
    Behaviour = 3,
    Note = 4,
    Alergic_To_Medication = 5,
    On_Medication = 6,
    Allergy = 7,
    Medical_History = 8,
    Financial = 9,
    Special_Request = 10,
    MedProductExpiration = 11,
    MedProductLowSupply = 12,
    Medication = 13,
    Medication_Colonoscopy = 14,
  }

  /// <summary>
  /// A separate numbering from AlertType, and no mapping between the two is declared here.
  /// </summary>
  public enum AlertTypeGroups
  {
    None = 0,
    Medical = 1,
    Financial = 2,
    Other = 3,
    Special_Request = 4
  }

  /// <summary>
  /// Anchors start at Top (1) and go clockwise in eight steps to TopLeft (8), with None as 0.
  /// </summary>
  public enum AnchorType : int
  {
    None = 0,
    Top = 1,
    TopRight = 2,
    Right = 3,
    BottomRight = 4,
    Bottom = 5,
    BottomLeft = 6,
    Left = 7,
    TopLeft = 8
  }

  /// <summary>
  /// Icon is 0, which is also default(AnnotationType), so an unset value reads as Icon.
  /// </summary>
  public enum AnnotationType : int
  {
    Icon = 0,
  }

  public enum AppChangeType
  {
    Office = 0,
    Provider = 1,
    Calendar = 2,
    Time = 3,
    Status = 4,
    PreConfirmed = 5,
    Confirmed = 6,
    Reason = 7,
    Detail = 8,
    Note = 9,
    Created = 10,
    CancelNote = 11,
    eConsult = 12,
    TreatmentType = 13,
    /// <summary>
    /// A second name for Created (10), not a new value.
    /// </summary>
    NewAppointment = Created,
  }

  public enum AppDayViewMode
  {
    Scheduler = 0,
    ClientLister = 1,
    UncompletedAppointmentsLister = 2,
    ToolTip = 3,
    AppointmentsHistory = 4
  }

  public enum AppTextType
  {
    Name = 0,
    Time = 1,
    Status = 2,
    Reason = 3,
    Detail = 4,
    Notes = 5,
    ListerDate = 6
  }

  /// <summary>
  /// All is -1, below every real state (0 to 6), so it never equals one of them.
  /// </summary>
  public enum AppointmentsShowType
  {
    All = -1,
    Tentative = 0,
    Booked = 1,
    Previous = 2,
    Cancelled = 3,
    Uncompleted = 4,
    Todays_Booked = 5,
    No_Show = 6
  }

  /// <summary>
  /// All is 3, the bitwise OR of Upper (1) and Lower (2), although the enum has no Flags attribute.
  /// </summary>
  public enum ArchTypes
  {
    None = 0,
    Upper = 1,
    Lower = 2,
    All = 3
  }

  /// <summary>
  /// All (-1) and None (0) sit below the actual areas, which run 1 to 8.
  /// </summary>
  public enum AreaTypes
  {
    All = -1,
    None = 0,
    Crown_Surface = 1,
    Root = 2,
    Crown = 3,
    Whole_Tooth = 4,
    Sextant = 5,
    Quadrant = 6,
    Arch = 7,
    Whole_Mouth = 8
  }

  public enum AttachmentType : int
  {
    None = 0,
    Attacher = 1,
    Base = 2,
  }

  /// <summary>
  /// Plus types are 1 to 4 and minus types 5 to 8 in the same order A, B, AB, O, so adding 4 to a
  /// plus value gives its minus counterpart, e.g. A_Plus 1 gives A_Minus 5.
  /// </summary>
  public enum BloodTypes : int
  {
    NotSet = 0,
    A_Plus = 1,
    B_Plus = 2,
    AB_Plus = 3,
    O_Plus = 4,
    A_Minus = 5,
    B_Minus = 6,
    AB_Minus = 7,
    O_Minus = 8,
    Other = 9,
  }

  public enum BodyPart
  {
    None = 0,
    Gum = 1,
    Nerve = 2,
    Tooth = 3,
    Cheek = 4,
    Bone = 5,
    Lips = 6,
    Tongue = 7,
  }

  public enum BodyPartSide
  {
    None = 0,
    Buccal = 1,
    Lingual = 2,
    Mesial = 3,
    Distal = 4,
    Occlusal = 5
  }

  /// <summary>
  /// Each value other than None equals the ActionTypes member for recording it, e.g. Height 37
  /// matches Height_Measured 37 and Blood_Pressure 47 matches Blood_Pressure_Recorded 47. The
  /// numbers therefore jump from 43 to 47 here, as they do in ActionTypes.
  /// </summary>
  public enum BodyRecordType
  {
    None = 0,
    Height = 37,
    Weight = 38,
    Waist_Circumference = 39,
    Blood_Type = 40,
    Eye_Color = 41,
    Skin_Tone = 42,
    Hair_Color = 43,
    Blood_Pressure = 47,
    Heart_Beat = 48,
    Sleep_Hours = 49,
  }

  /// <summary>
  /// There is no member with value 0, so default(BroadContactType) matches no name.
  /// </summary>
  public enum BroadContactType
  {
    All = -1,
    Number = 1,
    Email = 2,
    Handle = 3
  }

  /// <summary>
  /// Values 27, 29, 33 and 34 are unassigned. All is -1 and NotSet is 0.
  /// </summary>
  public enum BroadcastItemTypes
  {
    All = -1,
    NotSet = 0,
    Message = 1,
    Administrative = 2,
    ConnectInvitationSent = 3,
    ConnectPasswordSet = 4,
    ConnectPasswordResetRequested = 5,
    MobileVerified = 6,
    EmailVerified = 7,
    ReferralSent = 8,
    ReferralAccepted = 9,
    ReferralCompleted = 10,
    ResourceShared = 11,
    AppointmentPreConfirmSent = 12,
    AppointmentConfirmSent = 13,
    BirthdayGreeting = 14,
    Subscribed = 15,
    Unsubscribed = 16,
    SurveySent = 17,
    SurveyCompleted = 18,
    SmartFormSent = 19,
    SmartFormCompleted = 20,
    SmartFormConfirmed = 21,
    MediaImageMessage = 22,
    eConsult = 23,
    QuestionnaireSent = 24,
    QuestionnaireCompleted = 25,
    EhfileInvitationSent = 26,
    ContactForDevice = 28,
    MessageByDropFolder = 30,
    MessageSingle = 31,
    Milestone = 32,
    TxnReviewCreate = 35,
    TxnReviewResult = 36,
    TxnReviewUpdate = 37,
  }

  /// <summary>
  /// Numbering starts at 1, so default(CDAnetFormatVersion), which is 0, matches no member.
  /// </summary>
  public enum CDAnetFormatVersion
  {
    Version_1 = 1,
    Version_2 = 2,
    Version_3 = 3,
    Version_4 = 4
  }

    /// <summary>
    /// The state of an appointment; stored as a number. No (0) filters on no state.
    /// </summary>
    public enum AppStatusType
    {
        /// <summary>
        /// No values are given explicitly, so No is 0 and the rest follow by one up to
        /// DoctorNotesComplete at 5. Inserting a member anywhere but the end shifts every later
        /// number.
        /// </summary>
        No,
        Open,
        Confirmed,
        Seated,
        Cancelled,
        DoctorNotesComplete,
    }

    /// <summary>
    /// The program itself, where it acts in place of a user.
    /// </summary>
    public enum AppInternalUser
    {
        /// <summary>
        /// -1 is also the default UserId in the Briefcase classes above, so an unset user id and
        /// this member share one value.
        /// </summary>
        System = -1,
    }

    /// <summary>
    /// Who asks for a client record, given where a user id is taken: PUBLIC is no user.
    /// </summary>
    public enum CallingForGet
    {
        /// <summary>
        /// PUBLIC is -1, the same number as AppInternalUser.System.
        /// </summary>
        PUBLIC = -1,
    }

    /// <summary>
    /// Why an appointment was cancelled; stored as a number. No member is named in the code.
    /// </summary>
    public enum CancellationReason
    {
    }
}
