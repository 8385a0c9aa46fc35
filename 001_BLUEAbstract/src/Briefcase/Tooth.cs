/*
 * Holds one tooth, the leaf of the Mouth, Spot and Tooth tree. It carries a spot id, tooth number,
 * stage, position, rotation, shift, BL angle, three enum values, an inherited Status and an
 * ObjData string. It converts between a SQL row and the two XML layouts Spot and Mouth use. Spot's
 * parser builds a Tooth from each child node, and Spot's writers embed this class's output. The
 * compact form packs twelve numbers into the 'o' attribute with no child list. The verbose form
 * writes one typed property per field, which the parser matches by property id.
 */
using System;
using System.Text;
using System.Xml;
using BLUE.Global.Abstract;
using System.Data.SqlClient;
using System.Diagnostics;
using Newtonsoft.Json;

namespace BLUE.Abstract.Briefcase
{
    /// <summary>
    /// The database object for a tooth
    /// </summary>
    public class Tooth : SpotItem
    {
        [JsonProperty("_t2")]
        public int ToothNum;
        [JsonProperty("_t3")]
        public int Stage;
        [JsonProperty("_t4")]
        public int Position;
        [JsonProperty("_t5")]
        public int Rotation;
        [JsonProperty("_t6")]
        public int Shift;
        [JsonProperty("_t7")]
        public int BLAngle;
        /// <summary>
        /// ToothGroup, Type and Condition are carried as integers: cast from the 'grp', 'typ' and
        /// 'condition' columns, written through a short cast and cast back without a range check.
        /// </summary>
        [JsonProperty("_t8")]
        public ToothCategory ToothGroup;
        [JsonProperty("_t9")]
        public ToothType Type;
        [JsonProperty("_t10")]
        public ToothConditionType Condition;
        /// <summary>
        /// SpotId defaults to -1 while the other ints default to 0; a failed int.TryParse sets it
        /// to 0 as well.
        /// </summary>
        [JsonProperty("_t1")]
        public int SpotId = -1;
        [JsonProperty("_t11")]
        public string ObjData = "";

        ///<summary>
        /// Constructors
        ///</summary>
        ///<returns>None.</returns>
        public Tooth()
        {
            // Only this constructor marks a tooth New. The row and XML constructors do not chain
            // to it and take Status from the data instead.
            Status = StatusType.New;
        }
        /// <summary>
        /// Status comes from the 'status' column here. A NULL in any numeric column throws, the
        /// error is logged, and later fields keep their defaults.
        /// </summary>
        public Tooth(SqlDataReader iReader)
        {
            try
            {
                Id = Convert.ToInt32(iReader["id"]);
                SpotId = Convert.ToInt32(iReader["spot_id"]);
                ToothNum = Convert.ToInt32(iReader["num"]);
                Stage = Convert.ToInt32(iReader["stage"]);
                Position = Convert.ToInt32(iReader["position"]);
                Rotation = Convert.ToInt32(iReader["rotation"]);
                Shift = Convert.ToInt32(iReader["shift"]);
                BLAngle = Convert.ToInt32(iReader["bl"]);
                ToothGroup = (ToothCategory)Convert.ToInt32(iReader["grp"]);
                Type = (ToothType)Convert.ToInt32(iReader["typ"]);
                Status = (StatusType)Convert.ToInt32(iReader["status"]);
                Condition = (ToothConditionType)Convert.ToInt32(iReader["condition"]);
                ObjData = iReader["objData"].ToString();
            }
            catch (Exception lException)
            {
                BLUE.Global.DAO.LogDAO.Write("Tooth.Parse", "BLUE", lException, EventLogEntryType.Error, true);
            }
        }
        /// <summary>
        /// iType defaults to Compact, the form ToXmlString writes, and an empty string leaves every
        /// default.
        /// </summary>
        public Tooth(string iXmlString, XmlStringTypes iType = XmlStringTypes.Compact)
        {
            try
            {
                if (iXmlString != "")
                {
                    XmlDocument lDoc = new XmlDocument();
                    lDoc.LoadXml(iXmlString);
                    parseXMLNode(lDoc.DocumentElement, iType);
                }
            }
            catch (Exception lException)
            {
                BLUE.Global.DAO.LogDAO.Write("Tooth", "BLUE", lException, EventLogEntryType.Error, true);
            }
        }
        /// <summary>
        /// Has no try/catch, so a bad node throws through Spot's parser to its caller.
        /// </summary>
        public Tooth(XmlNode iXmlNode, XmlStringTypes iType = XmlStringTypes.Compact)
        {
            parseXMLNode(iXmlNode, iType);
        }
        #region DataType Conversion.

