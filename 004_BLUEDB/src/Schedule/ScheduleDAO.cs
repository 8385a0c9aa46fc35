/*
 * Reads and writes schedules, appointments, calendars, follow-up advice ("next appointments") and
 * iLists entries for the scheduling side of the application. Each dual-path method first checks
 * AppSettings. A networked terminal that is not the server forwards the call, either as an XML
 * request over VSocket or as a JSON-serialized argument array through GenericWebApi. The server or
 * a standalone install runs the SQL itself on a connection from ConnectionManager. The object[]
 * overloads are the entry point shared by both paths, so arguments travel as primitives such as
 * DateTime ticks. After some client-side saves a change message goes to the SignalR hub proxy in
 * MessagesHub, and errors come back through an out Exception instead of being thrown.
 */
using BLUE.Abstract;
using BLUE.Abstract.Generic;
using BLUE.Abstract.Schedule;
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using BLUE.DB.Generic;
using Microsoft.AspNet.SignalR.Client;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Linq;
using System.Web;

namespace BLUE.DB.Schedule
{
	/// <summary>
	/// All state is static and shared by every caller in the process: MessagesHub, LastViewedIds
	/// and CalendarNameDict; every other value lives only for one call.
	/// </summary>
	public static class ScheduleDAO
	{
		/// <summary>
		/// Hub proxy used for every change notification in this class. Nothing here assigns it;
		/// while it is null, each Invoke block is skipped and the data operations still run.
		/// </summary>
		public static IHubProxy MessagesHub = null;
		/// <summary>
		/// Calendar ids the hub was last asked to join, which JoinCalendars compares against. It
		/// starts empty, so the first call joins every requested id and leaves none.
		/// </summary>
		private static int[] LastViewedIds = new int[0];

		/// <summary>
		/// Moves this terminal's hub membership from the previous calendar set to iCalIds by
		/// sending only the difference. Example: LastViewedIds {1,2} and iCalIds {2,3} give sToJoin
		/// "3" and sToLeave "1". When MessagesHub is null nothing is sent and LastViewedIds is not
		/// updated.
		/// </summary>
		public static void JoinCalendars (int[] iCalIds)
		{
			if (MessagesHub != null)
				{
				int[] iToJoin = iCalIds.Where (x => !LastViewedIds.Contains (x)).ToArray ();
				int[] iToLeave = LastViewedIds.Where (x => !iCalIds.Contains (x)).ToArray ();
				// The ids travel as comma-joined text in the string[] slot; an empty difference
				// becomes an empty string, which is still sent.
				string sToJoin = string.Join (",", Array.ConvertAll (iToJoin, i => i.ToString ()));
				string sToLeave = string.Join (",", Array.ConvertAll (iToLeave, i => i.ToString ()));
				try
					{
					// The payload has the four-slot shape used by every hub call in this class
					// except the CPTV one: int[], string[], object[], object[]. Invoke returns a
					// task, and a failure of that task is seen only in the continuation, which
					// logs it.
					MessagesHub.Invoke ("JoinCalendarGroups", new object[] { new int[] { }, new string[] { sToJoin, sToLeave }, new object[] { }, new object[] { } })
						.ContinueWith (t =>
						{
							var ex = t.Exception;
							if (ex != null)
								LogDAO.Write ("ScheduleDAO.JoinCalendars", "BLUE", ex, EventLogEntryType.Error, "MessageHub.Invoke JoinCalendars failed (internal)");
						});
					// This runs as soon as Invoke returns, before the task completes. An
					// asynchronous failure is logged, but the next comparison still starts from
					// iCalIds; only a synchronous throw skips this line and keeps the old set.
					LastViewedIds = iCalIds;
					}
				catch (Exception)
					{
					}
				}
			}

		#region UserSchedule

		/// <summary>
		/// Inserts or updates a schedule and returns it with its stored id. On a network client the
		/// schedule goes out as XML ('us.s'), the reply is parsed into a new object and a
		/// ScheduleChange message with the terminal's organization and office ids follows.
		/// Otherwise the UserScheduleSave procedure runs here. On error iErr is set and the input
		/// object is returned.
		/// </summary>
		public static UserSchedule UserScheduleSave(UserSchedule iUserSchedule, out Exception iErr)
			{
			iErr = null;

			// A networked terminal that is not the server forwards the request; the server itself
			// and non-networked installs fall through to direct SQL. Every dual-path method in
			// this class uses this same test.
			if (AppSettings.IsNetwork && !AppSettings.IsServer)
				{
				SocketException soex = null;

				// The request is an <r> element: C names the operation and o carries
				// comma-separated arguments. o is empty here because the schedule travels as XML
				// inside the element.
				string send = "<r C='us.s' o=''>" + iUserSchedule.ToXmlString() + "</r>";
				string sres = VSocket.VSocketRef.SocketSend (send, ref iErr, ref soex);
				// Both the socket error and the general error must be null before the reply is
				// treated as the saved schedule's XML; otherwise no hub message is sent.
				if (soex == null && iErr == null)
					{
					iUserSchedule = new UserSchedule (sres);
					if (MessagesHub != null)
						{
						try
							{
							MessagesHub.Invoke ("ScheduleChange", new object[] { new int[] { AppSettings.Terminal.OrganizationId, AppSettings.Terminal.OfficeId }, new string[] { }, new object[] { }, new object[] { } })
								.ContinueWith (t =>
								{
									var ex = t.Exception;
									if (ex != null)
										LogDAO.Write ("ScheduleDAO.ScheduleChange", "BLUE", ex, EventLogEntryType.Error, "MessageHub.Invoke ScheduleChange failed (internal)");
								});
							}
						catch (Exception exx)
							{
							LogDAO.Write ("VMain.SetUser", "BLUE", null, EventLogEntryType.Error, "MessageHub.Invoke JoinUser failed(outer).");
							}
						}
					}
				}
			else
				{
				SqlConnection cn = ConnectionManager.SqlConnect();
				SqlCommand cmd = new SqlCommand("UserScheduleSave", cn);
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.Parameters.Add("@off_id", SqlDbType.Int);
				cmd.Parameters.Add("@tfrom", SqlDbType.DateTime);
				cmd.Parameters.Add("@tto", SqlDbType.DateTime);
				cmd.Parameters.Add("@typ", SqlDbType.Int);
				cmd.Parameters.Add("@rep_typ", SqlDbType.Int);
				cmd.Parameters.Add("@status", SqlDbType.Int);
				cmd.Parameters.Add("@cal_id", SqlDbType.Int);
				cmd.Parameters["@off_id"].Value = iUserSchedule.OfficeId;
				cmd.Parameters["@tfrom"].Value = iUserSchedule.From;
				cmd.Parameters["@tto"].Value = iUserSchedule.To;
				// The enum values are cast to short and placed in Int parameters, which hold them
				// without loss.
				cmd.Parameters["@typ"].Value = (short)iUserSchedule.EventType;
				cmd.Parameters["@rep_typ"].Value = (short)iUserSchedule.ScheduleType;
				cmd.Parameters["@status"].Value = (short)iUserSchedule.Status;
				cmd.Parameters["@cal_id"].Value = iUserSchedule.CalendarId;

				// @id is in/out: the current Id goes in and the procedure's id comes back out.
				// After execution that value is copied onto the object.
				cmd.Parameters.Add("@id", SqlDbType.Int);
				cmd.Parameters["@id"].Direction = ParameterDirection.InputOutput;
				cmd.Parameters["@id"].Value = iUserSchedule.Id;
				try
					{
					cmd.ExecuteNonQuery();
					iUserSchedule.Id = Convert.ToInt32 (cmd.Parameters["@id"].Value);
					}
				catch (Exception ex)
					{
					iErr = ex;
					}
				finally
					{
					// Cleanup runs on success and failure alike. Each SQL path in this class opens
					// its own connection and disposes it in its finally block, so no connection
					// outlives the call.
					if (cmd != null) cmd.Dispose();
					if (cn != null)
						{
						cn.Close();
						cn.Dispose();
						}
					}
				}
			return iUserSchedule;
			}

		/// <summary>
		/// Returns the schedule with status 1, that id and that office. When nothing matches or an
		/// error occurs, a default UserSchedule comes back, and callers tell the cases apart
		/// through iErr and the returned fields.
		/// </summary>
		public static UserSchedule UserScheduleGetById(int iUserScheduleId, int iOfficeId, out Exception iErr)
			{
			iErr = null;
			UserSchedule userSchedule = new UserSchedule();
			if (AppSettings.IsNetwork && !AppSettings.IsServer)
				{
				SocketException soex = null;

				// The o attribute carries the schedule id and then the office id, comma-separated.
				string send = "<r C='us.gbi' o='" + iUserScheduleId.ToString() + "," + iOfficeId.ToString() + "' />";
				string sres = VSocket.VSocketRef.SocketSend(send, ref iErr, ref soex);
				if (soex == null && iErr == null)
					userSchedule = new UserSchedule(sres);
				}
			else
				{
				SqlConnection cn = ConnectionManager.SqlConnect();
				// Only the first row is read, and the id and office are written into the SQL text
				// as numbers.
				SqlCommand cmd = new SqlCommand("SELECT a.*  FROM UserSchedules a  WHERE a.status = 1 AND a.id = " + iUserScheduleId + " AND a.off_id = " + iOfficeId, cn);
				cmd.CommandType = CommandType.Text;
				SqlDataReader dr = null;

				try
					{
					dr = cmd.ExecuteReader();
					if (dr.HasRows)
						{
						dr.Read();
						userSchedule = new UserSchedule(dr);
						}
					}
				catch (Exception ex)
					{
					iErr = ex;
					}
				finally
					{
					if (dr != null)
						{
						dr.Close();
						dr.Dispose();
						}
					if (cmd != null) cmd.Dispose();
					if (cn != null)
						{
						cn.Close();
						cn.Dispose();
						}
					}
				}
			return userSchedule;
			}

		/// <summary>
		/// Lists a calendar's schedules with the given status that the UserScheduleGetByCalendar
		/// procedure matches to iDate. An error leaves the list empty or holding the rows read
		/// before it.
		/// </summary>
		public static List<UserSchedule> UserSchedulesGetByCalendar(int iCalendarId, StatusType iStatus, DateTime iDate, out Exception iErr)
			{
			iErr = null;
			List<UserSchedule> userSchedules = new List<UserSchedule>();
			if (AppSettings.IsNetwork && !AppSettings.IsServer)
				{
				SocketException soex = null;

				// The status goes as its short value and the date as ticks, which keep full
				// precision and need no date text.
				string send = "<r C='us.gbc' o='" + iCalendarId.ToString() + "," + ((short)iStatus).ToString() + "," + iDate.Ticks + "' />";
				string sres = VSocket.VSocketRef.SocketSend(send, ref iErr, ref soex);
				if (soex == null && iErr == null)
					{
					XmlDocument doc = new XmlDocument();
					// LoadXml throws on a reply that is not well-formed XML; no handler is present
					// here, so that exception reaches the caller rather than iErr.
					doc.LoadXml(sres);
					// Each child of the reply's root element becomes one UserSchedule, in document
					// order.
					foreach (XmlNode node in doc.DocumentElement.ChildNodes)
						userSchedules.Add(new UserSchedule(node));
					}
				}
			else
				{
				SqlConnection cn = ConnectionManager.SqlConnect();
				SqlCommand cmd = new SqlCommand("UserScheduleGetByCalendar", cn);
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.Parameters.Add("@cal_id", SqlDbType.Int);
				cmd.Parameters.Add("@status", SqlDbType.Int);
				cmd.Parameters.Add("@tdate", SqlDbType.DateTime);
				cmd.Parameters["@cal_id"].Value = iCalendarId;
				cmd.Parameters["@status"].Value = (short)iStatus;
				cmd.Parameters["@tdate"].Value = iDate;
				SqlDataReader dr = null;

				try
					{
					dr = cmd.ExecuteReader();
					// HasRows only guards the loop; an empty result returns the empty list with no
					// error.
					if (dr.HasRows)
						{
						while (dr.Read())
							{
							UserSchedule us = new UserSchedule(dr);
							userSchedules.Add(us);
							}
						}
					}
				catch (Exception ex)
					{
					iErr = ex;
					}
				finally
					{
					if (dr != null)
						{
						dr.Close();
						dr.Dispose();
						}
					if (cmd != null) cmd.Dispose();
					if (cn != null)
						{
						cn.Close();
						cn.Dispose();
						}
					}
				}
			return userSchedules;
			}

		/// <summary>
		/// Active schedules (status 1) of one group in one office, earliest tfrom first. Network
		/// replies are XML with one child node per schedule.
		/// </summary>
		public static List<UserSchedule> UserSchedulesGetByGroupId(int iOfficeId, int iGroupId, out Exception iErr)
			{
			iErr = null;
			List<UserSchedule> userSchedules = new List<UserSchedule>();
			if (AppSettings.IsNetwork && !AppSettings.IsServer)
				{
				SocketException soex = null;

				string send = "<r C='us.gbg' o='" + iOfficeId.ToString() + "," + iGroupId.ToString() + "' />";
				string sres = VSocket.VSocketRef.SocketSend(send, ref iErr, ref soex);
				if (soex == null && iErr == null)
					{
					XmlDocument doc = new XmlDocument();
					doc.LoadXml(sres);
					foreach (XmlNode node in doc.DocumentElement.ChildNodes)
						userSchedules.Add(new UserSchedule(node));
					}
				}
			else
				{
				SqlConnection cn = ConnectionManager.SqlConnect();
				SqlCommand cmd = new SqlCommand("SELECT a.*  FROM UserSchedules a  WHERE a.status = 1 AND a.off_id = " + iOfficeId + " AND a.group_id = " + iGroupId + " ORDER BY a.tfrom ASC", cn);
				cmd.CommandType = CommandType.Text;
				SqlDataReader dr = null;

				try
					{
					dr = cmd.ExecuteReader();
					if (dr.HasRows)
						{
						while (dr.Read())
							{
							UserSchedule us = new UserSchedule(dr);
							userSchedules.Add(us);
							}
						}
					}
				catch (Exception ex)
					{
					iErr = ex;
					}
				finally
					{
					if (dr != null)
						{
						dr.Close();
						dr.Dispose();
						}
					if (cmd != null) cmd.Dispose();
					if (cn != null)
						{
						cn.Close();
						cn.Dispose();
						}
					}
				}
			return userSchedules;
			}

