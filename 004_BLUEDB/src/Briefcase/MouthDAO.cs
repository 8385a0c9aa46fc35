/*
 * Loads and saves a three-level tree: a mouth, its spots, and each spot's teeth. Each call goes
 * either through a socket request to a server or directly to SQL Server. Every method first checks
 * AppSettings. A networked client that is not the server sends a short XML request made of a
 * command code plus comma-separated options, and rebuilds the object from the reply. Any other
 * setup runs a stored procedure or a SELECT itself. Saves and reads both cascade downward, parent
 * first, because children are keyed by their parent's id. Exceptions raised inside each try block
 * are returned through the out parameter rather than thrown, and each call opens and disposes its
 * own connection.
 */
using BLUE.Abstract.Briefcase;
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using static BLUE.Global.DAO.VSocket;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Net.Sockets;
using System.Xml;

namespace BLUE.DB.Briefcase
{
    /// <summary>
    /// Only static methods and no fields, so nothing is cached between calls; each call goes to the
    /// server or the database again.
    /// </summary>
    public class MouthDAO
    {
        /// <summary>
        /// Saves the mouth. When iSaveSpots is set it also saves each spot, and when iSaveSpotItems
        /// is set too, each spot's teeth. On the network path the result is a new Mouth built from
        /// the server's reply. On the SQL path it is the same instance passed in, updated in place
        /// with its id.
        /// </summary>
        public static Mouth MouthSave(Mouth iMouth, bool iSaveSpots, bool iSaveSpotItems, out Exception iErr)
        {
            // Cleared first, so a run with no failure reports null; an out parameter must be
            // assigned on every path anyway.
            iErr = null;

            // Only a networked client that is not itself the server takes the socket path; a
            // standalone setup and the server both run the SQL branch below.
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                // The caller never sees this socket error; it only decides, together with iErr,
                // whether the reply is parsed.
                SocketException err = null;

                // Flags travel as 1 or 0 in the o attribute, followed by the mouth's own XML.
                // Saving spots but not teeth gives o='1,0'.
                var mReq = "<r C='mo.s' o='" + (iSaveSpots ? 1 : 0) + "," + (iSaveSpotItems ? 1 : 0) + "' />" + iMouth.ToXmlString() + "</r>";
                var mResponse = VSocketRef.SocketSend(mReq, ref iErr, ref err);

                // If either error is set, the input mouth is returned unchanged, so its id stays
                // what it was before the call.
                if (err == null && iErr == null)
                {
                    iMouth = new Mouth(mResponse, XmlStringTypes.Message);
                }
            }
            else
            {
                var conn = ConnectionManager.SqlConnect();
                // The parameter names added below have to match those of the aMouthSave procedure,
                // since they are bound by name.
                var cmd = new SqlCommand("aMouthSave", conn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@client_id", SqlDbType.Int);
                cmd.Parameters.Add("@org_id", SqlDbType.Int);
                cmd.Parameters.Add("@upperSize", SqlDbType.Int);
                cmd.Parameters.Add("@lowerSize", SqlDbType.Int);

                cmd.Parameters["@client_id"].Value = iMouth.ClientId;
                cmd.Parameters["@org_id"].Value = iMouth.OrgId;
                cmd.Parameters["@upperSize"].Value = iMouth.UpperJawSize;
                cmd.Parameters["@lowerSize"].Value = iMouth.LowerJawSize;

                // @id is InputOutput: the current id goes in, and whatever value the procedure
                // leaves in it is read back after execution.
                cmd.Parameters.Add("@id", SqlDbType.Int);
                cmd.Parameters["@id"].Direction = ParameterDirection.InputOutput;
                cmd.Parameters["@id"].Value = iMouth.Id;

                SqlDataReader reader = null;

                try
                {
                    cmd.ExecuteNonQuery();

                    // Read back before the children are touched, because every spot is stamped
                    // with this id. If the procedure leaves @id as DBNull, this unboxing cast
                    // throws and the exception is reported through iErr.
                    iMouth.Id = (int)cmd.Parameters["@id"].Value;

                    // Teeth are only reached through their spots here, so iSaveSpotItems has no
                    // effect on this path unless iSaveSpots is also true.
                    if (iSaveSpots)
                    {
                        // Each spot is given the parent's id and client id before its own save, so
                        // whatever those fields held before, the stored spot points at this mouth
                        // and client.
                        for (int i = 0; i < iMouth.Spots.Count; i++)
                        {
                            ((Spot)iMouth.Spots[i]).MouthId = iMouth.Id;
                            ((Spot)iMouth.Spots[i]).ClientId = iMouth.ClientId;

                            // The saved spot replaces the list entry. On the network path SpotSave
                            // returns a fresh object, so keeping the old reference would lose the
                            // reply's values, such as a newly assigned id.
                            iMouth.Spots[i] = SpotSave((Spot)iMouth.Spots[i], iSaveSpotItems, out iErr);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception here ends the spot loop, so spots after the failing one are
                    // left unsaved. A failed cast of a list entry to Spot is one such exception.
                    iErr = ex;
                }
                finally
                {
                    if (reader != null)
                    {
                        reader.Close();
                        reader.Dispose();
                    }

                    if (cmd != null)
                        cmd.Dispose();

                    // The finally block runs after success or failure alike, so the connection is
                    // closed and disposed even when the save reported an error.
                    if (conn != null)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }
            }

            return iMouth;
        }

        /// <summary>
        /// Fetches one mouth by id within an organisation, optionally with its spots and their
        /// teeth. A miss returns the empty Mouth created below rather than null, and err stays
        /// null. A miss therefore shows only in the object's contents.
        /// </summary>
        public static Mouth MouthGetById(int iMouthId, int iOrgId, bool iGetSpots, bool iGetSpotItems, out Exception err)
        {
            err = null;
            // This default is returned when no row matches or the request fails.
            var mo = new Mouth();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                SocketException iErr = null;

                // The options keep the order of the parameters. For example, id 12, org 3, spots
                // wanted but no teeth gives o='12,3,1,0'.
                var mReq = "<r C='mo.gbi' o='" + iMouthId + "," + iOrgId + "," + (iGetSpots ? 1 : 0) + "," + (iGetSpotItems ? 1 : 0) + "' />";
                var mResponse = VSocketRef.SocketSend(mReq, ref err, ref iErr);

                if (iErr == null && err == null)
                {
                    mo = new Mouth(mResponse, XmlStringTypes.Message);
                }
            }
            else
            {
                var conn = ConnectionManager.SqlConnect();
                // Both values are ints formatted into the text. The org_id condition means a mouth
                // with the right id but another org_id is not returned.
                var cmd = new SqlCommand("SELECT * FROM aMouths WHERE id = " + iMouthId.ToString() + " AND org_id = " + iOrgId.ToString(), conn);
                cmd.CommandType = CommandType.Text;

                SqlDataReader reader = null;

                try
                {
                    reader = cmd.ExecuteReader();

                    if (reader.HasRows)
                    {
                        // If more than one row matches, each row replaces the previous Mouth, and
                        // its spots are fetched again. Only the last row read is returned.
                        while (reader.Read())
                        {
                            mo = new Mouth(reader);

                            if (iGetSpots)
                            {
                                // Spots are read through new connections while this reader is
                                // still open on its own, so the connections overlap for the
                                // duration of the nested reads.
                                mo.Spots = SpotsGetByMouthId(mo.Id, iGetSpotItems, out err);
                            }
                        }
                    }
                }
                catch (Exception iErr)
                {
                    // Catches failures from the query or from building a Mouth from a row.
                    // Whatever was assigned to mo before the failure is still returned.
                    err = iErr;
                }
                finally
                {
                    if (reader != null)
                    {
                        reader.Close();
                        reader.Dispose();
                    }

                    if (cmd != null)
                        cmd.Dispose();

                    if (conn != null)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }
            }

            return mo;
        }

        /// <summary>
        /// Same lookup as MouthGetById but keyed by client and organisation, so the caller does not
        /// need the mouth's id. When several mouths match, the last row read is returned.
        /// </summary>
        public static Mouth MouthGetByClientId(int iClientId, int iOrgId, bool iGetSpots, bool iGetSpotItems, out Exception err)
        {
            err = null;
            var mo = new Mouth();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                SocketException iErr = null;

                // Uses its own command code, with the client id in the first option slot where the
                // by-id request puts the mouth id.
                var mReq = "<r C='mo.gbci' o='" + iClientId + "," + iOrgId + "," + (iGetSpots ? 1 : 0) + "," + (iGetSpotItems ? 1 : 0) + "' />";
                var mResponse = VSocketRef.SocketSend(mReq, ref err, ref iErr);

                if (iErr == null && err == null)
                {
                    mo = new Mouth(mResponse, XmlStringTypes.Message);
                }
            }
            else
            {
                var conn = ConnectionManager.SqlConnect();
                var cmd = new SqlCommand("SELECT * FROM aMouths WHERE client_id = " + iClientId.ToString() + " AND org_id = " + iOrgId.ToString(), conn);
                cmd.CommandType = CommandType.Text;

                SqlDataReader reader = null;

                try
                {
                    reader = cmd.ExecuteReader();

                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            mo = new Mouth(reader);

                            if (iGetSpots)
                            {
                                // Each row's spots are fetched by that row's own id, not by the
                                // client id used in the query.
                                mo.Spots = SpotsGetByMouthId(mo.Id, iGetSpotItems, out err);
                            }
                        }
                    }
                }
                catch (Exception iErr)
                {
                    err = iErr;
                }
                finally
                {
                    if (reader != null)
                    {
                        reader.Close();
                        reader.Dispose();
                    }

                    if (cmd != null)
                        cmd.Dispose();

                    if (conn != null)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }
            }
            
