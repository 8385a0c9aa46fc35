/*
 * Holds one anesthetic record with its list of AnestheticItem entries, and converts it to and from
 * a SQL row, two XML shapes and plain text. The reader constructor fills only the header fields.
 * Both XML paths also rebuild the item list by passing each child node to AnestheticItem.
 * ToXmlString writes the compact shape that the Compact branch of parseXMLNode reads back, and
 * ToFlashObject writes the property shape that the other branch reads, so a change to either
 * writer needs the matching change in the parser. ToDescription renders the items one per line.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;
using System.Xml;
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using System.Web;
using Newtonsoft.Json;

namespace BLUE.Abstract.Briefcase
{
    public class Anesthetics: FlashClassBase
    {
        #region Properties

        /// <summary>
        /// The -1 defaults mark ids that no source has set. A field that TryParse fails to read
        /// during XML parsing ends up 0, not -1.
        /// </summary>
        [JsonProperty("_ac1")] public int                 ClientId = -1;
        [JsonProperty("_ac2")] public int                 UserId = -1;
        [JsonProperty("_ac3")] public string              UserFullName = "";
        [JsonProperty("_ac4")] public int                 OrgId = -1;
        [JsonProperty("_ac5")] public string              ObjData = "";
        [JsonProperty("_ac6")] public DateTime            Timestamp = DateTime.Now;
        /// <summary>
        /// Only the XML constructors fill this list; the SqlDataReader constructor leaves it empty.
        /// </summary>
        [JsonProperty("_ac7")] public List<AnestheticItem> AnestheticItems = new List<AnestheticItem>();

        #endregion

        #region Constructors

        public Anesthetics()
        {
            this.Status = StatusType.Active;
        }

        /// <summary>
        /// Columns are read in order. If one is missing or cannot be converted, the exception is
        /// logged and swallowed, so fields before the failing column are set and the rest keep
        /// their defaults.
        /// </summary>
        public Anesthetics(SqlDataReader iReader)
        {
            try
            {
                this.Id = Convert.ToInt32(iReader["id"]);
                this.ClientId = Convert.ToInt32(iReader["client_id"]);
                this.UserId = Convert.ToInt32(iReader["user_id"]);
                // The stored name is whatever Tools.GetFullName returns for the column, not the
                // raw column text.
                this.UserFullName = Tools.GetFullName(iReader["user_name"].ToString());
                this.OrgId = Convert.ToInt32(iReader["org_id"]);
                this.ObjData = iReader["objData"].ToString();
                this.Timestamp = Convert.ToDateTime(iReader["ttimestamp"]);
                this.Status = (StatusType)Convert.ToInt32(iReader["status"]);
            }
            catch (Exception ex)
            {
                LogDAO.Write("Anesthetics.Parse", "BLUE", ex);
            }
        }

        /// <summary>
        /// An empty string skips parsing and leaves the defaults. Malformed XML, or an exception
        /// inside parseXMLNode, is logged instead of reaching the caller.
        /// </summary>
        public Anesthetics(string iXmlString, XmlStringTypes iType = XmlStringTypes.Compact)
        {
            try
            {
                if (iXmlString != "")
                {
                    XmlDocument mXmlDocument = new XmlDocument();
                    mXmlDocument.LoadXml(iXmlString);
                    parseXMLNode(mXmlDocument.DocumentElement, iType);
                }
            }
            catch (Exception ex)
            {
                LogDAO.Write("Anesthetics", "BLUE", ex);
            }
        }

        /// <summary>
        /// There is no try/catch here, so a parse error from parseXMLNode reaches the caller.
        /// </summary>
        public Anesthetics(XmlNode iXmlNode, XmlStringTypes iType = XmlStringTypes.Compact)
        {
            parseXMLNode(iXmlNode, iType);
        }

        #endregion


        #region Methods

        /// <summary>
        /// With Compact, the "o" attribute and the child elements u, d and z are read. With any
        /// other type, property nodes are walked and keyed by their "id" attribute. New items are
        /// appended to AnestheticItems, which the constructors supply empty.
        /// </summary>
        private void parseXMLNode(XmlNode iNode, XmlStringTypes iType)
        {
            if (iType == XmlStringTypes.Compact)
            {
                // The order is Id, ClientId, UserId, OrgId, ticks, Status. Fewer than six pieces
                // makes the indexing below throw. Example: o='12,3,4,5,T,1' gives Id 12, ClientId
                // 3, UserId 4, OrgId 5, Timestamp from ticks T, and Status 1.
                string[] a = iNode.Attributes["o"].Value.Split(new char[] { ',' });
                int xC = Convert.ToInt32(iNode.Attributes["x"].Value);

                int.TryParse(a[0], out this.Id);
                int.TryParse(a[1], out this.ClientId);
                int.TryParse(a[2], out this.UserId);
                int.TryParse(a[3], out this.OrgId);
                long time;
                long.TryParse(a[4], out time);
                
                int st;
                int.TryParse(a[5], out st);
                // The timestamp travels as DateTime ticks, the same number ToXmlString writes.
                this.Timestamp = new DateTime(time);
                this.Status = (StatusType)st;

                UserFullName = HttpUtility.HtmlDecode(iNode["u"].InnerText);
                ObjData = HttpUtility.HtmlDecode(iNode["d"].InnerText);

                foreach (XmlNode xItem in iNode["z"].ChildNodes)
                {
                    var mAnestheticItem = new AnestheticItem(xItem, iType);
                    this.AnestheticItems.Add(mAnestheticItem);
                }

            }
            else
            {
                // This branch matches the layout ToFlashObject writes. The "Type" property and any
                // unknown id fall through the switch without changing anything.
                foreach (XmlNode xNode in iNode.ChildNodes)
                {
                    string id = xNode.Attributes["id"].Value;

                    switch (id)
                    {
                        case "Id":
                            int.TryParse(xNode.InnerText, out this.Id);
                            break;

                        case "ClientId":
                            int.TryParse(xNode.InnerText, out this.ClientId);
                            break;

                        case "UserId":
                            int.TryParse(xNode.InnerText, out this.UserId);
                            break;

                        case "OrgId":
                            int.TryParse(xNode.InnerText, out this.OrgId);
                            break;

                        case "Timestamp":
                            // Unlike the TryParse cases, Convert throws on bad text, and only the
                            // string constructor catches that.
                            this.Timestamp = new DateTime(Convert.ToInt64(xNode.InnerText));
                            break;

                        case "Status":
                            this.Status = (StatusType)Convert.ToInt32(xNode.InnerText);
                            break;

                        case "UserFullName":
                            UserFullName = HttpUtility.HtmlDecode(xNode.InnerText);
                            break;

                        case "ObjData":
                            ObjData = HttpUtility.HtmlDecode(xNode.InnerText);
                            break;
                            

                        case "AnestheticItems":
                            // xNode.FirstChild is the array element. Each of its children is an
                            // indexed property whose first child is the item's own object node.
                            foreach (XmlNode xItem in xNode.FirstChild.ChildNodes)
                            {
                                var mAnestheticItem = new AnestheticItem(xItem.FirstChild, iType);
                                this.AnestheticItems.Add(mAnestheticItem);
                            }
                            break;

                    }
                }
            }
        }

        public override string ToXmlString(CompactType iCompactType)
        {
            StringBuilder sb = new StringBuilder();
            try
            {
                // The field order in "o" must match the indices in parseXMLNode. Status is written
                // as Int16 and read back as int, and "x" records iCompactType even though the
                // content written here is the same at every level.
                sb.Append("<an x='" + ((int)iCompactType).ToString() + "' o='" + this.Id.ToString() + "," + this.ClientId.ToString() + "," + this.UserId.ToString() + "," + this.OrgId.ToString() + "," + this.Timestamp.Ticks.ToString() + "," + ((Int16)this.Status).ToString() + "'>");

                // HtmlEncode stops markup characters in the name or data from breaking the
                // hand-built XML; the parser reverses it with HtmlDecode.
                sb.Append("<u>" + HttpUtility.HtmlEncode(this.UserFullName) + "</u>");
                sb.Append("<d>" + HttpUtility.HtmlEncode(this.ObjData) + "</d>");

                sb.Append("<z>");
                foreach (AnestheticItem xItem in this.AnestheticItems)
                {
                    // Each item is written by its own ToXmlString, called without iCompactType.
                    sb.Append(xItem.ToXmlString());
                }
                sb.Append("</z>");

                sb.Append("</an>");
                
            }
            catch (Exception ex)
            {
                LogDAO.Write("Anesthetics.ToXmlString", "BLUE", ex);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Each item is wrapped in a property whose id is its zero-based index inside an array.
        /// This is the nesting that the non-compact branch of parseXMLNode takes apart with
        /// FirstChild.
        /// </summary>
        public override string ToFlashObject()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<object>");
            sb.Append("<property id='Type'><string>Anesthetics</string></property>");
            sb.Append("<property id='Id'><number>" + this.Id.ToString() + "</number></property>");
            sb.Append("<property id='ClientId'><number>" + this.ClientId.ToString() + "</number></property>");
            sb.Append("<property id='UserId'><number>" + this.UserId.ToString() + "</number></property>");
            sb.Append("<property id='OrgId'><number>" + this.OrgId.ToString() + "</number></property>");
            sb.Append("<property id='Timestamp'><number>" + this.Timestamp.Ticks.ToString() + "</number></property>");
            sb.Append("<property id='Status'><number>" + ((Int16)this.Status).ToString() + "</number></property>");

            sb.Append("<property id='UserFullName'><string>" + HttpUtility.HtmlEncode(this.UserFullName) + "</string></property>");
            sb.Append("<property id='ObjData'><string>" + HttpUtility.HtmlEncode(this.ObjData) + "</string></property>");

            sb.Append("<property id='AnestheticItems'><array>");
            int i = 0;
            foreach (AnestheticItem xItem in this.AnestheticItems)
            {
                sb.Append("<property id='" + i.ToString() + "'>");
                sb.Append(xItem.ToFlashObject());
                sb.Append("</property>");
                i++;
            }
            sb.Append("</array></property>");

            sb.Append("</object>");

            return sb.ToString();
        }

        public override string ToString()
        {
            return ToDescription(this);
        }

        /// <summary>
        /// An item is flagged when its Product1 or Product2 id differs from the previous item's,
        /// and the flags go to AnestheticItem.ToDescription. The trackers start at 0, so the first
        /// item is flagged unless its id is 0. Example: Product1 ids 5, 5, 7 give desc1 true,
        /// false, true. An empty list returns "".
        /// </summary>
        public static string ToDescription(Anesthetics iAnesthetics)
        {
            var sb = new StringBuilder();

            int currentProduct1 = 0;
            int currentProduct2 = 0;

            foreach (var Item in iAnesthetics.AnestheticItems)
            {
                var desc1 = false;
                var desc2 = false;

                if (currentProduct1 != Item.Product1.Id)
                {
                    currentProduct1 = Item.Product1.Id;
                    desc1 = true;
                }
                if (currentProduct2 != Item.Product2.Id )
                {
                    currentProduct2 = Item.Product2.Id;
                    desc2 = true;
                }

                sb.AppendLine(AnestheticItem.ToDescription(Item, desc1, desc2));
            }

            return sb.ToString();
        }

        #endregion
    }
}
