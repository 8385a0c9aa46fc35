/*
 * Models one scheduled appointment and moves it between a SqlDataReader row, a compact XML string,
 * JSON via Newtonsoft attributes, and an XML property list for a Flash client. Edit history is
 * kept as an XML fragment in _history and parsed lazily into AppHistoryItem objects, each holding
 * AppHistoryRecord changes. The History property re-serializes those objects, so the string and
 * the parsed list stay in step only through History's setter. GetChangeset compares an edited
 * appointment with an earlier version. It returns null when Equals holds; otherwise it records the
 * office, provider, calendar, time, status, confirmation, eConsult, reason, treatment, detail and
 * note differences as one history item.
 */
using BLUE.Abstract.Generic;
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Web;
using System.Xml;

namespace BLUE.Abstract.Schedule
{
	public class Appointment : ClassBase, ICloneable, IEquatable<Appointment>
	{
		#region Public, Private and protected Members

		/// <summary>
		/// The -1 defaults mean "none", and the reader constructor maps null client, follow-up,
		/// placed-by and provider columns to -1 the same way. Fields with JsonProperty serialize
		/// under the short keys shown, while JsonIgnore fields are left out of JSON.
		/// </summary>
		[JsonProperty("_a2")] public int OfficeId = -1;
		[JsonProperty("_a3")] public int ClientId = -1;
		[JsonProperty("_a4")] public string ClientFullName = "";
		[JsonProperty("_a5")] public DateTime AppFrom;
		[JsonProperty("_a6")] public DateTime AppTo;
		[JsonProperty("_a7")] public string Reason = "";
		[JsonProperty("_a8")] public string Detail = "";
		[JsonProperty("_a9")] public string Insurance = "";
		[JsonProperty("_a10")] public string Financial = "";
		[JsonProperty("_a11")] public double Forcast;
		[JsonProperty("_a12")] public int AlertMinPrior;
		[JsonProperty("_a13")] public AppStatusType Status;
		[JsonProperty("_a14")] public DrHasCompletedNotes DrNotesCompleted;
		[JsonProperty("_a15")] public bool Rescheduled;
		/// <summary>
		/// DateTime.MinValue marks a message that has not been sent. The reader constructor turns a
		/// null column into this value, and the compact XML stores it as 0 ticks.
		/// </summary>
		[JsonProperty("_a16")] public DateTime TimeAutoPreConfirmationSent = DateTime.MinValue;
		[JsonProperty("_a17")] public DateTime TimeAutoConfirmationSent = DateTime.MinValue;
		[JsonProperty("_a18")] public bool ClientSeatedForThisAppointment;
		/// <summary>
		/// Not serialized to JSON directly; it travels with CancelNote through
		/// CancelReasonDbString, both in the database column and in the compact XML &lt;cn&gt;
		/// element.
		/// </summary>
		[JsonIgnore] public CancellationReason CancelReason;
		[JsonIgnore] public string CancelNote = string.Empty;

        private bool _patientHasMultipleToday;
		/// <summary>
		/// Packs the reason's integer value and the note as "reason|note", e.g. reason 3 with note
		/// "Ill" gives "3|Ill". The setter splits at the first '|', so the note may itself contain
		/// '|'. A value with no '|', including the empty string the reader constructor passes for
		/// null, leaves both fields unchanged. Enum.Parse accepts the numeric text, but an empty or
		/// non-numeric part before '|' throws.
		/// </summary>
		[JsonIgnore]
		public string CancelReasonDbString
		{
			get { return ((int)CancelReason) + "|" + CancelNote; }
			set
			{
				if (value.Contains("|"))
				{
					int sep = value.IndexOf('|');
					CancelReason = (CancellationReason)Enum.Parse(typeof(CancellationReason), value.Substring(0, sep));
					CancelNote = (value.Substring(sep + 1));
				}
			}
		}

