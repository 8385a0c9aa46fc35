/*
 * Stores one item of a user's working session, optionally tied to a client, by wrapping a
 * ClassBase object in RefObj together with its class type, group, position index and timestamp.
 * The wrapped object travels as XML text: reading Value serializes RefObj, and assigning Value or
 * ValueNode rebuilds RefObj as the concrete class chosen by ClassType. ClassType must therefore
 * already be set before Value or ValueNode is assigned, an order that both the database and the
 * XML constructors keep. ToXmlString nests the wrapped object's XML inside a v element, and
 * parseXMLNode reads it back from that element's first child.
 */
using BLUE.Abstract.Briefcase;
using BLUE.Abstract.Schedule;
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using Newtonsoft.Json;
using System;
using System.Data.SqlClient;
using System.Text;
using System.Xml;

namespace BLUE.Abstract.Generic
{
    /// <summary>
    /// Persistent Session
    /// </summary>
    public class InMemSession : ClassBase
    {
        #region Member Fields
        /// <summary>
        /// User session grouping
        /// </summary>
        [JsonProperty(PropertyName = "_ims1")]
        public int UserId = -1;
        /// <summary>
        /// Client (patient) session grouping
        /// </summary>
        [JsonProperty(PropertyName = "_ims2")]
        public int ClientId = -1;
        /// <summary>
        /// Selects which concrete class the ValueNode setter builds; NeedsMoreWork also changes
        /// what ToString returns.
        /// </summary>
        [JsonProperty(PropertyName = "_ims3")]
        public ClassTypes ClassType;
        [JsonProperty(PropertyName = "_ims4")]
        public InMemSessGrpTypes GroupType;
        /// <summary>
        /// Items Index in array
        /// </summary>
        [JsonProperty(PropertyName = "_ims5")]
        public int Index = 0;
        /// <summary>
        /// TimeStamp database will let you know what it contains
        /// </summary>
        [JsonProperty(PropertyName = "_ims6")]
        public DateTime TimeStamp = DateTime.Now;
        /// <summary>
        /// This will allow casting to your class type
        /// </summary>
        [JsonProperty(PropertyName = "_ims7")]
        public ClassBase RefObj = new ClassBase();
        #endregion
        #region Shortcut Properties
        [JsonProperty(PropertyName = "_ims8")]
        public string Value
        {
            // Serialized from RefObj on every read, so it reflects the current wrapped object
            // rather than a stored string.
            get 
            {
                return RefObj.ToXmlString();
            }
            // LoadXml throws on an empty or malformed string, which is why the database
            // constructor skips empty values before assigning.
            set 
            {
                XmlDocument wXmlDoc = new XmlDocument();
                wXmlDoc.LoadXml(value);
                ValueNode = wXmlDoc.DocumentElement;
            }
        }
        [JsonProperty(PropertyName = "_ims9")]
        public XmlNode ValueNode
        { 
            // Types not listed, and NeedsMoreWork, get a plain ClassBase, so any content in the
            // node is dropped for them. Each listed class parses the node in Literal format.
            set 
            {
                switch (ClassType)
                {
                    case ClassTypes.NoteTemplate:
                        RefObj = new NoteTemplate(value, XmlStringTypes.Literal);
                        break;
                    case ClassTypes.ProcedureTemplate:
                        RefObj = new ProcedureTemplate(value, XmlStringTypes.Literal);
                        break;
                    case ClassTypes.Note:
                        RefObj = new Note(value, XmlStringTypes.Literal);
                        break;
                    case ClassTypes.Anesthetics:
                        RefObj = new Anesthetics(value, XmlStringTypes.Literal);
                        break;
                    case ClassTypes.Filling:
                        RefObj = new Filling(value, XmlStringTypes.Literal);
                        break;
                    case ClassTypes.NextAppointment:
                        RefObj = new NextAppointment(value, XmlStringTypes.Literal);
                        break;
                    case ClassTypes.NeedsMoreWork:
                    default:
                        RefObj = new ClassBase();
                        break;
                }
            }
        }
        #endregion
        #region Constructors
        /// <summary>
        /// Only this constructor sets the session to Active; the row and XML paths take Status from
        /// their source instead.
        /// </summary>
        public InMemSession() 
        {
            Status = StatusType.Active;
        }
        /// <summary>
        /// Defaults are reset first so that a failure partway through the try block leaves known
        /// values. ClassType is read before value because the Value setter uses it to pick the
        /// class to build, and a NULL client_id becomes -1, the same value as the unset default.
        /// </summary>
        public InMemSession(SqlDataReader iReader) 
        {
            UserId = -1;
            ClientId = -1;
            TimeStamp = DateTime.Now;
            RefObj = new ClassBase();
            try 
            {
                Id = Convert.ToInt32(iReader["id"]);
                UserId = Convert.ToInt32(iReader["user_id"]);
                ClientId = iReader["client_id"] == DBNull.Value ? -1 : 
                    Convert.ToInt32(iReader["client_id"]);
                ClassType = (ClassTypes)Convert.ToInt16(iReader["typ"]);
                string wValue = iReader["value"].ToString();
                if (wValue != "")
                {
                    Value = wValue;
                }
                GroupType = (InMemSessGrpTypes)Convert.ToInt16(iReader["groupTyp"]);
                Index = Convert.ToInt32(iReader["idx"]);
                Status = (StatusType)Convert.ToInt16(iReader["status"]);
                TimeStamp = Convert.ToDateTime(iReader["ttimestamp"]);
            }
            catch (Exception ex)
            {
                LogDAO.Write("InMemSession.Parse", "BLUE", ex);
            }
        }
        /// <summary>
        /// Empty input leaves the defaults; parse errors, including ones inside the embedded
        /// object, are logged rather than thrown.
        /// </summary>
        public InMemSession(string iXmlString, XmlStringTypes iType = XmlStringTypes.Literal)
        {
            try
            {
                if (iXmlString != "")
                {
                    XmlDocument wXmlDoc = new XmlDocument();
                    wXmlDoc.LoadXml(iXmlString);
                    parseXMLNode(wXmlDoc.DocumentElement, iType);
                }
            }
            catch (Exception ex)
            {
                LogDAO.Write("InMemSession.FromXML", "BLUE", ex);
            }
        }
        public InMemSession(XmlNode iXmlNode, XmlStringTypes iType = XmlStringTypes.Literal)
        {
            parseXMLNode(iXmlNode, iType);
        }
        private void parseXMLNode(XmlNode iNode, XmlStringTypes iType) 
        {
            if (iType == XmlStringTypes.Literal)
            {
                Int16 wTmpInt = 0;
                Int64 wTmpLong = 0;
                // The o attribute carries eight comma-separated values in the order ToXmlString
                // writes them: id, user, client, class type, group type, index, status, ticks. A
                // failed TryParse writes 0 to its target, so an unparsable client becomes 0 rather
                // than -1.
                string[] wTmpArr = iNode.Attributes["o"].Value.Split(',');
                Int32.TryParse(wTmpArr[0], out Id);
                Int32.TryParse(wTmpArr[1], out UserId);
                Int32.TryParse(wTmpArr[2], out ClientId);
                Int16.TryParse(wTmpArr[3], out wTmpInt);
                ClassType = (ClassTypes)wTmpInt;                
                Int16.TryParse(wTmpArr[4], out wTmpInt);
                GroupType = (InMemSessGrpTypes)wTmpInt;
                Int32.TryParse(wTmpArr[5], out Index);
                Int16.TryParse(wTmpArr[6], out wTmpInt);
                Status = (StatusType)wTmpInt;
                Int64.TryParse(wTmpArr[7], out wTmpLong);
                TimeStamp = new DateTime(wTmpLong);
                // The wrapped object is the first child of v, and an empty v leaves RefObj as a
                // plain ClassBase. ClassType was set above, as ValueNode requires.
                if (iNode["v"].HasChildNodes)
                {
                    ValueNode = iNode["v"].FirstChild;
                }
            }
        }
        #endregion
        #region Conversions
        public override string ToXmlString(CompactType iCompactType)
        {
            StringBuilder wXmlString = new StringBuilder();
            try
            {
                // TimeStamp is written as raw ticks with no time zone change, so parseXMLNode
                // restores it exactly.
                wXmlString.Append("<ms o='" + Id.ToString() + "," + UserId.ToString() + "," + ClientId.ToString() + "," + ((Int16)ClassType).ToString() + "," + 
                    ((Int16)GroupType).ToString() + "," + Index.ToString() + "," + ((Int16)Status).ToString() + "," + TimeStamp.Ticks.ToString() + "'>");
                // Value is inserted without encoding because it is already XML and must parse back
                // as a child element of v.
                wXmlString.Append("<v>" + Value + "</v>");
                wXmlString.Append("</ms>");
            }
            catch (Exception ex)
            {
                LogDAO.Write("InMemSession.ToXmlString", "BLUE", ex);
            }
            return wXmlString.ToString();
        }
        public override string ToString()
        {
            string wReturnStr = string.Empty;
            // NeedsMoreWork entries have no wrapped object, so a fixed marker text is shown; all
            // other entries delegate to RefObj.
            if(ClassType == ClassTypes.NeedsMoreWork)
            {
                wReturnStr = "NOT DONE WITH THIS PATIENT";
            }
            else
            {
                wReturnStr = RefObj.ToString();
            }
            return wReturnStr;
        }
        #endregion
    }
}
