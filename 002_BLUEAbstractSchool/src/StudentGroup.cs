/*
 * Describes a group or class of students, loaded from a reader row whose nullable columns fall
 * back to defaults. The compact XML form carries only Id, OrgId, DateCreated, Status and Name. A
 * round trip through ToXmlString and the XML constructors therefore loses every other field.
 * FullName adds the start month when the group has a parent.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Security.Claims;
using System.Text;
using System.Xml;
using BLUE.Abstract;
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using Newtonsoft.Json;

using Newtonsoft.Json.Linq;
using BLUE.Global.Tools;
using System.Web;

namespace BLUE.Abstract.School {

	public class StudentGroup : ClassBase {
		/// <summary>
		/// This getter-only property is serialized under "_sg11"; on deserialization Json.NET has
		/// nothing to set.
		/// </summary>
		[JsonProperty("_sg11")]
		public string FullName {
			get {
				// A ParentId of -1 or lower means no parent, so the plain Name is returned.
				if (ParentId <= -1)
					return Name;
				// "MMM yy" uses the current culture: an abbreviated month name and a two-digit
				// year.
				return Name + " (" + DateStarted.ToString("MMM yy") + ")";
			}
		}

		[JsonProperty("_sg1")]
		public int OrgId = -1;

		[JsonProperty("_sg2")]
		public string Name = "";

		[JsonProperty("_sg3")]
		public DateTime DateCreated = DateTime.MinValue;

		[JsonProperty("_sg4")]
		public int ProgramType = -1;
		
		[JsonProperty("_sg5")]
		public List<Semester> Semesters = new List<Semester>();

		[JsonProperty("_sg6")]
		public DateTime DateStarted = DateTime.Now;

		[JsonProperty("_sg7")]
		public DateTime DateGraduated = DateTime.Now;

		/// <summary>
		/// identifies a group (class) which is larger and consists of al lthis classes
		/// </summary>
		[JsonProperty("_sg8")]
		public int ParentId = -1;

		[JsonProperty("_sg9")]
		public GroupType GroupType;

		[JsonProperty("_sg10")]
		public int SectionCount;

		[JsonProperty("_sg12")]
		public int CurrentSemester;
		
		[JsonProperty("_sg13")]
		public string Files = "";
		
		#region Constructors

		public StudentGroup() {
			Status = StatusType.Active;
		}

		/// <summary>
		/// A DBNull in tstart or tgraduate becomes the load time (DateTime.Now), a null typ becomes
		/// -1, and a null typ2 becomes GroupType 0. secCount and actSem are not checked, so a null
		/// there throws and is logged, leaving Files at "".
		/// </summary>
		public StudentGroup(SqlDataReader iReader) {
			try {
				Id = Convert.ToInt32(iReader["id"]);
				OrgId = Convert.ToInt32(iReader["org_id"]);
				Name = iReader["name"].ToString();
				DateCreated = Convert.ToDateTime(iReader["tcreated"]);
				Status = (StatusType)Convert.ToInt32(iReader["status"]);
				ProgramType = iReader["typ"] == DBNull.Value ? -1 : Convert.ToInt32(iReader["typ"]);
				DateStarted = iReader["tstart"] == DBNull.Value ? DateTime.Now : Convert.ToDateTime(iReader["tstart"]);
				DateGraduated = iReader["tgraduate"] == DBNull.Value ? DateTime.Now : Convert.ToDateTime(iReader["tgraduate"]);
				ParentId = iReader["parent_id"] == DBNull.Value ? -1 : Convert.ToInt32(iReader["parent_id"]);
				GroupType =(GroupType)( iReader["typ2"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["typ2"]));
				SectionCount = Convert.ToInt32(iReader["secCount"]);
				CurrentSemester= Convert.ToInt32(iReader["actSem"]);
				Files = iReader["files"].ToString();
			}
			catch (Exception ex) {
				LogDAO.Write("StudentGroup.Parse", "BLUE", ex, EventLogEntryType.Error);
			}
		}

		/// <summary>
		/// An empty string leaves the defaults. Parse errors are logged, not thrown.
		/// </summary>
		public StudentGroup(string iXmlString, XmlStringTypes iType) {
			try {
				if (iXmlString != "") {
					XmlDocument xmldoc = new XmlDocument();
					xmldoc.LoadXml(iXmlString);
					parseXMLNode(xmldoc.DocumentElement, iType);
				}
			}
			catch (Exception ex) {
				LogDAO.Write("StudentGroup", "BLUE", ex, EventLogEntryType.Error);
			}
		}

		/// <summary>
		/// This overload has no try/catch, so errors in the node reach the caller.
		/// </summary>
		public StudentGroup(XmlNode iXmlNode, XmlStringTypes iType) {
			parseXMLNode(iXmlNode, iType);
		}
		#endregion

		/// <summary>
		/// Only the Complete form is parsed, in the order Id, OrgId, ticks, Status. A failed number
		/// parse yields 0, and a missing "n" child throws.
		/// </summary>
		private void parseXMLNode(XmlNode iNode, XmlStringTypes iType) {
			if (iType == XmlStringTypes.Complete) {
				string[] attributes = iNode.Attributes["o"].Value.Split(',');
				int.TryParse(attributes[0], out Id);
				int.TryParse(attributes[1], out OrgId);
				long tempTime = 0;
				long.TryParse(attributes[2], out tempTime);
				DateCreated = new DateTime(tempTime);
				short tempVal = 0;
				short.TryParse(attributes[3], out tempVal);
				Status = (StatusType)tempVal;
				Name = HttpUtility.HtmlDecode(iNode["n"].InnerText);
			}
		}
		/// <summary>
		/// iCompactType is not used. Status is written as a short so that parseXMLNode can read it
		/// back with short.TryParse.
		/// </summary>
		public override string ToXmlString(CompactType iCompactType) {
			StringBuilder outString = new StringBuilder();
			try {
				outString.Append("<sg o='" + Id.ToString() + "," + OrgId.ToString()
					+ "," + DateCreated.Ticks.ToString()
					+ "," + ((short)Status).ToString()
					+ "'>");
				outString.Append("<n>" + HttpUtility.HtmlEncode(Name) + "</n>");

				outString.Append("</sg>");
			}
			catch (Exception ex) {
				LogDAO.Write("StudentGroup.ToXmlString", "BLUE", ex, EventLogEntryType.Error);
			}
			return outString.ToString();
		}

		public override string ToString() {
			return Name;
		}
	}
}
