/*
 * Records a signature file for a client and a user, together with its type, timestamp and note,
 * and moves it between a database row, a compact XML element and JSON. In XML, the numeric values
 * are packed into one comma-separated o attribute in the order Id, ClientId, UserId, Timestamp
 * ticks, SignatureType. parseXMLNode splits that attribute in the same order, so the writer and
 * the reader must change together. The file name and the note travel as HTML-encoded child
 * elements. Errors in the row and string constructors are logged, and fields not yet read keep
 * their defaults.
 */
using DPFP;
using Newtonsoft.Json;
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Text;
using System.Web;
using System.Xml;

namespace BLUE.Global.Abstract
{
    public class ClientSigniture : ClassBase
    {
        [JsonProperty("_cs4")]
        public SignatureTypes SignatureType;

        [JsonProperty("_cs1")]
        public int ClientId = -1;

        [JsonProperty("_cs2")]
        public int UserId = -1;

        [JsonProperty("_cs3")]
        public string Filename = "";

        [JsonProperty("_cs5")]
        public DateTime Timestamp = DateTime.MinValue;

        [JsonProperty("_cs6")]
        public string Note = "";

        public ClientSigniture()
        {
        }

        public ClientSigniture(SqlDataReader iReader)
        {
            try
            {
                Id = Convert.ToInt32(iReader["id"]);
                // A database null client_id becomes -1, the same value as the field default.
                ClientId = ((iReader["client_id"] == DBNull.Value) ? (-1) : Convert.ToInt32(iReader["client_id"]));
                UserId = Convert.ToInt32(iReader["user_id"]);
                Filename = iReader["filename"].ToString();
                SignatureType = (SignatureTypes)Convert.ToInt32(iReader["typ"]);
                Timestamp = Convert.ToDateTime(iReader["ttimestamp"]);
                Note = iReader["note"].ToString();
            }
            catch (Exception iEx)
            {
                Logger.Write("ClientSigniture.Parse", "BLUE", iEx, EventLogEntryType.Error);
            }
        }

        public ClientSigniture(string iXmlString)
        {
            try
            {
                if (iXmlString != "")
                {
                    var lXmlDoc = new XmlDocument();
                    lXmlDoc.LoadXml(iXmlString);
                    parseXMLNode(lXmlDoc.DocumentElement);
                }
            }
            catch (Exception iEx)
            {
                Logger.Write("ClientSigniture", "BLUE", iEx, EventLogEntryType.Error);
            }
        }

        public ClientSigniture(XmlNode iXmlNode)
        {
            parseXMLNode(iXmlNode);
        }

        private void parseXMLNode(XmlNode iNode)
        {
            long ticks = 0L;
            // The x attribute must be present and numeric, or Convert.ToInt32 throws.
            int value = Convert.ToInt32(iNode.Attributes["x"].Value);
            string[] array = iNode.Attributes["o"].Value.Split(',');
            // TryParse writes 0 on failure, so a bad entry becomes 0 rather than keeping the -1
            // default. Fewer than five comma-separated entries throws IndexOutOfRangeException.
            int.TryParse(array[0], out Id);
            int.TryParse(array[1], out ClientId);
            int.TryParse(array[2], out UserId);
            long.TryParse(array[3], out ticks);
            short.TryParse(array[4], out var result);
            // The raw ticks rebuild the time with an Unspecified kind, and ticks of 0 give
            // DateTime.MinValue.
            Timestamp = new DateTime(ticks);
            SignatureType = (SignatureTypes)result;
            Filename = HttpUtility.HtmlDecode(iNode["f"].InnerText);
            Note = HttpUtility.HtmlDecode(iNode["n"].InnerText);
        }

        public override string ToXmlString(CompactType iCompactType)
        {
            StringBuilder lStr = new StringBuilder();
            try
            {
                // For example, Id 7, ClientId -1 and UserId 3 give o='7,-1,3,<ticks>,<type>'. The
                // type is written as a short so that short.TryParse reads it back, and x holds the
                // numeric compact type.
                lStr.Append("<tu x='" + ((int)iCompactType).ToString() + "' o='" + Id.ToString() + "," + ClientId.ToString() + "," + UserId.ToString() + "," + Timestamp.Ticks + "," + ((short)SignatureType).ToString() + "'>");
                lStr.Append("<f>" + HttpUtility.HtmlEncode(Filename) + "</f>");
                lStr.Append("<n>" + HttpUtility.HtmlEncode(Note) + "</n>");
                lStr.Append("</tu>");
            }
            catch (Exception iEx)
            {
                Logger.Write("Note.ToXmlString", "BLUE", iEx, EventLogEntryType.Error);
            }
            return lStr.ToString();
        }

        public override string ToString()
        {
            return Filename;
        }
    }
}
