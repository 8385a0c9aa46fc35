using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using Newtonsoft.Json;
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using BLUE.Abstract.ChairSide;

namespace BLUE.DB.ChairSide
{
	public static class PCategoryDAO
	{
		/// <summary>
		/// Gets a categories presentations and each sub category and their presentations
		/// </summary>
		/// <param name="parentId">category to get everything below</param>
		/// <param name="languageId">language to use to retrieve anything that is translatable</param>
		/// <param name="includeEmpties">whether presentations without scenes are included</param>
		/// <param name="err">passed out of method keeping track of a worst case error</param>
		/// <returns></returns>
		public static List<PPresentation> GetAllPresentations(int parentId, int languageId, bool includeEmpties, out Exception err)
		{
			// Subcategories, presentations and content are all requested so that the scene lists
			// are filled in for the empties filter. Only the last error reported by the lookup
			// survives in err.
			PCategory baseCat = GetPCategoryByParentId(parentId, languageId, 0, true, true, true, out err);
			//
			List<PPresentation> presentations = new List<PPresentation>();
			//
			// probably the typical case.  No subcategories,
			// but this would still return the presentations in this category
			//
			if (baseCat.presentations != null)
			{
				foreach (PPresentation pp in baseCat.presentations)
				{
					// Presentations with a null or empty scene list are dropped unless
					// includeEmpties is set.
					if (includeEmpties || (pp.scenes != null && pp.scenes.Count > 0))
					{
						presentations.Add(pp);
					}
				}
			}
			//
			// the subcategories and their presentations
			//
			if (baseCat.subCats != null)
			{
				// Only three levels are collected: the base category, its children and its
				// grandchildren. Presentations deeper than that are fetched by the recursive
				// lookup but are not added here.
				for (int sub = 0; sub < baseCat.subCats.Count; sub++)
				{
					PCategory subCategory = baseCat.subCats[sub];
					if (subCategory.presentations != null)
					{
						foreach (PPresentation pp in subCategory.presentations)
						{
							if (includeEmpties || (pp.scenes != null && pp.scenes.Count > 0))
							{
								presentations.Add(pp);
							}
						}
					}
					//
					// this might need to be traversed recursively now that we have
					// goals of at most 3 levels
					//
					if (subCategory.subCats != null)
					{
						// Categories below this level are not walked.
						for (int subsub = 0; subsub < subCategory.subCats.Count; subsub++)
						{
							PCategory subSubCategory = subCategory.subCats[subsub];
							//
							// typical case.  the presentations in the sub category
							//
							if (subSubCategory.presentations != null)
							{
								foreach (PPresentation pp in subSubCategory.presentations)
								{
									if (includeEmpties || (pp.scenes != null && pp.scenes.Count > 0))
									{
										presentations.Add(pp);
									}
								}
							}
						}
					}
				}
			}
			return presentations;
		}



        // This is to query a value that is used over and over (that being "0" = 1) to improve performance.
        private static PCategory CachedBaseCat = null;
        private static int CachedBaseCatLang = 0;
        private static DateTime CachedBaseCatTime = DateTime.MinValue;

        public static PCategory GetPCategoryByParentId(int iParentId, int iLangId, int iOrgId, bool getSubCats, bool getPresentations, bool getContent, out Exception err)
        {
            err = null;
            bool CacheResult = false;

            // The cache is used only for category 1 with nothing below it requested, so the cached
            // object never carries subcategories, presentations or content. It is refreshed when
            // it is empty, the language changes, or a day has passed since it was stored.
            if (iParentId == 1 && !getSubCats && !getPresentations && !getContent) // hit the cache, only really trying to get the text for this one
            {
                if (CachedBaseCat == null || CachedBaseCatLang != iLangId || CachedBaseCatTime + TimeSpan.FromDays(1) < DateTime.Now)
                {
                    // Language and time are stamped before the fetch, so if the fetch fails or
                    // returns nothing, the old or null cached object stays marked as current for
                    // this language. Only the network-client branch writes CachedBaseCat, so on a
                    // standalone or server install this path queries every time.
                    CacheResult = true;
                    CachedBaseCatLang = iLangId;
                    CachedBaseCatTime = DateTime.Now;
                }
                else
                {
                    return CachedBaseCat;
                }
            }

            // The order here is the wire format read by the object[] overload and sent to the
            // server as JSON. Index 6 is the cache flag, and only the client branch reads it.
            object[] arg = { iParentId, iLangId, iOrgId, getSubCats, getPresentations, getContent, CacheResult };
            return GetPCategoryByParentId(arg, out err);
        }

