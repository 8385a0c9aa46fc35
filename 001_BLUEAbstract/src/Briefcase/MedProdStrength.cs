/*
 * Holds one strength entry of a medical product and converts it between a SQL row, two XML layouts
 * and output markup. Its fields are set by the reader constructor, by parseXMLNode for compact or
 * verbose XML, or directly by callers. Routes are kept as a RouteTypes array but are read and
 * written as a comma-separated list of integers through RoutesDB. The compact XML written by
 * ToXmlString has the layout that parseXMLNode reads in Compact mode, with the id, product id and
 * status packed into the "o" attribute. The reader and XML-string constructors log parse failures
 * instead of throwing.
 */
using System;
using System.Data.SqlClient;
using System.Text;
using System.Xml;
using System.Web;
using System.Diagnostics;
using BLUE.Global.Abstract;
using System.Data.Common;
using BLUE.Global.DAO;
using Newtonsoft.Json;

namespace BLUE.Abstract.Briefcase {
    public class MedProdStrength : FlashClassBase{

        /// <summary>
        /// JSON uses these short keys in place of the member names, so renaming a key changes the
        /// serialized form.
        /// </summary>
        [JsonProperty("_mds1")]
        public int MedProductId = -1;
        [JsonProperty("_mds2")]
        public string Name = "";
        [JsonProperty("_mds3")]
        public string ActiveIngredients = "";
        [JsonProperty("_mds4")]
        public string Company = "";
        [JsonProperty("_mds5")]
        public string RoutesDB {
            get{ 
                // Joins each route's integer value followed by a comma, so routes {3,5} build
                // "3,5," and are then trimmed to "3,5"; a null Routes gives "".
                string _routes = "";
                if(Routes != null){
                    for(int i = 0; i < Routes.Length; i++){
                        _routes += Convert.ToInt32(Routes[i]).ToString()+",";
                    }
                    // The guard matters because an empty Routes array leaves "" here, and
                    // Substring(0, -1) would throw.
                    if(_routes != ""){
                        _routes = _routes.Substring(0, _routes.Length-1);
                    }
                }
                return _routes;
            }
            set{
                // An empty value leaves Routes as it was instead of clearing it; "3,5" builds an
                // array of length 2 holding routes 3 and 5, while an empty piece such as "3,,5"
                // makes Convert.ToInt32 throw.
                if(value != ""){
                    string[] _routes = value.Split(',');
                    Routes = new RouteTypes[_routes.Length];
                    for(int i = 0; i < _routes.Length; i++){
                        Routes[i] = (RouteTypes) Convert.ToInt32(_routes[i]);
                    }
                }                
            }
        }
        public RouteTypes[] Routes;
        /// <summary>
        /// Only this constructor sets Status to Active; the name constructor and the parsing
        /// constructors leave Status at its base value unless the input sets it.
        /// </summary>
        public MedProdStrength(){
            Status = StatusType.Active;
        }
        public MedProdStrength(string iName){
            this.Name = iName;
        }

        /// <summary>
        /// Expects the columns id, prod_id, name, active, comp, routes and status. A missing column
        /// or a DBNull in a numeric column throws and is logged, and any fields assigned before
        /// that point keep their new values.
        /// </summary>
        public MedProdStrength(SqlDataReader iReader){
            try{
                MedProductId     = -1;
	            Name = "";
	            ActiveIngredients = "";
	            Company = "";

                Id = Convert.ToInt32( iReader["id"] );
                MedProductId = Convert.ToInt32( iReader["prod_id"] );
                Name = iReader["name"].ToString();
                ActiveIngredients = iReader["active"].ToString();
                Company = iReader["comp"].ToString();
                RoutesDB = iReader["routes"].ToString();
                Status = (StatusType) Convert.ToInt16( iReader["status"] );
            }
            catch (Exception _e){
                LogDAO.Write("MedProdStrength.Parse", "BLUE", _e, EventLogEntryType.Error, true, null);
            }        
        }

