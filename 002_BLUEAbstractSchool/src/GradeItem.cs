/*
 * Stores one grade for a student in a course, tied to a GradeBreakdownItem. It is built from a
 * reader row or from a compact XML form. ToXmlString writes a "gi" element: an "o" attribute with
 * eight comma-separated values, an "n" note child, and the breakdown's own XML nested inside.
 * parseXMLNode reads the same layout back. Doubles use the invariant culture in both directions,
 * so the XML round trip does not depend on server locale.
 */
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Globalization;
using System.Security.Claims;
using System.Text;
using System.Xml;
using BLUE.Abstract;
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using Newtonsoft.Json;

using Newtonsoft.Json.Linq;

namespace BLUE.Abstract.School
{
	/// <summary>
	/// GradeItems store the Breakdown and not the other way around, hence a Breakdown can be in more than one GradeItem
	/// </summary>
	public class GradeItem : ClassBase
	{
		[JsonProperty("_gi1")]
		public int StudentId = -1;
		[JsonProperty("_gi2")]
		public int CourseId = -1;
		[JsonProperty("_gi3")]
		public int InstructorId = -1;
		[JsonProperty("_gi4")]
		public int EnteredBy = -1;
		[JsonProperty("_gi5")]
		public double GradeValue;
		[JsonProperty("_gi6")]
		public double Weight = 1.0;
		[JsonProperty("_gi7")]
		public DateTime DateCreated = DateTime.MinValue;
		[JsonProperty("_gi8")]
		public GradeBreakdownItem Breakdown = new GradeBreakdownItem();
		[JsonProperty("_gi9")]
		public GradeTypes Typ;
		[JsonProperty("_gi10")]
		public string Note = "";
		[JsonProperty("_gi11")]
		public int OrgId = -1;
		[JsonProperty("_gi12")]
		public string CourseName = "";
		[JsonProperty("_gi13")]
		public string SecretCode = "";

		/// <summary>
		/// This property is write-only. The value is split on '|' and only the fourteenth field, at
		/// index 13, is kept, as SecretCode. A value with 13 or fewer fields, or a blank one,
		/// leaves SecretCode unchanged.
		/// </summary>
		public string ExtendedInfo
		{
			set
			{
				if (String.IsNullOrWhiteSpace(value))
				{
					return;
				}
				String[] extendedInfoArray = value.Split('|');
				if (extendedInfoArray.Length > 13)
				{
					SecretCode = Convert.ToString(extendedInfoArray[13]);
				}
			}
		}

		#region Constructors
		public GradeItem()
		{
			Status = StatusType.Active;
		}
		/// <summary>
		/// Only Breakdown.Id is set from the row, so the breakdown's other members keep their
		/// defaults. byuser_id, org_id, coursename and extendedInfo are checked for DBNull; a null
		/// in any other column throws and is logged.
		/// </summary>
		public GradeItem(SqlDataReader iReader)
		{
			try
			{
				Id = Convert.ToInt32(iReader["id"]);
				StudentId = Convert.ToInt32(iReader["student_id"]);
				CourseId = Convert.ToInt32(iReader["course_id"]);
				InstructorId = Convert.ToInt32(iReader["ins_id"]);
				GradeValue = Convert.ToDouble(iReader["value"]);
				Weight = Convert.ToDouble(iReader["weight"]);
				DateCreated = Convert.ToDateTime(iReader["tcreated"]);
				Breakdown.Id = Convert.ToInt32(iReader["gbi_id"]);
				Typ = (GradeTypes)Convert.ToInt32(iReader["typ"]);
				Note = iReader["note"].ToString();
				EnteredBy = iReader["byuser_id"] == DBNull.Value ? -1 : Convert.ToInt32(iReader["byuser_id"]);
				OrgId = iReader["org_id"] == DBNull.Value ? -1 : Convert.ToInt32(iReader["org_id"]);
				Status = (StatusType)Convert.ToInt32(iReader["status"]);
				CourseName = iReader["coursename"] == DBNull.Value ? "" : Convert.ToString(iReader["coursename"]);
				// Assigning this runs the ExtendedInfo setter, which fills SecretCode.
				ExtendedInfo = iReader["extendedInfo"] == DBNull.Value ? "" : Convert.ToString(iReader["extendedInfo"]);
			}
			catch (Exception ex)
			{
				LogDAO.Write("GradeItem.Parse", "BLUE", ex, EventLogEntryType.Error);
			}
		}
		#endregion

