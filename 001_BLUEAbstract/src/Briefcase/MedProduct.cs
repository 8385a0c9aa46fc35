/*
 * Represents a medical product with its category, type, descriptive text, image file name, routes
 * and a list of MedProdStrength entries. It can be filled from a SQL row, which carries no
 * strengths, from compact or verbose XML, or by copying another instance, and it writes compact
 * XML or object/property markup. In compact XML the CompactType decides the detail level: Compact1
 * and Compact2 carry every detail element plus the nested strengths in <z>, and any other value
 * carries only the id, category, type, status and name. Strengths are parsed by passing each node
 * to MedProdStrength's XmlNode constructor and written by calling each strength's own serializers.
 */
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Text;
using System.Web;
using System.Xml;
using Newtonsoft.Json;

namespace BLUE.Abstract.Briefcase {

    public class MedProduct : FlashClassBase {
        [JsonProperty("_mp1")]
        public int CatId = -40;
        [JsonProperty("_mp2")]
        public string CatName = "";
        [JsonProperty("_mp3")]
        public MedProductTypes Type;
        [JsonProperty("_mp4")]
        public string Name = "";
        
        /// <summary>
        /// ProductData and Details are virtual properties over private fields, so a derived class
        /// can change how they are stored or returned.
        /// </summary>
        private string _productData = "";
        [JsonProperty("_mp5")]
        public virtual string ProductData {
            get { return _productData; }
            set { _productData = value; }
        }

        [JsonProperty("_mp6")]
        public string Description = "";
        /// <summary>
        /// Has no initializer, so Details is null until it is set, unlike the other text members,
        /// which start as "".
        /// </summary>
        private string _details;
        [JsonProperty("_mp7")]
        public virtual string Details {
            get { return _details; }
            set { _details = value; }
        }

        [JsonProperty("_mp8")]
        public string ImageFilename = "";
        [JsonProperty("_mp9")]
        public List<MedProdStrength> Strengths = new List<MedProdStrength>();
        /// <summary>
        /// Uses the same comma-list conversion as MedProdStrength.RoutesDB: routes {1,4} read as
        /// "1,4", and setting "" leaves Routes unchanged.
        /// </summary>
        [JsonProperty("_mp10")]
        public string RoutesDB {
            get {
                string _routes = "";
                if (Routes != null) {
                    for (int i = 0; i < Routes.Length; i++) {
                        _routes += Convert.ToInt32(Routes[i]).ToString() + ",";
                    }
                    if (_routes != "") {
                        _routes = _routes.Substring(0, _routes.Length - 1);
                    }
                }
                return _routes;
            }
            set {
                if (value != "") {
                    string[] _routes = value.Split(',');
                    Routes = new RouteTypes[_routes.Length];
                    for (int i = 0; i < _routes.Length; i++) {
                        Routes[i] = (RouteTypes)Convert.ToInt32(_routes[i]);
                    }
                }
            }
        }
        public RouteTypes[] Routes;
        public MedProduct(){
            Status = StatusType.Active;
        }
        /// <summary>
        /// A shallow copy: Routes and Strengths are assigned by reference, so the copy shares the
        /// array and the list, and adding a strength to one instance shows up in the other.
        /// </summary>
        public MedProduct(MedProduct iMedProduct){
            this.Id = iMedProduct.Id;
            this.CatId = iMedProduct.CatId;
            this.CatName = iMedProduct.CatName;
            this.Type = iMedProduct.Type;
            this.Name = iMedProduct.Name;
            this.Details = iMedProduct.Details;
            this.ProductData = iMedProduct.ProductData;
            this.Description = iMedProduct.Description;
            this.Status = iMedProduct.Status;
            this.ImageFilename = iMedProduct.ImageFilename;
            this.Routes = iMedProduct.Routes;
            this.Strengths = iMedProduct.Strengths;
        }
        /// <summary>
        /// Reads the columns id, cat, cat_name, typ, name, prodData, imageFile, details, status and
        /// routes. Description and Strengths are not loaded from the row, and a conversion failure
        /// is logged, leaving later fields at their defaults.
        /// </summary>
        public MedProduct(SqlDataReader iReader){
            try{
                Id = Convert.ToInt32(iReader["id"]);
                CatId = Convert.ToInt32(iReader["cat"]);
                CatName = iReader["cat_name"].ToString();
                Type = (MedProductTypes) Convert.ToInt32(iReader["typ"]);
                Name = iReader["name"].ToString();
                ProductData = iReader["prodData"].ToString();
                ImageFilename = iReader["imageFile"].ToString();
                Details = iReader["details"].ToString();
                Status = (StatusType)Convert.ToInt32(iReader["status"]);
                RoutesDB = iReader["routes"].ToString();
            }
            catch (Exception _e){
                LogDAO.Write("MedProduct.Parse", "BLUE", _e, EventLogEntryType.Error, true, null);
            }
        }

