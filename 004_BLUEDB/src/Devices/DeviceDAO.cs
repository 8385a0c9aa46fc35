/*
 * Reads and writes device rows and device-to-assignee assignments in SQL Server through ADO.NET,
 * one static method per operation. Every method follows the same shape: get a connection from
 * ConnectionManager.SqlConnect, build a command, run it inside try, copy any exception into the
 * out ioErr instead of throwing, then dispose the reader, command and connection in finally. Saves
 * go through stored procedures and send the row id in and out through an @id parameter. Reads
 * build plain SELECT text. The assignment readers call DeviceGetById and the client or user
 * lookups once per row to fill in each assignment's device and assignee.
 */
using System;
using System.Collections.Generic;
using BLUE.Abstract;
using BLUE.Abstract.Devices;
using System.Data;
using System.Data.SqlClient;
using BLUE.Global.DAO;
using BLUE.Global.Abstract;

namespace BLUE.DB.Devices
{
  /// <summary>
  /// Has no fields, so nothing is shared between calls. Each call opens and releases its own
  /// connection, and callers may use the methods in any order.
  /// </summary>
  public class DeviceDAO
  {
    /// <summary>
    /// Inserts or updates a device through the DeviceSave procedure and writes the procedure's
    /// returned id back into the same object. The parameter setup runs before the try block, so a
    /// null iDevice throws to the caller instead of being returned in ioErr.
    /// </summary>
    public static Device DeviceSave(Device iDevice, out Exception ioErr)
    {
      // Creating connection
      SqlConnection myConnection = ConnectionManager.SqlConnect();

      // Creating command
      SqlCommand myCommand = new SqlCommand("DeviceSave", myConnection);
      myCommand.CommandType = CommandType.StoredProcedure;

      // Set before any database work so that a successful call leaves ioErr null. Callers test
      // ioErr, not the return value, to detect failure.
      ioErr = null;

      // Adding parameteres
      myCommand.Parameters.Add("@org_id", SqlDbType.Int);
      myCommand.Parameters.Add("@dev_name", SqlDbType.NVarChar);
      myCommand.Parameters.Add("@typ", SqlDbType.Int);
      myCommand.Parameters.Add("@val1", SqlDbType.NVarChar);
      myCommand.Parameters.Add("@val2", SqlDbType.NVarChar);
      myCommand.Parameters.Add("@status", SqlDbType.Int);
      myCommand.Parameters.Add("@token", SqlDbType.NVarChar);
      myCommand.Parameters.Add("@device", SqlDbType.NVarChar);

      // Setting parameters
      myCommand.Parameters["@org_id"].Value = iDevice.OrgId;
      myCommand.Parameters["@dev_name"].Value = iDevice.Name;
      // The Type and Status enums are cast to short and sent as Int parameters, so the database
      // stores their numeric values.
      myCommand.Parameters["@typ"].Value = (short)iDevice.Type;
      myCommand.Parameters["@val1"].Value = iDevice.Value1;
      myCommand.Parameters["@val2"].Value = iDevice.Value2;
      myCommand.Parameters["@status"].Value = (short)iDevice.Status;
      myCommand.Parameters["@token"].Value = iDevice.TokenNumber;
      myCommand.Parameters["@device"].Value = iDevice.DeviceID;

      // InputOutput sends the current Id to the procedure and also receives the id the procedure
      // sets. That id is read back after ExecuteNonQuery.
      myCommand.Parameters.Add("@id", SqlDbType.Int);
      myCommand.Parameters["@id"].Direction = ParameterDirection.InputOutput;
      myCommand.Parameters["@id"].Value = iDevice.Id;

      try
      {
        myCommand.ExecuteNonQuery();

        // If the procedure leaves @id as DBNull, Convert.ToInt32 throws InvalidCastException. The
        // catch below stores it in ioErr, and iDevice.Id keeps its earlier value.
        iDevice.Id = Convert.ToInt32(myCommand.Parameters["@id"].Value);
      }
      catch (Exception exc)
      {
        ioErr = exc;
      }
      finally
      {
        // Runs on success and on failure. The command is disposed first, then the connection is
        // closed and disposed. Every method in the class repeats this cleanup.
        if (myCommand != null)
          myCommand.Dispose();

        // Connection needs to be closed!
        if (myConnection != null)
        {
          myConnection.Close();
          myConnection.Dispose();
        }
      }
      // Returns the same instance that was passed in, with Id updated only when the call
      // succeeded.
      return iDevice;
    }

