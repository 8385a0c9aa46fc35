/*
 * Represents a chair in an office room, with ids, name, type and status. It is built from a SQL
 * row, from a "ch" XML element, or by JSON deserialization under short names. ToXmlString writes
 * the same "ch" layout that parseXMLNode reads, so the XML form round-trips.
 */
using Newtonsoft.Json;
using System;
using System.Data.SqlClient;
using System.Xml;

namespace BLUE.Global.Abstract
{
    /// <summary>
    /// Represents a Chair
    /// </summary>
    public class Chair
    {
        #region Properties
        [JsonProperty("_c1")]
        public int Id;
        [JsonProperty("_c2")]
        public int OfficeId = -1;
        [JsonProperty("_c3")]
        public int OfficeRoomId = -1;
        [JsonProperty("_c4")]
        public string Name = "";
        [JsonProperty("_c5")]
        public ChairTypes ChairType;
        [JsonProperty("_c6")]
        public StatusType Status = StatusType.Active;
        #endregion

        #region Construction/Deconstruction
        public Chair()
        {
        }

        /// <summary>
        /// Convert.ToInt32 throws on a null column. The exception is logged rather than thrown, so
        /// fields read before the failing column keep their new values and the rest keep their
        /// defaults.
        /// </summary>
        public Chair(SqlDataReader iReader)
        {
            try
            {
                this.Id = Convert.ToInt32(iReader["id"]);
                this.OfficeId = Convert.ToInt32(iReader["off_id"]);
                this.OfficeRoomId = Convert.ToInt32(iReader["room_id"]);
                this.Name = iReader["name"].ToString();
                this.ChairType = (ChairTypes)Convert.ToInt32(iReader["typ"]);
                this.Status = (StatusType)Convert.ToInt32(iReader["status"]);
            }
            catch (Exception exc)
            {
                Logger.Write("Chair.Parse", "BLUE", exc, System.Diagnostics.EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// An empty string leaves the defaults. Malformed XML or a missing attribute or child is
        /// logged, not thrown.
        /// </summary>
        public Chair(string iXmlString, XmlStringTypes iType = XmlStringTypes.General)
        {
            XmlDocument ioDoc;
            try
            {
                if (iXmlString != "")
                {
                    ioDoc = new XmlDocument();
                    ioDoc.LoadXml(iXmlString);
                    this.parseXMLNode(ioDoc.DocumentElement, iType);

                }
            } catch (Exception exc)
            {
                Logger.Write("Chair", "BLUE", exc, System.Diagnostics.EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Unlike the string constructor, this one has no try/catch, so parse errors reach the
        /// caller.
        /// </summary>
        public Chair(XmlNode iXmlNode, XmlStringTypes iType = XmlStringTypes.General)
        {
            this.parseXMLNode(iXmlNode, iType);
        }
        #endregion

        #region XML Parse/String

        /// <summary>
        /// Only XmlStringTypes.General is handled; any other type leaves the defaults. Status is
        /// the fourth value and type the fifth, matching ToXmlString. Values that fail TryParse
        /// become 0. The name comes from a required child element "n".
        /// </summary>
        private void parseXMLNode(XmlNode iNode, XmlStringTypes iType)
        {
            switch (iType)
            {
                case XmlStringTypes.General:
                    {
                        short stat;
                        short typ = 0;
                        String[] v = iNode.Attributes["o"].Value.Split(new char[] { ',' });
                        Int32.TryParse(v[0], out this.Id);
                        Int32.TryParse(v[1], out this.OfficeId);
                        Int32.TryParse(v[2], out this.OfficeRoomId);
                        Int16.TryParse(v[3], out stat);
                        Int16.TryParse(v[4], out typ);
                        this.Status = (StatusType)stat;
                        this.ChairType = (ChairTypes)typ;
                        this.Name = iNode["n"].InnerText;
                        break;

                    }
            }
        }

        /// <summary>
        /// String Representation Of this Chair
        /// </summary>
        /// <returns></returns>
        public string ToXmlString()
        {
            System.Text.StringBuilder ioBuilder = new System.Text.StringBuilder();
            try
            {
                // Writes, for example, "<ch o='12,3,4,s,t'>" for Id 12, office 3 and room 4, where
                // s and t are the numeric Status and ChairType values.
                ioBuilder.Append("<ch o='" + this.Id.ToString() + "," + this.OfficeId.ToString() + "," + this.OfficeRoomId.ToString() +
                    "," + ((short)this.Status).ToString() + "," + ((short)this.ChairType).ToString() + "'>");
                // The name is escaped so that characters such as < or & keep the XML valid.
                ioBuilder.Append("<n>" + System.Security.SecurityElement.Escape(this.Name) + "</n>");
                ioBuilder.Append("</ch>");
            }
            catch (Exception exc)
            {
                Logger.Write("Chair.ToXmlString", "BLUE", exc, System.Diagnostics.EventLogEntryType.Error);
            }
            return ioBuilder.ToString();
        }
        #endregion

    }
}
