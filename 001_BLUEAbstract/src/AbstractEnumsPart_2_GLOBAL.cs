/*
 * Declares the shared enumerations of the BLUE.Abstract namespace: medication routes, schedule
 * modes and actions, payment codes, smart form items, dental specialties, tooth and treatment
 * descriptors, visual form and layout states, user levels and types, units, and X-ray device
 * settings. There is no logic here; each type only binds names to integer values, and many attach
 * display text through System.ComponentModel.Description attributes. A member without an explicit
 * value takes the previous value plus one, so inserting or reordering such a member shifts every
 * later number. ToothCategory and TreatmentView carry the Flags attribute and define bit values
 * that combine with bitwise OR.
 */
using System;

namespace BLUE.Abstract {
    /// <summary>
    /// Holds two sets of route names: mixed-case members numbered 1 to 36 and upper-case members
    /// numbered 37 to 89. A route that appears in both sets, such as Intravenous at 10 and
    /// INTRAVENOUS at 41, has two separate values, so a stored 10 never compares equal to 41.
    /// </summary>
    public enum RouteTypes
    {
        NotSet = 0,
        By_Mouth = 1,
        To_Eyes = 2,
        To_Skin = 3,
        To_Ears = 4,
        To_Nose = 5,
        Into_The_Muscle = 6,
        /// <summary>
        /// Injection (7) and INJECTION (38) differ only in letter case, so a name lookup that
        /// ignores case cannot tell which one is meant. The same holds for Intravenous/INTRAVENOUS,
        /// Rectal/RECTAL, Irrigation/IRRIGATION, Dental/DENTAL, Perfusion/PERFUSION,
        /// Epidural/EPIDURAL and Intrathecal/INTRATHECAL.
        /// </summary>
        Injection = 7,
        Inhaled = 8,
        To_Mucous_Membrane = 9,
        Intravenous = 10,
        Into_A_Joint = 11,
        To_Vagina = 12,
        Into_The_Skin = 13,
        Rectal = 14,
        Implant = 15,
        Under_The_Tongue = 16,
        Hemodialysis = 17,
        Epidural = 18,
        Into_An_Artery = 19,
        Into_The_Eye = 20,
        Into_The_Bladder = 21,
        Into_The_Uterus = 22,
        To_Tongue = 23,
        To_Urethra = 24,
        Into_The_Trachea = 25,
        To_Inner_Cheek = 26,
        Dental = 27,
        Into_The_Penis = 28,
        Into_The_Peritoneum = 29,
        Irrigation = 30,
        Intrathecal = 31,
        Into_The_Pleura = 32,
        In_Vitro = 33,
        Misc = 34,
        Perfusion = 35,
        Combination = 36,
        ORAL = 37,
        INJECTION = 38,
        TOPICAL = 39,
        INTRAMUSCULAR = 40,
        INTRAVENOUS = 41,
        IV_INFUSION = 42,
        INHALATION = 43,
        RECTAL = 44,
        OTIC = 45,
        IRRIGATION = 46,
        OPHTHALMIC = 47,
        TRANSMUCOSAL = 48,
        PERIODONTAL = 49,
        IM_SC = 50,
        ORAL_21 = 51,
        ORAL_28 = 52,
        SUBLINGUAL = 53,
        NASAL = 54,
        TRANSDERMAL = 55,
        SUBCUTANEOUS = 56,
        BUCCAL = 57,
        DENTAL = 58,
        IV_INFUSION_SC = 59,
        IM_IV_SC = 60,
        VAGINAL = 61,
        FOR_RX_COMPOUNDING = 62,
        N_A = 63,
        SPINAL = 64,
        INTRAOCULAR = 65,
        PERFUSION = 66,
        IM_IV = 67,
        INTRAUTERINE = 68,
        INTRATRACHEAL = 69,
        INTRAVESICAL = 70,
        URETHRAL = 71,
        INTRAPERITONEAL = 72,
        EPIDURAL = 73,
        INTRATHECAL = 74,
        ORAL_20 = 75,
        INTRALYMPHATIC = 76,
        INTRACRANIAL = 77,
        URETERAL = 78,
        IMPLANTATION = 79,
        IONTOPHORESIS = 80,
        INTRAVITREAL = 81,
        BUCCAL_SUBLINGUAL = 82,
        ENDOCERVICAL = 83,
        INTRAPLEURAL = 84,
        INTRA_ARTICULAR = 85,
        IV_SC = 86,
        INTRADERMAL = 87,
        CARDIAC = 88,
        BILIARY = 89,
        /// <summary>
        /// None is an alias of NotSet, so both names stand for 0. Turning 0 back into text can
        /// yield only one of the two names.
        /// </summary>
        None = NotSet,
    }; //RouteTypes



    /// <summary>
    /// Values are implicit, from DayModeOneProvider at 0 to EditUserScheduleMode at 6. The day,
    /// week and month modes come in pairs, with the one-provider mode on the even number and the
    /// all-providers mode on the odd number.
    /// </summary>
    public enum ScheduleMode
    {
        DayModeOneProvider,
        DayModeAllProviders,
        WeekModeOneProvider,
        WeekModeAllProviders,
        MonthModeOneProvider,
        MonthModeAllProviders,
        EditUserScheduleMode
    }; //ScheduleMode

    /// <summary>
    /// For setting day and week time of user schedule blocks 
    /// </summary>
    public enum ScheduleTypes
    {
        /// <summary>
        /// NotSet is 0, the value of a field that was never assigned. The other members count up to
        /// Standard at 5, which is the only one without Description text.
        /// </summary>
        [System.ComponentModel.Description("Not Set")]
        NotSet,
        [System.ComponentModel.Description("Weekly")]
        Weekly,
        [System.ComponentModel.Description("This Day Only")]
        DaySpecific,
        [System.ComponentModel.Description("Bi Weekly")]
        Bi_Weekly,
        /// <summary>
        /// Monthly carries the text "Every 4 Weeks", so its member name and its Description wording
        /// describe different intervals.
        /// </summary>
        [System.ComponentModel.Description("Every 4 Weeks")]
        Monthly,
        Standard,
    } //ScheduleTypes

