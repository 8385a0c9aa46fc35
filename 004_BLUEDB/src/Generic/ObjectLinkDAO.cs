/*
 * Stores and reads links between two typed objects in the ObjectLinks table, and links between a
 * client and an object string in the cClientObjLinks table. Every method takes one of two paths:
 * when AppSettings.IsNetwork is set and AppSettings.IsServer is not, it writes a small XML request
 * with a command code in C and comma-separated arguments in o, sends it through
 * VSocketRef.SocketSend and parses the reply; otherwise it runs a stored procedure or text query
 * on a connection from ConnectionManager and then disposes the reader, command and connection.
 * Failures are reported through the out err parameter rather than thrown, and the method then
 * returns a new empty object, an empty or partial list, or false. The two ObjectLink lookups can
 * also load the linked objects themselves through other DAOs, chosen by each side's ObjectTypes
 * value.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Data.SqlClient;
using System.Data;
using System.Xml;

using BLUE.DB.ChairSide;
using BLUE.Abstract;
using BLUE.Global.DAO;
using static BLUE.Global.DAO.VSocket;
using BLUE.Global.Abstract;
using BLUE.Abstract.Generic;
using BLUE.Abstract.Briefcase;
using BLUE.Abstract.School;
using BLUE.DB.Briefcase;
using BLUE.DB.Financial;


namespace BLUE.DB.Generic
{
    /// <summary>
    /// Holds only static methods and no fields, so calls share no state apart from the global
    /// AppSettings flags and the socket and connection helpers.
    /// </summary>
    public class ObjectLinkDAO
    {

        /// <summary>
        /// Inserts or updates one link through the ObjectLinkSave stored procedure and returns the
        /// link with its stored id. On the socket path the returned object is a new one parsed from
        /// the reply. If the send fails, the caller's own object comes back unchanged.
        /// </summary>
        public static ObjectLink Save(ObjectLink iObjectLink, out Exception err)
        {
            err = null;

            // A networked client forwards the request to the server over the socket. A server or
            // standalone install goes to SQL directly.
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                SocketException sE = null;
                // The whole link, as its own XML, becomes the body of the request element, and the
                // o attribute is left empty.
                String commandStr = "<r C='ol.s' o=''>" + iObjectLink.ToXmlString() + "</r>";

                String result = "";
                result = VSocketRef.SocketSend(commandStr, ref err, ref sE);
                // The reply is parsed only when both the socket error and the general error are
                // null. Otherwise err already describes the failure.
                if (sE == null && err == null)
                {
                    iObjectLink = new ObjectLink(result, XmlStringTypes.Raw);
                }
            }
            else
            {
                // The connection is closed and disposed at the end of this branch whether or not
                // the procedure call succeeds.
                SqlConnection myConnection = ConnectionManager.SqlConnect();
                
                SqlCommand myCommand = new SqlCommand("ObjectLinkSave", myConnection);
                myCommand.CommandType = CommandType.StoredProcedure;
                myCommand.Parameters.Add("@id1", SqlDbType.Int);
                myCommand.Parameters.Add("@id1_typ", SqlDbType.Int);
                myCommand.Parameters.Add("@id2", SqlDbType.Int);
                myCommand.Parameters.Add("@id2_typ", SqlDbType.Int);
                myCommand.Parameters.Add("@link_typ", SqlDbType.Int);
                myCommand.Parameters.Add("@status", SqlDbType.Int);
                myCommand.Parameters["@id1"].Value = iObjectLink.Id1;
                // Enum-typed fields are sent as their numeric values through a short cast.
                myCommand.Parameters["@id1_typ"].Value = (short)iObjectLink.Id1Type;
                myCommand.Parameters["@id2"].Value = iObjectLink.Id2;
                myCommand.Parameters["@id2_typ"].Value = (short)iObjectLink.Id2Type;
                myCommand.Parameters["@link_typ"].Value = (short)iObjectLink.LinkType;
                myCommand.Parameters["@status"].Value = (short)iObjectLink.Status;
                // @id is input-output: the link's current Id goes in, and whatever the procedure
                // leaves in it is read back as the link's Id.
                myCommand.Parameters.Add("@id", SqlDbType.Int);
                myCommand.Parameters["@id"].Direction = ParameterDirection.InputOutput;
                myCommand.Parameters["@id"].Value = iObjectLink.Id;
                try
                {
                    myCommand.ExecuteNonQuery();

                    // If ExecuteNonQuery throws, this line is skipped and the link keeps the Id it
                    // had on entry.
                    iObjectLink.Id = Convert.ToInt32(myCommand.Parameters["@id"].Value);
                }
                catch (Exception e)
                {
                    err = e;
                }

                // Only exceptions raised inside the try are caught. Anything thrown while getting
                // the connection or building the command reaches the caller, and cleanup is
                // skipped.
                if(myCommand != null)
                    myCommand.Dispose();
                if(myConnection != null)
                {
                    myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return iObjectLink;

        }

        /// <summary>
        /// Fetches one link by its id. When iGetObjects is true, it also loads the objects on both
        /// sides into Object1 and Object2. If no row matches, or an error occurs before a row is
        /// read, the result is the default ObjectLink created below.
        /// </summary>
        public static ObjectLink GetById(int iObjectLinkId, bool iGetObjects, out Exception err)
        {
            err = null;
            ObjectLink retVal = new ObjectLink();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                SocketException sE = null;
                // The o attribute carries the id and the flag as 1 or 0. For example, id 42 with
                // objects requested gives o='42,1'.
                String commandStr = "<r C='ol.gbi' o='" + iObjectLinkId.ToString() + "," + (iGetObjects ? "1" : "0") + "' />";

                String result = "";
                result = VSocketRef.SocketSend(commandStr, ref err, ref sE);
                if (sE == null && err == null)
                {
                    retVal = new ObjectLink(result, XmlStringTypes.Raw);
                }
            }
            else
            {
                SqlConnection myConnection = ConnectionManager.SqlConnect();
                SqlCommand myCommand = new SqlCommand("SELECT * FROM ObjectLinks a WHERE id = " + iObjectLinkId.ToString(), myConnection);
                myCommand.CommandType = CommandType.Text;

                SqlDataReader myReader = null;
                try
                {
                    myReader = myCommand.ExecuteReader();
                    if (myReader.HasRows)
                    {
                        // Each row read replaces retVal, so if several rows came back, the last
                        // one would be the result.
                        while (myReader.Read())
                        {
                            retVal = new ObjectLink(myReader);

                            // Object1 is loaded by Id1Type. The presentation-like types, including
                            // Patient and ExampleImage, go to PPresentationDAO.GetByPresId with
                            // arguments 0 and 1. The two image types go to ClientImageDAO, and
                            // SmartForm goes to FormDAO. Any other type gets an empty
                            // FlashClassBase.
                            if (iGetObjects)
                            {
                                // Each nested lookup writes its own outcome into err, so after
                                // both switches err holds what the last lookup that ran reported.
                                // An error from the Object1 lookup can be overwritten by a later
                                // null.
                                switch (retVal.Id1Type)
                                {
                                    case ObjectTypes.Patient:
                                    case ObjectTypes.Presentation:
                                    case ObjectTypes.ViewPresentation:
                                    case ObjectTypes.SimulationPresentation:
                                    case ObjectTypes.DiagSetupPresentation:
                                    case ObjectTypes.ExampleImage:
                                        retVal.Object1 = PPresentationDAO.GetByPresId(retVal.Id1, 0, 1, false, false, out err);
                                        break;

                                    case ObjectTypes.ClientImage:
                                    case ObjectTypes.ClientIntraoralImage:
                                        retVal.Object1 = ClientImageDAO.ClientImageGetById(retVal.Id1, -1, false, out err);
                                        break;

                                    case ObjectTypes.SmartForm:
                                        retVal.Object1 = FormDAO.SmartFormGetById(retVal.Id1, 0, -1, false, out err);
                                        break;

                                    default:
                                        retVal.Object1 = new FlashClassBase();
                                        break;
                                }

                                // Object2 is loaded from Id2 using the same type-to-DAO mapping as
                                // Object1.
                                switch (retVal.Id2Type)
                                {
                                    case ObjectTypes.Patient:
                                    case ObjectTypes.Presentation:
                                    case ObjectTypes.ViewPresentation:
                                    case ObjectTypes.SimulationPresentation:
                                    case ObjectTypes.DiagSetupPresentation:
                                    case ObjectTypes.ExampleImage:
                                        retVal.Object2 = PPresentationDAO.GetByPresId(retVal.Id2, 0, 1, false, false, out err);
                                        break;

                                    case ObjectTypes.ClientImage:
                                    case ObjectTypes.ClientIntraoralImage:
                                        retVal.Object2 = ClientImageDAO.ClientImageGetById(retVal.Id2, -1, false, out err);
                                        break;

                                    case ObjectTypes.SmartForm:
                                        retVal.Object2 = FormDAO.SmartFormGetById(retVal.Id2, 0, -1, false, out err);
                                        break;

                                    default:
                                        retVal.Object2 = new FlashClassBase();
                                        break;
                                }
                            }
                        }
                    }
                } 
                catch (Exception e) 
                {
                    // A failure after the row was read leaves retVal with whatever fields and
                    // objects were already filled in.
                    err = e;
                }

                // The reader is closed before its command and connection are disposed.
                if(myReader != null)
                {
                    myReader.Close();
                    myReader.Dispose();
                }
                if(myCommand != null)
                    myCommand.Dispose();
                if(myConnection != null)
                {
                    myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return retVal;
        }

        /// <summary>
        /// Returns every link in which the given object appears on either side, ordered by link id.
        /// LinkToWhatObjectTypes restricts the type of the other side, and a numeric value of -1
        /// means any type. With iGetObject set, the object on the other side of each link is loaded
        /// into that link's Object1.
        /// </summary>
        public static List<ObjectLink> GetLinksTo(
                int iObjectId, ObjectTypes iObjectType, ObjectTypes LinkToWhatObjectTypes,
                int iLangId, bool iGetObject, out Exception err)
        {
            err = null;
            List<ObjectLink> retVal = new List<ObjectLink>();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                SocketException sE = null;
                // Arguments are sent in order: id, type, filter type, language, flag. For example,
                // object 7 whose type value is 3, filter -1, language 1 and objects requested
                // gives o='7,3,-1,1,1'.
                String commandStr = "<r C='ol.glt' o='" + iObjectId.ToString() + "," + ((short)iObjectType).ToString()
                                + "," + ((short)LinkToWhatObjectTypes).ToString() + "," + iLangId.ToString() 
                                + "," + (iGetObject ? 1 : 0).ToString() + "'/>";

                String result = "";
                result = VSocketRef.SocketSend(commandStr, ref err, ref sE);
                if (sE == null && err == null)
                {
                    // Each child of the reply's root element becomes one ObjectLink, so a root
                    // with no children yields an empty list. LoadXml is outside any try block, so
                    // a malformed reply throws to the caller.
                    XmlDocument xmlD = new XmlDocument();
                    xmlD.LoadXml(result);

                    foreach (XmlNode nd in xmlD.DocumentElement.ChildNodes)
                    {
                        retVal.Add(new ObjectLink(nd, XmlStringTypes.Raw));
                    }
                }
            }
            else
            {
                SqlConnection myConnection = ConnectionManager.SqlConnect();
                // The first bracket matches rows where the object is on side 1, and the second
                // matches rows where it is on side 2; each also checks the type on the opposite
                // side. With a filter of -1, the test -1 = -1 is true and the other side's type is
                // ignored. With a filter of 5, -1 = 5 is false, so that side's type must equal 5.
                SqlCommand myCommand = new SqlCommand("SELECT * FROM ObjectLinks WHERE " +
                        " (id1 = " + iObjectId.ToString() + " AND id1_typ = " + ((short)iObjectType).ToString() +
                        " AND (-1 = " + ((short)LinkToWhatObjectTypes).ToString() + " OR id2_typ = " + ((short)LinkToWhatObjectTypes).ToString() + ")) OR " +
                        " (id2 = " + iObjectId.ToString() + " AND id2_typ = " + ((short)iObjectType).ToString() +
                        " AND (-1 = " + ((short)LinkToWhatObjectTypes).ToString() + " OR id1_typ = " + ((short)LinkToWhatObjectTypes).ToString() + "))" +
                        " ORDER BY id"
                        , myConnection);
                myCommand.CommandType = CommandType.Text;

                SqlDataReader myReader = null;
                try
                {
                    myReader = myCommand.ExecuteReader();
                    if (myReader.HasRows)
                    {
                        while (myReader.Read())
                        {
                            ObjectLink ol = new ObjectLink(myReader);

                            // The code first decides which side of the row is the queried object
                            // and then loads the opposite side. Both branches store the result in
                            // Object1, so the counterpart is always found there, whichever column
                            // it came from.
                            if (iGetObject)
                            {
                                // A row linking the object to itself matches this first test, so
                                // its id2 side is the one loaded.
                                if (ol.Id1 == iObjectId && ol.Id1Type == iObjectType)
                                {
                                    switch (ol.Id2Type)
                                    {
                                        // Person links are kept, but nothing is loaded, so Object1
                                        // stays as the ObjectLink constructor left it.
                                        case ObjectTypes.Person:
                                            break;
                                        case ObjectTypes.Patient:
                                        case ObjectTypes.Presentation:
                                        case ObjectTypes.ViewPresentation:
                                        case ObjectTypes.SimulationPresentation:
                                        case ObjectTypes.DiagSetupPresentation:
                                        case ObjectTypes.ExampleImage:
                                        case ObjectTypes.TreatmentPresentation:
                                            // Unlike GetById, this passes -1 and the caller's
                                            // iLangId to the presentation lookup, and it also
                                            // covers TreatmentPresentation and ServiceCode.
                                            ol.Object1 = PPresentationDAO.GetByPresId(ol.Id2, -1, iLangId, false, false, out err);
                                            break;
                                        case ObjectTypes.ClientImage:
                                        case ObjectTypes.ClientIntraoralImage:
                                            ol.Object1 = ClientImageDAO.ClientImageGetById(ol.Id2, -1, false, out err);
                                            break;
                                        case ObjectTypes.SmartForm:
                                            ol.Object1 = FormDAO.SmartFormGetById(ol.Id2, 0, -1, false, out err);
                                            break;
                                        case ObjectTypes.ServiceCode:
                                            ol.Object1 = ServiceCodeDAO.ServiceCodeGetById(ol.Id2, -1, -1, out err);
                                            break;
                                        default:
                                            ol.Object1 = new FlashClassBase();
                                            break;
                                    }
                                }
                                else if (ol.Id2 == iObjectId && ol.Id2Type == iObjectType)
                                {
                                    switch (ol.Id1Type)
                                    {
                                        case ObjectTypes.Person:
                                            break;
                                        case ObjectTypes.Patient:
                                        case ObjectTypes.Presentation:
                                        case ObjectTypes.ViewPresentation:
                                        case ObjectTypes.SimulationPresentation:
                                        case ObjectTypes.DiagSetupPresentation:
                                        case ObjectTypes.ExampleImage:
                                        case ObjectTypes.TreatmentPresentation:
                                            ol.Object1 = PPresentationDAO.GetByPresId(ol.Id1, -1, iLangId, false, false, out err);
                                            break;
                                        case ObjectTypes.ClientImage:
                                        case ObjectTypes.ClientIntraoralImage:
                                            ol.Object1 = ClientImageDAO.ClientImageGetById(ol.Id1, -1, false, out err);
                                            break;
                                        case ObjectTypes.SmartForm:
                                            ol.Object1 = FormDAO.SmartFormGetById(ol.Id1, 0, -1, false, out err);
                                            break;
                                        case ObjectTypes.ServiceCode:
                                            ol.Object1 = ServiceCodeDAO.ServiceCodeGetById(ol.Id1, -1, -1, out err);
                                            break;
                                        default:
                                            ol.Object1 = new FlashClassBase();
                                            break;
                                    }
                                }
                            }

                            // Every matching row is added, whether or not an object was loaded for
                            // it.
                            retVal.Add(ol);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Links read before the failure stay in the returned list.
                    err = e;
                }

                if (myReader != null)
                {
                    myReader.Close();
                    myReader.Dispose();
                }
                if (myCommand != null)
                    myCommand.Dispose();
                if (myConnection != null)
                {
                    myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return retVal;
        }

        /// <summary>
        /// Sets the status of one link by id. On the socket path, the result is true only when the
        /// reply is exactly "1". On the direct path, it is true whenever the UPDATE runs without an
        /// exception, even if no row has that id, since the affected-row count is not read.
        /// </summary>
        public static bool ChangeStatus(int iObjectLinkId, StatusType iStatus, out Exception err)
        {
            err = null;
            bool retVal = false;

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                SocketException sE = null;
                // For example, link 15 with a status whose numeric value is 2 is sent as o='15,2'.
                String commandStr = "<r C='ol.cs' o='" + iObjectLinkId.ToString() + "," + ((short)iStatus).ToString() + "' />";

                String result = "";
                result = VSocketRef.SocketSend(commandStr, ref err, ref sE);
                if (sE == null && err == null)
                {
                    retVal = (result == "1");
                }
            }
            else
            {
                SqlConnection myConnection = ConnectionManager.SqlConnect();
                SqlCommand myCommand = new SqlCommand("UPDATE ObjectLinks SET status = " + ((short)iStatus).ToString() +
                    " WHERE id = " + iObjectLinkId.ToString(), myConnection);
                myCommand.CommandType = CommandType.Text;
                try
                {
                    myCommand.ExecuteNonQuery();
                    retVal = true;
                }
                catch (Exception e)
                {
                    err = e;
                }

                if(myCommand != null)
                    myCommand.Dispose();
                if(myConnection != null)
                {
                    myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return retVal;
        }

        /// <summary>
        /// Deletes every link between the two given objects, whichever way round they were stored.
        /// The result is true when the DELETE runs without an exception, however many rows it
        /// removed.
        /// </summary>
        public static bool Unlink(int iObj1Id, ObjectTypes iObj1Typ, int iObj2Id, ObjectTypes iObj2Typ, out Exception err)
        {
            err = null;
            bool retVal = false;

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                SocketException sE = null;
                // Arguments go in the order object 1 id, object 1 type, object 2 id, object 2
                // type. The server receives them unchanged and is left to match both orientations.
                String commandStr = "<r C='ol.u' o='" + iObj1Id.ToString() + "," + ((short)iObj1Typ).ToString() + "," +
                                iObj2Id.ToString() + "," + ((short)iObj2Typ).ToString() + "' />";

                String result = "";
                result = VSocketRef.SocketSend(commandStr, ref err, ref sE);
                if (sE == null && err == null)
                {
                    retVal = (result == "1");
                }
            }
            else
            {
                SqlConnection myConnection = ConnectionManager.SqlConnect();
                // For example, object 10 of type A and object 20 of type B removes rows with id1
                // 10/A and id2 20/B, and also rows with id1 20/B and id2 10/A.
                SqlCommand myCommand = new SqlCommand("DELETE ObjectLinks WHERE (id1 = " + iObj1Id.ToString() +
                " AND id1_typ = " + ((short)iObj1Typ).ToString() + " AND id2 = " + iObj2Id.ToString() + " AND id2_typ = " + ((short)iObj2Typ).ToString() +
                ") OR " +
                " (id2 = " + iObj1Id.ToString() + " AND id2_typ = " + ((short)iObj1Typ).ToString() + " AND id1 = " + iObj2Id.ToString() +
                " AND id1_typ = " + ((short)iObj2Typ).ToString() + " )"
                , myConnection);
                myCommand.CommandType = CommandType.Text;
                try
                {
                    myCommand.ExecuteNonQuery();
                    retVal = true;
                }
                catch (Exception e)
                {
                    err = e;
                }

                if(myCommand != null)
                    myCommand.Dispose();
                if(myConnection != null)
                {
                    myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return retVal;
        }

        /// <summary>
        /// Deletes one link by its own id, with the same result rule as Unlink: "1" from the
        /// server, or no exception on the direct path.
        /// </summary>
        public static bool UnlinkById(int iObjectLinkId, out Exception err)
        {
            err = null;
            bool retVal = false;

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                SocketException sE = null;
                String commandStr = "<r C='ol.ubi' o='" + iObjectLinkId.ToString() + "' />";

                String result = "";
                result = VSocketRef.SocketSend(commandStr, ref err, ref sE);
                if (sE == null && err == null)
                {
                    retVal = (result == "1");
                }
            }
            else
            {
                SqlConnection myConnection = ConnectionManager.SqlConnect();
                // Deleting an id that does not exist affects no rows and still returns true.
                SqlCommand myCommand = new SqlCommand("DELETE ObjectLinks WHERE id = " + iObjectLinkId.ToString(), myConnection);
                myCommand.CommandType = CommandType.Text;
                try
                {
                    myCommand.ExecuteNonQuery();
                    retVal = true;
                }
                catch (Exception e)
                {
                    err = e;
                }

                if(myCommand != null)
                    myCommand.Dispose();
                if(myConnection != null)
                {
                    myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return retVal;
        }

        #region Client Object Links

        public static ClientObjectLink COLSave(ClientObjectLink iClientObjectLink, out Exception err)
        {
            err = null;

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                SocketException sE = null;
                // The client link is serialised with its own ToXmlString and sent as the request
                // body under command co.s.
                String commandStr = "<r C='co.s' o=''>" + iClientObjectLink.ToXmlString() + "</r>";

                String result = "";
                result = VSocketRef.SocketSend(commandStr, ref err, ref sE);
                if (sE == null && err == null)
                {
                    // The server's reply replaces the caller's object only when the send
                    // succeeded.
                    iClientObjectLink = new ClientObjectLink(result, XmlStringTypes.Raw);
                }
            }
            else
            {
                SqlConnection myConnection = ConnectionManager.SqlConnect();
                SqlCommand myCommand = new SqlCommand("ClientObjLinkSave", myConnection);
                myCommand.CommandType = CommandType.StoredProcedure;
                myCommand.Parameters.Add("@org_id", SqlDbType.Int);
                myCommand.Parameters.Add("@client_id", SqlDbType.Int);
                myCommand.Parameters.Add("@typ", SqlDbType.Int);
                myCommand.Parameters.Add("@obj", SqlDbType.NVarChar);
                myCommand.Parameters["@org_id"].Value = iClientObjectLink.OrgId;
                myCommand.Parameters["@client_id"].Value = iClientObjectLink.ClientId;
                myCommand.Parameters["@typ"].Value = (short)iClientObjectLink.LinkType;
                // LinkObject is a string held in the NVarChar @obj parameter.
                myCommand.Parameters["@obj"].Value = iClientObjectLink.LinkObject;
                myCommand.Parameters.Add("@id", SqlDbType.Int);
                myCommand.Parameters["@id"].Direction = ParameterDirection.InputOutput;
                myCommand.Parameters["@id"].Value = iClientObjectLink.Id;
                try
                {
                    myCommand.ExecuteNonQuery();

                    // If the procedure call throws, the link keeps the Id it came in with.
                    iClientObjectLink.Id = Convert.ToInt32(myCommand.Parameters["@id"].Value);
                }
                catch (Exception e)
                {
                    err = e;
                }

                if(myCommand != null)
                    myCommand.Dispose();
                if(myConnection != null)
                {
                    myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return iClientObjectLink;

        }

        /// <summary>
        /// Fetches one client-object link by its id. It returns a default ClientObjectLink when no
        /// row matches or the query fails.
        /// </summary>
        public static ClientObjectLink COLGetById(int iClientObjectLinkId, out Exception err)
        {
            err = null;
            ClientObjectLink retVal = new ClientObjectLink();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                SocketException sE = null;
                String commandStr = "<r C='co.gbi' o='" + iClientObjectLinkId.ToString() + "' />";

                String result = "";
                result = VSocketRef.SocketSend(commandStr, ref err, ref sE);
                if (sE == null && err == null)
                {
                    retVal = new ClientObjectLink(result, XmlStringTypes.Raw);
                }
            }
            else
            {
                SqlConnection myConnection = ConnectionManager.SqlConnect();
                SqlCommand myCommand = new SqlCommand("SELECT * FROM cClientObjLinks a WHERE id = " + iClientObjectLinkId.ToString(), myConnection);
                myCommand.CommandType = CommandType.Text;

                SqlDataReader myReader = null;
                try
                {
                    myReader = myCommand.ExecuteReader();
                    if (myReader.HasRows)
                    {
                        while (myReader.Read())
                        {
                            // The last row read is the one returned.
                            retVal = new ClientObjectLink(myReader);
                        }
                    }
                }
                catch (Exception e)
                {
                    err = e;
                }

                if (myReader != null)
                {
                    myReader.Close();
                    myReader.Dispose();
                }
                if (myCommand != null)
                    myCommand.Dispose();
                if (myConnection != null)
                {
                    myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return retVal;
        }

        /// <summary>
        /// Returns a single link for a client, even though client_id is matched with a plain WHERE.
        /// With no ORDER BY, SQL Server does not define the row order, so if a client has several
        /// rows, which one ends up last is not fixed.
        /// </summary>
        public static ClientObjectLink COLGetByClientId(int iClientId, out Exception err)
        {
            err = null;
            ClientObjectLink retVal = new ClientObjectLink();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                SocketException sE = null;
                String commandStr = "<r C='co.gbci' o='" + iClientId.ToString() + "' />";

                String result = "";
                result = VSocketRef.SocketSend(commandStr, ref err, ref sE);
                if (sE == null && err == null)
                {
                    retVal = new ClientObjectLink(result, XmlStringTypes.Raw);
                }
            }
            else
            {
                SqlConnection myConnection = ConnectionManager.SqlConnect();
                SqlCommand myCommand = new SqlCommand("SELECT * FROM cClientObjLinks a WHERE client_id = " + iClientId.ToString(), myConnection);
                myCommand.CommandType = CommandType.Text;

                SqlDataReader myReader = null;
                try
                {
                    myReader = myCommand.ExecuteReader();
                    if (myReader.HasRows)
                    {
                        while (myReader.Read())
                        {
                            retVal = new ClientObjectLink(myReader);
                        }
                    }
                }
                catch (Exception e)
                {
                    err = e;
                }

                if (myReader != null)
                {
                    myReader.Close();
                    myReader.Dispose();
                }
                if (myCommand != null)
                    myCommand.Dispose();
                if (myConnection != null)
                {
                    myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return retVal;
        }

        /// <summary>
        /// Finds a client link whose obj column contains the given text anywhere, using LIKE with %
        /// on both sides. Only one link is returned, the last row read.
        /// </summary>
        public static ClientObjectLink COLGetByLinkObject(string iLinkObject, out Exception err)
        {
            err = null;
            ClientObjectLink retVal = new ClientObjectLink();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                SocketException sE = null;
                // HtmlEncode escapes characters such as < and & so the value can sit as text
                // inside the l element of the request.
                String commandStr = "<r C='co.gblo' o=''><l>" + System.Web.HttpUtility.HtmlEncode(iLinkObject) + "</l></r>";

                String result = "";
                result = VSocketRef.SocketSend(commandStr, ref err, ref sE);
                if (sE == null && err == null)
                {
                    retVal = new ClientObjectLink(result, XmlStringTypes.Raw);
                }
            }
            else
            {
                SqlConnection myConnection = ConnectionManager.SqlConnect();
                // The text goes in as a parameter, but it is still a LIKE pattern, so % and _ in
                // it act as wildcards.
                SqlCommand myCommand = new SqlCommand("SELECT * FROM cClientObjLinks a WHERE obj LIKE '%' + @obj + '%'", myConnection);
                myCommand.CommandType = CommandType.Text;
                myCommand.Parameters.Add("@obj", SqlDbType.NVarChar);
                // A null argument becomes an empty string, which makes the pattern %%, and that
                // matches every non-null obj value.
                myCommand.Parameters["@obj"].Value = iLinkObject ?? String.Empty;

                SqlDataReader myReader = null;
                try
                {
                    myReader = myCommand.ExecuteReader();
                    if (myReader.HasRows)
                    {
                        while (myReader.Read())
                        {
                            retVal = new ClientObjectLink(myReader);
                        }
                    }
                }
                catch (Exception e)
                {
                    err = e;
                }

                if (myReader != null)
                {
                    myReader.Close();
                    myReader.Dispose();
                }
                if (myCommand != null)
                    myCommand.Dispose();
                if (myConnection != null)
                {
                    myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return retVal;
        }

        /// <summary>
        /// Returns all client-object links of an organisation, ordered by client_id. An
        /// organisation with none gives an empty list.
        /// </summary>
        public static List<ClientObjectLink> COLGetByOrgId(int iOrgId, out Exception err)
        {
            err = null;
            List<ClientObjectLink> retVal = new List<ClientObjectLink>();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                SocketException sE = null;
                // Only the organisation id is sent, and the reply's root element holds one child
                // per link.
                String commandStr = "<r C='co.gbo' o='" + iOrgId.ToString() + "'/>";

                String result = "";
                result = VSocketRef.SocketSend(commandStr, ref err, ref sE);
                if (sE == null && err == null)
                {
                    XmlDocument xmlD = new XmlDocument();
                    xmlD.LoadXml(result);

                    // As in GetLinksTo, a malformed reply makes LoadXml throw to the caller,
                    // because it is outside any try block.
                    foreach (XmlNode nd in xmlD.DocumentElement.ChildNodes)
                    {
                        retVal.Add(new ClientObjectLink(nd, XmlStringTypes.Raw));
                    }
                }
            }
            else
            {
                SqlConnection myConnection = ConnectionManager.SqlConnect();
                SqlCommand myCommand = new SqlCommand("SELECT * FROM cClientObjLinks WHERE org_id = " + iOrgId.ToString() + " ORDER BY client_id"
                        , myConnection);
                myCommand.CommandType = CommandType.Text;

                SqlDataReader myReader = null;
                try
                {
                    myReader = myCommand.ExecuteReader();
                    if (myReader.HasRows)
                    {
                        while (myReader.Read())
                        {
                            // Each row becomes its own ClientObjectLink, so every row is kept
                            // here, unlike the single-result lookups above.
                            ClientObjectLink col = new ClientObjectLink(myReader);
                            retVal.Add(col);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Links read before the failure stay in the list, and err carries the
                    // exception.
                    err = e;
                }

                if (myReader != null)
                {
                    myReader.Close();
                    myReader.Dispose();
                }
                if (myCommand != null)
                    myCommand.Dispose();
                if (myConnection != null)
                {
                    myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return retVal;
        }

        #endregion Client Object Links

    }

}
