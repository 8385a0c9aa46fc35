/*
 * Models course-level attendance sessions (Attendance) and per-student entries (AttendanceItem),
 * each built from a SqlDataReader row. Nullable id columns map to -1, and conversion errors are
 * logged rather than thrown. An AttendanceItem keeps its change log as a list of
 * AttendanceItemHistory entries. That list is stored as JSON in the "hist" column and reaches the
 * list through the AttendanceItemHistory string property.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using BLUE.Global.Tools;
using Newtonsoft.Json;

namespace BLUE.Abstract.School {
	/// <summary>
	/// Attendance items are on Course level. 
	/// If you are using StudentID and CourseID then you need to use AttendanceItem
	/// </summary>
	public class Attendance : ClassBase {
		/// <summary>
		/// Read from the "length" column. It has no default, so it stays 0 unless a row is loaded.
		/// </summary>
		[JsonProperty("_at11")]
		public int ExpiryLength;

		[JsonProperty("_at1")]
		public int OrgId = -1;
		
		[JsonProperty("_at2")]
		public int OffId = -1;
		
		[JsonProperty("_at3")]
		public int CourseId = -1;

		/// <summary>
		/// The 2000-01-01 default remains when no row is loaded or when parsing stops before this
		/// column.
		/// </summary>
		[JsonProperty("_at4")]
		public DateTime  DateAttendance = new DateTime(2000, 1, 1);
		
		[JsonProperty("_at5")]
		public DateTime DateCreated = new DateTime(2000, 1, 1);
		
		/// <summary>
		/// Neither constructor here fills this list, so it starts empty.
		/// </summary>
		[JsonProperty("_at6")]
		public List<AttendanceItem> AttendanceItems = new List<AttendanceItem>();
		
		[JsonProperty("_at7")]
		public int Section = -1;
		
		[JsonProperty("_at8")]
		public int ModifiedBy = -1;
		
		[JsonProperty("_at9")]
		public int ByUserId = -1;

		[JsonProperty("_at10")]
		public string Note = "";

		[JsonProperty("_at12")]
		public bool IsQrCode ;


		#region Constructors

		public Attendance() {
			Status = StatusType.Active;
		}

		/// <summary>
		/// Only off_id, section, modby_id and byUser_id are checked for DBNull; those become -1. A
		/// DBNull in any other numeric, date or boolean column throws, the exception is logged, and
		/// the remaining fields keep their defaults.
		/// </summary>
		public Attendance(SqlDataReader iReader) {
			try {
				Id = Convert.ToInt32(iReader["id"]);
				OrgId = Convert.ToInt32(iReader["org_id"]);
				OffId = iReader["off_id"] == DBNull.Value ? -1 : Convert.ToInt32(iReader["off_id"]);
				CourseId = Convert.ToInt32(iReader["course_id"]);
				Status = (StatusType)Convert.ToInt32(iReader["status"]);
				DateCreated = Convert.ToDateTime(iReader["tCreated"]);
				DateAttendance = Convert.ToDateTime(iReader["tAtten"]);
				Section = iReader["section"] == DBNull.Value ? -1 : Convert.ToInt32(iReader["section"]);
				Note = Convert.ToString(iReader["note"]);
				ModifiedBy = iReader["modby_id"] == DBNull.Value ? -1 : Convert.ToInt32(iReader["modby_id"]);
				ByUserId = iReader["byUser_id"] == DBNull.Value ? -1 : Convert.ToInt32(iReader["byUser_id"]);
				ExpiryLength = Convert.ToInt32(iReader["length"]);
				IsQrCode = Convert.ToBoolean(iReader["isQrCode"]);
			}
			catch (Exception ex) {
				LogDAO.Write("Attendance.Parse", "BLUE", ex, EventLogEntryType.Error);
			}
		}
		#endregion

		/// <summary>
		/// Always returns an empty string.
		/// </summary>
		public override string ToString() {
			return "";
		}
	}

	/// <summary>
	/// describes a changed status / attendance for an attendance item
	/// </summary>
	public class AttendanceItemHistory {
		/// <summary>
		/// These members carry no JsonProperty attributes, so Json.NET uses the member names as
		/// keys in the stored "hist" JSON. Renaming a member stops existing rows from mapping back
		/// onto it.
		/// </summary>
		public AttendanceStatus AttendanceStatus;
		
		public int ByUserId = -1;
		
		public DateTime DateChanged = new DateTime(2000, 1, 1);

		public string ByUserFullName = "";

		public AttendanceItemHistory() { }
	}

	public class AttendanceItem: ClassBase {
		[JsonProperty("_ati12")]
		public AttendanceStatus AttendanceStatus ;

		[JsonProperty("_ati16")]
		public bool IsQrCode;
		#region JsonProperties
		[JsonProperty("_ati1")]
		public int OrgId = -1;
		[JsonProperty("_ati2")]
		public int OffId = -1;
		[JsonProperty("_ati3")]
		public int CourseId = -1;
		[JsonProperty("_ati4")]
		public int StudentId = -1;
		[JsonProperty("_ati5")]
		public int AttendanceId = -1;
		[JsonProperty("_ati6")]
		public DateTime DateAttendance = new DateTime(2000, 1, 1);
		[JsonProperty("_ati7")]
		public DateTime DateCreated = new DateTime(2000, 1, 1);
		[JsonProperty("_ati8")]
		public int Section = -1;
		[JsonProperty("_ati9")]
		public int ModifiedBy = -1;
		[JsonProperty("_ati10")]
		public int ByUserId = -1;
		[JsonProperty("_ati11")]
		public string Note = "";
		/// <summary>
		/// RefObj and Student are not filled by the constructors here and start as empty ClassBase
		/// instances.
		/// </summary>
		[JsonProperty("_ati13")]
		public ClassBase RefObj = new ClassBase();
		[JsonProperty("_ati14")]
		public List<AttendanceItemHistory> AttendanceItemHistorys = new List<AttendanceItemHistory>();
		[JsonProperty("_ati15")]
		public ClassBase Student = new ClassBase();
		#endregion
		#region Constructors
		public AttendanceItem() {
			Status = StatusType.Active;
		}

		/// <summary>
		/// Reads the same nullable columns as Attendance, plus the student id, the attendance
		/// status and the history JSON. iTimeZoneInfo is used only to shift DateAttendance.
		/// </summary>
		public AttendanceItem(SqlDataReader iReader, TimeZoneInfo iTimeZoneInfo) {
			try {
				Id = Convert.ToInt32(iReader["id"]);
				OrgId = Convert.ToInt32(iReader["org_id"]);
				OffId = iReader["off_id"] == DBNull.Value ? -1 : Convert.ToInt32(iReader["off_id"]);
				AttendanceId = Convert.ToInt32(iReader["atten_id"]);
				CourseId = Convert.ToInt32(iReader["course_id"]);
				StudentId = Convert.ToInt32(iReader["student_id"]);
				DateAttendance = Convert.ToDateTime(iReader["tAtten"]);
				DateCreated = Convert.ToDateTime(iReader["tCreated"]);
				Status = (StatusType)Convert.ToInt32(iReader["status"]);
				Section = iReader["section"] == DBNull.Value ? -1 : Convert.ToInt32(iReader["section"]);
				Note = Convert.ToString(iReader["note"]);
				ByUserId = iReader["byUser_id"] == DBNull.Value ? -1 : Convert.ToInt32(iReader["byUser_id"]);
				ModifiedBy = iReader["modby_id"] == DBNull.Value ? -1 : Convert.ToInt32(iReader["modby_id"]);
				AttendanceStatus = (AttendanceStatus)Convert.ToInt32(iReader["attStatus"]);
				
				// This goes through the property setter, which deserializes the JSON. Malformed
				// JSON throws, and because the catch is below, the time zone shift and IsQrCode
				// are then skipped.
				AttendanceItemHistory = Convert.ToString(iReader["hist"]);
				
				// Runs after DateAttendance is read, and passes it and the caller's zone to
				// Utils.ConvertEasternTimeTo. DateCreated is not converted.
				DateAttendance = Utils.ConvertEasternTimeTo(DateAttendance, iTimeZoneInfo);
				IsQrCode = Convert.ToBoolean(iReader["isQrCode"]);
			}
			catch (Exception ex) {
				LogDAO.Write("AttendanceItem.Parse", "BLUE", ex, EventLogEntryType.Error);
			}
		}
		#endregion
		/// <summary>
		/// The getter re-serializes the list on every read. The setter ignores null or whitespace,
		/// so in that case the list keeps its current contents.
		/// </summary>
		public string AttendanceItemHistory {
			get { return JsonConvert.SerializeObject(AttendanceItemHistorys); }
			set {
				if (!string.IsNullOrWhiteSpace(value)) {
					AttendanceItemHistorys = JsonConvert.DeserializeObject<List<AttendanceItemHistory>>(value); 
				}
			}
		}
		/// <summary>
		/// Always returns an empty string.
		/// </summary>
		public override string ToString() {
			return "";
		}
	}
}
