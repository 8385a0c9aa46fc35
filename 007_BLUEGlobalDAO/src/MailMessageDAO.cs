/*
 * Stores and loads mail messages, their attachment records and lists of message ids. Every method
 * takes one of two paths. On a networked install that is not the server, it wraps the request in
 * an XML envelope, sends it through VSocket and parses the reply. Otherwise it calls a stored
 * procedure over a connection from ConnectionManager and catches execution errors into the out
 * Exception parameter. Saving follows a fixed order: attachment bytes go to local files first,
 * then the message is sent, then each file-backed attachment gets its own record and, on a
 * networked install, a media queue entry. Loading messages by id ends by reading each file-backed
 * attachment's bytes back into its body.
 */
using BLUE.Global.Abstract;
using BLUE.Global.Abstract.Mail;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.Diagnostics;
using System.Xml;
using System.Web;

namespace BLUE.Global.DAO
{
    /// <summary>
    /// Holds only static methods and no fields, so calls share no state beyond AppSettings and the
    /// connection, socket and file helpers they reach.
    /// </summary>
    public class MailMessageDAO
    {
        public static MailMessage MailMessageSave(MailMessage iMailMessage, out Exception ioErr)
        {
            ioErr = null;

            // A networked client sends the work to the server over the socket; a server, or any
            // install that is not networked, runs the stored procedure itself.
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                // Attachment bytes are written to local files before the message is serialized, so
                // each file-backed attachment already carries its FilenameDb when ToXmlString
                // runs.
                GetAttachmentFilenames(iMailMessage, out ioErr);

                StringBuilder lSb = new StringBuilder();
                // The C attribute differs per operation, and o holds the operation's
                // comma-separated arguments when it has any; here it is empty and the message XML
                // forms the body.
                lSb.Append("<r C='mm.s' o=''>");
                lSb.Append(iMailMessage.ToXmlString());
                lSb.Append("</r>");
                SocketException lSocketException = null;
                // SocketSend returns the reply text and reports failure through two outs: ioErr
                // and a separate SocketException.
                string lReply = VSocket.VSocketRef.SocketSend(lSb.ToString(), out ioErr, out lSocketException);
                lSb = null;
                // The reply is parsed only when neither error is set; the message built from it
                // replaces the caller's object for the rest of the method.
                if (lSocketException == null && ioErr == null)
                {
                    //Success...
                    iMailMessage = new MailMessage(lReply);
                }
                // Attachment records are saved after the send, so they are taken from the message
                // the server returned whenever the send succeeded.
                if (ioErr == null)
                {
                    SaveAttachments(iMailMessage, out ioErr);
                }
            }
            else
            {
                // One connection per call; it must already be open, because ExecuteNonQuery runs
                // on it without an Open call, and the finally block below closes it.
                SqlConnection lDbConnection = ConnectionManager.SqlConnect();
                SqlCommand lSqlCommand = new SqlCommand("MailMessageSave", lDbConnection);
                lSqlCommand.CommandType = CommandType.StoredProcedure;
                // Parameters are declared first and filled by name below. Recipient ids travel as
                // strings (ToClientIdString, ToUserIdString), and the address, value, attachment
                // and alternate view data travel as NVarChar text.
                lSqlCommand.Parameters.Add("@org_id", SqlDbType.Int);
                lSqlCommand.Parameters.Add("@sent_off_id", SqlDbType.Int);
                lSqlCommand.Parameters.Add("@sent_user_id", SqlDbType.Int);
                lSqlCommand.Parameters.Add("@to_client_id", SqlDbType.NVarChar);
                lSqlCommand.Parameters.Add("@to_user_id", SqlDbType.NVarChar);
                lSqlCommand.Parameters.Add("@from_client_id", SqlDbType.Int);
                lSqlCommand.Parameters.Add("@from_user_id", SqlDbType.Int);
                lSqlCommand.Parameters.Add("@seen", SqlDbType.Bit);
                lSqlCommand.Parameters.Add("@flagged", SqlDbType.Bit);
                lSqlCommand.Parameters.Add("@answered", SqlDbType.Bit);
                lSqlCommand.Parameters.Add("@deleted", SqlDbType.Bit);
                lSqlCommand.Parameters.Add("@draft", SqlDbType.Bit);
                lSqlCommand.Parameters.Add("@recent", SqlDbType.Bit);
                lSqlCommand.Parameters.Add("@email_address", SqlDbType.NVarChar);
                lSqlCommand.Parameters.Add("@folder", SqlDbType.NVarChar);
                lSqlCommand.Parameters.Add("@incoming", SqlDbType.Bit);
                lSqlCommand.Parameters.Add("@has_attachments", SqlDbType.Bit);
                lSqlCommand.Parameters.Add("@uid", SqlDbType.Int);
                lSqlCommand.Parameters.Add("@mid", SqlDbType.NVarChar);
                lSqlCommand.Parameters.Add("@addressdb", SqlDbType.NVarChar);
                lSqlCommand.Parameters.Add("@valuedb", SqlDbType.NVarChar);
                lSqlCommand.Parameters.Add("@attachmentsdb", SqlDbType.NVarChar);
                lSqlCommand.Parameters.Add("@alternateviewDb", SqlDbType.NVarChar);
                lSqlCommand.Parameters["@org_id"].Value = iMailMessage.OrgId;
                lSqlCommand.Parameters["@sent_off_id"].Value = iMailMessage.SentOffId;
                lSqlCommand.Parameters["@sent_user_id"].Value = iMailMessage.SentUserId;
                lSqlCommand.Parameters["@to_client_id"].Value = iMailMessage.ToClientIdString;
                lSqlCommand.Parameters["@to_user_id"].Value = iMailMessage.ToUserIdString;
                lSqlCommand.Parameters["@from_client_id"].Value = iMailMessage.FromClientId;
                lSqlCommand.Parameters["@from_user_id"].Value = iMailMessage.FromUserId;
                lSqlCommand.Parameters["@seen"].Value = iMailMessage.Seen;
                lSqlCommand.Parameters["@flagged"].Value = iMailMessage.Flagged;
                lSqlCommand.Parameters["@answered"].Value = iMailMessage.Answered;
                lSqlCommand.Parameters["@deleted"].Value = iMailMessage.Deleted;
                lSqlCommand.Parameters["@draft"].Value = iMailMessage.Draft;
                lSqlCommand.Parameters["@recent"].Value = iMailMessage.Recent;
                lSqlCommand.Parameters["@email_address"].Value = iMailMessage.EmailAddress;
                lSqlCommand.Parameters["@folder"].Value = iMailMessage.Folder;
                lSqlCommand.Parameters["@incoming"].Value = iMailMessage.Incoming;
                lSqlCommand.Parameters["@has_attachments"].Value = iMailMessage.HasAttachments;
                lSqlCommand.Parameters["@uid"].Value = iMailMessage.Uid;
                lSqlCommand.Parameters["@mid"].Value = iMailMessage.MessageID;
                lSqlCommand.Parameters["@addressdb"].Value = iMailMessage.AddressDB;
                lSqlCommand.Parameters["@valuedb"].Value = iMailMessage.ValueDB;
                lSqlCommand.Parameters["@attachmentsdb"].Value = iMailMessage.AttachmentsDb;
                lSqlCommand.Parameters["@alternateviewdb"].Value = iMailMessage.AlternateViewDb;
                // @id is an output parameter; the procedure hands back the stored message's id
                // through it.
                lSqlCommand.Parameters.Add("@id", SqlDbType.Int).Direction = ParameterDirection.Output;
                try
                {
                    lSqlCommand.ExecuteNonQuery();
                    // If the procedure leaves @id as DBNull, Convert.ToInt32 throws, and the catch
                    // records the error with Id left unchanged.
                    iMailMessage.Id = Convert.ToInt32(lSqlCommand.Parameters["@id"].Value);
                }
                catch (Exception lEx)
                {
                    // Failures are returned, not thrown; the caller has to check ioErr to tell a
                    // saved message from an unsaved one.
                    ioErr = lEx;
                }
                finally
                {
                    // Cleanup runs on both outcomes, so the connection is closed even when the
                    // procedure throws.
                    if (lSqlCommand != null)
                    {
                        lSqlCommand.Dispose();
                    }
                    if (lDbConnection != null)
                    {
                        lDbConnection.Close();
                        lDbConnection.Dispose();
                    }
                }
            }

