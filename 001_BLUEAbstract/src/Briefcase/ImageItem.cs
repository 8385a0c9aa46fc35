/*
 * Models one item placed on a client image and moves it between a database row, a compact XML
 * element and JSON. Its geometry and styling live in separate fields but travel as one
 * comma-joined string through VisualData, whose layout depends on MediaType. Every loader
 * therefore sets MediaType before it assigns VisualData. ToXmlString writes the ii element that
 * parseXMLNode reads back: the numbers are packed into the o attribute and the text fields are
 * HTML-encoded in child elements. The row and string constructors log load failures through LogDAO
 * and leave the object partly filled, while the XmlNode constructor lets them propagate.
 */
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using Newtonsoft.Json;
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Security.Claims;
using System.Text;
using System.Web;
using System.Xml;

namespace BLUE.Abstract.Briefcase
{ 
    public class ImageItem : ClassBase
    { public ImageItem() {

       }

        /// <summary>
        /// Reads one row by column name. MediaType (tMedia_id) is assigned before value2 goes into
        /// VisualData because the setter picks its parsing layout from MediaType. Any failing
        /// conversion, such as a DBNull in depth, is logged, and the fields after it keep their
        /// initializer values.
        /// </summary>
        public ImageItem(SqlDataReader iReader)
        {
            try
            {
                this.Id = Convert.ToInt32(iReader["id"]);
                this.ClientImageId = Convert.ToInt32(iReader["image_id"]);
                this.MediaType = (MediaItemType)Convert.ToInt16(iReader["tMedia_id"]);
                this.Title = iReader["value1"].ToString();
                this.VisualData = iReader["value2"].ToString();
                this.Description = iReader["value3"].ToString();
                this.Depth = Convert.ToInt16(iReader["depth"]);
                this.UserId = Convert.ToInt32(iReader["user_id"]);
                this.UserName = Tools.GetFullName(iReader["user_name"].ToString());
                this.DateCreated = Convert.ToDateTime(iReader["tcreated"]);
                
            }
            catch (Exception ex)
            { 
                LogDAO.Write("ImageItem.Parse", "BLUE", ex, EventLogEntryType.Error, true); 
            }

        }

        /// <summary>
        /// An empty string leaves every field at its initializer value; malformed XML thrown by
        /// LoadXml is caught and logged.
        /// </summary>
        public ImageItem(string iXmlString, XmlStringTypes iType)
        {
            try
            {
                if (iXmlString != "")
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(iXmlString);
                    this.parseXMLNode(xmlDoc.DocumentElement, iType);
                }
            }
            catch (Exception ex)
            { 
                LogDAO.Write("ImageItem", "BLUE", ex, EventLogEntryType.Error, true); 
            }
        }

        /// <summary>
        /// Unlike the string constructor this has no try block, so a missing o attribute or child
        /// element throws to the caller.
        /// </summary>
        public ImageItem(XmlNode iXmlNode, XmlStringTypes iType)
        {
            this.parseXMLNode(iXmlNode, iType);
        }

        /// <summary>
        /// Only the Default format is understood; any other type leaves the defaults. It expects
        /// the layout ToXmlString writes: o = "Id,ClientImageId,MediaType,Depth,Ticks,UserId" and
        /// children t, v, d, u. A number that fails TryParse becomes 0, while fewer than six o
        /// values throws IndexOutOfRangeException.
        /// </summary>
        private void parseXMLNode(XmlNode iNode, XmlStringTypes iType)
        {
            if (iType == XmlStringTypes.Default)
            {
                short iShort = 0;
                long iLong = 0;
                var iAttributes = iNode.Attributes["o"].Value.Split(',');
                int.TryParse(iAttributes[0], out int iId);
                this.Id = iId;
                int.TryParse(iAttributes[1], out int iClientImageId);
                this.ClientImageId = iClientImageId;
                // MediaType is fixed here, ahead of the v element below, so the VisualData setter
                // splits that text with the right layout.
                short.TryParse(iAttributes[2], out iShort);
                this.MediaType = (MediaItemType)iShort;
                short.TryParse(iAttributes[3], out iShort);
                this.Depth = iShort;
                // Ticks restore the exact instant ToXmlString wrote, but new DateTime(long) gives
                // Kind Unspecified, so a local or UTC marker is not carried over.
                long.TryParse(iAttributes[4], out iLong);
                this.DateCreated = new DateTime(iLong);
                int.TryParse(iAttributes[5], out int iUserId);
                this.UserId = iUserId;
                this.Title = HttpUtility.HtmlDecode(iNode["t"].InnerText);
                this.VisualData = HttpUtility.HtmlDecode(iNode["v"].InnerText);
                this.Description = HttpUtility.HtmlDecode(iNode["d"].InnerText);
                this.UserName = HttpUtility.HtmlDecode(iNode["u"].InnerText);
                
            }
       }

