/*
 * Extends User with a time-clock summary for a date range. The summary holds the range, the punch
 * type, total minutes, counts of entries needing attention or edited, and per-office minute
 * totals. The reader constructor lets User read its columns first and then adds the summary
 * columns. The XML form wraps the user's own XML inside a u4p element whose "o" attribute carries
 * the summary fields. JSON output converts minutes to hours with two decimals, and ToJsonFromList
 * joins items into an array.
 */
using System;
using System.Data.SqlClient;
using System.Xml;
using System.Text;
using System.Collections.Generic;
using System.Globalization;

using Newtonsoft.Json;

using BLUE.Global.Tools;
using BLUE.Global.DAO;
using BLUE.Global.Abstract;


namespace BLUE.Abstract.Generic
{
    public class User4PunchClock : User       //this entity is to show punch in status of selected users
    {
        [JsonProperty("_upc1")]
        public DateTime DateFrom = DateTime.MinValue;
        [JsonProperty("_upc2")]
        public DateTime DateTo = DateTime.MinValue;
        /// <summary>
        /// Stored in minutes; the JSON output divides by 60 to show hours.
        /// </summary>
        [JsonProperty("_upc4")]
        public double TotalMins;
        [JsonProperty("_upc3")]
        public PunchInTypes PIType = PunchInTypes.All;
        [JsonProperty("_upc5")]
        public int NeedsAttention;
        [JsonProperty("_upc6")]
        public int BeenEdited;

        /// <summary>
        /// A null list returns an empty string, not "[]"; an empty list returns "[]".
        /// </summary>
        public static string ToJsonFromList(List<User4PunchClock> iItems, CompactType iCompactType)
        {
            StringBuilder sb = new StringBuilder();

            if (iItems != null)
            {
                sb.Append("[");
                foreach (User4PunchClock i in iItems)
                {
                    sb.Append(i.ToJsonString(iCompactType));
                    sb.Append(",");
                }
                // The trailing comma is removed only when at least one item was appended, so "["
                // is never trimmed.
                if (iItems.Count > 0)
                    sb.Remove(sb.Length - 1, 1);

                sb.Append("]");

            }
            return sb.ToString();
        }


        /// <summary>
        /// Maps an office id to minutes worked there; the constructors shown do not fill it, and
        /// only ToJsonString reads it.
        /// </summary>
        [JsonProperty("_upc7")]
        public Dictionary<int, double> OfficeTotals = new Dictionary<int, double>();

        public User4PunchClock()
        {
        }

        /// <summary>
        /// The base constructor reads the user columns before this body runs; DBNull totals and
        /// counts become 0.
        /// </summary>
        public User4PunchClock(SqlDataReader iReader)
            : base(iReader)
        {

            try
            {
                DateFrom = Convert.ToDateTime(iReader["tfrom"]);
                DateTo = Convert.ToDateTime(iReader["tto"]);
                PIType = (PunchInTypes)Convert.ToInt16(iReader["pi_typ"]);
                TotalMins = iReader["tot"] == DBNull.Value ? 0.00 : Convert.ToDouble(iReader["tot"]);
                NeedsAttention = iReader["attn"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["attn"]);
                BeenEdited = iReader["edits"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["edits"]);

            }
            catch (Exception e)
            {
                LogDAO.Write("User4PunchClock.Parse", "BLUE", e, System.Diagnostics.EventLogEntryType.Error);
            }
        }


