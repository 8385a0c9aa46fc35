/*
 * Represents one placed item in a scene: its ids, type, stacking depth, two text values and a
 * visual layout of bounds, zoom, colour, font and alignment. The layout fields are packed into one
 * comma-separated string through VisualData, and that string is how they travel in JSON, database
 * rows and XML. An item is built from a SqlDataReader row, from an m element with an o attribute
 * and v, a, b children, or from positional attributes by getMediaItemFromXML. ToXmlString writes
 * the m form. Static helpers turn an item into a template or make a copy.
 */
using System;
using System.Drawing;
using System.Text;
using System.Xml;
using System.Data.SqlClient;
using System.Web;
using System.Globalization;
using BLUE.Global.DAO;
using BLUE.Global.Abstract;

namespace BLUE.Abstract.Generic
{
    public sealed class MediaItem : ClassBase
    {
        [Newtonsoft.Json.JsonProperty("_mi1")]
        public Int32 SceneId;
        [Newtonsoft.Json.JsonProperty("_mi2")]
        public MediaItemType Type;

        /// <summary>
        /// Stacking order, carried in the o attribute and in the depth column.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("_mi3")]
        public Int16 depth;
        /// <summary>
        /// Taken from timeRevision in database rows. It is not part of the XML form.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("_mi4")]
        public DateTime lastModified = DateTime.MinValue;
        [Newtonsoft.Json.JsonProperty("_mi5")]
        public Boolean updateLastModified = true;
        [Newtonsoft.Json.JsonProperty("_mi6")]
        public string value = "";
        [Newtonsoft.Json.JsonProperty("_mi7")]
        public string value2 = "";
        [Newtonsoft.Json.JsonProperty("_mi8")]
        public Boolean toBeDeleted;
        /// <summary>
        /// This field and the fields below have no JSON names of their own, so JSON carries them
        /// only through VisualData.
        /// </summary>
        public Rectangle Bounds;
        public float zoom = 1;
        /// <summary>
        /// Set together with zoom whenever VisualData is assigned a zoom part, so it records the
        /// zoom last loaded.
        /// </summary>
        public float origZoom = 1;
        public Color foreColor = Color.Black;
        public float fontSize = 10;
        public Int16 centerPos;
        public Boolean isBold;
        public Boolean isItalic;
        public ContentAlignment textAlign = ContentAlignment.TopLeft;

        [Newtonsoft.Json.JsonProperty("_mi9")]
        public string VisualData
        {
            get
            {
                // Eleven parts in a fixed order, with zoom and font size in invariant culture so
                // the decimal point is always a dot. For example, bounds 10,20,300,40, zoom 1.5,
                // black, size 10, bold, TopLeft and centerPos 0 give
                // 10,20,300,40,1.5,-16777216,10,1,0,1,0.
                return Bounds.X.ToString()
                    + "," + Bounds.Y.ToString()
                    + "," + Bounds.Width.ToString()
                    + "," + Bounds.Height.ToString()
                    + "," + zoom.ToString(CultureInfo.InvariantCulture)
                    + "," + foreColor.ToArgb()
                    + "," + fontSize.ToString(CultureInfo.InvariantCulture)
                    + "," + Convert.ToSByte(isBold)
                    + "," + Convert.ToSByte(isItalic)
                    + "," + ((short)textAlign).ToString()
                    + "," + centerPos.ToString();
            }

            set
            {
                try
                {
                    // Only the first four parts are required. Each later part is applied only if
                    // present, so a shorter string leaves the remaining fields at their current
                    // values.
                    string[] arrVisualData = value.Split(',');
                    Bounds.X = Convert.ToInt32(arrVisualData[0]);
                    Bounds.Y = Convert.ToInt32(arrVisualData[1]);
                    Bounds.Width = Convert.ToInt32(arrVisualData[2]);
                    Bounds.Height = Convert.ToInt32(arrVisualData[3]);

                    if (arrVisualData.Length > 4)
                    {
                        zoom = origZoom = (float)Convert.ToDouble(Convert.ToDouble(arrVisualData[4], CultureInfo.InvariantCulture));
                    }

                    if (arrVisualData.Length > 5)
                    {
                        // The colour is stored as a signed ARGB integer; black is -16777216.
                        foreColor = Color.FromArgb(Convert.ToInt32(arrVisualData[5]));
                    }
                    if (arrVisualData.Length > 6)
                    {
                        fontSize = (float)Convert.ToDouble(Convert.ToDouble(arrVisualData[6], CultureInfo.InvariantCulture));
                    }
                    if (arrVisualData.Length > 7)
                    {
                        // The getter writes these parts as 0 or 1. On reading, any non-zero number
                        // counts as true.
                        isBold = Convert.ToBoolean(Convert.ToInt16(arrVisualData[7]));
                    }
                    if (arrVisualData.Length > 8)
                    {
                        isItalic = Convert.ToBoolean(Convert.ToInt16(arrVisualData[8]));
                    }
                    if (arrVisualData.Length > 9)
                    {
                        textAlign = (ContentAlignment)Convert.ToInt16(arrVisualData[9]);
                    }
                    if (arrVisualData.Length > 10)
                    {
                        centerPos = Convert.ToInt16(arrVisualData[10]);
                    }
                }
                catch (Exception ex)
                {
                    // A bad part is logged, and fields set before it keep their new values.
                    LogDAO.Write("MediaItem.visualData", "BLUE", ex);
                }
            }
        }

