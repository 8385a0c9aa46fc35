/*
 * A scene is one numbered page of a presentation. It has a screen rectangle, a wait time and a
 * list of media items. The compact o attribute has two layouts. Minimum holds "Id,0,sceneNum".
 * Medium and Maximum hold "Id,presentationId,sceneNum,secWait,isTemplate,toBeDeleted" and add v
 * (the rectangle), t (the title) and z (the media items). f is optional in both. visualData packs
 * x, y, width and height into one comma string, and that string is what JSON and the compact XML
 * carry. Scene numbers are stored from 0 and shown from 1.
 */
using BLUE.Global.Abstract;
using BLUE.Global.DAO;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Xml;

using BLUE.Abstract.Generic;

using Newtonsoft.Json;
using System.Web;

namespace BLUE.Abstract.ChairSide
{
    public sealed class PScene : FlashClassBase
    {
        [JsonProperty("_ps2")]
        public short sceneNum;
        [JsonProperty("_ps1")]
        public int presentationId;
        [JsonProperty("_ps3")]
        public short secWait;
        [JsonProperty("_ps4")]
        public string Filename = string.Empty;
        /// <summary>
        /// x, y, width and height have no JSON names of their own. They are saved and restored
        /// through visualData.
        /// </summary>
        public int x;
        public int y;
        public int width = 900;
        public int height = 525;
        [JsonProperty("_ps5")]
        public string visualData
        {
            // With the defaults this gives "0,0,900,525".
            get { return x.ToString() + "," + y.ToString() + "," + width.ToString() + "," + height.ToString(); }
            set
            {
                try
                {
                    string[] items = value.Split(new char[] { ',' }); 
                    // A value with fewer than four parts is ignored. A part that is not a number
                    // throws, and the error is logged. Fields assigned before the failure keep
                    // their new values, so "10,20,abc,5" sets x and y but leaves width and height
                    // unchanged.
                    if (items.Length >= 4)
                    {
                        this.x = Convert.ToInt32(items[0]);
                        this.y = Convert.ToInt32(items[1]);
                        this.width = Convert.ToInt32(items[2]);
                        this.height = Convert.ToInt32(items[3]);
                    }
                }
                catch (Exception ex)
                {
                    LogDAO.Write("PScene.visualData", "BLUE", ex, EventLogEntryType.Error, true);
                }
            }
        }
        [JsonProperty("_ps6")]
        public List<MediaItem> MediaItems = new List<MediaItem>();
        [JsonProperty("_ps7")]
        public bool isTemplate;
        [JsonProperty("_ps8")]
        public string title = "NA";
        [JsonProperty("_ps9")]
        public bool toBeDeleted;

        /// <summary>
        /// Each child node is read as a media item. The scene's own attributes are not read, so Id,
        /// number and size keep their defaults.
        /// </summary>
        public static PScene getSceneFromXML(XmlNode iNode)
        {
            var scene = new PScene();
            try
            {
                XmlNodeList items = iNode.ChildNodes;

           
                for (int i = 0; i < items.Count; i++)
                {
                    MediaItem item = MediaItem.getMediaItemFromXML(items[i]);
                    scene.MediaItems.Add(item);
                }
            }
            catch (Exception ex)
            {
                LogDAO.Write("PScene - getSceneFromXML", "BLUE", ex, EventLogEntryType.Error, true);
            }
            return scene;
        }

        public PScene() : base() { }

