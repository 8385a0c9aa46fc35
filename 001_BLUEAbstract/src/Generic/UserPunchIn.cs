/*
 * Records one punch-in entry for a user as an Opn half and an optional Cls half, each with its
 * type, time, source and terminal. It also holds a duration, a note, a room and an office name.
 * The entry is filled from a SQL data reader, where null Cls columns fall back to -1, 0 or
 * DateTime.MinValue, or from the compact XML element that ToXmlString produces. ToJsonString
 * writes a short summary. Times are shifted through Utils.ConvertEasternTimeTo and
 * Utils.ConvertLocalToEastern, and ToXmlString writes already shifted ticks, which parsing reads
 * back unchanged.
 */
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using BLUE.Global.Tools;
using Newtonsoft.Json;
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Text;
using System.Web;
using System.Xml;

namespace BLUE.Abstract.Generic
{
    public class UserPunchIn : ClassBase
    {
        [JsonProperty("_upi1")]       public bool IsModified = false;
        [JsonProperty("_upi2")]       public int OrgId = -1;
        [JsonProperty("_upi3")]       public int OffId = -1;
        [JsonProperty("_upi4")]       public int UserId = -1;
        [JsonProperty("_upi5")]       public PunchInTypes OpnPunchTyp;
        [JsonProperty("_upi6")]       public DateTime OpnTime = DateTime.MinValue;
        [JsonProperty("_upi7")]       public PunchInSourceTypes OpnSrcTyp;
        [JsonProperty("_upi8")]       public int OpnSrcId = -1;
        /// <summary>
        /// This is set only from XML, and only when the compact type allows it; its concrete type
        /// follows OpnSrcTyp.
        /// </summary>
        [JsonProperty("_upi9")]       public ClassBase OpnSrcObj;
        [JsonProperty("_upi10")]      public int OpnTerId = -1;
        [JsonProperty("_upi11")]      public PunchInTypes ClsPunchTyp;
        [JsonProperty("_upi12")]      public DateTime ClsTime = DateTime.MinValue;
        [JsonProperty("_upi13")]      public PunchInSourceTypes ClsSrcTyp;
        [JsonProperty("_upi14")]      public int ClsSrcId = -1;
        [JsonProperty("_upi15")]      public ClassBase ClsSrcObj;
        [JsonProperty("_upi16")]      public int ClsTerId = -1;
        /// <summary>
        /// Stored in minutes; ToJsonString reports it in hours.
        /// </summary>
        [JsonProperty("_upi17")]      public Double DurationInMin = 0;
        [JsonProperty("_upi18")]      public string Note = string.Empty;
        /// <summary>
        /// Created up front so the reader constructor can assign Room.Id without a null check.
        /// </summary>
        [JsonProperty("_upi19")]      public OfficeObject Room = new OfficeObject();
        [JsonProperty("_upi20")]      public String OfficeName = string.Empty;

        public UserPunchIn()
        {
            Id = -1;
            Status = StatusType.Active;
        }