        /// <summary>
        /// iType defaults to Compact. An empty string leaves all defaults in place, and malformed
        /// XML is logged.
        /// </summary>
        public MedProduct(string iXmlString, XmlStringTypes iType = XmlStringTypes.Compact){
            try{
                if (iXmlString != ""){
                    XmlDocument _doc = new XmlDocument();
                    _doc.LoadXml(iXmlString);
                    parseXMLNode(_doc.DocumentElement, iType);
                }
            }
            catch (Exception _e){
                LogDAO.Write("MedProduct", "BLUE", _e, EventLogEntryType.Error, true, null);
            }
        }
        /// <summary>
        /// Has no try/catch, so errors from parseXMLNode reach the caller.
        /// </summary>
        public MedProduct(XmlNode iXmlNode, XmlStringTypes iType = XmlStringTypes.Compact){
            parseXMLNode(iXmlNode, iType);
        }
        /// <summary>
        /// Protected, so derived classes can reuse the same parsing on their own nodes.
        /// </summary>
        protected void parseXMLNode(XmlNode iNode, XmlStringTypes iType){
            if(iType == XmlStringTypes.Compact){
                int _t; 
                int _s = 0;
                CompactType _c = (CompactType)Convert.ToInt32(iNode.Attributes["x"].Value);
                // "o" holds "id,catId,type,status", so o='5,3,2,1' sets Id 5, CatId 3, Type 2 and
                // Status 1. A piece that TryParse rejects sets its target to 0, and fewer than
                // four pieces throw an index error.
                string []_pa = iNode.Attributes["o"].Value.Split(',');
                Int32.TryParse(_pa[0], out Id); 
                Int32.TryParse(_pa[1], out CatId); 
                Int32.TryParse(_pa[2], out _t);
                Int32.TryParse(_pa[3], out _s); 
                Type = (MedProductTypes)_t;
                Status = (StatusType)_s;

                Name = HttpUtility.HtmlDecode(iNode["n"].InnerText);
                // The check must match ToXmlString: other CompactType values write no c/p/i/t/r/z
                // elements, so reading them here would throw on the missing nodes.
                if (_c == CompactType.Compact1 || _c == CompactType.Compact2){
                    Details = HttpUtility.HtmlDecode(iNode["t"].InnerText);
                    ProductData = HttpUtility.HtmlDecode(iNode["p"].InnerText);
                    ImageFilename = HttpUtility.HtmlDecode(iNode["i"].InnerText);
                    CatName = HttpUtility.HtmlDecode(iNode["c"].InnerText);
                    RoutesDB = HttpUtility.HtmlDecode(iNode["r"].InnerText);
                    // Each child of <z> is an <mps> element that is passed on with the same iType,
                    // so MedProdStrength's compact branch reads it.
                    foreach (XmlNode _mps in iNode["z"].ChildNodes){
                        MedProdStrength _s2 = new MedProdStrength(_mps, iType);
                        Strengths.Add(_s2);
                    }
                }
            }
            else{
                // Verbose layout: the input is the markup written by ToFlashObject, where each
                // property's "id" names the field and its inner text is the value. There is no
                // "Type" case, so the constant type-name property is skipped, and the product type
                // arrives as "MType".
                foreach (XmlNode _node in iNode.ChildNodes) {
                    string _id = _node.Attributes["id"].Value;
                    switch (_id){
                        case "Id" : 
                            Int32.TryParse(_node.InnerText, out Id); 
                        break;
                        case "CatId" : 
                            Int32.TryParse(_node.InnerText, out CatId); 
                        break;
                        case "CatName" : 
                            CatName = HttpUtility.HtmlDecode(_node.InnerText); 
                        break;
                        case "MType" : 
                            Type = (MedProductTypes) Convert.ToInt32(_node.InnerText); 
                        break;
                        case "Status" : 
                            Status = (StatusType) Convert.ToInt32(_node.InnerText); 
                        break;
                        case "Name" : 
                            Name = HttpUtility.HtmlDecode(_node.InnerText); 
                        break;
                        case "ProductData" : 
                            ProductData = HttpUtility.HtmlDecode(_node.InnerText); 
                        break;
                        case "ImageFilename" : 
                            ImageFilename = HttpUtility.HtmlDecode(_node.InnerText); 
                        break;
                        case "Details" : 
                            Details = HttpUtility.HtmlDecode(_node.InnerText); 
                        break;
                        case "RoutesDB" : 
                            RoutesDB = HttpUtility.HtmlDecode(_node.InnerText); 
                        break;
                        case "Strengths" :
                            // FirstChild is the <array>, its children are the <property id='n'>
                            // wrappers, and each wrapper's FirstChild is the strength's <object>,
                            // whose own children the strength parser reads.
                            foreach (XmlNode _sNode in _node.FirstChild.ChildNodes) {
                                MedProdStrength _s = new MedProdStrength(_sNode.FirstChild, iType);
                                Strengths.Add(_s);
                            }
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// Type and Status are written as short values. Element order does not matter on reading,
        /// because parseXMLNode looks up children by name.
        /// </summary>
        public override string ToXmlString(CompactType iCompactType){
            StringBuilder _xmlString = new StringBuilder();
            try{
                _xmlString.Append("<mp x='"+ ((int) iCompactType).ToString() +"' o='"+ Id.ToString() +","+ CatId.ToString() +","+ ((short) Type).ToString() +","+ ((short) Status).ToString() +"'>");
                _xmlString.Append("<n>"+ HttpUtility.HtmlEncode(Name) +"</n>");
                if (iCompactType == CompactType.Compact1 || iCompactType == CompactType.Compact2){
                    _xmlString.Append("<c>"+ HttpUtility.HtmlEncode(CatName) +"</c>");
                    _xmlString.Append("<p>"+ HttpUtility.HtmlEncode(ProductData) +"</p>");
                    _xmlString.Append("<i>"+ HttpUtility.HtmlEncode(ImageFilename) +"</i>");
                    _xmlString.Append("<t>"+ HttpUtility.HtmlEncode(Details) +"</t>");
                    _xmlString.Append("<r>"+ HttpUtility.HtmlEncode(RoutesDB) +"</r>");

                    _xmlString.Append("<z>");
                    foreach(MedProdStrength _s in Strengths){
                        // Calls the strength serializer that takes no argument; the <mps> content
                        // does not depend on the compact type.
                        _xmlString.Append(_s.ToXmlString());
                    }
                    _xmlString.Append("</z>");
                }
                _xmlString.Append("</mp>");
            }
            catch (Exception _e){
                LogDAO.Write("MedProduct.ToXmlString", "BLUE", _e, EventLogEntryType.Error, true, null);
            }
            return _xmlString.ToString();        
        }
        /// <summary>
        /// Writes every field except Description, with strengths as an indexed array; this is the
        /// layout the verbose branch of parseXMLNode reads back.
        /// </summary>
        public override string ToFlashObject() {
            StringBuilder _fob = new StringBuilder();
            _fob.Append("<object>");
            _fob.Append("<property id='Type'><string>MedProduct</string></property>");
            _fob.Append("<property id='Id'><number>"+ Id.ToString() +"</number></property>");
            _fob.Append("<property id='CatId'><number>"+ CatId.ToString() +"</number></property>");
            _fob.Append("<property id='CatName'><string>"+ HttpUtility.HtmlEncode(CatName) +"</string></property>");
            _fob.Append("<property id='MType'><number>"+ ((short) Type).ToString() +"</number></property>");
            _fob.Append("<property id='Status'><number>"+ ((short) Status).ToString() +"</number></property>");
            _fob.Append("<property id='Name'><string>"+  HttpUtility.HtmlEncode(Name) +"</string></property>");
            _fob.Append("<property id='ProductData'><string>"+  HttpUtility.HtmlEncode(ProductData) +"</string></property>");
            _fob.Append("<property id='ImageFilename'><string>"+  HttpUtility.HtmlEncode(ImageFilename) +"</string></property>");
            _fob.Append("<property id='Details'><string>"+  HttpUtility.HtmlEncode(Details) +"</string></property>");
            _fob.Append("<property id='RoutesDB'><string>"+  HttpUtility.HtmlEncode(RoutesDB) +"</string></property>");
            _fob.Append("<property id='Strengths'><array>");
            // Numbers the array entries 0, 1, 2, … in list order; the parser ignores these ids and
            // relies on child order.
            int _i = 0;
            foreach(MedProdStrength _s in Strengths){
                _fob.Append("<property id='"+ _i.ToString() +"'>");
                _fob.Append(_s.ToFlashObject());
                _fob.Append("</property>");
                _i++;
            }
            _fob.Append("</array></property>");
            _fob.Append("</object>");
            return _fob.ToString();
        }
        public override string ToString() {
            return this.Name;
        }
    }
}
