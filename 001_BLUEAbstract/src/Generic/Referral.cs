/*
 * Parses a referral from a run of sibling XML elements, each named by one letter, into plain
 * fields. It exposes the referral as an alert whose text names the referring client and the
 * referred person. The constructor adds the root element the input lacks before parsing. Parsing
 * never sets AlertClient or InternalSender, so the caller assigns them.
 */
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.Web;
using System.Xml;
namespace BLUE.Abstract.Generic
{
	public class Referral : IAlertable
	{
		[JsonProperty("_r1")]
		public string FirstName;
		[JsonProperty("_r2")]
		public string LastName;
		[JsonProperty("_r3")]
		public string Email;
		[JsonProperty("_r4")]
		public string Mobile;
		[JsonProperty("_r5")]
		public DateTime DateOfBirth;
		[JsonProperty("_r6")]
		public int ConnectItemId;
		[JsonProperty("_r7")]
		public Salutation Greeting;
		[JsonProperty("_r8")]
		public string Message;
		[JsonProperty("_r9")]
		public int OfficeID;
		/// <summary>
		/// Both start as empty objects rather than null.
		/// </summary>
		private User _internalSender = new User();
		private Client _alertClient = new Client();
		[JsonProperty("_r10")]
		public string AlertText
		{
			get
			{
				// Null name parts concatenate as empty, so FirstName 'Ann' with a null LastName
				// ends the text with 'Ann ' followed by nothing.
				return this.AlertClient.FullName + " has referred a new patient: " + this.FirstName + " " + this.LastName;
			}
		}
		[JsonProperty("_r11")]
		public User InternalSender
		{
			get
			{
				return this._internalSender;
			}
			set
			{
				this._internalSender = value;
			}
		}
		[JsonProperty("_r12")]
		public Client AlertClient
		{
			get
			{
				return this._alertClient;
			}
			set
			{
				this._alertClient = value;
			}
		}
		[JsonProperty("_r13")]
		public NotificationType NType
		{
			get
			{
				return NotificationType.Referral;
			}
		}
		[JsonProperty("_r14")]
		public string Title { get { return ""; } }
		public Referral(string iXmlString)
		{
			// Input such as '<f>Ann</f><l>Lee</l>' has no single root, so it is wrapped in r. An
			// empty string skips parsing and leaves every field at its default.
			string iXmlString2 = "<r>" + iXmlString + "</r>";
			try
			{
				if (iXmlString != "")
				{
					XmlDocument xmlDocument = new XmlDocument();
					xmlDocument.LoadXml(iXmlString2);
					this.parseXML(xmlDocument.DocumentElement);
				}
			}
			catch (Exception exception)
			{
				LogDAO.Write("ConnectItem.FromXMLString", "BLUE", exception, EventLogEntryType.Error, true, null);
			}
		}
		private void parseXML(XmlNode iNode)
		{
			// Set first so that the greeting is None when the "s" element is missing.
			this.Greeting = Salutation.None;
			if (iNode["i"] != null)
			{
				// A non-numeric id leaves ConnectItemId at 0.
				int num = 0;
				int.TryParse(HttpUtility.HtmlDecode(iNode["i"].InnerText), out num);
				this.ConnectItemId = num;
			}
			if (iNode["s"] != null)
			{
				int num2 = 0;
				int.TryParse(HttpUtility.HtmlDecode(iNode["s"].InnerText), out num2);
				this.Greeting = (Salutation)num2;
			}
			if (iNode["f"] != null)
			{
				this.FirstName = HttpUtility.HtmlDecode(iNode["f"].InnerText);
			}
			if (iNode["l"] != null)
			{
				this.LastName = HttpUtility.HtmlDecode(iNode["l"].InnerText);
			}
			if (iNode["e"] != null)
			{
				this.Email = HttpUtility.HtmlDecode(iNode["e"].InnerText);
			}
			if (iNode["p"] != null)
			{
				this.Mobile = HttpUtility.HtmlDecode(iNode["p"].InnerText);
			}
			if (iNode["m"] != null)
			{
				this.Message = HttpUtility.HtmlDecode(iNode["m"].InnerText);
			}
			if (iNode["d"] != null)
			{
				try
				{
					// d holds DateTime ticks; a non-numeric or out-of-range value is swallowed,
					// and DateOfBirth stays DateTime.MinValue.
					long value = Convert.ToInt64(HttpUtility.HtmlDecode(iNode["d"].InnerText));
					this.DateOfBirth = new DateTime(Convert.ToInt64(value));
				}
				catch (Exception)
				{
				}
			}
			if (iNode["o"] != null)
			{
				int officeID = -1;
				// An unparsable office id becomes -1, while a missing 'o' element leaves OfficeID
				// at 0.
				this.OfficeID = (int.TryParse(HttpUtility.HtmlDecode(iNode["o"].InnerText), out officeID) ? officeID : -1);
			}
		}
	}
}
