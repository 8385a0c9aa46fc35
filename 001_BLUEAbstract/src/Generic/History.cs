/*
 * Holds a span of history grouped into months and days, and renders it as nested Flash-style XML
 * text made of object, property, array, string and number elements. A History can be filled from
 * an XML node or an XML string: the range bounds are read as tick counts, and one HistoryMonth is
 * added per entry under the HistoryDays node. History.ToFlashObject calls each month's
 * ToFlashObject, which calls each day's, so the output nests as history, months, days.
 * JsonProperty attributes give every field a short JSON key.
 */
using System;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Xml;
using BLUE.Abstract;
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using Newtonsoft.Json;

namespace BLUE.Abstract.Generic
{
    public class History : FlashClassBase
    {
        public History()
        {

        }

        /// <summary>
        /// Parses at once; unlike the string constructor, any exception from parseXMLNode reaches
        /// the caller.
        /// </summary>
        public History(XmlNode iXmlNode)
        {
            parseXMLNode(iXmlNode);
        }

        /// <summary>
        /// An empty string leaves default dates and no months. Load or parse failures are logged
        /// through LogDAO and not thrown, so the caller may get a partly filled History. Only
        /// FullXML hands the root element to parseXMLNode.
        /// </summary>
        public History(string iXmlString, XmlStringTypes iType)
        {
            try
            {
                if (iXmlString != "")
                {
                    XmlDocument xmlDocument = new XmlDocument();
                    xmlDocument.LoadXml(iXmlString);
                    if (iType == XmlStringTypes.CompactXML)
                    {
                        foreach (XmlNode aNode in xmlDocument.DocumentElement.ChildNodes)
                        {

                        }

                    }
                    if (iType == XmlStringTypes.FullXML)
                    {
                        parseXMLNode(xmlDocument.DocumentElement);
                    }
                }
            }
            catch (Exception ex)
            {
                LogDAO.Write("ClientImage.FromXMLString", "BLUE", ex, EventLogEntryType.Error, true);
            }
        }

        /// <summary>
        /// Every child node needs an "id" attribute, or the Value lookup throws. Children with
        /// other ids are skipped. Clearing HistoryMonths first means a repeated parse replaces the
        /// months instead of appending to them.
        /// </summary>
        private void parseXMLNode(XmlNode iNode)
        {
            XmlNodeList nodelist = iNode.ChildNodes;
            HistoryMonths.Clear();
            foreach (XmlNode aNode in nodelist)
            {
                string tag = aNode.Attributes["id"].Value;
                switch (tag)
                {
                    case "DateFrom":
                        // InnerText is a count of 100-nanosecond ticks since the start of year 1,
                        // so "0" gives midnight of the first day of year 1. Text that is not a
                        // whole number makes Convert.ToInt64 throw.
                        FromDate = new DateTime(Convert.ToInt64(aNode.InnerText));
                        break;
                    case "DateTo":
                        ToDate = new DateTime(Convert.ToInt64(aNode.InnerText));
                        break;
                    case "HistoryDays":
                        // Months are read from the children of this node's first child, and each
                        // HistoryMonth receives that child's own first child.
                        foreach (XmlNode aHistoryDay in aNode.FirstChild.ChildNodes)
                        {
                            HistoryMonth aHistoryMonth = new HistoryMonth(aHistoryDay.FirstChild);
                            HistoryMonths.Add(aHistoryMonth);
                        }
                        break;
                }
            }
        }

