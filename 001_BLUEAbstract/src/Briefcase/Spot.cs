/*
 * Holds one spot with its mouth and client ids, a MouthQuadrant, a spot number, an ObjData string
 * and Tooth children, and converts it between a SQL row and the two XML layouts Mouth uses.
 * Mouth's parser builds each Spot from a child node, and Mouth's writers embed this class's
 * output. Spot in turn hands each tooth to Tooth in the same layout. The compact form is <sp
 * o='...'><d>...</d><z>teeth</z></sp>, and the verbose form names the tooth array 'SpotItems'.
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
    /// The Spot object with features.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public class Spot : MouthItem
    {
        /// <summary>
        /// MouthId and ClientId stay -1 unless a source sets them; a failed int.TryParse turns them
        /// into 0.
        /// </summary>
        [JsonProperty("_mi1")]
        public int MouthId = -1;
        [JsonProperty("_mi2")]
        public int ClientId = -1;
        /// <summary>
        /// Kept as a number in the 'qua' column and in both XML layouts. Any integer casts to the
        /// enum without a range check.
        /// </summary>
        [JsonProperty("_mi3")]
        public MouthQuadrant Quadrant;
        [JsonProperty("_mi4")]
        public int SpotNum;
        [JsonProperty("_mi5")]
        public string ObjData = "";
        [JsonProperty("_mi6")]
        public List<SpotItem> Teeth = new List<SpotItem>();

        public Spot()
        {
        }
        /// <summary>
        /// A NULL column makes Convert.ToInt32 throw; the error is logged and later fields keep
        /// their defaults. Teeth is never filled here.
        /// </summary>
        public Spot(SqlDataReader iReader)
        {
            try
            {
                Id = Convert.ToInt32(iReader["id"]);
                MouthId = Convert.ToInt32(iReader["mouth_id"]);
                ClientId = Convert.ToInt32(iReader["client_id"]);
                Quadrant = (MouthQuadrant)Convert.ToInt32(iReader["qua"]);
                SpotNum = Convert.ToInt32(iReader["num"]);
                ObjData = iReader["objData"].ToString();
            }
            catch (Exception lException)
            {
                BLUE.Global.DAO.LogDAO.Write("Spot.Parse", "BLUE", lException, EventLogEntryType.Error, true);
            }
        }
        /// <summary>
        /// iType defaults to Compact, the form ToXmlString writes. An empty string leaves every
        /// default.
        /// </summary>
        public Spot(string iXmlString, XmlStringTypes iType = XmlStringTypes.Compact)
        {
            try
            {
                if (iXmlString != "")
                {
                    XmlDocument lDoc = new XmlDocument();
                    lDoc.LoadXml(iXmlString);
                    parseXMLNode(lDoc.DocumentElement, iType);
                }
            }
            catch (Exception lException)
            {
                BLUE.Global.DAO.LogDAO.Write("Spot", "BLUE", lException, EventLogEntryType.Error, true);
            }
        }
        /// <summary>
        /// Has no try/catch, so errors go to the caller. A Mouth string constructor catches them,
        /// but a Mouth XmlNode constructor passes them on.
        /// </summary>
        public Spot(XmlNode iXmlNode, XmlStringTypes iType = XmlStringTypes.Compact)
        {
            parseXMLNode(iXmlNode, iType);
        }
        #region DataType Conversion.

        private void parseXMLNode(XmlNode iNode, XmlStringTypes iType)
        {
            // The 'o' values are read by position, e.g. o='12,7,3,2,5' gives Id 12, MouthId 7,
            // ClientId 3, Quadrant 2 and SpotNum 5. Quadrant uses Convert.ToInt32, so a
            // non-numeric fourth value throws, while other non-numeric values become 0.
            if (iType == XmlStringTypes.Compact)
            {
                string[] lValueSplit = iNode.Attributes["o"].Value.Split(',');
                int.TryParse(lValueSplit[0], out this.Id);
                int.TryParse(lValueSplit[1], out this.MouthId);
                int.TryParse(lValueSplit[2], out this.ClientId);
                this.Quadrant = (MouthQuadrant)Convert.ToInt32(lValueSplit[3]);
                int.TryParse(lValueSplit[4], out this.SpotNum);
                // A missing <d> or <z> child throws. Each <z> child is handed to Tooth as a
                // compact <to> element.
                ObjData = iNode["d"].InnerText;
                foreach (XmlNode lNode in iNode["z"].ChildNodes)
                {
                    Tooth lTooth = new Tooth(lNode, iType);
                    Teeth.Add(lTooth);
                }
            }
            else
            {
                // Each child's 'id' attribute picks the field. Unmatched ids such as 'Type' are
                // skipped, and a child without 'id' throws.
                foreach (XmlNode lNode in iNode.ChildNodes)
                {
                    string lAttr = lNode.Attributes["id"].Value;
                    switch (lAttr)
                    {
                        case "Id":
                            int.TryParse(lNode.InnerText, out this.Id);
                            break;
                        case "MouthId":
                            int.TryParse(lNode.InnerText, out this.MouthId);
                            break;
                        case "ClientId":
                            int.TryParse(lNode.InnerText, out this.ClientId);
                            break;
                        case "Quadrant":
                            // Unlike the int cases, a non-numeric value here throws instead of
                            // becoming 0.
                            this.Quadrant = (MouthQuadrant)Convert.ToInt32(lNode.InnerText);
                            break;
                        case "SpotNum":
                            int.TryParse(lNode.InnerText, out this.SpotNum);
                            break;
                        case "ObjData":
                            ObjData = System.Web.HttpUtility.HtmlDecode(lNode.InnerText);
                            break;
                        case "SpotItems":
                            // Same nesting ToFlashObject writes: <array>, then an indexed
                            // <property>, then that property's first child as the tooth's
                            // <object>. The key must be 'SpotItems', not 'Teeth'.
                            foreach (XmlNode lChildNode in lNode.FirstChild.ChildNodes)
                            {
                                Tooth lTooth = new Tooth(lChildNode.FirstChild, iType);
                                Teeth.Add(lTooth);
                            }
                            break;
                    }
                }
            }
        }
        #endregion

        #region Conversion Functions.
        /// <summary>
        /// The five 'o' values follow the parser's order, with Quadrant written through a short
        /// cast. Unlike Mouth's writer there is no 'x' attribute. Errors are logged and the partial
        /// string is returned.
        /// </summary>
        public override string ToXmlString()
        {
            StringBuilder lStringBuilder = new StringBuilder();

            try
            {
                lStringBuilder.Append("<sp o='" + this.Id.ToString() + "," + this.MouthId.ToString() + "," + this.ClientId.ToString() + "," +
                    ((short)this.Quadrant).ToString() + "," + this.SpotNum.ToString() + "'>");
                lStringBuilder.Append("<d>" + System.Web.HttpUtility.HtmlEncode(this.ObjData) + "</d>");
                lStringBuilder.Append("<z>");
                foreach (Tooth lTooth in Teeth)
                {
                    lStringBuilder.Append(lTooth.ToXmlString());
                }
                lStringBuilder.Append("</z>");
                lStringBuilder.Append("</sp>");

            }
            catch (Exception lException)
            {
                BLUE.Global.DAO.LogDAO.Write("Spot.ToXmlString", "BLUE", lException, EventLogEntryType.Error, true);
            }

            return lStringBuilder.ToString();
        }

        /// <summary>
        /// The 'SpotItems' array key must match the parser's case label. There is no try/catch, so
        /// a failing tooth write propagates.
        /// </summary>
        public override string ToFlashObject()
        {
            StringBuilder lStringBuilder = new StringBuilder();
            lStringBuilder.Append("<object>");
            lStringBuilder.Append("<property id='Type'><string>Spot</string></property>");
            lStringBuilder.Append("<property id='Id'><number>" + Id.ToString() + "</number></property>");
            lStringBuilder.Append("<property id='MouthId'><number>" + MouthId.ToString() + "</number></property>");
            lStringBuilder.Append("<property id='ClientId'><number>" + ClientId.ToString() + "</number></property>");
            lStringBuilder.Append("<property id='Quadrant'><number>" + ((short)Quadrant).ToString() + "</number></property>");
            lStringBuilder.Append("<property id='SpotNum'><number>" + SpotNum.ToString() + "</number></property>");
            lStringBuilder.Append("<property id='ObjData'><string>" + System.Web.HttpUtility.HtmlEncode(ObjData) + "</string></property>");
            lStringBuilder.Append("<property id='SpotItems'><array>");
            // Entries are numbered from 0 in list order.
            int lIndex = 0;
            foreach (Tooth lTooth in Teeth)
            {
                lStringBuilder.Append("<property id='" + lIndex.ToString() + "'>");
                lStringBuilder.Append(lTooth.ToFlashObject());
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
