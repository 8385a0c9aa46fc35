/*
 * Stores and retrieves a user's favorite items, each a row keyed by user, item id and item type,
 * with a numeric favorite type. Every public method first checks AppSettings: a networked client
 * that is not the server forwards the call (as a JSON web API request for the list, as an XML
 * socket message for save, delete and single get), while the server or a standalone install talks
 * to SQL directly. When reading locally, each row is turned into a Favorite and, by item type, the
 * matching DAO loads the full item into ItemObj. Each local method opens its own connection and
 * disposes the reader, command and connection in finally.
 */
using BLUE.Abstract;
using BLUE.Abstract.Briefcase;
using BLUE.Abstract.ChairSide;
using BLUE.Abstract.Financial;
using BLUE.Abstract.Generic;
using BLUE.Abstract.School;
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using static BLUE.Global.DAO.VSocket;
using BLUE.Global.Tools;
using Microsoft.AspNet.SignalR.Client;
using Newtonsoft.Json; 
using System; 
using System.Collections.Generic; 
using System.Data; 
using System.Data.SqlClient; 
using System.Diagnostics; 
using System.Net.Http;
using System.Net.Sockets;
using System.Runtime.Remoting.Contexts;
using System.Web.UI;


namespace BLUE.DB.Generic
{
    /// <summary>
    /// Stateless; every method opens and closes its own connection, so calls need no ordering.
    /// </summary>
    public static class FavoriteDAO
    {
        /// <summary>
        /// Packs the typed arguments into an object array in the order the array overload reads
        /// them: user, org, item type, language.
        /// </summary>
        public static List<Favorite> FavoriteGetByUserId(int iUserId, int iOrgId, ItemType iItemType, int iLanguageId, out Exception iErr)
        {
            return FavoriteGetByUserId(new object[] { iUserId, iOrgId, iItemType, iLanguageId }, out iErr);
        }

        /// <summary>
        /// Returns favorites of one item type for one user, with ItemObj loaded. An empty list
        /// means no rows or, on a networked client, a failed or empty reply; null means the local
        /// query threw. The object[] form lets the same argument array travel as JSON to the server
        /// and be unpacked there.
        /// </summary>
        public static List<Favorite> FavoriteGetByUserId(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            List<Favorite> _owner = new List<Favorite>();
            
            // A networked client never opens SQL itself; the server runs this same method with the
            // deserialized array and takes the else branch.
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string _str = JsonConvert.SerializeObject(iArgs);
                _str = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("FavoriteGetByUserId"), _str, MethodType.POST, out iErr);
                // On a transport error or blank reply the list stays the empty one created above
                // rather than null.
                if (iErr == null && !string.IsNullOrWhiteSpace(_str))
                {
                    _owner = JsonConvert.DeserializeObject<List<Favorite>>(_str);
                }
            }

