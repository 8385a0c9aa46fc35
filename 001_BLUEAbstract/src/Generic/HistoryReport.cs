/*
 * Holds one history row, made of an object id, two counts and a text value. The row comes from a
 * SQL data reader or from a compact XML element, and ToXmlString writes it back out. The XML puts
 * ObjId, Count and Count2 in a comma-separated o attribute and the HTML-encoded Value in a v
 * child, so ToXmlString output parses back through the string constructor. Read and write failures
 * are logged through LogDAO, except in the XmlNode constructor, which lets them reach the caller.
 */
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using Newtonsoft.Json;
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Text;
using System.Web;
using System.Xml;

namespace BLUE.Abstract.Generic
{
    public class HistoryReport
    {
        [JsonProperty("_hr1")]       public int ObjId = -1;
        [JsonProperty("_hr2")]       public int Count = 0;
        [JsonProperty("_hr3")]       public int Count2 = 0;
        [JsonProperty("_hr4")]       public String Value = "";

        public HistoryReport()
        {

        }
    
        /// <summary>
        /// The first column that fails to convert, such as a DBNull cnt, ends the read; the error
        /// is logged and the later fields keep their defaults. With iParseValue set, the value
        /// column goes through Tools.GetFullName.
        /// </summary>
        public HistoryReport(SqlDataReader iReader, Boolean iParseValue)
        {
            try
            {
                ObjId = Convert.ToInt32(iReader["obj_id"]);
                Count = Convert.ToInt32(iReader["cnt"]);
                Value = iParseValue ? Tools.GetFullName(iReader["value"].ToString()) : iReader["value"].ToString();
                Count2 = Convert.ToInt32(iReader["cnt2"]);
            }
            catch (Exception e)
            {
                LogDAO.Write("HistoryReport.Parse", "BLUE", e, EventLogEntryType.Error, true, null);
            }
        }

        public HistoryReport(String iXmlString, XmlStringTypes iType = XmlStringTypes.XmlNode)
        {
            try
            {
                // An empty string leaves every field at its default.
                if (iXmlString != "")
                {
                    XmlDocument _doc = new XmlDocument();
                    _doc.LoadXml(iXmlString);
                    parseXMLNode(_doc.DocumentElement, iType);
                }
            }
            catch (Exception e)
            {
                LogDAO.Write("HistoryReport", "BLUE", e, EventLogEntryType.Error, true, null);
            }
        }

        public HistoryReport(XmlNode iXmlNode, XmlStringTypes iType = XmlStringTypes.XmlNode)
        {
            parseXMLNode(iXmlNode, iType);
        }

        private void parseXMLNode(XmlNode iNode, XmlStringTypes iType)
        {
            if (iType == XmlStringTypes.XmlNode)
            {
                // Only XmlStringTypes.XmlNode is parsed; other iType values change nothing. Fewer
                // than three parts throw, and a part that fails TryParse sets its field to 0
                // rather than -1.
                String[] _o = iNode.Attributes["o"].Value.Split(',');

                Int32.TryParse(_o[0], out ObjId);
                Int32.TryParse(_o[1], out Count);
                Value = HttpUtility.HtmlDecode(iNode["v"].InnerText);
                Int32.TryParse(_o[2], out Count2);
            }
        }

        public String ToXmlString()
        {
            StringBuilder _sb = new StringBuilder();
            try
            {
                // For ObjId 5, Count 3, Count2 1 and Value "A&B" this writes <ht
                // o='5,3,1'><v>A&amp;B</v></ht>.
                _sb.Append("<ht o='" + ObjId.ToString() + "," + Count.ToString() + "," + Count2.ToString() + "'>");
                _sb.Append("<v>" + HttpUtility.HtmlEncode(Value) + "</v>");
                _sb.Append("</ht>");
            }
            catch (Exception e)
            {
                LogDAO.Write("HistoryReport.ToXmlString", "BLUE", e, EventLogEntryType.Error, true, null);
            }
            return _sb.ToString();
        }

        public override string ToString()
        {
            // For Value "Total" and Count 3 this gives "Total: 3".
            return Value + ": " + Count.ToString();
        }
    }
}
