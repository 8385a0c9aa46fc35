/*
 * Represents one dated numeric measurement recorded for a client, with a record type and a note.
 * It converts between a SQL row, a compact XML element, a property list built by ToFlashObject,
 * and JSON. The string and XmlNode constructors funnel into parseXMLNode, which reads back the
 * "cbr" element produced by ToXmlString. That element holds five comma-separated values in the "o"
 * attribute and the note as an escaped "n" child. Overloads without an RSAKilid pass null to the
 * ones that take one.
 */
using System;
using System.Globalization;
using System.Security;
using System.Text;
using System.Xml;

using Newtonsoft.Json;

using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using BLUE.Global.Tools;

namespace BLUE.Abstract.Generic
{
    public class ClientBodyRecord : FlashClassBase
    {
        #region Constructors

        public ClientBodyRecord()
        {
        }

        /// <summary>
        /// No column is treated as nullable here. A failed conversion is logged and swallowed,
        /// leaving the later fields at their initial values.
        /// </summary>
        public ClientBodyRecord(System.Data.SqlClient.SqlDataReader iReader)
        {
            try
            {
                Id = Convert.ToInt32(iReader["id"]);
                ClientId = Convert.ToInt32(iReader["client_id"]);
                Timestamp = Convert.ToDateTime(iReader["ttimestamp"]);
                RecordType = (BodyRecordType)Convert.ToInt16(iReader["recordTyp"]);
                Value = Convert.ToDouble(iReader["value"]);
                Note = iReader["note"].ToString();
            }
            catch (Exception e) { LogDAO.Write("ClientBodyRecord.Parse", "BLUE", e, System.Diagnostics.EventLogEntryType.Error, true); }
        }

        public ClientBodyRecord(string iXmlString, XmlStringTypes iType = XmlStringTypes.Minimal) : this(iXmlString, iType, null)
        {
        }

        public ClientBodyRecord(string iXmlString, XmlStringTypes iType, RSAKilid iCrypt)
        {
            try
            {
                // An empty string leaves the defaults, including a Timestamp of DateTime.MinValue
                // and a ClientId of -1.
                if (iXmlString != "")
                {
                    XmlDocument xml = new XmlDocument();
                    xml.LoadXml(iXmlString);
                    parseXMLNode(xml.DocumentElement, iType, iCrypt);
                }
            }
            catch (Exception e) { LogDAO.Write("ClientBodyRecord.FromXML", "BLUE", e, System.Diagnostics.EventLogEntryType.Error, true); }
        }

        public ClientBodyRecord(XmlNode iXmlNode, XmlStringTypes iType = XmlStringTypes.Minimal) : this(iXmlNode, iType, null)
        {
        }

        public ClientBodyRecord(XmlNode iXmlNode, XmlStringTypes iType, RSAKilid iCrypt)
        {
            // This path has no try, so exceptions from a missing "o" attribute or "n" element
            // reach the caller.
            parseXMLNode(iXmlNode, iType, iCrypt);
        }

        #endregion
        #region Parse XML

        void parseXMLNode(XmlNode iNode, XmlStringTypes iType, RSAKilid iCrypt)
        {
            if (iType == XmlStringTypes.Minimal)
            {
                // Expects Id, ClientId, Timestamp ticks, RecordType and Value in that order, and
                // an entry that fails to parse becomes 0.
                string[] tmpStr = iNode.Attributes["o"].Value.Split(',');

                Int16 tmpRecType = 0;
                Int32.TryParse(tmpStr[0], out Id);
                Int32.TryParse(tmpStr[1], out ClientId);
                Int64 tmpInt64a = 0;
                Int64.TryParse(tmpStr[2], out tmpInt64a);
                Int16.TryParse(tmpStr[3], out tmpRecType);
                // The value is parsed with the invariant culture, the same way ToXmlString formats it.
                Double.TryParse(tmpStr[4], NumberStyles.Float, CultureInfo.InvariantCulture, out Value);

                Timestamp = new DateTime(tmpInt64a);
                RecordType = (BodyRecordType)tmpRecType;
                // InnerText undoes the escaping that SecurityElement.Escape applied on write.
                Note = iNode["n"].InnerText;
            }
        }

        #endregion

        #region ToFlashObject

        /// <summary>
        /// Each property is wrapped as a typed number or string node inside one object element.
        /// Timestamp goes out as ticks and RecordType as its enum name.
        /// </summary>
        public override string ToFlashObject()
        {
            StringBuilder xmlStr = new StringBuilder();

            xmlStr.Append("<object>");

            try
            {
                xmlStr.Append("<property id='Id'><number>" + Id.ToString() + "</number></property>");
                xmlStr.Append("<property id='ClientId'><number>" + ClientId.ToString() + "</number></property>");
                xmlStr.Append("<property id='Type'><string>ClientBodyRecord</string></property>");
                xmlStr.Append("<property id='Timestamp'><number>" + Timestamp.Ticks.ToString() + "</number></property>");
                xmlStr.Append("<property id='Record'><string>" + RecordType.ToString() + "</string></property>");
                xmlStr.Append("<property id='RecordedValue'><string>" + Value.ToString() + "</string></property>");
                xmlStr.Append("<property id='Value'><string>ClientBodyRecord</string></property>");
            }
            catch (Exception e) { LogDAO.Write("ClientBodyRecord.ToXmlString", "BLUE", e, System.Diagnostics.EventLogEntryType.Error, true); }

            // The closing tag is appended after the try, so the object element is closed even when
            // a property step throws.
            xmlStr.Append("</object>");
            return xmlStr.ToString();
        }

        #endregion
        #region ToXmlString

        public override string ToXmlString(CompactType iCompactType, RSAKilid iCrypt)
        {
            StringBuilder xmlStr = new StringBuilder();

            try
            {
                // Value is formatted with the invariant culture so its decimal mark is never a comma.
                xmlStr.Append("<cbr o='" + Id.ToString() + "," +
                                           ClientId.ToString() + "," +
                                           Timestamp.Ticks.ToString() + "," +
                                           ((Int16)RecordType).ToString() + "," +
                                           Value.ToString(CultureInfo.InvariantCulture) + "'>"
                             );

                // Escaping the note keeps characters such as < or & from breaking the element.
                xmlStr.Append("<n>" + SecurityElement.Escape(Note) + "</n>");

                xmlStr.Append("</cbr>");
            }
            catch (Exception e) { LogDAO.Write("ClientBodyRecord.ToXmlString", "BLUE", e, System.Diagnostics.EventLogEntryType.Error, true); }

            return xmlStr.ToString();
        }

        #endregion


        #region ToString

        /// <summary>
        /// Underscores in the enum name become spaces, so a member named A_B with Value 72.5 reads
        /// "A B: 72.5". Value is formatted with the current culture here.
        /// </summary>
        public override string ToString()
        {
            return RecordType.ToString().Replace('_', ' ') + ": " + Value.ToString();
        }

        #endregion

        #region Properties

        /// <summary>
        /// These are short JSON names, and changing one changes the serialized shape.
        /// </summary>
        [JsonProperty("_cbr1")]
        public Int32 ClientId = -1;
        [JsonProperty("_cbr2")]
        public DateTime Timestamp = DateTime.MinValue;
        [JsonProperty("_cbr3")]
        public BodyRecordType RecordType;
        [JsonProperty("_cbr4")]
        public Double Value;
        [JsonProperty("_cbr5")]
        public String Note = "";

        #endregion
    }
}
