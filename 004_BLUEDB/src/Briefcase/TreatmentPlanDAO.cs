/*
 * Reads and writes treatment plan records through the same two paths: a networked client sends XML
 * commands over VSocketRef.SocketSend, and a server or standalone install runs SQL directly. Each
 * call opens and closes its own connection, and reports failures through an out Exception
 * parameter rather than throwing from the guarded blocks. The list query parses the server's XML
 * reply node by node into plans. GetMostRecentTreatmentPlan is built on top of that list query.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Net.Sockets;
using System.Text;
using System.Xml;
using BLUE.Abstract;
using BLUE.Abstract.Briefcase;
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using static BLUE.Global.DAO.VSocket;

namespace BLUE.DB.Briefcase
{
    /// <summary>
    /// The Obsolete attribute without a true flag makes each use a compiler warning that points to
    /// TreatmentDAO, not an error.
    /// </summary>
    [Obsolete("Use TreatmentDAO Instead")]
    public class TreatmentPlanDAO
    {
        /// <summary>
        /// Returns the last plan from the list query, or null when the list is empty. Being the
        /// most recent depends on the order in which the procedure or server returns rows. ioErr is
        /// passed straight through, and because a failed SQL read can leave earlier rows in the
        /// list, a plan may be returned together with a non-null ioErr.
        /// </summary>
        public static TreatmentPlan GetMostRecentTreatmentPlan(int iOrgId, int iOffId, int iUserId, int iClientId, TreatmentPlanType iTreatmentPlanType, StatusType iStatus, out Exception ioErr)
        {
            List<TreatmentPlan> vTreatmentPlans = TreatmentPlanningGet(iOrgId, iOffId, iUserId, iClientId, iTreatmentPlanType, iStatus, out ioErr);
            if (vTreatmentPlans.Count > 0)
            {
                return vTreatmentPlans[vTreatmentPlans.Count - 1];
            }
            return null;
        }
        public static TreatmentPlan TreatmentPlanningSave(TreatmentPlan iTreatmentPlan, out Exception ioErr)
        {
            ioErr = null;
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                StringBuilder vSb = new StringBuilder();
                // The command code is tp.s with an empty o attribute; the plan's XML is the
                // element's content.
                vSb.Append("<r C='tp.s' o=''>");
                vSb.Append(iTreatmentPlan.ToXmlString());
                vSb.Append("</r>");
                SocketException vSocketEx = null;
                string vResponse = VSocketRef.SocketSend(vSb.ToString(), ref ioErr, ref vSocketEx);
                vSb = null;
                if (vSocketEx == null && ioErr == null) iTreatmentPlan = new TreatmentPlan(vResponse, XmlStringTypes.Send);
            }
            else
            {
                SqlConnection vSqlConnection = ConnectionManager.SqlConnect();
                SqlCommand vSqlCommand = new SqlCommand("TreatmentPlanSave", vSqlConnection);
                vSqlCommand.CommandType = CommandType.StoredProcedure;
                vSqlCommand.Parameters.Add("@org_id", SqlDbType.Int);
                vSqlCommand.Parameters.Add("@off_id", SqlDbType.Int);
                vSqlCommand.Parameters.Add("@user_id", SqlDbType.Int);
                vSqlCommand.Parameters.Add("@client_id", SqlDbType.Int);
                vSqlCommand.Parameters.Add("@typ", SqlDbType.Int);
                vSqlCommand.Parameters.Add("@name", SqlDbType.NVarChar);
                vSqlCommand.Parameters.Add("@dsc", SqlDbType.NVarChar);
                // @val is declared as NText while name and description use NVarChar.
                vSqlCommand.Parameters.Add("@val", SqlDbType.NText);
                vSqlCommand.Parameters.Add("@by_id", SqlDbType.Int);
                vSqlCommand.Parameters.Add("@status", SqlDbType.Int);
                vSqlCommand.Parameters.Add("@filename", SqlDbType.NVarChar);
                vSqlCommand.Parameters["@org_id"].Value = iTreatmentPlan.OrgId;
                vSqlCommand.Parameters["@off_id"].Value = iTreatmentPlan.OffId;
                vSqlCommand.Parameters["@user_id"].Value = iTreatmentPlan.UserId;
                vSqlCommand.Parameters["@client_id"].Value = iTreatmentPlan.ClientId;
                vSqlCommand.Parameters["@typ"].Value = (Int16)iTreatmentPlan.TreatmentPlanType;
                vSqlCommand.Parameters["@name"].Value = iTreatmentPlan.Name;
                vSqlCommand.Parameters["@dsc"].Value = iTreatmentPlan.Description;
                vSqlCommand.Parameters["@val"].Value = iTreatmentPlan.Value;
                vSqlCommand.Parameters["@by_id"].Value = iTreatmentPlan.CreatedByUserId;
                vSqlCommand.Parameters["@status"].Value = (Int16)iTreatmentPlan.Status;
                // The file names are sent from the FilenamesDB property in a single NVarChar
                // parameter.
                vSqlCommand.Parameters["@filename"].Value = iTreatmentPlan.FilenamesDB;
                vSqlCommand.Parameters.Add("@id", SqlDbType.Int);
                vSqlCommand.Parameters["@id"].Direction = ParameterDirection.InputOutput;
                vSqlCommand.Parameters["@id"].Value = iTreatmentPlan.Id;
                try
                {
                    vSqlCommand.ExecuteNonQuery();
                    // Skipped when execution throws, leaving the previous Id in place.
                    iTreatmentPlan.Id = Convert.ToInt32(vSqlCommand.Parameters["@id"].Value);
                }
                catch (Exception oEx)
                {
                    // No log entry is written here; the error reaches the caller only through
                    // ioErr.
                    ioErr = oEx;
                }
                finally
                {
                    if (vSqlCommand != null) vSqlCommand.Dispose();
                    if (vSqlConnection != null)
                    {
                        vSqlConnection.Close();
                        vSqlConnection.Dispose();
                    }
                }
            }
            return iTreatmentPlan;
        }
        /// <summary>
        /// Loads one plan by id. Rows stored with org_id 0 are visible to any requested org. A
        /// default-constructed TreatmentPlan, not null, is returned when nothing matches or an
        /// error occurs.
        /// </summary>
        public static TreatmentPlan TreatmentPlanningGetById(int iTreatmentPlanningId, int iOrgId, out Exception ioErr)
        {
            ioErr = null;
            TreatmentPlan vTreatmentPlan = new TreatmentPlan();
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                String vSend = "<r C='tp.gbi' o='" + iTreatmentPlanningId.ToString() + "," + iOrgId.ToString() + "' />";
                SocketException vSocketEx = null;
                string vResponse = VSocketRef.SocketSend(vSend.ToString(), ref ioErr, ref vSocketEx);
                vSend = null;
                if (vSocketEx == null && ioErr == null) vTreatmentPlan = new TreatmentPlan(vResponse, XmlStringTypes.Send);
            }
            else
            {
                SqlConnection vSqlConnection = ConnectionManager.SqlConnect();
                SqlCommand vSqlCommand = new SqlCommand("SELECT * FROM TreatmentPlans WHERE id = @id AND org_id IN (0, @org_id)", vSqlConnection);
                vSqlCommand.CommandType = CommandType.Text;
                vSqlCommand.Parameters.Add("@id", SqlDbType.Int);
                vSqlCommand.Parameters.Add("@org_id", SqlDbType.Int);
                vSqlCommand.Parameters["@id"].Value = iTreatmentPlanningId;
                vSqlCommand.Parameters["@org_id"].Value = iOrgId;
                SqlDataReader vSqlReader = null;
                try
                {
                    vSqlReader = vSqlCommand.ExecuteReader();
                    if (vSqlReader.HasRows)
                    {
                        // Only the first matching row is read.
                        vSqlReader.Read();
                        vTreatmentPlan = new TreatmentPlan(vSqlReader);
                    }
                }
                catch (Exception oEx)
                {
                    ioErr = oEx;
                    LogDAO.Write("FormDAO.TreatmentPlanningGetById", "BLUE", oEx, EventLogEntryType.Error, true, null);
                }
                finally
                {
                    if (vSqlReader != null)
                    {
                        vSqlReader.Close();
                        vSqlReader.Dispose();
                    }
                    if (vSqlCommand != null) vSqlCommand.Dispose();
                    if (vSqlConnection != null)
                    {
                        vSqlConnection.Close();
                        vSqlConnection.Dispose();
                    }
                }
            }
            return vTreatmentPlan;
        }
        /// <summary>
        /// Returns every plan matching the six filters, with no best-match cut-off. In client mode
        /// each child element under the reply's root becomes one plan, so a root with no children
        /// yields an empty list.
        /// </summary>
        public static List<TreatmentPlan> TreatmentPlanningGet(int iOrgId, int iOffId, int iUserId, int iClientId, TreatmentPlanType iTreatmentPlanType, StatusType iStatus, out Exception ioErr)
        {
            ioErr = null;
            List<TreatmentPlan> vTreatmentPlanningList = new List<TreatmentPlan>();
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                // Six comma-separated values go in o, in the order org, office, user, client,
                // type, status; the two enums are sent as their Int16 values.
                String vSend = "<r C='tp.g' o='" + iOrgId.ToString() + "," + iOffId.ToString() + "," + iUserId.ToString() + "," + iClientId.ToString() + "," + ((Int16)iTreatmentPlanType).ToString() + "," +((Int16)iStatus).ToString() + "' />";
                SocketException vSocketEx = null;
                string vResponse = VSocketRef.SocketSend(vSend, ref ioErr, ref vSocketEx);
                vSend = null;
                if (vSocketEx == null && ioErr == null)
                {
                    XmlDocument vXmlDoc = new XmlDocument();
                    // LoadXml runs outside any try block, so a reply that is not well-formed XML
                    // surfaces as an exception from this method instead of through ioErr.
                    vXmlDoc.LoadXml(vResponse);
                    foreach (XmlNode vNode in vXmlDoc.DocumentElement.ChildNodes)
                    {
                        vTreatmentPlanningList.Add(new TreatmentPlan(vNode, XmlStringTypes.Send));
                    }
                }
            }
            else
            {
                SqlConnection vSqlConnection = ConnectionManager.SqlConnect();
                SqlCommand vSqlCommand = new SqlCommand("TreatmentPlansGet", vSqlConnection);
                vSqlCommand.CommandType = CommandType.StoredProcedure;
                SqlDataReader vSqlReader = null;
                vSqlCommand.Parameters.Add("@org_id", SqlDbType.Int);
                vSqlCommand.Parameters.Add("@off_id", SqlDbType.Int);
                vSqlCommand.Parameters.Add("@user_id", SqlDbType.Int);
                vSqlCommand.Parameters.Add("@client_id", SqlDbType.Int);
                vSqlCommand.Parameters.Add("@typ", SqlDbType.Int);
                vSqlCommand.Parameters.Add("@status", SqlDbType.Int);
                vSqlCommand.Parameters["@org_id"].Value = iOrgId;
                vSqlCommand.Parameters["@off_id"].Value = iOffId;
                vSqlCommand.Parameters["@user_id"].Value = iUserId;
                vSqlCommand.Parameters["@client_id"].Value = iClientId;
                vSqlCommand.Parameters["@typ"].Value = (Int16)iTreatmentPlanType;
                vSqlCommand.Parameters["@status"].Value = (Int16)iStatus;
                try
                {
                    vSqlReader = vSqlCommand.ExecuteReader();
                    if (vSqlReader.HasRows)
                    {
                        while (vSqlReader.Read())
                        {
                            TreatmentPlan vTreatmentPlanning = new TreatmentPlan(vSqlReader);
                            vTreatmentPlanningList.Add(vTreatmentPlanning);
                        }
                    }
                }
                catch (Exception oEx)
                {
                    // Rows read before the failure stay in the returned list.
                    ioErr = oEx;
                    LogDAO.Write("FormDAO.TreatmentPlanningGetAll", "BLUE", oEx, EventLogEntryType.Error, true, null);
                }
                finally
                {
                    if (vSqlReader != null)
                    {
                        vSqlReader.Close();
                        vSqlReader.Dispose();
                    }
                    if (vSqlCommand != null) vSqlCommand.Dispose();
                    if (vSqlConnection != null)
                    {
                        vSqlConnection.Close();
                        vSqlConnection.Dispose();
                    }
                }
            }
            return vTreatmentPlanningList;
        }
        /// <summary>
        /// Changes a plan's status only where id, org_id and by_id all match. by_id is compared
        /// with iUserId, so only the user recorded in by_id can change it. For example, a plan with
        /// by_id 17 is untouched when iUserId is 20, yet the SQL branch still returns true because
        /// the row count is ignored.
        /// </summary>
        public static bool TreatmentPlanningUpdateStatus(int iTreatmentPlanningId, int iOrgId, int iUserId, StatusType iNewStatus, out Exception ioErr)
        {
            Boolean vSuccess = false;
            ioErr = null;
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                // Four comma-separated values go in o, in the order id, org, user, status.
                String vSend = "<r C='tp.us' o='" + iTreatmentPlanningId.ToString() + "," + iOrgId.ToString() + "," + iUserId.ToString() + "," + ((Int16)iNewStatus).ToString() + "' />";
                SocketException vSocketEx = null;
                string vResponse = VSocketRef.SocketSend(vSend.ToString(), ref ioErr, ref vSocketEx);
                vSend = null;
                if (vSocketEx == null && ioErr == null)
                {
                    vSuccess = (vResponse == "1") ? true : false;
                }
            }
            else
            {
                SqlConnection vSqlConnection = ConnectionManager.SqlConnect();
                SqlCommand vSqlCommand = new SqlCommand("UPDATE TreatmentPlans SET status = @status WHERE id = @id AND org_id = @org_id AND by_id = @by_id", vSqlConnection);
                vSqlCommand.CommandType = CommandType.Text;
                vSqlCommand.Parameters.Add("@status", SqlDbType.Int);
                vSqlCommand.Parameters.Add("@id", SqlDbType.Int);
                vSqlCommand.Parameters.Add("@org_id", SqlDbType.Int);
                vSqlCommand.Parameters.Add("@by_id", SqlDbType.Int);
                vSqlCommand.Parameters["@status"].Value = (Int16)iNewStatus;
                vSqlCommand.Parameters["@id"].Value = iTreatmentPlanningId;
                vSqlCommand.Parameters["@org_id"].Value = iOrgId;
                vSqlCommand.Parameters["@by_id"].Value = iUserId;
                try
                {
                    vSqlCommand.ExecuteNonQuery();
                    // Success means the UPDATE ran without an exception, not that a row matched.
                    vSuccess = true;
                }
                catch (Exception oEx)
                {
                    ioErr = oEx;
                    LogDAO.Write("FormDAO.TreatmentPlanningDelete", "BLUE", oEx, EventLogEntryType.Error, true, null);
                }
                finally
                {
                    if (vSqlCommand != null) vSqlCommand.Dispose();
                    if (vSqlConnection != null)
                    {
                        vSqlConnection.Close();
                        vSqlConnection.Dispose();
                    }
                }
            }
            return vSuccess;
        }
    }
}