    /// <summary>
    /// Implicit values run from None at 0 to MouseHover at 13. Appending a new action after
    /// MouseHover leaves all existing numbers unchanged.
    /// </summary>
    public enum SchedulerVisualAction
    {
        None,
        InsertUserSchedule,
        MoveUserSchedule,
        ResizeUserSchedule,
        InsertAppointment,
        MoveAppointment,
        ResizeAppointment,
        CopyAppoinment,
        CutAppoinment,
        ShowAppToolTip,
        DragDrop,
        MouseHoverResize,
        MouseHoverMove,
        MouseHover
    }; //SchedulerVisualAction

    /// <summary>
    /// Automatic is 0, so a SeriesPlayType that was never set reads as Automatic.
    /// </summary>
    public enum SeriesPlayType
    {
        Automatic,
        Manual
    }; //SeriesPlayType

    /// <summary>
    /// Used for the Coding of Invoice Payments
    /// Actually when adding new update the InvoiceManager Class
    /// </summary>
    public enum ServicePaymentGeneralTypes
    {
        /// <summary>
        /// Numbering starts at Cash = 1 and no member is 0. A default-initialised field of this
        /// type therefore holds an unnamed value, and Enum.IsDefined returns false for it.
        /// </summary>
        [System.ComponentModel.Description("Cash")]
        Cash = 1,
        [System.ComponentModel.Description("Cheque")]
        Cheque = 2,
        [System.ComponentModel.Description("Cheque-PD")]
        Cheque_PD = 3,
        [System.ComponentModel.Description("Cheque-Ins")]
        Cheque_Ins = 4,
        [System.ComponentModel.Description("VISA")]
        VISA = 5,
        [System.ComponentModel.Description("MasterCard")]
        MasterCard = 6,
        [System.ComponentModel.Description("AMEX")]
        AMEX = 7,
        [System.ComponentModel.Description("Debit Card")]
        Debit_Card = 8,
        [System.ComponentModel.Description("Corrected")]
        Corrected = 9,
        [System.ComponentModel.Description("Other")]
        Other = 10,
        [System.ComponentModel.Description("Adjustment")]
        Adjustment = 11,
        [System.ComponentModel.Description("Credit")]
        Credit = 12,
        [System.ComponentModel.Description("Carry Forward")]
        Carry_Forward = 13,
        [System.ComponentModel.Description("E Deposit")]
        E_Deposit = 14,
        [System.ComponentModel.Description("NSF")]
        NSF = 15,
        [System.ComponentModel.Description("Online")]
        Online = 16
        
    }
    /// <summary>
    /// All is -1 and lies outside the 1 to 7 range of the transaction kinds, and no member is 0.
    /// NSF is 6 here but 15 in ServicePaymentGeneralTypes, so casting a number from one enum to the
    /// other does not preserve the meaning.
    /// </summary>
    public enum ServicePaymentTraxTypes
    {
        All = -1,
        Deposit = 1,
        Allocate = 2,
        UnAllocate = 3,
        Reverse = 4,
        Refund = 5,
        NSF = 6,
        Unidentified = 7,
    };

    /// <summary>
    /// Implicit values run from None at 0 to Locked at 28; for example, SmartLabel is 10 and
    /// RadioButton is 27.
    /// </summary>
    public enum SmartFormItemTypes
    {
        None,
        TextBox,
        CheckBox,
        Label,
        Image,
        PictureBox,
        Canvas,
        Date,
        Signature,
        DropDown,
        SmartLabel,
        SmartTextBox,
        Circle,
        Cross,
        Square,
        Line,
        UserPicker,
        ClientPicker,
        SmartImage,
        UserVerification,
        MultipleChoice,
        TrueFalse,
        MultipleChoices,
        ShortAnswer,
        StudentPicker,
        DatagridView,
        StudentImagePicker,
        RadioButton,
        Locked,
    }; //SmartFormItemTypes

    public enum SmartFormType
    {
        /// <summary>
        /// Values are explicit and run from 0 to 3, with Not_Set as the default.
        /// </summary>
        Not_Set = 0,
        Client = 1,
        NeedsAuthorization = 2,
        GeniusForm = 3
    } //SmartFormType

    public enum SnapShotTypes
    {
          /// <summary>
          /// None is set to -1, so Normal takes 0 and Starting takes 1. A default-initialised field
          /// therefore reads as Normal, not None.
          /// </summary>
          None = -1
        , Normal
        , Starting
    }

    public enum Specialty
    {
        /// <summary>
        /// Implicit values run from None at 0 to Dental_Periodontists at 7. Several Description
        /// texts differ from the member names; for example, Dental_Anaesthesiologists displays as
        /// "Anaesthesiologist".
        /// </summary>
        [System.ComponentModel.Description("None")]
        None,
        [System.ComponentModel.Description("General Practitioner")]
        General_Practitioners,
        [System.ComponentModel.Description("Endodontist")]
        Endodontists,
        [System.ComponentModel.Description("Oral & Maxillofacial Surgeon")]
        Oral_Maxillofacial_Surgeons,
        [System.ComponentModel.Description("Paediatric Dentist")]
        Paediatric_Dentists,
        [System.ComponentModel.Description("Prosthodontist")]
        Prosthodontists,
        [System.ComponentModel.Description("Anaesthesiologist")]
        Dental_Anaesthesiologists,
        [System.ComponentModel.Description("Periodontist")]
        Dental_Periodontists,
    }

