/*
 * Reads and writes client sessions, call transactions and body records in SQL Server, or forwards
 * the same request to a remote DAO web API when the application runs as a networked client rather
 * than as the server. Most operations come in pairs: a typed overload packs its arguments into an
 * object array and calls the array overload, which serves both the local and the remote path. The
 * array overload checks AppSettings first. On a networked client it serializes the array to JSON,
 * sends it under the method's caller name and deserializes the reply; otherwise it unpacks the
 * array by position, runs a stored procedure or parameterized query, and disposes the reader,
 * command and connection in a finally block. Failures inside the database call are not thrown but
 * returned through iErr, together with a default result.
 */
using System;
using System.Collections.Generic;
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using BLUE.Abstract;
using BLUE.Abstract.Generic;
using System.Data.SqlClient;
using Newtonsoft.Json;
using System.Security.Claims;
using BLUE.Global.Tools;
using System.Data;

namespace BLUE.DB.Generic
{
  public static partial class ClientDAO
  {
      #region Client Sessions

      /// <summary>
      /// Closes a client session through the ClientSessionClose stored procedure and returns true
      /// only when the procedure runs without an exception; a false result comes with iErr set.
      /// </summary>
      public static Boolean ClientSessionClose(object[] iArgs, out Exception iErr)
      {
          iErr = null;           
          Boolean mRetVal = false;  

          // On a networked client the call is forwarded as JSON and the boolean is read from the
          // reply body; an error reported in iErr, or a blank reply, leaves the result false.
          if (AppSettings.IsNetwork && (AppSettings.IsServer == false))
          {
              String mArgs = JsonConvert.SerializeObject(iArgs);
              mArgs = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("ClientSessionClose"), mArgs, MethodType.Post, out iErr);
              if ((iErr == null) && (!String.IsNullOrWhiteSpace(mArgs)))
              {
                  mRetVal = JsonConvert.DeserializeObject<Boolean>(mArgs);
              }
              return mRetVal;

          }

          // The array positions are fixed: row id, client id, user id, organization id. A short
          // array throws IndexOutOfRangeException here, outside the try, so it is not turned into
          // iErr. Convert.ToInt32 accepts boxed ints, the Int64 values JSON produces, and numeric
          // strings alike.
          int mId = Convert.ToInt32(iArgs[0]);
          int mClientId = Convert.ToInt32(iArgs[1]);
          int mUserId = Convert.ToInt32(iArgs[2]);
          int mOrgId = Convert.ToInt32(iArgs[3]);

          // SqlConnect runs before the try block, so anything it throws propagates to the caller
          // instead of being returned in iErr.
          SqlConnection mConn = ConnectionManager.SqlConnect();
          SqlCommand mCmd = new SqlCommand("ClientSessionClose", mConn);
          mCmd.CommandType = CommandType.StoredProcedure;

          mCmd.Parameters.Add("@id", SqlDbType.Int).Value = mId;
          mCmd.Parameters.Add("@client_id", SqlDbType.Int).Value = mClientId;
          mCmd.Parameters.Add("@user_id", SqlDbType.Int).Value = mUserId;
          mCmd.Parameters.Add("@org_id", SqlDbType.Int).Value = mOrgId;

          try
          {              
              mCmd.ExecuteNonQuery();
              // Reached only if ExecuteNonQuery did not throw; the affected-row count is not
              // checked, so the result reports that the procedure ran, not how many rows it
              // changed.
              mRetVal = true;
          }
          catch (Exception e)
          {
              iErr = e;
          }
          finally
          {
              // Runs whether or not the procedure failed, disposing the command before closing and
              // disposing the connection it used.
              if (mCmd != null)
              {
                  mCmd.Dispose();
              }
              if (mConn != null)
              {
                  mConn.Close();
                  mConn.Dispose();
              }
          }

          return mRetVal;      
      }

      #endregion

      #region Call Transaction

