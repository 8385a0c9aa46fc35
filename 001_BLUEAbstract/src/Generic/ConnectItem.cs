/*
 * Holds one generic connect record, keyed by org, office, user and client, with several free-form
 * values and an optional referenced object. It converts the record between a database row, a
 * compact XML element and JSON. The reader constructor maps every column and probes the schema for
 * five optional name columns. The XML form carries only the twelve attribute fields, Val, Val2
 * and, for larger compact types, the referenced object. parseXML picks the concrete type of RefObj
 * from ConnectItemType, so the type field must already be parsed when the 'i' element is read.
 * Static helpers wrap lists of items and lists of office-hour strings in their own root elements.
 */
using BLUE.Abstract.Briefcase;
using BLUE.Abstract.ChairSide;
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Security.Claims;
using System.Text;
using System.Web;
using System.Xml;
namespace BLUE.Abstract.Generic
{
	public class ConnectItem : ClassBase
	{
		[JsonProperty("_ci1")]
		public int OrgId = -1;
		[JsonProperty("_ci2")]
		public int OffId = -1;
		[JsonProperty("_ci3")]
		public int UserId = -1;
		[JsonProperty("_ci4")]
		public int ClientId = -1;
		[JsonProperty("_ci5")]
		public ConnectItemTypes ConnectItemType;
		[JsonProperty("_ci6")]
		public string Val = string.Empty;
		/// <summary>
		/// TempVal, along with Val3, Val4, Blob, the two date values, Items and the name fields,
		/// never appears in ToXmlString, so an XML round trip returns them at their initializers.
		/// </summary>
		[JsonProperty("_ci7")]
		public string TempVal = string.Empty;
		/// <summary>
		/// Starts as a bare ClassBase so RefObj.Id can be assigned without a null check; parseXML
		/// may replace it with a typed object.
		/// </summary>
		[JsonProperty("_ci8")]
		public ClassBase RefObj = new ClassBase();
		[JsonProperty("_ci9")]
		public int LangId = 1;
		/// <summary>
		/// Defaults to the UTC time at construction; the reader and XML paths overwrite it.
		/// </summary>
		[JsonProperty("_ci10")]
		public DateTime DateCreated = DateTime.UtcNow;
		[JsonProperty("_ci11")]
		public int ByUserId = -1;
		[JsonProperty("_ci12")]
		public StatusType PreviousStatus;
		[JsonProperty("_ci13")]
		public string Val2 = string.Empty;
		/// <summary>
		/// The reader constructor also falls back to 2000-01-01 when tVal or tVal2 is NULL.
		/// </summary>
		[JsonProperty("_ci14")]
		public DateTime DateValue = new DateTime(2000, 1, 1);
		[JsonProperty("_ci15")]
		public DateTime DateValue2 = new DateTime(2000, 1, 1);
		[JsonProperty("_ci16")]
		public List<ConnectItem> Items = new List<ConnectItem>();
		[JsonProperty("_ci17")]
		public string Val3 = string.Empty;
		[JsonProperty("_ci18")]
		public string StudentName = "";
		[JsonProperty("_ci19")]
		public int Section = -1;
		[JsonProperty("_ci20")]
		public string Val4 = string.Empty;
		[JsonProperty("_ci21")]
		public string Blob = string.Empty;
		[JsonProperty("_ci22")]
		public string CourseName = "";
		[JsonProperty("_ci23")]
		public bool HasValue;
		[JsonProperty("_ci24")]
		public string SemestarName = "";
		[JsonProperty("_ci25")]
		public string ClassName = "";
		[JsonProperty("_ci26")]
		public int ModifiedBy = -1;
		/// <summary>
		/// Returns null rather than an empty root for a null list; an empty list gives
		/// '&lt;ccz&gt;&lt;/ccz&gt;'.
		/// </summary>
		public static string GetXmlStringFromList(List<ConnectItem> iConnectItems, CompactType iCompactType)
		{
			if (iConnectItems != null)
			{
				StringBuilder stringBuilder = new StringBuilder();
				stringBuilder.Append("<ccz>");
				foreach (ConnectItem current in iConnectItems)
				{
					stringBuilder.Append(current.ToXmlString(iCompactType));
				}
				stringBuilder.Append("</ccz>");
				return stringBuilder.ToString();
			}
			return null;
		}
		/// <summary>
		/// Each string is appended raw, without encoding, so it may contain markup, and the parser
		/// reads InnerXml, so such markup comes back unchanged. For example, ['9-5','closed'] gives
		/// '&lt;h&gt;&lt;d&gt;9-5&lt;/d&gt;&lt;d&gt;closed&lt;/d&gt;&lt;/h&gt;', and a null list
		/// returns null.
		/// </summary>
		public static string GetXmlStringFromOfficeHours(List<string> iOfficeHours)
		{
			if (iOfficeHours != null)
			{
				StringBuilder stringBuilder = new StringBuilder();
				stringBuilder.Append("<h>");
				foreach (string current in iOfficeHours)
				{
					stringBuilder.Append("<d>");
					stringBuilder.Append(current);
					stringBuilder.Append("</d>");
				}
				stringBuilder.Append("</h>");
				return stringBuilder.ToString();
			}
			return null;
		}
		/// <summary>
		/// An empty string gives an empty list, while any load failure gives null, so callers must
		/// handle both results. GetElementsByTagName finds d elements at any depth, in document
		/// order.
		/// </summary>
		public static List<string> ParseXmlStringToOfficeHours(string iXmlString)
		{
			try
			{
				List<string> list = new List<string>();
				if (iXmlString != "")
				{
					XmlDocument xmlDocument = new XmlDocument();
					xmlDocument.LoadXml(iXmlString);
					XmlNodeList elementsByTagName = xmlDocument.GetElementsByTagName("d");
					for (int i = 0; i < elementsByTagName.Count; i++)
					{
						list.Add(elementsByTagName[i].InnerXml);
					}
				}
				return list;
			}
			catch
			{
				return null;
			}
		}
		/// <summary>
		/// Only this constructor sets Status to Active; the others take the status from the row or
		/// the XML.
		/// </summary>
		public ConnectItem()
		{
			this.Status = StatusType.Active;
		}
		/// <summary>
		/// Required columns such as id, typ, ttimestamp, status and prv_status throw if absent or
		/// NULL. The catch logs the error and leaves the later fields at their initializers, and
		/// nullable ids become -1.
		/// </summary>
		public ConnectItem(SqlDataReader iReader)
		{
			try
			{
				this.Id = Convert.ToInt32(iReader["id"]);
				this.OrgId = ((iReader["org_id"] == DBNull.Value) ? -1 : Convert.ToInt32(iReader["org_id"]));
				this.OffId = ((iReader["off_id"] == DBNull.Value) ? -1 : Convert.ToInt32(iReader["off_id"]));
				this.UserId = ((iReader["user_id"] == DBNull.Value) ? -1 : Convert.ToInt32(iReader["user_id"]));
				this.ClientId = ((iReader["client_id"] == DBNull.Value) ? -1 : Convert.ToInt32(iReader["client_id"]));
				this.ConnectItemType = (ConnectItemTypes)Convert.ToInt32(iReader["typ"]);
				this.Val = ((iReader["val"] == DBNull.Value) ? string.Empty : iReader["val"].ToString());
				this.RefObj.Id = ((iReader["ref_id"] == DBNull.Value) ? -1 : Convert.ToInt32(iReader["ref_id"]));
				// A NULL language becomes -1, not the initializer's 1.
				this.LangId = ((iReader["lang_id"] == DBNull.Value) ? -1 : Convert.ToInt32(iReader["lang_id"]));
				this.DateCreated = Convert.ToDateTime(iReader["ttimestamp"]);
				this.ByUserId = ((iReader["by_id"] == DBNull.Value) ? -1 : Convert.ToInt32(iReader["by_id"]));
				this.Status = (StatusType)Convert.ToInt32(iReader["status"]);
				this.PreviousStatus = (StatusType)Convert.ToInt32(iReader["prv_status"]);
				this.Val2 = ((iReader["val2"] == DBNull.Value) ? string.Empty : iReader["val2"].ToString());
				this.DateValue = ((iReader["tVal"] == DBNull.Value) ? new DateTime(2000, 1, 1) : Convert.ToDateTime(iReader["tVal"]));
				this.DateValue2 = ((iReader["tVal2"] == DBNull.Value) ? new DateTime(2000, 1, 1) : Convert.ToDateTime(iReader["tVal2"]));
				this.Val3 = ((iReader["val3"] == DBNull.Value) ? string.Empty : iReader["val3"].ToString());
				// These five columns appear only in some result sets, so the schema table is
				// checked first; when a column is absent, its field keeps its initializer.
				if (iReader.GetSchemaTable().Select("ColumnName='fullName'").Length != 0)
				{
					this.StudentName = ((iReader["fullName"] == DBNull.Value) ? string.Empty : iReader["fullName"].ToString());
				}
				// A NULL section becomes 0, whereas the initializer is -1.
				this.Section = ((iReader["section"] == DBNull.Value) ? 0 : Convert.ToInt32(iReader["section"]));
				this.Val4 = ((iReader["val4"] == DBNull.Value) ? string.Empty : iReader["val4"].ToString());
				this.Blob = ((iReader["blob"] == DBNull.Value) ? string.Empty : iReader["blob"].ToString());
				if (iReader.GetSchemaTable().Select("ColumnName='courseName'").Length != 0)
				{
					this.CourseName = ((iReader["courseName"] == DBNull.Value) ? string.Empty : iReader["courseName"].ToString());
				}
				if (iReader.GetSchemaTable().Select("ColumnName='hasValue'").Length != 0)
				{
					// A NULL value counts as false.
					this.HasValue = (iReader["hasValue"] != DBNull.Value && Convert.ToBoolean(iReader["hasValue"]));
				}
				if (iReader.GetSchemaTable().Select("ColumnName='semName'").Length != 0)
				{
					this.SemestarName = ((iReader["semName"] == DBNull.Value) ? string.Empty : iReader["semName"].ToString());
				}
				if (iReader.GetSchemaTable().Select("ColumnName='className'").Length != 0)
				{
					this.ClassName = ((iReader["className"] == DBNull.Value) ? string.Empty : iReader["className"].ToString());
				}
				this.ModifiedBy = ((iReader["modby_id"] == DBNull.Value) ? -1 : Convert.ToInt32(iReader["modby_id"]));
			}
			catch (Exception exception)
			{
				LogDAO.Write("ConnectItem.Parse", "BLUE", exception, EventLogEntryType.Error, true, null);
			}
		}
		/// <summary>
		/// Empty input leaves the initializer values; errors are logged, not rethrown.
		/// </summary>
		public ConnectItem(string iXmlString)
		{
			try
			{
				if (iXmlString != "")
				{
					XmlDocument xmlDocument = new XmlDocument();
					xmlDocument.LoadXml(iXmlString);
					this.parseXML(xmlDocument.DocumentElement);
				}
			}
			catch (Exception exception)
			{
				LogDAO.Write("ConnectItem.FromXMLString", "BLUE", exception, EventLogEntryType.Error, true, null);
			}
		}
		public ConnectItem(XmlNode iXmlNode)
		{
			try
			{
				this.parseXML(iXmlNode);
			}
			catch (Exception exception)
			{
				LogDAO.Write("ConnectItem.FromXMLString", "BLUE", exception, EventLogEntryType.Error, true, null);
			}
		}
		/// <summary>
		/// The 'o' attribute needs at least twelve comma-separated fields in ToXmlString's order,
		/// and a failed TryParse stores 0, so an empty OrgId field becomes 0. RefObj.Id is set from
		/// field 6 first. If the 'i' element later replaces RefObj, the new object takes its Id
		/// from its own XML.
		/// </summary>
		private void parseXML(XmlNode iNode)
		{
			short value = 0;
			short value2 = 0;
			int value3 = 0;
			long value4 = 0L;
			string[] array = iNode.Attributes["o"].Value.Split(new char[] { ',' });
			int.TryParse(array[0], out this.Id);
			int.TryParse(array[1], out this.OrgId);
			int.TryParse(array[2], out this.OffId);
			int.TryParse(array[3], out this.UserId);
			int.TryParse(array[4], out this.ClientId);
			short.TryParse(array[5], out value);
			this.ConnectItemType = (ConnectItemTypes)value;
			int.TryParse(array[6], out value3);
			this.RefObj.Id = value3;
			int.TryParse(array[7], out this.LangId);
			long.TryParse(array[8], out value4);
			this.DateCreated = new DateTime(value4);
			int.TryParse(array[9], out this.ByUserId);
			short.TryParse(array[10], out value2);
			this.Status = (StatusType)value2;
			short.TryParse(array[11], out value2);
			this.PreviousStatus = (StatusType)value2;
			if (iNode["v"] != null)
			{
				this.Val = HttpUtility.HtmlDecode(iNode["v"].InnerText);
			}
			if (iNode["v2"] != null)
			{
				this.Val2 = HttpUtility.HtmlDecode(iNode["v2"].InnerText);
			}
			if (iNode["i"] != null)
			{
				// Only these four item types rebuild RefObj from 'i'. For any other type, the 'i'
				// content is ignored and RefObj stays a bare ClassBase holding the Id from field
				// 6.
				switch (this.ConnectItemType)
				{
				case ConnectItemTypes.ClientImage:
					this.RefObj = new ClientImage(iNode["i"].InnerXml, XmlStringTypes.SingleNode);
					break;
				case ConnectItemTypes.Presentation:
					this.RefObj = new PPresentation(iNode["i"].InnerXml);
					break;
				case ConnectItemTypes.SmartForm:
					this.RefObj = new SmartForm(iNode["i"].InnerXml, XmlStringTypes.SingleNode);
					break;
				case ConnectItemTypes.CompletedForm:
					this.RefObj = new CompletedForm(iNode["i"].InnerXml);
					break;
				}
			}
		}
		/// <summary>
		/// Writes the twelve fields in parseXML's order. For example, Id 5, OrgId 2, OffId 3,
		/// UserId 9, ClientId -1, type 4, ref 77, lang 1, ticks, by -1, status 1 and previous 0
		/// give o='5,2,3,9,-1,4,77,1,&lt;ticks&gt;,-1,1,0'. DateCreated ticks are written with no
		/// zone conversion, and errors are logged.
		/// </summary>
		public override string ToXmlString(CompactType iCompactType)
		{
			StringBuilder stringBuilder = new StringBuilder();
			try
			{
				stringBuilder.Append(string.Concat(new string[]
				{
					"<cc o='",
					this.Id.ToString(),
					",",
					this.OrgId.ToString(),
					",",
					this.OffId.ToString(),
					",",
					this.UserId.ToString(),
					",",
					this.ClientId.ToString(),
					",",
					((int)this.ConnectItemType).ToString(),
					",",
					this.RefObj.Id.ToString(),
					",",
					this.LangId.ToString(),
					",",
					this.DateCreated.Ticks.ToString(),
					",",
					this.ByUserId.ToString(),
					",",
					((int)this.Status).ToString(),
					",",
					((int)this.PreviousStatus).ToString(),
					"'>"
				}));
				// v and v2 are written even when empty, so parsing restores empty strings instead
				// of relying on defaults.
				stringBuilder.Append("<v>" + HttpUtility.HtmlEncode(this.Val) + "</v>");
				stringBuilder.Append("<v2>" + HttpUtility.HtmlEncode(this.Val2) + "</v2>");
				// The 'i' element is added only for compact types ordered after SingleNode. When
				// RefObj is null, the element is still written, just empty, so parseXML still
				// finds an 'i' element.
				if (iCompactType > CompactType.SingleNode)
				{
					stringBuilder.Append("<i>");
					if (this.RefObj != null)
					{
						stringBuilder.Append(this.RefObj.ToXmlString());
					}
					stringBuilder.Append("</i>");
				}
				stringBuilder.Append("</cc>");
			}
			catch (Exception exception)
			{
				LogDAO.Write("ConnectItem.ToXmlString", "BLUE", exception, EventLogEntryType.Error, true, null);
			}
			return stringBuilder.ToString();
		}
		public override string ToString()
		{
			// For example, type SmartForm with Status Active prints 'SmartForm (active)'.
			return this.ConnectItemType.ToString() + " (" + this.Status.ToString().ToLower() + ")";
		}
	}
}
