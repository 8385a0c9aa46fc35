/*
 * Represents one schedule entry: an interval from _baseFrom to _baseTo for a calendar and office,
 * with an event type, repeat type and status. From and To read and write the two base fields
 * directly. StartMin and EndMin show them as minutes after midnight and rebuild them on the date
 * of _baseFrom. The entry loads from a database row, from a compact 'o' attribute, or from
 * property elements keyed by an 'id' attribute. ToXmlString writes the compact form and
 * ToFlashObject writes the property form.
 */
using System;
using System.Data.SqlClient;
using System.Text;
using System.Xml;
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using BLUE.Global.Tools;
using Newtonsoft.Json;

namespace BLUE.Abstract.Schedule
{
	public class UserSchedule
	{
		[JsonProperty("_us1")]
		public int Id;
		[JsonProperty("_us2")]
		public int OfficeId = -1;
		[JsonProperty("_us10")]
		public int StartMin
		{
			get
			{
				return Calendar.GetMinFromDate(_baseFrom);
			}
			set {
				// Keeps the date of _baseFrom and replaces its time. For example, 540 gives 9:00
				// on that day, and values of 1440 or more roll into later days.
				_baseFrom = _baseFrom.Date + TimeSpan.FromMinutes(value); 
				}
		}
		[JsonProperty("_us11")]
		public int EndMin
		{
			get
			{
				return Calendar.GetMinFromDate(_baseTo);
			}
			set {
				// The date comes from _baseFrom, not _baseTo, so To is moved onto the start date.
				// Set From before EndMin when the date matters.
				_baseTo = _baseFrom.Date + TimeSpan.FromMinutes(value);
				}
		}
		[JsonProperty("_us12")]
		public DateTime From
		{
			get { return _baseFrom; }
			set { _baseFrom = value; }
		}
		[JsonProperty("_us13")]
		public DateTime To
		{
			get { return _baseTo; }
			set { _baseTo = value; }
		}
		[JsonProperty("_us3")]
		public UserStatusTypes EventType;
		[JsonProperty("_us4")]
		public ScheduleTypes ScheduleType = ScheduleTypes.Weekly;
		[JsonProperty("_us5")]
		public StatusType Status = StatusType.Active;
		[JsonProperty("_us6")]
		public int CalendarId = -1;
		[JsonProperty("_us7")]
		public bool Changed = false;
		/// <summary>
		/// True for the weekly, bi-weekly and monthly types. It is computed from ScheduleType on
		/// each read.
		/// </summary>
		[JsonProperty("_us14")]
		public bool IsRepeatingType
		{
			get
			{
				return (this.ScheduleType == ScheduleTypes.Weekly || this.ScheduleType == ScheduleTypes.Monthly || this.ScheduleType == ScheduleTypes.Bi_Weekly);
			}
		}
		/// <summary>
		/// The base fields are public and serialized under their own keys as well as through From
		/// and To.
		/// </summary>
		[JsonProperty("_us8")]
		public DateTime _baseFrom = DateTime.Now;
		[JsonProperty("_us9")]
		public DateTime _baseTo = DateTime.Now.AddMinutes(30);
		public UserSchedule()
		{
		}

		/// <summary>
		/// Copies the identity, timing and type fields but not Changed, which starts as false.
		/// </summary>
		public UserSchedule(UserSchedule iUserSchedule)
		{
			Id = iUserSchedule.Id;
			OfficeId = iUserSchedule.OfficeId;
			From = iUserSchedule.From;
			To = iUserSchedule.To;
			this.EventType = iUserSchedule.EventType;
			this.ScheduleType = iUserSchedule.ScheduleType;
			this.Status = iUserSchedule.Status;
			this.CalendarId = iUserSchedule.CalendarId;
		}