        public MediaItem()
        {
        }

        public MediaItem(Boolean iBool)
        {
        }

        public MediaItem(int iSceneId, MediaItemType iType, string iVisualData, string iValue)
        {
            SceneId = iSceneId;
            Type = iType;
            // Goes through the VisualData setter, so a malformed layout string is logged rather
            // than thrown.
            VisualData = iVisualData;
            value = iValue;
        }

        public MediaItem(SqlDataReader iReader)
        {
            parseSqlReader(iReader);
        }

        /// <summary>
        /// Fills the item from one row, reading columns by name. A null visData or value2 gets a
        /// default, while a null value becomes empty because DBNull converts to an empty string.
        /// </summary>
        public void parseSqlReader(SqlDataReader iReader)
        {

            try
            {
                Id = Convert.ToInt32(iReader["id"]);
                SceneId = Convert.ToInt32(iReader["scene_id"]);
                Type = (MediaItemType)Convert.ToInt16(iReader["tMedia_id"]);
                depth = Convert.ToInt16(iReader["depth"]);
                // The default unpacks to zero bounds, zoom 1, colour value 0, font size 9, not
                // bold or italic, alignment 1 (TopLeft) and centerPos 0.
                VisualData = (iReader["visData"] == DBNull.Value) ? "0,0,0,0,1,0,9,0,0,1,0" : iReader["visData"].ToString();
                value = iReader["value"].ToString();
                value2 = (iReader["value2"] == DBNull.Value) ? "" : iReader["value2"].ToString();
                // Read last, so a null or bad timeRevision throws only after every other field is
                // set. The exception is logged.
                lastModified = Convert.ToDateTime(iReader["timeRevision"]);
            }
            catch (Exception ex)
            {
                LogDAO.Write("MediaItem.Parse", "BLUE", ex);
            }
        }

        public MediaItem(String iXmlString)
        {
            try
            {
                // An empty string leaves every field at its default.
                if (iXmlString != "")
                {
                    XmlDocument _xmlDocument = new XmlDocument();
                    _xmlDocument.LoadXml(iXmlString);
                    parseXMLNode(_xmlDocument.DocumentElement);
                }
            }
            catch (Exception ex)
            {
                LogDAO.Write("MediaItem.FromXMLString", "BLUE", ex);
            }
        }

        public MediaItem(XmlNode iNode)
        {
            parseXMLNode(iNode);
        }

        /// <summary>
        /// The x attribute that ToXmlString writes is not read here.
        /// </summary>
        private void parseXMLNode(XmlNode iNode)
        {
            try
            {
                #region NewFormat
                // o holds id, scene id, numeric type, depth, and 1 or 0 for toBeDeleted. A part
                // that is not a number yields 0, and fewer than five parts throws and is logged.
                string[] arrSource = iNode.Attributes["o"].Value.Split(',');
                Int16 _type = 0;
                Int32.TryParse(arrSource[0], out this.Id);
                Int32.TryParse(arrSource[1], out this.SceneId);
                Int16.TryParse(arrSource[2], out _type);
                this.Type = (MediaItemType)_type;
                Int16.TryParse(arrSource[3], out this.depth);
                this.toBeDeleted = (arrSource[4] == "1");

                // The v, a and b child elements must all exist. A missing one throws after the o
                // fields are already set.
                this.VisualData = iNode["v"].InnerText;
                // value is HTML-encoded on write, and HtmlDecode is applied here to the
                // XML-unescaped InnerText.
                this.value = HttpUtility.HtmlDecode(iNode["a"].InnerText);
                this.value2 = iNode["b"].InnerText;

                #endregion
            }
            catch (Exception ex)
            {
                LogDAO.Write("BLUE", "MediaItem", ex);
            }
        }

        /// <summary>
        /// Changes and returns the instance passed in rather than a copy. Type, depth and the
        /// layout fields stay as they were.
        /// </summary>
        public static MediaItem asTemplate(MediaItem iMediaItem)
        {
            iMediaItem.Id = -1;
            iMediaItem.SceneId = -1;
            iMediaItem.value2 = "";
            iMediaItem.value = "";

            return iMediaItem;
        }

