/*
 * Represents a series that groups presentations. It is built from a database row, an XML string or
 * an XML node, and written back out as compact XML. The numeric fields travel in one
 * comma-separated attribute 'o' in a fixed order, the title travels in child 't', and each
 * presentation sits inside child 'z' through its own parser and ToXmlString. Because of this,
 * parseXMLNode and ToXmlString must keep the same field order. The reader and string constructors
 * log errors instead of throwing, which can leave a partly filled object.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;
using System.Xml;
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using BLUE.Global.Tools;
using Newtonsoft.Json;

namespace BLUE.Abstract.ChairSide
{
    /// <summary>
    /// Presenation Series
    /// </summary>
    public sealed class PSeries : ClassBase
    {
        [JsonProperty("_ps1")]
        public int  categoryId = 2000; // Series Category
        [JsonProperty("_ps2")]
        public string title;
        [JsonProperty("_ps3")]
        public int UserId;
        [JsonProperty("_ps4")]
        public bool visibleToAll;
		[JsonProperty("_ps5")]
		public List<PPresentation> presentations = new List<PPresentation>();
		public PSeries() {
			this.Status = StatusType.Active;
		}
		/// <summary>
		/// Columns are read in order, so a missing or bad column stops reading at that point.
		/// Earlier fields keep their parsed values, later ones keep their defaults, and the error
		/// is only logged.
		/// </summary>
		public PSeries(SqlDataReader iReader) 
		{
			try 
            {
                Id = Convert.ToInt32(iReader["id"]);
                this.title = iReader["title"].ToString();
                Status = (StatusType)Convert.ToInt32(iReader["status"]);
                UserId = Convert.ToInt32(iReader["user_id"]);
				this.categoryId = Convert.ToInt32(iReader["pCategory_id"]);
                this.visibleToAll = Convert.ToBoolean(iReader["visibleToAll"]);                
			}
			catch (Exception ex) 
            {
                LogDAO.Write("Series.Parse" ,"BLUE", ex); 
            }
		}
        public PSeries(string iXmlString)
        {
            try
            {
                // An empty string gives a series with default fields and no presentations. Status
                // is not set to Active here, unlike in the parameterless constructor.
                if (iXmlString != "")
                {
                    XmlDocument lXmlDocument = new XmlDocument();
                    lXmlDocument.LoadXml(iXmlString);
                    this.parseXMLNode(lXmlDocument.DocumentElement);
                }
            }
            catch (Exception ex)
            {
                LogDAO.Write("PSeries", "BLUE", ex);
            }
        }
        /// <summary>
        /// Unlike the string constructor, this one lets exceptions from parseXMLNode reach the
        /// caller.
        /// </summary>
        public PSeries(XmlNode iXmlNode)
        {
            this.parseXMLNode(iXmlNode);
        }

        private void parseXMLNode(XmlNode iNode)
        {
                short lSt = 0;
                // The order in 'o' is id, category, status, user and visible flag. For example,
                // '5,2000,1,42,1' gives Id 5, categoryId 2000, status 1, UserId 42 and
                // visibleToAll true. A value that fails to parse becomes 0, and fewer than five
                // values throws.
                string[] lVals = iNode.Attributes["o"].Value.Split(',');
                int.TryParse(lVals[0], out this.Id);                
                int.TryParse(lVals[1], out this.categoryId);                
                short.TryParse(lVals[2], out lSt);
                int.TryParse(lVals[3], out this.UserId);
                this.visibleToAll = (lVals[4] == "1");
                this.Status = (StatusType)lSt;
                this.title = iNode["t"].InnerText;
                foreach (XmlNode lNode in iNode["z"].ChildNodes)
                {
                    PPresentation lPresentation = new PPresentation(lNode);
                    this.presentations.Add(lPresentation);                
                }
        }
		public override string ToXmlString(CompactType iCompactType)
		{
			StringBuilder lStringBuilder = new StringBuilder();
			try
			{
					lStringBuilder.Append("<se o='" + Id.ToString() + "," + this.categoryId.ToString() + "," + ((short)Status) + "," + UserId + "," + (this.visibleToAll ? 1 : 0) + "'>");
					// Title is escaped so that characters such as < or & keep the XML
					// readable.
					lStringBuilder.Append("<t>" + System.Security.SecurityElement.Escape(this.title) + "</t>");
					lStringBuilder.Append("<z>");
					foreach (PPresentation lPresentation in presentations)
						lStringBuilder.Append(lPresentation.ToXmlString());
					lStringBuilder.Append("</z>");
					lStringBuilder.Append("</se>");
			}
			catch (Exception ex)
			{
                LogDAO.Write("PSeries.ToXmlString" ,"BLUE", ex); 
			}
			return lStringBuilder.ToString();
		}
        public override string ToString()
        {
            return this.title;
        }

        ~PSeries()
        {
            this.title = null;
            this.presentations.Clear();
            this.presentations = null;
        }
	}
}
