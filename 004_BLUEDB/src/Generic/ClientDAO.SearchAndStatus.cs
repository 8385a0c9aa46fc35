/*
 * Client search and single-field client updates, each run either through a web API or directly
 * against SQL Server. Every method that takes object[] checks AppSettings: a networked terminal
 * that is not the server serializes the array to JSON and sends it through GenericWebApi, while
 * the server or a standalone install unpacks the array by position and runs a stored procedure or
 * text command. The typed overloads pack their parameters into that array in a fixed order,
 * sending dates as Ticks, so the positions are a contract between the remote and local paths.
 * Errors raised while a command runs are returned in the out Exception instead of being thrown.
 * Some updates also record a HistoryItem afterwards.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Security.Claims;
using BLUE.Abstract;
using BLUE.Abstract.Generic;
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using Microsoft.AspNet.SignalR.Client;
using Newtonsoft.Json;

namespace BLUE.DB.Generic
{
    public static partial class ClientDAO
    {
		/// <summary>
		/// iArgs layout is [0] filter text, [1] status as a StatusType number, [2] org id, [3]
		/// office id, [4] user id, [5] privy flag. The remote path returns null when the call fails
		/// or the reply is blank. The local path runs the ClientSearch procedure with a numeric
		/// status and returns a list, which is empty when no rows match. SearchClients below runs
		/// ClientSearchByStatus with a text status instead.
		/// </summary>
		public static List<Client> SearchClientsByStatus(object[] iArgs, out Exception iErr, DownloadDataCompletedEventHandler iOnComplete = null)
		{
			iErr = null;
			// Only a networked terminal that is not the server forwards the call. The server and
			// non-network installs fall through to the SQL code below.
			if (AppSettings.IsNetwork && !AppSettings.IsServer)//network and not server
			{
				string _args = JsonConvert.SerializeObject(iArgs);
				// iOnComplete is passed on to SendWebApiRequest, and any transport error lands in
				// iErr through the ref parameter. The response body replaces the serialized
				// arguments in _args.
				_args = BLUE.Global.DAO.GenericWebApi.SendWebApiRequest(iOnComplete, "DAO", GenericWebApi.GetCaller("SearchClientsByStatus"), _args, MethodType.Post, ref iErr);
				if (iErr == null && !string.IsNullOrWhiteSpace(_args))
				{
					return Client.ParseClientList(_args, true);
				}
				return null;
			}
			string _filter = (string)iArgs[0];
			// Convert is used for numbers because it accepts any boxed numeric type, such as the
			// int packed by a typed overload or an Int64 as Json.NET produces for numbers. The
			// direct (string) and (bool) casts need exactly those types in the array.
			StatusType _status = (StatusType)Convert.ToInt16(iArgs[1]);
			int _orgId = Convert.ToInt32(iArgs[2]);
			int _offId = Convert.ToInt32(iArgs[3]);
			int _userId = Convert.ToInt32(iArgs[4]);
			bool _userIsPrivy = (bool)iArgs[5];
			// The connection and command are created outside the try, so a failure here propagates
			// as an exception and is not reported through iErr.
			SqlConnection _cnn = BLUE.Global.DAO.ConnectionManager.SqlConnect();
			SqlCommand _selectComm = new SqlCommand("ClientSearch", _cnn);
			_selectComm.CommandType = System.Data.CommandType.StoredProcedure;
			_selectComm.Parameters.Add("@org_id", System.Data.SqlDbType.Int).Value = _orgId;
			_selectComm.Parameters.Add("@off_id", System.Data.SqlDbType.Int).Value = _offId;
			_selectComm.Parameters.Add("@filter", System.Data.SqlDbType.NVarChar).Value = _filter;
			_selectComm.Parameters.Add("@status", System.Data.SqlDbType.Int).Value = (short)_status;
			// The same @ramz value is passed to every query in this file. In
			// SearchClientSnapShot's text query it is the pass phrase given to
			// DecryptByPassPhrase.
			_selectComm.Parameters.Add("@ramz", System.Data.SqlDbType.NVarChar).Value = Ramz.spRamz;
			_selectComm.Parameters.Add("@user_id", System.Data.SqlDbType.Int).Value = _userId;
			_selectComm.Parameters.Add("@user_is_privy", System.Data.SqlDbType.Bit).Value = (_userIsPrivy ? 1 : 0);

			SqlDataReader _reader = null;
			List<Client> _ret = new List<Client>();
			try
			{
				_reader = _selectComm.ExecuteReader();

				// With no rows the loop is skipped and the empty list is returned with iErr still
				// null.
				if (_reader.HasRows)
				{
					while (_reader.Read())
					{
						// Client(reader) builds each object from the current row, so the
						// procedure's column set must match what that constructor reads.
						Client _client = new Client(_reader);
						_ret.Add(_client);
					}

				}
			}
			catch (Exception err)
			{
				// If reading fails partway through, the rows already added stay in _ret and are
				// returned along with iErr. Callers must check iErr, not only the count.
				iErr = err;
				// Among the search methods, only this one also writes the failure to the log,
				// under the source name "ClientDAO.SearchClient".
				LogDAO.Write("ClientDAO.SearchClient", AppSettings.ApplicationName, err, EventLogEntryType.Error, true);
			}
			finally
			{
				// The reader is closed first because it holds the connection until it is closed.
				// The command and connection are released after it.
				if (_reader != null)
				{
					_reader.Close();
					_reader.Dispose();
				}
				if (_selectComm != null)
				{
					_selectComm.Dispose();
				}
				if (_cnn != null)
				{
					_cnn.Close();
					_cnn.Dispose();
				}
			}
			return _ret;
		}
		public static List<Client> SearchNotFoundClients(int iOrgId, int iOffId, out Exception iErr)
		{
			iErr = null;
			SqlConnection _cnn = BLUE.Global.DAO.ConnectionManager.SqlConnect();
			SqlCommand _selectComm = new SqlCommand("ClientsNotFound", _cnn);
			_selectComm.CommandType = System.Data.CommandType.StoredProcedure;
			_selectComm.Parameters.Add("@org_id", System.Data.SqlDbType.Int).Value = iOrgId;
			_selectComm.Parameters.Add("@off_id", System.Data.SqlDbType.Int).Value = iOffId;
			_selectComm.Parameters.Add("@ramz", System.Data.SqlDbType.NVarChar).Value = Ramz.spRamz;

			SqlDataReader _reader = null;
			List<Client> _ret = new List<Client>();
			try
			{
				_reader = _selectComm.ExecuteReader();

				if (_reader.HasRows)
				{
					while (_reader.Read())
					{
						Client _client = new Client(_reader);
						_ret.Add(_client);
					}

				}
			}
			catch (Exception err) { iErr = err; }
			finally
			{
				if (_reader != null) { _reader.Close(); _reader.Dispose(); }
				if (_selectComm != null) { _selectComm.Dispose(); }
				if (_cnn != null) { _cnn.Close(); _cnn.Dispose(); }
			}
			return _ret;
		}
		/// <summary>
		/// The typed values are packed as [filter, status text, org, office, user, privy], the
		/// order the object[] overload unpacks.
		/// </summary>
		public static List<Client> SearchClients(string iFilter, string iStatusFilter, int iOrgId, int iOfficeId,
			int iUserId, bool iUserIsPrivyToAllPatients, out Exception iErr, DownloadDataCompletedEventHandler iOnComplete = null)
		{
			return SearchClients(new object[] { iFilter, iStatusFilter, iOrgId, iOfficeId, 
				iUserId, iUserIsPrivyToAllPatients }, out iErr, iOnComplete);
		}

		public static List<Client> SearchClients(object[] iArgs, out Exception iErr, DownloadDataCompletedEventHandler iOnComplete = null)
		{
			iErr = null;
			if (AppSettings.IsNetwork && !AppSettings.IsServer)//network and not server
			{
				string _args = JsonConvert.SerializeObject(iArgs);
				_args = BLUE.Global.DAO.GenericWebApi.SendWebApiRequest(iOnComplete, "DAO", GenericWebApi.GetCaller("SearchClients"), _args, MethodType.Post, ref iErr);
				if (iErr == null && !string.IsNullOrWhiteSpace(_args))
				{
					return Client.ParseClientList(_args, true);
				}
				return null;
			}
			string _filter = (string)iArgs[0];
			string _statusFilter = (string)iArgs[1];
			int _orgId = Convert.ToInt32(iArgs[2]);
			int _offId = Convert.ToInt32(iArgs[3]);
			int _userId = Convert.ToInt32(iArgs[4]);
			bool _userIsPrivy = (bool)iArgs[5];
			SqlConnection _cnn = BLUE.Global.DAO.ConnectionManager.SqlConnect();
			// This procedure receives the status as text. The numeric-status search uses
			// ClientSearch.
			SqlCommand _selectComm = new SqlCommand("ClientSearchByStatus", _cnn);
			_selectComm.CommandType = System.Data.CommandType.StoredProcedure;
			_selectComm.Parameters.Add("@org_id", System.Data.SqlDbType.Int).Value = _orgId;
			_selectComm.Parameters.Add("@off_id", System.Data.SqlDbType.Int).Value = _offId;
			_selectComm.Parameters.Add("@filter", System.Data.SqlDbType.NVarChar).Value = _filter;
			_selectComm.Parameters.Add("@status", System.Data.SqlDbType.NVarChar).Value = _statusFilter;
			_selectComm.Parameters.Add("@ramz", System.Data.SqlDbType.NVarChar).Value = Ramz.spRamz;
			_selectComm.Parameters.Add("@user_id", System.Data.SqlDbType.Int).Value = _userId;
			_selectComm.Parameters.Add("@user_is_privy", System.Data.SqlDbType.Bit).Value = (_userIsPrivy ? 1 : 0);

			SqlDataReader _reader = null;
			List<Client> _ret = new List<Client>();
			try
			{
				_reader = _selectComm.ExecuteReader();

				if (_reader.HasRows)
				{
					while (_reader.Read())
					{
						Client _client = new Client(_reader);
						_ret.Add(_client);
					}

				}
			}
			catch (Exception err)
			{
				iErr = err;
			}
			finally
			{
				if (_reader != null)
				{
					_reader.Close();
					_reader.Dispose();
				}
				if (_selectComm != null)
				{
					_selectComm.Dispose();
				}
				if (_cnn != null)
				{
					_cnn.Close();
					_cnn.Dispose();
				}
			}

			return _ret;
		}



		/// <summary>
		/// Only org and office go into the array, as [0] and [1].
		/// </summary>
		public static List<Client> SearchClientSnapShot(int iOrgId, int iOfficeId, out Exception iErr)
		{
			return SearchClientSnapShot(new object[] { iOrgId, iOfficeId }, out iErr);
		}

		/// <summary>
		/// Get All Clients, which do not have snapshot. This method should call after initial full invoice
		/// </summary>
		/// <param name="iArgs"></param>
		/// <param name="iErr"></param>
		/// <returns></returns>
		public static List<Client> SearchClientSnapShot(object[] iArgs, out Exception iErr)
		{
			iErr = null;
			// The remote path uses the SendWebApiRequest overload without a completion handler and
			// takes the error through an out parameter. It returns null on failure or on a blank
			// reply.
			if (AppSettings.IsNetwork && !AppSettings.IsServer)//network and not server
			{
				string _args = JsonConvert.SerializeObject(iArgs);
				_args = BLUE.Global.DAO.GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("SearchClientSnapShot"), _args, MethodType.Post, out iErr);
				if (iErr == null && !string.IsNullOrWhiteSpace(_args))
				{
					return Client.ParseClientList(_args, true);
				}

				return null;
			}
			int _orgId = Convert.ToInt32(iArgs[0]);
			int _offId = Convert.ToInt32(iArgs[1]);
			// The query returns active clients (status = 1) of the org that are linked to the
			// office through cClientLUT. It leaves out any client that already has a snapshot for
			// that org and office with a nonzero balance or credit. For example, a client whose
			// only snapshot has all four amounts at 0 is still returned, while one with ins_credit
			// = 5 is excluded. The names are decrypted into fn, mn and ln, and CONVERT to NVARCHAR
			// without a length keeps at most 30 characters.
			string _command = "SELECT a.*, " +
					 "CONVERT(NVARCHAR, DecryptByPassPhrase(@ramz, a.efn)) AS fn,  " +
					 "CONVERT(NVARCHAR, DecryptByPassPhrase(@ramz, a.emn)) AS mn,  " +
					 "CONVERT(NVARCHAR, DecryptByPassPhrase(@ramz, a.eln)) AS ln   " +
					 "FROM cClient AS a INNER JOIN cClientLUT AS b ON a.id = b.client_id " 
					+ "WHERE a.id not in (select client_id from cClientSnapshots where org_id = @org_id"
					+ " and off_id = @off_id and (pat_bill <> 0 or ins_bill <> 0 or pat_credit <> 0 or ins_credit <> 0)) " +
					" and a.org_id = @org_id and b.office_id = @off_id and status = 1";
			SqlConnection _cnn = BLUE.Global.DAO.ConnectionManager.SqlConnect();
			SqlCommand _selectComm = new SqlCommand(_command, _cnn);
			// This is parameterized text rather than a procedure, so @org_id and @off_id are each
			// bound once and used in both the subquery and the outer filter.
			_selectComm.CommandType = System.Data.CommandType.Text;
			_selectComm.Parameters.Add("@ramz", System.Data.SqlDbType.NVarChar).Value = Ramz.spRamz;
			_selectComm.Parameters.Add("@org_id", System.Data.SqlDbType.Int).Value = _orgId;
			_selectComm.Parameters.Add("@off_id", System.Data.SqlDbType.Int).Value = _offId;

			SqlDataReader _reader = null;
			List<Client> _ret = new List<Client>();
			try
			{
				_reader = _selectComm.ExecuteReader();

				if (_reader.HasRows)
				{
					while (_reader.Read())
					{
						Client _client = new Client(_reader);
						_ret.Add(_client);
					}

				}
			}
			catch (Exception err)
			{
				iErr = err;
			}
			finally
			{
				if (_reader != null)
				{
					_reader.Close();
					_reader.Dispose();
				}
				if (_selectComm != null)
				{
					_selectComm.Dispose();
				}
				if (_cnn != null)
				{
					_cnn.Close();
					_cnn.Dispose();
				}
			}

			return _ret;
		}

		/// <summary>
		/// Dates are sent as Ticks so they pass through JSON as plain longs and are rebuilt exactly
		/// on the other side.
		/// </summary>
		public static bool ClientChangeOfficeAssign(int iClientId, int iOfficeId, int iUserId, bool iDoAssign, bool iSetAsDefault,
			DateTime iFromDate, DateTime iToDate, out Exception iErr)
		{
			return ClientChangeOfficeAssign(new object[] { iClientId, iOfficeId, iUserId, 
				iDoAssign, iSetAsDefault, iFromDate.Ticks, iToDate.Ticks }, out iErr);
		}

		/// <summary>
		/// iArgs layout is [0] client, [1] office, [2] user, [3] assign flag, [4] set-as-default
		/// flag, [5] from ticks, [6] to ticks. The remote path uses PUT and deserializes a bool
		/// reply. ret stays false on a remote error or a blank reply.
		/// </summary>
		public static bool ClientChangeOfficeAssign(object[] iArgs, out Exception iErr)
		{
			iErr = null;
			bool ret = false;
			if (AppSettings.IsNetwork && !AppSettings.IsServer)//network and not server
			{
				string _args = JsonConvert.SerializeObject(iArgs);
				_args = BLUE.Global.DAO.GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("ClientChangeOfficeAssign"), _args, MethodType.Put, out iErr);
				if (iErr == null && !string.IsNullOrWhiteSpace(_args))
				{
					ret = JsonConvert.DeserializeObject<bool>(_args);
				}
			}
			else
			{
				int _clientId = Convert.ToInt32(iArgs[0]);
				int _officeId = Convert.ToInt32(iArgs[1]);
				int _userId = Convert.ToInt32(iArgs[2]);
				bool _doAssign = (bool)iArgs[3];
				bool _setDef = (bool)iArgs[4];
				// new DateTime(ticks) produces a value of Unspecified kind, whatever kind the
				// caller's DateTime had.
				DateTime _timeFrom = new DateTime(Convert.ToInt64(iArgs[5]));
				DateTime _timeTo = new DateTime(Convert.ToInt64(iArgs[6]));
				SqlConnection _cnn = BLUE.Global.DAO.ConnectionManager.SqlConnect();
				SqlCommand _updateComm = new SqlCommand("ClientLUTSave", _cnn);
				_updateComm.CommandType = System.Data.CommandType.StoredProcedure;
				_updateComm.Parameters.Add("@client_id", System.Data.SqlDbType.Int).Value = _clientId;
				_updateComm.Parameters.Add("@office_id", System.Data.SqlDbType.Int).Value = _officeId;
				_updateComm.Parameters.Add("@user_id", System.Data.SqlDbType.Int).Value = _userId;
				_updateComm.Parameters.Add("@doAssign", System.Data.SqlDbType.Bit).Value = (_doAssign ? 1 : 0);
				_updateComm.Parameters.Add("@setDef", System.Data.SqlDbType.Bit).Value = (_setDef ? 1 : 0);
				_updateComm.Parameters.Add("@tFrom", System.Data.SqlDbType.DateTime);
				_updateComm.Parameters.Add("@tTo", System.Data.SqlDbType.DateTime);
				if (_timeFrom == DateTime.MinValue)
				{
					_updateComm.Parameters["@tFrom"].Value = System.DBNull.Value;
				}
				else
				{
					_updateComm.Parameters["@tFrom"].Value = _timeFrom;
				}

				if (_timeTo == DateTime.MaxValue)
				{
					_updateComm.Parameters["@tTo"].Value = System.DBNull.Value;
				}
				else
				{
					_updateComm.Parameters["@tTo"].Value = _timeTo;
				}


				try
				{
					_updateComm.ExecuteNonQuery();
					// ret becomes true as soon as the procedure returns without throwing. The
					// affected row count is not checked.
					ret = true;
				}

				catch (Exception err)
				{
					iErr = err;
				}
				finally
				{
					if (_updateComm != null) _updateComm.Dispose();
					if (_cnn != null)
					{
						_cnn.Close();
						_cnn.Dispose();
					}
				}
			}
			return ret;
		}



		public static bool ClientUpdateImagefile(int iClientId, int iUserId, string iImagefile, out Exception iErr)
		{
			return ClientUpdateImagefile(new object[] { iClientId, iUserId, iImagefile }, out iErr);
		}

		/// <summary>
		/// iArgs layout is [0] client id, [1] user id, [2] image file text. Convert.ToString turns
		/// a null element into an empty string, so a null image name is written as empty text.
		/// </summary>
		public static bool ClientUpdateImagefile(object[] iArgs, out Exception iErr)
		{
			iErr = null;
			bool ret = false;
			if (AppSettings.IsNetwork && !AppSettings.IsServer)//network and not server
			{
				string _args = JsonConvert.SerializeObject(iArgs);
				_args = BLUE.Global.DAO.GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("ClientUpdateImagefile"), _args, MethodType.Put, out iErr);
				if (iErr == null && !string.IsNullOrWhiteSpace(_args))
				{
					ret = JsonConvert.DeserializeObject<bool>(_args);
				}
			}
			else
			{
				int _clientId = Convert.ToInt32(iArgs[0]);
				int _userId = Convert.ToInt32(iArgs[1]);
				string _clientImage = Convert.ToString(iArgs[2]);
				SqlConnection _cnn = BLUE.Global.DAO.ConnectionManager.SqlConnect();
				SqlCommand _updateComm = new SqlCommand("UPDATE cClient SET imageFile=@imageFile WHERE id=" + _clientId.ToString(), _cnn);
				_updateComm.CommandType = System.Data.CommandType.Text;
				_updateComm.Parameters.Add("@imageFile", System.Data.SqlDbType.NVarChar).Value = (object)_clientImage ?? System.DBNull.Value;

				try
				{
					_updateComm.ExecuteNonQuery();
					// The history record is written only after the update succeeded, with
					// RefPrimaryObject.Id set to the client id. HistoryItemAdd reuses iErr, so the
					// method can return true while iErr holds a history error.
					var history = new HistoryItem(_clientId, _userId, BLUE.Abstract.ActionTypes.ChangeClientPicture);
					history.RefPrimaryObject = new Global.Abstract.ClassBase();
					history.RefPrimaryObject.Id = _clientId;
					HistoryItemAdd(history, out iErr);
					ret = true;
				}
				catch (Exception err)
				{
					iErr = err;
				}
				finally
				{
					if (_updateComm != null) _updateComm.Dispose();
					if (_cnn != null)
					{
						_cnn.Close();
						_cnn.Dispose();
					}
				}
			}
			return ret;
		}

		public static bool ClientUpdateExtractedTeeth(int iClientId, int iUserId, string iExtractedTeeth, out Exception iErr)
		{
			return ClientUpdateExtractedTeeth(new object[] { iClientId, iUserId, iExtractedTeeth }, out iErr);
		}

		/// <summary>
		/// This uses the same [client id, user id, value] layout as the image update, but records
		/// no history afterwards.
		/// </summary>
		public static bool ClientUpdateExtractedTeeth(object[] iArgs, out Exception iErr)
		{
			iErr = null;
			bool ret = false;
			if (AppSettings.IsNetwork && !AppSettings.IsServer)//network and not server
			{
				string _args = JsonConvert.SerializeObject(iArgs);
				_args = BLUE.Global.DAO.GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("ClientUpdateExtractedTeeth"), _args, MethodType.Put, out iErr);
				if (iErr == null && !string.IsNullOrWhiteSpace(_args))
				{
					ret = JsonConvert.DeserializeObject<bool>(_args);
				}
			}
			else
			{
				int _clientId = Convert.ToInt32(iArgs[0]);//kept for readability and consistancy
				int _userId = Convert.ToInt32(iArgs[1]);//kept for readability and consistancy
				string _clientValue = Convert.ToString(iArgs[2]);
				SqlConnection _cnn = BLUE.Global.DAO.ConnectionManager.SqlConnect();
				SqlCommand _updateCommm = new SqlCommand("UPDATE cClient SET extractTeeth = @extractTeeth" +
					" WHERE id = " + _clientId.ToString(), _cnn);
				_updateCommm.CommandType = System.Data.CommandType.Text;
				_updateCommm.Parameters.Add("@extractTeeth", System.Data.SqlDbType.NVarChar).Value = (object)_clientValue ?? System.DBNull.Value;

				try
				{
					_updateCommm.ExecuteNonQuery();
					ret = true;
				}
				catch (Exception err)
				{
					iErr = err;
				}
				finally
				{
					if (_updateCommm != null) _updateCommm.Dispose();
					if (_cnn != null)
					{
						_cnn.Close();
						_cnn.Dispose();
					}
				}
			}
			return ret;
		}

		public static bool ClientUpdateStatus(int iClientId, int iUserId, StatusType iStatus, out Exception iErr)
		{
			return ClientUpdateStatus(new object[] { iClientId, iUserId, iStatus }, out iErr);
		}

		/// <summary>
		/// iArgs layout is [0] client id, [1] user id, [2] StatusType number. The numeric status is
		/// written into the UPDATE text.
		/// </summary>
		public static bool ClientUpdateStatus(object[] iArgs, out Exception iErr)
		{
			iErr = null;
			bool ret = false;
			if (AppSettings.IsNetwork && !AppSettings.IsServer)//network and not server
			{
				string _args = JsonConvert.SerializeObject(iArgs);
				_args = BLUE.Global.DAO.GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("ClientUpdateStatus"), _args, MethodType.Put, out iErr);
				if (iErr == null && !string.IsNullOrWhiteSpace(_args))
				{
					ret = JsonConvert.DeserializeObject<bool>(_args);
				}
			}
			else
			{
				int _clientId = Convert.ToInt32(iArgs[0]);
				int _userId = Convert.ToInt32(iArgs[1]);
				StatusType _clienStatus = (StatusType)Convert.ToInt16(iArgs[2]);
				SqlConnection _cnn = BLUE.Global.DAO.ConnectionManager.SqlConnect();
				SqlCommand _updateComm = new SqlCommand("UPDATE cClient SET status = " + ((short)_clienStatus).ToString() +
					" WHERE id = " + _clientId.ToString(), _cnn);
				_updateComm.CommandType = System.Data.CommandType.Text;

				try
				{
					_updateComm.ExecuteNonQuery();
					var history = new HistoryItem(_clientId, _userId, BLUE.Abstract.ActionTypes.ChangeClientStatus);
					history.RefPrimaryObject = new Global.Abstract.ClassBase();
					// Here the history's RefPrimaryObject.Id holds the new status value, not the
					// client id. For example, status 1 is stored as Id 1.
					history.RefPrimaryObject.Id = (short)_clienStatus;
					HistoryItemAdd(history, out iErr);
					ret = true;
				}
				catch (Exception err)
				{
					iErr = err;
				}
				finally
				{
					if (_updateComm != null) _updateComm.Dispose();
					if (_cnn != null)
					{
						_cnn.Close();
						_cnn.Dispose();
					}
				}
			}
			return ret;
		}


		public static bool ClientUpdateDefaultUser(int iClientId, int iDefUserId, out Exception iErr)
		{
			return ClientUpdateDefaultUser(new object[] { iClientId, iDefUserId }, out iErr);
		}

		/// <summary>
		/// iArgs layout is [0] client id, [1] new default user id. No history is recorded.
		/// </summary>
		public static bool ClientUpdateDefaultUser(object[] iArgs, out Exception iErr)
		{
			iErr = null;
			bool ret = false;

			if (AppSettings.IsNetwork && !AppSettings.IsServer)//network and not server
			{
				string _args = JsonConvert.SerializeObject(iArgs);
				_args = BLUE.Global.DAO.GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("ClientUpdateDefaultUser"), _args, MethodType.Put, out iErr);
				if (iErr == null && !string.IsNullOrWhiteSpace(_args))
				{
					ret = JsonConvert.DeserializeObject<bool>(_args);
				}
			}
			else
			{
				int _clientId = Convert.ToInt32(iArgs[0]);
				int _defUserId = Convert.ToInt32(iArgs[1]);
				SqlConnection _cnn = BLUE.Global.DAO.ConnectionManager.SqlConnect();
				SqlCommand _updateComm = new SqlCommand("UPDATE cClient SET defUser_id = " + _defUserId.ToString() + " WHERE id = " + _clientId.ToString(), _cnn);
				_updateComm.CommandType = System.Data.CommandType.Text;

				try
				{
					_updateComm.ExecuteNonQuery();
					ret = true; 
				}
				catch (Exception err)
				{
					iErr = err;
				}
				finally
				{
					if (_updateComm != null) _updateComm.Dispose();
					if (_cnn != null)
					{
						_cnn.Close();
						_cnn.Dispose();
					}
				}
			}
			return ret;
		}

		public static bool ClientUpdateCurrentStatus(int iClientId, int iUserId, ClientCurrentStatus iStatus, out Exception iErr)
		{
			return ClientUpdateCurrentStatus(new object[] { iClientId, iUserId, iStatus }, out iErr);
		}

		/// <summary>
		/// iArgs layout is [0] client id, [1] user id, [2] ClientCurrentStatus number. The remote
		/// path also broadcasts the change over SignalR. The local path instead writes the column
		/// and a history record, with the status value as RefPrimaryObject.Id.
		/// </summary>
		public static bool ClientUpdateCurrentStatus(object[] iArgs, out Exception iErr)
		{
			iErr = null;
			bool ret = false;

			if (AppSettings.IsNetwork && !AppSettings.IsServer)//network and not server
			{
				string _args = JsonConvert.SerializeObject(iArgs);
				_args = BLUE.Global.DAO.GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("ClientUpdateCurrentStatus"), _args, MethodType.Put, out iErr);
				if (iErr == null && !string.IsNullOrWhiteSpace(_args))
				{
					ret = JsonConvert.DeserializeObject<bool>(_args);

					// The id and status are read again from the array so they can be placed in the
					// broadcast payload.
					int iId = Convert.ToInt32(iArgs[0]);
					ClientCurrentStatus iStatus = (ClientCurrentStatus)Convert.ToInt16(iArgs[2]);

					// A broadcast is sent only when a hub exists, the status is not GoingOut, and
					// HasVersionReception is off. It depends on a non-blank, error-free reply, not
					// on whether that reply deserialized to true.
					if (MessagesHub != null && iStatus!= ClientCurrentStatus.GoingOut && !AppSettings.HasVersionReception)
					{
						try
						{					
							// The first argument is the int array [org, office, client, status,
							// -1], followed by three empty arrays. Invoke is asynchronous, so
							// faults surface in the continuation, not in this try.
							MessagesHub.Invoke("PatientStatusChange", new object[] { new int[] {
								AppSettings.Terminal.OrganizationId, AppSettings.Terminal.OfficeId, iId, (int)iStatus, -1 }, new string[] { }, new object[] { }, new object[] { } })
								.ContinueWith(t =>
								{
									Exception ex = t.Exception;
									if (ex != null)
									{
										// Faults from the hub call are only logged. They do not
										// change ret or iErr.
										LogDAO.Write("ClientDAO.UpdateCurrentStatus", AppSettings.ApplicationName, ex, EventLogEntryType.Error, "MessageHub.Invoke PatientStatusChange failed (internal)", true);
									}
								});
						}
						catch (Exception e)
						{
							// This catches exceptions that Invoke throws synchronously, before any
							// task exists. It only logs a message.
							LogDAO.Write("ClientUpdateCurrentStatus", "ClientDAO", null, EventLogEntryType.Error, "MessageHub.Invoke PatientStatusChange failed(outer).", true);
						}

					}
				}
			}
			else
			{
				int _clientId = Convert.ToInt32(iArgs[0]);
				int _userId = Convert.ToInt32(iArgs[1]);
				ClientCurrentStatus _iStatus = (ClientCurrentStatus)Convert.ToInt16(iArgs[2]);
				SqlConnection _cnn = BLUE.Global.DAO.ConnectionManager.SqlConnect();
				SqlCommand _updateComm = new SqlCommand("UPDATE cClient SET curStatus = " + ((short)_iStatus).ToString() +
					" WHERE id = " + _clientId.ToString(), _cnn);
				_updateComm.CommandType = System.Data.CommandType.Text;

				try
				{
					_updateComm.ExecuteNonQuery();
					var history = new HistoryItem(_clientId, _userId, BLUE.Abstract.ActionTypes.ChangeClientCurrentStatus);
					history.RefPrimaryObject = new Global.Abstract.ClassBase();
					history.RefPrimaryObject.Id = (short)_iStatus;
					HistoryItemAdd(history, out iErr);
					ret = true;
				}
				catch (Exception err)
				{
					iErr = err;
				}
				finally
				{
					if (_updateComm != null) _updateComm.Dispose();
					if (_cnn != null)
					{
						_cnn.Close();
						_cnn.Dispose();
					}
				}
			}
			return ret;
		}

		public static bool ClientUpdateLastSeen(int iClientId, int iUserId, int iAppointmentId,
			bool iForceLastSeen, DateTime iLastSeen, out Exception iErr)
		{
			return ClientUpdateLastSeen(new object[] { iClientId, iUserId, iAppointmentId, iForceLastSeen, iLastSeen.Ticks }, out iErr);
		}
		/// <summary>
		/// iArgs layout is [0] client, [1] user, [2] appointment id, [3] force flag, [4] last-seen
		/// ticks. The ClientUpdateLastSeen procedure receives all five as parameters.
		/// </summary>
		public static bool ClientUpdateLastSeen(object[] iArgs, out Exception iErr)
		{
			iErr = null;
			bool ret = false;
			if (AppSettings.IsNetwork && !AppSettings.IsServer)//network and not server
			{
				string _args = JsonConvert.SerializeObject(iArgs);
				_args = BLUE.Global.DAO.GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("ClientUpdateLastSeen"), _args, MethodType.Put, out iErr);
				if (iErr == null && !string.IsNullOrWhiteSpace(_args))
				{
					ret = JsonConvert.DeserializeObject<bool>(_args);
				}
			}
			else
			{
				int _clientId = Convert.ToInt32(iArgs[0]);
				int _userId = Convert.ToInt32(iArgs[1]);
				int _appId = Convert.ToInt32(iArgs[2]);
				bool _force = Convert.ToBoolean(iArgs[3]);
				DateTime _lastSeen = new DateTime(Convert.ToInt64(iArgs[4]));
				SqlConnection _cnn = BLUE.Global.DAO.ConnectionManager.SqlConnect();
				SqlCommand _updateComm = new SqlCommand("ClientUpdateLastSeen", _cnn);
				_updateComm.CommandType = System.Data.CommandType.StoredProcedure;
				_updateComm.Parameters.Add("@client_id", System.Data.SqlDbType.Int).Value = _clientId;
				_updateComm.Parameters.Add("@user_id", System.Data.SqlDbType.Int).Value = _userId;
				_updateComm.Parameters.Add("@app_id", System.Data.SqlDbType.Int).Value = _appId;
				_updateComm.Parameters.Add("@force", System.Data.SqlDbType.Bit).Value = (_force ? 1 : 0);
				_updateComm.Parameters.Add("@tlast", System.Data.SqlDbType.DateTime);
				// Ticks of 0 rebuild DateTime.MinValue, which is sent as NULL for @tlast.
				if (_lastSeen == DateTime.MinValue)
				{
					_updateComm.Parameters["@tlast"].Value = System.DBNull.Value;
				}
				else
				{
					_updateComm.Parameters["@tlast"].Value = _lastSeen;
				}
				try
				{
					_updateComm.ExecuteNonQuery();
					ret = true;
				}
				catch (Exception err)
				{
					iErr = err;
				}
				finally
				{
					if (_updateComm != null) _updateComm.Dispose();
					if (_cnn != null)
					{
						_cnn.Close();
						_cnn.Dispose();
					}
				}
			}
			return ret;
		}

		/// <summary>
		/// The typed values are packed as [client id, user id, verified-date ticks], following the
		/// same positional and Ticks convention as the other wrappers.
		/// </summary>
		public static bool ClientSetInfoLastVerified(int iClientId, int iUserId, DateTime iDateInfoLastVerified, out Exception iErr)
		{
			return ClientSetInfoLastVerified(new object[] { iClientId, iUserId, iDateInfoLastVerified.Ticks }, out iErr);
		}
	}
}
