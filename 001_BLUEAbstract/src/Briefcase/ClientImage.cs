/*
 * Holds one patient image or document and moves it between a database row, a compact XML element
 * and JSON. The SqlDataReader constructor fills it from a row. ToXmlString writes a "ci" element
 * whose "o" attribute lists the numeric fields and whose child elements hold the texts, the
 * category id and the file names; parseXMLNode reads that element back by the same positions. File
 * names live in the Filenames list: FilenamesDB is the '|'-joined form used by the row and the
 * XML, and FirstFile is a view of the first entry.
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

namespace BLUE.Abstract.Briefcase
{
    /// <summary>
    /// An image or document of a patient's e-file: its files, category, the doctor and the
    /// annotations (ImageItems) drawn on it.
    /// </summary>
    public class ClientImage : ClassBase
    {
        /// <summary>
        /// On a new object the ids start at -1, and OrgId and OffId at 0. The row reader maps a
        /// null id column to 0, not -1.
        /// </summary>
        [JsonProperty("_ci1")] public int ClientId = -1;
        [JsonProperty("_ci2")] public int OrgId;
        [JsonProperty("_ci3")] public int OffId;
        [JsonProperty("_ci4")] public int UserId = -1;
        [JsonProperty("_ci5")] public int ForUserId = -1;
        [JsonProperty("_ci6")] public int DoctorId = -1;
        [JsonProperty("_ci7")] public int ParentId = -1;
        [JsonProperty("_ci8")] public int OffObjId = -1;
        [JsonProperty("_ci9")] public int ClaimTransId = -1;
        [JsonProperty("_ci10")] public int ModifiedBy = -1;
        [JsonProperty("_ci11")] public DocTypes DocType;
        [JsonProperty("_ci12")] public bool WasRetake;
        [JsonProperty("_ci13")] public DateTime DateTaken = DateTime.MinValue;
        [JsonProperty("_ci14")] public string Name = string.Empty;
        [JsonProperty("_ci15")] public string VisualData = string.Empty;
        [JsonProperty("_ci16")] public string DoctorName = string.Empty;
        [JsonProperty("_ci17")] public string Description = string.Empty;
        [JsonProperty("_ci18")] public string RetakeReasonString = string.Empty;
        [JsonProperty("_ci19")] public CategoryBase Category = new CategoryBase();
        /// <summary>
        /// Filenames, ImageItems and History start as empty lists, not null.
        /// </summary>
        [JsonProperty("_ci20")] public List<string> Filenames = new List<string>();
        [JsonProperty("_ci21")] public List<ImageItem> ImageItems = new List<ImageItem>();
        [JsonProperty("_ci22")] public List<ClientImageHistory> History = new List<ClientImageHistory>();

        /// <summary>
        /// The file names as stored: joined by '|'.
        /// </summary>
        [JsonIgnore]
        public string FilenamesDB
        {
            // Example: [a.jpg, b.jpg] is stored as "a.jpg|b.jpg". A file name must not contain
            // '|', or it splits in two on reading.
            get { return string.Join("|", Filenames); }
            // Null reads as an empty list, and empty entries are dropped, so "a||b|" gives [a, b].
            // The setter replaces the list, so references held to the old list no longer follow
            // it.
            set { Filenames = new List<string>((value ?? string.Empty).Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries)); }
        }

        /// <summary>
        /// The first file, the one the image is shown from.
        /// </summary>
        [JsonIgnore]
        public string FirstFile
        {
            get { return Filenames.Count > 0 ? Filenames[0] : string.Empty; }
            set
            {
                // Replaces the first name when there is one, else adds it, so after a set the list
                // has at least one entry.
                if (Filenames.Count > 0) Filenames[0] = value;
                else Filenames.Add(value);
            }
        }

        public ClientImage()
        {
        }

        /// <summary>
        /// Reads the columns of one row; a failure is logged and leaves the rest at their
        /// defaults.
        /// </summary>
        public ClientImage(SqlDataReader iReader)
        {
            try
            {
                // Id is converted without a DBNull check, so a null there throws and every field
                // keeps its default. A failure at any later column keeps the fields read before
                // it; the catch logs the failure.
                Id = Convert.ToInt32(iReader["id"]);
                Status = (StatusType)(iReader["status"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["status"]));
                ClientId = iReader["client_id"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["client_id"]);
                OrgId = iReader["org_id"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["org_id"]);
                OffId = iReader["off_id"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["off_id"]);
                UserId = iReader["user_id"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["user_id"]);
                ForUserId = iReader["forUser_id"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["forUser_id"]);
                DoctorId = iReader["doc_id"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["doc_id"]);
                ParentId = iReader["parent_id"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["parent_id"]);
                OffObjId = iReader["offobj_id"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["offobj_id"]);
                ClaimTransId = iReader["claim_id"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["claim_id"]);
                ModifiedBy = iReader["modby_id"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["modby_id"]);
                DocType = (DocTypes)(iReader["docTyp"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["docTyp"]));
                WasRetake = iReader["retake"] == DBNull.Value ? false : Convert.ToBoolean(iReader["retake"]);
                DateTaken = iReader["dateTaken"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(iReader["dateTaken"]);
                Name = iReader["name"].ToString();
                VisualData = iReader["visData"].ToString();
                DoctorName = iReader["doc_name"].ToString();
                Description = iReader["dsc"].ToString();
                RetakeReasonString = iReader["retake_reason"].ToString();
                // The row gives only the category id, so the name is left empty; a null id gives
                // -1.
                Category = new CategoryBase(iReader["iCat_id"] == DBNull.Value ? -1 : Convert.ToInt32(iReader["iCat_id"]), string.Empty);
                // Set through FilenamesDB so that the '|'-joined column is split into Filenames.
                FilenamesDB = iReader["filename"].ToString();
            }
            catch (Exception ex)
            {
                LogDAO.Write("ClientImage.SqlDataReader", "BLUE", ex);
            }
        }

        /// <summary>
        /// Parses the string of ToXmlString; an empty string leaves the defaults and a failure
        /// is logged.
        /// </summary>
        public ClientImage(string iXmlString, XmlStringTypes iType = XmlStringTypes.Full)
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
                LogDAO.Write("ClientImage", "BLUE", ex);
            }
        }

        public ClientImage(XmlNode iXmlNode, XmlStringTypes iType = XmlStringTypes.Full)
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
            // Fifteen values go in this order, and parseXMLNode reads them by index, so a new
            // field has to take the same position in both. DateTaken is written as Ticks, so
            // MinValue becomes 0. ImageItems and History are not written here.
            xml.Append("<ci x='" + (int)iCompactType + "' o='" + Id + "," + (int)Status + "," + ClientId + "," + OrgId + "," + OffId + "," + UserId + "," + ForUserId + "," + DoctorId + "," + ParentId + "," + OffObjId + "," + ClaimTransId + "," + ModifiedBy + "," + (int)DocType + "," + (WasRetake ? 1 : 0) + "," + DateTaken.Ticks + "'>");
            xml.Append("<s1>" + HttpUtility.HtmlEncode(Name) + "</s1>");
            xml.Append("<s2>" + HttpUtility.HtmlEncode(VisualData) + "</s2>");
            xml.Append("<s3>" + HttpUtility.HtmlEncode(DoctorName) + "</s3>");
            xml.Append("<s4>" + HttpUtility.HtmlEncode(Description) + "</s4>");
            xml.Append("<s5>" + HttpUtility.HtmlEncode(RetakeReasonString) + "</s5>");
            // Texts and file names are HTML-encoded so that characters such as < and & stay inside
            // their elements.
            xml.Append("<c>" + Category.Id + "</c><f>" + HttpUtility.HtmlEncode(FilenamesDB) + "</f>");
            xml.Append("</ci>");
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
            // A missing "o" attribute or child element throws NullReferenceException, and fewer
            // than fifteen values throw IndexOutOfRangeException. The string constructor catches
            // and logs these; the XmlNode constructor passes them to its caller.
            string[] o = iNode.Attributes["o"].Value.Split(',');
            // A value that fails to parse leaves its field at 0 rather than at its default.
            Int32.TryParse(o[0], out Id);
            Int32.TryParse(o[1], out lInt); Status = (StatusType)lInt;
            Int32.TryParse(o[2], out ClientId);
            Int32.TryParse(o[3], out OrgId);
            Int32.TryParse(o[4], out OffId);
            Int32.TryParse(o[5], out UserId);
            Int32.TryParse(o[6], out ForUserId);
            Int32.TryParse(o[7], out DoctorId);
            Int32.TryParse(o[8], out ParentId);
            Int32.TryParse(o[9], out OffObjId);
            Int32.TryParse(o[10], out ClaimTransId);
            Int32.TryParse(o[11], out ModifiedBy);
            Int32.TryParse(o[12], out lInt); DocType = (DocTypes)lInt;
            // Only "1" reads as true, matching the 1 or 0 the writer emits.
            WasRetake = o[13] == "1";
            // Rebuilt from ticks, so the date and time come back exactly, but the DateTimeKind is
            // Unspecified.
            Int64.TryParse(o[14], out lLong); DateTaken = new DateTime(lLong);
            Name = HttpUtility.HtmlDecode(iNode["s1"].InnerText);
            VisualData = HttpUtility.HtmlDecode(iNode["s2"].InnerText);
            DoctorName = HttpUtility.HtmlDecode(iNode["s3"].InnerText);
            Description = HttpUtility.HtmlDecode(iNode["s4"].InnerText);
            RetakeReasonString = HttpUtility.HtmlDecode(iNode["s5"].InnerText);
            // Convert.ToInt32 throws on a non-numeric category, unlike the TryParse calls above.
            Category = new CategoryBase(Convert.ToInt32(iNode["c"].InnerText), string.Empty);
            FilenamesDB = HttpUtility.HtmlDecode(iNode["f"].InnerText);
        }

        public void ClearHistory()
        {
            // Empties the list in place, so every holder of this same list sees it empty.
            History.Clear();
        }
    }
}
