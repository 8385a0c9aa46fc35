/*
 * Records a typed link between two objects, each named by an id and an ObjectTypes value, with a
 * link type, timestamp and status, and can carry the two linked objects themselves. It is loaded
 * from a SQL row, which gives ids and types only, or from an XML element. In that element the "o"
 * attribute packs the scalar values, and the v1 and v2 children embed the serialised objects. When
 * parsing, Object1's class is chosen by looking at the start of its embedded markup and Object2's
 * by Id2Type. ToXmlString writes both objects back through their own ToXmlString. Errors are
 * logged via LogDAO, except when parsing from an XmlNode.
 */
using System;
using System.Text;
using System.Data.SqlClient;
using System.Xml;
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using BLUE.Abstract.ChairSide;
using BLUE.Abstract.Briefcase;
using BLUE.Abstract.Financial;
using Newtonsoft.Json;

namespace BLUE.Abstract.Generic
{
    /// <summary>
    /// Does not derive from ClassBase, so an ObjectLink cannot itself be assigned to Object1 or
    /// Object2.
    /// </summary>
    public class ObjectLink
    {
        [JsonProperty("_ol1")]
        public int Id;
        [JsonProperty("_ol2")]
        public int Id1 = 0;
        [JsonProperty("_ol3")]
        public ObjectTypes Id1Type;
        [JsonProperty("_ol4")]
        public int Id2;
        [JsonProperty("_ol5")]
        public ObjectTypes Id2Type;
        [JsonProperty("_ol6")]
        public ObjectLinkTypes LinkType;
        [JsonProperty("_ol7")]
        public DateTime Timestamp = DateTime.Now;
        [JsonProperty("_ol8")]
        public StatusType Status = StatusType.Active;
        /// <summary>
        /// Both start as plain ClassBase instances, so ToXmlString has an object to call even when
        /// no linked object was loaded.
        /// </summary>
        [JsonProperty("_ol9")]
        public ClassBase Object1 = new ClassBase();
        [JsonProperty("_ol10")]
        public ClassBase Object2 = new ClassBase();

        // -----------------------------------------------------
        // Constructor
        // -----------------------------------------------------
        public ObjectLink() { }

        /// <summary>
        /// Fills only the scalar columns, leaving Object1 and Object2 as empty ClassBase instances.
        /// Columns are read in order; a failure keeps what was read and is logged.
        /// </summary>
        public ObjectLink(SqlDataReader iReader)
        {
            Timestamp = DateTime.Now;
            Status = StatusType.Active;
            Object1 = new ClassBase();
            Object2 = new ClassBase();

            try
            {
                Id = Convert.ToInt32(iReader["id"]);
                Id1 = Convert.ToInt32(iReader["id1"]);
                Id1Type = (ObjectTypes)Convert.ToInt16(iReader["id1_typ"]);
                Id2 = Convert.ToInt32(iReader["id2"]);
                Id2Type = (ObjectTypes)Convert.ToInt16(iReader["id2_typ"]);
                LinkType = (ObjectLinkTypes)Convert.ToInt16(iReader["link_typ"]);
                Timestamp = Convert.ToDateTime(iReader["ttimestamp"]);
                Status = (StatusType)Convert.ToInt16(iReader["status"]);
            }
            catch (Exception ex)
            {
                LogDAO.Write("ObjectLink.Parse", "BLUE", ex);
            }
        }

        /// <summary>
        /// An empty string leaves defaults. Bad XML, a missing v1 or v2, or v1 markup shorter than
        /// three characters is logged, not thrown.
        /// </summary>
        public ObjectLink(string iXmlString, XmlStringTypes iType = XmlStringTypes.Internal)
        {
            try
            {
                if (iXmlString != "")
                {
                    XmlDocument xmldoc = new XmlDocument();
                    xmldoc.LoadXml(iXmlString);
                    parseXMLNode(xmldoc.DocumentElement, iType);
                }
            }
            catch (Exception ex)
            {
                LogDAO.Write("ObjectLink", "BLUE", ex);
            }
        }

        /// <summary>
        /// Exceptions from parsing reach the caller here.
        /// </summary>
        public ObjectLink(XmlNode iXmlNode, XmlStringTypes iType = XmlStringTypes.Internal)
        {
            parseXMLNode(iXmlNode, iType);
        }


