/*
 * Defines a form (SmartForm) made of positioned fields (SmartFormItem), plus a lookup from nerve
 * codes to display labels. Both form classes load from a database row, from the compact XML they
 * write themselves (Default type), or from a property-list XML in which each child names its
 * property in an id attribute. SmartForm nests its items' XML inside a z element and parses each
 * back through SmartFormItem's XmlNode constructor. An item's layout and colors travel as one
 * comma string through VisualData, and the form's image names travel as one pipe-joined string in
 * FileNamesDB. Clone copies items one by one, and Equals compares them pairwise.
 */
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using BLUE.Global.Tools;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Security.Claims;
using System.Text;
using System.Web;
using System.Windows.Forms;
using System.Xml;

namespace BLUE.Abstract.Briefcase
{
    public class SmartForm : ClassBase, ICloneable, IEquatable<SmartForm>
    {
        /// <summary>
        /// DataFormats.GetFormat returns the same clipboard format for the same name and registers
        /// it the first time. Copy and paste code that uses these names therefore agrees on the
        /// format id.
        /// </summary>
        [JsonProperty("_sf1")]
        public static DataFormats.Format DataFormat = DataFormats.GetFormat("SmartForm");

        [JsonProperty("_sf2")]
        public static DataFormats.Format ListDataFormat = DataFormats.GetFormat("SmartFormList");

        /// <summary>
        /// Only Status is set here; OrgId, OffId, UserId and CreatedById keep their -1
        /// initializers.
        /// </summary>
        public SmartForm()
        {
            this.Status = StatusType.Active;
        }

        /// <summary>
        /// Every field is reset first, so a failing column leaves defaults rather than stale values
        /// in the fields after it, and the exception is logged instead of thrown. NULL off_id and
        /// user_id become -1, but a NULL in a column such as by_id throws and stops reading at that
        /// point. Only Category.Id is filled, from cat_id, and Items stays empty here.
        /// </summary>
        public SmartForm(SqlDataReader iReader)
        {
            Name = string.Empty;
            OrgId = -1;
            OffId = -1;
            UserId = -1;
            DateCreated = DateTime.Now;
            CreatedById = -1;
            Category = new CategoryBase();
            Items = new List<SmartFormItem>();
            FileNamesDB = string.Empty;
            try
            {
                Id = Convert.ToInt32(iReader["id"]);
                Name = iReader["name"].ToString();
                OrgId = Convert.ToInt32(iReader["org_id"]);

                OffId = iReader["off_id"] == DBNull.Value ? -1 : Convert.ToInt32(iReader["off_id"]);
                UserId = iReader["user_id"] == DBNull.Value ? -1 : Convert.ToInt32(iReader["user_id"]);
                DateCreated = Convert.ToDateTime(iReader["tcreated"]);
                CreatedById = Convert.ToInt32(iReader["by_id"]);
                Category.Id = Convert.ToInt32(iReader["cat_id"]);
                FormType = (SmartFormType)Convert.ToInt16(iReader["typ"]);
                Status = (StatusType)Convert.ToInt16(iReader["status"]);
                FileNamesDB = iReader["filename"].ToString();

            }
            catch (Exception ex)
            {
                LogDAO.Write("SmartForm.Parse", "BLUE", ex, EventLogEntryType.Error, true);
            }

        }

        /// <summary>
        /// Errors from LoadXml or parseXMLNode are logged and swallowed, and an empty string leaves
        /// the initializer values.
        /// </summary>
        public SmartForm(string iXmlString, XmlStringTypes iType = XmlStringTypes.Default)
        {
            try
            {
                if (iXmlString != "")
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(iXmlString);
                    parseXMLNode(xmlDoc.DocumentElement, iType);
                }
            }
            catch (Exception ex)
            {
                LogDAO.Write("SmartForm", "BLUE", ex, EventLogEntryType.Error, true);
            }
        }

        /// <summary>
        /// There is no try block here, so a missing attribute or child node throws to the caller.
        /// </summary>
        public SmartForm(System.Xml.XmlNode iXmlNode, XmlStringTypes iType = XmlStringTypes.Default)
        {
            this.parseXMLNode(iXmlNode, iType);
        }

