/*
 * Holds one semester and its courses, read from a SQL row or a compact <sm> element and written
 * back as that element with each course's <cu> element nested in a z list. The XML carries the
 * ids, number, semester status, three dates as ticks and the name. Status, ProgramType, ParentId,
 * Links, Files and DangerCutOff come only from the reader. Courses is excluded from JSON, so it
 * travels only through XML.
 */
using System;
using System.Xml;
using System.Web;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BLUE.Abstract.School
{
	public class Semester : Global.Abstract.ClassBase
	{
		[JsonProperty("_sm1")]
		public int OrgId = -1;

		[JsonProperty("_sm2")]
		public int StudentGroupId = -1;

		[JsonProperty("_sm3")]
		public int Number;

		[JsonProperty("_sm4")]
		public string Name = "";

		[JsonProperty("_sm5")]
		public SemesterStatusType SemesterStatus = SemesterStatusType.Scheduled;

		[JsonProperty("_sm6")]
		public DateTime StartDate = DateTime.MinValue;

		[JsonProperty("_sm7")]
		public DateTime EndDate = DateTime.MinValue;

		[JsonProperty("_sm8")]
		public DateTime DateCreated = DateTime.MinValue;

		[JsonProperty("_sm9")]
		public ProgramTypes ProgramType;

		[JsonProperty("_sm10")]
		public int ParentId = -1;

		[JsonProperty("_sm11")]
		public string Links = "";

		[JsonProperty("_sm12")]
		public string Files = "";

		[JsonProperty("_sm13")]
		public int DangerCutOff = 3;

		[JsonIgnore()]
		public List<Course> Courses = new List<Course>();

		public Semester()
		{
			Status = Global.Abstract.StatusType.Active;
		}

		/// <summary>
		/// group_id fills StudentGroupId and typ fills ProgramType. DBNull in semStatus or typ
		/// gives the enum's default, and in parent_id gives -1. links and files become empty
		/// strings through DBNull's ToString. Errors are logged and swallowed, leaving unread
		/// fields at defaults.
		/// </summary>
		public Semester(System.Data.SqlClient.SqlDataReader iReader)
		{
			try
			{
				Id = Convert.ToInt32(iReader["id"]);
				OrgId = Convert.ToInt32(iReader["org_id"]);
				StudentGroupId = Convert.ToInt32(iReader["group_id"]);
				Number = Convert.ToInt32(iReader["number"]);
				Name = iReader["name"].ToString();
				SemesterStatus = (iReader["semStatus"] == DBNull.Value) ? default(SemesterStatusType) : (SemesterStatusType)Convert.ToInt32(iReader["semStatus"]);
				Status = (Global.Abstract.StatusType)Convert.ToInt32(iReader["status"]);
				StartDate = Convert.ToDateTime(iReader["tstart"]);
				EndDate = Convert.ToDateTime(iReader["tend"]);
				DateCreated = Convert.ToDateTime(iReader["tcreated"]);
				ProgramType = (iReader["typ"] == DBNull.Value) ? default(ProgramTypes) : (ProgramTypes)Convert.ToInt32(iReader["typ"]);
				ParentId = ((iReader["parent_id"] == DBNull.Value) ? -1 : Convert.ToInt32(iReader["parent_id"]));
				Links = iReader["links"].ToString();
				Files = iReader["files"].ToString();
				DangerCutOff = Convert.ToInt32(iReader["dangerCutoff"]);
			}
			catch (Exception ex)
			{
				Global.DAO.LogDAO.Write("Semester.Parse", "BLUE", ex, System.Diagnostics.EventLogEntryType.Error, true, null);
			}
		}

		/// <summary>
		/// Empty input gives a default semester; errors, including ones thrown while parsing nested
		/// courses, are logged and swallowed.
		/// </summary>
		public Semester(string iXmlString, Global.Abstract.XmlStringTypes iType)
		{
			try
			{
				if ((iXmlString != ""))
				{
					XmlDocument vXmlDocument = new XmlDocument();
					vXmlDocument.LoadXml(iXmlString);
					parseXMLNode(vXmlDocument.DocumentElement, iType);
				}
			}
			catch (Exception ex)
			{
				Global.DAO.LogDAO.Write("Semester", "BLUE", ex, System.Diagnostics.EventLogEntryType.Error, true, null);
			}
		}

		public Semester(XmlNode iXmlNode, Global.Abstract.XmlStringTypes iType)
		{
			parseXMLNode(iXmlNode, iType);
		}

		private void parseXMLNode(XmlNode iNode, Global.Abstract.XmlStringTypes iType)
		{
			if ((iType == Global.Abstract.XmlStringTypes.Full))
			{
				// The o list is Id, OrgId, StudentGroupId, Number, SemesterStatus, then start, end
				// and creation ticks, matching ToXmlString. Failed items become 0, which is
				// DateTime.MinValue for the dates, and fewer than eight items throw.
				string[] vAttributes = iNode.Attributes["o"].Value.Split(',');

				int.TryParse(vAttributes[0], out Id);
				int.TryParse(vAttributes[1], out OrgId);
				int.TryParse(vAttributes[2], out StudentGroupId);
				int.TryParse(vAttributes[3], out Number);

				short vShortValue;

				// The list holds SemesterStatus, not the base Status, so this parse never sets
				// Status.
				short.TryParse(vAttributes[4], out vShortValue);
				SemesterStatus = (SemesterStatusType)vShortValue;

				long vDateValue;

				long.TryParse(vAttributes[5], out vDateValue);
				StartDate = new DateTime(vDateValue);

				long.TryParse(vAttributes[6], out vDateValue);
				EndDate = new DateTime(vDateValue);

				long.TryParse(vAttributes[7], out vDateValue);
				DateCreated = new DateTime(vDateValue);

				Name = HttpUtility.HtmlDecode(iNode["n"].InnerText);

				// The <z /> written for no courses has no inner text, so the loop is skipped.
				// Otherwise each child goes to Course's XmlNode constructor, whose exceptions land
				// in the string constructor's catch.
				if (iNode["z"].InnerText.Length > 0)
				{
					foreach (XmlNode vNode in iNode["z"].ChildNodes)
					{
						Course vCourse = new Course(vNode, iType);
						Courses.Add(vCourse);
					}
				}
			}
		}

		public override string ToXmlString(Global.Abstract.CompactType iType)
		{
			System.Text.StringBuilder vXmlString = new System.Text.StringBuilder();
			try
			{
				// Dates are written as ticks, so parseXMLNode rebuilds them with no
				// culture-dependent date format.
				vXmlString.Append("<sm o='" + Id.ToString() + "," + OrgId.ToString() + "," + StudentGroupId.ToString() + "," + Number.ToString() + "," + ((int)SemesterStatus).ToString() + "," + StartDate.Ticks.ToString() + "," + EndDate.Ticks.ToString() + "," + DateCreated.Ticks.ToString() + "'>");

				vXmlString.Append("<n>" + HttpUtility.HtmlEncode(Name) + "</n>");

				if (Courses.Count > 0)
				{
					vXmlString.Append("<z>");
					foreach (Course vCourse in Courses)
					{
						// Each course writes its full element with its breakdowns and grades, so
						// nested lists are repeated inside the semester XML.
						vXmlString.Append(vCourse.ToXmlString());
					}
					vXmlString.Append("</z>");
				}
				else
				{
					vXmlString.Append("<z />");
				}

				vXmlString.Append("</sm>");

			}
			catch (Exception ex)
			{
				// The partial string is still returned after logging and may be unclosed.
				Global.DAO.LogDAO.Write("Semester.ToXmlString", "BLUE", ex, System.Diagnostics.EventLogEntryType.Error, true, null);
			}

			return vXmlString.ToString();
		}

		public override string ToString()
		{
			return Name;
		}
	}
}