    /// <summary>
    /// Specialties under taxonomy code 1223X0402X. US Specific
    /// </summary>
    public enum SpecialtyUS
    {
        /// <summary>
        /// Implicit values 0 to 11 follow the same member order as the explicit numbers in
        /// SpecialtyUSCode. Casting Orthodontics (5) from one enum to the other therefore lands on
        /// the member with the same name.
        /// </summary>
        [System.ComponentModel.Description("None")]
        None,
        [System.ComponentModel.Description("Dentist")]
        Dentist,
        [System.ComponentModel.Description("General Practice")]
        General_Practice,
        [System.ComponentModel.Description("Dental Public Health")]
        Dental_Public_Health,
        [System.ComponentModel.Description("Endodontics")]
        Endodontics,
        [System.ComponentModel.Description("Orthodontics")]
        Orthodontics,
        [System.ComponentModel.Description("Pediatric Dentistry")]
        Pediatric_Dentistry,
        [System.ComponentModel.Description("Periodontics")]
        Periodontics,
        [System.ComponentModel.Description("Prosthodontics")]
        Prosthodontics,
        [System.ComponentModel.Description("Oral & Maxillofacial Pathology")]
        Oral_Maxillofacial_Pathology,
        [System.ComponentModel.Description("Oral & Maxillofacial Radiology")]
        Oral_Maxillofacial_Radiology,
        [System.ComponentModel.Description("Oral & Maxillofacial Surgery")]
        Oral_Maxillofacial_Surgery,
        /// <summary>
        /// Undefined is an alias of None; both are 0.
        /// </summary>
        Undefined = None,
    } // SpecialtyUS


    public enum SpecialtyUSCode
    {
        [System.ComponentModel.Description("None")]
        None = 0,
        /// <summary>
        /// Each Description here holds the code string for the member rather than a display label.
        /// Code that needs the string must read the attribute, because the enum name does not
        /// contain it.
        /// </summary>
        [System.ComponentModel.Description("122300000X")]
        Dentist = 1,
        [System.ComponentModel.Description("1223G0001X")]
        General_Practice = 2,
        [System.ComponentModel.Description("1223D0001X")]
        Dental_Public_Health = 3,
        [System.ComponentModel.Description("1223E0200X")]
        Endodontics = 4,
        [System.ComponentModel.Description("1223X0400X")]
        Orthodontics = 5,
        [System.ComponentModel.Description("1223P0221X")]
        Pediatric_Dentistry = 6,
        [System.ComponentModel.Description("1223P0300X")]
        Periodontics = 7,
        [System.ComponentModel.Description("1223P0700X")]
        Prosthodontics = 8,
        [System.ComponentModel.Description("1223P0106X")]
        Oral_Maxillofacial_Pathology = 9,
        [System.ComponentModel.Description("1223D0008X")]
        Oral_Maxillofacial_Radiology = 10,
        [System.ComponentModel.Description("1223S0112X")]
        Oral_Maxillofacial_Surgery = 11
    } // SpecialtyUSCode

    public enum SplashScreenTypes
    {
        /// <summary>
        /// All is -1, so the implicit members become Not_Set 0, Home_Screen 1 and InAppPurchase 2.
        /// </summary>
        All = -1,
        Not_Set,
        Home_Screen,
        InAppPurchase
    } //SplashScreenTypes

    public enum SurveyType
    {
        /// <summary>
        /// Static is 1 and Dynamic is 2, with no member for 0, so a default-initialised field holds
        /// an unnamed value.
        /// </summary>
        Static = 1,
        Dynamic = 2 
    };

    public enum SurveyVersion
    {
        [System.ComponentModel.Description("Survey/Feedback")]
        AppointmentSurvery = 1, 

        /// <summary>
        /// Three members, numbered 2, 3 and 4, share the Description "Covid-19 Screening". Mapping
        /// that text back to a member is ambiguous; only the names and numbers distinguish them.
        /// </summary>
        [System.ComponentModel.Description("Covid-19 Screening")]
        GeneralCovid19Questionnaire = 2, 
        
        [System.ComponentModel.Description("Covid-19 Screening")]
        TorontoCollegeCovid19Questionnaire = 3, 
        
        [System.ComponentModel.Description("Covid-19 Screening")]
        VancouverCollegeCovid19Questionnaire = 4 
    };

    public enum ToothCategories
    {
        /// <summary>
        /// Primary is 1 and Permanent is 2, the same numbers ToothType gives its members of those
        /// names.
        /// </summary>
        None,
        Primary,
        Permanent
    }

    /// <summary>
    /// Single bits are Incisor 1, Cuspid 2, Bicuspid 4 and Molar 8, and the remaining members are
    /// unions of these bits.
    /// </summary>
    [Flags]
    public enum ToothCategory
    {
        None = 0x00,
        Incisor = 0x01,
        Cuspid = 0x02,
        /// <summary>
        /// Anterior is 1 | 2 = 3, so HasFlag(Incisor) and HasFlag(Cuspid) are both true for it.
        /// </summary>
        Anterior = Incisor | Cuspid,
        Bicuspid = 0x04,
        [System.ComponentModel.Description("Bicuspid and Anterior")]
        Bicuspid_and_Anterior = Bicuspid | Anterior,
        Molar = 0x08,
        [System.ComponentModel.Description("Bicuspid and Molar")]
        Bicuspid_and_Molar = Bicuspid | Molar,
        /// <summary>
        /// All is 4 | 3 | 8 = 15, which sets all four bits. Because None is 0, HasFlag(None)
        /// returns true for every value.
        /// </summary>
        All = Bicuspid | Anterior | Molar
    }

    public enum ToothConditionType
    {
        /// <summary>
        /// None is 0 and Extracted is 1.
        /// </summary>
        None,
        Extracted
    } //ToothConditionType

