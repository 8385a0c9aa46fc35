/*
 * Holds one coverage rule for a range of codes under a policy: start and end code, a maximum, a
 * classification, a coverage type, a description and a save flag. An item is built empty, from a
 * database row, or from an XML string or node. It writes itself back as an XML element whose
 * comma-separated "o" attribute the XML parser reads in the same field order. Errors while reading
 * or writing are logged instead of thrown, so fields not yet set keep their defaults.
 */
using System;
using System.Data.SqlClient;
using System.Text;
using System.Web;
using System.Xml;
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using Newtonsoft.Json;

namespace BLUE.Abstract.Financial
{
    public class InsuranceCodeCoverageItem : ClassBase,IEquatable<InsuranceCodeCoverageItem>,ICloneable
    {
        /// <summary>
        /// -1 is also what the reader constructor stores when policy_id is DBNull.
        /// </summary>
        [JsonProperty("_icci1")] public int PolicyId = -1;
        [JsonProperty("_icci2")] public int StartCode;
        [JsonProperty("_icci3")] public int EndCode;
        [JsonProperty("_icci4")] public int Max = 1;
        [JsonProperty("_icci5")] public InsCodeClassTypes Classification;
        [JsonProperty("_icci6")] public string Description = string.Empty;
        [JsonProperty("_icci7")] public InsCodeCoverageTypes Type;
        /// <summary>
        /// Only the XML form carries this flag, as the ninth value; the reader constructor never
        /// sets it and Equals ignores it.
        /// </summary>
        [JsonProperty("_icci8")] public bool ShoudSave;
        
        public InsuranceCodeCoverageItem()
        {
            Status = StatusType.Active;
        }
        
        public InsuranceCodeCoverageItem(string iXmlString, XmlStringTypes iType = XmlStringTypes.STANDARD)
        {
            try
            {
                // An empty string skips parsing. Malformed XML is caught and logged, so the object
                // is still created with its defaults.
                if (iXmlString != "")
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(iXmlString);
                    parseXMLNode(xmlDoc.DocumentElement, iType);
                }
            }
            catch (Exception ex)
            {
                LogDAO.Write("InsuranceCodeCoverageItem", "BLUE", ex);
            }
        }
        
        public InsuranceCodeCoverageItem(XmlNode iXmlNode, XmlStringTypes iType = XmlStringTypes.STANDARD)
        {
            // There is no try block here because parseXMLNode catches its own exceptions.
            parseXMLNode(iXmlNode, iType);
        }
        
        public InsuranceCodeCoverageItem(SqlDataReader iReader)
        {
            try
            {
                // Only policy_id is checked for DBNull. Any other null or bad column throws, and
                // the catch leaves the fields before it assigned and those after it at their
                // defaults.
                PolicyId = iReader["policy_id"] == DBNull.Value?-1:Convert.ToInt32(iReader["policy_id"]);
                Id = Convert.ToInt32(iReader["id"]);
                StartCode = Convert.ToInt32(iReader["sCode"]);
                EndCode = Convert.ToInt32(iReader["eCode"]);
                Status = (StatusType)Convert.ToInt32(iReader["status"]);
                Classification = (InsCodeClassTypes)Convert.ToInt16(iReader["class"]);
                Type = (InsCodeCoverageTypes) Convert.ToInt16(iReader["typ"]);
                Max = Convert.ToInt32(iReader["max"]);
                Description = iReader["des"].ToString();
            }
            catch (Exception ex)
            {
                LogDAO.Write("InsuranceCodeCoverageItem.SqlDataReader","BLUE",ex);
            }
        }
        
        public override string ToXmlString(CompactType iCompactType)
        {
            var xml = new StringBuilder();
            try
            {
                // The order must match the indexes in parseXMLNode, e.g.
                // o='5,12,100,199,2,1,3,1,0' is Id 5, PolicyId 12, codes 100–199, class 2, type 1,
                // Max 3, status 1, not saved.
                xml.Append("<icci o='" + 
                            Id + "," + 
                            PolicyId + "," + 
                            StartCode + "," + 
                            EndCode + "," + 
                            (short)Classification + "," + 
                            (short)Type + "," + 
                            Max + "," +
                            (short) Status + "," + (ShoudSave?1:0) + "'>");
                // Encoding keeps markup characters in the text from breaking the element;
                // parseXMLNode decodes it again.
                xml.Append("<d>" + HttpUtility.HtmlEncode(Description) + "</d>");
                xml.Append("</icci>");
            }
            catch (Exception ex)
            {
                LogDAO.Write("InsuranceCodeCoverageItem.ToXmlString","BLUE",ex);
            }

            return xml.ToString();
        }

        public override string ToXmlString()
        {
            return ToXmlString(CompactType.FULL);
        }

        public override string ToString()
        {
            // The enum's name is printed, or its number if the value is undefined.
            return Classification + " - " + Description;
        }

        void parseXMLNode(XmlNode iNode, XmlStringTypes iType)
        {
            // Any format other than STANDARD leaves every field unchanged.
            if (iType == XmlStringTypes.STANDARD)
            {
                try
                {
                    int i = 0;
                    short lVal = 0;
                    
                    var o = iNode.Attributes["o"].Value.Split(',');
                    // A value that fails TryParse becomes 0. For PolicyId this replaces the -1
                    // default.
                    int.TryParse(o[i++], out Id);
                    int.TryParse(o[i++],out PolicyId);
                    int.TryParse(o[i++],out StartCode);
                    int.TryParse(o[i++],out EndCode);
                    short.TryParse(o[i++],out lVal);
                    Classification = (InsCodeClassTypes) lVal;
                    short.TryParse(o[i++],out lVal);
                    Type = (InsCodeCoverageTypes) lVal;
                    // Unlike the other values, a bad Max throws. The catch then skips Status,
                    // ShoudSave and Description. Fewer than nine values fails the same way, with
                    // an index error.
                    Max = Convert.ToInt32(o[i++]);
                    short.TryParse(o[i++],out lVal);
                    Status = (StatusType) lVal;
                    ShoudSave =  o[i++] == "1";
                    Description = HttpUtility.HtmlDecode(iNode["d"].InnerText);
                }
                catch (Exception ex)
                {
                    LogDAO.Write("InsuranceClientCoverage.Parse","BLUE",ex);
                }
            }
        }
        
        public bool Equals(InsuranceCodeCoverageItem iItem)
        {
            if (ReferenceEquals(iItem, null))
                return false;
            // Id and ShoudSave are not compared, so a copy with a new Id still counts as equal.
            return StartCode == iItem.StartCode && EndCode == iItem.EndCode && Type == iItem.Type && Classification == iItem.Classification &&
                   Max == iItem.Max && PolicyId == iItem.PolicyId && Status == iItem.Status && Classification == iItem.Classification && Description == iItem.Description;
        }

        public InsuranceCodeCoverageItem CloneItem()
        {
            return Clone() as InsuranceCodeCoverageItem;
        }

        public object Clone()
        {
            // This is a shallow copy of all fields, including the inherited Id and Status.
            return MemberwiseClone();
        }
    }
}