        /// <summary>
        /// Gets the category below the given parent with its sub categories and presentations
        /// </summary>
        /// <param name="iArgs">parent id, language id, org id, get sub categories, get presentations, get content, cache result</param>
        /// <returns>the category</returns>
        public static PCategory GetPCategoryByParentId(object[] iArgs, out Exception err)
        {
            err = null;
            PCategory cat = new PCategory();

            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                // The flag is read before the array is serialized and replaced by the response,
                // because sargs is reused for the reply.
                bool CacheResult = Convert.ToBoolean(iArgs[6]);
                string sargs = JsonConvert.SerializeObject(iArgs);
                sargs = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("GetPCategoryByParentId"), sargs, MethodType.Post, out err, "");

                // When there is an error or an empty reply, an empty PCategory is returned rather
                // than null. Callers such as GetAllPresentations dereference the result without a
                // null check.
                if (err == null && !string.IsNullOrWhiteSpace(sargs))
                {
                    cat = JsonConvert.DeserializeObject<PCategory>(sargs);

                    if (CacheResult)
                    {
                        CachedBaseCat = cat; // Cache the result, even tho we are a client--we're doing it for everyone.
                    }
                }
            }
            else
            {
                int iParentId = Convert.ToInt32(iArgs[0]);
                int iLangId = Convert.ToInt32(iArgs[1]);
                int iOrgId = Convert.ToInt32(iArgs[2]);
                bool getSubCats = Convert.ToBoolean(iArgs[3]);
                bool getPresentations = Convert.ToBoolean(iArgs[4]);
                bool getContent = Convert.ToBoolean(iArgs[5]);

                // The returned PCategory has no Id or Title of its own, only the children of
                // iParentId and the presentations filed directly under it. Both calls share err,
                // so an error from the first is overwritten by the second.
                cat.subCats = GetChildrenOnly(iParentId, iLangId, iOrgId, getSubCats, getPresentations, getContent, out err);
                cat.presentations = PPresentationDAO.GetByCatId(iParentId, iOrgId, iLangId, getContent, getContent, out err);
            }

