/*
 * Carries one action item of a treatment between a database row and a compact XML string. The
 * reader constructor maps columns by name. ToXmlString writes fifteen values into the o attribute,
 * eleven integers and then four costs as invariant-culture decimals, with the notes in s1 and s2
 * and the service code id in sc. parseXMLNode, used by both the string and XmlNode constructors,
 * reads the same positions back. ServiceCode always exists; only its ServiceCodeId changes.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.Text;
using System.Web;
using System.Xml;
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using Newtonsoft.Json;
using BLUE.Abstract.Financial;

namespace BLUE.Abstract.Briefcase
{
    /// <summary>
    /// A procedure to do for a TreatmentItem: its service code and costs, priority and state.
    /// </summary>
    public class TreatmentActionItem : ClassBase
    {
        [JsonProperty("_tai1")] public int TreatmentId = -1;
        [JsonProperty("_tai2")] public int TreatmentItemIdAttacher = -1;
        [JsonProperty("_tai3")] public int InternalTreatmentItemIdAttacher = -1;
        [JsonProperty("_tai4")] public int Index;
        [JsonProperty("_tai5")] public short Completed;
        [JsonProperty("_tai6")] public TreatmentNatureTypes TreatmentNature;
        [JsonProperty("_tai7")] public NoteTypes NoteType;
        [JsonProperty("_tai8")] public PriorityTypes Priority;
        [JsonProperty("_tai9")] public ActionStatus ActionStatus;
        [JsonProperty("_tai10")] public double ServiceCodeCost;
        [JsonProperty("_tai11")] public double ServiceCodeLab;
        [JsonProperty("_tai12")] public double ServiceCodeMat;
        [JsonProperty("_tai13")] public double ServiceCodeOther;
        [JsonProperty("_tai14")] public string Notes = string.Empty;
        [JsonProperty("_tai15")] public string ActionNote = string.Empty;
        [JsonProperty("_tai16")] public ServiceCode ServiceCode = new ServiceCode();

        public TreatmentActionItem()
        {
        }

        /// <summary>
        /// Reads the columns of one row; a failure is logged and leaves the rest at their
        /// defaults.
        /// </summary>
        public TreatmentActionItem(SqlDataReader iReader)
        {
            try
            {
                Id = Convert.ToInt32(iReader["id"]);
                Status = (StatusType)(iReader["status"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["status"]));
                TreatmentId = iReader["t_id"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["t_id"]);
                TreatmentItemIdAttacher = iReader["ti_aid"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["ti_aid"]);
                InternalTreatmentItemIdAttacher = iReader["_ti_aid"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["_ti_aid"]);
                Index = iReader["idx"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["idx"]);
                // Convert.ToInt16 throws for a value outside the short range; the catch logs it,
                // and the fields after it keep their defaults.
                Completed = iReader["completed"] == DBNull.Value ? (short)0 : Convert.ToInt16(iReader["completed"]);
                TreatmentNature = (TreatmentNatureTypes)(iReader["nature"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["nature"]));
                NoteType = (NoteTypes)(iReader["note_typ"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["note_typ"]));
                Priority = (PriorityTypes)(iReader["priority"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["priority"]));
                ActionStatus = (ActionStatus)(iReader["action_status"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["action_status"]));
                // A null cost column gives 0, and so do the lab, material and other costs below.
                ServiceCodeCost = iReader["sc_cost"] == DBNull.Value ? 0 : Convert.ToDouble(iReader["sc_cost"]);
                ServiceCodeLab = iReader["sc_lab"] == DBNull.Value ? 0 : Convert.ToDouble(iReader["sc_lab"]);
                ServiceCodeMat = iReader["sc_mat"] == DBNull.Value ? 0 : Convert.ToDouble(iReader["sc_mat"]);
                ServiceCodeOther = iReader["sc_other"] == DBNull.Value ? 0 : Convert.ToDouble(iReader["sc_other"]);
                Notes = iReader["notes"].ToString();
                ActionNote = iReader["action_note"].ToString();
                // A null serviceCode_id sets -1 on the ServiceCode object that always exists,
                // rather than leaving no ServiceCode.
                ServiceCode.ServiceCodeId = iReader["serviceCode_id"] == DBNull.Value ? -1 : Convert.ToInt32(iReader["serviceCode_id"]);
            }
            catch (Exception ex)
            {
                LogDAO.Write("TreatmentActionItem.SqlDataReader", "BLUE", ex);
            }
        }

        /// <summary>
        /// Parses the string of ToXmlString; an empty string leaves the defaults and a failure
        /// is logged.
        /// </summary>
        public TreatmentActionItem(string iXmlString, XmlStringTypes iType = XmlStringTypes.Full)
        {
            try
            {
                if (!string.IsNullOrEmpty(iXmlString))
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(iXmlString);
                    parseXMLNode(xmlDoc.DocumentElement);
                }
            }
            catch (Exception ex)
            {
                LogDAO.Write("TreatmentActionItem", "BLUE", ex);
            }
        }

        /// <summary>
        /// This constructor has no try/catch, so a malformed node throws to the caller instead of
        /// being logged.
        /// </summary>
        public TreatmentActionItem(XmlNode iXmlNode, XmlStringTypes iType = XmlStringTypes.Full)
        {
            parseXMLNode(iXmlNode);
        }

        /// <summary>
        /// The numbers in the "o" attribute, in field order after Id and Status, and each text
        /// in an element of its own.
        /// </summary>
        public override string ToXmlString(CompactType iCompactType)
        {
            StringBuilder xml = new StringBuilder();
            // Costs use the invariant culture, so the decimal separator is always a dot. For
            // example, 12.5 under a culture with a decimal comma would become 12,5 and split into
            // two entries, shifting every later position by one.
            xml.Append("<tai x='" + (int)iCompactType + "' o='" + Id + "," + (int)Status + "," + TreatmentId + "," + TreatmentItemIdAttacher + "," + InternalTreatmentItemIdAttacher + "," + Index + "," + Completed + "," + (int)TreatmentNature + "," + (int)NoteType + "," + (int)Priority + "," + (int)ActionStatus + "," + ServiceCodeCost.ToString(CultureInfo.InvariantCulture) + "," + ServiceCodeLab.ToString(CultureInfo.InvariantCulture) + "," + ServiceCodeMat.ToString(CultureInfo.InvariantCulture) + "," + ServiceCodeOther.ToString(CultureInfo.InvariantCulture) + "'>");
            // HTML-encoding keeps characters such as < and & in the notes as text inside the
            // elements.
            xml.Append("<s1>" + HttpUtility.HtmlEncode(Notes) + "</s1>");
            xml.Append("<s2>" + HttpUtility.HtmlEncode(ActionNote) + "</s2>");
            // Only the id of ServiceCode is written; its other data does not travel in this XML.
            xml.Append("<sc>" + ServiceCode.ServiceCodeId + "</sc>");
            xml.Append("</tai>");
            return xml.ToString();
        }

        public override string ToXmlString()
        {
            return ToXmlString(CompactType.Full);
        }

        private void parseXMLNode(XmlNode iNode)
        {
            int lInt;
            long lLong;
            // Needs fifteen entries in o; a shorter list throws IndexOutOfRangeException after the
            // earlier fields are set.
            string[] o = iNode.Attributes["o"].Value.Split(',');
            Int32.TryParse(o[0], out Id);
            Int32.TryParse(o[1], out lInt); Status = (StatusType)lInt;
            Int32.TryParse(o[2], out TreatmentId);
            Int32.TryParse(o[3], out TreatmentItemIdAttacher);
            Int32.TryParse(o[4], out InternalTreatmentItemIdAttacher);
            Int32.TryParse(o[5], out Index);
            // Int16.TryParse gives 0 for a non-number or a value outside -32768 to 32767.
            Int16.TryParse(o[6], out Completed);
            Int32.TryParse(o[7], out lInt); TreatmentNature = (TreatmentNatureTypes)lInt;
            Int32.TryParse(o[8], out lInt); NoteType = (NoteTypes)lInt;
            Int32.TryParse(o[9], out lInt); Priority = (PriorityTypes)lInt;
            Int32.TryParse(o[10], out lInt); ActionStatus = (ActionStatus)lInt;
            // The invariant culture matches the writer. NumberStyles.Any also accepts forms such
            // as a sign or an exponent, and a failed parse sets the cost to 0.
            Double.TryParse(o[11], NumberStyles.Any, CultureInfo.InvariantCulture, out ServiceCodeCost);
            Double.TryParse(o[12], NumberStyles.Any, CultureInfo.InvariantCulture, out ServiceCodeLab);
            Double.TryParse(o[13], NumberStyles.Any, CultureInfo.InvariantCulture, out ServiceCodeMat);
            Double.TryParse(o[14], NumberStyles.Any, CultureInfo.InvariantCulture, out ServiceCodeOther);
            Notes = HttpUtility.HtmlDecode(iNode["s1"].InnerText);
            ActionNote = HttpUtility.HtmlDecode(iNode["s2"].InnerText);
            // A missing sc element throws; a non-numeric one sets ServiceCodeId to 0, not the -1
            // that the row constructor uses for null.
            Int32.TryParse(iNode["sc"].InnerText, out ServiceCode.ServiceCodeId);
        }
    }


    /// <summary>
    /// The state of a treatment's action item; stored as a number. No member is named in the
    /// code.
    /// </summary>
    public enum ActionStatus
    {
    }
}
