/*
 * Reads and writes service codes, service code groups, pricing groups, service code lookup entries
 * and cost overrides, either through a remote server or directly against SQL Server. Each method
 * first checks whether the process is a network client, using either the AppSettings
 * IsNetwork/IsServer pair or Utils.IsRemoting. If it is, the method sends the request as an XML
 * command over VSocketRef or as JSON through GenericWebApi and rebuilds the result from the reply.
 * Otherwise it runs a stored procedure or a text query on a connection from ConnectionManager.
 * Failures come back through an out Exception and a default result rather than being thrown, and
 * several readers call other methods here to fill nested data.
 */
using System;
using System.Data.SqlClient;
using BLUE.Global.Abstract;
using static BLUE.Global.DAO.VSocket;
using BLUE.Global.DAO;
using System.Net.Sockets;
using BLUE.Global.Tools;
using BLUE.Abstract.Financial;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Xml;
using BLUE.Global.Tools;

namespace BLUE.DB.Financial
{
    /// <summary>
    /// Has only static methods and no fields, so calls share no state. Each local call asks
    /// ConnectionManager for a connection and closes and disposes that connection, its command and
    /// any reader in a finally block before returning.
    /// </summary>
    public class ServiceCodeDAO
    {
        /// <summary>
        /// Inserts or updates one service code and returns it with its two keys filled in. Callers
        /// should use the returned instance, because on the remote path it is a new object parsed
        /// from the server reply, not the one passed in. On failure err is set and the input comes
        /// back without new keys.
        /// </summary>
        public static ServiceCode ServiceCodeSave(ServiceCode iServiceCode, out Exception err)
        {
            err = null;

            // A networked client sends the work to the server. A server, or a stand-alone install,
            // takes the else branch and writes to the database itself.
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                SocketException exNetwork = null;

                // The whole object travels as XML inside an r element whose C attribute names the
                // server command. The o attribute is empty because the XML body carries all the
                // data.
                string senStr = "<r C='sc.s' o=''>" + iServiceCode.ToXmlString() + "</r>";
                string retStr = VSocketRef.SocketSend(senStr, out err, out exNetwork); // call Socket service

                // The object is replaced only when both the socket error and the general error are
                // null. After any failure the caller gets its own object back unchanged, together
                // with the error.
                if (exNetwork == null && err == null)
                {
                    iServiceCode = new ServiceCode(retStr, XmlStringTypes.FromNetwork);
                }
            }
            else
            {
                // The connection is requested and the parameters are bound outside the try block.
                // A failure here, such as a null iServiceCode, throws to the caller instead of
                // being stored in err.
                SqlConnection sqlConn = ConnectionManager.SqlConnect();
                SqlCommand sqlComm = null;

                // All 27 input fields are declared first with explicit SQL types and filled in
                // afterwards by name. Adding a field means adding both a declaration and an
                // assignment, or the procedure receives no value for it.
                sqlComm = new SqlCommand("ServiceCodeSave_160218", sqlConn);
                sqlComm.CommandType = System.Data.CommandType.StoredProcedure;

                sqlComm.Parameters.Add("@code", System.Data.SqlDbType.NVarChar);
                sqlComm.Parameters.Add("@cpCode", System.Data.SqlDbType.NVarChar);
                sqlComm.Parameters.Add("@name", System.Data.SqlDbType.NVarChar);
                sqlComm.Parameters.Add("@dsc", System.Data.SqlDbType.NVarChar);
                sqlComm.Parameters.Add("@mainGrp_id", System.Data.SqlDbType.Int);
                sqlComm.Parameters.Add("@grp_id", System.Data.SqlDbType.Int);
                sqlComm.Parameters.Add("@subGrp_id", System.Data.SqlDbType.Int);
                sqlComm.Parameters.Add("@tooth", System.Data.SqlDbType.Int);
                sqlComm.Parameters.Add("@teeth_typ", System.Data.SqlDbType.Int);
                sqlComm.Parameters.Add("@arch", System.Data.SqlDbType.Int);
                sqlComm.Parameters.Add("@dentition", System.Data.SqlDbType.Int);
                sqlComm.Parameters.Add("@material", System.Data.SqlDbType.Int);
                sqlComm.Parameters.Add("@condition", System.Data.SqlDbType.Int);
                sqlComm.Parameters.Add("@numSurfaces", System.Data.SqlDbType.Int);
                sqlComm.Parameters.Add("@status", System.Data.SqlDbType.Int);
                sqlComm.Parameters.Add("@isLab", System.Data.SqlDbType.Bit);
                sqlComm.Parameters.Add("@isExp", System.Data.SqlDbType.Bit);
                sqlComm.Parameters.Add("@eduTerm_id", System.Data.SqlDbType.Int);
                sqlComm.Parameters.Add("@pricingGrp_id", System.Data.SqlDbType.Int);
                sqlComm.Parameters.Add("@price_from", System.Data.SqlDbType.Money);
                sqlComm.Parameters.Add("@price_to", System.Data.SqlDbType.Money);
                sqlComm.Parameters.Add("@lab_fee", System.Data.SqlDbType.Money);
                sqlComm.Parameters.Add("@mat_fee", System.Data.SqlDbType.Money);
                sqlComm.Parameters.Add("@nature", System.Data.SqlDbType.Int);
                sqlComm.Parameters.Add("@org_id", System.Data.SqlDbType.Int);
                sqlComm.Parameters.Add("@user_id", System.Data.SqlDbType.Int);
                sqlComm.Parameters.Add("@vta", System.Data.SqlDbType.Bit);

                // A null string property leaves Value as null. SqlClient then does not send the
                // parameter at all, so the procedure's own default applies rather than SQL NULL.
                sqlComm.Parameters["@code"].Value = iServiceCode.Code;
                sqlComm.Parameters["@cpCode"].Value = iServiceCode.CPCode;
                sqlComm.Parameters["@name"].Value = iServiceCode.Name;
                sqlComm.Parameters["@dsc"].Value = iServiceCode.Description;
                sqlComm.Parameters["@mainGrp_id"].Value = iServiceCode.ServiceCodeMainGroupId;
                sqlComm.Parameters["@grp_id"].Value = iServiceCode.ServiceCodeGroupId;
                sqlComm.Parameters["@subGrp_id"].Value = iServiceCode.ServiceCodeSubGroupId;
                sqlComm.Parameters["@tooth"].Value = iServiceCode.Tooth;
                sqlComm.Parameters["@teeth_typ"].Value = iServiceCode.ToothCat;
                sqlComm.Parameters["@arch"].Value = iServiceCode.ArchType;
                sqlComm.Parameters["@dentition"].Value = iServiceCode.DentType;
                sqlComm.Parameters["@material"].Value = iServiceCode.Material;
                sqlComm.Parameters["@condition"].Value = iServiceCode.ConditionType;
                sqlComm.Parameters["@numSurfaces"].Value = iServiceCode.NumOfSurfaces;
                sqlComm.Parameters["@status"].Value = iServiceCode.Status;
                // The three bool flags are sent as 1 or 0 to match their Bit parameters. For
                // example, VisibleToAll true becomes @vta = 1, which ServiceCodesGet then uses to
                // show the code to every user in the organization.
                sqlComm.Parameters["@isLab"].Value = iServiceCode.HasLabFee ? 1 : 0;
                sqlComm.Parameters["@isExp"].Value = iServiceCode.HasExpenses ? 1 : 0;
                sqlComm.Parameters["@eduTerm_id"].Value = iServiceCode.EducationTermId;
                sqlComm.Parameters["@pricingGrp_id"].Value = iServiceCode.ServiceCodePricingGroupId;
                sqlComm.Parameters["@price_from"].Value = iServiceCode.PriceFrom;
                sqlComm.Parameters["@price_to"].Value = iServiceCode.PriceTo;
                sqlComm.Parameters["@lab_fee"].Value = iServiceCode.LabFee;
                sqlComm.Parameters["@mat_fee"].Value = iServiceCode.MaterialFee;
                sqlComm.Parameters["@nature"].Value = iServiceCode.TreatmentNature;
                sqlComm.Parameters["@org_id"].Value = iServiceCode.OrgId;
                sqlComm.Parameters["@user_id"].Value = iServiceCode.UserId;
                sqlComm.Parameters["@vta"].Value = iServiceCode.VisibleToAll ? 1 : 0;

                // Id travels in and out as @scp_id, so the procedure receives the current key and
                // can hand back a different one. This object's Id is the key that
                // ServiceCodeGetById selects as b.id AS scp_id from the pricing table.
                sqlComm.Parameters.Add("@scp_id", System.Data.SqlDbType.Int);
                sqlComm.Parameters["@scp_id"].Direction = System.Data.ParameterDirection.InputOutput;
                sqlComm.Parameters["@scp_id"].Value = iServiceCode.Id;

                // ServiceCodeId is the second in/out key, for the code row itself.
                // ServiceCodeLUTSave stores this value, not Id, as the lookup entry's service code
                // reference.
                sqlComm.Parameters.Add("@sc_id", System.Data.SqlDbType.Int);
                sqlComm.Parameters["@sc_id"].Direction = System.Data.ParameterDirection.InputOutput;
                sqlComm.Parameters["@sc_id"].Value = iServiceCode.ServiceCodeId;

                try
                {
                    sqlComm.ExecuteNonQuery();

                    // Both keys are read back only after ExecuteNonQuery returns. If the procedure
                    // throws, the keys keep their input values and err holds the exception.
                    iServiceCode.Id = Convert.ToInt32(sqlComm.Parameters["@scp_id"].Value);
                    iServiceCode.ServiceCodeId = Convert.ToInt32(sqlComm.Parameters["@sc_id"].Value);
                }
                catch (Exception ex)
                {
                    // Every database exception is caught and passed back through err, so callers
                    // must check err rather than wrap the call in a try.
                    err = ex;
                }
                finally
                {
                    // Each null check guards a local that could still be null if construction
                    // failed. The command is disposed before the connection is closed and
                    // disposed.
                    if (sqlComm != null)
                    {
                        sqlComm.Dispose();
                    }

                    if (sqlConn != null)
                    {
                        sqlConn.Close();
                        sqlConn.Dispose();
                    }
                }
            }

