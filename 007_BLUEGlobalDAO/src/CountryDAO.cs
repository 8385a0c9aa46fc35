/*
 * Saves and loads countries and their provinces against SQL Server, handing back results and
 * errors through return values and out Exception parameters rather than throwing. The save methods
 * run stored procedures only on a standalone install or on the server; on a network client they do
 * nothing and return their input. On a network client, CountryGet and ProvinceGetByCountryId
 * instead send their arguments to the web API as JSON, while CountryGetById and CountryGetByName
 * always query the database for country rows. CountrySave drives ProvinceSave, and the readers
 * drive ProvinceGetByCountryId, with each call opening and closing its own connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using BLUE.Global.Abstract;
using BLUE.Global.DAO;

namespace BLUE.Global.DAO
{
	public class CountryDAO
	{
		/// <summary>
		/// Runs the CountrySave procedure with Id as an in/out parameter and takes back the Id it
		/// returns. It then stamps that Id on every province before saving it, so provinces are
		/// written after their country and point at its final Id.
		/// </summary>
		public static Country CountrySave(Country iCountry, out Exception err)
		{
			err = null;
			// On a network client nothing is saved: err stays null and the country comes back
			// unchanged.
			if (!AppSettings.IsNetwork || AppSettings.IsServer)
			{
				SqlConnection conn = ConnectionManager.SqlConnect();
				SqlCommand cmd = new SqlCommand("CountrySave", conn);

				cmd.CommandType = CommandType.StoredProcedure;
				cmd.Parameters.Add("@name", SqlDbType.NVarChar);
				cmd.Parameters.Add("@code", SqlDbType.NVarChar);
				cmd.Parameters["@name"].Value = iCountry.Name;
				cmd.Parameters["@code"].Value = iCountry.Code;
				cmd.Parameters.Add("@id", SqlDbType.Int);
				cmd.Parameters["@id"].Direction = ParameterDirection.InputOutput;
				cmd.Parameters["@id"].Value = iCountry.Id;

				try
				{
					cmd.ExecuteNonQuery();
					// Convert.ToInt32 throws if the procedure leaves @id as DBNull. The catch then
					// reports it in err, and Id keeps its old value.
					iCountry.Id = System.Convert.ToInt32(cmd.Parameters["@id"].Value);
                    
                    // A null Provinces list throws here and lands in err, after the country row
                    // itself has already been saved.
                    for (int i = 0; i < iCountry.Provinces.Count; i++)
                    {
                        iCountry.Provinces[i].CountryId = iCountry.Id;
                        // The first province error is kept in err; later provinces are still
                        // saved.
                        Exception provinceErr;
                        // ProvinceSave opens its own connection while this one is still open. Each
                        // province is therefore saved by a separate call, and one failing does not
                        // undo the country or the other provinces already written.
                        iCountry.Provinces[i] = ProvinceSave(iCountry.Provinces[i],out provinceErr);
                        if (err == null) err = provinceErr;
                    }
				}
				catch (Exception ex)
				{
					err = ex;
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
			}

			return iCountry;
		}

		/// <summary>
		/// Returns a blank Country rather than null when no row has the Id, with err left null.
		/// Callers must check the returned fields to detect a miss.
		/// </summary>
		public static Country CountryGetById(int iCountryId, out Exception err)
		{
			err = null;
			Country result = new Country();
			SqlConnection conn = ConnectionManager.SqlConnect();
			SqlCommand cmd = new SqlCommand("SELECT * FROM Countries WHERE id = " + iCountryId.ToString(), conn);
			cmd.CommandType = CommandType.Text;
			SqlDataReader reader = null;

			try
			{
				reader = cmd.ExecuteReader();

				if (reader.HasRows)
				{
					// Only the first row is read; any further rows are ignored.
					reader.Read();
					result = new Country(reader);
					// The province lookup may go to the web API on a network client, and its error
					// becomes this method's err.
					result.Provinces = ProvinceGetByCountryId(result.Id, out err);
				}
			}
			catch (Exception ex)
			{
				err = ex;
			}
			finally
			{
				if (reader != null)
				{
					reader.Close();
					reader.Dispose();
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

			return result;
		}

		/// <summary>
		/// Matches names that contain iCountryName anywhere. A null name is sent as an empty
		/// string, making the pattern '%%', which matches every row with a non-null name.
		/// </summary>
		public static List<Country> CountryGetByName(string iCountryName, bool igetProvince, out Exception err)
		{
			err = null;
			List<Country> result = new List<Country>();
			Country country = new Country();
			SqlConnection conn = ConnectionManager.SqlConnect();
			SqlCommand cmd = new SqlCommand("SELECT * FROM Countries WHERE name Like '%' + @name + '%' ORDER BY id", conn);
			cmd.CommandType = CommandType.Text;
			cmd.Parameters.Add("@name", SqlDbType.NVarChar);
			cmd.Parameters["@name"].Value = (object)iCountryName ?? string.Empty;
			SqlDataReader reader = null;


			try
			{
				reader = cmd.ExecuteReader();

				if (reader.HasRows)
				{
					while (reader.Read())
					{
						country = new Country(reader);
                        // err is overwritten by each province lookup, so after the loop it
                        // reflects only the last country's lookup.
                        if (igetProvince)
                        {
                            country.Provinces = ProvinceGetByCountryId(country.Id, out err);
                        }
                        result.Add(country);
					}
				}
			}
			catch (Exception ex)
			{
				err = ex;
			}
			finally
			{
				if (reader != null)
				{
					reader.Close();
					reader.Dispose();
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

			return result;
		}

        /// <summary>
        /// Wraps the flag in an object array so the same argument list can either be sent as JSON
        /// to the web API or read locally.
        /// </summary>
        public static List<Country> CountryGet(bool iGetProvince, out Exception iErr)
        {
            return CountryGet(new object[] { iGetProvince }, out iErr);
        }

        public static List<Country> CountryGet(object[] iArgs, out Exception iErr)
		{
            iErr = null;
			List<Country> lResult = new List<Country>();

			// On a network client, the arguments, e.g. [true], are serialized and sent as a GET
			// request under this method's caller name. An error or blank reply leaves the list
			// empty.
			if (AppSettings.IsNetwork && !AppSettings.IsServer)
			{
                string JsonObject = Newtonsoft.Json.JsonConvert.SerializeObject(iArgs);
                JsonObject = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("CountryGet"), JsonObject, MethodType.GET, out iErr);
                if (iErr == null && !string.IsNullOrWhiteSpace(JsonObject))
                {
                        lResult = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Country>>(JsonObject);
                }
			}
			else
			{
                // iArgs[0] holds the provinces flag. Convert accepts a bool or a convertible value
                // such as the string "true".
                bool iGetProvince = Convert.ToBoolean(iArgs[0]);

                SqlConnection conn = ConnectionManager.SqlConnect();
				SqlCommand cmd = new SqlCommand("SELECT * FROM Countries ORDER BY id", conn);
				cmd.CommandType = CommandType.Text;
				SqlDataReader reader = null;

				try
				{
					reader = cmd.ExecuteReader();
					if (reader.HasRows)
					{
						while (reader.Read())
						{
							Country country = new Country(reader);
                            if (iGetProvince)
                            {
                                country.Provinces = ProvinceGetByCountryId(country.Id, out iErr);
                            }
                            lResult.Add(country);
						}
					}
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
					{
						cmd.Dispose();
					}
					if (conn != null)
					{
						conn.Close();
						conn.Dispose();
					}
				}
			}

			return lResult;
		}

		//Province
		public static Province ProvinceSave(Province iProvince, out Exception err)
		{
			err = null;
			// Same rule as CountrySave: on a network client the province is returned untouched,
			// with err null.
			if (!AppSettings.IsNetwork || AppSettings.IsServer)
			{
				SqlConnection conn = ConnectionManager.SqlConnect();
				SqlCommand cmd = new SqlCommand("ProvinceSave", conn);

				cmd.CommandType = CommandType.StoredProcedure;
				cmd.Parameters.Add("@country_id", SqlDbType.Int);
				cmd.Parameters.Add("@name", SqlDbType.NVarChar);
				cmd.Parameters.Add("@code", SqlDbType.NVarChar);
				cmd.Parameters["@name"].Value = iProvince.Name;
				cmd.Parameters["@code"].Value = (iProvince.Code);
				cmd.Parameters["@country_id"].Value = iProvince.CountryId;
				cmd.Parameters.Add("@id", SqlDbType.Int);
				cmd.Parameters["@id"].Direction = ParameterDirection.InputOutput;
				cmd.Parameters["@id"].Value = iProvince.Id;

				try
				{
					cmd.ExecuteNonQuery();
					// The (int) cast throws if @id comes back as DBNull. The catch reports this in
					// err, and Id keeps its previous value.
					iProvince.Id = (int)cmd.Parameters["@id"].Value;
				}
				catch (Exception ex)
				{
					err = ex;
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
			}
			return iProvince;
		}

		public static List<Province> ProvinceGetByCountryId(int iCountryId, out Exception iErr)
		{
            // Wraps the Id in an object array, e.g. [5], which is the form that both the web API
            // request and the local branch read.
            return ProvinceGetByCountryId(new object[] { iCountryId }, out iErr);
		}

        public static List<Province> ProvinceGetByCountryId(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            List<Province> lResult = new List<Province>();

            // On a network client the array goes out as JSON and the reply is deserialized into
            // the list. An error or blank reply leaves the list empty.
            if (AppSettings.IsNetwork && !AppSettings.IsServer)
            {
                string JsonObject = Newtonsoft.Json.JsonConvert.SerializeObject(iArgs);
                JsonObject = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("ProvinceGetByCountryId"), JsonObject, MethodType.GET, out iErr);
                if (iErr == null && !string.IsNullOrWhiteSpace(JsonObject))
                {
                    lResult = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Province>>(JsonObject);
                }
            }
            else
            {
                // Convert.ToInt32 accepts any convertible first argument; for example, a boxed
                // long 5 becomes the int 5.
                int iCountryId = Convert.ToInt32(iArgs[0]);
                SqlConnection conn = ConnectionManager.SqlConnect();
                // Provinces come back in ascending id order. A country with no provinces yields an
                // empty list rather than null.
                SqlCommand cmd = new SqlCommand("SELECT * FROM Provinces WHERE country_id = " + iCountryId.ToString() + " ORDER BY id ASC", conn);
                cmd.CommandType = CommandType.Text;
                SqlDataReader reader = null;

                try
                {
                    reader = cmd.ExecuteReader();
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            Province province = new Province(reader);
                            lResult.Add(province);
                        }
                    }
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
                    {
                        cmd.Dispose();
                    }
                    if (conn != null)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }
            }

            return lResult;
        }
	}
}
