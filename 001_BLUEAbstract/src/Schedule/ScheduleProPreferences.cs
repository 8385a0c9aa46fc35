/*
 * Holds Schedule Pro display and refresh settings as one comma-separated string. The string is
 * used both through ValueDB and in the 'o' attribute of an mpf XML element. Both forms share the
 * same field order. Readers check the length before reading later positions, so older, shorter
 * strings still load. ValueDB writes 17 values, while ToXmlString and parseXMLNode handle only the
 * first 15, so ScheduleMode and CalendarPerPage survive only through ValueDB.
 */
using System;
using System.Xml;
using BLUE.Abstract.Briefcase;
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using BLUE.Global.Tools;
using Newtonsoft.Json;

namespace BLUE.Abstract.Schedule
{
	[ModulePreferences(AppType.SchedulePro)]
	public class ScheduleProPreferences:ModulePreferences
	{
		/// <summary>
		/// The getter always returns SchedulePro; there is no setter.
		/// </summary>
		[JsonProperty("_spp1")]
		public override AppType AppType
		{
			get
			{
				return AppType.SchedulePro;
			}
		}
		[JsonProperty("_spp2")]
		public ScheduleRefreshOption RefreshOption = ScheduleRefreshOption.TimeSpan;
		[JsonProperty("_spp3")]
		public TimeSpan RefreshInterval = TimeSpan.FromSeconds(120);
		/// <summary>
		/// ShowingMinFrom and ShowingMinTo are minutes after midnight: 510 is 8:30 and 1110 is
		/// 18:30.
		/// </summary>
		[JsonProperty("_spp4")]
		public int ShowingMinFrom = 510;
		[JsonProperty("_spp5")]
		public int ShowingMinTo  = 1110;
		[JsonProperty("_spp6")]
		public int AppointmentToolTipDelay = 1000;
		[JsonProperty("_spp7")]
		public bool ShowAppointmentPopup = true;
		[JsonProperty("_spp8")]
		public int UncompletedBuffer = 60;
		[JsonProperty("_spp9")]
		public int _refreshUncompletedInteval = 30;
		[JsonProperty("_spp10")]
		public int RefreshUncompletedInteval
		{
			// Converts minutes to milliseconds on read. On write it converts back with integer
			// division, so a value under 60000 stores 0 and 90000 stores 1.
			get
			{
				return this._refreshUncompletedInteval * 60000;
			}
			set
			{
				this._refreshUncompletedInteval = value / 60000;
			}
		}
		/// <summary>
		/// Stored in minutes like _refreshUncompletedInteval. ValueDB and the XML carry this raw
		/// minute value, not the millisecond property.
		/// </summary>
		private int _refreshClientInformationInteval = 3;
		[JsonProperty("_spp11")]
		public int RefreshClientInformationInteval
		{
			get
			{
				return _refreshClientInformationInteval * 60000;
			}
			set
			{
				this._refreshClientInformationInteval = value / 60000;
			}
		}
		[JsonProperty("_spp12")]
		public bool AllowOverlapping = true;
		[JsonProperty("_spp13")]
		public bool ShowAll = false;
		[JsonProperty("_spp14")]
		public bool FitAllCalendarsToScreen = true;
		[JsonProperty("_spp15")]
		public int CalendarWidth = 150;
		[JsonProperty("_spp16")]
		public int MinCalendarWidth = 120;
		[JsonProperty("_spp17")]
		public int DayMinDuration = 600;
		[JsonProperty("_spp19")]
		public ScheduleMode ScheduleMode = ScheduleMode.DayModeAllProviders;
		[JsonProperty("_spp20")]
		public int CalendarPerPage = 5;
		[JsonProperty("_spp18")]
		public override string ValueDB
		{
			get
			{
				// This position order is the contract with the setter below: 13 core values, then
				// RefreshOption, RefreshInterval in ticks, ScheduleMode and CalendarPerPage.
				return
		ShowingMinFrom.ToString() + "," +
		ShowingMinTo.ToString() + "," +
		DayMinDuration.ToString() + "," +
		CalendarWidth.ToString() + "," +
		MinCalendarWidth.ToString() + "," +
		AppointmentToolTipDelay.ToString() + "," +
		_refreshUncompletedInteval.ToString() + "," +
		UncompletedBuffer.ToString() + "," +
		_refreshClientInformationInteval.ToString() + "," +
		Convert.ToString(FitAllCalendarsToScreen ? 1 : 0) + "," +
		Convert.ToString(AllowOverlapping ? 1 : 0) + "," +
		Convert.ToString(ShowAll ? 1 : 0) + "," +
		Convert.ToString(ShowAppointmentPopup ? 1 : 0) + "," + ((int)RefreshOption) + "," + RefreshInterval.Ticks + "," + ((int)ScheduleMode).ToString() + "," + CalendarPerPage.ToString();
			}
			set
			{
				if (!string.IsNullOrEmpty(value))
				{
					//ShowingMinFrom,ShowingMinTo,DayMinDuration,CalendarWidth,MinCalendarWidth,AppointmentToolTipDelay,_refreshUncompletedInteval,UncompletedBuffer,_refreshClientInformationInteval
					string[] lParams = value.Split(',');
					int.TryParse(lParams[0], out ShowingMinFrom);
					int.TryParse(lParams[1], out ShowingMinTo);
					int.TryParse(lParams[2], out DayMinDuration);
					int.TryParse(lParams[3], out CalendarWidth);
					int.TryParse(lParams[4], out MinCalendarWidth);
					int.TryParse(lParams[5], out AppointmentToolTipDelay);
					int.TryParse(lParams[6], out _refreshUncompletedInteval);
					int.TryParse(lParams[7], out UncompletedBuffer);
					int.TryParse(lParams[8], out _refreshClientInformationInteval);
					this.FitAllCalendarsToScreen = (lParams[9] == "1");
					this.AllowOverlapping = (lParams[10] == "1");
					this.ShowAll = (lParams[11] == "1");
					this.ShowAppointmentPopup = (lParams[12] == "1");
					// Each trailing value is read only when present, so a 13-part string keeps the
					// current refresh option, interval, mode and page count.
					if (lParams.Length > 13)
					{
						short lST = 0;
						short.TryParse(lParams[13], out lST);
						this.RefreshOption = (ScheduleRefreshOption)lST;
					}
					if (lParams.Length > 14)
					{
						long lR = 0;
						// RefreshInterval is stored in ticks, so the default of 120 seconds is
						// written as 1200000000.
						long.TryParse(lParams[14], out lR);
						this.RefreshInterval = TimeSpan.FromTicks(lR);
					}
					if (lParams.Length > 15)
					{
						short lSMode;
						short.TryParse(lParams[15], out lSMode);
						ScheduleMode = (ScheduleMode)lSMode;
					}
					if (lParams.Length > 16)
					{
						int.TryParse(lParams[16], out this.CalendarPerPage);
					}
				}
				else
				{
					// An empty value restores the initial values of every field except
					// ScheduleMode, which keeps its current value.
					ShowingMinFrom = 510;
					ShowingMinTo = 1110;
					AppointmentToolTipDelay = 1000;
					ShowAppointmentPopup = true;
					// These two fields hold minutes, so 30 and 3 read back as
					// 1800000 and 180000 ms through the properties.
					_refreshUncompletedInteval = 30;
					UncompletedBuffer = 60;
					_refreshClientInformationInteval = 3;
					AllowOverlapping = true;
					ShowAll = false;
					FitAllCalendarsToScreen = true;
					CalendarWidth = 150;
					MinCalendarWidth = 120;
					DayMinDuration = 600;
					RefreshOption = ScheduleRefreshOption.TimeSpan;
					RefreshInterval = TimeSpan.FromSeconds(120);
					this.CalendarPerPage = 5;
				}
			}
		}
		public ScheduleProPreferences() { }
		public ScheduleProPreferences(string iXmlString, XmlStringTypes
		iType)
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
				LogDAO.Write("ScheduleProPreferences.FromXML", "BLUE", ex);
			}
		}
		/// <summary>
		/// Unlike the string constructor, this one lets exceptions reach the caller.
		/// </summary>
		public ScheduleProPreferences(XmlNode iXmlNode, XmlStringTypes iType)
		{
			this.parseXMLNode(iXmlNode, iType);
		}
		private void parseXMLNode(XmlNode iNode, XmlStringTypes iType)
		{
			// Only the full type is read. It reads the same first 15 positions as ValueDB, so
			// ScheduleMode and CalendarPerPage keep their current values.
			if (iType == XmlStringTypes.full)
			{
				string[] lVals = iNode.Attributes["o"].Value.Split(',');
				int.TryParse(lVals[0], out ShowingMinFrom);
				int.TryParse(lVals[1], out ShowingMinTo);
				int.TryParse(lVals[2], out DayMinDuration);
				int.TryParse(lVals[3], out CalendarWidth);
				int.TryParse(lVals[4], out MinCalendarWidth);
				int.TryParse(lVals[5], out AppointmentToolTipDelay);
				int.TryParse(lVals[6], out _refreshUncompletedInteval);
				int.TryParse(lVals[7], out UncompletedBuffer);
				int.TryParse(lVals[8], out _refreshClientInformationInteval);
				this.FitAllCalendarsToScreen = (lVals[9] == "1");
				this.AllowOverlapping = (lVals[10] == "1");
				this.ShowAll = (lVals[11] == "1");
				this.ShowAppointmentPopup = (lVals[12] == "1");
				if (lVals.Length > 13)
				{
					short lST = 0;
					short.TryParse(lVals[13], out lST);
					this.RefreshOption = (ScheduleRefreshOption)lST;
				}
				if (lVals.Length > 14)
				{
					long lR = 0;
					long.TryParse(lVals[14], out lR);
					this.RefreshInterval = TimeSpan.FromTicks(lR);
				}
			}
		}
		
		public override string ToXmlString(CompactType iCompactType)
		{
			// Attribute x carries the compact type number. The 'o' list ends after
			// RefreshInterval, so ScheduleMode and CalendarPerPage are not written here.
			return "<mpf x='" + ((int)iCompactType) + "' o='" + 
		ShowingMinFrom.ToString() + "," +
		ShowingMinTo.ToString() + "," +
		DayMinDuration.ToString() + "," +
		CalendarWidth.ToString() + "," +
		MinCalendarWidth.ToString() + "," +
		AppointmentToolTipDelay.ToString() + "," +
		_refreshUncompletedInteval.ToString() + "," +
		UncompletedBuffer.ToString() + "," +
		_refreshClientInformationInteval.ToString() + "," +
		(FitAllCalendarsToScreen ? 1 : 0) + "," +
		(AllowOverlapping ? 1 : 0) + "," + 
		(ShowAll ? 1 : 0) + "," +
		(ShowAppointmentPopup ? 1 : 0) + "," + ((int)RefreshOption) + "," + RefreshInterval.Ticks + "'/>";
		}
	} 
}
