/*
 * Reads and writes rows of the cLUT table as ConnectItem objects, plus a few reports (attendance,
 * HTML page entries, client counts, referrers) built from the same table. Most operations come in
 * pairs: a typed overload packs its arguments into an object array, and an array overload does the
 * work. On a networked client that is not the server, the array overload serializes the array to
 * JSON and hands it to GenericWebApi under the method's caller name. Otherwise it unpacks the
 * array by index with Convert and runs a stored procedure or SQL text through ConnectionManager.
 * Exceptions are not rethrown: each method stores them in its out parameter and returns whatever
 * it has built so far, so callers must check that parameter. ConnectItemUpdateStatus instead uses
 * a socket on remote clients, and ReferralsGetReferrers always queries the database directly.
 */
using BLUE.Abstract;
using BLUE.Abstract.Briefcase;
using BLUE.Abstract.ChairSide;
using BLUE.Abstract.Generic;
using BLUE.Abstract.School;
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using static BLUE.Global.DAO.VSocket;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Net.Sockets;
using System.Text;

namespace BLUE.DB.Generic
{
    /// <summary>
    /// Holds no state of its own; every SqlConnection, SqlCommand and SqlDataReader a method
    /// creates is closed and disposed in that same method's finally block, so no database resource
    /// outlives a call.
    /// </summary>
    public static class ConnectDAO
    {
        /// <summary>
        /// The array is packed as [item, returnItem, notifyPref, reason], and the array overload
        /// reads those exact indexes, so the order must not change. The reason defaults to -1; only
        /// Milestone items pass the caller's reason on to the broadcast, and other types choose
        /// their own.
        /// </summary>
        public static ConnectItem ConnectItemSave(ConnectItem iConnectItem, bool iReturnItem, ConnectNotifyPreference iNotifyPref, out Exception iErr, ConnectNotifyReason iConnectNotifyReason = (ConnectNotifyReason)(-1))
        {
            return ConnectItemSave(new object[]{iConnectItem, iReturnItem, iNotifyPref, iConnectNotifyReason}, out iErr);
        }
        /// <summary>
        /// Remote clients post the JSON array and deserialize the item returned. Locally, the
        /// method prepares an optional BroadcastItem from the item's type, saves the row with
        /// cLUTSave_210827, copies back the id, and broadcasts only if the save raised nothing. A
        /// new empty ConnectItem is returned if the remote call fails or answers blank.
        /// </summary>
        public static ConnectItem ConnectItemSave(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            ConnectItem connectItem = new ConnectItem();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string lResult = Newtonsoft.Json.JsonConvert.SerializeObject(iArgs);
                // Writes use MethodType.Post, while the read methods in this class use Get;
                // GetCaller supplies the name the web side dispatches on.
                lResult = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("ConnectItemSave"), lResult, MethodType.Post, out iErr);

