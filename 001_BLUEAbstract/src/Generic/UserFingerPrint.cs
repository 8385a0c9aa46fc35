/*
 * Carries one user's fingerprint template along with its organization, finger, quality, size and a
 * password. It moves between a SQL data reader, a compact XML element and JSON. Template bytes and
 * the password are held in one form in memory and shown in another: BufferString and the private
 * _password apply Transform.Encrypt on get and Transform.Decrypt on set. So the reader, the XML
 * and the JSON buffer field all carry the transformed form. Static helpers map each finger to a
 * single bit and back.
 */
using System;
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using Newtonsoft.Json;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Text;
using System.Web;
using System.Xml;

namespace BLUE.Abstract.Generic
{
    public class UserFingerPrint : FingerPrintBase
    {
        [JsonProperty("_ufp1")]       public int OrgId = -1;
        [JsonIgnore]                  public ObjectStatusType ObjState;
        [JsonProperty("_ufp2")]       public int UserId = -1;
        [JsonProperty("_ufp3")]       public int Quality;
        [JsonProperty("_ufp4")]       public int Size;
        [JsonProperty("_ufp5")]       public string Password = string.Empty;

        /// <summary>
        /// Each finger gets its own bit: left pinky 0x0001 up to left thumb 0x0010, then right
        /// thumb 0x0020 up to right pinky 0x0200, so several fingers can be ORed into one mask. Any
        /// finger not listed gives 0.
        /// </summary>
        public static int FingerMaskValue(FingerTypes iFinger)
        {
            switch (iFinger)
            {
                case FingerTypes.Right_Thumb: return 0x0020;
                case FingerTypes.Right_Index: return 0x0040;
                case FingerTypes.Right_Middle: return 0x0080;
                case FingerTypes.Right_Ring: return 0x0100;
                case FingerTypes.Right_Pinky: return 0x0200;
                case FingerTypes.Left_Thumb: return 0x0010;
                case FingerTypes.Left_Index: return 0x0008;
                case FingerTypes.Left_Middle: return 0x0004;
                case FingerTypes.Left_Ring: return 0x0002;
                case FingerTypes.Left_Pinky: return 0x0001;
                default: return 0;
            }
        }

        /// <summary>
        /// Reverses FingerMaskValue for single bits only. A combined mask such as 0x0003 (left
        /// pinky plus left ring) matches no case and returns Unknown.
        /// </summary>
        public static FingerTypes FingerTypeFromValue(int iMask)
        {
            switch (iMask)
            {
                case 0x0001: return FingerTypes.Left_Pinky;
                case 0x0002: return FingerTypes.Left_Ring;
                case 0x0004: return FingerTypes.Left_Middle;
                case 0x0008: return FingerTypes.Left_Index;
                case 0x0010: return FingerTypes.Left_Thumb;
                case 0x0020: return FingerTypes.Right_Thumb;
                case 0x0040: return FingerTypes.Right_Index;
                case 0x0080: return FingerTypes.Right_Middle;
                case 0x0100: return FingerTypes.Right_Ring;
                case 0x0200: return FingerTypes.Right_Pinky;
                default: return FingerTypes.Unknown;
            }
        }

        /// <summary>
        /// Password keeps the Transform.Decrypt result, while this property hands out the
        /// Transform.Encrypt form, which is what the pss column and the p XML element carry.
        /// </summary>
        private string _password
        {
            get { return Transform.Encrypt(Password, Ramz.dnaRamz, Ramz.rnaRamz); }
            set { Password = Transform.Decrypt(value, Ramz.dnaRamz, Ramz.rnaRamz); }
        }

        /// <summary>
        /// The getter base64-encodes TemplateByte and passes the text through Transform.Encrypt; a
        /// null template becomes an empty string first. The setter reverses these steps and ignores
        /// an empty decrypted result. It also swallows base64 errors, so in both cases TemplateByte
        /// keeps its previous value.
        /// </summary>
        [JsonProperty("_ufp6")]       public string BufferString
        {
            get
            {
                String _tmp = "";
                Byte[] _bytData = base.TemplateByte;
                if (_bytData != null)
                {
                    try
                    {
                        _tmp = Convert.ToBase64String(_bytData);
                    }
                    catch (Exception e)
                    {
                        _tmp = "";
                    }
                }
                else
                {
                    _tmp = "";
                }
                return Transform.Encrypt(_tmp, Ramz.dnaRamz, Ramz.rnaRamz);
            }
            set
            {
                String _tmp = Transform.Decrypt(value, Ramz.dnaRamz, Ramz.rnaRamz);
                 try
                {
                    if(_tmp.Length > 0)
                    {
                        base.TemplateByte = Convert.FromBase64String(_tmp);
                    }
                }
                catch (Exception e)
                {

                }
            }
        }