        private void parseXMLNode(XmlNode iNode, XmlStringTypes iType)
        {
            // The 'o' attribute must hold twelve values in this order: Id, SpotId, ToothNum,
            // Stage, Position, Rotation, Shift, BLAngle, group, type, status, condition. Example:
            // '5,12,3,1,0,15,-2,4,1,2,0,3' gives Rotation 15, Shift -2 and Condition 3. Fewer than
            // twelve values throws, and any non-numeric value becomes 0.
            if (iType == XmlStringTypes.Compact)
            {
                string[] lValueSplit = iNode.Attributes["o"].Value.Split(',');
                int.TryParse(lValueSplit[0], out this.Id);
                int.TryParse(lValueSplit[1], out this.SpotId);
                int.TryParse(lValueSplit[2], out this.ToothNum);
                int.TryParse(lValueSplit[3], out this.Stage);
                int.TryParse(lValueSplit[4], out this.Position);
                int.TryParse(lValueSplit[5], out this.Rotation);
                int.TryParse(lValueSplit[6], out this.Shift);
                int.TryParse(lValueSplit[7], out this.BLAngle);
                // int.TryParse needs an int out variable, so each enum value is parsed into a
                // temporary and then cast. A non-numeric value leaves the temporary at 0 and
                // yields enum value 0.
                int tGroup = 0;
                int.TryParse(lValueSplit[8], out tGroup);
                this.ToothGroup = (ToothCategory)tGroup;
                int tType = 0;
                int.TryParse(lValueSplit[9], out tType);
                this.Type = (ToothType)tType;
                int tStatus = 0;
                int.TryParse(lValueSplit[10], out tStatus);
                this.Status = (StatusType)tStatus;
                int tCond = 0;
                int.TryParse(lValueSplit[11], out tCond);
                this.Condition = (ToothConditionType)tCond;
                // InnerText already reverses the HtmlEncode applied when writing, so ObjData round-trips.
                ObjData = iNode["d"].InnerText;
            }
            else
            {
                // Ids with no case are skipped, including the 'Type' class-name entry, and a child
                // without an 'id' attribute throws. Int fields fall back to 0 on bad text, while
                // the four enum cases use Convert.ToInt32 and throw instead.
                foreach (XmlNode lNode in iNode.ChildNodes)
                {
                    switch (lNode.Attributes["id"].Value)
                    {
                        case "Id":
                            int.TryParse(lNode.InnerText, out this.Id);
                            break;
                        case "SpotId":
                            int.TryParse(lNode.InnerText, out this.SpotId);
                            break;
                        case "ToothNum":
                            int.TryParse(lNode.InnerText, out this.ToothNum);
                            break;
                        case "Stage":
                            int.TryParse(lNode.InnerText, out this.Stage);
                            break;
                        case "Position":
                            int.TryParse(lNode.InnerText, out this.Position);
                            break;
                        case "Rotation":
                            int.TryParse(lNode.InnerText, out this.Rotation);
                            break;
                        case "Shift":
                            int.TryParse(lNode.InnerText, out this.Shift);
                            break;
                        case "BLAngle":
                            int.TryParse(lNode.InnerText, out this.BLAngle);
                            break;
                        case "ToothGroup":
                            this.ToothGroup = (ToothCategory)Convert.ToInt32(lNode.InnerText);
                            break;
                        // The enum uses the key 'TType' because ToFlashObject already writes
                        // 'Type' as the class-name string, so the two property ids stay distinct.
                        case "TType":
                            this.Type = (ToothType)Convert.ToInt32(lNode.InnerText);
                            break;
                        case "Status":
                            this.Status = (StatusType)Convert.ToInt32(lNode.InnerText);
                            break;
                        case "Condition":
                            this.Condition = (ToothConditionType)Convert.ToInt32(lNode.InnerText);
                            break;
                        case "ObjData":
                            ObjData = System.Web.HttpUtility.HtmlDecode(lNode.InnerText);
                            break;
                    }
                }
            }
        }
        #endregion

