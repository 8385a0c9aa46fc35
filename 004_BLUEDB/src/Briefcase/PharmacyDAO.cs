/*
 * Saves, loads, searches and deletes pharmacy records, and updates their gLoc value. The save,
 * load, search and gLoc methods follow the same split. A networked client sends a short XML
 * request through VSocketRef.SocketSend and builds the result from the reply. Any other setup
 * talks to the database on a connection from ConnectionManager, which each method closes in its
 * finally block. The delete has no network branch and always runs against that connection, and
 * database errors are caught and returned through the out parameter alongside a default result.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Net.Sockets;
using System.Data.SqlClient;
using System.Xml;
using BLUE.Global.Abstract;
using BLUE.Abstract.Briefcase;
using BLUE.Global.DAO;
using static BLUE.Global.DAO.VSocket;

namespace BLUE.DB.Briefcase
{
    public class PharmacyDAO
    {
        public static Pharmacy PharmacySave(Pharmacy iPharmacy, out Exception err)
        {
            err = null;

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                SocketException socketErr = null;
                String reqStr = "<r C='ph.s' o=''>" + iPharmacy.ToXmlString() + "</r>";
                String solStr = VSocketRef.SocketSend(reqStr, ref err, ref socketErr);
                if (socketErr == null && err == null)
                {
                    // On success the server's reply replaces the caller's object; when an error is
                    // reported, the object comes back unchanged.
                    iPharmacy = new Pharmacy(solStr, XmlStringTypes.Network);
                }
                return iPharmacy;
            }

            SqlConnection conn = ConnectionManager.SqlConnect();
            SqlCommand cmd = new SqlCommand("PharmacySave", conn);
            cmd.CommandType = CommandType.StoredProcedure;


            cmd.Parameters.Add("@name", SqlDbType.NVarChar);
            cmd.Parameters.Add("@address", SqlDbType.NVarChar);
            cmd.Parameters.Add("@city", SqlDbType.NVarChar);
            cmd.Parameters.Add("@prov", SqlDbType.NVarChar);
            cmd.Parameters.Add("@country", SqlDbType.NVarChar);
            cmd.Parameters.Add("@post", SqlDbType.NVarChar);
            cmd.Parameters.Add("@tel", SqlDbType.NVarChar);
            cmd.Parameters.Add("@fax", SqlDbType.NVarChar);
            cmd.Parameters.Add("@status", SqlDbType.Int);
            cmd.Parameters.Add("@gLoc", SqlDbType.NVarChar);


            cmd.Parameters["@name"].Value = iPharmacy.Name;
            cmd.Parameters["@address"].Value = iPharmacy.Address;
            cmd.Parameters["@city"].Value = iPharmacy.City;
            cmd.Parameters["@prov"].Value = iPharmacy.Prov;
            cmd.Parameters["@country"].Value = iPharmacy.Country;
            cmd.Parameters["@post"].Value = iPharmacy.Postal;
            cmd.Parameters["@tel"].Value = iPharmacy.Tel;
            cmd.Parameters["@fax"].Value = iPharmacy.Fax;
            // Status is cast to Int16 to get its numeric value.
            cmd.Parameters["@status"].Value = (Int16)iPharmacy.Status;
            cmd.Parameters["@gLoc"].Value = iPharmacy.gLoc;


            cmd.Parameters.Add("@id", SqlDbType.Int);
            cmd.Parameters["@id"].Direction = ParameterDirection.InputOutput;
            cmd.Parameters["@id"].Value = iPharmacy.Id;


            try
            {
                cmd.ExecuteNonQuery();
                // If the procedure throws, this line is skipped and the caller's Id stays as it
                // was.
                iPharmacy.Id = Convert.ToInt32(cmd.Parameters["@id"].Value);
            }
            catch (Exception e)
            {
                err = e;
            }
            finally
            {
                if (cmd != null)
                    cmd.Dispose();

                if (conn != null)
                {
                    conn.Close();
                    conn.Dispose();
                }

            }
            return iPharmacy;
        }


        /// <summary>
        /// Loads one pharmacy by id. When no row matches, an empty Pharmacy from the default
        /// constructor is returned and err stays null.
        /// </summary>
        public static Pharmacy PharmacyGetById(int iPharmacyId, out Exception err)
        {
            err = null;
            Pharmacy tmpPharmacy = new Pharmacy();


            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                SocketException socketErr = null;
                string reqStr = "<r C='ph.gbi' o='" + iPharmacyId.ToString() + "' />";
                string solStr = VSocketRef.SocketSend(reqStr, ref err, ref socketErr);
                if (socketErr == null && err == null)
                {
                    tmpPharmacy = new Pharmacy(solStr, XmlStringTypes.Network);
                }
                return tmpPharmacy;
            }


            SqlConnection conn = ConnectionManager.SqlConnect();
            SqlCommand cmd = new SqlCommand("SELECT * FROM aPharmacy WHERE id = " + iPharmacyId.ToString(), conn);
            cmd.CommandType = CommandType.Text;

            SqlDataReader dr = null;

            try
            {
                dr = cmd.ExecuteReader();

                if (dr.HasRows)
                {
                    // Only the first row is read, even if more came back.
                    dr.Read();
                    tmpPharmacy = new Pharmacy(dr);
                }
            }
            catch (Exception e)
            {
                err = e;
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                    dr.Dispose();
                }

                if (cmd != null)
                    cmd.Dispose();

                if (conn != null)
                {
                    conn.Close();
                    conn.Dispose();
                }
            }

            return tmpPharmacy;
        }

        /// <summary>
        /// Finds pharmacies whose name contains the filter, in id order, and returns an empty list
        /// when none match or the query fails.
        /// </summary>
        public static List<Pharmacy> PharmacySearch(string iFilter, out Exception err)
        {
            err = null;
            List<Pharmacy> tmpPharmacys = new List<Pharmacy>();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                SocketException socketErr = null;
                // HtmlEncode escapes characters such as < and &, so the filter stays plain text
                // inside the f element of the request.
                string reqStr = "<r C='ph.se' o=''><f>" + System.Web.HttpUtility.HtmlEncode(iFilter) + "</f></r>";
                string solStr = VSocketRef.SocketSend(reqStr, ref err, ref socketErr);
                if (socketErr == null && err == null)
                {
                    XmlDocument solDoc = new XmlDocument();
                    solDoc.LoadXml(solStr);
                    foreach (XmlNode solNode in solDoc.DocumentElement.ChildNodes)
                    {
                        tmpPharmacys.Add(new Pharmacy(solNode, XmlStringTypes.Network));
                    }
                }
                return tmpPharmacys;
            }

            SqlConnection conn = ConnectionManager.SqlConnect();
            // The filter is passed as a parameter and wrapped in % on both sides, so "main"
            // matches any name that contains it anywhere. A null filter becomes "", which makes
            // the pattern %% and matches every non-null name.
            SqlCommand cmd = new SqlCommand("SELECT * FROM aPharmacy WHERE name LIKE '%' + @filter + '%' ORDER BY id", conn);
            cmd.CommandType = CommandType.Text;
            cmd.Parameters.Add("@filter", SqlDbType.NVarChar);
            cmd.Parameters["@filter"].Value = iFilter ?? "";
            SqlDataReader dr = null;

            try
            {
                dr = cmd.ExecuteReader();

                if (dr.HasRows)
                {
                    while (dr.Read())
                    {
                        Pharmacy tmpPh = new Pharmacy(dr);
                        tmpPharmacys.Add(tmpPh);
                    }
                }
            }
            catch (Exception e)
            {
                err = e;
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                    dr.Dispose();
                }

                if (cmd != null)
                    cmd.Dispose();

                if (conn != null)
                {
                    conn.Close();
                    conn.Dispose();
                }

            }

            return tmpPharmacys;
        }

        /// <summary>
        /// Replaces the gLoc value of one pharmacy. Locally it returns true when the update runs
        /// without an exception, whether or not a row had that id. On a networked client only an
        /// exact "1" reply counts as success.
        /// </summary>
        public static bool PharmacyUpdateGLoc(int iPharmacyId, string gLoc, out Exception err)
        {
            err = null;
            bool ret = false;

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                SocketException socketErr = null;
                // The pharmacy id goes in the o attribute and the encoded gLoc text in a g
                // element.
                string reqStr = "<r C='ph.cg' o='" + iPharmacyId.ToString() + "'><g>" + System.Web.HttpUtility.HtmlEncode(gLoc) + "</g></r>";
                string solStr = VSocketRef.SocketSend(reqStr, ref err, ref socketErr);
                if (socketErr == null && err == null)
                {
                    ret = solStr == "1" ? true : false;
                }
                return ret;
            }

            SqlConnection conn = ConnectionManager.SqlConnect();
            SqlCommand cmd = new SqlCommand("UPDATE aPharmacy SET gLoc = @gLoc"
                                    + " WHERE id = " + iPharmacyId.ToString(), conn);
            cmd.CommandType = CommandType.Text;
            cmd.Parameters.Add("@gLoc", SqlDbType.NVarChar);
            // A null gLoc is stored as database NULL. The cast to object lets ?? choose between a
            // string and DBNull.Value.
            cmd.Parameters["@gLoc"].Value = (object)gLoc ?? DBNull.Value;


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
                if (cmd != null)
                    cmd.Dispose();


                if (conn != null)
                {
                    conn.Close();
                    conn.Dispose();
                }
            }

            return ret;
        }

        /// <summary>
        /// Deletes one pharmacy row by id and returns true when the statement runs without an
        /// exception, including when no row had that id. There is no networked-client branch, so it
        /// always uses the database connection.
        /// </summary>
        public static bool PharmacyDeleteById(int iPharmacyId, out Exception err)
        {
            SqlConnection conn = ConnectionManager.SqlConnect();
            SqlCommand cmd = new SqlCommand("DELETE FROM aPharmacy WHERE id = " + iPharmacyId.ToString(), conn);
            cmd.CommandType = CommandType.Text;
            err = null;
            bool ret = false;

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
                if (cmd != null)
                    cmd.Dispose();


                if (conn != null)
                {
                    conn.Close();
                    conn.Dispose();
                }
            }
            return ret;
        }
    }
}
