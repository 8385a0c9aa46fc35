/*
 * Reads and writes note templates through one of two routes, chosen on every call. When the
 * application runs as a networked client that is not the server, each method builds a small XML
 * request holding a command code and comma-separated arguments, sends it over the socket, and
 * rebuilds NoteTemplate objects from the XML reply. Otherwise it queries SQL Server directly,
 * using stored procedures or parameterised text commands. Database errors are caught and handed
 * back through an out Exception. On failure the caller gets an empty list, a default NoteTemplate,
 * false, or the object it passed in. Every SQL path opens its own connection and releases the
 * reader, command and connection in a finally block.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using System.Xml;
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using BLUE.Abstract;
using System.Collections.Generic;
using BLUE.Abstract.Generic;

namespace BLUE.DB.Generic
{
    /// <summary>
    /// Holds no state, so each method stands alone and can be called in any order.
    /// </summary>
    public static class NoteDAO
    {
        /// <summary>
        /// Returns the templates that match category, organisation, user type, user and status. The
        /// filtering itself, including what the recursive flag changes, happens in the
        /// NoteTemplateGet procedure or on the receiving side of the socket.
        /// </summary>
        public static List<NoteTemplate> Get(int iCatId, int iOrgId, UserTypes iUserType, int iUserId, StatusType iStatus, Boolean iGetRecursively, out Exception err)
        {
            // The out parameter must be assigned on every path, and null means no error was
            // caught.
            err = null;
            List<NoteTemplate> aList = new List<NoteTemplate>();

            // Only a network client that is not the server goes through the socket. Standalone
            // installs and the server itself read the database directly.
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                System.Net.Sockets.SocketException failSocket = null;

                // Enums are cast to short so their numeric values are sent rather than their
                // names. For example, category 3, org 7, user type value 2, user 15, status value
                // 1 and recursive true give o='3,7,2,15,1,1'. The argument order must match what
                // the receiver splits.
                string strData = "<r C='nt.g' o='" + iCatId + "," + iOrgId + "," + (short)iUserType + "," + iUserId + "," + (short)iStatus + "," + (iGetRecursively==true?1:0)+ "' />";

                // SocketSend reports problems through the two ref parameters. The reply is used
                // only when both are still null.
                string strResult = VSocket.VSocketRef.SocketSend(strData, ref err, ref failSocket);

                if (failSocket == null && err == null)
                {
                    XmlDocument mXML = new XmlDocument();
                    // LoadXml sits outside any try, so a malformed reply throws straight to the
                    // caller instead of being reported through err.
                    mXML.LoadXml(strResult);

                    // Each child of the root element becomes one template. A root with no children
                    // yields an empty list.
                    foreach (XmlNode nd in mXML.DocumentElement.ChildNodes)
                    {
                        aList.Add(new NoteTemplate(nd, XmlStringTypes.GeneralCaseInsensitive));
                    }
                }
            }
            else
            {
                // The connection is obtained before the try, so a failure here is not caught and
                // not logged.
                SqlConnection sqlConn = ConnectionManager.SqlConnect();

                SqlCommand sqlCmd = new SqlCommand(@"NoteTemplateGet", sqlConn);
                sqlCmd.CommandType = CommandType.StoredProcedure;
                sqlCmd.Parameters.Add("@cat_id", SqlDbType.Int);
                sqlCmd.Parameters.Add("@org_id", SqlDbType.Int);
                sqlCmd.Parameters.Add("@user_tpy", SqlDbType.Int);
                sqlCmd.Parameters.Add("@user_id", SqlDbType.Int);
                sqlCmd.Parameters.Add("@status", SqlDbType.Int);
                sqlCmd.Parameters.Add("@getRecursively", SqlDbType.Int);

                sqlCmd.Parameters["@cat_id"].Value = iCatId;
                sqlCmd.Parameters["@org_id"].Value = iOrgId;
                // The enums go in as int here, while the socket path sends them as short.
                sqlCmd.Parameters["@user_tpy"].Value = (int)iUserType;
                sqlCmd.Parameters["@user_id"].Value = iUserId;
                sqlCmd.Parameters["@status"].Value = (int)iStatus;
                sqlCmd.Parameters["@getRecursively"].Value = iGetRecursively==true?1:0;

                SqlDataReader sqlRead = null;

                try
                {
                    sqlRead = sqlCmd.ExecuteReader();

                    if (sqlRead.HasRows)
                    {
                        while (sqlRead.Read())
                        {
                            NoteTemplate mNote = new NoteTemplate(sqlRead);

                            aList.Add(mNote);
                        }//while
                    }//if (sqlRead.HasRows)
                }
                catch (Exception expErr)
                {
                    // Any rows read before the failure stay in the list, so the caller can receive
                    // a partial list with err set.
                    err = expErr;
                    LogDAO.Write("NoteTemplate.Get", "BLUE", expErr);
                }
                finally
                {
                    // Cleanup runs in the order reader, command, connection, which closes the
                    // reader before its connection.
                    if (sqlRead != null)
                    {
                        sqlRead.Close();
                        sqlRead.Dispose();
                    }

                    if (sqlCmd != null)
                        sqlCmd.Dispose();

                    if (sqlConn != null)
                    {
                        sqlConn.Close();
                        sqlConn.Dispose();
                    }
                } //try-catch
            }
            return aList;
        }

        /// <summary>
        /// Returns the templates owned by one user, limited to the caller's organisation plus the
        /// shared organisation 0.
        /// </summary>
        public static List<NoteTemplate> GetByUser(int iOrgId, int iUserId, StatusType iStatus, out Exception err)
        {
            err = null;
            List<NoteTemplate> aList = new List<NoteTemplate>();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                System.Net.Sockets.SocketException failSocket = null;

                // The arguments go out in the order org, user, status. For example, org 7, user 15
                // and status value 1 give o='7,15,1'.
                string strData = "<r C='nt.gbu' o='" + iOrgId + "," + iUserId + "," + (short)iStatus + "' />";

                string strResult = VSocket.VSocketRef.SocketSend(strData, ref err, ref failSocket);

                if (failSocket == null && err == null)
                {
                    XmlDocument mXML = new XmlDocument();
                    mXML.LoadXml(strResult);

                    foreach (XmlNode nd in mXML.DocumentElement.ChildNodes)
                    {
                        aList.Add(new NoteTemplate(nd, XmlStringTypes.GeneralCaseInsensitive));
                    }
                }
            }
            else
            {
                SqlConnection sqlConn = ConnectionManager.SqlConnect();

                // The -1 = @status test turns off the status filter when the status value is -1.
                // The org_id IN (0, @org_id) test includes rows stored under organisation 0
                // alongside the caller's own. Results are sorted by id, oldest first.
                SqlCommand sqlCmd = new SqlCommand(@"SELECT a.* FROM NoteTemplates a "+
                                                    " WHERE a.user_id = @user_id AND (-1 = @status OR a.status = @status) "+
                                                    " AND a.org_id in (0, @org_id) ORDER BY a.id ASC", sqlConn);
                sqlCmd.CommandType = CommandType.Text;
                sqlCmd.Parameters.Add("@user_id", SqlDbType.Int);
                sqlCmd.Parameters.Add("@status", SqlDbType.Int);
                sqlCmd.Parameters.Add("@org_id", SqlDbType.Int);

                sqlCmd.Parameters["@user_id"].Value = iUserId;
                // The status is cast to short but bound to an Int parameter, so the value compared
                // in SQL is the enum's number.
                sqlCmd.Parameters["@status"].Value = (short)iStatus;
                sqlCmd.Parameters["@org_id"].Value = iOrgId;

                SqlDataReader sqlRead = null;

                try
                {
                    sqlRead = sqlCmd.ExecuteReader();

                    if (sqlRead.HasRows)
                    {
                        while (sqlRead.Read())
                        {
                            // Each row is turned into a template by the reader-based NoteTemplate
                            // constructor.
                            NoteTemplate mNote = new NoteTemplate(sqlRead);
                            aList.Add(mNote);
                        }//while
                    }//if (sqlRead.HasRows)
                }
                catch (Exception expErr)
                {
                    err = expErr;
                    LogDAO.Write("NoteTemplate.Get", "BLUE", expErr);
                }
                finally
                {
                    if (sqlRead != null)
                    {
                        sqlRead.Close();
                        sqlRead.Dispose();
                    }

                    if (sqlCmd != null)
                        sqlCmd.Dispose();

                    if (sqlConn != null)
                    {
                        sqlConn.Close();
                        sqlConn.Dispose();
                    }
                } //try-catch
            }
            return aList;
        }

        /// <summary>
        /// Returns a default-constructed NoteTemplate, not null, when the id is not found or the
        /// call fails. Callers must check err or the returned content rather than testing for null.
        /// </summary>
        public static NoteTemplate GetById(int iNoteTemplateId, int iOrgId, out Exception err)
        {
            err = null;

            NoteTemplate mNote = new NoteTemplate();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                System.Net.Sockets.SocketException failSocket = null;

                string strData = "<r C='nt.gbi' o='" + iNoteTemplateId + "," + iOrgId + "' />";

                string strResult = VSocket.VSocketRef.SocketSend(strData, ref err, ref failSocket);

                if (failSocket == null && err == null)
                {
                    XmlDocument mXML = new XmlDocument();
                    mXML.LoadXml(strResult);

                    // The template is built from the raw reply string. The XmlDocument parse just
                    // before it throws on a malformed reply before this point is reached.
                    mNote = new NoteTemplate(strResult, XmlStringTypes.GeneralCaseInsensitive);
                }//if (failSocket == null)
            }
            else
            {
                SqlConnection sqlConn = ConnectionManager.SqlConnect();

                // As in GetByUser, a template stored under organisation 0 can be fetched with any
                // org id.
                SqlCommand sqlCmd = new SqlCommand(@"SELECT a.* FROM NoteTemplates a" +
                                                    " WHERE a.id = @id" +
                                                    " AND a.org_id in (0, @org_id)", sqlConn);
                sqlCmd.CommandType = CommandType.Text;
                sqlCmd.Parameters.Add("@id", SqlDbType.Int);
                sqlCmd.Parameters.Add("@org_id", SqlDbType.Int);

                sqlCmd.Parameters["@id"].Value = iNoteTemplateId;
                sqlCmd.Parameters["@org_id"].Value = iOrgId;

                SqlDataReader sqlRead = null;

                try
                {
                    sqlRead = sqlCmd.ExecuteReader();

                    if (sqlRead.HasRows)
                    {
                        // Only the first matching row is read. Any further rows are ignored.
                        sqlRead.Read();

                        mNote = new NoteTemplate(sqlRead);
                    }//if (sqlRead.HasRows)
                }
                catch (Exception expErr)
                {
                    // This error is returned to the caller but not written to LogDAO, unlike Get
                    // and Save.
                    err = expErr;
                }
                finally
                {
                    if (sqlRead != null)
                    {
                        sqlRead.Close();
                        sqlRead.Dispose();
                    }

                    if (sqlCmd != null)
                        sqlCmd.Dispose();

                    if (sqlConn != null)
                    {
                        sqlConn.Close();
                        sqlConn.Dispose();
                    }
                } //try-catch

            }
            return mNote;
        }

        /// <summary>
        /// Changes the status of one template and reports whether the change was carried out.
        /// </summary>
        public static Boolean UpdateStatus(int iOrgId, int iNoteTemplateId, StatusType iStatus, out Exception err)
        {
            err = null;
            Boolean mReturnValue = false;

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                System.Net.Sockets.SocketException failSocket = null;

                string strData = "<r C='nt.cs' o='" + iOrgId + "," + iNoteTemplateId + "," + (short)iStatus + "' />";

                string strResult = VSocket.VSocketRef.SocketSend(strData.ToString(), ref err, ref failSocket);

                if (failSocket == null && err == null)
                {
                    // Only a reply of exactly "1" counts as success. Any other text, including "1"
                    // with surrounding whitespace, gives false.
                    mReturnValue = strResult == "1";
                }

                return mReturnValue;
            }
            else
            {
                SqlConnection sqlConn = ConnectionManager.SqlConnect();
                // org_id must match exactly here, with no organisation 0 fallback. A shared
                // template stored under org 0 can only be updated when iOrgId is 0.
                SqlCommand sqlCmd = new SqlCommand(@"UPDATE NoteTemplates SET status = @status WHERE id = @id AND org_id = @org_id", sqlConn);
                sqlCmd.CommandType = CommandType.Text;
                sqlCmd.Parameters.Add("@status", SqlDbType.Int);
                sqlCmd.Parameters.Add("@id", SqlDbType.Int);
                sqlCmd.Parameters.Add("@org_id", SqlDbType.Int);

                sqlCmd.Parameters["@status"].Value = (short)iStatus;
                sqlCmd.Parameters["@id"].Value = iNoteTemplateId;
                sqlCmd.Parameters["@org_id"].Value = iOrgId;

                try
                {
                    sqlCmd.ExecuteNonQuery();
                    // The result is true whenever the statement runs without an exception, even
                    // when no row matched. The affected-row count from ExecuteNonQuery is not
                    // checked.
                    mReturnValue = true;
                }
                catch (Exception expErr)
                {
                    err = expErr;
                }
                finally
                {
                    if (sqlCmd != null)
                        sqlCmd.Dispose();

                    if (sqlConn != null)
                    {
                        sqlConn.Close();
                        sqlConn.Dispose();
                    }
                } //try-catch

            }//if (AppSettings.IsNetwork && !AppSettings.IsServer)

            return mReturnValue;
        }

        /// <summary>
        /// Sends the template to NoteTemplateSave, or to the server, and returns it carrying the id
        /// that comes back.
        /// </summary>
        public static NoteTemplate Save(NoteTemplate iNoteTemplate, out Exception err)
        {
            err = null;

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                System.Net.Sockets.SocketException failSocket = null;

                // The whole template is serialised inside the request element, and the o attribute
                // is left empty.
                string strData = "<r C='nt.s' o=''>" + iNoteTemplate.ToXmlString() + "</r>";

                string strResult = VSocket.VSocketRef.SocketSend(strData.ToString(), ref err, ref failSocket);

                if (failSocket == null && err == null)
                {
                    // On success the reply replaces the caller's object. On failure the original
                    // reference is returned unchanged with err set.
                    iNoteTemplate = new NoteTemplate(strResult, XmlStringTypes.GeneralCaseInsensitive);
                }
            }
            else
            {
                SqlConnection sqlConn = ConnectionManager.SqlConnect();
                SqlCommand sqlCmd = new SqlCommand(@"NoteTemplateSave", sqlConn);
                sqlCmd.CommandType = CommandType.StoredProcedure;
                sqlCmd.Parameters.Add("@cat_id", SqlDbType.Int);
                sqlCmd.Parameters.Add("@value", SqlDbType.NText);
                sqlCmd.Parameters.Add("@ref_id", SqlDbType.Int);
                sqlCmd.Parameters.Add("@refTyp", SqlDbType.Int);
                sqlCmd.Parameters.Add("@refCode", SqlDbType.NVarChar);
                sqlCmd.Parameters.Add("@user_id", SqlDbType.Int);
                sqlCmd.Parameters.Add("@userTyp", SqlDbType.Int);
                sqlCmd.Parameters.Add("@org_id", SqlDbType.Int);
                sqlCmd.Parameters.Add("@status", SqlDbType.Int);

                sqlCmd.Parameters["@cat_id"].Value = iNoteTemplate.CategoryId;
                // Value is bound as NText, so long template text is not limited by an NVarChar
                // length.
                sqlCmd.Parameters["@value"].Value = iNoteTemplate.Value;
                sqlCmd.Parameters["@ref_id"].Value = iNoteTemplate.RefId;
                sqlCmd.Parameters["@refTyp"].Value = (short)iNoteTemplate.RefType;
                sqlCmd.Parameters["@refCode"].Value = iNoteTemplate.RefCode;
                sqlCmd.Parameters["@user_id"].Value = iNoteTemplate.UserId;
                sqlCmd.Parameters["@userTyp"].Value = (short)iNoteTemplate.UserType;
                sqlCmd.Parameters["@org_id"].Value = iNoteTemplate.OrgId;
                sqlCmd.Parameters["@status"].Value = (short)iNoteTemplate.Status;

                // @id is both sent and read back. The procedure receives the template's current
                // Id, and whatever it writes back becomes the template's Id.
                sqlCmd.Parameters.Add("@id", SqlDbType.Int);
                sqlCmd.Parameters["@id"].Direction = ParameterDirection.InputOutput;
                sqlCmd.Parameters["@id"].Value = iNoteTemplate.Id;

                try
                {
                    sqlCmd.ExecuteNonQuery();

                    // The cast is inside the try. If the procedure leaves @id as DBNull, the cast
                    // throws, and the error is logged and returned while Id keeps its old value.
                    iNoteTemplate.Id = (int)sqlCmd.Parameters["@id"].Value;
                }
                catch (Exception expErr)
                {
                    err = expErr;
                    LogDAO.Write("NoteDAO.Save", "BLUE", expErr);
                }
                finally
                {
                    if (sqlCmd != null)
                        sqlCmd.Dispose();

                    if (sqlConn != null)
                    {
                        sqlConn.Close();
                        sqlConn.Dispose();
                    }
                } //try-catch

            }//if (AppSettings.IsNetwork && !AppSettings.IsServer).

            // On the SQL path this is the same object the caller passed in, changed in place.
            return iNoteTemplate;
        }
    }
}
