/*
 * Holds one review or modification entry for a record: the action type, when it happened, who made
 * it, and the prior state text. An entry is filled from a database row, from an XML string or from
 * an XML node, and both XML paths go through parseXMLNode, which reads the compact form that
 * ToXmlString writes. Only the type, timestamp, user name and previous state travel through XML,
 * so HistId and UserId keep their -1 defaults after an XML round trip. ToString turns the entry
 * into a localized display line.
 */
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using BLUE.Global.Tools;
using Newtonsoft.Json;
using System;
using System.Data.SqlClient;
using System.Text;
using System.Xml;

namespace BLUE.Abstract.Generic
{
    /// <summary>
    /// Review and Modification Timestamps
    /// </summary>
    public class HistoryRev : ClassBase
    {
        #region Member Fields
        [JsonProperty(PropertyName = "_hr1")]
        public long HistId = -1;
        [JsonProperty(PropertyName = "_hr2")]
        public int UserId = -1;
        [JsonProperty(PropertyName = "_hr3")]
        public string UserFullName = "";
        [JsonProperty(PropertyName = "_hr4")]
        public DateTime Timestamp = DateTime.Now;
        [JsonProperty(PropertyName = "_hr5")]
        public HistRevActionTypes Type;
        [JsonProperty(PropertyName = "_hr6")]
        public string PreviousState = "";
        #endregion
        #region Constructors
        public HistoryRev() { }
        /// <summary>
        /// Columns are read in order. If one is missing or fails to convert, the exception is
        /// logged and that field and every later one keep their initial values. The user name
        /// column goes through Tools.GetFullName rather than being stored raw, and a NULL prev
        /// becomes an empty string.
        /// </summary>
        public HistoryRev(SqlDataReader iReader)
        {
            try
            {
                HistId = Convert.ToInt64(iReader["hist_id"]);
                UserId = Convert.ToInt32(iReader["user_id"]);
                UserFullName = Tools.GetFullName(iReader["user_name"].ToString());
                Timestamp = Convert.ToDateTime(iReader["ttimestamp"]);
                Type = (HistRevActionTypes)Convert.ToInt32(iReader["revAction"]);
                PreviousState = iReader["prev"] == DBNull.Value ? "" : iReader["prev"].ToString() ;
            }
            catch (Exception ex)
            {
                LogDAO.Write("HistoryRev.Parse", "BLUE", ex);
            }
        }       
        /// <summary>
        /// An empty string counts as no data and leaves every field at its default; malformed XML
        /// is logged, not thrown.
        /// </summary>
        public HistoryRev(string iXmlString, XmlStringTypes iType = XmlStringTypes.Literal)
        {
            try
            {
                if (iXmlString != "")
                {
                    XmlDocument wXmlDoc = new XmlDocument();
                    wXmlDoc.LoadXml(iXmlString);
                    parseXMLNode(wXmlDoc.DocumentElement, iType);
                } 
            }
            catch (Exception ex)
            {
                LogDAO.Write("HistoryRev", "BLUE", ex);
            }
        }
        /// <summary>
        /// Unlike the string overload, this one has no try block, so a missing attribute or child
        /// element throws to the caller.
        /// </summary>
        public HistoryRev(XmlNode iXmlNode, XmlStringTypes iType = XmlStringTypes.Literal)
        {
            parseXMLNode(iXmlNode, iType);
        }
        private void parseXMLNode(XmlNode iNode, XmlStringTypes iType) 
        {
            // Only the Literal format is read; any other XmlStringTypes leaves the fields
            // untouched.
            if (iType == XmlStringTypes.Literal)
            {
                Int16 wTmpInt = 0;
                Int64 wTmpLong = 0;
                // The o attribute holds "type,ticks". A failed TryParse yields 0, so a bad type
                // becomes enum value 0 and a bad tick count becomes DateTime.MinValue.
                String[] wTmpArr = iNode.Attributes["o"].Value.Split(',');
                Int16.TryParse(wTmpArr[0], out wTmpInt);
                Int64.TryParse(wTmpArr[1], out wTmpLong);
                Type = (HistRevActionTypes)wTmpInt;
                Timestamp = new DateTime(wTmpLong);
                // The text children are HTML-decoded to reverse the HtmlEncode applied in
                // ToXmlString.
                UserFullName = System.Web.HttpUtility.HtmlDecode(iNode["u"].InnerText);
                PreviousState = System.Web.HttpUtility.HtmlDecode(iNode["p"].InnerText);
            }
        }
        #endregion
        #region Conversions
        public override string ToXmlString(CompactType iCompactType, RSAKilid iRsa, TimeZoneInfo iTimeZoneInfo)
        {
            StringBuilder wXmlString = new StringBuilder();
            try
            {
                // The timestamp is converted from Eastern time into iTimeZoneInfo before its ticks
                // are written, while parseXMLNode takes the ticks back unchanged, so a parsed
                // entry carries the converted time.
                wXmlString.Append("<hr o='" + ((Int16)Type).ToString() + ","
                                              + Utils.ConvertEasternTimeTo(Timestamp, iTimeZoneInfo).Ticks + "'>");
                wXmlString.Append("<u>" + System.Web.HttpUtility.HtmlEncode(UserFullName) + "</u>");
                wXmlString.Append("<p>" + System.Web.HttpUtility.HtmlEncode(PreviousState) + "</p>");
                wXmlString.Append("</hr>");
            }
            catch (Exception ex)
            {
                LogDAO.Write("HistoryRev.ToXmlString", "BLUE", ex);
            }
            return wXmlString.ToString();
        }
        public override string ToString()
        {
            return ToString(CompactType.Literal);
        }
        /// <summary>
        /// Time_Changed leads with language text 1020 and the timestamp, and adds the action name
        /// and user only when iCompactType is not Literal, so the parameterless ToString gives just
        /// the label and time. Every other type, Note_Type_Changed included, renders as action
        /// name, text 861, user, then the time in parentheses, formatted on a 12-hour clock with
        /// AM/PM.
        /// </summary>
        public string ToString(CompactType iCompactType)
        {
            string wReturnStr = "";
            switch (Type)
            {
                case HistRevActionTypes.Time_Changed:
                    wReturnStr = LanguageText.GetLangText(1020) + " " + Timestamp.ToString("MMM dd, yyyy hh:mm tt") + 
                        ((iCompactType == CompactType.Literal) ? "" : " - " + LangEnums.HistRevActionTypesName(Type) + " " + LanguageText.GetLangText(861) + ": " +
                            UserFullName);
                    break;
                case HistRevActionTypes.Note_Type_Changed:
                    wReturnStr = LangEnums.HistRevActionTypesName(Type) + " " + LanguageText.GetLangText(861) + ": " + UserFullName + " (" +
                        Timestamp.ToString("MMM dd, yyyy hh:mm tt") + ")";
                    break;
                default:
                    wReturnStr = LangEnums.HistRevActionTypesName(Type) + " " + LanguageText.GetLangText(861) + ": " + UserFullName + " (" +
                        Timestamp.ToString("MMM dd, yyyy hh:mm tt") + ")";
                    break;

            }
            return wReturnStr;
        }
        #endregion
    }
}