		public static bool UserScheduleChangeStatus(int iUserScheduleId, StatusType iStatus, bool iDeleteFutureEvents, out Exception iErr)
			{
			iErr = null;
			bool ret = false;
			if (AppSettings.IsNetwork && !AppSettings.IsServer)
				{
				SocketException soex = null;

				string send = "<r C='us.cs' o='" + iUserScheduleId + "," + ((short)iStatus) + "," + ((iDeleteFutureEvents) ? 1 : 0) + "' />";
				string sres = VSocket.VSocketRef.SocketSend(send, ref iErr, ref soex);
				// Any reply other than exactly "1" gives false with no error set.
				if (soex == null && iErr == null)
					ret = (sres == "1");
				}
			else
				{
				SqlConnection cn = ConnectionManager.SqlConnect();
				SqlCommand cmd = new SqlCommand("UserScheduleChangeStatus", cn);
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.Parameters.Add("@id", SqlDbType.Int);
				cmd.Parameters.Add("@status", SqlDbType.Int);
				cmd.Parameters.Add("@doFuture", SqlDbType.Int);
				cmd.Parameters["@id"].Value = iUserScheduleId;
				cmd.Parameters["@status"].Value = (short)iStatus;
				cmd.Parameters["@doFuture"].Value = ((iDeleteFutureEvents) ? 1 : 0);

				try
					{
					cmd.ExecuteNonQuery();
					ret = true;
					}
				catch (Exception ex)
					{
					iErr = ex;
					}
				finally
					{
					if (cmd != null) cmd.Dispose();
					if (cn != null)
						{
						cn.Close();
						cn.Dispose();
						}
					}
				}
			return ret;
			}

		/// <summary>
		/// Changes the status of one user's schedules in an office between iFrom and iTo, as
		/// selected by the UserScheduleChangeStatusByInterval procedure. The five socket arguments
		/// are office, user, from ticks, to ticks and status.
		/// </summary>
		public static bool UserScheduleChangeStatusByInterval(int iOfficeId, int iUserId, DateTime iFrom, DateTime iTo, StatusType iStatus, out Exception iErr)
			{
			iErr = null;
			bool ret = false;
			if (AppSettings.IsNetwork && !AppSettings.IsServer)
				{
				SocketException soex = null;

				string send = "<r C='us.csi' o='" + iOfficeId + "," + iUserId + "," + iFrom.Ticks + "," + iTo.Ticks + "," + ((short)iStatus).ToString() + "' />";
				string sres = VSocket.VSocketRef.SocketSend(send, ref iErr, ref soex);
				if (soex == null && iErr == null)
					ret = (sres == "1");
				}
			else
				{
				SqlConnection cn = ConnectionManager.SqlConnect();
				SqlCommand cmd = new SqlCommand("UserScheduleChangeStatusByInterval", cn);
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.Parameters.Add("@off_id", SqlDbType.Int);
				cmd.Parameters.Add("@user_id", SqlDbType.Int);
				cmd.Parameters.Add("@tfrom", SqlDbType.DateTime);
				cmd.Parameters.Add("@tto", SqlDbType.DateTime);
				cmd.Parameters.Add("@status", SqlDbType.Int);
				cmd.Parameters["@off_id"].Value = iOfficeId;
				cmd.Parameters["@user_id"].Value = iUserId;
				cmd.Parameters["@tfrom"].Value = iFrom;
				cmd.Parameters["@tto"].Value = iTo;
				cmd.Parameters["@status"].Value = iStatus;

				try
					{
					cmd.ExecuteNonQuery();
					ret = true;
					}
				catch (Exception ex)
					{
					iErr = ex;
					}
				finally
					{
					if (cmd != null) cmd.Dispose();
					if (cn != null)
						{
						cn.Close();
						cn.Dispose();
						}
					}
				}
			return ret;
			}

		/// <summary>
		/// Moves one schedule to new start and end times. Locally true means the procedure ran; the
		/// number of affected rows is not checked.
		/// </summary>
		public static bool UserScheduleChangeTimes(int iUserScheduleId, DateTime iFrom, DateTime iTo, out Exception iErr)
			{
			iErr = null;
			bool ret = false;
			if (AppSettings.IsNetwork && !AppSettings.IsServer)
				{
				SocketException soex = null;

				string send = "<r C='us.ct' o='" + iUserScheduleId + "," + iFrom.Ticks + "," + iTo.Ticks + "' />";
				string sres = VSocket.VSocketRef.SocketSend(send, ref iErr, ref soex);
				if (soex == null && iErr == null)
					ret = (sres == "1");
				}
			else
				{
				SqlConnection cn = ConnectionManager.SqlConnect();
				SqlCommand cmd = new SqlCommand("UserScheduleChangeTimes", cn);
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.Parameters.Add("@id", SqlDbType.Int);
				cmd.Parameters.Add("@tfrom", SqlDbType.DateTime);
				cmd.Parameters.Add("@tto", SqlDbType.DateTime);
				cmd.Parameters["@id"].Value = iUserScheduleId;
				cmd.Parameters["@tfrom"].Value = iFrom;
				cmd.Parameters["@tto"].Value = iTo;

				try
					{
					cmd.ExecuteNonQuery();
					ret = true;
					}
				catch (Exception ex)
					{
					iErr = ex;
					}
				finally
					{
					if (cmd != null) cmd.Dispose();
					if (cn != null)
						{
						cn.Close();
						cn.Dispose();
						}
					}
				}
			return ret;
			}

		/// <summary>
		/// Copies a schedule to a new one shifted by iByDays. Example: a schedule from 09:00 to
		/// 10:00 on day 3 with iByDays 7 becomes 09:00 to 10:00 on day 10, Active, saved with id
		/// -1. Network clients send the original and the shift ('us.r') and return the server's
		/// copy.
		/// </summary>
		public static UserSchedule UserScheduleReproduce(UserSchedule iUserSchedule, int iByDays, out Exception iErr)
			{
			iErr = null;
			// newUserSchedule is what the method returns on every path; it is replaced either by
			// the network reply or by the result of the local save.
			UserSchedule newUserSchedule = new UserSchedule(iUserSchedule);
			if (AppSettings.IsNetwork && !AppSettings.IsServer)
				{
				SocketException soex = null;

				// o carries the day shift, and the original schedule travels as XML inside the
				// element.
				string send = "<r C='us.r' o='" + iByDays + "'>" + iUserSchedule.ToXmlString() + "</r>";
				string sres = VSocket.VSocketRef.SocketSend(send, ref iErr, ref soex);
				if (soex == null && iErr == null)
					newUserSchedule = new UserSchedule(sres);
				}
			else
				{
				// Id -1 is what goes into UserScheduleSave's in/out @id, so the procedure receives
				// no existing id for the copy.
				newUserSchedule.Id = -1;
				newUserSchedule.From = newUserSchedule.From.AddDays(iByDays);
				newUserSchedule.To = newUserSchedule.To.AddDays(iByDays);
				newUserSchedule.Status = StatusType.Active;

				// The save's returned object and error become this method's result and error.
				newUserSchedule = UserScheduleSave(newUserSchedule, out iErr);
				}
			return newUserSchedule;
			}
		#endregion UserSchedule

		/// <summary>
		/// Clears seating for a client by calling SeatingMasterMethod with appointment id -1.
		/// Unlike SeatClientForAppointment it sends no hub message.
		/// </summary>
		public static bool UnseatClient(int iClientId, out Exception iErr)
			{
			iErr = null;
			bool ret = false;

			Exception ex = null;
			ret = SeatingMasterMethod(iClientId, -1, out iErr);

			return ret;
			}

		/// <summary>
		/// Marks a client as seated for an appointment, then sends PatientStatusChange with
		/// organization, office, client, the Seated status value and the appointment id. The hub
		/// message goes out whether or not the seating call succeeded; the return value is the
		/// seating result alone.
		/// </summary>
		public static bool SeatClientForAppointment(int iClientId, int iAppointmentId, out Exception iErr)
			{
			iErr = null;
			bool ret = false;

			Exception ex = null;
			ret = SeatingMasterMethod(iClientId, iAppointmentId, out iErr);

			if (MessagesHub != null)
				{
				try
					{
					MessagesHub.Invoke("PatientStatusChange",
						new object[] { new int[] { AppSettings.Terminal.OrganizationId, AppSettings.Terminal.OfficeId, iClientId, (int)AppStatusType.Seated, iAppointmentId }, new string[] { }, new object[] { }, new object[] { } })
						.ContinueWith(t =>
						{
							var aex = t.Exception;
							if (aex != null)
								LogDAO.Write("ScheduleDAO.SeatClientForAppointment", "BLUE", aex, EventLogEntryType.Error, "MessageHub.Invoke SeatClientForAppointment failed (internal)");
						});
					}
				catch (Exception exx)
					{
					LogDAO.Write("ScheduleDAO.SeatClientForAppointment", "BLUE", null, EventLogEntryType.Error, "MessageHub.Invoke SeatClientForAppointment failed(outer).");
					}
				}

			return ret;
			}

		/// <summary>
		/// Runs the AppointmentSetSeated procedure locally, or 's.smm' on a network client, for a
		/// client and an appointment. Locally it returns true only when the procedure reports at
		/// least one affected row.
		/// </summary>
		public static bool SeatingMasterMethod(int iClientId, int iAppointmentId, out Exception iErr)
			{
			iErr = null;
			bool ret = false;

			if (AppSettings.IsNetwork && !AppSettings.IsServer)
				{
				SocketException soex = null;

				string send = "<r C='s.smm' o='" + iClientId.ToString() + "," + iAppointmentId.ToString() + "' />";
				string sres = VSocket.VSocketRef.SocketSend(send, ref iErr, ref soex);
				if (soex == null && iErr == null)
					ret = (sres == "1");
				}
			else
				{
				//only patient or appointment id (-1 for none)

				SqlConnection cn = ConnectionManager.SqlConnect();
				SqlCommand cmd = new SqlCommand("AppointmentSetSeated", cn);
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.Parameters.Add("@client_id", SqlDbType.Int);
				cmd.Parameters.Add("@app_id", SqlDbType.Int);
				cmd.Parameters["@client_id"].Value = iClientId;
				cmd.Parameters["@app_id"].Value = iAppointmentId;

				try
					{
					// ExecuteNonQuery returns the affected-row count, and returns -1 when the
					// procedure has row counting turned off, which also yields false.
					if (cmd.ExecuteNonQuery() > 0)
						ret = true;
					}
				catch (Exception ex)
					{
					iErr = ex;
					}
				finally
					{
					if (cmd != null) cmd.Dispose();
					if (cn != null)
						{
						cn.Close();
						cn.Dispose();
						}
					}
				}
			return ret;
			}

		#region Appointment
		/// <summary>
		/// Convenience overload: no notes to append and last calendar id -1.
		/// </summary>
		public static Appointment AppointmentSave(Appointment iAppointment, out Exception ioErr)
			{
			return AppointmentSave (iAppointment, "", -1, out ioErr);
			}

		/// <summary>
		/// Adds notes to append, with last calendar id -1.
		/// </summary>
		public static Appointment AppointmentSave(Appointment iAppointment, string iNotesToBeAppended, out Exception ioErr)
			{
			return AppointmentSave(iAppointment, iNotesToBeAppended, -1, out ioErr);
			}

		/// <summary>
		/// Packs the three arguments into the object[] form shared by client and server.
		/// </summary>
		public static Appointment AppointmentSave(Appointment iAppointment, string iNotesToBeAppended, int iLastCalId, out Exception ioErr)
			{
			return AppointmentSave (new object[] { iAppointment, iNotesToBeAppended, iLastCalId }, out ioErr);
			}

		/// <summary>
		/// Saves an appointment from iArgs = {appointment, notes to append, last calendar id}. A
		/// network client posts the array as JSON and, for a reply with a positive id, sends
		/// CalendarChange over the hub. Locally it runs the save procedure, re-reads the
		/// appointment, may book a linked next appointment and appends notes. Returns a default
		/// Appointment when nothing could be read back.
		/// </summary>
		public static Appointment AppointmentSave (object[] iArgs, out Exception ioErr)
			{
			ioErr = null;
			Appointment appointment = new Appointment();

			if (AppSettings.IsNetwork && !AppSettings.IsServer)
				{
				// GetCaller is given this method's own name, so the web request is named after
				// AppointmentSave; the arguments go as one JSON array.
				string args = JsonConvert.SerializeObject (iArgs);
				args =  GenericWebApi.SendWebApiRequest ("DAO", GenericWebApi.GetCaller (MethodBase.GetCurrentMethod().Name), args, MethodType.Post, out ioErr);
				if (ioErr == null && !string.IsNullOrWhiteSpace (args))
					{
					// A non-blank reply is parsed as the saved appointment, and its id decides
					// below whether the hub is told.
					appointment = JsonConvert.DeserializeObject<Appointment> (args);

					if (appointment != null && appointment.Id > 0)
						{
						if (MessagesHub != null)
							{
							try
								{
								// iArgs[2] is the previous calendar id. The int[] slot carries
								// organization, office, the new calendar id and that previous id,
								// with the literal 4 in its place when it is below 0.
								int lastCalId = Convert.ToInt32(iArgs[2]);
								MessagesHub.Invoke("CalendarChange", new object[] { new int[] { AppSettings.Terminal.OrganizationId, 
									AppSettings.Terminal.OfficeId, appointment.CalendarId, lastCalId > -1 ? lastCalId : 4 }, 
									new string[] { }, new object[] { }, new object[] { } }).ContinueWith(t => {
									var ex = t.Exception;
									if (ex != null)
									LogDAO.Write("ScheduleDAO.AppointmentSave", "BLUE", ex, EventLogEntryType.Error, "MessageHub.Invoke CalendarChange failed (internal)");
									});
								}
							catch (Exception exx)
								{
								LogDAO.Write("VMain.SetUser", "BLUE", exx, EventLogEntryType.Error, "MessageHub.Invoke JoinUser failed(outer).");
								}
							}
						}
					}
				}
			else
				{
				// On the server the appointment arrives as a JObject parsed from the request JSON,
				// and a local caller passes the Appointment itself; both forms are accepted.
				if (iArgs[0] is JObject) appointment = JsonConvert.DeserializeObject<Appointment>(iArgs[0].ToString());
				else appointment = (Appointment)iArgs[0];
				string iNotesToBeAppended = Convert.ToString (iArgs [1]);

				SqlConnection cn = ConnectionManager.SqlConnect();
				SqlCommand cmd = new SqlCommand("AppointmentSave_211119", cn);
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.Parameters.Add("@office_id", SqlDbType.Int).Value = appointment.OfficeId;
				cmd.Parameters.Add("@client_id", SqlDbType.Int).Value = appointment.ClientId;
				cmd.Parameters.Add("@appFrom", SqlDbType.DateTime).Value = appointment.AppFrom;
				cmd.Parameters.Add("@appTo", SqlDbType.DateTime).Value = appointment.AppTo;
				cmd.Parameters.Add("@reason", SqlDbType.NVarChar).Value = appointment.Reason;
				cmd.Parameters.Add("@detail", SqlDbType.NText).Value = appointment.Detail;
				cmd.Parameters.Add("@forcast", SqlDbType.Money).Value = appointment.Forcast;
				cmd.Parameters.Add("@alertMinPrior", SqlDbType.Int).Value = appointment.AlertMinPrior;
				cmd.Parameters.Add("@status", SqlDbType.Int).Value = (short)appointment.Status;
				cmd.Parameters.Add("@options", SqlDbType.NVarChar).Value = appointment.Options;
				// The History property is what goes into @notes; appended notes are handled
				// separately after the save.
				cmd.Parameters.Add("@notes", SqlDbType.NText).Value = appointment.History;
				cmd.Parameters.Add("@followup", SqlDbType.Int).Value = appointment.FollowUpId;
				cmd.Parameters.Add("@isConfirmed", SqlDbType.Bit).Value = (appointment.IsConfirmed ? 1 : 0);
				cmd.Parameters.Add("@cal_id", SqlDbType.Int).Value = appointment.CalendarId;
				cmd.Parameters.Add("@placedBy_id", SqlDbType.Int).Value = appointment.AppPlacedByUserId;
				cmd.Parameters.Add("@user_id", SqlDbType.Int).Value = appointment.ProviderId;
				cmd.Parameters.Add("@drCompleted", SqlDbType.Int).Value = (short)appointment.DrNotesCompleted;
				cmd.Parameters.Add("@whyCancel", SqlDbType.NVarChar).Value = appointment.CancelReasonDbString;
				cmd.Parameters.Add("@iseConsult", SqlDbType.Bit).Value = (appointment.IseConsult ? 1 : 0);
				cmd.Parameters.Add("@treatTyp", SqlDbType.NVarChar).Value = appointment.TreatmentType;
				cmd.Parameters.Add("@id", SqlDbType.Int);
				cmd.Parameters["@id"].Direction = ParameterDirection.InputOutput;
				cmd.Parameters["@id"].Value = appointment.Id;
				try
					{
					cmd.ExecuteNonQuery();
					// The in/out @id supplies the stored id, which the re-read below depends on.
					appointment.Id = Convert.ToInt32(cmd.Parameters["@id"].Value);

					// Re-reading through AppointmentGetById replaces the local object with the
					// stored row plus the provider, placed-by and history names. It also sets
					// ioErr to the outcome of that read.
					appointment = AppointmentGetById(appointment.Id, appointment.OfficeId, out ioErr);

					// A FollowUpId below -1 on a confirmed appointment holds a next-appointment id
					// negated. Example: FollowUpId -57 loads next appointment 57; when its AppId
					// is below 2 it is marked Booked, linked to this appointment and to the user
					// who placed it, and saved through NextAppointmentBook. Errors from these two
					// calls go to exx and leave ioErr untouched.
					if (appointment.FollowUpId < -1 && appointment.Status == AppStatusType.Confirmed)
						{
						Exception exx;
						NextAppointment nextApp = NextAppointmentGetById(-1 * appointment.FollowUpId, out exx);
						if (nextApp.AppId < 2)
							{
							nextApp.BookedByUserId = appointment.AppPlacedByUserId;
							nextApp.AppId = appointment.Id;
							nextApp.Status = StatusType.Booked;
							NextAppointmentBook(nextApp, out exx);
							}
						}
					}
				catch (Exception ex)
					{
					ioErr = ex;
					}
				finally
					{
					if (cmd != null) cmd.Dispose();
					if (cn != null)
						{
						cn.Close();
						cn.Dispose();
						}
					}

				// Notes are appended only after an error-free save. A successful append triggers
				// one more read, so the returned object includes the new text.
				if (ioErr == null && !string.IsNullOrWhiteSpace(iNotesToBeAppended))
					{
					if (AppointmentUpdateNote (appointment.Id, iNotesToBeAppended, out ioErr))
						{
						appointment = AppointmentGetById(appointment.Id, appointment.OfficeId, out ioErr);
						}
					}
				}

			return appointment;
			}

