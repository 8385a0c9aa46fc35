/*
 * Holds one hardware key record, with a license count, network server address, six Cell strings,
 * lock state, a write count, its terminals and its products. It converts the record between a SQL
 * data reader row, an <hk> XML element of <p id='...'> entries, and JSON through short names.
 * Customer nests these elements under its 'hkz' entry, and each key nests its terminals under
 * 'tms' through Terminal's XML methods. FirstTerminal creates an empty terminal when the list is
 * empty, so reading it can change Terminals.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Xml;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Web;

namespace BLUE.Global.Abstract
{
	public class HardwareKey : ClassBase
	{
		[JsonProperty("_hwk1")]
		public int CustomerId = -1;
		[JsonProperty("_hwk2")]
		public int AffId = 1;
		[JsonProperty("_hwk3")]
		public short NumberOfLicenses = 1;
		[JsonProperty("_hwk4")]
		public bool IsNetwork = false;
		[JsonProperty("_hwk5")]
		public string ServerIP;
		[JsonProperty("_hwk6")]
		public int ServerPort;
		[JsonProperty("_hwk7")]
		public string Cell1 = "";
		[JsonProperty("_hwk8")]
		public string Cell2 = "";
		[JsonProperty("_hwk9")]
		public string Cell3 = "";
		[JsonProperty("_hwk10")]
		public string Cell4 = "";
		[JsonProperty("_hwk11")]
		public string Cell5 = "";
		[JsonProperty("_hwk12")]
		public string Cell6 = "";
		[JsonProperty("_hwk13")]
		public bool IsLocked = false;
		[JsonProperty("_hwk14")]
		public int NumWritten = 0;
		[JsonProperty("_hwk15")]
		public List<Terminal> Terminals = new List<Terminal>();
		[JsonProperty("_hwk16")]
		public List<ProductType> Products = new List<ProductType>();
		/// <summary>
		/// The getter adds an empty Terminal when none exist, so reading it or serializing the key
		/// to JSON leaves one terminal that ToXmlString then writes; the setter replaces the first
		/// terminal or adds it.
		/// </summary>
		[JsonProperty("_hwk17")]
		public Terminal FirstTerminal
		{
			get
			{
				if(this.Terminals.Count == 0)
				{
					this.Terminals.Add(new Terminal());
				}
				return this.Terminals[0];
			}
			set
			{
				if(this.Terminals.Count == 0)
					this.Terminals.Add(value);
				else
					this.Terminals[0] = value;
			}
		}
		/// <summary>
		/// NumberOfLicenses becomes 0 here, while the XML constructors keep the initializer 1
		/// unless 'nol' is present; only this constructor sets Id to -1.
		/// </summary>
		public HardwareKey()
			: base()
		{
			this.Id = -1;
			this.NumberOfLicenses = 0;
			this.IsNetwork = false;
			this.Cell1 = "";
			this.Cell2 = "";
			this.Cell3 = "";
			this.Cell4 = "";
			this.Cell5 = "";
			this.Cell6 = "";
			
			Terminals = new List<Terminal>();
			Products = new List<ProductType>();
		}
		/// <summary>
		/// ServerIP, ServerPort, Terminals and Products are not read from the row. A failure such
		/// as a missing column, a DBNull in a numeric column, or numLicenses or numWritten outside
		/// Int16 range is logged, and fields not yet read keep their initializers.
		/// </summary>
		public HardwareKey(System.Data.SqlClient.SqlDataReader iReader)
		{
			try
			{
				Id = Convert.ToInt32(iReader["id"]);
				CustomerId = Convert.ToInt32(iReader["customer_id"]);
				AffId = Convert.ToInt32(iReader["affiliate_id"]);
				NumberOfLicenses = Convert.ToInt16(iReader["numLicenses"]);
				// Convert.ToBoolean accepts a bit column or a number, where any nonzero value is
				// true.
				IsNetwork = Convert.ToBoolean(iReader["isNetwork"]);
				Cell1 = iReader["cell1"].ToString();
				Cell2 = iReader["cell2"].ToString();
				Cell3 = iReader["cell3"].ToString();
				Cell4 = iReader["cell4"].ToString();
				Cell5 = iReader["cell5"].ToString();
				Cell6 = iReader["cell6"].ToString();
                IsLocked = Convert.ToBoolean(iReader["isLocked"]);
                NumWritten = Convert.ToInt16(iReader["numWritten"]);
			}
			catch(Exception ex)
			{
				Logger.Write("HardwareKey.Parse", "BLUE", ex, EventLogEntryType.Error);
			}
		}
		/// <summary>
		/// An empty string parses nothing; a load or parse error is logged and the fields read
		/// before it are kept.
		/// </summary>
		public HardwareKey(string iXmlString)
			: base()
		{
			try
			{
				if(iXmlString != "")
				{
					XmlDocument xmlDoc2 = new XmlDocument();
					xmlDoc2.LoadXml(iXmlString);
					ParseXml(xmlDoc2.DocumentElement);
				}
			}
			catch(Exception ex)
			{
                Logger.Write("Customer.FromXMLString", "BLUE", ex, EventLogEntryType.Error);
			}
		}
		/// <summary>
		/// Errors from ParseXml propagate from this constructor.
		/// </summary>
		public HardwareKey(XmlNode iNode)
			: base()
		{
			ParseXml(iNode);
		}
		/// <summary>
		/// Every child must carry an id attribute; unknown ids are skipped, and a failed TryParse
		/// stores 0 in the target field.
		/// </summary>
		private void ParseXml(XmlNode iNode)
		{
			int val;
			foreach(XmlNode node in iNode.ChildNodes) 
			{
				string tag = node.Attributes["id"].Value;
				switch(tag)
				{
					case "id": Int32.TryParse(node.InnerText,out Id); break;
					case "cid": Int32.TryParse(node.InnerText,out CustomerId); break;
					case "aid": Int32.TryParse(node.InnerText,out AffId); break;
					case "nol": Int16.TryParse(node.InnerText,out NumberOfLicenses); break;
					case "inw": IsNetwork = node.InnerText == "1"; break;
					case "sip": ServerIP = HttpUtility.HtmlDecode(node.InnerText); break;
					case "prt": Int32.TryParse(node.InnerText,out ServerPort); break;
					case "c1": Cell1 = HttpUtility.HtmlDecode(node.InnerText); break;
					case "c2": Cell2 = HttpUtility.HtmlDecode(node.InnerText); break;
					case "c3": Cell3 = HttpUtility.HtmlDecode(node.InnerText); break;
					case "c4": Cell4 = HttpUtility.HtmlDecode(node.InnerText); break;
					case "c5": Cell5 = HttpUtility.HtmlDecode(node.InnerText); break;
					case "c6": Cell6 = HttpUtility.HtmlDecode(node.InnerText); break;
					case "lck": IsLocked = node.InnerText == "1"; break;
					// Both 'nwr' and 'wri' set NumWritten; ToXmlString writes 'wri'.
					case "nwr":
					case "wri":
						Int32.TryParse(node.InnerText, out NumWritten); break;
					case "tms": 
						foreach(XmlNode lTermNode in node.ChildNodes)
						{
							// Each child of 'tms' is parsed as a Terminal in Remoting form and
							// appended after any terminals already present.
							Terminal lTerminal = new Terminal(lTermNode, XmlStringTypes.Remoting);
							this.Terminals.Add(lTerminal);
						}
						break;
					// A comma-separated list of numeric product values: '2,5' adds products 2 and
					// 5, an empty element adds none, and a piece that fails to parse, as in '2,x',
					// adds ProductType 0.
					case "prz":
						if(node.InnerText != "")
						{
							string[] strs = node.InnerText.Split(new char[]{','});
							foreach(string str in strs)
							{
								Int32.TryParse(str,out val);
								Products.Add((ProductType)val);
							}
						}
						break;
				}
			}
		}
		/// <summary>
		/// Writes the ids ParseXml reads, with text HtmlEncoded and flags as 1 or 0.
		/// </summary>
		public override string ToXmlString(CompactType iCompactType)
		{
			StringBuilder lXml = new StringBuilder();
			lXml.Append("<hk>");
			try
			{
				lXml.Append("<p id='id'>" + this.Id.ToString() + "</p>");
				lXml.Append("<p id='cid'>" + this.CustomerId.ToString() + "</p>");
				lXml.Append("<p id='aid'>" + this.AffId.ToString() + "</p>");
				lXml.Append("<p id='nol'>" + this.NumberOfLicenses.ToString() + "</p>");
				lXml.Append("<p id='inw'>" + (this.IsNetwork ? 1 : 0).ToString() + "</p>");
				lXml.Append("<p id='sip'>" + HttpUtility.HtmlEncode(this.ServerIP) + "</p>");
				lXml.Append("<p id='prt'>" + this.ServerPort.ToString() + "</p>");
				lXml.Append("<p id='c1'>" + HttpUtility.HtmlEncode(this.Cell1) + "</p>");
				lXml.Append("<p id='c2'>" + HttpUtility.HtmlEncode(this.Cell2) + "</p>");
				lXml.Append("<p id='c3'>" + HttpUtility.HtmlEncode(this.Cell3) + "</p>");
				lXml.Append("<p id='c4'>" + HttpUtility.HtmlEncode(this.Cell4) + "</p>");
				lXml.Append("<p id='c5'>" + HttpUtility.HtmlEncode(this.Cell5) + "</p>");
				lXml.Append("<p id='c6'>" + HttpUtility.HtmlEncode(this.Cell6) + "</p>");
                lXml.Append("<p id='lck'>" + (this.IsLocked ? 1 : 0).ToString() + "</p>");
                lXml.Append("<p id='wri'>" + this.NumWritten.ToString() + "</p>");
				lXml.Append("<p id='tms'>");
				foreach(Terminal cThi in this.Terminals)
					lXml.Append(cThi.ToXmlString());
				lXml.Append("</p>");

				lXml.Append("<p id='prz'>");
				// Each product is written as 'n,' and the last comma is removed only when at least
				// one was written, so [2,5] gives '2,5' and an empty list gives an empty element.
				foreach(ProductType lpp in this.Products)
					lXml.Append(((short)lpp).ToString() + ",");
				if(this.Products.Count > 0)
					lXml.Remove(lXml.Length - 1,1);
				lXml.Append("</p>");
			}
			catch(Exception ex)
			{
                // The exception is logged and </hk> is still appended, so the result keeps the
                // entries written before it.
                Logger.Write("HardwareKey.ToXmlString", "BLUE", ex, EventLogEntryType.Error);
			}
			lXml.Append("</hk>");

			return lXml.ToString();
		}

	}
}