		/// <summary>
		/// Not filled from the database or XML in this class; only UpdateAppointment copies it.
		/// </summary>
		[JsonIgnore]
        public bool PatientHasMultipleToday
        {
            get { return _patientHasMultipleToday; }
            set { _patientHasMultipleToday = value; }
        }
		/// <summary>
		/// TreatmentType holds '|'-separated keys. Split always yields at least one element, so an
		/// empty TreatmentType gives "" rather than null.
		/// </summary>
		public string FirstTreatmentType { get { return TreatmentType.Split('|').FirstOrDefault(); } }
		/// <summary>
		/// Looks up each non-blank key of TreatmentType in iNames and joins the names; keys missing
		/// from iNames are skipped. For "a|b" with names A and B, the loop builds "A | B | ",
		/// Remove cuts from the last '|' leaving "A | B ", and Trim returns "A | B". Returns ""
		/// when no key matches.
		/// </summary>
		public string GetTreatmentTypeNames(Dictionary<string, ListBase> iNames)
		{
			string result = "";
			foreach (string s in TreatmentType.Split('|'))
			{
				if (!string.IsNullOrWhiteSpace(s) && iNames.ContainsKey(s))
					result += (iNames[s].Name + " | ");
			}
			if (string.IsNullOrWhiteSpace(result))
				return "";
			return result.Remove(result.LastIndexOf('|')).Trim();
		}
		/// <summary>
		/// Cache of parsed history; null means _history has not been parsed yet or was replaced
		/// since the last parse.
		/// </summary>
		private List<AppHistoryItem> _appHistoryItems;
		/// <summary>
		/// The list is created before ParseHistoryXml runs, so ParseHistoryXml can add through this
		/// property without recursing. Callers get the cached list itself, so adding to it changes
		/// what History serializes.
		/// </summary>
		[JsonIgnore]
		public List<AppHistoryItem> AppHistoryItems
		{
			get
			{
				if (_appHistoryItems == null)
				{
					_appHistoryItems = new List<AppHistoryItem>();
					ParseHistoryXml();
				}
				return _appHistoryItems;
			}
		}
		[JsonProperty("_a20")] public int FollowUpId = -1;
		private string _history = "";
		/// <summary>
		/// The getter serializes the current item list rather than returning _history, so reading
		/// it triggers parsing. The setter drops the cache only when the new text differs and a
		/// cache exists; the next read then re-parses the new text.
		/// </summary>
		[JsonProperty("_a19")]
		public string History
		{
			get { return AppHistoryItemsToXmlStr(AppHistoryItems); }
			set
			{
				if (!_history.Equals(value) && _appHistoryItems != null)
				{
					_appHistoryItems = null;
				}
				_history = value;
			}
		}
		/// <summary>
		/// True when any history item holds a Note record; reading it parses the history if needed.
		/// </summary>
		[JsonIgnore]
		public bool HasNotes
		{
			get
			{
				foreach (var item in NoteContainingItems)
					if (item.HasNote)
						return true;
				return false;
			}
		}
		[JsonIgnore]
		public IEnumerable<AppHistoryItem> NoteContainingItems
		{
			get
			{
				foreach (AppHistoryItem item in AppHistoryItems)
					if (item.HasNote)
						yield return item;
			}
		}
		/// <summary>
		/// Defaults to the local time of construction; the reader and XML paths overwrite it.
		/// </summary>
		[JsonProperty("_a21")] public DateTime AppPlaced = DateTime.Now;
		[JsonProperty("_a22")] public int AppPlacedByUserId = -1;
		[JsonProperty("_a23")] public string AppPlacedByFullName = string.Empty;
		/// <summary>
		/// A stored value on DateTime.MinValue's date counts as unset. With no history items the
		/// getter falls back to AppPlaced; with at least one item it returns the stored value
		/// unchanged. Reading this forces history parsing through AppHistoryItems.
		/// </summary>
		[JsonProperty("_a24")]
		public DateTime AppLastModified
		{
			get
			{
				DateTime min = DateTime.MinValue;
				if (_appLastModified.Date.Equals(min.Date))
					return (AppHistoryItems.Count > 0 ? _appLastModified : AppPlaced);
				return _appLastModified;
			}
			set { _appLastModified = value; }
		}
		/// <summary>
		/// Public backing field for AppLastModified. It is JsonIgnore because the property itself
		/// serializes under _a24.
		/// </summary>
		[JsonIgnore]
		public DateTime _appLastModified = DateTime.MinValue;
		private string _appLastModifiedBy = string.Empty;
		/// <summary>
		/// When history exists, every read overwrites the backing field with the last history
		/// item's author, so a value set here only shows while there is no history.
		/// </summary>
		[JsonIgnore]
		public string AppLastModifiedBy
		{
			get
			{
				if (AppHistoryItems.Count > 0)
					_appLastModifiedBy = AppHistoryItems[AppHistoryItems.Count - 1].ModifiedByName;
				return _appLastModifiedBy;
			}
			set { _appLastModifiedBy = value; }
		}
		[JsonProperty("_a25")] public int ProviderId = -1;
		[JsonProperty("_a26")] public string ProviderFullName = string.Empty;
		
		/// <summary>
		/// The setter keeps AppFrom and moves AppTo, so set AppFrom first. For example, AppFrom
		/// 09:00 and a 45-minute duration put AppTo at 09:45.
		/// </summary>
		[JsonIgnore]
		public TimeSpan Duration
		{
			get { return AppTo.Subtract(AppFrom); }
			set { this.AppTo = this.AppFrom.Add(value); }
		}

		[JsonProperty("_a27")] public int ClientNumAlerts;
		[JsonProperty("_a28")] public int ClientNumMedicalAlerts;
		[JsonProperty("_a29")] public int ClientNumFinancialAlerts;
		[JsonProperty("_a30")] public int ClientNumOtherAlerts;
		[JsonProperty("_a31")] public int ClientNumSpecialRequests;
		[JsonProperty("_a32")] public ClientCurrentStatus ClientStatus;
		[JsonProperty("_a33")] public bool IsConfirmed;
		[JsonProperty("_a34")] public int CalendarId = -1;
		/// <summary>
		/// Four comma-separated 0/1 flags in the order personal, recall, pre-confirmed, short
		/// notice; e.g. "1,0,0,1" sets personal and short notice. Each part goes through
		/// Convert.ToInt16, so any non-zero number reads as true. An empty string leaves all flags
		/// as they are, and fewer than four parts throws.
		/// </summary>
		[JsonProperty("_a35")]
		public string Options
		{
			get { return (opIsPersonal ? "1," : "0,") + (opIsRecall ? "1," : "0,") + (opIsPreConfirmed ? "1," : "0,") + (opIsShortNotice ? "1" : "0"); }
			set
			{
				if (value == "")
				{
					return;
				}
				string[] opts = value.Split(',');
				opIsPersonal = Convert.ToBoolean(Convert.ToInt16(opts[0]));
				opIsRecall = Convert.ToBoolean(Convert.ToInt16(opts[1]));
				opIsPreConfirmed = Convert.ToBoolean(Convert.ToInt16(opts[2]));
				opIsShortNotice = Convert.ToBoolean(Convert.ToInt16(opts[3]));
			}
		}
		/// <summary>
		/// Within this class MinFrom and MinTo are only copied by UpdateAppointment and compared in
		/// Equals; nothing here derives them from AppFrom or AppTo.
		/// </summary>
		[JsonIgnore] public int MinFrom;
		[JsonIgnore] public int MinTo;
		[JsonIgnore] public bool IsAlert;
		/// <summary>
		/// The op flags are JsonIgnore because they travel packed inside Options.
		/// </summary>
		[JsonIgnore] public bool opIsPersonal;
		[JsonIgnore] public bool opIsRecall;
		[JsonIgnore] public bool opIsPreConfirmed;
		[JsonIgnore] public bool opIsShortNotice;
		[JsonProperty("_a36")] public bool IseConsult;
		/// <summary>
		/// With neither JsonProperty nor JsonIgnore, this public field serializes under its own
		/// name. None of the database, XML or copy methods here set it.
		/// </summary>
		public CalendarTypes CalendarType = CalendarTypes.Appointment;
		/// <summary>
		/// Pending note text, which GetChangeset turns into a Note record whenever it is non-empty.
		/// It is not written to JSON or to the compact XML.
		/// </summary>
		[JsonIgnore] public string Note = "";
		[JsonProperty("_a37")] public DateTime TimeQuestionnareSent = DateTime.MinValue;
		[JsonProperty("_a38")] public QuestionStatus QuestionStatus;
		[JsonProperty("_a39")] public string TreatmentType = "";
		#endregion

		#region Constructors

		public Appointment() { }