        public override string ToFlashObject()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("<object>");
            try
            {
                sb.Append("<property id='Type'><string>History</string></property>");
                // The format uses 12-hour "hh" with no AM/PM marker, so midnight and noon both
                // print as 12. It puts two spaces before the time, and day and month names follow
                // the current culture.
                sb.Append("<property id='FromDate'><string>" + FromDate.ToString("ddd MMM dd, yyyy  hh:mm:ss") + "</string></property>");
                sb.Append("<property id='ToDate'><string>" + ToDate.ToString("ddd MMM dd, yyyy  hh:mm:ss") + "</string></property>");
                sb.Append("<property id='HistoryMonths'><array>");
                int i = 0;
                foreach (HistoryMonth month in HistoryMonths)
                {
                    // Array entries are keyed by their zero-based position, so the first month is
                    // property '0', the second '1'.
                    sb.Append("<property id='" + i.ToString() + "'>");
                    sb.Append(month.ToFlashObject());
                    sb.Append("</property>");
                    i++;
                }
                sb.Append("</array></property>");
            }
            catch (Exception ex)
            {
                // After a failure the output keeps what was appended so far and is still closed
                // with </object>.
                LogDAO.Write("ClientImage.ToXmlString", "BLUE", ex, EventLogEntryType.Error, true);
            }



            sb.Append("</object>");

            return sb.ToString();
        }

        /// <summary>
        /// These attributes set the JSON key names. Renaming them changes the keys other code must
        /// read.
        /// </summary>
        [JsonProperty("_h1")]
        public DateTime FromDate;
        [JsonProperty("_h2")]
        public DateTime ToDate;
        [JsonProperty("_h3")]
        public List<HistoryMonth> HistoryMonths = new List<HistoryMonth>();
    }
    public class HistoryDay : FlashClassBase
    {
        public HistoryDay()
        {
        }
        public HistoryDay(XmlNode iStringXml)
        {
        }

        public override string ToFlashObject()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("<object>");
            try
            {
                sb.Append("<property id='Type'><string>HistoryDay</string></property>");
                // "MMMM dd, yyyy" writes the full month name and a two-digit day, for example
                // "March 05," followed by the year.
                sb.Append("<property id='TimeStamp'><string>" + TimeStamp.ToString("MMMM dd, yyyy") + "</string></property>");
                sb.Append("<property id='HistoryItems'><array>");
                int i = 0;
                foreach (HistoryItem aItem in HistoryItems)
                {
                    sb.Append("<property id='" + i.ToString() + "'>");
                    sb.Append("</property>");
                    i++;
                }
                sb.Append("</array></property>");
            }
            catch (Exception ex)
            {
                LogDAO.Write("ClientImage.ToXmlString", "BLUE", ex, EventLogEntryType.Error, true);
            }
            sb.Append("</object>");

            return sb.ToString();
        }
        [JsonProperty("_hd1")]
        public DateTime TimeStamp;
        [JsonProperty("_hd2")]
        public List<HistoryItem> HistoryItems = new List<HistoryItem>();
    }


    public class HistoryMonth : FlashClassBase
    {
        public HistoryMonth()
        {
        }
        public HistoryMonth(XmlNode iStringXml)
        {
        }
        public override string ToFlashObject()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("<object>");
            try
            {
                sb.Append("<property id='Type'><string>HistoryMonth</string></property>");
                // A TimeStamp in March gives Month 3 and, in an English culture, MonthName "Mar".
                sb.Append("<property id='Year'><number>" + TimeStamp.Year.ToString() + "</number></property>");
                sb.Append("<property id='Month'><number>" + TimeStamp.Month.ToString() + "</number></property>");
                sb.Append("<property id='MonthName'><string>" + TimeStamp.ToString("MMM") + "</string></property>");
                sb.Append("<property id='HistoryDays'><array>");
                int i = 0;
                foreach (HistoryDay aDay in HistoryDays)
                {
                    sb.Append("<property id='" + i.ToString() + "'>");
                    // Each day renders itself in full, so a month's array holds complete
                    // HistoryDay objects.
                    sb.Append(aDay.ToFlashObject());
                    sb.Append("</property>");
                    i++;
                }
                sb.Append("</array></property>");
            }
            catch (Exception ex)
            {
                LogDAO.Write("ClientImage.ToXmlString", "BLUE", ex, EventLogEntryType.Error, true);
            }


            sb.Append("</object>");

            return sb.ToString();
        }
        [JsonProperty("_hm1")]
        public DateTime TimeStamp;
        [JsonProperty("_hm2")]
        public List<HistoryDay> HistoryDays = new List<HistoryDay>();
    }
}
