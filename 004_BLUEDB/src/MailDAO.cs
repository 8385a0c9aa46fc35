/*
 * Queues, records and sends patient emails whose rows live in the EmailTrax table. The entry
 * points work in one of two ways. On a networked client they send their packed argument array as
 * JSON to a web API. Otherwise they run locally: they fill in an EmailTransaction, save it through
 * the EmailTraxSave2 procedure to get its Id, may start delivery, and may add a history entry.
 * SendEmail sends a stored transaction over SMTP on the enterprise server and writes the result
 * back as status, times and notes. The remaining methods are single reads and updates, and each
 * opens and closes its own connection.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using BLUE.Global.Abstract;
using BLUE.Abstract;
using BLUE.Abstract.Generic;
using BLUE.Global.DAO;
using BLUE.Abstract.ChairSide;
using Newtonsoft.Json;
using System.Net.Mail;
using BLUE.Global.Abstract.Mail;
using System.Threading;

using MailMessage = System.Net.Mail.MailMessage;
namespace BLUE.DB { public class MailDAO {

	/// <summary>
	/// Recipient that SendMail uses when it is given no addresses. It is a public mutable static,
	/// so any caller can change the fallback for every later send.
	/// </summary>
	public static string EmailToSendTo = "support@clinicmail.example";

	#region mail

	/// <summary>
	/// The null check and the empty-address check run before packing. The address check only
	/// rejects an exactly empty string. The array order [transaction, org, user, saveHistory,
	/// sendToServer] must match the indexes that the object[] overload reads.
	/// </summary>
	public static bool NewMailToPatientnNotUrl(EmailTransaction iEmailTrx, int iOrgId, int iUserId, bool iSaveHistory, bool iSendToServer, out Exception err) {
		if (iEmailTrx == null) { err = new Exception("Mail Message Null"); return false; }
		if (iEmailTrx.EmailAddress == "") { err = new Exception("Email address not provided"); return false; }
		return NewMailToPatientnNotUrl(new object[] { iEmailTrx, iOrgId, iUserId, iSaveHistory, iSendToServer }, out err);
	}

	/// <summary>
	/// Array form of the method, so the same arguments can travel as JSON. Slot 4 decides whether
	/// the call is forwarded to the web API or queued locally. A local run saves the transaction
	/// and may add a history entry; it sends nothing itself.
	/// </summary>
	public static bool NewMailToPatientnNotUrl(object[] iArgs, out Exception err) {
		err = null;

		if (Convert.ToBoolean(iArgs[4])) {
			// Clone copies the array, so the caller's slot 4 keeps its value. The forwarded copy
			// carries false in slot 4, so if it comes back into this method on the receiver it
			// takes the local branch instead of being forwarded again.
			object[] xFwdArgs = (object[])iArgs.Clone();
			xFwdArgs[4] = false;
			var xArgs = JsonConvert.SerializeObject(xFwdArgs);
			string xJsonSqlToToReturn = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("NewMailToPatientnNotUrl"), xArgs, MethodType.POST, out err);
			// A failed request or an empty response both give false, with err holding the request
			// error if there was one.
			return (err == null && !string.IsNullOrWhiteSpace(xJsonSqlToToReturn)) ? JsonConvert.DeserializeObject<bool>(xJsonSqlToToReturn) : false;
		}

		// After a JSON round trip, element 0 arrives as a JObject and is deserialized. A direct
		// call passes the EmailTransaction itself, which is then changed in place.
		EmailTransaction xEmailTrx = iArgs[0] is Newtonsoft.Json.Linq.JObject ? JsonConvert.DeserializeObject<EmailTransaction>(iArgs[0].ToString()) : (EmailTransaction)iArgs[0];

		int iOrgId = Convert.ToInt32(iArgs[1]);
		int iUserId = Convert.ToInt32(iArgs[2]);
		bool iSaveHistory = Convert.ToBoolean(iArgs[3]);

		// Queues the message for now, with content that expires three days later and allows five
		// views. For example, a call at noon on day 1 gives an expiry of noon on day 4.
		xEmailTrx.TimeToBeSend = DateTime.Now;
		xEmailTrx.TimeContentExpires = DateTime.Now.AddDays(3);
		xEmailTrx.MaxNumViews = 5;
		xEmailTrx.PersonType = PeopleTypes.Client;
		xEmailTrx.OrgId = iOrgId;
		xEmailTrx.UserId = iUserId;
		xEmailTrx.Status = StatusType.MessageQued;

		// Save writes the new Id from the procedure back onto the transaction. The history step
		// needs that Id, so the save must come first.
		xEmailTrx = EmailTransactionSave(xEmailTrx, out err);
		if (err != null) return false;
		// The long Id is narrowed to int for the history call, so ids beyond int range do not
		// carry over as they are. A history failure returns false even though the row is already
		// saved.
		if (iSaveHistory && !EmailTransactionAddHist(xEmailTrx.PersonId, iUserId, (int)xEmailTrx.Id, ActionTypes.MagLinkSent, out err)) {
			return false;
		}

		return true;
	}

	/// <summary>
	/// Sends one HTML message straight over SMTP. Every exception is caught and logged, so the
	/// caller gets no signal that delivery failed.
	/// </summary>
	public static void SendMail(string iBody, string iFrom, string iReplyTo, List<string> iToAdds, string iSubject, string iSendEmail, string iPass) {
		try {
			MailMessage mail = new MailMessage();
			SmtpClient SmtpServer = new SmtpClient("mail.clinicmail.example");

			mail.From = new MailAddress(iSendEmail, iFrom);
			if (!string.IsNullOrEmpty(iReplyTo))
				mail.ReplyTo = new MailAddress(iReplyTo);

			// A null or empty recipient list sends to EmailToSendTo instead of throwing for lack
			// of a To address.
			if (iToAdds != null && iToAdds.Count > 0) {
				foreach (string xEmail in iToAdds) mail.To.Add(xEmail);
			} else { mail.To.Add(EmailToSendTo); }

			mail.Subject = iSubject;
			// EmailUtil turns the plain body into HTML, and the result is added as the text/html
			// alternate view. The HTML view is the only body set on the message.
			AlternateView alternateView = AlternateView.CreateAlternateViewFromString(EmailUtil.GetHtmlFromText(iBody), null, "text/html");
			mail.AlternateViews.Add(alternateView);
			mail.IsBodyHtml = true;

			// Port 25 with EnableSsl set means the client expects the server to upgrade the
			// connection before it sends credentials.
			SmtpServer.Port = 25;
			SmtpServer.Credentials = new System.Net.NetworkCredential(iSendEmail, iPass);
			SmtpServer.EnableSsl = true;

			SmtpServer.Send(mail);
			mail.Dispose();
		} catch (Exception e) {
			LogDAO.Write("InAppPurchaseDAO.Send", "BLUE", null, System.Diagnostics.EventLogEntryType.Error, "Error sending email.  " + e.ToString(), true);
		}
	}

	/// <summary>
	/// Packs the arguments in the order the object[] overload reads them: url, transaction, user,
	/// sender name, sender address, saveHistory, sendEmail, language.
	/// </summary>
	public static bool NewMailToPatient(string xUrl, EmailTransaction iEmailTrx, int iUserId, string iFrom, string iFromEmail, bool iSaveHistory, bool iSendEmail, int iLangId, out Exception err) {
		return NewMailToPatient(new object[] { xUrl, iEmailTrx, iUserId, iFrom, iFromEmail, iSaveHistory, iSendEmail, iLangId }, out err);
	}

	/// <summary>
	/// Saves the transaction. If sendEmail is set, it also builds the body and hands delivery to a
	/// background thread. A networked client forwards the whole array instead and returns the
	/// server's boolean, or false if the request fails.
	/// </summary>
	public static bool NewMailToPatient(object[] iArgs, out Exception err) {
		err = null;
		bool xToReturn = false;

		if (AppSettings.IsNetwork && !AppSettings.IsServer) {
			var xArgs = JsonConvert.SerializeObject(iArgs);
			string xJsonSqlToToReturn = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("NewMailToPatient"), xArgs, MethodType.POST, out err);
			if (err == null && !string.IsNullOrWhiteSpace(xJsonSqlToToReturn)) {
				xToReturn = JsonConvert.DeserializeObject<bool>(xJsonSqlToToReturn);
			}
			return xToReturn;
		}

		string xUrl = Convert.ToString(iArgs[0]);
		// Element 1 may be a JObject after JSON transport, or the caller's own EmailTransaction
		// object.
		EmailTransaction iEmailTrx =  iArgs[1] is Newtonsoft.Json.Linq.JObject ? JsonConvert.DeserializeObject<EmailTransaction>(iArgs[1].ToString()) : (EmailTransaction)iArgs[1];
		int iUserId = Convert.ToInt32(iArgs[2]);
		string iFrom = Convert.ToString(iArgs[3]);
		string iFromEmail = Convert.ToString(iArgs[4]);
		bool iSaveHistory = Convert.ToBoolean(iArgs[5]);
		bool iSendEmail = Convert.ToBoolean(iArgs[6]);
		int iLangId = Convert.ToInt32(iArgs[7]);

		// A failed save returns false with the error left in err. Otherwise the return value is
		// set to false only by the history step.
		xToReturn = true;
		if (iSendEmail == true) {
			// The save has to run before the body is built, because the presentation body encrypts
			// the saved Id into the viewer link. As a result, the stored row keeps the caller's
			// text, while only the mailed body is the generated HTML.
			iEmailTrx = EmailTransactionSave(iEmailTrx, out err);
			if (err != null) return false;

			string xSubject = "";
			// Only presentations get a subject (the sender name) and a generated body. Every other
			// type is mailed with an empty subject and the saved MailBody as it is.
			switch (iEmailTrx.Type) {
				case EmailContentTypes.Presentation:
					xSubject = iFrom;
					iEmailTrx.MailBody = EmailBodyForSentPresentation(iEmailTrx, xUrl);
					break;
				default:
					break;
			}

			// The thread captures the transaction after the body has been replaced. The method
			// returns without waiting for delivery, so its result never reflects whether the mail
			// went out. IsBackground lets the process exit while a send is still running.
			Thread xSendEmail = new Thread(() => { BLUE.DB.Briefcase.InAppPurchaseDAO.Send(iEmailTrx.MailBody, iFrom, iFromEmail, new List<string>() { iEmailTrx.EmailAddress }, xSubject, "do-not-reply@clinicmail.example", "<SMTP_PASSWORD>"); });
			xSendEmail.IsBackground = true;
			xSendEmail.Start();
		} else {
			iEmailTrx = EmailTransactionSave(iEmailTrx, out err);
			if (err != null) return false;
		}
		// A failed history entry returns false, even when the mail has already been queued for
		// sending.
		if (iSaveHistory && !EmailTransactionAddHist(iEmailTrx.PersonId, iUserId, (int)iEmailTrx.Id, ActionTypes.MagLinkSent, out err)) {
			xToReturn = false;
		}

		return xToReturn;
	}

	/// <summary>
	/// Only an enterprise server sends. Anywhere else the method returns false with ioErr still
	/// null and leaves the row untouched. On failure the exception is stored on iEmailTrx.Error,
	/// and ioErr ends up holding only the result of the last database update.
	/// </summary>
	public static bool SendEmail(EmailTransaction iEmailTrx, out Exception ioErr) {
		ioErr = null;
		if (AppSettings.IsEnterpriseServer) {
			try {
				// A bad patient or user address marks the row as an error both in the database and
				// in memory. The throw then leads to the catch, which sets the error status again
				// and appends the message to the notes.
				if (!BLUE.Global.Abstract.Tools.IsEmailValid(iEmailTrx.EmailAddress)) {
					EmailTransactionUpdSts(iEmailTrx.OrgId, iEmailTrx.Id, StatusType.MessageError, out ioErr);
					iEmailTrx.Status = StatusType.MessageError;
					// The patient-address case appends to Notes, while the user-address case
					// replaces it. In both cases the catch then adds "-" and the exception
					// message.
					iEmailTrx.Notes += "Patient Email address not valid";
					throw new Exception("Patient Email address not valid");
				}
				if (!BLUE.Global.Abstract.Tools.IsEmailValid(iEmailTrx.UserEmail)) {
					EmailTransactionUpdSts(iEmailTrx.OrgId, iEmailTrx.Id, StatusType.MessageError, out ioErr);
					iEmailTrx.Status = StatusType.MessageError;
					iEmailTrx.Notes = "User Email address not valid";
					throw new Exception("User Email address not valid");
				}

				SmtpClient client = new SmtpClient("mail.clinicmail.example", 8889);
				client.DeliveryMethod = SmtpDeliveryMethod.Network;
				System.Net.NetworkCredential xAuthentication = new System.Net.NetworkCredential("weblink@clinicmail.example", "<SMTP_PASSWORD>");
				client.Credentials = xAuthentication;

				// The sender is a fixed mailbox that shows the user's display name. ReplyTo
				// carries the user's own address, so replies go to the user rather than the fixed
				// mailbox.
				MailMessage msg = new MailMessage(new MailAddress("support@clinicmail.example", iEmailTrx.UserName), new MailAddress(iEmailTrx.EmailAddress, iEmailTrx.PersonName));
				msg.ReplyTo = new MailAddress(iEmailTrx.UserEmail, iEmailTrx.UserName);
				msg.IsBodyHtml = false;

				// The body stays plain text unless the type is Presentation. A type not listed
				// here leaves Subject and Body unset.
				switch (iEmailTrx.Type) {
					case EmailContentTypes.Presentation:
						msg.IsBodyHtml = true;
						msg.Subject = LanguageText.GetLangText(617);
						msg.Body = EmailBodyForSentPresentation(iEmailTrx, "");
						break;
					case EmailContentTypes.PatientForm:
						// Only the first file is attached, and only when it is non-empty. If the
						// path cannot be resolved, the throw sends the message to the error status
						// instead of mailing it without the form.
						if (iEmailTrx.Files.Any() && !string.IsNullOrEmpty(iEmailTrx.Files[0])) {
							ResourceRequest xResourceReq = new ResourceRequest();
							// A RefType other than these two passes the default ResourceRequest to
							// FileDAO.GetFile.
							switch (iEmailTrx.RefType) {
								case ReferenceTypes.PatientFormEmailed_PendingSignature:
									xResourceReq = new ResourceRequest(ResourceType.PatientFormPendingSignature, iEmailTrx.OrgId, 0, iEmailTrx.PersonId, iEmailTrx.Files[0]); break;
								case ReferenceTypes.ClientForm:
									xResourceReq = new ResourceRequest(ResourceType.PatientForm, iEmailTrx.OrgId, 0, -1, iEmailTrx.Files[0], false, true, true); break;
							}
							string xPath = FileDAO.GetFile(xResourceReq);
							if (!string.IsNullOrEmpty(xPath)) {
								System.Net.Mail.Attachment attachment;
								attachment = new System.Net.Mail.Attachment(xPath);
								attachment.ContentDisposition.Inline = true;
								msg.Attachments.Add(attachment);
							} else {
								throw (new Exception("Could not find requested file."));
							}
						}
						msg.Subject = "Patient Form";
						msg.Body = iEmailTrx.UserName + " would like you to view a form: " + iEmailTrx.RefName;
						msg.Body += "\r\n\r\n";
						// MailBody must not be null here, because its Length is read.
						if (iEmailTrx.MailBody.Length > 0) {
							msg.Body += iEmailTrx.MailBody;
							msg.Body += "\r\n\r\n\r\n";
						}
						msg.Body += "View image attached";
						msg.Body += "\r\n\r\n";
						msg.Body += "TelnoNor " + LanguageText.GetLangText(787);
						break;
					case EmailContentTypes.SingleImage:
						if (iEmailTrx.Files.Any() && !string.IsNullOrEmpty(iEmailTrx.Files[0])) {
							string xPath = FileDAO.GetFile(new ResourceRequest(ResourceType.ImageSingle, iEmailTrx.OrgId, -1, iEmailTrx.PersonId, iEmailTrx.Files[0]));
							if (!string.IsNullOrEmpty(xPath)) {
								System.Net.Mail.Attachment attachment;
								attachment = new System.Net.Mail.Attachment(xPath);
								attachment.ContentDisposition.Inline = true;
								msg.Attachments.Add(attachment);
							} else {
								throw (new Exception("Could not find requested file."));
							}
						}
						msg.Subject = "Patient Image";
						msg.Body = iEmailTrx.UserName + " would like you to view an Image: " + iEmailTrx.RefName;
						msg.Body += "\r\n\r\n";
						if (iEmailTrx.MailBody.Length > 0) {
							msg.Body += iEmailTrx.MailBody;
							msg.Body += "\r\n\r\n\r\n";
						}
						msg.Body += "View image attached";
						msg.Body += "\r\n\r\n";
						msg.Body += "TelnoNor " + LanguageText.GetLangText(787);
						break;
				}

				// UTF-8 headers and body keep non-ASCII names and localized text intact.
				msg.HeadersEncoding = System.Text.Encoding.UTF8;
				msg.BodyEncoding = System.Text.Encoding.UTF8;

				client.Send(msg);

				// After a successful send, the to-be-sent time and the expiry are cleared to
				// MinValue, which EmailTransactionUpdTimes stores as 1900-01-01, and the sent time
				// becomes now. Each update overwrites ioErr, so only the last status update's
				// error remains. The method returns true regardless.
				EmailTransactionUpdTimes(iEmailTrx.OrgId, (int)iEmailTrx.Id, DateTime.MinValue, DateTime.Now, DateTime.MinValue, out ioErr);
				iEmailTrx.TimeToBeSend = DateTime.MinValue;
				iEmailTrx.TimeSent = DateTime.Now;
				iEmailTrx.TimeContentExpires = DateTime.MinValue;
				EmailTransactionUpdSts(iEmailTrx.OrgId, iEmailTrx.Id, StatusType.MessageSent, out ioErr);
				iEmailTrx.Status = StatusType.MessageSent;
				return true;
			} catch (Exception ex) {
				iEmailTrx.Error = ex;
				iEmailTrx.Notes += "-" + ex.Message;
				EmailTransactionUpdSts(iEmailTrx.OrgId, iEmailTrx.Id, StatusType.MessageError, out ioErr);
				EmailTransactionAppendNotes(iEmailTrx.Id, ex.Message, false, out ioErr);
			}
		}
		return false;
	}

	/// <summary>
	/// Builds the HTML body for a shared presentation, with a viewer link, the sender's note and
	/// the expiry date. Any exception gives an empty string, so callers may mail an empty body.
	/// </summary>
	private static string EmailBodyForSentPresentation(EmailTransaction iEmailTrx, string xUrl) {
		string xToReturn = "";
		string xViewerUrl = "https://web.clinicmail.example/";
		Exception xEx;
		try {
			if (!string.IsNullOrEmpty(xUrl)) {
				// A given base must end with "/", because "eviewer/" is joined on directly. The
				// token encrypts "org | id": OrgId 12 and Id 345 encrypt "12 | 345".
				xViewerUrl = xUrl + "eviewer/" + GenericAbstract.EncryptUrlSafe(iEmailTrx.OrgId.ToString() + " | " + iEmailTrx.Id.ToString());
			} else {
				xViewerUrl += "eviewer/" + GenericAbstract.EncryptUrlSafe(iEmailTrx.OrgId.ToString() + " | " + iEmailTrx.Id.ToString());
			}

			// ObjData must be a JSON object whose first value converts to an int. For a single
			// entry such as {"k":7}, 7 is used as the id passed to the presentation lookup.
			var xDicObjData = JsonConvert.DeserializeObject<Dictionary<string, object>>(iEmailTrx.ObjData);
			int xPoiInfoId = Convert.ToInt32(xDicObjData.Values.ElementAt(0));
			PPresentation xPPresentation = BLUE.DB.ChairSide.PPresentationDAO.GetByPresId(iEmailTrx.RefId, iEmailTrx.OrgId, xPoiInfoId, true, true, out xEx);

			// The user name, the title and the note are HTML-encoded. The URL is swapped in for
			// "###" afterwards, so it goes into the href as it is.
			xToReturn = System.Net.WebUtility.HtmlEncode(iEmailTrx.UserName) + "&nbsp;";
			xToReturn += "has shared a presentation with you:&nbsp;" + System.Net.WebUtility.HtmlEncode(xPPresentation.title) + ". <br /> <a href =\"###\" target = \"_blank\"> Click here </a> to view the presentation.";
			xToReturn += "<br /><br />";
			xToReturn = xToReturn.Replace("###", xViewerUrl);
			if (iEmailTrx.MailBody.Length > 0) {
				// Replace removes every "|#|" in the note, not only the leading one, and it writes
				// the change back onto the transaction.
				if (iEmailTrx.MailBody.StartsWith("|#|")) {
					iEmailTrx.MailBody = iEmailTrx.MailBody.Replace("|#|", "");
				}
				xToReturn += System.Net.WebUtility.HtmlEncode(iEmailTrx.MailBody);
				xToReturn += "<br /><br />";
			}

			// MaxValue means no expiry, so the line is left out. ToShortDateString formats the
			// date in the current culture.
			if (iEmailTrx.TimeContentExpires != DateTime.MaxValue) {
				xToReturn += "This presentation expires on:&nbsp;" + iEmailTrx.TimeContentExpires.ToShortDateString() + ".";
			}
		} catch (Exception) {
			xToReturn = "";
		}
		return xToReturn;
	}
	#endregion mail



	/// <summary>
	/// Returns true whenever the statement runs, even if no row matches the id and org. A null
	/// value is stored as an empty string. It relies on SqlConnect returning an open connection,
	/// since no Open call is made here.
	/// </summary>
	public static bool EmailTransactionUpdateObjData(long iEmailTrxId, int iOrgId, string iObjData, out Exception ioErr) {
		ioErr = null;
		bool xToReturn = false;

		SqlConnection xSqlConn = ConnectionManager.SqlConnect();
		SqlCommand Cmd = new SqlCommand("UPDATE EmailTrax SET objData = @objData WHERE id = " + iEmailTrxId.ToString() + " AND org_id = " + iOrgId.ToString(), xSqlConn);
		Cmd.CommandType = CommandType.Text;
		Cmd.Parameters.Add("@objData", SqlDbType.NVarChar, -1).Value = iObjData ?? string.Empty;

		try {
			Cmd.ExecuteNonQuery();
			xToReturn = true;
		} catch (Exception ex) {
			ioErr = ex;
		} finally {
			if (Cmd != null) {
				Cmd.Dispose();
			}
			if (xSqlConn != null) {
				xSqlConn.Close(); xSqlConn.Dispose();
			}
		}
		return xToReturn;
	}

	public static EmailTransaction EmailTransactionSave(EmailTransaction iEmailTransaction, out Exception err) { return EmailTransactionSave(new object[] { iEmailTransaction }, out err); }
	/// <summary>
	/// Saves the transaction through EmailTraxSave2 and returns it with the Id the procedure writes
	/// back. A networked client forwards the call instead. If that request fails or returns
	/// nothing, the result is a blank EmailTransaction rather than the caller's.
	/// </summary>
	public static EmailTransaction EmailTransactionSave(object[] iArgs, out Exception err) {
		err = null;
        EmailTransaction iEmailTransaction = new EmailTransaction();
        if (AppSettings.IsNetwork && !AppSettings.IsServer) {
            var xArgs = JsonConvert.SerializeObject(iArgs);
            string xJsonSqlToToReturn = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("EmailTransactionSave"), xArgs, MethodType.POST, out err);
            if (err == null && !string.IsNullOrWhiteSpace(xJsonSqlToToReturn)) {
                iEmailTransaction = JsonConvert.DeserializeObject<EmailTransaction>(xJsonSqlToToReturn);
			}
        } else { 
		
	        // On a direct call this is the caller's own object, so the Id assigned below also
	        // shows up on the caller's reference.
	        iEmailTransaction = iArgs[0] is Newtonsoft.Json.Linq.JObject ? JsonConvert.DeserializeObject<EmailTransaction>(iArgs[0].ToString()) : (EmailTransaction)iArgs[0];

			SqlConnection xSqlConn = ConnectionManager.SqlConnect();
			SqlCommand xSqlComm = new SqlCommand("EmailTraxSave2", xSqlConn);

			xSqlComm.CommandType = CommandType.StoredProcedure;
			xSqlComm.Parameters.Add("@person_id", SqlDbType.Int);
			xSqlComm.Parameters.Add("@person_typ", SqlDbType.Int);
			xSqlComm.Parameters.Add("@person_name", SqlDbType.NVarChar);
			xSqlComm.Parameters.Add("@org_id", SqlDbType.Int);
			xSqlComm.Parameters.Add("@typ", SqlDbType.Int);
			xSqlComm.Parameters.Add("@email", SqlDbType.NText);
			xSqlComm.Parameters.Add("@status", SqlDbType.Int);
			xSqlComm.Parameters.Add("@ttimeSend", SqlDbType.DateTime);
			xSqlComm.Parameters.Add("@ttimeSent", SqlDbType.DateTime);
			xSqlComm.Parameters.Add("@ttimeExpires", SqlDbType.DateTime);
			xSqlComm.Parameters.Add("@objData", SqlDbType.NText);
			xSqlComm.Parameters.Add("@ref_id", SqlDbType.Int);
			xSqlComm.Parameters.Add("@ref_typ", SqlDbType.Int);
			xSqlComm.Parameters.Add("@user_id", SqlDbType.Int);
			xSqlComm.Parameters.Add("@user_name", SqlDbType.NVarChar);
			xSqlComm.Parameters.Add("@net_typ", SqlDbType.Int);
			xSqlComm.Parameters.Add("@max_views", SqlDbType.Int);
			xSqlComm.Parameters.Add("@body", SqlDbType.NText);
			xSqlComm.Parameters.Add("@filenames", SqlDbType.NVarChar);
			xSqlComm.Parameters.Add("@ref_name", SqlDbType.NVarChar);
			xSqlComm.Parameters.Add("@user_email", SqlDbType.NVarChar);
			xSqlComm.Parameters.Add("@replyBackTo", SqlDbType.Int);

			xSqlComm.Parameters["@person_id"].Value = iEmailTransaction.PersonId;
			// The enums are cast to short for Int parameters. The values must fit in a short.
			xSqlComm.Parameters["@person_typ"].Value = (short)iEmailTransaction.PersonType;
			xSqlComm.Parameters["@person_name"].Value = iEmailTransaction.PersonName;
			xSqlComm.Parameters["@org_id"].Value = iEmailTransaction.OrgId;
			xSqlComm.Parameters["@typ"].Value = (short)iEmailTransaction.Type;
			xSqlComm.Parameters["@email"].Value = iEmailTransaction.EmailAddress;
			xSqlComm.Parameters["@status"].Value = (short)iEmailTransaction.Status;
			xSqlComm.Parameters["@ttimeSend"].Value = iEmailTransaction.TimeToBeSend;
			// MaxValue stands for "not set" on the sent and expiry times and is stored as NULL.
			// The to-be-sent time is passed as it is.
			if (iEmailTransaction.TimeSent == DateTime.MaxValue) {
				xSqlComm.Parameters["@ttimeSent"].Value = DBNull.Value;
			} else { xSqlComm.Parameters["@ttimeSent"].Value = iEmailTransaction.TimeSent; }
			if (iEmailTransaction.TimeContentExpires == DateTime.MaxValue) {
				xSqlComm.Parameters["@ttimeExpires"].Value = DBNull.Value;
			} else { xSqlComm.Parameters["@ttimeExpires"].Value = iEmailTransaction.TimeContentExpires; }
			xSqlComm.Parameters["@objData"].Value = iEmailTransaction.ObjData;
			xSqlComm.Parameters["@ref_id"].Value = iEmailTransaction.RefId;
			xSqlComm.Parameters["@ref_typ"].Value = (short)iEmailTransaction.RefType;
			xSqlComm.Parameters["@user_id"].Value = iEmailTransaction.UserId;
			xSqlComm.Parameters["@user_name"].Value = iEmailTransaction.UserName;
			xSqlComm.Parameters["@net_typ"].Value = (int)iEmailTransaction.NetType;
			xSqlComm.Parameters["@max_views"].Value = iEmailTransaction.MaxNumViews;
			xSqlComm.Parameters["@body"].Value = iEmailTransaction.MailBody;
			xSqlComm.Parameters["@filenames"].Value = iEmailTransaction.MailFiles;
			xSqlComm.Parameters["@ref_name"].Value = iEmailTransaction.RefName;
			xSqlComm.Parameters["@user_email"].Value = iEmailTransaction.UserEmail;
			xSqlComm.Parameters["@replyBackTo"].Value = (short)iEmailTransaction.ReplyBackTo;

			// @id goes in with the current Id and comes back with the procedure's value. That is
			// how a newly inserted row gets its Id.
			xSqlComm.Parameters.Add("@id", SqlDbType.BigInt);
			xSqlComm.Parameters["@id"].Direction = ParameterDirection.InputOutput;
			xSqlComm.Parameters["@id"].Value = iEmailTransaction.Id;

			try {
				xSqlComm.ExecuteNonQuery();
				// If the procedure throws, Id keeps its input value and err holds the exception.
				iEmailTransaction.Id = Convert.ToInt64(xSqlComm.Parameters["@id"].Value);
			} catch (Exception ex) {
				err = ex;
			} finally {
				if (xSqlComm != null) {
					xSqlComm.Dispose();
				}
				if (xSqlConn != null) {
					xSqlConn.Close(); xSqlConn.Dispose();
				}
			}
		}
		return iEmailTransaction;
	}

	/// <summary>
	/// Returns a blank EmailTransaction when no row matches both id and org, or when the query
	/// fails. Only the first row is read.
	/// </summary>
	public static EmailTransaction EmailTransactionGetById(long iEmailTransactionId, int iOrgId, out Exception err) {
		err = null;
		EmailTransaction xEmailTransaction = new EmailTransaction();

		SqlConnection xSqlConn = ConnectionManager.SqlConnect();

		SqlCommand xSqlComm = new SqlCommand(
			" SELECT a.* " +
			" FROM EmailTrax a " +
			" WHERE a.id = " + iEmailTransactionId.ToString() +
			" AND a.org_id = " + iOrgId.ToString(),
			xSqlConn);

		xSqlComm.CommandType = CommandType.Text;

		SqlDataReader xSqlRead = null;
		try {
			xSqlRead = xSqlComm.ExecuteReader();
			if (xSqlRead.HasRows) {
				xSqlRead.Read();
				xEmailTransaction = new EmailTransaction(xSqlRead);
			}
		} catch (Exception ex) {
			err = ex;
		} finally {
			if (xSqlRead != null) {
				xSqlRead.Close(); xSqlRead.Dispose();
			}
			if (xSqlComm != null) {
				xSqlComm.Dispose();
			}
			if (xSqlConn != null) {
				xSqlConn.Close(); xSqlConn.Dispose();
			}
		}
		return xEmailTransaction;
	}

	/// <summary>
	/// Lists every transaction for one person in an org. A status whose short value is -1 makes the
	/// "-1 = -1" test true, so rows of every status are returned.
	/// </summary>
	public static List<EmailTransaction> EmailTransactionGet(int iOrgId, int iPersonId, PeopleTypes iPersonType, StatusType iStatus, out Exception err) {
		err = null;
		List<EmailTransaction> xToReturn = new List<EmailTransaction>();

		SqlConnection xSqlConn = ConnectionManager.SqlConnect();

		SqlCommand xSqlComm = new SqlCommand(
			" SELECT a.* " +
			" FROM EmailTrax a " +
			" WHERE a.org_id = " + iOrgId.ToString() +
			" AND a.person_id = " + iPersonId.ToString() +
			" AND a.person_typ = " + ((short)iPersonType).ToString() +
			" AND (-1 = " + ((short)iStatus).ToString() + " OR a.status = " + ((short)iStatus).ToString() + ")",
			xSqlConn);

		xSqlComm.CommandType = CommandType.Text;

		SqlDataReader xSqlRead = null;
		try {
			xSqlRead = xSqlComm.ExecuteReader();
			if (xSqlRead.HasRows) {
				while (xSqlRead.Read()) {
					EmailTransaction iEmailTransaction = new EmailTransaction(xSqlRead);
					xToReturn.Add(iEmailTransaction);
				}
			}
		} catch (Exception ex) {
			err = ex;
		} finally {
			if (xSqlRead != null) {
				xSqlRead.Close(); xSqlRead.Dispose();
			}
			if (xSqlComm != null) {
				xSqlComm.Dispose();
			}
			if (xSqlComm != null) {
				xSqlConn.Close(); xSqlConn.Dispose();
			}
		}
		return xToReturn;
	}

	/// <summary>
	/// Passing -1 for the org or the status removes that filter. A row qualifies when it has no
	/// sent time, or when its send time is at or before the database server's clock (GETDATE), not
	/// the application's clock.
	/// </summary>
	public static List<EmailTransaction> EmailTransactionGetToBeSent(int iOrgId, StatusType iStatus, out Exception err) {
		err = null;
		List<EmailTransaction> xToReturn = new List<EmailTransaction>();

		SqlConnection xSqlConn = ConnectionManager.SqlConnect();

		SqlCommand xSqlComm = new SqlCommand(
			" SELECT a.* " +
			" FROM EmailTrax a " +
			" WHERE (-1 = " + iOrgId.ToString() + " OR org_id = " + iOrgId.ToString() + ")" +
			" AND (-1 = " + ((short)iStatus).ToString() + " OR a.status = " + ((short)iStatus).ToString() + ")" +
			" AND (ttimeSent IS NULL OR ttimeSend <= GETDATE())",
			xSqlConn);

		xSqlComm.CommandType = CommandType.Text;

		SqlDataReader xSqlRead = null;
		try {
			xSqlRead = xSqlComm.ExecuteReader();
			if (xSqlRead.HasRows) {
				while (xSqlRead.Read()) {
					EmailTransaction iEmailTransaction = new EmailTransaction(xSqlRead);
					xToReturn.Add(iEmailTransaction);
				}
			}
		} catch (Exception ex) {
			err = ex;
		} finally {
			if (xSqlRead != null) {
				xSqlRead.Close(); xSqlRead.Dispose();
			}
			if (xSqlComm != null) {
				xSqlComm.Dispose();
			}
			if (xSqlComm != null) {
				xSqlConn.Close(); xSqlConn.Dispose();
			}
		}
		return xToReturn;
	}

	/// <summary>
	/// Sets the status of the row matching the id and org. The result is true even if no row
	/// matched.
	/// </summary>
	public static bool EmailTransactionUpdSts(int iOrgId, long iEmailTransactionId, StatusType iNewStatus, out Exception err) {
		err = null;
		bool xToReturn = false;

		SqlConnection xSqlConn = ConnectionManager.SqlConnect();
		SqlCommand Cmd = new SqlCommand("UPDATE EmailTrax SET status = " + ((short)iNewStatus).ToString() + " WHERE id = " + iEmailTransactionId.ToString() + " AND org_id = " + iOrgId.ToString(), xSqlConn);
		Cmd.CommandType = CommandType.Text;

		try {
			Cmd.ExecuteNonQuery();
			xToReturn = true;
		} catch (Exception ex) {
			err = ex;
		} finally {
			if (Cmd != null) {
				Cmd.Dispose();
			}
			if (xSqlConn != null) {
				xSqlConn.Close(); xSqlConn.Dispose();
			}
		}
		return xToReturn;
	}

	/// <summary>
	/// Matches on id alone, with no org filter. The reset form replaces the notes. The append form
	/// converts the existing notes to NVARCHAR(MAX) so + can join them. Under SQL's default null
	/// handling, notes that are NULL stay NULL after an append.
	/// </summary>
	public static bool EmailTransactionAppendNotes(long iEmailTransactionId, string iNotesToAppend, bool iResetNote, out Exception err) {
		err = null;
		bool xToReturn = false;
		SqlConnection xSqlConn = ConnectionManager.SqlConnect();
		string xSqlNotes = string.Empty;
		if (iResetNote) {
			xSqlNotes = "UPDATE EmailTrax SET notes = @notes WHERE id = " + iEmailTransactionId.ToString();
		} else {
			xSqlNotes = "UPDATE EmailTrax SET notes = CONVERT(NVARCHAR(MAX), notes) + @notes WHERE id = " + iEmailTransactionId.ToString();
		}
		SqlCommand Cmd = new SqlCommand(xSqlNotes, xSqlConn);
		Cmd.CommandType = CommandType.Text;
		Cmd.Parameters.Add("@notes", SqlDbType.NVarChar, -1).Value = iNotesToAppend ?? string.Empty;

		try {
			Cmd.ExecuteNonQuery();
			xToReturn = true;
		} catch (Exception ex) {
			err = ex;
		} finally {
			if (Cmd != null) {
				Cmd.Dispose();
			}
			if (xSqlConn != null) {
				xSqlConn.Close(); xSqlConn.Dispose();
			}
		}
		return xToReturn;
	}

	/// <summary>
	/// A single UPDATE that adds one in the database, so concurrent views each count once. It does
	/// not compare the count with max_views.
	/// </summary>
	public static bool EmailTransactionIncrementNumViewed(long iEmailTransactionId, out Exception err) {
		err = null;
		bool xToReturn = false;

		SqlConnection xSqlConn = ConnectionManager.SqlConnect();
		SqlCommand Cmd = new SqlCommand("UPDATE EmailTrax SET num_viewed = num_viewed + 1 WHERE id = " + iEmailTransactionId.ToString(), xSqlConn);
		Cmd.CommandType = CommandType.Text;

		try {
			Cmd.ExecuteNonQuery();
			xToReturn = true;
		} catch (Exception ex) {
			err = ex;
		} finally {
			if (Cmd != null) {
				Cmd.Dispose();
			}
			if (xSqlConn != null) {
				xSqlConn.Close(); xSqlConn.Dispose();
			}
		}
		return xToReturn;
	}

	/// <summary>
	/// Translates the C# sentinel values for the stored procedure. MinValue becomes 1900-01-01,
	/// because SQL datetime cannot hold year 1. MaxValue becomes NULL for the sent and expiry times
	/// only; a MaxValue send time is passed through as it is.
	/// </summary>
	public static bool EmailTransactionUpdTimes(int iOrgId, int iEmailTransactionId, DateTime iDateToBeSend, DateTime iDateSent, DateTime iDateContentExpires, out Exception err) {
		err = null;
		bool xToReturn = false;

		SqlConnection xSqlConn = ConnectionManager.SqlConnect();
		SqlCommand Cmd = new SqlCommand("EmailTraxUpdTimes", xSqlConn);

		Cmd.CommandType = CommandType.StoredProcedure;
		Cmd.Parameters.Add("@id", SqlDbType.Int);
		Cmd.Parameters.Add("@org_id", SqlDbType.Int);
		Cmd.Parameters.Add("@tSend", SqlDbType.DateTime);
		Cmd.Parameters.Add("@tSent", SqlDbType.DateTime);
		Cmd.Parameters.Add("@tExpires", SqlDbType.DateTime);

		Cmd.Parameters["@id"].Value = iEmailTransactionId;
		Cmd.Parameters["@org_id"].Value = iOrgId;
		if (iDateToBeSend == DateTime.MinValue) {
			Cmd.Parameters["@tSend"].Value = new DateTime(1900, 1, 1);
		} else { Cmd.Parameters["@tSend"].Value = iDateToBeSend; }
		if (iDateSent == DateTime.MaxValue) {
			Cmd.Parameters["@tSent"].Value = DBNull.Value;
		} else if (iDateSent == DateTime.MinValue) {
			Cmd.Parameters["@tSent"].Value = new DateTime(1900, 1, 1);
		} else { Cmd.Parameters["@tSent"].Value = iDateSent; }
		if (iDateContentExpires == DateTime.MaxValue) {
			Cmd.Parameters["@tExpires"].Value = DBNull.Value;
		} else if (iDateContentExpires == DateTime.MinValue) {
			Cmd.Parameters["@tExpires"].Value = new DateTime(1900, 1, 1);
		} else { Cmd.Parameters["@tExpires"].Value = iDateContentExpires; }

		try {
			Cmd.ExecuteNonQuery();
			xToReturn = true;
		} catch (Exception ex) {
			err = ex;
		} finally {
			if (Cmd != null) {
				Cmd.Dispose();
			}
			if (xSqlConn != null) {
				xSqlConn.Close(); xSqlConn.Dispose();
			}
		}
		return xToReturn;
	}

	/// <summary>
	/// Only the link-sent and link-opened actions are recorded. Any other action returns false with
	/// err left null. The history item points at a blank EmailTransaction that carries only the Id.
	/// </summary>
	public static bool EmailTransactionAddHist(int iClientId, int iUserId, int iEmailTransactionId, ActionTypes iEmailAction, out Exception err) {
		bool bToReturn = false;
		err = null;

		if (iEmailAction == ActionTypes.MagLinkSent || iEmailAction == ActionTypes.MagLinkOpened) {

			HistoryItem iHistoryItem = new HistoryItem(iClientId, iUserId, iEmailAction);
			iHistoryItem.RefPrimaryObject = new EmailTransaction();
			iHistoryItem.RefPrimaryObject.Id = iEmailTransactionId;
			bToReturn = Generic.ClientDAO.HistoryItemAdd(iHistoryItem, out err);
		}
		return bToReturn;
	}



	}}