        /// <summary>
        /// The Default branch reads o = "Id,Status,OrgId,OffId,UserId,Ticks,CreatedById,FormType",
        /// the same order ToXmlString writes. Any other type is read as a property list.
        /// </summary>
        private void parseXMLNode(XmlNode iNode, XmlStringTypes iType)
        {
            if (iType == XmlStringTypes.Default)
            {
                short iShort = 0;
                long iLong = 0;
                Convert.ToInt32(iNode.Attributes["x"].Value);
                var iAttributes = iNode.Attributes["o"].Value.Split(',');
                int.TryParse(iAttributes[0], out int iId);
                this.Id = iId;
                short.TryParse(iAttributes[1], out iShort);
                this.Status = (StatusType)iShort;
                int.TryParse(iAttributes[2], out int iOrgId);
                this.OrgId = iOrgId;
                int.TryParse(iAttributes[3], out int iOffId);
                this.OffId = iOffId;
                int.TryParse(iAttributes[4], out int iUserId);
                this.UserId = iUserId;
                // Ticks rebuild the DateTime written by ToXmlString; Kind comes back as
                // Unspecified.
                long.TryParse(iAttributes[5], out iLong);
                this.DateCreated = new DateTime(iLong);
                int.TryParse(iAttributes[6], out int iCreatedById);
                this.CreatedById = iCreatedById;
                short.TryParse(iAttributes[7], out iShort);
                this.FormType = (SmartFormType)iShort;
                this.Name = HttpUtility.HtmlDecode(iNode["n"].InnerText);
                this.FileNamesDB = HttpUtility.HtmlDecode(iNode["f"].InnerText);
                // The ic child goes to CategoryBase with the same type; if the child is missing,
                // null is passed on.
                this.Category = new CategoryBase(iNode["ic"], iType);
                // ToXmlString writes z only when the compact type is above 1 and items exist, so z
                // may be absent. Parsed items are appended after anything Items already holds.
                if (iNode["z"] != null)
                {
                    foreach (System.Xml.XmlNode iNd1 in iNode["z"].ChildNodes)
                    {
                        SmartFormItem it = new SmartFormItem(iNd1, iType);
                        this.Items.Add(it);
                    }
                }
            }
            else
            {
                // Every child must carry an id attribute, because reading .Value on a missing one
                // throws. Ids with no matching case are skipped.
                foreach (System.Xml.XmlNode iNd in iNode.ChildNodes)
                {
                    string iValue = iNd.Attributes["id"].Value;
                    switch (iValue)
                    {
                        case "Id":
                            {
                                int.TryParse(iNd.InnerText, out int iId);
                                this.Id = iId;
                                break;
                            }
                        case "UserId":
                            {
                                int.TryParse(iNd.InnerText, out int iUserId);
                                this.UserId = iUserId;
                                break;
                            }

                        case "Name":
                            {
                                this.Name = iNd.InnerText;
                                break;
                            }

                        case "Status":
                            {
                                // Status becomes Active whatever text the element holds.
                                this.Status = StatusType.Active;
                                break;
                            }

                        case "FileName":
                            {
                                this.FileNamesDB = iNd.InnerText;
                                break;
                            }
                        // Expects two levels below HotSpots: a wrapper whose children are entries,
                        // and each entry's first child is the item node. That node is parsed with
                        // the same non-default type.
                        case "HotSpots":
                            {
                                foreach (System.Xml.XmlNode iCh in iNd.FirstChild.ChildNodes)
                                {
                                    SmartFormItem oItem = new SmartFormItem(iCh.FirstChild, iType);
                                    this.Items.Add(oItem);
                                }
                                break;
                            }
                        default:
                            break;
                    }

                }
            }
        }

