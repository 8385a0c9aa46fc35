/*
 * Records one move of a student from a previous StudentGroup to a current one, built from a reader
 * row. Only the Id is filled on each group, plus the Name when the query supplies the optional
 * name columns.
 */
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using BLUE.Abstract;
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using Newtonsoft.Json;

namespace BLUE.Abstract.School {
	public class ChangingStudentGroup : ClassBase {

		[JsonProperty("_csg1")]
		public int StudentId = -1;	

		[JsonProperty("_csg2")]
		public StudentGroup PreClass = new StudentGroup ();

		[JsonProperty("_csg3")]
		public StudentGroup CurClass = new StudentGroup ();
	
		[JsonProperty("_csg4")]
		public int ByUserId = -1;
	
		[JsonProperty("_csg5")]
		public DateTime  DateCreated = DateTime.Now ;

		[JsonProperty("_csg6")]
		public string Note = "";

		#region Constructors

		public ChangingStudentGroup() {
			Status = StatusType.Active;
		}

		/// <summary>
		/// byUser_id is not checked for DBNull, so a null there throws and is logged; the status
		/// and note that follow then keep their defaults.
		/// </summary>
		public ChangingStudentGroup(SqlDataReader iReader) {
			try {
				Id = Convert.ToInt32(iReader["id"]);
				StudentId = Convert.ToInt32(iReader["student_id"]);
				// A DBNull group id becomes -1, so a move with no previous or no current group
				// still loads.
				PreClass.Id = iReader["preGroup_id"] == DBNull.Value ? -1 : Convert.ToInt32(iReader["preGroup_id"]);
				CurClass.Id = iReader["curGroup_id"] == DBNull.Value ? -1 : Convert.ToInt32(iReader["curGroup_id"]);
				ByUserId = Convert.ToInt32(iReader["byUser_id"]);
				DateCreated = Convert.ToDateTime(iReader["tCreated"]);
				Status = (StatusType)Convert.ToInt32(iReader["status"]);
				Note = iReader["note"].ToString();
				// This checks the reader's schema so that queries without the joined name columns
				// still parse; in that case Name stays "". The schema table is fetched again for
				// each check.
				if (iReader.GetSchemaTable().Select("ColumnName='preGroup'").Length > 0)
				{
					PreClass.Name = iReader["preGroup"] == DBNull.Value ? "" : Convert.ToString(iReader["preGroup"]);
				}
				if (iReader.GetSchemaTable().Select("ColumnName='curGroup'").Length > 0) {
					CurClass.Name = iReader["curGroup"] == DBNull.Value ? "" : Convert.ToString(iReader["curGroup"]);
				}
			}
			catch (Exception ex) {
				LogDAO.Write("ChangingStudentGroup.Parse", "BLUE", ex, EventLogEntryType.Error);
			}
		}
		#endregion
	}
}