		/// <summary>
		/// Wraps the id and office id in the shared object[] form.
		/// </summary>
		public static Appointment AppointmentGetById (int iAppointmentId, int iOfficeId, out Exception iErr)
			{
			return AppointmentGetById(new object[] { iAppointmentId, iOfficeId }, out iErr);
			}
			
		/// <summary>
		/// Loads one appointment by id and office. Network clients fetch it as JSON. Locally the
		/// AppointmentGetById procedure runs and the row is completed with display names from
		/// UserDAO. With no matching row a default Appointment is returned.
		/// </summary>
		public static Appointment AppointmentGetById (object[] iArgs, out Exception iErr)
			{
			iErr = null;
			Appointment appointment = new Appointment ();

			if (AppSettings.IsNetwork && !AppSettings.IsServer)
				{
				string args = JsonConvert.SerializeObject (iArgs);
				args =  GenericWebApi.SendWebApiRequest ("DAO", GenericWebApi.GetCaller (MethodBase.GetCurrentMethod().Name), args, MethodType.Get, out iErr);
				// A blank reply leaves the default Appointment and no error.
				if (iErr == null && !string.IsNullOrWhiteSpace (args))
					appointment = JsonConvert.DeserializeObject<Appointment> (args);
				}
			else
				{
				int appId = Convert.ToInt32(iArgs[0]);
				int iOfficeId = Convert.ToInt32(iArgs[1]);
				SqlConnection cn = ConnectionManager.SqlConnect();
				SqlCommand cmd = new SqlCommand("AppointmentGetById", cn);
				cmd.CommandType = CommandType.StoredProcedure;
				SqlDataReader dr = null;
				cmd.Parameters.Add("@app_id", SqlDbType.Int).Value = appId;
				cmd.Parameters.Add("@off_id", SqlDbType.Int).Value = iOfficeId;
				// Ramz.spRamz goes to the procedure as @ramz, as in the other appointment queries
				// in this class.
				cmd.Parameters.Add("@ramz", SqlDbType.NVarChar).Value = Ramz.spRamz;
				try
					{
					dr = cmd.ExecuteReader();
					if (dr.HasRows)
						{
						dr.Read();
						appointment = new Appointment(dr);

						// Ids of 0 or below skip the lookup and leave the name as the row
						// constructor set it.
						if (appointment.ProviderId > 0)
							appointment.ProviderFullName = BLUE.DB.Generic.UserDAO.GetUsersNameById(appointment.ProviderId, out iErr);
						if (appointment.AppPlacedByUserId > 0)
							appointment.AppPlacedByFullName = BLUE.DB.Generic.UserDAO.GetUsersNameById(appointment.AppPlacedByUserId, out iErr);

						// Names are cached by user id for this call only. A history with entries
						// by users 5, 5 and 9 therefore costs two lookups instead of three.
						Dictionary<int, string> userNames = new Dictionary<int, string>();
						foreach (Appointment.AppHistoryItem ahi in appointment.AppHistoryItems)
							{
							if (userNames.ContainsKey(ahi.ModifiedById))
								ahi.ModifiedByName = userNames[ahi.ModifiedById];
							else
								{
								// iErr keeps only the latest lookup's error, and whatever name
								// that lookup returned is still stored and cached.
								ahi.ModifiedByName = BLUE.DB.Generic.UserDAO.GetUsersNameById(ahi.ModifiedById, out iErr);
								userNames.Add(ahi.ModifiedById, ahi.ModifiedByName);
								}
							}
						}
					}
				catch (Exception ex)
					{
					iErr = ex;
					}
				finally
					{
					if (dr != null)
						{
						dr.Close();
						dr.Dispose();
						}
					if (cmd != null) cmd.Dispose();
					if (cn != null)
						{
						cn.Close();
						cn.Dispose();
						}
					}
				}
			return appointment;
			}

		/// <summary>
		/// This overload passes -1 as the row limit.
		/// </summary>
		public static List<Appointment> AppointmentsGetBy (int iOrgId, int iOfficeId, int iClientId, AppStatusType iAppStatus, DateTime iFrom, DateTime iTo, out Exception ioErr)
			{
			return AppointmentsGetBy(iOrgId, iOfficeId, iClientId, iAppStatus, iFrom, iTo, -1, out ioErr);
			}

		/// <summary>
		/// DateTimes become ticks so they survive JSON; the object[] overload rebuilds them with
		/// new DateTime(ticks).
		/// </summary>
		public static List<Appointment> AppointmentsGetBy (int iOrgId, int iOfficeId, int iClientId, AppStatusType iAppStatus, DateTime iFrom, DateTime iTo, int iHowMany, out Exception iErr)
			{
			return AppointmentsGetBy (new object[] { iOrgId, iOfficeId, iClientId, iAppStatus, iFrom.Ticks, iTo.Ticks, iHowMany } , out iErr);
			}

		/// <summary>
		/// Lists appointments through AppointmentGetBy_140807 using iArgs = {organization, office,
		/// client, status, from ticks, to ticks, how many}. Results come back in the procedure's
		/// order, and an error keeps any rows read before it.
		/// </summary>
		public static List<Appointment> AppointmentsGetBy (object[] iArgs, out Exception iErr)
			{
			iErr = null;
			List<Appointment> appointments = new List<Appointment> ();

			if (AppSettings.IsNetwork && !AppSettings.IsServer)
				{
				string args = JsonConvert.SerializeObject (iArgs);
				args =  GenericWebApi.SendWebApiRequest ("DAO", GenericWebApi.GetCaller (MethodBase.GetCurrentMethod().Name), args, MethodType.Get, out iErr);
				if (iErr == null && !string.IsNullOrWhiteSpace (args))
					appointments = JsonConvert.DeserializeObject<List<Appointment>> (args);
				}
			else
				{
				int iOrgId = Convert.ToInt32(iArgs[0]);
				int iOfficeId = Convert.ToInt32(iArgs[1]);
				int iClientId = Convert.ToInt32(iArgs[2]);
				// Convert.ToInt16 accepts both the enum a local caller passes and the number that
				// JSON delivers on the server, so the status survives either route.
				AppStatusType iAppStatus = (AppStatusType)Convert.ToInt16(iArgs[3]);
				DateTime iFrom = new DateTime(Convert.ToInt64(iArgs[4]));
				DateTime iTo = new DateTime(Convert.ToInt64(iArgs[5]));
				int iHowMany = Convert.ToInt32(iArgs[6]);
				SqlConnection cn = ConnectionManager.SqlConnect();
				SqlCommand cmd = new SqlCommand("AppointmentGetBy_140807", cn);
				cmd.CommandType = CommandType.StoredProcedure;
				SqlDataReader dr = null;
				cmd.Parameters.Add("@org_id", SqlDbType.Int).Value = iOrgId;
				cmd.Parameters.Add("@off_id", SqlDbType.Int).Value = iOfficeId;
				cmd.Parameters.Add("@client_id", SqlDbType.Int).Value = iClientId;
				cmd.Parameters.Add("@status", SqlDbType.Int).Value = (short)iAppStatus;
				cmd.Parameters.Add("@tfrom", SqlDbType.DateTime).Value = iFrom;
				cmd.Parameters.Add("@tto", SqlDbType.DateTime).Value = iTo;
				cmd.Parameters.Add("@ramz", SqlDbType.NVarChar).Value = Ramz.spRamz;
				cmd.Parameters.Add("@howmany", SqlDbType.Int).Value = iHowMany;
				try
					{
					dr = cmd.ExecuteReader();
					if (dr.HasRows)
						{
						while (dr.Read())
							{
							Appointment app = new Appointment(dr);
							appointments.Add(app);
							}
						}
					}
				catch (Exception ex)
					{
					iErr = ex;
					}
				finally
					{
					if (dr != null)
						{
						dr.Close();
						dr.Dispose();
						}
					if (cmd != null) cmd.Dispose();
					if (cn != null)
						{
						cn.Close();
						cn.Dispose();
						}
					}
				}
			return appointments;
			}

		/// <summary>
		/// Packs the filters plus a treatment type string into the shared object[] form.
		/// </summary>
		public static List<Appointment> AppointmentGetByTreatmentType (int iOrgId, int iOfficeId, int iClientId, AppStatusType iAppStatus, DateTime iFrom, DateTime iTo, string iTreatmentType, out Exception iErr)
			{
			return AppointmentGetByTreatmentType(new object[]{ iOrgId, iOfficeId, iClientId, iAppStatus, iFrom.Ticks, iTo.Ticks, iTreatmentType }, out iErr);
			}

		/// <summary>
		/// Same filters as AppointmentsGetBy, but slot 6 is a treatment type string instead of a
		/// row limit, and the AppointmentGetByTreatmentType procedure runs.
		/// </summary>
		public static List<Appointment> AppointmentGetByTreatmentType (object[] iArgs, out Exception iErr)
			{
			iErr = null;
			List<Appointment> appointments = new List<Appointment>();

			if (AppSettings.IsNetwork && !AppSettings.IsServer)
				{
				string args = JsonConvert.SerializeObject (iArgs);
				args =  GenericWebApi.SendWebApiRequest ("DAO", GenericWebApi.GetCaller (MethodBase.GetCurrentMethod().Name), args, MethodType.Get, out iErr);
				if (iErr == null && !string.IsNullOrWhiteSpace (args))
					appointments = JsonConvert.DeserializeObject<List<Appointment>> (args);
				}
			else
				{
				int iOrgId = Convert.ToInt32(iArgs[0]);
				int iOfficeId = Convert.ToInt32(iArgs[1]);
				int iClientId = Convert.ToInt32(iArgs[2]);
				AppStatusType iAppStatus = (AppStatusType)Convert.ToInt16(iArgs[3]);
				DateTime iFrom = new DateTime(Convert.ToInt64(iArgs[4]));
				DateTime iTo = new DateTime(Convert.ToInt64(iArgs[5]));
				string iTreatmentType = Convert.ToString(iArgs[6]);

				SqlConnection cn = ConnectionManager.SqlConnect();
				SqlCommand cmd = new SqlCommand("AppointmentGetByTreatmentType", cn);
				cmd.CommandType = CommandType.StoredProcedure;
				SqlDataReader dr = null;
				cmd.Parameters.Add("@org_id", SqlDbType.Int).Value = iOrgId;
				cmd.Parameters.Add("@off_id", SqlDbType.Int).Value = iOfficeId;
				cmd.Parameters.Add("@client_id", SqlDbType.Int).Value = iClientId;
				cmd.Parameters.Add("@status", SqlDbType.Int).Value = (short)iAppStatus;
				cmd.Parameters.Add("@tfrom", SqlDbType.DateTime).Value = iFrom;
				cmd.Parameters.Add("@tto", SqlDbType.DateTime).Value = iTo;
				cmd.Parameters.Add("@ramz", SqlDbType.NVarChar).Value = Ramz.spRamz;
				cmd.Parameters.Add("@treatTyp", SqlDbType.Int).Value = iTreatmentType;

				try
					{
					dr = cmd.ExecuteReader();
					if (dr.HasRows)
						{
						while (dr.Read())
							{
							Appointment app = new Appointment(dr);
							appointments.Add(app);
							}
						}
					}
				catch (Exception ex)
					{
					iErr = ex;
					}
				finally
					{
					if (dr != null)
						{
						dr.Close();
						dr.Dispose();
						}
					if (cmd != null) cmd.Dispose();
					if (cn != null)
						{
						cn.Close();
						cn.Dispose();
						}
					}
				}
			return appointments;
			}