        /// <summary>
        /// Split always returns at least one element, so this is the text before the first pipe, or
        /// the whole string when there is none. For "p0|b0|p1|b1" it is p0, the first preview.
        /// </summary>
        [JsonProperty("_sf13")]
        public string FileName 
        {
            get
            {
                var iFileNames = this.FileNamesDB.Split('|');
                if (iFileNames.Length > 0)
                {
                    return iFileNames[0];
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns the second segment when there are two or more, and otherwise the only segment.
        /// "p0|b0" gives b0, while "p0" gives p0, so a single file serves as both preview and
        /// background.
        /// </summary>
        [JsonProperty("_sf14")]
        public string BackgroundFileName
        {
            get
            {
                var iFileNames = this.FileNamesDB.Split('|');
                if (iFileNames.Length >= 2)
                { 
                    return iFileNames[1];
                }
                else if (iFileNames.Length == 1)
                {
                    return iFileNames[0];
                }
                return string.Empty;
            }
        }
              
        [JsonProperty("_sf3")]
        public string Name = string.Empty;

        [JsonProperty("_sf4")]
        public int OrgId = -1;

        [JsonProperty("_sf5")]
        public int OffId = -1;

        [JsonProperty("_sf6")]
        public int UserId = -1;

        [JsonProperty("_sf7")]
        public DateTime DateCreated = DateTime.Now;

        [JsonProperty("_sf8")]
        public int CreatedById = -1;

        [JsonProperty("_sf9")]
        public CategoryBase Category = new CategoryBase();

        [JsonProperty("_sf10")]
        public SmartFormType FormType;

        [JsonProperty("_sf11")]
        public List<SmartFormItem> Items = new List<SmartFormItem>();

        /// <summary>
        /// UnwinePreviewAndBackground reads the even positions of this string as previews and the
        /// odd positions as backgrounds.
        /// </summary>
        [JsonProperty("_sf12")]
        public string FileNamesDB = string.Empty;

        /// <summary>
        /// Filled by UnwinePreviewAndBackground and read by InterwinePreviewAndBackground. Both
        /// arrays start null, and setting them does not touch FileNamesDB.
        /// </summary>
        [JsonProperty("_sf15")]
        public string[] PreviewFileNames { get => _previewFileNames; set => _previewFileNames = value; }
        private string[] _previewFileNames;       
        
        [JsonProperty("_sf16")]
        public string[] BackgroundFileNames { get => _backgroundFileNames; set => _backgroundFileNames = value; }
        private string[] _backgroundFileNames;

        /// <summary>
        /// Replaces FileNamesDB with the sequence that Utils.InterleaveEnumerationsOfEqualLength
        /// builds from the two arrays, joined with "|". Call it after editing either array;
        /// otherwise FileNamesDB still holds the old names.
        /// </summary>
        public void InterwinePreviewAndBackground()
        {
            var iUnionizedImageFiles = Utils.InterleaveEnumerationsOfEqualLength(PreviewFileNames, BackgroundFileNames);
            FileNamesDB = string.Join("|", iUnionizedImageFiles.ToArray());
        }

        /// <summary>
        /// Splits FileNamesDB by position: "p0|b0|p1|b1" gives previews [p0, p1] and backgrounds
        /// [b0, b1]. With an odd count the last name becomes a preview with no background. An empty
        /// FileNamesDB yields one empty preview name and no backgrounds. Both arrays are replaced,
        /// not merged.
        /// </summary>
        public void UnwinePreviewAndBackground()
        {
            var iEvenIndicies = new List<string>();
            var iOddIndicies = new List<string>();
            var iDivided = FileNamesDB.Split('|');
            for (int i = 0; i < iDivided.Length; i++)
            {
                if (i % 2 != 0) iOddIndicies.Add(iDivided[i]);
                else iEvenIndicies.Add(iDivided[i]);
            }
            BackgroundFileNames = iOddIndicies.ToArray();
            PreviewFileNames = iEvenIndicies.ToArray();
        }

        /// <summary>
        /// Writes an sf element whose x attribute holds the compact type and whose o attribute uses
        /// the order parseXMLNode reads, then n, f and the category XML. Items are written into z
        /// only when the compact type's value exceeds 1. With compact type 1 the items are left
        /// out, so a form read back from that string has an empty Items list.
        /// </summary>
        public override string ToXmlString(CompactType iCompactType)
        {
            StringBuilder iBuilder = new StringBuilder();
            try
            {
                iBuilder.Append("<sf x='" + ((int)iCompactType).ToString() + "' o='"
                    + this.Id.ToString() + ","
                    + ((short)this.Status).ToString() + ","
                    + this.OrgId.ToString() + ","
                    + this.OffId.ToString() + ","
                    + this.UserId.ToString() + ","
                    + this.DateCreated.Ticks.ToString() + ","
                    + this.CreatedById.ToString() + ","
                    + ((int)this.FormType).ToString() + "'>"
                  );

                iBuilder.Append("<n>" + HttpUtility.HtmlEncode(this.Name) + "</n>");
                iBuilder.Append("<f>" + HttpUtility.HtmlEncode(this.FileNamesDB) + "</f>");
                // A null Category is replaced on this instance before writing, so serializing can
                // change the form and the category part is never skipped.
                if (this.Category == null)
                {
                    this.Category = new CategoryBase();
                }
                iBuilder.Append(this.Category.ToXmlString());
                if ((int)iCompactType > 1 && this.Items != null && this.Items.Count > 0)
                {
                    iBuilder.Append("<z>");
                    foreach (SmartFormItem itm in this.Items)
                    {
                        iBuilder.Append(itm.ToXmlString());
                    }
                    iBuilder.Append("</z>");
                }
                iBuilder.Append("</sf>");
            }
            catch (Exception ex)
            {
                LogDAO.Write("SmartForm.ToXmlString", "BLUE", ex, EventLogEntryType.Error, true);
            }

            return iBuilder.ToString();
        }

        public override string ToString()
        {
            return this.Name;
        }

        /// <summary>
        /// MemberwiseClone copies references, so Items is rebuilt with a clone of each item and the
        /// copy's items can be edited independently. Category, PreviewFileNames and
        /// BackgroundFileNames stay shared with the original.
        /// </summary>
        public object Clone()
        {
            SmartForm iClone = (SmartForm)this.MemberwiseClone();
            iClone.Items = new List<SmartFormItem>();
            foreach (var i in this.Items)
            {
                iClone.Items.Add((SmartFormItem)i.Clone());
            }
            return iClone;
        }

        /// <summary>
        /// Categories match when they are the same reference or share an Id. After that the scalar
        /// fields, Name, FileNamesDB and the item count must match, and items are compared position
        /// by position, so the same items in another order are unequal. other must not be null, and
        /// a null Category on only one side throws when its Id is read.
        /// </summary>
        public bool Equals(SmartForm other)
        {
            if (this.Category == other.Category || this.Category.Id == other.Category.Id)
            {
                if (this.CreatedById == other.CreatedById
                    && this.DateCreated == other.DateCreated
                    && this.FileNamesDB.Equals(other.FileNamesDB)
                    && this.FormType == other.FormType
                    && this.Id == other.Id
                    && this.Name.Equals(other.Name)
                    && this.OffId == other.OffId
                    && this.OrgId == other.OrgId
                    && this.Status == other.Status
                    && this.UserId == other.UserId
                    && this.Items.Count == other.Items.Count)
                {
                    for (int i = 0; i < this.Items.Count; i++)
                    {
                        if (!this.Items[i].Equals(other.Items[i]))
                        {
                            return false;
                        }
                    }
                    return true;
                }
            }
            return false;
        }

    }

    /// <summary>
    /// One positioned field of a SmartForm: its question, answer and tag text, plus layout and
    /// colors that travel together in VisualData.
    /// </summary>
    public class SmartFormItem : ClassBase, ICloneable, IEquatable<SmartFormItem>
    {
        public SmartFormItem() { }

        /// <summary>
        /// isMandatory is read as a number, and any non-zero value counts as true; a NULL webData
        /// becomes empty. vis goes through the VisualData setter, so a value with fewer than 11
        /// comma fields throws there. The exception is logged and val and webData keep their
        /// defaults.
        /// </summary>
        public SmartFormItem(SqlDataReader iReader)
        {
            try
            {
                this.Id = Convert.ToInt32(iReader["id"]);
                this.SmartFormId = Convert.ToInt32(iReader["form_id"]);
                this.ItemType = (SmartFormItemTypes)Convert.ToInt16(iReader["typ"]);
                this.IsMandatory = Convert.ToBoolean(Convert.ToInt16(iReader["isMandatory"]));
                this.FieldTag = iReader["tag"].ToString();
                this.Question = iReader["q"].ToString();
                this.Answer = iReader["a"].ToString();
                this.VisualData = iReader["vis"].ToString();
                this.VisualDynamicData = iReader["val"].ToString();
                this.WebData = iReader["webData"].GetType() == typeof(System.DBNull) ? string.Empty : iReader["webData"].ToString();
            }
            catch (Exception ex)
            {
                LogDAO.Write("SmartFormItem.Parse", "BLUE", ex, EventLogEntryType.Error, true);
            }

        }

        /// <summary>
        /// Unlike SmartForm's string constructor, this parses only the Default type; any other type
        /// leaves the defaults without reading the string.
        /// </summary>
        public SmartFormItem(string iXmlString, XmlStringTypes iType)
        {
            try
            {
                if (iXmlString != "" && iType == XmlStringTypes.Default)
                {

                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(iXmlString);
                    parseXMLNode(xmlDoc.DocumentElement, iType);
                }
            }
            catch (Exception ex)
            {
                LogDAO.Write("SmartFormItem", "BLUE", ex, EventLogEntryType.Error, true);
            }
        }

        /// <summary>
        /// There is no try block, so parse errors reach the caller.
        /// </summary>
        public SmartFormItem(System.Xml.XmlNode iXmlNode, XmlStringTypes iType)
        {
            this.parseXMLNode(iXmlNode, iType);
        }

        /// <summary>
        /// The Default branch expects o = "Id,SmartFormId,ItemType,Mandatory" and children t, q, a,
        /// v, d, as ToXmlString writes them.
        /// </summary>
        private void parseXMLNode(XmlNode iNode, XmlStringTypes iType)
        {
            if (iType == XmlStringTypes.Default)
            {
                short iShort = 0;
                var iAttributes = iNode.Attributes["o"].Value.Split(',');
                int.TryParse(iAttributes[0], out int iId);
                this.Id = iId;
                int.TryParse(iAttributes[1], out int iSmartFormId);
                this.SmartFormId = iSmartFormId;
                short.TryParse(iAttributes[2], out iShort);
                this.ItemType = (SmartFormItemTypes)iShort;
                // Only the exact text "1" means mandatory, which matches the 1 or 0 that
                // ToXmlString writes; "true" or "2" give false.
                this.IsMandatory = iAttributes[3] == "1" ? true : false;
                this.FieldTag = HttpUtility.HtmlDecode(iNode["t"].InnerText);
                this.Question = HttpUtility.HtmlDecode(iNode["q"].InnerText);
                this.Answer = HttpUtility.HtmlDecode(iNode["a"].InnerText);
                // v is read with InnerXml rather than InnerText, so any child markup inside v is
                // kept. Escapes stay encoded in InnerXml, and HtmlDecode turns them back into
                // characters.
                this.VisualDynamicData = HttpUtility.HtmlDecode(iNode["v"].InnerXml);
                // The d text fills X through PageNumber via the VisualData setter.
                this.VisualData = HttpUtility.HtmlDecode(iNode["d"].InnerText);
            }
            else
            {
                // X, Y, W and H parse here with the current culture, unlike the invariant parsing
                // in the VisualData setter.
                foreach (System.Xml.XmlNode iNd in iNode.ChildNodes)
                {
                    var iValue = iNd.Attributes["id"].Value;
                    switch (iValue)
                    {
                        case "Id":
                            {
                                int.TryParse(iNd.InnerText, out int iId);
                                this.Id = iId;
                                break;
                            }
                        case "SmartFormId":
                            {
                                int.TryParse(iNd.InnerText, out int iSmartFormId);
                                this.SmartFormId = iSmartFormId;
                                break;
                            }

                        case "IsMandatory":
                            {
                                // Mandatory only when the inner XML equals that exact literal.
                                this.IsMandatory = iNd.InnerXml == "<true />" ? true : false;
                                break;
                            }

                        case "HotSpotType":
                            {
                                // Convert.ToInt32 throws on non-numeric text, and because the
                                // XmlNode constructor has no catch the error reaches the caller.
                                this.ItemType = (SmartFormItemTypes)System.Convert.ToInt32(iNd.InnerText);
                                break;
                            }

                        case "X":
                            {
                                float.TryParse(iNd.InnerText, out float iX);
                                this.X = iX;
                                break;
                            }

                        case "Y":
                            {
                                float.TryParse(iNd.InnerText, out float iY);
                                this.Y = iY;
                                break;
                            }

                        case "W":
                            {
                                float.TryParse(iNd.InnerText, out float iX);
                                this.W = iX;
                                break;
                            }

                        case "H":
                            {
                                float.TryParse(iNd.InnerText, out float iX);
                                this.H = iX;
                                break;
                            }

                        case "Value":
                            {
                                this.VisualDynamicData = iNd.InnerText;
                                break;
                            }

                        default:
                            break;
                    }

                }
            }
        }

        [JsonProperty("_sfi1")]
        public static DataFormats.Format DataFormat = DataFormats.GetFormat("SmartFormItem");

        [JsonProperty("_sfi2")]
        public int SmartFormId = -1;

        [JsonProperty("_sfi3")]
        public SmartFormItemTypes ItemType;

        [JsonProperty("_sfi4")]
        public bool IsMandatory = false;

        [JsonProperty("_sfi5")]
        public string FieldTag = string.Empty;

        [JsonProperty("_sfi6")]
        public string Question = string.Empty;

        [JsonProperty("_sfi7")]
        public string Answer = string.Empty;

        [JsonProperty("_sfi8")]
        public string VisualDynamicData = string.Empty;

        [JsonProperty("_sfi9")]
        public string WebData = string.Empty;

        /// <summary>
        /// Twelve comma fields in this order:
        /// X,Y,W,H,AutoSize,TabIndex,BackColor,ForeColor,ShowBorder,BorderColor,BorderWidth,PageNumber.
        /// Floats use the invariant culture, booleans are written as 1 or 0 and colors as signed
        /// ARGB ints. The initializer values give "0,0,0,0,0,0,16777215,-16777216,0,-16777216,1,0",
        /// since Transparent is 0x00FFFFFF and Black is 0xFF000000.
        /// </summary>
        [JsonProperty("_sfi10")]
        public string VisualData
        {
            get
            {
                return this.X.ToString(CultureInfo.InvariantCulture) + "," + this.Y.ToString(CultureInfo.InvariantCulture) + "," + this.W.ToString(CultureInfo.InvariantCulture) + "," + this.H.ToString(CultureInfo.InvariantCulture) + "," + Convert.ToInt32(this.AutoSize).ToString()
                    + "," + this.TabIndex.ToString() + "," + this.BackColor.ToArgb().ToString() + "," + this.ForeColor.ToArgb().ToString()
                    + "," + Convert.ToInt32(this.ShowBorder).ToString() + "," + this.BorderColor.ToArgb().ToString() + "," + this.BorderWidth.ToString()
                    + "," + this.PageNumber.ToString();
            }

            // Indexes up to 10 are read unconditionally, so at least 11 fields are needed, and
            // fewer, including an empty string, throws IndexOutOfRangeException. A number that
            // fails to parse becomes 0, so a bad color turns into fully transparent black (ARGB
            // 0).
            set
            {
                string[] iComps = value.Split(',');
                float.TryParse(iComps[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float iX);
                this.X = iX;
                float.TryParse(iComps[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float iY);
                this.Y = iY;
                float.TryParse(iComps[2], NumberStyles.Float, CultureInfo.InvariantCulture, out float iWidth);
                this.W = iWidth;
                float.TryParse(iComps[3], NumberStyles.Float, CultureInfo.InvariantCulture, out float iHeight);
                this.H = iHeight;
                int.TryParse(iComps[4], out int iAutoSize);
                this.AutoSize = Convert.ToBoolean(iAutoSize);
                int.TryParse(iComps[5], out int iTabIndex);
                this.TabIndex = iTabIndex;
                int iColor = 0;
                int.TryParse(iComps[6], out iColor);
                this.BackColor = Color.FromArgb(iColor);
                int.TryParse(iComps[7], out iColor);
                this.ForeColor = Color.FromArgb(iColor);
                int.TryParse(iComps[8], out int iThinBorder);
                this.ShowBorder = Convert.ToBoolean(iThinBorder);
                int.TryParse(iComps[9], out iColor);
                this.BorderColor = Color.FromArgb(iColor);
                int.TryParse(iComps[10], out int iLineWidth);
                this.BorderWidth = iLineWidth;

                // An 11-field string leaves PageNumber at its current value.
                if (iComps.Length > 11)
                {
                    int.TryParse(iComps[11], out int iPageNumber);
                    this.PageNumber = iPageNumber;
                }

            }
        }

        public float X = 0;
        public float Y = 0;

        public float W = 0;
        public float H = 0;

        public bool AutoSize = false;
        public int TabIndex = 0;
        public Color BackColor = Color.Transparent;
        public Color ForeColor = Color.Black;
        public bool ShowBorder = false;
        public Color BorderColor = Color.Black;
        public int BorderWidth = 1;
        public int PageNumber = 0;

        /// <summary>
        /// Writes an fi element whose x attribute holds the compact type and whose o attribute
        /// holds Id, SmartFormId, ItemType and 1 or 0 for IsMandatory, then t, q, a, v, d in the
        /// shape parseXMLNode's Default branch reads. WebData has no element, so it does not
        /// survive an XML round trip.
        /// </summary>
        public override string ToXmlString(CompactType iCompactType)
        {
            StringBuilder iBuilder = new StringBuilder();
            try
            {
                iBuilder.Append("<fi x='"
                  + ((int)iCompactType).ToString() + "' o='" + this.Id.ToString() + ","
                  + this.SmartFormId.ToString() + "," + ((short)this.ItemType).ToString()
                  + "," + (this.IsMandatory ? 1 : 0).ToString() + "'>");

                iBuilder.Append("<t>" + HttpUtility.HtmlEncode(this.FieldTag) + "</t>");
                iBuilder.Append("<q>" + HttpUtility.HtmlEncode(this.Question) + "</q>");
                iBuilder.Append("<a>" + HttpUtility.HtmlEncode(this.Answer) + "</a>");
                iBuilder.Append("<v>" + HttpUtility.HtmlEncode(this.VisualDynamicData) + "</v>");
                iBuilder.Append("<d>" + HttpUtility.HtmlEncode(this.VisualData) + "</d>");

                iBuilder.Append("</fi>");
            }
            catch (Exception ex)
            {
                LogDAO.Write("SmartFormItem.ToXmlString", "BLUE", ex, EventLogEntryType.Error, true);
            }

            return iBuilder.ToString();
        }

        /// <summary>
        /// Builds a label from the ItemType name followed by "(Question)" and "(FieldTag)", each
        /// left out when empty. An item with question "Age" and no tag reads as its type name plus
        /// "(Age)".
        /// </summary>
        public override string ToString()
        {
            return this.ItemType.ToString()
                + (string.IsNullOrEmpty(this.Question) ? "" : "(" + this.Question + ")")
                + (string.IsNullOrEmpty(this.FieldTag) ? "" : "(" + this.FieldTag + ")");
        }

        /// <summary>
        /// A shallow copy suffices for the fields declared here, since they are value types, Color
        /// structs or immutable strings.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone() as SmartFormItem;
        }

        /// <summary>
        /// Compares field by field with exact float equality. Color's == operator also compares
        /// name and known-color state, so Color.Black and Color.FromArgb(-16777216), as produced by
        /// the VisualData setter, count as different. other must not be null.
        /// </summary>
        public bool Equals(SmartFormItem other)
        {
            if (this.Answer.Equals(other.Answer)
                && this.AutoSize == other.AutoSize
                && this.BackColor == other.BackColor
                && this.BorderColor == other.BorderColor
                && this.BorderWidth == other.BorderWidth
                && this.FieldTag.Equals(other.FieldTag)
                && this.ForeColor == other.ForeColor
                && this.H == other.H
                && this.Id == other.Id
                && this.IsMandatory == other.IsMandatory
                && this.ItemType == other.ItemType
                && this.Question.Equals(other.Question)
                && this.ShowBorder == other.ShowBorder
                && this.SmartFormId == other.SmartFormId
                && this.Status == other.Status
                && this.TabIndex == other.TabIndex
                && this.VisualDynamicData.Equals(other.VisualDynamicData)
                && this.W == other.W
                && this.X == other.X
                && this.Y == other.Y)
            {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Turns nerve codes into the labels shown to users.
    /// </summary>
    public class Nerve
    {
        /// <summary>
        /// A non-numeric string parses to 0 and is looked up as enum value 0.
        /// </summary>
        public static string NerveName(string iNerveType)
        {
            int.TryParse(iNerveType, out int iNerve);
            return NerveName((NerveTypes)iNerve);
        }

        /// <summary>
        /// Any value without a case, including numbers outside the enum, returns "N/A".
        /// </summary>
        public static string NerveName(NerveTypes iNerveType)
        {
            switch (iNerveType)
            {
                case NerveTypes.InfraOrbitalL:
                    {
                        return "Left Infra Orbital";
                    }
                case NerveTypes.InfraOrbitalR:
                    {
                        return "Right Infra Orbital";
                    }
                case NerveTypes.GreaterPalatineL:
                    {
                        return "Left Greater Palatine";
                    }
                case NerveTypes.GreaterPalatineR:
                    {
                        return "Right Greater Palatine";
                    }
                case NerveTypes.LingualL:
                    {
                        return "Left Lingual";
                    }
                case NerveTypes.LingualR:
                    {
                        return "Right Lingual";
                    }
                case NerveTypes.InferiorAlveolarL:
                    {
                        return "Left Inferior Alveolar";
                    }
                case NerveTypes.InferiorAlveolarR:
                    {
                        return "Right Inferior Alveolar";
                    }
                case NerveTypes.LongBuccalL:
                    {
                        return "Left Long Buccal";
                    }
                case NerveTypes.LongBuccalR:
                    {
                        return "Right Long Buccal";
                    }
                case NerveTypes.MentalL:
                    {
                        return "Left Mental";
                    }
                case NerveTypes.MentalR:
                    {
                        return "Right Mental";
                    }
                case NerveTypes.Incisal:
                    {
                        return "Incisal";
                    }
                case NerveTypes.SuperiorAlveolarL:
                    {
                        return "Left Posterior Superior Alveolar";
                    }
                case NerveTypes.SuperiorAlveolarR:
                    {
                        return "Right Posterior Superior Alveolar";
                    }
                case NerveTypes.GowGatesL:
                    {
                        return "Left Gow-Gates";
                    }
                case NerveTypes.GowGatesR:
                    {
                        return "Right Gow-Gates";
                    }
                case NerveTypes.VaziraniAkinosiL:
                    {
                        return "Left Vazirani-Akinosi";
                    }
                case NerveTypes.VaziraniAkinosiR:
                    {
                        return "Right Vazirani-Akinosi";
                    }
                case NerveTypes.MiddleSuperiorAlveolarL:
                    {
                        return "Left Middle Superior Alveolar";
                    }
                case NerveTypes.MiddleSuperiorAlveolarR:
                    {
                        return "Right Middle Superior Alveolar";
                    }
                default:
                    {
                        return "N/A";
                    }
            }
        }
    }
}
