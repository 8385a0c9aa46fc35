/*
 * Represents one server record and loads it from a database row, an XML string or an XmlNode, then
 * writes it back as compact XML. The XML packs Id, Status, ServerType, PrimaryIndex,
 * ServerHardwareId and OpenConnections, in that order, into the comma-separated "o" attribute.
 * Name, addresses, ports, location and notes go into children n, i, p, a, b, c and d. parseXMLNode
 * reads exactly the positions and tags that ToXmlString writes, so a change to one must be matched
 * in the other. OpenConnections travels only through XML; the database constructor never sets it.
 */
using System;
using System.Text;
using System.Xml;
using System.Web;
using System.Diagnostics;
using System.Data.SqlClient;
using Newtonsoft.Json;

namespace BLUE.Global.Abstract
{
	public class Server : ClassBase
	{
		[JsonProperty("_s1")]
		public string Name;
		[JsonProperty("_s2")]
		public ServerTypes ServerType;
		[JsonProperty("_s3")]
		public string IP;
		[JsonProperty("_s4")]
		public int Port;
		/// <summary>
		/// PrimaryIndex defaults to 1 only when nothing loads it; a non-numeric fourth part in XML
		/// makes TryParse set it to 0.
		/// </summary>
		[JsonProperty("_s5")]
		public int PrimaryIndex = 1;
		[JsonProperty("_s6")]
		public string InternalIP;
		[JsonProperty("_s7")]
		public int InternalPort;
		[JsonProperty("_s8")]
		public string Location = "";
		[JsonProperty("_s9")]
		public string Notes = "";
		[JsonProperty("_s10")]
		public int ServerHardwareId;
		[JsonProperty("_s11")]
		public int OpenConnections;


		public Server() { }

		/// <summary>
		/// constructor from SqlDataReader
		/// </summary>
		/// <param name="iReader"></param>
		public Server(SqlDataReader iReader)
		{
			// Columns are read in sequence. The first failing conversion aborts the rest and is
			// logged, so the later fields keep their defaults.
			try
			{
				Id = Convert.ToInt32(iReader["id"]);
				Name = iReader["name"].ToString();
				ServerType = (ServerTypes)Convert.ToInt32(iReader["typ"]);
				Status = (StatusType)Convert.ToInt16(iReader["status"]);
				// A DBNull column turns into "" through ToString, so a missing ip or port leaves
				// IP null and Port 0 instead of throwing.
				if (iReader["ip"].ToString().Length > 0)
					IP = iReader["ip"].ToString();
				if (iReader["port"].ToString().Length > 0)
					Port = Convert.ToInt32(iReader["port"].ToString());
				PrimaryIndex = Convert.ToInt32(iReader["primaryIdx"]);
				InternalIP = iReader["internalIP"].ToString();
				// Empty internalPort text throws FormatException here, which the catch logs.
				// Location, Notes and ServerHardwareId then stay unset.
				InternalPort = Convert.ToInt32(iReader["internalPort"].ToString());
				this.Location = iReader["serverLocation"].ToString();
				Notes = iReader["notes"].ToString();
				this.ServerHardwareId = Convert.ToInt32(iReader["serverHardwareId"].ToString());
			}
			catch (Exception ex)
			{ Logger.Write("Server.Parse", "BLUE", ex, EventLogEntryType.Error); }
		}

		/// <summary>
		/// Parses a server node xml string
		/// </summary>
		/// <param name="iXmlString"></param>
		/// <param name="iType">Type of Xml String (document, element, etc)</param>
		public Server(string iXmlString, XmlStringTypes iType = XmlStringTypes.FullCompact)
		{
			try
			{
				// An empty string yields an object with default fields. Malformed XML is logged by
				// the catch.
				if (iXmlString != "")
				{
					System.Xml.XmlDocument serverDoc = new XmlDocument();
					serverDoc.LoadXml(iXmlString);

					parseXMLNode(serverDoc.DocumentElement, iType);
				}
			}
			catch (Exception ex)
			{ Logger.Write("Server", "BLUE", ex, EventLogEntryType.Error); }
		}

