/*
 * Builds activity counts from cClientHistory for one organization over a time window and one
 * action type, grouped either per item or per user. A networked client that is not the server
 * sends the request as XML through VSocketRef.SocketSend and turns each child of the reply's root
 * into a HistoryReport; other setups run SQL directly. The time window is clamped before either
 * path runs, so the server receives the already-limited tick values. Each SQL row carries obj_id,
 * cnt (history rows), cnt2 (distinct clients) and value, and is passed with the grouping flag to
 * the HistoryReport constructor.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Xml;
using System.Globalization;

using BLUE.Global.Abstract;
using BLUE.Abstract.Generic;
using BLUE.Global.DAO;
using static BLUE.Global.DAO.VSocket;
using BLUE.Abstract;

namespace BLUE.DB.Generic {
    public static class HistoryReportDAO {
        /// <summary>
        /// An iOffId or iUserId of -1 disables that filter, and a user id below -1, such as -2,
        /// switches to per-user grouping. Only Viewed and Sent produce SQL.
        /// </summary>
        public static List<HistoryReport> HistoryReportGet(int iOrgId, int iOffId, int iUserId, DateTime iFrom, DateTime iTo, ActionTypes iAction, out Exception err) {
            List<HistoryReport> objResult = new List<HistoryReport>();
            err = null;

            bool grpByUser = iUserId < -1;

            // iFrom is raised to the minimum date set here and iTo is lowered to the current time,
            // so a window that ends in the future stops at now.
            DateTime minDate = new DateTime(1900, 1, 1);
            if (iFrom < minDate)
                iFrom = minDate;

            DateTime nowTime = DateTime.Now;
            if (iTo > nowTime)
                iTo = nowTime;

            if (AppSettings.IsNetwork && !AppSettings.IsServer) {
                SocketException err1 = null;
                // Dates travel as DateTime.Ticks, so no text format or culture is involved.
                string s = string.Concat("<r C='ht.g' o='", iOrgId.ToString(), ",", iOffId.ToString(), ",", iUserId.ToString(), ",", iFrom.Ticks.ToString(), ",", iTo.Ticks.ToString(), ",", ((short)iAction).ToString(), "' />");

                string reply = VSocketRef.SocketSend(s, out err, out err1);

                if (err1 == null && err == null) {
                    XmlDocument xd = new XmlDocument();
                    xd.LoadXml(reply);

                    foreach (XmlNode xn in xd.DocumentElement.ChildNodes)
                        objResult.Add(new HistoryReport(xn, XmlStringTypes.XmlInnerText));
                }

                return objResult;
            }

            string cmdText = "";

            // The window is half-open: timeStamp >= from and < to, so a row stamped exactly at iTo
            // is left out. Dates are written as yyyyMMdd HH:mm:ss with the invariant culture, so
            // the text does not depend on the machine's locale.
            switch (iAction) {
                case ActionTypes.Viewed:
                    // Per item, each _table1_id becomes one row named by its LanguageLUT value1,
                    // and ORDER BY cnt DESC puts the most frequent first. In the else branch rows
                    // are grouped per user with no user filter, and value joins title id, first
                    // and last name with '|', as in '2|First|Last'.
                    if(!grpByUser)
                        cmdText = "SELECT a._table1_id AS obj_id, COUNT(a.id) AS cnt, COUNT(DISTINCT a.client_id) AS cnt2, b.value1 AS value "
                                + " FROM cClientHistory AS a INNER JOIN "
                                + " LanguageLUT AS b ON a._table1_id = b._id AND b.tLanguageLUT_id = 2 AND b.tLanguage_id = 1 "
                                + " WHERE (a.tAction_id = " + ((int)iAction).ToString() + ") "
                                + " AND (a.org_id = " + iOrgId.ToString() + ") "
                                + " AND (-1 = " + iOffId.ToString() + " OR a.off_id = " + iOffId.ToString() + ") "
                                + " AND (-1 = " + iUserId.ToString() + " OR a.user_id = " + iUserId.ToString() + ") "
                                + " AND (a.timeStamp >= CONVERT(DATETIME, '" + iFrom.ToString("yyyyMMdd HH:mm:ss", CultureInfo.InvariantCulture) + "') AND a.timeStamp < CONVERT(DATETIME, '" + iTo.ToString("yyyyMMdd HH:mm:ss", CultureInfo.InvariantCulture) + "')) "
                                + " GROUP BY a._table1_id, b.value1 "
                                + " ORDER BY cnt DESC";
                    else
                        cmdText = "SELECT a.user_id AS obj_id, COUNT(a.id) AS cnt, COUNT(DISTINCT a.client_id) AS cnt2, CONVERT(VARCHAR, b.tTitle_id) + '|' + b.firstName + '|' + b.lastName AS value "
                                + " FROM cClientHistory AS a "
                                + " INNER JOIN Users b ON a.user_id = b.id "
                                + " WHERE (a.tAction_id = " + ((int)iAction).ToString() + ") "
                                + " AND (a.org_id = " + iOrgId.ToString() + ") "
                                + " AND (-1 = " + iOffId.ToString() + " OR a.off_id = " + iOffId.ToString() + ") "
                                + " AND (a.timeStamp >= CONVERT(DATETIME, '" + iFrom.ToString("yyyyMMdd HH:mm:ss", CultureInfo.InvariantCulture) + "') AND a.timeStamp < CONVERT(DATETIME, '" + iTo.ToString("yyyyMMdd HH:mm:ss", CultureInfo.InvariantCulture) + "')) "
                                + " GROUP BY a.user_id, CONVERT(VARCHAR, b.tTitle_id) + '|' + b.firstName + '|' + b.lastName "
                                + " ORDER BY cnt DESC";
                    break;
                case ActionTypes.Sent:
                    // Sent rows reach their item through EmailTrax: a._table1_id points at an
                    // EmailTrax row, whose ref_id serves as both the grouped id and the
                    // LanguageLUT key. The per-user variant matches the one for Viewed.
                    if (!grpByUser)
                        cmdText = "SELECT c.ref_id AS obj_id, COUNT(a.id) AS cnt, COUNT(DISTINCT a.client_id) AS cnt2, b.value1 AS value "
                                + " FROM cClientHistory AS a INNER JOIN "
                                + " EmailTrax AS c ON a._table1_id = c.id INNER JOIN "
                                + " LanguageLUT AS b ON c.ref_id = b._id AND b.tLanguageLUT_id = 2 AND b.tLanguage_id = 1 "
                                + " WHERE (a.tAction_id = " + ((int)iAction).ToString() + ") "
                                + " AND (a.org_id = " + iOrgId.ToString() + ") "
                                + " AND (-1 = " + iOffId.ToString() + " OR a.off_id = " + iOffId.ToString() + ") "
                                + " AND (-1 = " + iUserId.ToString() + " OR a.user_id = " + iUserId.ToString() + ") "
                                + " AND (a.timeStamp >= CONVERT(DATETIME, '" + iFrom.ToString("yyyyMMdd HH:mm:ss", CultureInfo.InvariantCulture) + "') AND a.timeStamp < CONVERT(DATETIME, '" + iTo.ToString("yyyyMMdd HH:mm:ss", CultureInfo.InvariantCulture) + "')) "
                                + " GROUP BY c.ref_id, b.value1 "
                                + " ORDER BY cnt DESC";
                    else
                        cmdText = "SELECT a.user_id AS obj_id, COUNT(a.id) AS cnt, COUNT(DISTINCT a.client_id) AS cnt2, CONVERT(VARCHAR, b.tTitle_id) + '|' + b.firstName + '|' + b.lastName AS value "
                                + " FROM cClientHistory AS a "
                                + " INNER JOIN Users b ON a.user_id = b.id "
                                + " WHERE (a.tAction_id = " + ((int)iAction).ToString() + ") "
                                + " AND (a.org_id = " + iOrgId.ToString() + ") "
                                + " AND (-1 = " + iOffId.ToString() + " OR a.off_id = " + iOffId.ToString() + ") "
                                + " AND (a.timeStamp >= CONVERT(DATETIME, '" + iFrom.ToString("yyyyMMdd HH:mm:ss", CultureInfo.InvariantCulture) + "') AND a.timeStamp < CONVERT(DATETIME, '" + iTo.ToString("yyyyMMdd HH:mm:ss", CultureInfo.InvariantCulture) + "')) "
                                + " GROUP BY a.user_id, CONVERT(VARCHAR, b.tTitle_id) + '|' + b.firstName + '|' + b.lastName "
                                + " ORDER BY cnt DESC";
                    break;
                // Any other action returns the empty list before a connection is opened.
                default:
                    return objResult;
            } 
            
            
            SqlConnection conn = ConnectionManager.SqlConnect();
            SqlCommand cmd = new SqlCommand(cmdText, conn);
            cmd.CommandType = CommandType.Text;
            SqlDataReader result = null;

            try {
                result = cmd.ExecuteReader();

                if (result.HasRows) {
                    while (result.Read()) {
                        // grpByUser tells HistoryReport whether obj_id and value describe an item
                        // or a user.
                        HistoryReport dt = new HistoryReport(result, grpByUser);
                        objResult.Add(dt);
                    }
                }
            }
            catch (Exception err1) {
                // Errors come back through err and are not logged, and rows read before the
                // failure stay in the list.
                err = err1;
            }
            finally {
                if (!(result == null)) {
                    result.Close();
                    result.Dispose();
                }

                if (!(cmd == null))
                    cmd.Dispose();

                if (!(conn == null)) {
                    conn.Close();
                    conn.Dispose();
                }
            }

            return objResult;
        }
    }
}
