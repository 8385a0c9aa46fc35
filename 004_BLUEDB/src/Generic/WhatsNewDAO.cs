/*
 * Saves and reads "what's new" entries and their images, choosing on every call between two routes
 * by Utils.IsRemoting: when it is true the request goes to a server, as XML over VSocket or as
 * JSON through GenericWebApi, and the reply is rebuilt into objects; otherwise SQL Server stored
 * procedures are called directly on a connection from ConnectionManager. Errors raised inside the
 * try blocks are caught and handed back through the out Exception parameter, so callers must check
 * it rather than rely on a throw. Saving an entry writes the entry and then each of its images
 * inside one transaction, through the private image-save overload that borrows the caller's
 * connection and transaction. The object[] overloads of the Get methods let one positional
 * argument array be either serialized to JSON for the remote route or unpacked for the local one.
 */
using BLUE.Abstract.Generic;
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using BLUE.Global.Tools;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Xml;

namespace BLUE.DB.Generic
{
    /// <summary>
    /// Holds no state: each call opens and closes its own connection or remote request, except the
    /// private image save, which can work on a connection it is given.
    /// </summary>
    public static class WhatsNewDAO
    {
        /// <summary>
        /// Returns the saved entry with its Id filled in: on the local route the same instance is
        /// mutated, on a successful remote call a new instance is built from the reply, and on a
        /// failed remote call the input comes back untouched.
        /// </summary>
        public static WhatsNew WhatsNewSave(WhatsNew iWhatsNew, out Exception ioErr)
        {
            ioErr = null;

            if (Utils.IsRemoting)
            {
                StringBuilder sb = new StringBuilder();
                // The C attribute of the r element names the command the server is to run; the
                // entry's own XML goes inside it.
                sb.Append("<r C='wn.s'>");
                sb.Append(iWhatsNew.ToXmlString());
                sb.Append("</r>");

                SocketException socketex = null;
                string res = VSocket.VSocketRef.SocketSend(sb.ToString(), ref ioErr, ref socketex);
                sb = null;
                // On a socket or request failure nothing is parsed and the input object is
                // returned as it came in.
                if (socketex != null || ioErr != null)
                {
                }
                else
                {
                    // The reply string is handed to WhatsNew's string constructor, so it must be
                    // in the form that constructor reads.
                    iWhatsNew = new WhatsNew(res);
                }
            }
            else
            {
                SqlConnection conn = ConnectionManager.SqlConnect();
                // The entry and all of its images are written under this one transaction, so a
                // failing image can undo the entry as well.
                SqlTransaction trx = conn.BeginTransaction();

                SqlCommand com = new SqlCommand("WhatsNewSave", conn, trx);
                com.CommandType = CommandType.StoredProcedure;

                com.Parameters.Add("@org_id", SqlDbType.Int);
                com.Parameters.Add("@app_typ", SqlDbType.Int);
                com.Parameters.Add("@val", SqlDbType.NVarChar);
                com.Parameters.Add("@ver", SqlDbType.NVarChar);
                com.Parameters.Add("@texp", SqlDbType.DateTime);
                com.Parameters.Add("@status", SqlDbType.Int);

                com.Parameters["@org_id"].Value = iWhatsNew.OrgId;
                com.Parameters["@app_typ"].Value = (int)iWhatsNew.Module;
                com.Parameters["@val"].Value = string.Empty;
                com.Parameters["@ver"].Value = iWhatsNew.Version;
                com.Parameters["@texp"].Value = iWhatsNew.ExpiryDate;
                com.Parameters["@status"].Value = (short)iWhatsNew.Status;

                // @id is an in-out parameter: the current Id is sent in, and whatever value the
                // procedure leaves in it is read back after execution.
                com.Parameters.Add("@id", SqlDbType.Int);
                com.Parameters["@id"].Direction = ParameterDirection.InputOutput;
                com.Parameters["@id"].Value = iWhatsNew.Id;

                try
                {
                    com.ExecuteNonQuery();
                    // Output parameter values are only available once ExecuteNonQuery has
                    // returned, which is why the Id is read here and not earlier.
                    iWhatsNew.Id = Convert.ToInt32(com.Parameters["@id"].Value);

                    foreach (WhatsNewImage whatsNewImage in iWhatsNew.Images)
                    {
                        // Each image is stamped with the entry's Id just obtained, so images of a
                        // newly inserted entry point at the row written above.
                        whatsNewImage.WhatsNewId = iWhatsNew.Id;
                        WhatsNewImageSave(whatsNewImage, conn, trx, out ioErr);
                        if (ioErr != null)
                        {
                            // The loop stops at the first image that fails; images after it are
                            // not attempted.
                            break;
                        }
                    }

                    if (ioErr == null)
                    {
                        trx.Commit();
                    }
                    else
                    {
                        // After the rollback the entry's Id is set to -1, so the caller does not
                        // keep an id for a row that was undone.
                        trx.Rollback();
                        iWhatsNew.Id = -1;
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from the entry procedure, the Id conversion or an image save
                    // rolls back the whole transaction and is returned through ioErr.
                    trx.Rollback();
                    ioErr = ex;
                }
                finally
                {
                    if (com != null) { com.Dispose(); }
                    // The connection is closed on every path; by this point the transaction has
                    // been committed or rolled back.
                    if (conn != null) { conn.Close(); conn.Dispose(); }
                }
            }

            return iWhatsNew;
        }

        public static IList<WhatsNew> WhatsNewGet(int iOrgId, int iUserId, AppType iAppType, string iVersion, bool iGetImages, StatusType iStatus, out Exception iErr)
        {
            // The array order (org, user, app type, version, images flag, status) must match the
            // positions the object[] overload reads.
            return WhatsNewGet(new object[] { iOrgId, iUserId, iAppType, iVersion, iGetImages, iStatus }, out iErr);
        }

        /// <summary>
        /// Returns an empty list, never null, when nothing matches or the remote reply is empty or
        /// whitespace.
        /// </summary>
        public static IList<WhatsNew> WhatsNewGet(object[] iArgs, out Exception iErr)
        {
            iErr = null;

            List<WhatsNew> retVal = new List<WhatsNew>();

            if (Utils.IsRemoting)
            {
                string argsValues = JsonConvert.SerializeObject(iArgs);
                // The whole argument array is posted as JSON, and the reply, if any, is
                // deserialized straight into a list of entries.
                argsValues = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("WhatsNewGet"), argsValues, MethodType.Post, out iErr);
                if (iErr != null || string.IsNullOrWhiteSpace(argsValues))
                {
                }
                else
                {
                    retVal = JsonConvert.DeserializeObject<List<WhatsNew>>(argsValues);
                }
            }
            else
            {
                // Convert accepts both native values and the types JSON deserialization produces;
                // for example a long 5 becomes int 5, and enums go through Convert.ToInt16 so
                // either an enum value or a plain number works.
                int orgId = Convert.ToInt32(iArgs[0]);
                int userId = Convert.ToInt32(iArgs[1]);
                AppType appType = (AppType)Convert.ToInt16(iArgs[2]);
                string version = Convert.ToString(iArgs[3]);
                bool getImages = Convert.ToBoolean(iArgs[4]);
                StatusType status = (StatusType)Convert.ToInt16(iArgs[5]);

                SqlConnection conn = ConnectionManager.SqlConnect();

                SqlCommand com = new SqlCommand("WhatsNewGet", conn);
                com.CommandType = CommandType.StoredProcedure;

                SqlDataReader dr = null;

                com.Parameters.Add("@org_id", SqlDbType.Int);
                com.Parameters.Add("@user_id", SqlDbType.Int);
                com.Parameters.Add("@app_typ", SqlDbType.Int);
                com.Parameters.Add("@ver", SqlDbType.NVarChar);
                com.Parameters.Add("@status", SqlDbType.Int);

                com.Parameters["@org_id"].Value = orgId;
                com.Parameters["@user_id"].Value = userId;
                com.Parameters["@app_typ"].Value = (int)appType;
                com.Parameters["@ver"].Value = version;
                com.Parameters["@status"].Value = (short)status;

                try
                {
                    dr = com.ExecuteReader();

                    // With no rows the loop is skipped and the list stays empty.
                    if (dr.HasRows)
                    {
                        WhatsNew whatsNew = null;

                        while (dr.Read())
                        {
                            whatsNew = new WhatsNew(dr);

                            if (getImages)
                            {
                                // Images are loaded per row through WhatsNewImageGet, which opens
                                // its own connection, and its error is written to iErr.
                                whatsNew.Images = WhatsNewImageGet(whatsNew.Id, userId, status, out iErr);
                            }

                            retVal.Add(whatsNew);
                        }
                    }
                }
                catch (Exception ex)
                {
                    iErr = ex;
                }
                finally
                {
                    // Reader, command and connection are released in that order, whatever happened
                    // in the try block.
                    if (dr != null) { dr.Close(); dr.Dispose(); }
                    if (com != null) { com.Dispose(); }
                    if (conn != null) { conn.Close(); conn.Dispose(); }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Searches entries by organisation, version, app type, time range and status, and always
        /// loads the images of each result.
        /// </summary>
        public static IList<WhatsNew> WhatsNewFind(int iOrgId, string iVer, AppType iAppType, DateTime iStart, DateTime iEnd, StatusType iStatus, out Exception ioErr)
        {
            ioErr = null;

            List<WhatsNew> retVal = new List<WhatsNew>();

            if (Utils.IsRemoting)
            {
                StringBuilder sb = new StringBuilder();
                // The numeric arguments go comma-separated in the o attribute, with the dates sent
                // as Ticks so no culture formatting is involved; for org 3, app type 2 and status
                // 1 it reads o='3,2,<start ticks>,<end ticks>,1'.
                sb.Append(string.Concat("<r C='wn.f' o='", iOrgId.ToString(), ",", ((int)iAppType).ToString(), ",", iStart.Ticks.ToString(), ",", iEnd.Ticks.ToString(), ",", ((short)iStatus).ToString(), "'>"));
                // The version is free text, so it goes in its own v element and
                // SecurityElement.Escape turns characters such as < and & into entities that
                // cannot break the XML.
                sb.Append(string.Concat("<v>", SecurityElement.Escape(iVer), "</v>"));
                sb.Append("</r>");

                SocketException socketex = null;
                string res = VSocket.VSocketRef.SocketSend(sb.ToString(), ref ioErr, ref socketex);

                if (socketex != null || ioErr != null)
                {
                }
                else
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    // Each child of the reply's root element becomes one WhatsNew; a root with no
                    // children yields an empty list.
                    xmlDoc.LoadXml(res);
                    foreach (XmlNode node in xmlDoc.DocumentElement.ChildNodes)
                    {
                        retVal.Add(new WhatsNew(node));
                    }
                }
            }
            else
            {
                SqlConnection conn = ConnectionManager.SqlConnect();

                SqlCommand com = new SqlCommand("WhatsNewSearch", conn);
                com.CommandType = CommandType.StoredProcedure;

                SqlDataReader dr = null;

                com.Parameters.Add("@org_id", SqlDbType.Int);
                com.Parameters.Add("@ver", SqlDbType.NVarChar);
                com.Parameters.Add("@app_typ", SqlDbType.Int);
                com.Parameters.Add("@tstart", SqlDbType.DateTime);
                com.Parameters.Add("@tend", SqlDbType.DateTime);
                com.Parameters.Add("@status", SqlDbType.Int);

                com.Parameters["@org_id"].Value = iOrgId;
                com.Parameters["@ver"].Value = iVer;
                com.Parameters["@app_typ"].Value = (int)iAppType;
                com.Parameters["@tstart"].Value = iStart;
                com.Parameters["@tend"].Value = iEnd;
                com.Parameters["@status"].Value = (short)iStatus;

                try
                {
                    dr = com.ExecuteReader();

                    if (dr.HasRows)
                    {
                        WhatsNew whatsNew = null;

                        while (dr.Read())
                        {
                            whatsNew = new WhatsNew(dr);
                            // Images are loaded with user id -1 and the search's status, through
                            // the same per-row call used by WhatsNewGet.
                            whatsNew.Images = WhatsNewImageGet(whatsNew.Id, -1, iStatus, out ioErr);

                            retVal.Add(whatsNew);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ioErr = ex;
                }
                finally
                {
                    if (dr != null) { dr.Close(); dr.Dispose(); }
                    if (com != null) { com.Dispose(); }
                    if (conn != null) { conn.Close(); conn.Dispose(); }
                }
            }

            return retVal;
        }

        public static bool WhatsNewSeen(int iUserId, WhatsNewImage iWhatsNewImage, out Exception ioErr)
        {
            // Uses only the image's Id; nothing else on the image is sent.
            return WhatsNewSeen(iUserId, iWhatsNewImage.Id, out ioErr);
        }

        /// <summary>
        /// Marks one image as seen by one user and reports whether the record was changed.
        /// </summary>
        public static bool WhatsNewSeen(int iUserId, int iWhatsNewImageId, out Exception ioErr)
        {
            bool retVal = false;

            ioErr = null;

            if (Utils.IsRemoting)
            {
                StringBuilder sb = new StringBuilder();
                // The user id and image id go in the o attribute separated by a comma and a space.
                sb.Append(string.Concat("<r C='wn.se' o='", iUserId.ToString(), ", ", iWhatsNewImageId.ToString(), "'>"));
                sb.Append("</r>");

                SocketException socketex = null;
                string res = VSocket.VSocketRef.SocketSend(sb.ToString(), ref ioErr, ref socketex);
                sb = null;
                if (socketex != null || ioErr != null)
                {
                }
                else
                {
                    // Only a reply of exactly "1" counts as success; any other reply gives false.
                    retVal = (res == "1");
                }
            }
            else
            {
                SqlConnection conn = ConnectionManager.SqlConnect();
                SqlTransaction trx = conn.BeginTransaction();

                SqlCommand com = new SqlCommand("WhatsNewSeenUpdate", conn, trx);
                com.CommandType = CommandType.StoredProcedure;

                com.Parameters.Add("@user_id", SqlDbType.Int);
                com.Parameters.Add("@whatsNewImage_id", SqlDbType.Int);

                com.Parameters["@user_id"].Value = iUserId;
                com.Parameters["@whatsNewImage_id"].Value = iWhatsNewImageId;

                try
                {
                    // ExecuteNonQuery returns the number of rows affected, so true means exactly
                    // one row changed; zero or several rows give false.
                    retVal = (com.ExecuteNonQuery() == 1);

                    if(ioErr == null)
                    {
                        trx.Commit();
                    }
                    else
                    {
                        trx.Rollback();
                    }
                }
                catch (Exception ex)
                {
                    // An exception rolls back the update, leaves the result false and is returned
                    // through ioErr.
                    trx.Rollback();
                    ioErr = ex;
                }
                finally
                {
                    if (com != null) { com.Dispose(); }
                    if (conn != null) { conn.Close(); conn.Dispose(); }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Serves both the entry save and the public image save: with no connection given it opens
        /// and closes its own without a transaction, otherwise it runs on the caller's connection
        /// and transaction and leaves committing, rolling back and closing to the caller.
        /// </summary>
        private static WhatsNewImage WhatsNewImageSave(WhatsNewImage iWhatsNewImage, SqlConnection iConn, SqlTransaction iTrx, out Exception ioErr)
        {
            ioErr = null;

            string cmdText = "WhatsNewImageSave";

            SqlCommand com = null;
            SqlConnection conn = null;

            if (iConn == null)
            {
                conn = ConnectionManager.SqlConnect();
                com = new SqlCommand(cmdText, conn);
            }
            else
            {
                conn = iConn;
                // A command on a connection that has an open transaction must be given that
                // transaction, or ADO.NET refuses to execute it.
                com = new SqlCommand(cmdText, conn, iTrx);
            }

            com.CommandType = CommandType.StoredProcedure;

            com.Parameters.Add("@whatsNew_id", SqlDbType.Int);
            com.Parameters.Add("@filename", SqlDbType.NVarChar);
            com.Parameters.Add("@indx", SqlDbType.Int);
            com.Parameters.Add("@status", SqlDbType.Int);

            com.Parameters["@whatsNew_id"].Value = iWhatsNewImage.WhatsNewId;
            com.Parameters["@filename"].Value = iWhatsNewImage.FileName;
            com.Parameters["@indx"].Value = iWhatsNewImage.Index;
            com.Parameters["@status"].Value = (short)iWhatsNewImage.Status;

            com.Parameters.Add("@id", SqlDbType.Int);
            com.Parameters["@id"].Direction = ParameterDirection.InputOutput;
            // As with entries, the current Id is sent in through the in-out @id and the value left
            // there is read back after execution.
            com.Parameters["@id"].Value = iWhatsNewImage.Id;

            try
            {
                com.ExecuteNonQuery();
                iWhatsNewImage.Id = Convert.ToInt32(com.Parameters["@id"].Value);
            }
            catch (Exception ex)
            {
                // The exception is only recorded here; the caller decides whether to roll back.
                ioErr = ex;
            }
            finally
            {
                if (com != null) { com.Dispose(); }
                // Only a connection this method opened is closed, so a borrowed one stays usable
                // for the caller's remaining work.
                if (iConn == null)
                {
                    if (conn != null) { conn.Close(); conn.Dispose(); }
                }
            }

            return iWhatsNewImage;
        }

        /// <summary>
        /// Saves one image on its own; remotely it is sent as XML under the command 'wni.s',
        /// locally it is written on a fresh connection outside any transaction.
        /// </summary>
        public static WhatsNewImage WhatsNewImageSave(WhatsNewImage iWhatsNewImage, out Exception ioErr)
        {
            ioErr = null;

            if (Utils.IsRemoting)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("<r C='wni.s'>");
                sb.Append(iWhatsNewImage.ToXmlString());
                sb.Append("</r>");

                SocketException socketex = null;
                string res = VSocket.VSocketRef.SocketSend(sb.ToString(), ref ioErr, ref socketex);
                sb = null;
                if (socketex != null || ioErr != null)
                {
                }
                else
                {
                    // The reply is passed to WhatsNewImage's string constructor, which builds the
                    // returned instance.
                    iWhatsNewImage = new WhatsNewImage(res);
                }
            }
            else
            {
                // Passing null for both connection and transaction makes the private overload open
                // and close its own connection.
                iWhatsNewImage = WhatsNewImageSave(iWhatsNewImage, null, null, out ioErr);
            }

            return iWhatsNewImage;
        }

        public static IList<WhatsNewImage> WhatsNewImageGet(int iWhatsNewId, int iUserId, StatusType iStatus, out Exception iErr)
        {
            // The array order (entry id, user id, status) must match the positions the object[]
            // overload reads.
            return WhatsNewImageGet(new object[] { iWhatsNewId, iUserId, iStatus }, out iErr);
        }

        /// <summary>
        /// Returns an empty list, never null, when nothing matches or the remote reply is empty or
        /// whitespace.
        /// </summary>
        public static IList<WhatsNewImage> WhatsNewImageGet(object[] iArgs, out Exception iErr)
        {
            iErr = null;

            List<WhatsNewImage> retVal = new List<WhatsNewImage>();

            if (Utils.IsRemoting)
            {
                string argsValues = JsonConvert.SerializeObject(iArgs);
                // The argument array is posted as JSON, and the reply, if any, is deserialized
                // straight into a list of images.
                argsValues = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("WhatsNewImageGet"), argsValues, MethodType.Post, out iErr);
                if (iErr != null || string.IsNullOrWhiteSpace(argsValues))
                {
                }
                else
                {
                    retVal = JsonConvert.DeserializeObject<List<WhatsNewImage>>(argsValues);
                }
            }
            else
            {
                int whatsNewId = Convert.ToInt32(iArgs[0]);
                int userId = Convert.ToInt32(iArgs[1]);
                // The status goes through Convert.ToInt16 so both an enum value and a number from
                // JSON convert to StatusType.
                StatusType status = (StatusType)Convert.ToInt16(iArgs[2]);

                SqlConnection conn = ConnectionManager.SqlConnect();

                SqlCommand com = new SqlCommand("WhatsNewImageGet", conn);
                com.CommandType = CommandType.StoredProcedure;

                SqlDataReader dr = null;

                com.Parameters.Add("@whatsNew_id", SqlDbType.Int);
                com.Parameters.Add("@user_id", SqlDbType.Int);
                com.Parameters.Add("@status", SqlDbType.Int);

                com.Parameters["@whatsNew_id"].Value = whatsNewId;
                com.Parameters["@user_id"].Value = userId;
                com.Parameters["@status"].Value = (short)status;

                try
                {
                    dr = com.ExecuteReader();

                    if (dr.HasRows)
                    {
                        WhatsNewImage whatsNewImage = null;

                        while (dr.Read())
                        {
                            // Each row is turned into an image by WhatsNewImage's reader
                            // constructor, in the order the procedure returns them.
                            whatsNewImage = new WhatsNewImage(dr);
                            retVal.Add(whatsNewImage);
                        }
                    }
                }
                catch (Exception ex)
                {
                    iErr = ex;
                }
                finally
                {
                    // Reader, command and connection are released in that order on every path.
                    if (dr != null) { dr.Close(); dr.Dispose(); }
                    if (com != null) { com.Dispose(); }
                    if (conn != null) { conn.Close(); conn.Dispose(); }
                }
            }

            return retVal;
        }
    }
}
