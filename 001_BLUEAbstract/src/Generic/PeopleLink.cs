/*
 * Records a relationship between people, such as a referral, a provider or assistance role, a
 * merge or an attached file. Up to three participants are stored, each as an id, a people type and
 * a display value, with optional offices for the first two. A link loads from a database row or
 * from compact XML, and both XML entry points share parseXMLNode, which reads the layout that
 * ToXmlString writes. The Full compact level adds office names and the note to the XML.
 * ToString(bool, bool) builds a sentence whose wording and participant roles depend on LinkType,
 * and LocalTimestamp shows the stored time in the current office's time zone.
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
    /// Links People to People saves knowledge for easy parsing in search
    /// </summary>
    public class PeopleLink : ClassBase
    {
        #region Member Fields
        /// <summary>
        /// Person1
        /// </summary>
        [JsonProperty(PropertyName = "_pl1")]
        public int Id1 = 0;
        [JsonProperty(PropertyName = "_pl2")]
        public PeopleTypes Id1Type = 0;
        [JsonProperty(PropertyName = "_pl3")]
        public string Id1Value = string.Empty;
        /// <summary>
        /// -1 means person 1 has no office; a NULL off1_id maps to this value.
        /// </summary>
        [JsonProperty(PropertyName = "_pl4")]
        public int Off1Id = -1;
        [JsonProperty(PropertyName = "_pl5")]
        public string Off1Name = string.Empty;
        /// <summary>
        /// Person2
        /// </summary>
        [JsonProperty(PropertyName = "_pl6")]
        public int Id2 = 0;
        [JsonProperty(PropertyName = "_pl7")]
        public PeopleTypes Id2Type = 0;
        [JsonProperty(PropertyName = "_pl8")]
        public string Id2Value = string.Empty;
        [JsonProperty(PropertyName = "_pl9")]
        public int Off2Id = -1;
        [JsonProperty(PropertyName = "_pl10")]
        public string Off2Name = string.Empty;
        /// <summary>
        /// Person3
        /// </summary>
        [JsonProperty(PropertyName = "_pl11")]
        public int Id3 = -1;
        /// <summary>
        /// Person 3's type; a NULL id3_typ column becomes 0.
        /// </summary>
        [JsonProperty(PropertyName = "_pl12")]
        public PeopleTypes Id3Type = 0;
        [JsonProperty(PropertyName = "_pl13")]
        public string Id3Value = string.Empty;
        //The relationship
        [JsonProperty(PropertyName = "_pl14")]
        public LinkTypes LinkType;
        //Date of entry per eastern time
        [JsonProperty(PropertyName = "_pl15")]
        public DateTime Timestamp = DateTime.Now;
        /// <summary>
        /// From Date, used on link types like employment
        /// </summary>
        [JsonProperty(PropertyName = "_pl16")]
        public DateTime From = DateTime.MinValue;
        /// <summary>
        /// To Date
        /// </summary>
        [JsonProperty(PropertyName = "_pl17")]
        public DateTime To = DateTime.MaxValue;
        /// <summary>
        /// Carried in XML only at the Full compact level.
        /// </summary>
        [JsonProperty(PropertyName = "_pl18")]
        public string Note = string.Empty;
        #endregion
        #region Constructors
        public PeopleLink() 
        {
            Status = StatusType.Active;
        }
        /// <summary>
        /// Every optional field is reset before the try block, so a conversion failure partway
        /// through leaves these defaults for the columns not yet read. NULL ids become -1, a NULL
        /// office becomes -1 with an empty name, and NULL from and to dates become
        /// DateTime.MinValue and DateTime.MaxValue, an open-ended range.
        /// </summary>
        public PeopleLink(SqlDataReader iReader) 
        {
            Id1Value = string.Empty;
            Off1Id = -1;
            Off1Name = string.Empty;
            Id2Value = string.Empty;
            Off2Id = -1;
            Off2Name = string.Empty;            
            Id3 = -1;
            Id3Value = string.Empty;            
            Timestamp = DateTime.Now;
            From = DateTime.MinValue;
            To = DateTime.MaxValue;
            Note = string.Empty;
            try
            {
                Id = Convert.ToInt32(iReader["id"]);
                // A NULL id1 gives -1 here, even though the field's initializer is 0.
                Id1 = iReader["id1"] == DBNull.Value ? -1 : Convert.ToInt32(iReader["id1"]);
                Id1Type = (PeopleTypes)Convert.ToInt16(iReader["id1_typ"]);
                Id1Value = iReader["id1_val"].ToString();
                Off1Id = iReader["off1_id"] == DBNull.Value ? -1 : Convert.ToInt32(iReader["off1_id"]);
                Off1Name = iReader["off1_val"] == DBNull.Value ? string.Empty : iReader["off1_val"].ToString();
                Id2 = iReader["id2"] == DBNull.Value ? -1 : Convert.ToInt32(iReader["id2"]);
                Id2Type = (PeopleTypes)Convert.ToInt16(iReader["id2_typ"]);
                Id2Value = iReader["id2_val"].ToString();
                Off2Id = iReader["off2_id"] == DBNull.Value ? -1 : Convert.ToInt32(iReader["off2_id"]);
                Off2Name = iReader["off2_val"] == DBNull.Value ? string.Empty : iReader["off2_val"].ToString();
                Id3 = iReader["id3"] == DBNull.Value ? -1 : Convert.ToInt32(iReader["id3"]);
                Id3Type = iReader["id3_typ"] == DBNull.Value ? 0 : (PeopleTypes)Convert.ToInt16(iReader["id3_typ"]);
                Id3Value = iReader["id3_val"] == DBNull.Value ? string.Empty : iReader["id3_val"].ToString();
                // ToString uses LinkType to choose both the wording and which person is treated as
                // the patient.
                LinkType = (LinkTypes)Convert.ToInt16(iReader["link_typ"]);
                Timestamp = Convert.ToDateTime(iReader["ttimestamp"]);
                From = iReader["tFrom"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(iReader["tFrom"]);
                To = iReader["tTo"] == DBNull.Value ? DateTime.MaxValue : Convert.ToDateTime(iReader["tTo"]);
                Status = (StatusType)Convert.ToInt16(iReader["status"]);
                // note has no NULL check; DBNull converts to an empty string through ToString.
                Note = iReader["note"].ToString();
            }
            catch (Exception ex)
            {
                LogDAO.Write("PeopleLink.Parse", "BLUE", ex);
            }
        }
        /// <summary>
        /// Empty input leaves the defaults; malformed XML or a missing attribute is logged rather
        /// than thrown.
        /// </summary>
        public PeopleLink(string iXmlString, XmlStringTypes iType = XmlStringTypes.Literal)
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
                LogDAO.Write("PeopleLink", "BLUE", ex);
            }
        }
        /// <summary>
        /// There is no try block, so errors in the node reach the caller.
        /// </summary>
        public PeopleLink(XmlNode iXmlNode, XmlStringTypes iType = XmlStringTypes.Literal)
        {
            parseXMLNode(iXmlNode, iType);
        }
        private void parseXMLNode(XmlNode iNode, XmlStringTypes iType) 
        {
            if (iType == XmlStringTypes.Literal)
            {
                // x tells which compact level wrote the node; only Full carries the office names
                // and note.
                CompactType wCompType = (CompactType)Convert.ToInt32(iNode.Attributes["x"].Value);
                // o holds fourteen values: id, id1, id1 type, office 1 id, id2, id2 type, office 2
                // id, id3, id3 type, link type, timestamp ticks, from ticks, to ticks and status.
                // A failed TryParse stores 0 in its target, so an unparsable to value makes To
                // DateTime.MinValue rather than the open-ended MaxValue.
                String[] wTmpArr = iNode.Attributes["o"].Value.Split(',');
                Int16 wTmpInt = 0;
                Int64 wTmpLong = 0;
                Int32.TryParse(wTmpArr[0], out Id);
                Int32.TryParse(wTmpArr[1], out Id1);
                Int16.TryParse(wTmpArr[2], out wTmpInt);
                Id1Type = (PeopleTypes)wTmpInt;
                Int32.TryParse(wTmpArr[3], out Off1Id);
                Int32.TryParse(wTmpArr[4], out Id2);
                Int16.TryParse(wTmpArr[5], out wTmpInt);
                Id2Type = (PeopleTypes)wTmpInt;
                Int32.TryParse(wTmpArr[6], out Off2Id);
                Int32.TryParse(wTmpArr[7], out Id3);
                Int16.TryParse(wTmpArr[8], out wTmpInt);
                Id3Type = (PeopleTypes)wTmpInt;
                Int16.TryParse(wTmpArr[9], out wTmpInt);
                LinkType = (LinkTypes)wTmpInt;
                Int64.TryParse(wTmpArr[10], out wTmpLong);
                Timestamp = new DateTime(wTmpLong);
                Int64.TryParse(wTmpArr[11], out wTmpLong);
                From = new DateTime(wTmpLong);
                Int64.TryParse(wTmpArr[12], out wTmpLong);
                To = new DateTime(wTmpLong);
                Int16.TryParse(wTmpArr[13], out wTmpInt);
                Status = (StatusType)wTmpInt;
                // v1 to v3 are present at every level and are HTML-decoded to reverse the encoding
                // in ToXmlString.
                Id1Value = System.Web.HttpUtility.HtmlDecode(iNode["v1"].InnerText);
                Id2Value = System.Web.HttpUtility.HtmlDecode(iNode["v2"].InnerText);
                Id3Value = System.Web.HttpUtility.HtmlDecode(iNode["v3"].InnerText);
                if (wCompType == CompactType.Full)
                {
                    Off1Name = System.Web.HttpUtility.HtmlDecode(iNode["o1"].InnerText);
                    Off2Name = System.Web.HttpUtility.HtmlDecode(iNode["o2"].InnerText);
                    Note = System.Web.HttpUtility.HtmlDecode(iNode["n"].InnerText);
                }
            }
        }
        /// <summary>
        /// Certain events are time sensitive and should display in the current offices time
        /// </summary>
        public DateTime LocalTimestamp
        {
            get
            {
                // Timestamp is kept in Eastern time, and this converts it to the current office's
                // zone. When no office is set, a null zone id is passed.
                return Utils.ConvertEasternTimeTo(Timestamp, AppProperties.CurrentOffice?.TimeZoneInfoId);
            }
        }
        #endregion
        #region Conversions
        public override string ToXmlString(CompactType iCompactTypes)
        {
            StringBuilder wXmlString = new StringBuilder();
            try
            {
                // Dates are written as raw ticks, so the round trip through parseXMLNode is exact,
                // including MinValue and MaxValue for open ranges. Example: a new link with Id 5
                // writes o='5,0,0,-1,0,0,-1,-1,0,' followed by the link type, the timestamp ticks,
                // 0 for From, 3155378975999999999 for To, and the status.
                wXmlString.Append("<pl x = '" + ((int)iCompactTypes).ToString() + "' o='" + Id.ToString() + "," + Id1.ToString() + "," + 
                    ((Int16)Id1Type).ToString() + "," + Off1Id.ToString() + "," + Id2.ToString() + "," + ((Int16)Id2Type).ToString() + "," + 
                    Off2Id.ToString() + "," + Id3.ToString() + "," + ((Int16)Id3Type).ToString() + "," + ((Int16)LinkType).ToString() + "," + 
                    Timestamp.Ticks.ToString() + "," + From.Ticks.ToString() + "," + To.Ticks.ToString() + "," + ((Int16)Status).ToString() + "'>");
                wXmlString.Append("<v1>" + System.Web.HttpUtility.HtmlEncode(Id1Value) + "</v1>");
                wXmlString.Append("<v2>" + System.Web.HttpUtility.HtmlEncode(Id2Value) + "</v2>");
                wXmlString.Append("<v3>" + System.Web.HttpUtility.HtmlEncode(Id3Value) + "</v3>");
                // Office names and the note are added only at Full, which matches the check in
                // parseXMLNode.
                if(iCompactTypes == CompactType.Full)
                {
                    wXmlString.Append("<o1>" + System.Web.HttpUtility.HtmlEncode(Off1Name) + "</o1>");
                    wXmlString.Append("<o2>" + System.Web.HttpUtility.HtmlEncode(Off2Name) + "</o2>");
                    wXmlString.Append("<n>" + System.Web.HttpUtility.HtmlEncode(Note) + "</n>");
                }
                wXmlString.Append("</pl>");
            }
            catch (Exception ex)
            {
                LogDAO.Write("PeopleLink.ToXmlString", "BLUE", ex);
            }
            return wXmlString.ToString();
        }
        /// <summary>
        /// A persistent identifier of what was linked
        /// </summary>
        public string ToString(bool iIncludePatientInfo, bool iNegate)
        {
            string wReturnStr = "";
            switch (LinkType)
            {
                // For referrals, person 3 is prefixed when iIncludePatientInfo is set, and the
                // labels come from EnumDescription. Referred_To reads "To" person 2 "from" person
                // 1, and Referred_By swaps the two direction words. Office names appear in
                // parentheses only when not empty, and iNegate appends a retraction notice.
                case LinkTypes.Referred_To:
                    wReturnStr = (iIncludePatientInfo) ? EnumDescription.GetDescriptionFromEnumValue(Id3Type) + ": " + Id3Value + " " : "";
                    wReturnStr += EnumDescription.GetDescriptionFromEnumValue(LinkType) + " - ";
                    wReturnStr += "To " + EnumDescription.GetDescriptionFromEnumValue(Id2Type) + ": " + Id2Value;
                    wReturnStr += Off2Name.Length > 0 ? " (" + Off2Name + ")" : "";
                    wReturnStr += " from ";
                    wReturnStr += EnumDescription.GetDescriptionFromEnumValue(Id1Type) + ": " + Id1Value;
                    wReturnStr += Off1Name.Length > 0 ? " (" + Off1Name + ")" : "";
                    wReturnStr += (iNegate) ? " - REFERRAL RETRACTED." : "";
                    break;
                case LinkTypes.Referred_By:
                    wReturnStr = (iIncludePatientInfo) ? EnumDescription.GetDescriptionFromEnumValue(Id3Type) + ": " + Id3Value + " " : "";
                    wReturnStr += EnumDescription.GetDescriptionFromEnumValue(LinkType) + " - ";
                    wReturnStr += "From " + EnumDescription.GetDescriptionFromEnumValue(Id2Type) + ": " + Id2Value;
                    wReturnStr += Off2Name.Length > 0 ? " (" + Off2Name + ")" : "";
                    wReturnStr += " to ";
                    wReturnStr += EnumDescription.GetDescriptionFromEnumValue(Id1Type) + ": " + Id1Value;
                    wReturnStr += Off1Name.Length > 0 ? " (" + Off1Name + ")" : "";
                    wReturnStr += (iNegate) ? " - REFERRAL RETRACTED." : "";
                    break;
                // These role links present person 1 as the provider and person 2 as the one
                // served, using raw enum names with underscores turned into spaces. Example:
                // Primary_Provider with iNegate set gives "type: name is NO LONGER a Primary
                // Provider", and " for type 2: name 2" is appended when iIncludePatientInfo is
                // set.
                case LinkTypes.Primary_Provider:
                case LinkTypes.Secondary_Provider:
                case LinkTypes.Physician:
                case LinkTypes.Consultant:
                    wReturnStr = Id1Type.ToString() + ": " + Id1Value;
                    wReturnStr += Off1Name.Length > 0 ? " (" + Off1Name + ")" : "";
                    wReturnStr += " is " + ((iNegate) ? "NO LONGER a " : "a ");
                    wReturnStr += LinkType.ToString().Replace("_", " ");
                    wReturnStr += (iIncludePatientInfo) ? " for " + Id2Type.ToString() + ": " + Id2Value : "";
                    break;
                // Worded like the role links but with "provides", and person 2 is always shown
                // whatever iIncludePatientInfo is.
                case LinkTypes.Assistance:
                    wReturnStr = Id1Type.ToString() + ": " + Id1Value;
                    wReturnStr += Off1Name.Length > 0 ? " (" + Off1Name + ")" : "";
                    wReturnStr += (iNegate) ? " NO LONGER provides " : " provides ";
                    wReturnStr += LinkType.ToString() + " for " + Id2Type.ToString() + ": " + Id2Value ;
                    break;
                // iNegate inserts NOT before "merged"; a merge shows no office text.
                case LinkTypes.Merge:
                    wReturnStr = Id1Type.ToString() + ": " + Id1Value + " and " + Id2Type.ToString() + ": " + Id2Value;
                    wReturnStr += " are " + ((iNegate) ? "NOT " : "") + " merged";
                    break;
                // EPortfolio and UserFile mention person 1 only, and neither flag changes the
                // text.
                case LinkTypes.EPortfolio:
                    wReturnStr = Id1Type.ToString() + ": " + Id1Value + " has e-portfolio. ";
                    break;
                case LinkTypes.UserFile:
                    wReturnStr = Id1Type.ToString() + ": " + Id1Value + " has a user file. ";
                    break;
                // Unlisted link types produce an empty string.
                default:
                    wReturnStr = "";
                    break;
            }
            return wReturnStr;
        }
        /// <summary>
        /// Includes patient info and treats the link as current, not retracted.
        /// </summary>
        public override string ToString()
        {
            return ToString(true, false);
        }
        public PeopleLink ClonePeopleLink()
        {
            // MemberwiseClone makes a shallow copy. Every field declared in this class is a value
            // type or an immutable string, so changing them on the copy does not affect the
            // source.
            return this.MemberwiseClone() as PeopleLink; 
        }
        #endregion
    }
}
