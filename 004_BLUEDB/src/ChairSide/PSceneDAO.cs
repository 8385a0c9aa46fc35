using BLUE.Abstract.ChairSide;
using BLUE.Abstract.Generic;
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using static BLUE.Global.DAO.VSocket;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Net.Sockets;
using System.Xml;

namespace BLUE.DB.ChairSide
{
    /// <summary>
    /// Object to access presentation Scene data stored in the database
    /// </summary>
    public static class PSceneDAO
    {
        /// <summary>
        /// Get all Scenes for a given Presentation
        /// </summary>
        /// <param name="presentationId">The Id of the Presentation to get Scenes for</param>
        /// <param name="languageId">The LanguageId for content (if any) to return with Scene</param>
        /// <param name="getMediaItems">true to get MediaItems/content with Scene, false to NOT get content</param>
        /// <param name="err">Output exception (if any)</param>
        /// <returns></returns>
        public static List<PScene> GetbyPresId(int presentationId, int languageId, bool getMediaItems, out Exception err)
        {
            SqlConnection sqlConn = ConnectionManager.SqlConnect();
            SqlCommand sqlCmd = new SqlCommand("SceneGet", sqlConn);
            sqlCmd.CommandType = CommandType.StoredProcedure;
            sqlCmd.Parameters.Add("@languageId", SqlDbType.Int);
            sqlCmd.Parameters.Add("@presentationId", SqlDbType.Int);
            sqlCmd.Parameters.Add("@getTemplates", SqlDbType.Bit);
            sqlCmd.Parameters["@languageId"].Value = languageId;
            sqlCmd.Parameters["@presentationId"].Value = presentationId;
            // 0 asks SceneGet for the Scenes of one presentation rather than for templates.
            sqlCmd.Parameters["@getTemplates"].Value = 0;

            err = null;
            SqlDataReader sqlReader = null;
            List<PScene> items = new List<PScene>();
            try
            {
                sqlReader = sqlCmd.ExecuteReader();
                if (sqlReader.HasRows)
                {
                    while (sqlReader.Read())
                    {
                        PScene i = new PScene();
                        i.Id = Convert.ToInt32(sqlReader["id"]);
                        // The presentation Id comes from the argument, not from the row.
                        i.presentationId = presentationId;
                        i.sceneNum = Convert.ToInt16(sqlReader["sceneNum"]);
                        i.secWait = Convert.ToInt16(sqlReader["secWait"]);
                        i.visualData = sqlReader["visData"].ToString();
                        i.title = sqlReader["title"].ToString();

                        // Content is loaded with a separate query per Scene, after the Scene
                        // fields are read.
                        if (getMediaItems)
                            i.MediaItems = MediaItemDAO.Get(i.Id, languageId, out err);

                        items.Add(i);
                    }
                }
            }
            catch (Exception ex)
            {
                err = ex;
                LogDAO.Write("PSceneDAO.GetbyPresId", "BLUE", ex, EventLogEntryType.Error, true);
                // null signals a failure to the caller; an empty list means the presentation has
                // no Scenes.
                items = null;
            }
            finally
            {
                // The reader is closed before the command and connection so that each is released
                // in the reverse order of its creation.
                if (sqlReader != null)
                {
                    sqlReader.Close();
                    sqlReader.Dispose();
                }
                if (sqlCmd != null)
                    sqlCmd.Dispose();

                if (sqlConn != null)
                {
                    sqlConn.Close();
                    sqlConn.Dispose();
                }
            }
            return items;
        }

        /// <summary>
        /// Get Scene by sceneId
        /// </summary>
        /// <param name="sceneId">A valid sceneId</param>
        /// <param name="languageId">The ID of the language to get content for (if any)</param>
        /// <param name="getMediaItems">true to get content, false to not get content.</param>
        /// <param name="err">Output exception (if any)</param>
        /// <returns>A PScene item</returns>
        public static PScene GetById(int sceneId, int languageId, bool getMediaItems, out Exception err)
        {
            err = null;
            // A networked client has no local database, so the request goes to the server as an
            // XML command and the reply is parsed into a PScene.
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                // The options are sent as comma-separated values in this order: sceneId,
                // languageId, then 1 or 0 for getMediaItems. For example scene 42, language 2 with
                // content gives o='42,2,1'.
                string cmd = "<r C='ps.gbi' o='" + sceneId + "," + languageId + "," + ((getMediaItems) ? 1 : 0) + "' />";
                SocketException socketErr = null;
                string s = VSocketRef.SocketSend(cmd.ToString(), ref err, ref socketErr);
                cmd = null;

                PScene r = new PScene();
                // On any socket or send error an empty PScene is returned rather than null, so
                // callers must check err.
                if (socketErr == null && err == null)
                {
                    r = new PScene(s);
                }
                return r;
            }

