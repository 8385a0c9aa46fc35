/*
 * Saves and reads rows of the PeopleLinks table. Each row links up to three typed ids and two
 * office ids under a link type, a status and an optional date range. Every operation comes as a
 * pair: a typed overload packs its arguments into an object array, and the array overload does the
 * work. On a networked client the array overload sends that array as JSON to the web API; on a
 * server or standalone install it runs the SQL itself. The readers then replace each id's stored
 * text with a display name, calling the user, client, organization, office and student DAOs once
 * per row. Exceptions raised while a command executes are caught and returned through the out
 * Exception parameter, together with whatever result was built up to that point.
 */
using System;
using System.Collections.Generic;
using BLUE.Abstract;
using BLUE.Abstract.Financial;
using BLUE.Abstract.Generic;
using BLUE.DB.Financial;
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using BLUE.Global.Tools;
using Newtonsoft.Json;
using MethodType = BLUE.Global.Abstract.MethodType;

namespace BLUE.DB.Generic
{
    /// <summary>
    /// A holder of static methods with no fields, so calls share no state. Each local call gets its
    /// own connection from ConnectionManager and closes and disposes it in its finally block.
    /// </summary>
    public class PeopleLinkDAO
    {
        /// <summary>
        /// The array order (link, unlink flag, user id) must match indexes 0, 1 and 2 as the array
        /// overload reads them back.
        /// </summary>
        public static PeopleLink PeopleLinkSave(PeopleLink iPeopleLink, bool iUnlink, int iUserId, out Exception iErr)
        {
            return PeopleLinkSave(new object[] { iPeopleLink, iUnlink, iUserId }, out iErr);
        }
        /// <summary>
        /// The array overload serves both local callers and the web API. On a networked client it
        /// forwards the arguments and returns the link parsed from the reply. Otherwise it calls
        /// the PeopleLinkSave stored procedure and writes the returned id into the same object it
        /// was given. If the remote call fails or returns blank text, the result is a fresh
        /// PeopleLink rather than the input.
        /// </summary>
        public static PeopleLink PeopleLinkSave(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            PeopleLink theResult = new PeopleLink();
            // A networked install that is not the server has no database of its own, so the call
            // goes over the web API. The server itself takes the SQL branch below.
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                // The whole argument array is serialized, so the receiving side reads the same
                // indexes a local call would.
                string jsonString = JsonConvert.SerializeObject(iArgs);
                jsonString = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("PeopleLinkSave"), jsonString,
                                                            BLUE.Global.Abstract.MethodType.SEND, out iErr);
                // A transport error or a blank reply leaves the fresh default PeopleLink as the
                // result, and iErr carries any error from the request.
                if (iErr == null && !string.IsNullOrWhiteSpace(jsonString))
                {
                    theResult = JsonConvert.DeserializeObject<PeopleLink>(jsonString);
                }
            }
            else
            {
                // When the array arrives through JSON, the link has been parsed as a generic JSON
                // object, so it is read again as a PeopleLink. A local caller passes the real
                // object, which is used as is and so gets the new id written straight into it.
                if (iArgs[0] is Newtonsoft.Json.Linq.JObject)
                {
                    theResult = JsonConvert.DeserializeObject<PeopleLink>(iArgs[0].ToString());
                }
                else
                {
                    theResult = (PeopleLink)iArgs[0];
                }
                
                // Convert is used instead of casts because values that crossed JSON come back as
                // other runtime types; Newtonsoft reads whole numbers into a plain object array as
                // long. An unboxing cast from a boxed long to int would throw, while
                // Convert.ToInt32 accepts it.
                bool iUnlink = Convert.ToBoolean(iArgs[1]);
                int iUserId = Convert.ToInt32(iArgs[2]);
                PeopleLink thePeopleLink = theResult;
                // The connection is obtained outside the try block, so a failure here is not
                // caught into iErr.
                var theConnection = ConnectionManager.SqlConnect();
                var theCommand = new System.Data.SqlClient.SqlCommand("PeopleLinkSave", theConnection);
                theCommand.CommandType = System.Data.CommandType.StoredProcedure;
                // Each column of the link maps to one procedure parameter. The ids, types and
                // office ids of all three slots are sent even when a slot is unused.
                theCommand.Parameters.Add("@id1", System.Data.SqlDbType.Int).Value = thePeopleLink.Id1;
                // Enum fields are sent in numeric form through a short cast. The same pattern is
                // used for every type, link type and status value in this file.
                theCommand.Parameters.Add("@id1_typ", System.Data.SqlDbType.Int).Value = (short)thePeopleLink.Id1Type;
                theCommand.Parameters.Add("@id1_val", System.Data.SqlDbType.NVarChar).Value = thePeopleLink.Id1Value;
                theCommand.Parameters.Add("@off1_id", System.Data.SqlDbType.Int).Value = thePeopleLink.Off1Id;
                theCommand.Parameters.Add("@off1_val", System.Data.SqlDbType.NVarChar).Value = thePeopleLink.Off1Name; 
                theCommand.Parameters.Add("@id2", System.Data.SqlDbType.Int).Value = thePeopleLink.Id2;
                theCommand.Parameters.Add("@id2_typ", System.Data.SqlDbType.Int).Value = (short)thePeopleLink.Id2Type;
                theCommand.Parameters.Add("@id2_val", System.Data.SqlDbType.NVarChar).Value = thePeopleLink.Id2Value;
                theCommand.Parameters.Add("@off2_id", System.Data.SqlDbType.Int).Value = thePeopleLink.Off2Id;
                theCommand.Parameters.Add("@off2_val", System.Data.SqlDbType.NVarChar).Value = thePeopleLink.Off2Name; 
                theCommand.Parameters.Add("@id3", System.Data.SqlDbType.Int).Value = thePeopleLink.Id3;
                theCommand.Parameters.Add("@id3_typ", System.Data.SqlDbType.Int).Value = (short)thePeopleLink.Id3Type;
                theCommand.Parameters.Add("@id3_val", System.Data.SqlDbType.NVarChar).Value = thePeopleLink.Id3Value; 
                theCommand.Parameters.Add("@link_typ", System.Data.SqlDbType.Int).Value = (short)thePeopleLink.LinkType;
                // Both date parameters are declared here without values. The sentinel checks below
                // fill them with either a real date or NULL.
                theCommand.Parameters.Add("@tFrom", System.Data.SqlDbType.DateTime);
                theCommand.Parameters.Add("@tTo", System.Data.SqlDbType.DateTime);
                
                theCommand.Parameters.Add("@status", System.Data.SqlDbType.Int).Value = (short)thePeopleLink.Status;
                theCommand.Parameters.Add("@note", System.Data.SqlDbType.NVarChar).Value = thePeopleLink.Note; 
                // The unlink flag becomes a bit, 1 or 0. The acting user id goes through
                // unchanged; SaveLinkedClient passes -1.
                theCommand.Parameters.Add("@unlink", System.Data.SqlDbType.Bit).Value = iUnlink ? 1 : 0;
                theCommand.Parameters.Add("@user_id", System.Data.SqlDbType.Int).Value = iUserId;
                // DateTime.MinValue means no start date and is stored as NULL. SQL Server's
                // datetime type starts in 1753, so year 1 could not be sent as a date.
                if (thePeopleLink.From == DateTime.MinValue)
                {
                    theCommand.Parameters["@tFrom"].Value = DBNull.Value;
                }
                else
                {
                    theCommand.Parameters["@tFrom"].Value = thePeopleLink.From;
                }

                // DateTime.MaxValue in the same way means an open end and becomes NULL. Every
                // other value is sent as it is.
                if (thePeopleLink.To == DateTime.MaxValue)
                {
                    theCommand.Parameters["@tTo"].Value = DBNull.Value;
                }
                else
                {
                    theCommand.Parameters["@tTo"].Value = thePeopleLink.To;
                }

                // @id is InputOutput: the link's current id goes in, and whatever value the
                // procedure leaves in the parameter comes back after execution.
                theCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = thePeopleLink.Id;
                theCommand.Parameters["@id"].Direction = System.Data.ParameterDirection.InputOutput;
                
                try
                {
                    theCommand.ExecuteNonQuery();
                    // This copy only happens when execution succeeded. On failure the link keeps
                    // the id it came in with.
                    thePeopleLink.Id = Convert.ToInt32(theCommand.Parameters["@id"].Value);
                }
                catch (Exception theErr)
                {
                    // The exception is returned, not rethrown, so callers must check iErr, as
                    // SaveLinkedClient does.
                    iErr = theErr;
                }
                finally
                {
                    if (theCommand != null) theCommand.Dispose();
                    if (theConnection != null)
                    {
                        theConnection.Close(); theConnection.Dispose();
                    }
                }
            }
            // On the local path this is the same instance taken from the arguments, now carrying
            // the procedure's id.
            return theResult;
        }

        /// <summary>
        /// Both dates are packed as tick counts, so they cross JSON as plain 64-bit numbers and are
        /// rebuilt exactly on the other side.
        /// </summary>
        public static List<PeopleLink> GetLinks(int iOrgId, int iOffId, LinkTypes iLinkType, PeopleTypes iIdType,
               int iIdNumber, DateTime iFrom, DateTime iTo, bool iIsReport, out Exception iErr)
        {
            return GetLinks(new object[] { iOrgId, iOffId, iLinkType, iIdType, iIdNumber, iFrom.Ticks, iTo.Ticks, iIsReport }, out iErr);
        }
        /// <summary>
        /// Returns active links of one link type in one office whose ttimestamp lies in the
        /// half-open range from inclusive to to exclusive. The result can be narrowed by person
        /// type and slot, and names are filled in. If an exception stops the read part way, the
        /// rows already added stay in the returned list.
        /// </summary>
        public static List<PeopleLink> GetLinks(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            List<PeopleLink> theResult = new List<PeopleLink>();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string jsonString = JsonConvert.SerializeObject(iArgs);
                jsonString = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("GetLinks"), jsonString,
                                                            BLUE.Global.Abstract.MethodType.SENDRECEIVE, out iErr);
                if (iErr == null && !string.IsNullOrWhiteSpace(jsonString))
                {
                    theResult = JsonConvert.DeserializeObject<List<PeopleLink>>(jsonString);
                }
                // On the client branch nothing below runs. The list comes straight from the reply,
                // or is empty after an error or a blank reply.
                return theResult;
            }
            
            // The indexes follow the typed overload: organization, office, link type, person type,
            // slot number, from ticks, to ticks and report flag.
            int iOrgId = Convert.ToInt32(iArgs[0]);
            int iOffId = Convert.ToInt32(iArgs[1]);
            // Enums cross JSON as numbers, so they are read back through Int16 and then cast to
            // their enum type.
            LinkTypes iLinkType = (LinkTypes)Convert.ToInt16(iArgs[2]);
            PeopleTypes iIdType = (PeopleTypes)Convert.ToInt16(iArgs[3]);
            int iIdNumber = Convert.ToInt32(iArgs[4]);
            // The ticks rebuild each date with its full precision. The Kind is not carried, so the
            // rebuilt values are Unspecified.
            DateTime iFrom = new DateTime(Convert.ToInt64(iArgs[5]));
            DateTime iTo = new DateTime(Convert.ToInt64(iArgs[6]));
            bool iIsReport = Convert.ToBoolean(iArgs[7]);
            var theConnection = ConnectionManager.SqlConnect();
            // The person filter is built from literal numbers. If the type's numeric value is -1,
            // every row passes. Otherwise slot number 1, 2 or 3 tests only id1_typ, id2_typ or
            // id3_typ, and 4 tests all three. For example, type Client with number 2 reduces to
            // rows whose id2_typ holds the Client value, while number 5 matches nothing unless the
            // type is -1.
            var theCommand = new System.Data.SqlClient.SqlCommand("SELECT * FROM PeopleLinks WHERE status = 1 AND (" +
                                                                    "ttimestamp >= @tfrom AND ttimestamp < @tto) AND " +
                                                                    " link_typ = " + ((short)iLinkType).ToString() +
                                                                    " AND off1_id = " + iOffId.ToString() +
                                                                    " AND ( " + ((short)iIdType).ToString() + " = -1 OR " +
                                                                    "(id1_typ = " + ((short)iIdType).ToString() + " AND ( " + iIdNumber.ToString() + " = 1 OR " + iIdNumber.ToString() + " = 4  )) OR " +
                                                                    "(id2_typ = " + ((short)iIdType).ToString() + " AND ( " + iIdNumber.ToString() + " = 2 OR " + iIdNumber.ToString() + " = 4  )) OR " +
                                                                    "(id3_typ = " + ((short)iIdType).ToString() + " AND ( " + iIdNumber.ToString() + " = 3 OR " + iIdNumber.ToString() + " = 4  )))", theConnection);
            // Only the two dates travel as SQL parameters; every other value is already written
            // into the command text.
            theCommand.Parameters.Add("@tfrom", System.Data.SqlDbType.DateTime);
            theCommand.Parameters.Add("@tto", System.Data.SqlDbType.DateTime);
            theCommand.Parameters["@tfrom"].Value = iFrom;
            theCommand.Parameters["@tto"].Value = iTo;
            theCommand.CommandType = System.Data.CommandType.Text;
            System.Data.SqlClient.SqlDataReader myReader = null;
            try
            {
                myReader = theCommand.ExecuteReader();
                if(myReader.HasRows)
                {
                    while (myReader.Read())
                    {
                        // The reader constructor fills the link from the current row. The blocks
                        // below then overwrite the name fields with names looked up live.
                        PeopleLink insPL = new PeopleLink(myReader);
                        // Slot 1 is named only for provider, client, organization and office; any
                        // other type keeps what the row held. Each lookup rewrites iErr, so after
                        // the loop iErr reflects the last lookup made, not the first one that
                        // failed.
                        if (insPL.Id1 > 0)
                        {
                            switch (insPL.Id1Type)
                            {
                                case PeopleTypes.Provider: insPL.Id1Value = UserDAO.GetUsersNameById(insPL.Id1, out iErr); break;
                                case PeopleTypes.Client: insPL.Id1Value = ClientDAO.GetClientNameById(insPL.Id1, out iErr); break;
                                case PeopleTypes.Organization: insPL.Id1Value = OrganizationDAO.OrganizationGetById(insPL.Id1, false, out iErr, true).Name; break;
                                case PeopleTypes.Office: insPL.Id1Value = OfficeDAO.GetOfficeNameById(insPL.Id1, out iErr); break;
                            }
                        }
                        // Slot 2 adds students to the slot 1 types. Its default branch treats any
                        // type numbered above 100 as a user. A student lookup that returns null
                        // leaves the name null through the null-conditional.
                        if (insPL.Id2 > 0)
                        {
                            switch (insPL.Id2Type)
                            {
                                case PeopleTypes.Provider: insPL.Id2Value = UserDAO.GetUsersNameById(insPL.Id2, out iErr); break;
                                case PeopleTypes.Client: insPL.Id2Value = ClientDAO.GetClientNameById(insPL.Id2, out iErr); break;
                                case PeopleTypes.Organization: insPL.Id2Value = OrganizationDAO.OrganizationGetById(insPL.Id2, false, out iErr, true).Name; break;
                                case PeopleTypes.Office: insPL.Id2Value = OfficeDAO.GetOfficeNameById(insPL.Id2, out iErr); break;
                                case PeopleTypes.Student: insPL.Id2Value = UserDAO.StudentGetById(insPL.Id2, out iErr)?.FullName; break;
                                default:
                                    // Type values from 101 upward are all resolved through the
                                    // user lookup. Values of 100 or below that have no case keep
                                    // the stored text.
                                    if ((int)insPL.Id2Type > 100)
                                    {
                                        insPL.Id2Value = UserDAO.GetUsersNameById(insPL.Id2, out iErr);
                                    }
                                    break;
                            }
                        }

                        // Slot 3 is named only when it holds a client; other types keep the row's
                        // value.
                        if(insPL.Id3 > 0 && insPL.Id3Type == PeopleTypes.Client )
                        {
                            insPL.Id3Value = ClientDAO.GetClientNameById(insPL.Id3, out iErr); 
                        }

                        // Office names come from the office ids and replace whatever text the row
                        // supplied. An id of zero or below leaves that text alone.
                        if(insPL.Off1Id > 0)
                        {
                            insPL.Off1Name = OfficeDAO.GetOfficeNameById(insPL.Off1Id, out iErr);
                        }

                        if (insPL.Off2Id > 0)
                        {
                            insPL.Off2Name = OfficeDAO.GetOfficeNameById(insPL.Off2Id, out iErr);
                        }

                        // In report mode the Note field is reused to carry a billed total for the
                        // client in slot 3.
                        if(iIsReport)
                        {
                            // The snapshot is keyed by the slot 3 id, the link's first office and
                            // the organization argument. Its error goes to a local variable that
                            // is not read afterwards, so a snapshot failure does not set iErr.
                            ClientSnapshot insSS = ServiceBillDAO.SnapshotGet(insPL.Id3, insPL.Off1Id, iOrgId, out Exception insSsErr);
                            // The note becomes the sum of the patient and insurance billed
                            // amounts, in their default string format. For example, 120 and 80
                            // give the text form of 200.
                            insPL.Note = (insSS.BilledPatient + insSS.BilledInsurance).ToString();
                        }

                        // The link is added only after all its lookups finish. A lookup that
                        // throws therefore drops that row along with the rest of the read.
                        theResult.Add(insPL);
                    }
                }
            }
            catch (Exception theErr)
            {
                // Any exception, whether from the query or from a lookup, ends the loop. The rows
                // gathered so far are still returned.
                iErr = theErr;
            }
            finally
            {
                // Reader, command and connection are released in reverse order of creation,
                // whether or not the query failed.
                if(myReader != null)
                {
                    myReader.Close(); myReader.Dispose();
                }    
                
                if (theCommand != null)
                {
                    theCommand.Dispose();
                }
                
                if (theConnection != null)
                {
                    theConnection.Close(); theConnection.Dispose();
                }
            }
                
            return theResult;
        }

        /// <summary>
        /// This is a single-link read, and the array holds only the id.
        /// </summary>
        public static PeopleLink GetLinksById(int iPeopleLinkId, out Exception iErr)
        {
            return GetLinksById(new object[] { iPeopleLinkId }, out iErr);
        }
        /// <summary>
        /// Returns a fresh empty PeopleLink both when no row matches and on failure, so the result
        /// alone does not tell these apart; check iErr. Unlike the list readers, this one does not
        /// filter on status.
        /// </summary>
        public static PeopleLink GetLinksById(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            PeopleLink theResult = new PeopleLink();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string jsonString = JsonConvert.SerializeObject(iArgs);
                jsonString = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("GetLinksById"), jsonString,
                                                            BLUE.Global.Abstract.MethodType.SENDRECEIVE, out iErr);
                if (iErr == null && !string.IsNullOrWhiteSpace(jsonString))
                {
                    theResult = JsonConvert.DeserializeObject<PeopleLink>(jsonString);
                }
                return theResult;
            }

            int iPeopleLinkId = Convert.ToInt32(iArgs[0]);
            var theConnection = ConnectionManager.SqlConnect();
            // The id is parsed to int before it is written into the text, so only a number reaches
            // the query.
            var theCommand = new System.Data.SqlClient.SqlCommand("SELECT * FROM PeopleLinks WHERE id = " + iPeopleLinkId.ToString(), theConnection);
            theCommand.CommandType = System.Data.CommandType.Text;
            System.Data.SqlClient.SqlDataReader myReader = null;
            try
            {
                myReader = theCommand.ExecuteReader();
                if (myReader.HasRows)
                {
                    // This is written as a loop like the list readers. If more than one row
                    // matched, the last row read would be returned.
                    while (myReader.Read())
                    {
                        // Names are resolved as in the list readers: four types in slot 1, those
                        // plus students and types above 100 in slot 2, clients only in slot 3, and
                        // both office ids. There is no report step here.
                        theResult = new PeopleLink(myReader);
                        if (theResult.Id1 > 0)
                        {
                            switch (theResult.Id1Type)
                            {
                                case PeopleTypes.Provider: theResult.Id1Value = UserDAO.GetUsersNameById(theResult.Id1, out iErr); break;
                                case PeopleTypes.Client: theResult.Id1Value = ClientDAO.GetClientNameById(theResult.Id1, out iErr); break;
                                case PeopleTypes.Organization: theResult.Id1Value = OrganizationDAO.OrganizationGetById(theResult.Id1, false, out iErr, true).Name; break;
                                case PeopleTypes.Office: theResult.Id1Value = OfficeDAO.GetOfficeNameById(theResult.Id1, out iErr); break;
                            }
                        }
                        if (theResult.Id2 > 0)
                        {
                            switch(theResult.Id2Type)
                            {
                                case PeopleTypes.Provider: theResult.Id2Value = UserDAO.GetUsersNameById(theResult.Id2, out iErr); break;
                                case PeopleTypes.Client: theResult.Id2Value = ClientDAO.GetClientNameById(theResult.Id2, out iErr); break;
                                case PeopleTypes.Organization: theResult.Id2Value = OrganizationDAO.OrganizationGetById(theResult.Id2, false, out iErr, true).Name; break;
                                case PeopleTypes.Office: theResult.Id2Value = OfficeDAO.GetOfficeNameById(theResult.Id2, out iErr); break;
                                case PeopleTypes.Student: theResult.Id2Value = UserDAO.StudentGetById(theResult.Id2, out iErr)?.FullName; break;
                                default:
                                    if ((int)theResult.Id2Type > 100)
                                    {
                                        theResult.Id2Value = UserDAO.GetUsersNameById(theResult.Id2, out iErr);
                                    }
                                    break;
                            }
                        }
                        
                        if (theResult.Id3 > 0 && theResult.Id3Type == PeopleTypes.Client)
                        {
                            theResult.Id3Value = ClientDAO.GetClientNameById(theResult.Id3, out iErr);
                        }

                        if (theResult.Off1Id > 0)
                        {
                            theResult.Off1Name = OfficeDAO.GetOfficeNameById(theResult.Off1Id, out iErr);
                        }

                        if (theResult.Off2Id > 0)
                        {
                            theResult.Off2Name = OfficeDAO.GetOfficeNameById(theResult.Off2Id, out iErr);
                        }

                    }
                }
            }
            catch (Exception theErr)
            {
                iErr = theErr;
            }
            finally
            {
                if (myReader != null)
                {
                    myReader.Close(); myReader.Dispose();
                }

                if (theCommand != null)
                {
                    theCommand.Dispose();
                }

                if (theConnection != null)
                {
                    theConnection.Close(); theConnection.Dispose();
                }
            }

            return theResult;
        }
        
        /// <summary>
        /// Finds active links in which the given id, with the given type, appears in any of the
        /// three slots, whatever the link type or date.
        /// </summary>
        public static List<PeopleLink> GetLinksFrom(int iId, PeopleTypes iIdType, out Exception iErr)
        {
            return GetLinksFrom(new object[] { iId, iIdType }, out iErr);
        }
        /// <summary>
        /// Index 0 is the id and index 1 is the person type. The same array arrives from the web
        /// API on the server side.
        /// </summary>
        public static List<PeopleLink> GetLinksFrom(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            List<PeopleLink> theResult = new List<PeopleLink>();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string jsonString = JsonConvert.SerializeObject(iArgs);
                jsonString = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("GetLinksFrom"), jsonString,
                                                            BLUE.Global.Abstract.MethodType.SENDRECEIVE, out iErr);
                if (iErr == null && !string.IsNullOrWhiteSpace(jsonString))
                {
                    theResult = JsonConvert.DeserializeObject<List<PeopleLink>>(jsonString);
                }
                return theResult;
            }

            int iId = Convert.ToInt32(iArgs[0]);
            PeopleTypes iIdType = (PeopleTypes)Convert.ToInt16(iArgs[1]);
            var theConnection = ConnectionManager.SqlConnect();
            // AND binds tighter than OR, so each id and type pair is tested together, and the
            // outer parentheses keep status = 1 applying to all three alternatives. For example,
            // id 7 of type Client matches a row with id2 = 7 and the Client value in id2_typ,
            // whatever its other slots hold. There is no ORDER BY, so row order is whatever the
            // database returns.
            var theCommand = new System.Data.SqlClient.SqlCommand("SELECT * FROM PeopleLinks WHERE status = 1 AND ("+
                                                                    "id1 = " + iId.ToString() + " AND id1_typ = " + ((short)iIdType).ToString() + " OR " +
                                                                    "id2 = " + iId.ToString() + " AND id2_typ = " + ((short)iIdType).ToString()+ " OR " +
                                                                    "id3 = " + iId.ToString() + " AND id3_typ = " + ((short)iIdType).ToString() + ")", theConnection);
            theCommand.CommandType = System.Data.CommandType.Text;
            System.Data.SqlClient.SqlDataReader myReader = null;
            try
            {
                myReader = theCommand.ExecuteReader();
                if (myReader.HasRows)
                {
                    while (myReader.Read())
                    {
                        // Each row gets the same name lookups as in GetLinks, without the report
                        // step.
                        PeopleLink insPL = new PeopleLink(myReader);
                        if (insPL.Id1 > 0)
                        {
                            switch (insPL.Id1Type)
                            {
                                case PeopleTypes.Provider: insPL.Id1Value = UserDAO.GetUsersNameById(insPL.Id1, out iErr); break;
                                case PeopleTypes.Client: insPL.Id1Value = ClientDAO.GetClientNameById(insPL.Id1, out iErr); break;
                                case PeopleTypes.Organization: insPL.Id1Value = OrganizationDAO.OrganizationGetById(insPL.Id1, false, out iErr, true).Name; break;
                                case PeopleTypes.Office: insPL.Id1Value = OfficeDAO.GetOfficeNameById(insPL.Id1, out iErr); break;
                            }
                        }
                        if (insPL.Id2 > 0)
                        {
                            switch (insPL.Id2Type)
                            {
                                case PeopleTypes.Provider: insPL.Id2Value = UserDAO.GetUsersNameById(insPL.Id2, out iErr); break;
                                case PeopleTypes.Client: insPL.Id2Value = ClientDAO.GetClientNameById(insPL.Id2, out iErr); break;
                                case PeopleTypes.Organization: insPL.Id2Value = OrganizationDAO.OrganizationGetById(insPL.Id2, false, out iErr, true).Name; break;
                                case PeopleTypes.Office: insPL.Id2Value = OfficeDAO.GetOfficeNameById(insPL.Id2, out iErr); break;
                                case PeopleTypes.Student: insPL.Id2Value = UserDAO.StudentGetById(insPL.Id2, out iErr)?.FullName; break;
                                default:
                                    if ((int)insPL.Id2Type > 100)
                                    {
                                        insPL.Id2Value = UserDAO.GetUsersNameById(insPL.Id2, out iErr);
                                    }
                                    break;
                            }
                        }

                        if (insPL.Id3 > 0 && insPL.Id3Type == PeopleTypes.Client)
                        {
                            insPL.Id3Value = ClientDAO.GetClientNameById(insPL.Id3, out iErr);
                        }

                        if (insPL.Off1Id > 0)
                        {
                            insPL.Off1Name = OfficeDAO.GetOfficeNameById(insPL.Off1Id, out iErr);
                        }

                        if (insPL.Off2Id > 0)
                        {
                            insPL.Off2Name = OfficeDAO.GetOfficeNameById(insPL.Off2Id, out iErr);
                        }

                        theResult.Add(insPL);
                    }
                }
            }
            catch (Exception theErr)
            {
                iErr = theErr;
            }
            finally
            {
                if (myReader != null)
                {
                    myReader.Close(); myReader.Dispose();
                }

                if (theCommand != null)
                {
                    theCommand.Dispose();
                }

                if (theConnection != null)
                {
                    theConnection.Close(); theConnection.Dispose();
                }
            }

            return theResult;
        }
        
        /// <summary>
        /// Same as GetLinksFrom, narrowed to one link type unless LinkTypes.All is passed, in which
        /// case every type is returned.
        /// </summary>
        public static List<PeopleLink> GetLinksByLinkType(int iId, PeopleTypes iIdType, LinkTypes iLinkType,
               out Exception iErr)
        {
            // The array order is id, person type and link type, matching the reads in the array
            // overload.
            return GetLinksByLinkType(new object[] { iId, iIdType, iLinkType }, out iErr);
        }
        /// <summary>
        /// The client path forwards to the web API. The local path runs the GetLinksFrom query with
        /// an optional link type clause appended.
        /// </summary>
        public static List<PeopleLink> GetLinksByLinkType(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            List<PeopleLink> theResult = new List<PeopleLink>();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string jsonString = JsonConvert.SerializeObject(iArgs);
                jsonString = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("GetLinksByLinkType"), jsonString,
                                                            BLUE.Global.Abstract.MethodType.SENDRECEIVE, out iErr);
                if (iErr == null && !string.IsNullOrWhiteSpace(jsonString))
                {
                    theResult = JsonConvert.DeserializeObject<List<PeopleLink>>(jsonString);
                }
                return theResult;
            }


            int iId = Convert.ToInt32(iArgs[0]);
            PeopleTypes iIdType = (PeopleTypes)Convert.ToInt16(iArgs[1]);
            LinkTypes iLinkType = (LinkTypes)Convert.ToInt16(iArgs[2]);
            var theConnection = ConnectionManager.SqlConnect();
            // With LinkTypes.All the suffix is empty and the query equals the one in GetLinksFrom.
            // Otherwise the link_typ test follows the closing parenthesis, so it applies to the
            // whole slot test rather than to the third pair only.
            var theCommand = new System.Data.SqlClient.SqlCommand("SELECT * FROM PeopleLinks WHERE status = 1 AND ( " +
                                                                    "id1 = " + iId.ToString() + " AND id1_typ = " + ((short)iIdType).ToString() + " OR " +
                                                                    "id2 = " + iId.ToString() + " AND id2_typ = " + ((short)iIdType).ToString() + " OR " +
                                                                    "id3 = " + iId.ToString() + " AND id3_typ = " + ((short)iIdType).ToString() + " )" +
                                                                    (iLinkType == LinkTypes.All ? "" : "AND link_typ = "+((short)iLinkType).ToString()), theConnection);
            theCommand.CommandType = System.Data.CommandType.Text;
            System.Data.SqlClient.SqlDataReader myReader = null;
            try
            {
                myReader = theCommand.ExecuteReader();
                if (myReader.HasRows)
                {
                    while (myReader.Read())
                    {
                        // Each row gets the same name lookups as in GetLinksFrom.
                        PeopleLink insPL = new PeopleLink(myReader);
                        if (insPL.Id1 > 0)
                        {
                            switch (insPL.Id1Type)
                            {
                                case PeopleTypes.Provider: insPL.Id1Value = UserDAO.GetUsersNameById(insPL.Id1, out iErr); break;
                                case PeopleTypes.Client: insPL.Id1Value = ClientDAO.GetClientNameById(insPL.Id1, out iErr); break;
                                case PeopleTypes.Organization: insPL.Id1Value = OrganizationDAO.OrganizationGetById(insPL.Id1, false, out iErr, true).Name; break;
                                case PeopleTypes.Office: insPL.Id1Value = OfficeDAO.GetOfficeNameById(insPL.Id1, out iErr); break;
                            }
                        }
                        if (insPL.Id2 > 0)
                        {
                            switch (insPL.Id2Type)
                            {
                                case PeopleTypes.Provider: insPL.Id2Value = UserDAO.GetUsersNameById(insPL.Id2, out iErr); break;
                                case PeopleTypes.Client: insPL.Id2Value = ClientDAO.GetClientNameById(insPL.Id2, out iErr); break;
                                case PeopleTypes.Organization: insPL.Id2Value = OrganizationDAO.OrganizationGetById(insPL.Id2, false, out iErr, true).Name; break;
                                case PeopleTypes.Office: insPL.Id2Value = OfficeDAO.GetOfficeNameById(insPL.Id2, out iErr); break;
                                case PeopleTypes.Student: insPL.Id2Value = UserDAO.StudentGetById(insPL.Id2, out iErr)?.FullName; break;
                                default:
                                    if ((int)insPL.Id2Type > 100)
                                    {
                                        insPL.Id2Value = UserDAO.GetUsersNameById(insPL.Id2, out iErr);
                                    }
                                    break;
                            }
                        }

                        if (insPL.Id3 > 0 && insPL.Id3Type == PeopleTypes.Client)
                        {
                            insPL.Id3Value = ClientDAO.GetClientNameById(insPL.Id3, out iErr);
                        }

                        if (insPL.Off1Id > 0)
                        {
                            insPL.Off1Name = OfficeDAO.GetOfficeNameById(insPL.Off1Id, out iErr);
                        }

                        if (insPL.Off2Id > 0)
                        {
                            insPL.Off2Name = OfficeDAO.GetOfficeNameById(insPL.Off2Id, out iErr);
                        }

                        theResult.Add(insPL);
                    }
                }
            }
            catch (Exception theErr)
            {
                iErr = theErr;
            }
            finally
            {
                if (myReader != null)
                {
                    myReader.Close(); myReader.Dispose();
                }

                if (theCommand != null)
                {
                    theCommand.Dispose();
                }

                if (theConnection != null)
                {
                    theConnection.Close(); theConnection.Dispose();
                }
            }

            return theResult;
        }

        /// <summary>
        /// A default client has no links, so an empty list is returned without touching the web API
        /// or the database, and iErr stays null.
        /// </summary>
        public static List<PeopleLink> GetLinksForClient(int iClientId, LinkTypes iLinkType, out Exception iErr)
        {
            iErr = null;
            if(Utils.IsDefaultClient(iClientId))
            {
                return new List<PeopleLink>();
            }

            // Only the typed overload performs the default-client check; calls that enter the
            // array overload directly skip it.
            return GetLinksForClient(new object[] { iClientId, iLinkType }, out iErr);
        }
        /// <summary>
        /// Looks the client up in a slot chosen by its link type, keeping only active rows ordered
        /// by ascending id.
        /// </summary>
        public static List<PeopleLink> GetLinksForClient(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            List<PeopleLink> theResult = new List<PeopleLink>();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string jsonString = JsonConvert.SerializeObject(iArgs);
                jsonString = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("GetLinksForClient"), jsonString,
                                                            BLUE.Global.Abstract.MethodType.SENDRECEIVE, out iErr);
                if (iErr == null && !string.IsNullOrWhiteSpace(jsonString))
                {
                    theResult = JsonConvert.DeserializeObject<List<PeopleLink>>(jsonString);
                }
                return theResult;
            }


            int iClientId = Convert.ToInt32(iArgs[0]);
            LinkTypes iLinkType = (LinkTypes)Convert.ToInt16(iArgs[1]);
            // theSql stays empty only on the branches that return before it would be used.
            string theSql = string.Empty;
            switch (iLinkType)
            {
                // All delegates to GetLinksFrom, which checks the client in every slot and applies
                // no ordering. The client branch has already returned by this point, so that call
                // also runs locally.
                case LinkTypes.All:
                    return GetLinksFrom(iClientId, PeopleTypes.Client, out iErr); 
                // These link types keep the client in slot 2, so only id2 and id2_typ are tested.
                case LinkTypes.CHARGETOCASE:
                case LinkTypes.COVEREDBYPOLICY:
                case LinkTypes.AUTHORIZEDFOR:
                case LinkTypes.EXTERNALLYREFENCED:
                case LinkTypes.INSURED:
                    // The client id and both enum values are numbers written into the text.
                    // Ascending id gives a stable order for repeated calls.
                    theSql = "SELECT * FROM PeopleLinks WHERE id2 = " + iClientId.ToString() +
                                            " AND id2_typ = " + ((short)PeopleTypes.Client).ToString() +
                                            " AND link_typ = " + ((short)iLinkType).ToString() + " AND status = 1 ORDER BY id";
                    break;
                // Family and managed-by links keep the client in slot 3 instead.
                case LinkTypes.FAMILY:
                case LinkTypes.MANAGEDBY:
                    theSql = "SELECT * FROM PeopleLinks WHERE id3 = " + iClientId.ToString() +
                                            " AND id3_typ = " + ((short)PeopleTypes.Client).ToString() +
                                            " AND link_typ = " + ((short)iLinkType).ToString() + " AND status = 1 ORDER BY id";
                    break;
                // Any other link type yields an empty list, with no query run and iErr still null.
                default:
                    return theResult;

            }
            var theConnection = ConnectionManager.SqlConnect();
            var theCommand = new System.Data.SqlClient.SqlCommand(theSql, theConnection);
            theCommand.CommandType = System.Data.CommandType.Text;
            System.Data.SqlClient.SqlDataReader myReader = null;
            try
            {
                myReader = theCommand.ExecuteReader();
                if (myReader.HasRows)
                {
                    while (myReader.Read())
                    {
                        // The name lookups repeat the rules of GetLinksFrom. For the two slot 3
                        // link types, this is where the client's own name is filled in.
                        PeopleLink insPL = new PeopleLink(myReader);
                        if (insPL.Id1 > 0)
                        {
                            switch (insPL.Id1Type)
                            {
                                case PeopleTypes.Provider: insPL.Id1Value = UserDAO.GetUsersNameById(insPL.Id1, out iErr); break;
                                case PeopleTypes.Client: insPL.Id1Value = ClientDAO.GetClientNameById(insPL.Id1, out iErr); break;
                                case PeopleTypes.Organization: insPL.Id1Value = OrganizationDAO.OrganizationGetById(insPL.Id1, false, out iErr, true).Name; break;
                                case PeopleTypes.Office: insPL.Id1Value = OfficeDAO.GetOfficeNameById(insPL.Id1, out iErr); break;
                            }
                        }
                        if (insPL.Id2 > 0)
                        {
                            switch (insPL.Id2Type)
                            {
                                case PeopleTypes.Provider: insPL.Id2Value = UserDAO.GetUsersNameById(insPL.Id2, out iErr); break;
                                case PeopleTypes.Client: insPL.Id2Value = ClientDAO.GetClientNameById(insPL.Id2, out iErr); break;
                                case PeopleTypes.Organization: insPL.Id2Value = OrganizationDAO.OrganizationGetById(insPL.Id2, false, out iErr, true).Name; break;
                                case PeopleTypes.Office: insPL.Id2Value = OfficeDAO.GetOfficeNameById(insPL.Id2, out iErr); break;
                                case PeopleTypes.Student: insPL.Id2Value = UserDAO.StudentGetById(insPL.Id2, out iErr)?.FullName; break;
                                default:
                                    if ((int)insPL.Id2Type > 100)
                                    {
                                        insPL.Id2Value = UserDAO.GetUsersNameById(insPL.Id2, out iErr);
                                    }
                                    break;
                            }
                        }

                        if (insPL.Id3 > 0 && insPL.Id3Type == PeopleTypes.Client)
                        {
                            insPL.Id3Value = ClientDAO.GetClientNameById(insPL.Id3, out iErr);
                        }

                        if (insPL.Off1Id > 0)
                        {
                            insPL.Off1Name = OfficeDAO.GetOfficeNameById(insPL.Off1Id, out iErr);
                        }

                        if (insPL.Off2Id > 0)
                        {
                            insPL.Off2Name = OfficeDAO.GetOfficeNameById(insPL.Off2Id, out iErr);
                        }

                        theResult.Add(insPL);
                    }
                }
            }
            catch (Exception theErr)
            {
                iErr = theErr;
            }
            finally
            {
                if (myReader != null)
                {
                    myReader.Close(); myReader.Dispose();
                }

                if (theCommand != null)
                {
                    theCommand.Dispose();
                }

                if (theConnection != null)
                {
                    theConnection.Close(); theConnection.Dispose();
                }
            }

            return theResult;
        }

        /// <summary>
        /// The array order is id and then new status.
        /// </summary>
        public static bool PeopleLinkSetStatus(int iPeopleLinkId, StatusType iNewStatus, out Exception iErr) 
        {
            return PeopleLinkSetStatus(new object[] { iPeopleLinkId, iNewStatus }, out iErr);
        }
        /// <summary>
        /// Returns true when the UPDATE ran without an exception, even if no row had that id. The
        /// remote path returns the server's boolean, or false after an error or a blank reply.
        /// </summary>
        public static bool PeopleLinkSetStatus(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            bool theResult = false;
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string jsonString = JsonConvert.SerializeObject(iArgs);
                jsonString = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("PeopleLinkSetStatus"), jsonString,
                                                            BLUE.Global.Abstract.MethodType.SEND, out iErr);
                if (iErr == null && !string.IsNullOrWhiteSpace(jsonString))
                {
                    theResult = JsonConvert.DeserializeObject<bool>(jsonString);
                }
            }
            else 
            {
                int iPeopleLinkId = Convert.ToInt32(iArgs[0]);
                StatusType iNewStatus = (StatusType)Convert.ToInt16(iArgs[1]);
                var theConnection = ConnectionManager.SqlConnect();
                // Only the status column changes; the row stays in the table. The status-filtered
                // readers, which are all but GetLinksById, skip it once its status is not 1.
                var theCommand = new System.Data.SqlClient.SqlCommand("UPDATE PeopleLinks SET status = " + ((short)iNewStatus).ToString() + " WHERE id = " + iPeopleLinkId.ToString(), theConnection);
                theCommand.CommandType = System.Data.CommandType.Text;
                try
                {
                    theCommand.ExecuteNonQuery();
                    theResult = true;
                }
                catch (Exception theErr)
                {
                    iErr = theErr;
                }
                finally
                {
                    if (theCommand != null) theCommand.Dispose();
                    if (theConnection != null)
                    {
                        theConnection.Close(); theConnection.Dispose();
                    }
                }
            }
            return theResult;
        }

        /// <summary>
        /// Returns the links in which the user appears as a provider, with the given link type.
        /// </summary>
        public static List<PeopleLink> GetLinkedClient(int iUserId, LinkTypes iLinkType, out Exception ioErr)
        {
            ioErr = null;
            List<PeopleLink> theResult = new List<PeopleLink>();
            // This uses the type-narrowed query, so on a networked client the work goes through
            // the web API. Any error is passed back unchanged through ioErr.
            var theLinks = GetLinksByLinkType(iUserId, PeopleTypes.Provider, iLinkType, out ioErr);
            // A null list is treated as having no links, leaving the result empty.
            if (theLinks != null)
            {
                foreach (var _link in theLinks)
                {
                    // For a specific link type this repeats the SQL filter. For LinkTypes.All,
                    // where the query returns every type, only rows whose own type equals All are
                    // kept.
                    if (_link.LinkType == iLinkType)
                    {
                        theResult.Add(_link);
                    }
                }
            }
            return theResult;
        }

        /// <summary>
        /// Creates a provider-to-client link: the user in slot 1, the client in slot 2, and every
        /// other field at PeopleLink's defaults.
        /// </summary>
        public static bool SaveLinkedClient(int iUserId, int iClientId, LinkTypes iLinkType, out Exception ioErr)
        {
            ioErr = null;
            bool theResult = false;

            // Slot 3 and both offices are left as new PeopleLink sets them. The save sends their
            // values to the procedure as they are.
            PeopleLink thePeopleLink = new PeopleLink();
            thePeopleLink.Id1 = iUserId;
            thePeopleLink.Id1Type = PeopleTypes.Provider;
            thePeopleLink.Id2 = iClientId;
            thePeopleLink.Id2Type = PeopleTypes.Client;
            thePeopleLink.LinkType = iLinkType;
            // The link is sent as a link, not an unlink, with -1 as the acting user id. The
            // returned object replaces the local one so that its id can be tested.
            thePeopleLink = PeopleLinkSave(thePeopleLink, false, -1, out ioErr);
            // Success needs both no error and a positive id from the procedure or the server.
            if(ioErr == null && thePeopleLink.Id > 0)
            {
                theResult = true;
            }
            return theResult;
        }

        /// <summary>
        /// This fixes the link type to EPortfolio and otherwise behaves as GetLinkedClient does.
        /// </summary>
        public static List<PeopleLink> GetEPortfolioClient(int iUserId, out Exception ioErr)
        {
            return GetLinkedClient(iUserId, LinkTypes.EPortfolio, out ioErr);
        }

        /// <summary>
        /// This fixes the link type to EPortfolio and otherwise behaves as SaveLinkedClient does,
        /// returning true only for a saved link with a positive id.
        /// </summary>
        public static bool SaveEPortfolioClient(int iUserId, int iClientId, out Exception ioErr) 
        {
            return SaveLinkedClient(iUserId, iClientId, LinkTypes.EPortfolio, out ioErr); 
        }
    }
}
