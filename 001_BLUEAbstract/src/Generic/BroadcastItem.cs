/*
 * Holds one broadcast or internal message and converts it between three forms: a database row read
 * through SqlDataReader, a compact XML element, and JSON with short property names. In the XML
 * form, the 'o' attribute packs the scalar fields as comma-separated values, and one-letter child
 * elements carry the text and the nested people. ToXmlString and parseXMLNode must agree on the
 * ten attribute positions and on the child element letters. GetXmlStringFromList wraps many items
 * in one biz element. The two Convert methods rewrite SendDate and LastStatusChangeDate in place
 * through Utils. ToXmlString applies the conversion to copies before writing ticks, so the stored
 * fields stay unchanged.
 */
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using BLUE.Global.Tools;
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
	public class BroadcastItem : ClassBase, IAlertable
	{
		/// <summary>
		/// Backing field for InternalSender; it starts as an empty User rather than null.
		/// </summary>
		private User _internalSender = new User();
		[JsonProperty("_bi1")]
		public User InternalSender
		{
			get
			{
				return _internalSender;
			}
			set
			{
				_internalSender = value;
			}
		}
		[JsonProperty("_bi2")]
		public int OrgId = -1;
		[JsonProperty("_bi3")]
		public int OffId = -1;
		[JsonProperty("_bi4")]
		public Client Patient = new Client();
		[JsonProperty("_bi5")]
		public User Sender = new User();
		[JsonProperty("_bi6")]
		public User Receiver = new User();
		[JsonProperty("_bi7")]
		public UserTypes BroadcastTargetUserType = UserTypes.All;
		[JsonProperty("_bi8")]
		public int ReceiverOrgId = 1;
		[JsonProperty("_bi9")]
		public User Owner = new User();
		[JsonProperty("_bi10")]
		public MessagePriority Priority = MessagePriority.Normal;
		[JsonProperty("_bi11")]
		public DateTime SendDate = DateTime.MinValue;
		[JsonProperty("_bi12")]
		public DateTime LastStatusChangeDate = DateTime.MinValue;
		[JsonProperty("_bi13")]
		public MessageStatus MStatus = MessageStatus.UnAlerted;
		[JsonProperty("_bi14")]
		public string Content = string.Empty;
		[JsonProperty("_bi15")]
		public string FileNames = string.Empty;
		[JsonProperty("_bi16")]
		public string OfficeName = string.Empty;
		[JsonProperty("_bi17")]
		public BroadcastItemTypes BroadcastItemType;
		/// <summary>
		/// FindSystemTimeZoneById throws for an unknown id before either date is touched, and
		/// calling this twice shifts both dates twice.
		/// </summary>
		public override void ConvertFromEasternToLocal(string iTimeZoneId)
		{
			TimeZoneInfo timeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(iTimeZoneId);
			this.SendDate = Utils.ConvertEasternTimeTo(this.SendDate, timeZoneInfo);
			this.LastStatusChangeDate = Utils.ConvertEasternTimeTo(this.LastStatusChangeDate, timeZoneInfo);
		}
		public override void ConvertFromLocalToEastern(string iTimeZoneId)
		{
			TimeZoneInfo timeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(iTimeZoneId);
			this.SendDate = Utils.ConvertLocalToEastern(this.SendDate, timeZoneInfo);
			this.LastStatusChangeDate = Utils.ConvertLocalToEastern(this.LastStatusChangeDate, timeZoneInfo);
		}
		/// <summary>
		/// Passes no key to ToXmlString. A null list yields '&lt;biz /&gt;', while an empty list
		/// yields '&lt;biz&gt;&lt;/biz&gt;'.
		/// </summary>
		public static string GetXmlStringFromList(List<BroadcastItem> iItems, CompactType iCompactType, TimeZoneInfo iTimeZoneIfo)
		{
			if (iItems != null)
			{
				StringBuilder stringBuilder = new StringBuilder();
				stringBuilder.Append("<biz>");
				foreach (BroadcastItem current in iItems)
				{
					stringBuilder.Append(current.ToXmlString(iCompactType, null, iTimeZoneIfo));
				}
				stringBuilder.Append("</biz>");
				return stringBuilder.ToString();
			}
			return "<biz />";
		}
		/// <summary>
		/// Derived on each read rather than stored. A Sender.Id of 3 or more gives InternalMessage,
		/// while 2, 0 or the -1 used for a NULL sender column gives Broadcast.
		/// </summary>
		[JsonProperty("_bi18")]
		public NotificationType NType { get { if (Sender.Id > 2) return NotificationType.InternalMessage; return NotificationType.Broadcast; } }
		[JsonProperty("_bi19")]
        public string AlertText { get { return Content; } }
		[JsonProperty("_bi20")]
		public Client AlertClient { get { return Patient; } }
		[JsonProperty("_bi21")]
		public string Title { get { return Patient.FullName; } }
		public BroadcastItem()
		{
		}
		/// <summary>
		/// Any missing column or bad cast is caught and logged, so the object can come back with
		/// only the fields before the failure filled in. Patient, Sender, Receiver and Owner
		/// receive only their Id, and NULL ids become -1.
		/// </summary>
		public BroadcastItem(SqlDataReader iReader)
		{
			try
			{
				this.Id = Convert.ToInt32(iReader["id"]);
				this.OrgId = Convert.ToInt32(iReader["org_id"]);
				this.OffId = Convert.ToInt32(iReader["off_id"]);
				this.Patient.Id = ((iReader["client_id"] == DBNull.Value) ? -1 : Convert.ToInt32(iReader["client_id"]));
				this.Sender.Id = ((iReader["userTX_id"] == DBNull.Value) ? -1 : Convert.ToInt32(iReader["userTX_id"]));
				this.Receiver.Id = ((iReader["userRX_id"] == DBNull.Value) ? -1 : Convert.ToInt32(iReader["userRX_id"]));
				// A NULL target type maps to enum value 0.
				this.BroadcastTargetUserType = (UserTypes)((iReader["userRX_typ"] != DBNull.Value) ? Convert.ToInt16(iReader["userRX_typ"]) : 0);
				this.ReceiverOrgId = Convert.ToInt32(iReader["orgRX_id"]);
				this.Owner.Id = ((iReader["userOwner_id"] == DBNull.Value) ? -1 : Convert.ToInt32(iReader["userOwner_id"]));
				this.Priority = (MessagePriority)Convert.ToInt16(iReader["priority"]);
				this.SendDate = Convert.ToDateTime(iReader["tsent"]);
				this.LastStatusChangeDate = Convert.ToDateTime(iReader["tlaststatus"]);
				this.MStatus = (MessageStatus)Convert.ToInt16(iReader["status"]);
				this.FileNames = iReader["filenames"].ToString();
				this.Content = iReader["content"].ToString();
				this.BroadcastItemType = (BroadcastItemTypes)Convert.ToInt16(iReader["typ"]);
			}
			catch (Exception exception)
			{
				LogDAO.Write("BroadcastItem.Parse", "BLUE", exception, EventLogEntryType.Error, true, null);
			}
		}
		/// <summary>
		/// An empty string leaves every field at its initializer; load and parse errors are logged
		/// and not rethrown.
		/// </summary>
		public BroadcastItem(string iXmlString)
		{
			try
			{
				if (iXmlString != "")
				{
					XmlDocument xmlDocument = new XmlDocument();
					xmlDocument.LoadXml(iXmlString);
					this.parseXMLNode(xmlDocument.DocumentElement);
				}
			}
			catch (Exception exception)
			{
				LogDAO.Write("BroadcastItem", "BLUE", exception, EventLogEntryType.Error, true, null);
			}
		}
		/// <summary>
		/// Unlike the string constructor, this has no catch, so a missing 'o' attribute or a short
		/// field list throws to the caller.
		/// </summary>
		public BroadcastItem(XmlNode iXmlNode)
		{
			this.parseXMLNode(iXmlNode);
		}
		private void parseXMLNode(XmlNode iNode)
		{
			// The 'o' attribute must hold at least ten comma-separated fields in the order
			// ToXmlString writes them, or the indexing below throws. A field that fails TryParse
			// becomes 0, so '7,,3,...' gives OrgId 0 rather than -1.
			string[] array = iNode.Attributes["o"].Value.Split(new char[] { ',' });
			short value = 0;
			long value2 = 0L;
			int.TryParse(array[0], out this.Id);
			int.TryParse(array[1], out this.OrgId);
			int.TryParse(array[2], out this.OffId);
			short.TryParse(array[3], out value);
			this.Priority = (MessagePriority)value;
			short.TryParse(array[4], out value);
			this.BroadcastTargetUserType = (UserTypes)value;
			long.TryParse(array[5], out value2);
			// Ticks are taken as written, with no zone conversion on the way in; ticks 0 gives
			// DateTime.MinValue.
			this.SendDate = new DateTime(value2);
			long.TryParse(array[6], out value2);
			this.LastStatusChangeDate = new DateTime(value2);
			short.TryParse(array[7], out value);
			this.MStatus = (MessageStatus)value;
			int.TryParse(array[8], out this.ReceiverOrgId);
			short.TryParse(array[9], out value);
			this.BroadcastItemType = (BroadcastItemTypes)value;
			// Every child element is optional, and a missing one keeps the value the field already
			// holds.
			if (iNode["c"] != null)
			{
				this.Content = HttpUtility.HtmlDecode(iNode["c"].InnerText);
			}
			if (iNode["f"] != null)
			{
				this.FileNames = HttpUtility.HtmlDecode(iNode["f"].InnerText);
			}
			if (iNode["n"] != null)
			{
				this.OfficeName = HttpUtility.HtmlDecode(iNode["n"].InnerText);
			}
			if (iNode["p"] != null)
			{
				this.Patient = new Client(iNode["p"].InnerXml, XmlStringTypes.SingleNode);
			}
			if (iNode["s"] != null)
			{
				this.Sender = new User(iNode["s"].InnerXml, XmlStringTypes.SingleNode);
			}
			if (iNode["r"] != null)
			{
				this.Receiver = new User(iNode["r"].InnerXml, XmlStringTypes.SingleNode);
			}
			// This reads the 'o' child element holding the owner, which is separate from the 'o'
			// attribute parsed above.
			if (iNode["o"] != null)
			{
				this.Owner = new User(iNode["o"].InnerXml, XmlStringTypes.SingleNode);
			}
		}
		/// <summary>
		/// Builds the element in the layout parseXMLNode reads. For example, Id 12, OrgId 3, OffId
		/// 4, Priority 1, target type 0, two tick counts, status 2, receiver org 1 and type 0 give
		/// o='12,3,4,1,0,&lt;ticks&gt;,&lt;ticks&gt;,2,1,0'. Nested objects are written only when
		/// their Id is positive, and text is HTML-encoded and left out when empty. Exceptions are
		/// logged, and the builder's contents are returned.
		/// </summary>
		public override string ToXmlString(CompactType iCompactType, RSAKilid iKilid, TimeZoneInfo iTimeZoneIfo)
		{
			StringBuilder stringBuilder = new StringBuilder();
			try
			{
				stringBuilder.Append(string.Concat(new string[]
				{
					"<bi o='",
					this.Id.ToString(),
					",",
					this.OrgId.ToString(),
					",",
					this.OffId.ToString(),
					",",
					((short)this.Priority).ToString(),
					",",
					((short)this.BroadcastTargetUserType).ToString(),
					",",
					Utils.ConvertEasternTimeTo(this.SendDate, iTimeZoneIfo).Ticks.ToString(),
					",",
					Utils.ConvertEasternTimeTo(this.LastStatusChangeDate, iTimeZoneIfo).Ticks.ToString(),
					",",
					((short)this.MStatus).ToString(),
					",",
					this.ReceiverOrgId.ToString(),
					",",
					((short)this.BroadcastItemType).ToString(),
					"'>"
				}));
				if (this.Patient != null && this.Patient.Id > 0)
				{
					stringBuilder.Append("<p>" + this.Patient.ToXmlString(CompactType.SingleNode) + "</p>");
				}
				if (this.Sender != null && this.Sender.Id > 0)
				{
					stringBuilder.Append("<s>" + this.Sender.ToXmlString(CompactType.SingleNode) + "</s>");
				}
				if (this.Receiver != null && this.Receiver.Id > 0)
				{
					stringBuilder.Append("<r>" + this.Receiver.ToXmlString(CompactType.SingleNode) + "</r>");
				}
				if (this.Owner != null && this.Owner.Id > 0)
				{
					// Owner is written in Partial form while the other nested objects use
					// SingleNode; parseXMLNode reads all four back as XmlStringTypes.SingleNode.
					stringBuilder.Append("<o>" + this.Owner.ToXmlString(CompactType.Partial) + "</o>");
				}
				if (!string.IsNullOrEmpty(this.Content))
				{
					// HtmlEncode escapes markup characters so the text cannot break the element.
					// parseXMLNode reverses this with HtmlDecode after the XML parser has resolved
					// the entities.
					stringBuilder.Append("<c>" + HttpUtility.HtmlEncode(this.Content) + "</c>");
				}
				if (!string.IsNullOrEmpty(this.FileNames))
				{
					stringBuilder.Append("<f>" + HttpUtility.HtmlEncode(this.FileNames) + "</f>");
				}
				if (!string.IsNullOrEmpty(this.OfficeName))
				{
					stringBuilder.Append("<n>" + HttpUtility.HtmlEncode(this.OfficeName) + "</n>");
				}
				stringBuilder.Append("</bi>");
			}
			catch (Exception exception)
			{
				LogDAO.Write("BroadcastItem.ToXmlString", "BLUE", exception, EventLogEntryType.Error, true, null);
			}
			return stringBuilder.ToString();
		}
		public override string ToString()
		{
			return Content;
		}
	}
}
