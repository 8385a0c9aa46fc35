/*
 * Saves, lists, fetches and changes the status of email account settings. Every method branches on
 * AppSettings. A network client builds a short XML request (an r element with a command code in C
 * and comma-separated arguments in o), sends it through VSocket.VSocketRef.SocketSend, and
 * rebuilds EmailAccountSetting objects from the XML reply. Otherwise the method works on the
 * MailAccounts data through stored procedures or SQL text, on its own connection. Failures come
 * back through ioErr rather than being thrown, and the two read methods also log database errors
 * through LogDAO.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using BLUE.Global.Abstract;
using BLUE.Global.Abstract.Mail;
using System.Xml;

namespace BLUE.Global.DAO
{
	public class EmailAccountSettingDAO
	{
		/// <summary>
		/// Thêm mới hoặc update
		/// </summary>
		public static EmailAccountSetting EmailAccountSettingSave(EmailAccountSetting iEmailAccountSetting, out Exception ioErr)
		{
			ioErr = null;

			// On a network client, the setting's own XML is wrapped in the request, and on success
			// the reply replaces the argument with a new object. On failure the argument comes
			// back unchanged.
			if (AppSettings.IsNetwork && !AppSettings.IsServer)
			{
                StringBuilder strSendSocket = new StringBuilder();
                strSendSocket.Append("<r C='eas.s' o=''>");
                strSendSocket.Append(iEmailAccountSetting.ToXmlString());
                strSendSocket.Append("</r>");
                System.Net.Sockets.SocketException ex;
                // SocketSend reports errors through two outs: ioErr, which reaches the caller, and
                // a SocketException that stays local. Either one skips parsing the reply.
                string socketResult = VSocket.VSocketRef.SocketSend(strSendSocket.ToString() , out ioErr, out ex);
                strSendSocket = null;

                if (ex == null && ioErr == null)
                {
                    iEmailAccountSetting = new  EmailAccountSetting(socketResult, XmlStringTypes.Clean);
                }
			}
			else
			{
			    // On the local path, the MailAccountSave procedure receives every field, with Id
			    // as an in/out parameter so the procedure's Id is copied back.
			    SqlConnection conn = ConnectionManager.SqlConnect();
			    SqlCommand cmd = new SqlCommand("MailAccountSave", conn);

			    cmd.CommandType = CommandType.StoredProcedure;
			    cmd.Parameters.Add("@org_id", SqlDbType.Int);
			    cmd.Parameters.Add("@off_id", SqlDbType.Int);
			    cmd.Parameters.Add("@user_id", SqlDbType.Int);
			    cmd.Parameters.Add("@status", SqlDbType.Int);
			    cmd.Parameters.Add("@acc_typ", SqlDbType.Int);
			    cmd.Parameters.Add("@email", SqlDbType.NVarChar);
			    cmd.Parameters.Add("@display", SqlDbType.NVarChar);
			    cmd.Parameters.Add("@in_typ", SqlDbType.Int);
			    cmd.Parameters.Add("@in_server", SqlDbType.NVarChar);
			    cmd.Parameters.Add("@in_port", SqlDbType.Int);
			    cmd.Parameters.Add("@in_ssl", SqlDbType.Bit);
			    cmd.Parameters.Add("@out_typ", SqlDbType.Int);
			    cmd.Parameters.Add("@out_server", SqlDbType.NVarChar);
			    cmd.Parameters.Add("@out_port", SqlDbType.Int);
			    cmd.Parameters.Add("@out_ssl", SqlDbType.Bit);
			    cmd.Parameters.Add("@in_user", SqlDbType.NVarChar);
			    cmd.Parameters.Add("@in_pass", SqlDbType.NVarChar);
			    cmd.Parameters.Add("@out_user", SqlDbType.NVarChar);
			    cmd.Parameters.Add("@out_pass", SqlDbType.NVarChar);
			    cmd.Parameters.Add("@sent_folder", SqlDbType.NVarChar);
			    cmd.Parameters.Add("@folder_value", SqlDbType.NVarChar);
			    cmd.Parameters["@org_id"].Value = iEmailAccountSetting.OrgId;
			    cmd.Parameters["@off_id"].Value = iEmailAccountSetting.OffId;
			    cmd.Parameters["@user_id"].Value = iEmailAccountSetting.UserId;
			    // Enum values are cast to short and carried as numbers in Int parameters. Changing
			    // an enum's underlying values therefore changes what is stored.
			    cmd.Parameters["@status"].Value = (short)iEmailAccountSetting.Status;
			    cmd.Parameters["@acc_typ"].Value = (short)iEmailAccountSetting.AccountType;
			    cmd.Parameters["@email"].Value = iEmailAccountSetting.EmailAddress;
			    cmd.Parameters["@display"].Value = iEmailAccountSetting.DisplayName;
			    cmd.Parameters["@in_typ"].Value = (short)iEmailAccountSetting.InServerTyp;
			    cmd.Parameters["@in_server"].Value = iEmailAccountSetting.InServer;
			    cmd.Parameters["@in_port"].Value = iEmailAccountSetting.InPort;
			    cmd.Parameters["@in_ssl"].Value = iEmailAccountSetting.InSsl;
			    cmd.Parameters["@out_typ"].Value = (short)iEmailAccountSetting.OutServerTyp;
			    cmd.Parameters["@out_server"].Value = iEmailAccountSetting.OutServer;
			    cmd.Parameters["@out_port"].Value = iEmailAccountSetting.OutPort;
			    cmd.Parameters["@out_ssl"].Value = iEmailAccountSetting.OutSsl;
			    cmd.Parameters["@in_user"].Value = iEmailAccountSetting.InUsername;
			    cmd.Parameters["@in_pass"].Value = iEmailAccountSetting.InPassword;
			    cmd.Parameters["@out_user"].Value = iEmailAccountSetting.OutUsername;
			    cmd.Parameters["@out_pass"].Value = iEmailAccountSetting.OutPassword;	
			    cmd.Parameters["@sent_folder"].Value = iEmailAccountSetting.SentFolder;
			    cmd.Parameters["@folder_value"].Value = iEmailAccountSetting.FolderValueDb;
			    // @id is added last but bound by name, so its position in the collection does not
			    // matter for a stored procedure call.
			    cmd.Parameters.Add("@id", SqlDbType.Int);
			    cmd.Parameters["@id"].Direction = ParameterDirection.InputOutput;
                cmd.Parameters["@id"].Value = iEmailAccountSetting.Id;

			    try
			    {
				    cmd.ExecuteNonQuery();
                    // Convert.ToInt32 throws if @id comes back as DBNull. The catch stores that in
                    // ioErr, and Id stays as passed.
                    iEmailAccountSetting.Id = Convert.ToInt32(cmd.Parameters["@id"].Value );
			    }
			    catch (Exception ex)
			    {
				    ioErr = ex;
			    }
			    finally
			    {
				    if (cmd != null)
				    {
					    cmd.Dispose();
				    }
				    if (conn != null)
				    {
					    conn.Close();
					    conn.Dispose();
				    }
			    }
            }

			return iEmailAccountSetting;
		}



        /// <summary>
        /// Lấy danh sách tài khoản Email
        /// </summary>
        /// <param name="iType"> Công việc/cá nhân</param>
        public static List<EmailAccountSetting> EmailAccountSettingsGet(int iOrgId, int iOffId, int iUserId,
            EmailAccountStatus iStatus, EmailAccountType iType, string iFilter, long iLastModifiedAfter, out Exception ioErr)
		{
			// On the local path, no rows gives null. On the socket path, any successful reply
			// creates the list, which may be empty. A failure gives null on both paths.
			ioErr = null;
			List<EmailAccountSetting> lstResult = null;

			if (AppSettings.IsNetwork && !AppSettings.IsServer)
			{
                // o carries iOrgId, iOffId, iUserId, status, type and the tick count in that
                // order, e.g. o='1,2,3,1,0,0'. The filter is HTML-encoded so that characters such
                // as < and & cannot break the XML. The tick value is sent without the clamp the
                // local path applies.
                string strSocket = "<r C='eas.g' o='" + iOrgId.ToString() + "," + iOffId.ToString() + "," + iUserId.ToString() + "," +
                    ((short)iStatus).ToString() + "," + ((short)iType).ToString() + "," + iLastModifiedAfter.ToString() + "'><f>"
                     + System.Web.HttpUtility.HtmlEncode(iFilter) + "</f></r>";
                System.Net.Sockets.SocketException ex;
                string strResult = VSocket.VSocketRef.SocketSend(strSocket, out ioErr, out ex);
                strSocket = null;

                if (ex == null && ioErr == null)
                {
                    XmlDocument xmldoc = new XmlDocument();
                    xmldoc.LoadXml(strResult);
                    lstResult = new List<EmailAccountSetting>();
                    // Each child element of the reply root becomes one account, rebuilt from its
                    // outer XML.
                    foreach (XmlNode node in xmldoc.DocumentElement.ChildNodes)
                    {
                        lstResult.Add(new EmailAccountSetting(node.OuterXml, XmlStringTypes.Clean));
                    }
                }
			}
			else
			{
			    EmailAccountSetting objEmailAccountSetting = null;
                // Tick values below minDateValue, such as 0 from default(DateTime), are raised to
                // it. This keeps @tlastmod within the range SqlDbType.DateTime accepts, which
                // starts well after DateTime.MinValue.
                long minDateValue = new DateTime(2000, 1, 1).Ticks;
                if (iLastModifiedAfter < minDateValue)
                {
                    iLastModifiedAfter = minDateValue;
                }
			    SqlConnection conn = ConnectionManager.SqlConnect();
			    SqlCommand cmd = new SqlCommand("MailAccountsGet", conn);
			    cmd.CommandType = CommandType.StoredProcedure;
			    SqlDataReader reader = null;
			    cmd.Parameters.Add("@org_id", SqlDbType.Int);
			    cmd.Parameters.Add("@off_id", SqlDbType.Int);
			    cmd.Parameters.Add("@user_id", SqlDbType.Int);
			    cmd.Parameters.Add("@status", SqlDbType.Int);
			    cmd.Parameters.Add("@typ", SqlDbType.Int);
			    cmd.Parameters.Add("@filter", SqlDbType.NVarChar);
			    cmd.Parameters.Add("@tlastmod", SqlDbType.DateTime);
			    cmd.Parameters["@org_id"].Value = iOrgId;
			    cmd.Parameters["@off_id"].Value = iOffId;
			    cmd.Parameters["@user_id"].Value = iUserId;
			    cmd.Parameters["@status"].Value = (short)iStatus;
			    cmd.Parameters["@typ"].Value = (short)iType;
			    cmd.Parameters["@filter"].Value = iFilter;
			    cmd.Parameters["@tlastmod"].Value = new DateTime(iLastModifiedAfter);

			    try
			    {
				    reader = cmd.ExecuteReader();
				    if (reader.HasRows)
				    {
                        lstResult = new List<EmailAccountSetting>();
					    while (reader.Read())
					    {
                            objEmailAccountSetting = new EmailAccountSetting(reader);
						    lstResult.Add(objEmailAccountSetting);
					    }
				    }
			    }
			    catch (Exception ex)
			    {
				    ioErr = ex;
				    // The error is both returned and logged under this method's name.
				    LogDAO.Write("EmailAccountSettingDAO.EmailAccountSettingsGet" , "BLUE" , ex);
			    }
			    finally
			    {
				    if (reader != null)
				    {
					    reader.Close();
					    reader.Dispose();
				    }
				    if (cmd != null)
				    {
					    cmd.Dispose();
				    }
				    if (conn != null)
				    {
					    conn.Close();
					    conn.Dispose();
				    }
			    }
		    }

			return lstResult;
		}

		/// <summary>
		/// Returns null when no account has the Id or when the call fails.
		/// </summary>
		public static EmailAccountSetting EmailAccountSettingsGetById(int iId, out Exception ioErr)
        {
			ioErr = null;
            EmailAccountSetting objResult = null;

			if (AppSettings.IsNetwork && !AppSettings.IsServer)
			{
                // The request is a self-closing r element whose o attribute holds only the Id.
                string strSocket = "<r C='eas.gbi' o='" + iId.ToString() + "' />";
                System.Net.Sockets.SocketException ex;
                string strResult = VSocket.VSocketRef.SocketSend(strSocket, out ioErr, out ex);
                strSocket = null;

                if (ex == null && ioErr == null)
                {
                    XmlDocument xmldoc = new XmlDocument();
                    xmldoc.LoadXml(strResult);
                    // Each child overwrites objResult, so the last one wins. A reply with no
                    // children leaves the result null.
                    foreach (XmlNode node in xmldoc.DocumentElement.ChildNodes)
                    {
                        objResult = new EmailAccountSetting(node.OuterXml, XmlStringTypes.Clean);
                    }
                }
			}
			else
			{
			    SqlConnection conn = ConnectionManager.SqlConnect();
			    // iId is an int, so only a numeric literal reaches the SQL text.
			    SqlCommand cmd = new SqlCommand("SELECT * FROM MailAccounts WHERE id = " + iId.ToString(), conn);
			    cmd.CommandType = CommandType.Text;
			    SqlDataReader reader = null;
			    
			    try
			    {
				    reader = cmd.ExecuteReader();
				    if (reader.HasRows)
				    {
					    // Only the first row is read; any later rows are ignored.
					    reader.Read();
                        objResult = new EmailAccountSetting(reader);
				    }
			    }
			    catch (Exception ex)
			    {
				    ioErr = ex;
				    LogDAO.Write("EmailAccountSettingDAO.EmailAccountSettingsGetById" , "BLUE" , ex);
			    }
			    finally
			    {
				    if (reader != null)
				    {
					    reader.Close();
					    reader.Dispose();
				    }
				    if (cmd != null)
				    {
					    cmd.Dispose();
				    }
				    if (conn != null)
				    {
					    conn.Close();
					    conn.Dispose();
				    }
			    }
			}

			return objResult;
		}

        /// <summary>
        /// Changes one account's status. The result is true only when the chosen path reports
        /// success, and ioErr holds any error caught.
        /// </summary>
        public static bool EmailAccountSettingsUpdateStatus(int iId, int iOrgId, EmailAccountStatus iNewStatus, out Exception ioErr)
        {
            bool lResult = false;
            ioErr = null;

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                StringBuilder strSocket = new StringBuilder();
                strSocket.Append("<r C='eas.us' o='" + iId.ToString() + "," + iOrgId.ToString() + "," + ((short)iNewStatus).ToString() + "' />");
                System.Net.Sockets.SocketException ex;
                string strResult = VSocket.VSocketRef.SocketSend(strSocket.ToString() , out ioErr, out ex);
                strSocket = null;

                if (ex == null && ioErr == null)
                {
                    // The client reports success only when the reply is exactly "1"; any other
                    // text, such as "0" or "true", gives false.
                    lResult = strResult == "1";
                }
            }
            else
            {
                SqlConnection conn = ConnectionManager.SqlConnect();
                // The WHERE clause requires both iId and iOrgId, so an Id that belongs to another
                // org changes nothing. All three values are numbers formatted into the text.
                SqlCommand cmd = new SqlCommand("UPDATE MailAccounts SET status = " + ((short)iNewStatus).ToString() + " WHERE id = " + iId.ToString() + " AND org_id = " + iOrgId.ToString(), conn);
			    cmd.CommandType = CommandType.Text;

                try
                {
                    cmd.ExecuteNonQuery();
                    // True means the statement ran without error. The affected-row count is not
                    // checked, so an update that matches zero rows still returns true.
                    lResult = true;
                }
                catch (Exception ex)
                {
                    ioErr = ex;
                }
                finally
                {
                    if (cmd != null)
                    {
                        cmd.Dispose();
                    }
                    if (conn != null)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }

            }

            return lResult;
        }
	}
}
