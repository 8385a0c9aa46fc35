/*
 * Turns a category and its nested subcategories into a compact XML string and back, and also
 * builds one from a database row. The XML constructors and ToXmlString share one format: an <ic>
 * element whose x attribute gives the compact level and whose o attribute packs the numeric fields
 * as a comma list, with the title in <t> and child categories in <s>. Parsing recurses through
 * <s>, so a whole category tree comes back in a single call. Equality rests on Id alone.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Text;
using System.Xml;
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using Newtonsoft.Json;
using HttpUtility = System.Web.HttpUtility;

// ReSharper disable once CheckNamespace
namespace BLUE.Abstract.Briefcase
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "InconsistentNaming")]
    public class CategoryBase : ClassBase
    {
        #region Statics

        /// <summary>
        /// Named category ids. FromId can wrap any of them, and Equals will then match a loaded
        /// category that has the same Id.
        /// </summary>
        public static readonly int
            ShowCategoryGroupItemsAll = -9999,
            ImagesAll = 0,
            ImagesUncategorized = 1,
            ImagesXray = 2,
            ImagesCharting = 3,
            ImagesDrawings = 4,
            ImagesClinical = 5,
            XrayIntraoral = 6,
            XrayBitewing = 8,
            XrayPeriapical = 9,
            XrayExtraoral = 7,
            XrayPanoramic = 11,
            FormsAll = -50,
            FormsUncategorized = 170,
            FormsDentalMedical = 171,
            FormsConsent = 172,
            FormsCharting = 176,
            FormsLetters = 177,
            FormsBrochures = 178,
            DocumentsAll = -10,
            ImageProFormattedNotes = 29,
            CosmeticImages = 310,
            ImagesPortfolio = 282,
            ImagesPortfolioInbox = 283,
            ImagesUserFile = 287,
            FormsPortfolio = 292,
            FormsPortfolioInbox = 293,
            FormsUserFile = 297,
            Treatment = -80,
            StudentEvaluation = 199;

        /// <summary>
        /// Only Id is set; Title is null and the other fields keep their initializer values. This
        /// is enough for Equals, which compares Id alone.
        /// </summary>
        public static CategoryBase FromId(int iId)
        {
            return new CategoryBase(iId, null);
        }

        #endregion

        #region Constructors

        public CategoryBase()
        {
        }

        public CategoryBase(int iId, string iTitle)
        {
            Id = iId;
            Title = iTitle;
        }

        /// <summary>
        /// A database NULL in parent_id or user_id becomes -1. If a column is missing or fails to
        /// convert, the error is logged and not thrown, so the fields read before it keep their
        /// values and the rest keep their defaults.
        /// </summary>
        public CategoryBase(SqlDataReader iReader)
        {
            try
            {
                Id = System.Convert.ToInt32(iReader["id"]);
                ParentId = iReader["parent_id"] == System.DBNull.Value ? -1 : System.Convert.ToInt32(iReader["parent_id"]);
                Title = iReader["title"].ToString();
                UserId = iReader["user_id"] == System.DBNull.Value ? -1 : System.Convert.ToInt32(iReader["user_id"]);
                VisibleToAll = System.Convert.ToBoolean(System.Convert.ToInt16(iReader["visibleToAll"]));
                CategoryType =
                    (CategoryTypes) System.Convert.ToInt32(iReader["typ"]);
                OrgId = System.Convert.ToInt32(iReader["org_id"]);
                Status = (StatusType) System.Convert.ToInt32(iReader["status"]);
            }
            catch (System.Exception ex)
            {
                LogDAO.Write("CategoryBase.Parse", "BLUE", ex, EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// An empty string leaves every field at its default. Parse errors, including any raised
        /// while reading nested subcategories, are logged here rather than thrown, so a partly
        /// filled tree can come back.
        /// </summary>
        public CategoryBase(string iXmlString, XmlStringTypes iType = XmlStringTypes.Compact)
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
                LogDAO.Write("CategoryBase", "BLUE", ex, EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// There is no try/catch here, so a missing attribute or element throws to the caller. The
        /// string constructor relies on that to catch errors raised anywhere in a nested tree.
        /// </summary>
        public CategoryBase(XmlNode iXmlNode, XmlStringTypes iType = XmlStringTypes.Compact)
        {
            this.parseXMLNode(iXmlNode, iType);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Only the Compact form is read; other XmlStringTypes leave the object unchanged. For
        /// example, o='12,3,7,1,2,5,1' gives Id 12, ParentId 3, UserId 7, VisibleToAll true,
        /// CategoryType 2, OrgId 5 and Status 1.
        /// </summary>
        private void parseXMLNode(XmlNode iNode, XmlStringTypes iType)
        {
            if (iType == XmlStringTypes.Compact)
            {
                var compactType = (CompactType) System.Convert.ToInt32(iNode.Attributes["x"].Value);
                var temp = iNode.Attributes["o"].Value.Split(',');
                int.TryParse(temp[0], out Id);
                Title = HttpUtility.HtmlDecode(iNode["t"].InnerText);
                // At Min level the o attribute carries only the Id, so ParentId, UserId and the
                // other fields keep their defaults.
                if (compactType != CompactType.Min)
                {
                    short shortVal = 0;
                    int.TryParse(temp[1], out ParentId);
                    int.TryParse(temp[2], out UserId);
                    VisibleToAll = temp[3] == "1";
                    short.TryParse(temp[4], out shortVal);
                    CategoryType = (CategoryTypes) shortVal;
                    int.TryParse(temp[5], out OrgId);
                    // A list of only six values, written without a status, leaves Status at its
                    // default instead of failing on the index.
                    if (temp.Length > 6)
                    {
                        short.TryParse(temp[6], out shortVal);
                        Status = (StatusType) shortVal;
                    }
                }

                // Each child element is parsed by the XmlNode constructor, which recurses again
                // for its own <s>, so trees of any depth are rebuilt.
                if (iNode["s"] != null)
                {
                    foreach (XmlNode node in iNode["s"].ChildNodes)
                    {
                        var category = new CategoryBase(node, iType);
                        SubCats.Add(category);
                    }
                }
            }
        }

        public override string ToXmlString()
        {
            return this.ToXmlString(CompactType.Full);
        }

        /// <summary>
        /// Min writes only the Id into o, and every other level writes all seven values in the
        /// order parseXMLNode reads them. The title is HTML-encoded so that markup characters
        /// cannot break the element. If an exception occurs, it is logged and the text built so far
        /// is returned.
        /// </summary>
        public override string ToXmlString(CompactType iCompactType)
        {
            var result = new StringBuilder();
            try
            {
                if (iCompactType == CompactType.Min)
                {
                    result.Append("<ic x='" + (short) iCompactType + "' o='" + Id + "'>");
                }
                else
                {
                    result.Append("<ic x='" + ((short) iCompactType) + "' o='" + Id + "," + ParentId + "," + UserId + "," + (VisibleToAll ? 1 : 0) + "," + (short) CategoryType + "," + OrgId + "," + (short) Status + "'>");
                }

                result.Append("<t>" + HttpUtility.HtmlEncode(Title) + "</t>");
                if (SubCats != null && SubCats.Count > 0)
                {
                    result.Append("<s>");
                    foreach (CategoryBase item in SubCats)
                    {
                        // Children are written with the parameterless overload, so each
                        // subcategory is always in Full form whatever level the parent uses.
                        result.Append(item.ToXmlString());
                    }

                    result.Append("</s>");
                }

                result.Append("</ic>");
            }
            catch (System.Exception ex)
            {
                LogDAO.Write("CategoryBase.ToXmlString", "BLUE", ex, EventLogEntryType.Error);
            }

            return result.ToString();
        }



        public override string ToString()
        {
            return Title;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            var iObj = obj as CategoryBase;
            if (iObj == null)
            {
                return false;
            }

            // Title, parent and the other fields are ignored, so two categories with the same Id
            // are equal even if their titles differ.
            return this.Id == iObj.Id;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode() ^ Id;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The short JSON names are the serialized keys, so changing them breaks JSON already
        /// stored or sent.
        /// </summary>
        [JsonProperty("_cb1")] public int ParentId;

        [JsonProperty("_cb2")] public string Title = "";

        [JsonProperty("_cb3")] public int UserId;

        [JsonProperty("_cb4")] public bool VisibleToAll = true;

        [JsonProperty("_cb5")] public int OrgId = -1;

        [JsonProperty("_cb6")] public List<CategoryBase> SubCats = new List<CategoryBase>();

        [JsonProperty("_cb7")] public CategoryTypes CategoryType;

        #endregion
    }
}