		/// <summary>
		/// Packs office, user, client, status and the range as ticks; there is no organization
		/// filter.
		/// </summary>
		public static List<Appointment> AppointmentsGet (int iOfficeId, int iUserId, int iClientId, AppStatusType iAppStatus, DateTime iFrom, DateTime iTo, out Exception iErr)
			{
			return AppointmentsGet (new object[] { iOfficeId, iUserId, iClientId, iAppStatus, iFrom.Ticks, iTo.Ticks }, out iErr);
			}

		/// <summary>
		/// Lists appointments through the AppointmentGet procedure with iArgs = {office, user,
		/// client, status, from ticks, to ticks}.
		/// </summary>
		public static List<Appointment> AppointmentsGet (object[] iArgs, out Exception iErr)
			{
			iErr = null;
			List<Appointment> appointments = new List<Appointment> ();

			if (AppSettings.IsNetwork && !AppSettings.IsServer)
				{
				string args = JsonConvert.SerializeObject (iArgs);
				args =  GenericWebApi.SendWebApiRequest ("DAO", GenericWebApi.GetCaller (MethodBase.GetCurrentMethod().Name), args, MethodType.Get, out iErr);
				if (iErr == null && !string.IsNullOrWhiteSpace (args))
					appointments = JsonConvert.DeserializeObject<List<Appointment>> (args);
				}
			else
				{
				int iOfficeId = Convert.ToInt32(iArgs[0]);
				int iUserId = Convert.ToInt32(iArgs[1]);
				int iClientId = Convert.ToInt32(iArgs[2]);
				AppStatusType iAppStatus = (AppStatusType)Convert.ToInt16(iArgs[3]);
				DateTime iFrom = new DateTime(Convert.ToInt64(iArgs[4]));
				DateTime iTo = new DateTime(Convert.ToInt64(iArgs[5]));
				SqlConnection cn = ConnectionManager.SqlConnect();
				SqlCommand cmd = new SqlCommand("AppointmentGet", cn);
				cmd.CommandType = CommandType.StoredProcedure;
				SqlDataReader dr = null;
				cmd.Parameters.Add("@off_id", SqlDbType.Int).Value = iOfficeId;
				cmd.Parameters.Add("@user_id", SqlDbType.Int).Value = iUserId;
				cmd.Parameters.Add("@client_id", SqlDbType.Int).Value = iClientId;
				cmd.Parameters.Add("@status", SqlDbType.Int).Value = (short)iAppStatus;
				cmd.Parameters.Add("@tfrom", SqlDbType.DateTime).Value = iFrom;
				cmd.Parameters.Add("@tto", SqlDbType.DateTime).Value = iTo;
				cmd.Parameters.Add("@ramz", SqlDbType.NVarChar).Value = Ramz.spRamz;
				try
					{
					dr = cmd.ExecuteReader();
					if (dr.HasRows)
						{
						while (dr.Read())
							{
							Appointment app = new Appointment(dr);
							appointments.Add(app);
							}
						}
					}
				catch (Exception ex)
					{
					iErr = ex;
					}
				finally
					{
					if (dr != null)
						{
						dr.Close();
						dr.Dispose();
						}
					if (cmd != null) cmd.Dispose();
					if (cn != null)
						{
						cn.Close();
						cn.Dispose();
						}
					}
				}
			return appointments;
			}

		/// <summary>
		/// Returns up to iNum appointments from iFrom onward for the users listed in iUserIds,
		/// which goes to the procedure as one NVarChar string. It has no network branch, so it
		/// always needs a direct database connection.
		/// </summary>
		public static List<Appointment> AppointmentsGetNext (string iUserIds, DateTime iFrom, int iNum, out Exception iErr)
			{
			iErr = null;
			List<Appointment> appointments = new List<Appointment>();

			SqlConnection cn = ConnectionManager.SqlConnect();
			SqlCommand cmd = new SqlCommand("AppointmentGetNext", cn);
			cmd.CommandType = CommandType.StoredProcedure;
			SqlDataReader dr = null;
			cmd.Parameters.Add("@user_ids", SqlDbType.NVarChar).Value = iUserIds;
			cmd.Parameters.Add("@tfrom", SqlDbType.DateTime).Value = iFrom;
			cmd.Parameters.Add("@num", SqlDbType.Int).Value = iNum;
			cmd.Parameters.Add("@ramz", SqlDbType.NVarChar).Value = Ramz.spRamz;
			try
				{
				dr = cmd.ExecuteReader();
				if (dr.HasRows)
					{
					while (dr.Read())
						{
						Appointment app = new Appointment(dr);
						appointments.Add(app);
						}
					}
				}
			catch (Exception ex)
				{
				iErr = ex;
				}
			finally
				{
				if (dr != null)
					{
					dr.Close();
					dr.Dispose();
					}
				if (cmd != null) cmd.Dispose();
				if (cn != null)
					{
					cn.Close();
					cn.Dispose();
					}
				}
			return appointments;
			}

		public static List<Appointment> AppointmentsGetByCalendar (int iCalendarId, AppStatusType iAppStatus, DateTime iFrom, DateTime iTo, out Exception iErr)
			{
			// A from date before the year 1900 is raised to the first day of 1900.
			if (iFrom.Year < 1900) iFrom = new DateTime(1900, 1, 1);
			// DateTime.MaxValue becomes midnight of the last day of 9999, dropping its time part.
			// Both adjustments keep the values within the range of the SQL DateTime parameters.
			if (iTo == DateTime.MaxValue) iTo = new DateTime (9999, 12, 31);
			return AppointmentsGetByCalendar (new object[] { iCalendarId, iAppStatus, iFrom.Ticks, iTo.Ticks }, out iErr);
			}

		/// <summary>
		/// iArgs is {calendar id, status, from ticks, to ticks}; the rows come from
		/// AppointmentGetByCalendar_1.
		/// </summary>
		public static List<Appointment> AppointmentsGetByCalendar (object[] iArgs, out Exception iErr)
			{
			iErr = null;
			List<Appointment> appointments = new List<Appointment> ();

			if (AppSettings.IsNetwork && !AppSettings.IsServer)
				{
				string args = JsonConvert.SerializeObject (iArgs);
				args =  GenericWebApi.SendWebApiRequest ("DAO", GenericWebApi.GetCaller (MethodBase.GetCurrentMethod().Name), args, MethodType.Get, out iErr);
				if (iErr == null && !string.IsNullOrWhiteSpace (args))
					appointments = JsonConvert.DeserializeObject<List<Appointment>> (args);
				}
			else
				{
				int iCalendarId = Convert.ToInt32(iArgs[0]);
				AppStatusType iAppStatus = (AppStatusType)Convert.ToInt16(iArgs[1]);
				DateTime iFrom = new DateTime(Convert.ToInt64(iArgs[2]));
				DateTime iTo = new DateTime(Convert.ToInt64(iArgs[3]));
				SqlConnection cn = ConnectionManager.SqlConnect();
				SqlCommand cmd = new SqlCommand("AppointmentGetByCalendar_1", cn);
				cmd.CommandType = CommandType.StoredProcedure;
				SqlDataReader dr = null;
				cmd.Parameters.Add("@cal_id", SqlDbType.Int);
				cmd.Parameters.Add("@status", SqlDbType.Int);
				cmd.Parameters.Add("@tfrom", SqlDbType.DateTime);
				cmd.Parameters.Add("@tto", SqlDbType.DateTime);
				cmd.Parameters.Add("@ramz", SqlDbType.NVarChar);
				cmd.Parameters["@cal_id"].Value = iCalendarId;
				cmd.Parameters["@status"].Value = iAppStatus;
				cmd.Parameters["@tfrom"].Value = iFrom;
				cmd.Parameters["@tto"].Value = iTo;
				cmd.Parameters["@ramz"].Value = Ramz.spRamz;

				try
					{
					dr = cmd.ExecuteReader();
					if (dr.HasRows)
						{
						while (dr.Read())
							{
							Appointment app = new Appointment(dr);
							appointments.Add(app);
							}
						}
					}
				catch (Exception ex)
					{
					iErr = ex;
					}
				finally
					{
					if (dr != null)
						{
						dr.Close();
						dr.Dispose();
						}
					if (cmd != null) cmd.Dispose();
					if (cn != null)
						{
						cn.Close();
						cn.Dispose();
						}
					}
				}
			return appointments;
			}

		/// <summary>
		/// Changes an appointment's status and, depending on that status, one extra column. Locally
		/// Cancelled also writes whyCancel, DoctorNotesComplete also writes drCompleted from
		/// iSetDoctorNotesComplete, and any other status writes only status. Returns true when at
		/// least one row was updated locally, or when the network reply is "1".
		/// </summary>
		public static bool AppointmentChangeStatus (int iAppointmentId, AppStatusType iStatus, string iReasonForCancelFormatted, bool iSetDoctorNotesComplete, out Exception ioErr)
			{
			ioErr = null;
			bool ret = false;

			if (AppSettings.IsNetwork && !AppSettings.IsServer)
				{
				SocketException soex = null;

				// The cancel reason has its single quotes doubled and is HTML-encoded inside the
				// <f> element; the doctor-notes flag is sent whatever the status.
				string send = "<r C='ap.cs' o='" + iAppointmentId.ToString () + "," + 
				              ((short)iStatus) + "," + 
				              (iSetDoctorNotesComplete ? 1 : 0) + "'><f>" + HttpUtility.HtmlEncode(iReasonForCancelFormatted.Replace("'", "''")) + "</f></r>";
				string sres = VSocket.VSocketRef.SocketSend (send, ref ioErr, ref soex);
				if (soex == null && ioErr == null)
					ret = (sres == "1");
				}
			else
				{
				string sCmd;
				if (iStatus == AppStatusType.Cancelled)
					sCmd = "UPDATE Appointments SET status = " + ((short)iStatus).ToString () + ", whyCancel = @whyCancel WHERE id = " + iAppointmentId.ToString ();
				else if (iStatus == AppStatusType.DoctorNotesComplete)
					sCmd = "UPDATE Appointments SET status = " + ((short)iStatus).ToString () + ", drCompleted = " + (iSetDoctorNotesComplete ? 1 : 0) + " WHERE id = " + iAppointmentId.ToString ();
				else
					sCmd = "UPDATE Appointments SET status = " + ((short)iStatus).ToString () + " WHERE id = " + iAppointmentId.ToString ();

				SqlConnection cn = ConnectionManager.SqlConnect ();
				SqlCommand cmd = new SqlCommand (sCmd, cn);
				cmd.CommandType = CommandType.Text;
				// Only the Cancelled statement references @whyCancel, so the parameter is added
				// for that status alone; a null reason is stored as an empty string.
				if (iStatus == AppStatusType.Cancelled)
					cmd.Parameters.Add ("@whyCancel", SqlDbType.NVarChar).Value = iReasonForCancelFormatted ?? "";
				try
					{
					// Success needs an affected row, so an unknown id gives false without an
					// error.
					ret = cmd.ExecuteNonQuery () > 0;
					}
				catch (Exception ex)
					{
					ioErr = ex;
					}
				finally
					{
					if (cmd != null) cmd.Dispose ();
					if (cn != null)
						{
						cn.Close ();
						cn.Dispose ();
						}
					}
				}
			return ret;
			}

		/// <summary>
		/// Sets or clears isConfirmed. Locally true means the statement ran, even if no row has
		/// that id.
		/// </summary>
		public static bool AppointmentSetConfirm (int iAppointmentId, bool iIsConfirmed, out Exception iErr)
			{
			iErr = null;
			bool ret = false;

			if (AppSettings.IsNetwork && !AppSettings.IsServer)
				{
				SocketException soex = null;

				string send = "<r C='ap.sc' o='" + iAppointmentId.ToString () + "," + (iIsConfirmed ? 1 : 0) + "' />";
				string sres = VSocket.VSocketRef.SocketSend (send, ref iErr, ref soex);
				if (soex == null && iErr == null)
					ret = (sres == "1");
				}
			else
				{
				SqlConnection cn = ConnectionManager.SqlConnect ();
				// The flag becomes the literal 1 or 0 in the statement text.
				SqlCommand cmd = new SqlCommand ("UPDATE Appointments SET isConfirmed = " + (iIsConfirmed ? "1" : "0") + " WHERE id = " + iAppointmentId.ToString (), cn);
				cmd.CommandType = CommandType.Text;
				try
					{
					cmd.ExecuteNonQuery ();
					ret = true;
					}
				catch (Exception ex)
					{
					iErr = ex;
					}
				finally
					{
					if (cmd != null) cmd.Dispose ();
					if (cn != null)
						{
						cn.Close ();
						cn.Dispose ();
						}
					}
				}
			return ret;
			}


		/// <summary>
		/// Sets or clears isPreConfirmed in the same way as AppointmentSetConfirm, with 'ap.spc' on
		/// network clients.
		/// </summary>
		public static bool AppointmentSetPreConfirm (int iAppointmentId, bool iIsPreConfirmed, out Exception ioErr)
			{
			ioErr = null;
			bool ret = false;

			if (AppSettings.IsNetwork && !AppSettings.IsServer)
				{
				SocketException soex = null;

				string send = "<r C='ap.spc' o='" + iAppointmentId.ToString () + "," + (iIsPreConfirmed ? 1 : 0) + "' />";
				string sres = VSocket.VSocketRef.SocketSend (send, ref ioErr, ref soex);
				if (soex == null && ioErr == null)
					ret = (sres == "1");
				}
			else
				{
				SqlConnection cn = ConnectionManager.SqlConnect ();
				SqlCommand cmd = new SqlCommand ("UPDATE Appointments SET isPreConfirmed = " + (iIsPreConfirmed ? "1" : "0") + " WHERE id = " + iAppointmentId.ToString (), cn);
				cmd.CommandType = CommandType.Text;
				try
					{
					cmd.ExecuteNonQuery ();
					ret = true;
					}
				catch (Exception ex)
					{
					ioErr = ex;
					}
				finally
					{
					if (cmd != null) cmd.Dispose ();
					if (cn != null)
						{
						cn.Close ();
						cn.Dispose ();
						}
					}
				}
			return ret;
			}


		/// <summary>
		/// Wraps the id and flag in the shared object[] form.
		/// </summary>
		public static bool AppointmentSeteConsult (int iAppointmentId, bool iIseConsult, out Exception iErr)
			{
			return AppointmentSeteConsult(new object[] { iAppointmentId, iIseConsult }, out iErr);
			}
  