    public enum ToothImageType
    {
        /// <summary>
        /// Implicit values run from RegularLow at 0 to RegionHighSimple at 5.
        /// </summary>
        RegularLow,
        RegularHigh,
        RegionLowComplex,
        RegionHighComplex,
        RegionLowSimple,
        RegionHighSimple
    }

    public enum ToothSurface
    {
        /// <summary>
        /// None is 8 rather than 0, so a default-initialised field holds 0, which names no surface.
        /// </summary>
        M = 1,
        O = 2,
        I = 3,
        D = 4,
        B = 5,
        L = 6,
        /// <summary>
        /// V = 7 has the same number as F in ToothSurfaceADA. The other letters and None have equal
        /// values in both enums, so casting by number maps V to F and every other member to its
        /// namesake.
        /// </summary>
        V = 7,
        None = 8,
    } //ToothSurface

    public enum ToothSurfaceADA
    {
        M = 1,//Mesial (toward the mesial or distal tooth):
        O = 2,//Occlusal (chewing surface) 
        I = 3,//Incisal (biting edge) 
        D = 4,//Distal (toward the mesial or distal tooth): 
        B = 5,//Buccal (toward the cheek or outer side of the mouth):
        L = 6,//Lingual (toward the tongue or inner side of the mouth): 
        F = 7, //Facial (“F” is used when its too difficult to determine whether a tooth is Buccal or Labial)
        None = 8,
    }//ToothSurfaceADA

    public enum ToothSystem
    {
        /// <summary>
        /// Values are implicit: None 0, JP 1, JO 2.
        /// </summary>
        [System.ComponentModel.Description("None")]
        None,
        [System.ComponentModel.Description("National Tooth Designation (JP)")]
        JP,
        [System.ComponentModel.Description("International Standards (JO)")]
        JO        
    } //ToothSystem

    public enum ToothType
    {
        /// <summary>
        /// All is -1, None is 0, and the implicit members are Primary 1, Permanent 2 and
        /// Permanent3o 3.
        /// </summary>
        All = -1,
        None = 0,
        Primary,
        Permanent,
        Permanent3o
    }

    public enum TreatmentHoverShape
    {
        /// <summary>
        /// Rectangle is 0 and is the default shape.
        /// </summary>
        Rectangle,
        Ellipse
    }

    /// <summary>
    /// All is -1 and NotSet is 0. Each tooth position QqTt has the value (q - 1) * 8 + (9 - t). For
    /// example, Q2T8 = 8 + 1 = 9, Q1T1 = 8 and Q4T1 = 24 + 8 = 32.
    /// </summary>
    public enum TreatmentLocation
    {
        All = -1,
        NotSet,
        Q1T8,
        Q1T7,
        Q1T6,
        Q1T5,
        Q1T4,
        Q1T3,
        Q1T2,
        Q1T1,
        Q2T8,
        Q2T7,
        Q2T6,
        Q2T5,
        Q2T4,
        Q2T3,
        Q2T2,
        Q2T1,
        Q3T8,
        Q3T7,
        Q3T6,
        Q3T5,
        Q3T4,
        Q3T3,
        Q3T2,
        Q3T1,
        Q4T8,
        Q4T7,
        Q4T6,
        Q4T5,
        Q4T4,
        Q4T3,
        Q4T2,
        Q4T1,
        /// <summary>
        /// The non-tooth locations continue after the 32 tooth positions: SinusLeft 33, SinusRight
        /// 34, InnerMouthUpper 35, InnerMouthLower 36 and PerioPivotPoint 37.
        /// </summary>
        SinusLeft,
        SinusRight,
        InnerMouthUpper,
        InnerMouthLower,
        PerioPivotPoint
    } //TreatmentLocation

    public enum TreatmentMedProductTypes
    {
        /// <summary>
        /// Values are explicit and run from -1 to 121. The numbers 3, 4, 8, 9 and 21 are not used,
        /// so a new member must be given an unused number explicitly.
        /// </summary>
        [System.ComponentModel.Description("All")]
        All = -1,

        [System.ComponentModel.Description("None")]
        None = 0,

        [System.ComponentModel.Description("Enamel")]
        Enamel = 1,

        [System.ComponentModel.Description("Root")]
        Root = 2,

        [System.ComponentModel.Description("Ball Attachment")]
        BallAttachment = 5,

        [System.ComponentModel.Description("Bone Grafting")]
        BoneGrafting = 6,

        /// <summary>
        /// The Description wording differs from several member names: Sinus displays as "Sinus
        /// Lift" and SteelImplantPost as "Metal Post".
        /// </summary>
        [System.ComponentModel.Description("Sinus Lift")]
        Sinus = 7,

        [System.ComponentModel.Description("Metal Post")]
        SteelImplantPost = 10,

        [System.ComponentModel.Description("Zimmer")]
        Zimmer = 11,

        /// <summary>
        /// ThreeI has no Description attribute. DoublePonticPermanent and DoublePonticTemporary
        /// also have none, so a Description lookup finds nothing for these three members.
        /// </summary>
        ThreeI = 12, //3i Implant Innovations

        [System.ComponentModel.Description("Innova EP")]
        InnovaEP = 13,

        [System.ComponentModel.Description("Innova S")]
        InnovaS = 14,

        [System.ComponentModel.Description("Life Core")]
        LifeCore = 15,

        [System.ComponentModel.Description("Nobel ID")]
        NobelID = 16,

        [System.ComponentModel.Description("Straumann")]
        Straumann = 17,

        [System.ComponentModel.Description("Hiossen")]
        Hiossen = 18,

        [System.ComponentModel.Description("Extraction")]
        Extraction = 19,

        [System.ComponentModel.Description("Space")]
        Space = 20,

        [System.ComponentModel.Description("Jaw Maxllary")]
        JawMaxillary = 22,

        [System.ComponentModel.Description("Crown Blue")]
        CrownBlue = 23,

