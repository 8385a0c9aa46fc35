/*
 * Models a client session opened in an organisation and office by a user, with a type, a status,
 * open and close times and a list of history items. It converts between a SQL row, a "cs" XML
 * element and JSON. The string and XmlNode constructors end in parseXMLNode, which reads nine
 * comma-separated values from the "o" attribute. It then builds one HistoryItem per child of an
 * optional "z" element. ToXmlString writes the same layout and passes the same compact type to
 * each history item's own ToXmlString.
 */
using System;
using System.Xml;
using System.Text;
using System.Collections.Generic;

using Newtonsoft.Json;

using BLUE.Global.DAO;
using BLUE.Global.Abstract;
using BLUE.Global.Tools;

namespace BLUE.Abstract.Generic
{
    public class ClientSession : ClassBase
    {
        #region Constructors

        /// <summary>
        /// A new session is active, of type Dental, opened now, and has TimeClosed at
        /// DateTime.MaxValue.
        /// </summary>
        public ClientSession() { Status = StatusType.Active; }

        /// <summary>
        /// off_id and user_id may be NULL and become -1, and a NULL tClosed becomes
        /// DateTime.MaxValue. A failure on any other column is logged and stops the mapping at that
        /// point.
        /// </summary>
        public ClientSession(System.Data.SqlClient.SqlDataReader iReader)
        {
            try
            {
                Id = Convert.ToInt64(iReader["id"]);
                OrgId = Convert.ToInt32(iReader["org_id"]);
                OffId = (iReader["off_id"] == DBNull.Value) ? -1 : Convert.ToInt32(iReader["off_id"]);
                UserId = (iReader["user_id"] == DBNull.Value) ? -1 : Convert.ToInt32(iReader["user_id"]);
                ClientId = Convert.ToInt32(iReader["client_id"]);
                Type = (ClientSessionTypes)Convert.ToInt32(iReader["typ"]);
                TimeOpened = Convert.ToDateTime(iReader["tOpened"]);
                TimeClosed = (iReader["tClosed"] == DBNull.Value) ? DateTime.MaxValue : Convert.ToDateTime(iReader["tClosed"]);
                Status = (StatusType)Convert.ToInt32(iReader["status"]);
            }
            catch (Exception e) { LogDAO.Write("ClientSession.Parse", "BLUE", e, System.Diagnostics.EventLogEntryType.Error, true); }
        }

        public ClientSession(string iXmlString, XmlStringTypes iType = XmlStringTypes.Minimal)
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
            catch (Exception e) { LogDAO.Write("ClientSession", "BLUE", e, System.Diagnostics.EventLogEntryType.Error, true); }
        }

        public ClientSession(XmlNode iXmlNode, XmlStringTypes iType = XmlStringTypes.Minimal)
        {
            // Errors propagate from here, unlike in the string constructor.
            parseXMLNode(iXmlNode, iType);
        }

        #endregion
        #region Parse XML

        void parseXMLNode(XmlNode iNode, XmlStringTypes iType)
        {
            if (iType == XmlStringTypes.Minimal)
            {
                // The order is Id, OrgId, OffId, UserId, ClientId, Type, Status, then TimeOpened
                // and TimeClosed ticks. An entry that fails to parse becomes 0, so a bad
                // TimeClosed reads as DateTime.MinValue.
                string[] tmpStr = iNode.Attributes["o"].Value.Split(',');

                Int64.TryParse(tmpStr[0], out Id);
                Int32.TryParse(tmpStr[1], out OrgId);
                Int32.TryParse(tmpStr[2], out OffId);
                Int32.TryParse(tmpStr[3], out UserId);
                Int32.TryParse(tmpStr[4], out ClientId);

                Int32 tmpInt32;
                Int32.TryParse(tmpStr[5], out tmpInt32);
                Int32 tmpInt32b;
                Int32.TryParse(tmpStr[6], out tmpInt32b);
                Int64 tmpInt64a;
                Int64.TryParse(tmpStr[7], out tmpInt64a);
                Int64 tmpInt64s;
                Int64.TryParse(tmpStr[8], out tmpInt64s);
                Type = (ClientSessionTypes)tmpInt32;
                Status = (StatusType)tmpInt32b;
                TimeOpened = new DateTime(tmpInt64a);
                TimeClosed = new DateTime(tmpInt64s);

                // The "z" element is optional. Items are appended to HistItems, so the list holds
                // only parsed items when this runs on a new object.
                if (iNode["z"] != null)
                    foreach (XmlNode xNode in iNode["z"].ChildNodes)
                    {
                        HistoryItem hx = new HistoryItem(xNode);
                        HistItems.Add(hx);
                    }
            }
        }

        #endregion

        #region ToXmlString

        public override string ToXmlString(CompactType iCompactType)
        {
            StringBuilder xmlStr = new StringBuilder();

            try
            {
                xmlStr.Append("<cs o='" + Id.ToString() + "," +
                                          OrgId.ToString() + "," +
                                          OffId.ToString() + "," +
                                          UserId.ToString() + "," +
                                          ClientId.ToString() + "," +
                                          ((Int16)Type).ToString() + "," +
                                          ((Int16)Status).ToString() + "," +
                                          TimeOpened.Ticks.ToString() + "," +
                                          TimeClosed.Ticks.ToString() + 
                                          "'>"
                             );
                    // HistItems starts as an empty list, so "<z></z>" is written even with no
                    // history. The check skips the element only when the list has been set to
                    // null.
                    if (HistItems != null)
                    {
                        xmlStr.Append("<z>");
                        foreach (HistoryItem hx in HistItems)
                            xmlStr.Append(hx.ToXmlString(iCompactType));
                        xmlStr.Append("</z>");
                    }

                xmlStr.Append("</cs>");
            }
            catch (Exception e) { LogDAO.Write("ClientSession.ToXmlString", "BLUE", e, System.Diagnostics.EventLogEntryType.Error, true); }

            // If an exception was logged, the returned string is partial.
            return xmlStr.ToString();
        }

        #endregion

        [JsonProperty("_cs1")]
        public Int64 Id = -1;
        [JsonProperty("_cs2")]
        public Int32 OrgId = -1;
        [JsonProperty("_cs3")]
        public Int32 OffId = -1;
        [JsonProperty("_cs4")]
        public Int32 UserId = -1;
        [JsonProperty("_cs5")]
        public Int32 ClientId = -1;
        [JsonProperty("_cs6")]
        public ClientSessionTypes Type = ClientSessionTypes.Dental;
        [JsonProperty("_cs7")]
        public DateTime TimeOpened = DateTime.Now;
        [JsonProperty("_cs8")]
        public DateTime TimeClosed = DateTime.MaxValue;
        /// <summary>
        /// It is initialised so that parseXMLNode can add items to it without a null check.
        /// </summary>
        [JsonProperty("_cs9")]
        public List<HistoryItem> HistItems = new List<HistoryItem>();
    }
}