        [JsonProperty("_ii1")]
        public int ClientImageId = 0;

        /// <summary>
        /// With the initial Arrow type, VisualData is kept as an opaque string until MediaType
        /// changes.
        /// </summary>
        [JsonProperty("_ii2")]
        public MediaItemType MediaType = MediaItemType.Arrow;

        [JsonProperty("_ii3")]
        public short Depth = 0;

        [JsonProperty("_ii4")]
        public string Title = string.Empty;

        [JsonProperty("_ii5")]
        public string Description = string.Empty;

        [JsonProperty("_ii6")]
        public int UserId = -1;

        [JsonProperty("_ii7")]
        public string UserName = string.Empty;

        [JsonProperty("_ii8")]
        public DateTime DateCreated = DateTime.Now;

        /// <summary>
        /// These have no short JSON name of their own. The default VisualData layout carries all of
        /// them, and the Annotation layout carries P1 and P2.
        /// </summary>
        public int X;
        public int Y;
        public int P1x;
        public int P1y;
        public int P2x;
        public int P2y;
        public int P3x;
        public int P3y;
        public float Rotation;

        /// <summary>
        /// The current MediaType decides both the string the getter builds and how the setter
        /// splits it. Changing MediaType after an assignment changes what the getter returns, not
        /// what was stored.
        /// </summary>
        [JsonProperty("_ii9")]
        public string VisualData
        {
            get
            {
                string iString = string.Empty;
                switch (this.MediaType)
                {
                    // Layout "LineColorArgb,P1x,P1y,P2x,P2y". With a white line and points (5,6)
                    // and (7,8) this gives "-1,5,6,7,8", because white's ARGB 0xFFFFFFFF is -1 as
                    // a signed int.
                    case MediaItemType.Annotation:
                        {
                            iString = this.LineColor.ToArgb().ToString() + "," + this.P1x.ToString() + "," + this.P1y.ToString()
                                + "," + this.P2x.ToString() + "," + this.P2y.ToString();
                            break;
                        }
                    // These three types keep whatever string was assigned, unparsed, in the
                    // private visualData field.
                    case MediaItemType.Chalk:
                    case MediaItemType.Arrow:
                    case MediaItemType.Rectangle:
                        {
                            iString = this.visualData;
                            break;
                        }
                    // With all initializer values this yields
                    // "0,0,0,0,0,0,0,0,1,2,-1,1,-1,0.2,100,100,0", which is 17 fields with white
                    // written as -1.
                    default:
                        {
                            // The fixed order is
                            // X,Y,P1x,P1y,P2x,P2y,P3x,P3y,P3Value,LineThickness,LineColor,LineAlpha,FillColor,FillAlpha,W,H,Rotation.
                            // Floats use the invariant culture, so the decimal separator never
                            // collides with the field separator.
                            iString = this.X.ToString() + "," + this.Y.ToString() + "," + this.P1x.ToString() + "," + this.P1y.ToString()
                            + "," + this.P2x.ToString() + "," + this.P2y.ToString() + "," + this.P3x.ToString() + "," + this.P3y.ToString()
                            + "," + this.P3Value.ToString(CultureInfo.InvariantCulture) + "," + this.LineThickness.ToString() + "," + this.LineColor.ToArgb().ToString()
                            + "," + this.LineAlpha.ToString(CultureInfo.InvariantCulture) + "," + this.FillColor.ToArgb().ToString() + "," + this.FillAlpha.ToString(CultureInfo.InvariantCulture)
                            + "," + this.W.ToString() + "," + this.H.ToString() + "," + this.Rotation.ToString(CultureInfo.InvariantCulture);
                            break;
                        }
                }
                
                return iString;
            }

            set
            {
                // An empty value, such as a DBNull column turned into "" by ToString, leaves every
                // field as it was.
                if (value.Length > 0)
                {
                    switch (this.MediaType)
                    {
                        case MediaItemType.Annotation:
                            {
                                string[] iComps = value.Split(',');
                                // Convert.ToInt32 throws on a non-numeric color instead of
                                // defaulting to 0 as TryParse does. A value holding only the color
                                // sets LineColor and leaves the points alone.
                                this.LineColor = Color.FromArgb(Convert.ToInt32(iComps[0]));
                                // Once there is more than one component, all five are read, so
                                // "-1,5" throws at iComps[2].
                                if (iComps.Length > 1)
                                {
                                    int.TryParse(iComps[1], out int iP1x);
                                    this.P1x = iP1x;
                                    int.TryParse(iComps[2], out int iP1y);
                                    this.P1y = iP1y;
                                    int.TryParse(iComps[3], out int iP2x);
                                    this.P2x = iP2x;
                                    int.TryParse(iComps[4], out int iP2y);
                                    this.P2y = iP2y;
                                }
                                break;
                            }
                        case MediaItemType.Chalk:
                        case MediaItemType.Arrow:
                        case MediaItemType.Rectangle:
                        { this.visualData = value;
                               break;
                        }

                        default:
                            {
                                // Needs all 17 fields in the getter's order, and fewer throws
                                // IndexOutOfRangeException. Floats parse with the invariant
                                // culture to match the getter, while ints use the current culture.
                                string[] iComps = value.Split(',');
                                int.TryParse(iComps[0], out int iX);
                                this.X = iX;
                                int.TryParse(iComps[1], out int iY);
                                this.Y = iY;
                                int.TryParse(iComps[2], out int iP1x);
                                this.P1x = iP1x;
                                int.TryParse(iComps[3], out int iP1y);
                                this.P1y = iP1y;
                                int.TryParse(iComps[4], out int iP2x);
                                this.P2x = iP2x;
                                int.TryParse(iComps[5], out int iP2y);
                                this.P2y = iP2y;
                                int.TryParse(iComps[6], out int iP3x);
                                this.P3x = iP3x;
                                int.TryParse(iComps[7], out int iP3y);
                                this.P3y = iP3y;
                                float.TryParse(iComps[8], NumberStyles.Float, CultureInfo.InvariantCulture, out float iFloat);
                                this.P3Value = iFloat;
                                short.TryParse(iComps[9], out short iShort);
                                this.LineThickness = iShort;
                                // Both colors go through Convert.ToInt32 and throw on bad text
                                // rather than falling back to 0.
                                this.LineColor = Color.FromArgb(Convert.ToInt32(iComps[10]));
                                float.TryParse(iComps[11], NumberStyles.Float, CultureInfo.InvariantCulture, out iFloat);
                                this.LineAlpha = iFloat;
                                this.FillColor = Color.FromArgb(Convert.ToInt32(iComps[12]));
                                float.TryParse(iComps[13], NumberStyles.Float, CultureInfo.InvariantCulture, out iFloat);
                                this.FillAlpha = iFloat;
                                int.TryParse(iComps[14], out int iW);
                                this.W = iW;
                                int.TryParse(iComps[15], out int iH);
                                this.H = iH;
                                float.TryParse(iComps[16], NumberStyles.Float, CultureInfo.InvariantCulture, out iFloat);
                                this.Rotation = iFloat;
                                break;
                            }
                    }                    
                }
            }
        }

