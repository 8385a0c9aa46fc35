/*
 * Holds one calendar's identity, provider and display settings plus its schedules and
 * appointments, and moves that data between a SqlDataReader row, XML and JSON. The compact XML
 * written by ToXmlString and read by parseXMLNode must keep the same order of comma-separated
 * values in the o attribute. The uz and az lists appear only for FullCompact and FullPopup. Load
 * and write failures are logged through LogDAO and swallowed, leaving defaults or partial output,
 * except in the XmlNode constructor.
 */
#region using
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using Newtonsoft.Json;
using System.Data.SqlClient;
using System.Diagnostics;
using BLUE.Global.Abstract;
using BLUE.Abstract.Generic;
using BLUE.Global.DAO;
#endregion
namespace BLUE.Abstract.Schedule
{
	#region using
	#endregion
	public class Calendar:ClassBase
	{
		#region secure properties
		/// <summary>
		/// Each field carries a short JSON name, so serialized objects use the keys _c1 to _c13
		/// rather than field names; changing a key changes the serialized form.
		/// </summary>
		[JsonProperty("_c1")]
		public int MinFrom = 0;
		[JsonProperty("_c2")]
		public int MinTo = 24*60;
		[JsonProperty("_c3")]
		public int OfficeId = 0;
		[JsonProperty("_c4")]
		public string Name = "";
		[JsonProperty("_c5")]
		public int ProviderId = 0;
		[JsonProperty("_c6")]
		public string ProviderFullName = "";
		[JsonProperty("_c7")]
		public ProviderTypes ProviderType = ProviderTypes.None;
		[JsonProperty("_c8")]
		public CalendarTypes CalendarType = CalendarTypes.Public;
		[JsonProperty("_c9")]
		public List<UserSchedule> Schedules = new List<UserSchedule>();
		[JsonProperty("_c10")]
		public List<Appointment> Appointments = new List<Appointment>();
		[JsonProperty("_c11")]
		public bool DoShow = true;
		[JsonProperty("_c12")]
		public DateTime CurrentDate = DateTime.MinValue;
		[JsonProperty("_c13")]
		public List<UserSchedule> DeletedSchedules = new List<UserSchedule>();

		#endregion
		#region public methods
		/// <summary>
		/// converts Given hour and minutes to minutes from start of day
		/// </summary>
		/// <param name="date"></param>
		/// <returns></returns>
		public static int GetMinFromDate(DateTime date)
		{
			// Seconds and the date are dropped: 09:30:45 gives 9*60+30 = 570.
			int min = 0;
			min+= date.Hour * 60;
			min+= date.Minute;
			return min;
		}
		#endregion

		#region constructors
		public Calendar()
		{
			Status = StatusType.Active;
		}
		//constructor from a sql data reader
		public Calendar(SqlDataReader iReader)
		{
			try{
				// Columns are read in order, and the first missing or unconvertible column jumps
				// to the catch, so later fields keep their defaults. CurrentDate, Schedules and
				// Appointments are not read here.
				this.Id= Convert.ToInt32(iReader["id"]);
				this.OfficeId = Convert.ToInt32(iReader["off_id"]);
				this.Name = iReader["name"].ToString();
				this.ProviderFullName = Tools.GetFullName(iReader["provider_full"].ToString());
				this.ProviderId = Convert.ToInt32(iReader["provider_id"]);
				this.ProviderType = (ProviderTypes)Convert.ToInt16(iReader["provider_typ"]);
				this.CalendarType = (CalendarTypes)Convert.ToInt16(iReader["typ"]);
				this.Status = (StatusType)Convert.ToInt16(iReader["status"]);
				// do_show is read as an integer, so any nonzero value gives true.
				this.DoShow =Convert.ToBoolean( Convert.ToInt32(iReader["do_show"]));
			}catch(Exception ex){ LogDAO.Write("Calendar.Parse", "BLUE", ex, EventLogEntryType.Error, true,null);}
		}
		//constructor from XmlString
		public Calendar(string iXmlString, XmlStringTypes iType)
		{
			try{
				//check if the xml string is not empty
				if (iXmlString != "")
				{
						// An empty string skips parsing and keeps all defaults; malformed XML is
						// logged by the catch.
						XmlDocument doc = new XmlDocument();
						doc.LoadXml(iXmlString);
						parseXMLNode(doc.DocumentElement, iType);
				}
			}catch(Exception ex){ LogDAO.Write("Calendar", "BLUE", ex, EventLogEntryType.Error, true,null);}
		}
		//constructor from XmlNode
		public Calendar(XmlNode iXmlNode, XmlStringTypes iType)
		{
				// There is no catch here, so a missing attribute or element in iXmlNode throws to
				// the caller.
				parseXMLNode(iXmlNode, iType);
		}
		