    /// <summary>
    /// Returns the devices of one organisation, ordered by id, optionally filtered by type and
    /// status. Returns null, not an empty list, when no row matches or the query fails.
    /// </summary>
    public static List<Device> DeviceGet(int iOrgId, DeviceType iType, StatusType iStatus, out Exception ioErr)
    {
      // Creating connection
      SqlConnection myConnection = ConnectionManager.SqlConnect();

      // Creating command
      SqlCommand myCommand = new SqlCommand("SELECT * FROM Devices " +
                                            "WHERE " + (iOrgId > 0 ? " org_id = " + iOrgId.ToString() : " org_id IS NULL ") + " AND (-1 = " + ((short)iType).ToString() + " OR typ = " + ((short)iType).ToString() + ") " + 
                                            " AND (-1 = " + ((short)iStatus).ToString() + " OR status = " + ((short)iStatus).ToString() + ") " +
                                            "ORDER BY id;", myConnection);
      // The filter text is built from numbers only. An iOrgId of 0 or less selects rows whose
      // org_id is NULL. A type or status that casts to -1 turns its clause into an always-true "-1
      // = -1". For example, iOrgId 5, iType -1 and iStatus 2 produce "org_id = 5 AND (-1 = -1 OR
      // typ = -1) AND (-1 = 2 OR status = 2)", which keeps every type but only status 2.
      myCommand.CommandType = CommandType.Text;

      ioErr = null;
      SqlDataReader myReader = null;
      List<Device> myRetList = null;

      try
      {
        myReader = myCommand.ExecuteReader();

        // The list is created only after HasRows confirms at least one row. An empty result
        // therefore leaves myRetList null.
        if (myReader.HasRows == true)
        {
          myRetList = new List<Device>();
          while (myReader.Read() == true)
          {
            Device myDevice = new Device(myReader);
            myRetList.Add(myDevice);
          }
        } 
      }
      catch (Exception exc)
      {
        ioErr = exc;
      }
      finally
      {
        // The reader is closed before the command and connection are disposed. This releases the
        // open result set on the connection first.
        if (myReader != null)
        {
          myReader.Close();
          myReader.Dispose();
        }

        if (myCommand != null)
          myCommand.Dispose();

        // Connection needs to be closed!
        if (myConnection != null)
        {
          myConnection.Close();
          myConnection.Dispose();
        }
      }
      return myRetList;
    }

    /// <summary>
    /// Loads a single device by its numeric id. Unlike DeviceGetByDeviceID, this method never
    /// returns null.
    /// </summary>
    public static Device DeviceGetById(int iDeviceId, out Exception ioErr)
    {
      // Creating connection
      SqlConnection myConnection = ConnectionManager.SqlConnect();

      // Creating command
      SqlCommand myCommand = new SqlCommand("SELECT * FROM Devices WHERE id = " + iDeviceId.ToString(), myConnection);
      myCommand.CommandType = CommandType.Text;

      ioErr = null;
      SqlDataReader myReader = null;
      // This default is returned unchanged when no row has the id or when the query throws.
      // Callers get an empty Device, not null.
      Device myDevice = new Device();

      try
      {
        myReader = myCommand.ExecuteReader();

        if (myReader.HasRows == true)
        {
          // Reads only the first row. The reader is closed in finally without reading any further
          // rows.
          myReader.Read();
            
          myDevice = new Device(myReader);
        }
      }
      catch (Exception exc)
      {
        ioErr = exc;
      }
      finally
      {
        if (myReader != null)
        {
          myReader.Close();
          myReader.Dispose();
        }

        if (myCommand != null)
          myCommand.Dispose();

        // Connection needs to be closed!
        if (myConnection != null)
        {
          myConnection.Close();
          myConnection.Dispose();
        }
      }
      return myDevice;
    }

