using System;
using System.Text;
using System.Xml;
using System.Web;
using System.Data.SqlClient;
using System.Diagnostics;
using Newtonsoft.Json;

namespace BLUE.Global.Abstract
{
	public class OfficeObject : ClassBase
	{

		#region Public Member Variables

		/// <summary>
		/// Office unique id. Not required
		/// </summary>
		[JsonProperty("_ofo1")]
		public Int32 OfficeId = -1;

		/// <summary>
		/// friendly name of object
		/// </summary>
		[JsonProperty("_ofo2")]
		public String Name = "";

		/// <summary>
		/// description of object
		/// </summary>
		[JsonProperty("_ofo3")]
		public String Description = "";

		/// <summary>
		/// values of the object (xml string)
		/// </summary>
		[JsonProperty("_ofo4")]
		public String Value = "";

		[JsonProperty("_ofo5")]
		public XrayMachineType Type;

		#endregion Public Member Variables

		#region Constructors

		/// <summary>
		/// constructor
		/// </summary>
		public OfficeObject()
		{
			Status = StatusType.Active;
		}

		/// <summary>
		/// constructor from SqlDataReader
		/// </summary>
		public OfficeObject(SqlDataReader iReader) : this()
		{
			try
			{
				Id = Convert.ToInt32(iReader["id"]);
				OfficeId = Convert.ToInt32(iReader["off_id"]);
				Name = iReader["name"].ToString();
				Description = iReader["dsc"].ToString();
				Status = (StatusType)Convert.ToInt32(iReader["status"]);
				Value = iReader["value"].ToString();
				Type = (XrayMachineType)Convert.ToInt32(iReader["typ"]);
			}
			catch (Exception ex)
			{ Logger.Write("OfficeObject.Parse", "BLUE", ex, EventLogEntryType.Error); }
		}

		/// <summary>
		/// constructor from XML string
		/// </summary>
		/// <param name="iXmlString">office object xml</param>
		/// <param name="iType">xml string type</param>
		public OfficeObject(string iXmlString, XmlStringTypes iType = XmlStringTypes.FullCompact)
		{
			try
			{
				if (iXmlString != "")
				{
					System.Xml.XmlDocument doc = new XmlDocument();
					doc.LoadXml(iXmlString);

					parseXMLNode(doc.DocumentElement, iType);
				}
			}
			catch (Exception ex)
			{ Logger.Write("OfficeObject", "BLUE", ex, EventLogEntryType.Error); }
		}

		/// <summary>
		/// parse constructor from System.Xml.XmlNode
		/// </summary>
		/// <param name="iXmlNode">the xml node</param>
		/// <param name="iType">the xml string type</param>
		public OfficeObject(XmlNode iXmlNode, XmlStringTypes iType)
		{ parseXMLNode(iXmlNode, iType); }

		#endregion Constructors

		#region Xml Section

		private void parseXMLNode(XmlNode iNode, XmlStringTypes iType)
		{
			if (iType == XmlStringTypes.FullCompact)
			{
				short sStatus = 0;

				// The "x" attribute records the compactness used when writing, so the reader knows
				// whether "d" and "v" are present.
				CompactType compactType = (CompactType)Convert.ToInt32(iNode.Attributes["x"].Value);
				string[] SplitArr = iNode.Attributes["o"].Value.Split(',');

				Int32.TryParse(SplitArr[0], out Id); // object id
				Int32.TryParse(SplitArr[1], out OfficeId); // office unique id
				Int16.TryParse(SplitArr[2], out sStatus); // status
				Status = (StatusType)sStatus;
				// sStatus is reused for the machine type after Status has already been assigned
				// from it.
				Int16.TryParse(SplitArr[3], out sStatus); // xray type
				Type = (XrayMachineType)sStatus;
				Name= HttpUtility.HtmlDecode(iNode["n"].InnerText); // name

				// BasicAttributes output carries only the id list and name, so Description and
				// Value keep their defaults of "".
				if (compactType != CompactType.BasicAttributes)
				{
					Description = HttpUtility.HtmlDecode(iNode["d"].InnerText); // description
					Value = HttpUtility.HtmlDecode(iNode["v"].InnerText); // value
				}
			}
		}

		/// <summary>
		/// generates a xml string
		/// </summary>
		/// <param name="iCompactType">the level of compactness for the xml string</param>
		/// <returns>xml string</returns>
		public override string ToXmlString(CompactType iCompactType)
		{
			StringBuilder xmlString = new StringBuilder();

			try
			{
				// The "o" order (id, office id, status, type) must match the indices read in
				// parseXMLNode; status and type are written as short.
				xmlString.Append("<or x='" + ((short)iCompactType).ToString() + "' o='" + Id.ToString() + "," + OfficeId.ToString() + "," + ((short)Status).ToString() + "," + ((short)Type).ToString() + "'>");
				xmlString.Append("<n>" + HttpUtility.HtmlEncode(Name) + "</n>");

				if (iCompactType != CompactType.BasicAttributes)
				{
					xmlString.Append("<d>" + HttpUtility.HtmlEncode(Description) + "</d>");
					xmlString.Append("<v>" + HttpUtility.HtmlEncode(Value) + "</v>");
				}

				xmlString.Append("</or>");

			}
			catch (Exception ex)
			{ Logger.Write("OfficeObject.ToXmlString", "BLUE", ex, EventLogEntryType.Error); }

			return xmlString.ToString();
		}
		#endregion Xml Section
	}
}