            //need to get a local Scene
            SqlConnection sqlConn = ConnectionManager.SqlConnect();
            SqlCommand sqlCmd = new SqlCommand("SELECT * FROM pScene WHERE id=@id", sqlConn);
            sqlCmd.CommandType = CommandType.Text;
            sqlCmd.Parameters.Add("@id", SqlDbType.Int);
            sqlCmd.Parameters["@id"].Value = sceneId;

            SqlDataReader sqlReader = null;
            PScene item = new PScene();
            try
            {
                sqlReader = sqlCmd.ExecuteReader();
                // When no row matches, an empty PScene is returned rather than null; null means an
                // error occurred.
                if (sqlReader.HasRows)
                {
                    sqlReader.Read();
                    item.Id = sceneId;
                    item.presentationId = Convert.ToInt32(sqlReader["pPresentation_Id"]);
                    item.sceneNum = Convert.ToInt16(sqlReader["sceneNum"]);
                    item.secWait = Convert.ToInt16(sqlReader["secWait"]);
                    item.isTemplate = Convert.ToBoolean(sqlReader["isTemplate"]);
                    item.visualData = sqlReader["visData"].ToString();
                    item.title = sqlReader["title"].ToString();
                    // A failure reading the filename column is ignored so that the rest of the
                    // Scene is still returned.
                    try
                    {
                        item.Filename = sqlReader["filename"].ToString();
                    }
                    catch
                    {
                    }

                    if (getMediaItems)
                        item.MediaItems = MediaItemDAO.Get(sceneId, languageId, out err);
                }
            }
            catch (Exception ex)
            {
                err = ex;
                LogDAO.Write("PSceneDAO.GetbyId", "BLUE", ex, EventLogEntryType.Error, true);
                // null signals a failure to the caller, unlike the empty PScene returned when no
                // row matches.
                item = null;
            }
            finally
            {
                if (sqlReader != null)
                {
                    sqlReader.Close();
                    sqlReader.Dispose();
                }

                if (sqlCmd != null)
                    sqlCmd.Dispose();
                if (sqlConn != null)
                {
                    sqlConn.Close();
                    sqlConn.Dispose();
                }
            }
            return item;
        }

        /// <summary>
        /// Gets a list of templates to load in the editor (Channel 10,000)
        /// </summary>
        /// <param name="templateGroupId">Only passed on in network mode; locally the template channel is always used</param>
        /// <param name="languageId">LanguageId to get MediaItems if flag is set</param>
        /// <param name="getMediaItems">true to return MediaItems (withData set), false to not return MediaItems</param>
        /// <param name="err">Output exception (if any)</param>
        /// <returns>A List of templates</returns>
        public static List<PScene> GetTemplates(int templateGroupId, int languageId, bool getMediaItems, out Exception err)
        {
            err = null;
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                // The options are ordered templateGroupId, languageId, then 1 or 0 for
                // getMediaItems.
                string cmd = "<r C='ps.gt' o='" + templateGroupId + "," + languageId + "," + ((getMediaItems) ? 1 : 0) + "' />";
                SocketException socketErr = null;
                string s = VSocketRef.SocketSend(cmd.ToString(), ref err, ref socketErr);
                cmd = null;

                List<PScene> r = new List<PScene>();
                if (socketErr == null && err == null)
                {
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(s);

                    // Each child element of the reply is one template Scene.
                    foreach (XmlNode n in doc.DocumentElement.ChildNodes)
                    {
                        r.Add(new PScene(n));
                    }
                }
                return r;
            }

            // The local query always reads from the template channel, so the group passed in only
            // affects the networked request above.
            templateGroupId = 10000; // hard-coded channel ID for Templates

