/*
 * Represents a day window from DayFrom to DayTo, with the calendars that fall inside it, written
 * as XML with both ends in tick form in 'o' and the calendars under 'udz'. Every constructor first
 * sets the window to today's midnight through the next midnight. Parsing overwrites that window
 * only when the type is full.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using BLUE.Global.Tools;
using Newtonsoft.Json;

namespace BLUE.Abstract.Schedule
{
	public class ScheduleDay : ClassBase
	{
		[JsonProperty("_sd1")]
		public DateTime DayFrom;
		[JsonProperty("_sd2")]
		public DateTime DayTo;
		[JsonProperty("_sd3")]
		public List<Calendar> Calendars;
		/// <summary>
		/// Turns minutes after midnight into a time on the reference date. For example, 510 gives
		/// 8:30, since (510-30)/60 is 8 and 510%60 is 30. Values of 1440 or more produce an hour
		/// above 23, and the DateTime constructor then throws.
		/// </summary>
		public static DateTime SetDateHourMinFromMins(DateTime iDateTimeRef, int iMins)
		{
			int hour = (iMins - (iMins % 60)) / 60;
			int min = iMins % 60;
			return new DateTime(iDateTimeRef.Year, iDateTimeRef.Month, iDateTimeRef.Day, hour, min, 0);
		}
		public ScheduleDay()
		{
			DayFrom = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
			DayTo = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day).AddDays(1);
			Calendars = new List<Calendar>();
		}
		public ScheduleDay(string iXmlString, XmlStringTypes iType)
		{
			DayFrom = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
			DayTo = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day).AddDays(1);
			Calendars = new List<Calendar>();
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
				LogDAO.Write("ScheduleDay", "BLUE", ex);
			}
		}
		public ScheduleDay(XmlNode iXmlNode, XmlStringTypes iType)
		{
			DayFrom = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
			DayTo = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day).AddDays(1);
			Calendars = new List<Calendar>();
			this.parseXMLNode(iXmlNode, iType);
		}
		/// <summary>
		/// Only the full type is read, so any other type keeps the default window and an empty
		/// calendar list. Ticks that fail to parse become 0, which is DateTime.MinValue.
		/// </summary>
		private void parseXMLNode(XmlNode iNode, XmlStringTypes iType)
		{
			if (iType == XmlStringTypes.full)
			{
				long lFrom = 0, lTo = 0;
				string[] lVals = iNode.Attributes["o"].Value.Split(',');
				long.TryParse(lVals[0], out lFrom);
				long.TryParse(lVals[1], out lTo);
				this.DayFrom = new DateTime(lFrom);
				this.DayTo = new DateTime(lTo);
				foreach (XmlNode lCalendar in iNode["udz"].ChildNodes)
					this.Calendars.Add(new Calendar(lCalendar, iType));
			}
		}
		public override string ToXmlString()
		{
			StringBuilder lStringBuilder = new StringBuilder();
			try
			{
				// Ticks keep the full date and time, so parseXMLNode restores the same instants.
				lStringBuilder.Append("<sd o='" + this.DayFrom.Ticks.ToString() + "," + this.DayTo.Ticks.ToString() + "'>");
				lStringBuilder.Append("<udz>");
				foreach (Calendar lCalendar in Calendars)
					lStringBuilder.Append(lCalendar.ToXmlString());
				lStringBuilder.Append("</udz>");
				lStringBuilder.Append("</sd>");
			}
			catch (Exception ex)
			{
				LogDAO.Write("ScheduleDay.ToXmlString", "BLUE", ex);
			}
			return lStringBuilder.ToString();
		}
	}
}
