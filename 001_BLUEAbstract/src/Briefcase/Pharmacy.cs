/*
 * Holds a pharmacy's name, postal address, phone, fax and a gLoc string. It is filled from a SQL
 * row or from compact XML and written back as compact <ph> XML. It derives from ClassBase rather
 * than FlashClassBase and has no object-markup output. Only the Compact XML type is parsed; any
 * other XmlStringTypes value leaves the fields at their defaults without an error. The reader and
 * XML-string constructors log failures instead of throwing them.
 */
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Text;
using System.Web;
using System.Xml;
using Newtonsoft.Json;

namespace BLUE.Abstract.Briefcase {

    public class Pharmacy : ClassBase{

        [JsonProperty("_p1")]
        public string Name = "";
        [JsonProperty("_p2")]
        public string Address = "";
        [JsonProperty("_p3")]
        public string City = "";
        [JsonProperty("_p4")]
        public string Prov = "";
        [JsonProperty("_p5")]
        public string Country = "Canada";
        [JsonProperty("_p6")]
        public string Postal = "";
        [JsonProperty("_p7")]
        public string Tel = "";
        [JsonProperty("_p8")]
        public string Fax = "";
        [JsonProperty("_p9")]
        public string gLoc = "";
        public Pharmacy(){
            Status = StatusType.Active;
        }

        /// <summary>
        /// Reads the columns id, name, address, city, prov, country, post, tel, fax, status and
        /// gLoc. A missing column or a bad numeric value is logged, and fields read before the
        /// failure keep their values.
        /// </summary>
        public Pharmacy(SqlDataReader iReader){
            try{
                Id = Convert.ToInt32(iReader["id"]);
                Name = iReader["name"].ToString();
                Address = iReader["address"].ToString();
                City = iReader["city"].ToString();
                Prov = iReader["prov"].ToString();
                Country = iReader["country"].ToString();
                Postal = iReader["post"].ToString();
                Tel = iReader["tel"].ToString();
                Fax = iReader["fax"].ToString();
                Status = (StatusType)Convert.ToInt32(iReader["status"]);
                gLoc = iReader["gLoc"].ToString();
            }
            catch (Exception _e){
                LogDAO.Write("Pharmacy.Parse", "BLUE", _e, EventLogEntryType.Error, true, null);
            }
        }

        public Pharmacy(string iXmlString, XmlStringTypes iType = XmlStringTypes.Compact){
            try{
                // An empty string leaves the defaults in place, including Country "Canada";
                // malformed XML is logged.
                if (iXmlString != ""){
                    XmlDocument _doc = new XmlDocument();
                    _doc.LoadXml(iXmlString);
                    parseXMLNode(_doc.DocumentElement, iType);
                }
            }
            catch (Exception _e){
                LogDAO.Write("Pharmacy", "BLUE", _e, EventLogEntryType.Error, true, null);
            }
        }
        /// <summary>
        /// Has no try/catch, so a missing element or attribute throws to the caller.
        /// </summary>
        public Pharmacy(XmlNode iXmlNode, XmlStringTypes iType = XmlStringTypes.Compact){
            parseXMLNode(iXmlNode, iType);
        }
        private void parseXMLNode(XmlNode iNode, XmlStringTypes iType){
            if(iType == XmlStringTypes.Compact){
                CompactType _t = (CompactType)Convert.ToInt32(iNode.Attributes["x"].Value);
                // "o" holds "id,status", so o='9,1' sets Id 9 and Status 1; a piece that TryParse
                // rejects sets its target to 0.
                string[] _p = iNode.Attributes["o"].Value.Split(',');
                Int16 _s = 0;
                Int32.TryParse(_p[0], out Id);
                Int16.TryParse(_p[1], out _s);
                Status = (StatusType)_s;

                // Every element n, a, c, p, y, l, t, f and g must be present; if any is missing,
                // its lookup returns null and reading InnerText throws.
                Name = HttpUtility.HtmlDecode(iNode["n"].InnerText);
                Address = HttpUtility.HtmlDecode(iNode["a"].InnerText);
                City = HttpUtility.HtmlDecode(iNode["c"].InnerText);
                Prov = HttpUtility.HtmlDecode(iNode["p"].InnerText);
                Country = HttpUtility.HtmlDecode(iNode["y"].InnerText);
                Postal = HttpUtility.HtmlDecode(iNode["l"].InnerText);
                Tel = HttpUtility.HtmlDecode(iNode["t"].InnerText);
                Fax = HttpUtility.HtmlDecode(iNode["f"].InnerText);
                gLoc = HttpUtility.HtmlDecode(iNode["g"].InnerText);
            }
        }
        /// <summary>
        /// Writes the same letter-to-field map that parseXMLNode reads, with text HTML-encoded;
        /// iCompactType only fills "x" and does not change the content.
        /// </summary>
        public override string ToXmlString(CompactType iCompactType){
            StringBuilder _xmlString = new StringBuilder();
            try{
                _xmlString.Append("<ph x='"+ ((int) iCompactType).ToString() +"' o='"+ Id.ToString() +","+ ((short) Status).ToString() +"'>");
                _xmlString.Append("<n>"+ HttpUtility.HtmlEncode(Name) +"</n>");
                _xmlString.Append("<a>"+ HttpUtility.HtmlEncode(Address) +"</a>");
                _xmlString.Append("<c>"+ HttpUtility.HtmlEncode(City) +"</c>");
                _xmlString.Append("<p>"+ HttpUtility.HtmlEncode(Prov) +"</p>");
                _xmlString.Append("<y>"+ HttpUtility.HtmlEncode(Country) +"</y>");
                _xmlString.Append("<l>"+ HttpUtility.HtmlEncode(Postal) +"</l>");
                _xmlString.Append("<t>"+ HttpUtility.HtmlEncode(Tel) +"</t>");
                _xmlString.Append("<f>"+ HttpUtility.HtmlEncode(Fax) +"</f>");
                _xmlString.Append("<g>"+ HttpUtility.HtmlEncode(gLoc) +"</g>");
                _xmlString.Append("</ph>");
            }
            catch (Exception _e){
                LogDAO.Write("Pharmacy.ToXmlString", "BLUE", _e, EventLogEntryType.Error, true, null);
            }
            return _xmlString.ToString();        
        }
    }
}