		/// <summary>
		/// parse constructor from System.Xml.XmlNode
		/// </summary>
		/// <param name="iXmlNode">the xml node</param>
		/// <param name="iType">type of xml (document, element, etc)</param>
		public Server(XmlNode iXmlNode, XmlStringTypes iType = XmlStringTypes.FullCompact)
		{ parseXMLNode(iXmlNode, iType); }

		/// <summary>
		/// Take an XML Node element convert to a server object
		/// </summary>
		/// <param name="iNode">XML Node element to parse</param>
		/// <param name="iType">type of node (system.xml.xmlnode, document, element, etc)</param>
		private void parseXMLNode(XmlNode iNode, XmlStringTypes iType)
		{
			// Only FullCompact is parsed; any other type leaves every field at its default.
			if (iType == XmlStringTypes.FullCompact)
			{
				short sStatus, sType = 0;

				// For example, o='7,1,2,1,3,0' gives Id 7, status 1, type 2, PrimaryIndex 1,
				// ServerHardwareId 3 and OpenConnections 0. Fewer than six parts throws
				// IndexOutOfRangeException.
				string[] SplitArr = iNode.Attributes["o"].Value.Split(',');

				Int32.TryParse(SplitArr[0], out Id); // Server Id
				Int16.TryParse(SplitArr[1], out sStatus); // Status
				Int16.TryParse(SplitArr[2], out sType);  // Server Type
				Int32.TryParse(SplitArr[3], out PrimaryIndex); // Primary Index
				Int32.TryParse(SplitArr[4], out ServerHardwareId);
				Status = (StatusType) sStatus;
				ServerType = (ServerTypes)sType;
				Int32.TryParse(SplitArr[5], out OpenConnections);

				// A missing child makes the indexer return null and InnerText throw. The string
				// constructor catches this, but the XmlNode constructor lets it propagate.
				Name = HttpUtility.HtmlDecode(iNode["n"].InnerText); // name
				IP = HttpUtility.HtmlDecode(iNode["i"].InnerText); // external ip
				Int32.TryParse(iNode["p"].InnerText, out Port); // external port
				InternalIP = HttpUtility.HtmlDecode(iNode["a"].InnerText); // internal ip
				Int32.TryParse(iNode["b"].InnerText, out InternalPort); // internal port
				this.Location = HttpUtility.HtmlDecode(iNode["c"].InnerText); // server location
				Notes = HttpUtility.HtmlDecode(iNode["d"].InnerText); // notes
			}
			

			
		}

		/// <summary>
		/// generates a xml string
		/// </summary>
		/// <returns>xml string</returns>
		public override string ToXmlString()
		{
			StringBuilder xmlString = new StringBuilder();

			try
			{
				// Enums are written as their short values, in the positions parseXMLNode expects.
				xmlString.Append("<sr o='" + Id.ToString() + "," + ((short)Status).ToString() + "," + ((short)ServerType).ToString() + "," + PrimaryIndex.ToString() + "," + ServerHardwareId.ToString() + "," + OpenConnections.ToString() + "'>");
				xmlString.Append("<n>" + HttpUtility.HtmlEncode(Name) + "</n>");
				xmlString.Append("<i>" + HttpUtility.HtmlEncode(IP) + "</i>");
				// Ports are integers, so they need no encoding, and TryParse reads them straight
				// back.
				xmlString.Append("<p>" + Port.ToString() + "</p>");
				xmlString.Append("<a>" + HttpUtility.HtmlEncode(InternalIP) + "</a>");
				xmlString.Append("<b>" + InternalPort.ToString() + "</b>");
				xmlString.Append("<c>" + HttpUtility.HtmlEncode(Location) + "</c>");
				xmlString.Append("<d>" + HttpUtility.HtmlEncode(Notes) + "</d>");
				xmlString.Append("</sr>");
			}
			catch (Exception ex)
			{ Logger.Write("Server.ToXmlString", "BLUE", ex, EventLogEntryType.Error); }

			return xmlString.ToString();
		}

		public override string ToString()
		{
			// A null IP or InternalIP prints as nothing, because string concatenation treats null
			// as empty.
			return Name + " - Ext:(" + IP + ":" + Port .ToString() + ")  Int:(" + InternalIP + ":" + InternalPort + ")";
		}

	}
}