		/// <summary>
		/// Sets or clears iseConsult. Network clients post {id, flag} as JSON and read back a JSON
		/// boolean.
		/// </summary>
		public static bool AppointmentSeteConsult (object[] iArgs, out Exception iErr)
			{
			iErr = null;
			bool ret = false;

			if (AppSettings.IsNetwork && !AppSettings.IsServer)
				{
				string args = JsonConvert.SerializeObject (iArgs);
				args =  GenericWebApi.SendWebApiRequest ("DAO", GenericWebApi.GetCaller (MethodBase.GetCurrentMethod().Name), args, MethodType.Post, out iErr);
				// A blank reply or an error leaves the result false.
				if (iErr == null && !string.IsNullOrWhiteSpace (args))
					ret = JsonConvert.DeserializeObject<bool> (args);
				}
			else
				{
				int iAppointmentId = Convert.ToInt32(iArgs[0]);
				bool iIseConsult = Convert.ToBoolean(iArgs[1]);
				SqlConnection cn = ConnectionManager.SqlConnect();
				SqlCommand cmd = new SqlCommand("UPDATE Appointments SET iseConsult = " + (iIseConsult ? "1" : "0") + " WHERE id = " + iAppointmentId.ToString(), cn);
				cmd.CommandType = CommandType.Text;
				try
					{
					cmd.ExecuteNonQuery();
					ret = true;
					}
				catch (Exception ex)
					{
					iErr = ex;
					}
				finally
					{
					if (cmd != null) cmd.Dispose();
					if (cn != null)
						{
						cn.Close();
						cn.Dispose();
						}
					}
				}
			return ret;
			}

		/// <summary>
		/// Records when automatic reminder messages were sent, through the
		/// AppointmentSetAutoReminderTimes procedure. Locally true needs an affected row.
		/// </summary>
		public static bool AppointmentSetAutoReminderTimes (int iAppointmentId, DateTime iTimeAutoPreConfirmSent, DateTime iTimeAutoConfirmSent, out Exception ioErr)
			{
			ioErr = null;
			bool ret = false;

			// Times earlier than the first day of 2000 are raised to that floor before either path
			// runs.
			DateTime dateIntMin = new DateTime (2000, 1, 1);
			if (iTimeAutoPreConfirmSent < dateIntMin) iTimeAutoPreConfirmSent = dateIntMin;
			if (iTimeAutoConfirmSent < dateIntMin) iTimeAutoConfirmSent = dateIntMin;

			if (AppSettings.IsNetwork && !AppSettings.IsServer)
				{
				// Network clients have no remote call for this operation; they get false with no
				// error and nothing is sent.
				ret = false;
				}
			else
				{
				SqlConnection cn = ConnectionManager.SqlConnect ();
				SqlCommand cmd = new SqlCommand ("AppointmentSetAutoReminderTimes", cn);
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.Parameters.Add ("@id", SqlDbType.Int);
				cmd.Parameters.Add ("@tPreSent", SqlDbType.DateTime);
				cmd.Parameters.Add ("@tConfSent", SqlDbType.DateTime);
				cmd.Parameters ["@id"].Value = iAppointmentId;
				cmd.Parameters ["@tPreSent"].Value = iTimeAutoPreConfirmSent;
				cmd.Parameters ["@tConfSent"].Value = iTimeAutoConfirmSent;
				try
					{
					ret = cmd.ExecuteNonQuery () > 0;
					}
				catch (Exception ex)
					{
					ioErr = ex;
					}
				finally
					{
					if (cmd != null) cmd.Dispose ();
					if (cn != null)
						{
						cn.Close ();
						cn.Dispose ();
						}
					}
				}
			return ret;
			}

		/// <summary>
		/// Raises a time earlier than the first day of 2000 to that floor, then sends it as ticks.
		/// </summary>
		public static bool AppointmentSetQuestionnaireTimes (int iAppointmentId, DateTime iTimeQuestionnaireSent, out Exception iErr)
			{
			DateTime dateIntMin = new DateTime (2000, 1, 1);
			if (iTimeQuestionnaireSent < dateIntMin) iTimeQuestionnaireSent = dateIntMin;
			return AppointmentSetQuestionnaireTimes(new object[]{ iAppointmentId, iTimeQuestionnaireSent.Ticks}, out iErr);
			}

		/// <summary>
		/// Records the questionnaire time through AppointmentSetQuestionnaireTimes with iArgs =
		/// {appointment id, time in ticks}; locally true needs an affected row.
		/// </summary>
		public static bool AppointmentSetQuestionnaireTimes(object[] iArgs, out Exception iErr)
			{	//iTimeQuestionnaireSent --> should not be DateTime.MinValue
			iErr = null;
			bool ret = false;

			if (AppSettings.IsNetwork && !AppSettings.IsServer)
				{
				string args = JsonConvert.SerializeObject (iArgs);
				args =  GenericWebApi.SendWebApiRequest ("DAO", GenericWebApi.GetCaller (MethodBase.GetCurrentMethod().Name), args, MethodType.Post, out iErr);
				if (iErr == null && !string.IsNullOrWhiteSpace (args))
					ret = JsonConvert.DeserializeObject<bool> (args);
				}
			else
				{
				int iAppointmentId = Convert.ToInt32(iArgs[0]);
				DateTime iTimeQuestionnaireSent = new DateTime(Convert.ToInt64(iArgs[1]));

				SqlConnection cn = ConnectionManager.SqlConnect();
				SqlCommand cmd = new SqlCommand("AppointmentSetQuestionnaireTimes", cn);
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.Parameters.Add("@id", SqlDbType.Int);
				cmd.Parameters.Add("@tQuestionnaire", SqlDbType.DateTime);
				cmd.Parameters["@id"].Value = iAppointmentId;
				cmd.Parameters["@tQuestionnaire"].Value = iTimeQuestionnaireSent;
				try
					{
					ret = cmd.ExecuteNonQuery() > 0;
					}
				catch (Exception ex)
					{
					iErr = ex;
					}
				finally
					{
					if (cmd != null) cmd.Dispose();
					if (cn != null)
						{
						cn.Close();
						cn.Dispose();
						}
					}
				}
			return ret;
			}

		/// <summary>
		/// Wraps the id and the QuestionStatus value in the shared object[] form.
		/// </summary>
		public static bool AppointmentSetQuestionType(int iAppointmentId, QuestionStatus iQuestionType, out Exception iErr)
			{
			return AppointmentSetQuestionType(new object[]{ iAppointmentId, iQuestionType }, out iErr);
			}

		public static bool AppointmentSetQuestionType(object[] iArgs, out Exception iErr)
			{
			iErr = null;
			bool ret = false;

			if (AppSettings.IsNetwork && !AppSettings.IsServer)
				{
				string args = JsonConvert.SerializeObject (iArgs);
				args =  GenericWebApi.SendWebApiRequest ("DAO", GenericWebApi.GetCaller (MethodBase.GetCurrentMethod().Name), args, MethodType.Post, out iErr);
				if (iErr == null && !string.IsNullOrWhiteSpace (args))
					ret = JsonConvert.DeserializeObject<bool> (args);
				}
			else
				{
				int iAppointmentId = Convert.ToInt32(iArgs[0]);
				// Convert.ToInt32 turns the enum from a local caller, or the JSON number on the
				// server, into the integer written into question_typ.
				int iQuestionType = Convert.ToInt32(iArgs[1]);

				SqlConnection cn = ConnectionManager.SqlConnect();
				SqlCommand cmd = new SqlCommand("UPDATE Appointments SET question_typ = " + iQuestionType.ToString() + " WHERE id = " + iAppointmentId.ToString(), cn);
				cmd.CommandType = CommandType.Text;
				try
					{
					cmd.ExecuteNonQuery();
					ret = true;
					}
				catch (Exception ex)
					{
					iErr = ex;
					}
				finally
					{
					if (cmd != null) cmd.Dispose();
					if (cn != null)
						{
						cn.Close();
						cn.Dispose();
						}
					}
				}
			return ret;
			}


		/// <summary>
		/// Moves an appointment to new start and end times. Locally true means the procedure ran;
		/// affected rows are not checked.
		/// </summary>
		public static bool AppointmentChangeTimes (int iAppointmentId, DateTime iFrom, DateTime iTo, out Exception iErr)
			{
			iErr = null;
			bool ret = false;

			if (AppSettings.IsNetwork && !AppSettings.IsServer)
				{
				SocketException soex = null;

				string send = "<r C='ap.ct' o='" + iAppointmentId.ToString () + "," + iFrom.Ticks + "," + iTo.Ticks + "' />";
				string sres = VSocket.VSocketRef.SocketSend (send, ref iErr, ref soex);
				if (soex == null && iErr == null)
					ret = (sres == "1");
				}
			else
				{
				SqlConnection cn = ConnectionManager.SqlConnect ();
				SqlCommand cmd = new SqlCommand ("AppointmentChangeTimes", cn);
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.Parameters.Add ("@id", SqlDbType.Int);
				cmd.Parameters.Add ("@tfrom", SqlDbType.DateTime);
				cmd.Parameters.Add ("@tto", SqlDbType.DateTime);
				cmd.Parameters ["@id"].Value = iAppointmentId;
				cmd.Parameters ["@tfrom"].Value = iFrom;
				cmd.Parameters ["@tto"].Value = iTo;
				try
					{
					cmd.ExecuteNonQuery ();
					ret = true;
					}
				catch (Exception ex)
					{
					iErr = ex;
					}
				finally
					{
					if (cmd != null) cmd.Dispose ();
					if (cn != null)
						{
						cn.Close ();
						cn.Dispose ();
						}
					}
				}
			return ret;
			}

		//add more and more text
		public static bool AppointmentUpdateNote (int iAppointmentId, string iNote, out Exception iErr)
			{
			// Appends iNote to the stored notes instead of replacing them. Network clients send
			// the note HTML-encoded inside <f> with 'ap.un'; locally the text goes in as a
			// parameter.
			iErr = null;
			bool ret = false;
			if (AppSettings.IsNetwork && !AppSettings.IsServer)
				{
				SocketException soex = null;
				StringBuilder send = new StringBuilder ();

				send.Append ("<r C='ap.un' o='" + iAppointmentId.ToString () + "'>");
				send.Append ("<f>" + HttpUtility.HtmlEncode(iNote) + "</f>");
				send.Append ("</r>");
				string sres = VSocket.VSocketRef.SocketSend (send.ToString (), ref iErr, ref soex);
				if (soex == null && iErr == null)
					ret = (sres == "1");
				}
			else
				{
				SqlConnection cn = ConnectionManager.SqlConnect ();
				// The stored value is converted to NVARCHAR(MAX) before + joins the new note at
				// its end. The -1 size given to @note makes it NVARCHAR(MAX), so long notes are
				// not cut to a default length.
				string update = "UPDATE Appointments SET notes = CONVERT(NVARCHAR(MAX), notes) + @note WHERE id = @id";
				SqlCommand cmd = new SqlCommand (update, cn);
				cmd.CommandType = CommandType.Text;
				cmd.Parameters.Add ("@note", SqlDbType.NVarChar, -1).Value = iNote;
				cmd.Parameters.Add ("@id", SqlDbType.Int).Value = iAppointmentId;
				try
					{
					cmd.ExecuteNonQuery ();
					ret = true;
					}
				catch (Exception ex)
					{
					iErr = ex;
					}
				finally
					{
					if (cmd != null) cmd.Dispose ();
					if (cn != null)
						{
						cn.Close ();
						cn.Dispose ();
						}
					}
				}
			return ret;
			}
		#endregion Appointment

		#region Calendar
		/// <summary>
		/// Packs the calendar and the two save flags into the shared object[] form.
		/// </summary>
		public static Calendar CalendarSave (Calendar iCalendar, bool iSaveSchedules, bool iSaveApps, out Exception iErr)
			{
			return CalendarSave (new object[] { iCalendar, iSaveSchedules, iSaveApps }, out iErr);
			}

		/// <summary>
		/// Saves a calendar through the CalendarSave procedure and copies the resulting id back.
		/// With iSaveSchedules or iSaveApps set, each child schedule or appointment is then pointed
		/// at that id and saved, and the list entry is replaced with the saved object. Network
		/// clients post JSON and then send ScheduleChange over the hub.
		/// </summary>
		public static Calendar CalendarSave (object[] iArgs, out Exception iErr)
			{
			iErr = null;
			Calendar calendar = new Calendar();

			if (AppSettings.IsNetwork && !AppSettings.IsServer)
				{
				string args = JsonConvert.SerializeObject (iArgs);
				args =  GenericWebApi.SendWebApiRequest ("DAO", GenericWebApi.GetCaller (MethodBase.GetCurrentMethod().Name), args, MethodType.Post, out iErr);
				if (iErr == null && !string.IsNullOrWhiteSpace (args))
					{
					calendar = JsonConvert.DeserializeObject<Calendar> (args);
					if (MessagesHub != null)
						{
						try
							{
							MessagesHub.Invoke("ScheduleChange", new object[] { new int[] { AppSettings.Terminal.OrganizationId, AppSettings.Terminal.OfficeId }, new string[] { }, new object[] { }, new object[] { } }).ContinueWith(t => {
								var ex = t.Exception;
								if (ex != null)
									LogDAO.Write("ScheduleDAO.ScheduleChange", "BLUE", ex, EventLogEntryType.Error, "MessageHub.Invoke ScheduleChange failed (internal)");
							});
							}
						catch (Exception exx)
							{
							LogDAO.Write("VMain.SetUser", "BLUE", null, EventLogEntryType.Error, "MessageHub.Invoke JoinUser failed(outer).");
							}
						}
					}
				}
			else
				{
				if (iArgs[0] is JObject) calendar = JsonConvert.DeserializeObject<Calendar>(iArgs[0].ToString());
				else calendar = (Calendar)iArgs[0];

				// Convert.ToBoolean accepts both the bool a local caller passes and the value that
				// JSON yields on the server.
				bool iSaveSchedules = Convert.ToBoolean (iArgs [1]);
				bool iSaveApps = Convert.ToBoolean (iArgs [2]);
				SqlConnection cn = ConnectionManager.SqlConnect ();
				SqlCommand cmd = new SqlCommand ("CalendarSave", cn);
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.Parameters.Add ("@off_id", SqlDbType.Int).Value = calendar.OfficeId;
				cmd.Parameters.Add ("@name", SqlDbType.NVarChar).Value = calendar.Name;
				cmd.Parameters.Add ("@provider_id", SqlDbType.Int).Value = calendar.ProviderId;
				cmd.Parameters.Add ("@provider_typ", SqlDbType.Int).Value = (short)calendar.ProviderType;
				cmd.Parameters.Add ("@typ", SqlDbType.Int).Value = (short)calendar.CalendarType;
				cmd.Parameters.Add ("@status", SqlDbType.Int).Value = (short)calendar.Status;
				cmd.Parameters.Add ("@do_show", SqlDbType.Bit).Value = calendar.DoShow;
				cmd.Parameters.Add ("@id", SqlDbType.Int).Value = calendar.Id;
				cmd.Parameters ["@id"].Direction = ParameterDirection.InputOutput;
				try
					{
					cmd.ExecuteNonQuery ();
					// The id is copied before the child saves so each child points at it,
					// including a calendar inserted by this call.
					calendar.Id = Convert.ToInt32 (cmd.Parameters ["@id"].Value);
					if (iSaveSchedules)
						{
						for (int sched = 0; sched < calendar.Schedules.Count; sched++)
							{
							calendar.Schedules [sched].CalendarId = calendar.Id;
							// Each child save writes iErr, so after the loops iErr reflects the
							// last child save rather than the first failure.
							calendar.Schedules [sched] = UserScheduleSave (calendar.Schedules [sched], out iErr);
							}
						}
					if (iSaveApps)
						{
						for (int app = 0; app < calendar.Appointments.Count; app++)
							{
							calendar.Appointments [app].CalendarId = calendar.Id;
							calendar.Appointments [app] = AppointmentSave (calendar.Appointments [app], out iErr);
							}
						}
					}
				catch (Exception ex)
					{
					iErr = ex;
					}
				finally
					{
					if (cmd != null) cmd.Dispose ();
					if (cn != null)
						{
						cn.Close ();
						cn.Dispose ();
						}
					}
				}
			return calendar;
			}