        public MedProdStrength(string iXmlString, XmlStringTypes iType){
            try{
                // An empty string skips parsing and leaves every field at its default; malformed
                // XML is logged, not thrown.
                if (iXmlString != ""){
                    XmlDocument _doc = new XmlDocument();
                    _doc.LoadXml(iXmlString);
                    parseXMLNode(_doc.DocumentElement, iType);
                }
            }
            catch (Exception _e){
                LogDAO.Write("MedProdStrength", "BLUE", _e, EventLogEntryType.Error, true, null);
            }
        }
        /// <summary>
        /// Has no try/catch, so parse errors reach the caller, for example MedProduct's parser when
        /// it reads nested strengths.
        /// </summary>
        public MedProdStrength(XmlNode iXmlNode, XmlStringTypes iType){
            parseXMLNode(iXmlNode, iType);
        }
        private void parseXMLNode(XmlNode iNode, XmlStringTypes iType){
            // Compact layout: attribute "o" holds "id,productId,status", so o='12,7,1' sets Id 12,
            // MedProductId 7 and Status 1. A piece that TryParse rejects sets its target to 0, and
            // a missing n, a, c or r child throws.
            if(iType == XmlStringTypes.Compact){
                CompactType _t = (CompactType)Convert.ToInt32(iNode.Attributes["x"].Value);
                short _s = 0;
                string[] _p = iNode.Attributes["o"].Value.Split(',');
                Int32.TryParse(_p[0], out Id);
                Int32.TryParse(_p[1], out MedProductId);
                 Int16.TryParse(_p[2], out _s);
                Status = (StatusType)_s;

                // Decoding reverses the HtmlEncode applied in ToXmlString.
                Name = HttpUtility.HtmlDecode(iNode["n"].InnerText);
                ActiveIngredients = HttpUtility.HtmlDecode(iNode["a"].InnerText);
                Company = HttpUtility.HtmlDecode(iNode["c"].InnerText);
                RoutesDB = HttpUtility.HtmlDecode(iNode["r"].InnerText);
            }
            else{
                // Verbose layout: each child names its target field in an "id" attribute and holds
                // the value as inner text. Unknown ids are skipped. Status uses Convert.ToInt16,
                // so non-numeric text throws, while Id and MedProductId fall back to 0.
                foreach (XmlNode _node in iNode.ChildNodes){
                    switch (_node.Attributes["id"].Value){
                        case "Id" : 
                            Int32.TryParse(_node.InnerText, out Id); 
                        break;
                        case "MedProductId" : 
                            Int32.TryParse(_node.InnerText, out MedProductId); 
                        break;
                        case "Name" : 
                            Name = HttpUtility.HtmlDecode(_node.InnerText);
                        break;
                        case "ActiveIngredients" : 
                            ActiveIngredients = HttpUtility.HtmlDecode(_node.InnerText);
                        break;
                        case "Company" : 
                            Company = HttpUtility.HtmlDecode(_node.InnerText);
                        break;
                        case "RoutesDB" : 
                            RoutesDB = HttpUtility.HtmlDecode(_node.InnerText); 
                        break;
                        case "Status" : 
                            Status = (StatusType)Convert.ToInt16(_node.InnerText); 
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// iCompactType is written only into "x" and does not change the content. Text fields are
        /// HTML-encoded so that characters such as &amp; or &lt; cannot break the markup; the "o"
        /// values are plain numbers.
        /// </summary>
        public override string ToXmlString(CompactType iCompactType){
            StringBuilder _xmlString = new StringBuilder();
            try{
                _xmlString.Append("<mps x='"+ ((int) iCompactType).ToString() +"' o='"+ Id.ToString() +","+ MedProductId.ToString() +","+ ((short) Status).ToString() +"'>");
                _xmlString.Append("<n>"+ HttpUtility.HtmlEncode(Name) +"</n>");
                _xmlString.Append("<a>"+ HttpUtility.HtmlEncode(ActiveIngredients) +"</a>");
                _xmlString.Append("<c>"+ HttpUtility.HtmlEncode(Company) +"</c>");
                _xmlString.Append("<r>"+ HttpUtility.HtmlEncode(RoutesDB) +"</r>");
                _xmlString.Append("</mps>");
            }
            catch (Exception _e){
                LogDAO.Write("MedProdStrength.ToXmlString", "BLUE", _e, EventLogEntryType.Error, true, null);
            }
            return _xmlString.ToString();        
        }
        /// <summary>
        /// Emits only Type, Id, MedProductId, Name and Status. ActiveIngredients, Company and
        /// routes are left out of this form.
        /// </summary>
        public override string ToFlashObject(){
            StringBuilder _fob = new StringBuilder();
            _fob.Append("<object>");
            _fob.Append("<property id='Type'><string>MedProdStrength</string></property>");
            _fob.Append("<property id='Id'><number>"+ Id.ToString() +"</number></property>");
            _fob.Append("<property id='MedProductId'><number>"+ MedProductId.ToString() +"</number></property>");
            _fob.Append("<property id='Name'><string>"+ HttpUtility.HtmlEncode(Name) +"</string></property>");
            _fob.Append("<property id='Status'><number>"+ ((short) Status).ToString() +"</number></property>");
            _fob.Append("</object>");
            return _fob.ToString();
        }

        public override string ToString() {
            return this.Name;
        }
    }
}