            return iMailMessage;
        }

        /// <summary>
        /// For each attachment whose body is not kept inside the message XML, picks a new file name
        /// with the original extension, writes the bytes to local storage and records the stored
        /// name in FilenameDb. Attachments kept in the XML are left untouched. ioErr is only ever
        /// set to null here; any exception from FileDAO propagates to the caller.
        /// </summary>
        public static void GetAttachmentFilenames(MailMessage iMailMessage, out Exception ioErr)
        {
            ioErr = null;

            foreach (Attachment lAtt in iMailMessage.Attachments)
            {
                if (!lAtt.ShouldSaveBodyInXml())
                {
                    // Example: an attachment named report.pdf passes ".pdf" to NewFileName, and a
                    // name without an extension passes an empty string.
                    lAtt.FilenameDb = FileDAO.NewFileName(ResourceType.EmailAttachment, System.IO.Path.GetExtension(lAtt.Filename));
                    // The name SaveBytesLocal returns replaces the generated one, so FilenameDb
                    // holds the name the file was actually stored under.
                    lAtt.FilenameDb = FileDAO.SaveBytesLocal(ResourceType.EmailAttachment, iMailMessage.OrgId, -1, -1, lAtt.FilenameDb, lAtt.GetData());
                }
            }
        }

        /// <summary>
        /// Creates a record for each file-backed attachment through AttachmentSave and copies the
        /// returned Id back. On a networked install, each attachment that got a positive Id is also
        /// queued as a MediaQueue entry that points at its file and is keyed by that Id. ioErr is
        /// reassigned by each call inside the loop.
        /// </summary>
        public static void SaveAttachments(MailMessage iMailMessage, out Exception ioErr)
        {
            ioErr = null;

            foreach (Attachment lAtt in iMailMessage.Attachments)
            {
                if (!lAtt.ShouldSaveBodyInXml())
                {
                    // Only the Id is taken from the returned attachment. A failed save returns the
                    // same object, so the Id stays as it was.
                    lAtt.Id = AttachmentSave(lAtt, out ioErr).Id;
                    // A positive Id marks a stored record. IsNetwork is tested without IsServer,
                    // so a networked server queues the file just as a client does.
                    if (lAtt.Id > 0 && AppSettings.IsNetwork)
                    {
                        // The queue entry links the attachment's file (Filename) to its record
                        // (RefId) for this terminal, with -1 for OffId and ProfileId.
                        QueueDAO.MediaQueueSave(new MediaQueue()
                            {
                                OrgId = iMailMessage.OrgId,
                                OffId = -1,
                                ProfileId = -1,
                                ResourceType = ResourceType.EmailAttachment,
                                TerminalId = AppSettings.Terminal.Id,
                                Filename = lAtt.FilenameDb,
                                RefId = lAtt.Id
                            }, out ioErr);
                    }
                }
            }
        }

