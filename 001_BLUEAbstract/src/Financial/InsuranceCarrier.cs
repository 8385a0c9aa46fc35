/*
 * Holds one insurance carrier's record and moves it between three forms: a database row, a compact
 * XML string, and JSON through the short property names. The row constructor and the XML parser
 * fill the same public fields. ToXmlString writes the layout that parseXMLNode reads back, so the
 * position of each number in the "o" attribute and each element name must stay in step across both
 * methods. The row and string constructors log failures instead of throwing, so a caller may get a
 * half-filled object.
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

namespace BLUE.Abstract.Financial
{
    /// <summary>
    /// An insurance carrier: its contact details, the claim form and network it takes, and how
    /// claims are sent to it.
    /// </summary>
    public class InsuranceCarrier : ClassBase
    {
        [JsonProperty("_ic1")] public int OrgId;
        [JsonProperty("_ic2")] public int CarrierId;
        /// <summary>
        /// Starts at -1 only for an object built empty; the row constructor turns a NULL scpg_id
        /// into 0, and parseXMLNode writes 0 when its value fails to parse.
        /// </summary>
        [JsonProperty("_ic3")] public int ServiceCodeGroupId = -1;
        [JsonProperty("_ic4")] public int AcceptedWindow;
        /// <summary>
        /// This enum and the two after it are stored as plain integers, both in the row and in the
        /// "o" attribute, and cast back without checking that the value is a defined member.
        /// </summary>
        [JsonProperty("_ic5")] public InsuranceFormTypes InsuranceForm;
        [JsonProperty("_ic6")] public InsuranceNetworkTypes Network;
        [JsonProperty("_ic7")] public InsuranceEncryptionType EncryptionType;
        [JsonProperty("_ic8")] public int TransactionVersion;
        [JsonProperty("_ic9")] public string Name = string.Empty;
        [JsonProperty("_ic10")] public string EDIOptions = string.Empty;
        [JsonProperty("_ic11")] public string Notes = string.Empty;
        [JsonProperty("_ic12")] public string TransPrefix = string.Empty;
        [JsonProperty("_ic13")] public string Phone = string.Empty;
        [JsonProperty("_ic14")] public string Fax = string.Empty;
        [JsonProperty("_ic15")] public string Email = string.Empty;
        [JsonProperty("_ic16")] public string Other = string.Empty;
        [JsonProperty("_ic17")] public string Contact = string.Empty;
        [JsonProperty("_ic18")] public Location Location = new Location();

        public InsuranceCarrier()
        {
        }

        /// <summary>
        /// Reads the columns of one row; a failure is logged and leaves the rest at their
        /// defaults.
        /// </summary>
        public InsuranceCarrier(SqlDataReader iReader)
        {
            try
            {
                // Id is read with no DBNull check, so a NULL id throws InvalidCastException here,
                // the catch logs it, and every field stays at its initialiser default.
                Id = Convert.ToInt32(iReader["id"]);
                // Each nullable numeric column maps NULL to 0 before the cast; a column that fails
                // to convert stops the reads there, keeping the fields already assigned above it.
                Status = (StatusType)(iReader["status"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["status"]));
                OrgId = iReader["org_id"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["org_id"]);
                CarrierId = iReader["carrierId"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["carrierId"]);
                ServiceCodeGroupId = iReader["scpg_id"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["scpg_id"]);
                AcceptedWindow = iReader["accepted_win"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["accepted_win"]);
                InsuranceForm = (InsuranceFormTypes)(iReader["insForm_typ"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["insForm_typ"]));
                Network = (InsuranceNetworkTypes)(iReader["net_typ"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["net_typ"]));
                EncryptionType = (InsuranceEncryptionType)(iReader["enc_typ"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["enc_typ"]));
                TransactionVersion = iReader["ver_typ"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["ver_typ"]);
                // DBNull.ToString() returns an empty string, so NULL text columns become ""
                // without a check.
                Name = iReader["name"].ToString();
                EDIOptions = iReader["edi_options"].ToString();
                Notes = iReader["notes"].ToString();
                TransPrefix = iReader["trans_prefix"].ToString();
                Phone = iReader["phone"].ToString();
                Fax = iReader["fax"].ToString();
                Email = iReader["email"].ToString();
                Other = iReader["other"].ToString();
                Contact = iReader["contact"].ToString();
                // Location parses its own string form, the same one ToXmlString writes from
                // Location.ValueDB.
                Location = new Location(iReader["location"].ToString());
            }
            catch (Exception ex)
            {
                LogDAO.Write("InsuranceCarrier.SqlDataReader", "BLUE", ex);
            }
        }

        /// <summary>
        /// Parses the string of ToXmlString; an empty string leaves the defaults and a failure
        /// is logged.
        /// </summary>
        public InsuranceCarrier(string iXmlString, XmlStringTypes iType = XmlStringTypes.Full)
        {
            try
            {
                // A null or empty string skips parsing, so the carrier keeps its defaults, with
                // ServiceCodeGroupId at -1.
                if (!string.IsNullOrEmpty(iXmlString))
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    // Malformed XML throws here, and parser errors below (a missing "o" attribute,
                    // fewer than ten values, a missing element) reach the same handler and are
                    // logged.
                    xmlDoc.LoadXml(iXmlString);
                    parseXMLNode(xmlDoc.DocumentElement);
                }
            }
            catch (Exception ex)
            {
                LogDAO.Write("InsuranceCarrier", "BLUE", ex);
            }
        }

        /// <summary>
        /// There is no try/catch here, so any exception from parseXMLNode reaches the caller,
        /// unlike the string constructor.
        /// </summary>
        public InsuranceCarrier(XmlNode iXmlNode, XmlStringTypes iType = XmlStringTypes.Full)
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
            // Ten values in a fixed order: Id, Status, OrgId, CarrierId, ServiceCodeGroupId,
            // AcceptedWindow, form, network, encryption, version; e.g. o='7,1,3,40,-1,30,2,1,0,5'.
            // A new number must be appended here and read at the next index in parseXMLNode.
            xml.Append("<ic x='" + (int)iCompactType + "' o='" + Id + "," + (int)Status + "," + OrgId + "," + CarrierId + "," + ServiceCodeGroupId + "," + AcceptedWindow + "," + (int)InsuranceForm + "," + (int)Network + "," + (int)EncryptionType + "," + TransactionVersion + "'>");
            // HtmlEncode escapes &, <, > and quotes so free text cannot break the element;
            // parseXMLNode applies HtmlDecode to the element text.
            xml.Append("<s1>" + HttpUtility.HtmlEncode(Name) + "</s1>");
            xml.Append("<s2>" + HttpUtility.HtmlEncode(EDIOptions) + "</s2>");
            xml.Append("<s3>" + HttpUtility.HtmlEncode(Notes) + "</s3>");
            xml.Append("<s4>" + HttpUtility.HtmlEncode(TransPrefix) + "</s4>");
            xml.Append("<s5>" + HttpUtility.HtmlEncode(Phone) + "</s5>");
            xml.Append("<s6>" + HttpUtility.HtmlEncode(Fax) + "</s6>");
            xml.Append("<s7>" + HttpUtility.HtmlEncode(Email) + "</s7>");
            xml.Append("<s8>" + HttpUtility.HtmlEncode(Other) + "</s8>");
            xml.Append("<s9>" + HttpUtility.HtmlEncode(Contact) + "</s9>");
            xml.Append("<loc>" + HttpUtility.HtmlEncode(Location.ValueDB) + "</loc>");
            xml.Append("</ic>");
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
            // Values are read back purely by position, so index k must match the k-th value
            // written in ToXmlString.
            string[] o = iNode.Attributes["o"].Value.Split(',');
            Int32.TryParse(o[0], out Id);
            // A value that fails TryParse leaves 0, so an empty second slot, as in o='7,,3,...',
            // sets Status to 0; enums go through lInt because a cast cannot be an out target.
            Int32.TryParse(o[1], out lInt); Status = (StatusType)lInt;
            Int32.TryParse(o[2], out OrgId);
            Int32.TryParse(o[3], out CarrierId);
            Int32.TryParse(o[4], out ServiceCodeGroupId);
            Int32.TryParse(o[5], out AcceptedWindow);
            Int32.TryParse(o[6], out lInt); InsuranceForm = (InsuranceFormTypes)lInt;
            Int32.TryParse(o[7], out lInt); Network = (InsuranceNetworkTypes)lInt;
            Int32.TryParse(o[8], out lInt); EncryptionType = (InsuranceEncryptionType)lInt;
            Int32.TryParse(o[9], out TransactionVersion);
            // The indexer returns null for a missing element, so a missing s1 to s9 or loc throws
            // NullReferenceException.
            Name = HttpUtility.HtmlDecode(iNode["s1"].InnerText);
            EDIOptions = HttpUtility.HtmlDecode(iNode["s2"].InnerText);
            Notes = HttpUtility.HtmlDecode(iNode["s3"].InnerText);
            TransPrefix = HttpUtility.HtmlDecode(iNode["s4"].InnerText);
            Phone = HttpUtility.HtmlDecode(iNode["s5"].InnerText);
            Fax = HttpUtility.HtmlDecode(iNode["s6"].InnerText);
            Email = HttpUtility.HtmlDecode(iNode["s7"].InnerText);
            Other = HttpUtility.HtmlDecode(iNode["s8"].InnerText);
            Contact = HttpUtility.HtmlDecode(iNode["s9"].InnerText);
            Location = new Location(HttpUtility.HtmlDecode(iNode["loc"].InnerText));
        }
    }
}