        // -----------------------------------------------------
        // XML string functions
        // -----------------------------------------------------
        private void parseXMLNode(XmlNode iNode, XmlStringTypes iType)
        {
            // Only the Internal format is understood; any other XmlStringTypes leaves every field
            // at its default.
            if (iType == XmlStringTypes.Internal)
            {
                Int64 TimestampLong = 0;
                Int16 id1Type;
                Int16 id2Type;
                Int16 linkType;
                Int16 status = 0;

                // Needs at least 8 comma values: Id, Id1, Id1Type, Id2, Id2Type, LinkType, ticks,
                // Status. Each failed parse writes 0.
                string[] arr = iNode.Attributes["o"].Value.Split(new char[] { ',' });
                Int32.TryParse(arr[0], out Id);
                Int32.TryParse(arr[1], out Id1);
                Int16.TryParse(arr[2], out id1Type);
                Int32.TryParse(arr[3], out Id2);
                Int16.TryParse(arr[4], out id2Type);
                Int16.TryParse(arr[5], out linkType);
                Int64.TryParse(arr[6], out TimestampLong);
                Int16.TryParse(arr[7], out status);

                Id1Type = (ObjectTypes)id1Type;
                Id2Type = (ObjectTypes)id2Type;
                LinkType = (ObjectLinkTypes)linkType;
                Timestamp = new DateTime(TimestampLong);
                Status = (StatusType)status;

                string xml1 = iNode["v1"].InnerXml;
                string xml2 = iNode["v2"].InnerXml;

                // Object1's class comes from the first three characters of v1's markup, not from
                // Id1Type. "<p " maps to Movie_Presentation, "<sf" to SmartForm and "<sc" to
                // ServiceCode; anything else stays NotSet and falls to FlashClassBase. For
                // example, v1 markup starting "<sc" builds a ServiceCode. Substring needs at least
                // three characters.
                string xmlType = xml1.Substring(0, 3);
                ObjectTypes obj1Type = ObjectTypes.NotSet;
                if (xmlType == "<p ")
                    obj1Type = ObjectTypes.Movie_Presentation;
                else if (xmlType == "<sf")
                    obj1Type = ObjectTypes.SmartForm;
                else if (xmlType == "<sc")
                    obj1Type = ObjectTypes.ServiceCode;

                switch (obj1Type)
                {
                    case ObjectTypes.Slide_Presentation:
                    case ObjectTypes.Movie_Presentation:
                    case ObjectTypes.Brochure_Presentation:
                    case ObjectTypes.Custom_Presentation:
                    case ObjectTypes.Clinical_Presentation:
                    case ObjectTypes.Screen_Presentation:
                    case ObjectTypes.Presentation:
                        Object1 = new PPresentation(xml1);
                        break;
                    case ObjectTypes.PreOp_Document:
                    case ObjectTypes.PostOp_Document:
                        Object1 = new ClientImage(xml1, XmlStringTypes.Internal);
                        break;
                    case ObjectTypes.SmartForm:
                        Object1 = new SmartForm(xml1, XmlStringTypes.Internal);
                        break;
                    case ObjectTypes.ServiceCode:
                        Object1 = new ServiceCode(xml1, XmlStringTypes.Internal);
                        break;
                    case ObjectTypes.CriticallyAppraisedTopics:
                        break;
                    default:
                        Object1 = new FlashClassBase();
                        break;
                }

                // If v2's markup begins "<obj", Object2 stays its default ClassBase; otherwise
                // Id2Type picks the class, and a SmartForm link builds a ClientForm. Substring
                // needs at least four characters, so empty v2 content throws.
                string xmlType2 = xml2.Substring(0, 4);
                if (xmlType2 != "<obj")
                {
                    switch (Id2Type)
                    {
                        case ObjectTypes.Slide_Presentation:
                        case ObjectTypes.Movie_Presentation:
                        case ObjectTypes.Brochure_Presentation:
                        case ObjectTypes.Custom_Presentation:
                        case ObjectTypes.Clinical_Presentation:
                        case ObjectTypes.Screen_Presentation:
                            Object2 = new PPresentation(xml2);
                            break;
                        case ObjectTypes.PreOp_Document:
                        case ObjectTypes.PostOp_Document:
                            Object2 = new ClientImage(xml2, XmlStringTypes.Internal);
                            break;
                        case ObjectTypes.SmartForm:
                            Object2 = new ClientForm(xml2, XmlStringTypes.Internal);
                            break;
                        default:
                            Object2 = new FlashClassBase();
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Writes the 8 "o" values in the order parseXMLNode reads them. For example, link 5
        /// joining id 10 (type 3) to id 20 (type 4) with link type 1 gives o='5,10,3,20,4,1,'
        /// followed by the ticks and status. Each object's markup is placed unescaped inside v1 and
        /// v2, which is what lets the parser inspect its first characters. Errors are logged and
        /// the partial string is returned.
        /// </summary>
        public string ToXmlString()
        {
            StringBuilder xmlStr = new StringBuilder();

            try
            {
                xmlStr.Append("<ol o='" + Id.ToString()); 
                xmlStr.Append("," + Id1.ToString() + "," + ((Int16)Id1Type).ToString());
                xmlStr.Append("," + Id2.ToString() + "," + ((Int16)Id2Type).ToString());
                xmlStr.Append("," + ((Int16)LinkType).ToString() + "," + Timestamp.Ticks.ToString()); 
                xmlStr.Append("," + ((Int16)Status).ToString() + "'>");
                xmlStr.Append("<v1>" + Object1.ToXmlString(CompactType.None) + "</v1>");
                xmlStr.Append("<v2>" + Object2.ToXmlString(CompactType.None) + "</v2>");
                xmlStr.Append("</ol>");
            }
            catch (Exception ex)
            {
                LogDAO.Write("ObjectLink.ToXmlString", "BLUE", ex);
            }

            return xmlStr.ToString();
        }

        public override string ToString()
        {
            return Id1Type.ToString() + " <-> " + Id2Type.ToString();
        }
    }
}
