/*
 * Holds one grading component of a course, with a criterion, weight and total, loaded from a SQL
 * row or a compact <gb> element and written back as that element inside a course's z list. The XML
 * carries id, course id, criterion, weight, total, status and name. ParentId and OrgId are only
 * filled from the reader, so an XML round trip resets them to -1.
 */
using System;
using System.Xml;
using System.Web;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;

namespace BLUE.Abstract.School
{
	public class GradeBreakdownItem : Global.Abstract.ClassBase
	{
		[JsonProperty("_gbi1")]
		public int CourseId = -1;

		[JsonProperty("_gbi2")]
		public GradingCriteria Criteria;

		[JsonProperty("_gbi3")]
		public string Name = "";

		[JsonProperty("_gbi4")]
		public double Weight;

		[JsonProperty("_gbi5")]
		public double Total;

		[JsonProperty("_gbi6")]
		public int ParentId = -1;

		[JsonProperty("_gbi7")]
		public int OrgId = -1;

		public GradeBreakdownItem()
		{
			Status = Global.Abstract.StatusType.Active;
		}

		/// <summary>
		/// Column typ maps to Criteria and tot to Total; parent_id and org_id may be DBNull and
		/// become -1. An exception is logged and swallowed, leaving later fields at defaults.
		/// </summary>
		public GradeBreakdownItem(System.Data.SqlClient.SqlDataReader iReader)
		{
			try
			{
				Id = Convert.ToInt32(iReader["id"]);
				CourseId = Convert.ToInt32(iReader["course_id"]);
				Criteria = (GradingCriteria)Convert.ToInt32(iReader["typ"]);
				Name = iReader["name"].ToString();
				Weight = Convert.ToDouble(iReader["weight"]);
				Total = Convert.ToDouble(iReader["tot"]);
				Status = (Global.Abstract.StatusType)Convert.ToInt32(iReader["status"]);
				ParentId = ((iReader["parent_id"] == DBNull.Value) ? -1 : Convert.ToInt32(iReader["parent_id"]));
				OrgId = ((iReader["org_id"] == DBNull.Value) ? -1 : Convert.ToInt32(iReader["org_id"]));
			}
			catch (Exception ex)
			{
				Global.DAO.LogDAO.Write("GradeBreakdownItem.Parse", "BLUE", ex, System.Diagnostics.EventLogEntryType.Error, true, null);
			}
		}

		/// <summary>
		/// Empty input gives a default item, and load or parse errors are logged instead of thrown.
		/// </summary>
		public GradeBreakdownItem(string iXmlString, Global.Abstract.XmlStringTypes iType)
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
				Global.DAO.LogDAO.Write("GradeBreakdownItem", "BLUE", ex, System.Diagnostics.EventLogEntryType.Error, true, null);
			}
		}

		/// <summary>
		/// Without error handling here, exceptions from parseXMLNode reach the caller, such as
		/// Course.parseXMLNode.
		/// </summary>
		public GradeBreakdownItem(XmlNode iXmlNode, Global.Abstract.XmlStringTypes iType)
		{
			parseXMLNode(iXmlNode, iType);
		}

		private void parseXMLNode(XmlNode iNode, Global.Abstract.XmlStringTypes iType)
		{
			if ((iType == Global.Abstract.XmlStringTypes.Full))
			{
				// The o list is Id, CourseId, Criteria, Weight, Total, Status, matching
				// ToXmlString, e.g. '7,12,2,0.25,100,1'. An item that fails to parse becomes 0,
				// and fewer than six items throw.
				string[] vAttributes = iNode.Attributes["o"].Value.Split(',');

				int.TryParse(vAttributes[0], out Id);
				int.TryParse(vAttributes[1], out CourseId);

				short vShortValue;

				short.TryParse(vAttributes[2], out vShortValue);
				Criteria = (GradingCriteria)vShortValue;

				// Weight and Total are written and parsed with the invariant culture, so the
				// decimal separator is always a dot and 0.5 stays a single field.
				double.TryParse(vAttributes[3], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out Weight);
				double.TryParse(vAttributes[4], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out Total);

				short.TryParse(vAttributes[5], out vShortValue);
				Status = (Global.Abstract.StatusType)vShortValue;

				Name = HttpUtility.HtmlDecode(iNode["n"].InnerText);
			}
		}

		public override string ToXmlString(Global.Abstract.CompactType iType)
		{
			System.Text.StringBuilder vXmlString = new System.Text.StringBuilder();
			try
			{
				// Unlike Course and Semester, this element writes no date, and the name is its
				// only text, HTML-encoded.
				vXmlString.Append("<gb o='" + Id.ToString() + "," + CourseId.ToString() + "," + ((int)Criteria).ToString() + "," + Weight.ToString(CultureInfo.InvariantCulture) + "," + Total.ToString(CultureInfo.InvariantCulture) + "," + ((int)Status).ToString() + "'>");

				vXmlString.Append("<n>" + HttpUtility.HtmlEncode(Name) + "</n>");

				vXmlString.Append("</gb>");

			}
			catch (Exception ex)
			{
				// After logging, the partial string is still returned and may be unclosed.
				Global.DAO.LogDAO.Write("GradeBreakdownItem.ToXmlString", "BLUE", ex, System.Diagnostics.EventLogEntryType.Error, true, null);
			}

			return vXmlString.ToString();
		}

		public override string ToString()
		{
			// Shows the criterion's enum name, the name and the weight; Weight uses the current
			// culture here, so 0.3 may print as 0,3, unlike in the XML.
			return Criteria.ToString() + " " + Name + " (" + Weight.ToString() + ")";
		}
	}
}