        #region Conversion Functions.
        /// <summary>
        /// The twelve 'o' values must stay in the order the compact parser reads them. The four
        /// enums are written as short values. Errors are logged and the partial string built so far
        /// is returned.
        /// </summary>
        public override string ToXmlString()
        {
            StringBuilder lStringBuilder = new StringBuilder();

            try
            {
                lStringBuilder.Append("<to o='"+this.Id.ToString()+","+this.SpotId.ToString()+","+this.ToothNum.ToString()+","+
                    this.Stage.ToString()+","+this.Position.ToString()+","+this.Rotation.ToString()+","+this.Shift.ToString()+","+
                    this.BLAngle.ToString()+","+((short)this.ToothGroup).ToString()+","+((short)this.Type).ToString()+","+
                    ((short)this.Status).ToString()+","+((short)this.Condition).ToString()+"'>");
                lStringBuilder.Append("<d>" + System.Web.HttpUtility.HtmlEncode(this.ObjData) + "</d>");
                lStringBuilder.Append("</to>");

            }
            catch (Exception lException)
            {
                BLUE.Global.DAO.LogDAO.Write("Tooth.ToXmlString", "BLUE", lException, EventLogEntryType.Error, true);
            }

            return lStringBuilder.ToString();
        }

        /// <summary>
        /// Property ids must match the verbose parser's case labels exactly, e.g. 'TType' for the
        /// enum and 'Type' for the class name. There is no try/catch, so failures reach Spot's
        /// ToFlashObject.
        /// </summary>
        public override string ToFlashObject()
        {
            StringBuilder lStringBuilder = new StringBuilder();
            lStringBuilder.Append("<object>");
            lStringBuilder.Append("<property id='Type'><string>Tooth</string></property>");
            lStringBuilder.Append("<property id='Id'><number>" + Id.ToString() + "</number></property>");
            lStringBuilder.Append("<property id='SpotId'><number>" + SpotId.ToString() + "</number></property>");
            lStringBuilder.Append("<property id='ToothNum'><number>" + ToothNum.ToString() + "</number></property>");
            lStringBuilder.Append("<property id='Stage'><number>" + Stage.ToString() + "</number></property>");
            lStringBuilder.Append("<property id='Position'><number>" + Position.ToString() + "</number></property>");
            lStringBuilder.Append("<property id='Rotation'><number>" + Rotation.ToString() + "</number></property>");
            lStringBuilder.Append("<property id='Shift'><number>" + Shift.ToString() + "</number></property>");
            lStringBuilder.Append("<property id='BLAngle'><number>" + BLAngle.ToString() + "</number></property>");
            lStringBuilder.Append("<property id='ToothGroup'><number>" + ((short)ToothGroup).ToString() + "</number></property>");
            lStringBuilder.Append("<property id='TType'><number>" + ((short)Type).ToString() + "</number></property>");
            lStringBuilder.Append("<property id='Status'><number>" + ((short)Status).ToString() + "</number></property>");
            lStringBuilder.Append("<property id='Condition'><number>" + ((short)Condition).ToString() + "</number></property>");
            lStringBuilder.Append("<property id='ObjData'><string>" + System.Web.HttpUtility.HtmlEncode(ObjData) + "</string></property>");
            lStringBuilder.Append("</object>");

            return lStringBuilder.ToString();
        }
        #endregion
    }
}