        public static Attachment AttachmentSave(Attachment iAttachment, out Exception ioErr)
        {
            ioErr = null;

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string lXmlString = "<r C='mm.as' o=''>" + iAttachment.ToXmlString() + "</r>";
                SocketException lSocketException = null;
                lXmlString = VSocket.VSocketRef.SocketSend(lXmlString.ToString(), out ioErr, out lSocketException);
                if (lSocketException == null && ioErr == null)
                {
                    iAttachment = new Attachment(lXmlString);
                }
            }
            else
            {
                SqlConnection lDbConnection = ConnectionManager.SqlConnect();
                // The insert runs inside a transaction that is committed only after the id has
                // been read. On failure nothing is committed, and closing the connection in
                // finally rolls the pending transaction back.
                SqlTransaction lTransaction = lDbConnection.BeginTransaction();
                // SqlClient requires a command on a connection with an open transaction to be
                // enlisted in that transaction; without it, ExecuteNonQuery throws.
                SqlCommand lSqlCommand = new SqlCommand("AttachmentSave", lDbConnection, lTransaction);
                lSqlCommand.CommandType = CommandType.StoredProcedure;
                lSqlCommand.Parameters.Add("@filenamedb", SqlDbType.NVarChar);
                lSqlCommand.Parameters["@filenamedb"].Value = iAttachment.FilenameDb;
                lSqlCommand.Parameters.Add("@id", SqlDbType.Int).Direction = ParameterDirection.Output;
                try
                {
                    lSqlCommand.ExecuteNonQuery();
                    iAttachment.Id = Convert.ToInt32(lSqlCommand.Parameters["@id"].Value);
                    lTransaction.Commit();
                }
                catch (Exception lEx)
                {
                    ioErr = lEx;
                }
                finally
                {
                    if (lSqlCommand != null)
                    {
                        lSqlCommand.Dispose();
                    }
                    if (lDbConnection != null)
                    {
                        lDbConnection.Close();
                        lDbConnection.Dispose();
                    }
                }
            }
            return iAttachment;
        }

        /// <summary>
        /// Returns the ids of the messages stored for one address and folder. The list is empty
        /// when nothing is found or when the request fails before any id is read.
        /// </summary>
        public static List<int> GetMessageIdsForFolder(string iEmailAddress, string iFolder, out Exception ioErr)
        {
            ioErr = null;
            List<int> lMsgIds = new List<int>();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                // Address and folder are HTML-encoded so markup characters stay valid inside the a
                // and f elements; for example, "A&B" is sent as "A&amp;B".
                string lXmlString = "<r C='mm.gmiff' o=''><a>" + HttpUtility.HtmlEncode(iEmailAddress) + "</a><f>" + HttpUtility.HtmlEncode(iFolder) + "</f></r>";
                SocketException lSocketException = null;
                string lReply = VSocket.VSocketRef.SocketSend(lXmlString, out ioErr, out lSocketException);
                lXmlString = null;
                if (lSocketException == null && ioErr == null)
                {
                    XmlDocument lXmlDoc = new XmlDocument();
                    lXmlDoc.LoadXml(lReply);
                    // The reply text is a comma-separated id list. For example, "12,15,40" becomes
                    // [12, 15, 40], and an empty text an empty list.
                    lMsgIds = lXmlDoc.InnerText.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(x => Convert.ToInt32(x)).ToList();
                }
            }
            else
            {
                SqlConnection lDbConnection = ConnectionManager.SqlConnect();
                // Calls MailMessageGet with address and folder; GetMessagesForMessageIds calls the
                // same procedure with a different parameter set.
                SqlCommand lSqlCommand = new SqlCommand("MailMessageGet", lDbConnection);
                lSqlCommand.CommandType = CommandType.StoredProcedure;
                SqlDataReader lReader = null;
                lSqlCommand.Parameters.Add("@email_address", SqlDbType.NVarChar);
                lSqlCommand.Parameters.Add("@folder", SqlDbType.NVarChar);
                lSqlCommand.Parameters["@email_address"].Value = iEmailAddress;
                lSqlCommand.Parameters["@Folder"].Value = iFolder;
                try
                {
                    lReader = lSqlCommand.ExecuteReader();
                    // Only the first row is read; its message_ids column holds every id as one
                    // comma-separated string.
                    if (lReader.Read())
                    {
                        // Unlike the reply parsing above, this split keeps empty entries. "12,15"
                        // gives [12, 15], but an empty string reaches Convert.ToInt32 as "" and
                        // throws, and the catch records that error in ioErr.
                        foreach (string lMsgId in lReader["message_ids"].ToString().Split(','))
                        {
                            lMsgIds.Add(Convert.ToInt32(lMsgId));
                        }
                    }
                }
                catch (Exception ex)
                {
                    ioErr = ex;
                    // Besides being returned in ioErr, the error is written to the log as an Error
                    // entry under this method's name.
                    LogDAO.Write("MailMessageDAO.GetMessageIdsForFolder", "BLUE", ex, EventLogEntryType.Error);
                }
                finally
                {
                    // Reader, command and connection are released in that order; the reader has to
                    // close before its connection does.
                    if (lReader != null)
                    {
                        lReader.Close();
                        lReader.Dispose();
                    }
                    if (lSqlCommand != null)
                    {
                        lSqlCommand.Dispose();
                    }
                    if (lDbConnection != null)
                    {
                        lDbConnection.Close();
                        lDbConnection.Dispose();
                    }
                }
            }

            return lMsgIds;
        }

        /// <summary>
        /// Returns the ids of the messages linked to one client. The client path sends both the org
        /// and client ids in o, for example o='3,17'; the database path passes only the client id.
        /// </summary>
        public static List<int> GetMessageIdsForClient(int iOrgID, int iClientId, out Exception ioErr)
        {
            ioErr = null;
            List<int> lMsgIds = new List<int>();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string lXmlString = "<r C='mm.gmifc' o='" + iOrgID.ToString() + "," + iClientId.ToString() + "'></r>";
                SocketException lSocketException = null;
                string lReply = VSocket.VSocketRef.SocketSend(lXmlString, out ioErr, out lSocketException);
                lXmlString = null;
                if (lSocketException == null && ioErr == null)
                {
                    XmlDocument lXmlDoc = new XmlDocument();
                    lXmlDoc.LoadXml(lReply);
                    // Reads the text of the root element and drops empty entries, so "7,9," gives
                    // [7, 9]; a non-numeric entry makes int.Parse throw.
                    lMsgIds = lXmlDoc.DocumentElement.InnerText.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(x => int.Parse(x)).ToList();
                }
            }
            else
            {
                SqlConnection lDbConnection = ConnectionManager.SqlConnect();
                SqlCommand lSqlCommand = new SqlCommand("GetMessageIdsForClient", lDbConnection);
                lSqlCommand.CommandType = CommandType.StoredProcedure;
                SqlDataReader lReader = null;
                lSqlCommand.Parameters.Add("@client_id", SqlDbType.Int);
                lSqlCommand.Parameters["@client_id"].Value = iClientId;
                try
                {
                    lReader = lSqlCommand.ExecuteReader();
                    if (lReader.Read())
                    {
                        // The assignment happens only after every entry has parsed. An empty
                        // column value makes int.Parse throw on "", which leaves the list empty
                        // and puts the error in ioErr.
                        lMsgIds = lReader["message_ids"].ToString().Split(',').Select(x => int.Parse(x)).ToList();
                    }
                }
                catch (Exception ex)
                {
                    ioErr = ex;
                    LogDAO.Write("MailMessageDAO.MailMessageGet", "BLUE", ex, EventLogEntryType.Error);
                }
                finally
                {
                    if (lReader != null)
                    {
                        lReader.Close();
                        lReader.Dispose();
                    }
                    if (lSqlCommand != null)
                    {
                        lSqlCommand.Dispose();
                    }
                    if (lDbConnection != null)
                    {
                        lDbConnection.Close();
                        lDbConnection.Dispose();
                    }
                }
            }

            return lMsgIds;
        }

        public static List<int> GetMessageIdsForSearchString(string iEmailAddress, bool iIncoming, int iUserID, int iOffID, int iOrgID, string iSearchString, out Exception ioErr)
        {
            ioErr = null;
            List<int> lMsgIds = new List<int>();

            return lMsgIds;
        }

        /// <summary>
        /// Wraps GetMessagesForMessageIds for a single id with full bodies (headers-only false).
        /// Returns the first message, or null when nothing comes back or the lookup fails.
        /// </summary>
        public static MailMessage GetMailMessageById(int iMessageId, out Exception ioErr)
        {
            ioErr = null;
            MailMessage lMailMessage = null;

            List<MailMessage> lMsgList = GetMessagesForMessageIds(new List<int>{iMessageId},false, out ioErr);

            if (lMsgList.Count > 0)
            {
                lMailMessage = lMsgList[0];
            }
            return lMailMessage;
        }

        /// <summary>
        /// Loads the messages for a list of ids, joining the ids into one comma-separated string
        /// for either path, then fills each file-backed attachment's body from local storage. An
        /// empty id list returns an empty list without sending any request.
        /// </summary>
        public static List<MailMessage> GetMessagesForMessageIds(List<int> iMessageIds, bool iHeadersOnly, out Exception ioErr)
        {
            ioErr = null;

            if (iMessageIds.Count < 1)
            {
                return new List<MailMessage>();
            }

            List<MailMessage> lMsgList = new List<MailMessage>();
            StringBuilder lSb = new StringBuilder();
            foreach (int lMsgId in iMessageIds)
            {
                lSb.Append(lMsgId.ToString() + ",");
            }
            // Drops the trailing comma. Example: ids [3, 8] build "3,8," and leave "3,8". The
            // early return above guarantees at least one id and its comma, so Length never goes
            // below zero here.
            lSb.Length -= 1;

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                // Convert.ToInt32(bool) sends iHeadersOnly as 0 or 1 in o, and the id list goes in
                // the ids element.
                string lXmlString = "<r C='mm.gmsfid' o='" + Convert.ToInt32(iHeadersOnly).ToString() + "'> <ids>" + HttpUtility.HtmlEncode(lSb.ToString()) + "</ids></r>";
                SocketException lSocketException = null;
                string lReply = VSocket.VSocketRef.SocketSend(lXmlString, out ioErr, out lSocketException);
                lXmlString = null;
                if (lSocketException == null && ioErr == null)
                {
                    XmlDocument lXmlDoc = new XmlDocument();
                    lXmlDoc.LoadXml(lReply);
                    // Each child of the reply's root holds one message's XML and is parsed into
                    // its own MailMessage, in reply order.
                    foreach(XmlNode lNode in lXmlDoc.DocumentElement.ChildNodes)
                    {
                        lMsgList.Add(new MailMessage(lNode.OuterXml.ToString()));
                    }
                }
            }
            else
            {
                SqlConnection lDbConnection = ConnectionManager.SqlConnect();
                SqlCommand lSqlCommand = new SqlCommand("MailMessageGet", lDbConnection);
                lSqlCommand.CommandType = CommandType.StoredProcedure;
                SqlDataReader lReader = null;
                lSqlCommand.Parameters.Add("@message_ids", SqlDbType.NVarChar);
                lSqlCommand.Parameters.Add("@headers_only", SqlDbType.Bit);
                lSqlCommand.Parameters["@message_ids"].Value = lSb.ToString();
                lSqlCommand.Parameters["@headers_only"].Value = iHeadersOnly;
                try
                {
                    lReader = lSqlCommand.ExecuteReader();
                    // The code reads one message per result set: the MailMessage constructor
                    // consumes the current set, and NextResult moves to the next one. The loop
                    // ends at the first set with no rows.
                    while (lReader.HasRows)
                    {
                        lMsgList.Add(new MailMessage(lReader));
                        lReader.NextResult();
                    }
                }
                catch (Exception ex)
                {
                    ioErr = ex;
                    LogDAO.Write("MailMessageDAO.MailMessageGet", "BLUE", ex, EventLogEntryType.Error);
                }
                finally
                {
                    if (lReader != null)
                    {
                        lReader.Close();
                        lReader.Dispose();
                    }
                    if (lSqlCommand != null)
                    {
                        lSqlCommand.Dispose();
                    }
                    if (lDbConnection != null)
                    {
                        lDbConnection.Close();
                        lDbConnection.Dispose();
                    }
                }
            }

            //Load data for all fields...
            foreach (MailMessage lMailMessage in lMsgList)
            {
                // Runs for both paths, after the database objects are released. Attachments with
                // an empty FilenameDb are skipped and keep the body they arrived with.
                foreach (Attachment lAtt in lMailMessage.Attachments)
                {
                    if (!string.IsNullOrEmpty(lAtt.FilenameDb))
                    {
                        byte[] lBytes = null;
                        // GetFile fills lBytes through the ref argument; the bytes are then stored
                        // as Base64 text, so bytes {1, 2, 3} become "AQID".
                        FileDAO.GetFile(ResourceType.EmailAttachment, lMailMessage.OrgId, -1, -1, lAtt.FilenameDb,false, ref lBytes);
                        lAtt.SetBody(Convert.ToBase64String(lBytes));
                    }
                }
            }

            return lMsgList;
        }

        /// <summary>
        /// Maps a message's MessageID string, scoped to one address, to its stored numeric id.
        /// Returns 0 when nothing matches, when the returned text is not a number, or when the
        /// request fails.
        /// </summary>
        public static int GetMessageIDForMailMessageID(string iEmailAddress, string iMailMessageId, out Exception ioErr)
        {
            ioErr = null;
            int lMessageId = 0;

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string lXmlString = "<r C='mm.gmifmmi' o=''> <e>" + HttpUtility.HtmlEncode(iEmailAddress) + "</e><mid>" + HttpUtility.HtmlEncode(iMailMessageId) + "</mid></r>";
                SocketException lSocketException = null;
                string lReply = VSocket.VSocketRef.SocketSend(lXmlString, out ioErr, out lSocketException);
                lXmlString = null;
                if (lSocketException == null && ioErr == null)
                {
                    XmlDocument lXmlDoc = new XmlDocument();
                    lXmlDoc.LoadXml(lReply);
                    // TryParse sets lMessageId to 0 for an empty or non-numeric reply instead of
                    // throwing.
                    int.TryParse(lXmlDoc.DocumentElement.InnerText, out lMessageId);
                }
            }
            else
            {
                SqlConnection lDbConnection = ConnectionManager.SqlConnect();
                SqlCommand lSqlCommand = new SqlCommand("GetMessageIDForMailMessageID", lDbConnection);
                lSqlCommand.CommandType = CommandType.StoredProcedure;
                SqlDataReader lReader = null;
                lSqlCommand.Parameters.Add("@email_address", SqlDbType.NVarChar);
                lSqlCommand.Parameters.Add("@mail_message_id", SqlDbType.NVarChar);
                lSqlCommand.Parameters["@email_address"].Value = iEmailAddress;
                lSqlCommand.Parameters["@mail_message_id"].Value = iMailMessageId;
                try
                {
                    lReader = lSqlCommand.ExecuteReader();
                    if (lReader.Read())
                    {
                        // A DBNull column turns into an empty string, which TryParse maps to 0.
                        int.TryParse(lReader["message_id"].ToString(), out lMessageId);
                    }
                }
                catch (Exception ex)
                {
                    ioErr = ex;
                    LogDAO.Write("MailMessageDAO.GetMessageIDForMailMessageID", "BLUE", ex, EventLogEntryType.Error);
                }
                finally
                {
                    if (lReader != null)
                    {
                        lReader.Close();
                        lReader.Dispose();
                    }
                    if (lSqlCommand != null)
                    {
                        lSqlCommand.Dispose();
                    }
                    if (lDbConnection != null)
                    {
                        lDbConnection.Close();
                        lDbConnection.Dispose();
                    }
                }
            }

            return lMessageId;
        }

        /// <summary>
        /// Stores a new folder and uid for the message with the given id, either through the server
        /// or through the UpdateFolderName procedure. Nothing is returned; success shows only as a
        /// null ioErr.
        /// </summary>
        public static void UpdateMessage(int iId, string iFolder, int iUid, out Exception ioErr)
        {
            ioErr = null;

              if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                StringBuilder lSb = new StringBuilder();
                // o packs the id and then the uid, so id 42 with uid 7 gives o='42,7'; the folder
                // goes HTML-encoded in element f.
                lSb.Append("<r C='mm.um' o='" + iId.ToString() + "," + iUid.ToString() + "'>");
                lSb.Append("<f>" + HttpUtility.HtmlEncode(iFolder) + "</f>");
                lSb.Append("</r>");
                SocketException lSocketException = null;
                // The reply text is discarded; only ioErr reports the outcome.
                VSocket.VSocketRef.SocketSend(lSb.ToString(), out ioErr, out lSocketException);
                lSb = null; 
            }
            else
            {
                SqlConnection lDbConnection = ConnectionManager.SqlConnect();
                SqlCommand lSqlCommand = new SqlCommand("UpdateFolderName", lDbConnection);
                lSqlCommand.CommandType = CommandType.StoredProcedure;
                lSqlCommand.Parameters.Add("@id", SqlDbType.Int);
                lSqlCommand.Parameters.Add("@uid", SqlDbType.Int);
                lSqlCommand.Parameters.Add("@folder", SqlDbType.NVarChar);
                lSqlCommand.Parameters["@id"].Value = iId;
                lSqlCommand.Parameters["@uid"].Value = iUid;
                lSqlCommand.Parameters["@folder"].Value = iFolder;
                try
                {
                    lSqlCommand.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    ioErr = ex;
                }
                finally
                {
                    if (lSqlCommand != null)
                    {
                        lSqlCommand.Dispose();
                    }
                    if (lDbConnection != null)
                    {
                        lDbConnection.Close();
                        lDbConnection.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Writes the six flags of one message as ints. The same order (id, seen, answered,
        /// flagged, deleted, draft, recent) is used in o and in the procedure parameters.
        /// </summary>
        public static void SetFlags(int iId, int iSeen, int iAnswered, int iFlagged, int iDeleted, int iDraft, int iRecent, out Exception ioErr)
        {
            ioErr = null;

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                StringBuilder lSb = new StringBuilder();
                // Example: id 42 with seen 1 and every other flag 0 gives o='42,1,0,0,0,0,0'. This
                // order differs from MailMessageSave, which sets seen, flagged, answered.
                lSb.Append("<r C='mm.sf' o='" + iId.ToString() + "," +
                    iSeen.ToString() + "," +
                    iAnswered.ToString() + "," +
                    iFlagged.ToString() + "," +
                    iDeleted.ToString() + "," +
                    iDraft.ToString() + "," +
                    iRecent.ToString() + "'>");
                lSb.Append("</r>");
                SocketException lSocketException = null;
                VSocket.VSocketRef.SocketSend(lSb.ToString(), out ioErr, out lSocketException);
                lSb = null;
            }
            else
            {
                SqlConnection lDbConnection = ConnectionManager.SqlConnect();
                SqlCommand lSqlCommand = new SqlCommand("SetFlags", lDbConnection);
                lSqlCommand.CommandType = CommandType.StoredProcedure;
                lSqlCommand.Parameters.Add("@id", SqlDbType.Int);
                // The flags are Int parameters here, while MailMessageSave sends the same flags as
                // Bit.
                lSqlCommand.Parameters.Add("@seen", SqlDbType.Int);
                lSqlCommand.Parameters.Add("@answered", SqlDbType.Int);
                lSqlCommand.Parameters.Add("@flagged", SqlDbType.Int);
                lSqlCommand.Parameters.Add("@deleted", SqlDbType.Int);
                lSqlCommand.Parameters.Add("@draft", SqlDbType.Int);
                lSqlCommand.Parameters.Add("@recent", SqlDbType.Int);
                lSqlCommand.Parameters["@id"].Value = iId;
                lSqlCommand.Parameters["@seen"].Value = iSeen;
                lSqlCommand.Parameters["@answered"].Value = iAnswered;
                lSqlCommand.Parameters["@flagged"].Value = iFlagged;
                lSqlCommand.Parameters["@deleted"].Value = iDeleted;
                lSqlCommand.Parameters["@draft"].Value = iDraft;
                lSqlCommand.Parameters["@recent"].Value = iRecent;
                try
                {
                    lSqlCommand.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    // The error is returned in ioErr without being logged, unlike the read
                    // methods, which also write it to the log.
                    ioErr = ex;
                }
                finally
                {
                    if (lSqlCommand != null)
                    {
                        lSqlCommand.Dispose();
                    }
                    if (lDbConnection != null)
                    {
                        lDbConnection.Close();
                        lDbConnection.Dispose();
                    }
                }
            }
        }

    }
}