            SqlConnection sqlConn = ConnectionManager.SqlConnect();
            SqlCommand sqlCmd = new SqlCommand("SceneGet", sqlConn);
            sqlCmd.CommandType = CommandType.StoredProcedure;
            sqlCmd.Parameters.Add("@languageId", SqlDbType.Int);
            sqlCmd.Parameters.Add("@presentationId", SqlDbType.Int);
            sqlCmd.Parameters.Add("@getTemplates", SqlDbType.Bit);
            sqlCmd.Parameters["@languageId"].Value = languageId;
            sqlCmd.Parameters["@presentationId"].Value = templateGroupId;
            // 1 asks SceneGet for templates from the channel given in @presentationId.
            sqlCmd.Parameters["@getTemplates"].Value = 1;

            SqlDataReader sqlReader = null;
            List<PScene> items = new List<PScene>();
            try
            {
                sqlReader = sqlCmd.ExecuteReader();
                if (sqlReader.HasRows)
                {
                    while (sqlReader.Read())
                    {
                        PScene i = new PScene();
                        i.Id = Convert.ToInt32(sqlReader["id"]);
                        // Every template read locally is tagged with channel 10000 rather than a
                        // value from the row.
                        i.presentationId = templateGroupId; // hard-coded channel ID for Templates
                        i.secWait = Convert.ToInt16(sqlReader["secWait"]);
                        // The direct cast requires a non-null title in every template row.
                        i.title = (string)sqlReader["title"];
                        i.isTemplate = true;
                        i.visualData = sqlReader["visData"].ToString();

                        if (getMediaItems)
                            i.MediaItems = MediaItemDAO.Get(i.Id, languageId, out err);

                        items.Add(i);
                    }
                }
            }
            catch (Exception ex)
            {
                err = ex;
                LogDAO.Write("PSceneDAO.GetTemplates", "BLUE", ex, EventLogEntryType.Error, true);
                // null signals a failure; an empty list means no templates were found.
                items = null;
            }
            finally
            {
                if (sqlReader != null)
                {
                    sqlReader.Close();
                    sqlReader.Dispose();
                }
                if (sqlCmd != null)
                    sqlCmd.Dispose();

                if (sqlConn != null)
                {
                    sqlConn.Close();
                    sqlConn.Dispose();
                }
            }
            return items;
        }

        /// <summary>
        /// Saves a Scene object to the database (insert or update based on Scene.Id)
        /// </summary>
        /// <param name="scene">A populated Scene object</param>
        /// <param name="saveContent">true to save associated MediaItem list, false to not save content</param>
        /// <param name="languageId">ID of language to save content for (if saveContent is set)</param>
        /// <param name="err">Output exception (if any)</param>
        /// <returns>The ID of the saved item</returns>
        public static int Save(PScene scene, bool saveContent, int languageId, out Exception err)
        {
            // An Id below 1 means the Scene has not been stored yet, so it is inserted; any other
            // Id is treated as an existing row and updated.
            if (scene.Id < 1)
            {
                scene = PSceneDAO.Insert(scene, saveContent, languageId, out err);
            }
            else
            {
                scene = PSceneDAO.Update(scene, saveContent, languageId, out err);
            }
            return (scene != null) ? scene.Id : -1;
        }

        /// <summary>
        /// Inserts a Scene into the database
        /// </summary>
        /// <param name="scene">The Scene object to save</param>
        /// <param name="insertContent">If true, associated MediaItems are inserted, if false, no content saved beyond Scene</param>
        /// <param name="languageId">In insertContent is true, this is the language for assocuiated content</param>
        /// <param name="err">Output exception (if any)</param>
        /// <returns>A Scene object with ID set in it</returns>
        public static PScene Insert(PScene scene, bool insertContent, int languageId, out Exception err)
        {
            err = null;
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                // The Scene itself is sent as the body of the command element, after the language
                // and content flag in the attribute.
                string cmd = "<r C='ps.i' o='" + languageId + "," + ((insertContent) ? 1 : 0) + "'>";
                cmd += scene.ToXmlString();
                cmd += "</r>";
                SocketException socketErr = null;
                string s = VSocketRef.SocketSend(cmd, ref err, ref socketErr);
                cmd = null;

                PScene r = new PScene();
                if (socketErr == null && err == null)
                {
                    r = new PScene(s);
                }
                return r;
            }
            //local code
            if (scene.isTemplate)
            {
                // Templates are always stored under the fixed template channel 10000 with scene
                // number 0, whatever the caller set.
                scene.presentationId = 10000;
                scene.sceneNum = 0;
            }
            SqlConnection sqlConn = ConnectionManager.SqlConnect();
            SqlCommand sqlCmd = new SqlCommand("SceneInsert", sqlConn);
            sqlCmd.CommandType = CommandType.StoredProcedure;
            sqlCmd.Parameters.Add("@presentationId", SqlDbType.Int);
            // sceneNum and secWait are sent as TinyInt, so they must lie between 0 and 255.
            sqlCmd.Parameters.Add("@sceneNum", SqlDbType.TinyInt);
            sqlCmd.Parameters.Add("@secWait", SqlDbType.TinyInt);
            sqlCmd.Parameters.Add("@isTemplate", SqlDbType.Bit);
            sqlCmd.Parameters.Add("@title", SqlDbType.NVarChar);
            sqlCmd.Parameters.Add("@visData", SqlDbType.NVarChar);
            sqlCmd.Parameters.Add("@languageId", SqlDbType.Int);

            sqlCmd.Parameters["@presentationId"].Value = scene.presentationId;
            sqlCmd.Parameters["@sceneNum"].Value = scene.sceneNum;
            sqlCmd.Parameters["@secWait"].Value = scene.secWait;
            sqlCmd.Parameters["@isTemplate"].Value = (scene.isTemplate) ? 1 : 0;
            sqlCmd.Parameters["@title"].Value = scene.title;
            sqlCmd.Parameters["@visData"].Value = scene.visualData;
            sqlCmd.Parameters["@languageId"].Value = languageId;

            sqlCmd.Parameters.Add("@oItemId", SqlDbType.Int);
            sqlCmd.Parameters["@oItemId"].Direction = ParameterDirection.Output;
            // The output parameter starts at -1 so a missing Id stays below 1 and the content loop
            // is skipped.
            sqlCmd.Parameters["@oItemId"].Value = -1;

            err = null;
            try
            {
                sqlCmd.ExecuteNonQuery();

                // The procedure fills @oItemId with the new row's Id; the -1 set before the call
                // stays as the Scene's Id if no Id is written back.
                scene.Id = (int)sqlCmd.Parameters["@oItemId"].Value;
                // Content is inserted only after the Scene has a positive Id, because each
                // MediaItem is linked to it through SceneId.
                if (scene.Id > 0 & insertContent && scene.MediaItems != null)
                {
                    for (int i = 0; i < scene.MediaItems.Count; i++)
                    {
                        MediaItem item = scene.MediaItems[i];
                        item.SceneId = scene.Id;
                        MediaItemDAO.Insert(item, scene.Id, languageId, out err);
                    }
                }
            }
            catch (Exception ex)
            {
                err = ex;
                LogDAO.Write("PSceneDAO.Insert", "BLUE", ex, EventLogEntryType.Error, true);
                // null tells the caller the insert failed, and the error is also written to the
                // log.
                scene = null;
            }
            finally
            {
                if (sqlCmd != null)
                    sqlCmd.Dispose();
                if (sqlConn != null)
                {
                    sqlConn.Close();
                    sqlConn.Dispose();
                }
            }
            return scene;
        }

        /// <summary>
        /// Updates a Scene in the database. Associated content is inserted for the specified language.
        /// </summary>
        /// <param name="s">The Scene with new values to update</param>
        /// <param name="updateContent">Flag to save/update associated content (MediaItems)</param>
        /// <param name="languageId">The ID of the language to save/update associated content for</param>
        /// <param name="err">Output exception (if any)</param>
        /// <returns>The updated PScene</returns>
        public static PScene Update(PScene s, bool updateContent, int languageId, out Exception err)
        {
            SqlConnection sqlConn = ConnectionManager.SqlConnect();
            SqlCommand sqlCmd = new SqlCommand("SceneUpdate", sqlConn);
            sqlCmd.CommandType = CommandType.StoredProcedure;

            sqlCmd.Parameters.Add("@id", SqlDbType.Int);
            sqlCmd.Parameters.Add("@presId", SqlDbType.Int);
            // sceneNum and secWait are sent as TinyInt, so they must lie between 0 and 255.
            sqlCmd.Parameters.Add("@sceneNum", SqlDbType.TinyInt);
            sqlCmd.Parameters.Add("@secWait", SqlDbType.TinyInt);
            sqlCmd.Parameters.Add("@isTemplate", SqlDbType.Bit);
            sqlCmd.Parameters.Add("@title", SqlDbType.NVarChar);
            sqlCmd.Parameters.Add("@visData", SqlDbType.NVarChar);
            sqlCmd.Parameters.Add("@languageId", SqlDbType.Int);

            sqlCmd.Parameters["@id"].Value = s.Id;
            sqlCmd.Parameters["@presId"].Value = s.presentationId;
            sqlCmd.Parameters["@sceneNum"].Value = s.sceneNum;
            sqlCmd.Parameters["@secWait"].Value = s.secWait;
            // The template flag is always written as false here, so updating a Scene through this
            // method never turns it into a template.
            sqlCmd.Parameters["@isTemplate"].Value = false; //WE ONLY EDIT SCENES IN PRESENTATIONS, TEMPLATE FLAG IS A NO-GO HERE.
            sqlCmd.Parameters["@title"].Value = s.title;
            sqlCmd.Parameters["@visData"].Value = s.visualData;
            sqlCmd.Parameters["@languageId"].Value = languageId;

            err = null;
            try
            {
                sqlCmd.ExecuteNonQuery();

                if (updateContent && s.MediaItems != null)
                {
                    for (int i = 0; i < s.MediaItems.Count; i++)
                    {
                        MediaItem thisItem = s.MediaItems[i];
                        if (thisItem.toBeDeleted)
                        {
                            if (MediaItemDAO.Delete(thisItem.Id, languageId, false, out err))
                            {
                                // The item leaves the in-memory list only when the database delete
                                // reports success, so a failed delete keeps it for a later
                                // attempt.
                                s.MediaItems.Remove(thisItem);
                                // Step the index back after removing the item so the loop does not
                                // skip the element that slides into this position; the list
                                // shrinks by one, so Count is re-read on the next test.
                                i--;
                            }
                        }
                        else
                        {
                            // An Id below 1 marks content that has never been stored, the same
                            // rule Save applies to the Scene itself.
                            if (thisItem.Id < 1)
                                thisItem = MediaItemDAO.Insert(thisItem, s.Id, languageId, out err);
                            else
                                thisItem = MediaItemDAO.Update(thisItem, languageId, out err);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                err = ex;
                LogDAO.Write("PSceneDAO.Update", "BLUE", ex, EventLogEntryType.Error, true);
                // null tells the caller the update failed.
                s = null;
            }
            finally
            {
                if (sqlCmd != null)
                    sqlCmd.Dispose();
                if (sqlConn != null)
                {
                    sqlConn.Close();
                    sqlConn.Dispose();
                }
            }
            return s;
        }

        /// <summary>
        /// Deletes a Scene from the database
        /// </summary>
        /// <param name="sceneId">The ID of the scene to delete</param>
        /// <param name="languageId">The ID of the language to delete for (only used if deleteAllLanguages=false)</param>
        /// <param name="deleteAllLanguages">If true, all languages get deleted (languageId is ignored)</param>
        /// <param name="err">Output exception (if any)</param>
        /// <returns>Returns true if success, false if not</returns>
        public static bool Delete(int sceneId, int languageId, bool deleteAllLanguages, out Exception err)
        {
            SqlConnection sqlConn = ConnectionManager.SqlConnect();
            SqlCommand sqlCmd = new SqlCommand("SceneDelete", sqlConn);
            sqlCmd.CommandType = CommandType.StoredProcedure;
            if (deleteAllLanguages)
            {
                // A language Id of -1 tells SceneDelete to remove every language, so languageId is
                // ignored when deleteAllLanguages is true.
                languageId = -1;
            }

            sqlCmd.Parameters.Add("@id", SqlDbType.Int);
            sqlCmd.Parameters.Add("@languageId", SqlDbType.Int);
            sqlCmd.Parameters["@id"].Value = sceneId;
            sqlCmd.Parameters["@languageId"].Value = languageId;

            err = null;
            bool rtnVal = false;
            try
            {
                sqlCmd.ExecuteNonQuery();
                // Success means only that the procedure ran without an error, not that a row with
                // this Id existed.
                rtnVal = true;
            }
            catch (Exception ex)
            {
                err = ex;
                LogDAO.Write("PSceneDAO.Delete", "BLUE", ex, EventLogEntryType.Error, true);
            }
            finally
            {
                if (sqlCmd != null)
                    sqlCmd.Dispose();
                if (sqlConn != null)
                {
                    sqlConn.Close();
                    sqlConn.Dispose();
                }
            }
            return rtnVal;
        }
    }
}