        public User4PunchClock(string iXmlString, XmlStringTypes iType)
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
                LogDAO.Write("User4PunchClock", "BLUE", e, System.Diagnostics.EventLogEntryType.Error);
            }
        }

        public User4PunchClock(XmlNode iXmlNode, XmlStringTypes iType)
        {
            parseXMLNode(iXmlNode, iType);
        }


        private void parseXMLNode(XmlNode iNode, XmlStringTypes iType)
        {
            if (iType == XmlStringTypes.SearchResult)
            {
                int x;
                x = Convert.ToInt32(iNode.Attributes["x"].Value);

                // "o" holds DateFrom ticks, DateTo ticks, punch type, total minutes, attention
                // count and edited count, in the order that ToXmlString writes them.
                String[] ovrall = iNode.Attributes["o"].Value.Split(',');

                short iTmp = 0;
                long l = 0;
                long.TryParse(ovrall[0], out l);
                DateFrom = new DateTime(l);
                long.TryParse(ovrall[1], out l);
                DateTo = new DateTime(l);
                short.TryParse(ovrall[2], out iTmp);
                PIType = (PunchInTypes)iTmp;

                // Total minutes is written and read in the invariant culture, so a decimal comma
                // cannot clash with the comma splitting.
                double.TryParse(ovrall[3], NumberStyles.Float, CultureInfo.InvariantCulture, out TotalMins);

                // The nested "u" element is handed to User's own parser for the inherited fields.
                base.parseXMLNode(iNode["u"], iType);

                int.TryParse(ovrall[4], out this.NeedsAttention);
                int.TryParse(ovrall[5], out this.BeenEdited);

            }
        }

        public override string ToXmlString(CompactType iCompactType)
        {
            StringBuilder sb = new StringBuilder();
            try
            {
                // TotalMins is written with the invariant culture, so 90.5 appears as "90.5" and
                // the comma stays a separator.
                sb.Append("<u4p x='" + ((int)iCompactType).ToString()
                    + "' o='" + DateFrom.Ticks.ToString() + "," + DateTo.Ticks.ToString() + "," + ((short)PIType).ToString() + "," + TotalMins.ToString(CultureInfo.InvariantCulture) + "," + NeedsAttention.ToString() + "," + BeenEdited.ToString() + "'>");

                sb.Append(base.ToXmlString(iCompactType));
                sb.Append("</u4p>");

            }
            catch (Exception e)
            {
                LogDAO.Write("Student.ToXmlString", "BLUE", e, System.Diagnostics.EventLogEntryType.Error);
            }
            return sb.ToString();
        }

        public override string ToJsonString(CompactType iCompactType)
        {
            StringBuilder sb = new StringBuilder();
            // Line breaks are stripped from the full name before it goes into JSON.
            string name = this.FullName.Replace(System.Environment.NewLine, "");
            try
            {
                if (FullName.Contains("Samplerson"))
                {

                    name = "ablsdflsf";

                }

                // For example, 135 minutes gives "2.25".
                string totalTime = string.Format("{0:f2}", TotalMins / 60);

                // With no office totals, "hr" is a JSON string holding one space; otherwise it is
                // an array, so {7: 90} gives [{"Oid":"7","Ot":"1.50"}].
                string OfficesWorked = "\" \"";
                if (OfficeTotals.Count > 0)
                {
                    OfficesWorked = "[";

                    foreach (KeyValuePair<int, double> item in OfficeTotals)
                    {
                        OfficesWorked += "{\"Oid\":\"" + item.Key.ToString() + "\",\"Ot\":\"" + string.Format("{0:f2}", item.Value / 60) + "\"},";
                    }

                    // Drops the comma left after the last office entry.
                    OfficesWorked = OfficesWorked.Remove(OfficesWorked.Length - 1);
                    OfficesWorked = OfficesWorked + "]";
                }

                // Min writes the members without enclosing braces; any other compact type wraps
                // the same members in an object.
                if (iCompactType == CompactType.Min)
                {
                    sb.Append("\"n\":\"" + System.Web.HttpUtility.JavaScriptStringEncode(name)
                            + "\",\"hr\":" + OfficesWorked
                            + ",\"tm\":\"" + totalTime
                            + "\",\"sta\":\"" + ((int)this.Status).ToString()
                            + "\",\"Jt\":\"" + System.Web.HttpUtility.JavaScriptStringEncode(this.FullJobTitle)
                            + "\",\"att\":\"" + this.NeedsAttention.ToString()
                            + "\",\"edt\":\"" + this.BeenEdited.ToString()
                            + "\",\"UG\":\"" + ((int)this.UserType).ToString()
                            + "\",\"UGt\":\"" + this.UserType.ToString()
                            + "\",\"id\":\"" + this.Id.ToString()
                            + "\",\"ff\":\"" + System.Web.HttpUtility.JavaScriptStringEncode(ImageFile)
                            + "\",\"UST\":\"" + this.UserStatus.ToString()
                            + "\"");
                }
                else
                {
                    sb.Append("{\"n\":\"" + System.Web.HttpUtility.JavaScriptStringEncode(name)
                           + "\",\"hr\":" + OfficesWorked
                           + ",\"tm\":\"" + totalTime
                           + "\",\"sta\":\"" + ((int)this.Status).ToString()
                           + "\",\"Jt\":\"" + System.Web.HttpUtility.JavaScriptStringEncode(this.FullJobTitle)
                           + "\",\"att\":\"" + this.NeedsAttention.ToString()
                           + "\",\"edt\":\"" + this.BeenEdited.ToString()
                           + "\",\"UG\":\"" + ((int)this.UserType).ToString()
                           + "\",\"UGt\":\"" + this.UserType.ToString()
                           + "\",\"id\":\"" + this.Id.ToString()
                           + "\",\"ff\":\"" + System.Web.HttpUtility.JavaScriptStringEncode(ImageFile)
                           + "\",\"UST\":\"" + this.UserStatus.ToString()
                           + "\"" 
                            + "}");
                }
            }
            catch (Exception e)
            {
                LogDAO.Write("Student.ToJsonString", "BLUE", e, System.Diagnostics.EventLogEntryType.Error);
            }
            return sb.ToString();
        }
    }
}