		/// <summary>
		/// this function will read the values for this client node deom given xmlNode
		/// </summary>
		private void parseXMLNode(XmlNode iNode, XmlStringTypes iType)
		{
			//if type is from session str
			if ( iType == XmlStringTypes.CompactString)
			{
				string[] subValues;
				short calType=0, provType=0; short stat=0;long tmpLng=0;
				// In compact form, x holds the CompactType and o holds eight comma-separated
				// values: Id, OfficeId, ProviderId, ProviderType, CalendarType, Status, DoShow,
				// CurrentDate ticks. Fewer than eight values throws IndexOutOfRangeException.
				CompactType compactType = (CompactType)(Convert.ToInt32(iNode.Attributes["x"].Value));
				subValues = iNode.Attributes["o"].Value.Split(',');

				// TryParse writes 0 on failure, so an unparsable value becomes 0 rather than
				// keeping the field's earlier value.
				Int32.TryParse(subValues[0], out this.Id);
				Int32.TryParse(subValues[1], out this.OfficeId);
				Int32.TryParse(subValues[2], out this.ProviderId);
				Int16.TryParse(subValues[3], out provType);
				Int16.TryParse(subValues[4], out calType);
				Int16.TryParse(subValues[5], out stat);
				DoShow=(subValues[6] == "1");
				Int64.TryParse(subValues[7], out tmpLng);

				this.ProviderType = (ProviderTypes)provType;
				this.CalendarType = (CalendarTypes)calType;
				this.Status = (StatusType)stat;
				this.CurrentDate = new DateTime(tmpLng);
				this.ProviderFullName = iNode["f"].InnerText;
				this.Name = iNode["n"].InnerText;
				
				if (compactType == CompactType.FullCompact || compactType == CompactType.FullPopup)
				{
					foreach(XmlNode cd in iNode["uz"].ChildNodes)
					{
						UserSchedule tempC = new UserSchedule(cd, iType);
						this.Schedules.Add(tempC);
					}
					foreach(XmlNode cd in iNode["az"].ChildNodes)
					{
						Appointment tempC = new Appointment(cd, iType);
						this.Appointments.Add(tempC);
					}
				}
			}
			else
			{
				// In verbose form, each child's id attribute names a field and unknown ids are
				// ignored. The enum fields use Convert.ToInt16, which throws on non-numeric text,
				// while the TryParse fields fall back to 0.
				foreach (XmlNode nodeAttribs in iNode.ChildNodes)
				{
					switch( nodeAttribs.Attributes["id"].Value)
					{
						case "Id":
							Int32.TryParse(nodeAttribs.InnerText, out this.Id);
							break;
						case "OfficeId":
							Int32.TryParse(nodeAttribs.InnerText, out this.OfficeId);
							break;
						case "CalendarType":
							this.CalendarType = (CalendarTypes)Convert.ToInt16(nodeAttribs.InnerText);
							break;
						case "ProviderType":
							this.ProviderType = (ProviderTypes)Convert.ToInt16(nodeAttribs.InnerText);break;
						case "ProviderId":
							Int32.TryParse(nodeAttribs.InnerText, out this.ProviderId);
							break;
						case "ProviderFullName":
							this.ProviderFullName = nodeAttribs.InnerText;
							break;
						case "Name":
							this.Name = nodeAttribs.InnerText;
							break;
						case "StatusType":
							this.Status = (StatusType)Convert.ToInt16(nodeAttribs.InnerText);
							break;
					}
				}
			}
		}
		#endregion

		#region db methods
		#endregion

		#region remote commands

		#endregion
		#region local functions
		public override string ToXmlString( CompactType iCompactType)
		{
			StringBuilder strb= new StringBuilder();
			try{
			// Writes the o values in the order parseXMLNode reads them. For example, Id 5, office
			// 2 and provider 9 start o='5,2,9,...', with enums as short and DoShow as 1 or 0.
			strb.Append("<ca x='"+(int)iCompactType +
				"' o='"+
				this.Id + ","+ OfficeId + ","+ 
				this.ProviderId  + "," + 
				((short)this.ProviderType).ToString() +","+ 
				((short)this.CalendarType).ToString() +","+
				((short)this.Status).ToString() +","+  (this.DoShow?1:0).ToString() +","+ 
				this.CurrentDate.Ticks.ToString() + "'>");
			// Name and ProviderFullName are written with XML escaping, so a name holding '<' or '&'
			// is read back as the same text.
			strb.Append("<f>" + System.Security.SecurityElement.Escape(ProviderFullName) + "</f>");
			strb.Append("<n>" + System.Security.SecurityElement.Escape(Name) + "</n>");
			if (iCompactType == CompactType.FullCompact || iCompactType == CompactType.FullPopup)
			{
				// Children use their parameterless ToXmlString and are read back under the same
				// CompactType check.
				strb.Append("<uz>");
				foreach (UserSchedule item in this.Schedules)
				{
					strb.Append(item.ToXmlString());
				}
				strb.Append("</uz>");
				strb.Append("<az>");
				foreach (Appointment item in this.Appointments)
				{
					strb.Append(item.ToXmlString());
				}
				strb.Append("</az>");
			}
			strb.Append("</ca>");
			}catch(Exception ex){ LogDAO.Write("Calendar.ToXmlString", "BLUE", ex, EventLogEntryType.Error, true,null);}
			// After a logged exception, the text built so far is returned and may lack closing
			// tags.
			return (strb.ToString());

		}
		public override string ToString()
		{
			return Name;
		}
		#endregion
	}
}
