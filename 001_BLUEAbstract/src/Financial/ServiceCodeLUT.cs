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

namespace BLUE.Abstract.Financial
{
    /// <summary>
    /// Looks up the service code billed for a treatment of a nature and up to three product
    /// properties (-1 for any).
    /// </summary>
    public class ServiceCodeLUT : ClassBase
    {
        [JsonProperty("_scl1")] public int OrgId;
        [JsonProperty("_scl2")] public int MedProductPropertyGen1 = -1;
        [JsonProperty("_scl3")] public int MedProductPropertyGen2 = -1;
        [JsonProperty("_scl4")] public int MedProductPropertyGen3 = -1;
        [JsonProperty("_scl5")] public TreatmentNatureTypes NatureType;
        [JsonProperty("_scl6")] public ServiceCode TheServiceCode = new ServiceCode();

        public ServiceCodeLUT()
        {
        }

        /// <summary>
        /// Reads the columns of one row; a failure is logged and leaves the rest at their
        /// defaults.
        /// </summary>
        public ServiceCodeLUT(SqlDataReader iReader)
        {
            try
            {
                Id = Convert.ToInt32(iReader["id"]);
                Status = (StatusType)(iReader["status"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["status"]));
                OrgId = iReader["org_id"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["org_id"]);
                MedProductPropertyGen1 = iReader["mpp1"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["mpp1"]);
                MedProductPropertyGen2 = iReader["mpp2"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["mpp2"]);
                MedProductPropertyGen3 = iReader["mpp3"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["mpp3"]);
                NatureType = (TreatmentNatureTypes)(iReader["nature"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["nature"]));
                TheServiceCode.ServiceCodeId = iReader["sc_id"] == DBNull.Value ? -1 : Convert.ToInt32(iReader["sc_id"]);
            }
            catch (Exception ex)
            {
                LogDAO.Write("ServiceCodeLUT.SqlDataReader", "BLUE", ex);
            }
        }

        /// <summary>
        /// Parses the string of ToXmlString; an empty string leaves the defaults and a failure
        /// is logged.
        /// </summary>
        public ServiceCodeLUT(string iXmlString, XmlStringTypes iType = XmlStringTypes.Full)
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
                LogDAO.Write("ServiceCodeLUT", "BLUE", ex);
            }
        }

        public ServiceCodeLUT(XmlNode iXmlNode, XmlStringTypes iType = XmlStringTypes.Full)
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
            xml.Append("<scl x='" + (int)iCompactType + "' o='" + Id + "," + (int)Status + "," + OrgId + "," + MedProductPropertyGen1 + "," + MedProductPropertyGen2 + "," + MedProductPropertyGen3 + "," + (int)NatureType + "'>");
            xml.Append("<sc>" + TheServiceCode.ServiceCodeId + "</sc>");
            xml.Append("</scl>");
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
            string[] o = iNode.Attributes["o"].Value.Split(',');
            Int32.TryParse(o[0], out Id);
            Int32.TryParse(o[1], out lInt); Status = (StatusType)lInt;
            Int32.TryParse(o[2], out OrgId);
            Int32.TryParse(o[3], out MedProductPropertyGen1);
            Int32.TryParse(o[4], out MedProductPropertyGen2);
            Int32.TryParse(o[5], out MedProductPropertyGen3);
            Int32.TryParse(o[6], out lInt); NatureType = (TreatmentNatureTypes)lInt;
            Int32.TryParse(iNode["sc"].InnerText, out TheServiceCode.ServiceCodeId);
        }
    }
}
