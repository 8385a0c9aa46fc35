/*
 * Describes one media item placed on a scene, with its position, size and text styling, loaded
 * from a SQL row. The layout and style values live in separate public fields. The visualData
 * property packs them into one comma-separated string, which is the form stored in the visData
 * column and carried under a JSON name. parseSqlReader passes visData through the visualData
 * setter, so the setter's handling of short strings decides how rows with fewer values load.
 * ToString joins the id and the two text values with pipes.
 */
using System;
using System.Data.SqlClient;
using System.Drawing;
using System.Globalization;
using BLUE.Global.DAO;
using Newtonsoft.Json;

namespace BLUE.Abstract.Generic
{
    public class MediaItemBi
    {
        [JsonProperty("_mib1")]
        public int id;
        [JsonProperty("_mib2")]
        public int sceneId;
        [JsonProperty("_mib3")]
        public MediaItemType type;
        [JsonProperty("_mib4")]
        public short depth;
        public int x;
        public int y;
        public int width;
        public int height;
        [JsonProperty("_mib7")]
        public string visualData
        {
            // Writes eleven values in a fixed order: x, y, width, height, zoom, color as a signed
            // ARGB integer, font size, bold and italic as 0 or 1, alignment as its numeric enum
            // value, and centerPos. Example: zero geometry, zoom 1, opaque black, size 9, TopLeft
            // and centerPos 0 give 0,0,0,0,1,-16777216,9,0,0,1,0.
            get { return this.x.ToString() + "," + this.y.ToString() + "," + this.width.ToString() + "," + this.height.ToString() + "," + this.zoom.ToString(CultureInfo.InvariantCulture) + "," + this.foreColor.ToArgb().ToString() + "," + this.fontSize.ToString(CultureInfo.InvariantCulture) + "," + Convert.ToSByte(this.isBold).ToString() + "," + Convert.ToSByte(this.isItalic).ToString() + "," + ((short)this.textAlign).ToString() +","+ this.centerPos.ToString(); }
            set
            {
                try
                {
                    // Only the first four fields are required. Each later field is read only when
                    // present, so shorter strings keep the current values for the rest. Zoom and
                    // fontSize use the invariant culture, so they always carry a decimal point.
                    String[] vArray = value.Split(',');
                    // Fewer than four values, or a non-numeric one, throws. The exception is
                    // logged, and fields assigned before it keep their new values while later ones
                    // keep their old values.
                    this.x = Convert.ToInt32(vArray[0]);
                    this.y = Convert.ToInt32(vArray[1]);
                    this.width = Convert.ToInt32(vArray[2]);
                    this.height = Convert.ToInt32(vArray[3]);
                    if (vArray.Length > 4)
                        this.zoom = (float)Convert.ToDouble(vArray[4], CultureInfo.InvariantCulture);
                    if (vArray.Length > 5)
                        this.foreColor = Color.FromArgb(Convert.ToInt32(vArray[5]));
                    // Unlike the other values, this parse never throws: an unparsable size sets
                    // fontSize to 0 and reading continues.
                    if (vArray.Length > 6)
                        float.TryParse(vArray[6], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out this.fontSize);
                    if (vArray.Length > 7)
                        this.isBold = Convert.ToBoolean(Convert.ToInt16(vArray[7]));
                    if (vArray.Length > 8)
                        this.isItalic = Convert.ToBoolean(Convert.ToInt16(vArray[8]));
                    // Enum.Parse accepts both a name and a number. The getter's numeric form (1
                    // for TopLeft) and a stored name such as MiddleLeft both load.
                    if (vArray.Length > 9)
                        this.textAlign = (ContentAlignment)Enum.Parse(typeof(ContentAlignment), vArray[9]);
                    if (vArray.Length > 10)
                        this.centerPos = Convert.ToInt16(vArray[10]);                    
                }
                catch (Exception ex) { LogDAO.Write("MediaItemBi.visualData", "BLUE", ex); }
            }
        }
        [JsonProperty("_mib5")]
        public String value_e = "";
        [JsonProperty("_mib6")]
        public String value_n = "";

        /// <summary>
        /// These defaults of 1 and 9 match the values that a row with null visData receives.
        /// </summary>
        public float zoom = 1f;
        public float fontSize = 9.0f;
        public Boolean isBold;
        public Boolean isItalic;
        /// <summary>
        /// Starts as Color.Empty, whose ToArgb is 0, so an unset color is written as 0.
        /// </summary>
        public Color foreColor;
        public ContentAlignment textAlign = ContentAlignment.TopLeft;
        public short centerPos;

        public MediaItemBi()
        {

        }
        public MediaItemBi(SqlDataReader iReader)
        {
            parseSqlReader(iReader);
        }

        #region parseString
        /// <summary>
        /// Reads columns by name from the current row. A null visData gets a default string: origin
        /// 0,0, no size, zoom 1, ARGB 0 (transparent black), size 9, not bold or italic, MiddleLeft
        /// and centerPos 0. Exceptions are logged, and fields not yet read keep their earlier
        /// values.
        /// </summary>
        public void parseSqlReader(SqlDataReader iReader)
        {
            try{
                this.id = Convert.ToInt32(iReader["id"]);
                this.sceneId = Convert.ToInt32(iReader["scene_id"]);
                this.type = (MediaItemType)Convert.ToInt16(iReader["tMedia_id"]);
                this.depth = Convert.ToInt16(iReader["depth"]);
                this.visualData = iReader["visData"] == DBNull.Value ? "0,0,0,0,1,0,9,0,0,MiddleLeft,0" : iReader["visData"].ToString();
                this.value_e = iReader["value_e"].ToString();
                this.value_n = iReader["value_n"].ToString();
            }
            catch (Exception e) { LogDAO.Write("MediaItemBi.Parse", "BLUE", e); }
        }

        #endregion

        #region String Master

        /// <summary>
        /// Example: id 12 with value_e "a" and value_n "b" gives 12|a|b.
        /// </summary>
        public override string ToString()
        {
            return this.id.ToString() + "|" + this.value_e + "|" + this.value_n;
        }
        #endregion

    }
}