        /// <summary>
        /// Nullable columns are checked against DBNull first. off_id, opnTer_id, clsSrc_id,
        /// clsTer_id and room_id fall back to -1, clsTyp and clsSrc_typ to enum value 0, and
        /// clsTime to DateTime.MinValue. Other columns are converted directly, so a null there
        /// throws and is logged, and the read stops with later fields at their defaults. OfficeName
        /// is not read from the reader.
        /// </summary>
        public UserPunchIn(SqlDataReader iReader)
        {
            try
            {
                Id = Convert.ToInt32(iReader["id"]);
                OrgId = Convert.ToInt32(iReader["org_id"]);
                OffId = iReader["off_id"] == DBNull.Value ? -1 : Convert.ToInt32(iReader["off_id"]);
                UserId = Convert.ToInt32(iReader["user_id"]);
                OpnPunchTyp = (PunchInTypes)Convert.ToInt32(iReader["opnTyp"]);
                OpnTime = Convert.ToDateTime(iReader["opnTime"]);
                OpnSrcTyp = (PunchInSourceTypes)Convert.ToInt32(iReader["opnSrc_typ"]);
                OpnSrcId = Convert.ToInt32(iReader["opnSrc_id"]);
                OpnTerId = iReader["opnTer_id"] == DBNull.Value ? -1 : Convert.ToInt32(iReader["opnTer_id"]);
                ClsPunchTyp = (PunchInTypes)(iReader["clsTyp"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["clsTyp"]));
                ClsTime = iReader["clsTime"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(iReader["clsTime"]);
                ClsSrcTyp = (PunchInSourceTypes)(iReader["clsSrc_typ"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["clsSrc_typ"]));
                ClsSrcId = iReader["clsSrc_id"] == DBNull.Value ? -1 : Convert.ToInt32(iReader["clsSrc_id"]);
                ClsTerId = iReader["clsTer_id"] == DBNull.Value ? -1 : Convert.ToInt32(iReader["clsTer_id"]);
                Status = (StatusType)Convert.ToInt32(iReader["status"]);
                DurationInMin = Convert.ToDouble(iReader["durTime"]);
                Room.Id = iReader["room_id"] == DBNull.Value ? -1 : Convert.ToInt32(iReader["room_id"]);
                // DBNull.Value.ToString() yields an empty string, so a null note becomes empty.
                Note = iReader["note"].ToString();
            }
            catch (Exception e)
            {
                LogDAO.Write("UserPunchIn.Parse", "BLUE", e, EventLogEntryType.Error, true, null);
            }
        }

        /// <summary>
        /// An empty string parses nothing. Load and parse exceptions are logged here, while the
        /// XmlNode constructor lets them reach the caller.
        /// </summary>
        public UserPunchIn(String iXmlString, XmlStringTypes iType = XmlStringTypes.XmlNode)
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
                LogDAO.Write("UserPunchIn", "BLUE", e, EventLogEntryType.Error, true, null);
            }
        }

        public UserPunchIn(XmlNode iXmlNode, XmlStringTypes iType = XmlStringTypes.XmlNode)
        {
            parseXMLNode(iXmlNode, iType);
        }