        public UserFingerPrint()
        {
            Id = -1;
            Status = StatusType.Active;
        }

        /// <summary>
        /// Columns are read in order. The first failing conversion, such as a DBNull qua, ends the
        /// read and is logged, and later fields such as DateCreated, Status and the password keep
        /// their defaults.
        /// </summary>
        public UserFingerPrint(SqlDataReader iReader)
        {
            try
            {
                Id = Convert.ToInt32(iReader["id"]);
                OrgId = Convert.ToInt32(iReader["org_id"]);
                UserId = Convert.ToInt32(iReader["user_id"]);
                Finger = (FingerTypes)Convert.ToInt32(iReader["finger"]);
                BufferString = iReader["buf"].ToString();
                Quality = Convert.ToInt32(iReader["qua"]);
                Size = Convert.ToInt32(iReader["size"]);
                DateCreated = Convert.ToDateTime(iReader["tcreated"]);
                Status = (StatusType)Convert.ToInt32(iReader["status"]);
                _password = iReader["pss"].ToString();
            }
            catch (Exception e)
            {
                LogDAO.Write("UserFingerPrint.Parse", "BLUE", e, EventLogEntryType.Error, true, null);
            }
        }

        /// <summary>
        /// An empty string parses nothing. Load and parse exceptions are logged here, while the
        /// XmlNode constructor lets them reach the caller.
        /// </summary>
        public UserFingerPrint(String iXmlString, XmlStringTypes iType = XmlStringTypes.XmlNode)
        {
            try
            {
                if (iXmlString != "")
                {
                    XmlDocument _doc = new XmlDocument();
                    _doc.LoadXml(iXmlString);
                    parseXMLNode(_doc.DocumentElement, iType);
                }
            }
            catch (Exception e)
            {
                LogDAO.Write("UserFingerPrint", "BLUE", e, EventLogEntryType.Error, true, null);
            }
        }

        public UserFingerPrint(XmlNode iXmlNode, XmlStringTypes iType = XmlStringTypes.XmlNode)
        {
            parseXMLNode(iXmlNode, iType);
        }

        private void parseXMLNode(XmlNode iNode, XmlStringTypes iType)
        {
            if (iType == XmlStringTypes.XmlNode)
            {
                Int16 _i16 = 0;
                Int64 _i64 = 0;

                // The o attribute holds eight parts in the order ToXmlString writes them: Id,
                // OrgId, UserId, Finger, Quality, Size, Status and DateCreated ticks. Fewer parts
                // throw IndexOutOfRangeException, and a non-numeric part becomes 0 through
                // TryParse, so Id then reads 0 rather than -1.
                String[] _o = iNode.Attributes["o"].Value.Split(',');

                Int32.TryParse(_o[0], out Id);
                Int32.TryParse(_o[1], out OrgId);
                Int32.TryParse(_o[2], out UserId);

                Int16.TryParse(_o[3], out _i16); Finger = (FingerTypes)_i16;

                Int32.TryParse(_o[4], out Quality);
                Int32.TryParse(_o[5], out Size);

                Int16.TryParse(_o[6], out _i16); Status = (StatusType)_i16;
                // The ticks rebuild the instant that was written, with DateTimeKind.Unspecified.
                Int64.TryParse(_o[7], out _i64); DateCreated = new DateTime(_i64);

                // Both children are HTML-decoded and then go through the same setters the reader
                // constructor uses, so b and p must hold the transformed forms. A missing b or p
                // element throws NullReferenceException.
                BufferString = HttpUtility.HtmlDecode(iNode["b"].InnerText);
                _password = HttpUtility.HtmlDecode(iNode["p"].InnerText);

            }
        }

        public override string ToXmlString()
        {
            StringBuilder _sb = new StringBuilder();
            try
            {
                _sb.Append("<fp o='" + Id.ToString() + "," + OrgId.ToString() + "," + UserId.ToString() + "," + ((Int32)Finger).ToString() + "," + Quality.ToString() + "," + Size.ToString() + "," + ((Int16)Status).ToString() + "," + DateCreated.Ticks.ToString() + "'>");
                _sb.Append("<b>" + HttpUtility.HtmlEncode(BufferString) + "</b>");
                _sb.Append("<p>" + HttpUtility.HtmlEncode(_password) + "</p>");
                _sb.Append("</fp>");
            }
            catch (Exception e)
            {
                LogDAO.Write("UserFingerPrint.ToXmlString", "BLUE", e, EventLogEntryType.Error, true, null);
            }
            return _sb.ToString();
        }

        public override string ToString()
        {
            return base.ToString();
        }
    }
}
