/*
 * A category holds child categories and presentations, so one category can be the root of a whole
 * tree. The tree is read from and written to several XML shapes. The compact form carries Id,
 * ParentId and index in the o attribute, the title in t, the file name in fn, subcategories in sz
 * and presentations in pz. Reading and writing both recurse into children, so a whole tree goes
 * through one call. getCatFromXML reads, by position, the item shape that toXMLString writes.
 * ToSimpleXmlString and ToFlashString produce one-way forms. JSON uses the short names given by
 * JsonProperty.
 */
using BLUE.Global.Abstract;
using BLUE.Global.DAO;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;

using Newtonsoft.Json;

using BLUE.Abstract.Generic;

using System.Web;

namespace BLUE.Abstract.ChairSide
{
    /// <summary>
    /// Id comes from FlashClassBase and is a field, because parseXMLNode passes it as an out
    /// argument.
    /// </summary>
    public sealed class PCategory : FlashClassBase
    {
        /// <summary>
        /// This is the third part of the o attribute. It is kept as a string and never parsed.
        /// </summary>
        [JsonProperty("_pc3")]
        public string index = "";
        [JsonProperty("_pc1")]
        public int ParentId;
        [JsonProperty("_pc2")]
        public string Title;
        [JsonProperty("_pc4")]
        public bool isCustom;
        /// <summary>
        /// The list starts empty so that parseXMLNode and getCatFromXML can Add to it without a
        /// null check.
        /// </summary>
        [JsonProperty("_pc5")]
        public List<PCategory> subCats = new List<PCategory>();
        [JsonProperty("_pc6")]
        public List<PPresentation> presentations = new List<PPresentation>();
        [JsonProperty("_pc7")]
        public string FileName;
        /// <summary>
        /// Used by JSON deserialization and by getCatFromXML, which fill the fields afterwards.
        /// </summary>
        public PCategory()
        {
        }

