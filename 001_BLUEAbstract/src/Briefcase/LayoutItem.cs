/*
 * Models a layout and the items placed on it, and moves them between a database row, a compact XML
 * string and a property-tree XML form. Layout owns a list of LayoutItem, and each LayoutItem owns
 * a list of ClientImage, so serializing or parsing a layout walks down through its items and then
 * through their images. The compact form comes from ToXmlString and is read back through the
 * Compact branch of each parser. The property-tree form comes from ToFlashObject: every value sits
 * in <property id='…'>, lists are <array> elements of index-numbered wrappers, and booleans are
 * empty elements named true or false. The non-Compact parser branches walk that tree. Clone and
 * Equals give copies and value comparison that follow the same nesting.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using Newtonsoft.Json;
using HttpUtility = System.Web.HttpUtility;

// ReSharper disable once CheckNamespace
namespace BLUE.Abstract.Briefcase
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "InconsistentNaming")]
    public class LayoutItem : CanvasItemBase, System.ICloneable, System.IEquatable<LayoutItem>
    {
        /// <summary>
        /// Compared in Equals but not written by either serializer, so it survives only JSON
        /// serialization or cloning.
        /// </summary>
        [JsonProperty("_li1")] public LayoutItemTypes ItemType;

        /// <summary>
        /// Gets the Windows Forms clipboard format named "LayoutItem", which DataFormats registers
        /// on first request, so copy and paste code can tag layout items.
        /// </summary>
        public static DataFormats.Format DataFormat = DataFormats.GetFormat("LayoutItem");

        #region Constructors

        public LayoutItem()
        {
        }

        /// <summary>
        /// Reads only the identity, name and visual data; position, flags and images keep their
        /// defaults. A failing column is logged and not thrown, so the fields read before it keep
        /// their values.
        /// </summary>
        public LayoutItem(SqlDataReader iReader)
        {
            try
            {
                Id = System.Convert.ToInt32(iReader["id"]);
                LayoutId = System.Convert.ToInt32(iReader["layout_id"]);
                Title = iReader["name"].ToString();
                VisualData = iReader["visData"].ToString();
            }
            catch (System.Exception ex)
            {
                LogDAO.Write("LayoutItem.Parse", "BLUE", ex, EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// There is no try/catch here, so a missing o attribute or a missing t, v or z element
        /// throws to the caller. Layout's compact parser builds items through this constructor.
        /// </summary>
        public LayoutItem(XmlNode iNode, XmlStringTypes iType = XmlStringTypes.Compact)
        {
            this.parseXml(iNode, iType);
        }

        /// <summary>
        /// An empty string leaves all fields at their defaults. Any parse error is logged and the
        /// partly filled item is returned.
        /// </summary>
        public LayoutItem(string iXmlString, XmlStringTypes iType = XmlStringTypes.Compact)
        {
            try
            {
                if (iXmlString != "")
                {
                    var document = new XmlDocument();
                    document.LoadXml(iXmlString);
                    this.parseXml(document.DocumentElement, iType);
                }
            }
            catch (System.Exception ex)
            {
                LogDAO.Write("LayoutItem", "BLUE", ex, EventLogEntryType.Error);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// In Compact form, o holds "Id,LayoutId"; for example o='8,3' gives Id 8 and LayoutId 3.
        /// The z element must be present, even when empty. The other branch reads property elements
        /// keyed by their id attribute and ignores unknown keys, so IsEnabled and the other flags
        /// that ToFlashObject writes are not read back.
        /// </summary>
        private void parseXml(XmlNode iNode, XmlStringTypes iType)
        {
            if (iType == XmlStringTypes.Compact)
            {
                var temp = iNode.Attributes["o"].Value.Split(',');
                int.TryParse(temp[0], out Id);
                int.TryParse(temp[1], out LayoutId);
                Title = HttpUtility.HtmlDecode(iNode["t"].InnerText);
                VisualData = HttpUtility.HtmlDecode(iNode["v"].InnerText);
                // Each child of z is handed to ClientImage with the same Compact type, matching
                // what ToXmlString writes inside <z>.
                foreach (XmlNode node in iNode["z"].ChildNodes)
                {
                    var image = new ClientImage(node, iType);
                    Images.Add(image);
                }
            }
            else
            {
                // Each child must carry an id attribute, or reading Attributes["id"].Value throws.
                foreach (XmlNode node in iNode.ChildNodes)
                {
                    var key = node.Attributes["id"].Value;
                    switch (key)
                    {
                        case "Id":
                            int.TryParse(node.InnerText, out Id);
                            break;
                        case "LayoutId":
                            int.TryParse(node.InnerText, out LayoutId);
                            break;
                        case "Title":
                            Title = HttpUtility.HtmlDecode(node.InnerText);
                            break;
                        case "X":
                            int.TryParse(node.InnerText, out X);
                            break;
                        case "Y":
                            int.TryParse(node.InnerText, out Y);
                            break;
                        case "W":
                            int.TryParse(node.InnerText, out W);
                            break;
                        case "H":
                            int.TryParse(node.InnerText, out H);
                            break;
                        case "SubTitle":
                            SubTitle = HttpUtility.HtmlDecode(node.InnerText);
                            break;
                        case "Border":
                            short.TryParse(node.InnerText, out Border);
                            break;
                        case "ImageNum":
                            short.TryParse(node.InnerText, out ImageNumber);
                            break;
                        case "ShowTitle":
                            // The viewer writes booleans as an element such as <true />, so the
                            // flag is read from the name of the first child element.
                            ShowTitle = node.FirstChild != null && node.FirstChild.Name == "true";
                            break;
                        case "ShowDetails":
                            ShowDetails = node.FirstChild != null && node.FirstChild.Name == "true";
                            break;
                        case "ClientImages":
                            // The property wraps an <array>, whose children are index wrappers;
                            // the element inside each wrapper is parsed as a Normal-form
                            // ClientImage.
                            foreach (XmlNode subNode in node.FirstChild.ChildNodes)
                            {
                                var image = new ClientImage(subNode.FirstChild, XmlStringTypes.Normal);
                                Images.Add(image);
                            }

                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Writes the compact form that the Compact branch of parseXml reads: Id and LayoutId in o,
        /// then the encoded title, the encoded visual data and each image inside &lt;z&gt;.
        /// Position, size and flags are not included. On an exception, the text built so far is
        /// returned after logging.
        /// </summary>
        public string ToXmlString()
        {
            var result = new StringBuilder();
            try
            {
                result.Append("<lo o='" + Id + "," + LayoutId + "'>");
                result.Append("<t>" + HttpUtility.HtmlEncode(Title) + "</t>");
                result.Append("<v>" + HttpUtility.HtmlEncode(VisualData) + "</v>");
                result.Append("<z>");
                foreach (ClientImage image in Images)
                {
                    result.Append(image.ToXmlString());
                }

                result.Append("</z>");
                result.Append("</lo>");
            }
            catch (System.Exception ex)
            {
                LogDAO.Write("LayoutItem.ToXmlString", "BLUE", ex, EventLogEntryType.Error);
            }

            return result.ToString();
        }

        /// <summary>
        /// Booleans are written as &lt;true /&gt; or &lt;false /&gt; from the lower-cased ToString,
        /// which is the element name the parser checks. Text fields are HTML-encoded, and numbers
        /// are written as they are.
        /// </summary>
        public string ToFlashObject()
        {
            var result = new StringBuilder();
            result.Append("<object>");
            result.Append("<property id='Id'><number>" + Id + "</number></property>");
            result.Append("<property id='LayoutId'><number>" + LayoutId + "</number></property>");
            result.Append("<property id='X'><number>" + X + "</number></property>");
            result.Append("<property id='Y'><number>" + Y + "</number></property>");
            result.Append("<property id='W'><number>" + W + "</number></property>");
            result.Append("<property id='H'><number>" + H + "</number></property>");
            result.Append("<property id='Title'><string>" + HttpUtility.HtmlEncode(Title) + "</string></property>");
            result.Append("<property id='SubTitle'><string>" + HttpUtility.HtmlEncode(SubTitle) + "</string></property>");
            result.Append("<property id='ClientImages'><array>");
            var index = 0;
            foreach (ClientImage image in Images)
            {
                // Each index wrapper holds the image in the form that ClientImage reads.
                result.Append("<property id='" + index + "'>");
                result.Append(image.ToXmlString());
                result.Append("</property>");
                index++;
            }

            result.Append("</array></property>");
            result.Append("<property id='Border'><number>" + this.Border + "</number></property>");
            result.Append("<property id='ImageNum'><number>" + this.ImageNumber + "</number></property>");
            result.Append("<property id='ShowTitle'><" + this.ShowTitle.ToString().ToLower() + " /></property>");
            result.Append("<property id='ShowDetails'><" + this.ShowDetails.ToString().ToLower() + " /></property>");
            result.Append("<property id='IsEnabled'><" + this.IsEnabled.ToString().ToLower() + " /></property>");
            result.Append("<property id='IsLinkable'><" + this.IsLinkable.ToString().ToLower() + " /></property>");
            result.Append("<property id='IsEditable'><" + this.IsEditable.ToString().ToLower() + " /></property>");
            result.Append("<property id='IsMovable'><" + this.IsMovable.ToString().ToLower() + " /></property>");
            result.Append("<property id='IsResizable'><" + this.IsResizable.ToString().ToLower() + " /></property>");
            result.Append("<property id='IsSelected'><" + this.IsSelected.ToString().ToLower() + " /></property>");
            result.Append("<property id='IsDeletable'><" + this.IsDeletable.ToString().ToLower() + " /></property>");
            result.Append("</object>");
            return result.ToString();
        }
        /// <summary>
        /// This is a shallow copy: the clone refers to the same Images list as the original, so
        /// adding or removing images on one shows on the other.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }

        /// <summary>
        /// Images are compared by Id and in order, so the same images in a different order make two
        /// items unequal. The string fields are compared with Equals on this item's values.
        /// </summary>
        public bool Equals(LayoutItem other)
        {
            if (this.Border != other.Border) return false;
            if (this.H != other.H) return false;
            if (this.Id != other.Id) return false;
            if (this.ImageNumber != other.ImageNumber) return false;
            if (this.Images.Count != other.Images.Count) return false;
            for (var i = 0; i < this.Images.Count; i++)
            {
                if (this.Images[i].Id != other.Images[i].Id) return false;
            }

            if (this.IsDeletable != other.IsDeletable) return false;
            if (this.IsEditable != other.IsEditable) return false;
            if (this.IsEnabled != other.IsEnabled) return false;
            if (this.IsLinkable != other.IsLinkable) return false;
            if (this.IsMovable != other.IsMovable) return false;
            if (this.IsResizable != other.IsResizable) return false;
            if (this.IsSelected != other.IsSelected) return false;
            if (this.ItemType != other.ItemType) return false;
            if (this.LayoutId != other.LayoutId) return false;
            if (this.ShowDetails != other.ShowDetails) return false;
            if (this.ShowTitle != other.ShowTitle) return false;
            if (!this.SubTitle.Equals(other.SubTitle)) return false;
            if (!this.Title.Equals(other.Title)) return false;
            if (!this.VisualData.Equals(other.VisualData)) return false;
            if (this.W != other.W) return false;
            if (this.X != other.X) return false;
            if (this.Y != other.Y) return false;
            return true;
        }

        #endregion
    }

    /// <summary>
    /// A layout built from these items; the same file-level formats apply, with items nested
    /// inside.
    /// </summary>
    public class Layout : FlashClassBase, System.ICloneable, System.IEquatable<Layout>
    {
        #region Constructors

        /// <summary>
        /// Only Status is set here; every other field takes its initializer value, such as GridSize
        /// 10 and ClientId -1.
        /// </summary>
        public Layout()
        {
            Status = StatusType.Active;
        }

        /// <summary>
        /// Defaults are set again before reading, so a column that fails part way leaves the fields
        /// not yet read at known values. The error is logged, not thrown. Items stay empty because
        /// the row holds no item data.
        /// </summary>
        public Layout(SqlDataReader iReader)
        {
            Name = "";
            GridSize = 10;
            ClientId = -1;
            VisibleToAll = true;
            Filename = string.Empty;
            OrgId = -1;
            Items = new List<LayoutItem>();

            try
            {
                Id = System.Convert.ToInt32(iReader["id"]);
                Name = iReader["name"].ToString();
                ClientId = iReader["client_id"] == System.DBNull.Value ? -1 : System.Convert.ToInt32(iReader["client_id"]);
                IsTemplate = System.Convert.ToBoolean(System.Convert.ToInt16(iReader["isTemplate"]));
                UserId = System.Convert.ToInt32(iReader["user_id"]);
                VisibleToAll = System.Convert.ToBoolean(System.Convert.ToInt16(iReader["visibleToAll"]));
                GridSize = System.Convert.ToInt16(iReader["gridSize"]);
                Filename = iReader["filename"].ToString();
                Status = (StatusType) System.Convert.ToInt16(iReader["status"]);
                OrgId = System.Convert.ToInt32(iReader["org_id"]);
            }
            catch (System.Exception ex)
            {
                LogDAO.Write("Layout.Parse", "BLUE", ex, EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// An empty string gives a layout with default fields. Parse errors from the layout or from
        /// any of its items are logged here, and the partly built layout is returned.
        /// </summary>
        public Layout(string iXmlString, XmlStringTypes iType = XmlStringTypes.Compact)
        {
            try
            {
                if (iXmlString != "")
                {
                    var document = new XmlDocument();
                    document.LoadXml(iXmlString);
                    this.parseXMLNode(document.DocumentElement, iType);
                }
            }
            catch (System.Exception ex)
            {
                LogDAO.Write("Layout", "BLUE", ex, EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// There is no try/catch, so parse errors from this layout or its items throw to the
        /// caller.
        /// </summary>
        public Layout(XmlNode iXmlNode, XmlStringTypes iType = XmlStringTypes.Compact)
        {
            this.parseXMLNode(iXmlNode, iType);
        }

        #endregion

        #region Methods

        /// <summary>
        /// In Compact form, temp[1] is first read as Status, which is the Min layout "Id,Status".
        /// For Normal and Full, o has eight values: "4,9,1,3,10,1,1,2" gives Id 4, ClientId 9,
        /// IsTemplate true, UserId 3, GridSize 10, VisibleToAll true, Status 1 and OrgId 2, with
        /// temp[6] replacing the earlier Status. Other compact levels read only the first two
        /// values.
        /// </summary>
        private void parseXMLNode(XmlNode iNode, XmlStringTypes iType)
        {
            if (iType == XmlStringTypes.Compact)
            {
                var compactType = (CompactType) System.Convert.ToInt32(iNode.Attributes["x"].Value);
                var temp = iNode.Attributes["o"].Value.Split(',');
                int.TryParse(temp[0], out Id);
                short s;
                short.TryParse(temp[1], out s);
                this.Status = (StatusType) s;
                Name = HttpUtility.HtmlDecode(iNode["n"].InnerText);
                Filename = HttpUtility.HtmlDecode(iNode["f"].InnerText);
                if (compactType == CompactType.Normal || compactType == CompactType.Full)
                {
                    int.TryParse(temp[1], out ClientId);
                    IsTemplate = temp[2] == "1";
                    int.TryParse(temp[3], out UserId);
                    short.TryParse(temp[4], out GridSize);
                    VisibleToAll = temp[5] == "1";
                    short.TryParse(temp[6], out s);
                    this.Status = (StatusType) s;
                    int.TryParse(temp[7], out OrgId);
                    // Items are present only at Normal and Full levels; each child of z is parsed
                    // as a compact LayoutItem.
                    foreach (XmlNode node in iNode["z"].ChildNodes)
                    {
                        var item = new LayoutItem(node, iType);
                        Items.Add(item);
                    }
                }
            }
            else
            {
                foreach (XmlNode node in iNode.ChildNodes)
                {
                    var key = node.Attributes["id"].Value;
                    switch (key)
                    {
                        case "Id": int.TryParse(node.InnerText, out Id); break;
                        case "ClientId": int.TryParse(node.InnerText, out ClientId); break;
                        case "IsTemplate": IsTemplate = node.FirstChild != null && node.FirstChild.Name == "true"; break;
                        case "UserId": int.TryParse(node.InnerText, out UserId); break;
                        case "GridSize": short.TryParse(node.InnerText, out GridSize); break;
                        case "VisibleToAll": VisibleToAll = node.FirstChild != null && node.FirstChild.Name == "true"; break;
                        case "Name": Name = HttpUtility.HtmlDecode(node.InnerText); break;
                        case "Items":
                            // The Items property holds an <array> of index wrappers, and each
                            // wrapper's first child is the item object handed to LayoutItem.
                            foreach (XmlNode subNode in node.FirstChild.ChildNodes)
                            {
                                var item = new LayoutItem(subNode.FirstChild, iType);
                                Items.Add(item);
                            }

                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Sets the layout's Id and each item's Id to -1, the same value the reader constructors
        /// use for a missing id. With iClearImages, each item gets a new empty image list.
        /// Otherwise the images are kept, but their Ids are set to -1 and their ImageItems lists
        /// are emptied.
        /// </summary>
        public void ClearIds(bool iClearImages)
        {
            Id = -1;
            foreach (var item in Items)
            {
                item.Id = -1;
                if (iClearImages)
                {
                    item.Images = new List<ClientImage>();
                }
                else
                {
                    foreach (var image in item.Images)
                    {
                        image.Id = -1;
                        image.ImageItems = new List<ImageItem>();
                    }
                }
            }
        }

        /// <summary>
        /// Min writes only Id and Status plus name and filename, with no items. Other levels write
        /// all eight values in the order the parser reads them, then each item in compact form
        /// inside &lt;z&gt;. On an exception, the partial text is returned after logging.
        /// </summary>
        public override string ToXmlString(CompactType iCompactType)
        {
            var result = new StringBuilder();
            try
            {
                if (iCompactType == CompactType.Min)
                {
                    result.Append("<il x='" + (int) iCompactType + "' o='" + Id + "," + (short) this.Status + "'>");
                    result.Append("<n>" + HttpUtility.HtmlEncode(Name) + "</n>");
                    result.Append("<f>" + HttpUtility.HtmlEncode(this.Filename) + "</f>");
                    result.Append("</il>");
                }
                else
                {
                    result.Append("<il x='" + (int) iCompactType + "' o='" + Id + "," + ClientId + "," + (IsTemplate ? 1 : 0) + "," + UserId + "," + GridSize + "," + (VisibleToAll ? 1 : 0) + "," + (short) this.Status + "," + OrgId + "'>");
                    result.Append("<n>" + HttpUtility.HtmlEncode(Name) + "</n>");
                    result.Append("<f>" + HttpUtility.HtmlEncode(this.Filename) + "</f>");
                    result.Append("<z>");
                    foreach (LayoutItem item in Items)
                    {
                        result.Append(item.ToXmlString());
                    }

                    result.Append("</z>");
                    result.Append("</il>");
                }
            }
            catch (System.Exception ex)
            {
                LogDAO.Write("Layout.ToXmlString", "BLUE", ex, EventLogEntryType.Error);
            }

            return result.ToString();
        }

        /// <summary>
        /// Each item is written with its own ToFlashObject inside a numbered wrapper in an
        /// &lt;array&gt;, which is the nesting the non-Compact parser walks under Items.
        /// </summary>
        public override string ToFlashObject()
        {
            var result = new StringBuilder();
            result.Append("<object>");
            result.Append("<property id='Type'><string>Layout</string></property>");
            result.Append("<property id='Id'><number>" + Id + "</number></property>");
            result.Append("<property id='ClientId'><number>" + ClientId + "</number></property>");
            result.Append("<property id='UserId'><number>" + UserId + "</number></property>");
            result.Append("<property id='GridSize'><number>" + GridSize + "</number></property>");
            result.Append("<property id='LayoutTitle'><string>" + HttpUtility.HtmlEncode(Name) + "</string></property>");
            result.Append("<property id='IsTemplate'><" + IsTemplate.ToString().ToLower() + " /></property>");
            result.Append("<property id='VisibleToAll'><" + this.VisibleToAll.ToString().ToLower() + " /></property>");
            result.Append("<property id='Items'><array>");
            var index = 0;
            foreach (LayoutItem item in Items)
            {
                result.Append("<property id='" + index + "'>");
                result.Append(item.ToFlashObject());
                result.Append("</property>");
                index++;
            }

            result.Append("</array></property>");
            result.Append("</object>");
            return result.ToString();
        }

        public override string ToString()
        {
            return Name;
        }
        /// <summary>
        /// Items get a new list holding a clone of each item, so adding or removing items does not
        /// affect the original. Each cloned item still shares its Images list with the source item,
        /// because LayoutItem.Clone is shallow.
        /// </summary>
        public object Clone()
        {
            var obj = (Layout) this.MemberwiseClone();
            obj.Items = new List<LayoutItem>();
            foreach (var item in this.Items)
            {
                obj.Items.Add((LayoutItem) item.Clone());
            }

            return obj;
        }

        /// <summary>
        /// Items are compared pairwise in order using LayoutItem.Equals, so reordering items makes
        /// two layouts unequal. ErrorMessage and Filename are compared as well as the stored
        /// fields.
        /// </summary>
        public bool Equals(Layout other)
        {
            if (this.ClientId != other.ClientId) return false;
            if (!this.ErrorMessage.Equals(other.ErrorMessage)) return false;
            if (!this.Filename.Equals(other.Filename)) return false;
            if (this.GridSize != other.GridSize) return false;
            if (this.Id != other.Id) return false;
            if (this.IsTemplate != other.IsTemplate) return false;
            if (this.Items.Count != other.Items.Count) return false;
            for (var i = 0; i < this.Items.Count; i++)
            {
                if (!this.Items[i].Equals(other.Items[i])) return false;
            }

            if (!this.Name.Equals(other.Name)) return false;
            if (this.OrgId != other.OrgId) return false;
            if (this.Status != other.Status) return false;
            if (this.UserId != other.UserId) return false;
            if (this.VisibleToAll != other.VisibleToAll) return false;
            return true;
        }

        #endregion

        /// <summary>
        /// As with the other fields below, the short JSON names are the serialized keys, so
        /// renaming them changes the JSON format.
        /// </summary>
        [JsonProperty("_l4")] public bool IsTemplate;
        [JsonProperty("_l5")] public int UserId;

        [JsonProperty("_l1")] public string Name = "";

        [JsonProperty("_l2")] public short GridSize = 10;

        [JsonProperty("_l3")] public int ClientId = -1;

        [JsonProperty("_l6")] public bool VisibleToAll = true;

        [JsonProperty("_l7")] public string Filename = string.Empty;

        [JsonProperty("_l8")] public int OrgId = -1;

        [JsonProperty("_l9")] public List<LayoutItem> Items = new List<LayoutItem>();
    }
}
