/*
 * Wraps one XML element from the server text file. The element name becomes IdString, and its
 * children are sorted into subject and content lists by the first letter of their names, keeping
 * document order. Both getters return an empty string for any index outside their list.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Xml;

namespace BLUE.Global.Abstract
{
    public class ServerTextNode
    {
        [JsonProperty("_stn1")]
        public string IdString = "";

        List<string> SubjectStrings = new List<string>();
        List<string> ContentStrings = new List<string>();

        public ServerTextNode(XmlNode iNode)
        {
            IdString = iNode.Name;
            foreach (XmlNode node in iNode.ChildNodes) 
            {
                // The "c" prefix is checked first, and children starting with neither letter are
                // ignored. The check is case-sensitive.
                if (node.Name.StartsWith("c"))
                {
                    ContentStrings.Add(node.InnerText);
                }
                else if (node.Name.StartsWith("s"))
                {
                    SubjectStrings.Add(node.InnerText);
                }
            }
        }

        public string GetSubject(int iIndex)
        {
            if(SubjectStrings.Count > iIndex && iIndex >= 0)
            {
                return SubjectStrings[iIndex];
            }
            return "";
        }

        public string GetContent(int iIndex)
        {
            if (ContentStrings.Count > iIndex && iIndex >= 0)
            {
                return ContentStrings[iIndex];
            }
            return "";
        }
    }
}