        [System.ComponentModel.Description("Crown Yellow")]
        CrownYellow = 24,

        [System.ComponentModel.Description("Crown White")]
        CrownWhite = 25,

        [System.ComponentModel.Description("Crown Blue Stripes")]
        CrownBlueStripes = 26,

        [System.ComponentModel.Description("Crown Implant Blue")]
        CrownImplantBlue = 27,

        [System.ComponentModel.Description("Crown Implant Yellow")]
        CrownImplantYellow = 28,

        [System.ComponentModel.Description("Crown Implant White")]
        CrownImplantWhite = 29,

        [System.ComponentModel.Description("Crown Blue Wing")]
        CrownBlueWing = 30,

        [System.ComponentModel.Description("Crown White Wing")]
        CrownWhiteWing = 31,

        [System.ComponentModel.Description("Crown Yellow Wing")]
        CrownYellowWing = 32,

        [System.ComponentModel.Description("Crown Implant White Wing")]
        CrownImplantWhiteWing = 33,

        [System.ComponentModel.Description("Crown Implant Blue Wing")]
        CrownImplantBlueWing = 34,

        [System.ComponentModel.Description("Crown Implant Yellow Wing")]
        CrownImplantYellowWing = 35,

        [System.ComponentModel.Description("Jaw Mandibular")]
        JawMandibular = 36,

        [System.ComponentModel.Description("Arch Maxillary 6")]
        ArchMaxillary6 = 37,

        [System.ComponentModel.Description("Arch Mandibular 6")]
        ArchMandibular6 = 38,

        [System.ComponentModel.Description("Arch Maxillary 7")]
        ArchMaxillary7 = 39,

        [System.ComponentModel.Description("Arch Mandibular 7")]
        ArchMandibular7 = 40,

        [System.ComponentModel.Description("Background")]
        Background = 41,

        [System.ComponentModel.Description("Arrow")]
        Arrow = 42,

        /// <summary>
        /// Porcelain displays as "Ceramic Implant", and PorcelainPost, PorcelainImplantAndPost and
        /// PorcelainCrown also use "Ceramic" in their text.
        /// </summary>
        [System.ComponentModel.Description("Ceramic Implant")]
        Porcelain = 43,

        [System.ComponentModel.Description("Root Canal Treatment")]
        RootCanalTreatment = 44,

        [System.ComponentModel.Description("Veener")]
        Veener = 45,

        [System.ComponentModel.Description("Lab Post")]
        LabPost = 46,

        [System.ComponentModel.Description("Post and Core")]
        PostCore = 47,

        [System.ComponentModel.Description("Low Profile Attacher Orange")]
        LowProfileAttacherOrange = 48,

        [System.ComponentModel.Description("Low Profile Attacher Yellow")]
        LowProfileAttacherYellow = 49,

        [System.ComponentModel.Description("Permanent Tooth Crown")]
        PermanentToothCrown = 50,

        [System.ComponentModel.Description("Permanent Tooth Pontic")]
        PermanentToothPontic = 51,

        [System.ComponentModel.Description("Permanent Tooth Retainer")]
        PermanentToothRetainer = 52,

        [System.ComponentModel.Description("Permanent Implant Crown")]
        PermanentImplantCrown = 53,

        [System.ComponentModel.Description("Permanent Implant Pontic")]
        PermanentImplantPontic = 54,

        [System.ComponentModel.Description("Permanent Implant Retainer")]
        PermanentImplantRetainer = 55,

        [System.ComponentModel.Description("Temporary Tooth Crown")]
        TemporaryToothCrown = 56,

        [System.ComponentModel.Description("Temporary Tooth Pontic")]
        TemporaryToothPontic = 57,

        [System.ComponentModel.Description("Temporary Tooth Retainer")]
        TemporaryToothRetainer = 58,

        [System.ComponentModel.Description("Temporary Implant Crown")]
        TemporaryImplantCrown = 59,

        [System.ComponentModel.Description("Temporary Implant Pontic")]
        TemporaryImplantPontic = 60,

        [System.ComponentModel.Description("Temporary Implant Retainer")]
        TemporaryImplantRetainer = 61,

        [System.ComponentModel.Description("Single Denture")]
        SingleDenture = 62,

        [System.ComponentModel.Description("Zygomaticus")]
        Zygomaticus = 63,

        [System.ComponentModel.Description("Ceramic Post")]
        PorcelainPost = 64,

        [System.ComponentModel.Description("Ceramic Implant and Post")]
        PorcelainImplantAndPost = 65,

        [System.ComponentModel.Description("Ceramic Crown")]
        PorcelainCrown = 66,

        [System.ComponentModel.Description("Bar Base")]
        BarBase = 67,

        [System.ComponentModel.Description("Screw")]
        Screw = 68,

        [System.ComponentModel.Description("Bar")]
        Bar = 69,

        [System.ComponentModel.Description("Clip")]
        Clip = 70,

        [System.ComponentModel.Description("Blade Implant")]
        BladeImplant = 71,

        [System.ComponentModel.Description("Mini Implants")]
        Mini = 72,

        [System.ComponentModel.Description("Bio Horizon Implants")]
        BioHorizon = 73,

        [System.ComponentModel.Description("Implant Grafting")]
        ImplantGrafting = 74,

        [System.ComponentModel.Description("Mini Double Implant")]
        MiniDoubleImplant = 75,

        [System.ComponentModel.Description("Nobel Double Mini Implants")]
        NobelDoubleImplant = 76,

        [System.ComponentModel.Description("Double Metal Post")]
        DoubleMetalPost = 77,

        [System.ComponentModel.Description("Double Ceramic Post")]
        DoubleCeramicPost = 78,

        [System.ComponentModel.Description("Double Crown Permanent")]
        DoubleCrownPermanent = 79,

        [System.ComponentModel.Description("Double Retainer Permanent")]
        DoubleRetainerPermanent = 80,

