/*
 * Device and DeviceAssignment records are built from SQL rows or from compact XML strings or
 * nodes, and written back to that XML. Each field carries its own JSON key. Each type packs its
 * numeric and date fields into one comma-separated 'o' attribute, with dates as tick counts, and
 * puts text into child elements. The parser reads the same positions the writer emits, so both
 * sides must change together. A DeviceAssignment nests a Device element and an assignee element,
 * and its parser picks the assignee's concrete type from the assignee type held in 'o'. Most entry
 * points log a failure and keep a partly filled object rather than throwing.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Linq;
using System.Text;
using System.Xml;
using System.Security;
using BLUE.Global.Abstract;
using BLUE.Global.Tools;
using BLUE.Global.DAO;
using System.Data.SqlClient;
using System.Diagnostics;

namespace BLUE.Abstract.Devices
{
    [Serializable]
    public class Device : ClassBase
    {
        /// <summary>
        /// -1 means no organization; the reader constructor maps a NULL org_id to this same value.
        /// </summary>
        [JsonProperty("_d1")]
        public int OrgId = -1;

        [JsonProperty("_d2")]
        public string Name = string.Empty;

        [JsonProperty("_d3")]
        public DeviceType Type;

        [JsonProperty("_d4")]
        public string Value1 = string.Empty;

        [JsonProperty("_d5")]
        public string Value2 = string.Empty;

        [JsonProperty("_d6")]
        public StatusType Status = StatusType.Active;

        [JsonProperty("_d7")]
        public string TokenNumber = string.Empty;

        [JsonProperty("_d8")]
        public string DeviceID = string.Empty;

        /// <summary>
        /// Defaults to the local time of construction. XML stores its Ticks and rebuilds it with
        /// new DateTime(ticks), so the DateTimeKind is not carried over.
        /// </summary>
        [JsonProperty("_d9")]
        public DateTime DateCreated = DateTime.Now;

        /// <summary>
        /// MinValue stands for a NULL tlast column. Its Ticks is 0, so it is written as 0 and read
        /// back as MinValue.
        /// </summary>
        [JsonProperty("_d10")]
        public DateTime DateLastModified = DateTime.MinValue;



        /// <summary>
        /// Concatenates each device's Small-format XML inside a dvz root. A null list returns null,
        /// and an empty list returns "&lt;dvz&gt;&lt;/dvz&gt;".
        /// </summary>
        public static string GetXmlStringFromList(List<Device> iDevices)
        {
            if (iDevices != null)
            {
                StringBuilder b1 = new StringBuilder();
                b1.Append("<dvz>");
                foreach (Device d1 in iDevices)
                {
                    b1.Append(d1.ToXmlString(CompactType.Small));
                }
                b1.Append("</dvz>");
                return b1.ToString();
            }
            return null;
        }



        public Device() { }

        /// <summary>
        /// Columns are read in order. If one is missing or fails to convert, the exception is
        /// logged and the fields after it keep their defaults. Only org_id, device and tlast accept
        /// NULL.
        /// </summary>
        public Device(SqlDataReader iReader)
        {
            try
            {
                this.Id = Convert.ToInt32(iReader["id"]);
                this.OrgId = iReader["org_id"] == DBNull.Value ? -1 : Convert.ToInt32(iReader["org_id"]);
                this.Name = iReader["dev_name"].ToString();
                this.Type = (DeviceType)Convert.ToInt32(iReader["typ"]);
                this.Value1 = iReader["val1"].ToString();
                this.Value2 = iReader["val2"].ToString();
                this.Status = (StatusType)Convert.ToInt32(iReader["status"]);
                this.TokenNumber = iReader["token"].ToString();
                this.DeviceID = iReader["device"] == DBNull.Value ? string.Empty : iReader["device"].ToString();
                this.DateCreated = Convert.ToDateTime(iReader["tcreated"]);
                this.DateLastModified = iReader["tlast"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(iReader["tlast"]);
            }
            catch (Exception e)
            {
                LogDAO.Write("Device.Parse", ConstantsGlobal.ApplicationName, e, EventLogEntryType.Error, true);
            }
        }

        /// <summary>
        /// An empty string leaves every field at its default. Malformed XML or missing elements are
        /// logged instead of thrown.
        /// </summary>
        public Device(string iXmlString)
        {
            try
            {
                if (iXmlString != "")
                {
                    XmlDocument aDoc = new XmlDocument();
                    aDoc.LoadXml(iXmlString);
                    this.parseXMLNode(aDoc.DocumentElement);
                }
            }
            catch (Exception ex)
            {
                LogDAO.Write("Device.XML", ConstantsGlobal.ApplicationName, ex, EventLogEntryType.Error, true);
            }
        }

        /// <summary>
        /// Unlike the string constructor, this one has no try block, so a malformed node throws to
        /// the caller.
        /// </summary>
        public Device(XmlNode iXmlNode)
        {
            this.parseXMLNode(iXmlNode);
        }

        /// <summary>
        /// Reads the layout written by ToXmlString. The o and x attributes and the n, v1, v2, t and
        /// d children must all exist, or a NullReferenceException is thrown. A value in o that
        /// fails to parse becomes 0 through TryParse.
        /// </summary>
        private void parseXMLNode(XmlNode iNode)
        {
            short s1;
            long t1;
            // o holds Id, OrgId, Type and Status, then the created and modified ticks when
            // present. Fewer than four parts throws IndexOutOfRangeException.
            string[] a1 = iNode.Attributes["o"].Value.Split(',');
            short.TryParse(iNode.Attributes["x"].Value, out s1);

            int.TryParse(a1[0], out this.Id);
            int.TryParse(a1[1], out this.OrgId);
            short.TryParse(a1[2], out s1); this.Type = (DeviceType)s1;
            short.TryParse(a1[3], out s1); this.Status = (StatusType)s1;
            // A string with only four parts leaves both dates at their defaults: DateCreated keeps
            // the construction time and DateLastModified stays MinValue.
            if (a1.Length > 4)
            {
                long.TryParse(a1[4], out t1); this.DateCreated = new DateTime(t1);
                long.TryParse(a1[5], out t1); this.DateLastModified = new DateTime(t1);
            }

            this.Name = iNode["n"].InnerText;
            this.Value1 = iNode["v1"].InnerText;
            this.Value2 = iNode["v2"].InnerText;
            this.TokenNumber = iNode["t"].InnerText;
            this.DeviceID = iNode["d"].InnerText;
        }

        public override string ToXmlString(CompactType iCompactType)
        {
            StringBuilder c1 = new StringBuilder();

            try
            {
                // Example: Id 7, OrgId -1, Type 2, Status 1 and never modified gives
                // o='7,-1,2,1,<created ticks>,0'. The compact type only fills x; Device writes the
                // same elements for every value.
                c1.Append("<dv x='" + ((short)iCompactType).ToString() + "' o='" +
                    this.Id.ToString() + "," +
                    this.OrgId.ToString() + "," +
                    ((short)this.Type).ToString() + "," +
                    ((short)this.Status).ToString() + "," +
                    this.DateCreated.Ticks.ToString() + "," +
                    this.DateLastModified.Ticks.ToString() + "'>");
                // SecurityElement.Escape turns &, <, >, quotes and apostrophes into entities so
                // free text cannot break the markup. The parser gets the original text back
                // through InnerText.
                c1.Append("<n>" + SecurityElement.Escape(this.Name) + "</n>");
                c1.Append("<v1>" + SecurityElement.Escape(this.Value1) + "</v1>");
                c1.Append("<v2>" + SecurityElement.Escape(this.Value2) + "</v2>");
                c1.Append("<t>" + SecurityElement.Escape(this.TokenNumber) + "</t>");
                c1.Append("<d>" + SecurityElement.Escape(this.DeviceID) + "</d>");
                c1.Append("</dv>");
            }
            catch (Exception e1)
            {
                // On failure, whatever markup was built so far is still returned.
                LogDAO.Write("Device.XML", ConstantsGlobal.ApplicationName, e1, EventLogEntryType.Error, true);
            }
            return c1.ToString();
        }
    }

    /// <summary>
    /// Records that a device is assigned to a person of a given PeopleTypes kind between DateFrom
    /// and DateTo.
    /// </summary>
    [Serializable]
    public class DeviceAssignment : ClassBase
    {
        [JsonProperty("_da1")]
        public Device TheDevice = new Device();

        [JsonProperty("_da2")]
        public PeopleTypes AssigneeType;

        /// <summary>
        /// Declared as ClassBase so it can hold the Generic.Client or Generic.User chosen in
        /// parseXMLNode. The reader constructor fills only its Id.
        /// </summary>
        [JsonProperty("_da3")]
        public ClassBase Assignee = new ClassBase();

        /// <summary>
        /// MinValue stands for a NULL tfrom or tto column and is written as 0 ticks.
        /// </summary>
        [JsonProperty("_da4")]
        public DateTime DateFrom = DateTime.MinValue;

        [JsonProperty("_da5")]
        public DateTime DateTo = DateTime.MinValue;

        [JsonProperty("_da6")]
        public DateTime DateCreated = DateTime.Now;



        /// <summary>
        /// Same wrapper as Device.GetXmlStringFromList, with a daz root and Small-format items. A
        /// null list gives null.
        /// </summary>
        public static string GetXmlStringFromList(List<DeviceAssignment> iDeviceAssignments)
        {
            if (iDeviceAssignments != null)
            {
                StringBuilder b1 = new StringBuilder();
                b1.Append("<daz>");
                foreach (DeviceAssignment d1 in iDeviceAssignments)
                {
                    b1.Append(d1.ToXmlString(CompactType.Small));
                }
                b1.Append("</daz>");
                return b1.ToString();
            }
            return null;
        }



        public DeviceAssignment() { }

        /// <summary>
        /// Only the ids of the device and the assignee come from the row, so TheDevice and Assignee
        /// otherwise stay at their defaults.
        /// </summary>
        public DeviceAssignment(SqlDataReader iReader)
        {
            try
            {
                this.Id = Convert.ToInt32(iReader["id"]);
                this.TheDevice.Id = Convert.ToInt32(iReader["device_id"]);
                this.AssigneeType = (PeopleTypes)Convert.ToInt32(iReader["assignee_typ"]);
                this.Assignee.Id = Convert.ToInt32(iReader["assignee_id"]);
                this.DateFrom= iReader["tfrom"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(iReader["tfrom"]);
                this.DateTo = iReader["tto"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(iReader["tto"]);
                this.DateCreated = Convert.ToDateTime(iReader["tcreated"]);
            }
            catch (Exception e)
            {
                LogDAO.Write("DeviceAssignment.Parse", ConstantsGlobal.ApplicationName, e, EventLogEntryType.Error, true);
            }
        }

        public DeviceAssignment(string iXmlString)
        {
            try
            {
                if (iXmlString != "")
                {
                    XmlDocument aDoc = new XmlDocument();
                    aDoc.LoadXml(iXmlString);
                    this.parseXMLNode(aDoc.DocumentElement);
                }
            }
            catch (Exception ex)
            {
                LogDAO.Write("DeviceAssignment.XML", ConstantsGlobal.ApplicationName, ex, EventLogEntryType.Error, true);
            }
        }

        /// <summary>
        /// No try block, so parse errors reach the caller.
        /// </summary>
        public DeviceAssignment(XmlNode iXmlNode)
        {
            this.parseXMLNode(iXmlNode);
        }

        /// <summary>
        /// o holds Id, AssigneeType and the from, to and created ticks. All five positions are
        /// required here, unlike Device's optional dates.
        /// </summary>
        private void parseXMLNode(XmlNode iNode)
        {
            short s1;
            long t1;
            string[] a1 = iNode.Attributes["o"].Value.Split(',');
            short.TryParse(iNode.Attributes["x"].Value, out s1);

            int.TryParse(a1[0], out this.Id);
            short.TryParse(a1[1], out s1); this.AssigneeType = (PeopleTypes)s1;
            long.TryParse(a1[2], out t1); this.DateFrom = new DateTime(t1);
            long.TryParse(a1[3], out t1); this.DateTo = new DateTime(t1);
            long.TryParse(a1[4], out t1); this.DateCreated = new DateTime(t1);

            // Goes through the string constructor, so a bad nested dv element is logged and yields
            // a default Device. A missing dv element still throws here.
            this.TheDevice = new Device(iNode["dv"].OuterXml);

            // Client reads child c and Provider reads child u, both in UI form. Any other type
            // gets a bare ClassBase and its details are not read.
            switch(this.AssigneeType)
            {
                case PeopleTypes.Client:
                    this.Assignee = new Generic.Client(iNode["c"].OuterXml, XmlStringTypes.UI);
                    break;
                case PeopleTypes.Provider:
                    this.Assignee = new Generic.User(iNode["u"].OuterXml, XmlStringTypes.UI);
                    break;
                default:
                    this.Assignee = new ClassBase();
                    break;
            }
        }

        public override string ToXmlString(CompactType iCompactType)
        {
            StringBuilder c1 = new StringBuilder();
            try
            {
                // AssigneeType sits in position 1 of o; the parser uses it to decide which
                // assignee element to read after the nested dv.
                c1.Append("<da x='" + ((short)iCompactType).ToString() + "' o='" +
                    this.Id.ToString() + "," +
                    ((int)this.AssigneeType).ToString() + "," +
                    this.DateFrom.Ticks.ToString() + "," +
                    this.DateTo.Ticks.ToString() + "," +
                    this.DateCreated.Ticks.ToString() + "'>");
                c1.Append(this.TheDevice.ToXmlString(iCompactType));
                // The assignee writes its own element, whose name must match what the switch in
                // parseXMLNode expects for that type.
                c1.Append(this.Assignee.ToXmlString(iCompactType));
                c1.Append("</da>");
            }
            catch (Exception e1)
            {
                LogDAO.Write("DeviceAssignment.XML", ConstantsGlobal.ApplicationName, e1, EventLogEntryType.Error, true);
            }
            return c1.ToString();
        }

        /// <summary>
        /// Example: device "Tablet" assigned to a Client gives "Tablet- (Client) " followed by the
        /// assignee's text. A null Assignee leaves that last part empty.
        /// </summary>
        public override string ToString()
        {
            return this.TheDevice.Name + "- (" + this.AssigneeType.ToString() + ") " + this.Assignee?.ToString();
        }
    }
}
