/*
 * Describes a selectable language by numeric Id, display name and an access flag, and maps the Id
 * to a three-letter code and a culture name. Instances are built directly, from a SqlDataReader
 * row, or from a compact XML form: an l element whose o attribute holds id, name and flag
 * separated by commas. ToXmlString writes the same form that parseXMLNode reads. Ids 1 to 19 have
 * known codes, while any other id gets an empty code and the en-GB culture.
 */
using System;
using System.Text;
using System.Xml;
using System.Data.SqlClient;
using BLUE.Global.DAO;

namespace BLUE.Abstract.Generic
{
    public class Language
    {
        /// <summary>
        /// Drives both codeName and CultureName. It is 0 when parsing of the id text fails.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("_l1")]
        public Int32 Id;
        [Newtonsoft.Json.JsonProperty("_l2")]
        public String name;
        /// <summary>
        /// Carried as 1 or 0 in the XML form. The database constructor leaves it false.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("_l3")]
        public Boolean hasRight;
        /// <summary>
        /// Cache for codeName, where empty means not yet resolved.
        /// </summary>
        private string _codeName = "";
        [Newtonsoft.Json.JsonProperty("_l4")]
        public string codeName
        {
            get
            {
                // Only a non-empty code stays cached, and it is kept even if Id changes later. For
                // example, Id 5 gives Spa on the first read and on every read after. An unknown Id
                // such as 0 gives an empty code, and the switch runs again on the next read.
                if (_codeName == "")
                {
                    switch (Id)
                    {
                        case 1:
                            _codeName = "Eng";
                            break;
                        case 2:
                            _codeName = "Jap";
                            break;
                        case 3:
                            _codeName = "Ara";
                            break;
                        case 4:
                            _codeName = "Rus";
                            break;
                        case 5:
                            _codeName = "Spa";
                            break;
                        case 6:
                            _codeName = "Kor";
                            break;
                        case 7:
                            _codeName = "Por";
                            break;
                        case 8:
                            _codeName = "Fre";
                            break;
                        case 9:
                            _codeName = "Ger";
                            break;
                        case 10:
                            _codeName = "Swe";
                            break;
                        case 11:
                            _codeName = "Ita";
                            break;
                        case 12:
                            _codeName = "Tur";
                            break;
                        case 13:
                            _codeName = "Dut";
                            break;
                        case 14:
                            _codeName = "Grk";
                            break;
                        case 15:
                            _codeName = "Chi";
                            break;
                        case 16:
                            _codeName = "Fin";
                            break;
                        case 17:
                            _codeName = "Pol";
                            break;
                        case 18:
                            _codeName = "Slo";
                            break;
                        case 19:
                            _codeName = "Hun";
                            break;
                        default:
                            _codeName = "";
                            break;
                    }

                }

                return _codeName;
            }
        }

        /// <summary>
        /// Unlike codeName, this value is recomputed on every read, so it always follows the
        /// current Id.
        /// </summary>
        private string _cultureName = "";
        [Newtonsoft.Json.JsonProperty("_l5")]
        public string CultureName
        {
            get
            {
                // For example, Id 8 gives fr-FR, while Id 0 or 20 falls back to en-GB, the same as
                // Id 1.
                switch (Id)
                {
                    case 1:
                        _cultureName = "en-GB";
                        break;
                    case 2:
                        _cultureName = "ja-JP";
                        break;
                    case 3:
                        _cultureName = "ar-AE";
                        break;
                    case 4:
                        _cultureName = "ru-RU";
                        break;
                    case 5:
                        _cultureName = "es-ES";
                        break;
                    case 6:
                        _cultureName = "ko-KR";
                        break;
                    case 7:
                        _cultureName = "pt-PT";
                        break;
                    case 8:
                        _cultureName = "fr-FR";
                        break;
                    case 9:
                        _cultureName = "de-DE";
                        break;
                    case 10:
                        _cultureName = "sv-SE";
                        break;
                    case 11:
                        _cultureName = "it-IT";
                        break;
                    case 12:
                        _cultureName = "tr-TR";
                        break;
                    case 13:
                        _cultureName = "nl-NL";
                        break;
                    case 14:
                        _cultureName = "el-GR";
                        break;
                    case 15:
                        _cultureName = "zh-CN";
                        break;
                    case 16:
                        _cultureName = "fi-FI";
                        break;
                    case 17:
                        _cultureName = "pl-PL";
                        break;
                    case 18:
                        _cultureName = "sl-SI";
                        break;
                    case 19:
                        _cultureName = "hu-HU";
                        break;
                    default:
                        _cultureName = "en-GB";
                        break;
                }

                return _cultureName;
            }
        }

        public Language()
        {
        }

        public Language(int id, string name)
        {
            this.Id = id;
            this.name = name;
        }

        public Language(int id, string name, Boolean hasRight)
        {
            this.Id = id;
            this.name = name;
            this.hasRight = hasRight;
        }

        /// <summary>
        /// An empty string leaves all fields at their defaults. Parse errors are logged and not
        /// rethrown.
        /// </summary>
        public Language(string iXmlString)
        {
            try
            {
                if (iXmlString != "")
                {
                    XmlDocument _xmlDocument = new XmlDocument();
                    _xmlDocument.LoadXml(iXmlString);
                    parseXMLNode(_xmlDocument.DocumentElement);
                }
            }
            catch (Exception ex)
            {
                LogDAO.Write("SearchResult", "BLUE", ex);
            }
        }

        /// <summary>
        /// Parsing exceptions reach the caller here.
        /// </summary>
        public Language(XmlNode iXmlNode)
        {
            parseXMLNode(iXmlNode);
        }

        private void parseXMLNode(XmlNode iNode)
        {
            // The name is exactly the second comma part and the flag the third, so the name must
            // contain no comma. Fewer than three parts throws.
            string[] arrSource = iNode.Attributes["o"].Value.Split(',');
            Int32.TryParse(arrSource[0], out this.Id);
            this.name = arrSource[1];
            // Only the exact text 1 counts as true.
            this.hasRight = (arrSource[2] == "1");

        }

        /// <summary>
        /// The id column is cast, not converted, so it must hold an int. The value column becomes
        /// the name, and hasRight stays false. Errors are logged, and fields set before the failure
        /// keep their values.
        /// </summary>
        public Language(SqlDataReader iReader)
        {
            try
            {
                Id = (int)iReader["id"];
                name = iReader["value"].ToString();
            }
            catch (Exception ex)
            {
                LogDAO.Write("Language.Parse", "BLUE", ex);
            }
        }

        public string ToXmlString()
        {
            StringBuilder _sb = new StringBuilder();

            try
            {
                // The name is written as is inside a single-quoted attribute. It must hold no
                // comma, apostrophe or XML special character for the result to parse back into the
                // same fields.
                _sb.Append("<l o='" + Id.ToString() + "," + this.name + "," + (this.hasRight ? 1 : 0).ToString() + "'>");

                _sb.Append("</l>");
            }
            catch (Exception ex)
            {
                LogDAO.Write("Language.ToXmlString", "BLUE", ex);
            }
            return _sb.ToString();
        }

        public override string ToString()
        {
            // Returns name, which is null for a Language built with the parameterless constructor.
            return name;
        }
    }
}