        [System.ComponentModel.Description("Double Crown Temporary")]
        DoubleCrownTemporary = 81,

        [System.ComponentModel.Description("Double Retainer Temporary")]
        DoubleRetainerTemporary = 82,

        [System.ComponentModel.Description("Metal Lab Post")]
        MetalLabPost = 83,

        DoublePonticPermanent = 84,
        DoublePonticTemporary = 85,

        /// <summary>
        /// The filling members are not contiguous: FillingAmalgam 86, FillingResin 87, FillingGold
        /// 99 and FillingInlay 116. A numeric range check therefore cannot select all fillings.
        /// </summary>
        [System.ComponentModel.Description("Amalgam")]
        FillingAmalgam = 86,

        [System.ComponentModel.Description("Resin")]
        FillingResin = 87,

        [System.ComponentModel.Description("Perio Surgery")]
        PerioSurgery = 88,

        [System.ComponentModel.Description("Osseous Surgery")]
        OsseousSurgery = 89,

        [System.ComponentModel.Description("Radiolucency")]
        Radiolucency = 90,

        [System.ComponentModel.Description("Radiopacity")]
        Radiopacity = 91,

        [System.ComponentModel.Description("Apical Cyst")]
        Apical_Cyst = 92,

        [System.ComponentModel.Description("Tooth Crack")]
        ToothCrack = 93,

        [System.ComponentModel.Description("Increased PDL Red")]
        IncreasedPDLRed = 94,

        [System.ComponentModel.Description("Resorption External")]
        Resorption_External = 95,

        [System.ComponentModel.Description("RCT Long Pink")]
        RCT_Long_Pink = 96,

        [System.ComponentModel.Description("Resorption Internal")]
        Resorption_Internal = 97,

        [System.ComponentModel.Description("Caries")]
        Caries = 98,

        [System.ComponentModel.Description("Gold")]
        FillingGold = 99,

        [System.ComponentModel.Description("Primary Enamel")]
        PrimaryEnamel = 100,

        [System.ComponentModel.Description("Primary Root")]
        PrimaryRoot = 101,

        [System.ComponentModel.Description("Root Canal Treatment underfill")]
        RCTUnderfill = 102,

        [System.ComponentModel.Description("Scaling")]
        Scaling = 103,

        [System.ComponentModel.Description("Root Planning")]
        RootPlanning = 104,

        [System.ComponentModel.Description("Fluoride")]
        Fluoride = 105,

        [System.ComponentModel.Description("Oral Hygiene Instructions")]
        OralHygieneInstructions = 106,

        [System.ComponentModel.Description("Desensitize")]
        Desensitize = 107,

        [System.ComponentModel.Description("ZOOM")]
        Zoom = 108,

        [System.ComponentModel.Description("Polishing")]
        Polishing = 109,

        [System.ComponentModel.Description("Primary Extractions")]
        PrimaryExtractions = 110,

        [System.ComponentModel.Description("Erosion")]
        Erosion = 111,

        [System.ComponentModel.Description("Attrition")]
        Attrition = 112,

        [System.ComponentModel.Description("Tooth Brush Abrasion")]
        ToothBrushAbrasion = 113,

        [System.ComponentModel.Description("Abstraction")]
        Abstraction = 114,

        [System.ComponentModel.Description("Implant Extraction")]
        ImplantExtraction = 115,

        [System.ComponentModel.Description("Inlay")]
        FillingInlay = 116,

        [System.ComponentModel.Description("Sealant")]
        Sealant = 117,

        [System.ComponentModel.Description("Apicoectomy")]
        Apicoectomy = 118,

        [System.ComponentModel.Description("Apical Filling")]        
        Apical_Filling = 119,

        [System.ComponentModel.Description("Stainless Steel Crown")]
        StainlessSteelCrown = 120,

        [System.ComponentModel.Description("Stainless Steel Crown (Primary)")]
        PrimaryStainlessSteelCrown = 121
    } //TreatmentMedProductTypes

    [System.Reflection.Obfuscation(Exclude = true)]
    public enum TreatmentNatureInvoicePrintType
    {
        /// <summary>
        /// Surgical is 0 and Restorative is 1 here, but TreatmentNatureTypes numbers them 1 and 2.
        /// Converting between the two enums must go by name, not by number.
        /// </summary>
        [System.ComponentModel.Description("Surgical")]
        Surgical = 0,

        [System.ComponentModel.Description("Restorative")]
        Restorative = 1,
        
        /// <summary>
        /// All is 2 here and displays as "Surgical/Restorative". TreatmentNatureTypes.All is -1, so
        /// the two All members are not interchangeable.
        /// </summary>
        [System.ComponentModel.Description("Surgical/Restorative")]
        All = 2,
        
        [System.ComponentModel.Description("Compact")]
        Compact = 3        
    }//TreatmentNatureInvoicePrintType
    [System.Reflection.Obfuscation(Exclude = true)]
    public enum TreatmentNatureTypes
    {
        [System.ComponentModel.Description("All")]
        All = -1,

        [System.ComponentModel.Description("Not Set")]
        Not_Set = 0,

        [System.ComponentModel.Description("Surgical")]
        Surgical = 1,

        [System.ComponentModel.Description("Restorative")]
        Restorative = 2
    } //TreatmentNatureTypes

    public enum TreatmentPlanType
    {
        /// <summary>
        /// All is -1 and Not_Set is 0, so the implicit members become Client 1 and User 2.
        /// </summary>
        All = -1,
        Not_Set = 0,
        Client,
        User
    } //TreatmentPlanType
    
    public enum TreatmentProFileType
    {
        /// <summary>
        /// Values are implicit: Completed 0, Template 1, Shortcuts 2.
        /// </summary>
        Completed,
        Template,
        Shortcuts
    } //treatmentProFileType
    
