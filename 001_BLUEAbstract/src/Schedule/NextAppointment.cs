/*
 * Holds one advised next booking for a client: who it is for and where, how far ahead to book, how
 * long it lasts, the preferred time, and the booking made, if any. Data comes in from a
 * SqlDataReader row or compact XML and goes out as compact XML and JSON. The o attribute order
 * written by ToXmlString must match the indices parseXMLNode reads. DateDue is the stored due
 * date, or, when that is unset, a date derived from TimeAdvised and the booking interval. The
 * formatting methods build the summary that ToString returns.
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
using System.Web;
#endregion
namespace BLUE.Abstract.Schedule
{
	#region using
	#endregion
	public class NextAppointment:ClassBase
	{
		#region secure properties
        /// <summary>
        /// Short JSON keys _na1 to _na32 name the serialized members. The -1 defaults on id fields
        /// mean no value, which ToString tests by requiring ids above 0.
        /// </summary>
        [JsonProperty("_na1")]
        public int ClientId = -1;
        [JsonProperty("_na2")]
        public string ClientFullName = "";
        [JsonProperty("_na3")]
        public int UserId = -1;
        [JsonProperty("_na4")]
        public string UserFullName = "";
        [JsonProperty("_na5")]
        public TimeOfDay PrefTimeOfDay;
        [JsonProperty("_na6")]
        public int PrefFrom = -1;
        [JsonProperty("_na7")]
        public int PrefTo = -1;
        [JsonProperty("_na8")]
        public DateTime TimeAdvised = DateTime.Now;
        [JsonProperty("_na9")]
        public int BookInUnits;
        [JsonProperty("_na10")]
        public TimeMajorTypes BookInUnitType;
        [JsonProperty("_na11")]
        public int AppDurationInMins;
        [JsonProperty("_na12")]
        public bool IsAppOnTheSide;
        [JsonProperty("_na13")]
        public int AppForOfficeId = -1;
        [JsonProperty("_na14")]
        public string AppForOfficeName = "";
        [JsonProperty("_na15")]
        public int BookedByUserId = -1;
        [JsonProperty("_na16")]
        public string BookedByUserFullName = "";
        [JsonProperty("_na17")]
        public int AppId = -1;
        /// <summary>
        /// DateTime.MaxValue stands for no booked time and is also what the reader stores when the
        /// column is null.
        /// </summary>
        [JsonProperty("_na18")]
        public DateTime AppTime = DateTime.MaxValue;
        [JsonProperty("_na19")]
        public DateTime AppPlaced = DateTime.MaxValue;
        [JsonProperty("_na20")]        
        public string NotBookedReason = "";
        [JsonProperty("_na21")]
        public int OrgId = -1;
        [JsonProperty("_na22")]
        public LangEnums.ClientDifficultyFactor ClientDD;
        [JsonProperty("_na23")]
        public string ClientPhone = "";
        [JsonProperty("_na24")]
        public int ClientAge;
        [JsonProperty("_na25")]
        public Gender ClientGender;
        [JsonProperty("_na26")]
        public int MinPerUnit = 15;
        [JsonProperty("_na27")]
        public bool IsFavorite = false;
        [JsonProperty("_na28")]
        public int AdvisedById = -1;
        [JsonProperty("_na29")]
        public List<ListBase> AppReasons = new List<ListBase>();
		#endregion
		#region private properties
		/// <summary>
		/// DateTime.MaxValue is the unset marker that makes DateDue compute the date instead of
		/// returning this field.
		/// </summary>
		DateTime _datedue = DateTime.MaxValue;
		#endregion
		#region getter setter
		[JsonProperty("_na30")]
		public DateTime DateDue
		{
		   get 
		   {
				// The computed date starts at midnight of TimeAdvised: advised at 14:00 with 3
				// Week units gives that day's 00:00 plus 21 days, and ASAP gives that midnight
				// itself. The result is not stored, so it is recomputed on each read, and a unit
				// type outside these five yields DateTime.MinValue.
				if(_datedue == DateTime.MaxValue)
				{
					DateTime tDate = DateTime.MinValue;
					switch( this.BookInUnitType)
					{
						case TimeMajorTypes.Day:
						   tDate= this.TimeAdvised.Date.AddDays(this.BookInUnits);break;
						case TimeMajorTypes.Week:
							tDate= this.TimeAdvised.Date.AddDays(this.BookInUnits*7);break;
						case TimeMajorTypes.Month:
							tDate= this.TimeAdvised.Date.AddMonths(this.BookInUnits);break;
						case TimeMajorTypes.Year:
							tDate= this.TimeAdvised.Date.AddYears(this.BookInUnits);break;
						case TimeMajorTypes.ASAP:
							tDate= this.TimeAdvised.Date;break;
					}
					return tDate;
					
				}
				return _datedue;
		   }
		   // Assigning any value, including during JSON deserialization, discards it and resets
		   // _datedue to MaxValue, so the getter computes the date from then on.
		   set{this._datedue = DateTime.MaxValue;}
		}
		[JsonProperty("_na31")]
		public string Frequency
		{
			// Built from the enum name: 3 Week units give "3 Weeks" and 1 gives "1 Week". Being
			// get-only, it is written to JSON but not read back.
			get { return this.BookInUnits.ToString() + " " +this.BookInUnitType +
					(this.BookInUnits>1? "s":"");}
		}
		[JsonProperty("_na32")]
		public DateTime TimeLastAppointment
		{
		   // Returns TimeAdvised; there is no separate field.
		   get {return this.TimeAdvised;}
		}
		#endregion
		#region constructors
		public NextAppointment()
		{
			Status = StatusType.Active;
		}
		//constructor from a sql data reader
		public NextAppointment(SqlDataReader iReader)
		{
			try{
			    // Nullable id columns map to -1 and their name columns to "". A name is read only
			    // when its id column is non-null. The first failing column jumps to the catch, so
			    // later fields keep their defaults, and ClientPhone and AppReasons are not read
			    // here.
			    this.Id= Convert.ToInt32(iReader["id"]);
			    this.PrefTimeOfDay = (TimeOfDay)Convert.ToInt32(iReader["pref_time"]);
			    this.PrefFrom = Convert.ToInt32(iReader["pref_from"]);
			    this.PrefTo = Convert.ToInt32(iReader["pref_to"]);
			    this.TimeAdvised = Convert.ToDateTime(iReader["tadvised"]);
			    this.BookInUnits = Convert.ToInt32(iReader["book_in"]);
			    this.BookInUnitType = (TimeMajorTypes)Convert.ToInt32(iReader["unit_typ"]);
			    this.AppDurationInMins = Convert.ToInt32(iReader["dur_min"]);
			    this.IsAppOnTheSide =Convert.ToBoolean( Convert.ToInt32(iReader["on_side"]));
			    this.ClientId = (iReader["client_id"] == DBNull.Value) ? -1 :Convert.ToInt32(iReader["client_id"]);
			    this.ClientFullName = (iReader["client_id"] == DBNull.Value) ? "" :Tools.GetFullName(iReader["client_name"].ToString());
			    this.UserId = (iReader["user_id"] == DBNull.Value) ? -1 :Convert.ToInt32(iReader["user_id"]);
			    this.UserFullName = (iReader["user_id"] == DBNull.Value) ? "" :Tools.GetFullName(iReader["user_name"].ToString());
			    this.AppForOfficeId = (iReader["off_id"] == DBNull.Value) ? -1 :Convert.ToInt32(iReader["off_id"]);
			    this.AppForOfficeName = (iReader["off_id"] == DBNull.Value) ? "" :iReader["off_name"].ToString();
			    this.BookedByUserId = (iReader["booked_by"] == DBNull.Value) ? -1 :Convert.ToInt32(iReader["booked_by"]);
			    this.BookedByUserFullName = (iReader["booked_by"] == DBNull.Value) ? "" :Tools.GetFullName(iReader["booked_by_name"].ToString());
			    this.AppId = (iReader["app_id"] == DBNull.Value) ? -1 :Convert.ToInt32(iReader["app_id"]);
			    this.AppTime = (iReader["tapp"] == DBNull.Value) ? DateTime.MaxValue : Convert.ToDateTime(iReader["tapp"]);
			    this.AppPlaced = (iReader["tbooked"] == DBNull.Value) ? DateTime.MaxValue : Convert.ToDateTime(iReader["tbooked"]);
			    this.NotBookedReason = iReader["noApp_reason"].ToString();
			    this.Status = (StatusType)Convert.ToInt32(iReader["status"]);
			    this.OrgId =Convert.ToInt32(iReader["org_id"]);
			    this.IsFavorite =Convert.ToBoolean(Convert.ToInt32(iReader["isFav"]));
			    this.MinPerUnit =Convert.ToInt32(iReader["unit_dur"]);
			    this.ClientDD =(LangEnums.ClientDifficultyFactor) Convert.ToInt32(iReader["client_dd"]);
			    // The stored due date is taken as-is, so DateDue returns it unless it equals
			    // DateTime.MaxValue.
			    this._datedue = Convert.ToDateTime(iReader["tdue"]);
			    this.AdvisedById = (iReader["advised_by"] == DBNull.Value) ? -1 :Convert.ToInt32(iReader["advised_by"]);
				this.ClientAge = Convert.ToInt32(iReader["client_age"]);
			    this.ClientGender =(Gender)Convert.ToInt32(iReader["client_gender"]);
				
			}catch(Exception ex){ LogDAO.Write("NextAppointment.Parse", "BLUE", ex, EventLogEntryType.Error, true,null);}
		}
		//constructor from XmlString
		public NextAppointment(string iXmlString, XmlStringTypes iType = XmlStringTypes.CompactString)
		{
			try{
				//check if the xml string is not empty
				if (iXmlString != "")
				{
						XmlDocument doc = new XmlDocument();
						doc.LoadXml(iXmlString);
						parseXMLNode(doc.DocumentElement, iType);
				}
			}catch(Exception ex){ LogDAO.Write("NextAppointment", "BLUE", ex, EventLogEntryType.Error, true,null);}
		}
		//constructor from XmlNode
		public NextAppointment(XmlNode iXmlNode, XmlStringTypes iType = XmlStringTypes.CompactString)
		{
				// Errors in iXmlNode reach the caller. Only CompactString is parsed; other types
				// leave all defaults.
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
				int intValue = 0; long tempLong=0;
				// Attribute o and child element o are distinct: the attribute carries the
				// comma-separated values and the element carries the office name read below.
				subValues = iNode.Attributes["o"].Value.Split(',');
				
				// Indices 0 to 21 are required, and a shorter list throws
				// IndexOutOfRangeException. A failed TryParse stores 0, so an empty ClientId
				// becomes 0, not the -1 default.
				Int32.TryParse(subValues[0], out this.Id);
				Int32.TryParse(subValues[1], out this.ClientId);
				Int32.TryParse(subValues[2], out this.UserId);
				Int32.TryParse(subValues[3], out this.PrefFrom);
				Int32.TryParse(subValues[4], out this.PrefTo);
				Int32.TryParse(subValues[5], out this.BookInUnits);
				Int32.TryParse(subValues[6], out this.AppDurationInMins);
				Int32.TryParse(subValues[7], out this.AppForOfficeId);
				Int32.TryParse(subValues[8], out this.BookedByUserId);
				Int32.TryParse(subValues[9], out this.AppId);
				Int32.TryParse(subValues[10], out intValue); this.BookInUnitType = (TimeMajorTypes)intValue;
				Int32.TryParse(subValues[11], out intValue); this.Status = (StatusType)intValue;
				this.IsAppOnTheSide = (subValues[12]=="1");
				// Dates travel as ticks, so AppTime's MaxValue default round-trips exactly.
				Int64.TryParse(subValues[13], out tempLong); this.TimeAdvised = new DateTime(tempLong);
				Int64.TryParse(subValues[14], out tempLong); this.AppTime = new DateTime(tempLong);
				Int64.TryParse(subValues[15], out tempLong); this.AppPlaced = new DateTime(tempLong);
				Int32.TryParse(subValues[16], out this.OrgId);
				this.IsFavorite = (subValues[17] == "1");
				Int32.TryParse(subValues[18], out this.MinPerUnit);
				Int32.TryParse(subValues[19], out intValue); this.PrefTimeOfDay =(TimeOfDay) intValue;
				Int32.TryParse(subValues[20], out intValue); this.ClientDD =(LangEnums.ClientDifficultyFactor)intValue;
				Int64.TryParse(subValues[21], out tempLong); this._datedue = new DateTime(tempLong);
				// Values 22 and up are optional, so shorter strings still parse: 23 values set
				// AdvisedById only, and 25 also set ClientAge and ClientGender.
				if(subValues.Length >22) 
				{
					Int32.TryParse(subValues[22], out this.AdvisedById);
					if(subValues.Length>23)
					{
					    Int32.TryParse(subValues[23], out this.ClientAge);
					    Int32.TryParse(subValues[24], out intValue); this.ClientGender =(Gender)intValue;
					}
				}

				// Names are passed through HtmlDecode, pairing with the HtmlEncode used by
				// ToXmlString.
				this.ClientFullName =HttpUtility.HtmlDecode(iNode["c"].InnerText);
				this.UserFullName = HttpUtility.HtmlDecode(iNode["u"].InnerText);
				this.AppForOfficeName = HttpUtility.HtmlDecode(iNode["o"].InnerText);
				this.BookedByUserFullName = HttpUtility.HtmlDecode(iNode["f"].InnerText);
				this.NotBookedReason = HttpUtility.HtmlDecode(iNode["b"].InnerText);
				this.ClientPhone = HttpUtility.HtmlDecode(iNode["p"].InnerText);

				// Each child of z becomes a ListBase parsed with the same string type.
				foreach (XmlNode tempNode in iNode["z"].ChildNodes)
				{
					ListBase temp = new ListBase(tempNode, iType);
					this.AppReasons.Add(temp);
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
			// Always writes all 25 values in parseXMLNode's index order: enums as short except
			// ClientDD as int, and bools as 1 or 0.
			strb.Append("<na x='" + (int)iCompactType +
				"' o='"+
				this.Id+","+this.ClientId+","+this.UserId+","+ this.PrefFrom +","+ this.PrefTo +","+
				this.BookInUnits +","+ this.AppDurationInMins +","+ this.AppForOfficeId +","+ this.BookedByUserId +","+
				this.AppId +","+ ((short)this.BookInUnitType).ToString() +","+ ((short)this.Status).ToString() +","+ (this.IsAppOnTheSide?1:0).ToString() +","+
				this.TimeAdvised.Ticks.ToString() +","+ this.AppTime.Ticks.ToString() +","+ this.AppPlaced.Ticks.ToString() +","+ this.OrgId.ToString() +","+
				(this.IsFavorite?1:0).ToString() +","+ this.MinPerUnit.ToString() +","+ ((short)this.PrefTimeOfDay).ToString() +","+ ((int)this.ClientDD).ToString() +","+ this._datedue.Ticks.ToString() +","+this.AdvisedById.ToString()+","+this.ClientAge.ToString() +","+ ((short)this.ClientGender).ToString() +
				"'>");
			strb.Append("<c>"+ HttpUtility.HtmlEncode(ClientFullName) +"</c>");
            strb.Append("<u>" + HttpUtility.HtmlEncode(UserFullName) +"</u>");
			strb.Append("<o>" + HttpUtility.HtmlEncode(AppForOfficeName) +"</o>");
			strb.Append("<f>" + HttpUtility.HtmlEncode(BookedByUserFullName )+ "</f>");
			strb.Append("<b>" + HttpUtility.HtmlEncode(NotBookedReason) + "</b>");
            strb.Append("<p>" + HttpUtility.HtmlEncode(ClientPhone) + "</p>");
			strb.Append("<z>");
			// Reasons are written with CompactType.None.
			foreach (ListBase app in AppReasons)
			{
				strb.Append(app.ToXmlString(CompactType.None));
			}
			strb.Append("</z>");
			strb.Append("</na>");
			}catch(Exception ex){ LogDAO.Write("NextAppointment.ToXmlString", "BLUE", ex, EventLogEntryType.Error, true,null);}
			// After a logged exception, the partly built text is returned and may lack closing
			// tags.
			return (strb.ToString());

		}
		public string AppDurationToString()
		{
			// Splits the minutes into hours and minutes: 90 gives "1 Hr 30 Mins", 60 gives "1 Hr",
			// 1 gives "1 Min" and 0 gives an empty string.
			TimeSpan span = new TimeSpan(0, this.AppDurationInMins, 0);
			StringBuilder strb = new StringBuilder();
			if(span.Hours >0)
			{
				strb.Append(span.Hours.ToString() +" Hr" +(span.Hours>1? "s":""));
				if(span.Minutes >0)
				{
					strb.Append(" ");
				}
			}
			if(span.Minutes >0)
			{
				strb.Append(span.Minutes.ToString() +" Min" +(span.Minutes>1? "s":""));
			}
			return strb.ToString();
		}
		public string PrefTimeToString()
		{
			// Reads PrefFrom as an hour: 0 gives "12 Am", 9 gives "9 Am", 12 gives "12 Pm" and 15
			// gives "3 Pm".
			return (PrefFrom < 12 ? (PrefFrom ==0 ? "12 Am" : PrefFrom.ToString() + " Am"):(PrefFrom ==12? "12 Pm" : (PrefFrom-12).ToString() +" Pm"));
		}
		public string AppReasonsToString()
		{
			string reas = string.Empty;
			if ( AppReasons.Count > 0)
			{
				foreach(ListBase reason in AppReasons)
				{
					reas += reason.Name + ", ";
				}
				// Removes the final ", " separator, so reasons A and B give "A, B"; an empty list
				// returns an empty string.
				reas = reas.Remove(reas.Length-2,2);
			}
			return reas;
		}
		public string PrefBookingTimeToString()
		{
			string pref = string.Empty;
			switch(PrefTimeOfDay)
			{
				case TimeOfDay.None:
					pref= "Prefers: Anytime";break;
				case TimeOfDay.Around:
					pref = "Prefers around " + PrefTimeToString();break;
				default:
					// Any other value prints the enum name plus "s".
					pref = "Prefers: "+ PrefTimeOfDay.ToString() +"s";break;
			}
			return pref;
		}
		public override string ToString()
		{
			StringBuilder strb =new StringBuilder();
			if(BookInUnitType == TimeMajorTypes.ASAP)
			{strb.Append("NEXT: As soon as Possible");}
			else
			{
				// For example, 2 Week units on the side for 45 minutes with PrefTimeOfDay None
				// reads "NEXT: In 2 Weeks on the side for 45 Mins. Prefers: Anytime".
				strb.Append("NEXT: In "+ BookInUnits.ToString() + " "+ 
					BookInUnitType.ToString() + (BookInUnits >1?"s":""));
			}
			if(!IsAppOnTheSide)
			{strb.Append(" for " + this.AppDurationToString());}
			else
			{strb.Append(" on the side for " + this.AppDurationToString());}
			strb.Append(". " + this.PrefBookingTimeToString());
			// Office and user are named only when all three ids are positive, which excludes both
			// the -1 defaults and the 0 a failed parse leaves.
			if(UserId >0 && ClientId >0 && AppForOfficeId >0)
			{
				strb.Append(" at " + AppForOfficeName);
				strb.Append(" for " + UserFullName);
			}
			if(AppReasons.Count >0)
			{
				strb.Append(". Regarding: ");
				strb.Append(AppReasonsToString());
			}
			return strb.ToString();
		}
		#endregion
	}	
   
}