            else
            {
                // After a JSON round trip the values arrive as JSON numbers rather than their
                // original CLR types, so each is converted. For example, an ItemType sent as its
                // integer value comes back numeric and Convert.ToInt16 plus the cast restores the
                // enum.
                int _userId = Convert.ToInt32(iArgs[0]);
                int _orgId = Convert.ToInt32(iArgs[1]);
                ItemType _iItemType = (ItemType)Convert.ToInt16(iArgs[2]);
                int _langiD = Convert.ToInt32(iArgs[3]);

                SqlConnection _conn = ConnectionManager.SqlConnect();
                // Only user and item type filter the rows; org and language are used solely by the
                // nested item lookups below. Rows come sorted by typ, so favorites are grouped by
                // favorite type in the result.
                SqlCommand _comm = new SqlCommand("SELECT _table_id, typ  FROM Favorites WHERE user_id = " + _userId.ToString() + " AND tItem_id = " + ((Int16)_iItemType).ToString() + " ORDER BY typ", _conn);
                _comm.CommandType = CommandType.Text;
                SqlDataReader _rs = null;

                try
                {
                    _rs = _comm.ExecuteReader();
                    if (_rs.HasRows)
                    {
                        while (_rs.Read())
                        {
                            Favorite _obj = new Favorite();
                            _obj.ItemId = (int)_rs["_table_id"];
                            _obj.ItemTyp = _iItemType;
                            _obj.FavTyp = (int)_rs["typ"];
                            // Each row triggers one more DAO call, so a list of N favorites costs
                            // N extra lookups. Each lookup writes its own out error into iErr, so
                            // after the loop iErr reflects the last lookup made.
                            switch (_iItemType)
                            {
                                case ItemType.Presentation:
                                    // Uses the caller's language here, unlike Get which passes 1.
                                    _obj.ItemObj = BLUE.DB.ChairSide.PPresentationDAO.GetByPresId(_obj.ItemId, _orgId, _langiD, false, false, out iErr);
                                    break;

                                case ItemType.MedProduct:
                                    _obj.ItemObj = BLUE.DB.Briefcase.MedProductDAO.MedProductGetById(_obj.ItemId, out iErr);
                                    break;

                                case ItemType.Patient:
                                    _obj.ItemObj = BLUE.DB.Generic.ClientDAO.GetClient(_obj.ItemId, _orgId, false, false, false, false, _userId, out iErr);
                                    break;

                                case ItemType.NoteTemplate:
                                    _obj.ItemObj = BLUE.DB.Generic.NoteDAO.GetById(_obj.ItemId, _orgId, out iErr);
                                    break;

                                case ItemType.ServiceCode:
                                    _obj.ItemObj = BLUE.DB.Financial.ServiceCodeDAO.ServiceCodeGetById(_obj.ItemId, -1, -1, out iErr);
                                    // A loaded service code gets Id set to 1 when its
                                    // ServiceCodeId is positive, which lets it pass the Id > 0
                                    // check below. For example, ServiceCodeId 42 leads to Id 1,
                                    // and the row is kept.
                                    if (_obj.ItemObj != null && ((ServiceCode)_obj.ItemObj).ServiceCodeId > 0)
                                    {
                                        ((ServiceCode)_obj.ItemObj).Id = 1;
                                    }
                                    break;

                                case ItemType.SmartForm:
                                case ItemType.TreatmentSmartForm:
                                    _obj.ItemObj = BLUE.DB.Briefcase.FormDAO.SmartFormGetById(_obj.ItemId, _orgId, _userId, false, out iErr);
                                    break;

                                case ItemType.GeneralDoc:
                                    _obj.ItemObj = BLUE.DB.Briefcase.MedProductDAO.MedProductGetById(_obj.ItemId, out iErr);
                                    break;

                                // Item types not listed leave ItemObj null, so such rows are
                                // always dropped by the check below.
                                default:
                                    _obj.ItemObj = null;
                                    break;
                            }
                            // A favorite is kept only if its item was found and has a positive Id,
                            // so favorites whose item is missing are silently left out.
                            if (_obj.ItemObj != null && ((ClassBase)_obj.ItemObj).Id > 0)
                            {
                                _owner.Add(_obj);
                            }
                        }
                    }                   
                }
                catch (Exception ex)
                {
                    iErr = ex;
                    // Null rather than a partial list signals a local failure to the caller.
                    _owner = null;
                }
                finally
                {
                    if (_rs != null)
                    {
                        _rs.Close();
                        _rs.Dispose();
                    }
                    if (_comm != null)
                    {
                        _comm.Dispose();
                    }
                    if (_conn != null)
                    {
                        _conn.Close();
                        _conn.Dispose();
                    }
                }
            }
            return _owner;
        }

        /// <summary>
        /// Returns true when the favorite is stored. On a networked client that means the reply is
        /// exactly "1"; locally it means the stored procedure ran without throwing.
        /// </summary>
        public static bool Save(int iUserId, Favorite iFav, out Exception err)
        {
            err = null;
            bool _owner = false;
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                // The request is an r element whose C attribute carries the command code and whose
                // o attribute carries the user id, with the favorite's XML as its body.
                string _xml = "<r C='f.s' o='" + iUserId.ToString() +  "'>" + iFav.ToXmlString(CompactType.None) + "</r>";
                SocketException _sex = null;
                string _strRet = VSocketRef.SocketSend(_xml.ToString(), ref err, ref _sex);
                _xml = null;
                // A socket failure or any other error leaves the result false without reading the
                // reply.
                if (_sex == null && err == null)
                {
                    _owner = _strRet == "1";
                }
            }
            else
            {
                // Insert-or-update behaviour is decided by the FavoriteSave procedure; this code
                // only passes the four values.
                SqlConnection _conn = ConnectionManager.SqlConnect();
                SqlCommand _comm = new SqlCommand("FavoriteSave", _conn);
                _comm.CommandType = CommandType.StoredProcedure;
                _comm.Parameters.Add("@user_id", SqlDbType.Int);
                _comm.Parameters.Add("@_id", SqlDbType.Int);
                _comm.Parameters.Add("@itemTyp", SqlDbType.Int);
                _comm.Parameters.Add("@typ", SqlDbType.Int);

                _comm.Parameters["@user_id"].Value = iUserId;
                _comm.Parameters["@_id"].Value = iFav.ItemId;
                // Item type is sent as its Int16 value, the same form used in the tItem_id filters
                // of the queries.
                _comm.Parameters["@itemTyp"].Value = (Int16)iFav.ItemTyp;
                _comm.Parameters["@typ"].Value = iFav.FavTyp;

                try
                {
                    _comm.ExecuteNonQuery();
                    _owner = true;
                }
                catch (Exception ex)
                {
                    err = ex;
                    // Errors are both returned through err and logged, so callers need not log
                    // them again.
                    LogDAO.Write("FavoriteDAO.Save", "BLUE", ex, EventLogEntryType.Error, true);
                }
                finally
                {
                    if (_comm != null)
                    {
                        _comm.Dispose();
                    }
                    if (_conn != null)
                    {
                        _conn.Close();
                        _conn.Dispose();
                    }
                }
            }
            return _owner;
        }

        /// <summary>
        /// Removes the row matching user, item id and item type; FavTyp is not part of the match.
        /// </summary>
        public static bool Delete(int iUserId, Favorite iFav, out Exception err)
        {
            err = null;
            bool _owner = false;

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                // Same message shape as Save, with its own command code.
                string _xml = "<r C='f.d' o='" + iUserId.ToString() + "'>" + iFav.ToXmlString(CompactType.None) + "</r>";
                SocketException _sex = null;
                string _strRet = VSocketRef.SocketSend(_xml.ToString(), ref err, ref _sex);
                _xml = null;
                if (_sex == null && err == null)
                {
                    _owner = _strRet == "1";
                }
            }
            else
            {
                SqlConnection _conn = ConnectionManager.SqlConnect();
                SqlCommand _comm = new SqlCommand("DELETE FROM Favorites WHERE  user_id = " + iUserId.ToString() + " AND _table_id = " + iFav.ItemId.ToString() + " AND tItem_id = " + ((Int16)iFav.ItemTyp).ToString(), _conn);
                _comm.CommandType = CommandType.Text;
                try
                {
                    _comm.ExecuteNonQuery();
                    // True means the statement ran, not that a row existed; deleting an absent
                    // favorite also returns true.
                    _owner = true;
                }
                catch (Exception ex)
                {
                    err = ex;
                    LogDAO.Write("FavoriteDAO.Delete", "BLUE", ex, EventLogEntryType.Error, true);
                }
                finally
                {
                    if (_comm != null)
                    {
                        _comm.Dispose();
                    }
                    if (_conn != null)
                    {
                        _conn.Close();
                        _conn.Dispose();
                    }
                }
            }
            return _owner;
        }

        /// <summary>
        /// Loads one favorite, or null when no row matches. ItemObj is filled only when iGetItemObj
        /// is true.
        /// </summary>
        public static Favorite Get(int iUserId, int iItemId, ItemType iItemType, int iOrgId, bool iGetItemObj, out Exception err)
        {
            err = null;
            Favorite _owner = null;

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {

                SocketException _sex = null;
                // All arguments travel comma-separated inside the o attribute in a fixed order,
                // with the flag as "1" or "0".
                string _xml = "<r C='f.g' o='" + iUserId.ToString() + "," + iItemId.ToString() + "," + ((Int16)iItemType).ToString() + "," + iOrgId.ToString() + "," + (iGetItemObj ? "1" : "0") + "' />";
                string _strRet = VSocketRef.SocketSend(_xml.ToString(), ref err, ref _sex);
                if (_sex == null && err == null)
                {
                    // The Favorite is built from the reply text whenever no error was reported.
                    _owner = new Favorite(_strRet);
                }
            }
            else
            {
                SqlConnection _conn = ConnectionManager.SqlConnect();
                SqlCommand _comm = new SqlCommand("SELECT * FROM Favorites WHERE user_id = " + iUserId.ToString() + " AND _table_id = " + iItemId.ToString() + " AND tItem_id = " + ((Int16)iItemType).ToString(), _conn);
                _comm.CommandType = CommandType.Text;
                SqlDataReader _rs = null;

                try
                {
                    _rs = _comm.ExecuteReader();
                    // Only the first matching row is read; any further rows for the same key are
                    // ignored.
                    if (_rs.HasRows)
                    {
                        _rs.Read();
                        // Item id and type come from the arguments, not from the row; only typ is
                        // read from the data.
                        _owner = new Favorite(iItemId, iItemType);
                        _owner.FavTyp = Convert.ToInt32(_rs["typ"]);
                        if (iGetItemObj)
                        {
                            switch (iItemType)
                            {
                                case ItemType.Presentation:
                                    // Language is fixed at 1 here, whereas the list method passes
                                    // the caller's language.
                                    _owner.ItemObj = BLUE.DB.ChairSide.PPresentationDAO.GetByPresId(_owner.ItemId, iOrgId, 1, false, false, out err);
                                    break;

                                case ItemType.MedProduct:
                                    _owner.ItemObj = BLUE.DB.Briefcase.MedProductDAO.MedProductGetById(_owner.ItemId, out err);
                                    break;

                                case ItemType.Patient:
                                    _owner.ItemObj = BLUE.DB.Generic.ClientDAO.GetClient(_owner.ItemId, iOrgId, false, false, false, false, iUserId, out err);
                                    break;
                                case ItemType.NoteTemplate:
                                    _owner.ItemObj = BLUE.DB.Generic.NoteDAO.GetById(_owner.ItemId, iOrgId, out err);
                                    break;
                                case ItemType.ServiceCode:
                                    _owner.ItemObj = BLUE.DB.Financial.ServiceCodeDAO.ServiceCodeGetById(_owner.ItemId, -1, -1, out err);
                                    // Same Id adjustment as in the list method, though here no Id
                                    // filter follows, so the object is returned either way.
                                    if (_owner.ItemObj != null && ((ServiceCode)_owner.ItemObj).ServiceCodeId > 0)
                                    {
                                        ((ServiceCode)_owner.ItemObj).Id = 1;
                                    }
                                    break;

                                case ItemType.GeneralDoc:
                                    _owner.ItemObj = BLUE.DB.Briefcase.MedProductDAO.MedProductGetById(_owner.ItemId, out err);
                                    break;

                                // SmartForm and TreatmentSmartForm have no case here, so they end
                                // in this branch with a null ItemObj, unlike in the list method.
                                default:
                                    _owner.ItemObj = null;
                                    break;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    err = ex;
                    // A thrown exception discards any partly built favorite so the caller gets
                    // null with err set.
                    _owner = null;
                }
                finally
                {
                    if (_rs != null)
                    {
                        _rs.Close();
                        _rs.Dispose();
                    }
                    if (_comm != null)
                    {
                        _comm.Dispose();
                    }
                    if (_conn != null)
                    {
                        _conn.Close();
                        _conn.Dispose();
                    }
                }
            }
            return _owner;
        }
    }
}
