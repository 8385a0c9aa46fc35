/*
 * Stores and loads client image records in the cClientImages table, together with their image
 * items and related object items, and copies images between clients. Most public methods branch on
 * AppSettings: a networked install that is not the server forwards the call, either as JSON to the
 * web API or as an XML message over the shared socket, and parses the reply. The server, or a
 * non-network install, opens its own connection from ConnectionManager, runs a stored procedure or
 * text command, and releases the command and connection in a finally block. Failures come back
 * through an out Exception parameter rather than being thrown, so callers must check it along with
 * the returned value. ClientImageSave writes an image header and every item under one transaction,
 * and the copy methods chain a read, a save, a reference update, a file copy and a media queue
 * entry in a fixed order.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using System.Net.Sockets;
using System.Text;
using System.Xml;
using System.Web;
using System.IO;

using BLUE.Global.DAO;
using BLUE.Global.Tools;
using BLUE.Global.Abstract;

using BLUE.Abstract;
using BLUE.Abstract.Briefcase;
using BLUE.Abstract.Generic;
using BLUE.DB.Generic;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BLUE.DB.Briefcase
{
    /// <summary>
    /// Holds only static methods and no fields. The methods share no state of their own; they read
    /// AppSettings, AppSession and AppProperties at the moment they run, so the branch each call
    /// takes depends on the process configuration and on the current user and office at call time.
    /// </summary>
    public class ClientImageDAO
    {

        #region Public Methods

        /// <summary>
        /// Wraps the single image in an argument array so that direct callers and the web API
        /// dispatch, which always passes an object array, run through the same overload.
        /// </summary>
        public static ClientImage ClientImageSave(ClientImage iClientImage, out Exception iErr)
        {
            return ClientImageSave(new object[] { iClientImage }, out iErr);
        }

        public static ClientImage ClientImageSave(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            ClientImage output = new ClientImage();

            // Only a networked client that is not the server forwards the call; the server and a
            // non-network install take the database branch below.
            if (AppSettings.IsNetwork && AppSettings.IsServer == false)
            {
                // The whole argument array is serialized, so the receiving side gets the image as
                // the first element of a JSON array and unpacks it in the else branch of this same
                // method.
                string strJSON = JsonConvert.SerializeObject(iArgs);
                strJSON = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("ClientImageSave"), strJSON, MethodType.POST, out iErr); 
                if (iErr == null && !string.IsNullOrWhiteSpace(strJSON))
                {
                    output = JsonConvert.DeserializeObject<ClientImage>(strJSON);
                }
            }
            else
            {
                // When the array came from JSON, Json.NET turns an element typed as object into a
                // JObject rather than a ClientImage. It has to be deserialized again from its JSON
                // text; a direct call already holds a ClientImage and only needs a cast.
                if (iArgs[0] is JObject)
                {
                    output = JsonConvert.DeserializeObject<ClientImage>(iArgs[0].ToString());
                }
                else
                {
                    output = (ClientImage)iArgs[0];
                }

                // The connection and transaction opened here are handed to ImageItemSave for every
                // item, so the header row and all item rows are committed or rolled back together.
                SqlConnection sqlConnection = ConnectionManager.SqlConnect();
                SqlTransaction sqlTransaction = sqlConnection.BeginTransaction();
                // Every command on a connection with a pending transaction must be enlisted in
                // that transaction, which is why the transaction is passed to the SqlCommand
                // constructor and not only to ImageItemSave.
                SqlCommand sqlCommand = new SqlCommand("ClientImagesSave_211130", sqlConnection, sqlTransaction);
                sqlCommand.CommandType = CommandType.StoredProcedure;

                sqlCommand.Parameters.Add("@client_id", SqlDbType.Int).Value = output.ClientId;
                sqlCommand.Parameters.Add("@name", SqlDbType.NVarChar).Value = output.Name;
                // The @dateTaken parameter is added without a value, because its value depends on
                // the range check made after the other parameters.
                sqlCommand.Parameters.Add("@dateTaken", SqlDbType.DateTime);
                sqlCommand.Parameters.Add("@visData", SqlDbType.NVarChar).Value = output.VisualData;
                // Category is dereferenced here, outside the try block. A null Category therefore
                // throws to the caller instead of being reported through iErr, and the connection
                // opened above is not reached by the finally block.
                sqlCommand.Parameters.Add("@iCat_id", SqlDbType.Int).Value = output.Category.Id;
                sqlCommand.Parameters.Add("@filename", SqlDbType.NVarChar).Value = output.FilenamesDB;
                // Status and DocType are enums. They are cast to their numeric value and sent in
                // Int parameters.
                sqlCommand.Parameters.Add("@status", SqlDbType.Int).Value = (short)output.Status;
                sqlCommand.Parameters.Add("@user_id", SqlDbType.Int).Value = output.UserId;
                sqlCommand.Parameters.Add("@docTyp", SqlDbType.Int).Value = (short)output.DocType;
                sqlCommand.Parameters.Add("@org_id", SqlDbType.Int).Value = output.OrgId;
                sqlCommand.Parameters.Add("@doc_id", SqlDbType.Int).Value = output.DoctorId;
                sqlCommand.Parameters.Add("@doc_name", SqlDbType.NVarChar).Value = output.DoctorName;
                sqlCommand.Parameters.Add("@dsc", SqlDbType.NVarChar).Value = output.Description;
                sqlCommand.Parameters.Add("@parent_id", SqlDbType.Int).Value = output.ParentId;
                sqlCommand.Parameters.Add("@retake", SqlDbType.Bit).Value = output.WasRetake;
                sqlCommand.Parameters.Add("@retake_reason", SqlDbType.NVarChar).Value = output.RetakeReasonString;
                sqlCommand.Parameters.Add("@offobj_id", SqlDbType.Int).Value = output.OffObjId;
                sqlCommand.Parameters.Add("@claim_id", SqlDbType.Int).Value = output.ClaimTransId;
                sqlCommand.Parameters.Add("@forUser_id", SqlDbType.Int).Value = output.ForUserId;
                sqlCommand.Parameters.Add("@off_id", SqlDbType.Int).Value = output.OffId;
                sqlCommand.Parameters.Add("@modby_id", SqlDbType.Int).Value = output.ModifiedBy;

                // A DateTaken left at DateTime.MinValue, or one later than the current local time,
                // is stored as NULL. For example, a value one hour ahead of now is saved as NULL,
                // while yesterday's value is saved as given. MinValue also lies below the range of
                // the SQL datetime type, so it could not be sent as it is.
                if (output.DateTaken == DateTime.MinValue || output.DateTaken > DateTime.Now)
                {
                    sqlCommand.Parameters["@dateTaken"].Value = DBNull.Value;
                }
                else
                {
                    sqlCommand.Parameters["@dateTaken"].Value = output.DateTaken;
                }

                // @id is an InputOutput parameter: the image's current Id goes in, and whatever
                // the procedure writes back becomes output.Id after execution.
                sqlCommand.Parameters.Add("@id", SqlDbType.Int);
                sqlCommand.Parameters["@id"].Direction = ParameterDirection.InputOutput;
                sqlCommand.Parameters["@id"].Value = output.Id;

                try
                {
                    sqlCommand.ExecuteNonQuery();
                    output.Id = Convert.ToInt32(sqlCommand.Parameters["@id"].Value);

                    // Each item is stamped with the header's id before it is saved, so items point
                    // at the id just returned even when the header was new. The loop stops at the
                    // first item whose save reports an error and does not try the remaining items.
                    for (int i = 0; i < output.ImageItems.Count; i++)
                    {
                        output.ImageItems[i].ClientImageId = output.Id;
                        // ImageItemSave returns the same item with its own Id refreshed, and that
                        // item is written back into the list slot.
                        output.ImageItems[i] = ImageItemSave(output.ImageItems[i], sqlConnection, sqlTransaction, out iErr);

                        if (iErr != null)
                        {
                            break;
                        }
                    }

                    // The commit happens only when every item saved. Otherwise header and items
                    // are rolled back together, and Id is set to -1 so that callers testing Id <
                    // 1, such as ClientImageCopyToClient, treat the save as failed.
                    if (iErr == null)
                    {
                        sqlTransaction.Commit();
                    }
                    else
                    {
                        sqlTransaction.Rollback();
                        output.Id = -1;
                    }
                }
                catch (Exception e)
                {
                    // An exception from the header procedure or from Convert is captured in iErr.
                    // The transaction is not committed on this path, and it ends when the
                    // connection is closed in the finally block.
                    iErr = e;
                }
                finally
                {
                    // This cleanup pattern appears in every database branch of the class: the
                    // command is disposed and the connection closed and disposed whether the call
                    // succeeded or failed.
                    if (sqlCommand != null)
                    {
                        sqlCommand.Dispose();
                    }

                    if (sqlConnection != null)
                    {
                        sqlConnection.Close();
                        sqlConnection.Dispose();
                    }
                }
            }

            return output;
        }

        /// <summary>
        /// Sets only the date taken of one image. A network client gets true only when the reply
        /// text is exactly "1". The database branch returns true whenever the procedure ran without
        /// throwing, whether or not a row matched the id.
        /// </summary>
        public static bool ClientImageUpdateDateTaken(int iImageId, DateTime iDateTaken, out Exception err)
        {
            err = null;
            bool output = false;

            if (AppSettings.IsNetwork && AppSettings.IsServer == false)
            {
                SocketException ex = null;
                // The request is a single element: a command code in attribute C, and in attribute
                // o a comma-separated argument list whose order the receiver depends on. The date
                // is sent as its Ticks count, an integer number of 100-nanosecond intervals, so it
                // needs no date text format.
                string outXML = "<r C='ci.ud' o='" + iImageId + "," + iDateTaken.Ticks + "' />";
                string result = VSocket.VSocketRef.SocketSend(outXML, ref err, ref ex);

                // Two separate error channels come back from SocketSend: a socket-level error in
                // ex and a general error in err. Either one leaves the result false.
                if (ex == null && err == null)
                {
                    output = (result == "1");
                }
            }
            else
            {
                SqlConnection sqlConnection = ConnectionManager.SqlConnect();

                SqlCommand sqlCommand = new SqlCommand("ClientImageUpdDateTkn", sqlConnection);
                sqlCommand.CommandType = CommandType.StoredProcedure;

                sqlCommand.Parameters.Add("@id", SqlDbType.Int);
                sqlCommand.Parameters.Add("@taken", SqlDbType.DateTime);

                sqlCommand.Parameters["@id"].Value = iImageId;
                // The date is passed on as given; the MinValue and future-date substitution done
                // in ClientImageSave is not applied on this path.
                sqlCommand.Parameters["@taken"].Value = iDateTaken;

                try
                {
                    sqlCommand.ExecuteNonQuery();
                    output = true;
                }
                catch (Exception e)
                {
                    err = e;
                }
                finally
                {
                    if (sqlCommand != null)
                    {
                        sqlCommand.Dispose();
                    }

                    if (sqlConnection != null)
                    {
                        sqlConnection.Close();
                        sqlConnection.Dispose();
                    }
                }
            }

            return output;
        }

        /// <summary>
        /// Sets the status of one image. RemoveFromEPortfolio calls it with StatusType.Hidden for
        /// each linked copy it finds, and counts the true results.
        /// </summary>
        public static bool ClientImageUpdateStatus(int iImageId, StatusType iNewStatus, out Exception err)
        {
            bool output = false;
            err = null;

            if (AppSettings.IsNetwork && AppSettings.IsServer == false)
            {
                err = null;
                StringBuilder outXml = new StringBuilder();

                // The status goes into the message as its numeric short value, in the second
                // position after the image id.
                outXml.Append("<r C='ci.us' o='" + iImageId + "," + (short)iNewStatus + "' />");
                SocketException ex = null;
                string result = VSocket.VSocketRef.SocketSend(outXml.ToString(), ref err, ref ex);

                outXml = null;

                if (ex == null && err == null)
                {
                    output = (result == "1");
                }
            }
            else
            {
                SqlConnection sqlConnection = ConnectionManager.SqlConnect();
                // The numeric status and the id are formatted straight into the SQL text. An id
                // that matches no row still runs without error, so the method returns true.
                SqlCommand sqlCommand = new SqlCommand("UPDATE cClientImages SET status = " + (short)(iNewStatus) + " WHERE id = " + iImageId,
                    sqlConnection);

                sqlCommand.CommandType = CommandType.Text;

                try
                {
                    sqlCommand.ExecuteNonQuery();
                    output = true;
                }
                catch (Exception e)
                {
                    err = e;
                }
                finally
                {
                    if (sqlCommand != null)
                    {
                        sqlCommand.Dispose();
                    }

                    if (sqlConnection != null)
                    {
                        sqlConnection.Close();
                        sqlConnection.Dispose();
                    }
                }
            }

            return output;
        }

        /// <summary>
        /// Changes the category of one image. In the database branch it also writes a history entry
        /// for the client and user; on a network client the client and user ids are sent along in
        /// the message.
        /// </summary>
        public static bool ClientImageUpdateCategory(int iImageId, int iClientId, int iUserId, int iNewCatId, out Exception err)
        {
            bool output = false;
            err = null;

            if (AppSettings.IsNetwork && AppSettings.IsServer == false)
            {
                StringBuilder outXml = new StringBuilder();
                SocketException ex = null;

                // The argument order is image id, client id, user id and new category id, and it
                // must match what the receiver splits out of attribute o.
                outXml.Append("<r C='ci.uc' o='" + iImageId + "," + iClientId + "," + iUserId + "," + iNewCatId + "' />");
                string result = VSocket.VSocketRef.SocketSend(outXml.ToString(), ref err, ref ex);

                outXml = null;

                if (ex == null && err == null)
                {
                    output = (result == "1");
                }
            }
            else
            {
                SqlConnection sqlConnection = ConnectionManager.SqlConnect();
                SqlCommand sqlCommand = new SqlCommand("UPDATE cClientImages SET iCat_id = " + iNewCatId + " WHERE id = " + iImageId,
                    sqlConnection);

                sqlCommand.CommandType = CommandType.Text;

                try
                {
                    sqlCommand.ExecuteNonQuery();
                    output = true;

                    // The history entry is written only after the update ran without throwing. It
                    // refers to the image through a new ClientImage that has only its Id set.
                    HistoryItem history = new HistoryItem(iClientId, iUserId, ActionTypes.ETWiseUpdated_PortfolioImageCatId);

                    history.RefPrimaryObject = new ClientImage();
                    history.RefPrimaryObject.Id = iImageId;

                    // HistoryItemAdd writes its own result into err. A failed history write
                    // therefore leaves output true but err set, and callers that test err will
                    // treat the call as failed even though the category changed.
                    BLUE.DB.Generic.ClientDAO.HistoryItemAdd(history, out err);
                }
                catch (Exception e)
                {
                    err = e;
                }
                finally
                {
                    if (sqlCommand != null)
                    {
                        sqlCommand.Dispose();
                    }

                    if (sqlConnection != null)
                    {
                        sqlConnection.Close();
                        sqlConnection.Dispose();
                    }
                }
            }

            return output;
        }

        /// <summary>
        /// Uses the shared VSocket.VSocketRef connection for network clients.
        /// </summary>
        public static ClientImage ClientImageGetById(int iImageId, int iOrgId, bool iGetImageItems, out Exception err)
        {
            return ClientImageGetById(VSocket.VSocketRef, iImageId, iOrgId, iGetImageItems, out err);
        }

        /// <summary>
        /// Three results are possible. A new empty ClientImage comes back when no row matches or a
        /// network call fails, a populated image on success, and null when the database query
        /// throws. Callers such as ClientImageCopyToClient check both for null and for Id &lt; 1.
        /// </summary>
        public static ClientImage ClientImageGetById(VSocket iVSocket, int iImageId, int iOrgId, bool iGetImageItems,
            out Exception err)
        {
            err = null;
            ClientImage output = new ClientImage();

            if (AppSettings.IsNetwork && AppSettings.IsServer == false)
            {
                err = null;
                StringBuilder outXml = new StringBuilder();

                // The include-items flag travels as 1 or 0 in the third position of the argument
                // list.
                outXml.Append("<r C='ci.gibi' o='" + iImageId + "," + iOrgId + "," + (iGetImageItems == true ? 1 : 0) + "' />");
                SocketException ex = null;
                string result = iVSocket.SocketSend(outXml.ToString(), ref err, ref ex);

                outXml = null;

                // Only a non-null reply with no error of either kind is parsed, and the
                // ClientImage constructor that takes a string does the parsing.
                if (result != null && ex == null && err == null)
                {
                    output = new ClientImage(result);
                }
            }
            else
            {
                SqlConnection sqlConnection = ConnectionManager.SqlConnect();
                SqlCommand sqlCommand = new SqlCommand("ClientImagesGetById", sqlConnection);

                sqlCommand.CommandType = CommandType.StoredProcedure;
                SqlDataReader sqlDataReader = null;

                sqlCommand.Parameters.Add("@image_id", SqlDbType.Int);
                sqlCommand.Parameters.Add("@org_id", SqlDbType.Int);

                sqlCommand.Parameters["@image_id"].Value = iImageId;
                sqlCommand.Parameters["@org_id"].Value = iOrgId;

                try
                {
                    sqlDataReader = sqlCommand.ExecuteReader();
                    // Only the first row is read; any further rows returned by the procedure are
                    // ignored.
                    if (sqlDataReader.HasRows)
                    {
                        sqlDataReader.Read();

                        output = new ClientImage(sqlDataReader);
                        if (iGetImageItems)
                        {
                            // ImageItemsGet opens a connection of its own, so a second connection
                            // is in use while this reader is still open. Its error goes into err
                            // without being thrown, and the header is still returned.
                            output.ImageItems = ImageItemsGet(output.Id, out err);
                        }
                    }
                }
                catch (Exception e)
                {
                    err = e;
                    // Setting null here makes a thrown query different from a plain miss, which
                    // returns the empty ClientImage created above.
                    output = null;
                }
                finally
                {
                    if (sqlDataReader != null)
                    {
                        sqlDataReader.Close();
                        sqlDataReader.Dispose();
                    }

                    if (sqlCommand != null)
                    {
                        sqlCommand.Dispose();
                    }

                    if (sqlConnection != null)
                    {
                        sqlConnection.Close();
                        sqlConnection.Dispose();
                    }
                }
            }

            return output;
        }

        /// <summary>
        /// Forwards the same filter values to the overload that takes no socket argument.
        /// </summary>
        public static List<ClientImage> ClientImagesGetByClientId(SocketBase iSocketBase, int iClientId, int iCategoryId, bool iGetRecursively, 
            StatusType iStatus, int iOrgId, bool iGetImageItems, int iOffId, out Exception err)
        {
            return ClientImagesGetByClientId(iClientId, iCategoryId, iGetRecursively, iStatus, iOrgId, iGetImageItems, iOffId, out err);
        }

        /// <summary>
        /// The values are packed in the fixed order that the array overload unpacks: client,
        /// category, recursive flag, status, org, include-items flag, office.
        /// </summary>
        public static List<ClientImage> ClientImagesGetByClientId(int iClientId, int iCategoryId, bool iGetRecursively,
            StatusType iStatus, int iOrgId, bool iGetImageItems, int iOffId,
            out Exception err)
        {
            return ClientImagesGetByClientId(new object[] { iClientId, iCategoryId, iGetRecursively, iStatus, iOrgId, iGetImageItems, iOffId}, out err);
        }

        /// <summary>
        /// Lists the images of one client matching a category, a recursion flag, a status, an org
        /// and an office, and loads each image's items when asked. A network failure gives an empty
        /// list. A database exception gives whatever rows were read before it happened.
        /// </summary>
        public static List<ClientImage> ClientImagesGetByClientId(object[] iArgs, out Exception err)
        {
            err = null;
            List<ClientImage> output = new List<ClientImage>();

            if (AppSettings.IsNetwork && AppSettings.IsServer == false)
            {
                // The serialized arguments travel in a request sent with MethodType.GET, and the
                // reply is read back as a JSON list of ClientImage.
                string strJSON = JsonConvert.SerializeObject(iArgs);
                strJSON = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("ClientImagesGetByClientId"), strJSON, MethodType.GET, out err);
                if (err == null && !string.IsNullOrWhiteSpace(strJSON))
                {
                    output = JsonConvert.DeserializeObject<List<ClientImage>>(strJSON);
                }
            }
            else
            {
                // Convert is used because after a JSON round trip the elements no longer have
                // their original types: integers arrive as long values and enums as plain numbers.
                // For example, a category id of 5 arrives as the long 5, and Convert.ToInt32
                // yields 5 again.
                int iClientId = Convert.ToInt32(iArgs[0]);
                int iCategoryId = Convert.ToInt32(iArgs[1]);
                bool iGetRecursively = Convert.ToBoolean(iArgs[2]); ;
                // The status is first turned into a short and then cast to StatusType, which works
                // both for a StatusType value from a direct call and for a number from JSON.
                StatusType iStatus = (StatusType)Convert.ToInt16(iArgs[3]);
                int iOrgId = Convert.ToInt32(iArgs[4]);
                bool iGetImageItems = Convert.ToBoolean(iArgs[5]);
                // An array with only six elements leaves the office id at -1. With seven, the
                // seventh element is used.
                int iOffId = iArgs.Length > 6 ? Convert.ToInt32(iArgs[6]) : -1;

                SqlConnection sqlConnection = ConnectionManager.SqlConnect();
                SqlCommand sqlCommand = new SqlCommand("ClientImagesGetByClient_210218", sqlConnection);

                sqlCommand.CommandType = CommandType.StoredProcedure;
                SqlDataReader sqlDataReader = null;

                sqlCommand.Parameters.Add("@client_id", SqlDbType.Int).Value = iClientId;
                sqlCommand.Parameters.Add("@iCat_id", SqlDbType.Int).Value = iCategoryId;
                // The boolean is sent to the Bit parameter as 1 or 0.
                sqlCommand.Parameters.Add("@bRecursive", SqlDbType.Bit).Value = iGetRecursively == true ? 1 : 0;
                sqlCommand.Parameters.Add("@status", SqlDbType.TinyInt).Value = (short)iStatus;
                sqlCommand.Parameters.Add("@org_id", SqlDbType.Int).Value = iOrgId;
                sqlCommand.Parameters.Add("@off_id", SqlDbType.Int).Value = iOffId;

                try
                {
                    sqlDataReader = sqlCommand.ExecuteReader();
                    if (sqlDataReader.HasRows)
                    {
                        while (sqlDataReader.Read())
                        {
                            ClientImage img = new ClientImage(sqlDataReader);

                            // Items are fetched one image at a time, each through its own
                            // connection, while this reader stays open. Each ImageItemsGet call
                            // resets err, so after the loop err reflects only the most recent item
                            // fetch.
                            if (iGetImageItems)
                            {
                                img.ImageItems = ImageItemsGet(img.Id, out err);
                            }

                            output.Add(img);
                        }
                    }
                }
                catch (Exception e)
                {
                    err = e;
                }
                finally
                {
                    if (sqlDataReader != null)
                    {
                        sqlDataReader.Close();
                        sqlDataReader.Dispose();
                    }

                    if (sqlCommand != null)
                    {
                        sqlCommand.Dispose();
                    }

                    if (sqlConnection != null)
                    {
                        sqlConnection.Close();
                        sqlConnection.Dispose();
                    }
                }
            }

            return output;
        }
        /// <summary>
        /// Same filters as ClientImagesGetByClientId plus a student id and a template-items-only
        /// flag. There is no network branch, so this always queries the database from the calling
        /// process.
        /// </summary>
        public static List<ClientImage> ClientImagesGetByClientIdByFilterTemplatePurposes(int iOrgId, int iClientId, int iCategoryId, bool iGetRecursively,
            bool iGetImageItems, StatusType iStatus, int iOffId, int iStudentId, bool iTemplateItemsOnly, out Exception err)
        {
            err = null;
            List<ClientImage> output = new List<ClientImage>();

            SqlConnection sqlConnection = ConnectionManager.SqlConnect();
            SqlCommand sqlCommand = new SqlCommand("ClientImagesGetByClient_ByFilterTemplatePurposes", sqlConnection);

            sqlCommand.CommandType = CommandType.StoredProcedure;
            SqlDataReader sqlDataReader = null;

            sqlCommand.Parameters.Add("@client_id", SqlDbType.Int).Value = iClientId;
            sqlCommand.Parameters.Add("@iCat_id", SqlDbType.Int).Value = iCategoryId;
            sqlCommand.Parameters.Add("@bRecursive", SqlDbType.Bit).Value = iGetRecursively == true ? 1 : 0;
            sqlCommand.Parameters.Add("@status", SqlDbType.TinyInt).Value = (short)iStatus;
            sqlCommand.Parameters.Add("@org_id", SqlDbType.Int).Value = iOrgId;
            sqlCommand.Parameters.Add("@off_id", SqlDbType.Int).Value = iOffId;
            sqlCommand.Parameters.Add("@student_id", SqlDbType.Int).Value = iStudentId;
            sqlCommand.Parameters.Add("@templateItemsOnly", SqlDbType.Bit).Value = iTemplateItemsOnly == true ? 1 : 0;

            try
            {
                sqlDataReader = sqlCommand.ExecuteReader();
                if (sqlDataReader.HasRows)
                {
                    while (sqlDataReader.Read())
                    {
                        ClientImage img = new ClientImage(sqlDataReader);

                        if (iGetImageItems)
                        {
                            img.ImageItems = ImageItemsGet(img.Id, out err);
                        }

                        output.Add(img);
                    }
                }
            }
            catch (Exception e)
            {
                err = e;
            }
            finally
            {
                if (sqlDataReader != null)
                {
                    sqlDataReader.Close();
                    sqlDataReader.Dispose();
                }

                if (sqlCommand != null)
                {
                    sqlCommand.Dispose();
                }

                if (sqlConnection != null)
                {
                    sqlConnection.Close();
                    sqlConnection.Dispose();
                }
            }

            return output;
        }

        /// <summary>
        /// Passes a null socket, which selects the synchronous send when running as a network
        /// client.
        /// </summary>
        public static List<ClientImage> ClientImagesGetForUser(int iOrgId, int iOffId, int iUserId, int iCategoryId, StatusType iStatus, bool iGetImageItems, out Exception ioErr)
        {
            return ClientImagesGetForUser(null, iOrgId, iOffId, iUserId, iCategoryId, iStatus, iGetImageItems, out ioErr);
        }

        /// <summary>
        /// A network client has two modes. With a SocketBase the request is sent asynchronously and
        /// null is returned at once, so no list comes back from this call. Without one the request
        /// is sent synchronously and the XML reply is parsed. A failed synchronous send returns
        /// null, while the database branch always returns a list, possibly partial.
        /// </summary>
        public static List<ClientImage> ClientImagesGetForUser(SocketBase iSocketBase, int iOrgId, int iOffId, int iUserId, int iCategoryId, StatusType iStatus, 
            bool iGetImageItems,
            out Exception ioErr)
        {
            ioErr = null;
            List<ClientImage> output = new List<ClientImage>();

            if (AppSettings.IsNetwork && AppSettings.IsServer == false)
            {
                StringBuilder outXML = new StringBuilder();

                // The argument order is org, office, user, category, numeric status and the
                // include-items flag as 1 or 0.
                outXML.Append("<r C='ci.gfu' o='" + iOrgId + "," + iOffId + "," + iUserId + "," + iCategoryId + "," + ((short)iStatus) + "," +
                    (iGetImageItems == true ? 1 : 0) + "' />");

                if (iSocketBase != null)
                {
                    iSocketBase.SendAsync(outXML.ToString());
                    return null;
                }
                else 
                {
                    SocketException ex = null;
                    string result = VSocket.VSocketRef.SocketSend(outXML.ToString(), ref ioErr, ref ex);

                    outXML = null;

                    if (ex == null && ioErr == null)
                    {
                        XmlDocument xmlDocument = new XmlDocument();
                        // This branch has no try block, so a reply that is not well-formed XML
                        // makes LoadXml throw to the caller. Each child of the root element
                        // becomes one ClientImage.
                        xmlDocument.LoadXml(result);

                        foreach (XmlNode node in xmlDocument.DocumentElement.ChildNodes)
                        {
                            output.Add(new ClientImage(node));
                        }

                        return output;
                    }
                    else 
                    {
                        return null;
                    }
                }
            }
            else
            {
                SqlConnection sqlConnection = ConnectionManager.SqlConnect();
                SqlCommand sqlCommand = new SqlCommand("ClientImagesGetForUser", sqlConnection);

                sqlCommand.CommandType = CommandType.StoredProcedure;
                SqlDataReader sqlDataReader = null;

                sqlCommand.Parameters.Add("@org_id", SqlDbType.Int);
                sqlCommand.Parameters.Add("@off_id", SqlDbType.Int);
                sqlCommand.Parameters.Add("@user_id", SqlDbType.Int);
                sqlCommand.Parameters.Add("@cat_id", SqlDbType.Int);
                sqlCommand.Parameters.Add("@status", SqlDbType.Int);

                sqlCommand.Parameters["@org_id"].Value = iOrgId;
                sqlCommand.Parameters["@off_id"].Value = iOffId;
                sqlCommand.Parameters["@user_id"].Value = iUserId;
                sqlCommand.Parameters["@cat_id"].Value = iCategoryId;
                // The status is sent as its numeric short value into an Int parameter.
                sqlCommand.Parameters["@status"].Value = (short)iStatus;

                try
                {
                    sqlDataReader = sqlCommand.ExecuteReader();
                    if (sqlDataReader.HasRows)
                    {
                        while (sqlDataReader.Read())
                        {
                            ClientImage img = new ClientImage(sqlDataReader);
                            if (iGetImageItems)
                            {
                                // As in the other list methods, each item fetch resets ioErr, so
                                // only the last fetch's outcome remains.
                                img.ImageItems = ImageItemsGet(img.Id, out ioErr);
                            }
                            output.Add(img);
                        }
                    }
                }
                catch (Exception e)
                {
                    ioErr = e;
                }
                finally
                {
                    if (sqlDataReader != null)
                    {
                        sqlDataReader.Close();
                        sqlDataReader.Dispose();
                    }

                    if (sqlCommand != null)
                    {
                        sqlCommand.Dispose();
                    }

                    if (sqlConnection != null)
                    {
                        sqlConnection.Close();
                        sqlConnection.Dispose();
                    }
                }
            }

            return output;
        }

        /// <summary>
        /// Sets the parent id of one image. It follows the same result rules as the other
        /// single-column updates: "1" from a network reply, or no exception locally.
        /// </summary>
        public static bool ClientImageUpdateParent(int iImageId, int iParentId, out Exception err)
        {
            bool output = false;
            err = null;

            if (AppSettings.IsNetwork && AppSettings.IsServer == false)
            {
                err = null;
                // Image id first, then parent id, in attribute o.
                string outXml = "<r C='ci.up' o='" + iImageId + "," + iParentId + "' />";
                SocketException ex = null;
                string result = VSocket.VSocketRef.SocketSend(outXml.ToString(), ref err, ref ex);

                outXml = null;

                if (ex == null && err == null)
                {
                    output = (result == "1");
                }
            }
            else
            {
                SqlConnection sqlConnection = ConnectionManager.SqlConnect();
                SqlCommand sqlCommand = new SqlCommand("UPDATE cClientImages SET parent_id = " + iParentId + " WHERE id = " + iImageId,
                    sqlConnection);

                sqlCommand.CommandType = CommandType.Text;

                try
                {
                    sqlCommand.ExecuteNonQuery();
                    output = true;
                }
                catch (Exception e)
                {
                    err = e;
                }
                finally
                {
                    if (sqlCommand != null)
                    {
                        sqlCommand.Dispose();
                    }

                    if (sqlConnection != null)
                    {
                        sqlConnection.Close();
                        sqlConnection.Dispose();
                    }
                }
            }

            return output;
        }

        /// <summary>
        /// Sets the doctor id and description of one image. On a network client the description
        /// travels as element text rather than in the o attribute.
        /// </summary>
        public static bool ClientImageUpdateTakenBy(int iImageId, int iDocId, string iDesc, out Exception err)
        {
            bool output = false;
            err = null;

            if (AppSettings.IsNetwork && AppSettings.IsServer == false)
            {
                err = null;
                // The description is HTML-encoded so that characters such as < and & do not break
                // the XML; for example "A & B" is sent as "A &amp; B".
                string outXml = "<r C='ci.ut' o='" + iImageId + "," + iDocId + "'><f>" + HttpUtility.HtmlEncode(iDesc) + "</f></r>";
                SocketException ex = null;
                string result = VSocket.VSocketRef.SocketSend(outXml.ToString(), ref err, ref ex);

                outXml = null;

                if (ex == null && err == null)
                {
                    output = (result == "1");
                }
            }
            else
            {
                SqlConnection sqlConnection = ConnectionManager.SqlConnect();
                // A negative doctor id writes NULL into doc_id, so -1 clears the link, while 12
                // writes 12. The description goes through the @dsc parameter.
                SqlCommand sqlCommand = new SqlCommand("UPDATE cClientImages SET doc_id = " + (iDocId < 0 ? "NULL" : iDocId.ToString()) +
                    ", dsc = @dsc WHERE id = " + iImageId,
                    sqlConnection);

                sqlCommand.CommandType = CommandType.Text;
                // A null description is stored as an empty string rather than NULL.
                sqlCommand.Parameters.Add("@dsc", SqlDbType.NVarChar).Value = iDesc ?? string.Empty;

                try
                {
                    sqlCommand.ExecuteNonQuery();
                    output = true;
                }
                catch (Exception e)
                {
                    err = e;
                }
                finally
                {
                    if (sqlCommand != null)
                    {
                        sqlCommand.Dispose();
                    }

                    if (sqlConnection != null)
                    {
                        sqlConnection.Close();
                        sqlConnection.Dispose();
                    }
                }
            }

            return output;
        }

        /// <summary>
        /// A null or empty reference returns false at once without contacting the database or the
        /// server.
        /// </summary>
        public static bool DocumentUpdateReference(int iDocId, string iReference, out Exception iErr)
        {
            iErr = null;

            if (string.IsNullOrEmpty(iReference))
            {
                return false;
            }

            return DocumentUpdateReference(new object[] { iDocId, iReference }, out iErr);
        }

        //iArgs[0] = iDocId
        //iArgs[1] = iReference
        public static bool DocumentUpdateReference(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            // Returns true only when at least one row was updated, so an id with no matching row
            // gives false with no error. The status, category and parent updates above report true
            // in that case.
            bool output = false;

            if (AppSettings.IsNetwork && AppSettings.IsServer == false)
            {
                string strJSON = JsonConvert.SerializeObject(iArgs);
                strJSON = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("DocumentUpdateReference"), strJSON, MethodType.POST, out iErr);
                if (iErr == null && !string.IsNullOrWhiteSpace(strJSON))
                {
                    output = JsonConvert.DeserializeObject<bool>(strJSON);
                }
            }
            else
            {
                int iDocId = Convert.ToInt32(iArgs[0]);
                string iReference = Convert.ToString(iArgs[1]);

                SqlConnection sqlConnection = ConnectionManager.SqlConnect();
                // ref_id holds text of the form type|id; for example ClientImageCopyToClient
                // stores "img|42" for a copy of image 42. GetReferenceIdsForeFile and
                // GetClientImageIdByRefId read that format back.
                SqlCommand sqlCommand = new SqlCommand("UPDATE cClientImages SET ref_id = @ref_id WHERE id = " + iDocId,
                    sqlConnection);

                sqlCommand.CommandType = CommandType.Text;
                sqlCommand.Parameters.Add("@ref_id", SqlDbType.NVarChar).Value = iReference ?? string.Empty;

                try
                {
                    if ((sqlCommand.ExecuteNonQuery()) > 0)
                    {
                        output = true;
                    }
                }
                catch (Exception e)
                {
                    iErr = e;
                }
                finally
                {
                    if (sqlCommand != null)
                    {
                        sqlCommand.Dispose();
                    }

                    if (sqlConnection != null)
                    {
                        sqlConnection.Close();
                        sqlConnection.Dispose();
                    }
                }
            }

            return output;
        }

        /// <summary>
        /// Returns true when the client has at least one image with exactly this ref_id, whatever
        /// its status. An empty reference or a client id below 1 returns false without a query.
        /// There is no network branch, so the database is always queried from the calling process.
        /// </summary>
        public static bool DocumentAlreadyFilledOut(int iClientId, string iReference, out Exception ioErr)
        {
            ioErr = null;
            bool output = false;

            if (string.IsNullOrEmpty(iReference) || iClientId < 1)
            {
                return output;
            }

            SqlConnection sqlConnection = ConnectionManager.SqlConnect();
            SqlCommand sqlCommand = new SqlCommand("SELECT COUNT(id) AS cnt FROM cClientImages WHERE client_id = " + 
                iClientId + " And ref_id = @ref_id", sqlConnection);
            sqlCommand.CommandType = CommandType.Text;
            sqlCommand.Parameters.Add("@ref_id", SqlDbType.NVarChar).Value = iReference;

            SqlDataReader reader = null;

            try
            {
                reader = sqlCommand.ExecuteReader();
                // COUNT returns a single row even when nothing matches, so one Read positions the
                // reader on it.
                reader.Read();

                // A count greater than zero means the reference is already used. For example, two
                // images carrying "img|42" give cnt 2 and the method returns true.
                int count = reader["cnt"] == DBNull.Value ? 0 : Convert.ToInt32(reader["cnt"]);

                if (count > 0) 
                {
                    output = true;
                }
            }
            catch (Exception e)
            {
                ioErr = e;
            }
            finally
            {
                if (sqlCommand != null)
                {
                    sqlCommand.Dispose();
                }

                if (sqlConnection != null)
                {
                    sqlConnection.Close();
                    sqlConnection.Dispose();
                }
            }

            return output;
        }

        /// <summary>
        /// Deletes an image's items first and only then the image row. The header delete is
        /// attempted only when the item delete ran without throwing, and true is returned only when
        /// both steps succeeded.
        /// </summary>
        private static bool ClientImageDeleteById(int ImageId, out Exception err)
        {
            err = null;
            bool output = false;

            // The two deletes use separate connections and no shared transaction. If the header
            // delete then fails, the items are already gone.
            bool deleteImgItems = ImageItemDeleteByImageId(ImageId, out err);

            if (deleteImgItems)
            {
                SqlConnection sqlConnection = ConnectionManager.SqlConnect();
                SqlCommand sqlCommand = new SqlCommand("DELETE FROM cClientImages WHERE id = " + ImageId.ToString(), sqlConnection);
                sqlCommand.CommandType = CommandType.Text;

                SqlDataReader reader = null;

                try
                {
                    sqlCommand.ExecuteNonQuery();
                    output = true;                    
                }
                catch (Exception e)
                {
                    err = e;
                }
                finally
                {
                    if (reader != null)
                    {
                        reader.Close();
                        reader.Dispose();
                    }

                    if (sqlCommand != null)
                    {
                        sqlCommand.Dispose();
                    }

                    if (sqlConnection != null)
                    {
                        sqlConnection.Close();
                        sqlConnection.Dispose();
                    }
                }
            }

            // Both flags are bool, so & is a logical AND here: true only when the items and the
            // header were deleted without an exception.
            return (output & deleteImgItems);
        }

        /// <summary>
        /// Copies an image into the client linked to this client's default user with
        /// LinkTypes.UserFile.
        /// </summary>
        public static ClientImage ClientImageCopyToUserFile(int iClientImageId, int iOrgId, int iUserId, int iClientId, int iDestCategoryId, out Exception err)
        {
            return ClientImageCopyToLinkedClient(iClientImageId, iOrgId, iUserId, iClientId, LinkTypes.UserFile, iDestCategoryId, out err);
        }

        /// <summary>
        /// Same as ClientImageCopyToUserFile but uses the LinkTypes.EPortfolio link, the one
        /// RemoveFromEPortfolio later searches.
        /// </summary>
        public static ClientImage ClientImageCopyToPortfolio(int iClientImageId, int iOrgId, int iUserId, int iClientId, int iDestCategoryId, out Exception err)
        {
            return ClientImageCopyToLinkedClient(iClientImageId, iOrgId, iUserId, iClientId, LinkTypes.EPortfolio, iDestCategoryId, out err);
        }

        /// <summary>
        /// Resolves the destination client through the source client's DefaultUserId and the given
        /// link type, then delegates the copy. Both lookups must return a client, because each
        /// result is dereferenced on the next line, and each lookup overwrites err.
        /// </summary>
        private static ClientImage ClientImageCopyToLinkedClient(int iClientImageId, int iOrgId, int iUserId, int iClientId, LinkTypes iLinkType, 
            int iDestCategoryId, out Exception err)
        {
            Client client = ClientDAO.GetClient(iClientId, iOrgId, false, false, false, false, AppSession.CurrentUser.Id, out err);
            Client linkedClient = ClientDAO.GetLinkedClient(client.DefaultUserId, iLinkType, iOrgId, AppSession.CurrentUser.Id, true, out err);
            return ClientImageCopyToClient(iClientImageId, iOrgId, iUserId, iClientId, linkedClient.Id, iDestCategoryId, out err);
        }

        /// <summary>
        /// Copies an image, its items and its file to another client and category. The steps run in
        /// order: read the source with items, resolve the source file, reset ids and ownership,
        /// save, record the back reference, copy the file, then queue media on network installs.
        /// Returns null as soon as a checked step fails, and the copy's saved ClientImage on
        /// success.
        /// </summary>
        public static ClientImage ClientImageCopyToClient(int iClientImageId, int iOrgId, int iUserId, int iClientId, int iDestClientId, int iDestCategoryId,
            out Exception err)
        {
            ClientImage output = ClientImageGetById(iClientImageId, iOrgId, true, out err);

            if (err != null || output == null || output.Id < 1)
            {
                return null;
            }


            // The source path has to be resolved before ClientId and FirstFile are overwritten
            // below. Resolved afterwards, it would point at the destination client and the new
            // file name.
            string srcFile = FileDAO.GetFile(new ResourceRequest(ResourceType.ePortfolio, iOrgId, -1, output.ClientId, output.FirstFile, false, true, true));

            // The header and item ids are set to -1 before saving, so the save does not reuse the
            // source rows' ids.
            output.Id = -1;
            foreach (ImageItem imageItem in output.ImageItems)
            {
                imageItem.Id = -1;
            }
            output.OrgId = iOrgId;
            // The copy is assigned to the current office and to the current user as modifier, not
            // to the source image's.
            output.OffId = AppProperties.CurrentOffice.Id;
            output.ClientId = iDestClientId;
            output.Status = StatusType.Active;
            output.ClearHistory();

            // The copy gets a newly generated file name, so its file is separate from the source
            // file.
            output.FirstFile = FileDAO.NewFileName(ResourceType.ePortfolio);
            output.Category.Id = iDestCategoryId;
            output.ModifiedBy = AppSession.CurrentUser.Id;

            // ClientImageSave also stamps each item with the new header id before saving it.
            output = ClientImageSave(output, out err);

            if (err != null || output == null || output.Id < 1)
            {
                return null;
            }

            // Records the link back to the source as "img|" followed by the source id; source 42
            // gives "img|42". RemoveFromEPortfolio finds copies by this exact text when its
            // refFormat is "img". This call overwrites err.
            ClientImageDAO.DocumentUpdateReference(output.Id, string.Format("img|{0}", iClientImageId), out err);

            string destFile = FileDAO.GetResourcePath(ResourceType.ePortfolio, iOrgId, -1, iDestClientId, output.FirstFile);

            // The destination folder is created when missing. This section has no try block, so
            // File.Copy throws to the caller if the source file is missing or the destination file
            // already exists.
            FileInfo fi = new FileInfo(destFile);
            if (!Directory.Exists(fi.Directory.FullName))
            {
                Directory.CreateDirectory(fi.Directory.FullName);
            }

            File.Copy(srcFile, destFile);

            if (!File.Exists(destFile))
            {
                return null;
            }

            // On every network install, server included, a MediaQueue record pointing at the new
            // file and image id is saved. If its id comes back below 1 the method returns null,
            // even though the database row and the copied file already exist.
            if (AppSettings.IsNetwork)
            {
                MediaQueue mediaQueue = QueueDAO.MediaQueueSave(new MediaQueue()
                {
                    OrgId = iOrgId,
                    OffId = AppProperties.CurrentOffice.Id,
                    ProfileId = iDestClientId,
                    ResourceType = ResourceType.ePortfolio,
                    TerminalId = AppSettings.Terminal.Id,
                    Filename = output.FirstFile,
                    RefId = output.Id
                }, out err);

                if (mediaQueue.Id < 1)
                {
                    return null;
                }
            }

            return output;
        }

        /// <summary>
        /// Returns one IntString per office object: the office object id, the image count, the
        /// retake count and a label. The counts cover the user, office and optional date bounds
        /// passed in.
        /// </summary>
        public static List<IntString> ClientImagesGetTakeCount(int iOrgId, int iOffId, int iUserId, int iOffObjId,
            DateTime iFromDate, DateTime iToDate, out Exception err)
        {
            err = null;
            List<IntString> output = new List<IntString>();

            if (AppSettings.IsNetwork && AppSettings.IsServer == false)
            {
                err = null;
                StringBuilder outXml = new StringBuilder();

                // The dates go as Ticks, so DateTime.MinValue and DateTime.MaxValue reach the
                // receiver unchanged, as 0 and the largest tick count.
                outXml.Append("<r C='ci.gtc' o='" + iOrgId + "," + iOffId + "," + iUserId + "," + iOffObjId + "," +
                    iFromDate.Ticks + "," + iToDate.Ticks + "' />");
                SocketException ex = null;
                string result = VSocket.VSocketRef.SocketSend(outXml.ToString(), ref err, ref ex);

                outXml = null;

                if (ex == null && err == null)
                {
                    XmlDocument xmlDocument = new XmlDocument();
                    xmlDocument.LoadXml(result);

                    foreach (XmlNode node in xmlDocument.DocumentElement.ChildNodes)
                    {
                        output.Add(new IntString(node));
                    }
                }
            }
            else
            {
                SqlConnection sqlConnection = ConnectionManager.SqlConnect();
                SqlCommand sqlCommand = new SqlCommand("ClientImagesGetCountByOffObj", sqlConnection);

                sqlCommand.CommandType = CommandType.StoredProcedure;
                SqlDataReader sqlDataReader = null;

                sqlCommand.Parameters.Add("@org_id", SqlDbType.Int);
                sqlCommand.Parameters.Add("@off_id", SqlDbType.Int);
                sqlCommand.Parameters.Add("@user_id", SqlDbType.Int);
                sqlCommand.Parameters.Add("@offobj_id", SqlDbType.Int);
                sqlCommand.Parameters.Add("@tFrom", SqlDbType.DateTime);
                sqlCommand.Parameters.Add("@tTo", SqlDbType.DateTime);

                sqlCommand.Parameters["@org_id"].Value = iOrgId;
                sqlCommand.Parameters["@off_id"].Value = iOffId;
                sqlCommand.Parameters["@user_id"].Value = iUserId;
                sqlCommand.Parameters["@offobj_id"].Value = iOffObjId;

                // DateTime.MinValue for the start and DateTime.MaxValue for the end are sent as
                // NULL. Both lie outside the range of the SQL datetime type, which starts in the
                // year 1753 and ends before MaxValue, so they could not be sent as given.
                if (iFromDate == DateTime.MinValue) 
                {
                    sqlCommand.Parameters["@tFrom"].Value = DBNull.Value;
                }
                else 
                {
                    sqlCommand.Parameters["@tFrom"].Value = iFromDate;
                }

                if (iToDate == DateTime.MaxValue) 
                {
                    sqlCommand.Parameters["@tTo"].Value = DBNull.Value;
                }
                else 
                {
                    sqlCommand.Parameters["@tTo"].Value = iToDate;
                }

                try
                {
                    sqlDataReader = sqlCommand.ExecuteReader();
                    if (sqlDataReader.HasRows)
                    {
                        while (sqlDataReader.Read())
                        {
                            // A row with a NULL offobj_id becomes id -1 with the label "Other".
                            // Any other row keeps its id and its offobj_val text, and the cnt and
                            // retake_cnt columns are read as integers.
                            output.Add(new IntString(sqlDataReader["offobj_id"] == DBNull.Value ? -1 : Convert.ToInt32(sqlDataReader["offobj_id"]),
                                Convert.ToInt32(sqlDataReader["cnt"]),
                                Convert.ToInt32(sqlDataReader["retake_cnt"]),
                                sqlDataReader["offobj_val"] == DBNull.Value ? "Other" : sqlDataReader["offobj_val"].ToString()));
                        }
                    }
                }
                catch (Exception e)
                {
                    err = e;
                }
                finally
                {
                    if (sqlDataReader != null)
                    {
                        sqlDataReader.Close();
                        sqlDataReader.Dispose();
                    }

                    if (sqlCommand != null)
                    {
                        sqlCommand.Dispose();
                    }

                    if (sqlConnection != null)
                    {
                        sqlConnection.Close();
                        sqlConnection.Dispose();
                    }
                }
            }

            return output;
        }

        /// <summary>
        /// Lists the images taken for an office object within optional date bounds, filtered by the
        /// retaken flag. Image items are never loaded here. A network failure returns null, while a
        /// database exception returns the rows read so far.
        /// </summary>
        public static List<ClientImage> ClientImagesGetByOffObjId(int iOrgId, int iOffId, int iUserId, int iOffObjId,
            DateTime iFromDate, DateTime iToDate, bool iRetaken,
            out Exception err)
        {
            err = null;
            List<ClientImage> output = new List<ClientImage>();

            if (AppSettings.IsNetwork && AppSettings.IsServer == false)
            {
                err = null;
                StringBuilder outXml = new StringBuilder();

                // Seven arguments in order: org, office, user, office object, from ticks, to ticks
                // and the retaken flag as 1 or 0.
                outXml.Append("<r C='ci.gbo' o='" + iOrgId + "," + iOffId + "," + iUserId + "," + iOffObjId + "," +
                    iFromDate.Ticks + "," + iToDate.Ticks + "," + (iRetaken == true ? 1 : 0) + "' />");
                SocketException ex = null;
                string result = VSocket.VSocketRef.SocketSend(outXml.ToString(), ref err, ref ex);

                outXml = null;

                if (ex == null && err == null)
                {
                    XmlDocument xmlDocument = new XmlDocument();
                    xmlDocument.LoadXml(result);

                    foreach (XmlNode node in xmlDocument.DocumentElement.ChildNodes)
                    {
                        output.Add(new ClientImage(node));
                    }

                    return output;
                }
                else
                {
                    return null;
                }
            }
            else 
            {
                SqlConnection sqlConnection = ConnectionManager.SqlConnect();
                SqlCommand sqlCommand = new SqlCommand("ClientImagesGetByOffObj", sqlConnection);

                sqlCommand.CommandType = CommandType.StoredProcedure;
                SqlDataReader sqlDataReader = null;

                sqlCommand.Parameters.Add("@org_id", SqlDbType.Int);
                sqlCommand.Parameters.Add("@off_id", SqlDbType.Int);
                sqlCommand.Parameters.Add("@user_id", SqlDbType.Int);
                sqlCommand.Parameters.Add("@offobj_id", SqlDbType.Int);
                sqlCommand.Parameters.Add("@tFrom", SqlDbType.DateTime);
                sqlCommand.Parameters.Add("@tTo", SqlDbType.DateTime);
                sqlCommand.Parameters.Add("@bRetaken", SqlDbType.Bit);

                sqlCommand.Parameters["@org_id"].Value = iOrgId;
                sqlCommand.Parameters["@off_id"].Value = iOffId;
                sqlCommand.Parameters["@user_id"].Value = iUserId;
                sqlCommand.Parameters["@offobj_id"].Value = iOffObjId;
                sqlCommand.Parameters["@bRetaken"].Value = (iRetaken == true ? 1 : 0);

                // The same open-bound rule as ClientImagesGetTakeCount applies: a MinValue start
                // or a MaxValue end is sent as NULL.
                if (iFromDate == DateTime.MinValue)
                {
                    sqlCommand.Parameters["@tFrom"].Value = DBNull.Value;
                }
                else
                {
                    sqlCommand.Parameters["@tFrom"].Value = iFromDate;
                }

                if (iToDate == DateTime.MaxValue)
                {
                    sqlCommand.Parameters["@tTo"].Value = DBNull.Value;
                }
                else
                {
                    sqlCommand.Parameters["@tTo"].Value = iToDate;
                }

                try
                {
                    sqlDataReader = sqlCommand.ExecuteReader();
                    if (sqlDataReader.HasRows)
                    {
                        while (sqlDataReader.Read())
                        {
                            ClientImage img = new ClientImage(sqlDataReader);
                            output.Add(img);
                        }
                    }
                }
                catch (Exception e)
                {
                    err = e;
                }
                finally
                {
                    if (sqlDataReader != null)
                    {
                        sqlDataReader.Close();
                        sqlDataReader.Dispose();
                    }

                    if (sqlCommand != null)
                    {
                        sqlCommand.Dispose();
                    }

                    if (sqlConnection != null)
                    {
                        sqlConnection.Close();
                        sqlConnection.Dispose();
                    }
                }

                return output;
            }
        }

        #endregion Public Methods

        #region Private Methods

        private static ImageItem ImageItemSave(ImageItem ImgItem, SqlConnection iConn, SqlTransaction iTrx, out Exception err)
        {
            // The transaction must be attached to this command as well, since SqlClient refuses to
            // run a command on a connection with a pending transaction unless the command is
            // enlisted in it.
            SqlCommand sqlCommand = new SqlCommand("ImageItemsSave", iConn, iTrx);
            sqlCommand.CommandType = CommandType.StoredProcedure;
            err = null;

            sqlCommand.Parameters.Add("@image_id", SqlDbType.Int);
            sqlCommand.Parameters.Add("@tMedia_id", SqlDbType.TinyInt);
            sqlCommand.Parameters.Add("@value1", SqlDbType.NVarChar);
            sqlCommand.Parameters.Add("@value2", SqlDbType.NVarChar);
            // The description goes in an NText parameter, while title and visual data use
            // NVarChar.
            sqlCommand.Parameters.Add("@value3", SqlDbType.NText);
            sqlCommand.Parameters.Add("@depth", SqlDbType.TinyInt);
            sqlCommand.Parameters.Add("@user_id", SqlDbType.Int);

            sqlCommand.Parameters["@image_id"].Value = ImgItem.ClientImageId;
            sqlCommand.Parameters["@tMedia_id"].Value = (short)ImgItem.MediaType;
            sqlCommand.Parameters["@value1"].Value = ImgItem.Title;
            sqlCommand.Parameters["@value2"].Value = ImgItem.VisualData;
            sqlCommand.Parameters["@value3"].Value = ImgItem.Description;
            sqlCommand.Parameters["@depth"].Value = ImgItem.Depth;
            sqlCommand.Parameters["@user_id"].Value = ImgItem.UserId;

            sqlCommand.Parameters.Add("@id", SqlDbType.Int);
            sqlCommand.Parameters["@id"].Direction = ParameterDirection.InputOutput;
            sqlCommand.Parameters["@id"].Value = ImgItem.Id;

            try
            {
                sqlCommand.ExecuteNonQuery();
                ImgItem.Id = Convert.ToInt32(sqlCommand.Parameters["@id"].Value);
            }
            catch (Exception e)
            {
                err = e;
            }
            finally
            {
                if (sqlCommand != null)
                {
                    sqlCommand.Dispose();
                }
            }

            return ImgItem;
        }

        /// <summary>
        /// Loads one image item by id. Returns a new empty ImageItem when no row matches or the
        /// query throws, with err set in the latter case.
        /// </summary>
        private static ImageItem ImageItemGetById(int ImageItemId, out Exception err)
        {
            SqlConnection sqlConnection = ConnectionManager.SqlConnect();
            SqlCommand sqlCommand = new SqlCommand("ImageItemsGetById", sqlConnection);
            sqlCommand.CommandType = CommandType.StoredProcedure;
            err = null;

            ImageItem output = new ImageItem();
            SqlDataReader sqlDataReader = null;

            sqlCommand.Parameters.Add("@id", SqlDbType.Int);
            sqlCommand.Parameters["@id"].Value = ImageItemId;

            try
            {
                sqlDataReader = sqlCommand.ExecuteReader();
                if (sqlDataReader.HasRows)
                {
                    sqlDataReader.Read();

                    output = new ImageItem(sqlDataReader);
                }
            }
            catch (Exception e)
            {
                err = e;
            }
            finally
            {
                if (sqlDataReader != null)
                {
                    sqlDataReader.Close();
                    sqlDataReader.Dispose();
                }

                if (sqlCommand != null)
                {
                    sqlCommand.Dispose();
                }

                if (sqlConnection != null)
                {
                    sqlConnection.Close();
                    sqlConnection.Dispose();
                }
            }

            return output;
        }

        /// <summary>
        /// Returns every item stored for an image id, in the order the procedure returns them. An
        /// image without items, or a failed query, gives an empty list, and only the failure sets
        /// err.
        /// </summary>
        private static List<ImageItem> ImageItemsGet(int ImageId, out Exception err)
        {
            SqlConnection sqlConnection = ConnectionManager.SqlConnect();
            SqlCommand sqlCommand = new SqlCommand("ImageItemsGet", sqlConnection);
            sqlCommand.CommandType = CommandType.StoredProcedure;
            err = null;

            List<ImageItem> output = new List<ImageItem>();
            SqlDataReader sqlDataReader = null;

            sqlCommand.Parameters.Add("@image_id", SqlDbType.Int);
            sqlCommand.Parameters["@image_id"].Value = ImageId;

            try
            {
                sqlDataReader = sqlCommand.ExecuteReader();
                if (sqlDataReader.HasRows)
                {
                    while (sqlDataReader.Read())
                    {
                        ImageItem imgItem = new ImageItem(sqlDataReader);

                        output.Add(imgItem);
                    }
                }
            }
            catch (Exception e)
            {
                err = e;
            }
            finally
            {
                if (sqlDataReader != null)
                {
                    sqlDataReader.Close();
                    sqlDataReader.Dispose();
                }

                if (sqlCommand != null)
                {
                    sqlCommand.Dispose();
                }

                if (sqlConnection != null)
                {
                    sqlConnection.Close();
                    sqlConnection.Dispose();
                }
            }

            return output;
        }

        /// <summary>
        /// Deletes one item row. True means only that the command ran without throwing; an id with
        /// no row also gives true.
        /// </summary>
        private static bool ImageItemDeleteById(int ImageItemId, out Exception err)
        {
            SqlConnection sqlConnection = ConnectionManager.SqlConnect();
            SqlCommand sqlCommand = new SqlCommand("DELETE FROM ImageItems WHERE id = " + ImageItemId.ToString(), sqlConnection);
            sqlCommand.CommandType = CommandType.Text;
            err = null;

            bool output = false;
            SqlDataReader sqlDataReader = null;

            try
            {
                sqlDataReader = sqlCommand.ExecuteReader();
                output = true;
            }
            catch (Exception e)
            {
                err = e;
            }
            finally
            {
                if (sqlDataReader != null)
                {
                    sqlDataReader.Close();
                    sqlDataReader.Dispose();
                }

                if (sqlCommand != null)
                {
                    sqlCommand.Dispose();
                }

                if (sqlConnection != null)
                {
                    sqlConnection.Close();
                    sqlConnection.Dispose();
                }
            }

            return output;
        }

        /// <summary>
        /// Deletes every item of an image. An image that has no items still gives true, so
        /// ClientImageDeleteById goes on to delete the header in that case.
        /// </summary>
        private static bool ImageItemDeleteByImageId(int ImageId, out Exception err)
        {
            SqlConnection sqlConnection = ConnectionManager.SqlConnect();
            SqlCommand sqlCommand = new SqlCommand("DELETE FROM ImageItems WHERE image_id = " + ImageId.ToString(), sqlConnection);
            sqlCommand.CommandType = CommandType.Text;
            err = null;

            bool output = false;
            SqlDataReader sqlDataReader = null;

            try
            {
                sqlDataReader = sqlCommand.ExecuteReader();
                output = true;
            }
            catch (Exception e)
            {
                err = e;
            }
            finally
            {
                if (sqlDataReader != null)
                {
                    sqlDataReader.Close();
                    sqlDataReader.Dispose();
                }

                if (sqlCommand != null)
                {
                    sqlCommand.Dispose();
                }

                if (sqlConnection != null)
                {
                    sqlConnection.Close();
                    sqlConnection.Dispose();
                }
            }

            return output;
        }

        public static ObjectItem ObjectItemSave(ObjectItem ObjItem, out Exception err)
        {
            SqlConnection sqlConnection = ConnectionManager.SqlConnect();
            SqlCommand sqlCommand = new SqlCommand("ObjectItemsSave", sqlConnection);
            sqlCommand.CommandType = CommandType.StoredProcedure;
            err = null;

            sqlCommand.Parameters.Add("@category_id", SqlDbType.Int);
            sqlCommand.Parameters.Add("@title", SqlDbType.NVarChar);
            sqlCommand.Parameters.Add("@subtitle", SqlDbType.NVarChar);
            sqlCommand.Parameters.Add("@filename", SqlDbType.NVarChar);
            sqlCommand.Parameters.Add("@visData", SqlDbType.NVarChar);

            sqlCommand.Parameters["@category_id"].Value = ObjItem.CategoryId;
            sqlCommand.Parameters["@title"].Value = ObjItem.Title;
            sqlCommand.Parameters["@subtitle"].Value = ObjItem.SubTitle;
            sqlCommand.Parameters["@filename"].Value = ObjItem.Filename;
            sqlCommand.Parameters["@visData"].Value = ObjItem.VisData;

            sqlCommand.Parameters.Add("@id", SqlDbType.Int);
            sqlCommand.Parameters["@id"].Direction = ParameterDirection.InputOutput;
            sqlCommand.Parameters["@id"].Value = ObjItem.Id;

            try
            {
                sqlCommand.ExecuteNonQuery();
                ObjItem.Id = Convert.ToInt32(sqlCommand.Parameters["@id"].Value);
            }
            catch (Exception e)
            {
                err = e;
            }
            finally
            {
                if (sqlCommand != null)
                {
                    sqlCommand.Dispose();
                }

                if (sqlConnection != null)
                {
                    sqlConnection.Close();
                    sqlConnection.Dispose();
                }
            }

            return ObjItem;
        }

        /// <summary>
        /// Loads one row from the ObjectItem table by id. A miss or a failed query returns a new
        /// empty ObjectItem; only the failure sets err.
        /// </summary>
        public static ObjectItem ObjectItemGet(int ObjectItemId, out Exception err)
        {
            SqlConnection sqlConnection = ConnectionManager.SqlConnect();
            SqlCommand sqlCommand = new SqlCommand("SELECT * FROM ObjectItem WHERE id = " + ObjectItemId.ToString(), sqlConnection);
            sqlCommand.CommandType = CommandType.Text;
            err = null;

            ObjectItem output = new ObjectItem();
            SqlDataReader sqlDataReader = null;

            try
            {
                sqlDataReader = sqlCommand.ExecuteReader();
                if (sqlDataReader.HasRows)
                {
                    sqlDataReader.Read();

                    output = new ObjectItem(sqlDataReader);
                }
            }
            catch (Exception e)
            {
                err = e;
            }
            finally
            {
                if (sqlDataReader != null)
                {
                    sqlDataReader.Close();
                    sqlDataReader.Dispose();
                }

                if (sqlCommand != null)
                {
                    sqlCommand.Dispose();
                }

                if (sqlConnection != null)
                {
                    sqlConnection.Close();
                    sqlConnection.Dispose();
                }
            }

            return output;
        }

        /// <summary>
        /// The argument order here differs from ClientImagesGetByClientId: org comes first, and the
        /// include-items flag comes before the status. The array overload unpacks in this same
        /// order.
        /// </summary>
        public static List<ClientImage> ClientImagesGetByCategoryGroup(int iOrgId, int iClientId, int iCategoryGroupId, bool iGetRecursively,
            bool iGetImageItems, StatusType iStatus, int iOffId, out Exception err)
        {

            return ClientImagesGetByCategoryGroup(new object[] { iOrgId, iClientId, iCategoryGroupId, iGetRecursively,
            iGetImageItems, iStatus, iOffId}, out err);
        }

        /// <summary>
        /// Lists a client's images across a category group instead of a single category, and
        /// otherwise follows the same network, database and error rules as
        /// ClientImagesGetByClientId.
        /// </summary>
        public static List<ClientImage> ClientImagesGetByCategoryGroup(object[] iArgs, out Exception err)
        {
            err = null;
            List<ClientImage> output = new List<ClientImage>();

            if (AppSettings.IsNetwork && AppSettings.IsServer == false)
            {
                string strJSON = JsonConvert.SerializeObject(iArgs);
                strJSON = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("ClientImagesGetByCategoryGroup"), strJSON, MethodType.GET, out err);
                if (err == null && !string.IsNullOrWhiteSpace(strJSON))
                {
                    output = JsonConvert.DeserializeObject<List<ClientImage>>(strJSON);
                }
            }
            else
            {
                int iOrgId = Convert.ToInt32(iArgs[0]);
                int iClientId = Convert.ToInt32(iArgs[1]);
                int iCategoryGroupId = Convert.ToInt32(iArgs[2]);
                bool iGetRecursively = Convert.ToBoolean(iArgs[3]);
                bool iGetImageItems = Convert.ToBoolean(iArgs[4]);

                StatusType iStatus = (StatusType)Convert.ToInt16(iArgs[5]);
                // As in ClientImagesGetByClientId, an array of only six elements leaves the office
                // id at -1.
                int iOffId = iArgs.Length > 6 ? Convert.ToInt32(iArgs[6]) : -1;

                SqlConnection sqlConnection = ConnectionManager.SqlConnect();
                SqlCommand sqlCommand = new SqlCommand("ClientImagesGetByCategoryGroup_210218", sqlConnection);

                sqlCommand.CommandType = CommandType.StoredProcedure;
                SqlDataReader sqlDataReader = null;

                sqlCommand.Parameters.Add("@client_id", SqlDbType.Int).Value = iClientId;
                // The category group id is sent as @cg_id in place of the single-category
                // @iCat_id.
                sqlCommand.Parameters.Add("@cg_id", SqlDbType.Int).Value = iCategoryGroupId;
                sqlCommand.Parameters.Add("@bRecursive", SqlDbType.Bit).Value = iGetRecursively == true ? 1 : 0;
                sqlCommand.Parameters.Add("@status", SqlDbType.TinyInt).Value = (short)iStatus;
                sqlCommand.Parameters.Add("@org_id", SqlDbType.Int).Value = iOrgId;
                sqlCommand.Parameters.Add("@off_id", SqlDbType.Int).Value = iOffId;

                try
                {
                    sqlDataReader = sqlCommand.ExecuteReader();
                    if (sqlDataReader.HasRows)
                    {
                        while (sqlDataReader.Read())
                        {
                            ClientImage img = new ClientImage(sqlDataReader);

                            if (iGetImageItems)
                            {
                                img.ImageItems = ImageItemsGet(img.Id, out err);
                            }

                            output.Add(img);
                        }
                    }
                }
                catch (Exception e)
                {
                    err = e;
                }
                finally
                {
                    if (sqlDataReader != null)
                    {
                        sqlDataReader.Close();
                        sqlDataReader.Dispose();
                    }

                    if (sqlCommand != null)
                    {
                        sqlCommand.Dispose();
                    }

                    if (sqlConnection != null)
                    {
                        sqlConnection.Close();
                        sqlConnection.Dispose();
                    }
                }
            }

            return output;
        }

        /// <summary>
        /// The category-group version of ClientImagesGetByClientIdByFilterTemplatePurposes, with
        /// the same student and template-only filters. It always queries the database directly.
        /// </summary>
        public static List<ClientImage> ClientImagesGetByCategoryGroupByFilterTemplatePurposes(int iOrgId, int iClientId, int iCategoryGroupId, bool iGetRecursively,
            bool iGetImageItems, StatusType iStatus, int iOffId, int iStudentId, bool iTemplateItemsOnly, out Exception err)
        {
            err = null;
            List<ClientImage> output = new List<ClientImage>();

            SqlConnection sqlConnection = ConnectionManager.SqlConnect();
            SqlCommand sqlCommand = new SqlCommand("ClientImagesGetByCategoryGroup_ByFilterTemplatePurposes", sqlConnection);

            sqlCommand.CommandType = CommandType.StoredProcedure;
            SqlDataReader sqlDataReader = null;

            sqlCommand.Parameters.Add("@client_id", SqlDbType.Int).Value = iClientId;
            sqlCommand.Parameters.Add("@cg_id", SqlDbType.Int).Value = iCategoryGroupId;
            sqlCommand.Parameters.Add("@bRecursive", SqlDbType.Bit).Value = iGetRecursively == true ? 1 : 0;
            sqlCommand.Parameters.Add("@status", SqlDbType.TinyInt).Value = (short)iStatus;
            sqlCommand.Parameters.Add("@org_id", SqlDbType.Int).Value = iOrgId;
            sqlCommand.Parameters.Add("@off_id", SqlDbType.Int).Value = iOffId;
            sqlCommand.Parameters.Add("@student_id", SqlDbType.Int).Value = iStudentId;
            sqlCommand.Parameters.Add("@templateItemsOnly", SqlDbType.Bit).Value = iTemplateItemsOnly == true ? 1 : 0;

            try
            {
                sqlDataReader = sqlCommand.ExecuteReader();
                if (sqlDataReader.HasRows)
                {
                    while (sqlDataReader.Read())
                    {
                        ClientImage img = new ClientImage(sqlDataReader);

                        if (iGetImageItems)
                        {
                            img.ImageItems = ImageItemsGet(img.Id, out err);
                        }

                        output.Add(img);
                    }
                }
            }
            catch (Exception e)
            {
                err = e;
            }
            finally
            {
                if (sqlDataReader != null)
                {
                    sqlDataReader.Close();
                    sqlDataReader.Dispose();
                }

                if (sqlCommand != null)
                {
                    sqlCommand.Dispose();
                }

                if (sqlConnection != null)
                {
                    sqlConnection.Close();
                    sqlConnection.Dispose();
                }
            }

            return output;
        }

        /// <summary>
        /// Takes the same parameters as the typed ClientImagesGetByClientId but runs the
        /// GetAllFMSSubmittedResultsByClientId procedure. There is no network branch, so the
        /// database is always queried from the calling process.
        /// </summary>
        public static List<ClientImage> GetAllFMSSubmittedResultsByClientId(int iClientId, int iCategoryId, bool iGetRecursively, 
            StatusType iStatus, int iOrgId, bool iGetImageItems, int iOffId, out Exception err)
        {
            err = null;
            List<ClientImage> output = new List<ClientImage>();

            SqlConnection sqlConnection = ConnectionManager.SqlConnect();
            SqlCommand sqlCommand = new SqlCommand("GetAllFMSSubmittedResultsByClientId", sqlConnection);

            sqlCommand.CommandType = CommandType.StoredProcedure;
            SqlDataReader sqlDataReader = null;

            sqlCommand.Parameters.Add("@client_id", SqlDbType.Int).Value = iClientId;
            sqlCommand.Parameters.Add("@iCat_id", SqlDbType.Int).Value = iCategoryId;
            sqlCommand.Parameters.Add("@bRecursive", SqlDbType.Bit).Value = iGetRecursively == true ? 1 : 0;
            sqlCommand.Parameters.Add("@status", SqlDbType.TinyInt).Value = (short)iStatus;
            sqlCommand.Parameters.Add("@org_id", SqlDbType.Int).Value = iOrgId;
            sqlCommand.Parameters.Add("@off_id", SqlDbType.Int).Value = iOffId;

            try
            {
                sqlDataReader = sqlCommand.ExecuteReader();
                if (sqlDataReader.HasRows)
                {
                    while (sqlDataReader.Read())
                    {
                        ClientImage img = new ClientImage(sqlDataReader);

                        if (iGetImageItems)
                        {
                            img.ImageItems = ImageItemsGet(img.Id, out err);
                        }

                        output.Add(img);
                    }
                }
            }
            catch (Exception e)
            {
                err = e;
            }
            finally
            {
                if (sqlDataReader != null)
                {
                    sqlDataReader.Close();
                    sqlDataReader.Dispose();
                }

                if (sqlCommand != null)
                {
                    sqlCommand.Dispose();
                }

                if (sqlConnection != null)
                {
                    sqlConnection.Close();
                    sqlConnection.Dispose();
                }
            }

            return output;
        }

        /// <summary>
        /// A client id of zero or below returns an empty list at once, without a query or a web
        /// request.
        /// </summary>
        public static List<int> GetReferenceIdsForeFile(int iClientId, string iRefType, out Exception iErr)
        {
            iErr = null;

            if (iClientId <= 0)
            {
                return new List<int>();
            }

            return GetReferenceIdsForeFile(new object[] { iClientId,  iRefType}, out iErr);
        }

        /// <summary>
        /// Returns the distinct id parts of active references of one type for a client; refType
        /// "img" yields the source image ids behind that client's copies.
        /// </summary>
        public static List<int> GetReferenceIdsForeFile(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            List<int> output = new List<int>();

            if (AppSettings.IsNetwork && AppSettings.IsServer == false)
            {
                string strJSON = JsonConvert.SerializeObject(iArgs);
                strJSON = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("GetReferenceIdsForeFile"), strJSON, MethodType.GET, out iErr);
                if (iErr == null && !string.IsNullOrWhiteSpace(strJSON))
                {
                    output = JsonConvert.DeserializeObject<List<int>>(strJSON);
                }
            }
            else
            {
                int iClientId = Convert.ToInt32(iArgs[0]);
                string iRefType = Convert.ToString(iArgs[1]);

                SqlConnection sqlConnection = ConnectionManager.SqlConnect();
                // From each ref_id the text after the first '|' is kept: for "img|42", LEN is 6
                // and CHARINDEX is 4, so RIGHT(ref_id, 2) gives "42". Only rows with status = 1
                // and a ref_id starting with the type followed by '|' are read, and DISTINCT
                // removes repeats.
                SqlCommand sqlCommand = new SqlCommand(string.Format("SELECT DISTINCT RIGHT(ref_id,LEN(ref_id)-CHARINDEX('|',ref_id)) AS refId FROM cClientImages WHERE client_id = {0} AND status = 1 AND ref_id IS NOT NULL AND ref_id like @refType + '|%'",
                        iClientId), sqlConnection);
                sqlCommand.CommandType = CommandType.Text;
                sqlCommand.Parameters.Add("@refType", SqlDbType.NVarChar).Value = iRefType ?? string.Empty;

                SqlDataReader sqlDataReader = null;

                try
                {
                    sqlDataReader = sqlCommand.ExecuteReader();
                    if (sqlDataReader.HasRows)
                    {
                        while (sqlDataReader.Read())
                        {
                            // The id text is converted to an integer. A suffix that is not a
                            // number throws inside the try block, so iErr is set and the ids read
                            // before it stay in the list.
                            output.Add(Convert.ToInt32(sqlDataReader["refId"]));
                        }
                    }
                }
                catch (Exception e)
                {
                    iErr = e;
                }
                finally
                {
                    if (sqlCommand != null)
                    {
                        sqlCommand.Dispose();
                    }

                    if (sqlConnection != null)
                    {
                        sqlConnection.Close();
                        sqlConnection.Dispose();
                    }
                }
            }

            return output;
        }

        /// <summary>
        /// Builds the reference text refFormat|iClientImageId and hides every active image in the
        /// client's linked e-portfolio client that carries exactly that reference. Returns true
        /// when every image found was hidden, which includes finding none: zero matches make the
        /// counter 0 and the list count 0.
        /// </summary>
        public static bool RemoveFromEPortfolio(int iClientImageId, int iOrgId, int iClientId, string refFormat, out Exception err) 
        {
            Client client = ClientDAO.GetClient(iClientId, iOrgId, false, false, false, false, AppSession.CurrentUser.Id, out err);
            // The linked client is resolved the same way as in ClientImageCopyToLinkedClient, so
            // the search runs in the same client the e-portfolio copy was saved to. Both lookups
            // must return a client, because each result is dereferenced.
            Client linkedClient = ClientDAO.GetLinkedClient(client.DefaultUserId, LinkTypes.EPortfolio, iOrgId, AppSession.CurrentUser.Id, true, out err);
            
            string refId = string.Format("{0}|{1}", refFormat, iClientImageId);
            List<int> clientImageIds = GetClientImageIdByRefId(linkedClient.Id, refId, out err);

            int counter = 0;

            foreach (int clientImageId in clientImageIds) 
            {
                // Ids of zero or below are skipped and not counted, so any such id makes the
                // method return false. Each ClientImageUpdateStatus call overwrites err.
                if (clientImageId > 0 && ClientImageUpdateStatus(clientImageId, StatusType.Hidden, out err))
                {
                    counter++;
                }
            }

            if (counter == clientImageIds.Count)
            {
                return true;
            }
            else 
            {
                return false;
            }
        }

        /// <summary>
        /// A client id of zero or below returns an empty list at once, without a query or a web
        /// request.
        /// </summary>
        public static List<int> GetClientImageIdByRefId(int iClientId, string iRefId, out Exception iErr)
        {
            iErr = null;

            if (iClientId <= 0)
            {
                return new List<int>();
            }

            return GetClientImageIdByRefId(new object[] { iClientId, iRefId }, out iErr);
        }

        /// <summary>
        /// Returns the ids of a client's images whose ref_id equals the given text exactly.
        /// </summary>
        public static List<int> GetClientImageIdByRefId(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            List<int> output = new List<int>();

            if (AppSettings.IsNetwork && AppSettings.IsServer == false)
            {
                string strJSON = JsonConvert.SerializeObject(iArgs);
                strJSON = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("GetClientImageIdByRefId"), strJSON, MethodType.GET, out iErr);
                if (iErr == null && !string.IsNullOrWhiteSpace(strJSON))
                {
                    output = JsonConvert.DeserializeObject<List<int>>(strJSON);
                }
            }
            else
            {
                int iClientId = Convert.ToInt32(iArgs[0]);
                string iRefId = Convert.ToString(iArgs[1]);

                SqlConnection sqlConnection = ConnectionManager.SqlConnect();
                // Only rows with status = 1 match. After RemoveFromEPortfolio has hidden a copy, a
                // second call with the same reference finds nothing and returns true.
                SqlCommand sqlCommand = new SqlCommand(string.Format("SELECT id FROM cClientImages WHERE client_id = {0} AND status = 1 AND ref_id IS NOT NULL AND ref_id = @ref_id",
                        iClientId), sqlConnection);
                sqlCommand.CommandType = CommandType.Text;
                // A null reference is sent as an empty string, which no stored type|id reference
                // equals.
                sqlCommand.Parameters.Add("@ref_id", SqlDbType.NVarChar).Value = iRefId ?? string.Empty;

                SqlDataReader sqlDataReader = null;

                try
                {
                    sqlDataReader = sqlCommand.ExecuteReader();
                    if (sqlDataReader.HasRows)
                    {
                        while (sqlDataReader.Read())
                        {
                            output.Add(Convert.ToInt32(sqlDataReader["id"]));
                        }
                    }
                }
                catch (Exception e)
                {
                    iErr = e;
                }
                finally
                {
                    if (sqlCommand != null)
                    {
                        sqlCommand.Dispose();
                    }

                    if (sqlConnection != null)
                    {
                        sqlConnection.Close();
                        sqlConnection.Dispose();
                    }
                }
            }

            return output;
        }
        #endregion Private Methods
    }
}
