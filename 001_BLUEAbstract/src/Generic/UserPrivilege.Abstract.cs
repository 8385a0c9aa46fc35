/*
 * Holds a user's permissions as fifty boolean flags and converts them to a comma-separated string
 * of 0 and 1, either plain through Value or encrypted through _value. Each flag has a fixed index
 * in that string, and that index often differs from the declaration order here. The Value getter
 * and setter must therefore use the same index for each flag. The setter also accepts shorter
 * strings and leaves flags beyond their end false. The bool constructor sets every flag at once,
 * and getDefPriv builds a default set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BLUE.Global.DAO;
using Newtonsoft.Json;

namespace BLUE.Abstract.Generic
{
    public class UserPrivilege
    {
        /// <summary>
        /// Declaration order is not string order. For example, PatientView is declared sixth but is
        /// written at index 39 of Value, and SchoolITAdmin, declared next to SchoolAdmin, is
        /// written last at index 49.
        /// </summary>
        public bool ViewUsers;
        public bool CreateUser;
        public bool EditUser;
        public bool DeleteUser;
        public bool PatientCreate;
        public bool PatientView;
        public bool PatientEdit;
        public bool PatientDelete;
        public bool PatientHistoryView;
        public bool PresCreate;
        public bool PresEdit;
        public bool PresDelete;
        public bool PresViewDeleted;
        public bool SeriesCreate;
        public bool SeriesEdit;
        public bool SeriesDelete;
        public bool SeriesOrgWide;
        public bool PrintPresentation;
        public bool ImportLogo;
        /// <summary>
        /// AllowToSeeAllPatients is at index 17. It is the first index the setter reads only after
        /// checking the string length.
        /// </summary>
        public bool AllowToSeeAllPatients;
        public bool SchoolAdmin;
        public bool SchoolITAdmin;
        public bool PrintHistory;
        public bool ViewPrintingHistory;
        public bool ModifyPunchClockTime;
        public bool ScheduleAdminLevelOne;
        public bool ScheduleAdminLevelTwo;
        public bool ScheduleViewAllCalendars;
        public bool EditPersonalCategories;
        public bool EditAllCategories;
        public bool EditPersonalFormTemplates;
        public bool EditAllFormTemplates;
        public bool PrintForms;
        public bool ExportForms;
        public bool EditPersonalLayouts;
        public bool EditAllLayouts;
        public bool PrintImagesLayouts;
        public bool ImportEditImages;
        public bool ExportImages;
        /// <summary>
        /// GeneralAdmin is at index 35, the last flag read singly before the setter's grouped reads
        /// begin.
        /// </summary>
        public bool GeneralAdmin;
        public bool CreateNoteTemplates;
        public bool EditNoteTemplates;
        public bool DeleteNoteTemplates;
        public bool RestrictChart;
        public bool CreateEditServiceCodes;
        public bool OverridePrices;
        /// <summary>
        /// Financial and UnallocationOfpayments sit at indices 45 and 46, and the setter reads them
        /// only as a pair.
        /// </summary>
        public bool Financial;
        public bool UnallocationOfpayments;
        public bool FinancialAdmin;
        public bool FinancialReport;

        public UserPrivilege() { }
        /// <summary>
        /// true grants all fifty flags and false clears them all. false gives the same result as
        /// the parameterless constructor, since bool fields start false.
        /// </summary>
        public UserPrivilege(bool iSetAllPrivs)
        {
            this.ViewUsers = iSetAllPrivs;
            this.CreateUser = iSetAllPrivs;
            this.EditUser = iSetAllPrivs;
            this.DeleteUser = iSetAllPrivs;
            this.PatientCreate = iSetAllPrivs;
            this.PatientView = iSetAllPrivs;
            this.PatientEdit = iSetAllPrivs;
            this.PatientDelete = iSetAllPrivs;
            this.PatientHistoryView = iSetAllPrivs;
            this.PresCreate = iSetAllPrivs;
            this.PresEdit = iSetAllPrivs;
            this.PresDelete = iSetAllPrivs;
            this.PresViewDeleted = iSetAllPrivs;
            this.SeriesCreate = iSetAllPrivs;
            this.SeriesEdit = iSetAllPrivs;
            this.SeriesDelete = iSetAllPrivs;
            this.SeriesOrgWide = iSetAllPrivs;
            this.PrintPresentation = iSetAllPrivs;
            this.ImportLogo = iSetAllPrivs;
            this.AllowToSeeAllPatients = iSetAllPrivs;
            this.SchoolAdmin = iSetAllPrivs;
            this.PrintHistory = iSetAllPrivs;
            this.ViewPrintingHistory = iSetAllPrivs;
            this.ModifyPunchClockTime = iSetAllPrivs;
            this.ScheduleAdminLevelOne = iSetAllPrivs;
            this.ScheduleAdminLevelTwo = iSetAllPrivs;
            this.ScheduleViewAllCalendars = iSetAllPrivs;
            this.EditPersonalCategories = iSetAllPrivs;
            this.EditAllCategories = iSetAllPrivs;
            this.EditPersonalFormTemplates = iSetAllPrivs;
            this.EditAllFormTemplates = iSetAllPrivs;
            this.PrintForms = iSetAllPrivs;
            this.ExportForms = iSetAllPrivs;
            this.EditPersonalLayouts = iSetAllPrivs;
            this.EditAllLayouts = iSetAllPrivs;
            this.PrintImagesLayouts = iSetAllPrivs;
            this.ImportEditImages = iSetAllPrivs;
            this.ExportImages = iSetAllPrivs;
            this.GeneralAdmin = iSetAllPrivs;
            this.CreateNoteTemplates = iSetAllPrivs;
            this.EditNoteTemplates = iSetAllPrivs;
            this.DeleteNoteTemplates = iSetAllPrivs;
            this.RestrictChart = iSetAllPrivs;
            this.CreateEditServiceCodes = iSetAllPrivs;
            this.OverridePrices = iSetAllPrivs;
            // The last five flags are set in one chained assignment. It evaluates right to left,
            // so all five get the same value.
            this.Financial = UnallocationOfpayments = FinancialAdmin = FinancialReport = SchoolITAdmin = iSetAllPrivs; 
        }
        [JsonProperty("_up1")]
        public string Value
        {
            get
            {
                // Appends one digit and a comma per flag in string order, then drops the final
                // comma. Example: all flags false gives fifty zeros joined by commas, 99
                // characters in all. Only ViewUsers and SchoolITAdmin true gives a 1, then 48
                // zeros, then a 1.
                StringBuilder vStr = new StringBuilder();
                vStr.Append(this.ViewUsers ? "1," : "0,");
                vStr.Append(this.CreateUser ? "1," : "0,");
                vStr.Append(this.EditUser ? "1," : "0,");
                vStr.Append(this.DeleteUser ? "1," : "0,");
                vStr.Append(this.PatientCreate ? "1," : "0,");
                // Index 5 is PatientEdit, not PatientView. PatientView is written later at index
                // 39, after DeleteNoteTemplates.
                vStr.Append(this.PatientEdit ? "1," : "0,");
                vStr.Append(this.PatientDelete ? "1," : "0,");
                vStr.Append(this.PatientHistoryView ? "1," : "0,");
                vStr.Append(this.PresCreate ? "1," : "0,");
                vStr.Append(this.PresEdit ? "1," : "0,");
                vStr.Append(this.PresDelete ? "1," : "0,");
                vStr.Append(this.PresViewDeleted ? "1," : "0,");
                vStr.Append(this.SeriesCreate ? "1," : "0,");
                vStr.Append(this.SeriesEdit ? "1," : "0,");
                vStr.Append(this.SeriesDelete ? "1," : "0,");
                // PrintPresentation is at index 15, straight after SeriesDelete. SeriesOrgWide,
                // declared between them, is written at index 40.
                vStr.Append(this.PrintPresentation ? "1," : "0,");
                vStr.Append(this.ImportLogo ? "1," : "0,");
                vStr.Append(this.AllowToSeeAllPatients ? "1," : "0,");
                vStr.Append(this.SchoolAdmin ? "1," : "0,");
                vStr.Append(this.PrintHistory ? "1," : "0,");
                vStr.Append(this.ViewPrintingHistory ? "1," : "0,");
                vStr.Append(this.ModifyPunchClockTime ? "1," : "0,");
                vStr.Append(this.ScheduleAdminLevelOne ? "1," : "0,");
                vStr.Append(this.ScheduleAdminLevelTwo ? "1," : "0,");
                // ScheduleViewAllCalendars, declared after ScheduleAdminLevelTwo, is skipped here
                // and written at index 41.
                vStr.Append(this.EditPersonalCategories ? "1," : "0,");
                vStr.Append(this.EditAllCategories ? "1," : "0,");
                vStr.Append(this.EditPersonalFormTemplates ? "1," : "0,");
                vStr.Append(this.EditAllFormTemplates ? "1," : "0,");
                vStr.Append(this.PrintForms ? "1," : "0,");
                vStr.Append(this.ExportForms ? "1," : "0,");
                vStr.Append(this.EditPersonalLayouts ? "1," : "0,");
                vStr.Append(this.EditAllLayouts ? "1," : "0,");
                vStr.Append(this.PrintImagesLayouts ? "1," : "0,");
                vStr.Append(this.ImportEditImages ? "1," : "0,");
                vStr.Append(this.ExportImages ? "1," : "0,");
                vStr.Append(this.GeneralAdmin ? "1," : "0,");
                vStr.Append(this.CreateNoteTemplates ? "1," : "0,");
                vStr.Append(this.EditNoteTemplates ? "1," : "0,");
                vStr.Append(this.DeleteNoteTemplates ? "1," : "0,");
                // Indices 39 to 41 hold PatientView, SeriesOrgWide and ScheduleViewAllCalendars.
                // The setter reads each one only when the string reaches its index.
                vStr.Append(this.PatientView ? "1," : "0,");
                vStr.Append(this.SeriesOrgWide ? "1," : "0,");
                vStr.Append(this.ScheduleViewAllCalendars ? "1," : "0,");
                // Indices 42 to 44 hold RestrictChart, CreateEditServiceCodes and OverridePrices,
                // which the setter reads only as a group of three.
                vStr.Append(this.RestrictChart ? "1," : "0,");
                vStr.Append(this.CreateEditServiceCodes ? "1," : "0,");
                vStr.Append(this.OverridePrices ? "1," : "0,");
                vStr.Append(this.Financial ? "1," : "0,");
                vStr.Append(this.UnallocationOfpayments ? "1," : "0,");
                vStr.Append(this.FinancialAdmin ? "1," : "0,");
                vStr.Append(this.FinancialReport ? "1," : "0,");
                // SchoolITAdmin closes the string at index 49, so a getter result always has fifty
                // values and reaches every check in the setter.
                vStr.Append(this.SchoolITAdmin ? "1," : "0,");
                // Drops the trailing comma. The builder cannot be empty here, since fifty values
                // were appended.
                return vStr.Remove(vStr.Length - 1, 1).ToString();
            }
            set
            {
                try
                {
                    // Every flag is cleared first. Flags missing from a short string, or left
                    // unread after an exception, therefore end up false instead of keeping earlier
                    // values.
                    this.ViewUsers = false;
                    this.CreateUser = false;
                    this.EditUser = false;
                    this.DeleteUser = false;
                    this.PatientCreate = false;
                    this.PatientView = false;
                    this.PatientEdit = false;
                    this.PatientDelete = false;
                    this.PatientHistoryView = false;
                    this.PresCreate = false;
                    this.PresEdit = false;
                    this.PresDelete = false;
                    this.PresViewDeleted = false;
                    this.SeriesCreate = false;
                    this.SeriesEdit = false;
                    this.SeriesDelete = false;
                    this.SeriesOrgWide = false;
                    this.PrintPresentation = false;
                    this.ImportLogo = false;
                    this.AllowToSeeAllPatients =false;
                    this.SchoolAdmin = false;
                    this.PrintHistory = false;
                    this.ViewPrintingHistory = false;
                    this.ModifyPunchClockTime = false;
                    this.ScheduleAdminLevelOne = false;
                    this.ScheduleAdminLevelTwo = false;
                    this.ScheduleViewAllCalendars = false;
                    this.EditPersonalCategories = false;
                    this.EditAllCategories = false;
                    this.EditPersonalFormTemplates = false;
                    this.EditAllFormTemplates = false;
                    this.PrintForms = false;
                    this.ExportForms = false;
                    this.EditPersonalLayouts = false;
                    this.EditAllLayouts = false;
                    this.PrintImagesLayouts = false;
                    this.ImportEditImages = false;
                    this.ExportImages = false;
                    this.GeneralAdmin = false;
                    this.CreateNoteTemplates = false;
                    this.EditNoteTemplates = false;
                    this.DeleteNoteTemplates = false;
                    this.RestrictChart = false;
                    this.CreateEditServiceCodes = false;
                    this.OverridePrices = false;
                    this.Financial = false;
                    this.UnallocationOfpayments = false;
                    this.FinancialAdmin = false;
                    this.FinancialReport = false;
                    this.SchoolITAdmin = false;

                    // A null or empty string leaves every flag false.
                    if (String.IsNullOrEmpty(value))
                        return;
                    String[] vPrivArr = value.Split(',');
                    // A single value, such as "1", is ignored and leaves all flags false. Indices
                    // 0 to 16 are then read without length checks. A string with 2 to 16 values
                    // throws inside the try; the exception is logged, and only the flags read
                    // before the missing index keep their parsed values. Any text other than
                    // exactly "1" reads as false.
                    if (vPrivArr.Length > 1)
                    {
                        this.ViewUsers = vPrivArr[0] == "1";
                        this.CreateUser = vPrivArr[1] == "1";
                        this.EditUser = vPrivArr[2] == "1";
                        this.DeleteUser = vPrivArr[3] == "1";
                        this.PatientCreate = vPrivArr[4] == "1";
                        this.PatientEdit = vPrivArr[5] == "1";
                        this.PatientDelete = vPrivArr[6] == "1";
                        this.PatientHistoryView = vPrivArr[7] == "1";
                        this.PresCreate = vPrivArr[8] == "1";
                        this.PresEdit = vPrivArr[9] == "1";
                        this.PresDelete = vPrivArr[10] == "1";
                        this.PresViewDeleted = vPrivArr[11] == "1";
                        this.SeriesCreate = vPrivArr[12] == "1";
                        this.SeriesEdit = vPrivArr[13] == "1";
                        this.SeriesDelete = vPrivArr[14] == "1";
                        this.PrintPresentation = vPrivArr[15] == "1";
                        this.ImportLogo = vPrivArr[16] == "1";
                        // From index 17 on, each flag is read only when the string reaches its
                        // index. For example, a 17-value string sets flags 0 to 16 and leaves the
                        // rest false.
                        if (vPrivArr.Length > 17)
                            this.AllowToSeeAllPatients = vPrivArr[17] == "1";
                        if (vPrivArr.Length > 18)
                            this.SchoolAdmin = vPrivArr[18] == "1";
                        if (vPrivArr.Length > 19)
                            this.PrintHistory = vPrivArr[19] == "1";
                        if (vPrivArr.Length > 20)
                            this.ViewPrintingHistory = vPrivArr[20] == "1";
                        if (vPrivArr.Length > 21)
                            this.ModifyPunchClockTime = vPrivArr[21] == "1";
                        if (vPrivArr.Length > 22)
                            this.ScheduleAdminLevelOne = vPrivArr[22] == "1";
                        if (vPrivArr.Length > 23)
                            this.ScheduleAdminLevelTwo = vPrivArr[23] == "1";

                        if (vPrivArr.Length > 24)
                            this.EditPersonalCategories = vPrivArr[24] == "1";
                        if (vPrivArr.Length > 25)
                            this.EditAllCategories = vPrivArr[25] == "1";
                        if (vPrivArr.Length > 26)
                            this.EditPersonalFormTemplates = vPrivArr[26] == "1";
                        if (vPrivArr.Length > 27)
                            this.EditAllFormTemplates = vPrivArr[27] == "1";
                        if (vPrivArr.Length > 28)
                            this.PrintForms = vPrivArr[28] == "1";
                        if (vPrivArr.Length > 29)
                            this.ExportForms = vPrivArr[29] == "1";
                        if (vPrivArr.Length > 30)
                            this.EditPersonalLayouts = vPrivArr[30] == "1";
                        if (vPrivArr.Length > 31)
                            this.EditAllLayouts = vPrivArr[31] == "1";
                        if (vPrivArr.Length > 32)
                            this.PrintImagesLayouts = vPrivArr[32] == "1";
                        if (vPrivArr.Length > 33)
                            this.ImportEditImages = vPrivArr[33] == "1";
                        if (vPrivArr.Length > 34)
                            this.ExportImages = vPrivArr[34] == "1";
                        if (vPrivArr.Length > 35)
                            this.GeneralAdmin = vPrivArr[35] == "1";
                        // The three note-template flags are read only when all three indices
                        // exist. A string of 37 or 38 values leaves all three false even though
                        // some of their indices are present.
                        if (vPrivArr.Length > 38)
                        {
                            this.CreateNoteTemplates = vPrivArr[36] == "1";
                            this.EditNoteTemplates = vPrivArr[37] == "1"; 
                            this.DeleteNoteTemplates = vPrivArr[38] == "1";
                        }
                        if (vPrivArr.Length > 39)
                            this.PatientView = vPrivArr[39] == "1";
                        if (vPrivArr.Length > 40)
                            this.SeriesOrgWide  = vPrivArr[40] == "1";
                        if (vPrivArr.Length > 41)
                            this.ScheduleViewAllCalendars = vPrivArr[41] == "1";

                        // The same grouping applies to indices 42 to 44: a string of 43 or 44
                        // values sets none of them.
                        if (vPrivArr.Length > 44)
                        {
                            this.RestrictChart = vPrivArr[42] == "1";
                            this.CreateEditServiceCodes = vPrivArr[43] == "1";
                            this.OverridePrices = vPrivArr[44] == "1";
                        }
                        // This pair needs at least 47 values. With exactly 46, index 45 is present
                        // but both flags stay false.
                        if (vPrivArr.Length > 46)
                        {
                            this.Financial = vPrivArr[45] == "1";
                            this.UnallocationOfpayments = vPrivArr[46] == "1";
                        }
                        if (vPrivArr.Length > 47)
                            this.FinancialAdmin = vPrivArr[47] == "1";
                        if (vPrivArr.Length > 48)
                            this.FinancialReport = vPrivArr[48] == "1";
                        // A full fifty-value string from the getter reaches this last check, so
                        // passing Value back through the setter restores every flag.
                        if (vPrivArr.Length > 49)
                            this.SchoolITAdmin = vPrivArr[49] == "1";
                    }
                }
                catch (Exception e) { LogDAO.Write("UserPrivilege.value", "BLUE", e); }
            }
        }

        /// <summary>
        /// Encrypts the Value string with Transform and the two Ramz values on get, and decrypts on
        /// set. The decrypted text then goes through the Value setter, so it follows the same
        /// length rules and resets unread flags to false.
        /// </summary>
        public string _value { get { return Global.Abstract.Transform.Encrypt(this.Value, Global.Abstract.Ramz.dnaRamz, Global.Abstract.Ramz.rnaRamz); } set { this.Value = Global.Abstract.Transform.Decrypt(value, Global.Abstract.Ramz.dnaRamz, Global.Abstract.Ramz.rnaRamz); } }

        /// <summary>
        /// Builds a fresh set with everything false except eight flags and returns its Value
        /// string, without reading this instance. The result has 1 at indices 7, 12, 13, 15, 30,
        /// 31, 33 and 39, which are PatientHistoryView, SeriesCreate, SeriesEdit,
        /// PrintPresentation, EditPersonalLayouts, EditAllLayouts, ImportEditImages and
        /// PatientView. Every other value of the fifty is 0.
        /// </summary>
        public string getDefPriv(String iUserPrivilege)
        {
            return new UserPrivilege(false)
            {
                PrintPresentation = true, SeriesEdit = true, SeriesCreate = true, PatientView = true,
                PatientHistoryView = true, ImportEditImages = true, EditPersonalLayouts = true, EditAllLayouts = true
            }.Value;
        }
    }
}
