/*
 * Represents VoIP transaction entries (a message with a value, a group id and a timestamp) and
 * groups that keep them as an ordered list. Both types move between database rows, compact XML and
 * JSON. A group row reads only the group id, so its entries must be added separately, while group
 * XML nests each entry's own XML inside a tx element and parses them back only for the Full string
 * type. FindValueForTag searches a group for the first entry whose message equals a given tag, and
 * the two named helpers use fixed tags. Row and string constructor errors are logged, and unread
 * fields keep their defaults.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Text;
using System.Web;
using System.Xml;

namespace BLUE.Global.Abstract
{
    public class VoipTrx : ClassBase
    {
        [JsonProperty("_vt1")]
        public int GrpId = -1;
        [JsonProperty("_vt2")]
        public DateTime Timestamp = DateTime.Now;
        [JsonProperty("_vt3")]
        public string Msg = "";
        [JsonProperty("_vt4")]
        public string Value = "";        

        public VoipTrx()
        {
        }

        public VoipTrx(SqlDataReader iReader)
        {
            try
            {
                Id = Convert.ToInt32(iReader["id"]);
                GrpId = Convert.ToInt32(iReader["trxGrp_id"]);
                Timestamp = Convert.ToDateTime(iReader["ttimestamp"]);
                Msg = iReader["msg"].ToString();
                Value = iReader["val"].ToString();
            }
            catch (Exception iEx)
            {
                Logger.Write("VoipTrx.Parse", "BLUE", iEx, EventLogEntryType.Error);
            }
        }

        public VoipTrx(string iXmlString)
        {
            try
            {
                if (iXmlString != "")
                {
                    var lXmlDoc = new XmlDocument();
                    lXmlDoc.LoadXml(iXmlString);
                    parseXMLNode(lXmlDoc.DocumentElement);
                }
            }
            catch (Exception iEx)
            {
                Logger.Write("VoipTrx", "BLUE", iEx, EventLogEntryType.Error);
            }
        }

        public VoipTrx(XmlNode iXmlNode)
        {
            parseXMLNode(iXmlNode);
        }

        private void parseXMLNode(XmlNode iNode)
        {
            long ticks = 0L;
            // o holds Id, GrpId and ticks in the same order ToXmlString writes them. A failed
            // TryParse writes 0, and fewer than three entries throws.
            string[] lArray = iNode.Attributes["o"].Value.Split(',');
            int.TryParse(lArray[0], out Id);
            int.TryParse(lArray[1], out GrpId);
            long.TryParse(lArray[2], out ticks);
            // Only ticks are stored, so the rebuilt time has an Unspecified kind whatever the
            // original kind was.
            Timestamp = new DateTime(ticks);

            Msg = HttpUtility.HtmlDecode(iNode["m"].InnerText);
            Value = HttpUtility.HtmlDecode(iNode["v"].InnerText);
        }

        public override string ToXmlString(CompactType iCompactType)
        {
            StringBuilder lStr = new StringBuilder();
            try
            {
                // For example, Id 5 and GrpId 2 give o='5,2,<ticks>'.
                lStr.Append("<vt o='" + Id.ToString() + "," + GrpId.ToString() + "," + Timestamp.Ticks + "'>");

                lStr.Append("<m>" + HttpUtility.HtmlEncode(Msg) + "</m>");
                lStr.Append("<v>" + HttpUtility.HtmlEncode(Value) + "</v>");
                lStr.Append("</vt>");
            }
            catch (Exception iEx)
            {
                Logger.Write("VoipTrx.ToXmlString", "BLUE", iEx, EventLogEntryType.Error);
            }
            return lStr.ToString();
        }

        public override string ToString()
        {
            return this.Msg;
        }
    }

    public class VoipTrxGrp : ClassBase
    {
        [JsonProperty("_vtg1")]
        public List<VoipTrx> VoipTrxs = new List<VoipTrx>();
        /// <summary>
        /// FirstTrx and LastTrx follow list order and return null for an empty or null list. They
        /// carry JSON keys, so they appear in JSON output as well.
        /// </summary>
        [JsonProperty("_vtg2")]
        public VoipTrx FirstTrx
        {
            get 
            {
                if (this.VoipTrxs != null && this.VoipTrxs.Count > 0)
                {
                    return this.VoipTrxs[0];
                }
                else return null;
            }
        }
        [JsonProperty("_vtg3")]
        public VoipTrx LastTrx
        {
            get
            {
                if (this.VoipTrxs != null && this.VoipTrxs.Count > 0)
                {
                    return this.VoipTrxs[(VoipTrxs.Count - 1)];
                }
                else return null;
            }
        }
        public VoipTrxGrp()
        {
        }

        /// <summary>
        /// Only Id is read, and VoipTrxs stays empty.
        /// </summary>
        public VoipTrxGrp(SqlDataReader iReader)
        {
            try
            {
                Id = Convert.ToInt32(iReader["id"]);
            }
            catch (Exception iEx)
            {
                Logger.Write("VoipTrxGrp.Parse", "BLUE", iEx, EventLogEntryType.Error);
            }
        }

        public VoipTrxGrp(string iXmlString, XmlStringTypes iType)
        {
            try
            {
                if (iXmlString != "")
                {
                    var lXmlDoc = new XmlDocument();
                    lXmlDoc.LoadXml(iXmlString);
                    parseXMLNode(lXmlDoc.DocumentElement, iType);
                }
            }
            catch (Exception iEx)
            {
                Logger.Write("VoipTrxGrp", "BLUE", iEx, EventLogEntryType.Error);
            }
        }

        public VoipTrxGrp(XmlNode iXmlNode, XmlStringTypes iType)
        {
            parseXMLNode(iXmlNode, iType);
        }

        private void parseXMLNode(XmlNode iNode, XmlStringTypes iType)
        {
            // Any type other than Full leaves the group empty. A child entry that fails to parse
            // throws out of this method, into the string constructor's catch or to the caller.
            if (iType == XmlStringTypes.Full)
            {
                int.TryParse(iNode.Attributes["o"].Value.Split(',')[0], out Id);

                foreach (XmlNode childNode in iNode["tx"].ChildNodes)
                {
                    var lVoipTrx = new VoipTrx(childNode);
                    VoipTrxs.Add(lVoipTrx);
                }
            }
        }

        public VoipTrx FindValueForConnectToTag()
        {
            return this.FindValueForTag("<ConnectTo>");
        }

        public VoipTrx FindValueForSrcLocationTag()
        {
            return this.FindValueForTag("<SrcLocation>");
        }

        /// <summary>
        /// The scan returns the first entry whose Msg exactly equals iTag (case-sensitive), such as
        /// an entry with Msg "&lt;ConnectTo&gt;", and returns null when none matches or the list is
        /// empty.
        /// </summary>
        public VoipTrx FindValueForTag(string iTag)
        {
            if (this.VoipTrxs != null && this.VoipTrxs.Count > 0)
            {
                foreach (VoipTrx lTrx in this.VoipTrxs)
                {
                    if (lTrx.Msg == iTag)
                    {
                        return lTrx;
                    }
                }
            }            
            return null;
        }

        public override string ToXmlString(CompactType iCompactType)
        {
            StringBuilder lStr = new StringBuilder();
            try
            {
                lStr.Append("<vtg o='" + Id.ToString() + "'>");
                lStr.Append("<tx>");

                // For the other compact types, an empty tx element is written, so a reader gets a
                // group with no entries.
                if(iCompactType == CompactType.Medium || iCompactType == CompactType.Full)
                {
                    foreach(VoipTrx lTrx in this.VoipTrxs)
                    {
                        lStr.Append(lTrx.ToXmlString());
                    }
                }

                lStr.Append("</tx>");
                lStr.Append("</vtg>");
                
            }
            catch (Exception iEx)
            {
                Logger.Write("VoipTrxGrp.ToXmlString", "BLUE", iEx, EventLogEntryType.Error);
            }
            return lStr.ToString();
        }

        public override string ToString()
        {
            return Id.ToString();
        }
    }
}