            // Returns whichever instance the branch produced: the parsed reply on the remote path,
            // or the input with its keys updated on the local path.
            return iServiceCode;
        }

        /// <summary>
        /// Packs the typed arguments into the object array form, so the remote and local paths
        /// share a single argument layout: code id, pricing group id, sub pricing group id.
        /// </summary>
        public static ServiceCode ServiceCodeGetById(int iServiceCodeId, int iPricingGroupId, int iSubPricingGroupId, out Exception err)
        {
            return ServiceCodeGetById(new object[] { iServiceCodeId, iPricingGroupId, iSubPricingGroupId }, out err);
        }

        /// <summary>
        /// Reads one service code, optionally with its price in a pricing group. It returns a fresh
        /// empty ServiceCode when nothing matches or on error, so a missing code never comes back
        /// as null. The LUT readers call the typed overload with -1, -1 to load a code without
        /// prices.
        /// </summary>
        public static ServiceCode ServiceCodeGetById(object[] iArgs, out Exception err)
        {
            err = null;

            ServiceCode sc = new ServiceCode();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                // On the client, the argument array is sent as JSON through the web API under this
                // method's name. The reply is deserialized as JSON, unlike the XML socket replies
                // used by the save methods.
                string myStr = JsonConvert.SerializeObject(iArgs);
                MethodCaller ioCaller = GenericWebApi.GetCaller("ServiceCodeGetById");
                myStr = GenericWebApi.SendWebApiRequest("DAO", ioCaller, myStr, MethodType.GET, out err);

                // A reply that is empty or only whitespace leaves the default empty ServiceCode in
                // place, with err still null.
                if (err == null && !string.IsNullOrWhiteSpace(myStr))
                {
                    sc = JsonConvert.DeserializeObject<ServiceCode>(myStr);
                }
            }
            else
            {
                // Convert.ToInt32 accepts any convertible element, such as a boxed long or a
                // numeric string, not only a boxed int. The positions must match the packing order
                // used by the typed overload.
                int iServiceCodeId = Convert.ToInt32(iArgs[0]);
                int iPricingGroupId = Convert.ToInt32(iArgs[1]);
                int iSubPricingGroupId = Convert.ToInt32(iArgs[2]);

                /* pricing group relevance */
                string query = "";

                // With a pricing group, only codes that have a pricing row in that group are
                // returned, because of the inner join. A sub pricing group of -1 accepts every
                // sub-group. Otherwise both the general row (sub-group 0) and the given sub-group
                // match, and ORDER BY ... DESC puts the specific one first. For example, with
                // sub-group 5 and rows for 0 and 5, the row for 5 is read.
                if (iPricingGroupId > 0)
                {
                    query = "SELECT a.*, b.*, b.id AS scp_id FROM ServiceCodes AS a "
                            + " INNER JOIN ServiceCodePricings AS b ON a.id = b.sc_id"
                            + " WHERE a.id = " + iServiceCodeId.ToString()
                            + " AND   b.pricingGrp_id = " + iPricingGroupId.ToString()
                            + " AND (-1 = " + iSubPricingGroupId.ToString() +" OR b.pricingSubGrp_id in (0, " + iSubPricingGroupId.ToString() + ")) ORDER By pricingSubGrp_id DESC";
                }
                else
                {
                    // Without a pricing group (0 or -1), no pricing row is joined. scp_id,
                    // pricingGrp_id, the two prices, the two fees and taxable are filled with 0,
                    // so the row still has those columns.
                    query = "SELECT a.*,  0 AS scp_id, 0 AS pricingGrp_id, 0 AS price_from, 0 AS price_to, 0 AS lab_fee, 0 AS mat_fee, 0 AS taxable "
                            + " FROM ServiceCodes AS a WHERE a.id = " + iServiceCodeId.ToString();
                }

                SqlConnection sqlConn = ConnectionManager.SqlConnect();
                SqlCommand sqlComm = new SqlCommand(query, sqlConn);
                sqlComm.CommandType = System.Data.CommandType.Text;

                SqlDataReader rd = null;
                try
                {
                    rd = sqlComm.ExecuteReader();
                    // Only the first row is read, so the ORDER BY in the priced query decides
                    // which sub-group price wins. Any further rows are ignored.
                    if (rd.HasRows)
                    {
                        rd.Read();
                        sc = new ServiceCode(rd);
                    }
                }
                catch (Exception exq)
                {
                    err = exq;
                }
                finally
                {
                    if (rd != null)
                    {
                        rd.Close();
                        rd.Dispose();
                    }

                    if (sqlComm != null)
                    {
                        sqlComm.Dispose();
                    }

                    if (sqlConn != null)
                    {
                        sqlConn.Close();
                        sqlConn.Dispose();
                    }
                }
            }

