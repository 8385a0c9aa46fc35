/*
 * Represents one history entry: an action of a given type, taken by a user on a client at a time
 * stamp, together with the object the action concerned. Entries can be built from a database row,
 * from XML produced by ToXmlString, or as a list from XML or JSON through ParseClientHistoryItems.
 * On the XML path, parseXML reads a comma-separated header and several child elements. It then
 * uses Type to decide which concrete class to build for RefPrimaryObject, so the action type and
 * the nested element must agree. The time zone methods rewrite TimeStamp in place. ToXmlString
 * converts only the value it writes and leaves the field unchanged.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Xml;
using BLUE.Abstract.Briefcase;
using BLUE.Abstract.ChairSide;
using BLUE.Abstract.Financial;
using BLUE.Abstract.Schedule;
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using BLUE.Global.Tools;
using Newtonsoft.Json;

namespace BLUE.Abstract.Generic
{
    /// <summary>
    /// Status and ErrorMessage come from ClassBase. The JsonProperty keys below fix the JSON names,
    /// so renaming one changes which stored JSON values reach which field.
    /// </summary>
    public class HistoryItem : ClassBase
    {
        /// <summary>
        /// -1 marks a value not yet set; the reader constructor uses the same marker for nullable
        /// columns.
        /// </summary>
        [JsonProperty("_hi1")]
        public long Id = -1;
        /// <summary>
        /// Filled from the parent_id column or from the second value of the XML header; it stays -1
        /// when that column is null.
        /// </summary>
        [JsonProperty("_hi2")]
        public long ClientSessionId = -1;
        [JsonProperty("_hi3")]
        public int ClientId = -1;
        /// <summary>
        /// The reader constructor fills only ByUser.Id, while the XML path replaces the whole
        /// object from the u element.
        /// </summary>
        [JsonProperty("_hi4")]
        public User ByUser = new User();
        /// <summary>
        /// In parseXML this chooses which class RefPrimaryObject is built as; it is written to XML
        /// as a short.
        /// </summary>
        [JsonProperty("_hi5")]
        public ActionTypes Type;
        /// <summary>
        /// After XML parsing its runtime type depends on Type, while the reader constructor sets
        /// only the Id of the default ClassBase.
        /// </summary>
        [JsonProperty("_hi6")]
        public ClassBase RefPrimaryObject = new ClassBase();
        /// <summary>
        /// Only the reader constructor sets this, from _table2_id or -1 when that is null; the XML
        /// read and write paths leave it out.
        /// </summary>
        [JsonProperty("_hi7")]
        public ClassBase RefSecondaryObject = new ClassBase();
        /// <summary>
        /// Defaults to the local time at construction; the XML form stores it as ticks.
        /// </summary>
        [JsonProperty("_hi8")]
        public DateTime TimeStamp = DateTime.Now;
        [JsonProperty("_hi9")]
        public bool ShowImage = false;
        /// <summary>
        /// As with ByUser, the reader constructor sets only the Id (-1 for a null off_id), and XML
        /// replaces the object from the of element.
        /// </summary>
        [JsonProperty("_hi10")]
        public Office Off = new Office();
        [JsonProperty("_hi11")]
        public int OrgId = -1;
        /// <summary>
        /// Optional: written as the HTML-encoded c element only when not null, and null after
        /// parsing when that element is absent.
        /// </summary>
        [JsonProperty("_hi12")]
        public string ClientName;
        /// <summary>
        /// Optional; read from and written to the hr element only when present.
        /// </summary>
        [JsonProperty("_hi13")]
        public HistoryRev Rev;

        /// <summary>
        /// Compares the date part with the machine's current local date, so the answer depends on
        /// whether TimeStamp has been converted to local time. Because it is get-only, Json.NET
        /// writes it but does not set it when reading.
        /// </summary>
        [JsonProperty("_hi14")]
        public bool IsToday => TimeStamp.Date == DateTime.Now.Date;

        /// <summary>
        /// Builds the list from JSON when iUseJSON is true, otherwise from XML, with one entry per
        /// child of the root element. Any exception here, such as malformed input, yields null
        /// rather than an empty list. A bad child node does not, because the XmlNode constructor
        /// logs its own errors and still returns an entry.
        /// </summary>
        public static List<HistoryItem> ParseClientHistoryItems(string iXmlStr, bool iUseJSON = false)
        {
            try
            {
                List<HistoryItem> items = new List<HistoryItem>();

                if (iUseJSON)
                {
                    items = Newtonsoft.Json.JsonConvert.DeserializeObject<List<HistoryItem>>(iXmlStr);
                }
                else
                {
                    XmlDocument xml = new XmlDocument();
                    xml.LoadXml(iXmlStr);

                    foreach (XmlNode hNode in xml.DocumentElement.ChildNodes)
                    {
                        items.Add(new HistoryItem(hNode));
                    }
                }

                return items;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Only this constructor sets Status to Active; the other constructors do not chain to it.
        /// </summary>
        public HistoryItem()
        {
            Status = StatusType.Active;
        }

        /// <summary>
        /// Sets only the client id, user id and action type; every other field keeps its default.
        /// </summary>
        public HistoryItem(int iClientId, int iUserId, ActionTypes iType)
        {
            ClientId = iClientId;
            ByUser.Id = iUserId;
            Type = iType;
        }

        /// <summary>
        /// Reads one row by column name; parent_id, _table2_id and off_id may be null and map to
        /// -1, while the other columns are converted directly. A failure is logged and swallowed,
        /// so fields read before it stay set and the rest keep their defaults.
        /// </summary>
        public HistoryItem(SqlDataReader iReader)
        {
            try
            {
                Id = Convert.ToInt64(iReader["id"]);
                ClientSessionId = (iReader["parent_id"] == DBNull.Value) ? -1 : Convert.ToInt64(iReader["parent_id"]);
                ClientId = Convert.ToInt32(iReader["client_id"]);
                ByUser.Id = Convert.ToInt32(iReader["user_id"]);
                Type = (ActionTypes)Convert.ToInt32(iReader["tAction_id"]);
                RefPrimaryObject.Id = Convert.ToInt32(iReader["_table1_id"]);
                RefSecondaryObject.Id = iReader["_table2_id"] == DBNull.Value ? -1 : Convert.ToInt32(iReader["_table2_id"]);
                TimeStamp = Convert.ToDateTime(iReader["TimeStamp"]);
                Off.Id = iReader["off_id"] == DBNull.Value ? -1 : Convert.ToInt32(iReader["off_id"]);
                OrgId = Convert.ToInt32(iReader["org_id"]);
            }
            catch (Exception e)
            { LogDAO.Write("HistoryItem.Parse", "BLUE", e, EventLogEntryType.Error, true); }
        }
        /// <summary>
        /// An empty string leaves a default entry. A parse failure is logged and puts an error text
        /// on RefPrimaryObject instead of throwing.
        /// </summary>
        public HistoryItem(string iXmlString)
        {
            try
            {
                if (iXmlString != "")
                {
                    XmlDocument xml = new XmlDocument();
                    xml.LoadXml(iXmlString);
                    parseXML(xml.DocumentElement);
                }
            }
            catch (Exception ex)
            {
                // If parseXML had already replaced RefPrimaryObject before failing, the message
                // lands on that new object.
                RefPrimaryObject.ErrorMessage = "--- ITEM COULD NOT BE RETRIEVED ---";
                LogDAO.Write("HistoryItem.FromXMLString", "BLUE", ex, EventLogEntryType.Error, true);
            }
        }

        /// <summary>
        /// Same recovery as the string constructor, with the node parsed directly, so one bad child
        /// does not stop ParseClientHistoryItems.
        /// </summary>
        public HistoryItem(XmlNode iXmlNode)
        {
            try
            {
                parseXML(iXmlNode);
            }
            catch (Exception ex)
            {
                RefPrimaryObject.ErrorMessage = "--- ITEM COULD NOT BE RETRIEVED ---";
                LogDAO.Write("HistoryItem.FromXMLString", "BLUE", ex, EventLogEntryType.Error, true);
            }
        }

        /// <summary>
        /// Reads the o header, then the u, of, hr and c children, then builds RefPrimaryObject from
        /// the first child of r1. A missing o attribute, a missing r1 element or fewer than eight
        /// header values throws, and the calling constructor catches it.
        /// </summary>
        private void parseXML(XmlNode iNode)
        {
            short tmpShort = 0;
            long tmpLong = 0;

            // Master ID
            string[] keywords = iNode.Attributes["o"].Value.Split(',');
            // The header order is id, session id, client id, action type, ticks, a slot skipped
            // here, status and org id. For example 42,7,15,3,T,0,1,2 gives Id 42, ClientSessionId
            // 7, ClientId 15, Type 3, Status 1 and OrgId 2. A value that fails TryParse sets its
            // field to 0, not -1.
            long.TryParse(keywords[0], out Id);
            long.TryParse(keywords[1], out ClientSessionId);
            int.TryParse(keywords[2], out ClientId);
            short.TryParse(keywords[3], out tmpShort);
            Type = (ActionTypes)tmpShort;

            long.TryParse(keywords[4], out tmpLong);
            // The ticks are used as stored, with no zone conversion and an unspecified DateTime
            // kind.
            TimeStamp = new DateTime(tmpLong);
            short.TryParse(keywords[6], out tmpShort);
            Status = (StatusType)tmpShort;
            int.TryParse(keywords[7], out OrgId);

            // Unlike the reader constructor, these lines replace the default User and Office
            // objects outright.
            ByUser = new User(iNode["u"]);
            Off = new Office(iNode["of"]);
            // hr and c are optional and give null when absent.
            Rev = (iNode["hr"] == null) ? null : new HistoryRev(iNode["hr"]);
            ClientName = (iNode["c"] == null) ? null : System.Web.HttpUtility.HtmlDecode(iNode["c"].InnerText);

            // r1 must exist. Its first child is the element of the object concerned, whose name is
            // checked only for the Connect sharing actions.
            XmlNode tempNode = iNode["r1"].FirstChild;
            // Action types not listed leave RefPrimaryObject unchanged, which for a new entry is
            // the default ClassBase.
            switch (Type)
            {
                case ActionTypes.Shown_Presentation:
                case ActionTypes.Presentation_Printed:
                    RefPrimaryObject = new PPresentation(tempNode);
                    break;
                case ActionTypes.Shown_Scene:
                    RefPrimaryObject = new PScene(tempNode);
                    break;
                case ActionTypes.Shown_Series:
                    RefPrimaryObject = new PSeries(tempNode);
                    break;
                case ActionTypes.Patient_Created:
                case ActionTypes.Patient_Updated:
                case ActionTypes.Patient_Viewed:
                case ActionTypes.Client_Logged_In:
                    RefPrimaryObject = new Client(tempNode);
                    break;
                case ActionTypes.Status_Changed:
                case ActionTypes.Profile_Picture_Updated:
                case ActionTypes.Current_Status_Changed:
                case ActionTypes.Patient_History_Printed:
                case ActionTypes.Patient_Seen:
                    // These actions carry only an id, read from the child's o attribute into the
                    // existing object; a failed parse sets it to 0.
                    int.TryParse(tempNode.Attributes["o"].Value, out RefPrimaryObject.Id);
                    break;
                case ActionTypes.Contact_Added:
                case ActionTypes.Contact_Updated:
                    RefPrimaryObject = new Contact(tempNode);
                    break;
                case ActionTypes.Location_Added:
                case ActionTypes.Location_Updated:
                    RefPrimaryObject = new BLUE.Global.Abstract.Location(tempNode);
                    break;
                case ActionTypes.Alert_Added:
                case ActionTypes.Alert_Updated:
                    RefPrimaryObject = new ClientAlert(tempNode);
                    break;
                case ActionTypes.Image_Added:
                case ActionTypes.Image_Updated:
                case ActionTypes.Image_Category_Changed:
                case ActionTypes.Patient_Image_Printed:
                case ActionTypes.Patient_Image_Edited:
                case ActionTypes.Administrative_Image_Imported:
				case ActionTypes.Administrative_Image_Edited:
				case ActionTypes.Administrative_Image_Printed:
				case ActionTypes.Patient_Claim_Printed:
                case ActionTypes.Patient_Financial_Print:
                    RefPrimaryObject = new ClientImage(tempNode);
                    break;
                case ActionTypes.Layout_Added:
                case ActionTypes.Layout_Updated:
                case ActionTypes.Layout_Printed:
                    RefPrimaryObject = new BLUE.Abstract.Briefcase.Layout(tempNode);
                    break;
                case ActionTypes.Note_Added:
                case ActionTypes.Note_Updated:
                case ActionTypes.Patient_Medical_History_Added:
                case ActionTypes.Patient_Medical_History_Updated:
                case ActionTypes.Patient_Insurance_Note_Added:
                case ActionTypes.Patient_Insurance_Note_Updated:
                case ActionTypes.Patient_Referral_Note_Added:
                case ActionTypes.Patient_Referral_Note_Updated:
                case ActionTypes.Patient_Staff_Note_Added:
                case ActionTypes.Patient_Staff_Note_Updated:
                    RefPrimaryObject = new Note(tempNode);
                    break;
                case ActionTypes.Form_Added:
                case ActionTypes.Form_Updated:
                case ActionTypes.Form_Printed:
                case ActionTypes.Administrative_Form_Filled_Out:
				case ActionTypes.Administrative_Form_Updated:
				case ActionTypes.Administrative_Form_Printed:
                    RefPrimaryObject = new CompletedForm(tempNode);
                    break;
                case ActionTypes.Office_New_Assignment:
                case ActionTypes.Office_Update_Assignment:
                case ActionTypes.Office_Unassigned:
				case ActionTypes.Office_Set_Default:
                    RefPrimaryObject = new Office(tempNode);
                    break;
                case ActionTypes.Anesthetics_Administrated:
                case ActionTypes.Anesthetics_Updated:
                    RefPrimaryObject = new Anesthetics(tempNode);
                    break;
                case ActionTypes.Filling_Performed:
                case ActionTypes.Filling_Updated:
                    RefPrimaryObject = new Filling(tempNode);
                    break;
                case ActionTypes.Patient_Session_Opened:
                case ActionTypes.Patient_Session_Altered:
                case ActionTypes.Patient_Session_Closed:
                    RefPrimaryObject = new ClientSession(tempNode);
                    break;
                case ActionTypes.Email_Sent:
                case ActionTypes.Email_Viewed:
                    RefPrimaryObject = new EmailTransaction(tempNode);
                    break;
                case ActionTypes.Height_Measured:
                case ActionTypes.Weight_Measured:
                case ActionTypes.Waist_Circumference_Measured:

                case ActionTypes.Blood_Type_Recorded:
                case ActionTypes.Eye_Color_Recorded:
                case ActionTypes.Skin_Tone_Recorded:
                case ActionTypes.Hair_Color_Recorded:
                case ActionTypes.Blood_Pressure_Recorded:
                case ActionTypes.Heart_Beat_Recorded:
                case ActionTypes.Sleep_Hours_Recorded:
                    RefPrimaryObject = new ClientBodyRecord(tempNode);
                    break;
                case ActionTypes.Call_Trax_Added:
                case ActionTypes.Call_Trax_Updated:
                    RefPrimaryObject = new ClientCallTransaction(tempNode);
                    break;
                case ActionTypes.Patient_Signature_Obtained:
                case ActionTypes.Patient_Signature_Updated:
                case ActionTypes.User_Signature_Obtained:
                case ActionTypes.User_Signature_Updated:
                    RefPrimaryObject = new BLUE.Global.Abstract.ClientSigniture(tempNode);
                    break;
                case ActionTypes.Patient_Medication:
                    RefPrimaryObject = new ClientMeds(tempNode);
                    break;
                case ActionTypes.Medication_Added:
                    RefPrimaryObject = new ClientMedsItem(tempNode);
                    break;
				case ActionTypes.Prescription_Locked:
				case ActionTypes.Prescription_UnLocked:
				case ActionTypes.Prescription_Picked_Up:
				    RefPrimaryObject = new ClientMedsItemHist(tempNode);
				    break;
                case ActionTypes.Service_Bill_Created:
                case ActionTypes.Service_Bill_Updated:
                    RefPrimaryObject = new ServiceBill(tempNode);
                    break;
                case ActionTypes.Patient_Appointment_Advised:
                        RefPrimaryObject = new NextAppointment(tempNode);
                    break;
                case ActionTypes.Patient_Appointment_Booked:
                    RefPrimaryObject = new Appointment(tempNode);
                    break;
                case ActionTypes.Provider_Added:
                case ActionTypes.Provider_Removed:
                    RefPrimaryObject = new PeopleLink(tempNode);
                    break;
                case ActionTypes.Treatment_Plan_Added:
                case ActionTypes.Initial_State_Added:
                case ActionTypes.Treatment_Performed:
                case ActionTypes.Current_State_Charted:
                case ActionTypes.Perio_Charted:
                    RefPrimaryObject = new Treatment(tempNode);
                    break;
                case ActionTypes.Message_To_Patient:
                case ActionTypes.Message_From_Patient:
                    RefPrimaryObject = new BroadcastItem(tempNode);
                    break;
                case ActionTypes.Shared_On_Connect:
                case ActionTypes.UnShared_From_Connect:
                case ActionTypes.Patient_Viewed_Shared_Material:
                    // Shared material can be of several kinds, so the element name picks the
                    // class: p, ci, cf or sf, with any other name falling back to ConnectItem.
                    if (tempNode.Name == "p")
                    {
                        RefPrimaryObject = new PPresentation(tempNode);
                    }
                    else if (tempNode.Name == "ci")
                    {
                        RefPrimaryObject = new ClientImage(tempNode);
                    }
                    else if (tempNode.Name == "cf")
                    {
                        RefPrimaryObject = new CompletedForm(tempNode);
                    }
                    else if (tempNode.Name == "sf")
                    {
                        RefPrimaryObject = new SmartForm(tempNode);
                    }
                    else
                    {
                        RefPrimaryObject = new ConnectItem(tempNode);
                    }
                    break;
                case ActionTypes.Patient_Invited_To_Join_Connect:
                case ActionTypes.Patient_Joined_Connect:
                    RefPrimaryObject = new Contact(tempNode);
                    break;
                case ActionTypes.Patient_Claim_Sent:
                    RefPrimaryObject = new ClaimTransaction(tempNode);
                    break;
                case ActionTypes.Patient_Invoice_Saved:
                case ActionTypes.Patient_Invoice_Edited:
                    RefPrimaryObject = new ServiceBill(tempNode);
                    break;
                case ActionTypes.Patient_Payment_Saved:
                case ActionTypes.Patient_Payment_Edited:
                    RefPrimaryObject = new ServicePayment(tempNode);
                    break;
                case ActionTypes.eConsult_Launched:

                    RefPrimaryObject = new ConnectItem(tempNode);
                    break;

                case ActionTypes.Layout_Image_Added_To:
                case ActionTypes.Linked_To:
                case ActionTypes.UnLinked_From:
                    RefPrimaryObject = new ConnectItem(tempNode);
                    break;

            }
        }

        /// <summary>
        /// Writes the x element in the header order parseXML reads, with 0 in the slot parseXML
        /// skips. iRsa is passed only to Rev. On an exception the error is logged and the text
        /// built so far is returned.
        /// </summary>
        public override string ToXmlString(CompactType iCompactTypes, RSAKilid iRsa, TimeZoneInfo iTimeZoneInfo)
        {
            System.Text.StringBuilder output = new System.Text.StringBuilder();

            try
            {
                // TimeStamp is converted with iTimeZoneInfo before its ticks are written, and
                // parseXML does not convert back. For Id 42, session 7, client 15, Type 3, Status
                // 1 and OrgId 2 the attribute reads o='42,7,15,3,ticks,0,1,2'.
                output.Append("<x o='" + Id.ToString() + "," + ClientSessionId.ToString() + "," + ClientId.ToString() + "," +
                              ((short)Type).ToString() + "," + Utils.ConvertEasternTimeTo(TimeStamp, iTimeZoneInfo).Ticks.ToString() + ",0," +
                              ((short)Status).ToString() + "," + OrgId.ToString() + "'>");
                output.Append(ByUser.ToXmlString());
                output.Append(Off.ToXmlString());
                output.Append(Rev == null ? "" : Rev.ToXmlString(iCompactTypes, iRsa, iTimeZoneInfo));
                // The name is HTML-encoded here and decoded by parseXML, so markup characters in
                // it do not alter the element structure.
                output.Append(ClientName == null ? "" : "<c>" + System.Web.HttpUtility.HtmlEncode(ClientName) + "</c>");
                // RefPrimaryObject writes its own element inside r1, which parseXML reads back as
                // the first child of r1.
                output.Append("<r1>" + RefPrimaryObject.ToXmlString(iCompactTypes) + "</r1>");
                output.Append("</x>");
            }
            catch (Exception e)
            { LogDAO.Write("HistoryItem.ToXmlString", "BLUE", e, EventLogEntryType.Error, true); }

            return output.ToString();
        }

        /// <summary>
        /// Looks up the zone by id, which throws for an unknown id, and rewrites TimeStamp in
        /// place, so calling it twice converts twice. Only TimeStamp changes, not the nested
        /// objects.
        /// </summary>
        public override void ConvertFromEasternToLocal(string iTimeZoneId)
        {
            TimeZoneInfo timeZone = TimeZoneInfo.FindSystemTimeZoneById(iTimeZoneId);
            TimeStamp = Utils.ConvertEasternTimeTo(TimeStamp, timeZone);
        }
        /// <summary>
        /// The reverse of ConvertFromEasternToLocal, with the same in-place rewrite of TimeStamp
        /// alone.
        /// </summary>
        public override void ConvertFromLocalToEastern(string iTimeZoneId)
        {
            TimeZoneInfo timeZone = TimeZoneInfo.FindSystemTimeZoneById(iTimeZoneId);
            TimeStamp = Utils.ConvertLocalToEastern(TimeStamp, timeZone);
        }
    }
}