		/// <summary>
		/// An empty string leaves every default. Malformed XML is logged, not thrown.
		/// </summary>
		public GradeItem(string iXmlString, XmlStringTypes iType)
		{
			try
			{
				if (iXmlString != "")
				{
					XmlDocument xmldoc = new XmlDocument();
					xmldoc.LoadXml(iXmlString);
					parseXMLNode(xmldoc.DocumentElement, iType);
				}
			}
			catch (Exception ex)
			{
				LogDAO.Write("GradeItem", "BLUE", ex, EventLogEntryType.Error);
			}
		}

		/// <summary>
		/// This overload has no try/catch, so a missing attribute or child element throws to the
		/// caller.
		/// </summary>
		public GradeItem(XmlNode iXmlNode, XmlStringTypes iType)
		{
			parseXMLNode(iXmlNode, iType);
		}

		/// <summary>
		/// The value order mirrors ToXmlString: Id, StudentId, CourseId, InstructorId, GradeValue,
		/// Weight, ticks, Typ. Fewer than eight values throws IndexOutOfRangeException, while an
		/// unparsable value becomes 0.
		/// </summary>
		private void parseXMLNode(XmlNode iNode, XmlStringTypes iType)
		{
			if (iType == XmlStringTypes.Complete)
			{

				string[] attributes = iNode.Attributes["o"].Value.Split(',');
				int.TryParse(attributes[0], out Id);
				int.TryParse(attributes[1], out StudentId);
				int.TryParse(attributes[2], out CourseId);
				int.TryParse(attributes[3], out InstructorId);
				// The invariant culture matches the writer, so "87.5" reads back as 87.5 even
				// where the comma is the decimal separator. Commas never reach this point, because
				// the attribute was already split on them.
				double.TryParse(attributes[4], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out GradeValue);
				// A failed parse sets Weight to 0, not to its 1.0 default.
				double.TryParse(attributes[5], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out Weight);
				long tempTime = 0;
				long.TryParse(attributes[6], out tempTime);
				DateCreated = new DateTime(tempTime);
				short tempVal = 0;
				// Typ travels as a short, matching the cast in ToXmlString.
				short.TryParse(attributes[7], out tempVal);
				Typ = (GradeTypes)tempVal;
				
				Note =System.Web.HttpUtility.HtmlDecode(iNode["n"].InnerText);
				// This reads the child element named "gb". If it is missing, iNode["gb"] is null
				// and a NullReferenceException follows.
				Breakdown = new GradeBreakdownItem(iNode["gb"].OuterXml, XmlStringTypes.Complete);
			}
		}
		/// <summary>
		/// iType is not used. Breakdown.ToXmlString is called with no argument, and its output is
		/// nested after the note.
		/// </summary>
		public override string ToXmlString(CompactType iType)
		{
			StringBuilder outString = new StringBuilder();
			try
			{
				outString.Append("<gi o='" + Id.ToString() + "," + StudentId.ToString()
					+ "," + CourseId.ToString()
					+ "," + InstructorId.ToString()
					+ "," + GradeValue.ToString(CultureInfo.InvariantCulture)
					+ "," + Weight.ToString(CultureInfo.InvariantCulture)
					+ "," + DateCreated.Ticks.ToString()
					+ "," + ((short)Typ).ToString()
					+ "'>");
				outString.Append("<n>" + System.Web.HttpUtility.HtmlEncode(Note) + "</n>");
				outString.Append(Breakdown.ToXmlString());
				outString.Append("</gi>");
			}
			catch (Exception ex)
			{
				LogDAO.Write("GradeItem.ToXmlString", "BLUE", ex, EventLogEntryType.Error);
			}
			return outString.ToString();
		}

		public override string ToString()
		{
			// The values are formatted with the current culture, unlike the XML form, and
			// Breakdown.Total is included.
			return GradeValue.ToString() + " / " + Breakdown.Total.ToString() + " - " + Typ.ToString();
		}
	}
}