    /// <summary>
    /// Writes a new status for one device id and returns whether the UPDATE ran without an
    /// exception.
    /// </summary>
    public static bool DeviceUpdateStatus(int iDeviceId, StatusType iStatus, out Exception ioErr)
    {
      // Creating connection
      SqlConnection myConnection = ConnectionManager.SqlConnect();

      // Creating command
      SqlCommand myCommand = new SqlCommand("UPDATE Devices SET status = " + ((short)iStatus).ToString() + " WHERE id = " + iDeviceId.ToString(), myConnection);
      myCommand.CommandType = CommandType.Text;

      ioErr = null;
      bool myRet = false;

      try
      {
        myCommand.ExecuteNonQuery();
        // The affected-row count is ignored. An id that matches no device still returns true.
        myRet = true;
      }
      catch (Exception exc)
      {
        ioErr = exc;
      }
      finally
      {
        if (myCommand != null)
          myCommand.Dispose();

        // Connection needs to be closed!
        if (myConnection != null)
        {
          myConnection.Close();
          myConnection.Dispose();
        }
      }
      return myRet;
    }

    /// <summary>
    /// Looks up a device by the text in its device column, passed as a parameter rather than joined
    /// into the SQL text. Returns null when nothing matches or the query fails.
    /// </summary>
    public static Device DeviceGetByDeviceID(string iDeviceID, out Exception ioErr)
    {
      // Creating connection
      SqlConnection myConnection = ConnectionManager.SqlConnect();

      // Creating command
      SqlCommand myCommand = new SqlCommand("SELECT * FROM Devices WHERE device = @device", myConnection);
      myCommand.CommandType = CommandType.Text;
      // A null iDeviceID is sent as an empty string. The query then matches rows whose device
      // value is empty, not rows where it is NULL.
      myCommand.Parameters.Add("@device", SqlDbType.NVarChar).Value = iDeviceID ?? string.Empty;

      ioErr = null;
      SqlDataReader myReader = null;
      Device myDevice = null;

      try
      {
        myReader = myCommand.ExecuteReader();

        if (myReader.HasRows == true)
        {
          myReader.Read();

          myDevice = new Device(myReader);
        }
      }
      catch (Exception exc)
      {
        ioErr = exc;
      }
      finally
      {
        if (myReader != null)
        {
          myReader.Close();
          myReader.Dispose();
        }

        if (myCommand != null)
          myCommand.Dispose();

        // Connection needs to be closed!
        if (myConnection != null)
        {
          myConnection.Close();
          myConnection.Dispose();
        }
      }
      return myDevice;
    }

    /// <summary>
    /// Stores a token string on one device and returns true whenever the UPDATE does not throw,
    /// even if no row has that id.
    /// </summary>
    public static bool DeviceSetTokenNumber(int iDeviceId, string iTokenNumber, out Exception ioErr)
    {
      // Creating connection
      SqlConnection myConnection = ConnectionManager.SqlConnect();

      // Creating command
      SqlCommand myCommand = new SqlCommand("UPDATE Devices SET token = @token WHERE id = " + iDeviceId.ToString(), myConnection);
      myCommand.CommandType = CommandType.Text;
      // Null becomes an empty string, so the token column receives '' instead of NULL.
      myCommand.Parameters.Add("@token", SqlDbType.NVarChar).Value = iTokenNumber ?? string.Empty;

      ioErr = null;
      bool myRet = false;

      try
      {
        myCommand.ExecuteNonQuery();
        myRet = true;
      }
      catch (Exception exc)
      {
        ioErr = exc;
      }
      finally
      {
        if (myCommand != null)
          myCommand.Dispose();

        // Connection needs to be closed!
        if (myConnection != null)
        {
          myConnection.Close();
          myConnection.Dispose();
        }
      }
      return myRet;
    }