            return cat;
        }

		/// <summary>
		/// For when the server needs a copy of the presentations in the secondary location
		/// </summary>
		/// <param name="parentId">looks in this category for subcategories</param>
		/// <param name="languageId">the language to extract the data in</param>
		/// <param name="err">the SQL error that occurs should one occur prior to completion</param>
		/// <returns></returns>
		static List<PCategory> GetChildrenOnly(int parentId, int languageId, int iOrgId, bool getSubCats, bool getPresentations, bool getContent, out Exception err)
		{
			// Each recursion level opens its own connection while the parent reader is still open,
			// so a tree of depth n holds n connections at once.
			SqlConnection conn = ConnectionManager.SqlConnect();
			SqlCommand cmd = new SqlCommand("CategoryGet", conn);
			cmd.CommandType = CommandType.StoredProcedure;
			cmd.Parameters.Add("@languageId", SqlDbType.Int);
			cmd.Parameters.Add("@parentId", SqlDbType.Int);
			cmd.Parameters["@languageId"].Value = languageId;
			cmd.Parameters["@parentId"].Value = parentId;
			err = null;
			SqlDataReader sdr = null;
			List<PCategory> childCats = new List<PCategory>();
			try
			{
				sdr = cmd.ExecuteReader();
				// When there are no rows, an empty list is returned, and null only on an
				// exception.
				if (sdr.HasRows)
				{
					while (sdr.Read())
					{
						PCategory catForAdd = new PCategory();
						// These are direct casts, so a NULL or non-int id, parent_id or
						// isUserCreated throws, and the whole list at this level becomes null.
						catForAdd.Id = (int)sdr["id"];
						catForAdd.ParentId = (int)sdr["parent_id"];
						catForAdd.Title = (sdr["title"].GetType() == typeof(DBNull)) ? string.Empty : sdr["title"] as string;
						catForAdd.index = (sdr["hashIndex"].GetType() == typeof(DBNull)) ? string.Empty : sdr["hashIndex"] as string;
						catForAdd.isCustom = (bool)sdr["isUserCreated"];
						catForAdd.FileName = (sdr["filename"].GetType() == typeof(DBNull)) ? string.Empty : sdr["filename"] as string;
						if (getPresentations)
						{
							// err is overwritten by every nested call, so an earlier failure can
							// be masked by a later success.
							catForAdd.presentations = PPresentationDAO.GetByCatId(catForAdd.Id, iOrgId, languageId, getContent, getContent, out err);
						}
						if (getSubCats)
						{
							// Recursion stops only when a level returns no rows. A cycle in
							// parent_id would recurse until the stack overflows.
							catForAdd.subCats = GetChildrenOnly(catForAdd.Id, languageId, iOrgId, getSubCats, getPresentations, getContent, out err);
						}
						childCats.Add(catForAdd);
					}
				}
			}
			catch (Exception z)
			{
				err = z;
				LogDAO.Write("PCategoryDAO.GetChildrenOnly", "BLUE", z, EventLogEntryType.Error);
				// A failure anywhere in the loop discards the children already read at this level.
				childCats = null;
			}
			finally
			{
				// The reader is closed before the connection because the connection cannot be
				// released while it is open.
				if (sdr != null)
				{
					sdr.Close();
					sdr.Dispose();
				}
				if (cmd != null)
				{
					cmd.Dispose();
				}
				if (conn != null)
				{
					conn.Close();
					conn.Dispose();
				}
			}
			return childCats;
		}
		/// <summary>
		/// Gets the data for a specific category
		/// </summary>
		/// <param name="categoryId">the id of the category to get</param>
		/// <param name="languageId">the language to get the data in</param>
		/// <param name="err">SQL error</param>
		/// <returns>retrieved category.  an empty category if SQL returns no records, null on error</returns>
		public static PCategory GetById(int categoryId, int languageId, out Exception err)
		{
			SqlConnection conn = ConnectionManager.SqlConnect();
			SqlCommand cmd = new SqlCommand("CategoryGetById", conn);
			cmd.CommandType = CommandType.StoredProcedure;
			cmd.Parameters.Add("@categoryId", SqlDbType.Int);
			cmd.Parameters.Add("@languageId", SqlDbType.Int);
			cmd.Parameters["@categoryId"].Value = categoryId;
			cmd.Parameters["@languageId"].Value = languageId;
			err = null;
			SqlDataReader sdr = null;
			PCategory catForReturn = new PCategory();
			try
			{
				sdr = cmd.ExecuteReader();
				// If several rows come back, the last one wins. With no rows, the caller gets a
				// category with default fields, not null.
				if (sdr.HasRows)
				{
					while (sdr.Read())
					{
						// Convert is used here, unlike in GetChildrenOnly, so numeric types other
						// than int are accepted. A NULL still throws.
						catForReturn.Id = Convert.ToInt32(sdr["id"]);
						catForReturn.ParentId = Convert.ToInt32(sdr["parent_id"]);
						catForReturn.Title = (sdr["title"].GetType() == typeof(DBNull)) ? string.Empty : sdr["title"] as string;
						catForReturn.index = (sdr["hashIndex"].GetType() == typeof(DBNull)) ? string.Empty : sdr["hashIndex"] as string;
						catForReturn.isCustom = Convert.ToBoolean(sdr["isUserCreated"]);
						catForReturn.FileName = (sdr["filename"].GetType() == typeof(DBNull)) ? string.Empty : sdr["filename"] as string;
					}
				}
			}
			catch (Exception z)
			{
				err = z;
				LogDAO.Write("PCategoryDAO.GetById", "BLUE", z, EventLogEntryType.Error);
				catForReturn = null;
			}
			finally
			{
				if (sdr != null)
				{
					sdr.Close();
					sdr.Dispose();
				}
				if (cmd != null)
				{
					cmd.Dispose();
				}
				if (conn != null)
				{
					conn.Close();
					conn.Dispose();
				}
			}
			return catForReturn;
		}
		/// <summary>
		/// Inserts the category to the DB.  a unique id is added and sent back to the calling function
		/// </summary>
		/// <param name="c">the c representing the category to create</param>
		/// <param name="err">SQL error</param>
		/// <returns>the category with the id the DB gave it, null on error</returns>
		public static PCategory Insert(PCategory c, int languageId, out Exception err)
		{
			SqlConnection conn = ConnectionManager.SqlConnect();
			SqlCommand cmd = new SqlCommand("CategoryInsert", conn);
			cmd.CommandType = CommandType.StoredProcedure;
			cmd.Parameters.Add("@parentId", SqlDbType.Int);
			cmd.Parameters.Add("@title", SqlDbType.NVarChar);
			cmd.Parameters.Add("@index", SqlDbType.NVarChar);
			cmd.Parameters.Add("@languageId", SqlDbType.Int);
			cmd.Parameters["@parentId"].Value = c.ParentId;
			cmd.Parameters["@title"].Value = c.Title;
			cmd.Parameters["@index"].Value = c.index;
			cmd.Parameters["@languageId"].Value = languageId;
			// The output value starts at -1, but the cast after execution assumes the procedure
			// assigned an int. If it is left as DBNull, the cast throws and the method returns
			// null.
			cmd.Parameters.Add("@oItemId", SqlDbType.Int);
			cmd.Parameters["@oItemId"].Direction = ParameterDirection.Output;
			cmd.Parameters["@oItemId"].Value = -1;
			err = null;
			try
			{
				cmd.ExecuteNonQuery();
				// The same instance passed in is updated and returned. On error the caller
				// receives null, but its own reference keeps the unchanged Id.
				c.Id = (int)cmd.Parameters["@oItemId"].Value;
			}
			catch (Exception z)
			{
				err = z;
				LogDAO.Write("PCategoryDAO.Insert", "BLUE", z, EventLogEntryType.Error);
				c = null;
			}
			finally
			{
				if (cmd != null)
				{
					cmd.Dispose();
				}
				if (conn != null)
				{
					conn.Close();
					conn.Dispose();
				}
			}
			return c;
		}
		/// <summary>
		/// Inserts a series category to the DB
		/// </summary>
		/// <param name="c"></param>
		/// <param name="err"></param>
		/// <returns></returns>
		public static PCategory InsertSeriesCategory(PCategory c, int languageId, out Exception err)
		{
			SqlConnection conn = ConnectionManager.SqlConnect();
			SqlCommand cmd = new SqlCommand("SeriesCategoryInsert", conn);
			cmd.CommandType = CommandType.StoredProcedure;
			cmd.Parameters.Add("@parentId", SqlDbType.Int);
			cmd.Parameters.Add("@title", SqlDbType.NVarChar);
			cmd.Parameters.Add("@index", SqlDbType.NVarChar);
			cmd.Parameters.Add("@languageId", SqlDbType.Int);
			cmd.Parameters["@parentId"].Value = c.ParentId;
			cmd.Parameters["@title"].Value = c.Title;
			cmd.Parameters["@index"].Value = c.index;
			cmd.Parameters["@languageId"].Value = languageId;
			cmd.Parameters.Add("@oItemId", SqlDbType.Int);
			cmd.Parameters["@oItemId"].Direction = ParameterDirection.Output;
			// This follows the same contract as Insert, using the series procedure.
			cmd.Parameters["@oItemId"].Value = -1;
			err = null;
			try
			{
				cmd.ExecuteNonQuery();
				c.Id = (int)cmd.Parameters["@oItemId"].Value;
			}
			catch (Exception z)
			{
				err = z;
				LogDAO.Write("PCategoryDAO.InsertSeriesCategory", "BLUE", z, EventLogEntryType.Error);
				c = null;
			}
			finally
			{
				if (cmd != null)
				{
					cmd.Dispose();
				}
				if (conn != null)
				{
					conn.Close();
					conn.Dispose();
				}
			}
			return c;
		}
		/// <summary>
		/// Updates this category in the database
		/// </summary>
		/// <param name="c"></param>
		/// <param name="err"></param>
		/// <returns></returns>
		public static PCategory Update(PCategory c, int languageId, out Exception err)
		{
			SqlConnection conn = ConnectionManager.SqlConnect();
			SqlCommand cmd = new SqlCommand("CategoryUpdate", conn);
			cmd.CommandType = CommandType.StoredProcedure;
			cmd.Parameters.Add("@id", SqlDbType.Int);
			cmd.Parameters.Add("@parentId", SqlDbType.Int);
			cmd.Parameters.Add("@title", SqlDbType.NVarChar);
			cmd.Parameters.Add("@index", SqlDbType.NVarChar);
			cmd.Parameters.Add("@languageId", SqlDbType.Int);
			cmd.Parameters["@id"].Value = c.Id;
			cmd.Parameters["@parentId"].Value = c.ParentId;
			cmd.Parameters["@title"].Value = c.Title;
			cmd.Parameters["@index"].Value = c.index;
			cmd.Parameters["@languageId"].Value = languageId;
			// The number of affected rows is not checked, so updating an unknown id still returns
			// c with err null.
			err = null;
			try
			{
				cmd.ExecuteNonQuery();
			}
			catch (Exception z)
			{
				err = z;
				LogDAO.Write("PCategoryDAO.Update", "BLUE", z, EventLogEntryType.Error);
				// Null is returned only when an exception occurs. The caller's object is left
				// untouched.
				c = null;
			}
			finally
			{
				if (cmd != null)
				{
					cmd.Dispose();
				}
				if (conn != null)
				{
					conn.Close();
					conn.Dispose();
				}
			}
			return c;
		}
	}
}