    public enum TreatmentToothType
    {
        /// <summary>
        /// None is 0, and the tooth kinds run from CentralIncisor at 1 to ThirdMolar at 8.
        /// </summary>
        None = 0,
        CentralIncisor,
        LateralIncisor,
        Canine,
        FirstPremolar,
        SecondPremolar,
        FirstMolar,
        SecondMolar,
        ThirdMolar
    } //TreatmentToothType

    public enum TreatmentTypes
    {
        [System.ComponentModel.Description("All")]
        All = -1,

        [System.ComponentModel.Description("Not Set")]
        NotSet,

        /// <summary>
        /// Charting is 1 and displays as "Initial Phase". After it come Template 2,
        /// IndividualShortCut 3, TreatmentPlan 4, Treatment 5, CurrentPhase 6 and Perio 7.
        /// </summary>
        [System.ComponentModel.Description("Initial Phase")]
        Charting,

        [System.ComponentModel.Description("Template")]
        Template,

        [System.ComponentModel.Description("Individual Shortcut")]
        IndividualShortCut,

        [System.ComponentModel.Description("Treatment Plan")]
        TreatmentPlan,

        [System.ComponentModel.Description("Treatment")]
        Treatment,

        [System.ComponentModel.Description("Current Phase")]
        CurrentPhase,

        [System.ComponentModel.Description("Perio")]
        Perio
    } //TreatmentTypes

    [Flags]
    public enum TreatmentView
    {
        /// <summary>
        /// Each member is a single bit from 0x01 to 0x20, and views combine with OR; for example,
        /// General | Charting = 0x09. No member names the union of all bits.
        /// </summary>
        None = 0x00,
        General = 0x01,
        Periodontics = 0x02,
        Filling = 0x04,
        Charting = 0x08,
        Arch = 0x10,
        Eruption = 0x20
    } //TreatmentView

    public enum UnitTypes
    {
        /// <summary>
        /// Values are explicit and run from 0 to 12. Volume, mass and length units share the one
        /// enum, and no conversion factor is defined here.
        /// </summary>
        NotSet = 0,
        ml = 1,
        cc = 2,
        l = 3,
        g = 4,
	    kg = 5,
        mm = 6,
        cm = 7,
        m = 8,
        mg = 9,
	    lbs = 10,
	    inch = 11,
	    feet = 12
    } //UnitTypes

    /// <summary>
    /// This is used to compare the users level i.e. trainee, junior ... in appt  
    /// </summary>
    public enum UserLevels
    {
        /// <summary>
        /// Implicit values rank the levels from Other at 0 up to Provider at 8. Any comparison with
        /// &lt; or &gt; depends on this order, so inserting a level in the middle changes the
        /// ranking of every level after it.
        /// </summary>
        Other,
        Student,
        Trainee,
        Junior,
        Associate,
        Regular,
        Senior
        ,Executive,
        Provider,
    } // UserLevels

    /// <summary>
    /// Used for Sorting UserLister - Addd New and Edit to change between
    /// user listeer sorting according to UserType or PunchClock
    /// </summary>
    public enum UserListerSortType
    {
        /// <summary>
        /// Values are implicit: User_Type 0, Punch_Clock 1, User_Status 2, Student_Class 3.
        /// </summary>
        User_Type,
        Punch_Clock,
        User_Status,
        Student_Class
    } //UserListerSortType

    public enum UserStatusTypes
    {
        /// <summary>
        /// All is -1 and Not_Set is 0, and the implicit members run from In_Office 1 to Lunch 9.
        /// Active is written explicitly as 10, which is the same number it would take implicitly.
        /// </summary>
        All = -1,
        Not_Set,
        In_Office,
        With_Patient,
        Break,
        Out,
        Day_Off,
        Vacation,
        Maternity_Leave,
        Ready,
        Lunch,
        Active = 10,
    } //UserStatusTypes
    
    public enum UserTypes
    {
        /// <summary>
        /// All is -1 and Other is 0, and the implicit members run from Doctor 1 through System 8 to
        /// Owner 11.
        /// </summary>
        All = -1,
        Other,
        Doctor,
        Hygienist,
        Receptionist,
        Secretary,
        Assistant,
        Accountant,
        OfficeAdministrator,
        System,
        TreatmentCoordinator,
        Instructor,
        Owner,
    } //UserTypes

    public enum ViewTypes
    {
        /// <summary>
        /// All is -1 and None is 0, so the views are FacialView 1, LingualView 2, ArchView 3 and
        /// ComplexView 4.
        /// </summary>
        All = -1,
        None,
        FacialView,
        LingualView,
        ArchView,
        ComplexView
    }

    public enum VisualFormHotspot
    {
        /// <summary>
        /// Values 0 to 8 match VisualLayoutHotspot, but Between is 9 here and 11 there.
        /// </summary>
        None = 0,
        TopLeft = 1,
        TopRight = 2,
        BottomLeft = 3,
        BottomRight = 4,
        Left = 5,
        Right = 6,
        Top = 7,
        Bottom = 8,
        Between = 9
    }; //VisualFormHotspot

    public enum VisualFormMode
    {
        /// <summary>
        /// Print is 3 in both VisualFormMode and VisualLayoutMode, but 1 means View here and Edit
        /// in VisualLayoutMode.
        /// </summary>
        FillOut = 0,
        View = 1,
        Edit = 2,
        Print = 3
    }; //VisualFormMode

    public enum VisualFormTool
    {
        /// <summary>
        /// Arrow is 0 and is the default tool.
        /// </summary>
        Arrow = 0,
        Hand = 1,
        Zoom = 2,
        Custom = 3
    }; //VisualFormTool

    public enum VisualFormUserAction
    {
        None = 0,
        Move = 1,
        Resize = 2
    }; //VisualFormUserAction

