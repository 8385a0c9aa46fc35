/*
 * Case and Template load from XML nodes and serialize to JSON under short names. A Case reads its
 * id, an optional title and one Template for each child of its temps element. ToXmlString writes
 * back only the id and title.
 */
using BLUE.Web.Abstract;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Xml;
using BLUE.Web.Abstract;

namespace BLUE.Web.Abstract
{
    public class Case
    {
        [JsonProperty("_c1")]
        public int Id;
        [JsonProperty("_c2")]
        public string Title = "";
        [JsonProperty("_c3")]
        public List<Template> Templates;
        
        public Case()
        {
        }

        public Case(XmlNode iNode)
        {
            // A missing id attribute throws; text that is not a number leaves Id at 0.
            int.TryParse(iNode.Attributes["id"].Value, out this.Id);
            
            if (iNode.Attributes["title"] != null)
            {
                this.Title = iNode.Attributes["title"].Value;
            }

            // A temps child element is required, and each of its child nodes becomes one Template.
            this.Templates = new List<Template>();
            foreach (XmlNode item in iNode["temps"].ChildNodes)
            {
                this.Templates.Add(new Template(item));
            }
        }

        public string ToXmlString()
        {
            XmlDocument _XD = new XmlDocument();
            // Produces a single empty element: Id 5 and title "Intro" give <tmp id="5"
            // title="Intro" />, and Templates are not written.
            XmlElement _Root = _XD.CreateElement("tmp");
            _Root.SetAttribute("id", this.Id.ToString());
            _Root.SetAttribute("title", this.Title);
            
            _XD.AppendChild(_Root);
            return _XD.InnerXml;
        }
    }

    public class Template
    {
        [JsonProperty("_t1")]
        public string Id;
        [JsonProperty("_t2")]
        public string Type;
        [JsonProperty("_t3")]
        public string Title;
        
        public Template()
        {
        }

        public Template(XmlNode iNode)
        {
            // All three attributes are required and have no defaults; a missing one throws.
            this.Id = iNode.Attributes["id"].Value;
            this.Type = iNode.Attributes["type"].Value;
            this.Title = iNode.Attributes["title"].Value;
        }
    }
}
