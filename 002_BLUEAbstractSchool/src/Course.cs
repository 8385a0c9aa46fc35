/*
 * Holds one course and converts it between a SQL data reader row, a compact <cu> XML element, and
 * JSON keyed by the short property names on its fields. The reader constructor fills every scalar
 * field. The XML form carries only id, org, semester, status, creation time, name, description,
 * code, and the nested breakdown and grade lists, so other fields fall back to their defaults
 * after an XML round trip. ToXmlString and parseXMLNode share one layout, and Semester nests that
 * layout inside its own element.
 */
using System;
using System.Xml;
using System.Web;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BLUE.Abstract.School
{
	public class Course : Global.Abstract.ClassBase
	{
		/// <summary>
		/// Id-like fields default to -1 for none, the same value the reader constructor stores when
		/// a nullable column is DBNull.
		/// </summary>
		[JsonProperty("_c1")]
		public int OrgId = -1;

		[JsonProperty("_c2")]
		public int SemesterId = -1;

		[JsonProperty("_c3")]
		public string Name = "";

		[JsonProperty("_c4")]
		public string Description = "";

		[JsonProperty("_c5")]
		public string Code = "";

		[JsonProperty("_c6")]
		public DateTime DateCreated = DateTime.MinValue;

		[JsonProperty("_c7")]
		public int InstructorId = -1;

		[JsonProperty("_c8")]
		public int CreatedBy = -1;

		[JsonProperty("_c9")]
		public int ParentId = -1;

		[JsonProperty("_c10")]
		public List<GradeBreakdownItem> GradeBreakdowns = new List<GradeBreakdownItem>();

		[JsonProperty("_c11")]
		public List<GradeItem> Grades = new List<GradeItem>();

		[JsonProperty("_c12")]
		public List<CourseMaterial> CourseMaterials = new List<CourseMaterial>();

		[JsonProperty("_c13")]
		public CourseType CourseType = CourseType.Normal;

		[JsonProperty("_c14")]
		public double PassingGrade = 70;

		public Course()
		{
			Status = Global.Abstract.StatusType.Active;
		}

		/// <summary>
		/// Reads the row by column name; semester_id, ins_id, byuser_id and parent_id may be
		/// DBNull, the other columns may not. Any failure is logged and swallowed, so fields read
		/// before the failing column keep their values and the rest stay at defaults.
		/// </summary>
		public Course(System.Data.SqlClient.SqlDataReader iReader)
		{
			try
			{
				Id = Convert.ToInt32(iReader["id"]);
				OrgId = Convert.ToInt32(iReader["org_id"]);
				SemesterId = (iReader["semester_id"] == DBNull.Value) ? -1 : Convert.ToInt32(iReader["semester_id"]);
				Name = iReader["name"].ToString();
				Description = iReader["dsc"].ToString();
				Code = iReader["code"].ToString();
				Status = (Global.Abstract.StatusType)Convert.ToInt32(iReader["status"]);
				DateCreated = Convert.ToDateTime(iReader["tcreated"]);
				InstructorId = (iReader["ins_id"] == DBNull.Value) ? -1 : Convert.ToInt32(iReader["ins_id"]);
				CreatedBy = (iReader["byuser_id"] == DBNull.Value) ? -1 : Convert.ToInt32(iReader["byuser_id"]);
				ParentId = ((iReader["parent_id"] == DBNull.Value) ? -1 : Convert.ToInt32(iReader["parent_id"]));
				CourseType = (CourseType)Convert.ToInt32(iReader["typ"]);
				PassingGrade = Convert.ToDouble(iReader["passGrade"]);
			}
			catch (Exception ex)
			{
				Global.DAO.LogDAO.Write("Course.Parse", "BLUE", ex, System.Diagnostics.EventLogEntryType.Error, true, null);
			}
		}

		/// <summary>
		/// An empty string gives a default course, and load or parse errors are logged rather than
		/// thrown.
		/// </summary>
		public Course(string iXmlString, Global.Abstract.XmlStringTypes iType)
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
				Global.DAO.LogDAO.Write("Course", "BLUE", ex, System.Diagnostics.EventLogEntryType.Error, true, null);
			}
		}

		/// <summary>
		/// There is no try/catch here, so a missing element or attribute throws to the caller, for
		/// example Semester's string constructor, which logs it.
		/// </summary>
		public Course(XmlNode iXmlNode, Global.Abstract.XmlStringTypes iType)
		{
			parseXMLNode(iXmlNode, iType);
		}


		/// <summary>
		/// Only the Full type is read; any other type leaves every field at its default.
		/// </summary>
		private void parseXMLNode(XmlNode iNode, Global.Abstract.XmlStringTypes iType)
		{
			if ((iType == Global.Abstract.XmlStringTypes.Full))
			{
				// The o list is Id, OrgId, SemesterId, Status, creation ticks, the order
				// ToXmlString writes, e.g. '12,3,-1,1,0'. An item that fails to parse sets its
				// field to 0, not -1, and fewer than five items throw.
				string[] vAttributes = iNode.Attributes["o"].Value.Split(',');

				int.TryParse(vAttributes[0], out Id);
				int.TryParse(vAttributes[1], out OrgId);
				int.TryParse(vAttributes[2], out SemesterId);

				short vShortValue;

				short.TryParse(vAttributes[3], out vShortValue);
				Status = (Global.Abstract.StatusType)vShortValue;

				long vDateValue;

				long.TryParse(vAttributes[4], out vDateValue);
				DateCreated = new DateTime(vDateValue);

				Name = HttpUtility.HtmlDecode(iNode["n"].InnerText);
				Description = HttpUtility.HtmlDecode(iNode["d"].InnerText);
				Code = HttpUtility.HtmlDecode(iNode["c"].InnerText);

				// iNode["z"] and iNode["y"] are not null-checked; ToXmlString always writes them,
				// as <z /> or <y /> when empty.
				if (iNode["z"].HasChildNodes)
				{
					foreach (XmlNode vNode in iNode["z"].ChildNodes)
					{
						GradeBreakdownItem vItem = new GradeBreakdownItem(vNode, iType);
						GradeBreakdowns.Add(vItem);
					}
				}

				if (iNode["y"].HasChildNodes)
				{
					foreach (XmlNode vNode in iNode["y"].ChildNodes)
					{
						GradeItem vItem = new GradeItem(vNode, iType);
						Grades.Add(vItem);
					}
				}
			}
		}

		public override string ToXmlString(Global.Abstract.CompactType iCompactType)
		{
			System.Text.StringBuilder vXmlString = new System.Text.StringBuilder();
			try
			{
				// The attribute holds only numbers and needs no escaping; the three text elements
				// are HTML-encoded here and decoded by parseXMLNode.
				vXmlString.Append("<cu o='" + Id.ToString() + "," + OrgId.ToString() + "," + SemesterId.ToString() + "," + ((int)Status).ToString() + "," + DateCreated.Ticks.ToString() + "'>");

				vXmlString.Append("<n>" + HttpUtility.HtmlEncode(Name) + "</n>");
				vXmlString.Append("<d>" + HttpUtility.HtmlEncode(Description) + "</d>");
				vXmlString.Append("<c>" + HttpUtility.HtmlEncode(Code) + "</c>");

				if (GradeBreakdowns.Count > 0)
				{
					vXmlString.Append("<z>");
					foreach (GradeBreakdownItem vBreakdown in GradeBreakdowns)
					{
						vXmlString.Append(vBreakdown.ToXmlString());
					}
					vXmlString.Append("</z>");
				}
				else
				{
					vXmlString.Append("<z />");
				}

				if (Grades.Count > 0)
				{
					vXmlString.Append("<y>");
					foreach (GradeItem vBreakdown in Grades)
					{
						vXmlString.Append(vBreakdown.ToXmlString());
					}
					vXmlString.Append("</y>");
				}
				else
				{
					vXmlString.Append("<y />");
				}

				vXmlString.Append("</cu>");

			}
			catch (Exception ex)
			{
				// On error the partly built string is still returned after logging, so it can be
				// unclosed XML.
				Global.DAO.LogDAO.Write("Course.ToXmlString", "BLUE", ex, System.Diagnostics.EventLogEntryType.Error, true, null);
			}

			return vXmlString.ToString();
		}

		public override string ToString()
		{
			return Name + " (" + Code + ")";
		}
	}
}