        private void parseXMLNode(XmlNode iNode, XmlStringTypes iType)
        {
            if (iType == XmlStringTypes.XmlNode)
            {
                Int16 _i16 = 0;
                Int64 _i64 = 0;

                // x carries the CompactType the writer used, and decides below whether source
                // objects are looked for. A missing x or o attribute throws
                // NullReferenceException.
                CompactType _iCompactType = (CompactType)Convert.ToInt32(iNode.Attributes["x"].Value);
                // Sixteen parts in ToXmlString's order. First come Id, OrgId, OffId and UserId.
                // Then come type, time ticks, source type, source id and terminal id for Opn, and
                // the same five for Cls. Status and DurationInMin end the list. A part that fails
                // TryParse sets its field to 0.
                String[] _o = iNode.Attributes["o"].Value.Split(',');

                Int32.TryParse(_o[0], out Id);
                Int32.TryParse(_o[1], out OrgId);
                Int32.TryParse(_o[2], out OffId);
                Int32.TryParse(_o[3], out UserId);

                Int16.TryParse(_o[4], out _i16); OpnPunchTyp = (PunchInTypes)_i16;
                // The ticks are taken as written; ToXmlString already shifted them into its target
                // time zone, so no conversion happens here.
                Int64.TryParse(_o[5], out _i64); OpnTime = new DateTime(_i64);
                Int16.TryParse(_o[6], out _i16); OpnSrcTyp = (PunchInSourceTypes)_i16;
                Int32.TryParse(_o[7], out OpnSrcId);
                Int32.TryParse(_o[8], out OpnTerId);

                Int16.TryParse(_o[9], out _i16); ClsPunchTyp = (PunchInTypes)_i16;
                Int64.TryParse(_o[10], out _i64); ClsTime = new DateTime(_i64);
                Int16.TryParse(_o[11], out _i16); ClsSrcTyp = (PunchInSourceTypes)_i16;
                Int32.TryParse(_o[12], out ClsSrcId);
                Int32.TryParse(_o[13], out ClsTerId);

                Int16.TryParse(_o[14], out _i16); Status = (StatusType)_i16;
                // Parsed with the invariant culture, as ToXmlString writes it, so a value like 90.5
                // reads back the same everywhere.
                Double.TryParse(_o[15], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out DurationInMin);

                // These are child elements, separate from the attributes. n is the note, and the
                // or element is passed to OfficeObject as whole outer XML. The o element, not the
                // o attribute, holds the office name. A missing child throws
                // NullReferenceException.
                Note = HttpUtility.HtmlDecode(iNode["n"].InnerText);
                Room = new OfficeObject(iNode["or"].OuterXml, XmlStringTypes.XmlNode);
                OfficeName = HttpUtility.HtmlDecode(iNode["o"].InnerText);

                // Completely_Compact output carries no oo or co children, so in that case the
                // source objects are skipped and keep their current values.
                if (_iCompactType != CompactType.Completely_Compact)
                {
                    XmlNode _piNode = iNode;
                    if (iNode["oo"] != null)
                    {
                        // iNode is reassigned here; the "co" lookup below uses the saved "pi"
                        // element.
                        iNode = iNode["oo"].FirstChild;
                        // The element looked for under the first child of oo depends on OpnSrcTyp:
                        // fp for Finger_Print, u for User. Any other source type clears OpnSrcObj.
                        if (OpnSrcTyp == PunchInSourceTypes.Finger_Print)
                        {
                            if (iNode["fp"] != null) OpnSrcObj = new UserFingerPrint(iNode["fp"].OuterXml, XmlStringTypes.XmlNode);
                        }
                        else if (OpnSrcTyp == PunchInSourceTypes.User)
                        {
                            if (iNode["u"] != null) OpnSrcObj = new User(iNode["u"].OuterXml, XmlStringTypes.XmlNode);
                        }
                        else
                        {
                            OpnSrcObj = null;
                        }
                    }

                    // Runs the same lookup for the Cls source, starting from the saved node so it
                    // works whether or not oo was present.
                    if (_piNode["co"] != null)
                    {
                        iNode = _piNode["co"].FirstChild;
                        if (ClsSrcTyp == PunchInSourceTypes.Finger_Print)
                        {
                            if (iNode["fp"] != null) ClsSrcObj = new UserFingerPrint(iNode["fp"].OuterXml, XmlStringTypes.XmlNode);
                        }
                        else if (ClsSrcTyp == PunchInSourceTypes.User)
                        {
                            if (iNode["u"] != null) ClsSrcObj = new User(iNode["u"].OuterXml, XmlStringTypes.XmlNode);
                        }
                        else
                        {
                            ClsSrcObj = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes a fixed six-field summary and ignores iCompactType. For DurationInMin 90 the d
        /// field is 90 / 60.0 = 1.5, formatted as 1.50 with the current culture's decimal
        /// separator. The o field carries OpnTime as raw ticks, while c carries ClsTime as a MMM
        /// dd, yyyy string.
        /// </summary>
        public override string ToJsonString(CompactType iCompactType)
        {
            StringBuilder _sb = new StringBuilder();
            try
            {
                String _duration = String.Format("{0:f2}", (DurationInMin / (60.0)));

                _sb.Append("{\"o\":\"" + OpnTime.Ticks.ToString() + "\"," +
                    "\"c\":\"" + ClsTime.ToString("MMM dd, yyyy") + "\"," +
                    "\"t\":\"" + OpnPunchTyp.ToString() + "\"," +
                    "\"d\":\"" + _duration + "\"," +
                    "\"oi\":\"" + OffId.ToString() + "\"," +
                    "\"id\":\"" + Id.ToString() + "\"}"
                    );
            }
            catch (Exception e)
            {
                // The whole text is built before the single Append, so after a failure the method
                // returns an empty string.
                Logger.Write("Student.ToJsonString", "BLUE", e, EventLogEntryType.Error);
            }
            return _sb.ToString();
        }

        /// <summary>
        /// Writes the element that parseXMLNode reads: x holds iCompactType and o holds the sixteen
        /// values. Both times pass through Utils.ConvertEasternTimeTo for iTimeZoneInfo before
        /// their ticks are taken. The duration uses the invariant culture so it parses back the
        /// same everywhere.
        /// </summary>
        public override string ToXmlString(CompactType iCompactType, RSAKilid iRsa, TimeZoneInfo iTimeZoneInfo)
        {
            StringBuilder _sb = new StringBuilder();
            try
            {
                _sb.Append("<pi x='" + ((Int16)iCompactType).ToString() + "' " +
                    "o='" + Id.ToString() + "," +
                    OrgId.ToString() + "," +
                    OffId.ToString() + "," +
                    UserId.ToString() + "," +
                    ((Int32)OpnPunchTyp).ToString() + "," +
                    Utils.ConvertEasternTimeTo(OpnTime, iTimeZoneInfo).Ticks.ToString() + "," +
                    ((Int32)OpnSrcTyp).ToString() + "," +
                    OpnSrcId.ToString() + "," +
                    OpnTerId.ToString() + "," +
                    ((Int32)ClsPunchTyp).ToString() + "," +
                    Utils.ConvertEasternTimeTo(ClsTime, iTimeZoneInfo).Ticks.ToString() + "," +
                    ((Int32)ClsSrcTyp).ToString() + "," +
                    ClsSrcId.ToString() + "," +
                    ClsTerId.ToString() + "," +
                    ((Int16)Status).ToString() + "," +
                    DurationInMin.ToString(System.Globalization.CultureInfo.InvariantCulture) + "'>");
                _sb.Append("<n>" + HttpUtility.HtmlEncode(Note) + "</n>");
                _sb.Append(Room.ToXmlString(iCompactType));
                _sb.Append("<o>" + HttpUtility.HtmlEncode(OfficeName) + "</o>");

                // Source objects are nested in oo and co only in this case, and each is itself
                // written Completely_Compact.
                if (iCompactType != CompactType.Completely_Compact)
                {
                    if (OpnSrcObj != null)
                    {
                        _sb.Append("<oo>" + OpnSrcObj.ToXmlString(CompactType.Completely_Compact) + "</oo>");
                    }               
                    if (ClsSrcObj != null)
                    {
                        _sb.Append("<co>" + ClsSrcObj.ToXmlString(CompactType.Completely_Compact) + "</co>");
                    }
                }

                _sb.Append("</pi>");
            }
            catch (Exception e)
            {
                // After logging, the method returns the text appended up to the point of the
                // exception.
                LogDAO.Write("UserPunchIn.ToXmlString", "BLUE", e, EventLogEntryType.Error, true, null);
            }
            return _sb.ToString();
        }

        public override string ToString()
        {
            // An entry is named by its Cls punch type once that is set, and by its Opn type while
            // ClsPunchTyp is still Not_Set.
            if (ClsPunchTyp != PunchInTypes.Not_Set)
            {
                return ClsPunchTyp.ToString();
            }
            else
            {
                return OpnPunchTyp.ToString();
            }
        }

        public override void ConvertFromEasternToLocal(string iTimeZoneId)
        {
            // FindSystemTimeZoneById throws TimeZoneNotFoundException for an unknown id, so
            // neither time changes in that case.
            TimeZoneInfo _timeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(iTimeZoneId);
            ClsTime = Utils.ConvertEasternTimeTo(ClsTime, _timeZoneInfo);
            OpnTime = Utils.ConvertEasternTimeTo(OpnTime, _timeZoneInfo);
        }

        public override void ConvertFromLocalToEastern(string iTimeZoneId)
        {
            // Applies the reverse helper to the same two fields, again looking up the zone before
            // touching either time.
            TimeZoneInfo _timeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(iTimeZoneId);
            ClsTime = Utils.ConvertLocalToEastern(ClsTime, _timeZoneInfo);
            OpnTime = Utils.ConvertLocalToEastern(OpnTime, _timeZoneInfo);
        }
    }
}
