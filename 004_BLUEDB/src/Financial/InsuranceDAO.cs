/*
 * Reads and writes insurance carriers, plan adjustments, code coverage items, policies, client
 * insurance links and claim transactions. The methods branch on AppSettings. A networked machine
 * that is not the server forwards the call and rebuilds the result from the reply, mostly as a
 * short XML request through VSocketRef.SocketSend and in two cases as JSON through GenericWebApi.
 * Otherwise the method runs SQL or a stored procedure on a connection from ConnectionManager.
 * Failures caught in either path come back through the out Exception instead of being thrown, so
 * callers check err as well as the returned value. Policy and client-insurance saves share one
 * connection and transaction so that a policy, its coverage items and the client link are written
 * together, and policy reads pull in their carrier and coverage items through the other methods
 * here.
 */
using BLUE.Abstract;
using BLUE.Abstract.Financial;
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using static BLUE.Global.DAO.VSocket;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Net.Sockets;
using System.Text;
using System.Web;
using System.Xml;

namespace BLUE.DB.Financial
{
    /// <summary>
    /// Static class with no fields. Each local call opens and closes its own connection unless a
    /// connection and transaction are passed in. The only state the methods consult is AppSettings,
    /// which is read again on every call to choose the remote or the local path.
    /// </summary>
    public class InsuranceDAO
    {
        #region InsuranceCarrier
        /// <summary>
        /// Inserts or updates a carrier and returns it with the id the database reports. On the
        /// local path the argument object itself gets the new Id. On the remote path the returned
        /// object is a new one built from the server's reply, so callers must use the return value
        /// rather than rely on the argument being changed.
        /// </summary>
        public static InsuranceCarrier CarrierSave(InsuranceCarrier iInsuranceCarrier, out Exception err)
        {
            err = null;
            // Remote branch: nothing touches SQL here. The carrier's own XML is wrapped in an r
            // element whose C attribute names the command, and the reply is expected to be the
            // saved carrier's XML.
            if (AppSettings.IsNetwork && (!AppSettings.IsServer))
            {
                System.Net.Sockets.SocketException sockErr = null;
                string l_xmlReq = "<r C='ic.s'>" +
                               iInsuranceCarrier.ToXmlString() + "</r>";
                string l_xmlRet = VSocketRef.SocketSend(l_xmlReq, ref err, ref sockErr);
                // The reply replaces the argument only when neither SocketSend error is set.
                // Otherwise the original carrier comes back unchanged, with err holding whatever
                // SocketSend put there; a socket error alone does not set err here.
                if (sockErr == null && err == null)
                {
                    iInsuranceCarrier = new InsuranceCarrier(l_xmlRet, XmlStringTypes.FromDAO);
                }
            }
            else
            {
                // Local branch: this method owns the connection for the whole call and closes and
                // disposes it in the finally block below, on success and on failure alike.
                SqlConnection conn = ConnectionManager.SqlConnect();
                SqlCommand cmd = new SqlCommand("InsCarriersSave", conn);
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                // Parameters are declared first and filled afterwards. Their names must match the
                // InsCarriersSave procedure exactly, because a stored-procedure command binds its
                // arguments by parameter name, not by position.
                cmd.Parameters.Add("@org_id", System.Data.SqlDbType.Int);
                cmd.Parameters.Add("@insForm_typ", System.Data.SqlDbType.Int);
                cmd.Parameters.Add("@net_typ", System.Data.SqlDbType.Int);
                cmd.Parameters.Add("@enc_typ", System.Data.SqlDbType.Int);
                cmd.Parameters.Add("@ver_typ", System.Data.SqlDbType.Int);
                cmd.Parameters.Add("@scpg_id", System.Data.SqlDbType.Int);
                cmd.Parameters.Add("@status", System.Data.SqlDbType.Int);
                cmd.Parameters.Add("@name", System.Data.SqlDbType.NVarChar);
                cmd.Parameters.Add("@carrierId", System.Data.SqlDbType.Int);
                cmd.Parameters.Add("@edi_options", System.Data.SqlDbType.NVarChar);
                cmd.Parameters.Add("@notes", System.Data.SqlDbType.NVarChar);
                cmd.Parameters.Add("@trans_prefix", System.Data.SqlDbType.NVarChar);
                cmd.Parameters.Add("@phone", System.Data.SqlDbType.NVarChar);
                cmd.Parameters.Add("@fax", System.Data.SqlDbType.NVarChar);
                cmd.Parameters.Add("@email", System.Data.SqlDbType.NVarChar);
                cmd.Parameters.Add("@other", System.Data.SqlDbType.NVarChar);
                cmd.Parameters.Add("@contact", System.Data.SqlDbType.NVarChar);
                cmd.Parameters.Add("@location", System.Data.SqlDbType.NVarChar);
                cmd.Parameters.Add("@accepted_win", System.Data.SqlDbType.Int);

                cmd.Parameters["@org_id"].Value = iInsuranceCarrier.OrgId;
                // Enum properties are cast to short before they reach Int parameters, so the
                // database stores each enum's numeric value. Renumbering one of these enums would
                // change the meaning of rows that are already stored.
                cmd.Parameters["@insForm_typ"].Value = (short)iInsuranceCarrier.InsuranceForm;
                cmd.Parameters["@net_typ"].Value = (short)iInsuranceCarrier.Network;
                cmd.Parameters["@enc_typ"].Value = (short)iInsuranceCarrier.EncryptionType;
                cmd.Parameters["@ver_typ"].Value = (short)iInsuranceCarrier.TransactionVersion;
                cmd.Parameters["@scpg_id"].Value = iInsuranceCarrier.ServiceCodeGroupId;
                cmd.Parameters["@status"].Value = (short)iInsuranceCarrier.Status;
                cmd.Parameters["@name"].Value = iInsuranceCarrier.Name;
                cmd.Parameters["@carrierId"].Value = iInsuranceCarrier.CarrierId;
                cmd.Parameters["@edi_options"].Value = iInsuranceCarrier.EDIOptions;
                cmd.Parameters["@notes"].Value = iInsuranceCarrier.Notes;
                cmd.Parameters["@trans_prefix"].Value = iInsuranceCarrier.TransPrefix;
                cmd.Parameters["@phone"].Value = iInsuranceCarrier.Phone;
                cmd.Parameters["@fax"].Value = iInsuranceCarrier.Fax;
                cmd.Parameters["@email"].Value = iInsuranceCarrier.Email;
                cmd.Parameters["@other"].Value = iInsuranceCarrier.Other;
                cmd.Parameters["@contact"].Value = iInsuranceCarrier.Contact;
                // Location is written through its ValueDB form, not as the object itself.
                cmd.Parameters["@location"].Value = iInsuranceCarrier.Location.ValueDB;
                cmd.Parameters["@accepted_win"].Value = iInsuranceCarrier.AcceptedWindow;

                // @id is both input and output. The carrier's current id goes in, and whatever the
                // procedure leaves in the parameter comes back, so a newly inserted carrier learns
                // the id it was given.
                cmd.Parameters.Add("@id", System.Data.SqlDbType.Int);
                cmd.Parameters["@id"].Direction = System.Data.ParameterDirection.InputOutput;
                cmd.Parameters["@id"].Value = iInsuranceCarrier.Id;
                try
                {
                    cmd.ExecuteNonQuery();
                    // The output is read only after ExecuteNonQuery has returned. If the procedure
                    // leaves it as DBNull, Convert.ToInt32 throws, and the catch below puts that
                    // into err with Id left as it was.
                    iInsuranceCarrier.Id = System.Convert.ToInt32(cmd.Parameters["@id"].Value);
                }
                catch (Exception e)
                {
                    // Any SQL or conversion failure is stored in err instead of propagating, and
                    // the carrier is still returned to the caller.
                    err = e;
                }
                finally
                {
                    // The command is disposed before the connection is closed, whether or not the
                    // call succeeded.
                    if (cmd != null) cmd.Dispose();
                    if (conn != null) { conn.Close(); conn.Dispose(); }
                }
            }
            return iInsuranceCarrier;
        }
        /// <summary>
        /// Convenience overload that packs the organization id into the argument-array form, which
        /// the remote path serializes whole.
        /// </summary>
        public static List<InsuranceCarrier> CarrierGetAll(int iOrgId, out Exception err)
        {
            return CarrierGetAll(new object[] { iOrgId }, out err);
        }
        /// <summary>
        /// Returns the carriers an organization can see. The list is empty, never null, when
        /// nothing matches. iArgs[0] must hold the organization id in a form Convert.ToInt32
        /// accepts, such as an int or numeric text.
        /// </summary>
        public static List<InsuranceCarrier> CarrierGetAll(object[] iArgs, out Exception err)
        {
            err = null;
            List<InsuranceCarrier> carrierList = new List<InsuranceCarrier>();
            if (AppSettings.IsNetwork && (!AppSettings.IsServer))
            {
                // The remote branch uses JSON rather than socket XML. The whole argument array is
                // serialized and posted to the DAO Web API under the caller name for
                // CarrierGetAll, and the response body is stored back into the same variable.
                var l_jsonReq = Newtonsoft.Json.JsonConvert.SerializeObject(iArgs);
                l_jsonReq = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("CarrierGetAll"), l_jsonReq, MethodType.Post, out err, ""); //"" empty baseUrl specifies use global 
                // A blank or whitespace response counts as no data, so the empty list is returned
                // with err still null.
                if (err == null && !System.String.IsNullOrWhiteSpace(l_jsonReq))
                {
                    carrierList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<BLUE.Abstract.Financial.InsuranceCarrier>>(l_jsonReq);
                }
            }
            else
            {
                int l_OrgId = Convert.ToInt32(iArgs[0]);
                // Second org_id the query accepts besides the caller's own. It is 0 unless the
                // exclusion check below finds a match.
                int l_deductTo = 0;
                // Looks for an active exclusion of the InsCarriers table for this organization.
                // When one exists (an Id above -1), the second owner id switches from 0 to -1, so
                // the rows owned by 0 are no longer included.
                var l_exOrg = Generic.OrganizationDAO.ExclusionOrgGet(l_OrgId, -1, "InsCarriers", -1, StatusType.Active, out err);
                // If the exclusion lookup fails, l_deductTo stays 0 and the query still runs. err
                // is not reset, so the caller can get a filled list together with the lookup's
                // error.
                if (err == null && l_exOrg.Id > -1)
                    l_deductTo = -1;
                
                SqlConnection conn = ConnectionManager.SqlConnect();
                // Worked example: for org 12 with no exclusion the filter is org_id = 0 OR org_id
                // = 12; with an exclusion it is org_id = -1 OR org_id = 12. Rows with status 4 are
                // left out, and the result is sorted by name.
                SqlCommand cmd = new SqlCommand("SELECT * FROM InsCarriers WHERE ((org_id = " + l_deductTo + " OR org_id = " + l_OrgId + ") AND status != 4 ) ORDER BY name", conn);
                cmd.CommandType = System.Data.CommandType.Text;
                SqlDataReader reader = null;
                try
                {
                    reader = cmd.ExecuteReader();
                    // HasRows guards the loop, so an empty result leaves the list empty and err
                    // null.
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            // The reader constructor maps the current row's columns into a
                            // carrier, one object per row.
                            InsuranceCarrier o = new InsuranceCarrier(reader);
                            carrierList.Add(o);
                        }
                    }
                }
                catch (Exception e)
                {
                    err = e;
                }
                finally
                {
                    // The reader is closed first because an open reader keeps the connection busy.
                    // Then the command is disposed and the connection closed.
                    if (reader != null)
                    {
                        reader.Close();
                        reader.Dispose();
                    }
                    if (cmd != null) cmd.Dispose();
                    if (conn != null) { conn.Close(); conn.Dispose(); }
                }
            }
            return carrierList;
        }
        /// <summary>
        /// Loads one carrier by its row id. When no row matches, the default-constructed carrier is
        /// returned with err null, so callers distinguish "not found" by inspecting the object, not
        /// by err.
        /// </summary>
        public static InsuranceCarrier CarrierGetById(int iId, int iOrgId, out Exception err)
        {
            err = null;
            InsuranceCarrier o = new InsuranceCarrier();
            if (AppSettings.IsNetwork && (!AppSettings.IsServer))
            {
                System.Net.Sockets.SocketException sockErr = null;
                // Arguments travel in the o attribute as a comma-separated list in a fixed order,
                // here the id and then the organization id.
                string l_xmlReq = "<r C='ic.gbi' o='" + iId + "," + iOrgId + "' />";
                string l_xmlRet = VSocketRef.SocketSend(l_xmlReq, ref err, ref sockErr);
                if (sockErr == null && err == null)
                {
                    // The reply is parsed as a single carrier's XML.
                    o = new InsuranceCarrier(l_xmlRet, XmlStringTypes.FromDAO);
                }
            }
            else
            {
                SqlConnection conn = ConnectionManager.SqlConnect();
                // The filter is on the primary id column only.
                SqlCommand cmd = new SqlCommand("SELECT * FROM InsCarriers WHERE (id = " + iId + ")", conn);
                cmd.CommandType = System.Data.CommandType.Text;
                SqlDataReader reader = null;
                try
                {
                    reader = cmd.ExecuteReader();
                    if (reader.HasRows)
                    {
                        // Only the first row is read, since the query targets one id.
                        reader.Read();
                        o = new InsuranceCarrier(reader);
                    }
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
                    if (cmd != null) cmd.Dispose();
                    if (conn != null) { conn.Close(); conn.Dispose(); }
                }
            }
            return o;
        }
        /// <summary>
        /// Looks up by the carrierId column rather than the row id. The local query filters on
        /// carrierId alone and reads only the first row, so when several rows share a carrierId,
        /// which one comes back depends on the order the database returns them.
        /// </summary>
        public static InsuranceCarrier CarrierGetByCarrierId(int iCarrierId, int iOrgId, out Exception err)
        {
            err = null;
            InsuranceCarrier o = new InsuranceCarrier();
            if (AppSettings.IsNetwork && (!AppSettings.IsServer))
            {
                System.Net.Sockets.SocketException sockErr = null;
                // Same request shape as CarrierGetById but with a different command name, carrier
                // id first and organization second.
                string l_xmlReq = "<r C='ic.gbci' o='" + iCarrierId + "," + iOrgId + "' />";
                string l_xmlRet = VSocketRef.SocketSend(l_xmlReq, ref err, ref sockErr);
                if (sockErr == null && err == null)
                {
                    o = new InsuranceCarrier(l_xmlRet, XmlStringTypes.FromDAO);
                }
            }
            else
            {
                SqlConnection conn = ConnectionManager.SqlConnect();
                SqlCommand cmd = new SqlCommand("SELECT * FROM InsCarriers WHERE (carrierId = " + iCarrierId + ")", conn);
                cmd.CommandType = System.Data.CommandType.Text;
                SqlDataReader reader = null;
                try
                {
                    reader = cmd.ExecuteReader();
                    if (reader.HasRows)
                    {
                        reader.Read();
                        o = new InsuranceCarrier(reader);
                    }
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
                    if (cmd != null) cmd.Dispose();
                    if (conn != null) { conn.Close(); conn.Dispose(); }
                }
            }
            return o;
        }
        /// <summary>
        /// Same carrierId lookup, restricted locally to the organization as well and returned as a
        /// list. The local branch adds at most the first matching row, while the remote branch adds
        /// one carrier per element in the reply.
        /// </summary>
        public static List<InsuranceCarrier> CarriersGetByCarrierId(int iCarrierId, int iOrgId, out Exception err)
        {
            err = null;
            List<InsuranceCarrier> carList = new List<InsuranceCarrier>();
            if (AppSettings.IsNetwork && (!AppSettings.IsServer))
            {
                System.Net.Sockets.SocketException sockErr = null;
                string l_xmlReq = "<r C='ic.gbcis' o='" + iCarrierId + "," + iOrgId + "' />";
                string l_xmlRet = VSocketRef.SocketSend(l_xmlReq, ref err, ref sockErr);
                if (sockErr == null && err == null)
                {
                    XmlDocument l_xmlDoc = new XmlDocument();
                    l_xmlDoc.LoadXml(l_xmlRet);
                    // Each child of the reply's root element is one serialized carrier, and an
                    // empty root yields an empty list. LoadXml runs outside any try, so reply text
                    // that is not well-formed XML throws to the caller instead of landing in err.
                    foreach (XmlNode l_node in l_xmlDoc.DocumentElement.ChildNodes)
                    {
                        carList.Add(new InsuranceCarrier(l_node, XmlStringTypes.FromDAO));
                    }
                }
            }
            else
            {
                SqlConnection conn = ConnectionManager.SqlConnect();
                SqlCommand cmd = new SqlCommand("SELECT * FROM InsCarriers WHERE (carrierId = " + iCarrierId + " AND org_id = " + iOrgId + ")" , conn);
                cmd.CommandType = System.Data.CommandType.Text;
                SqlDataReader reader = null;
                try
                {
                    reader = cmd.ExecuteReader();
                    if (reader.HasRows)
                    {
                        reader.Read();
                        InsuranceCarrier o = new InsuranceCarrier(reader);
                        carList.Add(o);
                    }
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
                    if (cmd != null) cmd.Dispose();
                    if (conn != null) { conn.Close(); conn.Dispose(); }
                }
            }
            return carList;
        }
        /// <summary>
        /// Narrows the carrierId lookup to one organization and one network type. The enum is sent
        /// and compared as its short value, so a network enum value of 2 gives net_typ = 2 in the
        /// query and 2 as the third argument in the request.
        /// </summary>
        public static InsuranceCarrier CarrierGetByCarrierIdNet(int iCarrierId, int iOrgId, InsuranceNetworkTypes iInsNetwork, out Exception err)
        {
            err = null;
            InsuranceCarrier o = new InsuranceCarrier();
            if (AppSettings.IsNetwork && (!AppSettings.IsServer))
            {
                System.Net.Sockets.SocketException sockErr = null;
                string l_xmlReq = "<r C='ic.gbcin' o='" + iCarrierId + "," + iOrgId + "," + ((short)iInsNetwork) + "' />";
                string l_xmlRet = VSocketRef.SocketSend(l_xmlReq, ref err, ref sockErr);
                if (sockErr == null && err == null)
                {
                    o = new InsuranceCarrier(l_xmlRet, XmlStringTypes.FromDAO);
                }
            }
            else
            {
                SqlConnection conn = ConnectionManager.SqlConnect();
                // All three conditions must match. Only the first row is read.
                SqlCommand cmd = new SqlCommand("SELECT * FROM InsCarriers WHERE (carrierId = " + iCarrierId + " AND org_id = " + iOrgId + " AND net_typ = " + ((short)iInsNetwork) + ")", conn);
                cmd.CommandType = System.Data.CommandType.Text;
                SqlDataReader reader = null;
                try
                {
                    reader = cmd.ExecuteReader();
                    if (reader.HasRows)
                    {
                        reader.Read();
                        o = new InsuranceCarrier(reader);
                    }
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
                    if (cmd != null) cmd.Dispose();
                    if (conn != null) { conn.Close(); conn.Dispose(); }
                }
            }
            return o;
        }
        /// <summary>
        /// Sets a carrier's status. The first argument is compared with the id column, not with
        /// carrierId, and the organization must match too. Remote success is a reply of exactly
        /// "1". Locally, success only means the UPDATE did not throw, because the affected-row
        /// count is not checked, so an id that matches nothing still returns true.
        /// </summary>
        public static bool CarrierUpdateStatus(int iCarrierId, int iOrgId, StatusType iStatus, out Exception err)
        {
            err = null;
            bool ret = false;
            if (AppSettings.IsNetwork && (!AppSettings.IsServer))
            {
                System.Net.Sockets.SocketException sockErr = null;
                var l_xmlReq = new StringBuilder();
                // The status travels as its short value after the ids, in that order.
                l_xmlReq.Append("<r C='ic.us' o='" + iCarrierId + "," + iOrgId + "," + ((short)iStatus) + "' />");

                string l_xmlRet = VSocketRef.SocketSend(l_xmlReq.ToString(), ref err, ref sockErr);
                if (sockErr == null && err == null)
                {
                    ret = (l_xmlRet == "1");
                }
            }
            else
            {
                SqlConnection conn = ConnectionManager.SqlConnect();
                // Example: arguments 15, 3 and a status whose value is 4 give UPDATE InsCarriers
                // SET status = 4 WHERE (id = 15 AND org_id = 3).
                SqlCommand cmd = new SqlCommand("UPDATE InsCarriers SET status = " + ((short)iStatus) + " WHERE (id = "
                    + iCarrierId + " AND org_id = " + iOrgId + ")", conn);

                cmd.CommandType = System.Data.CommandType.Text;
                try
                {
                    cmd.ExecuteNonQuery();
                    ret = true;
                }
                catch (Exception e)
                {
                    err = e;
                }
                finally
                {
                    if (cmd != null) cmd.Dispose();
                    if (conn != null) { conn.Close(); conn.Dispose(); }
                }
            }
            return ret;
        }
        #endregion

        #region InsurancePlanAjustments
        public static InsurancePlanAjustments PlanAjustmentsSave(InsurancePlanAjustments iInsurancePlanAjustments, out Exception err)
        {
            err = null;
            if (AppSettings.IsNetwork && (!AppSettings.IsServer))
            {
                System.Net.Sockets.SocketException sockErr = null;
                string l_xmlReq = "<r C='ipa.s'>" +
                               iInsurancePlanAjustments.ToXmlString() + "</r>";
                string l_xmlRet = VSocketRef.SocketSend(l_xmlReq, ref err, ref sockErr);
                if (sockErr == null && err == null)
                {
                    iInsurancePlanAjustments = new InsurancePlanAjustments(l_xmlRet, XmlStringTypes.FromDAO);
                }
            }
            else
            {
                SqlConnection conn = ConnectionManager.SqlConnect();
                SqlCommand cmd = new SqlCommand("InsurancePlanAjustmentsSave", conn);
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                // Five fields plus @id. The plan adjustment text and the total deductible paid are
                // both sent as NVarChar text, not as numbers.
                cmd.Parameters.Add("@planAjustAsOf", System.Data.SqlDbType.DateTime);
                cmd.Parameters.Add("@policyId", System.Data.SqlDbType.Int);
                cmd.Parameters.Add("@planAjustm", System.Data.SqlDbType.NVarChar);
                cmd.Parameters.Add("@totalDedPaid", System.Data.SqlDbType.NVarChar);
                cmd.Parameters.Add("@status", System.Data.SqlDbType.Int);

                cmd.Parameters["@status"].Value = (short)iInsurancePlanAjustments.Status;
                cmd.Parameters["@planAjustAsOf"].Value = iInsurancePlanAjustments.PlanAjustAsOf;
                cmd.Parameters["@policyId"].Value = iInsurancePlanAjustments.PolicyId;
                cmd.Parameters["@planAjustm"].Value = iInsurancePlanAjustments.PlanAjustm;
                cmd.Parameters["@totalDedPaid"].Value = iInsurancePlanAjustments.TotalDedPaid;

                cmd.Parameters.Add("@id", System.Data.SqlDbType.Int);
                cmd.Parameters["@id"].Direction = System.Data.ParameterDirection.InputOutput;
                cmd.Parameters["@id"].Value = iInsurancePlanAjustments.Id;
                try
                {
                    cmd.ExecuteNonQuery();
                    iInsurancePlanAjustments.Id = System.Convert.ToInt32(cmd.Parameters["@id"].Value);
                }
                catch (Exception e)
                {
                    err = e;
                }
                finally
                {
                    if (cmd != null) cmd.Dispose();
                    if (conn != null) { conn.Close(); conn.Dispose(); }
                }
            }
            return iInsurancePlanAjustments;
        }
        /// <summary>
        /// Fetches the adjustment row for a policy. Each branch returns from inside itself. Only
        /// the first row is read, and a missing row yields a default-constructed object with err
        /// null.
        /// </summary>
        public static InsurancePlanAjustments PlanAjustmentsGetByPolId(int ipolicyId, out Exception err)
        {
            err = null;
            if (AppSettings.IsNetwork && (!AppSettings.IsServer))
            {
                string func = "<r C='ipa.gbpi' o='" + ipolicyId + "' />";
                System.Net.Sockets.SocketException sockErr = null; var l_xmlReq = func.ToString();
                func = null;
                string l_xmlRet = VSocketRef.SocketSend(l_xmlReq, ref err, ref sockErr);
                // The default object is created before checking the reply, so a failed remote call
                // still returns a non-null object.
                InsurancePlanAjustments o = new InsurancePlanAjustments();
                if (sockErr == null && err == null)
                {
                    o = new InsurancePlanAjustments(l_xmlRet, XmlStringTypes.FromDAO);
                }
                return o;
            }
            else
            {
                SqlConnection conn = ConnectionManager.SqlConnect();
                // Filter on policy_id only; status is not part of it, so an adjustment is found
                // whatever its status.
                SqlCommand cmd = new SqlCommand("SELECT * FROM InsurancePlanAjustments WHERE ( policy_id = " + ipolicyId + ")", conn);
                cmd.CommandType = System.Data.CommandType.Text;
                SqlDataReader reader = null;
                InsurancePlanAjustments o = new InsurancePlanAjustments();
                try
                {
                    reader = cmd.ExecuteReader();
                    if (reader.HasRows)
                    {
                        reader.Read();
                        o = new InsurancePlanAjustments(reader);
                    }
                }
                catch (Exception e)
                {
                    err = e;
                    // Unlike most local failures in this class, this one is also written to the
                    // log through LogDAO as well as returned in err. The label it uses is the same
                    // one CodeCoverageItemGetByPolId uses, so entries from the two share a name.
                    LogDAO.Write("InsuranceDAO.GetByPolId", "BLUE", e, EventLogEntryType.Error, true);
                }
                finally
                {
                    if (reader != null)
                    {
                        reader.Close();
                        reader.Dispose();
                    }
                    if (cmd != null) cmd.Dispose();
                    if (conn != null) { conn.Close(); conn.Dispose(); }
                }
                return o;
            }
        }
        /// <summary>
        /// Sets a plan adjustment's status by row id alone. Success follows the same rules as
        /// CarrierUpdateStatus: a reply of "1" remotely, no exception locally.
        /// </summary>
        public static bool PlanAjustmentsUpdateStatus(int iId, StatusType iStatus, out Exception err)
        {
            err = null;
            bool ret = false;
            if (AppSettings.IsNetwork && (!AppSettings.IsServer))
            {
                System.Net.Sockets.SocketException sockErr = null;
                var l_xmlReq = new StringBuilder();
                l_xmlReq.Append("<r C='ipa.us' o='" + iId + "," + ((short)iStatus) + "' />");

                string l_xmlRet = VSocketRef.SocketSend(l_xmlReq.ToString(), ref err, ref sockErr);
                if (sockErr == null && err == null)
                {
                    ret = (l_xmlRet == "1");
                }
            }
            else
            {
                SqlConnection conn = ConnectionManager.SqlConnect();
                // No organization condition, so any row with that id is updated.
                SqlCommand cmd = new SqlCommand("UPDATE InsurancePlanAjustments SET status = " +
                                                    ((short)iStatus) + " WHERE id = " + iId, conn);

                cmd.CommandType = System.Data.CommandType.Text;
                try
                {
                    cmd.ExecuteNonQuery();
                    ret = true;
                }
                catch (Exception e)
                {
                    err = e;
                }
                finally
                {
                    if (cmd != null) cmd.Dispose();
                    if (conn != null) { conn.Close(); conn.Dispose(); }
                }
            }
            return ret;
        }
        #endregion

        #region InsuranceCodeCoverageItem
        /// <summary>
        /// Saves one coverage item inside a transaction the caller started. The caller owns iConn
        /// and iTrx: only the command is disposed here, so the connection stays open for more work,
        /// and the caller must commit or roll back and then close it. The remote branch does not
        /// use either argument.
        /// </summary>
        public static InsuranceCodeCoverageItem CodeCoverageItemSave(InsuranceCodeCoverageItem iInsuranceCodeCoverageItem, SqlConnection iConn, SqlTransaction iTrx, out Exception err)
        {
            err = null;
            if (AppSettings.IsNetwork && (!AppSettings.IsServer))
            {
                System.Net.Sockets.SocketException sockErr = null;
                string l_xmlReq = "<r C='icci.s'>" +
                               iInsuranceCodeCoverageItem.ToXmlString() + "</r>";
                string l_xmlRet = VSocketRef.SocketSend(l_xmlReq, ref err, ref sockErr);
                if (sockErr == null && err == null)
                {
                    iInsuranceCodeCoverageItem = new InsuranceCodeCoverageItem(l_xmlRet, XmlStringTypes.FromDAO);
                }
            }
            else
            {
                // The command joins iTrx. SqlClient refuses to run a command on a connection that
                // has a pending local transaction unless the command carries that transaction, so
                // dropping this argument would make ExecuteNonQuery throw.
                SqlCommand cmd = new SqlCommand("InsCodeCovItemsSave", iConn, iTrx);
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.Parameters.Add("@sCode", System.Data.SqlDbType.Int);
                cmd.Parameters.Add("@eCode", System.Data.SqlDbType.Int);
                cmd.Parameters.Add("@max", System.Data.SqlDbType.Int);
                cmd.Parameters.Add("@class", System.Data.SqlDbType.Int);
                cmd.Parameters.Add("@des", System.Data.SqlDbType.NVarChar);
                cmd.Parameters.Add("@typ", System.Data.SqlDbType.Int);
                cmd.Parameters.Add("@status", System.Data.SqlDbType.Int);
                cmd.Parameters.Add("@policy_id", System.Data.SqlDbType.Int);

                // Enum fields such as status, classification and type go in as short values; the
                // code range, max and policy id go in as given.
                cmd.Parameters["@status"].Value = (short)iInsuranceCodeCoverageItem.Status;
                cmd.Parameters["@sCode"].Value = iInsuranceCodeCoverageItem.StartCode;
                cmd.Parameters["@eCode"].Value = iInsuranceCodeCoverageItem.EndCode;
                cmd.Parameters["@max"].Value = iInsuranceCodeCoverageItem.Max;
                cmd.Parameters["@class"].Value = (short)iInsuranceCodeCoverageItem.Classification;
                cmd.Parameters["@des"].Value = iInsuranceCodeCoverageItem.Description;
                cmd.Parameters["@typ"].Value = (short)iInsuranceCodeCoverageItem.Type;
                cmd.Parameters["@policy_id"].Value = iInsuranceCodeCoverageItem.PolicyId;

                cmd.Parameters.Add("@id", System.Data.SqlDbType.Int);
                cmd.Parameters["@id"].Direction = System.Data.ParameterDirection.InputOutput;
                // Id in, id out: an existing item keeps its id and a new one receives the id the
                // procedure returns.
                cmd.Parameters["@id"].Value = iInsuranceCodeCoverageItem.Id;
                try
                {
                    cmd.ExecuteNonQuery();
                    // The id is written back onto the same object, which PolicySave then stores
                    // back into the policy's item list.
                    iInsuranceCodeCoverageItem.Id = System.Convert.ToInt32(cmd.Parameters["@id"].Value);
                }
                catch (Exception e)
                {
                    err = e;
                }
                finally
                {
                    if (cmd != null) cmd.Dispose();
                }
            }
            return iInsuranceCodeCoverageItem;
        }
        /// <summary>
        /// Returns the coverage items of one status for a policy, as a list that is empty rather
        /// than null when nothing matches. A policy id of -1 is a sentinel for items tied to no
        /// policy: the filter becomes policy_id is null. PolicyGetById and
        /// PolicyGetBySubscriberClientId use this to fall back to those items when a policy has
        /// none of its own.
        /// </summary>
        public static List<InsuranceCodeCoverageItem> CodeCoverageItemGetByPolId(int ipolicyId, StatusType iStatus, out Exception err)
        {
            err = null;
            List<InsuranceCodeCoverageItem> l_list = new List<InsuranceCodeCoverageItem>();
            if (AppSettings.IsNetwork && (!AppSettings.IsServer))
            {
                // The policy id and the status value travel in that order.
                string func = "<r C='icci.gbpi' o='" + ipolicyId + "," + ((short)iStatus) + "' />";
                System.Net.Sockets.SocketException sockErr = null; var l_xmlReq = func.ToString();
                string l_xmlRet = VSocketRef.SocketSend(l_xmlReq, ref err, ref sockErr);
                l_xmlReq = null;
                if (sockErr == null && err == null)
                {
                    XmlDocument l_xmlDoc = new XmlDocument();
                    l_xmlDoc.LoadXml(l_xmlRet);
                    // One coverage item per child element of the reply's root.
                    foreach (XmlNode l_node in l_xmlDoc.DocumentElement.ChildNodes)
                    {
                        l_list.Add(new InsuranceCodeCoverageItem(l_node, XmlStringTypes.FromDAO));
                    }
                }
                return l_list;
            }
            else
            {
                SqlConnection conn = ConnectionManager.SqlConnect();
                // Example: (5, Active) gives policy_id = 5 AND status = Active's value, while (-1,
                // Active) gives policy_id is null AND status = Active's value. A -1 can never
                // match a real policy_id because of this switch.
                SqlCommand cmd = new SqlCommand("SELECT * FROM InsCodeCovItems WHERE ( policy_id " + (ipolicyId == -1 ? " is null " : " = " + ipolicyId) + " AND status = " + ((short)iStatus) + ")", conn);
                cmd.CommandType = System.Data.CommandType.Text;
                SqlDataReader reader = null;
                try
                {
                    reader = cmd.ExecuteReader();
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            InsuranceCodeCoverageItem o = new InsuranceCodeCoverageItem(reader);
                            l_list.Add(o);
                        }
                    }
                }
                catch (Exception e)
                {
                    err = e;
                    // Logged as well as returned in err, under the same label as
                    // PlanAjustmentsGetByPolId.
                    LogDAO.Write("InsuranceDAO.GetByPolId", "BLUE", e, EventLogEntryType.Error, true);
                }
                finally
                {
                    if (reader != null)
                    {
                        reader.Close();
                        reader.Dispose();
                    }
                    if (cmd != null) cmd.Dispose();
                    if (conn != null) { conn.Close(); conn.Dispose(); }
                }
                return l_list;
            }
        }
        /// <summary>
        /// Sets a coverage item's status by row id alone. A reply of "1" means success remotely,
        /// and the absence of an exception means success locally.
        /// </summary>
        public static bool CodeCoverageUpdateStatus(int iId, StatusType iStatus, out Exception err)
        {
            err = null;
            bool ret = false;
            if (AppSettings.IsNetwork && (!AppSettings.IsServer))
            {
                System.Net.Sockets.SocketException sockErr = null;
                var l_xmlReq = new StringBuilder();
                l_xmlReq.Append("<r C='icci.us' o='" + iId + "," + ((short)iStatus) + "' />");

                string l_xmlRet = VSocketRef.SocketSend(l_xmlReq.ToString(), ref err, ref sockErr);
                if (sockErr == null && err == null)
                {
                    ret = (l_xmlRet == "1");
                }
            }
            else
            {
                SqlConnection conn = ConnectionManager.SqlConnect();
                SqlCommand cmd = new SqlCommand("UPDATE InsCodeCovItems SET status = " +
                                            ((short)iStatus) + " WHERE id = " + iId, conn);

                cmd.CommandType = System.Data.CommandType.Text;
                try
                {
                    cmd.ExecuteNonQuery();
                    ret = true;
                }
                catch (Exception e)
                {
                    err = e;
                }
                finally
                {
                    if (cmd != null) cmd.Dispose();
                    if (conn != null) { conn.Close(); conn.Dispose(); }
                }
            }
            return ret;
        }
        #endregion

        #region InsurancePolicy
        /// <summary>
        /// Saves a policy and then its coverage items, all on the caller's connection and
        /// transaction, which this method leaves open just as CodeCoverageItemSave does. The policy
        /// is written first because each item needs the policy's id as its PolicyId. The return
        /// value can be a different object from the argument, either the server's copy or the
        /// reloaded copy described below.
        /// </summary>
        public static InsurancePolicy PolicySave(InsurancePolicy iInsurancePolicy, SqlConnection iConn, SqlTransaction iTrx, out Exception err)
        {
            err = null;
            if (AppSettings.IsNetwork && (!AppSettings.IsServer))
            {
                System.Net.Sockets.SocketException sockErr = null;
                string l_xmlReq = "<r C='ip.s'>" +
                               iInsurancePolicy.ToXmlString() + "</r>";
                string l_xmlRet = VSocketRef.SocketSend(l_xmlReq, ref err, ref sockErr);
                if (sockErr == null && err == null)
                {
                    iInsurancePolicy = new InsurancePolicy(l_xmlRet, XmlStringTypes.FromDAO);
                }
            }
            else
            {
                // The command carries the caller's transaction so that the policy row and its
                // items commit or roll back together.
                SqlCommand cmd = new SqlCommand("InsPolicysSave", iConn, iTrx);
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.Parameters.Add("@org_id", System.Data.SqlDbType.Int);
                cmd.Parameters.Add("@off_id", System.Data.SqlDbType.Int);
                cmd.Parameters.Add("@ref_id", System.Data.SqlDbType.Int);
                cmd.Parameters.Add("@payee_typ", System.Data.SqlDbType.Int);
                cmd.Parameters.Add("@subsCardNo", System.Data.SqlDbType.NVarChar);
                cmd.Parameters.Add("@policyNo", System.Data.SqlDbType.NVarChar);
                cmd.Parameters.Add("@policyDiv", System.Data.SqlDbType.NVarChar);
                cmd.Parameters.Add("@policyDesc", System.Data.SqlDbType.NVarChar);
                cmd.Parameters.Add("@subsId", System.Data.SqlDbType.NVarChar);
                cmd.Parameters.Add("@subsclient_id", System.Data.SqlDbType.Int);
                cmd.Parameters.Add("@companyName", System.Data.SqlDbType.NVarChar);
                cmd.Parameters.Add("@cardseq", System.Data.SqlDbType.Int);
                cmd.Parameters.Add("@bandNo", System.Data.SqlDbType.Int);
                cmd.Parameters.Add("@familyNo", System.Data.SqlDbType.Int);
                cmd.Parameters.Add("@planflag_typ", System.Data.SqlDbType.Int);
                cmd.Parameters.Add("@remarksCode", System.Data.SqlDbType.Int);
                cmd.Parameters.Add("@insCarrier_id", System.Data.SqlDbType.Int);
                cmd.Parameters.Add("@scpg_id", System.Data.SqlDbType.Int);
                cmd.Parameters.Add("@recall_interval", System.Data.SqlDbType.Int);
                cmd.Parameters.Add("@recall_interval_typ", System.Data.SqlDbType.Int);
                cmd.Parameters.Add("@date_anniversary", System.Data.SqlDbType.DateTime);
                cmd.Parameters.Add("@date_asof", System.Data.SqlDbType.DateTime);
                cmd.Parameters.Add("@depAge", System.Data.SqlDbType.Int);
                cmd.Parameters.Add("@stuCovTil", System.Data.SqlDbType.Int);
                cmd.Parameters.Add("@submission_typ", System.Data.SqlDbType.Int);
                cmd.Parameters.Add("@options", System.Data.SqlDbType.NVarChar);
                cmd.Parameters.Add("@planDetails", System.Data.SqlDbType.NVarChar);
                cmd.Parameters.Add("@planAdj", System.Data.SqlDbType.NVarChar);
                cmd.Parameters.Add("@totalDedPaid", System.Data.SqlDbType.NVarChar);
                // Notes go as NText; the other text fields go as NVarChar.
                cmd.Parameters.Add("@notes", System.Data.SqlDbType.NText);
                cmd.Parameters.Add("@status", System.Data.SqlDbType.Int);
                cmd.Parameters.Add("@createdBy_id", System.Data.SqlDbType.Int);

                cmd.Parameters["@org_id"].Value = iInsurancePolicy.OrgId;
                cmd.Parameters["@off_id"].Value = iInsurancePolicy.OffId;
                cmd.Parameters["@ref_id"].Value = iInsurancePolicy.RefId;
                cmd.Parameters["@payee_typ"].Value = (short)iInsurancePolicy.Payee;
                cmd.Parameters["@subsCardNo"].Value = iInsurancePolicy.SubscriberCardNumber;
                cmd.Parameters["@policyNo"].Value = iInsurancePolicy.PolicyPlanN;
                cmd.Parameters["@policyDiv"].Value = iInsurancePolicy.PolicyDivSec;
                cmd.Parameters["@policyDesc"].Value = iInsurancePolicy.PolicyDescription;
                cmd.Parameters["@subsId"].Value = iInsurancePolicy.SubscriberId;
                cmd.Parameters["@subsclient_id"].Value = iInsurancePolicy.SubscriberClientId;
                cmd.Parameters["@companyName"].Value = iInsurancePolicy.CompanyName;
                cmd.Parameters["@cardseq"].Value = iInsurancePolicy.CardSequence;
                cmd.Parameters["@bandNo"].Value = iInsurancePolicy.BandNumber;
                cmd.Parameters["@familyNo"].Value = iInsurancePolicy.FamilyNumber;
                cmd.Parameters["@planflag_typ"].Value = iInsurancePolicy.PlanFlag;
                cmd.Parameters["@remarksCode"].Value = (short)iInsurancePolicy.RemarksCode;
                cmd.Parameters["@insCarrier_id"].Value = iInsurancePolicy.InsuranceCarrierId;
                cmd.Parameters["@scpg_id"].Value = iInsurancePolicy.ServiceCodeGroupId;
                cmd.Parameters["@recall_interval"].Value = iInsurancePolicy.RecallIntervalValue;
                cmd.Parameters["@recall_interval_typ"].Value = (short)iInsurancePolicy.RecallIntervalType;
                cmd.Parameters["@date_anniversary"].Value = iInsurancePolicy.AnniversaryDate;
                cmd.Parameters["@date_asof"].Value = iInsurancePolicy.PlanAjustAsOfDate;
                cmd.Parameters["@depAge"].Value = iInsurancePolicy.DependantAge;
                cmd.Parameters["@stuCovTil"].Value = (short)iInsurancePolicy.StudentCoveredUntil;
                cmd.Parameters["@submission_typ"].Value = (short)iInsurancePolicy.SubmitTo;
                cmd.Parameters["@options"].Value = iInsurancePolicy.Options;
                cmd.Parameters["@planDetails"].Value = iInsurancePolicy.PlanDetails;
                cmd.Parameters["@planAdj"].Value = iInsurancePolicy.PlanAjustm;
                cmd.Parameters["@totalDedPaid"].Value = iInsurancePolicy.TotalDedPaid;
                cmd.Parameters["@notes"].Value = iInsurancePolicy.Notes;
                cmd.Parameters["@status"].Value = (short)iInsurancePolicy.Status;
                cmd.Parameters["@createdBy_id"].Value = iInsurancePolicy.ByUserId;

                // As in the other saves, @id carries the current id in and the stored id out.
                cmd.Parameters.Add("@id", System.Data.SqlDbType.Int);
                cmd.Parameters["@id"].Direction = System.Data.ParameterDirection.InputOutput;
                cmd.Parameters["@id"].Value = iInsurancePolicy.Id;
                try
                {
                    cmd.ExecuteNonQuery();
                    // The id is read back before the items are saved, so a newly inserted policy
                    // hands its fresh id to them.
                    iInsurancePolicy.Id = System.Convert.ToInt32(cmd.Parameters["@id"].Value);

                    // Only items flagged ShoudSave are written. The others keep their old PolicyId
                    // and are left untouched.
                    if (iInsurancePolicy.CodeCoverageItems != null && iInsurancePolicy.CodeCoverageItems.Count > 0)
                    {
                        for (int i = 0; i < iInsurancePolicy.CodeCoverageItems.Count; i++)
                        {
                            if (iInsurancePolicy.CodeCoverageItems[i].ShoudSave)
                            {
                                // Each item is pointed at this policy before it is saved.
                                iInsurancePolicy.CodeCoverageItems[i].PolicyId = iInsurancePolicy.Id;
                                // Each saved item replaces its slot in the list. The loop stops at
                                // the first item that reports an error: err keeps that error, no
                                // exception is raised, and later items are not saved. Items saved
                                // before it are still inside the caller's transaction, so the
                                // caller decides whether to undo them, as ClientInsuranceSave does
                                // by rolling back.
                                iInsurancePolicy.CodeCoverageItems[i] = CodeCoverageItemSave(iInsurancePolicy.CodeCoverageItems[i], iConn, iTrx, out err);
                                if (err != null)
                                    break;
                            }
                        }
                    }
                }
                catch (SqlException sex)
                {
                    // Kept before the duplicate check so that any SqlException, whatever its
                    // number, is reported.
                    err = sex;
                    // SQL Server error 2627 is a unique-key violation. In that case a policy that
                    // has an id is reloaded by it, and the reload's result replaces err. A
                    // successful reload therefore returns the stored policy with err null. A new
                    // policy has no id to reload by, so it keeps the error.
                    if (sex.Number == 2627 && iInsurancePolicy.Id > 0)
                    {
                        iInsurancePolicy = PolicyGetById(iInsurancePolicy.Id, iInsurancePolicy.OrgId, CompactType.Simple, out err);
                    }
                }
                catch (Exception e)
                {
                    // Any other exception leaves err set and returns the policy as it stood. Id is
                    // already updated if ExecuteNonQuery had finished before the failure.
                    err = e;
                }
                finally
                {
                    // Only the command is disposed; iConn and iTrx remain the caller's to finish.
                    if (cmd != null) cmd.Dispose();
                }
            }
            return iInsurancePolicy;
        }
        /// <summary>
        /// Loads a policy by id within an organization and fills in its carrier and its active
        /// coverage items. Each nested lookup assigns err in turn, so the value left in err is
        /// whatever the last call made set. When no row matches, a default-constructed policy comes
        /// back with err null.
        /// </summary>
        public static InsurancePolicy PolicyGetById(int iId, int iOrgId, CompactType iCompactType, out Exception err)
        {
            err = null;
            InsurancePolicy o = new InsurancePolicy();
            if (AppSettings.IsNetwork && (!AppSettings.IsServer))
            {
                System.Net.Sockets.SocketException sockErr = null;
                // The compact type is sent as its int value, third after the id and the
                // organization.
                string l_xmlReq = "<r C='ip.gbi' o='" + iId + "," + iOrgId + "," + ((int)iCompactType) + "' />";
                string l_xmlRet = VSocketRef.SocketSend(l_xmlReq, ref err, ref sockErr);
                if (sockErr == null && err == null)
                {
                    o = new InsurancePolicy(l_xmlRet, XmlStringTypes.FromDAO);
                }
            }
            else
            {
                SqlConnection conn = ConnectionManager.SqlConnect();
                // The policy must belong to the given organization; an id from another
                // organization returns the default object.
                SqlCommand cmd = new SqlCommand("SELECT * FROM InsPolicys WHERE id = " + iId + "AND org_id = " + iOrgId, conn);
                cmd.CommandType = System.Data.CommandType.Text;
                SqlDataReader reader = null;
                try
                {
                    reader = cmd.ExecuteReader();
                    if (reader.HasRows)
                    {
                        reader.Read();
                        o = new InsurancePolicy(reader);
                        // Each nested lookup opens its own connection, so it can run while this
                        // method's reader is still open on the first connection.
                        o.Carrier = CarrierGetById(o.InsuranceCarrierId, iOrgId, out err);
                        // Only active coverage items tied to this policy's id are attached.
                        o.CodeCoverageItems = CodeCoverageItemGetByPolId(iId, StatusType.Active, out err);
                        // Fallback: when the policy has no active items of its own, the active
                        // items with no policy (sentinel -1) are attached instead. A policy
                        // therefore shows the unassigned items rather than an empty list.
                        if (o.CodeCoverageItems.Count == 0)
                        {
                            o.CodeCoverageItems = CodeCoverageItemGetByPolId(-1, StatusType.Active, out err);
                        }
                    }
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
                    if (cmd != null) cmd.Dispose();
                    if (conn != null) { conn.Close(); conn.Dispose(); }
                }
            }
            return o;
        }
        /// <summary>
        /// Returns every policy whose subscriber is the given client in the organization, each
        /// filled in the same way as PolicyGetById, including the fallback to unassigned coverage
        /// items. A missing match gives an empty list.
        /// </summary>
        public static List<InsurancePolicy> PolicyGetBySubscriberClientId(int iClientId, int iOrgId, CompactType iCompactType, out Exception err)
        {
            err = null;
            List<InsurancePolicy> o = new List<InsurancePolicy>();
            if (AppSettings.IsNetwork && (!AppSettings.IsServer))
            {
                System.Net.Sockets.SocketException sockErr = null;
                string l_xmlReq = "<r C='ip.gbsci' o='" + iClientId + "," + iOrgId + "," + ((int)iCompactType) + "' />";
                string l_xmlRet = VSocketRef.SocketSend(l_xmlReq, ref err, ref sockErr);
                if (sockErr == null && err == null)
                {
                    XmlDocument l_xmlDoc = new XmlDocument();
                    l_xmlDoc.LoadXml(l_xmlRet);
                    foreach (XmlNode l_node in l_xmlDoc.DocumentElement.ChildNodes)
                    {
                        // Each child element of the reply is one policy, already serialized by the
                        // server with whatever detail it includes.
                        o.Add(new InsurancePolicy(l_node, XmlStringTypes.FromDAO));
                    }
                }
            }
            else
            {
                SqlConnection conn = ConnectionManager.SqlConnect();
                SqlCommand cmd = new SqlCommand("SELECT * FROM InsPolicys WHERE subsclient_id = " + iClientId + "AND org_id = " + iOrgId, conn);
                cmd.CommandType = System.Data.CommandType.Text;
                SqlDataReader reader = null;
                try
                {
                    reader = cmd.ExecuteReader();
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            InsurancePolicy l_pol = new InsurancePolicy(reader);
                            // The carrier and items are loaded per row, which costs two or three
                            // extra queries for each policy returned.
                            l_pol.Carrier = CarrierGetById(l_pol.InsuranceCarrierId, iOrgId, out err);
                            // Uses the row's own id, so each policy gets its own items.
                            l_pol.CodeCoverageItems = CodeCoverageItemGetByPolId(l_pol.Id, StatusType.Active, out err);
                            if (l_pol.CodeCoverageItems.Count == 0)
                            {
                                l_pol.CodeCoverageItems = CodeCoverageItemGetByPolId(-1, StatusType.Active, out err);
                            }
                            // The policy is added after enrichment; an error from a nested lookup
                            // is recorded in err but does not stop the loop.
                            o.Add(l_pol);
                        }
                    }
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
                    if (cmd != null) cmd.Dispose();
                    if (conn != null) { conn.Close(); conn.Dispose(); }
                }
            }
            return o;
        }
        public static InsurancePolicy PolicyGetBySubscriberId(string iSubId, int iOrgId, CompactType iCompactType, out Exception err)
        {
            err = null;
            InsurancePolicy o = new InsurancePolicy();
            if (AppSettings.IsNetwork && (!AppSettings.IsServer))
            {
                System.Net.Sockets.SocketException sockErr = null;
                // On the remote path the text is placed into the o attribute as given, first in
                // the list.
                string l_xmlReq = "<r C='ip.gbsi' o='" + iSubId + "," + iOrgId + "," + ((int)iCompactType) + "' />";
                string l_xmlRet = VSocketRef.SocketSend(l_xmlReq, ref err, ref sockErr);
                if (sockErr == null && err == null)
                {
                    o = new InsurancePolicy(l_xmlRet, XmlStringTypes.FromDAO);
                }
            }
            else
            {
                SqlConnection conn = ConnectionManager.SqlConnect();
                SqlCommand cmd = new SqlCommand("SELECT * FROM InsPolicys WHERE subsId = @subsId AND org_id = " + iOrgId, conn);
                cmd.CommandType = System.Data.CommandType.Text;
                cmd.Parameters.Add("@subsId", System.Data.SqlDbType.NVarChar).Value = iSubId ?? "";
                SqlDataReader reader = null;
                try
                {
                    reader = cmd.ExecuteReader();
                    if (reader.HasRows)
                    {
                        reader.Read();
                        o = new InsurancePolicy(reader);
                    }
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
                    if (cmd != null) cmd.Dispose();
                    if (conn != null) { conn.Close(); conn.Dispose(); }
                }
            }
            return o;
        }
        /// <summary>
        /// Sets a policy's status by row id alone. Remote success is a reply of "1"; local success
        /// is the absence of an exception, whether or not a row changed.
        /// </summary>
        public static bool PolicyUpdateStatus(int iId, StatusType iStatus, out Exception err)
        {
            err = null;
            bool ret = false;
            if (AppSettings.IsNetwork && (!AppSettings.IsServer))
            {
                System.Net.Sockets.SocketException sockErr = null;
                var l_xmlReq = new StringBuilder();
                l_xmlReq.Append("<r C='ip.us' o='" + iId + "," + ((short)iStatus) + "' />");

                string l_xmlRet = VSocketRef.SocketSend(l_xmlReq.ToString(), ref err, ref sockErr);
                if (sockErr == null && err == null)
                {
                    ret = (l_xmlRet == "1");
                }
            }
            else
            {
                SqlConnection conn = ConnectionManager.SqlConnect();
                SqlCommand cmd = new SqlCommand("UPDATE InsPolicys SET status = " + ((short)iStatus) + " WHERE id = " + iId, conn);
                cmd.CommandType = System.Data.CommandType.Text;
                try
                {
                    cmd.ExecuteNonQuery();
                    ret = true;
                }
                catch (Exception e)
                {
                    err = e;
                }
                finally
                {
                    if (cmd != null) cmd.Dispose();
                    if (conn != null) { conn.Close(); conn.Dispose(); }
                }
            }
            return ret;
        }
        #endregion

        #region ClientInsurance
        public static BLUE.Abstract.Generic.ClientInsurance ClientInsuranceSave(BLUE.Abstract.Generic.ClientInsurance iClientInsurance, out Exception err)
        {
            err = null;
            if (AppSettings.IsNetwork && (!AppSettings.IsServer))
            {
                System.Net.Sockets.SocketException sockErr = null;
                string l_xmlReq = "<r C='ci.s'>" +
                               iClientInsurance.ToXmlString() + "</r>";
                string l_xmlRet = VSocketRef.SocketSend(l_xmlReq, ref err, ref sockErr);
                if (sockErr == null && err == null)
                {
                    iClientInsurance = new BLUE.Abstract.Generic.ClientInsurance(l_xmlRet, XmlStringTypes.FromDAO);
                }
            }
            else
            {
                SqlConnection conn = ConnectionManager.SqlConnect();

                // BeginTransaction needs an open connection, so SqlConnect must hand back one that
                // is already opened. Every command in this save, including those inside PolicySave
                // and CodeCoverageItemSave, must use this transaction.
                SqlTransaction l_trx = conn.BeginTransaction();
                SqlCommand cmd = new SqlCommand("ClientInsSave", conn, l_trx);
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.Parameters.Add("@org_id", System.Data.SqlDbType.Int);
                cmd.Parameters.Add("@off_id", System.Data.SqlDbType.Int);
                cmd.Parameters.Add("@client_Id", System.Data.SqlDbType.Int);
                cmd.Parameters.Add("@policy_Id", System.Data.SqlDbType.Int);
                cmd.Parameters.Add("@insType_typ", System.Data.SqlDbType.Int);
                cmd.Parameters.Add("@relToSubs_typ", System.Data.SqlDbType.Int);
                cmd.Parameters.Add("@byUser_id", System.Data.SqlDbType.Int);
                cmd.Parameters.Add("@depcode", System.Data.SqlDbType.Int);
                cmd.Parameters.Add("@notes", System.Data.SqlDbType.NVarChar);
                cmd.Parameters.Add("@status", System.Data.SqlDbType.Int);
                cmd.Parameters.Add("@school", System.Data.SqlDbType.NVarChar);
                cmd.Parameters.Add("@lang_typ", System.Data.SqlDbType.Int);
                cmd.Parameters.Add("@elig_typ", System.Data.SqlDbType.Int);
                cmd.Parameters.Add("ttypModified", System.Data.SqlDbType.DateTime);
                cmd.Parameters.Add("typModbyUser_id", System.Data.SqlDbType.Int);

                cmd.Parameters["@org_id"].Value = iClientInsurance.OrgId;
                cmd.Parameters["@off_id"].Value = iClientInsurance.OffId;
                cmd.Parameters["@client_Id"].Value = iClientInsurance.ClientId;
                // This first value is overwritten inside the try block, which decides the policy
                // id that actually reaches the procedure.
                cmd.Parameters["@policy_Id"].Value = iClientInsurance.PolicyId;
                cmd.Parameters["@insType_typ"].Value = (short)iClientInsurance.InsuranceType;
                cmd.Parameters["@relToSubs_typ"].Value = (short)iClientInsurance.RelationToSubscr;
                cmd.Parameters["@byUser_id"].Value = iClientInsurance.ByUserId;
                cmd.Parameters["@depcode"].Value = iClientInsurance.DependantCode;
                cmd.Parameters["@notes"].Value = iClientInsurance.Note;
                cmd.Parameters["@status"].Value = (short)iClientInsurance.Status;
                cmd.Parameters["@school"].Value = iClientInsurance.SchoolName;
                cmd.Parameters["@lang_typ"].Value = (short)iClientInsurance.Language;
                cmd.Parameters["@elig_typ"].Value = (short)iClientInsurance.EligibilityExceptionCode;
                cmd.Parameters["ttypModified"].Value = iClientInsurance.TypeModifiedTime;
                cmd.Parameters["typModbyUser_id"].Value = iClientInsurance.TypeModifiedByUserId;

                cmd.Parameters.Add("@id", System.Data.SqlDbType.Int);
                cmd.Parameters["@id"].Direction = System.Data.ParameterDirection.InputOutput;
                cmd.Parameters["@id"].Value = iClientInsurance.Id;
                try
                {
                    if (iClientInsurance.ClientInsurancePolicy != null)
                    {
                        // The property is reassigned from PolicySave's return value because that
                        // can be a different object, the reloaded policy after a duplicate-key
                        // error. The link then takes its id from that object, which for a new
                        // policy is the id just inserted.
                        iClientInsurance.ClientInsurancePolicy = PolicySave(iClientInsurance.ClientInsurancePolicy, conn, l_trx, out err);
                        cmd.Parameters["@policy_Id"].Value = iClientInsurance.ClientInsurancePolicy.Id;
                    }
                    else
                    {
                        // With no attached policy, the link keeps the policy id it already holds.
                        cmd.Parameters["@policy_Id"].Value = iClientInsurance.PolicyId;
                    }
                    // At this point err can only come from PolicySave. With no attached policy it
                    // is still null from the start, so the link is saved directly.
                    if (err == null)
                    {
                        cmd.ExecuteNonQuery();
                        // Id is read back before commit; if Commit then throws, the object still
                        // carries the id of a row that was not committed.
                        iClientInsurance.Id = System.Convert.ToInt32(cmd.Parameters["@id"].Value);
                        // Commit happens only after both the policy and the link are written.
                        l_trx.Commit();
                    }
                    else
                    {
                        // Rollback undoes the policy row and any coverage items already written in
                        // this transaction, and Id -1 marks the link as not saved.
                        l_trx.Rollback();
                        iClientInsurance.Id = -1;
                    }

                }
                catch (Exception e)
                {
                    // If ExecuteNonQuery or Commit throws, neither Commit nor Rollback runs here;
                    // the open transaction is left for the connection close in finally to end.
                    err = e;
                }
                finally
                {
                    if (cmd != null) cmd.Dispose();
                    if (conn != null) { conn.Close(); conn.Dispose(); }
                }
            }
            return iClientInsurance;
        }
        /// <summary>
        /// Convenience overload that packs its arguments into the array order the other overload
        /// reads by position.
        /// </summary>
        public static List<BLUE.Abstract.Generic.ClientInsurance> ClientInsuranceGetByClientId(int iClientId, int iOrgId, CompactType iCompactType, bool iGetPolicy, string iInsuranceTypesFilter, out Exception err)
        {
            return ClientInsuranceGetByClientId(new object[] { iClientId, iOrgId, iCompactType, iGetPolicy, iInsuranceTypesFilter}, out err);
        }
        /// <summary>
        /// iArgs holds, in this order: client id, organization id, compact type, whether to load
        /// policies, and the insurance type filter. The filter is a comma-separated list of type
        /// values, or "-1" for all types. The list is empty, never null, when nothing matches.
        /// </summary>
        public static List<BLUE.Abstract.Generic.ClientInsurance> ClientInsuranceGetByClientId(object[] iArgs, out Exception err)
        {
            err = null;
            List<BLUE.Abstract.Generic.ClientInsurance> o = new List<BLUE.Abstract.Generic.ClientInsurance>();
            if (AppSettings.IsNetwork && (!AppSettings.IsServer))
            {
                var l_jsonReq = Newtonsoft.Json.JsonConvert.SerializeObject(iArgs);
                // Same JSON Web API route as CarrierGetAll, under the caller name for this method.
                l_jsonReq = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("ClientInsuranceGetByClientId"), l_jsonReq, MethodType.Post, out err, ""); //"" empty baseUrl specifies use global 
                if (err == null && !System.String.IsNullOrWhiteSpace(l_jsonReq))
                {
                    o = Newtonsoft.Json.JsonConvert.DeserializeObject<List<BLUE.Abstract.Generic.ClientInsurance>>(l_jsonReq);
                }
            }
            else
            {
                int l_iClientId = Convert.ToInt32(iArgs[0]);
                int l_iOrgId = Convert.ToInt32(iArgs[1]);
                // The compact type goes through Convert.ToInt16, so the array can hold the enum
                // itself or a plain number such as one that came back from JSON.
                CompactType l_iCompactType = (CompactType)Convert.ToInt16(iArgs[2]);
                bool l_iGetPolicy = Convert.ToBoolean(iArgs[3]);
                // Convert.ToString turns a null filter into an empty string, which is not "-1", so
                // the IN clause is built and ToSqlIntList makes it IN (NULL), matching no rows.
                string l_insuranceTypesFilter = Convert.ToString(iArgs[4]);

                SqlConnection conn = ConnectionManager.SqlConnect();
                // Example: client 8, org 3 and filter "1,2" add insType_typ in ( 1,2 ); filter
                // "-1" drops that clause. Rows with status 4 are excluded and results are ordered
                // by insurance type, lowest first.
                SqlCommand cmd = new SqlCommand("SELECT * FROM cClientIns WHERE client_Id = " + l_iClientId + "AND org_id = " + l_iOrgId + (l_insuranceTypesFilter == "-1" ? "" : " AND insType_typ in ( " + ToSqlIntList(l_insuranceTypesFilter) + " ) ") +" AND status != 4 ORDER BY insType_typ ASC", conn);
                cmd.CommandType = System.Data.CommandType.Text;
                SqlDataReader reader = null;
                try
                {
                    reader = cmd.ExecuteReader();
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            BLUE.Abstract.Generic.ClientInsurance l_entry = new BLUE.Abstract.Generic.ClientInsurance(reader);
                            // When asked, each link gets its policy through PolicyGetById, which
                            // opens its own connection while this reader stays open. err is
                            // reassigned for every row, so only the last lookup's result is left
                            // in it.
                            if (l_iGetPolicy)
                            {
                                l_entry.ClientInsurancePolicy = PolicyGetById(l_entry.PolicyId, l_iOrgId, l_iCompactType, out err);
                            }
                            o.Add(l_entry);
                        }
                    }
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
                    if (cmd != null) cmd.Dispose();
                    if (conn != null) { conn.Close(); conn.Dispose(); }
                }
            }
            return o;
        }
        /// <summary>
        /// Sets a client insurance link's status by row id alone. Success means a "1" reply
        /// remotely and no exception locally.
        /// </summary>
        public static bool ClientInsuranceUpdateStatus(int iId, StatusType iStatus, out Exception err)
        {
            err = null;
            bool ret = false;
            if (AppSettings.IsNetwork && (!AppSettings.IsServer))
            {
                System.Net.Sockets.SocketException sockErr = null;
                var l_xmlReq = new StringBuilder();
                l_xmlReq.Append("<r C='ci.ius' o='" + iId + "," + ((short)iStatus) + "' />");

                string l_xmlRet = VSocketRef.SocketSend(l_xmlReq.ToString(), ref err, ref sockErr);
                if (sockErr == null && err == null)
                {
                    ret = (l_xmlRet == "1");
                }
            }
            else
            {
                SqlConnection conn = ConnectionManager.SqlConnect();
                SqlCommand cmd = new SqlCommand("UPDATE cClientIns SET status = " +
                                            ((short)iStatus) + " WHERE id = " + iId, conn);

                cmd.CommandType = System.Data.CommandType.Text;
                try
                {
                    cmd.ExecuteNonQuery();
                    ret = true;
                }
                catch (Exception e)
                {
                    err = e;
                }
                finally
                {
                    if (cmd != null) cmd.Dispose();
                    if (conn != null) { conn.Close(); conn.Dispose(); }
                }
            }
            return ret;
        }
        /// <summary>
        /// Returns the policy id stored on a client insurance row; -1 means the lookup failed.
        /// Locally, ExecuteScalar gives null when no row matches and Convert.ToInt32 of null is 0,
        /// so a missing row returns 0, not -1. A row whose policy_id is NULL gives DBNull, whose
        /// conversion throws and is caught, leaving -1 with err set.
        /// </summary>
        public static int GetPolicyId(int iId, out Exception err)
        {
            err = null;
            int ret = -1;
            if (AppSettings.IsNetwork && (!AppSettings.IsServer))
            {
                System.Net.Sockets.SocketException sockErr = null;
                var l_xmlReq = new StringBuilder();
                l_xmlReq.Append("<r C='ci.gp' o='" + iId + "' />");

                string l_xmlRet = VSocketRef.SocketSend(l_xmlReq.ToString(), ref err, ref sockErr);
                if (sockErr == null && err == null)
                {
                    // The remote reply is the bare number as text. This conversion is outside any
                    // try, so non-numeric text throws to the caller.
                    ret = Convert.ToInt32(l_xmlRet);
                }
            }
            else
            {
                SqlConnection conn = ConnectionManager.SqlConnect();
                SqlCommand cmd = new SqlCommand("SELECT policy_id FROM cClientIns WHERE id = " + iId, conn);
                cmd.CommandType = System.Data.CommandType.Text;

                try
                {
                    ret = Convert.ToInt32(cmd.ExecuteScalar());
                }
                catch (Exception e)
                {
                    err = e;
                }
                finally
                {
                    if (cmd != null) cmd.Dispose();
                    if (conn != null) { conn.Close(); conn.Dispose(); }
                }
            }
            return ret;
        }
        #endregion

        #region ClaimTransaction
        public static ClaimTransaction ClaimTransactionSave(ClaimTransaction iClaimTransaction, out Exception err)
        {
            err = null;
            if (AppSettings.IsNetwork && (!AppSettings.IsServer))
            {
                System.Net.Sockets.SocketException sockErr = null;
                string l_xmlReq = "<r C='ct.s'>" +
                               iClaimTransaction.ToXmlString() + "</r>";
                string l_xmlRet = VSocketRef.SocketSend(l_xmlReq, ref err, ref sockErr);
                if (sockErr == null && err == null)
                {
                    iClaimTransaction = new ClaimTransaction(l_xmlRet, XmlStringTypes.FromDAO);
                }
            }
            else
            {
                SqlConnection conn = ConnectionManager.SqlConnect();
                SqlCommand cmd = new SqlCommand("ClaimTransSave_20181115", conn);
                cmd.CommandType = System.Data.CommandType.StoredProcedure;

                cmd.Parameters.Add("@org_id", System.Data.SqlDbType.Int);
                cmd.Parameters.Add("@off_id", System.Data.SqlDbType.Int);
                cmd.Parameters.Add("@user_id", System.Data.SqlDbType.Int);
                cmd.Parameters.Add("@client_id", System.Data.SqlDbType.Int);
                cmd.Parameters.Add("@sb_id", System.Data.SqlDbType.Int);
                cmd.Parameters.Add("@offSeqNo", System.Data.SqlDbType.Int);
                cmd.Parameters.Add("@version_typ", System.Data.SqlDbType.Int);
                cmd.Parameters.Add("@code_typ", System.Data.SqlDbType.Int);
                cmd.Parameters.Add("@softwareId", System.Data.SqlDbType.NVarChar);
                cmd.Parameters.Add("@priCarrCount", System.Data.SqlDbType.Int);
                cmd.Parameters.Add("@secCarrCount", System.Data.SqlDbType.Int);
                cmd.Parameters.Add("@priCarr_id", System.Data.SqlDbType.Int);
                cmd.Parameters.Add("@secCarr_id", System.Data.SqlDbType.Int);
                cmd.Parameters.Add("@tz_delta", System.Data.SqlDbType.Float);
                cmd.Parameters.Add("@tranStat_typ", System.Data.SqlDbType.Int);
                cmd.Parameters.Add("@tranRefNo", System.Data.SqlDbType.NVarChar);
                // The sent and received frames are VarChar, unlike the other text fields, so they
                // are passed as non-Unicode text.
                cmd.Parameters.Add("@frame", System.Data.SqlDbType.VarChar);
                cmd.Parameters.Add("@frameRec", System.Data.SqlDbType.VarChar);
                cmd.Parameters.Add("@status", System.Data.SqlDbType.Int);
                cmd.Parameters.Add("@insurance_typ", System.Data.SqlDbType.Int);
                cmd.Parameters.Add("@extra_inf", System.Data.SqlDbType.NVarChar);

                cmd.Parameters["@org_id"].Value = iClaimTransaction.OrgId;
                cmd.Parameters["@off_id"].Value = iClaimTransaction.OffId;
                cmd.Parameters["@user_id"].Value = iClaimTransaction.UserId;
                cmd.Parameters["@client_id"].Value = iClaimTransaction.ClientId;
                cmd.Parameters["@sb_id"].Value = iClaimTransaction.ServiceBillId;
                cmd.Parameters["@offSeqNo"].Value = iClaimTransaction.OffSeqNo;
                // Direction is set after Value; both apply before execution, so the order here
                // does not matter.
                cmd.Parameters["@offSeqNo"].Direction = System.Data.ParameterDirection.InputOutput;
                cmd.Parameters["@version_typ"].Value = (short)iClaimTransaction.FormatVersion;
                cmd.Parameters["@code_typ"].Value = (short)iClaimTransaction.Transaction_Code;
                cmd.Parameters["@softwareId"].Value = iClaimTransaction.SoftwareSysId;
                cmd.Parameters["@priCarrCount"].Value = iClaimTransaction.PriCarrierTransCount;
                cmd.Parameters["@priCarrCount"].Direction = System.Data.ParameterDirection.InputOutput;
                cmd.Parameters["@secCarrCount"].Value = iClaimTransaction.SecCarrierTransCount;
                cmd.Parameters["@secCarrCount"].Direction = System.Data.ParameterDirection.InputOutput;
                cmd.Parameters["@priCarr_id"].Value = iClaimTransaction.PriCarrierId;
                cmd.Parameters["@secCarr_id"].Value = iClaimTransaction.SecCarrierId;
                cmd.Parameters["@tz_delta"].Value = (short)iClaimTransaction.timeZoneDelta;
                cmd.Parameters["@tranStat_typ"].Value = (short)iClaimTransaction.TransStatus;
                cmd.Parameters["@tranRefNo"].Value = iClaimTransaction.TransRefNo;
                cmd.Parameters["@frame"].Value = iClaimTransaction.TransFrame_send;
                cmd.Parameters["@frameRec"].Value = iClaimTransaction.TransFrame_receive;
                cmd.Parameters["@status"].Value = (short)iClaimTransaction.Status;
                cmd.Parameters["@insurance_typ"].Value = (short)iClaimTransaction.InsuranceType;
                cmd.Parameters["@extra_inf"].Value = iClaimTransaction.Extra;

                cmd.Parameters.Add("@id", System.Data.SqlDbType.Int);
                cmd.Parameters["@id"].Direction = System.Data.ParameterDirection.InputOutput;
                cmd.Parameters["@id"].Value = iClaimTransaction.Id;
                try
                {
                    cmd.ExecuteNonQuery();
                    // The four outputs are read in order only after ExecuteNonQuery succeeds. If
                    // one is DBNull its conversion throws, the values assigned before it stay on
                    // the object, and err records the failure.
                    iClaimTransaction.Id = System.Convert.ToInt32(cmd.Parameters["@id"].Value);
                    iClaimTransaction.SecCarrierTransCount = System.Convert.ToInt32(cmd.Parameters["@secCarrCount"].Value);
                    iClaimTransaction.PriCarrierTransCount = System.Convert.ToInt32(cmd.Parameters["@priCarrCount"].Value);
                    iClaimTransaction.OffSeqNo = System.Convert.ToInt32(cmd.Parameters["@offSeqNo"].Value);
                }
                catch (Exception e)
                {
                    err = e;
                }
                finally
                {
                    if (cmd != null) cmd.Dispose();
                    if (conn != null) { conn.Close(); conn.Dispose(); }
                }
            }
            return iClaimTransaction;
        }
        /// <summary>
        /// Lists one bill's transactions for an office and organization, newest first by tcreated.
        /// iIsSent chooses the side of tranStat_typ: true keeps rows whose transaction status is
        /// not 0, and false keeps only status 0.
        /// </summary>
        public static List<ClaimTransaction> ClaimTransactionGetByBillId(int iOffId, int iOrgId, int iBillId, bool iIsSent, out Exception err)
        {
            err = null;
            List<ClaimTransaction> o = new List<ClaimTransaction>();
            if (AppSettings.IsNetwork && (!AppSettings.IsServer))
            {
                System.Net.Sockets.SocketException sockErr = null;
                // The sent flag travels as 1 or 0, last after office, organization and bill.
                string l_xmlReq = "<r C='ct.gbbi' o='" + iOffId + "," + iOrgId + "," + iBillId + "," + (iIsSent ? 1 : 0) + "' />";
                string l_xmlRet = VSocketRef.SocketSend(l_xmlReq, ref err, ref sockErr);
                if (sockErr == null && err == null)
                {
                    XmlDocument l_xmlDoc = new XmlDocument();
                    l_xmlDoc.LoadXml(l_xmlRet);
                    foreach (XmlNode l_node in l_xmlDoc.DocumentElement.ChildNodes)
                    {
                        o.Add(new ClaimTransaction(l_node, XmlStringTypes.FromDAO));
                    }
                }
            }
            else
            {
                SqlConnection conn = ConnectionManager.SqlConnect();
                string l_query = "";
                if (iIsSent)
                {
                    l_query = "SELECT * FROM ClaimTrans WHERE sb_id = " + iBillId +
                        " AND org_id = " + iOrgId + " AND off_id = " + iOffId + "AND tranStat_typ != 0 ORDER BY tcreated DESC";
                }
                else
                {
                    l_query = "SELECT * FROM ClaimTrans WHERE sb_id = " + iBillId +
                        " AND org_id = " + iOrgId + " AND off_id = " + iOffId + "AND tranStat_typ = 0 ORDER BY tcreated DESC";
                }
                SqlCommand cmd = new SqlCommand(l_query, conn);
                cmd.CommandType = System.Data.CommandType.Text;
                SqlDataReader reader = null;
                try
                {
                    reader = cmd.ExecuteReader();
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            ClaimTransaction l_record = new ClaimTransaction(reader);
                            o.Add(l_record);
                        }
                    }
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
                    if (cmd != null) cmd.Dispose();
                    if (conn != null) { conn.Close(); conn.Dispose(); }
                }
            }
            return o;
        }
        /// <summary>
        /// Same bill, office and organization filter, narrowed by transaction code instead of the
        /// sent state, so both sent and unsent rows with that code are returned, newest first.
        /// </summary>
        public static List<ClaimTransaction> ClaimTransactionGetByBillIdTransCode(int iOffId, int iOrgId, int iBillId, EDI_SendTransactions iTransCode, out Exception err)
        {
            err = null;
            List<ClaimTransaction> o = new List<ClaimTransaction>();
            if (AppSettings.IsNetwork && (!AppSettings.IsServer))
            {
                System.Net.Sockets.SocketException sockErr = null;
                // The transaction code is sent as its short value, fourth in the list.
                string func = "<r C='ct.gbbitc' o='" + iOffId + "," + iOrgId + "," + iBillId + "," + ((short)iTransCode) + "' />";
                string l_xmlRet = VSocketRef.SocketSend(func, ref err, ref sockErr);
                if (sockErr == null && err == null)
                {
                    XmlDocument l_xmlDoc = new XmlDocument();
                    l_xmlDoc.LoadXml(l_xmlRet);
                    foreach (XmlNode l_node in l_xmlDoc.DocumentElement.ChildNodes)
                    {
                        o.Add(new ClaimTransaction(l_node, XmlStringTypes.FromDAO));
                    }
                }
            }
            else
            {
                SqlConnection conn = ConnectionManager.SqlConnect();
                SqlCommand cmd = new SqlCommand("SELECT * FROM ClaimTrans WHERE sb_id = " + iBillId +
                    " AND org_id = " + iOrgId + " AND off_id = " + iOffId + " AND code_typ = " + ((short)iTransCode) + "ORDER BY tcreated DESC", conn);
                cmd.CommandType = System.Data.CommandType.Text;
                SqlDataReader reader = null;
                try
                {
                    reader = cmd.ExecuteReader();
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            ClaimTransaction l_record = new ClaimTransaction(reader);
                            o.Add(l_record);
                        }
                    }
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
                    if (cmd != null) cmd.Dispose();
                    if (conn != null) { conn.Close(); conn.Dispose(); }
                }
            }
            return o;
        }
        /// <summary>
        /// Same sent/unsent split as ClaimTransactionGetByBillId, but across the whole office
        /// instead of one bill.
        /// </summary>
        public static List<ClaimTransaction> ClaimTransactionGet(int iOffId, int iOrgId, bool iIsSent, out Exception err)
        {
            err = null;
            List<ClaimTransaction> o = new List<ClaimTransaction>();
            if (AppSettings.IsNetwork && (!AppSettings.IsServer))
            {
                System.Net.Sockets.SocketException sockErr = null;
                string l_xmlReq = "<r C='ct.ga' o='" + iOffId + "," + iOrgId + "," + (iIsSent ? 1 : 0) + "' />";
                string l_xmlRet = VSocketRef.SocketSend(l_xmlReq, ref err, ref sockErr);
                if (sockErr == null && err == null)
                {
                    XmlDocument l_xmlDoc = new XmlDocument();
                    l_xmlDoc.LoadXml(l_xmlRet);
                    foreach (XmlNode l_node in l_xmlDoc.DocumentElement.ChildNodes)
                    {
                        o.Add(new ClaimTransaction(l_node, XmlStringTypes.FromDAO));
                    }
                }
            }
            else
            {
                SqlConnection conn = ConnectionManager.SqlConnect();
                string l_query = "";
                if (iIsSent)
                {
                    l_query = "SELECT * FROM ClaimTrans WHERE  org_id = " +
                        iOrgId + " AND off_id = " + iOffId + "AND tranStat_typ != 0 ORDER BY tcreated DESC";
                }
                else
                {
                    l_query = "SELECT * FROM ClaimTrans WHERE  org_id = " +
                        iOrgId + " AND off_id = " + iOffId + "AND tranStat_typ = 0 ORDER BY tcreated DESC";
                }
                SqlCommand cmd = new SqlCommand(l_query, conn);
                cmd.CommandType = System.Data.CommandType.Text;
                SqlDataReader reader = null;
                try
                {
                    reader = cmd.ExecuteReader();
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            ClaimTransaction l_record = new ClaimTransaction(reader);
                            o.Add(l_record);
                        }
                    }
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
                    if (cmd != null) cmd.Dispose();
                    if (conn != null) { conn.Close(); conn.Dispose(); }
                }
            }
            return o;
        }
        /// <summary>
        /// Search over an office's claim transactions. Each string filter uses "-1" to mean no
        /// filter, and iUserIdFilter is a comma-separated list of user ids. The date window is
        /// half-open, tcreated &gt;= iFrom and &lt; iTo, so a window from one midnight to the next
        /// covers exactly one day. Rows must also have the given status.
        /// </summary>
        public static List<ClaimTransaction> ClaimTransactionGet(string iUserIdFilter, int iOffId, int iOrgId, string iTransStatus, StatusType iStatusType, string iTransactionCode, string iFormatVersion, DateTime iFrom, DateTime iTo, out Exception err)
        {
            err = null;
            List<ClaimTransaction> o = new List<ClaimTransaction>();
            if (AppSettings.IsNetwork && (!AppSettings.IsServer))
            {
                System.Net.Sockets.SocketException sockErr = null;
                // Remote request: the office, organization, status and both dates as ticks go in
                // the o attribute, while the four text filters go HTML-encoded into child elements
                // u, s, t and v, so commas or markup in them cannot break the request's structure.
                string l_xmlReq = "<r C='ct.go' o='" + iOffId + "," + iOrgId + "," + ((short)iStatusType) + "," + iFrom.Ticks + "," + iTo.Ticks + "'>" +
                    "<u>" + HttpUtility.HtmlEncode(iUserIdFilter) + "</u>" + "<s>" + HttpUtility.HtmlEncode(iTransStatus) + "</s>"
                    + "<t>" + HttpUtility.HtmlEncode(iTransactionCode) + "</t>" + "<v>" + HttpUtility.HtmlEncode(iFormatVersion) + "</v>" +
                    "</r>";
                string l_xmlRet = VSocketRef.SocketSend(l_xmlReq, ref err, ref sockErr);
                if (sockErr == null && err == null)
                {
                    XmlDocument l_xmlDoc = new XmlDocument();
                    l_xmlDoc.LoadXml(l_xmlRet);
                    foreach (XmlNode l_node in l_xmlDoc.DocumentElement.ChildNodes)
                    {
                        o.Add(new ClaimTransaction(l_node, XmlStringTypes.FromDAO));
                    }
                }
            }
            else
            {
                SqlConnection conn = ConnectionManager.SqlConnect();
                // The inner join with cClient drops transactions that have no client row. Each
                // result row also carries a client_name column: tTitle_id, then the two name
                // columns decrypted with DecryptByPassPhrase using the @ramz parameter, joined by
                // '|'.
                SqlCommand cmd = new SqlCommand("SELECT a.*, CONVERT(VARCHAR, c.tTitle_id) + '|' + CONVERT(NVARCHAR, DecryptByPassPhrase(@ramz, c.efn)) + '|' + CONVERT(NVARCHAR, DecryptByPassPhrase(@ramz, c.eln)) AS client_name " + 
                    " FROM ClaimTrans AS a INNER JOIN cClient c ON a.client_id = c.id " + 
                    "WHERE  a.org_id = " + iOrgId + " AND a.off_id = " + iOffId +
                    " AND (a.tcreated >= @tfrom AND a.tcreated < @tto) AND a.status = " + ((short)iStatusType) + 
                    (iTransStatus == "-1" ? "" : " AND a.tranStat_typ = @transStatus") + 
                    (iTransactionCode == "-1" ? "" : " AND a.code_typ = @transCode") + 
                    (iFormatVersion == "-1" ? "" : " AND a.version_typ = @formatVersion") +
                    (iUserIdFilter == "-1" ? "" : " AND a.user_id in ( " + ToSqlIntList(iUserIdFilter) + " ) ") +
                    " ORDER BY a.tcreated DESC", conn);
                cmd.CommandType = System.Data.CommandType.Text;
                cmd.Parameters.Add("@tfrom", System.Data.SqlDbType.DateTime);
                cmd.Parameters.Add("@tto", System.Data.SqlDbType.DateTime);
                cmd.Parameters["@tfrom"].Value = iFrom;
                cmd.Parameters["@tto"].Value = iTo;
                // The pass phrase comes from Ramz.spRamz and is passed as a parameter, not written
                // into the SQL text.
                cmd.Parameters.Add("@ramz", System.Data.SqlDbType.VarChar).Value = Ramz.spRamz;
                cmd.Parameters.AddWithValue("@transStatus", iTransStatus);
                cmd.Parameters.AddWithValue("@transCode", iTransactionCode);
                cmd.Parameters.AddWithValue("@formatVersion", iFormatVersion);
                SqlDataReader reader = null;
                try
                {
                    reader = cmd.ExecuteReader();
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            ClaimTransaction l_record = new ClaimTransaction(reader);
                            o.Add(l_record);
                        }
                    }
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
                    if (cmd != null) cmd.Dispose();
                    if (conn != null) { conn.Close(); conn.Dispose(); }
                }
            }
            return o;
        }
        /// <summary>
        /// Loads one claim transaction by row id; when no row matches, the default-constructed
        /// transaction comes back with err null.
        /// </summary>
        public static ClaimTransaction ClaimTransactionGetById(int iClaimTransId, out Exception err)
        {
            err = null;
            ClaimTransaction o = new ClaimTransaction();
            if (AppSettings.IsNetwork && (!AppSettings.IsServer))
            {
                System.Net.Sockets.SocketException sockErr = null;
                string l_xmlReq = "<r C='ct.gbi' o='" + iClaimTransId + "' />";
                string l_xmlRet = VSocketRef.SocketSend(l_xmlReq, ref err, ref sockErr);

                if (sockErr == null && err == null)
                {
                    o = new ClaimTransaction(l_xmlRet, XmlStringTypes.FromDAO);
                }
            }
            else
            {
                SqlConnection conn = ConnectionManager.SqlConnect();
                SqlCommand cmd = new SqlCommand("SELECT * FROM ClaimTrans WHERE id = " + iClaimTransId, conn);
                cmd.CommandType = System.Data.CommandType.Text;
                SqlDataReader reader = null;
                try
                {
                    reader = cmd.ExecuteReader();
                    if (reader.HasRows)
                    {
                        reader.Read();
                        o = new ClaimTransaction(reader);
                    }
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
                    if (cmd != null) cmd.Dispose();
                    if (conn != null) { conn.Close(); conn.Dispose(); }
                }
            }
            return o;
        }
        /// <summary>
        /// Lists a client's transactions for an office and organization, newest first, with the
        /// same sent/unsent split on tranStat_typ as the bill lookup.
        /// </summary>
        public static List<ClaimTransaction> ClaimTransactionGetByClientId(int iOffId, int iOrgId, int iClientId, bool iIsSent, out Exception err)
        {
            err = null;
            List<ClaimTransaction> o = new List<ClaimTransaction>();
            if (AppSettings.IsNetwork && (!AppSettings.IsServer))
            {
                System.Net.Sockets.SocketException sockErr = null;
                string l_xmlReq = "<r C='ct.gbci' o='" + iOffId + "," + iOrgId + "," + iClientId + "," + (iIsSent ? 1 : 0) + "' />";
                string l_xmlRet = VSocketRef.SocketSend(l_xmlReq, ref err, ref sockErr);
                if (sockErr == null && err == null)
                {
                    XmlDocument l_xmlDoc = new XmlDocument();
                    l_xmlDoc.LoadXml(l_xmlRet);
                    foreach (XmlNode l_node in l_xmlDoc.DocumentElement.ChildNodes)
                    {
                        o.Add(new ClaimTransaction(l_node, XmlStringTypes.FromDAO));
                    }
                }
            }
            else
            {
                SqlConnection conn = ConnectionManager.SqlConnect();
                string l_query = "";
                if (iIsSent)
                {
                    l_query = "SELECT * FROM ClaimTrans WHERE client_id = " + iClientId + " AND org_id = " + iOrgId +
                        " AND off_id = " + iOffId + "AND tranStat_typ != 0 ORDER BY tcreated DESC";
                }
                else
                {
                    l_query = "SELECT * FROM ClaimTrans WHERE client_id = " + iClientId + " AND org_id = " + iOrgId +
                        " AND off_id = " + iOffId + "AND tranStat_typ = 0 ORDER BY tcreated DESC";
                }
                SqlCommand cmd = new SqlCommand(l_query, conn);
                cmd.CommandType = System.Data.CommandType.Text;
                SqlDataReader reader = null;
                try
                {
                    reader = cmd.ExecuteReader();
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            ClaimTransaction l_record = new ClaimTransaction(reader);
                            o.Add(l_record);
                        }
                    }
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
                    if (cmd != null) cmd.Dispose();
                    if (conn != null) { conn.Close(); conn.Dispose(); }
                }
            }
            return o;
        }
        /// <summary>
        /// Looks up a transaction by the office sequence number that ClaimTransactionSave reads
        /// back, scoped to the office and organization. Only the first matching row is read.
        /// </summary>
        public static ClaimTransaction ClaimTransactionGetByOffSeqNo(int iOffId, int iOrgId, int iOffSeqNo, out Exception err)
        {
            err = null;
            ClaimTransaction o = new ClaimTransaction();
            if (AppSettings.IsNetwork && (!AppSettings.IsServer))
            {
                System.Net.Sockets.SocketException sockErr = null;
                // Same argument encoding as the other lookups, though written with an explicit
                // closing tag.
                string l_xmlReq = "<r C='ct.gbrn' o='" + iOffId + "," + iOrgId + "," + iOffSeqNo + "'></r>";
                string l_xmlRet = VSocketRef.SocketSend(l_xmlReq, ref err, ref sockErr);
                if (sockErr == null && err == null)
                {
                    o = new ClaimTransaction(l_xmlRet, XmlStringTypes.FromDAO);
                }
            }
            else
            {
                SqlConnection conn = ConnectionManager.SqlConnect();
                SqlCommand cmd = new SqlCommand("SELECT * FROM ClaimTrans WHERE offSeqNo = " + iOffSeqNo +
                    " AND org_id = " + iOrgId + " AND off_id = " + iOffId, conn);
                cmd.CommandType = System.Data.CommandType.Text;
                SqlDataReader reader = null;
                try
                {
                    reader = cmd.ExecuteReader();
                    if (reader.HasRows)
                    {
                        reader.Read();
                        o = new ClaimTransaction(reader);
                    }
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
                    if (cmd != null) cmd.Dispose();
                    if (conn != null) { conn.Close(); conn.Dispose(); }
                }
            }
            return o;
        }
        /// <summary>
        /// Sets a claim transaction's status by row id alone. Success means a "1" reply remotely
        /// and no exception locally, even if no row matched.
        /// </summary>
        public static bool ClaimTransactionUpdateStatus(int iId, StatusType iStatus, out Exception err)
        {
            err = null;
            bool ret = false;
            if (AppSettings.IsNetwork && (!AppSettings.IsServer))
            {
                System.Net.Sockets.SocketException sockErr = null;
                var l_xmlReq = new StringBuilder();
                l_xmlReq.Append("<r C='ct.ius' o='" + iId + "," + ((short)iStatus) + "' />");

                string l_xmlRet = VSocketRef.SocketSend(l_xmlReq.ToString(), ref err, ref sockErr);
                if (sockErr == null && err == null)
                {
                    ret = (l_xmlRet == "1");
                }
            }
            else
            {
                SqlConnection conn = ConnectionManager.SqlConnect();
                SqlCommand cmd = new SqlCommand("UPDATE ClaimTrans SET status = " +
                                                        ((short)iStatus) + " WHERE id = " + iId, conn);

                cmd.CommandType = System.Data.CommandType.Text;
                try
                {
                    cmd.ExecuteNonQuery();
                    ret = true;
                }
                catch (Exception e)
                {
                    err = e;
                }
                finally
                {
                    if (cmd != null) cmd.Dispose();
                    if (conn != null) { conn.Close(); conn.Dispose(); }
                }
            }
            return ret;
        }
        #endregion

        /// <summary>
        /// Turns comma-separated text into SQL integer literals for an IN clause. Each piece is
        /// trimmed and parsed, and a piece that is not a valid int becomes NULL, so the returned
        /// text holds only integer literals and NULL. Example: "3, x,7" gives "3,NULL,7"; null or
        /// "" gives "NULL", and IN (NULL) matches no row; "99999999999" overflows int and also
        /// becomes NULL.
        /// </summary>
        private static string ToSqlIntList(string iList)
        {
            var l_items = new List<string>();
            foreach (string l_item in (iList ?? "").Split(','))
            {
                int l_value;
                // The parsed value is written back with ToString rather than copying the input, so
                // " 12" becomes "12" and spacing or other text cannot pass through.
                l_items.Add(int.TryParse(l_item.Trim(), out l_value) ? l_value.ToString() : "NULL");
            }
            return string.Join(",", l_items);
        }
    }
}
