/*
 * Holds one student's answer to a question and moves it between a database row, a compact XML form
 * and JSON. The reader constructor fills the fields from SQL columns. ToXmlString and parseXMLNode
 * are mirror images: a "qa" element whose "o" attribute carries a comma-separated list of ids and
 * ticks, with the content in a "c" child. Parse and write failures are logged and not thrown, so
 * the caller can receive a partly filled object.
 */
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Text;
using System.Xml;
using BLUE.Abstract;
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BLUE.Global.Tools;
using System.Web;

namespace BLUE.Abstract.School
{
	public class Answer : ClassBase
	{

		[JsonProperty("_a1")]
		public int StudentId = -1;
		
		[JsonProperty("_a2")]
		public int QuestionGroupId = -1;
		
		[JsonProperty("_a3")]
		public int QuestionId = -1;

		[JsonProperty("_a4")]
		public string Content = "";

		[JsonProperty("_a5")]
		public DateTime  Timestamp = DateTime.Now;

		#region Constructors

		public Answer()
		{
		}

		/// <summary>
		/// Columns are read in order. If any column is DBNull or fails to convert, the exception is
		/// logged and later fields keep their defaults.
		/// </summary>
		public Answer(SqlDataReader iReader)
		{
			try
			{
				Id = Convert.ToInt32(iReader["id"]);
				StudentId = Convert.ToInt32(iReader["student_id"]);
				QuestionGroupId = Convert.ToInt32(iReader["qg_id"]);
				QuestionId = Convert.ToInt32(iReader["q_id"]);
				Content = iReader["ans"].ToString();
				Timestamp = Convert.ToDateTime(iReader["ttimestamp"]);
			}
            catch (Exception ex)
            {
				LogDAO.Write("Answer.Parse", "BLUE", ex, EventLogEntryType.Error);
            }
		}

		/// <summary>
		/// An empty string skips parsing and leaves every default. Malformed XML or a bad node is
		/// logged, not thrown.
		/// </summary>
		public Answer(string iXmlString, XmlStringTypes iType)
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
				LogDAO.Write("Answer", "BLUE", ex, EventLogEntryType.Error);
			}
		}

		/// <summary>
		/// This overload has no try/catch, so a missing "o" attribute or "c" child throws to the
		/// caller.
		/// </summary>
		public Answer(XmlNode iXmlNode, XmlStringTypes iType)
		{
			parseXMLNode(iXmlNode, iType);
		}
		#endregion
		
		/// <summary>
		/// Only the Complete form is parsed; any other type leaves the defaults. The field order
		/// must match ToXmlString. TryParse sets its out field to 0 on failure, and fewer than five
		/// values throws IndexOutOfRangeException.
		/// </summary>
		private void parseXMLNode(XmlNode iNode, XmlStringTypes iType)
		{
			if (iType == XmlStringTypes.Complete)
			{
				string[] attributes = iNode.Attributes["o"].Value.Split(',');
				int.TryParse(attributes[0], out Id);
				int.TryParse(attributes[1], out StudentId);
				int.TryParse(attributes[2], out QuestionGroupId);
				int.TryParse(attributes[3], out QuestionId);

				long tempTime = 0;
				long.TryParse(attributes[4], out tempTime);
				// The value is stored as raw ticks. A failed parse leaves 0, which gives
				// DateTime.MinValue.
				Timestamp = new DateTime(tempTime);

				Content = HttpUtility.HtmlDecode(iNode["c"].InnerText);
			}
		}

		/// <summary>
		/// iCompactType is not used. For example, Id 5, StudentId 12, QuestionGroupId 3 and
		/// QuestionId 7 produce o='5,12,3,7,&lt;ticks&gt;'.
		/// </summary>
		public override string ToXmlString(CompactType iCompactType)
		{
			StringBuilder outString = new StringBuilder();
			try
			{
				outString.Append(
					"<qa o='" + Id.ToString()
					+ "," + StudentId.ToString()
					+ "," + QuestionGroupId.ToString()
					+ "," + QuestionId.ToString()
					+ "," + Timestamp.Ticks.ToString() + "'>"
				);
				// HtmlEncode escapes markup characters in Content so they cannot break the
				// element; parseXMLNode decodes them again.
				outString.Append("<c>" + HttpUtility.HtmlEncode(Content) + "</c>");

				outString.Append("</qa>");
			}
			catch (Exception ex)
			{
				LogDAO.Write("Answer.ToXmlString", "BLUE", ex, EventLogEntryType.Error);
			}
			// If an exception occurs, whatever was appended before it is returned.
			return outString.ToString();
		}
	}

}