                // When the request fails, iErr is already set by SendWebApiRequest and the empty
                // ConnectItem created above is returned unchanged.
                if (iErr == null && !string.IsNullOrWhiteSpace(lResult))
                {
                    connectItem = Newtonsoft.Json.JsonConvert.DeserializeObject<ConnectItem>(lResult);
                }
            }
            else
            {
                // An element that has passed through JSON arrives as a JObject, so it is re-read
                // from its JSON text; an in-process call passes the ConnectItem itself and is
                // simply cast.
                if (iArgs[0] is JObject)
                    connectItem = Newtonsoft.Json.JsonConvert.DeserializeObject<ConnectItem>(iArgs[0].ToString());
                else
                    connectItem = (ConnectItem)iArgs[0];

                // The returnItem flag is unpacked to keep the array positions in step, but nothing
                // later in this method reads it.
                bool lReturnItem = Convert.ToBoolean(iArgs[1]);
                // Convert.ToInt16 accepts both a boxed enum from a typed call and the integer JSON
                // produces, so both call paths give the same enum value.
                ConnectNotifyPreference lNotifyPref = (ConnectNotifyPreference)Convert.ToInt16(iArgs[2]);
                ConnectNotifyReason lConnectNotifyReason = (ConnectNotifyReason)Convert.ToInt16(iArgs[3]);

                BroadcastItem lBroadcastItem = null;
                // -1 stands for "no reason chosen"; it survives to the broadcast when a BReview
                // item has a status other than the three tested below.
                ConnectNotifyReason lReason = (ConnectNotifyReason)(-1);

                // Only these four shared-resource types get a ResourceShared broadcast whose text
                // names the sharer and the item; BReview and Milestone have their own branches,
                // and any other type is saved with no broadcast at all.
                if ((connectItem.ConnectItemType == ConnectItemTypes.ClientImage) || (connectItem.ConnectItemType == ConnectItemTypes.CompletedForm) ||
                    (connectItem.ConnectItemType == ConnectItemTypes.SmartForm) || (connectItem.ConnectItemType == ConnectItemTypes.Presentation))
                {
                    lBroadcastItem = new BroadcastItem();

                    // ByUserId is the sender unless it equals 2, in which case the owner UserId is
                    // used instead; for example ByUserId 2 with UserId 57 gives Sender.Id 57,
                    // while ByUserId 15 gives 15.
                    lBroadcastItem.Sender = new User() {Id = connectItem.ByUserId != 2 ? connectItem.ByUserId : connectItem.UserId };
                    lBroadcastItem.OrgId = connectItem.OrgId;
                    lBroadcastItem.OffId = connectItem.OffId;
                    // The receiving organisation is always the item's own organisation.
                    lBroadcastItem.ReceiverOrgId = connectItem.OrgId;
                    lBroadcastItem.BroadcastItemType = BroadcastItemTypes.ResourceShared;
                    lBroadcastItem.Patient = new Client() {Id = connectItem.ClientId };

                    StringBuilder lContent = new StringBuilder();

                    Exception lErr = null;

                    // A user lookup happens only when ByUserId is above 2; for 2 or below, or when
                    // the lookup returns null, the office name is used as the sharer's name.
                    // Errors from either lookup stay in lErr and are not copied into iErr.
                    User lUser = (connectItem.ByUserId > 2) ? UserDAO.GetUserByIdWithDict(connectItem.ByUserId, connectItem.OrgId, CompactType.None, out lErr) : null;
                    string lName = (lUser != null) ? BLUE.Global.Abstract.Tools.GetUserFullName(lUser.Sex, lUser.Title, lUser.FirstName, lUser.LastName) : OfficeDAO.OfficeGetById(connectItem.OffId, connectItem.OrgId, out lErr).Name;

                    lContent.Append(lName);
                    lContent.Append(" has shared ");

                    // Every case of the switch below overwrites this starting value, so it only
                    // matters if the switch matched none of them.
                    lReason = ConnectNotifyReason.SharedPresentation;

                    switch (connectItem.ConnectItemType)
                    {
                        case ConnectItemTypes.ClientImage:
                            ClientImage lImage = connectItem.RefObj as ClientImage;
                            lReason = ConnectNotifyReason.SharedImage;
                            // A ClientImage whose DocType is Document gets the "Document" wording;
                            // its reason moves to SharedDocument only if the first filename has
                            // one of the listed extensions. ToLower makes the test
                            // case-insensitive, so "Scan.PDF" gives ".pdf" and SharedDocument,
                            // while "notes.txt" keeps SharedImage despite the Document wording.
                            if ((lImage != null) && lImage.DocType == DocTypes.Document)
                            {
                                lContent.Append("a Document with you: " + (lImage != null ? lImage.Name : ""));
                                ClientImage lClientImage = connectItem.RefObj as ClientImage;
                                // With an empty Filenames list the path is the empty string, whose
                                // extension is empty, so the reason stays SharedImage.
                                string lExtension = System.IO.Path.GetExtension(lClientImage.Filenames.Count > 0 ? lClientImage.Filenames[0] : string.Empty).ToLower();
                                if (lExtension.Equals(".pdf") || lExtension.Equals(".doc") || lExtension.Equals(".docx")
                                    || lExtension.Equals(".ppt") || lExtension.Equals(".pptx") || lExtension.Equals(".xls")
                                    || lExtension.Equals(".xlsx"))
                                {
                                    lReason = ConnectNotifyReason.SharedDocument;
                                }
                            }
                            else
                            {
                                // A null RefObj, or any DocType other than Document, takes the
                                // Image wording, with an empty name when RefObj is null.
                                lContent.Append("an Image with you: " + (lImage != null ? lImage.Name : ""));
                            }

                            break;
                        case ConnectItemTypes.Presentation:
                            PPresentation lPresentation = connectItem.RefObj as PPresentation;
                            lReason = ConnectNotifyReason.SharedPresentation;
                            lContent.Append("a Presentation with you: " + (lPresentation != null ? lPresentation.title : ""));

                            break;
                        case ConnectItemTypes.SmartForm:
                            SmartForm lSmartForm = connectItem.RefObj as SmartForm;
                            // SmartForm and CompletedForm share both the SmartForm reason and the
                            // "a Document" wording; only the object they read the name from
                            // differs.
                            lReason = ConnectNotifyReason.SmartForm;
                            lContent.Append("a Document with you: " + (lSmartForm != null ? lSmartForm.Name : ""));
                            break;
                        case ConnectItemTypes.CompletedForm:
                            CompletedForm lCompletedForm = connectItem.RefObj as CompletedForm;
                            lReason = ConnectNotifyReason.SmartForm;
                            lContent.Append("a Document with you: " + (lCompletedForm != null ? lCompletedForm.Name : ""));
                            break;
                    }

                    // The finished text reads like "<name> has shared a Presentation with you:
                    // <title>", where the title is left out when RefObj is not of the expected
                    // type.
                    lBroadcastItem.Content = lContent.ToString();
                }
                else if (connectItem.ConnectItemType == ConnectItemTypes.BReview)
                {
                    // Starts from TxnReviewResult so that a status outside the three below still
                    // yields a broadcast, with that type and with the reason left at -1.
                    BroadcastItemTypes lBroadcastItemType = BroadcastItemTypes.TxnReviewResult;

                    // Active maps to the create pair, ToSchedule to the result pair and InProgress
                    // to the update pair; the reason and the broadcast type are always set
                    // together.
                    if (connectItem.Status == StatusType.Active)
                    {
                        lReason = ConnectNotifyReason.TxnReviewCreate;
                        lBroadcastItemType = BroadcastItemTypes.TxnReviewCreate;
                    }
                    else if (connectItem.Status == StatusType.ToSchedule)
                    {
                        lReason = ConnectNotifyReason.TxnReviewResult;
                        lBroadcastItemType = BroadcastItemTypes.TxnReviewResult;
                    }
                    else if (connectItem.Status == StatusType.InProgress)
                    {
                        lReason = ConnectNotifyReason.TxnReviewUpdate;
                        lBroadcastItemType = BroadcastItemTypes.TxnReviewUpdate;
                    }

                    lBroadcastItem = new BroadcastItem();
                    // TempVal is the whole message here; null becomes an empty string. Unlike the
                    // shared-resource branch, the sender is always ByUserId, with no substitution.
                    lBroadcastItem.Content = connectItem.TempVal ?? "";

                    lBroadcastItem.Sender = new User() {Id = connectItem.ByUserId };
                    lBroadcastItem.OrgId = connectItem.OrgId;
                    lBroadcastItem.OffId = connectItem.OffId;
                    lBroadcastItem.ReceiverOrgId = connectItem.OrgId;
                    lBroadcastItem.BroadcastItemType = lBroadcastItemType;
                    lBroadcastItem.Patient = new Client() {Id = connectItem.ClientId };
                }
                else if (connectItem.ConnectItemType == ConnectItemTypes.Milestone)
                {
                    // Milestone is the only type that uses the reason supplied by the caller in
                    // iArgs[3]; its content is TempVal as given, with no null replacement.
                    lReason = lConnectNotifyReason;
                    lBroadcastItem = new BroadcastItem() { Content = connectItem.TempVal };
                    lBroadcastItem.Sender = new User() {Id = connectItem.ByUserId };
                    lBroadcastItem.OrgId = connectItem.OrgId;
                    lBroadcastItem.OffId = connectItem.OffId;
                    lBroadcastItem.ReceiverOrgId = connectItem.OrgId;
                    lBroadcastItem.BroadcastItemType = BroadcastItemTypes.Milestone;
                    lBroadcastItem.Patient = new Client() {Id = connectItem.ClientId };
                }

                // The command is executed below without an Open call in this method.
                SqlConnection lDbCon = ConnectionManager.SqlConnect();
                SqlCommand lDbCmd = new SqlCommand("cLUTSave_210827", lDbCon);//cLUTSave_210827
                lDbCmd.CommandType = CommandType.StoredProcedure;
                lDbCmd.Parameters.Add("@org_id", SqlDbType.Int).Value = connectItem.OrgId;
                lDbCmd.Parameters.Add("@off_id", SqlDbType.Int).Value = connectItem.OffId;
                // UserId is the owner of the row, while ByUserId further down records who added
                // it; the broadcast later also uses UserId as its last user argument.
                lDbCmd.Parameters.Add("@user_id", SqlDbType.Int).Value = connectItem.UserId; // owner of this connection <-------------------<<<
                lDbCmd.Parameters.Add("@client_id", SqlDbType.Int).Value = connectItem.ClientId;
                // The enum values are sent as their short number in an Int parameter, as is Status
                // two lines below.
                lDbCmd.Parameters.Add("@typ", SqlDbType.Int).Value = (short)connectItem.ConnectItemType; // ConnectItemTypes
                lDbCmd.Parameters.Add("@val", SqlDbType.NVarChar).Value = connectItem.Val;
                // RefObj must be set, because its Id is read here, outside the try block, even for
                // types that have no referenced object.
                lDbCmd.Parameters.Add("@ref_id", SqlDbType.Int).Value = connectItem.RefObj.Id;
                lDbCmd.Parameters.Add("@lang_id", SqlDbType.Int).Value = connectItem.LangId;
                lDbCmd.Parameters.Add("@by_id", SqlDbType.Int).Value = connectItem.ByUserId; // Added by <-------------------<<<
                lDbCmd.Parameters.Add("@status", SqlDbType.Int).Value = (short)connectItem.Status;
                lDbCmd.Parameters.Add("@val2", SqlDbType.NVarChar).Value = connectItem.Val2;
                lDbCmd.Parameters.Add("@tVal", SqlDbType.DateTime).Value = connectItem.DateValue;
                lDbCmd.Parameters.Add("@tVal2", SqlDbType.DateTime).Value = connectItem.DateValue2;
                lDbCmd.Parameters.Add("@val3", SqlDbType.NVarChar).Value = connectItem.Val3;
                lDbCmd.Parameters.Add("@section", SqlDbType.Int).Value = connectItem.Section;
                lDbCmd.Parameters.Add("@val4", SqlDbType.NVarChar).Value = connectItem.Val4;
                lDbCmd.Parameters.Add("@blob", SqlDbType.NVarChar).Value = connectItem.Blob;
                lDbCmd.Parameters.Add("@modby_id", SqlDbType.Int).Value = connectItem.ModifiedBy; // By of last detected touch <-------------------<<<

                // @id is InputOutput: the current Id goes in, and whatever the procedure leaves in
                // it is copied back to connectItem.Id after execution.
                lDbCmd.Parameters.Add("@id", SqlDbType.Int);
                lDbCmd.Parameters["@id"].Direction = ParameterDirection.InputOutput;
                lDbCmd.Parameters["@id"].Value = connectItem.Id;

                try
                {
                    lDbCmd.ExecuteNonQuery();
                    // If the output is DBNull the cast throws, the exception is stored in iErr,
                    // and the Id keeps its old value.
                    connectItem.Id = (int)lDbCmd.Parameters["@id"].Value;
                }
                catch (Exception exp)
                {
                    iErr = exp;
                }
                finally
                {
                    // Cleanup runs whether or not the save failed; the connection is closed before
                    // any broadcast starts, and the broadcast manages its own access.
                    if (lDbCmd != null)
                    {
                        lDbCmd.Dispose();
                    }

                    if (lDbCon != null)
                    {
                        lDbCon.Close();
                        lDbCon.Dispose();
                    }
                }

                // The broadcast runs only when the save above succeeded, and it writes its own
                // result into iErr.
                if (lBroadcastItem != null && iErr == null)
                {
                    // The item passed along already carries the Id returned by the save, along
                    // with the notify preference and reason chosen above.
                    BroadcastDAO.BroadcastItemSave(lBroadcastItem, connectItem, lNotifyPref, lReason, connectItem.UserId,true, out iErr);
                }
            }