		/// <summary>
		/// A column error is logged, and the fields after it keep their defaults.
		/// </summary>
		public UserSchedule(SqlDataReader iReader)
		{
			try
			{
				Id = Convert.ToInt32(iReader["id"]);
				OfficeId = Convert.ToInt32(iReader["off_id"]);
				From = Convert.ToDateTime(iReader["tfrom"]);
				To = Convert.ToDateTime(iReader["tto"]);
				this.EventType = (UserStatusTypes)Convert.ToInt16(iReader["typ"]);
				ScheduleType = (ScheduleTypes)Convert.ToInt32(iReader["rep_typ"]);
				Status = (StatusType)Convert.ToInt16(iReader["status"]);
				CalendarId = Convert.ToInt32(iReader["cal_id"]);
			}
			catch (Exception ex)
			{
				LogDAO.Write("UserSchedule.Parse", "BLUE", ex);
			}
		}
		public UserSchedule(string iXmlString, XmlStringTypes iType = XmlStringTypes.full)
		{
			try
			{
				if (iXmlString != "")
				{
					XmlDocument lXmlDocument = new XmlDocument();
					lXmlDocument.LoadXml(iXmlString);
					this.parseXMLNode(lXmlDocument.DocumentElement, iType);
				}
			}
			catch (Exception ex)
			{
				LogDAO.Write("UserSchedule", "BLUE", ex);
			}
		}
		public UserSchedule(XmlNode iXmlNode, XmlStringTypes iType = XmlStringTypes.full)
		{
			this.parseXMLNode(iXmlNode, iType);
		}
		private void parseXMLNode(XmlNode iNode, XmlStringTypes iType)
		{
			if (iType == XmlStringTypes.full)
			{
				short lET, lSt, lST;
				lST = 0;
				long lFrom, lTo = 0;
				// In full mode, 'o' holds id, office, from ticks, to ticks, event type, schedule
				// type, status and calendar id. This is the same order ToXmlString writes, and
				// fewer than eight values throws.
				string[] lVals = iNode.Attributes["o"].Value.Split(',');
				int.TryParse(lVals[0], out Id);
				int.TryParse(lVals[1], out OfficeId);
				long.TryParse(lVals[2], out lFrom);
				long.TryParse(lVals[3], out lTo);
				short.TryParse(lVals[4], out lET);
				short.TryParse(lVals[5], out lST);
				short.TryParse(lVals[6], out lSt);
				int.TryParse(lVals[7], out CalendarId);

				From = new DateTime(lFrom);
				To = new DateTime(lTo);
				this.EventType = (UserStatusTypes)lET;
				Status = (StatusType)lSt;
				this.ScheduleType = (ScheduleTypes)lST;
			}
			else
			{
				// Any other type reads property elements by their id attribute, so element order
				// does not matter and unknown ids are skipped. StartMin and EndMin, which
				// ToFlashObject writes, are among the skipped ids. The Convert calls throw on bad
				// text, while TryParse would give 0.
				foreach (XmlNode lNode in iNode.ChildNodes)
				{
					switch (lNode.Attributes["id"].Value)
					{
						case "Id":
							int.TryParse(lNode.InnerText, out Id);
							break;
						case "OfficeId":
							int.TryParse(lNode.InnerText, out OfficeId);
							break;
						case "From":
							From = new DateTime(Convert.ToInt64(lNode.InnerText));
							break;
						case "To":
							To = new DateTime(Convert.ToInt64(lNode.InnerText));
							break;
						case "EventType":
							this.EventType = (UserStatusTypes)Convert.ToInt16(lNode.InnerText);
							break;
						case "ScheduleType":
							this.ScheduleType = (ScheduleTypes)Convert.ToInt16(lNode.InnerText);
							break;
						case "Status":
							Status = (StatusType)Convert.ToInt16(lNode.InnerText);
							break;
						case "CalendarId":
							int.TryParse(lNode.InnerText, out CalendarId);
							break;
					}
				}
			}
		}
		public string ToXmlString()
		{
			StringBuilder lStringBuilder = new StringBuilder();
			try
			{
				// The element has no children: all values sit in 'o', and times are full ticks, so
				// dates round-trip exactly.
				lStringBuilder.Append("<us o='" + Id.ToString() + "," + OfficeId.ToString() + "," + From.Ticks.ToString() + "," + To.Ticks.ToString() + "," + ((short)this.EventType) + "," + ((short)this.ScheduleType) + "," + ((short)Status) + "," + CalendarId + "'>");
				lStringBuilder.Append("</us>");
			}
			catch (Exception ex)
			{
				LogDAO.Write("UserSchedule.ToXmlString", "BLUE", ex);
			}
			return lStringBuilder.ToString();
		}
		public string ToFlashObject()
		{
			StringBuilder lStringBuilder = new StringBuilder();
			lStringBuilder.Append("<object>");
			try
			{
				lStringBuilder.Append("<property id='Id'><number>" + Id.ToString() + "</number></property>");
				lStringBuilder.Append("<property id='OfficeId'><number>" + OfficeId.ToString() + "</number></property>");
				lStringBuilder.Append("<property id='EventType'><number>" + ((int)this.EventType).ToString() + "</number></property>");
				lStringBuilder.Append("<property id='ScheduleType'><number>" + ((int)this.ScheduleType).ToString() + "</number></property>");
				lStringBuilder.Append("<property id='Status'><number>" + ((int)this.Status).ToString() + "</number></property>");
				// Only the time of day is sent, in minutes, so 9:30 becomes 570 and the date is
				// dropped.
				lStringBuilder.Append("<property id='StartMin'><number>" + (From.Hour * 60 + From.Minute).ToString() + "</number></property>");
				lStringBuilder.Append("<property id='EndMin'><number>" + (To.Hour * 60 + To.Minute).ToString() + "</number></property>");
				lStringBuilder.Append("<property id='CalendarId'><number>" + CalendarId.ToString() + "</number></property>");
			}
			catch (Exception ex)
			{
				LogDAO.Write("UserSchedule.ToFlashObject", "BLUE", ex);
			}
			lStringBuilder.Append("</object>");
			return lStringBuilder.ToString();
		}
		public override string ToString()
		{
			// hh is the 12-hour clock with no AM/PM marker, so 21:00 prints as 09:00.
			return this.From.ToString("MM/dd hh:mm") + " - " + this.To.ToString("hh:mm") + ": " + EventType;
		}
	}

}
