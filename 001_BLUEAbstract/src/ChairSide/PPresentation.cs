/*
 * A presentation belongs to a category and owns an ordered list of scenes. It can be built from a
 * SQL data reader row, from compact XML or from the item XML used in category trees. The compact o
 * attribute has two layouts. Minimum holds "Id,type" and stores no scenes. The other compact types
 * hold "Id,categoryId,index,status,type,officeId", with the scenes inside z. ToXmlString writes
 * the same layouts that parseXMLNode reads. The Flash, JSON and simple forms are output only.
 */
using BLUE.Global.Abstract;
using BLUE.Global.DAO;

using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Xml;

using Newtonsoft.Json;
using System.Web;

namespace BLUE.Abstract.ChairSide
{
    public sealed class PPresentation : FlashClassBase
    {
        /// <summary>
        /// Stays -1 until a constructor or the full compact layout sets it.
        /// </summary>
        [JsonProperty("_pp1")]
        public int categoryId = -1;
        [JsonProperty("_pp2")]
        public string title = "";
        [JsonProperty("_pp3")]
        public string index = "";
        [JsonProperty("_pp4")]
        public string description = "";
        [JsonProperty("_pp5")]
        public bool isDeletable = false;
        [JsonProperty("_pp6")]
        public PresentationType type = PresentationType.Custom;
        [JsonProperty("_pp7")]
        public PageOrientation Orientation;
        /// <summary>
        /// Only the SqlDataReader constructor sets this value.
        /// </summary>
        [JsonProperty("_pp8")]
        public DateTime lastRevised = DateTime.MinValue;
        [JsonProperty("_pp9")]
        public bool updateLastRevised = true;
        [JsonProperty("_pp10")]
        public string FileName = "";
        [JsonProperty("_pp11")]
        public List<PScene> scenes = new List<PScene>();
        [JsonProperty("_pp12")]
        public int officeId = -1;

        /// <summary>
        /// Only this constructor and the one chaining to it set Status to Active. The reader
        /// constructor and the full compact layout set Status from their data. The Minimum layout
        /// leaves it as the base class set it.
        /// </summary>
        public PPresentation()
        {
            this.Status = StatusType.Active;
        }

        public PPresentation(int iId, int iCat, string iTitle)
            : this()
        {
            this.Id = iId;
            this.categoryId = iCat;
            this.title = iTitle;
        }

        /// <summary>
        /// Columns are read in order. After a failure the error is logged and fields read before it
        /// keep their values, so the object can be partly filled.
        /// </summary>
        public PPresentation(SqlDataReader iReader)
        {
            try
            {
                this.Id = Convert.ToInt32(iReader["id"]);
                this.title = iReader["title"].ToString();
                this.description = iReader["description"].ToString();
                this.index = iReader["hashIndex"].ToString();
                this.categoryId = Convert.ToInt32(iReader["pCategory_id"]);
                this.type = (PresentationType)Convert.ToInt16(iReader["tPresentation_id"]);
                this.Status = (StatusType)Convert.ToInt16(iReader["tStatus_id"]);
                this.lastRevised = Convert.ToDateTime(iReader["timeRevision"]);
                this.FileName = iReader["filename"].ToString();
                // The as int? cast gives null for DBNull and for any boxed type other than Int32,
                // and both cases become -1.
                this.officeId = (iReader["off_id"] as int?) ?? -1;
            }
            catch (Exception ex)
            {
                LogDAO.Write("PPresentation.Parse", "BLUE", ex, EventLogEntryType.Error, true);
            }
        }

        public PPresentation(string iXmlString)
        {
            try
            {
                if (iXmlString != "")
                {
                    XmlDocument xDoc = new XmlDocument();
                    xDoc.LoadXml(iXmlString);
                    parseXMLNode(xDoc.DocumentElement);
                }
            }
            catch (Exception ex)
            {
                LogDAO.Write("PPresentation", "BLUE", ex, EventLogEntryType.Error, true);
            }
        }

        public PPresentation(XmlNode iXmlNode)
        {
            parseXMLNode(iXmlNode);
        }