        /// <summary>
        /// An empty string leaves every field at its default. A parse error is logged and
        /// swallowed, so fields set before the error keep their values.
        /// </summary>
        public PCategory(string iXmlString)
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
                LogDAO.Write("PCategory", "BLUE", ex, EventLogEntryType.Error, true);
            }
        }

        /// <summary>
        /// This constructor has no try/catch. An error in a nested child travels up through each
        /// parent's parseXMLNode to whoever started the parse.
        /// </summary>
        public PCategory(XmlNode iXmlNode)
        {
            parseXMLNode(iXmlNode);
        }

        private void parseXMLNode(XmlNode iNode)
        {
            // The x attribute must be present and numeric, or this line throws.
            CompactType compactType = (CompactType)Convert.ToInt32(iNode.Attributes["x"].Value);
            // The o attribute needs at least three comma-separated parts. Example: o='12,3,abc'
            // gives Id 12, ParentId 3 and index "abc". A part that is not a number leaves 0
            // through TryParse.
            string[] keys = iNode.Attributes["o"].Value.Split(new char[] { ',' });

            Int32.TryParse(keys[0], out Id);
            Int32.TryParse(keys[1], out ParentId);
            index = keys[2];

            // The t element is required. The fn element is optional and falls back to an empty
            // string.
            Title = System.Web.HttpUtility.HtmlDecode(iNode["t"].InnerText); 
            FileName = iNode["fn"] != null ? System.Web.HttpUtility.HtmlDecode(iNode["fn"].InnerText) : string.Empty;

            // The sz and pz elements must both exist, even when empty. Each child builds itself
            // through the XmlNode constructor, so the object tree follows the XML nesting.
            XmlNodeList cats = iNode["sz"].ChildNodes;
            foreach (XmlNode cat in cats)
            {
                PCategory subCat = new PCategory(cat);
                this.subCats.Add(subCat);
            }
            XmlNodeList pres = iNode["pz"].ChildNodes;
            foreach (XmlNode pre in pres)
            {
                PPresentation pres1 = new PPresentation(pre);
                this.presentations.Add(pres1);
            }
        }

        /// <summary>
        /// Children are written through their parameterless ToXmlString overload, so the compact
        /// type they use comes from that overload and not from iCompactType.
        /// </summary>
        public override string ToXmlString(CompactType iCompactType)
        {
            var strBldr = new StringBuilder();
            try
            {
                // index is appended without encoding. Because the parser splits o on commas, index
                // round-trips only if it holds no comma or quote.
                strBldr.Append("<cy x='" + ((int)iCompactType).ToString() + "' o='" + Id.ToString() + "," + ParentId.ToString() + "," + index + "'>");
                strBldr.Append("<t>" + System.Web.HttpUtility.HtmlEncode(Title) + "</t>");
                // fn is written even when empty, so a later parse finds it and sets FileName to an
                // empty string.
                strBldr.Append("<fn>" + System.Web.HttpUtility.HtmlEncode(FileName) + "</fn>");

                strBldr.Append("<sz>");
                foreach (PCategory cat in subCats)
                {
                    strBldr.Append(cat.ToXmlString());
                }
                strBldr.Append("</sz>");

                strBldr.Append("<pz>");
                foreach (PPresentation pres in presentations)
                {
                    strBldr.Append(pres.ToXmlString());
                }
                strBldr.Append("</pz>");
                strBldr.Append("</cy>");
            }
            catch (Exception ex)
            {
                // After an exception, the text built so far is returned and may be missing its
                // closing tags.
                LogDAO.Write("PCategory.ToXmlString", "BLUE", ex, EventLogEntryType.Error, true);
            }

            return strBldr.ToString();
        }

        public override string ToString()
        {
            return this.Title;
        }

        ~PCategory()
        {
            Title = null;
            index = null;
            subCats.Clear();
            subCats = null;
            presentations.Clear();
            presentations = null;
            FileName = null;
        }

        /// <summary>
        /// Convert to simple Xml
        /// </summary>
        /// <returns>converted Xml</returns>
        public string ToSimpleXmlString()
        {
            var strBldr = new StringBuilder();
            // Title and FileName have every "&" turned into "and" and are then escaped; children do
            // the same for their own text, so such text does not round-trip.
            strBldr.Append("<m id='" + Id.ToString() + "' t='c' v='" + System.Security.SecurityElement.Escape((Title ?? "").Replace("&", "and")) + "' fn='" + System.Security.SecurityElement.Escape((FileName ?? "").Replace("&", "and")) + "'>");
            // If a child throws, the error is logged and the closing </m> is still appended after
            // it.
            try
            {
                foreach (PCategory cat in subCats)
                {
                    strBldr.Append(cat.ToSimpleXmlString());
                }

                foreach (PPresentation pres in presentations)
                {
                    strBldr.Append(pres.ToSimpleXmlString());
                }
            }
            catch (Exception ex)
            {
                LogDAO.Write("PCategory.ToSimpleXmlString", "BLUE", ex, EventLogEntryType.Error, true);
            }
            strBldr.Append("</m>");

            return strBldr.ToString();
        }


        /// <summary>
        /// In this tree format categories carry last='0' and presentations carry last='1', which
        /// marks the leaves.
        /// </summary>
        public string ToFlashString()
        {
            StringBuilder framesFromCategories = new StringBuilder();

            framesFromCategories.Append("<item id='" + this.Id.ToString() + "' label='" + System.Security.SecurityElement.Escape(this.Title) + "' last='0' filename='" + System.Security.SecurityElement.Escape(FileName) + "'>");

            if (this.subCats != null)
            {
                for (int i = 0; i < this.subCats.Count; i++)
                {
                    framesFromCategories.Append(this.subCats[i].ToFlashString());
                }
            }

            if (this.presentations != null)
            {
                for (int j = 0; j < this.presentations.Count; j++)
                {
                    framesFromCategories.Append(this.presentations[j].ToFlashString());
                }
            }

            framesFromCategories.Append("</item>");

            return framesFromCategories.ToString();
        }


        /// <summary>
        /// Returns the builder rather than a string so that recursive calls append without copying.
        /// Attribute values of this node are escaped.
        /// </summary>
        public StringBuilder toXMLString()
        {
            var node = new StringBuilder();

            node.Append("<item id='" + this.Id.ToString() + "' title='" + System.Security.SecurityElement.Escape(this.Title) + "' filename='" + System.Security.SecurityElement.Escape(FileName) + "'>");

            node.Append("<subCats>");

            // Each child returns a StringBuilder, which is appended directly.
            for (int i = 0; i < this.subCats.Count; i++)
            {
                node.Append(this.subCats[i].toXMLString());
            }

            node.Append("</subCats>");

            node.Append("<presentations>");

            for (int j = 0; j < this.presentations.Count; j++)
            {
                node.Append(this.presentations[j].toXMLString());
            }

            node.Append("</presentations>");

            node.Append("</item>");

            return node;
        }


        /// <summary>
        /// Reads the shape written by toXMLString by position. It needs id, title and filename as
        /// the first three attributes, subCats as child node 0 and presentations as child node 1.
        /// There is no try/catch, so a missing part throws to the caller.
        /// </summary>
        public static PCategory getCatFromXML(XmlNode iNode, bool iGetPresentations, bool iGetScenes)
        {
            var cat = new PCategory();
            XmlAttributeCollection atts = iNode.Attributes;
            cat.Id = Convert.ToInt32(atts[0].InnerText);
            cat.Title = atts[1].InnerText;
            cat.FileName = atts[2].InnerText;

            // Both lists are fetched by index before any recursion, so a node with fewer than two
            // children throws even when presentations are not requested.
            XmlNodeList Childs = iNode.ChildNodes[0].ChildNodes;
            XmlNodeList Presentations = iNode.ChildNodes[1].ChildNodes;

            for (int i = 0; i < Childs.Count; i++)
            {
                PCategory cat1 = PCategory.getCatFromXML(Childs[i], iGetPresentations, iGetScenes);
                cat.subCats.Add(cat1);
            }
            // When iGetPresentations is false, subcategories are still read in full and only
            // presentations are skipped. iGetScenes is passed down unchanged.
            if (iGetPresentations == true)
            {
                for (int i = 0; i < Presentations.Count; i++)
                {
                    PPresentation pres = PPresentation.getPresFromXML(Presentations[i], iGetScenes);
                    cat.presentations.Add(pres);
                }
            }
            return cat;
        }
    }
}