            // Remains the empty instance made at the start if no row matched, the reply was blank,
            // or an error occurred. Check err to tell a failure apart from a missing code.
            return sc;
        }

        /// <summary>
        /// Packs the arguments in the order org id, code, pricing group, sub pricing group. Both
        /// paths read them back in that order.
        /// </summary>
        public static ServiceCode ServiceCodeGetByCode(int iOrgId, string iCode, int iPricingGroupId, int iSubPricingGroupId, out Exception err)
        {
            return ServiceCodeGetByCode(new object[] { iOrgId, iCode, iPricingGroupId, iSubPricingGroupId }, out err);
        }

        /// <summary>
        /// Finds a service code by its code text within an organization. The matching and pricing
        /// rules live in the stored procedure, and only its first row is used.
        /// </summary>
        public static ServiceCode ServiceCodeGetByCode(object[] iArgs, out Exception err)
        {
            err = null;

            ServiceCode sc = new ServiceCode();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string myStr = JsonConvert.SerializeObject(iArgs);
                MethodCaller ioCaller = GenericWebApi.GetCaller("ServiceCodeGetByCode");
                myStr = GenericWebApi.SendWebApiRequest("DAO", ioCaller, myStr, MethodType.GET, out err);

                if (err == null && !string.IsNullOrWhiteSpace(myStr))
                {
                    sc = JsonConvert.DeserializeObject<ServiceCode>(myStr);
                }
            }
            else
            {
                // Convert.ToString turns a null code element into an empty string, so the
                // procedure receives an empty code rather than no parameter.
                int iOrgId = Convert.ToInt32(iArgs[0]);
                string iCode = Convert.ToString(iArgs[1]);
                int iPricingGroupId = Convert.ToInt32(iArgs[2]);
                int iSubPricingGroupId = Convert.ToInt32(iArgs[3]);

                SqlConnection sqlConn = ConnectionManager.SqlConnect();

                // Unlike ServiceCodeGetById, this lookup passes all four values as typed
                // parameters to a stored procedure, including the sub pricing group.
                SqlCommand sqlComm = new SqlCommand("ServiceCodesGetByCode_250620", sqlConn);
                sqlComm.CommandType = System.Data.CommandType.StoredProcedure;

                sqlComm.Parameters.Add("@code", System.Data.SqlDbType.NVarChar).Value = iCode;
                sqlComm.Parameters.Add("@pricingGrp_id", System.Data.SqlDbType.Int).Value = iPricingGroupId;
                sqlComm.Parameters.Add("@pricingSubGrp_id", System.Data.SqlDbType.Int).Value = iSubPricingGroupId;
                sqlComm.Parameters.Add("@org_id", System.Data.SqlDbType.Int).Value = iOrgId;

                SqlDataReader rd = null;
                try
                {
                    rd = sqlComm.ExecuteReader();
                    // A multi-row result is cut to its first row. The row order therefore has to
                    // come from the procedure.
                    if (rd.HasRows)
                    {
                        rd.Read();
                        sc = new ServiceCode(rd);
                    }
                }
                catch (Exception exq)
                {
                    err = exq;
                }
                finally
                {
                    if (rd != null)
                    {
                        rd.Close();
                        rd.Dispose();
                    }

                    if (sqlComm != null)
                    {
                        sqlComm.Dispose();
                    }

                    if (sqlConn != null)
                    {
                        sqlConn.Close();
                        sqlConn.Dispose();
                    }
                }
            }

            return sc;
        }

        /// <summary>
        /// Restricts the list to active codes by passing StatusType.Active to the fuller overload.
        /// </summary>
        public static List<ServiceCode> ServiceCodesGet(int iOrgId, int iUserId, string iFilter, int iPricingGroupId, int iMainGroupId, int iGroupId, int iSubGroupId, int iSubPricingGroupId, out Exception err)
        {
            return ServiceCodesGet(iOrgId, iUserId, iFilter, iPricingGroupId, iMainGroupId, iGroupId, iSubGroupId, StatusType.Active, iSubPricingGroupId, out err);
        }

        /// <summary>
        /// Packs nine arguments; the status sits at index 7 and the sub pricing group last, at
        /// index 8. The object array overload depends on exactly this layout.
        /// </summary>
        public static List<ServiceCode> ServiceCodesGet(int iOrgId, int iUserId, string iFilter, int iPricingGroupId, int iMainGroupId, int iGroupId, int iSubGroupId, StatusType iStatus, int iSubPricingGroupId, out Exception err)
        {
            return ServiceCodesGet(new object[] { iOrgId, iUserId, iFilter, iPricingGroupId, iMainGroupId, iGroupId, iSubGroupId, iStatus, iSubPricingGroupId }, out err);
        }

        /// <summary>
        /// Searches service codes by text, group hierarchy, status and visibility, optionally
        /// joined with their pricing rows. Returns an empty list when nothing matches, the reply is
        /// blank, or an error occurs.
        /// </summary>
        public static List<ServiceCode> ServiceCodesGet(object[] iArgs, out Exception err)
        {
            err = null;

            List<ServiceCode> sList = new List<ServiceCode>();

            // The whole nine-element array is sent as JSON. The server is expected to call back
            // into this overload with the same positions.
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string myStr = JsonConvert.SerializeObject(iArgs);
                MethodCaller ioCaller = GenericWebApi.GetCaller("ServiceCodesGet");
                myStr = GenericWebApi.SendWebApiRequest("DAO", ioCaller, myStr, MethodType.GET, out err);

                if (err == null && !string.IsNullOrWhiteSpace(myStr))
                {
                    sList = JsonConvert.DeserializeObject<List<ServiceCode>>(myStr);
                }
            }
            else
            {
                // Every filter except the text is an integer. In the SQL below, -1 disables the
                // group and sub-pricing filters, and a status whose short value is -1 disables the
                // status filter.
                int iOrgId = Convert.ToInt32(iArgs[0]);
                int iUserId = Convert.ToInt32(iArgs[1]);
                string iFilter = Convert.ToString(iArgs[2]);
                int iPricingGroupId = Convert.ToInt32(iArgs[3]);
                int iMainGroupId = Convert.ToInt32(iArgs[4]);
                int iGroupId = Convert.ToInt32(iArgs[5]);
                int iSubGroupId = Convert.ToInt32(iArgs[6]);
                // The status is converted through Int16 before the enum cast, so either a boxed
                // StatusType or a plain number in the array works.
                StatusType status = (StatusType)Convert.ToInt16(iArgs[7]);
                int iSubPricingGroupId = Convert.ToInt32(iArgs[8]);
                string query = "";

                // Each optional filter takes the form (-1 = X OR column = X), so passing -1 makes
                // the condition true for every row. The last clause shows shared codes (org_id 0)
                // to everyone. A code owned by the caller's org is shown when vta is 1 or when the
                // caller created it. For example, org 7, user 3 sees org-0 codes plus org-7 codes
                // that are shared or owned by user 3. A code priced for both sub-group 0 and the
                // requested sub-group appears twice, with the specific row first.
                if (iPricingGroupId > 0)
                {
                    query = "SELECT a.*, b.*, b.id AS scp_id FROM ServiceCodes AS a "
                            + " LEFT OUTER JOIN ServiceCodePricings AS b ON a.id = b.sc_id"
                            + " WHERE (a.code LIKE @iFilter OR a.name LIKE @iFilter2 OR a.dsc LIKE @iFilter2) "
                            + " AND (b.pricingGrp_id = " + iPricingGroupId.ToString() + ") "
                            + " AND (-1 = " + iMainGroupId.ToString() + " OR mainGrp_id = " + iMainGroupId.ToString() + ") "
                            + " AND (-1 = " + iGroupId.ToString() + " OR grp_id = " + iGroupId.ToString() + ") "
                            + " AND (-1 = " + iSubGroupId.ToString() + " OR subGrp_id = " + iSubGroupId.ToString() + ") "
                            + " AND (-1 = " + iSubPricingGroupId.ToString() + " OR b.pricingSubGrp_id in (0, " + iSubPricingGroupId.ToString() + ")) "
                            + " AND (-1 = " + ((short)status).ToString() + " OR status = " + ((short)status).ToString() + ") "
                            + " AND (a.org_id = 0 OR (a.org_id = " + iOrgId.ToString() + " AND (a.vta = 1 OR a.user_id = " + iUserId.ToString() + "))) ORDER By pricingSubGrp_id DESC";
                }
                else
                {
                    // Without a pricing group, the text filter matches only the start of the code,
                    // not the name or description. The same group, status and visibility rules
                    // apply.
                    query = "SELECT a.* FROM ServiceCodes AS a "
                        + " WHERE (a.code LIKE @iFilter) "
                        + " AND (-1 = " + iMainGroupId.ToString() + " OR mainGrp_id = " + iMainGroupId.ToString() + ") "
                        + " AND (-1 = " + iGroupId.ToString() + " OR grp_id = " + iGroupId.ToString() + ") "
                        + " AND (-1 = " + iSubGroupId.ToString() + " OR subGrp_id = " + iSubGroupId.ToString() + ") "
                        + " AND (-1 = " + ((short)status).ToString() + " OR status = " + ((short)status).ToString() + ") "
                        + " AND (a.org_id = 0 OR (a.org_id = " + iOrgId.ToString() + " AND (a.vta = 1 OR a.user_id = " + iUserId.ToString() + ")))";
                }

                SqlConnection sqlConn = ConnectionManager.SqlConnect();

                SqlCommand sqlComm = new SqlCommand(query, sqlConn);
                sqlComm.CommandType = System.Data.CommandType.Text;

                /* parameters */
                sqlComm.Parameters.Add(new SqlParameter("iFilter", iFilter + "%"));
                // Code matching uses a prefix pattern and name or description matching uses a
                // contains pattern. For example, a filter of "D01" gives "D01%" and "%D01%". A
                // null or empty filter becomes "%", which matches every non-null code.
                sqlComm.Parameters.Add(new SqlParameter("iFilter2", "%" + iFilter + "%"));

                SqlDataReader rd = null;
                try
                {
                    rd = sqlComm.ExecuteReader();
                    if (rd.HasRows)
                    {
                        // Every row becomes its own ServiceCode in reader order, so the ORDER BY
                        // sets the list order.
                        while (rd.Read())
                        {
                            ServiceCode sc = new ServiceCode(rd);
                            sList.Add(sc);
                        }
                    }
                }
                catch (Exception exq)
                {
                    err = exq;
                }
                finally
                {
                    if (rd != null)
                    {
                        rd.Close();
                        rd.Dispose();
                    }

                    if (sqlComm != null)
                    {
                        sqlComm.Dispose();
                    }

                    if (sqlConn != null)
                    {
                        sqlConn.Close();
                        sqlConn.Dispose();
                    }
                }
            }

            return sList;
        }

        /// <summary>
        /// Sets the status of one service code and reports whether it succeeded. The organization
        /// and user are passed along with the code id and the new status.
        /// </summary>
        public static bool ServiceCodeUpdateStatus(int iOrgId, int iUserId, Int32 iServiceCodeId, StatusType iNewStatus, out Exception ioErr)
        {
            bool ret = false;
            ioErr = null;

            // This method picks the remote path through Utils.IsRemoting instead of the
            // AppSettings pair that ServiceCodeSave uses.
            if (Utils.IsRemoting)
            {
                // The arguments travel as a comma-separated list in the o attribute, in the order
                // org, user, code id, status. The status is sent as its short value.
                string xmlStr = "<r C='sc.us' o='" + iOrgId.ToString() + "," + iUserId.ToString() + "," + iServiceCodeId.ToString() + "," + ((short)iNewStatus).ToString() + "' />";
                SocketException ioSckEx = null;
                string responseStr = VSocketRef.SocketSend(xmlStr, out ioErr, out ioSckEx);
                if (ioSckEx == null && ioErr == null)
                {
                    // Only a reply of exactly "1" counts as success. Any other text, including an
                    // empty reply, gives false.
                    ret = (responseStr == "1");
                }
            }
            else
            {
                SqlConnection sqlConn = ConnectionManager.SqlConnect();
                SqlCommand sqlComm = null;

                sqlComm = new SqlCommand("ServiceCodeUpdateStatus", sqlConn);
                sqlComm.CommandType = System.Data.CommandType.StoredProcedure;
                sqlComm.Parameters.Add("@serviceCode_id", System.Data.SqlDbType.Int);
                sqlComm.Parameters.Add("@org_id", System.Data.SqlDbType.Int);
                sqlComm.Parameters.Add("@user_id", System.Data.SqlDbType.NVarChar);
                sqlComm.Parameters.Add("@status", System.Data.SqlDbType.NVarChar);

                sqlComm.Parameters["@serviceCode_id"].Value = iServiceCodeId;
                sqlComm.Parameters["@org_id"].Value = iOrgId;
                sqlComm.Parameters["@user_id"].Value = iUserId;
                // The enum is sent as its int value.
                sqlComm.Parameters["@status"].Value = (int)iNewStatus;
                try
                {
                    sqlComm.ExecuteNonQuery();
                    // True means only that the procedure ran without throwing. Unlike the LUT and
                    // cost override status updates, the number of affected rows is not checked.
                    ret = true;
                }
                catch (Exception ex)
                {
                    ioErr = ex;
                }
                finally
                {
                    if (sqlComm != null)
                    {
                        sqlComm.Dispose();
                    }

                    if (sqlConn != null)
                    {
                        sqlConn.Close();
                        sqlConn.Dispose();
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Inserts or updates one service code group, which has a parent id, name, description and
        /// status. Returns the group with the key the procedure reports, or a newly parsed object
        /// from the server on the remote path.
        /// </summary>
        public static ServiceCodeGroup ServiceCodeGroupSave(ServiceCodeGroup iServiceCodeGroup, out Exception err)
        {
            err = null;

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                SocketException exNetwork = null;

                string senStr = "<r C='scg.s' o=''>" + iServiceCodeGroup.ToXmlString() + "</r>";
                string retStr = VSocketRef.SocketSend(senStr, out err, out exNetwork); // call Socket service

                if (exNetwork == null && err == null)
                {
                    iServiceCodeGroup = new ServiceCodeGroup(retStr, XmlStringTypes.FromNetwork);
                }
            }
            else
            {
                SqlConnection sqlConn = ConnectionManager.SqlConnect();
                SqlCommand sqlComm = null;

                sqlComm = new SqlCommand("ServiceCodeGroupSave", sqlConn);
                sqlComm.CommandType = System.Data.CommandType.StoredProcedure;
                sqlComm.Parameters.Add("@parent_id", System.Data.SqlDbType.Int);
                sqlComm.Parameters.Add("@name", System.Data.SqlDbType.NVarChar);
                sqlComm.Parameters.Add("@dsc", System.Data.SqlDbType.NVarChar);
                sqlComm.Parameters.Add("@status", System.Data.SqlDbType.Int);
                sqlComm.Parameters["@parent_id"].Value = iServiceCodeGroup.ParentId;
                sqlComm.Parameters["@name"].Value = iServiceCodeGroup.Name;
                sqlComm.Parameters["@dsc"].Value = iServiceCodeGroup.Description;
                sqlComm.Parameters["@status"].Value = iServiceCodeGroup.Status;

                // @id carries the current key in and the procedure's key out. The value is copied
                // back into Id only when execution succeeds.
                sqlComm.Parameters.Add("@id", System.Data.SqlDbType.Int);
                sqlComm.Parameters["@id"].Direction = System.Data.ParameterDirection.InputOutput;
                sqlComm.Parameters["@id"].Value = iServiceCodeGroup.Id;

                try
                {
                    sqlComm.ExecuteNonQuery();

                    iServiceCodeGroup.Id = Convert.ToInt32(sqlComm.Parameters["@id"].Value);
                }
                catch (Exception ex)
                {
                    err = ex;
                }
                finally
                {
                    if (sqlComm != null)
                    {
                        sqlComm.Dispose();
                    }

                    if (sqlConn != null)
                    {
                        sqlConn.Close();
                        sqlConn.Dispose();
                    }
                }
            }

            return iServiceCodeGroup;
        }

        /// <summary>
        /// Loads one group by id and, if iRecursive is set, its entire subtree through
        /// ServiceCodeGroupGet. An empty ServiceCodeGroup is returned when the id has no row.
        /// </summary>
        public static ServiceCodeGroup ServiceCodeGroupGetById(int iServiceCodeGroupId, bool iRecursive, out Exception err)
        {
            err = null;

            ServiceCodeGroup scg = new ServiceCodeGroup();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                SocketException exNetwork = null;

                // The recursion flag is sent to the server as 1 or 0 after the id, so the server
                // decides how deep to load.
                string senStr = "<r C='scg.gbi' o='" + iServiceCodeGroupId.ToString() + "," + (iRecursive ? 1 : 0).ToString() + "' />";
                string retStr = VSocketRef.SocketSend(senStr, out err, out exNetwork); // call Socket service

                if (exNetwork == null && err == null)
                {
                    scg = new ServiceCodeGroup(retStr, XmlStringTypes.FromNetwork);
                }
            }
            else
            {
                SqlConnection sqlConn = ConnectionManager.SqlConnect();
                SqlCommand sqlComm = new SqlCommand("SELECT a.*" +
                    " FROM ServiceCodeGroups AS a " +
                    " WHERE a.id = " + iServiceCodeGroupId.ToString(), sqlConn);
                sqlComm.CommandType = System.Data.CommandType.Text;

                SqlDataReader rd = null;
                try
                {
                    rd = sqlComm.ExecuteReader();
                    if (rd.HasRows)
                    {
                        rd.Read();
                        scg = new ServiceCodeGroup(rd);
                        // The subtree is loaded while this reader is still open, with a separate
                        // call that gets its own connection from ConnectionManager. The nested
                        // call's err replaces this method's err.
                        if (iRecursive)
                        {
                            scg.Subs = ServiceCodeGroupGet(scg.Id, true, out err);
                        }
                    }
                }
                catch (Exception exq)
                {
                    err = exq;
                }
                finally
                {
                    if (rd != null)
                    {
                        rd.Close();
                        rd.Dispose();
                    }

                    if (sqlComm != null)
                    {
                        sqlComm.Dispose();
                    }

                    if (sqlConn != null)
                    {
                        sqlConn.Close();
                        sqlConn.Dispose();
                    }
                }
            }

            return scg;
        }

        /// <summary>
        /// Lists the direct children of a parent group and, with iRecursive, loads each child's
        /// children depth-first. The recursion stops at groups that have no children.
        /// </summary>
        public static List<ServiceCodeGroup> ServiceCodeGroupGet(int iParentId, bool iRecursive, out Exception err)
        {
            err = null;

            List<ServiceCodeGroup> scgs = new List<ServiceCodeGroup>();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                SocketException exNetwork = null;

                string senStr = "<r C='scg.g' o='" + iParentId.ToString() + "," + (iRecursive ? 1 : 0).ToString() + "' />";
                string retStr = VSocketRef.SocketSend(senStr, out err, out exNetwork); // call Socket service

                if (exNetwork == null && err == null)
                {
                    // The reply must be an XML document whose root holds one child element per
                    // group. A reply that does not parse makes LoadXml throw out of the method,
                    // since no try surrounds it.
                    XmlDocument xD = new XmlDocument();
                    xD.LoadXml(retStr);

                    foreach (XmlNode xN in xD.DocumentElement.ChildNodes)
                    {
                        scgs.Add(new ServiceCodeGroup(xN, XmlStringTypes.FromNetwork));
                    }
                }
            }
            else
            {
                SqlConnection sqlConn = ConnectionManager.SqlConnect();
                // Ordering by id fixes the sibling order. Passing the id of a group with no
                // children returns an empty list.
                SqlCommand sqlComm = new SqlCommand("SELECT a.*" +
                    " FROM ServiceCodeGroups AS a " +
                    " WHERE a.parent_id = " + iParentId.ToString() + " ORDER BY a.id", sqlConn);
                sqlComm.CommandType = System.Data.CommandType.Text;

                SqlDataReader rd = null;
                try
                {
                    rd = sqlComm.ExecuteReader();
                    if (rd.HasRows)
                    {
                        while (rd.Read())
                        {
                            ServiceCodeGroup scg = new ServiceCodeGroup(rd);
                            // Each child's subtree is loaded before the next sibling is read, so
                            // each level of depth opens one more connection while the outer
                            // readers stay open.
                            if (iRecursive)
                            {
                                scg.Subs = ServiceCodeGroupGet(scg.Id, true, out err);
                            }
                            scgs.Add(scg);
                        }
                    }
                }
                catch (Exception exq)
                {
                    err = exq;
                }
                finally
                {
                    if (rd != null)
                    {
                        rd.Close();
                        rd.Dispose();
                    }

                    if (sqlComm != null)
                    {
                        sqlComm.Dispose();
                    }

                    if (sqlConn != null)
                    {
                        sqlConn.Close();
                        sqlConn.Dispose();
                    }
                }
            }

            return scgs;
        }

        /// <summary>
        /// Inserts or updates a pricing group of a given currency under a main service code group.
        /// Returns it with the key the procedure reports.
        /// </summary>
        public static ServiceCodePricingGroup ServiceCodePricingGroupSave(ServiceCodePricingGroup iServiceCodePricingGroup, out Exception err)
        {
            err = null;

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                SocketException exNetwork = null;

                string senStr = "<r C='scpg.s' o=''>" + iServiceCodePricingGroup.ToXmlString() + "</r>";
                string retStr = VSocketRef.SocketSend(senStr, out err, out exNetwork); // call Socket service

                if (exNetwork == null && err == null)
                {
                    iServiceCodePricingGroup = new ServiceCodePricingGroup(retStr, XmlStringTypes.FromNetwork);
                }
            }
            else
            {
                SqlConnection sqlConn = ConnectionManager.SqlConnect();
                SqlCommand sqlComm = null;

                sqlComm = new SqlCommand("ServiceCodePricingGroupSave", sqlConn);
                sqlComm.CommandType = System.Data.CommandType.StoredProcedure;
                sqlComm.Parameters.Add("@name", System.Data.SqlDbType.NVarChar);
                sqlComm.Parameters.Add("@cur", System.Data.SqlDbType.Int);
                sqlComm.Parameters.Add("@mainGrp_id", System.Data.SqlDbType.Int);
                sqlComm.Parameters.Add("@status", System.Data.SqlDbType.Int);
                sqlComm.Parameters["@name"].Value = iServiceCodePricingGroup.Name;
                sqlComm.Parameters["@cur"].Value = iServiceCodePricingGroup.Currency;
                // ServiceCodeMainGroup has to be set, because only its Id is stored. A null main
                // group makes this line throw outside the try block.
                sqlComm.Parameters["@mainGrp_id"].Value = iServiceCodePricingGroup.ServiceCodeMainGroup.Id;
                sqlComm.Parameters["@status"].Value = iServiceCodePricingGroup.Status;

                sqlComm.Parameters.Add("@id", System.Data.SqlDbType.Int);
                sqlComm.Parameters["@id"].Direction = System.Data.ParameterDirection.InputOutput;
                sqlComm.Parameters["@id"].Value = iServiceCodePricingGroup.Id;

                try
                {
                    sqlComm.ExecuteNonQuery();

                    iServiceCodePricingGroup.Id = Convert.ToInt32(sqlComm.Parameters["@id"].Value);
                }
                catch (Exception ex)
                {
                    err = ex;
                }
                finally
                {
                    if (sqlComm != null)
                    {
                        sqlComm.Dispose();
                    }

                    if (sqlConn != null)
                    {
                        sqlConn.Close();
                        sqlConn.Dispose();
                    }
                }
            }

            return iServiceCodePricingGroup;
        }

        /// <summary>
        /// Wraps the single id in an array for the shared remote and local paths.
        /// </summary>
        public static ServiceCodePricingGroup ServiceCodePricingGroupGetById(int iServiceCodePricingGroupId, out Exception iErr)
        {
            return ServiceCodePricingGroupGetById(new object[] { iServiceCodePricingGroupId }, out iErr);
        }

        /// <summary>
        /// Loads one pricing group together with its main group's id and name. An empty
        /// ServiceCodePricingGroup is returned when nothing matches.
        /// </summary>
        public static ServiceCodePricingGroup ServiceCodePricingGroupGetById(object[] iArgs, out Exception iErr)
        {
            iErr = null;

            ServiceCodePricingGroup sc = new ServiceCodePricingGroup();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string myStr = JsonConvert.SerializeObject(iArgs);
                MethodCaller ioCaller = GenericWebApi.GetCaller("ServiceCodePricingGroupGetById");
                myStr = GenericWebApi.SendWebApiRequest("DAO", ioCaller, myStr, MethodType.GET, out iErr);

                if (iErr == null && !string.IsNullOrWhiteSpace(myStr))
                {
                    sc = JsonConvert.DeserializeObject<ServiceCodePricingGroup>(myStr);
                }
            }
            else
            {
                int iServiceCodePricingGroupId = Convert.ToInt32(iArgs[0]);

                SqlConnection sqlConn = ConnectionManager.SqlConnect();
                // The inner join drops a pricing group whose main group row does not exist, so
                // such a group reads as not found. The main group's id and name are selected under
                // mainGrp_ names.
                SqlCommand sqlComm = new SqlCommand("SELECT a.*, b.id AS mainGrp_id, b.name AS mainGrp_name " +
                    " FROM ServiceCodePricingGroups a " +
                    " INNER JOIN ServiceCodeGroups b on a.mainGrp_id = b.id " +
                    " WHERE a.id = " + iServiceCodePricingGroupId.ToString(), sqlConn);
                sqlComm.CommandType = System.Data.CommandType.Text;

                SqlDataReader rd = null;
                try
                {
                    rd = sqlComm.ExecuteReader();
                    if (rd.HasRows)
                    {
                        rd.Read();
                        sc = new ServiceCodePricingGroup(rd);
                    }
                }
                catch (Exception exq)
                {
                    iErr = exq;
                }
                finally
                {
                    if (rd != null)
                    {
                        rd.Close();
                        rd.Dispose();
                    }

                    if (sqlComm != null)
                    {
                        sqlComm.Dispose();
                    }

                    if (sqlConn != null)
                    {
                        sqlConn.Close();
                        sqlConn.Dispose();
                    }
                }
            }

            return sc;
        }

        /// <summary>
        /// Lists the active pricing groups for one currency. The currency is sent, and compared, as
        /// its short value.
        /// </summary>
        public static List<ServiceCodePricingGroup> ServiceCodePricingGroupGet(CurrencyTypes iCurrency, out Exception err)
        {
            err = null;

            List<ServiceCodePricingGroup> scgs = new List<ServiceCodePricingGroup>();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                SocketException exNetwork = null;

                string senStr = "<r C='scpg.g' o='" + ((short)iCurrency).ToString() + "' />";
                string retStr = VSocketRef.SocketSend(senStr, out err, out exNetwork); // call Socket service

                if (exNetwork == null && err == null)
                {
                    XmlDocument xD = new XmlDocument();
                    xD.LoadXml(retStr);

                    foreach (XmlNode xN in xD.DocumentElement.ChildNodes)
                    {
                        scgs.Add(new ServiceCodePricingGroup(xN, XmlStringTypes.FromNetwork));
                    }
                }
            }
            else
            {
                SqlConnection sqlConn = ConnectionManager.SqlConnect();
                // Only rows with status 1 are returned, whatever status values the caller might
                // care about.
                SqlCommand sqlComm = new SqlCommand("SELECT a.*, b.id AS mainGrp_id, b.name AS mainGrp_name " +
                    " FROM ServiceCodePricingGroups a " +
                    " INNER JOIN ServiceCodeGroups b on a.mainGrp_id = b.id " +
                    " WHERE a.status = 1 AND a.cur = " + ((short)iCurrency).ToString() + "", sqlConn);
                sqlComm.CommandType = System.Data.CommandType.Text;

                SqlDataReader rd = null;
                try
                {
                    rd = sqlComm.ExecuteReader();
                    if (rd.HasRows)
                    {
                        while (rd.Read())
                        {
                            ServiceCodePricingGroup scg = new ServiceCodePricingGroup(rd);
                            scgs.Add(scg);
                        }
                    }
                }
                catch (Exception exq)
                {
                    err = exq;
                }
                finally
                {
                    if (rd != null)
                    {
                        rd.Close();
                        rd.Dispose();
                    }

                    if (sqlComm != null)
                    {
                        sqlComm.Dispose();
                    }

                    if (sqlConn != null)
                    {
                        sqlConn.Close();
                        sqlConn.Dispose();
                    }
                }
            }

            return scgs;
        }

        /// <summary>
        /// Inserts or updates a lookup entry that ties up to three product property values and a
        /// nature type to a service code for an organization.
        /// </summary>
        public static ServiceCodeLUT ServiceCodeLUTSave(ServiceCodeLUT iServiceCodeLUT, out Exception ioErr)
        {
            ioErr = null;

            // The request is assembled with a StringBuilder, and unlike the other save commands it
            // has no o attribute.
            if (Utils.IsRemoting) // Network
            {
                System.Text.StringBuilder sb_Req = new System.Text.StringBuilder();
                sb_Req.Append("<r C='scl.s'>");
                sb_Req.Append(iServiceCodeLUT.ToXmlString());
                sb_Req.Append("</r>");

                SocketException ieSockEx = null;
                string retStr = VSocketRef.SocketSend(sb_Req.ToString(), out ioErr, out ieSockEx);
                sb_Req = null;

                if (ieSockEx == null && ioErr == null)
                {
                    iServiceCodeLUT = new ServiceCodeLUT(retStr, XmlStringTypes.FromNetwork);
                }
            }
            else
            {
                SqlConnection sqlConn = ConnectionManager.SqlConnect();
                SqlCommand sqlComm = null;

                sqlComm = new SqlCommand("ServiceCodesLUTSave", sqlConn);
                sqlComm.CommandType = System.Data.CommandType.StoredProcedure;

                sqlComm.Parameters.Add("@org_id", System.Data.SqlDbType.Int);
                sqlComm.Parameters.Add("@mpp1", System.Data.SqlDbType.Int);
                sqlComm.Parameters.Add("@mpp2", System.Data.SqlDbType.Int);
                sqlComm.Parameters.Add("@mpp3", System.Data.SqlDbType.Int);
                sqlComm.Parameters.Add("@status", System.Data.SqlDbType.Int);
                sqlComm.Parameters.Add("@sc_id", System.Data.SqlDbType.Int);
                sqlComm.Parameters.Add("@nature", System.Data.SqlDbType.Int);

                sqlComm.Parameters["@org_id"].Value = iServiceCodeLUT.OrgId;
                sqlComm.Parameters["@mpp1"].Value = iServiceCodeLUT.MedProductPropertyGen1;
                sqlComm.Parameters["@mpp2"].Value = iServiceCodeLUT.MedProductPropertyGen2;
                sqlComm.Parameters["@mpp3"].Value = iServiceCodeLUT.MedProductPropertyGen3;
                sqlComm.Parameters["@status"].Value = (short)iServiceCodeLUT.Status;
                // Stores the linked code's ServiceCodeId, the key ServiceCodeSave returns through
                // @sc_id. TheServiceCode must therefore be set before saving.
                sqlComm.Parameters["@sc_id"].Value = iServiceCodeLUT.TheServiceCode.ServiceCodeId;
                sqlComm.Parameters["@nature"].Value = (short)iServiceCodeLUT.NatureType;

                // As in the other saves, the current Id goes in and the procedure's value comes
                // back only after successful execution.
                sqlComm.Parameters.Add("@id", System.Data.SqlDbType.Int);
                sqlComm.Parameters["@id"].Direction = System.Data.ParameterDirection.InputOutput;
                sqlComm.Parameters["@id"].Value = iServiceCodeLUT.Id;

                try
                {
                    sqlComm.ExecuteNonQuery();

                    iServiceCodeLUT.Id = Convert.ToInt32(sqlComm.Parameters["@id"].Value);
                }
                catch (Exception ex)
                {
                    ioErr = ex;
                }
                finally
                {
                    if (sqlComm != null)
                    {
                        sqlComm.Dispose();
                    }

                    if (sqlConn != null)
                    {
                        sqlConn.Close();
                        sqlConn.Dispose();
                    }
                }
            }

            return iServiceCodeLUT;
        }

        /// <summary>
        /// Loads one lookup entry by id and replaces its service code with a full, unpriced copy
        /// from ServiceCodeGetById.
        /// </summary>
        public static ServiceCodeLUT ServiceCodeLUTGetById(int iServiceCodeLUTId, out Exception ioErr)
        {
            ioErr = null;

            ServiceCodeLUT serviceCodeLUT = new ServiceCodeLUT();

            if (Utils.IsRemoting)
            {
                string senStr = "<r C='scl.gbi' o='" + iServiceCodeLUTId.ToString() + "' />";
                SocketException exNetwork = null;

                string retStr = VSocketRef.SocketSend(senStr, out ioErr, out exNetwork); // call Socket service
                if (exNetwork == null && ioErr == null)
                {
                    serviceCodeLUT = new ServiceCodeLUT(retStr, XmlStringTypes.FromNetwork);
                }
            }
            else
            {
                SqlConnection sqlConn = ConnectionManager.SqlConnect();
                SqlCommand sqlComm = new SqlCommand("SELECT * FROM ServiceCodesLUT WHERE id = " + iServiceCodeLUTId.ToString(), sqlConn);
                sqlComm.CommandType = System.Data.CommandType.Text;

                SqlDataReader rd = null;
                try
                {
                    rd = sqlComm.ExecuteReader();
                    if (rd.HasRows)
                    {
                        rd.Read();
                        serviceCodeLUT = new ServiceCodeLUT(rd);
                        // Passing -1, -1 sends ServiceCodeGetById down its unpriced branch, so the
                        // attached code has zeros for prices and fees. Its error output overwrites
                        // ioErr.
                        serviceCodeLUT.TheServiceCode = ServiceCodeGetById(serviceCodeLUT.TheServiceCode.ServiceCodeId, -1, -1, out ioErr);
                    }
                }
                catch (Exception exq)
                {
                    ioErr = exq;
                }
                finally
                {
                    if (rd != null)
                    {
                        rd.Close();
                        rd.Dispose();
                    }

                    if (sqlComm != null)
                    {
                        sqlComm.Dispose();
                    }

                    if (sqlConn != null)
                    {
                        sqlConn.Close();
                        sqlConn.Dispose();
                    }
                }
            }

            return serviceCodeLUT;
        }

        /// <summary>
        /// Changes one lookup entry's status with a plain UPDATE and reports whether exactly one
        /// row changed.
        /// </summary>
        public static bool ServiceCodeLUTUpdateStatus(int iServiceCodeLUTId, StatusType iNewStatus, out Exception ioErr)
        {
            bool ret = false;
            ioErr = null;

            if (Utils.IsRemoting)
            {
                string xmlStr = "<r C='scl.us' o='" + iServiceCodeLUTId.ToString() + "," + ((short)iNewStatus).ToString() + "' />";
                SocketException ioSckEx = null;
                string responseStr = VSocketRef.SocketSend(xmlStr, out ioErr, out ioSckEx);
                if (ioSckEx == null && ioErr == null)
                {
                    ret = (responseStr == "1");
                }
            }
            else
            {
                SqlConnection sqlConn = ConnectionManager.SqlConnect();
                SqlCommand sqlComm = new SqlCommand("UPDATE ServiceCodesLUT SET status = " + ((short)iNewStatus).ToString() + " WHERE id = " + iServiceCodeLUTId.ToString(), sqlConn);
                sqlComm.CommandType = System.Data.CommandType.Text;
                
                try
                {
                    // An id that matches no row updates 0 rows and returns false with ioErr still
                    // null.
                    ret = (sqlComm.ExecuteNonQuery() == 1);
                }
                catch (Exception ex)
                {
                    ioErr = ex;
                }
                finally
                {
                    if (sqlComm != null)
                    {
                        sqlComm.Dispose();
                    }

                    if (sqlConn != null)
                    {
                        sqlConn.Close();
                        sqlConn.Dispose();
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Lists lookup entries through a stored procedure filtered by the three property values, a
        /// main group and an organization.
        /// </summary>
        public static List<ServiceCodeLUT> ServiceCodeLUTGet(int MedProductPropertyGen1, int MedProductPropertyGen2, int MedProductPropertyGen3, int iMainGroupId, int iOrgId, out Exception ioErr)
        {
            ioErr = null;
            List<ServiceCodeLUT> ret = new List<ServiceCodeLUT>();

            if (AppSettings.IsNetwork && !AppSettings.IsServer) // Network
            {
                SocketException exNetwork = null;

                string senStr = "<r C='scl.g' o='" + MedProductPropertyGen1.ToString() + "," + MedProductPropertyGen2.ToString() + "," + MedProductPropertyGen3.ToString() + "," + iMainGroupId.ToString() + "," + iOrgId.ToString() + "' />";
                string retStr = VSocketRef.SocketSend(senStr, out ioErr, out exNetwork); // call Socket service
                if (exNetwork == null && ioErr == null)
                {
                    XmlDocument xD = new XmlDocument();
                    xD.LoadXml(retStr);

                    foreach (XmlNode xN in xD.DocumentElement.ChildNodes)
                    {
                        ret.Add(new ServiceCodeLUT(xN, XmlStringTypes.FromNetwork));
                    }
                }
            }
            else
            {
                // The parameters are typed, and all filtering is left to the procedure.
                SqlConnection sqlConn = ConnectionManager.SqlConnect();
                SqlCommand sqlComm = new SqlCommand("ServiceCodesLUTGet", sqlConn);
                sqlComm.CommandType = System.Data.CommandType.StoredProcedure;

                SqlDataReader rd = null;

                sqlComm.Parameters.Add("@org_id", System.Data.SqlDbType.Int);
                sqlComm.Parameters.Add("@mpp1", System.Data.SqlDbType.Int);
                sqlComm.Parameters.Add("@mpp2", System.Data.SqlDbType.Int);
                sqlComm.Parameters.Add("@mpp3", System.Data.SqlDbType.Int);
                sqlComm.Parameters.Add("@mainGrp_id", System.Data.SqlDbType.Int);
                sqlComm.Parameters["@org_id"].Value = iOrgId;
                sqlComm.Parameters["@mpp1"].Value = MedProductPropertyGen1;
                sqlComm.Parameters["@mpp2"].Value = MedProductPropertyGen2;
                sqlComm.Parameters["@mpp3"].Value = MedProductPropertyGen3;
                sqlComm.Parameters["@mainGrp_id"].Value = iMainGroupId;

                try
                {
                    rd = sqlComm.ExecuteReader();
                    if (rd.HasRows)
                    {
                        ServiceCodeLUT serviceCodeLUT = null;
                        while (rd.Read())
                        {
                            // Unlike ServiceCodeLUTGetById and ServiceCodeLUTGetAll, the attached
                            // service code is not reloaded here. It holds only what
                            // ServiceCodeLUT(rd) reads from the row.
                            serviceCodeLUT = new ServiceCodeLUT(rd);
                            ret.Add(serviceCodeLUT);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ioErr = ex;
                }
                finally
                {
                    if (rd != null)
                    {
                        rd.Close();
                        rd.Dispose();
                    }

                    if (sqlComm != null)
                    {
                        sqlComm.Dispose();
                    }

                    if (sqlConn != null)
                    {
                        sqlConn.Close();
                        sqlConn.Dispose();
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Lists the active lookup entries that match the property values, for the given
        /// organization plus the shared ones, and attaches a full unpriced service code to each.
        /// </summary>
        public static List<ServiceCodeLUT> ServiceCodeLUTGetAll(int MedProductPropertyGen1, int MedProductPropertyGen2, int MedProductPropertyGen3, int iOrgId, out Exception ioErr)
        {
            ioErr = null;
            List<ServiceCodeLUT> ret = new List<ServiceCodeLUT>();

            if (AppSettings.IsNetwork && !AppSettings.IsServer) // Network
            {
                SocketException exNetwork = null;

                string senStr = "<r C='scl.ga' o='" + MedProductPropertyGen1.ToString() + "," + MedProductPropertyGen2.ToString() + "," + MedProductPropertyGen3.ToString() + "," + iOrgId.ToString() + "' />";
                string retStr = VSocketRef.SocketSend(senStr, out ioErr, out exNetwork); // call Socket service
                if (exNetwork == null && ioErr == null)
                {
                    XmlDocument xD = new XmlDocument();
                    xD.LoadXml(retStr);

                    foreach (XmlNode xN in xD.DocumentElement.ChildNodes)
                    {
                        ret.Add(new ServiceCodeLUT(xN, XmlStringTypes.FromNetwork));
                    }
                }
            }
            else
            {
                SqlConnection sqlConn = ConnectionManager.SqlConnect();
                // mpp1 must match exactly, while mpp2 and mpp3 accept -1 as any. org_id IN (0,
                // org) with ORDER BY org_id DESC puts the organization's own entries before the
                // shared org-0 entries. For example, with org 12, rows for 12 come before rows for
                // 0.
                SqlCommand sqlComm = new SqlCommand("SELECT * FROM ServiceCodesLUT " +
                    " WHERE mpp1 = " + MedProductPropertyGen1 +
                    " AND (-1 = " + MedProductPropertyGen2 + " OR mpp2 = " + MedProductPropertyGen2 + ") " +
                    " AND (-1 = " + MedProductPropertyGen3 + " OR mpp3 = " + MedProductPropertyGen3 + ") " + // -1 means all types of MedProducts
                    " AND org_id IN (0," + iOrgId.ToString() + ") AND status = 1 " +
                    " ORDER BY org_id DESC", sqlConn);
                sqlComm.CommandType = System.Data.CommandType.Text;

                SqlDataReader rd = null;

                try
                {
                    rd = sqlComm.ExecuteReader();
                    if (rd.HasRows)
                    {
                        ServiceCodeLUT serviceCodeLUT = null;
                        while (rd.Read())
                        {
                            serviceCodeLUT = new ServiceCodeLUT(rd);
                            // Each entry calls ServiceCodeGetById in turn, so n rows cost n extra
                            // queries, each on its own connection while this reader stays open.
                            serviceCodeLUT.TheServiceCode = ServiceCodeGetById(serviceCodeLUT.TheServiceCode.ServiceCodeId, -1, -1, out ioErr);
                            ret.Add(serviceCodeLUT);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ioErr = ex;
                    // This method also writes the failure to LogDAO under "ServiceCodeLUT.Get", as
                    // well as returning it through ioErr.
                    LogDAO.Write("ServiceCodeLUT.Get", "BLUE", ioErr);
                }
                finally
                {
                    if (rd != null)
                    {
                        rd.Close();
                        rd.Dispose();
                    }

                    if (sqlComm != null)
                    {
                        sqlComm.Dispose();
                    }

                    if (sqlConn != null)
                    {
                        sqlConn.Close();
                        sqlConn.Dispose();
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Inserts or updates a cost override, which holds fee, material and lab corrections, each
        /// with its own type, scoped by organization, office, user, fee guide, pricing group, group
        /// and lookup entry.
        /// </summary>
        public static ServiceCostOverride CostOverrideSave(ServiceCostOverride iServiceCostOverride, out Exception err)
        {
            err = null;

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                SocketException exNetwork = null;             

                string senStr = "<r C='so.s' o=''>" + iServiceCostOverride.ToXmlString() + "</r>";

                string retStr = VSocketRef.SocketSend(senStr, out err, out exNetwork); // call Socket service

                if (exNetwork == null && err == null)
                {
                    iServiceCostOverride = new ServiceCostOverride(retStr, XmlStringTypes.FromNetwork);
                }
            }
            else
            {
                SqlConnection sqlConn = ConnectionManager.SqlConnect();
                SqlCommand sqlComm = null;

                sqlComm = new SqlCommand("ServiceCostOverrideSave_160216", sqlConn);
                sqlComm.CommandType = System.Data.CommandType.StoredProcedure;
                sqlComm.Parameters.Add("@org_id", System.Data.SqlDbType.Int);
                sqlComm.Parameters.Add("@off_id", System.Data.SqlDbType.Int);
                sqlComm.Parameters.Add("@user_id", System.Data.SqlDbType.Int);
                sqlComm.Parameters.Add("@num", System.Data.SqlDbType.Int);
                sqlComm.Parameters.Add("@scpg_id", System.Data.SqlDbType.Int);
                sqlComm.Parameters.Add("@scg_id", System.Data.SqlDbType.Int);
                sqlComm.Parameters.Add("@scLUT_id", System.Data.SqlDbType.Int);
                sqlComm.Parameters.Add("@feeCorr", System.Data.SqlDbType.Money);
                sqlComm.Parameters.Add("@feeCorr_typ", System.Data.SqlDbType.Int);
                sqlComm.Parameters.Add("@matCorr", System.Data.SqlDbType.Money);
                sqlComm.Parameters.Add("@matCorr_typ", System.Data.SqlDbType.Int);
                sqlComm.Parameters.Add("@labCorr", System.Data.SqlDbType.Money);
                sqlComm.Parameters.Add("@labCorr_typ", System.Data.SqlDbType.Int);
                sqlComm.Parameters.Add("@status", System.Data.SqlDbType.Int);
                sqlComm.Parameters.Add("@rule_by", System.Data.SqlDbType.Int);

                sqlComm.Parameters["@org_id"].Value = iServiceCostOverride.OrgId;
                sqlComm.Parameters["@off_id"].Value = iServiceCostOverride.OffId;
                sqlComm.Parameters["@user_id"].Value = iServiceCostOverride.UserId;
                // Enum values such as the fee guide type, the three correction types and the
                // status are sent as their short values into Int parameters.
                sqlComm.Parameters["@num"].Value = (short)iServiceCostOverride.FeeGuideType;
                sqlComm.Parameters["@scpg_id"].Value = iServiceCostOverride.ServiceCodePricingGroupId;
                sqlComm.Parameters["@scg_id"].Value = iServiceCostOverride.ServiceCodeGroupId;
                sqlComm.Parameters["@scLUT_id"].Value = iServiceCostOverride.ServiceCodeLUTId;
                sqlComm.Parameters["@feeCorr"].Value = iServiceCostOverride.FeeCorrection;
                sqlComm.Parameters["@feeCorr_typ"].Value = (short)iServiceCostOverride.FeeCorrectionType;
                sqlComm.Parameters["@matCorr"].Value = iServiceCostOverride.MatCorrection;
                sqlComm.Parameters["@matCorr_typ"].Value = (short)iServiceCostOverride.MatCorrectionType;
                sqlComm.Parameters["@labCorr"].Value = iServiceCostOverride.LabCorrection;
                sqlComm.Parameters["@labCorr_typ"].Value = (short)iServiceCostOverride.LabCorrectionType;
                sqlComm.Parameters["@status"].Value = (short)iServiceCostOverride.Status;
                sqlComm.Parameters["@rule_by"].Value = iServiceCostOverride.RuleByUserId;

                // The current Id goes in through @id and the procedure's key is copied back after
                // successful execution.
                sqlComm.Parameters.Add("@id", System.Data.SqlDbType.Int);
                sqlComm.Parameters["@id"].Direction = System.Data.ParameterDirection.InputOutput;
                sqlComm.Parameters["@id"].Value = iServiceCostOverride.Id;

                try
                {
                    sqlComm.ExecuteNonQuery();

                    iServiceCostOverride.Id = Convert.ToInt32(sqlComm.Parameters["@id"].Value);
                }
                catch (Exception ex)
                {
                    err = ex;
                }
                finally
                {
                    if (sqlComm != null)
                    {
                        sqlComm.Dispose();
                    }

                    if (sqlConn != null)
                    {
                        sqlConn.Close();
                        sqlConn.Dispose();
                    }
                }
            }

            return iServiceCostOverride;
        }

        /// <summary>
        /// Loads one cost override by id through a stored procedure. A fresh empty instance is
        /// returned when nothing matches or on error.
        /// </summary>
        public static ServiceCostOverride CostOverrideGetById(int iServiceCostOverrideId, out Exception err)
        {
            err = null;
            ServiceCostOverride sco = new ServiceCostOverride();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                SocketException exNetwork = null;

                string senStr = "<r C='so.gbi' o='" + iServiceCostOverrideId.ToString() + "' />";
                string retStr = VSocketRef.SocketSend(senStr, out err, out exNetwork); // call Socket service

                if (exNetwork == null && err == null)
                {
                    sco = new ServiceCostOverride(retStr, XmlStringTypes.FromNetwork);
                }
            }
            else
            {
                SqlConnection sqlConn = ConnectionManager.SqlConnect();
                SqlCommand sqlComm = new SqlCommand("ServiceCostOverrideGetById", sqlConn);
                sqlComm.CommandType = System.Data.CommandType.StoredProcedure;

                SqlDataReader rd = null;

                sqlComm.Parameters.Add("@id", System.Data.SqlDbType.Int);
                sqlComm.Parameters["@id"].Value = iServiceCostOverrideId;

                try
                {
                    rd = sqlComm.ExecuteReader();
                    if (rd.HasRows)
                    {
                        rd.Read();
                        sco = new ServiceCostOverride(rd);
                    }
                }
                catch (Exception ex)
                {
                    err = ex;
                }
                finally
                {
                    if (rd != null)
                    {
                        rd.Close();
                        rd.Dispose();
                    }

                    if (sqlComm != null)
                    {
                        sqlComm.Dispose();
                    }

                    if (sqlConn != null)
                    {
                        sqlConn.Close();
                        sqlConn.Dispose();
                    }
                }
            }

            return sco;
        }

        /// <summary>
        /// Lists cost overrides that match a lookup entry, pricing group, user, office,
        /// organization, fee guide type and status. How each value filters is decided by the stored
        /// procedure.
        /// </summary>
        public static List<ServiceCostOverride> CostOverrideGet(int iServiceCodeLUTId, int iServiceCodePricingGroupId, int iUserId, int iOffId, int iOrgId, FeeGuideType iType, StatusType iStatus, out Exception err)
        {
            err = null;
            List<ServiceCostOverride> os = new List<ServiceCostOverride>();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                SocketException exNetwork = null;

                // The remote command carries seven values in this order, with the two enums as
                // short values. No group id is sent.
                string senStr = "<r C='so.g' o='" + iServiceCodeLUTId.ToString() + "," + iServiceCodePricingGroupId.ToString() + "," + iUserId.ToString() + "," + iOffId.ToString() + "," + iOrgId.ToString() + "," + ((short)iType).ToString() + "," + ((short)iStatus).ToString() + "' />";
                string retStr = VSocketRef.SocketSend(senStr, out err, out exNetwork); // call Socket service

                if (exNetwork == null && err == null)
                {
                    XmlDocument xD = new XmlDocument();
                    xD.LoadXml(retStr);

                    foreach (XmlNode xN in xD.DocumentElement.ChildNodes)
                    {
                        os.Add(new ServiceCostOverride(xN, XmlStringTypes.FromNetwork));
                    }
                }
            }
            else
            {
                SqlConnection sqlConn = ConnectionManager.SqlConnect();
                SqlCommand sqlComm = new SqlCommand("ServiceCostOverrideGet_160216", sqlConn);
                sqlComm.CommandType = System.Data.CommandType.StoredProcedure;

                SqlDataReader rd = null;

                sqlComm.Parameters.Add("@org_id", System.Data.SqlDbType.Int);
                sqlComm.Parameters.Add("@off_id", System.Data.SqlDbType.Int);
                sqlComm.Parameters.Add("@user_id", System.Data.SqlDbType.Int);
                sqlComm.Parameters.Add("@num", System.Data.SqlDbType.Int);
                sqlComm.Parameters.Add("@scpg_id", System.Data.SqlDbType.Int);
                sqlComm.Parameters.Add("@scg_id", System.Data.SqlDbType.Int);
                sqlComm.Parameters.Add("@scLUT_id", System.Data.SqlDbType.Int);
                sqlComm.Parameters.Add("@status", System.Data.SqlDbType.Int);

                sqlComm.Parameters["@org_id"].Value = iOrgId;
                sqlComm.Parameters["@off_id"].Value = iOffId;
                sqlComm.Parameters["@user_id"].Value = iUserId;
                sqlComm.Parameters["@num"].Value = (short)iType;
                sqlComm.Parameters["@scpg_id"].Value = iServiceCodePricingGroupId;
                // The method has no group argument, so the group id is always passed as -1.
                sqlComm.Parameters["@scg_id"].Value = -1;
                sqlComm.Parameters["@scLUT_id"].Value = iServiceCodeLUTId;
                sqlComm.Parameters["@status"].Value = (short)iStatus;

                try
                {
                    rd = sqlComm.ExecuteReader();
                    if (rd.HasRows)
                    {
                        while (rd.Read())
                        {
                            os.Add(new ServiceCostOverride(rd));
                        }
                    }
                }
                catch (Exception ex)
                {
                    err = ex;
                }
                finally
                {
                    if (rd != null)
                    {
                        rd.Close();
                        rd.Dispose();
                    }

                    if (sqlComm != null)
                    {
                        sqlComm.Dispose();
                    }

                    if (sqlConn != null)
                    {
                        sqlConn.Close();
                        sqlConn.Dispose();
                    }
                }
            }

            return os;
        }

        /// <summary>
        /// Returns the rows that the procedure ServiceCostOverrideCalc_160216 yields for a pricing
        /// group, group, lookup entry, organization, office, user and fee guide type. Unlike
        /// CostOverrideGet, it takes a real group id and no status.
        /// </summary>
        public static List<ServiceCostOverride> CostOverrideCalc(int iServiceCodePricingGroupId, int iServiceCodeGroup, int iServiceCodeLUT, int iOrgId, int iOffId, int iUserId, FeeGuideType iType, out Exception err)
        {
            err = null;
            List<ServiceCostOverride> os = new List<ServiceCostOverride>();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                SocketException exNetwork = null;

                // The argument order here (pricing group, group, LUT, org, office, user, type)
                // differs from CostOverrideGet's message, so the server must read each command by
                // its own layout.
                string senStr = "<r C='so.c' o='" + iServiceCodePricingGroupId.ToString() + "," + iServiceCodeGroup.ToString() + "," + iServiceCodeLUT.ToString() + "," + iOrgId.ToString() + "," + iOffId.ToString() + "," + iUserId.ToString() + "," + ((short)iType).ToString() + "' />";
                string retStr = VSocketRef.SocketSend(senStr, out err, out exNetwork); // call Socket service

                if (exNetwork == null && err == null)
                {
                    XmlDocument xD = new XmlDocument();
                    xD.LoadXml(retStr);

                    foreach (XmlNode xN in xD.DocumentElement.ChildNodes)
                    {
                        os.Add(new ServiceCostOverride(xN, XmlStringTypes.FromNetwork));
                    }
                }
            }
            else
            {
                SqlConnection sqlConn = ConnectionManager.SqlConnect();
                SqlCommand sqlComm = new SqlCommand("ServiceCostOverrideCalc_160216", sqlConn);
                sqlComm.CommandType = System.Data.CommandType.StoredProcedure;

                SqlDataReader rd = null;

                sqlComm.Parameters.Add("@org_id", System.Data.SqlDbType.Int);
                sqlComm.Parameters.Add("@off_id", System.Data.SqlDbType.Int);
                sqlComm.Parameters.Add("@user_id", System.Data.SqlDbType.Int);
                sqlComm.Parameters.Add("@num", System.Data.SqlDbType.Int);
                sqlComm.Parameters.Add("@scpg_id", System.Data.SqlDbType.Int);
                sqlComm.Parameters.Add("@scg_id", System.Data.SqlDbType.Int);
                sqlComm.Parameters.Add("@scLUT_id", System.Data.SqlDbType.Int);

                sqlComm.Parameters["@org_id"].Value = iOrgId;
                sqlComm.Parameters["@off_id"].Value = iOffId;
                sqlComm.Parameters["@user_id"].Value = iUserId;
                sqlComm.Parameters["@num"].Value = (short)iType;
                sqlComm.Parameters["@scpg_id"].Value = iServiceCodePricingGroupId;
                sqlComm.Parameters["@scg_id"].Value = iServiceCodeGroup;
                sqlComm.Parameters["@scLUT_id"].Value = iServiceCodeLUT;

                try
                {
                    rd = sqlComm.ExecuteReader();
                    if (rd.HasRows)
                    {
                        while (rd.Read())
                        {
                            os.Add(new ServiceCostOverride(rd));
                        }
                    }
                }
                catch (Exception ex)
                {
                    err = ex;
                }
                finally
                {
                    if (rd != null)
                    {
                        rd.Close();
                        rd.Dispose();
                    }

                    if (sqlComm != null)
                    {
                        sqlComm.Dispose();
                    }

                    if (sqlConn != null)
                    {
                        sqlConn.Close();
                        sqlConn.Dispose();
                    }
                }
            }

            return os;
        }

        /// <summary>
        /// Sets one cost override's status and reports whether it succeeded.
        /// </summary>
        public static bool CostOverrideUpdateStatus(int iServiceCostOverrideId, StatusType iStatus, out Exception err)
        {
            err = null;

            bool ret = false;

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                SocketException exNetwork = null;

                string senStr = "<r C='so.cs' o='" + iServiceCostOverrideId.ToString() + "," + ((short)iStatus).ToString() + "' />";
                string retStr = VSocketRef.SocketSend(senStr.ToString(), out err, out exNetwork);

                if (exNetwork == null && err == null)
                {
                    // As in the other remote status updates, only a reply of exactly "1" counts as
                    // success.
                    ret = (retStr == "1");
                }
            }
            else
            {
                SqlConnection sqlConn = ConnectionManager.SqlConnect();
                SqlCommand sqlComm = new SqlCommand("ServiceCostOverrideUpdateStatus", sqlConn);
                sqlComm.CommandType = System.Data.CommandType.StoredProcedure;

                sqlComm.Parameters.Add("@id", System.Data.SqlDbType.Int);
                sqlComm.Parameters.Add("@status", System.Data.SqlDbType.Int);

                sqlComm.Parameters["@id"].Value = iServiceCostOverrideId;
                sqlComm.Parameters["@status"].Value = (short)iStatus;

                try
                {
                    // Success locally means the procedure reported exactly one affected row. Zero
                    // rows, or more than one, give false without an error.
                    ret = (sqlComm.ExecuteNonQuery() == 1);
                }
                catch (Exception ex)
                {
                    err = ex;
                }
                finally
                {
                    if (sqlComm != null)
                    {
                        sqlComm.Dispose();
                    }

                    if (sqlConn != null)
                    {
                        sqlConn.Close();
                        sqlConn.Dispose();
                    }
                }
            }

            return ret;
        }

    }
}