    /// <summary>
    /// Sets or clears the device column of one device. Which SQL runs depends on whether iDeviceID
    /// equals string.Empty.
    /// </summary>
    public static bool DeviceSetDeviceID(int iDeviceId, string iDeviceID, out Exception ioErr)
    {
      // Creating connection
      SqlConnection myConnection = ConnectionManager.SqlConnect();

      // Creating command
      string myCommandDev = "";
      // Only an empty string clears the column to NULL. A null iDeviceID is not equal to
      // string.Empty, so it takes the else branch and is stored as ''. For example, "" gives
      // device = NULL, null gives device = '', and "X1" gives device = 'X1'.
      if (iDeviceID == string.Empty)
      {
        myCommandDev = "UPDATE Devices SET device = NULL WHERE id = " + iDeviceId.ToString();  
      }
      else
      {
        myCommandDev = "UPDATE Devices SET device = @device WHERE id = " + iDeviceId.ToString();
      }

      SqlCommand myCommand = new SqlCommand(myCommandDev, myConnection);
      myCommand.CommandType = CommandType.Text;
      // Repeats the test above so the @device parameter is added only for the parameterised
      // statement. The NULL statement has no parameter.
      if (iDeviceID != string.Empty)
        myCommand.Parameters.Add("@device", SqlDbType.NVarChar).Value = iDeviceID ?? string.Empty;

      ioErr = null;
      bool myRet = false;

      try
      {
        myCommand.ExecuteNonQuery();
        myRet = true;
      }
      catch (Exception exc)
      {
        ioErr = exc;
      }
      finally
      {
        if (myCommand != null)
          myCommand.Dispose();

        // Connection needs to be closed!
        if (myConnection != null)
        {
          myConnection.Close();
          myConnection.Dispose();
        }
      }
      return myRet;
    }

    /// <summary>
    /// Inserts or updates an assignment through the DeviceAssignmentSave procedure. It reads
    /// TheDevice.Id and Assignee.Id, so both must be set before the call, or a
    /// NullReferenceException is thrown outside the try.
    /// </summary>
    public static DeviceAssignment DeviceAssignmentSave(DeviceAssignment iDeviceAssignment, out Exception ioErr)
    {
      // Creating connection
      SqlConnection myConnection = ConnectionManager.SqlConnect();

      // Creating command
      SqlCommand myCommand = new SqlCommand("DeviceAssignmentSave", myConnection);
      myCommand.CommandType = CommandType.StoredProcedure;

      ioErr = null;

      // DateTime.MinValue (year 1) is outside the range of SQL Server's datetime type, which
      // starts in 1753. Unset dates are therefore replaced with 2000-01-01. The change is written
      // onto the caller's object itself.
      if (iDeviceAssignment.DateFrom == DateTime.MinValue)
        iDeviceAssignment.DateFrom = new DateTime(2000, 01, 01);

      if (iDeviceAssignment.DateTo == DateTime.MinValue)
        iDeviceAssignment.DateTo = new DateTime(2000, 01, 01);

      // Adding parameteres
      myCommand.Parameters.Add("@device_id", SqlDbType.Int);
      myCommand.Parameters.Add("@user_id", SqlDbType.Int);
      myCommand.Parameters.Add("@tfrom", SqlDbType.DateTime);
      myCommand.Parameters.Add("@tto", SqlDbType.DateTime);
      myCommand.Parameters.Add("@roleTyp", SqlDbType.Int);

      // Setting parameters
      myCommand.Parameters["@device_id"].Value = iDeviceAssignment.TheDevice.Id;
      myCommand.Parameters["@user_id"].Value = iDeviceAssignment.Assignee.Id;
      myCommand.Parameters["@tfrom"].Value = iDeviceAssignment.DateFrom;
      myCommand.Parameters["@tto"].Value = iDeviceAssignment.DateTo;
      myCommand.Parameters["@roleTyp"].Value = (short)iDeviceAssignment.AssigneeType;
      // As in DeviceSave, @id sends the current Id in and returns the id set by the procedure.
      myCommand.Parameters.Add("@id", SqlDbType.Int);
      myCommand.Parameters["@id"].Direction = ParameterDirection.InputOutput;
      myCommand.Parameters["@id"].Value = iDeviceAssignment.Id;

      try
      {
        myCommand.ExecuteNonQuery();

        // The returned id overwrites the caller's assignment Id only when the procedure ran
        // without an exception.
        iDeviceAssignment.Id = Convert.ToInt32(myCommand.Parameters["@id"].Value);
      }
      catch (Exception exc)
      {
        ioErr = exc;
      }
      finally
      {
        if (myCommand != null)
          myCommand.Dispose();

        // Connection needs to be closed!
        if (myConnection != null)
        {
          myConnection.Close();
          myConnection.Dispose();
        }
      }
      return iDeviceAssignment;
    }