		/// <summary>
		/// Saves only the calendar row, without its schedules or appointments.
		/// </summary>
		public static Calendar CalendarSave(Calendar iCalendar, out Exception iErr)
			{
			return CalendarSave(iCalendar, false, false, out iErr);
			}

		/// <summary>
		/// Process-wide cache of calendars by id, used for names. Entries are never removed;
		/// UpdateCachedCalendarName can replace them.
		/// </summary>
		public static Dictionary<int, Calendar> CalendarNameDict = new Dictionary<int, Calendar>();
		/// <summary>
		/// Returns a calendar's name from the cache, loading it on first use with CalendarGet for
		/// the current office, DateTime.MinValue, AppStatusType.No and no schedules or
		/// appointments. If the loaded calendar's id differs from iCalId, a placeholder named
		/// "error loading calendar" is cached instead, and later calls return that placeholder
		/// without loading again.
		/// </summary>
		public static string GetCachedCalendarNameById(int iCalId)
			{
			if (CalendarNameDict.ContainsKey(iCalId))
			    return CalendarNameDict[iCalId].Name;
			else
				{
				Exception ex;
				Calendar cal = CalendarGet(iCalId, AppProperties.CurrentOffice.Id, DateTime.MinValue, AppStatusType.No, false, false, out ex);

				if (cal.Id == iCalId)
					{
					CalendarNameDict.Add(cal.Id, cal);
					CalendarNameDict[iCalId] = cal;
					return cal.Name;
					}
				else
					{
					CalendarNameDict.Add(iCalId, new Calendar() { Name = "error loading calendar" });
					return CalendarNameDict[iCalId].Name;
					}
				}
			}

		/// <summary>
		/// Adds or replaces the cache entry for iCal.Id, which also overwrites a cached
		/// placeholder.
		/// </summary>
		public static void UpdateCachedCalendarName (Calendar iCal)
			{
			if (CalendarNameDict.ContainsKey(iCal.Id))
				CalendarNameDict[iCal.Id] = iCal;
			else
				CalendarNameDict.Add(iCal.Id, iCal);
			}

		/// <summary>
		/// Packs the arguments into the shared object[] form; the date travels as ticks.
		/// </summary>
		public static Calendar CalendarGet (int iCalendarId, int iOfficeId, DateTime iDate, AppStatusType iAppStatus, bool iGetSchedules, bool iGetAppointments, out Exception iErr)
			{
			return CalendarGet(new object[] { iCalendarId, iOfficeId, iDate.Ticks, iAppStatus, iGetSchedules, iGetAppointments }, out iErr);
			}

		/// <summary>
		/// Loads one calendar by id and office. When asked, it also fills Schedules with active
		/// schedules for iDate and Appointments with the appointments in that day. Returns a
		/// default Calendar if no row matches.
		/// </summary>
		public static Calendar CalendarGet(object[] iArgs, out Exception iErr)
			{
			iErr = null;
			Calendar calendar = new Calendar();

			if (AppSettings.IsNetwork && !AppSettings.IsServer)
				{
				string args = JsonConvert.SerializeObject (iArgs);
				args =  GenericWebApi.SendWebApiRequest ("DAO", GenericWebApi.GetCaller (MethodBase.GetCurrentMethod().Name), args, MethodType.Get, out iErr);
				if (iErr == null && !string.IsNullOrWhiteSpace (args))
					calendar = JsonConvert.DeserializeObject<Calendar> (args);
				}
			else
				{
				int iCalendarId = Convert.ToInt32(iArgs[0]);
				int iOfficeId = Convert.ToInt32(iArgs[1]);
				// iArgs is {calendar id, office id, date ticks, appointment status, get schedules,
				// get appointments}.
				DateTime iDate = new DateTime(Convert.ToInt64(iArgs[2]));
				AppStatusType iAppStatus = (AppStatusType)Convert.ToInt16(iArgs[3]);
				bool iGetSchedules = Convert.ToBoolean(iArgs[4]);
				bool iGetAppointments = Convert.ToBoolean(iArgs[5]);
				SqlConnection cn = ConnectionManager.SqlConnect();
				// provider_full is built only where provider_typ is 1, as title id, first name and
				// last name joined by '|'; for other provider types the LEFT JOIN leaves it NULL.
				SqlCommand cmd = new SqlCommand("SELECT a.*, CONVERT(VARCHAR, b.tTitle_id) + '|' + b.firstName + '|' + b.lastName AS provider_full " +
					"FROM Calendars a " +
					"LEFT OUTER JOIN Users b ON a.provider_id = b.id AND a.provider_typ = 1 " +
					"WHERE a.id = " + iCalendarId + " AND a.off_id = " + iOfficeId, cn);
				cmd.CommandType = CommandType.Text;
				SqlDataReader dr = null;

				// The window is the whole calendar day of iDate. Example: an iDate at 14:30 gives
				// from 00:00 that day to 00:00 the next.
				DateTime dateFrom = iDate.Date;
				DateTime dateTo = iDate.Date.AddDays (1);	//plus one day

				try
					{
					dr = cmd.ExecuteReader ();
					if (dr.HasRows)
						{
						dr.Read ();
						calendar = new Calendar (dr);
						calendar.CurrentDate = dateFrom;

						// Each child load replaces iErr with its own outcome, so the last load
						// decides the error returned.
						if (iGetSchedules)
							calendar.Schedules = UserSchedulesGetByCalendar(iCalendarId, StatusType.Active, iDate, out iErr);
						if (iGetAppointments)
							calendar.Appointments = AppointmentsGetByCalendar(iCalendarId, iAppStatus, dateFrom, dateTo, out iErr);
						}
					}
				catch (Exception ex)
					{
					iErr = ex;
					}
				finally
					{
					if (dr != null)
						{
						dr.Close();
						dr.Dispose();
						}
					if (cmd != null) cmd.Dispose();
					if (cn != null)
						{
						cn.Close();
						cn.Dispose();
						}
					}
				}
			return calendar;
			}

		/// <summary>
		/// Collects calendars for every day from iFrom's date through iTo's date, one
		/// CalendarsGetFor call per day. Example: iFrom on a Monday at 15:00 and iTo on Wednesday
		/// at 08:00 give three calls, so a calendar can appear once per day with a different
		/// CurrentDate. An iTo dated before iFrom gives an empty list, and iErr holds only the last
		/// day's error.
		/// </summary>
		public static List<Calendar> CalendarsGetFor(int iOfficeId, DateTime iFrom, DateTime iTo, ProviderTypes iProviderType, int iProviderId, bool iWithSchedules, bool iWithApps, bool iGetSchedules, bool iGetApps, out Exception iErr)
			{
			List<Calendar> calendars = new List<Calendar>();
			DateTime dateFrom = iFrom.Date;
			DateTime dateTo = iTo.Date.AddDays(1);
			iErr = null;
			while (dateFrom < dateTo)
				{
				List<Calendar> someCals = CalendarsGetFor(iOfficeId, dateFrom, iProviderType, iProviderId, iWithSchedules, iWithApps, iGetSchedules, iGetApps, out iErr);
				// The remote path returns null when the reply deserializes to null; that day is
				// skipped.
				if (someCals != null)
					calendars.AddRange(someCals);
				dateFrom = dateFrom.AddDays(1);
				}
			return calendars;
			}

		public static List<Calendar> CalendarsGetFor(int iOfficeId, DateTime iDate, ProviderTypes iProviderType, int iProviderId, bool iWithSchedules, bool iWithApps, bool iGetSchedules, bool iGetApps, out Exception iErr)
			{
			return CalendarsGetFor(new object[] { iOfficeId, iDate.Ticks, iProviderType, iProviderId, iWithSchedules, iWithApps, iGetSchedules, iGetApps }, out iErr);
			}

		public static List<Calendar> CalendarsGetFor(object[] iArgs, out Exception iErr)
			{
			iErr = null;
			List<Calendar> calendars = new List<Calendar>();

			if (AppSettings.IsNetwork && !AppSettings.IsServer)
				{
				string args = JsonConvert.SerializeObject (iArgs);
				args =  GenericWebApi.SendWebApiRequest ("DAO", GenericWebApi.GetCaller (MethodBase.GetCurrentMethod().Name), args, MethodType.Get, out iErr);
				if (iErr == null && !string.IsNullOrWhiteSpace (args))
					calendars = JsonConvert.DeserializeObject<List<Calendar>> (args);
				}
			else
				{
				int iOfficeId = Convert.ToInt32(iArgs[0]);
				DateTime iDate = new DateTime(Convert.ToInt64(iArgs[1]));
				ProviderTypes iProviderType = (ProviderTypes)Convert.ToInt16(iArgs[2]);
				int iProviderId = Convert.ToInt32(iArgs[3]);
				// These are direct casts, so these four slots must hold actual bools; JSON true
				// and false deserialize to bool, as a local caller passes.
				bool iWithSchedules = (bool)iArgs[4];
				bool iWithApps = (bool)iArgs[5];
				bool iGetSchedules = (bool)iArgs[6];
				bool iGetApps = (bool)iArgs[7];

				SqlConnection cn = ConnectionManager.SqlConnect();
				SqlCommand cmd = new SqlCommand("CalendarsGetFor", cn);
				cmd.CommandType = CommandType.StoredProcedure;
				SqlDataReader dr = null;
				
				// Same one-day window as CalendarGet; it also goes to the procedure as @tfrom and
				// @tto.
				DateTime dateFrom = iDate.Date;
				DateTime dateTo = iDate.Date.AddDays(1);	//plus one day

				cmd.Parameters.Add("@off_id", SqlDbType.Int).Value = iOfficeId;
				cmd.Parameters.Add("@tfrom", SqlDbType.DateTime).Value = dateFrom;
				cmd.Parameters.Add("@tto", SqlDbType.DateTime).Value = dateTo;
				cmd.Parameters.Add("@provider_typ", SqlDbType.Int).Value = (short)iProviderType;
				cmd.Parameters.Add("@provider_id", SqlDbType.Int).Value = (short)iProviderId;
				cmd.Parameters.Add("@ws", SqlDbType.Bit).Value = (iWithSchedules ? 1 : 0);
				cmd.Parameters.Add("@wa", SqlDbType.Bit).Value = (iWithApps ? 1 : 0);
				try
					{
					dr = cmd.ExecuteReader();
					if (dr.HasRows)
						{
						while (dr.Read())
							{
							Calendar cal = new Calendar(dr);
							cal.CurrentDate = dateFrom;
							if (iGetSchedules)
								cal.Schedules = UserSchedulesGetByCalendar(cal.Id, StatusType.Active, iDate, out iErr);
							if (iGetApps)
								cal.Appointments = AppointmentsGetByCalendar(cal.Id, AppStatusType.No, dateFrom, dateTo, out iErr);
							calendars.Add(cal);
							}
						}
					}
				catch (Exception ex)
					{
					iErr = ex;
					}
				finally
					{
					if (dr != null)
						{
						dr.Close();
						dr.Dispose();
						}
					if (cmd != null) cmd.Dispose();
					if (cn != null)
						{
						cn.Close();
						cn.Dispose();
						}
					}
				}
			return calendars;
			}

		/// <summary>
		/// Returns the ids of a provider's calendars with status 1, ordered by typ. It has no
		/// network branch and always queries the database directly.
		/// </summary>
		public static List<int> CalenderGetIds(int iProviderId, ProviderTypes iProviderType, out Exception iErr)
			{
			iErr = null;
			List<int> calIds = new List<int>();

			string sql = "SELECT id FROM Calendars WHERE (provider_id = " + iProviderId.ToString() + ") AND (provider_typ = " + ((int)iProviderType).ToString() + ") AND status = 1 ORDER BY typ";

			SqlConnection cn = ConnectionManager.SqlConnect();
			SqlCommand cmd = new SqlCommand(sql, cn);
			cmd.CommandType = CommandType.Text;
			SqlDataReader dr = null;
			try
				{
				dr = cmd.ExecuteReader();
				if (dr.HasRows)
					{
					while (dr.Read())
						{
						calIds.Add(Convert.ToInt32(dr["id"]));
						}
					}
				}
			catch (Exception ex)
				{
				iErr = ex;
				}
			finally
				{
				if (dr != null)
					{
					dr.Close();
					dr.Dispose();
					}
				if (cmd != null) cmd.Dispose();
				if (cn != null)
					{
					cn.Close();
					cn.Dispose();
					}
				}
			return calIds;
			}
		#endregion Calendar

