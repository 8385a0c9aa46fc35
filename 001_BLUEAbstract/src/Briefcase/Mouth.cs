/*
 * Holds a mouth record with its Spot children and moves it between a SQL row and two XML layouts.
 * The compact layout packs the scalar fields into a comma-separated 'o' attribute, puts ObjData in
 * <d> and nests each Spot's compact XML inside <z>. The verbose layout is the typed
 * <object>/<property> tree that ToFlashObject writes. Both parse paths pass each child node to a
 * Spot constructor with the same XmlStringTypes value, so Spot and Tooth must follow the same
 * layout.
 */
using System;
using System.Text;
using System.Xml;
using BLUE.Global.Abstract;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BLUE.Abstract.Briefcase
{
    /// <summary>
    /// The Mouth object with features.
    /// </summary>
    public class Mouth : FlashClassBase
    {
        /// <summary>
        /// ClientId and OrgId start at -1 and keep that value when no source sets them, but a
        /// failed int.TryParse in parseXMLNode overwrites them with 0.
        /// </summary>
        [JsonProperty("_m1")]
        public int ClientId=-1;
        [JsonProperty("_m2")]
        public int OrgId=-1;
        [JsonProperty("_m3")]
        public int UpperJawSize;
        [JsonProperty("_m4")]
        public int LowerJawSize;
        [JsonProperty("_m5")]
        public string ObjData = "";
        /// <summary>
        /// Declared as MouthItem, yet both parse paths add Spot instances and both writers cast
        /// each entry to Spot.
        /// </summary>
        [JsonProperty("_m6")]
        public List<MouthItem> Spots = new List<MouthItem>();

        public Mouth()
        {
        }
        public Mouth(SqlDataReader iReader)
        {
            // Each Convert.ToInt32 throws on a NULL column, and the catch logs it while every
            // later field keeps its default. Example: a NULL org_id leaves Id and ClientId set,
            // OrgId at -1, both jaw sizes at 0 and ObjData empty. Spots is never filled here.
            try
            {
                Id = Convert.ToInt32(iReader["id"]);
                ClientId = Convert.ToInt32(iReader["client_id"]);
                OrgId = Convert.ToInt32(iReader["org_id"]);
                UpperJawSize = Convert.ToInt32(iReader["upperSize"]);
                LowerJawSize = Convert.ToInt32(iReader["lowerSize"]);
                ObjData = iReader["objData"].ToString();
            }
            catch (Exception lException)
            {
                BLUE.Global.DAO.LogDAO.Write("Mouth.Parse", "BLUE", lException, EventLogEntryType.Error, true);
            }
        }
        public Mouth(string iXmlString, XmlStringTypes iType)
        {
            try
            {
                // An empty string leaves every default and logs nothing. Malformed XML or a
                // failing child parse is logged, and any fields set before the failure keep their
                // values.
                if (iXmlString != "")
                {
                    XmlDocument lDoc = new XmlDocument();
                    lDoc.LoadXml(iXmlString);
                    parseXMLNode(lDoc.DocumentElement, iType);
                }
            }
            catch (Exception lException)
            {
                BLUE.Global.DAO.LogDAO.Write("Mouth", "BLUE", lException, EventLogEntryType.Error, true);
            }
        }
        /// <summary>
        /// There is no try/catch here, so a missing attribute, a short value list or a bad child
        /// Spot throws straight to the caller.
        /// </summary>
        public Mouth(XmlNode iXmlNode, XmlStringTypes iType)
        {
            parseXMLNode(iXmlNode, iType);
        }
        #region DataType Conversion.

        private void parseXMLNode(XmlNode iNode, XmlStringTypes iType)
        {
            // Compact layout reads the 'o' values by position, e.g. o='7,3,x,14,16' gives Id 7,
            // ClientId 3, OrgId 0 (not numeric), UpperJawSize 14 and LowerJawSize 16. Fewer than
            // five values throws. The 'x' attribute the writer adds is not read back.
            if (iType == XmlStringTypes.Compact)
            {
                string[] lValueSplit = iNode.Attributes["o"].Value.Split(',');
                int.TryParse(lValueSplit[0], out this.Id);
                int.TryParse(lValueSplit[1], out this.ClientId);
                int.TryParse(lValueSplit[2], out this.OrgId);
                int.TryParse(lValueSplit[3], out this.UpperJawSize);
                int.TryParse(lValueSplit[4], out this.LowerJawSize);
                // If <d> or <z> is missing, the indexer returns null and this line or the loop
                // throws.
                ObjData = iNode["d"].InnerText;
                foreach (XmlNode lNode in iNode["z"].ChildNodes)
                {
                    Spot lSpot = new Spot(lNode, iType);
                    Spots.Add(lSpot);
                }
            }
            else
            {
                // Verbose layout: each child's 'id' attribute selects the field. Ids with no case
                // are skipped, such as the 'Type' entry ToFlashObject writes, and a child without
                // an 'id' attribute throws.
                foreach (XmlNode lNode in iNode.ChildNodes)
                {
                    string lAttr = lNode.Attributes["id"].Value;
                    switch (lAttr)
                    {
                        case "Id":
                            int.TryParse(lNode.InnerText, out this.Id);
                            break;
                        case "ClientId":
                            int.TryParse(lNode.InnerText, out this.ClientId);
                            break;
                        case "OrgId":
                            int.TryParse(lNode.InnerText, out this.OrgId);
                            break;
                        case "UpperJawSize":
                            int.TryParse(lNode.InnerText, out this.UpperJawSize);
                            break;
                        case "LowerJawSize":
                            int.TryParse(lNode.InnerText, out this.LowerJawSize);
                            break;
                        case "ObjData":
                            ObjData = System.Web.HttpUtility.HtmlDecode(lNode.InnerText);
                            break;
                        case "Spots":
                            // Follows ToFlashObject's nesting: FirstChild is the <array>, each of
                            // its children is an indexed <property>, and that property's
                            // FirstChild is the Spot's <object>. Index ids are not read, so
                            // document order sets the list order.
                            foreach (XmlNode lChildNode in lNode.FirstChild.ChildNodes)
                            {
                                Spot lSpot = new Spot(lChildNode.FirstChild, iType);
                                Spots.Add(lSpot);
                            }
                            break;
                    }
                }
            }
        }
        #endregion

        #region Conversion Functions.
        /// <summary>
        /// The five 'o' values must stay in the order the compact parser reads them, and the
        /// numeric CompactType goes into 'x'. If an append throws, e.g. for a Spots entry that is
        /// not a Spot, the error is logged and the partial, unclosed string is returned.
        /// </summary>
        public override string ToXmlString(CompactType iCompactType)
        {
            StringBuilder lStringBuilder = new StringBuilder();

            try
            {
                lStringBuilder.Append("<mo x='" + ((int)iCompactType).ToString() + "' o='" + this.Id.ToString() + "," + this.ClientId.ToString() + "," + this.OrgId.ToString() + "," + this.UpperJawSize.ToString() + "," + this.LowerJawSize.ToString() + "'>");
                lStringBuilder.Append("<d>" + System.Web.HttpUtility.HtmlEncode(this.ObjData) + "</d>");
                lStringBuilder.Append("<z>");
                foreach (Spot lSpot in Spots)
                {
                    lStringBuilder.Append(lSpot.ToXmlString());
                }
                lStringBuilder.Append("</z>");
                lStringBuilder.Append("</mo>");

            }
            catch (Exception lException)
            {
                BLUE.Global.DAO.LogDAO.Write("Mouth.ToXmlString", "BLUE", lException, EventLogEntryType.Error, true);
            }

            return lStringBuilder.ToString();
        }

        /// <summary>
        /// Each field becomes a &lt;property id='Name'&gt; holding a &lt;number&gt; or a
        /// &lt;string&gt;, and Spots becomes an &lt;array&gt;. There is no try/catch, so an
        /// exception from a child propagates.
        /// </summary>
        public override string ToFlashObject()
        {
            StringBuilder lStringBuilder = new StringBuilder();
            lStringBuilder.Append("<object>");
            lStringBuilder.Append("<property id='Type'><string>Mouth</string></property>");
            lStringBuilder.Append("<property id='Id'><number>" + Id.ToString() + "</number></property>");
            lStringBuilder.Append("<property id='ClientId'><number>" + ClientId.ToString() + "</number></property>");
            lStringBuilder.Append("<property id='OrgId'><number>" + OrgId.ToString() + "</number></property>");
            lStringBuilder.Append("<property id='UpperJawSize'><number>" + UpperJawSize.ToString() + "</number></property>");
            lStringBuilder.Append("<property id='LowerJawSize'><number>" + LowerJawSize.ToString() + "</number></property>");
            lStringBuilder.Append("<property id='ObjData'><string>" + System.Web.HttpUtility.HtmlEncode(ObjData) + "</string></property>");
            lStringBuilder.Append("<property id='Spots'><array>");
            // lIndex numbers the array entries in list order from 0, so two spots produce
            // properties '0' and '1'.
            int lIndex = 0;
            foreach(Spot lSpot in Spots)
            {
                lStringBuilder.Append("<property id='" + lIndex.ToString() + "'>");
                lStringBuilder.Append(lSpot.ToFlashObject());
                lStringBuilder.Append("</property>");
                ++lIndex;
            }
            lStringBuilder.Append("</array></property>");
            lStringBuilder.Append("</object>");

            return lStringBuilder.ToString();
        }
        #endregion
    }
}
