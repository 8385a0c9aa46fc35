/*
 * Holds a postal address and its owning client id, and converts it between several forms: a
 * pipe-joined database value, a SQL row, an XML element, a hand-built JSON object and display
 * strings. On the XML paths each text field goes through Transform.Encrypt or Decrypt with the
 * Ramz values. When an RSAKilid instance is given, the whole inner block is also wrapped in an "e"
 * element. The free-text Address field is the fallback: ValueDB returns it when every structured
 * part is empty, and stores a value in it when that value does not split into seven parts.
 */
using System.Xml;
using System.Text;
using System.Web;
using System.Data.SqlClient;
using System.Diagnostics;
using System;
using Newtonsoft.Json;

namespace BLUE.Global.Abstract {
    /// <summary>
    /// class for location type
    /// </summary>
    public class Location : ClassBase {
        /// <summary>
        /// Joins seven fields with six '|' characters, so a length of exactly 6 means every field
        /// is empty (""+"||||||"). In that case Address is returned instead.
        /// </summary>
        [JsonProperty("_l10")]
        public string ValueDB {
            get {
                string combo = Address1 + "|" + Address2 + "|" + Unit + "|" + City + "|" + StateProvince + "|" + Country + "|" + ZipPostal;
                if (combo.Length == 6) {// meaning all strings are empty, so we use previously saved address string as the source
                    return Address;
                }
                else
                    return combo;
            }
            set {
                // Seven or more parts fill the structured fields, set ClientId to -10 and rebuild
                // Address with ToString(true). Fewer parts store the raw value in Address and
                // leave the other fields as they were. A null value throws.
                string[] piped = value.Split('|');
                if (piped.Length > 6) {
                    ClientId = -10; // custom prefill setup
                    Address1 = piped[0];
                    Address2 = piped[1];
                    Unit = piped[2];
                    City = piped[3];
                    StateProvince = piped[4];
                    Country = piped[5];
                    ZipPostal = piped[6];
                    Address = this.ToString(true);
                }
                else
                    Address = value;
            }
        }

        [JsonProperty("_l1")]
        public int ClientId = -1;
        [JsonProperty("_l2")]
        public string Address1 = "";
        [JsonProperty("_l3")]
        public string Address2 = "";
        [JsonProperty("_l4")]
        public string Unit = "";
        [JsonProperty("_l5")]
        public string City = "";
        [JsonProperty("_l6")]
        public string StateProvince = "";
        [JsonProperty("_l7")]
        public string Country = "";
        [JsonProperty("_l8")]
        public string ZipPostal = "";
        /// <summary>
        /// Free-text address that ValueDB falls back to. Only ValueDB's setter fills it; the other
        /// constructors and the XML writer do not touch it.
        /// </summary>
        [JsonProperty("_l9")]
        public string Address = "";

        /// <summary>
        /// empty method for cloning
        /// </summary>
        public Location() {
        }

        /// <summary>
        /// Splits like ValueDB's setter but never sets Address. A string with fewer than seven
        /// parts leaves every field at its default.
        /// </summary>
        public Location(string iPipedAddress) {
            string[] piped = iPipedAddress.Split('|');
            if (piped.Length > 6) {
                ClientId = -10; // custom prefill setup
                Address1 = piped[0];
                Address2 = piped[1];
                Unit = piped[2];
                City = piped[3];
                StateProvince = piped[4];
                Country = piped[5];
                ZipPostal = piped[6];
            }
        }

