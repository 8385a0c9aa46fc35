/*
 * Reads and writes media items in SQL Server, mostly through stored procedures and once through an
 * inline query. Each method opens its own connection from ConnectionManager, binds parameters,
 * runs one command inside try, and closes the reader, command and connection in finally.
 * Exceptions raised while the command runs are not rethrown: they are logged through LogDAO and
 * handed back through the out parameter err, which is null after a run that did not fail. On
 * failure the list readers return null, GetById returns a default MediaItem, GetMovieCode returns
 * an empty string, and the writers return false or the item as passed in. GetResourcesList is
 * built on GetAll; no state is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Drawing;
using BLUE.Abstract;
using BLUE.Abstract.Generic;
using BLUE.Global.DAO;

namespace BLUE.DB.ChairSide
{
    /// <summary>
    /// Holds no fields, so calls share nothing and need no set-up or order; each method owns and
    /// disposes the connection it opens.
    /// </summary>
    public static class MediaItemDAO
    {
        /// <summary>
        /// Loads every media item of one scene in one language from MediaItemGet, one MediaItem per
        /// row in reader order. No rows gives an empty list, not null, so null means the query
        /// failed and err says why.
        /// </summary>
        public static List<MediaItem> Get(int sceneId, int languageId, out Exception err)
        {
            SqlConnection dbConn = ConnectionManager.SqlConnect();
            SqlCommand dbQuery = new SqlCommand("MediaItemGet", dbConn);
            dbQuery.CommandType = CommandType.StoredProcedure;

            dbQuery.Parameters.Add("@languageId", SqlDbType.Int);
            dbQuery.Parameters.Add("@sceneId", SqlDbType.Int);

            dbQuery.Parameters["@languageId"].Value = languageId;
            dbQuery.Parameters["@sceneId"].Value = sceneId;

            err = null;

            SqlDataReader dr = null;

            List<MediaItem> mediaItems = new List<MediaItem>();

            try
            {
                dr = dbQuery.ExecuteReader();
		        if (dr.HasRows)
		        {
		            while (dr.Read())
		            {
                        MediaItem item = new MediaItem(dr);

                        // For language id 3 only, an item stored as TopLeft is handed back as
                        // TopRight; other alignments and other languages pass through as read.
                        // Only the returned object changes, since this method writes nothing back.
                        if (item.textAlign == ContentAlignment.TopLeft && languageId == 3)
                        {
                            item.textAlign = ContentAlignment.TopRight;
                        }
                        mediaItems.Add(item);
		            }//end of while
		        }//end of if rows exist
            }
	        catch (Exception ex)
	        {
	          err = ex;
              LogDAO.Write("MediaItemDAO.Get", "BLUE", ex, EventLogEntryType.Error, true);
              // Items read before the failure are dropped, so a caller never mistakes a partial
              // set for the full scene.
              mediaItems = null;
	        }
	        finally 
	        {
	            // The reader is closed first because it holds the connection open while it exists;
	            // the command and then the connection follow.
	            if (dr != null)
    	        {
		            dr.Close();
		            dr.Dispose();
	            }
                if (dbQuery != null)
                {
                    dbQuery.Dispose();
                }
                if (dbConn != null)
                {
                    dbConn.Close();
                    dbConn.Dispose();
                }
	        }

	
            return mediaItems;
        }

        /// <summary>
        /// Returns the value3 text of the LanguageLUT row whose value1 matches the number's decimal
        /// text, limited to tLanguageLUT_id 4 and tLanguage_id 1. Example: 12 is sent as "12". The
        /// result is an empty string when no row matches or the query fails, so only err tells
        /// those cases apart.
        /// </summary>
        public static string GetMovieCode(int iMovieName, out Exception err)
        {
            SqlConnection dbConn = ConnectionManager.SqlConnect();
            SqlCommand dbQuery = new SqlCommand("SELECT value3 FROM LanguageLUT WHERE (value1 = @value1) AND (tLanguageLUT_id = 4) AND (tLanguage_id = 1)", dbConn);
            dbQuery.CommandType = CommandType.Text;

            dbQuery.Parameters.Add("@value1", SqlDbType.NVarChar);
            // The parameter is declared NVarChar, so the integer is bound as its text, and leading
            // zeros or other spellings in value1 will not match.
            dbQuery.Parameters["@value1"].Value = iMovieName.ToString();
            
            err = null;

            SqlDataReader dr = null;

            String strRetVal = "";

            try
            {
                dr = dbQuery.ExecuteReader();
                if (dr.HasRows)
                {
                    // Only the first matching row is read; any further rows are ignored.
                    dr.Read();
                    // A database NULL in value3 becomes an empty string here, because DBNull
                    // converts to String.Empty.
                    strRetVal = dr["value3"].ToString();
                }//end of if rows exist
            }
            catch (Exception ex)
            {
                err = ex;
                LogDAO.Write("MediaItemDAO.GetMovieCode", "BLUE", ex, EventLogEntryType.Error, true);
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                    dr.Dispose();
                }
                if (dbQuery != null)
                {
                    dbQuery.Dispose();
                }
                if (dbConn != null)
                {
                    dbConn.Close();
                    dbConn.Dispose();
                }
            }


            return strRetVal;
        }
        
        /// <summary>
        /// Loads one media item by id in one language from MediaItemGetById. It never returns null:
        /// when no row matches or the query fails, the caller gets the MediaItem built by the
        /// parameterless constructor, and only err separates failure from not found.
        /// </summary>
        public static MediaItem GetById(int id, int languageId, out Exception err)
        {
            SqlConnection dbConn = ConnectionManager.SqlConnect();
            SqlCommand dbQuery = new SqlCommand("MediaItemGetById", dbConn);
            dbQuery.CommandType = CommandType.StoredProcedure;

            dbQuery.Parameters.Add("@id", SqlDbType.Int);
            dbQuery.Parameters.Add("@languageId", SqlDbType.Int);

            dbQuery.Parameters["@id"].Value = id;
            dbQuery.Parameters["@languageId"].Value = languageId;

            err = null;

            SqlDataReader dr = null;

            MediaItem mediaItem = new MediaItem();

            try
            {
                dr = dbQuery.ExecuteReader();
                if (dr.HasRows)
                {
                    // Only the first row is used if the procedure returns more than one.
                    dr.Read();

                    mediaItem = new MediaItem(dr);

                }//end of if rows exist
            }
            catch (Exception ex)
            {
                err = ex;
                LogDAO.Write("MediaItemDAO.GetById", "BLUE", ex, EventLogEntryType.Error, true);
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                    dr.Dispose();
                }
                if (dbQuery != null)
                {
                    dbQuery.Dispose();
                }
                if (dbConn != null)
                {
                    dbConn.Close();
                    dbConn.Dispose();
                }
            }


            return mediaItem;
        }

        /// <summary>
        /// Collects the value field of every image item and then every movie item for language id
        /// 1, images first. A query that fails returns null and is skipped, adding nothing to the
        /// list.
        /// </summary>
        public static List<string> GetResourcesList(out Exception err)
        {
            List<MediaItem> lstImages = GetAll(MediaItemType.Image, 1, out err);
            // This second call assigns err again, so after the method ends err reflects the movie
            // query alone.
            List<MediaItem> lstMovies = GetAll(MediaItemType.Movie, 1, out err);

            List<string> lstresults = new List<string>();

            if (lstImages != null)
            {
                foreach (MediaItem mitem in lstImages)
                {
                    lstresults.Add(mitem.value);
                }
            }

            if (lstMovies != null)
            {
                foreach (MediaItem mitem in lstMovies)
                {
                    lstresults.Add(mitem.value);
                }
            }

            return lstresults;
        }


        /// <summary>
        /// Loads all media items of one type in one language from MediaItemGetAll, with the same
        /// empty-list and null-on-failure rules as Get but without any alignment change.
        /// </summary>
        public static List<MediaItem> GetAll(MediaItemType type, int languageId, out Exception err)
        {
            SqlConnection dbConn = ConnectionManager.SqlConnect();
            SqlCommand dbQuery = new SqlCommand("MediaItemGetAll", dbConn);
            dbQuery.CommandType = CommandType.StoredProcedure;

            dbQuery.Parameters.Add("@languageId", SqlDbType.Int);
            dbQuery.Parameters.Add("@mType", SqlDbType.TinyInt);

            dbQuery.Parameters["@languageId"].Value = languageId;
            // The enum goes into a TinyInt parameter, so its numeric value must lie in 0 to 255.
            dbQuery.Parameters["@mType"].Value = (short)type;


            err = null;

            SqlDataReader dr = null;

            List<MediaItem> mediaItems = new List<MediaItem>();

            try
            {
                dr = dbQuery.ExecuteReader();
                if (dr.HasRows)
                {
                    while (dr.Read())
                    {
                        mediaItems.Add(new MediaItem(dr));
                    }//end of while
                }//end of if rows exist
            }
            catch (Exception ex)
            {
                err = ex;
                LogDAO.Write("MediaItemDAO.GetAll", "BLUE", ex, EventLogEntryType.Error, true);
                mediaItems = null;
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                    dr.Dispose();
                }
                if (dbQuery != null)
                {
                    dbQuery.Dispose();
                }
                if (dbConn != null)
                {
                    dbConn.Close();
                    dbConn.Dispose();
                }
            }


            return mediaItems;
        }

        /// <summary>
        /// Adds a media item through MediaItemInsert, taking the scene and language from the
        /// arguments rather than from the item. On success the new id is written into the passed
        /// item, which is also returned, so the caller's reference and the result are the same
        /// object.
        /// </summary>
        public static MediaItem Insert(MediaItem iMediaItem, int sceneId, int languageId, out Exception err)
        {
            SqlConnection dbConn = ConnectionManager.SqlConnect();
            SqlCommand dbQuery = new SqlCommand("MediaItemInsert", dbConn);
            dbQuery.CommandType = CommandType.StoredProcedure;

            dbQuery.Parameters.Add("@sceneId", SqlDbType.Int);
            dbQuery.Parameters.Add("@mediaType", SqlDbType.TinyInt);
            dbQuery.Parameters.Add("@depth", SqlDbType.TinyInt);
            dbQuery.Parameters.Add("@languageId", SqlDbType.Int);
            dbQuery.Parameters.Add("@visData", SqlDbType.NVarChar);
            dbQuery.Parameters.Add("@value", SqlDbType.NVarChar);
            dbQuery.Parameters.Add("@value2", SqlDbType.NVarChar);
            dbQuery.Parameters.Add("@timeRev", SqlDbType.DateTime);

            dbQuery.Parameters["@sceneId"].Value = sceneId;
            dbQuery.Parameters["@mediaType"].Value = (short)iMediaItem.Type;
            dbQuery.Parameters["@depth"].Value = iMediaItem.depth;
            dbQuery.Parameters["@languageId"].Value = languageId;
            dbQuery.Parameters["@visData"].Value = iMediaItem.VisualData;
            dbQuery.Parameters["@value"].Value = iMediaItem.value;
            dbQuery.Parameters["@value2"].Value = iMediaItem.value2;

            // NULL is sent as the revision time when lastModified was never set, left at
            // DateTime.MinValue, or when updateLastModified is true; otherwise the item's own time
            // is sent as it stands.
            if (iMediaItem.lastModified == DateTime.MinValue || iMediaItem.updateLastModified == true)
            {
                dbQuery.Parameters["@timeRev"].Value = DBNull.Value;
            }
            else
            {
                dbQuery.Parameters["@timeRev"].Value = iMediaItem.lastModified;
            }

            // The procedure reports the new row's id through this output parameter, which is read
            // back only after the command has run.
            dbQuery.Parameters.Add("@oItemId", SqlDbType.Int);
            dbQuery.Parameters["@oItemId"].Direction = ParameterDirection.Output;
            dbQuery.Parameters["@oItemId"].Value = -1;

            err = null;

            try
            {
                dbQuery.ExecuteNonQuery();
                // If execution or the int cast fails, the catch is reached before this assignment,
                // so Id keeps whatever value it had before the call.
                iMediaItem.Id = (int)dbQuery.Parameters["@oItemId"].Value;
            }
            catch (Exception ex)
            {
                err = ex;
                LogDAO.Write("MediaItemDAO.Insert", "BLUE", ex, EventLogEntryType.Error, true);
            }
            finally
            {
                if (dbQuery != null)
                {
                    dbQuery.Dispose();
                }
                if (dbConn != null)
                {
                    dbConn.Close();
                    dbConn.Dispose();
                }
            }


            return iMediaItem;
        }

        /// <summary>
        /// Writes every stored field of an item through MediaItemUpdate, taking the scene from
        /// m.SceneId and the language from the argument. The item is returned as passed, with
        /// nothing read back, so success shows only in err being null.
        /// </summary>
        public static MediaItem Update(MediaItem m, int languageId, out Exception err)
        {
            SqlConnection dbConn = ConnectionManager.SqlConnect();
            SqlCommand dbQuery = new SqlCommand("MediaItemUpdate", dbConn);
            dbQuery.CommandType = CommandType.StoredProcedure;

            dbQuery.Parameters.Add("@id", SqlDbType.Int);
            dbQuery.Parameters.Add("@sceneId", SqlDbType.Int);
            dbQuery.Parameters.Add("@depth", SqlDbType.TinyInt);
            dbQuery.Parameters.Add("@mediaType", SqlDbType.TinyInt);
            dbQuery.Parameters.Add("@visData", SqlDbType.NVarChar);
            dbQuery.Parameters.Add("@value", SqlDbType.NVarChar);
            dbQuery.Parameters.Add("@value2", SqlDbType.NVarChar);
            dbQuery.Parameters.Add("@timeRev", SqlDbType.DateTime);
            dbQuery.Parameters.Add("@languageId", SqlDbType.Int);

            dbQuery.Parameters["@id"].Value = m.Id;
            dbQuery.Parameters["@sceneId"].Value = m.SceneId;
            dbQuery.Parameters["@depth"].Value = m.depth;
            dbQuery.Parameters["@mediaType"].Value = (short)m.Type;
            dbQuery.Parameters["@visData"].Value = m.VisualData;
            dbQuery.Parameters["@value"].Value = m.value;
            dbQuery.Parameters["@value2"].Value = m.value2;

            // Same revision-time rule as Insert: NULL for an unset time or when updateLastModified
            // is true, otherwise the item's lastModified.
            if (m.lastModified == DateTime.MinValue || m.updateLastModified == true)
            {
                dbQuery.Parameters["@timeRev"].Value = DBNull.Value;
            }
            else
            {
                dbQuery.Parameters["@timeRev"].Value = m.lastModified;
            }

            dbQuery.Parameters["@languageId"].Value = languageId;

            err = null;

            try
            {
                dbQuery.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                err = ex;
                LogDAO.Write("MediaItemDAO.Update", "BLUE", ex, EventLogEntryType.Error, true);
            }
            finally
            {
                if (dbQuery != null)
                {
                    dbQuery.Dispose();
                }
                if (dbConn != null)
                {
                    dbConn.Close();
                    dbConn.Dispose();
                }
            }


            return m;
        }

        /// <summary>
        /// Deletes one media item through MediaItemDelete. When deleteAllLanguages is true, -1 is
        /// bound in place of languageId before parameters are added, so whatever was passed is
        /// ignored. True means only that the command ran without an exception; the number of rows
        /// affected is not checked, so a missing id still returns true.
        /// </summary>
        public static bool Delete(int mediaItemId, int languageId, bool deleteAllLanguages, out Exception err)
        {
            SqlConnection dbConn = ConnectionManager.SqlConnect();
            SqlCommand dbQuery = new SqlCommand("MediaItemDelete", dbConn);
            dbQuery.CommandType = CommandType.StoredProcedure;

            if (deleteAllLanguages)
            {
                languageId = -1;
            }

            dbQuery.Parameters.Add("@id", SqlDbType.Int);
            dbQuery.Parameters.Add("@languageId", SqlDbType.Int);

            dbQuery.Parameters["@id"].Value = mediaItemId;
            dbQuery.Parameters["@languageId"].Value = languageId;

            err = null;

            bool retVal = false;

            try
            {
                dbQuery.ExecuteNonQuery();
                // Reached only when ExecuteNonQuery returns normally; any exception leaves retVal
                // false.
                retVal = true;
            }
            catch (Exception ex)
            {
                err = ex;
                LogDAO.Write("MediaItemDAO.Delete", "BLUE", ex, EventLogEntryType.Error, true);
            }
            finally
            {
                if (dbQuery != null)
                {
                    dbQuery.Dispose();
                }
                if (dbConn != null)
                {
                    dbConn.Close();
                    dbConn.Dispose();
                }
            }

            return retVal;
        }
        
        /// <summary>
        /// Deletes the media items of one scene through MediaItemDeleteBySceneId for the given
        /// language, with no all-languages switch. As in Delete, true means no exception, not that
        /// any row was removed.
        /// </summary>
        public static bool DeleteBySceneId(int sceneId, int languageId, out Exception err)
        {
            SqlConnection dbConn = ConnectionManager.SqlConnect();
            SqlCommand dbQuery = new SqlCommand("MediaItemDeleteBySceneId", dbConn);
            dbQuery.CommandType = CommandType.StoredProcedure;

            dbQuery.Parameters.Add("@sceneId", SqlDbType.Int);
            dbQuery.Parameters.Add("@languageId", SqlDbType.Int);

            dbQuery.Parameters["@sceneId"].Value = sceneId;
            dbQuery.Parameters["@languageId"].Value = languageId;

            err = null;

            bool retVal = false;

            try
            {
                dbQuery.ExecuteNonQuery();
                retVal = true;
            }
            catch (Exception ex)
            {
                err = ex;
                LogDAO.Write("MediaItemDAO.DeleteBySceneId", "BLUE", ex, EventLogEntryType.Error, true);
            }
            finally
            {
                if (dbQuery != null)
                {
                    dbQuery.Dispose();
                }
                if (dbConn != null)
                {
                    dbConn.Close();
                    dbConn.Dispose();
                }
            }

            return retVal;
        }

        /// <summary>
        /// Loads media items for a presentation from MediaItemGetByPresId as MediaItemBi objects,
        /// one per row. The empty-list and null-on-failure rules match Get, with no alignment
        /// change.
        /// </summary>
        public static List<MediaItemBi> GetByPresId(int presId, int languageId, out Exception err)
        {
            SqlConnection dbConn = ConnectionManager.SqlConnect();
            SqlCommand dbQuery = new SqlCommand("MediaItemGetByPresId", dbConn);
            dbQuery.CommandType = CommandType.StoredProcedure;

            dbQuery.Parameters.Add("@languageId", SqlDbType.Int);
            dbQuery.Parameters.Add("@presId", SqlDbType.Int);

            dbQuery.Parameters["@languageId"].Value = languageId;
            dbQuery.Parameters["@presId"].Value = presId;

            err = null;

            SqlDataReader dr = null;

            List<MediaItemBi> mediaItems = new List<MediaItemBi>();

            try
            {
                dr = dbQuery.ExecuteReader();
                if (dr.HasRows)
                {
                    while (dr.Read())
                    {
                        mediaItems.Add(new MediaItemBi(dr));
                    }//end of while
                }//end of if rows exist
            }
            catch (Exception ex)
            {
                err = ex;
                LogDAO.Write("MediaItemDAO.GetByPresId", "BLUE", ex, EventLogEntryType.Error, true);
                mediaItems = null;
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                    dr.Dispose();
                }
                if (dbQuery != null)
                {
                    dbQuery.Dispose();
                }
                if (dbConn != null)
                {
                    dbConn.Close();
                    dbConn.Dispose();
                }
            }


            return mediaItems;
        }

        /// <summary>
        /// Changes only the value text of one item in one language through MediaItemUpdateValue,
        /// leaving its other fields as stored. It returns true when the command completes, whether
        /// or not a row matched the id.
        /// </summary>
        public static bool UpdateText(int id, int languageId, string mediaItemText, out Exception err)
        {
            SqlConnection dbConn = ConnectionManager.SqlConnect();
            SqlCommand dbQuery = new SqlCommand("MediaItemUpdateValue", dbConn);
            dbQuery.CommandType = CommandType.StoredProcedure;

            dbQuery.Parameters.Add("@id", SqlDbType.Int);
            // No size is given for this NVarChar parameter, so its size is taken from the length
            // of the string bound to it.
            dbQuery.Parameters.Add("@value", SqlDbType.NVarChar);
            dbQuery.Parameters.Add("@languageId", SqlDbType.Int);

            dbQuery.Parameters["@id"].Value = id;
            dbQuery.Parameters["@value"].Value = mediaItemText;
            dbQuery.Parameters["@languageId"].Value = languageId;

            err = null;

            bool retVal = false;

            try
            {
                dbQuery.ExecuteNonQuery();
                retVal = true;
            }
            catch (Exception ex)
            {
                err = ex;
                LogDAO.Write("MediaItemDAO.UpdateText", "BLUE", ex, EventLogEntryType.Error, true);
            }
            finally
            {
                if (dbQuery != null)
                {
                    dbQuery.Dispose();
                }
                if (dbConn != null)
                {
                    dbConn.Close();
                    dbConn.Dispose();
                }
            }


            return retVal;
        }
    }
}