        public PScene(int id, int presentationId, short sceneNum)
        {
            this.Id = id;
            this.presentationId = presentationId;
            this.sceneNum = sceneNum;
        }
        public PScene(string iXmlString) : base()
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
                LogDAO.Write("PScene.FromXMLString", "BLUE", ex, EventLogEntryType.Error, true);
            }
        }

        public PScene(XmlNode iNode)
        {
            parseXMLNode(iNode);
        }

        /// <summary>
        /// keys[2] is read for every compact type, because the Minimum layout writes 0 as a
        /// placeholder in part 1. A compact type other than Medium or Maximum reads only Id,
        /// sceneNum and Filename.
        /// </summary>
        public void parseXMLNode(XmlNode iNode)
        {
            CompactType compactType = (CompactType)Convert.ToInt32(iNode.Attributes["x"].Value);
            string[] keys = iNode.Attributes["o"].Value.Split(new char[] { ',' });
            Int32.TryParse(keys[0], out Id);
            Int16.TryParse(keys[2], out sceneNum);

            if (iNode["f"] != null)
                Filename = iNode["f"].InnerText;

            if (compactType == CompactType.Medium || compactType == CompactType.Maximum)
            {
                Int32.TryParse(keys[1], out presentationId);
                Int16.TryParse(keys[3], out secWait);
                // Only the text "1" gives true. Anything else, including "true", gives false.
                isTemplate = (keys[4] == "1");
                toBeDeleted = (keys[5] == "1");

                // In these layouts v, t and z are required and a missing one throws. Media items
                // are built one by one from the z children.
                this.visualData = iNode["v"].InnerText;
                this.title = System.Web.HttpUtility.HtmlDecode(iNode["t"].InnerText);

                foreach (XmlNode item in iNode["z"].ChildNodes)
                {
                    this.MediaItems.Add(new MediaItem(item));
                }
            }
        }

        public override string ToFlashObject()
        {
            var strBldr = new StringBuilder();
            strBldr.Append("<object>");
            try
            {
                strBldr.Append("<property id='Type'><string>PScene</string></property>");
                strBldr.Append("<property id='Id'><number>" + this.Id.ToString() + "</number></property>");
                strBldr.Append("<property id='PresentationId'><number>" + this.presentationId + "</number></property>");
                strBldr.Append("<property id='Title'><string>" + System.Web.HttpUtility.HtmlEncode(this.title) + "</string></property>");
                strBldr.Append("<property id='SceneNum'><number>" + this.sceneNum + "</number></property>");
                // Shown from 1. Example: sceneNum 0 gives "#1".
                strBldr.Append("<property id='Value'><string>#" + (this.sceneNum + 1).ToString() + "</string></property>");
            }
            catch (Exception ex)
            {
                LogDAO.Write("Scene.ToXmlString", "BLUE", ex, EventLogEntryType.Error, true);
            }
            strBldr.Append("</object>");
            return strBldr.ToString();
        }

        public override string ToXmlString(CompactType iCompactType)
        {
            var strBldr = new StringBuilder();
            try
            {
                if (iCompactType == CompactType.Minimum)
                {
                    strBldr.Append("<s x='" + ((int)iCompactType).ToString() + "' o='" + this.Id + ",0," + this.sceneNum + "'>");
                    // f is written only when Filename is non-empty. On read, a missing f leaves
                    // Filename empty, so the two cases match.
                    if (Filename != null && Filename.Length > 0)
                        strBldr.Append("<f>" + System.Web.HttpUtility.HtmlEncode(this.Filename) + "</f>");
                    strBldr.Append("</s>");
                }
                else
                {
                    // The flags are written as 1 or 0, which is the form parseXMLNode compares
                    // against "1".
                    strBldr.Append("<s x='" + ((int)iCompactType).ToString() + "' o='" + this.Id + "," + this.presentationId + "," + this.sceneNum + "," + this.secWait + "," + ((isTemplate) ? (1) : (0)) + "," + ((toBeDeleted) ? (1) : (0)) + "'>");
                    strBldr.Append("<v>" + this.visualData + "</v>");
                    strBldr.Append("<t>" + System.Web.HttpUtility.HtmlEncode(this.title) + "</t>");
                    if (Filename != null && Filename.Length > 0)
                        strBldr.Append("<f>" + System.Web.HttpUtility.HtmlEncode(this.Filename) + "</f>");
                    strBldr.Append("<z>");
                    foreach (MediaItem mItem in MediaItems)
                    {
                        strBldr.Append(mItem.ToXmlString());
                    }
                    strBldr.Append("</z>");
                    strBldr.Append("</s>");
                }
            }
            catch (Exception ex)
            {
                LogDAO.Write("PScene.ToXmlString", "BLUE", ex, EventLogEntryType.Error, true);
            }
            return strBldr.ToString();
        }

        /// <summary>
        /// Uses the same 1-based label as the Value property of the Flash object.
        /// </summary>
        public override string ToString()
        {
            return "#" + (this.sceneNum + 1).ToString();
        }

        ~PScene()
        {
            MediaItems.Clear();
            MediaItems = null;
            title = null;
        }

        public StringBuilder toXMLString()
        {
            var node = new StringBuilder();

            // Every attribute here is numeric, so no escaping is needed.
            node.Append("<scene id='" + this.Id.ToString() + "' secWait='" + this.secWait.ToString() + "' width='" + this.width.ToString() + "' height='" + this.height.ToString() + "'>");

            node.Append("<MediaItems>");

            for (int i = 0; i < MediaItems.Count; i++)
            {
            }

            node.Append("</MediaItems>");


            node.Append("</scene>");
            return node;
        }
    }
}