        /// <summary>
        /// For each part, the encrypted column (ea1, ea2, eu, ec1, es, ec2, ez) is decrypted when
        /// it is not DBNull; otherwise the plain column is used. Any failure, such as a missing
        /// column, is logged and leaves the later fields at their defaults, so a half-filled object
        /// can come back.
        /// </summary>
        public Location(SqlDataReader iReader) {
            try {
                this.Id = Convert.ToInt32(iReader["id"]);
                this.ClientId = Convert.ToInt32(iReader["cClient_id"]);
                Address1 = iReader["ea1"] == DBNull.Value ? iReader["address1"].ToString() : Transform.Decrypt(iReader["ea1"].ToString(), Ramz.dnaRamz, Ramz.rnaRamz);
                Address2 = iReader["ea2"] == DBNull.Value ? iReader["address2"].ToString() : Transform.Decrypt(iReader["ea2"].ToString(), Ramz.dnaRamz, Ramz.rnaRamz);
                Unit = iReader["eu"] == DBNull.Value ? iReader["unit"].ToString() : Transform.Decrypt(iReader["eu"].ToString(), Ramz.dnaRamz, Ramz.rnaRamz);
                City = iReader["ec1"] == DBNull.Value ? iReader["city"].ToString() : Transform.Decrypt(iReader["ec1"].ToString(), Ramz.dnaRamz, Ramz.rnaRamz);
                StateProvince = iReader["es"] == DBNull.Value ? iReader["state_province"].ToString() : Transform.Decrypt(iReader["es"].ToString(), Ramz.dnaRamz, Ramz.rnaRamz);
                Country = iReader["ec2"] == DBNull.Value ? iReader["country"].ToString() : Transform.Decrypt(iReader["ec2"].ToString(), Ramz.dnaRamz, Ramz.rnaRamz);
                ZipPostal = iReader["ez"] == DBNull.Value ? iReader["zip_postal"].ToString() : Transform.Decrypt(iReader["ez"].ToString(), Ramz.dnaRamz, Ramz.rnaRamz);
            }
            catch (Exception err) {
                Logger.Write("Location.Parse", "BLUE", err, EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Passes no RSAKilid, so the fields are read directly under the element.
        /// </summary>
        public Location(string iXmlString, XmlStringTypes iType) : this(iXmlString, iType, null) { }

        /// <summary>
        /// An empty string leaves every default. Malformed XML, a null string or missing elements
        /// are logged instead of thrown.
        /// </summary>
        public Location(string iXmlString, XmlStringTypes iType, RSAKilid iCrypt) {
            try {
                if (iXmlString != "") {
                    XmlDocument newDoc = new XmlDocument();
                    newDoc.LoadXml(iXmlString);
                    parseXMLNode(newDoc.DocumentElement, iType, iCrypt);
                }
            }
            catch (Exception err) {
                Logger.Write("Location.FromXML", "BLUE", err, EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Unlike the string constructors, this path has no try/catch, so a missing attribute or
        /// element throws to the caller.
        /// </summary>
        public Location(XmlNode iXmlNode, XmlStringTypes iType = XmlStringTypes.OnlyC) : this(iXmlNode, iType, null) { }

        public Location(XmlNode iXmlNode, XmlStringTypes iType, RSAKilid iCrypt) {
            parseXMLNode(iXmlNode, iType, iCrypt);
        }

        /// <summary>
        /// Handles only the OnlyC layout; any other XmlStringTypes value leaves the object
        /// unchanged. The "o" attribute holds "id,clientId", and TryParse writes 0 for a part that
        /// does not parse.
        /// </summary>
        private void parseXMLNode(XmlNode iNode, XmlStringTypes iType, RSAKilid iCrypt) {
            if (iType == XmlStringTypes.OnlyC) {
                string[] ids = iNode.Attributes["o"].Value.Split(',');
                int.TryParse(ids[0], out Id);
                int.TryParse(ids[1], out ClientId);
                // Decrypts the "e" child's content in place, so the caller's XmlNode is changed.
                // Parsing then continues inside "e", which matches the wrapped layout that
                // ToXmlString writes.
                if (iCrypt != null) {
                    iNode["e"].InnerXml = Transform.Decrypt(iCrypt, iNode["e"].InnerXml);
                    iNode = iNode["e"];
                }
                // HTML-decodes first and decrypts second, reversing ToXmlString's order of encrypt
                // then HTML-encode.
                Address1 = Transform.Decrypt(HttpUtility.HtmlDecode(iNode["a"].InnerText), Ramz.dnaRamz, Ramz.rnaRamz);
                Address2 = Transform.Decrypt(HttpUtility.HtmlDecode(iNode["b"].InnerText), Ramz.dnaRamz, Ramz.rnaRamz);
                Unit = Transform.Decrypt(HttpUtility.HtmlDecode(iNode["u"].InnerText), Ramz.dnaRamz, Ramz.rnaRamz);
                City = Transform.Decrypt(HttpUtility.HtmlDecode(iNode["y"].InnerText), Ramz.dnaRamz, Ramz.rnaRamz);
                StateProvince = Transform.Decrypt(HttpUtility.HtmlDecode(iNode["s"].InnerText), Ramz.dnaRamz, Ramz.rnaRamz);
                Country = Transform.Decrypt(HttpUtility.HtmlDecode(iNode["c"].InnerText), Ramz.dnaRamz, Ramz.rnaRamz);
                ZipPostal = Transform.Decrypt(HttpUtility.HtmlDecode(iNode["z"].InnerText), Ramz.dnaRamz, Ramz.rnaRamz);
            }
        }

        /// <summary>
        /// Writes an "l" element with o='id,clientId' and children a, b, u, y, s, c and z, each
        /// encrypted and then HTML-encoded. With iCrypt, the seven children are encrypted together
        /// as one block inside "e". Address is not written. On an exception it logs and returns
        /// whatever text was built so far.
        /// </summary>
        public override string ToXmlString(CompactType iCompactType, RSAKilid iCrypt) {
            StringBuilder sb = new StringBuilder();
            StringBuilder sbe = new StringBuilder();
            try {
                sb.Append("<l o='" + this.Id.ToString() + "," +
                    this.ClientId.ToString() + "'>");
                sbe.Append("<a>" + HttpUtility.HtmlEncode(Transform.Encrypt(Address1, Ramz.dnaRamz, Ramz.rnaRamz)) + "</a>");
                sbe.Append("<b>" + HttpUtility.HtmlEncode(Transform.Encrypt(Address2, Ramz.dnaRamz, Ramz.rnaRamz)) + "</b>");
                sbe.Append("<u>" + HttpUtility.HtmlEncode(Transform.Encrypt(Unit, Ramz.dnaRamz, Ramz.rnaRamz)) + "</u>");
                sbe.Append("<y>" + HttpUtility.HtmlEncode(Transform.Encrypt(City, Ramz.dnaRamz, Ramz.rnaRamz)) + "</y>");
                sbe.Append("<s>" + HttpUtility.HtmlEncode(Transform.Encrypt(StateProvince, Ramz.dnaRamz, Ramz.rnaRamz)) + "</s>");
                sbe.Append("<c>" + HttpUtility.HtmlEncode(Transform.Encrypt(Country, Ramz.dnaRamz, Ramz.rnaRamz)) + "</c>");
                sbe.Append("<z>" + HttpUtility.HtmlEncode(Transform.Encrypt(ZipPostal, Ramz.dnaRamz, Ramz.rnaRamz)) + "</z>");

                if (iCrypt == null) {
                    sb.Append(sbe.ToString());
                }
                else {
                    sb.Append("<e>" + Transform.Encrypt(iCrypt, sbe.ToString()) + "</e>");
                }
                sb.Append("</l>");
            }
            catch (Exception err) {
                Logger.Write("Location.ToXmlString", "BLUE", err, EventLogEntryType.Error);
            }
            return sb.ToString();
        }

        /// <summary>
        /// The complete form joins the non-empty parts, each followed by a space, in the order
        /// unit-, address1, address2, city, zip, state, country. Example: Unit "4", Address1 "10
        /// Main St", City "Springfield" gives "4-10 Main St Springfield ", trailing space included.
        /// The short form is "City,Country", or just Country when City is empty.
        /// </summary>
        public string ToString(bool iComplete) {
            if (iComplete) {
                return (Unit.Length > 0 ? Unit + "-" : "") +
                    (Address1.Length > 0 ? Address1 + " " : "") +
                    (Address2.Length > 0 ? Address2 + " " : "") +
                    (City.Length > 0 ? City + " " : "") +
                    (ZipPostal.Length > 0 ? ZipPostal + " " : "") +
                    (StateProvince.Length > 0 ? StateProvince + " " : "") +
                    (Country.Length > 0 ? Country + " " : "");
            }
            return (City.Length > 0 ? City + "," : "") + Country;
        }


        /// <summary>
        /// Same parts as ToString(bool), with a newline between the street part and the city part.
        /// The newline is added whenever iComplete is true, whatever iSeparateLine holds.
        /// </summary>
        public string ToString(bool iComplete, bool iSeparateLine) {
            if (iComplete) {
                return (Unit.Length > 0 ? Unit + "-" : "") +
                    (Address1.Length > 0 ? Address1 + " " : "") +
                    (Address2.Length > 0 ? Address2 + " " : "") +
                    "\n" +
                    (City.Length > 0 ? City + " " : "") +
                    (ZipPostal.Length > 0 ? ZipPostal + " " : "") +
                    (StateProvince.Length > 0 ? StateProvince + " " : "") +
                    (Country.Length > 0 ? Country + " " : "");
            }
            return (City.Length > 0 ? City + "," : "") + Country;
        }

        /// <summary>
        /// Builds the JSON by hand with each value passed through Tools.HtmlEncode. The last Append
        /// always ends in ",", so LastIndexOf finds that trailing comma and it is removed before
        /// the closing brace.
        /// </summary>
        public override string ToJsonString() {
            StringBuilder sb = new StringBuilder();
            sb.Append("{ \"a1\":\"" + Tools.HtmlEncode(Address1) + "\",");
            sb.Append(" \"a2\":\"" + Tools.HtmlEncode(Address2) + "\",");
            sb.Append("\"u\":\"" + Tools.HtmlEncode(Unit) + "\",");
            sb.Append(" \"c\":\"" + Tools.HtmlEncode(City) + "\",");
            sb.Append("\"s\":\"" + Tools.HtmlEncode(StateProvince) + "\",");
            sb.Append("\"con\":\"" + Tools.HtmlEncode(Country) + "\",");
            sb.Append(" \"z\":\"" + Tools.HtmlEncode(ZipPostal) + "\",");
            int index = sb.ToString().LastIndexOf(',');
            if (index >= 0)
                sb.Remove(index, 1);
            sb.Append("}");
            return sb.ToString();
        }

        public override string ToString() {
            return this.ToString(false);
        }

        /// <summary>
        /// MemberwiseClone makes a shallow copy. The fields here are ints and immutable strings, so
        /// assigning them on the clone does not change the original.
        /// </summary>
        public Location CloneLocation() {
            return this.MemberwiseClone() as Location;
        }
    }
}