    /// <summary>
    /// Runs the DeviceAssignmentsGet procedure with all the filter values and builds a fully
    /// populated assignment for each returned row. Returns null when no row comes back or the call
    /// fails.
    /// </summary>
    public static List<DeviceAssignment> DeviceAssignmentGet(int iOrgId, int iDeviceId, DeviceType iDeviceType, PeopleTypes iAssigneeType, int iAsigneeId, DateTime iFrom, DateTime iTo, out Exception ioErr)
    {
      // Creating connection
      SqlConnection myConnection = ConnectionManager.SqlConnect();

      // Creating command
      SqlCommand myCommand;

      myCommand = new SqlCommand("DeviceAssignmentsGet", myConnection);
      myCommand.CommandType = CommandType.StoredProcedure;

      // Only iFrom gets the 2000-01-01 replacement. iTo is sent exactly as the caller passed it.
      if (iFrom == DateTime.MinValue)
        iFrom = new DateTime(2000, 01, 01);


      myCommand.Parameters.Add("@org_id", SqlDbType.Int);
      myCommand.Parameters.Add("@device_id", SqlDbType.Int);
      myCommand.Parameters.Add("@typ", SqlDbType.Int);
      myCommand.Parameters.Add("@assignee_typ", SqlDbType.Int);
      myCommand.Parameters.Add("@assignee_id", SqlDbType.Int);
      myCommand.Parameters.Add("@tfrom", SqlDbType.DateTime);
      myCommand.Parameters.Add("@tto", SqlDbType.DateTime);

      myCommand.Parameters["@org_id"].Value = iOrgId;
      myCommand.Parameters["@device_id"].Value = iDeviceId;
      myCommand.Parameters["@typ"].Value = (short)iDeviceType;
      myCommand.Parameters["@assignee_typ"].Value = (short)iAssigneeType;
      myCommand.Parameters["@assignee_id"].Value = iAsigneeId;
      myCommand.Parameters["@tfrom"].Value = iFrom;
      myCommand.Parameters["@tto"].Value = iTo;

      ioErr = null;
      SqlDataReader myReader = null;
      List<DeviceAssignment> myRetList = null; 

      try
      {
        // The reader stays open for the whole loop. Each nested lookup below opens its own
        // connection while this one is still in use.
        myReader = myCommand.ExecuteReader();

        if (myReader.HasRows == true)
        {
          myRetList = new List<DeviceAssignment>();
          while (myReader.Read() == true)
          {
            DeviceAssignment myDeviceAssignment = new DeviceAssignment(myReader);
            // Replaces the partly filled device built from the row with a full device loaded by
            // its id. Because DeviceGetById never returns null, TheDevice is always an object
            // afterwards.
            myDeviceAssignment.TheDevice = DeviceGetById(myDeviceAssignment.TheDevice.Id, out ioErr);

            // The assignee is loaded according to AssigneeType. ORGANISATION goes through
            // ClientDAO.GetClient, Provider goes through UserDAO.GetUserById, and any other type
            // gets an empty ClassBase.
            if (myDeviceAssignment.AssigneeType == PeopleTypes.ORGANISATION)
            {
              myDeviceAssignment.Assignee = BLUE.DB.Generic.ClientDAO.GetClient(myDeviceAssignment.Assignee.Id, -10, false, false, false, false, -1, out ioErr);
            }
            else if (myDeviceAssignment.AssigneeType == PeopleTypes.Provider)
            {
              myDeviceAssignment.Assignee = BLUE.DB.Generic.UserDAO.GetUserById(myDeviceAssignment.Assignee.Id, -1, CompactType.COMPACT, out ioErr, true);
            }
            else
            {
              // Any assignee type other than ORGANISATION or Provider gets a new, empty ClassBase,
              // so Assignee is never left as the partly filled object built from the row.
              myDeviceAssignment.Assignee = new ClassBase();
            }

            myRetList.Add(myDeviceAssignment);
          }
        }
      }
      catch (Exception exc)
      {
        ioErr = exc;
      }
      finally
      {
        if (myReader != null)
        {
          myReader.Close();
          myReader.Dispose();
        }

        if (myCommand != null)
          myCommand.Dispose();

        // Connection needs to be closed!
        if (myConnection != null)
        {
          myConnection.Close();
          myConnection.Dispose();
        }
      }
      return myRetList;
    }