      /// <summary>
      /// Wraps the transaction as the single element of the argument array so both overloads share
      /// one implementation.
      /// </summary>
      public static ClientCallTransaction ClientCallTransactionSave(ClientCallTransaction iClientCallTransaction, out Exception iErr)
      {
          return ClientCallTransactionSave(new Object[1] { iClientCallTransaction }, out iErr);      
      }

      public static ClientCallTransaction ClientCallTransactionSave(object[] iArgs, out Exception iErr)
      {
          iErr = null;
          // Pre-set so that a remote call which fails or returns nothing still yields a non-null
          // transaction.
          ClientCallTransaction mRetVal = new ClientCallTransaction(); 

          if (AppSettings.IsNetwork && (AppSettings.IsServer == false))
          {
              String mArgs = JsonConvert.SerializeObject(iArgs);
              mArgs = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("ClientCallTransactionSave"), mArgs, MethodType.Post, out iErr);
              if ((iErr == null) && (!String.IsNullOrWhiteSpace(mArgs)))
              {
                  mRetVal = JsonConvert.DeserializeObject<ClientCallTransaction>(mArgs);
              }
              return mRetVal;
          }

          // An element that is a Json.NET JObject, as produced when the array itself was
          // deserialized from JSON, is rebuilt into the entity from its JSON text; any other
          // element must already be a ClientCallTransaction or the cast throws
          // InvalidCastException outside the try.
          if (iArgs[0] is Newtonsoft.Json.Linq.JObject)
          {
              mRetVal = JsonConvert.DeserializeObject<ClientCallTransaction>(iArgs[0].ToString());
          }
          else
          {
              mRetVal = (ClientCallTransaction)iArgs[0];
          }

          SqlConnection mConn = ConnectionManager.SqlConnect();
          SqlCommand mCmd = new SqlCommand("ClientCallTraxSave", mConn);
          mCmd.CommandType = CommandType.StoredProcedure;

          mCmd.Parameters.Add("@client_id", SqlDbType.Int).Value = mRetVal.ClientId;
          mCmd.Parameters.Add("@org_id", SqlDbType.Int).Value = mRetVal.OrgId;
          // Enum values are narrowed to short and sent in Int parameters, so the procedure
          // receives their numeric values.
          mCmd.Parameters.Add("@typ", SqlDbType.Int).Value = (short)mRetVal.Type;
          mCmd.Parameters.Add("@status", SqlDbType.Int).Value = (short)mRetVal.Status;
          mCmd.Parameters.Add("@dateRequested", SqlDbType.DateTime).Value = mRetVal.TimeRequested;
          // Added without a value and filled below, because DateTime.MaxValue serves as the marker
          // for no return time and has to be sent as SQL NULL.
          mCmd.Parameters.Add("@dateReturned", SqlDbType.DateTime);
          mCmd.Parameters.Add("@objData", SqlDbType.NText).Value = mRetVal.ObjData;
          mCmd.Parameters.Add("@ref_id", SqlDbType.Int).Value = mRetVal.RefId;
          mCmd.Parameters.Add("@ref_typ", SqlDbType.Int).Value = (short)mRetVal.RefType;
          mCmd.Parameters.Add("@contactNum", SqlDbType.NText).Value = mRetVal.ContactNumber;
          // For example, a transaction whose TimeReturned is still DateTime.MaxValue is stored
          // with a NULL return date; any other value is sent unchanged.
          if (mRetVal.TimeReturned == DateTime.MaxValue)
          {
              mCmd.Parameters["@dateReturned"].Value = DBNull.Value;
          }
          else
          {
              mCmd.Parameters["@dateReturned"].Value = mRetVal.TimeReturned;
          }
          // InputOutput: the current Id goes in, and whatever value the procedure leaves in @id is
          // read back after execution, so an Id of 0 is replaced by the value the procedure
          // writes.
          mCmd.Parameters.Add("@id", SqlDbType.BigInt);
          mCmd.Parameters["@id"].Direction = ParameterDirection.InputOutput;
          mCmd.Parameters["@id"].Value = mRetVal.Id;