            return mo;
        }

        /// <summary>
        /// Saves one spot and, when iSaveSpotItems is set, each of its teeth. MouthId and ClientId
        /// are sent as they stand: MouthSave stamps them before calling here, and a direct caller
        /// has to set them.
        /// </summary>
        public static Spot SpotSave(Spot iSpot, bool iSaveSpotItems, out Exception iErr)
        {
            iErr = null;

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                SocketException err = null;

                // o carries only the teeth flag, '1' or '0', ahead of the spot's XML.
                var mReq = "<r C='sp.s' o='" + (iSaveSpotItems ? 1 : 0) + "' />" + iSpot.ToXmlString() + "</r>";
                var mResponse = VSocketRef.SocketSend(mReq, ref iErr, ref err);

                if (err == null && iErr == null)
                {
                    iSpot = new Spot(mResponse, XmlStringTypes.Message);
                }
            }
            else
            {
                var conn = ConnectionManager.SqlConnect();
                var cmd = new SqlCommand("aSpotSave", conn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@mouth_id", SqlDbType.Int);
                cmd.Parameters.Add("@client_id", SqlDbType.Int);
                cmd.Parameters.Add("@qua", SqlDbType.Int);
                cmd.Parameters.Add("@num", SqlDbType.Int);

                cmd.Parameters["@mouth_id"].Value = iSpot.MouthId;
                cmd.Parameters["@client_id"].Value = iSpot.ClientId;
                // The cast turns Quadrant into a number before it is handed to the Int parameter.
                cmd.Parameters["@qua"].Value = (short)iSpot.Quadrant;
                cmd.Parameters["@num"].Value = iSpot.SpotNum;

                cmd.Parameters.Add("@id", SqlDbType.Int);
                cmd.Parameters["@id"].Direction = ParameterDirection.InputOutput;
                cmd.Parameters["@id"].Value = iSpot.Id;

                SqlDataReader reader = null;

                try
                {
                    cmd.ExecuteNonQuery();

                    // This is the same @id round trip as in MouthSave, and the teeth below depend
                    // on the value read back.
                    iSpot.Id = (int)cmd.Parameters["@id"].Value;

                    if (iSaveSpotItems)
                    {
                        // Each tooth's SpotId is overwritten with this spot's id before saving,
                        // and the saved tooth replaces the list entry. On the network path that
                        // tooth is a new object.
                        for (int i = 0; i < iSpot.Teeth.Count; i++)
                        {
                            ((Tooth)iSpot.Teeth[i]).SpotId = iSpot.Id;                            

                            iSpot.Teeth[i] = ToothSave((Tooth)iSpot.Teeth[i], out iErr);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception here ends the tooth loop, so teeth after the failing one are
                    // not saved.
                    iErr = ex;
                }
                finally
                {
                    if (reader != null)
                    {
                        reader.Close();
                        reader.Dispose();
                    }

                    if (cmd != null)
                        cmd.Dispose();

                    if (conn != null)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }
            }

            return iSpot;
        }

        /// <summary>
        /// Reads a spot by id alone, with no organisation filter, optionally with its teeth. A miss
        /// returns the empty Spot created below.
        /// </summary>
        public static Spot SpotGetById(int iSpotId, bool iGetSpotItems, out Exception err)
        {
            err = null;
            var sp = new Spot();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                SocketException iErr = null;

                var mReq = "<r C='sp.gbi' o='" + iSpotId + "," + (iGetSpotItems ? 1 : 0) + "' />";
                var mResponse = VSocketRef.SocketSend(mReq, ref err, ref iErr);

                if (iErr == null && err == null)
                {
                    sp = new Spot(mResponse, XmlStringTypes.Message);
                }
            }
            else
            {
                var conn = ConnectionManager.SqlConnect();
                var cmd = new SqlCommand("SELECT * FROM aSpots WHERE id = " + iSpotId.ToString(), conn);
                cmd.CommandType = CommandType.Text;

                SqlDataReader reader = null;

                try
                {
                    reader = cmd.ExecuteReader();

                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            sp = new Spot(reader);

                            // Teeth come from TeethGetBySpotId on a separate connection while this
                            // reader stays open.
                            if (iGetSpotItems)
                                sp.Teeth = TeethGetBySpotId(sp.Id, out err);
                        }
                    }
                }
                catch (Exception iErr)
                {
                    err = iErr;
                }
                finally
                {
                    if (reader != null)
                    {
                        reader.Close();
                        reader.Dispose();
                    }

                    if (cmd != null)
                        cmd.Dispose();

                    if (conn != null)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }
            }

            return sp;
        }

        /// <summary>
        /// Returns every spot of a mouth as MouthItem entries, each of which is a Spot, optionally
        /// with its teeth loaded. No rows gives an empty list with err null. An error partway
        /// through the SQL read keeps the spots already added.
        /// </summary>
        public static List<MouthItem> SpotsGetByMouthId(int iMouthId, bool iGetSpotItems, out Exception err)
        {
            err = null;
            var mItems = new List<MouthItem>();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                SocketException iErr = null;

                var mReq = "<r C='sp.gbmi' o='" + iMouthId + "," + (iGetSpotItems ? 1 : 0) + "' />";
                var mResponse = VSocketRef.SocketSend(mReq, ref err, ref iErr);

                if (iErr == null && err == null)
                {
                    // The reply is a wrapper element whose children are spots. Each child becomes
                    // one Spot, so a reply with no children gives an empty list.
                    var mRes = new XmlDocument();
                    mRes.LoadXml(mResponse);

                    foreach (XmlNode mNode in mRes.DocumentElement.ChildNodes)
                    {
                        mItems.Add(new Spot(mNode, XmlStringTypes.Message));
                    }
                }
            }
            else
            {
                var conn = ConnectionManager.SqlConnect();
                var cmd = new SqlCommand("SELECT * FROM aSpots WHERE mouth_id = " + iMouthId.ToString(), conn);
                cmd.CommandType = CommandType.Text;

                SqlDataReader reader = null;

                try
                {
                    reader = cmd.ExecuteReader();

                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            var spot = new Spot(reader);

                            // Each spot's teeth are loaded right after the spot is built, one
                            // extra query per spot.
                            if (iGetSpotItems)
                                spot.Teeth = TeethGetBySpotId(spot.Id, out err);

                            mItems.Add(spot);
                        }
                    }
                }
                catch (Exception iErr)
                {
                    err = iErr;
                }
                finally
                {
                    if (reader != null)
                    {
                        reader.Close();
                        reader.Dispose();
                    }

                    if (cmd != null)
                        cmd.Dispose();

                    if (conn != null)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }
            }

            return mItems;
        }

        /// <summary>
        /// Saves one tooth, the leaf of the save cascade; it has no children, so the network
        /// request sends an empty o. SpotId is sent as it stands: SpotSave sets it, and a direct
        /// caller has to.
        /// </summary>
        public static Tooth ToothSave(Tooth iTooth, out Exception iErr)
        {
            iErr = null;

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                SocketException err = null;

                var mReq = "<r C='to.s' o='' />" + iTooth.ToXmlString() + "</r>";
                var mResponse = VSocketRef.SocketSend(mReq, ref iErr, ref err);

                if (err == null && iErr == null)
                {
                    iTooth = new Tooth(mResponse, XmlStringTypes.Message);
                }
            }
            else
            {
                var conn = ConnectionManager.SqlConnect();
                var cmd = new SqlCommand("aToothSave", conn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@spot_id", SqlDbType.Int);
                cmd.Parameters.Add("@num", SqlDbType.Int);
                cmd.Parameters.Add("@stage", SqlDbType.Int);
                cmd.Parameters.Add("@position", SqlDbType.Int);
                cmd.Parameters.Add("@rotation", SqlDbType.Int);
                cmd.Parameters.Add("@shift", SqlDbType.Int);
                cmd.Parameters.Add("@bl", SqlDbType.Int);
                cmd.Parameters.Add("@grp", SqlDbType.Int);
                cmd.Parameters.Add("@typ", SqlDbType.Int);
                cmd.Parameters.Add("@status", SqlDbType.Int);
                cmd.Parameters.Add("@condition", SqlDbType.Int);

                cmd.Parameters["@spot_id"].Value = iTooth.SpotId;
                cmd.Parameters["@num"].Value = iTooth.ToothNum;
                cmd.Parameters["@stage"].Value = iTooth.Stage;
                cmd.Parameters["@position"].Value = iTooth.Position;
                cmd.Parameters["@rotation"].Value = iTooth.Rotation;
                cmd.Parameters["@shift"].Value = iTooth.Shift;
                cmd.Parameters["@bl"].Value = iTooth.BLAngle;
                // These four casts turn group, type, status and condition into numbers before they
                // are handed to the Int parameters.
                cmd.Parameters["@grp"].Value = (short)iTooth.ToothGroup;
                cmd.Parameters["@typ"].Value = (short)iTooth.Type;
                cmd.Parameters["@status"].Value = (short)iTooth.Status;
                cmd.Parameters["@condition"].Value = (short)iTooth.Condition;

                cmd.Parameters.Add("@id", SqlDbType.Int);
                cmd.Parameters["@id"].Direction = ParameterDirection.InputOutput;
                cmd.Parameters["@id"].Value = iTooth.Id;

                SqlDataReader reader = null;

                try
                {
                    cmd.ExecuteNonQuery();

                    // Whatever id the procedure left in @id replaces the tooth's id. As in
                    // MouthSave, a DBNull there makes the cast throw into the catch.
                    iTooth.Id = (int)cmd.Parameters["@id"].Value;
                }
                catch (Exception ex)
                {
                    iErr = ex;
                }
                finally
                {
                    if (reader != null)
                    {
                        reader.Close();
                        reader.Dispose();
                    }

                    if (cmd != null)
                        cmd.Dispose();

                    if (conn != null)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }
            }

            return iTooth;
        }

        /// <summary>
        /// Reads a single tooth by id with no other filter. A miss or an error returns the empty
        /// Tooth created below.
        /// </summary>
        public static Tooth ToothGetById(int iToothId, out Exception err)
        {
            err = null;
            var to = new Tooth();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                SocketException iErr = null;

                var mReq = "<r C='to.gbi' o='" + iToothId + "' />";
                var mResponse = VSocketRef.SocketSend(mReq, ref err, ref iErr);

                if (iErr == null && err == null)
                {
                    to = new Tooth(mResponse, XmlStringTypes.Message);
                }
            }
            else
            {
                var conn = ConnectionManager.SqlConnect();
                var cmd = new SqlCommand("SELECT * FROM aTeeth WHERE id = " + iToothId.ToString(), conn);
                cmd.CommandType = CommandType.Text;

                SqlDataReader reader = null;
                
                try
                {
                    reader = cmd.ExecuteReader();

                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            // With several matching rows, each replaces the last, and only the
                            // final one is kept.
                            to = new Tooth(reader);                            
                        }
                    }
                }
                catch (Exception iErr)
                {
                    err = iErr;
                }
                finally
                {
                    if (reader != null)
                    {
                        reader.Close();
                        reader.Dispose();
                    }

                    if (cmd != null)
                        cmd.Dispose();

                    if (conn != null)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }
            }

            return to;
        }

        /// <summary>
        /// Lists the teeth of one spot as SpotItem entries, each of which is a Tooth. This is the
        /// leaf of both read cascades and makes no further calls.
        /// </summary>
        public static List<SpotItem> TeethGetBySpotId(int iSpotId, out Exception err)
        {
            err = null;
            var items = new List<SpotItem>();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                SocketException iErr = null;

                var mReq = "<r C='to.gbsi' o='" + iSpotId + "' />";
                var mResponse = VSocketRef.SocketSend(mReq, ref err, ref iErr);

                if (iErr == null && err == null)
                {
                    // The reply has the same shape as in SpotsGetByMouthId: each child of the root
                    // element becomes one Tooth.
                    var mRes = new XmlDocument();
                    mRes.LoadXml(mResponse);

                    foreach (XmlNode mNode in mRes.DocumentElement.ChildNodes)
                    {
                        items.Add(new Tooth(mNode, XmlStringTypes.Message));
                    }
                }
            }
            else
            {
                var conn = ConnectionManager.SqlConnect();
                var cmd = new SqlCommand("SELECT * FROM aTeeth WHERE spot_id = " + iSpotId.ToString(), conn);
                cmd.CommandType = CommandType.Text;

                SqlDataReader reader = null;

                try
                {
                    reader = cmd.ExecuteReader();

                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            // Every row is kept in the order the reader returns it. Unlike the
                            // single-item reads, nothing is replaced.
                            var tooth = new Tooth(reader);
                            items.Add(tooth);
                        }
                    }
                }
                catch (Exception iErr)
                {
                    err = iErr;
                }
                finally
                {
                    if (reader != null)
                    {
                        reader.Close();
                        reader.Dispose();
                    }

                    if (cmd != null)
                        cmd.Dispose();

                    if (conn != null)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }
            }

            return items;
        }
    }
}
