/*
 * Caches text entries loaded from ServerTxt_5.xml in FilePaths.XMLDir, with one ServerTextNode for
 * each child of the root element, kept in file order. GetNode reloads the file when nothing has
 * been loaded yet, or when more than a day has passed since the last load, and then returns the
 * entry by position. The document and the node list are static, so every caller shares one copy.
 * EvaluateTokens then fills placeholder tokens in a chosen string.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace BLUE.Global.Abstract
{
    public static class ServerText
    {
        private static int ServerArraySize = 2500;

        private static XmlDocument ServerTextXml = null;
        private static DateTime LastUpdate = DateTime.MinValue;

        private static TimeSpan RefreshPeriod = TimeSpan.FromDays(1.0);

        static List<ServerTextNode> ServerTextNodes = new List<ServerTextNode>();

        public static ServerTextNode GetNode(int iNodeIndex)
        {
            if (ServerTextXml == null || DateTime.Now - LastUpdate > RefreshPeriod)
            {
                GetServerText();
            }
            if(iNodeIndex >= 0 && ServerTextNodes.Count > iNodeIndex)
            {
                return ServerTextNodes[iNodeIndex];
            }
            // An out-of-range index gets a node built from an empty XmlDocument, whose GetSubject
            // and GetContent return "".
            return new ServerTextNode(new XmlDocument());
        }

        public static void GetServerText()
        {
            // The list is replaced before loading, so a failed load leaves it empty and
            // ServerTextXml null. Because of that, the next GetNode call tries again instead of
            // waiting a day.
            ServerTextXml = null;
            ServerTextNodes = new List<ServerTextNode>();
            try
            {
                string path = FilePaths.XMLDir + "ServerTxt_5.xml";
                string[] strArray = new string[ServerArraySize];
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.Load(path);
                XmlNodeList childNodes = xmlDocument.DocumentElement.ChildNodes;
                for (int i = 0; i < childNodes.Count; i++)
                {
                    ServerTextNode servertextnode = new ServerTextNode(childNodes[i]);
                    ServerTextNodes.Add(servertextnode);
                }
                ServerTextXml = xmlDocument;
            }
            catch (Exception ex)
            {
            }
            LastUpdate = DateTime.Now;
        }

        public static string EvaluateTokens(
          string iStringWithTokens,
          string iMessage,
          string iLink,
          string iProviderName,
          string strHandle,
          string iOffName)
        {
            // %F% uses the provider name, and falls back to iOffName when the provider name is
            // null or empty.
            string str = !string.IsNullOrEmpty(iProviderName) ? iProviderName : iOffName;
            // The replacements run one after another, so token text inside an inserted value is
            // also replaced; for example, a message containing %L% gets the link. A null
            // iStringWithTokens throws.
            return iStringWithTokens.Replace("%N%", Environment.NewLine).Replace("%M%", iMessage).Replace("%L%", iLink).Replace("%F%", str).Replace("%H%", strHandle).Replace("%O%", iOffName).Replace("%LT%", "<");
        }
    }
}