            // The item is returned even after a failure, so an unchanged Id together with a
            // non-null iErr is how a caller tells that the row was not stored.
            return connectItem;
        }
        /// <summary>
        /// The array order is [org, off, user, client, types, status, lang, returnItem,
        /// checkForByUser]; the last entry is optional in the array overload.
        /// </summary>
        public static List<ConnectItem> ConnectItemGet(int iOrgId, int iOffId, int iUserId, int iClientId, string iConnectTypes,
string iStatusFilter, int iLangId, bool iReturnItem, out Exception iErr, bool iCheckforByUser = false)
        {
            return ConnectItemGet(new object[]{iOrgId, iOffId, iUserId, iClientId, iConnectTypes, iStatusFilter, iLangId, iReturnItem, iCheckforByUser}, out iErr);
        }
        /// <summary>
        /// Reads rows through cLUTGet_210719. When returnItem is set, each row's RefObj is replaced
        /// with the full object loaded from its own DAO, and rows whose referenced object is not
        /// Active are dropped.
        /// </summary>
        public static List<ConnectItem> ConnectItemGet(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            List<ConnectItem> lConnectItems = new List<ConnectItem>();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string lResult = Newtonsoft.Json.JsonConvert.SerializeObject(iArgs);
                // Reads use MethodType.Get with the JSON array as the payload; a blank answer
                // leaves the empty list.
                lResult = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("ConnectItemGet"), lResult, MethodType.Get, out iErr);

                if (iErr == null && !string.IsNullOrWhiteSpace(lResult))
                {
                    lConnectItems = Newtonsoft.Json.JsonConvert.DeserializeObject<List<ConnectItem>>(lResult);
                }
            }
            else
            {
                int lOrgId = Convert.ToInt32(iArgs[0]);
                int lOffId = Convert.ToInt32(iArgs[1]);
                int lUserId = Convert.ToInt32(iArgs[2]);
                int lClientId = Convert.ToInt32(iArgs[3]);
                string lConnectTypes = Convert.ToString(iArgs[4]);
                // The status filter may be text or a number; a number is turned into its decimal
                // text, so a boxed 1 becomes "1" before it reaches the NVarChar parameter.
                string lStatusFilter = (iArgs[5] is string) ? (string)iArgs[5] : Convert.ToInt16(iArgs[5]).ToString();
                int lLangId = Convert.ToInt32(iArgs[6]);
                bool lReturnItem = Convert.ToBoolean(iArgs[7]);
                // An array of only eight entries still works, with the by-user check off.
                bool lCheckforByUser = (iArgs.Length > 8) ? Convert.ToBoolean(iArgs[8]) : false;

                SqlConnection lDbCon = ConnectionManager.SqlConnect();
                SqlCommand lDbCmd = new SqlCommand("cLUTGet_210719", lDbCon);//cLUTGet_210719
                lDbCmd.CommandType = CommandType.StoredProcedure;
                SqlDataReader lRdr = null;

                lDbCmd.Parameters.Add("@org_id", SqlDbType.Int).Value = lOrgId;
                lDbCmd.Parameters.Add("@off_id", SqlDbType.Int).Value = lOffId;
                lDbCmd.Parameters.Add("@user_id", SqlDbType.Int).Value = lUserId;
                lDbCmd.Parameters.Add("@client_id", SqlDbType.Int).Value = lClientId;
                // Types are passed as text rather than a single number; ReferralsGetDetail, for
                // example, passes one type's number as text.
                lDbCmd.Parameters.Add("@typs", SqlDbType.NVarChar).Value = lConnectTypes;
                lDbCmd.Parameters.Add("@status", SqlDbType.NVarChar).Value = lStatusFilter;
                lDbCmd.Parameters.Add("@lang_id", SqlDbType.Int).Value = lLangId;
                lDbCmd.Parameters.Add("@checkforuser", SqlDbType.Bit).Value = (lCheckforByUser) ? 1 : 0;

                try
                {
                    lRdr = lDbCmd.ExecuteReader();
                    if (lRdr.HasRows)
                    {
                        while (lRdr.Read())
                        {
                            // ConnectItem builds itself from the current reader row, including a
                            // RefObj that carries the referenced Id used by the lookups below.
                            ConnectItem lConnectItem = new ConnectItem(lRdr);

                            if (lReturnItem)
                            {
                                // Each lookup writes to iErr, and the next one overwrites it, so
                                // after the loop iErr shows only the last lookup that ran; the
                                // list is still returned.
                                switch (lConnectItem.ConnectItemType)
                                {
                                    case ConnectItemTypes.Presentation:
                                        // The presentation is looked up with the row's own LangId,
                                        // not the lLangId filter passed to the procedure.
                                        lConnectItem.RefObj = ChairSide.PPresentationDAO.GetByPresId(lConnectItem.RefObj.Id, lOrgId, lConnectItem.LangId, true,true, out iErr);
                                        break;
                                    case ConnectItemTypes.ClientImage:
                                        lConnectItem.RefObj = Briefcase.ClientImageDAO.ClientImageGetById(lConnectItem.RefObj.Id, lOrgId, true, out iErr);
                                        break;
                                    case ConnectItemTypes.CompletedForm:
                                        lConnectItem.RefObj = Briefcase.FormDAO.CompletedFormGetById(lConnectItem.RefObj.Id, lOrgId, true, out iErr);
                                        break;
                                    case ConnectItemTypes.SmartForm:
                                        lConnectItem.RefObj = Briefcase.FormDAO.SmartFormGetById(lConnectItem.RefObj.Id, lOrgId,-1, true, out iErr);
                                        break;
                                    default:
                                        // Types without a loader get a placeholder Active object,
                                        // replacing the row's RefObj, so the Active check below
                                        // always keeps them.
                                        lConnectItem.RefObj = new ClassBase() { Status = StatusType.Active };
                                        break;
                                }

                                // This filter applies only when objects were loaded; without
                                // returnItem every row is kept with RefObj exactly as read from
                                // the row.
                                if (lConnectItem.RefObj.Status != StatusType.Active)
                                    continue;
                            }

                            lConnectItems.Add(lConnectItem);
                        }
                    }
                }
                catch (Exception exp)
                {
                    // An exception part way through the loop leaves the rows already added in the
                    // list, so a non-empty result can come with an error.
                    iErr = exp;
                }
                finally
                {
                    if (lRdr != null)
                    {
                        lRdr.Close();
                        lRdr.Dispose();
                    }

                    if (lDbCmd != null)
                    {
                        lDbCmd.Dispose();
                    }

                    if (lDbCon != null)
                    {
                        lDbCon.Close();
                        lDbCon.Dispose();
                    }
                }
            }

            return lConnectItems;
        }
        /// <summary>
        /// Packed as [id, org, lang, returnItem]; an org of -1 removes the organisation condition
        /// from the query.
        /// </summary>
        public static ConnectItem ConnectItemGetById(int iConnectItemId, int iOrgId, int iLangId, bool iReturnItem, out Exception iErr)
        {
            return ConnectItemGetById(new object[]{iConnectItemId, iOrgId, iLangId, iReturnItem}, out iErr);
        }

        /// <summary>
        /// Loads a single cLUT row by id and can hydrate its referenced object. If no row matches,
        /// a new empty ConnectItem is returned with iErr still null, so callers need to check the
        /// result's Id.
        /// </summary>
        public static ConnectItem ConnectItemGetById(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            ConnectItem lConnectItem = new ConnectItem();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string lResult = Newtonsoft.Json.JsonConvert.SerializeObject(iArgs);
                lResult = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("ConnectItemGetById"), lResult, MethodType.Get, out iErr);

                if (iErr == null && !string.IsNullOrWhiteSpace(lResult))
                {
                    lConnectItem = Newtonsoft.Json.JsonConvert.DeserializeObject<ConnectItem>(lResult);
                }
            }
            else
            {
                int lConnectItemId = Convert.ToInt32(iArgs[0]);
                int lOrgId = Convert.ToInt32(iArgs[1]);
                int lLangId = Convert.ToInt32(iArgs[2]);
                bool lReturnItem = Convert.ToBoolean(iArgs[3]);

                SqlConnection lDbCon = ConnectionManager.SqlConnect();
                // Both values come from Convert.ToInt32, so only numbers enter the text; id 42
                // with org -1 gives "SELECT * FROM cLUT WHERE id = 42", and with org 3 it adds "
                // AND org_id = 3".
                SqlCommand lDbCmd = new SqlCommand("SELECT * FROM cLUT WHERE id = " + lConnectItemId + ((lOrgId != -1) ? " AND org_id = " + lOrgId : ""), lDbCon);
                lDbCmd.CommandType = CommandType.Text;
                SqlDataReader lRdr = null;

                try
                {
                    lRdr = lDbCmd.ExecuteReader();
                    if (lRdr.HasRows)
                    {
                        // Only the first row is read; any further matching rows are ignored.
                        lRdr.Read();

                        lConnectItem = new ConnectItem(lRdr);

                        if (lReturnItem)
                        {
                            switch (lConnectItem.ConnectItemType)
                            {
                                case ConnectItemTypes.Presentation:
                                    lConnectItem.RefObj = ChairSide.PPresentationDAO.GetByPresId(lConnectItem.RefObj.Id, lOrgId, lConnectItem.LangId, true,true, out iErr);
                                    break;
                                case ConnectItemTypes.ClientImage:
                                    // The lookups use the caller's lOrgId, which may be -1 when
                                    // the query itself was not limited by organisation.
                                    lConnectItem.RefObj = Briefcase.ClientImageDAO.ClientImageGetById(lConnectItem.RefObj.Id, lOrgId, true, out iErr);
                                    break;
                                case ConnectItemTypes.CompletedForm:
                                    lConnectItem.RefObj = Briefcase.FormDAO.CompletedFormGetById(lConnectItem.RefObj.Id, lOrgId, true, out iErr);
                                    break;
                                case ConnectItemTypes.SmartForm:
                                    lConnectItem.RefObj = Briefcase.FormDAO.SmartFormGetById(lConnectItem.RefObj.Id, lOrgId, -1, true, out iErr);
                                    break;
                                // A Connect item does not replace its RefObj; instead it collects
                                // the active Connect rows that refer to its own Id, with office
                                // and client set to -1 and no further hydration.
                                case ConnectItemTypes.Connect:
                                    lConnectItem.Items = ConnectItemGetByRefId(lOrgId, -1, -1, ConnectItemTypes.Connect, "1", lConnectItem.Id, false, out iErr);
                                    break;
                                default:
                                    lConnectItem.RefObj = new ClassBase() { Status = StatusType.Active };
                                    break;
                            }

                            // Unlike the list read, an inactive referenced object does not remove
                            // the item: its status is copied onto the item. A RefObj with Id -1 or
                            // lower never changes the item's status.
                            if ((lConnectItem.RefObj.Id > -1) && (lConnectItem.RefObj.Status != StatusType.Active))
                            {
                                lConnectItem.Status = lConnectItem.RefObj.Status;
                            }
                        }
                    }
                }
                catch (Exception exp)
                {
                    iErr = exp;
                }
                finally
                {
                    if (lRdr != null)
                    {
                        lRdr.Close();
                        lRdr.Dispose();
                    }

                    if (lDbCmd != null)
                    {
                        lDbCmd.Dispose();
                    }

                    if (lDbCon != null)
                    {
                        lDbCon.Close();
                        lDbCon.Dispose();
                    }
                }
            }

            return lConnectItem;
        }
        /// <summary>
        /// Missing dates are replaced with wide defaults, and all three are sent as Ticks so they
        /// pass through JSON as plain numbers. The array order differs from the parameter order:
        /// client is at index 2, user at 7 and student at 8, so the array overload must be read by
        /// position, not by name.
        /// </summary>
        public static List<ConnectItem> ConnectItemGetByRefId(int iOrgId, int iOffId, int iUserId, int iStudentId, int iClientId,
         ConnectItemTypes iConnectType, string iStatusFilter, int iRefId, bool iReturnItem, RefType iRefType, int iSection, bool iCheckDate, out Exception iErr, 
         string iAnnouncementsType = "-1", string iVal4 = "-1", DateTime? iFrom = default(DateTime?), DateTime? iTo = default(DateTime?), DateTime? iDate = default(DateTime?),
         bool iIsForUser = false, bool iIsForStudent = false, int iSemesterId = -1, int iClassId = -1)
        {
            // These defaults are the same ones the array overload uses when the date entries are
            // missing, so both paths filter the same way.
            if (!iFrom.HasValue) iFrom = new DateTime(2000, 1, 1);
            if (!iTo.HasValue) iTo = new DateTime(2100, 1, 1);
            if (!iDate.HasValue) iDate = new DateTime(2000, 1, 1);

            // By this point every date has a value, so the Ticks entries are never null.
            return ConnectItemGetByRefId(new object[]{iOrgId, iOffId, iClientId, iConnectType, iStatusFilter, iRefId, iReturnItem, iUserId, iStudentId, iRefType, iSection, iCheckDate,
                iAnnouncementsType, iVal4, iFrom?.Ticks, iTo?.Ticks, iDate?.Ticks, iIsForUser, iIsForStudent, iSemesterId, iClassId}, out iErr);
        }
        /// <summary>
        /// A shorter form that fills user, student, reference type and section with -1, turns the
        /// date check off, and leaves all three dates null so the full overload supplies its
        /// defaults.
        /// </summary>
        public static List<ConnectItem> ConnectItemGetByRefId(int iOrgId, int iOffId, int iClientId,
         ConnectItemTypes iConnectType, string iStatusFilter, int iRefId, bool iReturnItem, out Exception iErr)
        {
            return ConnectItemGetByRefId(iOrgId, iOffId, -1, -1, iClientId, iConnectType, iStatusFilter, iRefId, iReturnItem, (RefType)(-1),
                -1, false, out iErr, "-1", "-1", null, null, null, false, false, -1, -1);
        }
        /// <summary>
        /// The first seven entries are required; entries 7 to 20 are optional and take the defaults
        /// shown, so arrays of 7 to 21 entries are accepted. With returnItem set, each row is
        /// filled with its child Connect rows and its group assignments.
        /// </summary>
        public static List<ConnectItem> ConnectItemGetByRefId(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            List<ConnectItem> lConnectItems = new List<ConnectItem>();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string lResult = Newtonsoft.Json.JsonConvert.SerializeObject(iArgs);
                lResult = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("ConnectItemGetByRefId"), lResult, MethodType.Get, out iErr);

                if (iErr == null && !string.IsNullOrWhiteSpace(lResult))
                {
                    lConnectItems = Newtonsoft.Json.JsonConvert.DeserializeObject<List<ConnectItem>>(lResult);
                }
            }
            else
            {
                int lOrgId = Convert.ToInt32(iArgs[0]);
                int lOffId = Convert.ToInt32(iArgs[1]);
                int lClientId = Convert.ToInt32(iArgs[2]);
                // The type enum is rebuilt from its number, so JSON input and a boxed enum give
                // the same value.
                ConnectItemTypes lConnectType = (ConnectItemTypes)Convert.ToInt16(iArgs[3]);
                string lStatusFilter = (iArgs[4] is string) ? (string)iArgs[4] : Convert.ToInt16(iArgs[4]).ToString();
                int lRefId = Convert.ToInt32(iArgs[5]);
                bool lReturnItem = Convert.ToBoolean(iArgs[6]);
                int lUserId = (iArgs.Length > 7) ? Convert.ToInt32(iArgs[7]) : -1;
                int lStudentId = (iArgs.Length > 8) ? Convert.ToInt32(iArgs[8]) : -1;
                RefType lRefType = (iArgs.Length > 9) ? (RefType)Convert.ToInt16(iArgs[9]) : (RefType)(-1);
                int lSection = (iArgs.Length > 10) ? Convert.ToInt32(iArgs[10]) : -1;
                bool lCheckDate = (iArgs.Length > 11) ? Convert.ToBoolean(iArgs[11]) : false;
                string lAnnouncementsType = (iArgs.Length > 12) ? Convert.ToString(iArgs[12]) : "-1";
                string lVal4 = (iArgs.Length > 13) ? Convert.ToString(iArgs[13]) : "-1";
                // Dates are rebuilt from Ticks, which keeps the full precision but yields a
                // DateTime of unspecified Kind.
                DateTime lFrom = (iArgs.Length > 14) ? new DateTime(Convert.ToInt64(iArgs[14])) : new DateTime(2000, 1, 1);
                DateTime lTo = (iArgs.Length > 15) ? new DateTime(Convert.ToInt64(iArgs[15])) : new DateTime(2100, 1, 1);
                DateTime lDate = (iArgs.Length > 16) ? new DateTime(Convert.ToInt64(iArgs[16])) : new DateTime(2000, 1, 1);
                bool iIsForUser = (iArgs.Length > 17) ? Convert.ToBoolean(iArgs[17]) : false;
                bool iIsForStudent = (iArgs.Length > 18) ? Convert.ToBoolean(iArgs[18]) : false;
                // Semester and class ids stay as text because they go to VarChar parameters; the
                // typed overload's integer -1 becomes "-1".
                string iSemesterId = (iArgs.Length > 19) ? Convert.ToString(iArgs[19]) : "-1";
                string iClassId = (iArgs.Length > 20) ? Convert.ToString(iArgs[20]) : "-1";
                SqlConnection lDbCon = ConnectionManager.SqlConnect();
                SqlCommand lDbCmd = new SqlCommand("cLUTGetByRefId_210531", lDbCon);
                lDbCmd.CommandType = CommandType.StoredProcedure;
                SqlDataReader lRdr = null;

                lDbCmd.Parameters.Add("@org_id", SqlDbType.Int).Value = lOrgId;
                lDbCmd.Parameters.Add("@off_id", SqlDbType.Int).Value = lOffId;
                lDbCmd.Parameters.Add("@client_id", SqlDbType.Int).Value = lClientId;
                lDbCmd.Parameters.Add("@typ", SqlDbType.Int).Value = (short)lConnectType;
                lDbCmd.Parameters.Add("@status", SqlDbType.NVarChar).Value = lStatusFilter;
                lDbCmd.Parameters.Add("@ref_id", SqlDbType.Int).Value = lRefId;
                lDbCmd.Parameters.Add("@user_id", SqlDbType.Int).Value = lUserId;
                lDbCmd.Parameters.Add("@refTyp", SqlDbType.Int).Value = (short)lRefType;
                lDbCmd.Parameters.Add("@section", SqlDbType.Int).Value = lSection;
                lDbCmd.Parameters.Add("@chcDate", SqlDbType.Bit).Value = (lCheckDate) ? 1 : 0;
                lDbCmd.Parameters.Add("@annTyp", SqlDbType.VarChar).Value = lAnnouncementsType;
                lDbCmd.Parameters.Add("@val4", SqlDbType.VarChar).Value = lVal4;
                lDbCmd.Parameters.Add("@tfrom", SqlDbType.DateTime).Value = lFrom;
                lDbCmd.Parameters.Add("@tto", SqlDbType.DateTime).Value = lTo;
                // A bool goes straight into these Bit parameters, while @chcDate above receives 1
                // or 0; both give the same bit value.
                lDbCmd.Parameters.Add("@forUser", SqlDbType.Bit).Value = iIsForUser;
                lDbCmd.Parameters.Add("@forStudent", SqlDbType.Bit).Value = iIsForStudent;
                lDbCmd.Parameters.Add("@date", SqlDbType.DateTime).Value = lDate;
                lDbCmd.Parameters.Add("@semId", SqlDbType.VarChar).Value = iSemesterId;
                lDbCmd.Parameters.Add("@classId", SqlDbType.VarChar).Value = iClassId;

                try
                {
                    lRdr = lDbCmd.ExecuteReader();
                    if (lRdr.HasRows)
                    {
                        while (lRdr.Read())
                        {
                            ConnectItem lConnectItem = new ConnectItem(lRdr);

                            if (lReturnItem)
                            {
                                // The student id is passed in the user-id position, client is -1
                                // and the item's own Id is the reference, with returnItem false,
                                // so the nesting goes only one level deep.
                                lConnectItem.Items = ConnectItemGetByRefId(lOrgId, lOffId, lStudentId, -1, -1, ConnectItemTypes.Connect, "1", lConnectItem.Id, false, (RefType)(-1), -1, lCheckDate, out iErr);
                                // Group assignments for the same student and reference are added
                                // after the Connect children; iErr from the first call is replaced
                                // by this call's result.
                                lConnectItem.Items.AddRange(GetGroupAssignment(lOrgId, lOffId, lStudentId, "1", lConnectItem.Id, -1, lCheckDate, -1, out iErr));
                            }

                            lConnectItems.Add(lConnectItem);
                        }
                    }
                }
                catch (Exception exp)
                {
                    iErr = exp;
                }
                finally
                {
                    if (lRdr != null)
                    {
                        lRdr.Close();
                        lRdr.Dispose();
                    }

                    if (lDbCmd != null)
                    {
                        lDbCmd.Dispose();
                    }

                    if (lDbCon != null)
                    {
                        lDbCon.Close();
                        lDbCon.Dispose();
                    }
                }
            }

            return lConnectItems;
        }
        /// <summary>
        /// Packed as [org, off, status, ref, user, section, checkDate, rubric]; user comes after
        /// ref in the array even though it comes before it in the parameters.
        /// </summary>
        public static List<ConnectItem> GetGroupAssignment(int iOrgId, int iOffId, int iUserId, string iStatusFilter, int iRefId, int iSection, bool iCheckDate, int iRubricId, out Exception iErr)
        {
            return GetGroupAssignment(new object[] { iOrgId, iOffId, iStatusFilter, iRefId, iUserId, iSection, iCheckDate, iRubricId }, out iErr);
        }

        /// <summary>
        /// All eight entries are required. Rows become ConnectItems straight from the reader, with
        /// no lookup of referenced objects.
        /// </summary>
        public static List<ConnectItem> GetGroupAssignment(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            List<ConnectItem> lConnectItems = new List<ConnectItem>();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string lResult = Newtonsoft.Json.JsonConvert.SerializeObject(iArgs);
                lResult = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("GetGroupAssignment"), lResult, MethodType.Get, out iErr);

                if (iErr == null && !string.IsNullOrWhiteSpace(lResult))
                {
                    lConnectItems = Newtonsoft.Json.JsonConvert.DeserializeObject<List<ConnectItem>>(lResult);
                }
            }
            else
            {
                int lOrgId = Convert.ToInt32(iArgs[0]);
                int lOffId = Convert.ToInt32(iArgs[1]);
                // The status filter is taken as text here; a numeric entry is converted to its
                // digits by Convert.ToString.
                string lStatusFilter = Convert.ToString(iArgs[2]);
                int lRefId = Convert.ToInt32(iArgs[3]);
                int lUserId = Convert.ToInt32(iArgs[4]);
                int lSection = Convert.ToInt32(iArgs[5]);
                bool lCheckDate = Convert.ToBoolean(iArgs[6]);
                int lRubricId = Convert.ToInt32(iArgs[7]);

                SqlConnection lDbCon = ConnectionManager.SqlConnect();
                SqlCommand lDbCmd = new SqlCommand("cLUTGetGroupAssignment", lDbCon);
                lDbCmd.CommandType = CommandType.StoredProcedure;
                SqlDataReader lRdr = null;

                lDbCmd.Parameters.Add("@org_id", SqlDbType.Int).Value = lOrgId;
                lDbCmd.Parameters.Add("@off_id", SqlDbType.Int).Value = lOffId;
                lDbCmd.Parameters.Add("@status", SqlDbType.NVarChar).Value = lStatusFilter;
                lDbCmd.Parameters.Add("@ref_id", SqlDbType.Int).Value = lRefId;
                lDbCmd.Parameters.Add("@user_id", SqlDbType.Int).Value = lUserId;
                lDbCmd.Parameters.Add("@section", SqlDbType.Int).Value = lSection;
                lDbCmd.Parameters.Add("@chcDate", SqlDbType.Bit).Value = (lCheckDate) ? 1 : 0;
                lDbCmd.Parameters.Add("@rub_id", SqlDbType.Int).Value = lRubricId;

                try
                {
                    lRdr = lDbCmd.ExecuteReader();
                    if (lRdr.HasRows)
                    {
                        while (lRdr.Read())
                        {
                            ConnectItem lConnectItem = new ConnectItem(lRdr);
                            lConnectItems.Add(lConnectItem);
                        }
                    }
                }
                catch (Exception exp)
                {
                    iErr = exp;
                }
                finally
                {
                    if (lRdr != null)
                    {
                        lRdr.Close();
                        lRdr.Dispose();
                    }

                    if (lDbCmd != null)
                    {
                        lDbCmd.Dispose();
                    }

                    if (lDbCon != null)
                    {
                        lDbCon.Close();
                        lDbCon.Dispose();
                    }
                }
            }

            return lConnectItems;
        }
        /// <summary>
        /// The date is sent as Ticks so it can travel through JSON as a number.
        /// </summary>
        public static List<ConnectItem> GetAnnouncement(int iOrgId, int iOffId, int iUserId, string iStatusFilter, bool iCheckDate, AnnouncementGroupType iAnnouncementGroupType, int iCourseId, int iSection, ConnectItemTypes iConnectItemType, int iRubricId, DateTime iDate, out Exception iErr)
        {
            return GetAnnouncement(new object[] { iOrgId, iOffId, iUserId, iStatusFilter,
         iCheckDate, iAnnouncementGroupType, iCourseId, iSection, iConnectItemType, iRubricId, iDate.Ticks }, out iErr);
        }

        /// <summary>
        /// Returns announcement rows from cLUTGetAnnouncement as plain ConnectItems. Ten entries
        /// are required; if the eleventh is missing, the date becomes the local time at the moment
        /// of the call.
        /// </summary>
        public static List<ConnectItem> GetAnnouncement(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            List<ConnectItem> lConnectItems = new List<ConnectItem>();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string lResult = Newtonsoft.Json.JsonConvert.SerializeObject(iArgs);
                lResult = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("GetAnnouncement"), lResult, MethodType.Get, out iErr);

                if (iErr == null && !string.IsNullOrWhiteSpace(lResult))
                {
                    lConnectItems = Newtonsoft.Json.JsonConvert.DeserializeObject<List<ConnectItem>>(lResult);
                }
            }
            else
            {
                int lOrgId = Convert.ToInt32(iArgs[0]);
                int lOffId = Convert.ToInt32(iArgs[1]);
                int lUserId = Convert.ToInt32(iArgs[2]);
                string lStatusFilter = Convert.ToString(iArgs[3]);
                bool lCheckDate = Convert.ToBoolean(iArgs[4]);
                // The group type and item type are rebuilt from numbers and sent to the procedure
                // as their short value.
                AnnouncementGroupType lAnnouncementGroupType = (AnnouncementGroupType)Convert.ToInt16(iArgs[5]);
                int lCourseId = Convert.ToInt32(iArgs[6]);
                int lSection = Convert.ToInt32(iArgs[7]);
                ConnectItemTypes lConnectItemType = (ConnectItemTypes)Convert.ToInt16(iArgs[8]);
                int lRubricId = Convert.ToInt32(iArgs[9]);
                DateTime lDate = (iArgs.Length > 10) ? new DateTime(Convert.ToInt64(iArgs[10])) : DateTime.Now;

                SqlConnection lDbCon = ConnectionManager.SqlConnect();
                SqlCommand lDbCmd = new SqlCommand("cLUTGetAnnouncement", lDbCon);
                lDbCmd.CommandType = CommandType.StoredProcedure;
                SqlDataReader lRdr = null;

                lDbCmd.Parameters.Add("@org_id", SqlDbType.Int).Value = lOrgId;
                lDbCmd.Parameters.Add("@off_id", SqlDbType.Int).Value = lOffId;
                lDbCmd.Parameters.Add("@status", SqlDbType.NVarChar).Value = lStatusFilter;
                lDbCmd.Parameters.Add("@user_id", SqlDbType.Int).Value = lUserId;
                lDbCmd.Parameters.Add("@chcDate", SqlDbType.Bit).Value = (lCheckDate) ? 1 : 0;
                lDbCmd.Parameters.Add("@annTyp", SqlDbType.Int).Value = (short)lAnnouncementGroupType;
                lDbCmd.Parameters.Add("@courseId", SqlDbType.Int).Value = lCourseId;
                lDbCmd.Parameters.Add("@section", SqlDbType.Int).Value = lSection;
                lDbCmd.Parameters.Add("@typ", SqlDbType.Int).Value = (short)lConnectItemType;
                lDbCmd.Parameters.Add("@rubId", SqlDbType.Int).Value = lRubricId;
                lDbCmd.Parameters.Add("@date", SqlDbType.DateTime).Value = lDate;

                try
                {
                    lRdr = lDbCmd.ExecuteReader();
                    if (lRdr.HasRows)
                    {
                        while (lRdr.Read())
                        {
                            ConnectItem lConnectItem = new ConnectItem(lRdr);
                            lConnectItems.Add(lConnectItem);
                        }
                    }
                }
                catch (Exception exp)
                {
                    iErr = exp;
                }
                finally
                {
                    if (lRdr != null)
                    {
                        lRdr.Close();
                        lRdr.Dispose();
                    }

                    if (lDbCmd != null)
                    {
                        lDbCmd.Dispose();
                    }

                    if (lDbCon != null)
                    {
                        lDbCon.Close();
                        lDbCon.Dispose();
                    }
                }
            }

            return lConnectItems;
        }
        /// <summary>
        /// Packed as [org, off, type, privilege]; the enums are sent as numbers by the array
        /// overload.
        /// </summary>
        public static List<Dictionary<int, Tuple<string, string>>> GetHtmlPage(int iOrgId, int iOffId, ConnectItemTypes iConnectItemType, Privilege iPrivilege, out Exception iErr)
        {
            return GetHtmlPage(new object[] { iOrgId, iOffId, iConnectItemType, iPrivilege}, out iErr);
        }

        /// <summary>
        /// Returns one single-entry dictionary per row rather than one combined dictionary, so rows
        /// that share an id are all kept, and the row order from the procedure is preserved.
        /// </summary>
        public static List<Dictionary<int, Tuple<string, string>>> GetHtmlPage(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            List<Dictionary<int, Tuple<string, string>>> lList = new List<Dictionary<int, Tuple<string, string>>>();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string lResult = Newtonsoft.Json.JsonConvert.SerializeObject(iArgs);
                lResult = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("GetHtmlPage"), lResult, MethodType.Get, out iErr);

                if (iErr == null && !string.IsNullOrWhiteSpace(lResult))
                {
                    lList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Dictionary<int, Tuple<string, string>>>>(lResult);
                }
            }
            else
            {
                int lOrgId = Convert.ToInt32(iArgs[0]);
                int lOffId = Convert.ToInt32(iArgs[1]);
                ConnectItemTypes lConnectItemType = (ConnectItemTypes)Convert.ToInt16(iArgs[2]);
                Privilege lPrivilege = (Privilege)Convert.ToInt16(iArgs[3]);

                SqlConnection lDbCon = ConnectionManager.SqlConnect();
                SqlCommand lDbCmd = new SqlCommand("cLUTGetHtmlPage_211014", lDbCon);//cLUTGetHtmlPage_211014
                lDbCmd.CommandType = CommandType.StoredProcedure;
                SqlDataReader lRdr = null;

                lDbCmd.Parameters.Add("@org_id", SqlDbType.Int).Value = lOrgId;
                lDbCmd.Parameters.Add("@off_id", SqlDbType.Int).Value = lOffId;
                lDbCmd.Parameters.Add("@typ", SqlDbType.Int).Value = (short)lConnectItemType;
                lDbCmd.Parameters.Add("@priv", SqlDbType.Int).Value = (short)lPrivilege;

                try
                {
                    lRdr = lDbCmd.ExecuteReader();
                    if (lRdr.HasRows)
                    {
                        while (lRdr.Read())
                        {
                            // A row with id 7, val "A" and val2 "B" becomes {7: ("A", "B")}. A
                            // DBNull text column becomes an empty string, but a DBNull id makes
                            // Convert.ToInt32 throw, which ends the loop through the catch.
                            lList.Add(new Dictionary<int, Tuple<string, string>>() { { Convert.ToInt32(lRdr["id"]), new Tuple<string, string>(lRdr["val"].ToString(), lRdr["val2"].ToString()) } });
                        }
                    }
                }
                catch (Exception exp)
                {
                    iErr = exp;
                }
                finally
                {
                    if (lRdr != null)
                    {
                        lRdr.Close();
                        lRdr.Dispose();
                    }

                    if (lDbCmd != null)
                    {
                        lDbCmd.Dispose();
                    }

                    if (lDbCon != null)
                    {
                        lDbCon.Close();
                        lDbCon.Dispose();
                    }
                }
            }

            return lList;
        }
        /// <summary>
        /// Both dates are sent as Ticks; unlike the optional dates elsewhere, both are required.
        /// </summary>
        public static List<StudentReport> GetAttendance(int iOrgId, int iOffId, int iUserId, int iCourseId, string iStatusFilter, bool iIsSummary, DateTime iFrom, DateTime iTo, out Exception iErr)
        {
            return GetAttendance(new object[] { iOrgId, iOffId, iUserId, iCourseId, iStatusFilter, iIsSummary, iFrom.Ticks, iTo.Ticks }, out iErr);
        }

        /// <summary>
        /// All eight entries are required. Each row yields a StudentReport, plus a TinyStudent read
        /// from the same row and attached as its RefObj.
        /// </summary>
        public static List<StudentReport> GetAttendance(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            List<StudentReport> lStudentReport = new List<StudentReport>();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string lResult = Newtonsoft.Json.JsonConvert.SerializeObject(iArgs);
                lResult = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("GetAttendance"), lResult, MethodType.Get, out iErr);

                if (iErr == null && !string.IsNullOrWhiteSpace(lResult))
                {
                    lStudentReport = Newtonsoft.Json.JsonConvert.DeserializeObject<List<StudentReport>>(lResult);
                }
            }
            else
            {
                int lOrgId = Convert.ToInt32(iArgs[0]);
                int lOffId = Convert.ToInt32(iArgs[1]);
                int lUserId = Convert.ToInt32(iArgs[2]);
                int lCourseId = Convert.ToInt32(iArgs[3]);
                string lStatusFilter = Convert.ToString(iArgs[4]);
                bool iIsSummary = Convert.ToBoolean(iArgs[5]);
                DateTime lFrom = new DateTime(Convert.ToInt64(iArgs[6]));
                DateTime lTo = new DateTime(Convert.ToInt64(iArgs[7]));

                SqlConnection lDbCon = ConnectionManager.SqlConnect();
                SqlCommand lDbCmd = new SqlCommand("cLUTGetAttendance_211026", lDbCon);
                lDbCmd.CommandType = CommandType.StoredProcedure;
                SqlDataReader lRdr = null;

                lDbCmd.Parameters.Add("@org_id", SqlDbType.Int).Value = lOrgId;
                lDbCmd.Parameters.Add("@off_id", SqlDbType.Int).Value = lOffId;
                lDbCmd.Parameters.Add("@status", SqlDbType.NVarChar).Value = lStatusFilter;
                lDbCmd.Parameters.Add("@user_id", SqlDbType.Int).Value = lUserId;
                lDbCmd.Parameters.Add("@course_id", SqlDbType.Int).Value = lCourseId;
                // The summary flag is passed to the procedure as 1 or 0; how the rows differ
                // between the two modes is decided by the procedure.
                lDbCmd.Parameters.Add("@sum", SqlDbType.Bit).Value = (iIsSummary) ? 1 : 0;
                lDbCmd.Parameters.Add("@from", SqlDbType.DateTime).Value = lFrom;
                lDbCmd.Parameters.Add("@to", SqlDbType.DateTime).Value = lTo;

                try
                {
                    lRdr = lDbCmd.ExecuteReader();
                    if (lRdr.HasRows)
                    {
                        while (lRdr.Read())
                        {
                            StudentReport lStudent = new StudentReport(lRdr);
                            lStudent.RefObj = new TinyStudent(lRdr);
                            lStudentReport.Add(lStudent);
                        }
                    }
                }
                catch (Exception exp)
                {
                    iErr = exp;
                }
                finally
                {
                    if (lRdr != null)
                    {
                        lRdr.Close();
                        lRdr.Dispose();
                    }

                    if (lDbCmd != null)
                    {
                        lDbCmd.Dispose();
                    }

                    if (lDbCon != null)
                    {
                        lDbCon.Close();
                        lDbCon.Dispose();
                    }
                }
            }

            return lStudentReport;
        }
        /// <summary>
        /// No array overload exists for this call. Remote clients send a short tag through
        /// VSocketRef carrying the id and the numeric status, and success means neither error
        /// reference was set. Locally, cLUTUpdateStatus runs, and success means only that no
        /// exception occurred; the number of rows changed is not checked.
        /// </summary>
        public static bool ConnectItemUpdateStatus(int iConnectItemId, int iUserId, StatusType iNewStatus, out Exception err)
        {
            err = null;
            bool lIsSuccessful = false;

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                SocketException exp = null;
                // For id 42 and a status whose number is 1, the attribute becomes o='42,1'; the
                // status travels as its short number.
                string lTag = "<r C='cc.us' o='" + iConnectItemId + "," + ((short)iNewStatus) + "' />";
                VSocketRef.SocketSend(lTag, ref err, ref exp);
                lIsSuccessful = ((exp == null) && (err == null)) ? true : false;
            }
            else
            {
                SqlConnection lDbCon = ConnectionManager.SqlConnect();
                SqlCommand lDbCmd = new SqlCommand("cLUTUpdateStatus", lDbCon);
                lDbCmd.CommandType = CommandType.StoredProcedure;
                lDbCmd.Parameters.Add("@id", SqlDbType.Int);
                // This is the application user performing the change, which the procedure receives
                // alongside the new status.
                lDbCmd.Parameters.Add("@user_id", SqlDbType.Int);//App User
                lDbCmd.Parameters.Add("@status", SqlDbType.Int);
                lDbCmd.Parameters["@id"].Value = iConnectItemId;
                lDbCmd.Parameters["@user_id"].Value = iUserId;
                lDbCmd.Parameters["@status"].Value = (int)iNewStatus;

                try
                {
                    lDbCmd.ExecuteNonQuery();
                    lIsSuccessful = true;
                }
                catch (Exception exp)
                {
                    err = exp;
                }
                finally
                {
                    if (lDbCmd != null)
                    {
                        lDbCmd.Dispose();
                    }

                    if (lDbCon != null)
                    {
                        lDbCon.Close();
                        lDbCon.Dispose();
                    }
                }
            }

            return lIsSuccessful;
        }
        /// <summary>
        /// Packed as [id, user]; the array overload returns true only when the update ran without
        /// an exception.
        /// </summary>
        public static bool ConnectItemUpdateUserId(int iConnectItemId, int iUserId, out Exception iErr)
        {
            return ConnectItemUpdateUserId(new object[]{iConnectItemId, iUserId}, out iErr);
        }

        /// <summary>
        /// Sets the owner user_id of one row. Remote clients post the array and read back a bool; a
        /// blank answer leaves false. A local update that matches no row still returns true.
        /// </summary>
        public static bool ConnectItemUpdateUserId(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            bool lIsSuccessful = false;

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string lResult = Newtonsoft.Json.JsonConvert.SerializeObject(iArgs);
                lResult = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("ConnectItemUpdateUserId"), lResult, MethodType.Post, out iErr);

                if (iErr == null && !string.IsNullOrWhiteSpace(lResult))
                {
                    lIsSuccessful = Newtonsoft.Json.JsonConvert.DeserializeObject<bool>(lResult);
                }
            }
            else
            {
                int lConnectItemId = Convert.ToInt32(iArgs[0]);
                int lUserId = Convert.ToInt32(iArgs[1]);

                SqlConnection lDbCon = ConnectionManager.SqlConnect();
                // Both values come from Convert.ToInt32, so only numbers are placed in the
                // statement.
                SqlCommand lDbCmd = new SqlCommand("UPDATE cLUT SET user_id = " + lUserId + " WHERE id = " + lConnectItemId, lDbCon);
                lDbCmd.CommandType = CommandType.Text;

                try
                {
                    lDbCmd.ExecuteNonQuery();
                    lIsSuccessful = true;
                }
                catch (Exception exp)
                {
                    iErr = exp;
                }
                finally
                {
                    if (lDbCmd != null)
                    {
                        lDbCmd.Dispose();
                    }

                    if (lDbCon != null)
                    {
                        lDbCon.Close();
                        lDbCon.Dispose();
                    }
                }
            }

            return lIsSuccessful;
        }
        /// <summary>
        /// Packed as [id, org]; it follows the same pattern as ConnectItemUpdateUserId but changes
        /// the row's org_id.
        /// </summary>
        public static bool ConnectItemUpdateOrgTer(int iConnectItemId, int iOrgId, out Exception iErr)
        {
            return ConnectItemUpdateOrgTer(new object[]{iConnectItemId, iOrgId}, out iErr);
        }

        /// <summary>
        /// Moves one row to another organisation by setting org_id. Success means only that no
        /// exception was raised, whether or not a row matched the id.
        /// </summary>
        public static bool ConnectItemUpdateOrgTer(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            bool lIsSuccessful = false;

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string lResult = Newtonsoft.Json.JsonConvert.SerializeObject(iArgs);
                lResult = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("ConnectItemUpdateOrgTer"), lResult, MethodType.Post, out iErr);

                if (iErr == null && !string.IsNullOrWhiteSpace(lResult))
                {
                    lIsSuccessful = Newtonsoft.Json.JsonConvert.DeserializeObject<bool>(lResult);
                }
            }
            else
            {
                int lConnectItemId = Convert.ToInt32(iArgs[0]);
                int lOrgId = Convert.ToInt32(iArgs[1]);

                SqlConnection lDbCon = ConnectionManager.SqlConnect();
                SqlCommand lDbCmd = new SqlCommand("UPDATE cLUT SET org_id = " + lOrgId + " WHERE id = " + lConnectItemId, lDbCon);
                lDbCmd.CommandType = CommandType.Text;

                try
                {
                    lDbCmd.ExecuteNonQuery();
                    lIsSuccessful = true;
                }
                catch (Exception exp)
                {
                    iErr = exp;
                }
                finally
                {
                    if (lDbCmd != null)
                    {
                        lDbCmd.Dispose();
                    }

                    if (lDbCon != null)
                    {
                        lDbCon.Close();
                        lDbCon.Dispose();
                    }
                }
            }

            return lIsSuccessful;
        }
        /// <summary>
        /// A shortcut into ConnectItemGet with the BReferor type and the status as number text, and
        /// office, user and language set to -1. Because returnItem is true and BReferor has no
        /// loader, every row gets the Active placeholder RefObj and none are dropped.
        /// </summary>
        public static List<ConnectItem> ReferralsGetDetail(int iOrgId, int iClientId, StatusType iStatus, out Exception ioErr)
        {
            return ConnectItemGet(iOrgId, -1, -1, iClientId, ((short)ConnectItemTypes.BReferor).ToString(), ((short)iStatus).ToString(), -1, true, out ioErr);
        }
        /// <summary>
        /// Always queries the database directly, even on a networked client. It returns null, not
        /// an empty dictionary, when there are no rows or the query fails early. Each value array
        /// holds cnt, cnt1, cnt2 and cnt3 in that order.
        /// </summary>
        public static Dictionary<Client, int[]> ReferralsGetReferrers(int iOrgId, int iOffId, int iHowmany, out Exception ioErr)
        {
            ioErr = null;
            Dictionary<Client, int[]> retval = null;
            SqlConnection lDbCon = ConnectionManager.SqlConnect();//cLUTGetRefs
            SqlCommand lDbCmd = new SqlCommand("cLUTGetRefs", lDbCon);
            lDbCmd.CommandType = CommandType.StoredProcedure;
            SqlDataReader lRdr = null;
            lDbCmd.Parameters.Add("@org_id", SqlDbType.Int);
            lDbCmd.Parameters.Add("@off_id", SqlDbType.Int);
            lDbCmd.Parameters.Add("@how_many", SqlDbType.Int);

            lDbCmd.Parameters["@org_id"].Value = iOrgId;
            lDbCmd.Parameters["@off_id"].Value = iOffId;
            lDbCmd.Parameters["@how_many"].Value = iHowmany;

            try
            {
                lRdr = lDbCmd.ExecuteReader();
                if (lRdr.HasRows)
                {
                    retval = new Dictionary<Client, int[]>();
                    while (lRdr.Read())
                    {
                        int lClientId = Convert.ToInt32(lRdr["client_id"]);
                        int lCnt = Convert.ToInt32(lRdr["cnt"]);
                        int lCnt1 = Convert.ToInt32(lRdr["cnt1"]);
                        int lCnt2 = Convert.ToInt32(lRdr["cnt2"]);
                        int lCnt3 = Convert.ToInt32(lRdr["cnt3"]);
                        // Rows with a client id below 1 or a zero or negative first count are
                        // skipped before any client lookup happens.
                        if (lClientId < 1 || lCnt < 1) continue;

                        // Each remaining row triggers its own client lookup; when one reports an
                        // error the row is skipped, and ioErr keeps that lookup's result until a
                        // later lookup overwrites it.
                        Client lClient = ClientDAO.GetClient(lClientId, iOrgId, false, false, false, false, -1, out ioErr);
                        if (ioErr != null) continue;

                        int[] lCounts = { lCnt, lCnt1, lCnt2, lCnt3 };
                        // The Client object returned by the lookup is the key; a key that the
                        // dictionary considers already present makes Add throw, which ends the
                        // loop through the catch.
                        retval.Add(lClient, lCounts);
                    }
                }
            }
            catch (Exception exp)
            {
                ioErr = exp;
            }
            finally
            {
                if (lRdr != null)
                {
                    lRdr.Close();
                    lRdr.Dispose();
                }

                if (lDbCmd != null)
                {
                    lDbCmd.Dispose();
                }

                if (lDbCon != null)
                {
                    lDbCon.Close();
                    lDbCon.Dispose();
                }
            }

            return retval;
        }
        /// <summary>
        /// Packed as [org, off, user]; the result is a flat list of counts.
        /// </summary>
        public static List<int> ConnectNumClientsGet(int iOrgId, int iOffId, int iUserId, out Exception iErr)
        {
            return ConnectNumClientsGet(new object[]{iOrgId, iOffId, iUserId}, out iErr);
        }

        /// <summary>
        /// Each result row adds six numbers, c1 to c6 in order, so one row gives indexes 0 to 5 and
        /// a second row continues at 6. No rows leaves the list empty.
        /// </summary>
        public static List<int> ConnectNumClientsGet(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            List<int> lList = new List<int>();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string lResult = Newtonsoft.Json.JsonConvert.SerializeObject(iArgs);
                lResult = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("ConnectNumClientsGet"), lResult, MethodType.Get, out iErr);

                if (iErr == null && !string.IsNullOrWhiteSpace(lResult))
                {
                    lList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<int>>(lResult);
                }
            }
            else
            {
                int lOrgId = Convert.ToInt32(iArgs[0]);
                int lOffId = Convert.ToInt32(iArgs[1]);
                int lUserId = Convert.ToInt32(iArgs[2]);

                SqlConnection lDbCon = ConnectionManager.SqlConnect();
                SqlCommand lDbCmd = new SqlCommand("ConnectNumClientsGet", lDbCon);
                lDbCmd.CommandType = CommandType.StoredProcedure;
                SqlDataReader lRdr = null;
                lDbCmd.Parameters.Add("@org_id", SqlDbType.Int);
                lDbCmd.Parameters.Add("@off_id", SqlDbType.Int);
                lDbCmd.Parameters.Add("@user_id", SqlDbType.Int);

                lDbCmd.Parameters["@org_id"].Value = lOrgId;
                lDbCmd.Parameters["@off_id"].Value = lOffId;
                lDbCmd.Parameters["@user_id"].Value = lUserId;

                try
                {
                    lRdr = lDbCmd.ExecuteReader();
                    if (lRdr.HasRows)
                    {
                        while (lRdr.Read())
                        {
                            lList.Add(Convert.ToInt32(lRdr["c1"]));
                            lList.Add(Convert.ToInt32(lRdr["c2"]));
                            lList.Add(Convert.ToInt32(lRdr["c3"]));
                            lList.Add(Convert.ToInt32(lRdr["c4"]));
                            lList.Add(Convert.ToInt32(lRdr["c5"]));
                            lList.Add(Convert.ToInt32(lRdr["c6"]));
                        }
                    }
                }
                catch (Exception exp)
                {
                    iErr = exp;
                }
                finally
                {
                    if (lRdr != null)
                    {
                        lRdr.Close();
                        lRdr.Dispose();
                    }

                    if (lDbCmd != null)
                    {
                        lDbCmd.Dispose();
                    }

                    if (lDbCon != null)
                    {
                        lDbCon.Close();
                        lDbCon.Dispose();
                    }
                }
            }

            return lList;
        }
        /// <summary>
        /// Packed as [org, off, user, lastDays]; the day count is passed to the procedure
        /// unchanged.
        /// </summary>
        public static List<IntString> ConnectClientsGet(int iOrgId, int iOffId, int iUserId, int iLastDays, out Exception iErr)
        {
            return ConnectClientsGet(new object[]{iOrgId, iOffId, iUserId, iLastDays}, out iErr);
        }

        /// <summary>
        /// Returns one IntString per row, built from the client id, the connect type number and the
        /// client name.
        /// </summary>
        public static List<IntString> ConnectClientsGet(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            List<IntString> lConnectClientsGet = new List<IntString>();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string lResult = Newtonsoft.Json.JsonConvert.SerializeObject(iArgs);
                lResult = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("ConnectClientsGet"), lResult, MethodType.Get, out iErr);

                if (iErr == null && !string.IsNullOrWhiteSpace(lResult))
                {
                    lConnectClientsGet = Newtonsoft.Json.JsonConvert.DeserializeObject<List<IntString>>(lResult);
                }
            }
            else
            {
                int lOrgId = Convert.ToInt32(iArgs[0]);
                int lOffId = Convert.ToInt32(iArgs[1]);
                int lUserId = Convert.ToInt32(iArgs[2]);
                int lLastDays = Convert.ToInt32(iArgs[3]);

                SqlConnection lDbCon = ConnectionManager.SqlConnect();
                SqlCommand lDbCmd = new SqlCommand("ConnectClientsGet", lDbCon);
                lDbCmd.CommandType = CommandType.StoredProcedure;
                SqlDataReader lRdr = null;

                lDbCmd.Parameters.Add("@org_id", SqlDbType.Int);
                lDbCmd.Parameters.Add("@off_id", SqlDbType.Int);
                lDbCmd.Parameters.Add("@user_id", SqlDbType.Int);
                lDbCmd.Parameters.Add("@last", SqlDbType.Int);
                lDbCmd.Parameters.Add("@ramz", SqlDbType.NVarChar);

                lDbCmd.Parameters["@org_id"].Value = lOrgId;
                lDbCmd.Parameters["@off_id"].Value = lOffId;
                lDbCmd.Parameters["@user_id"].Value = lUserId;
                lDbCmd.Parameters["@last"].Value = lLastDays;
                // The value comes from Ramz.spRamz and is passed to the procedure with nothing
                // else done to it.
                lDbCmd.Parameters["@ramz"].Value = Ramz.spRamz;

                try
                {
                    lRdr = lDbCmd.ExecuteReader();
                    if (lRdr.HasRows)
                    {
                        while (lRdr.Read())
                        {
                            // The connect type is read as a plain int and stored in the IntString,
                            // not as a ConnectItemTypes value.
                            lConnectClientsGet.Add(new IntString(Convert.ToInt32(lRdr["client_id"]), Convert.ToInt32(lRdr["connect_typ"]), lRdr["client_name"].ToString()));
                        }
                    }
                }
                catch (Exception exp)
                {
                    iErr = exp;
                }
                finally
                {
                    if (lRdr != null)
                    {
                        lRdr.Close();
                        lRdr.Dispose();
                    }

                    if (lDbCmd != null)
                    {
                        lDbCmd.Dispose();
                    }

                    if (lDbCon != null)
                    {
                        lDbCon.Close();
                        lDbCon.Dispose();
                    }
                }
            }

            return lConnectClientsGet;
        }
        /// <summary>
        /// Packed as [org, off, type, val, val2, val3, val4]; a blank value means no filter on that
        /// column.
        /// </summary>
        public static List<ConnectItem> SeachConnectValues(int iOrgId, int iOffId, ConnectItemTypes iConnectType, string iValue, string iValue2, string iValue3, string iValue4, out Exception iErr)
        {
            return SeachConnectValues(new object[] { iOrgId, iOffId, iConnectType, iValue, iValue2, iValue3, iValue4 }, out iErr);
        }

        /// <summary>
        /// Builds a SELECT on cLUT in which org_id is always required. office and type are added
        /// only when they are not -1, and each value column only when its text is not blank, so an
        /// empty or whitespace-only value can never be searched for. Rows are returned as plain
        /// ConnectItems.
        /// </summary>
        public static List<ConnectItem> SeachConnectValues(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            List<ConnectItem> lConnectItems = new List<ConnectItem>();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string lResult = Newtonsoft.Json.JsonConvert.SerializeObject(iArgs);
                lResult = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("SeachConnectValues"), lResult, MethodType.Get, out iErr);

                if (iErr == null && !string.IsNullOrWhiteSpace(lResult))
                {
                    lConnectItems = Newtonsoft.Json.JsonConvert.DeserializeObject<List<ConnectItem>>(lResult);
                }
            }
            else
            {
                int lOrgId = Convert.ToInt32(iArgs[0]);
                int lOffId = Convert.ToInt32(iArgs[1]);
                ConnectItemTypes lConnectType = (ConnectItemTypes)Convert.ToInt16(iArgs[2]);
                string lValue = Convert.ToString(iArgs[3]);
                string lValue2 = Convert.ToString(iArgs[4]);
                string lValue3 = Convert.ToString(iArgs[5]);
                string lValue4 = Convert.ToString(iArgs[6]);

                SqlConnection lDbCon = ConnectionManager.SqlConnect();
                // For org 3, office -1, type -1, value "abc" and the others blank, the text
                // becomes "SELECT * FROM cLUT WHERE org_id = 3 AND val = @val"; the numeric parts
                // are written into the text, and the text values are bound as parameters.
                SqlCommand lDbCmd = new SqlCommand("SELECT * FROM cLUT WHERE org_id = " + lOrgId
                                  + ((lOffId > -1) ? (" AND off_id = " + lOffId) : "")
                                  + (((int)lConnectType != -1) ? (" AND typ = " + ((int)lConnectType).ToString()) : "")
                                  + ((string.IsNullOrWhiteSpace(lValue)) ? "" : " AND val = @val")
                                  + ((string.IsNullOrWhiteSpace(lValue2)) ? "" : " AND val2 = @val2")
                                  + ((string.IsNullOrWhiteSpace(lValue3)) ? "" : " AND val3 = @val3")
                                  + ((string.IsNullOrWhiteSpace(lValue4)) ? "" : " AND val4 = @val4"), lDbCon);
                lDbCmd.CommandType = CommandType.Text;
                // Each parameter is added under the same blank test that added its placeholder, so
                // the placeholders in the SQL and the bound parameters always match.
                if (!string.IsNullOrWhiteSpace(lValue)) lDbCmd.Parameters.Add("@val", SqlDbType.NVarChar).Value = lValue;
                if (!string.IsNullOrWhiteSpace(lValue2)) lDbCmd.Parameters.Add("@val2", SqlDbType.NVarChar).Value = lValue2;
                if (!string.IsNullOrWhiteSpace(lValue3)) lDbCmd.Parameters.Add("@val3", SqlDbType.NVarChar).Value = lValue3;
                if (!string.IsNullOrWhiteSpace(lValue4)) lDbCmd.Parameters.Add("@val4", SqlDbType.NVarChar).Value = lValue4;
                SqlDataReader lRdr = null;

                try
                {
                    lRdr = lDbCmd.ExecuteReader();
                    if (lRdr.HasRows)
                    {
                        while (lRdr.Read())
                        {
                            lConnectItems.Add(new ConnectItem(lRdr));
                        }
                    }
                }
                catch (Exception exp)
                {
                    iErr = exp;
                }
                finally
                {
                    if (lRdr != null)
                    {
                        lRdr.Close();
                        lRdr.Dispose();
                    }

                    if (lDbCmd != null)
                    {
                        lDbCmd.Dispose();
                    }

                    if (lDbCon != null)
                    {
                        lDbCon.Close();
                        lDbCon.Dispose();
                    }
                }
            }

            return lConnectItems;
        }
        /// <summary>
        /// The expiry date is sent as Ticks; the other arguments follow the SeachConnectValues
        /// pattern.
        /// </summary>
        public static List<ConnectItem> SeachForExpiredData(int iOrgId, int iOffId, ConnectItemTypes iConnectType, DateTime iExpiryDate, out Exception iErr)
        {
            return SeachForExpiredData(new object[] { iOrgId, iOffId, iConnectType, iExpiryDate.Ticks}, out iErr);
        }

        /// <summary>
        /// Returns cLUT rows of one organisation, optionally one office and type, whose tVal2 is
        /// earlier than the given date; the comparison is strict, so a row equal to the date is not
        /// included.
        /// </summary>
        public static List<ConnectItem> SeachForExpiredData(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            List<ConnectItem> lConnectItems = new List<ConnectItem>();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string lResult = Newtonsoft.Json.JsonConvert.SerializeObject(iArgs);
                lResult = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("SeachForExpiredData"), lResult, MethodType.Get, out iErr);

                if (iErr == null && !string.IsNullOrWhiteSpace(lResult))
                {
                    lConnectItems = Newtonsoft.Json.JsonConvert.DeserializeObject<List<ConnectItem>>(lResult);
                }
            }
            else
            {
                int lOrgId = Convert.ToInt32(iArgs[0]);
                int lOffId = Convert.ToInt32(iArgs[1]);
                ConnectItemTypes lConnectType = (ConnectItemTypes)Convert.ToInt16(iArgs[2]);
                DateTime lExpiryDate = new DateTime(Convert.ToInt64(iArgs[3]));

                SqlConnection lDbCon = ConnectionManager.SqlConnect();
                // A row with a NULL tVal2 does not pass the less-than test in SQL, so such rows
                // are never returned.
                SqlCommand lDbCmd = new SqlCommand("SELECT * FROM cLUT WHERE org_id = " + lOrgId
                                  + ((lOffId > -1) ? (" AND off_id = " + lOffId) : "")
                                  + (((int)lConnectType != -1) ? (" AND typ = " + ((int)lConnectType).ToString()) : "")
                                  + " AND tVal2 < @expiry", lDbCon);
                lDbCmd.CommandType = CommandType.Text;
                // The expiry is bound as a DateTime parameter rather than written into the text,
                // so its format does not depend on the server's date settings.
                lDbCmd.Parameters.Add("@expiry", SqlDbType.DateTime).Value = lExpiryDate;
                SqlDataReader lRdr = null;

                try
                {
                    lRdr = lDbCmd.ExecuteReader();
                    if (lRdr.HasRows)
                    {
                        while (lRdr.Read())
                        {
                            lConnectItems.Add(new ConnectItem(lRdr));
                        }
                    }
                }
                catch (Exception exp)
                {
                    iErr = exp;
                }
                finally
                {
                    if (lRdr != null)
                    {
                        lRdr.Close();
                        lRdr.Dispose();
                    }

                    if (lDbCmd != null)
                    {
                        lDbCmd.Dispose();
                    }

                    if (lDbCon != null)
                    {
                        lDbCon.Close();
                        lDbCon.Dispose();
                    }
                }
            }

            return lConnectItems;
        }
    }
}