        /// <summary>
        /// Always returns a new instance. With inAsTemplate, ids become -1 and both values empty.
        /// Otherwise they come from the source, and in both cases the type, depth, flags and layout
        /// are copied.
        /// </summary>
        public static MediaItem CopyMediaItem(MediaItem inMediaItem, Boolean inAsTemplate)
        {
            MediaItem _mediaItem = new MediaItem();

            if (inAsTemplate)
            {
                _mediaItem.Id = -1;
                _mediaItem.SceneId = -1;
                _mediaItem.value = "";
                _mediaItem.value2 = "";
            }
            else
            {
                _mediaItem.Id = inMediaItem.Id;
                _mediaItem.SceneId = inMediaItem.SceneId;
                _mediaItem.value = inMediaItem.value;
                _mediaItem.value2 = inMediaItem.value2;
            }

            _mediaItem.centerPos = inMediaItem.centerPos;
            _mediaItem.depth = inMediaItem.depth;
            _mediaItem.fontSize = inMediaItem.fontSize;
            _mediaItem.foreColor = inMediaItem.foreColor;
            _mediaItem.isBold = inMediaItem.isBold;
            _mediaItem.isItalic = inMediaItem.isItalic;
            _mediaItem.lastModified = inMediaItem.lastModified;
            _mediaItem.textAlign = inMediaItem.textAlign;
            _mediaItem.toBeDeleted = inMediaItem.toBeDeleted;
            _mediaItem.Type = inMediaItem.Type;
            _mediaItem.updateLastModified = inMediaItem.updateLastModified;
            // Assigning VisualData copies every packed layout field and sets the copy's origZoom
            // to the source's zoom, not its origZoom. The Bounds and zoom lines after it assign
            // the same values again.
            _mediaItem.VisualData = inMediaItem.VisualData;
            _mediaItem.Bounds.Height = inMediaItem.Bounds.Height;
            _mediaItem.Bounds.Width = inMediaItem.Bounds.Width;
            _mediaItem.Bounds.X = inMediaItem.Bounds.X;
            _mediaItem.Bounds.Y = inMediaItem.Bounds.Y;
            _mediaItem.zoom = inMediaItem.zoom;

            return _mediaItem;
        }
        /// <summary>
        /// Reads attributes by position, so their order is fixed: id, value, value2, layout string,
        /// type. value is not HTML-decoded here. On an error the partly filled item is still
        /// returned.
        /// </summary>
        public static MediaItem getMediaItemFromXML(XmlNode iNode)
        {
            MediaItem _mediaItem = new MediaItem();
            try
            {
                XmlAttributeCollection _attrs = iNode.Attributes;
                _mediaItem.Id = Convert.ToInt32(_attrs[0].InnerText);
                _mediaItem.value = _attrs[1].InnerText;
                _mediaItem.value2 = _attrs[2].InnerText;
                _mediaItem.VisualData = _attrs[3].InnerText;
                _mediaItem.Type = (MediaItemType)Convert.ToInt32(_attrs[4].InnerText);
            }
            catch (Exception ex)
            {
                LogDAO.Write("MediaItem - getMediaItemFromXML", "BLUE", ex);
            }

            return _mediaItem;
        }

        public override string ToXmlString(CompactType iCompactType)
        {
            StringBuilder _sb = new StringBuilder();
            try
            {
                // The o attribute lists id, scene id, numeric type, depth and the delete flag in
                // the order parseXMLNode reads them. The v, a and b elements are written whatever
                // the compact type.
                _sb.Append("<m x='" + ((int)iCompactType).ToString()
                        + "' o='" + this.Id.ToString() + "," + this.SceneId.ToString()
                        + "," + ((Int16)this.Type).ToString()
                        + "," + this.depth.ToString()
                        + "," + (this.toBeDeleted ? 1 : 0).ToString() + "'>");

                _sb.Append("<v>" + this.VisualData + "</v>");
                _sb.Append("<a>" + HttpUtility.HtmlEncode(this.value) + "</a>");
                // value2 is encoded so markup characters in it stay text; reading takes its
                // InnerText as is.
                _sb.Append("<b>" + HttpUtility.HtmlEncode(this.value2) + "</b>");
                _sb.Append("</m>");
            }
            catch (Exception ex)
            {
                LogDAO.Write("MediaItem.ToXmlString", "BLUE", ex);
            }
            return _sb.ToString();

        }

        public override string ToString()
        {
            // For example, scene 3 and id 7 give 3 | 7 | followed by the eleven-part layout
            // string.
            return SceneId.ToString() + " | " + Id.ToString() + " | " + VisualData;
        }
    }
}