        public float P3Value = 1;

        public short LineThickness = 2;

        public Color LineColor = Color.White;

        public float LineAlpha = 1;

        public Color FillColor = Color.White;

        public float FillAlpha = 0.2f;

        public int W = 100;

        public int H = 100;

        /// <summary>
        /// Used only while MediaType is Chalk, Arrow or Rectangle.
        /// </summary>
        private string visualData = string.Empty;

        /// <summary>
        /// The o values are all numeric, so they need no escaping inside the single-quoted
        /// attribute. Text goes through HtmlEncode so that &lt;, &amp; and quotes cannot break the
        /// element. On failure the exception is logged and the partly built string is returned.
        /// </summary>
        public override string ToXmlString()
        {
            StringBuilder iBuilder = new StringBuilder();
            try
            { 
                iBuilder.Append("<ii o='" + Id.ToString() + "," + this.ClientImageId.ToString()
                    + "," + ((short)this.MediaType).ToString()
                    + "," + this.Depth.ToString()
                    + "," + this.DateCreated.Ticks.ToString()
                    + "," + this.UserId.ToString() + "'>");
                iBuilder.Append("<t>" + HttpUtility.HtmlEncode(this.Title) + "</t>");
                // The VisualData getter runs here, so the v text reflects the current MediaType.
                iBuilder.Append("<v>" + HttpUtility.HtmlEncode(this.VisualData) + "</v>");
                iBuilder.Append("<d>" + HttpUtility.HtmlEncode(this.Description) + "</d>");
                iBuilder.Append("<u>" + HttpUtility.HtmlEncode(this.UserName) + "</u>");
                iBuilder.Append("</ii>");
            }
            catch (Exception ex)
            {
                LogDAO.Write("ImageItem.ToXmlString", "BLUE", ex, EventLogEntryType.Error, true);
            }

            return iBuilder.ToString();
        }
       
    }
}