          try
          {
              mCmd.ExecuteNonQuery();
              // Read inside the try, so a value that cannot be converted to Int64 is reported
              // through iErr; on any failure the returned transaction keeps the Id it was passed
              // with.
              mRetVal.Id = Convert.ToInt64(mCmd.Parameters["@id"].Value);
          }
          catch (Exception e)
          {
              iErr = e;
          }
          finally
          {
              if (mCmd != null)
              {
                  mCmd.Dispose();
              }
              if (mConn != null)
              {
                  mConn.Close();
                  mConn.Dispose();
              }
          }

          return mRetVal;      
      }

      /// <summary>
      /// Boxes the id as the single array element; the array overload converts it back with
      /// Convert.ToInt64.
      /// </summary>
      public static ClientCallTransaction ClientCallTransactionGetById(Int64 iClientCallTransactionId, out Exception iErr)
      {
          return ClientCallTransactionGetById(new Object[1] { iClientCallTransactionId }, out iErr);
      }


      /// <summary>
      /// Loads one call transaction by its Int64 id from cClientCallTrax. When no row matches or
      /// the query fails, the result is a transaction built by the parameterless constructor rather
      /// than null, so a miss is told apart only through iErr or the object's fields.
      /// </summary>
      public static ClientCallTransaction ClientCallTransactionGetById(object[] iArgs, out Exception iErr)
      {
          iErr = null;
          ClientCallTransaction mRetVal = new ClientCallTransaction(); 

          if (AppSettings.IsNetwork && (AppSettings.IsServer == false))
          {
              String mArgs = JsonConvert.SerializeObject(iArgs);
              // Reads are forwarded with MethodType.Get and saves with MethodType.Post; the
              // argument array is serialized to JSON either way.
              mArgs = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("ClientCallTransactionGetById"), mArgs, MethodType.Get, out iErr);
              if ((iErr == null) && (!String.IsNullOrWhiteSpace(mArgs)))
              {
                  mRetVal = JsonConvert.DeserializeObject<ClientCallTransaction>(mArgs);
              }
              return mRetVal;
          }

          Int64 mClientCallTransactionId = Convert.ToInt64(iArgs[0]);

          SqlConnection mConn = ConnectionManager.SqlConnect();
          SqlCommand mCmd = new SqlCommand("SELECT a.* FROM cClientCallTrax a " +
                                           " WHERE a.id = @id", mConn);
          mCmd.CommandType = CommandType.Text;
          mCmd.Parameters.Add("@id", SqlDbType.BigInt).Value = mClientCallTransactionId;
          SqlDataReader mReader = null;

          try
          {
              mReader = mCmd.ExecuteReader();
              // Only the first row is read into the result; any further rows would be ignored.
              if (mReader.HasRows)
              {
                  mReader.Read();
                  mRetVal = new ClientCallTransaction(mReader);
              }
          }
          catch (Exception e)
          {
              iErr = e;
          }
          finally
          {
              // Disposal order is reader, command, then connection, so the reader is released
              // before the connection it reads from is closed.
              if (mReader != null)
              {
                  mReader.Close();
                  mReader.Dispose();
              }
              if (mCmd != null)
              {
                  mCmd.Dispose();
              }
              if (mConn != null)
              {
                  mConn.Close();
                  mConn.Dispose();
              }
          }

          return mRetVal;      
      }

      /// <summary>
      /// The status enum is boxed into the array; the array overload turns it back into StatusType
      /// through Convert.ToInt16.
      /// </summary>
      public static List<ClientCallTransaction> ClientCallTransactionGet(Int32 iOrgId, 
                                                                         Int32 iClientId,
                                                                         StatusType iStatus,
                                                                         out Exception iErr)
      {
          return ClientCallTransactionGet(new Object[3] { iOrgId, iClientId, iStatus }, out iErr);      
      }

      /// <summary>
      /// Lists call transactions for one organization and client, optionally narrowed to one
      /// status. Locally an empty list, not null, comes back when nothing matches; if reading fails
      /// part way, the rows read before the failure stay in the list and iErr is set.
      /// </summary>
      public static List<ClientCallTransaction> ClientCallTransactionGet(object[] iArgs, out Exception iErr)
      {
          iErr = null;
          List<ClientCallTransaction> mRetVal = new List<ClientCallTransaction>(); ;

          if (AppSettings.IsNetwork && (AppSettings.IsServer == false))
          {
              String mArgs = JsonConvert.SerializeObject(iArgs);
              mArgs = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("ClientCallTransactionGet"), mArgs, MethodType.Get, out iErr);
              if ((iErr == null) && (!String.IsNullOrWhiteSpace(mArgs)))
              {
                  mRetVal = JsonConvert.DeserializeObject<List<ClientCallTransaction>>(mArgs);
              }
              return mRetVal;
          }

          Int32 mOrgId = Convert.ToInt32(iArgs[0]);
          Int32 mClientId = Convert.ToInt32(iArgs[1]);
          // Convert.ToInt16 accepts both a boxed StatusType from the typed overload and the plain
          // integer a JSON round trip produces, so either route yields the same enum value.
          StatusType mStatus = (StatusType)Convert.ToInt16(iArgs[2]);

          SqlConnection mConn = ConnectionManager.SqlConnect();

          // A status whose numeric value is -1 disables the status filter: with @status = -1 the
          // first test is true for every row, so all transactions of that org and client come
          // back, while a status of 2 matches only rows whose status is 2.
          SqlCommand mCmd = new SqlCommand("SELECT a.* FROM cClientCallTrax a " +
                                           " WHERE a.org_id = @org_id" +
                                           " AND a.client_id = @client_id" +
                                           " AND (-1 = @status OR a.status = @status)", mConn);
          mCmd.CommandType = CommandType.Text;
          mCmd.Parameters.Add("@org_id", SqlDbType.Int).Value = mOrgId;
          mCmd.Parameters.Add("@client_id", SqlDbType.Int).Value = mClientId;
          mCmd.Parameters.Add("@status", SqlDbType.Int).Value = (Int16)mStatus;
          SqlDataReader mReader = null;

          try
          {
              mReader = mCmd.ExecuteReader();
              if (mReader.HasRows)
              {
                  // Each row becomes its own ClientCallTransaction through the reader constructor;
                  // the query has no ORDER BY, so the list order is whatever the server returns.
                  while (mReader.Read())
                  {
                      ClientCallTransaction c = new ClientCallTransaction(mReader);

                      mRetVal.Add(c);
                  }
              }
          }
          catch (Exception e)
          {
              iErr = e;
          }
          finally
          {
              if (mReader != null)
              {
                  mReader.Close();
                  mReader.Dispose();
              }
              if (mCmd != null)
              {
                  mCmd.Dispose();
              }
              if (mConn != null)
              {
                  mConn.Close();
                  mConn.Dispose();
              }
          }

          return mRetVal;      
      }

      #endregion      

      #region Body Record

      /// <summary>
      /// Loads a body record by its int id. It has no web API branch, so even on a networked client
      /// it opens a local connection through SqlConnect. It returns null when no row matches or the
      /// query fails, unlike the call transaction lookup, which returns an empty object.
      /// </summary>
      public static ClientBodyRecord ClientBodyRecordGetById(int iId, out Exception iErr)
      {
          iErr = null;
          ClientBodyRecord mRetVal = null;

          SqlConnection mConn = ConnectionManager.SqlConnect();

          SqlCommand mCmd = new SqlCommand("SELECT a.* FROM cClientBodyRecords a " +
                                           " WHERE a.id = @id", mConn);
          mCmd.CommandType = CommandType.Text;
          mCmd.Parameters.Add("@id", SqlDbType.Int).Value = iId;
          SqlDataReader mReader = null;

          try
          {
              mReader = mCmd.ExecuteReader();
              if (mReader.HasRows)
              {
                  mReader.Read();
                  mRetVal = new ClientBodyRecord(mReader);
              }
          }
          catch (Exception e)
          {
              iErr = e;
          }
          finally
          {
              if (mReader != null)
              {
                  mReader.Close();
                  mReader.Dispose();
              }
              if (mCmd != null)
              {
                  mCmd.Dispose();
              }
              if (mConn != null)
              {
                  mConn.Close();
                  mConn.Dispose();
              }
          }

          return mRetVal;
      }

      public static ClientBodyRecord ClientBodyRecordSave(ClientBodyRecord iRecord,Int32 iUserId, out Exception iErr)
      {
          return ClientBodyRecordSave(new object[2] { iRecord, iUserId }, out iErr);      
      }

      public static ClientBodyRecord ClientBodyRecordSave(object[] iArgs, out Exception iErr)
      {
          iErr = null;
          ClientBodyRecord mRetVal = new ClientBodyRecord(); 

          if (AppSettings.IsNetwork && (AppSettings.IsServer == false))
          {
              String mArgs = JsonConvert.SerializeObject(iArgs);
              mArgs = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("ClientBodyRecordSave"), mArgs, MethodType.Post, out iErr);
              if ((iErr == null) && (!String.IsNullOrWhiteSpace(mArgs)))
              {
                  mRetVal = JsonConvert.DeserializeObject<ClientBodyRecord>(mArgs);
              }
              return mRetVal;
          }

          // Same JObject handling as the call transaction save: JSON-produced elements are
          // rebuilt, direct ones are cast.
          if (iArgs[0] is Newtonsoft.Json.Linq.JObject)
          {
              mRetVal = JsonConvert.DeserializeObject<ClientBodyRecord>(iArgs[0].ToString());
          }
          else
          {
              mRetVal = (ClientBodyRecord)iArgs[0];
          }

          Int32 mUserId = Convert.ToInt32(iArgs[1]);
          SqlConnection mConn = ConnectionManager.SqlConnect();
          SqlCommand mCmd = new SqlCommand("ClientBodyRecordSave", mConn);
          mCmd.CommandType = CommandType.StoredProcedure;

          mCmd.Parameters.Add("@client_id", SqlDbType.Int).Value = mRetVal.ClientId;
          // Filled below: DateTime.MinValue, the default of an unset DateTime, is sent as NULL;
          // any other timestamp is passed through.
          mCmd.Parameters.Add("@ttimestamp", SqlDbType.DateTime);
          mCmd.Parameters.Add("@recordTyp", SqlDbType.Int).Value = (short)mRetVal.RecordType;
          mCmd.Parameters.Add("@value", SqlDbType.Float).Value = mRetVal.Value;
          mCmd.Parameters.Add("@note", SqlDbType.NVarChar).Value = mRetVal.Note;
          mCmd.Parameters.Add("@user_id", SqlDbType.Int).Value = mUserId;
          if (mRetVal.Timestamp == DateTime.MinValue)
          {
              mCmd.Parameters["@ttimestamp"].Value = DBNull.Value;
          }
          else
          {
              mCmd.Parameters["@ttimestamp"].Value = mRetVal.Timestamp;
          }          
          mCmd.Parameters.Add("@id", SqlDbType.Int);
          mCmd.Parameters["@id"].Direction = ParameterDirection.InputOutput;
          mCmd.Parameters["@id"].Value = mRetVal.Id;

          try
          {
              mCmd.ExecuteNonQuery();
              // A failure here, like one in ExecuteNonQuery, is returned in iErr and leaves the
              // record's Id unchanged.
              mRetVal.Id = Convert.ToInt32(mCmd.Parameters["@id"].Value);
          }
          catch (Exception e)
          {
              iErr = e;
          }
          finally
          {
              if (mCmd != null)
              {
                  mCmd.Dispose();
              }
              if (mConn != null)
              {
                  mConn.Close();
                  mConn.Dispose();
              }
          }

          return mRetVal;      
      }

      public static List<ClientBodyRecord> ClientBodyRecordsGet(Int32 iClientId,
                                                                BodyRecordType iRecordType, 
                                                                out Exception iErr)
      {
          return ClientBodyRecordsGet(new Object[2] { iClientId, iRecordType }, out iErr);      
      }

      /// <summary>
      /// Returns every record of one type for a client, oldest first by ttimestamp; rows with a
      /// NULL ttimestamp sort before all dated rows in SQL Server's ascending order.
      /// </summary>
      public static List<ClientBodyRecord> ClientBodyRecordsGet(object[] iArgs, out Exception iErr)
      {
          iErr = null;
          List<ClientBodyRecord> mRetVal = new List<ClientBodyRecord>(); ;

          if (AppSettings.IsNetwork && (AppSettings.IsServer == false))
          {
              String mArgs = JsonConvert.SerializeObject(iArgs);
              mArgs = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("ClientBodyRecordsGet"), mArgs, MethodType.Get, out iErr);
              if ((iErr == null) && (!String.IsNullOrWhiteSpace(mArgs)))
              {
                  mRetVal = JsonConvert.DeserializeObject<List<ClientBodyRecord>>(mArgs);
              }
              return mRetVal;
          }

          Int32 mClientId = Convert.ToInt32(iArgs[0]);
          // Like the status filter, the record type is accepted either as a boxed enum or as a
          // JSON integer and normalized through Convert.ToInt16.
          BodyRecordType mRecordType = (BodyRecordType)Convert.ToInt16(iArgs[1]);

          SqlConnection mConn = ConnectionManager.SqlConnect();

          // For client 7 and a record type whose value is 3, the list holds that client's type-3
          // rows ordered from the earliest timestamp to the latest.
          SqlCommand mCmd = new SqlCommand("SELECT a.* FROM cClientBodyRecords a " +
                                           " WHERE a.client_id = @client_id" +
                                           " AND recordTyp = @recordTyp" +
                                           " ORDER BY ttimestamp ASC", mConn);
          mCmd.CommandType = CommandType.Text;
          mCmd.Parameters.Add("@client_id", SqlDbType.Int).Value = mClientId;
          mCmd.Parameters.Add("@recordTyp", SqlDbType.Int).Value = (Int16)mRecordType;
          SqlDataReader mReader = null;

          try
          {
              mReader = mCmd.ExecuteReader();
              if (mReader.HasRows)
              {
                  while (mReader.Read())
                  {
                      ClientBodyRecord c = new ClientBodyRecord(mReader);

                      mRetVal.Add(c);
                  }
              }
          }
          catch (Exception e)
          {
              iErr = e;
          }
          finally
          {
              if (mReader != null)
              {
                  mReader.Close();
                  mReader.Dispose();
              }
              if (mCmd != null)
              {
                  mCmd.Dispose();
              }
              if (mConn != null)
              {
                  mConn.Close();
                  mConn.Dispose();
              }
          }

          return mRetVal;      
      }

      public static ClientBodyRecord ClientBodyRecordsGetLatest(Int32 iClientId,
                                                                BodyRecordType iRecordType,
                                                                out Exception iErr)
      {
          return ClientBodyRecordsGetLatest(new Object[2] { iClientId, iRecordType }, out iErr);               
      }

      /// <summary>
      /// Returns the newest record of one type for a client, using the ClientBodyRecordsGet filter
      /// sorted descending with TOP (1). If the client has no such record or the query fails, the
      /// result is a ClientBodyRecord from the parameterless constructor, not null.
      /// </summary>
      public static ClientBodyRecord ClientBodyRecordsGetLatest(object[] iArgs, out Exception iErr)
      {
          iErr = null;
          ClientBodyRecord mRetVal = new ClientBodyRecord();

          if (AppSettings.IsNetwork && (AppSettings.IsServer == false))
          {
              String mArgs = JsonConvert.SerializeObject(iArgs);
              mArgs = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("ClientBodyRecordsGetLatest"), mArgs, MethodType.Get, out iErr);
              if ((iErr == null) && (!String.IsNullOrWhiteSpace(mArgs)))
              {
                  mRetVal = JsonConvert.DeserializeObject<ClientBodyRecord>(mArgs);
              }
              return mRetVal;
          }

          Int32 mClientId = Convert.ToInt32(iArgs[0]);
          BodyRecordType mRecordType = (BodyRecordType)Convert.ToInt16(iArgs[1]);

          SqlConnection mConn = ConnectionManager.SqlConnect();

          // In descending order SQL Server sorts NULL timestamps last, so a row without a
          // timestamp is returned only when no dated row of that type exists; ties on the same
          // timestamp leave the chosen row unspecified.
          SqlCommand mCmd = new SqlCommand("SELECT TOP (1) a.* FROM cClientBodyRecords a " +
                                           " WHERE a.client_id = @client_id" +
                                           " AND recordTyp = @recordTyp" +
                                           " ORDER BY ttimestamp DESC", mConn);
          mCmd.CommandType = CommandType.Text;
          mCmd.Parameters.Add("@client_id", SqlDbType.Int).Value = mClientId;
          mCmd.Parameters.Add("@recordTyp", SqlDbType.Int).Value = (Int16)mRecordType;
          SqlDataReader mReader = null;

          try
          {
              mReader = mCmd.ExecuteReader();
              if (mReader.HasRows)
              {
                  mReader.Read();               
                  mRetVal = new ClientBodyRecord(mReader);                      
              }
          }
          catch (Exception e)
          {
              iErr = e;
          }
          finally
          {
              if (mReader != null)
              {
                  mReader.Close();
                  mReader.Dispose();
              }
              if (mCmd != null)
              {
                  mCmd.Dispose();
              }
              if (mConn != null)
              {
                  mConn.Close();
                  mConn.Dispose();
              }
          }
          return mRetVal;      
      }

      public static List<Int32> ClientBodyRecordsGetTypes(Int32 iClientId, out Exception iErr)
      {
          return ClientBodyRecordsGetTypes(new Object[1] { iClientId },out iErr);          
      }

      /// <summary>
      /// Lists the distinct record type codes for which a client has at least one body record, as
      /// plain ints in ascending order, not as BodyRecordType values; a client without records
      /// yields an empty list.
      /// </summary>
      public static List<Int32> ClientBodyRecordsGetTypes(object[] iArgs, out Exception iErr)
      {
          iErr = null;
          List<Int32> mRetVal = new List<Int32>(); ;

          if (AppSettings.IsNetwork && (AppSettings.IsServer == false))
          {
              String mArgs = JsonConvert.SerializeObject(iArgs);
              mArgs = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("ClientBodyRecordsGetTypes"), mArgs, MethodType.Get, out iErr);
              if ((iErr == null) && (!String.IsNullOrWhiteSpace(mArgs)))
              {
                  mRetVal = JsonConvert.DeserializeObject<List<Int32>>(mArgs);
              }
              return mRetVal;
          }

          Int32 mClientId = Convert.ToInt32(iArgs[0]);

          // For example, if a client has rows of types 3, 1 and 3, DISTINCT with ORDER BY gives
          // the result [1, 3].
          String mQuery = "SELECT DISTINCT recordTyp " +
                          " FROM cClientBodyRecords" +
                          " WHERE client_id = @client_id" + 
                          " ORDER BY recordTyp ASC";

          SqlConnection mConn = ConnectionManager.SqlConnect();

          SqlCommand mCmd = new SqlCommand(mQuery, mConn);
          mCmd.CommandType = CommandType.Text;
          mCmd.Parameters.Add("@client_id", SqlDbType.Int).Value = mClientId;
          SqlDataReader mReader = null;

          try
          {
              mReader = mCmd.ExecuteReader();
              if (mReader.HasRows)
              {
                  while (mReader.Read())
                  {                      
                      // The column is read by name and widened with Convert.ToInt32, so a smallint
                      // or int column both work; a NULL recordTyp would throw here, ending the
                      // loop with the types read so far and iErr set.
                      mRetVal.Add(Convert.ToInt32(mReader["recordTyp"]));
                  }
              }
          }
          catch (Exception e)
          {
              iErr = e;
          }
          finally
          {
              if (mReader != null)
              {
                  mReader.Close();
                  mReader.Dispose();
              }
              if (mCmd != null)
              {
                  mCmd.Dispose();
              }
              if (mConn != null)
              {
                  mConn.Close();
                  mConn.Dispose();
              }
          }

          return mRetVal;      
      }

      #endregion
  }
}
