/*
 * Stores a rating that a named client gave a user in an office, with a note, a creation date and a
 * status-update date. It is loaded from a SQL row or a compact XML form and written out as XML or
 * as JSON. parseXMLNode reads six numbers from "o" in the order that ToXmlString writes them, then
 * reads the names, rating and note from child elements. The JSON form carries only the displayed
 * name, rating, note and creation date.
 */
using System;
using System.Data.SqlClient;
using System.Web;
using System.Xml;
using System.Text;
using Newtonsoft.Json;
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using BLUE.Global.Tools;

namespace BLUE.Abstract.Generic
{
    public class UserRating : ClassBase
    {
        [JsonProperty("_ur1")]
        public int UserId = -1;
        [JsonProperty("_ur2")]
        public int OfficeId = -1;
        [JsonProperty("_ur3")]
        public string ClientFullName = string.Empty;
        [JsonProperty("_ur4")]
        public string ClientDisplayedName = string.Empty;
        [JsonProperty("_ur5")]
        public double Rating;
        [JsonProperty("_ur6")]
        public string Note = string.Empty;
        /// <summary>
        /// Defaults to the time the object is constructed.
        /// </summary>
        [JsonProperty("_ur7")]
        public DateTime DateCreated = DateTime.Now;
        [JsonProperty("_ur8")]
        public DateTime DateStatusUpdated = DateTime.MinValue;
        public UserRating()
        {
        }

        public UserRating(SqlDataReader iReader)
        {
            // Resets the fields to their initial values, so any fields not reached after a failed
            // column read keep these values.
            UserId = -1;
            OfficeId = -1;
            ClientFullName = string.Empty;
            ClientDisplayedName = string.Empty;
            Note = string.Empty;
            DateCreated = DateTime.Now;
            DateStatusUpdated = DateTime.MinValue;

            try
            {

                Id = Convert.ToInt32(iReader["id"]);
                UserId = Convert.ToInt32(iReader["user_id"]);
                OfficeId = Convert.ToInt32(iReader["off_id"]);
                ClientFullName = iReader["client_name"].ToString();
                ClientDisplayedName = iReader["client_displayed"].ToString();
                Rating = Convert.ToDouble(iReader["rating"]);
                Note = iReader["note"].ToString();
                // Status is read as a 16-bit value before being cast.
                Status = (StatusType) Convert.ToInt16(iReader["status"]);
                DateCreated = Convert.ToDateTime(iReader["tcreated"]);
                // A DBNull status-update time becomes DateTime.MinValue, which is 0 ticks in the
                // XML form.
                DateStatusUpdated = iReader["tstatusupd"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(iReader["tstatusupd"]);

            }
            catch (Exception e)
            {
                LogDAO.Write("UserRating.Parse", "BLUE", e, System.Diagnostics.EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// The type defaults to SearchResult, the only layout the parser reads.
        /// </summary>
        public UserRating(string iXmlString, XmlStringTypes iType = XmlStringTypes.SearchResult)
        {
            try
            {
                if (iXmlString != "")
                {
                    XmlDocument xml = new XmlDocument();
                    xml.LoadXml(iXmlString);
                    parseXMLNode(xml.DocumentElement, iType);
                }
            }
            catch (Exception e)
            {
                LogDAO.Write("UserRating", "BLUE", e, System.Diagnostics.EventLogEntryType.Error);
            }
        }

        public UserRating(XmlNode iXmlNode, XmlStringTypes iType = XmlStringTypes.SearchResult)
        {
            parseXMLNode(iXmlNode, iType);
        }

        private void parseXMLNode(XmlNode iNode, XmlStringTypes iType)
        {
            if (iType == XmlStringTypes.SearchResult)
            {
                int x = Convert.ToInt32(iNode.Attributes["x"].Value);

                // For example, o='9,4,2,1,t1,t2' gives Id 9, UserId 4, OfficeId 2, Status 1 and
                // the two dates from tick counts t1 and t2; fewer than six values throws.
                String[] ovrall = iNode.Attributes["o"].Value.Split(',');
                short iTmp = 0;
                long l = 0;

                int.TryParse(ovrall[0], out Id);
                int.TryParse(ovrall[1], out UserId);
                int.TryParse(ovrall[2], out OfficeId);              
                short.TryParse(ovrall[3], out iTmp);
                Status = (StatusType)iTmp;
                long.TryParse(ovrall[4], out l);
                DateCreated = new DateTime(l);
                long.TryParse(ovrall[5], out l);
                DateStatusUpdated = new DateTime(l);
                ClientFullName = System.Web.HttpUtility.HtmlDecode(iNode["f"].InnerText);
                ClientDisplayedName = System.Web.HttpUtility.HtmlDecode(iNode["d"].InnerText);
                // The rating is parsed with the current culture, as is the Rating.ToString that
                // writes it, so a value of 4.5 round-trips only when both sides use the same
                // culture; a failed parse gives 0.
                double.TryParse(iNode["r"].InnerText, out Rating);
                Note = System.Web.HttpUtility.HtmlDecode(iNode["n"].InnerText);
            }
        }

        public override string ToJsonString(CompactType iCompactType)
        {
            StringBuilder sb = new StringBuilder();
            try
            {
                
                // Rating and the creation date are formatted with the current culture, and the
                // date is written as a display string rather than ticks.
                sb.Append("{\"n\":\"" + HttpUtility.JavaScriptStringEncode(ClientDisplayedName)
                            + "\",\"r\":\"" + Rating.ToString() + "\",\"nt\":\"" + HttpUtility.JavaScriptStringEncode(Note) + "\",\"dc\":\"" + HttpUtility.JavaScriptStringEncode(DateCreated.ToString()) + "\"}");           
            }
            catch (Exception e)
            {
                LogDAO.Write("UserRating.ToJsonString", "BLUE", e, System.Diagnostics.EventLogEntryType.Error);
            }
            return sb.ToString();
        }

        public override string ToXmlString(CompactType iCompactType)
        {
            StringBuilder sb = new StringBuilder();
            try
            {
                // The compact type is recorded in "x", but this method writes the same layout for
                // every type.
                sb.Append("<ur x='" + ((int)iCompactType).ToString()
                    + "' o='" + Id.ToString() + "," + UserId.ToString() + "," + OfficeId.ToString() + "," + ((short)Status).ToString() + "," + DateCreated.Ticks.ToString() + "," + DateStatusUpdated.Ticks.ToString() + "'>");
                // Text is HTML-encoded here and decoded by parseXMLNode; the numeric rating is
                // written unencoded.
                sb.Append("<f>" + HttpUtility.HtmlEncode(ClientFullName) + "</f>");
                sb.Append("<d>" + HttpUtility.HtmlEncode(ClientDisplayedName) + "</d>");
                sb.Append("<r>" + Rating.ToString() + "</r>");
                sb.Append("<n>" + HttpUtility.HtmlEncode(Note) + "</n>");
                sb.Append("</ur>");
            }
            catch (Exception e)
            {
                LogDAO.Write("Student.ToXmlString", "BLUE", e, System.Diagnostics.EventLogEntryType.Error);
            }
            return sb.ToString();
        }
    }
}
