/*
 * Holds a named set of questions together with its owner, organisation, course, weight and
 * availability dates, and converts it to and from three forms: a SQL row, a compact XML string,
 * and JSON under short keys. The SQL constructor fills only the scalar fields and leaves Questions
 * empty. The XML constructors and ToXmlString share one layout: a qg element whose attribute o
 * holds ten comma-separated values in a fixed order, an n child holding the HTML-encoded name, and
 * a z child holding each question's own XML. Parsing reads values by position, so the order must
 * change in both places together.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using BLUE.Global.Abstract;
using Newtonsoft.Json;

namespace BLUE.Abstract.School
{
    /// <summary>
    /// Summary description for QuestionGroup.
    /// </summary>
    public class QuestionGroup : ClassBase
    {
        /// <summary>
        /// The short JSON keys are the names on the wire. Renaming one changes the serialized form,
        /// and already serialized data will no longer map to the field.
        /// </summary>
        [JsonProperty("_qg1")]
        public int OrgId = -1;
        [JsonProperty("_qg2")]
        public int UserId = -1;
        [JsonProperty("_qg3")]
        public string Name = "";
        [JsonProperty("_qg4")]
        public QuestionGroupTypes QuestionGroupType = QuestionGroupTypes.Test;
        [JsonProperty("_qg5")]
        public DateTime Timestamp = DateTime.Now;
        /// <summary>
        /// Only the XML parse fills this list. A group built from a SQL row has no questions.
        /// </summary>
        [JsonProperty("_qg6")]
        public List<Question> Questions = new List<Question>();
        [JsonProperty("_qg7")]
        public int CourseId = -1;
        /// <summary>
        /// Defaults to 0 when not read from a source.
        /// </summary>
        [JsonProperty("_qg8")]
        public Double Weight;
        /// <summary>
        /// MaxValue is the default, and the SQL reader also uses it when the column is NULL.
        /// </summary>
        [JsonProperty("_qg9")]
        public DateTime DateAvailable = DateTime.MaxValue;
        [JsonProperty("_qg10")]
        public DateTime DateExpires = DateTime.MaxValue;

        /// <summary>
        /// Constructor
        /// </summary>
        public QuestionGroup()
        {
            // New groups start Active. The reader and XML constructors take Status from their
            // source instead.
            Status = StatusType.Active;
        }

        /// <summary>
        ///Constructor that Parses a SQL Data Reader into an Object
        /// </summary>
        /// <param name="iReader">SQL Data Reader Object</param>
        public QuestionGroup(SqlDataReader iReader)
        {
            // A missing column or a failed conversion is logged and swallowed. Fields read before
            // the failure keep their values, and later fields keep their defaults.
            try
            {
                Id = Convert.ToInt32(iReader["id"]);
                UserId = Convert.ToInt32(iReader["user_id"]);
                OrgId = Convert.ToInt32(iReader["org_id"]);
                Name = iReader["name"].ToString();
                // The cast is unchecked, so an integer with no matching name becomes an undefined
                // enum value instead of throwing.
                QuestionGroupType = (QuestionGroupTypes)Convert.ToInt32(iReader["typ"]);
                Status = (StatusType)Convert.ToInt32(iReader["status"]);
                Timestamp = Convert.ToDateTime(iReader["ttimestamp"]);
                Weight = Convert.ToDouble(iReader["weight"]);
                // A NULL course_id maps to -1, the same as the field default.
                CourseId = iReader["course_id"] == DBNull.Value ? -1 : Convert.ToInt32(iReader["course_id"]);
                // Both NULL dates map to DateTime.MaxValue, the same as the field defaults.
                DateAvailable = iReader["dateAvailable"] == DBNull.Value ? DateTime.MaxValue : Convert.ToDateTime(iReader["dateAvailable"]);
                DateExpires = iReader["dateExpires"] == DBNull.Value ? DateTime.MaxValue : Convert.ToDateTime(iReader["dateExpires"]);
            }
            catch (Exception e)
            {
                Global.DAO.LogDAO.Write("QuestionGroup.Parse", "BLUE", e);
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="iXmlString">Xml/XmlC String</param>
        /// <param name="iType">Xml / XmlC</param>
        public QuestionGroup(string iXmlString, XmlStringTypes iType)
        {
            try
            {
                // An empty string skips parsing and leaves every field at its default. Malformed
                // XML throws inside LoadXml and is logged by the catch.
                if (iXmlString != "")
                {
                    System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                    doc.LoadXml(iXmlString);

                    // Parsing starts at the root element, which ToXmlString writes as qg.
                    parseXMLNode(doc.DocumentElement, iType);
                }
            }
            catch (Exception e)
            {
                Global.DAO.LogDAO.Write("QuestionGroup", "BLUE", e);
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="iXmlNode"></param>
        /// <param name="iType"></param>
        public QuestionGroup(System.Xml.XmlNode iXmlNode, XmlStringTypes iType)
        {
            // This constructor has no try block, so a missing attribute or child throws to the
            // caller, unlike the string constructor.
            parseXMLNode(iXmlNode, iType);
        }

        /// <summary>
        /// Parse Xml node into the class object
        /// </summary>
        /// <param name="iNode">Xml Node</param>
        /// <param name="iType">Xml / XmlC</param>
        void parseXMLNode(System.Xml.XmlNode iNode, XmlStringTypes iType)
        {
            // Only the Xml type is parsed. Any other type leaves every field at its default.
            if (iType == XmlStringTypes.Xml)
            {
                long l = 0;
                // Attribute o must hold the ten values in the order ToXmlString writes them. If
                // the attribute is missing, or it has fewer than ten values, this throws.
                string[] values = iNode.Attributes["o"].Value.Split(',');
                // TryParse writes 0 when it fails, so an unreadable Id becomes 0 rather than
                // keeping the default -1.
                Int32.TryParse(values[0], out Id);
                Int32.TryParse(values[1], out UserId);
                Int32.TryParse(values[2], out OrgId);
                // One Int16 is reused for the type and the status, matching the short casts in
                // ToXmlString.
                Int16 val;
                Int16.TryParse(values[3], out val);
                QuestionGroupType = (QuestionGroupTypes)val;
                Int16.TryParse(values[4], out val);
                Status = (StatusType)val;
                // Dates travel as tick counts. A failed parse gives 0 ticks, which is
                // DateTime.MinValue, and the rebuilt DateTime has Unspecified kind.
                Int64.TryParse(values[5], out l);
                Timestamp = new DateTime(l);
                // Invariant culture matches ToXmlString, so 2.5 travels as "2.5". A culture that
                // writes "2,5" would also split into an extra comma value and shift every later
                // field.
                Double.TryParse(values[6], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out Weight);
                Int32.TryParse(values[7], out CourseId);
                Int64.TryParse(values[8], out l);
                DateAvailable = new DateTime(l);
                Int64.TryParse(values[9], out l);
                DateExpires = new DateTime(l);

                // Decoding undoes the HtmlEncode in ToXmlString. A missing n child throws here.
                Name = System.Web.HttpUtility.HtmlDecode(iNode["n"].InnerText);

                // Each child of z becomes a Question parsed with the same type, in document order.
                // A missing z throws.
                foreach (System.Xml.XmlNode node in iNode["z"].ChildNodes)
                {
                    Question q = new Question(node, iType);
                    Questions.Add(q);
                }
            }
        }

        /// <summary>
        /// Serialize class object into an XmlString
        /// </summary>
        /// <param name="iCompactType">Compacted / UnCompacted</param>
        /// <returns>XmlString</returns>
        public override string ToXmlString(CompactType iCompactType)
        {
            // The builder sits outside the try, so the method returns whatever had been appended
            // when an exception occurred.
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            try
            {
                // Enums are written as shorts to match the Int16 parsing. Example: Id 7, UserId 3,
                // OrgId 2 and type Test start the attribute as "7,3,2,1,".
                sb.Append("<qg o='" + Id.ToString() + "," +
                                     UserId.ToString() + "," +
                                     OrgId.ToString() + "," +
                                     ((short)QuestionGroupType).ToString() + "," +
                                     ((short)Status).ToString() + "," +
                                     Timestamp.Ticks.ToString() + "," +
                                     Weight.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," +
                                     CourseId.ToString() + "," +
                                     DateAvailable.Ticks.ToString() + "," +
                                     DateExpires.Ticks.ToString() + "'>");
                // HtmlEncode escapes markup characters, so a name containing "<" or "&" cannot
                // break the element structure.
                sb.Append("<n>" + System.Web.HttpUtility.HtmlEncode(Name) + "</n>");
                sb.Append("<z>");
                foreach (Question q in Questions)
                {
                    // Each question is serialized with the same compact type, in list order, so
                    // parsing rebuilds the list in that order.
                    sb.Append(q.ToXmlString(iCompactType));
                }
                sb.Append("</z>");
                sb.Append("</qg>");
            }
            catch (Exception e)
            {
                Global.DAO.LogDAO.Write("QuestionGroup.ToXmlString", "BLUE", e);
            }
            return sb.ToString();
        }
    }
}