        /// <summary>
        /// Layout example: o='7,3,ab,1,2,9' gives Id 7, categoryId 3, index "ab", status 1, type 2
        /// and officeId 9. With Minimum, o='7,2' gives only Id 7 and type 2.
        /// </summary>
        private void parseXMLNode(XmlNode iNode)
        {
            CompactType compactType = (CompactType)Convert.ToInt32(iNode.Attributes["x"].Value);
            string[] keys = iNode.Attributes["o"].Value.Split(new char[] { ',' });
            Int32.TryParse(keys[0], out Id);

            // Both t and f are optional here. A missing element keeps the field's default of an
            // empty string.
            if (iNode["t"] != null)
                title = System.Web.HttpUtility.HtmlDecode(iNode["t"].InnerText);

            if (iNode["f"] != null)
                FileName = System.Web.HttpUtility.HtmlDecode(iNode["f"].InnerText);

            Int16 t = 0;
            // The Minimum branch reads neither the category nor the scenes, so those fields keep
            // their defaults.
            if (compactType == CompactType.Minimum)
            {
                Int16.TryParse(keys[1], out t);
                this.type = (PresentationType)t;
            }
            else
            {
                Int16 s = 0;
                Int32.TryParse(keys[1], out categoryId);
                this.index = keys[2];
                Int16.TryParse(keys[3], out s);
                Int16.TryParse(keys[4], out t);
                // A five-part o string is accepted and leaves officeId at -1.
                if (keys.Length > 5)
                    Int32.TryParse(keys[5], out officeId);
                this.Status = (StatusType)s;
                this.type = (PresentationType)t;

                // In the full layouts the z element is required. Each child becomes a PScene
                // through its XmlNode constructor.
                XmlNodeList Slides = iNode["z"].ChildNodes;
                foreach (XmlNode Slide in Slides)
                {
                    PScene scene = new PScene(Slide);
                    this.scenes.Add(scene);
                }
            }
        }

        /// <summary>
        /// Title and Value both carry the title. Index is written without encoding.
        /// </summary>
        public override string ToFlashObject()
        {
            var strBldr = new StringBuilder();
            strBldr.Append("<object>");
            try
            {
                strBldr.Append("<property id='Type'><string>PPresentation</string></property>");
                strBldr.Append("<property id='Id'><number>" + this.Id + "</number></property>");
                // Title and FileName are HTML-encoded into the Flash XML so that markup characters
                // in them keep the object well formed.
                strBldr.Append("<property id='Title'><string>" + System.Web.HttpUtility.HtmlEncode(this.title) + "</string></property>");
                strBldr.Append("<property id='CategoryId'><number>" + this.categoryId + "</number></property>");
                strBldr.Append("<property id='Index'><string>" + this.index + "</string></property>");
                strBldr.Append("<property id='Status'><number>" + ((short)this.Status).ToString() + "</number></property>");
                strBldr.Append("<property id='PresentationType'><number>" + ((short)this.type).ToString() + "</number></property>");
                strBldr.Append("<property id='Value'><string>" + System.Web.HttpUtility.HtmlEncode(this.title) + "</string></property>");
                strBldr.Append("<property id='FileName'><string>" + System.Web.HttpUtility.HtmlEncode(this.FileName) + "</string></property>");
                strBldr.Append("<property id='OfficeId'><number>" + this.officeId + "</number></property>");
                
            }
            catch (Exception ex)
            {
                LogDAO.Write("Presentation.ToXmlString", "BLUE", ex, EventLogEntryType.Error, true);
            }
            strBldr.Append("</object>");
            return strBldr.ToString();
        }

        public override string ToXmlString(CompactType iCompactType)
        {
            var strBldr = new StringBuilder();
            try
            {
                // The Minimum branch writes "Id,type" in o, which matches what parseXMLNode reads
                // for that compact type.
                if (iCompactType == CompactType.Minimum)
                {
                    strBldr.Append("<p x='" + ((int)iCompactType).ToString() + "' o='" + this.Id + "," + ((short)this.type) + "'>");
                    strBldr.Append("<t>" + System.Web.HttpUtility.HtmlEncode(this.title) + "</t>");
                    strBldr.Append("<f>" + System.Web.HttpUtility.HtmlEncode(this.FileName) + "</f>");
                    strBldr.Append("</p>");
                }
                else
                {
                    // officeId is always written as the sixth part, so output from this method
                    // always gives the parser all six parts.
                    strBldr.Append("<p x='" + ((int)iCompactType).ToString() + "' o='" + this.Id + "," + categoryId + "," + this.index + "," + ((short)this.Status) + "," + ((short)this.type) + "," + this.officeId + "'>");
                    strBldr.Append("<t>" + System.Web.HttpUtility.HtmlEncode(this.title) + "</t>");
                    strBldr.Append("<f>" + System.Web.HttpUtility.HtmlEncode(this.FileName) + "</f>");
                    strBldr.Append("<z>");
                    foreach (PScene scene in scenes)
                    {
                        strBldr.Append(scene.ToXmlString());
                    }
                    strBldr.Append("</z>");
                    strBldr.Append("</p>");
                }
            }
            catch (Exception ex)
            {
                LogDAO.Write("PPresentation.ToXmlString", "BLUE", ex, EventLogEntryType.Error, true);
            }
            return strBldr.ToString();
        }