    /// <summary>
    /// Loads one assignment by its own id and resolves its device and assignee the same way
    /// DeviceAssignmentGet does. Returns null when no row has that id.
    /// </summary>
    public static DeviceAssignment DeviceAssignmentGetById(int iDeviceAssignmentId, out Exception ioErr)
    {
      // Creating connection
      SqlConnection myConnection = ConnectionManager.SqlConnect();

      // Creating command
      SqlCommand myCommand = new SqlCommand("SELECT * FROM DeviceAssignments WHERE id = " + iDeviceAssignmentId.ToString(), myConnection);
      myCommand.CommandType = CommandType.Text;

      ioErr = null;
      SqlDataReader myReader = null;
      DeviceAssignment myDeviceAssignment = null;

      try
      {
        myReader = myCommand.ExecuteReader();

        if (myReader.HasRows == true)
        {
          myReader.Read();

          myDeviceAssignment = new DeviceAssignment(myReader);

          // This nested call and the assignee lookup below both write to ioErr. Their result
          // replaces whatever was stored there earlier in this call.
          myDeviceAssignment.TheDevice = DeviceGetById(myDeviceAssignment.TheDevice.Id, out ioErr);

          if (myDeviceAssignment.AssigneeType == PeopleTypes.ORGANISATION)
          {
            myDeviceAssignment.Assignee = BLUE.DB.Generic.ClientDAO.GetClient(myDeviceAssignment.Assignee.Id, -10, false, false, false, false, -1, out ioErr);
          }
          else if (myDeviceAssignment.AssigneeType == PeopleTypes.Provider)
          {
            myDeviceAssignment.Assignee = BLUE.DB.Generic.UserDAO.GetUserById(myDeviceAssignment.Assignee.Id, -1, CompactType.COMPACT, out ioErr, true);
          }
          else
          {
            myDeviceAssignment.Assignee = new ClassBase();
          }
        }
      }
      catch (Exception exc)
      {
        ioErr = exc;
      }
      finally
      {
        if (myReader != null)
        {
          myReader.Close();
          myReader.Dispose();
        }

        if (myCommand != null)
          myCommand.Dispose();

        // Connection needs to be closed!
        if (myConnection != null)
        {
          myConnection.Close();
          myConnection.Dispose();
        }
      }
      return myDeviceAssignment;
    }