    public enum VisualFormZoomMode
    {
        /// <summary>
        /// The numbering matches VisualLayoutZoomMode member for member.
        /// </summary>
        None = 0,
        ActualSize = 1,
        FitPage = 2,
        FitWidth = 3,
        FitHeight = 4
    }; //VisualFormZoomMode

    public enum VisualLayoutHeader
    {
        None = 0,
        DateTaken = 1,
        Title = 2
    };//VisualLayoutHeader    

    public enum VisualLayoutHotspot
    {
        None = 0,

        TopLeft = 1,

        TopRight = 2,

        BottomLeft = 3,

        BottomRight = 4,

        Left = 5,

        Right = 6,

        Top = 7,

        Bottom = 8,

        /// <summary>
        /// PreviousButton (9) and NextButton (10) come before Between, which moves Between to 11.
        /// </summary>
        PreviousButton = 9,

        NextButton = 10,

        Between = 11,

        Inside = 12
    }; //VisualLayoutHotspot

    public enum VisualLayoutMode
    {
        View = 0,
        Edit = 1,
        Thumbnail = 2,
        Print = 3
    }; //VisualLayoutMode

    public enum VisualLayoutUserAction
    {
        None = 0,
        Move = 1,
        Resize = 2
    }; //VisualLayoutUserAction

    public enum VisualLayoutZoomMode
    {
        None = 0,
        ActualSize = 1,
        FitPage = 2,
        FitWidth = 3,
        FitHeight = 4
    }; //VisualLayoutZoomMode

    /// <summary>
    /// Used in TreatmentProFormulaIndication
    /// </summary>
    public enum WhenTypes
    {
        /// <summary>
        /// None is an alias of NotSet, so both names stand for 0.
        /// </summary>
        NotSet = 0,
        Before_Food = 1,
        With_Food = 2,
        After_Food = 3,
        Empty_Stomach = 4,
        Morning = 5,
        Before_Bed = 6,
        Before_Cleansing = 7,
        During_Cleansing = 8,
        After_Cleansing = 9,
        None = NotSet,
    }
    public enum WindowMode
    {
        /// <summary>
        /// Single is 0 and is the default window mode.
        /// </summary>
        Single = 0,
        DoubleHorizontal = 1,
        DoubleVertical = 2,
        Fill = 3
    } //WindowMode

    public enum WindowStateType
    {
        /// <summary>
        /// Regular is 0 and is the default window state.
        /// </summary>
        Regular = 0,
        Maximum = 1,
        MaximumNoSub = 2
    } //WindowStateType

    public enum XAlignment
    {
        /// <summary>
        /// Right is 1 and Left is 3, while in YAlignment Center takes 1. Casting between the two
        /// alignment enums therefore does not keep the same meaning.
        /// </summary>
        None = 0,
        Right = 1,
        Center = 2,
        Left = 3
    } //XAlignment

    //Note that these values should always match
    //those found at BLUE_Framework.Classes.XRayDeviceNames
    //The following are the different default DeviceKeys for 
    //the different kind of devices we use.  Since there may be a lot 
    //of them, we'll keep them in alphabetical order!

    //Also note that these have nothing to do with the registry
    //For setting other imaging device types.  This is only for
    //the purpose of default device defaults and hard-coded
    //entries for Sopro and Orca.  Registry entries for the
    //imaging devices is important, however, purposely, users cannot
    //do this, only the software (via a wizard) Refer to
    //BLUEFramework.Classes.Initial.cs for details.
    public enum XrayDeviceKey
    {
        /// <summary>
        /// Not_Specified is -1 and Unknown is 0, so a default-initialised field reads as Unknown,
        /// not Not_Specified.
        /// </summary>
        Not_Specified = -1,
        Unknown = 0,
        CranexD = 1,
        CranexNovus = 2,
        CranexExcel = 3,
        CranexBasex = 4,
        DigoraOptime = 5,
        DigoraPCT = 6,
        DigoraToto = 7,
        OP30 = 8,
        Express = 9,
        OP100D = 10,
        OC100D = 11,
        OP200D = 12,
        OP200DTCP = 13,
        OC200D = 14,
        OC200DTCP = 15,
        SigmaSDX = 16,
        SigmaUSB = 17,
        TWAINCompatible = 18
    } //XrayDeviceKey

    //The type of settings we'll do depends on this variable
    public enum XrayImageType
    {
        /// <summary>
        /// Not_Specified is 0 and is the default, while Unknown is the separate value 7.
        /// </summary>
        Not_Specified = 0,
        Panoramic = 1,
        Cephalometric = 2,
        Tomographic = 3,
        Occlusal = 4,
        Intraoral = 5,
        Extraoral = 6,
        Unknown = 7
    } //XrayImageType

    public enum XrayStatus
    {
        /// <summary>
        /// Values run from Unknown at 0 to ScanSuccess at 7.
        /// </summary>
        Unknown = 0,
        NotOpen = 1,
        Error = 2,
        Disconnected = 3,
        Busy = 4,
        Connected = 5,
        ScanStarted = 6,
        ScanSuccess = 7
    } //XrayStatus

    public enum YAlignment
    {
        /// <summary>
        /// None is 0, and the alignments are Center 1, Top 2 and Bottom 3.
        /// </summary>
        None = 0,
        Center = 1,
        Top = 2,
        Bottom = 3
    } //YAlignment

    /// <summary>
    /// What a column of the schedule shows.
    /// </summary>
    public enum ScheduleColumnTypes
    {
        /// <summary>
        /// Provider is the only member, so it is 0 and every default-initialised field reads as
        /// Provider.
        /// </summary>
        Provider,
    }

    /// <summary>
    /// The kind of thing a record is about.
    /// </summary>
    public enum ThingTypes
    {
        /// <summary>
        /// APPLICATION is the only member, with the value 0.
        /// </summary>
        APPLICATION,
    }
}