		#region NextAppointment
		/// <summary>
		/// Saves follow-up advice, then one AppReasons link with typ 1 for each entry in AppReasons
		/// under the saved id. Network clients send it as XML with 'na.a' and return the server's
		/// object.
		/// </summary>
		public static NextAppointment NextAppointmentAdvise(NextAppointment iNextAppointment, out Exception iErr)
			{
			iErr = null;
			if (AppSettings.IsNetwork && !AppSettings.IsServer)
				{
				SocketException soex = null;

				string send = "<r C='na.a' o=''>" + iNextAppointment.ToXmlString() + "</r>";
				string sres = VSocket.VSocketRef.SocketSend(send, ref iErr, ref soex);
				if (soex == null && iErr == null)
					iNextAppointment = new NextAppointment (sres);
				}
			else
				{
				SqlConnection cn = ConnectionManager.SqlConnect();
				SqlCommand cmd = new SqlCommand("AppointmentNextSave_081112", cn);
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.Parameters.Add("@client_id", SqlDbType.Int);
				cmd.Parameters.Add("@user_id", SqlDbType.Int);
				cmd.Parameters.Add("@pref_time", SqlDbType.Int);
				cmd.Parameters.Add("@pref_from", SqlDbType.Int);
				cmd.Parameters.Add("@pref_to", SqlDbType.Int);
				cmd.Parameters.Add("@book_in", SqlDbType.Int);
				cmd.Parameters.Add("@unit_typ", SqlDbType.Int);
				cmd.Parameters.Add("@dur_min", SqlDbType.Int);
				cmd.Parameters.Add("@on_side", SqlDbType.Bit);
				cmd.Parameters.Add("@status", SqlDbType.Int);
				cmd.Parameters.Add("@off_id", SqlDbType.Int);
				cmd.Parameters.Add("@org_id", SqlDbType.Int);
				cmd.Parameters.Add("@isFav", SqlDbType.Bit);
				cmd.Parameters.Add("@unit_dur", SqlDbType.Int);
				cmd.Parameters.Add("@advised_by", SqlDbType.Int);

				cmd.Parameters["@client_id"].Value = iNextAppointment.ClientId;
				cmd.Parameters["@user_id"].Value = iNextAppointment.UserId;
				cmd.Parameters["@pref_time"].Value = (short)iNextAppointment.PrefTimeOfDay;
				cmd.Parameters["@pref_from"].Value = iNextAppointment.PrefFrom;
				cmd.Parameters["@pref_to"].Value = iNextAppointment.PrefTo;
				cmd.Parameters["@book_in"].Value = iNextAppointment.BookInUnits;
				cmd.Parameters["@unit_typ"].Value = (short)iNextAppointment.BookInUnitType;
				cmd.Parameters["@dur_min"].Value = iNextAppointment.AppDurationInMins;
				cmd.Parameters["@on_side"].Value = (iNextAppointment.IsAppOnTheSide ? 1 : 0);
				cmd.Parameters["@status"].Value = (short)iNextAppointment.Status;
				cmd.Parameters["@off_id"].Value = iNextAppointment.AppForOfficeId;
				cmd.Parameters["@org_id"].Value = iNextAppointment.OrgId;
				cmd.Parameters["@isFav"].Value = (iNextAppointment.IsFavorite ? 1 : 0);
				cmd.Parameters["@unit_dur"].Value = iNextAppointment.MinPerUnit;
				cmd.Parameters["@advised_by"].Value = iNextAppointment.AdvisedById;

				cmd.Parameters.Add("@id", SqlDbType.Int);
				cmd.Parameters["@id"].Direction = ParameterDirection.InputOutput;
				cmd.Parameters["@id"].Value = iNextAppointment.Id;
				try
					{
					cmd.ExecuteNonQuery();
					// The in/out @id gives the saved row's id, which the reason links below depend
					// on.
					iNextAppointment.Id = Convert.ToInt32(cmd.Parameters["@id"].Value);

					// A failed reason save does not stop the rest, and iErr ends up holding only
					// the last save's outcome.
					foreach (ListBase item in iNextAppointment.AppReasons)
						AppReasonSave(iNextAppointment.Id, item.Id, out iErr);
					}
				catch (Exception ex)
					{
					iErr = ex;
					}
				finally
					{
					if (cmd != null) cmd.Dispose();
					if (cn != null)
						{
						cn.Close();
						cn.Dispose();
						}
					}
				}
			return iNextAppointment;
			}

		public static bool NextAppointmentBook(NextAppointment iNextAppointment, out Exception iErr)
			{
			iErr = null;
			bool ret = false;
			if (AppSettings.IsNetwork && !AppSettings.IsServer)
				{
				SocketException soex = null;

				// The follow-up travels as XML inside the element; o is empty.
				string send = "<r C='na.b' o=''>" + iNextAppointment.ToXmlString() + "</r>";
				string sres = VSocket.VSocketRef.SocketSend(send, ref iErr, ref soex);
				if (soex == null && iErr == null)
					ret = (sres == "1");
				}
			else
				{
				SqlConnection cn = ConnectionManager.SqlConnect();
				SqlCommand cmd = new SqlCommand("AppointmentNextBook", cn);
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.Parameters.Add("@client_id", SqlDbType.Int);
				cmd.Parameters.Add("@booked_by", SqlDbType.Int);
				cmd.Parameters.Add("@app_id", SqlDbType.Int);
				cmd.Parameters.Add("@tapp", SqlDbType.DateTime);
				cmd.Parameters.Add("@noApp_reason", SqlDbType.NVarChar);
				cmd.Parameters.Add("@status", SqlDbType.Int);
				cmd.Parameters.Add("@org_id", SqlDbType.Int);
				cmd.Parameters["@client_id"].Value = iNextAppointment.ClientId;
				cmd.Parameters["@booked_by"].Value = iNextAppointment.BookedByUserId;
				cmd.Parameters["@app_id"].Value = iNextAppointment.AppId;
				cmd.Parameters["@tapp"].Value = iNextAppointment.AppTime;
				cmd.Parameters["@noApp_reason"].Value = iNextAppointment.NotBookedReason;
				cmd.Parameters["@status"].Value = (short)iNextAppointment.Status;
				cmd.Parameters["@org_id"].Value = iNextAppointment.OrgId;
				cmd.Parameters.Add("@id", SqlDbType.Int);
				cmd.Parameters["@id"].Direction = ParameterDirection.InputOutput;
				cmd.Parameters["@id"].Value = iNextAppointment.Id;
				try
					{
					cmd.ExecuteNonQuery();
					iNextAppointment.Id = Convert.ToInt32(cmd.Parameters["@id"].Value);

					if (iNextAppointment.Id > 0)
						ret = true;
					}
				catch (Exception ex)
					{
					iErr = ex;
					}
				finally
					{
					if (cmd != null) cmd.Dispose();
					if (cn != null)
						{
						cn.Close();
						cn.Dispose();
						}
					}
				}
			return ret;
			}

		/// <summary>
		/// Loads one follow-up with display fields joined in: the client name decrypted with
		/// DecryptByPassPhrase using Ramz.spRamz, user and booker names, office name, client age
		/// and gender. It then adds the reasons and the client's first phone. A missing row returns
		/// a default NextAppointment.
		/// </summary>
		public static NextAppointment NextAppointmentGetById(int iNextAppointmentId, out Exception iErr)
			{
			iErr = null;
			NextAppointment nextApp = new NextAppointment();
			if (AppSettings.IsNetwork && !AppSettings.IsServer)
				{
				SocketException soex = null;

				string send = "<r C='na.gbi' o='" + iNextAppointmentId.ToString() + "' />";
				string sres = VSocket.VSocketRef.SocketSend(send, ref iErr, ref soex);
				if (soex == null && iErr == null)
					nextApp = new NextAppointment(sres);
				}
			else
				{
				SqlConnection cn = ConnectionManager.SqlConnect();
				// Name columns join title id, first name and last name with '|'. Booker and office
				// are LEFT JOINs, so a row with no booker still comes back; client and user are
				// INNER JOINs, so the row is returned only when both exist.
				SqlCommand cmd = new SqlCommand("SELECT a.*, CONVERT(VARCHAR, b.tTitle_id) + '|' + CONVERT(NVARCHAR, DecryptByPassPhrase('" + Ramz.spRamz + "', b.efn)) + '|' + CONVERT(NVARCHAR, DecryptByPassPhrase('" + Ramz.spRamz + "', b.eln)) AS client_name, " +
					"b.d_factor client_dd, " +
					"CONVERT(VARCHAR, c.tTitle_id) + '|' + c.firstName + '|' + c.lastName AS user_name, " +
					"CONVERT(VARCHAR, d.tTitle_id) + '|' + d.firstName + '|' + d.lastName AS booked_by_name, " +
					"CONVERT(NVARCHAR(200), DecryptByPassPhrase('" + Ramz.spRamz + "', e.name)) AS off_name, " +
					"DATEDIFF(yy, b.timeBirthDate, GETDATE()) AS client_age, " +
					"b.gender AS client_gender " +
					"FROM AppointmentsNext a " +
					"INNER JOIN cClient b on a.client_id = b.id " +
					"INNER JOIN Users c on a.user_id = c.id " +
					"LEFT OUTER JOIN Users d on a.booked_by = d.id " +
					"LEFT OUTER JOIN Offices e on a.off_id = e.id " +
					"WHERE a.id = " + iNextAppointmentId.ToString(), cn);
				cmd.CommandType = CommandType.Text;
				SqlDataReader dr = null;
				try
					{
					dr = cmd.ExecuteReader();
					if (dr.HasRows)
						{
						dr.Read();
						nextApp = new NextAppointment(dr);
						// Reasons come from a separate query keyed by the follow-up's id, and that
						// query's error goes to iErr.
						nextApp.AppReasons = AppGetReasons(nextApp.Id, out iErr);
						// Only the first phone is used, formatted as its type name, a colon and
						// the value. A lookup error leaves ClientPhone as the constructor set it
						// and returns that error in iErr.
						List<Contact> clientPhones = ClientDAO.GetClientPhones(nextApp.ClientId, out iErr);
						if (iErr == null && clientPhones != null && clientPhones.Count > 0)
							nextApp.ClientPhone = clientPhones[0].Type.ToString() + ": " + clientPhones[0].Value;
						}
					}
				catch (Exception ex)
					{
					iErr = ex;
					}
				finally
					{
					if (dr != null)
						{
						dr.Close();
						dr.Dispose();
						}
					if (cmd != null) cmd.Dispose();
					if (cn != null)
						{
						cn.Close();
						cn.Dispose();
						}
					}
				}
			return nextApp;
			}

		/// <summary>
		/// Lists follow-ups by client, user, office, organization, status and time range. Network
		/// replies are XML with one child node per item. Locally each row also gets its reasons and
		/// first client phone, so n rows cost 2n extra queries.
		/// </summary>
		public static List<NextAppointment> NextAppointmentsGet(int iClientId, int iUserId, int iOfficeId, int iOrgId, StatusType iStatus, DateTime iFrom, DateTime iTo, out Exception iErr)
			{
			iErr = null;
			List<NextAppointment> nextApps = new List<NextAppointment>();
			if (AppSettings.IsNetwork && !AppSettings.IsServer)
				{
				SocketException soex = null;

				// Seven comma-separated values in the order client, user, office, organization,
				// status, from ticks, to ticks.
				string send = "<r C='na.g' o='" + iClientId.ToString() + "," + iUserId.ToString() + "," + iOfficeId.ToString() + "," + iOrgId.ToString() + "," + ((short)iStatus).ToString() + "," + iFrom.Ticks + "," + iTo.Ticks + "' />";
				string sres = VSocket.VSocketRef.SocketSend(send, ref iErr, ref soex);
				if (soex == null && iErr == null)
					{
					XmlDocument doc = new XmlDocument();
					doc.LoadXml(sres);
					foreach (XmlNode node in doc.DocumentElement.ChildNodes)
						nextApps.Add(new NextAppointment(node));
					}
				}
			else
				{
				SqlConnection cn = ConnectionManager.SqlConnect();
				SqlCommand cmd = new SqlCommand("AppointmentNextGet", cn);
				cmd.CommandType = CommandType.StoredProcedure;
				SqlDataReader dr = null;
				cmd.Parameters.Add("@org_id", SqlDbType.Int);
				cmd.Parameters.Add("@off_id", SqlDbType.Int);
				cmd.Parameters.Add("@user_id", SqlDbType.Int);
				cmd.Parameters.Add("@client_id", SqlDbType.Int);
				cmd.Parameters.Add("@status", SqlDbType.Int);
				cmd.Parameters.Add("@tfrom", SqlDbType.DateTime);
				cmd.Parameters.Add("@tto", SqlDbType.DateTime);
				cmd.Parameters.Add("@ramz", SqlDbType.NVarChar);
				cmd.Parameters["@org_id"].Value = iOrgId;
				cmd.Parameters["@off_id"].Value = iOfficeId;
				cmd.Parameters["@user_id"].Value = iUserId;
				cmd.Parameters["@client_id"].Value = iClientId;
				cmd.Parameters["@status"].Value = (short)iStatus;
				// DateTime.MinValue and MaxValue lie outside the SQL DateTime range, so they are
				// sent as NULL and the procedure receives no value for that side.
				if (iFrom == DateTime.MinValue) 
					cmd.Parameters["@tfrom"].Value = DBNull.Value;
				else 
					cmd.Parameters["@tfrom"].Value = iFrom;
				if (iTo == DateTime.MaxValue)
					cmd.Parameters["@tto"].Value = DBNull.Value;
				else 
					cmd.Parameters["@tto"].Value = iTo;
				cmd.Parameters["@ramz"].Value = Ramz.spRamz;
				try
					{
					dr = cmd.ExecuteReader();
					if (dr.HasRows)
						{
						while (dr.Read())
							{
							NextAppointment nextApp = new NextAppointment(dr);
							nextApp.AppReasons = AppGetReasons(nextApp.Id, out iErr);
							List<Contact> clientPhones = ClientDAO.GetClientPhones(nextApp.ClientId, out iErr);
							// This check sees only the phone lookup's error. iErr is reassigned on
							// every row, so after the loop it reflects the last row's lookups.
							if (iErr == null && clientPhones != null && clientPhones.Count > 0)
								nextApp.ClientPhone = clientPhones[0].Type.ToString() + ": " + clientPhones[0].Value;
							nextApps.Add(nextApp);
							}
						}
					}
				catch (Exception ex)
					{
					iErr = ex;
					}
				finally
					{
					if (dr != null)
						{
						dr.Close();
						dr.Dispose();
						}
					if (cmd != null) cmd.Dispose();
					if (cn != null)
						{
						cn.Close();
						cn.Dispose();
						}
					}
				}
			return nextApps;
			}

		/// <summary>
		/// Writes the status straight into AppointmentsNext. Locally true once the update runs,
		/// even if no row matched.
		/// </summary>
		public static bool NextAppointmentChangeStatus(int iNextAppointmentId, StatusType iStatus, out Exception iErr)
			{
			iErr = null;
			bool ret = false;
			if (AppSettings.IsNetwork && !AppSettings.IsServer)
				{
				SocketException soex = null;

				string send = "<r C='na.cs' o='" + iNextAppointmentId.ToString() + "," + ((short)iStatus).ToString() + "' />";
				string sres = VSocket.VSocketRef.SocketSend(send, ref iErr, ref soex);
				if (soex == null && iErr == null)
					ret = (sres == "1");
				}
			else
				{
				SqlConnection cn = ConnectionManager.SqlConnect();
				SqlCommand cmd = new SqlCommand("UPDATE AppointmentsNext SET status = " + ((short)iStatus).ToString() + " WHERE id = " + iNextAppointmentId.ToString(), cn);
				cmd.CommandType = CommandType.Text;
				try
					{
					cmd.ExecuteNonQuery();
					ret = true;
					}
				catch (Exception ex)
					{
					iErr = ex;
					}
				finally
					{
					if (cmd != null) cmd.Dispose();
					if (cn != null)
						{
						cn.Close();
						cn.Dispose();
						}
					}
				}
			return ret;
			}

		/// <summary>
		/// Reads the iLists entries linked to a follow-up through AppReasons rows with typ 1, the
		/// same typ AppReasonSave writes. It has no network branch.
		/// </summary>
		private static List<ListBase> AppGetReasons(int iNextAppId, out Exception iErr)
			{
			iErr = null;
			List<ListBase> reasons = new List<ListBase>();
			SqlConnection cn = ConnectionManager.SqlConnect();
			SqlCommand cmd = new SqlCommand("SELECT a.* FROM iLists a WHERE a.id IN (SELECT reason_id FROM AppReasons WHERE typ = 1 AND app_id = " + iNextAppId.ToString() + ")", cn);
			cmd.CommandType = CommandType.Text;
			SqlDataReader dr = null;
			try
				{
				dr = cmd.ExecuteReader();
				if (dr.HasRows)
					{
					while (dr.Read())
						{
						reasons.Add(new ListBase(dr));
						}
					}
				}
			catch (Exception ex)
				{
				iErr = ex;
				}
			finally
				{
				if (dr != null)
					{
					dr.Close();
					dr.Dispose();
					}
				if (cmd != null) cmd.Dispose();
				if (cn != null)
					{
					cn.Close();
					cn.Dispose();
					}
				}
			return reasons;
			}

