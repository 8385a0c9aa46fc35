/*
 * Carries one product property between a database row and a compact XML string. The SqlDataReader
 * constructor maps named columns. ToXmlString writes twelve numbers into the o attribute and four
 * texts into s1 to s4. parseXMLNode, called by both the string and the XmlNode constructors, reads
 * them back by position. Those positions are the contract between writer and parser, so a new
 * field must be added to both at the same index. Enums travel as their integer values and
 * VisibleToAll as 1 or 0.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.Text;
using System.Web;
using System.Xml;
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using Newtonsoft.Json;

namespace BLUE.Abstract.Briefcase
{
    /// <summary>
    /// A property of a medical product as a treatment uses it: where it applies (view, tooth
    /// category, body side), its values and the files that show it.
    /// </summary>
    public class MedProductProperty : ClassBase
    {
        [JsonProperty("_mpp1")] public int MedProductId = -1;
        [JsonProperty("_mpp2")] public int MedProductPropertyId = -1;
        [JsonProperty("_mpp3")] public int OrgId;
        [JsonProperty("_mpp4")] public int UserId = -1;
        [JsonProperty("_mpp5")] public MedProductPropertyTypes MedProductPropertyType;
        [JsonProperty("_mpp6")] public ViewTypes ViewType;
        [JsonProperty("_mpp7")] public FillingDetailType FillingDetailType;
        [JsonProperty("_mpp8")] public ToothCategory ToothCategory;
        [JsonProperty("_mpp9")] public BodyPartSide BodyPartSide;
        [JsonProperty("_mpp10")] public bool VisibleToAll;
        [JsonProperty("_mpp11")] public string FileNames = string.Empty;
        [JsonProperty("_mpp12")] public string PropertyValue = string.Empty;
        [JsonProperty("_mpp13")] public string Value1 = string.Empty;
        [JsonProperty("_mpp14")] public string Value2 = string.Empty;

        public MedProductProperty()
        {
        }

        /// <summary>
        /// Reads the columns of one row; a failure is logged and leaves the rest at their
        /// defaults.
        /// </summary>
        public MedProductProperty(SqlDataReader iReader)
        {
            try
            {
                Id = Convert.ToInt32(iReader["id"]);
                Status = (StatusType)(iReader["status"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["status"]));
                // A null id column gives 0 here, while MedProductId, MedProductPropertyId and
                // UserId start at -1 on a new object, so a row and a fresh object mark a missing
                // id differently.
                MedProductId = iReader["product_id"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["product_id"]);
                MedProductPropertyId = iReader["mpp_id"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["mpp_id"]);
                OrgId = iReader["org_id"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["org_id"]);
                UserId = iReader["user_id"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["user_id"]);
                MedProductPropertyType = (MedProductPropertyTypes)(iReader["med_typ"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["med_typ"]));
                ViewType = (ViewTypes)(iReader["view_typ"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["view_typ"]));
                FillingDetailType = (FillingDetailType)(iReader["detail_typ"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["detail_typ"]));
                ToothCategory = (ToothCategory)(iReader["tooth_typ"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["tooth_typ"]));
                BodyPartSide = (BodyPartSide)(iReader["part_typ"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["part_typ"]));
                // A null vta column means not visible to all.
                VisibleToAll = iReader["vta"] == DBNull.Value ? false : Convert.ToBoolean(iReader["vta"]);
                // ToString on DBNull returns an empty string, so each null text column reads as
                // empty rather than null.
                FileNames = iReader["filename"].ToString();
                PropertyValue = iReader["val"].ToString();
                Value1 = iReader["v1"].ToString();
                Value2 = iReader["v2"].ToString();
            }
            catch (Exception ex)
            {
                LogDAO.Write("MedProductProperty.SqlDataReader", "BLUE", ex);
            }
        }

        /// <summary>
        /// Parses the string of ToXmlString; an empty string leaves the defaults and a failure
        /// is logged.
        /// </summary>
        public MedProductProperty(string iXmlString, XmlStringTypes iType = XmlStringTypes.Full)
        {
            try
            {
                if (!string.IsNullOrEmpty(iXmlString))
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(iXmlString);
                    parseXMLNode(xmlDoc.DocumentElement);
                }
            }
            catch (Exception ex)
            {
                LogDAO.Write("MedProductProperty", "BLUE", ex);
            }
        }

        /// <summary>
        /// This constructor has no try/catch, so a malformed node throws to the caller instead of
        /// being logged.
        /// </summary>
        public MedProductProperty(XmlNode iXmlNode, XmlStringTypes iType = XmlStringTypes.Full)
        {
            parseXMLNode(iXmlNode);
        }

        /// <summary>
        /// The numbers in the "o" attribute, in field order after Id and Status, and each text
        /// in an element of its own.
        /// </summary>
        public override string ToXmlString(CompactType iCompactType)
        {
            StringBuilder xml = new StringBuilder();
            // Example: Id 4, Status 1, product 9, property 2, org 5, user 11, the five enums 3, 1,
            // 0, 2 and 1, and VisibleToAll true give o='4,1,9,2,5,11,3,1,0,2,1,1'.
            xml.Append("<mpp x='" + (int)iCompactType + "' o='" + Id + "," + (int)Status + "," + MedProductId + "," + MedProductPropertyId + "," + OrgId + "," + UserId + "," + (int)MedProductPropertyType + "," + (int)ViewType + "," + (int)FillingDetailType + "," + (int)ToothCategory + "," + (int)BodyPartSide + "," + (VisibleToAll ? 1 : 0) + "'>");
            // HTML-encoding keeps characters such as < and & in file names and values as text
            // inside the elements.
            xml.Append("<s1>" + HttpUtility.HtmlEncode(FileNames) + "</s1>");
            xml.Append("<s2>" + HttpUtility.HtmlEncode(PropertyValue) + "</s2>");
            xml.Append("<s3>" + HttpUtility.HtmlEncode(Value1) + "</s3>");
            xml.Append("<s4>" + HttpUtility.HtmlEncode(Value2) + "</s4>");
            xml.Append("</mpp>");
            return xml.ToString();
        }

        public override string ToXmlString()
        {
            return ToXmlString(CompactType.Full);
        }

        private void parseXMLNode(XmlNode iNode)
        {
            int lInt;
            long lLong;
            // Needs at least twelve entries; a shorter list throws IndexOutOfRangeException, and
            // the fields set before it keep their new values.
            string[] o = iNode.Attributes["o"].Value.Split(',');
            // TryParse sets the field to 0 when an entry is not a number.
            Int32.TryParse(o[0], out Id);
            Int32.TryParse(o[1], out lInt); Status = (StatusType)lInt;
            Int32.TryParse(o[2], out MedProductId);
            Int32.TryParse(o[3], out MedProductPropertyId);
            Int32.TryParse(o[4], out OrgId);
            Int32.TryParse(o[5], out UserId);
            // Enums go through lInt because TryParse needs an int out argument; any number is cast
            // as it stands, with no check against the enum members.
            Int32.TryParse(o[6], out lInt); MedProductPropertyType = (MedProductPropertyTypes)lInt;
            Int32.TryParse(o[7], out lInt); ViewType = (ViewTypes)lInt;
            Int32.TryParse(o[8], out lInt); FillingDetailType = (FillingDetailType)lInt;
            Int32.TryParse(o[9], out lInt); ToothCategory = (ToothCategory)lInt;
            Int32.TryParse(o[10], out lInt); BodyPartSide = (BodyPartSide)lInt;
            // Only the exact text 1 sets the flag; 0, an empty entry or anything else clears it.
            VisibleToAll = o[11] == "1";
            // InnerText undoes the XML escaping and HtmlDecode undoes the encoding that
            // ToXmlString added.
            FileNames = HttpUtility.HtmlDecode(iNode["s1"].InnerText);
            PropertyValue = HttpUtility.HtmlDecode(iNode["s2"].InnerText);
            Value1 = HttpUtility.HtmlDecode(iNode["s3"].InnerText);
            Value2 = HttpUtility.HtmlDecode(iNode["s4"].InnerText);
        }
    }
}
