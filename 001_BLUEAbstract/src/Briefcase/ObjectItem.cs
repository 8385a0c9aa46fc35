/*
 * Carries one record of ids, title, subtitle, filename and a VisData string, and moves it between
 * a SQL row and a small XML form. ToXmlString writes six <p> elements under <oi> in a fixed order.
 * The string constructor reads them back purely by position, so both must keep the same element
 * order. Unlike the other types here, it has no base class and no compact or verbose choice.
 */
using System;
using System.Text;
using System.Data.SqlClient;
using System.Xml;
using System.Security;
using System.Diagnostics;
using Newtonsoft.Json;

namespace BLUE.Abstract.Briefcase
{
    public class ObjectItem
    {
        [JsonProperty("_oi1")]
        public int Id;
        [JsonProperty("_oi2")]
        public int CategoryId;
        [JsonProperty("_oi3")]
        public string Title = "";
        [JsonProperty("_oi4")]
        public string SubTitle = "";
        [JsonProperty("_oi5")]
        public string Filename = "";
        [JsonProperty("_oi6")]
        public string VisData = "";

        public ObjectItem()
        {
        }
        /// <summary>
        /// A NULL id or cat_id makes Convert.ToInt32 throw; the error is logged and later columns
        /// keep their empty defaults. A NULL string column becomes an empty string through
        /// ToString.
        /// </summary>
        public ObjectItem(SqlDataReader iReader)
        {
            try
            {
                Id = Convert.ToInt32(iReader["id"]);
                CategoryId = Convert.ToInt32(iReader["cat_id"]);
                Title = iReader["title"].ToString();
                SubTitle = iReader["subtitle"].ToString();
                Filename = iReader["filename"].ToString();
                VisData = iReader["visData"].ToString();
            }
            catch (Exception lException)
            {
                BLUE.Global.DAO.LogDAO.Write("ObjectItem.Parse", "BLUE", lException, EventLogEntryType.Error, true);
            }
        }

        /// <summary>
        /// The closing &lt;/oi&gt; is appended outside the try, so the element is still closed if
        /// an append fails.
        /// </summary>
        public string ToXmlString()
        {
            StringBuilder lStringBuilder = new StringBuilder();

            lStringBuilder.Append("<oi>");
            try
            {
                lStringBuilder.Append("<p id='id'>" + Id.ToString() + "</p>");
                lStringBuilder.Append("<p id='cid'>" + CategoryId.ToString() + "</p>");
                // Text is escaped before insertion.
                lStringBuilder.Append("<p id='tit'>" + EscapeText(Title) + "</p>");
                lStringBuilder.Append("<p id='sub'>" + EscapeText(SubTitle) + "</p>");
                lStringBuilder.Append("<p id='fil'>" + EscapeText(Filename) + "</p>");
                lStringBuilder.Append("<p id='vis'>" + EscapeText(VisData) + "</p>");
            }
            catch (Exception lException)
            {
                BLUE.Global.DAO.LogDAO.Write("ObjectItem.ToXmlString", "BLUE", lException, EventLogEntryType.Error, true);
            }
            lStringBuilder.Append("</oi>");

            // Every "&" inside values becomes "and", so values
            // containing "&" do not round-trip.
            return lStringBuilder.ToString();
        }

        /// <summary>
        /// The replacement runs before SecurityElement.Escape, so the ampersands Escape itself
        /// emits survive. Example: "R&amp;D &lt;x&gt;" becomes "RandD &amp;lt;x&amp;gt;". Null
        /// input is treated as empty.
        /// </summary>
        private static string EscapeText(string iText)
        {
            return SecurityElement.Escape((iText ?? "").Replace("&", "and"));
        }

        /// <summary>
        /// Reads ChildNodes 0 to 5 as Id, CategoryId, Title, SubTitle, Filename and VisData,
        /// ignoring each element's id attribute. Fewer than six children or non-numeric ids throw
        /// and are logged, and fields set so far keep their values.
        /// </summary>
        public ObjectItem(string iXmlString)
        {
            try
            {
                if (iXmlString != "")
                {
                    XmlDocument lDoc = new XmlDocument();
                    lDoc.LoadXml(iXmlString);
                    XmlNodeList lItems = lDoc.DocumentElement.ChildNodes;
                    Id = Convert.ToInt32(lItems[0].InnerText);
                    CategoryId = Convert.ToInt32(lItems[1].InnerText);
                    Title = lItems[2].InnerText;
                    SubTitle = lItems[3].InnerText;
                    Filename = lItems[4].InnerText;
                    VisData = lItems[5].InnerText;
                }
            }
            catch (Exception lException)
            {
                BLUE.Global.DAO.LogDAO.Write("ObjectItem.FromXMLString", "BLUE", lException, EventLogEntryType.Error, true);
            }
        }

    }
}