        /// <summary>
        /// HtmlEncode is given the int as an object, and for a plain number its text comes back
        /// unchanged. Example: Id 42 gives "{ \"id\":42}" once the trailing comma is removed.
        /// </summary>
        public override string ToJsonString()
        {
            StringBuilder jsonObj = new StringBuilder();
            // Id is written as the full int. Only the id is emitted.
            jsonObj.Append("{ \"id\":" + HttpUtility.HtmlEncode(this.Id) + ",");

            //-- remove last ',' 
            int lastChar = jsonObj.ToString().LastIndexOf(',');
            if (lastChar >= 0) jsonObj.Remove(lastChar, 1);

            jsonObj.Append("}");
            return jsonObj.ToString();
        }

        public override string ToString()
        {
            return this.title;
        }

        /// <summary>
        /// Decided only by Id, without looking at type. Example: 5000 is custom and 4999 is not.
        /// </summary>
        public bool IsCustom()
        {
            return this.Id > 4999;
        }

        ~PPresentation()
        {
            this.title = null;
            this.FileName = null;
            this.description = null;
            this.index = null;
            this.scenes.Clear();
            this.scenes = null;
        }

        /// <summary>
        /// A leaf entry for the category tree built by PCategory.ToFlashString. It writes only id
        /// and label.
        /// </summary>
        public string ToFlashString()
        {
            var strBldr = new StringBuilder();
            strBldr.Append("<item id='" + this.Id.ToString() + "' label='" + System.Security.SecurityElement.Escape(this.title) + "' last='1' />");
            return strBldr.ToString();
        }


        /// <summary>
        /// Writes only id and title. When getPresFromXML reads this back, type stays Custom and no
        /// scenes are found.
        /// </summary>
        public StringBuilder toXMLString()
        {
            var node = new StringBuilder();

            node.Append("<presentation id='" + this.Id.ToString() + "' title='" + System.Security.SecurityElement.Escape(this.title) + "'>");

            node.Append("</presentation>");

            return node;
        }

        /// <summary>
        /// Attributes are read by position: id, then title, then an optional type. Errors are
        /// logged and the presentation built so far is returned.
        /// </summary>
        public static PPresentation getPresFromXML(XmlNode iNode, bool iGetScenes)
        {
            var pres = new PPresentation();
            try
            {
                XmlAttributeCollection atts = iNode.Attributes;
                pres.Id = Convert.ToInt32(atts[0].InnerText);
                pres.title = atts[1].InnerText;
                if (atts.Count >= 3)
                    pres.type = (PresentationType)Convert.ToInt32(atts[2].InnerText);

                if (iGetScenes == true)
                {
                    // Every child node is taken as a scene in the form PScene.getSceneFromXML
                    // reads.
                    XmlNodeList scenes = iNode.ChildNodes;
                    for (int i = 0; i < scenes.Count; i++)
                    {
                        PScene scene = PScene.getSceneFromXML(scenes[i]);
                        pres.scenes.Add(scene);
                    }
                }
            }
            catch (Exception ex)
            {
                LogDAO.Write("PPresentation.getPresFromXML", "BLUE", ex, EventLogEntryType.Error, true);
            }

            return pres;
        }
        /// <summary>
        /// The &amp; in the title is replaced with "and" before escaping, the same way the category
        /// simple form does it.
        /// </summary>
        public string ToSimpleXmlString()
        {
            StringBuilder strBldr = new StringBuilder();
            strBldr.Append("<prz id='" + Id.ToString() + "' t='p' v='" + System.Security.SecurityElement.Escape((title ?? "").Replace("&", "and")) + "' />");
            return strBldr.ToString();
        }
    }
}