		/// <summary>
		/// Reads one row by column name. Any exception is passed to LogDAO.Write and swallowed,
		/// leaving the object filled only up to the failing column. Options, History and
		/// CancelReasonDbString go through their setters, so the flags, the history cache and the
		/// cancel fields are derived here.
		/// </summary>
		public Appointment(SqlDataReader iReader)
		{
			try
			{
				Id = Convert.ToInt32(iReader["id"]);
				OfficeId = Convert.ToInt32(iReader["office_id"]);
				ClientId = iReader["client_id"] == DBNull.Value ? -1 : Convert.ToInt32(iReader["client_id"]);
				// The name is taken only when client_id is not null, so a row without a client
				// keeps an empty name.
				ClientFullName = iReader["client_id"] == DBNull.Value ? "" : iReader["client_name"].ToString();
				AppFrom = Convert.ToDateTime(iReader["appFrom"]);
				AppTo = Convert.ToDateTime(iReader["appTo"]);
				Reason = iReader["reason"].ToString();
				Detail = iReader["detail"].ToString();
				Forcast = Convert.ToDouble(iReader["forcast"], System.Globalization.CultureInfo.InvariantCulture);
				AlertMinPrior = Convert.ToInt32(iReader["alertMinPrior"]);
				Status = (AppStatusType)Convert.ToInt32(iReader["status"]);
				Options = iReader["options"].ToString();
				History = iReader["notes"].ToString();
				FollowUpId = (iReader["followup"] == DBNull.Value ? -1 : Convert.ToInt32(iReader["followup"]));
				AppPlaced = Convert.ToDateTime(iReader["appPlaced"]);
				IsConfirmed = (bool)iReader["isConfirmed"];
				CalendarId = Convert.ToInt32(iReader["cal_id"]);
				AppPlacedByUserId = iReader["placedBy_id"] == DBNull.Value ? -1 : Convert.ToInt32(iReader["placedBy_id"]);
				this.AppLastModified = iReader["lastModified"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(iReader["lastModified"]);
				ProviderId = iReader["user_id"] == DBNull.Value ? -1 : Convert.ToInt32(iReader["user_id"]);

				ClientNumAlerts = iReader["numAlerts"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["numAlerts"]);
				try
				{
					// Each detailed count is read only when the result set has a column of that
					// name, so queries that omit them still load. Failures inside this block are
					// swallowed without logging, and the counts keep their earlier values.
					if (Enumerable.Range(0, iReader.FieldCount).Any(i => iReader.GetName(i) == "numMedAlerts"))
						ClientNumMedicalAlerts = iReader["numMedAlerts"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["numMedAlerts"]);
					if (Enumerable.Range(0, iReader.FieldCount).Any(i => iReader.GetName(i) == "numFinAlerts"))
						ClientNumFinancialAlerts = iReader["numFinAlerts"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["numFinAlerts"]);
					if (Enumerable.Range(0, iReader.FieldCount).Any(i => iReader.GetName(i) == "numOtherAlerts"))
						ClientNumOtherAlerts = iReader["numOtherAlerts"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["numOtherAlerts"]);
					if (Enumerable.Range(0, iReader.FieldCount).Any(i => iReader.GetName(i) == "numSpecialRequests"))
						ClientNumSpecialRequests = iReader["numSpecialRequests"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["numSpecialRequests"]);
				}
				catch
				{
				}
				ClientStatus = (ClientCurrentStatus)(iReader["cStatus"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["cStatus"]));
				// These direct bool casts expect non-null bit columns. A null there throws and is
				// caught by the outer handler.
				ClientSeatedForThisAppointment = (bool)iReader["client_seated"];
				DrNotesCompleted = (DrHasCompletedNotes)(iReader["drCompleted"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["drCompleted"]));
				// A null column becomes an empty string, which the CancelReasonDbString setter
				// ignores, so the cancel fields keep their defaults.
				CancelReasonDbString = iReader["whyCancel"] == DBNull.Value ? string.Empty : iReader["whyCancel"].ToString();
				Rescheduled = (bool)iReader["rescheduled"];
				TimeAutoPreConfirmationSent = iReader["tPreSent"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(iReader["tPreSent"]);
				TimeAutoConfirmationSent = iReader["tConfSent"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(iReader["tConfSent"]);
				TimeQuestionnareSent = iReader["tQuestionnaire"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(iReader["tQuestionnaire"]);
				IseConsult = (bool)iReader["iseConsult"];
				QuestionStatus = (QuestionStatus)(iReader["question_typ"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["question_typ"]));
				TreatmentType = iReader["treatTyp"] == DBNull.Value ? "" : iReader["treatTyp"].ToString();
			}
			catch (Exception xE)
			{
				LogDAO.Write("Appointment.Parse", "BLUE", xE, EventLogEntryType.Error, true, null);
			}
		}

		/// <summary>
		/// An empty string yields a default object. Malformed XML is logged and swallowed, leaving
		/// whatever parseXMLNode set before the failure.
		/// </summary>
		public Appointment(string iXmlString, XmlStringTypes iType = XmlStringTypes.Compact)
		{
			try
			{
				if (iXmlString != "")
				{
					var xDoc = new XmlDocument();
					xDoc.LoadXml(iXmlString);
					parseXMLNode(xDoc.DocumentElement, iType);
				}
			}
			catch (Exception xE)
			{
				LogDAO.Write("Appointment", "BLUE", xE, EventLogEntryType.Error, true, null);
			}
		}

		/// <summary>
		/// Unlike the string constructor, this one lets parsing exceptions propagate to the caller.
		/// </summary>
		public Appointment(XmlNode iXmlNode, XmlStringTypes iType = XmlStringTypes.Compact)
		{
			parseXMLNode(iXmlNode, iType);
		}
		#endregion

		#region Private Methods

		/// <summary>
		/// Only the Compact layout is read; for any other iType the object keeps its defaults. It
		/// is the inverse of ToXmlString: attribute o carries numeric fields by position, and child
		/// elements carry the text.
		/// </summary>
		private void parseXMLNode(XmlNode iNode, XmlStringTypes iType)
		{
			if (iType == XmlStringTypes.Compact)
			{
				long ticks = 0;
				short h = 0;

				// Each TryParse leaves its target 0 when the text is not a number. Tick counts
				// become DateTime values directly, so 0 ticks gives DateTime.MinValue.
				string[] attrs = iNode.Attributes["o"].Value.Split(new[] { ',' });
				int.TryParse(attrs[0], out Id);
				int.TryParse(attrs[1], out OfficeId);
				int.TryParse(attrs[2], out ClientId);
				long.TryParse(attrs[3], out ticks); AppFrom = new DateTime(ticks);
				long.TryParse(attrs[4], out ticks); AppTo = new DateTime(ticks);
				Forcast = Convert.ToDouble(attrs[5], CultureInfo.InvariantCulture);
				int.TryParse(attrs[6], out AlertMinPrior);
				short.TryParse(attrs[7], out h); Status = (AppStatusType)h;
				int.TryParse(attrs[8], out FollowUpId);
				long.TryParse(attrs[9], out ticks); AppPlaced = new DateTime(ticks);
				IsConfirmed = attrs[10] == "1";
				int.TryParse(attrs[11], out CalendarId);
				int.TryParse(attrs[12], out AppPlacedByUserId);
				long.TryParse(attrs[13], out ticks); AppLastModified = new DateTime(ticks);
				int.TryParse(attrs[14], out ProviderId);
				int.TryParse(attrs[15], out ClientNumAlerts);
				short.TryParse(attrs[16], out h); ClientStatus = (ClientCurrentStatus)h;
				int.TryParse(attrs[17], out ClientNumMedicalAlerts);
				int.TryParse(attrs[18], out ClientNumFinancialAlerts);
				int.TryParse(attrs[19], out ClientNumOtherAlerts);
				short.TryParse(attrs[20], out h); DrNotesCompleted = (DrHasCompletedNotes)h;
				ClientSeatedForThisAppointment = attrs[21] == "1";
				Rescheduled = attrs[22] == "1";
				// Shorter attribute lists end after Rescheduled. The length checks let such
				// strings load while the later fields keep their defaults.
				if (attrs.Length > 23)
				{
					long.TryParse(attrs[23], out ticks); TimeAutoPreConfirmationSent = new DateTime(ticks);
					long.TryParse(attrs[24], out ticks); TimeAutoConfirmationSent = new DateTime(ticks);
				}
				if (attrs.Length > 25)
				{
					IseConsult = attrs[25] == "1";
				}
				if (attrs.Length > 26)
				{
					long.TryParse(attrs[26], out ticks); TimeQuestionnareSent = new DateTime(ticks);
					short.TryParse(attrs[27], out h); QuestionStatus = (QuestionStatus)h;
				}

				// Elements c, r, d, o and n must exist, or the null access throws; p, u and cn are
				// optional. Text values are HTML-decoded to undo the encoding applied in
				// ToXmlString.
				ClientFullName = HttpUtility.HtmlDecode(iNode["c"].InnerText);
				Reason = HttpUtility.HtmlDecode(iNode["r"].InnerText);
				Detail = HttpUtility.HtmlDecode(iNode["d"].InnerText);
				Options = HttpUtility.HtmlDecode(iNode["o"].InnerText);
				// History is taken as raw inner XML because ToXmlString writes the <i> elements
				// unencoded.
				History = iNode["n"].InnerXml;
				if (iNode["p"] != null)
					AppPlacedByFullName = HttpUtility.HtmlDecode(iNode["p"].InnerText);
				if (iNode["u"] != null)
					ProviderFullName = HttpUtility.HtmlDecode(iNode["u"].InnerText);
				if (iNode["cn"] != null)
				{
					CancelReasonDbString = HttpUtility.HtmlDecode(iNode["cn"].InnerText);
				}
			}
		}

		/// <summary>
		/// The stored history is a run of sibling &lt;i&gt; elements with no single root, so it is
		/// wrapped in &lt;h&gt; before loading. Each child becomes one AppHistoryItem. If the text
		/// does not load as XML, the exception is swallowed and the list stays empty.
		/// </summary>
		private void ParseHistoryXml()
		{
			try
			{
				if (!string.IsNullOrEmpty(_history))
				{
					var xDoc = new XmlDocument();
					xDoc.LoadXml("<h>" + _history + "</h>");
					XmlNodeList xNodes = xDoc.DocumentElement.ChildNodes;
					if (xNodes.Count > 0)
					{
						for (int i = 0; i < xNodes.Count; i++)
						{
							AppHistoryItem item = new AppHistoryItem(xNodes[i]);
							AppHistoryItems.Add(item);
						}
					}
				}
			}
			catch 
			{
			}
		}
		#endregion

		#region Public Methods

		/// <summary>
		/// iMinutes counts from midnight of AppFrom's date and replaces the time of day. For
		/// example, 570 gives 09:30, matching the StartMin value from ToFlashObject. Values of 1440
		/// or more roll into the following day.
		/// </summary>
		public void ChangeFromTime(int iMinutes)
		{
			AppFrom = new DateTime(AppFrom.Year, AppFrom.Month, AppFrom.Day, 0, 0, 0).AddMinutes(iMinutes);
		}

		/// <summary>
		/// Works like ChangeFromTime but on AppTo; e.g. 1020 gives 17:00 on AppTo's date.
		/// </summary>
		public void ChangeToTime(int iMinutes)
		{
			AppTo = new DateTime(AppTo.Year, AppTo.Month, AppTo.Day, 0, 0, 0).AddMinutes(iMinutes);
		}
	
		/// <summary>
		/// Copies most fields from iAppointment onto this instance. Insurance, Financial,
		/// ClientNumSpecialRequests, ClientStatus, CancelNote, the three sent times, QuestionStatus
		/// and CalendarType are not copied and keep this instance's values.
		/// </summary>
		public void UpdateAppointment(Appointment iAppointment)
		{
			Id = iAppointment.Id;
			OfficeId = iAppointment.OfficeId;
			ClientId = iAppointment.ClientId;
			ClientFullName = iAppointment.ClientFullName;
			ClientNumAlerts = iAppointment.ClientNumAlerts;
			ClientNumMedicalAlerts = iAppointment.ClientNumMedicalAlerts;
			ClientNumFinancialAlerts = iAppointment.ClientNumFinancialAlerts;
			ClientNumOtherAlerts = iAppointment.ClientNumOtherAlerts;
			AppFrom = iAppointment.AppFrom;
			AppTo = iAppointment.AppTo;
			Reason = iAppointment.Reason;
			Detail = iAppointment.Detail;
			Forcast = iAppointment.Forcast;
			AlertMinPrior = iAppointment.AlertMinPrior;
			Status = iAppointment.Status;
			History = iAppointment.History;
			FollowUpId = iAppointment.FollowUpId;
			AppPlaced = iAppointment.AppPlaced;
			IsConfirmed = iAppointment.IsConfirmed;
			CalendarId = iAppointment.CalendarId;
			AppPlacedByUserId = iAppointment.AppPlacedByUserId;
			AppPlacedByFullName = iAppointment.AppPlacedByFullName;
			AppLastModified = iAppointment.AppLastModified;
			ProviderId = iAppointment.ProviderId;
			ProviderFullName = iAppointment.ProviderFullName;
            PatientHasMultipleToday = iAppointment.PatientHasMultipleToday;
			DrNotesCompleted = iAppointment.DrNotesCompleted;
			CancelReason = iAppointment.CancelReason;
			ClientSeatedForThisAppointment = iAppointment.ClientSeatedForThisAppointment;
			Rescheduled = iAppointment.Rescheduled;
			IsAlert = iAppointment.IsAlert;
			opIsPersonal = iAppointment.opIsPersonal;
			opIsRecall = iAppointment.opIsRecall;
			opIsPreConfirmed = iAppointment.opIsPreConfirmed;
			opIsShortNotice = iAppointment.opIsShortNotice;
			IseConsult = iAppointment.IseConsult;
			MinFrom = iAppointment.MinFrom;
			MinTo = iAppointment.MinTo;
			Note = iAppointment.Note;
			AppLastModifiedBy = iAppointment.AppLastModifiedBy;
			// Replaces whatever cache the History assignment above left, so both objects now share
			// one history list by reference.
			_appHistoryItems = iAppointment.AppHistoryItems;
			TreatmentType = iAppointment.TreatmentType;
		}
		#endregion

		#region Static Methods

		/// <summary>
		/// Concatenates each item's XML without a wrapper element. An empty list gives "", and
		/// items whose record list was never created contribute nothing.
		/// </summary>
		public static string AppHistoryItemsToXmlStr(List<AppHistoryItem> iAppHistoryItems)
		{
			var sb = new StringBuilder();
			foreach (var item in iAppHistoryItems)
				sb.Append(item.ToXmlString());
			return sb.ToString();
		}

		/// <summary>
		/// Returns null when the two versions are Equal, or when none of the checked fields differ
		/// (e.g. a change only to ClientId). The item is stamped with AppSession.CurrentUser.Id and
		/// the current time. Reason, treatment type and detail records store only the new value.
		/// The time record holds the new start and end ticks rather than old and new values.
		/// </summary>
		public static AppHistoryItem GetChangeset(Appointment iApp, Appointment iOldVer, Dictionary<string, ListBase> iNames)
		{
			if (iApp.Equals(iOldVer))
				return null;

			AppHistoryItem result = new AppHistoryItem(AppSession.CurrentUser.Id, DateTime.Now);
			if (iApp.OfficeId != iOldVer.OfficeId)
				result.AddHistoryRecord(AppChangeType.Office, iOldVer.OfficeId.ToString(), iApp.OfficeId.ToString());
			if (iApp.ProviderId != iOldVer.ProviderId)
				result.AddHistoryRecord(AppChangeType.Provider, iOldVer.ProviderId.ToString(), iApp.ProviderId.ToString());
			if (iApp.CalendarId != iOldVer.CalendarId)
				result.AddHistoryRecord(AppChangeType.Calendar, iOldVer.CalendarId.ToString(), iApp.CalendarId.ToString());
			if (!iApp.AppFrom.Equals(iOldVer.AppFrom) || !iApp.AppTo.Equals(iOldVer.AppTo))
				result.AddHistoryRecord(AppChangeType.Time, iApp.AppFrom.Ticks.ToString(), iApp.AppTo.Ticks.ToString());
			if (iApp.Status != iOldVer.Status)
				result.AddHistoryRecord(AppChangeType.Status, ((short)iOldVer.Status).ToString(), ((short)iApp.Status).ToString());
			if (iApp.IsConfirmed != iOldVer.IsConfirmed)
				result.AddHistoryRecord(AppChangeType.Confirmed, Convert.ToString(iOldVer.IsConfirmed ? 1 : 0), Convert.ToString(iApp.IsConfirmed ? 1 : 0));
			if (iApp.opIsPreConfirmed != iOldVer.opIsPreConfirmed)
				result.AddHistoryRecord(AppChangeType.PreConfirmed, Convert.ToString(iOldVer.opIsPreConfirmed ? 1 : 0), Convert.ToString(iApp.opIsPreConfirmed ? 1 : 0));
			if (iApp.IseConsult != iOldVer.IseConsult)
				result.AddHistoryRecord(AppChangeType.eConsult, Convert.ToString(iOldVer.IseConsult ? 1 : 0), Convert.ToString(iApp.IseConsult ? 1 : 0));
			if (!iApp.Reason.Equals(iOldVer.Reason))
				result.AddHistoryRecord(AppChangeType.Reason, string.Empty, iApp.Reason);
			if (!iApp.TreatmentType.Equals(iOldVer.TreatmentType))
			{
				// The joined names contain '|', which AppHistoryItem.ToXmlString uses to separate
				// changeset entries, so '|' becomes '/' to keep the entry whole.
				result.AddHistoryRecord(AppChangeType.TreatmentType, string.Empty, iApp.GetTreatmentTypeNames(iNames).Replace('|', '/'));
			}
			if (!iApp.Detail.Equals(iOldVer.Detail))
				result.AddHistoryRecord(AppChangeType.Detail, string.Empty, iApp.Detail == string.Empty ? "[Empty]" : iApp.Detail);
			// The note is recorded whenever it is non-empty, even if it equals the earlier
			// version's note.
			if (!string.IsNullOrEmpty(iApp.Note))
				result.AddHistoryRecord(AppChangeType.Note, string.Empty, iApp.Note);
			if (!result.HasRecords)
				return null;
			return result;
		}
		#endregion

		#region ClassBase Overrides

		/// <summary>
		/// Writes the layout read by parseXMLNode: 28 comma-separated numbers in attribute o in the
		/// same positional order, then the text elements. Forcast uses the invariant culture so its
		/// decimal point matches the parse. Text is HTML-encoded, while history goes into &lt;n&gt;
		/// as raw XML. The output is the same for any iCompactType. On an exception, whatever was
		/// appended before the failure is returned after logging.
		/// </summary>
		public override string ToXmlString(CompactType iCompactType)
		{
			var sb = new StringBuilder();
			try
			{
				sb.Append("<ap o='" + Id.ToString() + "," +
					OfficeId.ToString() + "," +
					ClientId.ToString() + "," +
					AppFrom.Ticks.ToString() + "," +
					AppTo.Ticks.ToString() + "," +
					Forcast.ToString(CultureInfo.InvariantCulture) + "," +
					AlertMinPrior.ToString() + "," +
					((short)Status).ToString() + "," +
					FollowUpId.ToString() + "," +
					AppPlaced.Ticks.ToString() + "," +
					(IsConfirmed ? 1 : 0).ToString() + "," +
					CalendarId.ToString() + "," +
					AppPlacedByUserId.ToString() + "," +
					AppLastModified.Ticks.ToString() + "," +
					ProviderId.ToString() + "," +
					ClientNumAlerts.ToString() + "," +
					((int)ClientStatus).ToString() + "," +
					ClientNumMedicalAlerts.ToString() + "," +
					ClientNumFinancialAlerts.ToString() + "," +
					ClientNumOtherAlerts.ToString() + "," +
					((int)DrNotesCompleted).ToString() + "," +
					(ClientSeatedForThisAppointment ? 1 : 0).ToString() + "," +
					(Rescheduled ? 1 : 0).ToString() + "," +
					TimeAutoPreConfirmationSent.Ticks.ToString() + "," +
					TimeAutoConfirmationSent.Ticks.ToString() + "," +
					(IseConsult ? 1 : 0).ToString() + "," +
					TimeQuestionnareSent.Ticks.ToString() + "," +
					((int)this.QuestionStatus).ToString() +
					"'>");
				sb.Append("<c>" + HttpUtility.HtmlEncode(ClientFullName) + "</c>");
				sb.Append("<r>" + HttpUtility.HtmlEncode(Reason) + "</r>");
				sb.Append("<d>" + HttpUtility.HtmlEncode(Detail) + "</d>");
				sb.Append("<o>" + HttpUtility.HtmlEncode(Options) + "</o>");
				sb.Append("<n>" + AppHistoryItemsToXmlStr(AppHistoryItems) + "</n>");
				sb.Append("<p>" + HttpUtility.HtmlEncode(AppPlacedByFullName) + "</p>");
				sb.Append("<u>" + HttpUtility.HtmlEncode(ProviderFullName) + "</u>");
				sb.Append("<cn>" + HttpUtility.HtmlEncode(CancelReasonDbString) + "</cn>");
				sb.Append("</ap>");
			}
			catch (Exception xE)
			{
				LogDAO.Write("Appointment.ToXmlString", "BLUE", xE, EventLogEntryType.Error, true, null);
			}
			return sb.ToString();
		}

		public override string ToXmlString()
		{
			return ToXmlString(CompactType.Long);
		}

		/// <summary>
		/// Builds an XML property list with typed &lt;number&gt;, &lt;string&gt; and
		/// &lt;true/&gt;/&lt;false/&gt; values. StartMin and EndMin are minutes after midnight,
		/// e.g. 09:30 gives 9*60+30 = 570. Notes carries the raw _history text, HTML-encoded,
		/// rather than the re-serialized History.
		/// </summary>
		public string ToFlashObject()
		{
			var sb = new StringBuilder();

			sb.Append("<object>");
			sb.Append("<property id='Id'><number>" + Id.ToString() + "</number></property>");
			sb.Append("<property id='OfficeId'><number>" + OfficeId.ToString() + "</number></property>");
			sb.Append("<property id='ClientId'><number>" + ClientId.ToString() + "</number></property>");
			sb.Append("<property id='ClientFullName'><string>" + HttpUtility.HtmlEncode(ClientFullName) + "</string></property>");
			sb.Append("<property id='Reason'><string>" + HttpUtility.HtmlEncode(Reason) + "</string></property>");
			sb.Append("<property id='Detail'><string>" + HttpUtility.HtmlEncode(Detail) + "</string></property>");
			sb.Append("<property id='Forcast'><number>" + Forcast.ToString(CultureInfo.InvariantCulture) + "</number></property>");
			sb.Append("<property id='IsAlert'>" + (IsAlert ? "<true/>" : "<false/>") + "</property>");
			sb.Append("<property id='AlertMinPrior'><number>" + AlertMinPrior.ToString() + "</number></property>");
			sb.Append("<property id='Status'><number>" + ((short)Status).ToString() + "</number></property>");
			sb.Append("<property id='Options'><string>" + Options + "</string></property>");
			sb.Append("<property id='Notes'><string>" + HttpUtility.HtmlEncode(_history) + "</string></property>");
			sb.Append("<property id='FollowUpId'><number>" + FollowUpId.ToString() + "</number></property>");
			sb.Append("<property id='IsConfirmed'>" + (IsConfirmed ? "<true/>" : "<false/>") + "</property>");
			sb.Append("<property id='StartMin'><number>" + ((AppFrom.Hour * 60) + AppFrom.Minute).ToString() + "</number></property>");
			sb.Append("<property id='EndMin'><number>" + ((AppTo.Hour * 60) + AppTo.Minute).ToString() + "</number></property>");
			sb.Append("<property id='CalendarId'><number>" + CalendarId.ToString() + "</number></property>");
			sb.Append("</object>");

			return sb.ToString();
		}

		/// <summary>
		/// The month name in the date follows the current culture.
		/// </summary>
		public override string ToString()
		{
			return Reason + " (" + AppFrom.Date.ToString("MMM dd, yyyy") + ")";
		}
		#endregion
		
		#region Cloning and Equaling

		public Appointment AppointmentClone()
		{
			return Clone() as Appointment;
		}

		/// <summary>
		/// Clears this instance's history cache before the shallow copy, so the two objects do not
		/// share a list and both re-parse _history on next access. Items added to the cached list
		/// without a later History assignment are gone from both, because _history does not hold
		/// them.
		/// </summary>
		public object Clone()
		{
			if (_appHistoryItems != null)
			{
				_appHistoryItems = null;
			}
			return this.MemberwiseClone();
		}

		/// <summary>
		/// Shallow copy that keeps the cached list, so both objects share the same history items
		/// and an addition to one shows in the other.
		/// </summary>
		public Appointment AppointmentCloneWithHistory()
		{
			Appointment result = this.MemberwiseClone() as Appointment;
			return result;
		}

		/// <summary>
		/// Compares field by field, with AppLastModified matched to the whole second so sub-second
		/// ticks are ignored. Reading AppLastModified and AppLastModifiedBy parses history on both
		/// objects. Alert counts, client status, cancel fields, sent times and history contents
		/// beyond the last item's author are not compared.
		/// </summary>
		public bool Equals(Appointment iAppointment)
		{
			return (
				Id == iAppointment.Id &&
				OfficeId == iAppointment.OfficeId &&
				ClientId == iAppointment.ClientId &&
				ClientFullName.Equals(iAppointment.ClientFullName) &&
				AppFrom == iAppointment.AppFrom &&
				AppTo == iAppointment.AppTo &&
				Reason.Equals(iAppointment.Reason) &&
				Detail.Equals(iAppointment.Detail) &&
				Forcast == iAppointment.Forcast &&
				AlertMinPrior == iAppointment.AlertMinPrior &&
				Status == iAppointment.Status &&
				Note.Equals(iAppointment.Note) &&
				FollowUpId == iAppointment.FollowUpId &&
				AppPlaced == iAppointment.AppPlaced &&
				IsConfirmed == iAppointment.IsConfirmed &&
				CalendarId == iAppointment.CalendarId &&
				AppPlacedByUserId == iAppointment.AppPlacedByUserId &&
				AppPlacedByFullName.Equals(iAppointment.AppPlacedByFullName) &&
				AppLastModified.Date.Equals(iAppointment.AppLastModified.Date) &&
				AppLastModified.Hour == iAppointment.AppLastModified.Hour &&
				AppLastModified.Minute == iAppointment.AppLastModified.Minute &&
				AppLastModified.Second == iAppointment.AppLastModified.Second &&
				AppLastModifiedBy == iAppointment.AppLastModifiedBy &&
				AppLastModifiedBy.Equals(iAppointment.AppLastModifiedBy) &&
				ProviderId == iAppointment.ProviderId &&
				ProviderFullName.Equals(iAppointment.ProviderFullName) &&
				DrNotesCompleted == iAppointment.DrNotesCompleted &&
				Rescheduled == iAppointment.Rescheduled &&
				IsAlert == iAppointment.IsAlert &&
				opIsPersonal == iAppointment.opIsPersonal &&
				opIsRecall == iAppointment.opIsRecall &&
				opIsPreConfirmed == iAppointment.opIsPreConfirmed &&
				opIsShortNotice == iAppointment.opIsShortNotice &&
				IseConsult == iAppointment.IseConsult &&
				this.TreatmentType == iAppointment.TreatmentType &&
				MinFrom == iAppointment.MinFrom &&
				MinTo == iAppointment.MinTo);
		}
		#endregion

		#region AppHistoryItem - A class that contains the history record

		/// <summary>
		/// One edit event: who made it, when, and its changes as AppHistoryRecord entries. Its XML
		/// form is &lt;i o='userId,ticks'&gt;&lt;n&gt;name&lt;/n&gt;&lt;c&gt;entries&lt;/c&gt;&lt;t
		/// o='type'&gt;note&lt;/t&gt;&lt;/i&gt;.
		/// </summary>
		public class AppHistoryItem
		{
			#region Public, Private and protected Members

			[JsonProperty("_ahi1")] public int ModifiedById;
			[JsonProperty("_ahi2")] public string ModifiedByName;
			[JsonProperty("_ahi3")] public DateTime ModifiedTime;
            [JsonProperty("_ahi4")]
			public bool HasNote
			{
				get
				{
					foreach (AppHistoryRecord rec in HistoryRecords)
						if (rec.ChangeType == AppChangeType.Note)
							return true;
					return false;
				}
			}
            /// <summary>
            /// Returns the first Note record, or null when there is none.
            /// </summary>
            [JsonProperty("_ahi5")]
			public AppHistoryRecord Note
			{
				get
				{
					foreach (AppHistoryRecord rec in HistoryRecords)
						if (rec.ChangeType == AppChangeType.Note)
							return rec;
					return null;
				}
			}
            /// <summary>
            /// Checks the backing field, so unlike HistoryRecords it never creates the list.
            /// </summary>
            [JsonProperty("_ahi6")]
			public bool HasRecords { get { return _historyRecords != null && _historyRecords.Count > 0; } }
			private List<AppHistoryRecord> _historyRecords;
            /// <summary>
            /// Created on first read, so callers can add records without a null check.
            /// </summary>
            [JsonProperty("_ahi7")]
			public List<AppHistoryRecord> HistoryRecords
			{
				get
				{
					if (_historyRecords == null)
						_historyRecords = new List<AppHistoryRecord>();
					return _historyRecords;
				}
				private set { _historyRecords = value; }
			}
			#endregion

			#region Constructor

			public AppHistoryItem()
			{
				this.ModifiedById = 2;
				this.ModifiedTime = DateTime.Now;
			}

			public AppHistoryItem(int iUserId, DateTime iTimeModified)
			{
				this.ModifiedById = iUserId;
				this.ModifiedTime = iTimeModified;
			}

			public AppHistoryItem(int iUserId, string iUserFullName, DateTime iTimeModified)
				: this(iUserId, iTimeModified)
			{
				this.ModifiedByName = iUserFullName;
			}

			public AppHistoryItem(int iUserId, string iUserFullName, DateTime iTimeModified, List<AppHistoryRecord> iHistoryRecords)
				: this(iUserId, iUserFullName, iTimeModified)
			{
				this.HistoryRecords = iHistoryRecords;
			}
			/// <summary>
			/// The header, the &lt;t&gt; notes and the &lt;c&gt; changeset are parsed in separate
			/// try blocks, so a failure in one does not stop the others. A node without an o
			/// attribute returns at once with nothing parsed. The o value must have exactly two
			/// parts to set the user id and time.
			/// </summary>
			public AppHistoryItem(XmlNode iNode)
			{
				//parse attributes
				try
				{
					if (iNode.Attributes == null || iNode.Attributes["o"] == null)
						return;
					string[] attrs = iNode.Attributes["o"].InnerText.Split(',');
					long intVal;
					if (attrs.Length == 2)
					{
						if (long.TryParse(attrs[0], out intVal))
							ModifiedById = (int)intVal;
						if (long.TryParse(attrs[1], out intVal))
							ModifiedTime = new DateTime(intVal);
					}
					// parse user name
					XmlNode userNode = iNode.SelectSingleNode("n");
					if (userNode != null)
						ModifiedByName = userNode.InnerText;
				}
				catch { }
				// parse other changes
				try
				{
					if (iNode.HasChildNodes)
					{
						XmlNodeList sNodes = iNode.SelectNodes("t");
						if (sNodes.Count > 0)
						{
							foreach (XmlNode node in sNodes)
							{
								if (node.Attributes.Count > 0)
								{
									short iType;
									short.TryParse(node.Attributes["o"].InnerText, out iType);
									AppChangeType changeType = (AppChangeType)iType;
									// Only Note, Reason, Detail and TreatmentType are taken from
									// <t> elements; other types and empty texts are skipped. The
									// [lt], [and] and [comma] markers are turned back into '<',
									// '&' and ','.
									if (!string.IsNullOrEmpty(node.InnerText))
										switch (changeType)
										{
											case AppChangeType.Note:
											case AppChangeType.Reason:
											case AppChangeType.Detail:
											case AppChangeType.TreatmentType:
												AddHistoryRecord((AppChangeType)iType, string.Empty, node.InnerText.Replace("[lt]", "<").Replace("[and]", "&").Replace("[comma]", ","));
												break;
										}
								}
							}
						}
					}
				}
				catch { }
				// parse changeset
				try
				{
					XmlNode cNode = iNode.SelectSingleNode("c");
					if (cNode != null)
					{
						// Entries are split on '|' and then on ','. Only entries with exactly
						// three parts (type, old value, new value) are kept, which is why free
						// text is stored with commas escaped as [comma]. For example, "k,,Checkup"
						// gives a record of type k with an empty old value.
						string[] xArray = cNode.InnerText.Split('|');
						foreach (string str in xArray)
						{
							string[] chs = str.Split(',');
							if (chs.Length == 3)
							{
								short xType;
								short.TryParse(chs[0], out xType);
								string xValue = chs[2];
								if ((AppChangeType)xType == AppChangeType.Reason || (AppChangeType)xType == AppChangeType.Detail || (AppChangeType)xType == AppChangeType.TreatmentType)
									xValue = xValue.Replace("[lt]", "<").Replace("[and]", "&").Replace("[comma]", ",");
								AddHistoryRecord((AppChangeType)xType, chs[1], xValue);
							}
						}
					}
				}
				catch
				{
				}
			}
			#endregion

			public void AddHistoryRecord(AppHistoryRecord iItem)
			{
				HistoryRecords.Add(iItem);
			}

			public void AddHistoryRecord(AppChangeType iChangeType, string iValue_1, string iValue_2)
			{
				HistoryRecords.Add(new AppHistoryRecord(iChangeType, iValue_1, iValue_2));
			}

			/// <summary>
			/// Returns "" when the record list was never created. Notes go into separate &lt;t&gt;
			/// elements after &lt;c&gt;. Reason, Detail and TreatmentType are written with an empty
			/// old value and with '&amp;', '&lt;' and ',' escaped. The trailing '|' is removed
			/// before &lt;c&gt; is wrapped, so two entries a and b give "&lt;c&gt;a|b&lt;/c&gt;".
			/// </summary>
			public string ToXmlString()
			{
				if (_historyRecords != null)
				{
					string xml = "<i o='" + ModifiedById.ToString() + "," + ModifiedTime.Ticks.ToString() + "'><n>" + HttpUtility.HtmlEncode(ModifiedByName) + "</n>";
					string note = string.Empty;
					StringBuilder sb = new StringBuilder();
					foreach (AppHistoryRecord record in _historyRecords)
					{
						switch (record.ChangeType)
						{
							case AppChangeType.Note:
								// '&' and '<' are escaped so the text stays well-formed inside
								// <t>. Commas are left as they are because <t> content is not
								// split.
								note += "<t o='" + ((short)record.ChangeType).ToString() + "'>" + record.Value_2.Replace("&", "[and]").Replace("<", "[lt]") + "</t>";
								break;
							case AppChangeType.Reason:
							case AppChangeType.Detail:
							case AppChangeType.TreatmentType:
								sb.Append(((short)record.ChangeType).ToString() + ",,"
									+ record.Value_2.Replace("&", "[and]").Replace("<", "[lt]").Replace(",", "[comma]") + "|");
								break;
							default:
								// These values are written unescaped, so they must not contain ','
								// or '|' if they are to read back as one three-part entry.
								sb.Append(((short)record.ChangeType).ToString() + ","
									+ record.Value_1 + ","
									+ record.Value_2 + "|");
								break;
						}
					}
					if (sb.Length > 0)
					{
						sb.Remove(sb.Length - 1, 1);
						sb.Insert(0, "<c>");
						sb.Append("</c>");
						xml = xml + sb.ToString();
					}
					if (!string.IsNullOrEmpty(note))
						xml += note;
					xml += "</i>";
					return xml;
				}
				return string.Empty;
			}
		}
		#endregion
		
		#region AppHistoryRecord - A class that contains a singel change

		/// <summary>
		/// Value_1 is the old value and Value_2 the new one, except in Time records, where they
		/// hold the new start and end ticks, and in text records, where Value_1 is empty.
		/// </summary>
		public class AppHistoryRecord
		{
            [JsonProperty("_ahr1")] public AppChangeType ChangeType;
			[JsonProperty("_ahr2")] public string Value_1;
            [JsonProperty("_ahr3")] public string Value_2;

			//*********************************************************************************
			//** Constructor
			//*********************************************************************************

			public AppHistoryRecord(AppChangeType iChangeType, string iOldValue, string iCurrValue)
			{
				this.ChangeType = iChangeType;
				this.Value_1 = iOldValue;
				this.Value_2 = iCurrValue;
			}
		}
		#endregion
	}
}