    /// <summary>
    /// Returns the assignment for a device id, with the device and assignee resolved as in
    /// DeviceAssignmentGetById.
    /// </summary>
    public static DeviceAssignment DeviceAssignmentGetByDeviceId(int iDeviceId, out Exception ioErr)
    {
      // Creating connection
      SqlConnection myConnection = ConnectionManager.SqlConnect();

      // Creating command
      SqlCommand myCommand = new SqlCommand("SELECT * FROM DeviceAssignments WHERE device_id = " + iDeviceId.ToString(), myConnection);
      myCommand.CommandType = CommandType.Text;

      ioErr = null;
      SqlDataReader myReader = null;
      DeviceAssignment myDeviceAssignment = null;

      try
      {
        myReader = myCommand.ExecuteReader();

        if (myReader.HasRows == true)
        {
          // Only the first row the query returns is used. If a device has several assignments,
          // which one is returned depends on the row order the server chooses, because the SELECT
          // has no ORDER BY.
          myReader.Read();
            
          myDeviceAssignment = new DeviceAssignment(myReader);
          
          myDeviceAssignment.TheDevice = DeviceGetById(myDeviceAssignment.TheDevice.Id, out ioErr);
          
          if( myDeviceAssignment.AssigneeType == PeopleTypes.ORGANISATION )
          {
            myDeviceAssignment.Assignee = BLUE.DB.Generic.ClientDAO.GetClient(myDeviceAssignment.Assignee.Id, -10, false, false, false, false, -1, out ioErr);
          }
          else if (myDeviceAssignment.AssigneeType == PeopleTypes.Provider)
          {
            myDeviceAssignment.Assignee = BLUE.DB.Generic.UserDAO.GetUserById(myDeviceAssignment.Assignee.Id, -1, CompactType.COMPACT, out ioErr, true);
          }
          else
          {
            myDeviceAssignment.Assignee = new ClassBase();
          }
        }
      }
      catch (Exception exc)
      {
        ioErr = exc;
      }
      finally
      {
        if (myReader != null)
        {
          myReader.Close();
          myReader.Dispose();
        }

        if (myCommand != null)
          myCommand.Dispose();

        // Connection needs to be closed!
        if (myConnection != null)
        {
          myConnection.Close();
          myConnection.Dispose();
        }
      }
      return myDeviceAssignment;
    }


    /// <summary>
    /// Deletes one assignment row by its id and returns whether the DELETE ran without an
    /// exception.
    /// </summary>
    public static bool DeviceAssignmentDelete(int iDeviceAssignmentId, out Exception ioErr)
    {
      bool myRet = false;

      // Creating connection
      SqlConnection myConnection = ConnectionManager.SqlConnect();

      // Creating command
      SqlCommand myCommand = new SqlCommand("DELETE FROM DeviceAssignments WHERE id = " + iDeviceAssignmentId.ToString(), myConnection);
      myCommand.CommandType = CommandType.Text;

      ioErr = null;

      try
      {
        myCommand.ExecuteNonQuery();
        // True even when no row had that id, because the affected-row count is not checked.
        myRet = true;
      }
      catch (Exception exc)
      {
        ioErr = exc;
      }
      finally
      {
        if (myCommand != null)
          myCommand.Dispose();

        // Connection needs to be closed!
        if (myConnection != null)
        {
          myConnection.Close();
          myConnection.Dispose();
        }
      }
      return myRet;
    }

    /// <summary>
    /// Deletes every assignment row for one device id. The Devices row itself is left in place.
    /// </summary>
    public static bool DeviceAssignmentDeleteAllForDeviceId(int iDeviceId , out Exception ioErr)
    {
      bool myRet = false;

      // Creating connection
      SqlConnection myConnection = ConnectionManager.SqlConnect();

      // Creating command
      SqlCommand myCommand = new SqlCommand("DELETE FROM DeviceAssignments WHERE device_id = " + iDeviceId.ToString(), myConnection);
      myCommand.CommandType = CommandType.Text;

      ioErr = null;

      try
      {
        myCommand.ExecuteNonQuery();
        // A device with no assignments still returns true, since the DELETE succeeds even when it
        // removes zero rows.
        myRet = true;
      }
      catch (Exception exc)
      {
        ioErr = exc;
      }
      finally
      {
        if (myCommand != null)
          myCommand.Dispose();

        // Connection needs to be closed!
        if (myConnection != null)
        {
          myConnection.Close();
          myConnection.Dispose();
        }
      }
      return myRet;
    }

  }
}
