/*
 * Describes an uploaded course file with its availability window. It is loaded from a reader row,
 * and ToString returns its file name.
 */
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using BLUE.Abstract;
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using Newtonsoft.Json;

namespace BLUE.Abstract.School {
	public class CourseMaterial : ClassBase {
		[JsonProperty("_cm1")]
		public string Name = "";

		[JsonProperty("_cm2")]
		public string FileName = "";
		
		[JsonProperty("_cm3")]
		public int CourseId = -1;
		
		[JsonProperty("_cm4")]
		public int UploadedById = -1;
		
		[JsonProperty("_cm5")]
		public MaterialType MaterialType;
		/// <summary>
		/// CreateDate, AvailableDate and ExpiryDate default to the time the object was constructed;
		/// a row load replaces them.
		/// </summary>
		[JsonProperty("_cm6")]
		public DateTime CreateDate = DateTime.Now;
		[JsonProperty("_cm7")]
		public DateTime AvailableDate = DateTime.Now;
		[JsonProperty("_cm8")]
		public DateTime ExpiryDate = DateTime.Now;
		[JsonProperty("_cm9")]
		public int OrgId = -1;
		#region Constructors

		public CourseMaterial() {
			Status = StatusType.Active;
		}

		/// <summary>
		/// No column is checked for DBNull, so a null anywhere stops loading at that column. The
		/// exception is logged, and the later fields keep their defaults.
		/// </summary>
		public CourseMaterial(SqlDataReader iReader) {
			try {
				Id = Convert.ToInt32(iReader["id"]);
				OrgId = Convert.ToInt32(iReader["org_id"]);
				CourseId = Convert.ToInt32(iReader["course_id"]);
				UploadedById = Convert.ToInt32(iReader["byuser_id"]);
				FileName = Convert.ToString(iReader["filename"]);
				Name = Convert.ToString(iReader["name"]);
				Status = (StatusType)Convert.ToInt32(iReader["status"]);
				// Any integer casts to MaterialType, even one with no named member.
				MaterialType = (MaterialType)Convert.ToInt32(iReader["typ"]);
				CreateDate = Convert.ToDateTime(iReader["tcreated"]);
				AvailableDate = Convert.ToDateTime(iReader["tavailable"]);
				ExpiryDate = Convert.ToDateTime(iReader["texpiry"]);
			}
			catch (Exception ex) {
				LogDAO.Write("CourseMaterial.Parse", "BLUE", ex, EventLogEntryType.Error);
			}
		}
		#endregion

		/// <summary>
		/// Returns FileName, not Name.
		/// </summary>
		public override string ToString() {
			return FileName;
		}
	}
}