		/// <summary>
		/// Links one reason to a follow-up through the AppReasonSave procedure with typ fixed at 1,
		/// matching the filter in AppGetReasons. True once the procedure runs.
		/// </summary>
		private static bool AppReasonSave(int iAppId, int iReasonId, out Exception iErr)
			{
			iErr = null;
			bool ret = false;

			SqlConnection cn = ConnectionManager.SqlConnect();
			SqlCommand cmd = new SqlCommand("AppReasonSave", cn);
			cmd.CommandType = CommandType.StoredProcedure;
			cmd.Parameters.Add("@app_id", SqlDbType.Int);
			cmd.Parameters.Add("@reason_id", SqlDbType.Int);
			cmd.Parameters.Add("@typ", SqlDbType.Int);

			cmd.Parameters["@app_id"].Value = iAppId;
			cmd.Parameters["@reason_id"].Value = iReasonId;
			cmd.Parameters["@typ"].Value = 1;
			try
				{
				cmd.ExecuteNonQuery();
				ret = true;
				}
			catch (Exception ex)
				{
				iErr = ex;
				}
			finally
				{
				if (cmd != null) cmd.Dispose();
				if (cn != null)
					{
					cn.Close();
					cn.Dispose();
					}
				}
			return ret;
			}
		#endregion NextAppointment

		#region ListBase
		/// <summary>
		/// Wraps the entry in the shared object[] form.
		/// </summary>
		public static ListBase ListBaseSave(ListBase iListBase, out Exception iErr)
			{
			return ListBaseSave(new object[]{ iListBase }, out iErr);
			}

		/// <summary>
		/// Inserts or updates an iLists entry through ListBaseSave_210902 and returns it with the
		/// stored id. Like AppointmentSave it accepts either a JObject or a ListBase in iArgs[0].
		/// </summary>
		public static ListBase ListBaseSave(object[] iArgs, out Exception iErr)
			{
			iErr = null;
			ListBase listBase = new ListBase();
			if (AppSettings.IsNetwork && !AppSettings.IsServer)
				{
				string args = JsonConvert.SerializeObject (iArgs);
				args =  GenericWebApi.SendWebApiRequest ("DAO", GenericWebApi.GetCaller (MethodBase.GetCurrentMethod().Name), args, MethodType.Post, out iErr);
				if (iErr == null && !string.IsNullOrWhiteSpace (args))
					listBase = JsonConvert.DeserializeObject<ListBase> (args);
				}
			else
				{
				if (iArgs[0] is JObject) listBase = JsonConvert.DeserializeObject<ListBase>(iArgs[0].ToString());
				else listBase = (ListBase)iArgs[0];
				SqlConnection cn = ConnectionManager.SqlConnect();
				SqlCommand cmd = new SqlCommand("ListBaseSave_210902", cn);
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.Parameters.Add("@org_id", SqlDbType.Int).Value = listBase.OrgId;
				cmd.Parameters.Add("@user_id", SqlDbType.Int).Value = listBase.UserId;
				cmd.Parameters.Add("@name", SqlDbType.NVarChar).Value = listBase.Name;
				cmd.Parameters.Add("@typ", SqlDbType.Int).Value = (short)listBase.Type;
				cmd.Parameters.Add("@status", SqlDbType.Int).Value = (short)listBase.Status;
				cmd.Parameters.Add("@value", SqlDbType.NVarChar).Value = listBase.Value;
				cmd.Parameters.Add("@id", SqlDbType.Int);
				cmd.Parameters["@id"].Direction = ParameterDirection.InputOutput;
				cmd.Parameters["@id"].Value = listBase.Id;
				try
					{
					cmd.ExecuteNonQuery();
					// The in/out @id gives the stored id; on error the entry keeps its previous
					// id.
					listBase.Id = Convert.ToInt32(cmd.Parameters["@id"].Value);
					}
				catch (Exception ex)
					{
					iErr = ex;
					}
				finally
					{
					if (cmd != null) cmd.Dispose();
					if (cn != null)
						{
						cn.Close();
						cn.Dispose();
						}
					}
				}
			return listBase;
			}

		/// <summary>
		/// Wraps the id in the shared object[] form.
		/// </summary>
		public static ListBase ListBaseGetById(int iListBaseId, out Exception iErr)
			{
			return ListBaseGetById (new object[] { iListBaseId }, out iErr);
			}

		/// <summary>
		/// Loads one iLists row by id, or returns a default ListBase when none matches.
		/// </summary>
		public static ListBase ListBaseGetById(object[] iArgs, out Exception iErr)
			{
			iErr = null;
			ListBase listBase = new ListBase();

			if (AppSettings.IsNetwork && !AppSettings.IsServer)
				{
				string args = JsonConvert.SerializeObject (iArgs);
				args =  GenericWebApi.SendWebApiRequest ("DAO", GenericWebApi.GetCaller (MethodBase.GetCurrentMethod().Name), args, MethodType.Get, out iErr);
				if (iErr == null && !string.IsNullOrWhiteSpace (args))
					listBase = JsonConvert.DeserializeObject<ListBase> (args);
				}
			else
				{
				int iListBaseId = Convert.ToInt32(iArgs [0]);
				SqlConnection cn = ConnectionManager.SqlConnect();
				SqlCommand cmd = new SqlCommand("SELECT a.* FROM iLists a WHERE a.id = " + iListBaseId.ToString(), cn);
				cmd.CommandType = CommandType.Text;
				SqlDataReader dr = null;
				try
					{
					dr = cmd.ExecuteReader();
					if (dr.HasRows)
						{
						dr.Read();
						listBase = new ListBase(dr);
						}
					}
				catch (Exception ex)
					{
					iErr = ex;
					}
				finally
					{
					if (dr != null)
						{
						dr.Close();
						dr.Dispose();
						}
					if (cmd != null) cmd.Dispose();
					if (cn != null)
						{
						cn.Close();
						cn.Dispose();
						}
					}
				}
			return listBase;
			}

		/// <summary>
		/// Packs organization, user, type and the status list text into the shared object[] form.
		/// </summary>
		public static List<ListBase> ListBaseGet(int iOrgId, int iUserId, ListBaseTypes iType, string iStatus, out Exception iErr)
			{
			return ListBaseGet (new object[] { iOrgId, iUserId, iType, iStatus }, out iErr);
			}

		/// <summary>
		/// Returns iLists entries of one type for an organization and user, limited to the statuses
		/// in the comma-separated iStatus string and ordered by id.
		/// </summary>
		public static List<ListBase> ListBaseGet(object[] iArgs, out Exception iErr)
			{
			iErr = null;
			List<ListBase> reasons = new List<ListBase>();

			if (AppSettings.IsNetwork && !AppSettings.IsServer)
				{
				string args = JsonConvert.SerializeObject (iArgs);
				args =  GenericWebApi.SendWebApiRequest ("DAO", GenericWebApi.GetCaller (MethodBase.GetCurrentMethod().Name), args, MethodType.Get, out iErr);
				if (iErr == null && !string.IsNullOrWhiteSpace (args))
					reasons = JsonConvert.DeserializeObject<List<ListBase>> (args);
				}
			else
				{
				int iOrgId = Convert.ToInt32(iArgs [0]);
				int iUserId = Convert.ToInt32(iArgs [1]);
				ListBaseTypes iType = (ListBaseTypes)Convert.ToInt16(iArgs [2]);
				string iStatus = Convert.ToString(iArgs [3]);
				// Keeps only the pieces that parse as integers and rejoins them. Example: "1, x
				// ,3" becomes "1,3". If nothing parses, the IN list is empty, the query fails and
				// the error is returned in iErr.
				string statusList = string.Join(",", (iStatus ?? "").Split(',')
					.Select(st => { int v; return int.TryParse(st.Trim(), out v) ? v.ToString() : null; })
					.Where(st => st != null));
				// The organization filter matches org_id 0 plus iOrgId, unless an active exclusion
				// exists for this organization, the iLists table and this type; then -1 takes the
				// place of 0 and rows with org_id 0 drop out. Example: iOrgId 7 gives IN (0, 7),
				// or IN (-1, 7) when excluded.
				int iOrgIdNew = 0;
				ExclusionOrg exOrg = OrganizationDAO.ExclusionOrgGet (iOrgId, -1, "iLists", (int)iType, StatusType.Active, out iErr);
				// A failed exclusion lookup leaves iOrgIdNew at 0, and its error stays in iErr
				// even when the query below succeeds.
				if (iErr == null && exOrg.Id > -1)
					iOrgIdNew = -1;

				SqlConnection cn = ConnectionManager.SqlConnect();
				SqlCommand cmd = new SqlCommand("SELECT a.* " +
					"FROM iLists a " +
					"WHERE a.typ = " + ((short)iType).ToString() + " " +
					"AND (-1 = " + iOrgId.ToString() + " OR a.org_id IN (" + iOrgIdNew.ToString() + ", " + iOrgId.ToString() + "))  " +
					"AND (-1 = " + iUserId.ToString() + " OR a.user_id IN (2, " + iUserId.ToString() + "))  " +
					"AND (a.status IN (" + statusList + "))  " +
					"ORDER BY a.id", cn);
				cmd.CommandType = CommandType.Text;
				SqlDataReader dr = null;
				try
					{
					dr = cmd.ExecuteReader();
					if (dr.HasRows)
						{
						while (dr.Read())
							{
							reasons.Add(new ListBase(dr));
							}
						}
					}
				catch (Exception ex)
					{
					iErr = ex;
					}
				finally
					{
					if (dr != null)
						{
						dr.Close();
						dr.Dispose();
						}
					if (cmd != null) cmd.Dispose();
					if (cn != null)
						{
						cn.Close();
						cn.Dispose();
						}
					}
				}
			return reasons;
			}

		/// <summary>
		/// Sets an iLists entry's status, with 'lb.us' on network clients. Locally true once the
		/// update runs, even if no row matched.
		/// </summary>
		public static bool ListBaseUpdateStatus (int iListBaseId, StatusType iStatus, out Exception iErr)
			{
			iErr = null;

			bool ret = false;
			if (AppSettings.IsNetwork && !AppSettings.IsServer)
				{
				string send = "<r C='lb.us' o='" + iListBaseId.ToString () + "," + ((short)iStatus).ToString() + "' />";
				SocketException soex = null;
				string sres = VSocket.VSocketRef.SocketSend (send.ToString (), ref iErr, ref soex);
				if (soex == null && iErr == null)
					ret = (sres == "1");
				}
			else
				{
				SqlConnection cn = ConnectionManager.SqlConnect ();
				string update = "UPDATE iLists SET status = " + ((short)iStatus).ToString () + " WHERE id = " + iListBaseId.ToString ();
				SqlCommand cmd = new SqlCommand (update, cn);
				cmd.CommandType = CommandType.Text;
				try
					{
					cmd.ExecuteNonQuery ();
					ret = true;
					}
				catch (Exception ex)
					{
					iErr = ex;
					}
				finally
					{
					if (cmd != null) cmd.Dispose ();
					if (cn != null)
						{
						cn.Close ();
						cn.Dispose ();
						}
					}
				}
			return ret;
			}

		/// <summary>
		/// Deletes an iLists row only when id, organization and user all match. A negative id
		/// returns false at once and nothing is sent. Locally true means the statement ran, even if
		/// it removed nothing.
		/// </summary>
		public static bool ListBaseDelete(int iListBaseId, int iOrgId, int iUserId, out Exception iErr)
			{
			iErr = null;

			bool ret = false;

			if (iListBaseId < 0)
				return ret;

			if (AppSettings.IsNetwork && !AppSettings.IsServer)
				{
				string send = "<r C='lb.d' o='" + iListBaseId.ToString() + "," + iOrgId.ToString() + "," + iUserId.ToString() + "' />";
				SocketException soex = null;
				string sres = VSocket.VSocketRef.SocketSend(send.ToString(), ref iErr, ref soex);
				if (soex == null && iErr == null)
					ret = (sres == "1");
				}
			else
				{
				SqlConnection cn = ConnectionManager.SqlConnect();
				string update = "DELETE FROM iLists WHERE id = " + iListBaseId.ToString() +
					" AND org_id = " + iOrgId.ToString() +
					" AND user_id = " + iUserId.ToString();
				SqlCommand cmd = new SqlCommand(update, cn);
				cmd.CommandType = CommandType.Text;
				try
					{
					cmd.ExecuteNonQuery();
					ret = true;
					}
				catch (Exception ex)
					{
					iErr = ex;
					}
				finally
					{
					if (cmd != null) cmd.Dispose();
					if (cn != null)
						{
						cn.Close();
						cn.Dispose();
						}
					}
				}
			return ret;
			}
		#endregion ListBase

		#region CPTV

		/// <summary>
		/// Announces through the hub the client now shown on CPTV. Only network clients with a hub
		/// do this, and the payload carries just the int[] of organization, office and client,
		/// unlike the four-slot calls elsewhere.
		/// </summary>
		public static void SetAsActiveCPTV(int iClientId)
			{
			if (AppSettings.IsNetwork && !AppSettings.IsServer && MessagesHub != null)
				{
				try
					{
					MessagesHub.Invoke("CPTVPatientChange", new object[] { new int[] { AppSettings.Terminal.OrganizationId, AppSettings.Terminal.OfficeId, iClientId } })
						.ContinueWith(t =>
						{
							var ex = t.Exception;
							if (ex != null)
								LogDAO.Write("ScheduleDAO.CPTVPatientChange", "BLUE", ex, EventLogEntryType.Error, "MessageHub.Invoke SetAsActiveCPTV failed (internal)");
						});
					}
				catch (Exception ex)
					{
					LogDAO.Write("VMain.CPTVPatientChange", "BLUE", ex, EventLogEntryType.Error, "MessageHub.Invoke JoinUser failed(outer).");
					}
				}
			}
		#endregion CPTV

		/// <summary>
		/// Turns the organization's and user's ColorCodings entries with Active or Locked status
		/// into TreatmentItems. The status list is the two enum values joined by a comma. Any error
		/// reported by ListBaseGet yields an empty list, and the error itself is not passed on.
		/// </summary>
		public static List<TreatmentItem> GetColorSchemes(int iOrgId, int iUserId)
			{
			List<TreatmentItem> items = new List<TreatmentItem>();
			Exception iErr;
			List<ListBase> reasons = ListBaseGet(iOrgId, iUserId, ListBaseTypes.ColorCodings, ((short)StatusType.Active).ToString() + "," + ((short)StatusType.Locked).ToString(), out iErr);
			if (iErr == null)
				{
				foreach (ListBase lb in reasons)
					{
					items.Add(new TreatmentItem(lb));
					}
				}
			return items;
			}
		}
	}
