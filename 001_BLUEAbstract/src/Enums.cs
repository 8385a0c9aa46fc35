using System.ComponentModel;

using BLUE.Global.Abstract;

namespace BLUE.Abstract
{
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
  /// These numbers are stored and exchanged as integers, so existing values must not be renumbered.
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
    /// <summary>
    /// Values 37 to 43 and 47 to 49 are reused by BodyRecordType, so the two enums must stay in
    /// step.
    /// </summary>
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
  }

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
    Special_Request = 10
  }

  public enum AlertTypeGroups
  {
    None = 0,
    Medical = 1,
    Financial = 2,
    Other = 3,
    Special_Request = 4
  }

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
    TreatmentType = 13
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
  /// All is -1 so it cannot clash with a real status, which starts at 0.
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

  public enum ArchTypes
  {
    None = 0,
    Upper = 1,
    Lower = 2,
    All = 3
  }

  /// <summary>
  /// All is -1 and None is 0; the other values run from the smallest area, the crown surface, up to
  /// the whole mouth.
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
  /// Each value equals the ActionTypes value that records it, for example Height 37 matches
  /// Height_Measured 37.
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
  /// All is -1, and no value is defined for 0.
  /// </summary>
  public enum BroadContactType
  {
    All = -1,
    Number = 1,
    Email = 2,
    Handle = 3
  }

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
  }

  public enum CDAnetFormatVersion
  {
    Version_1 = 1,
    Version_2 = 2,
    Version_3 = 3,
    Version_4 = 4
  }
}
