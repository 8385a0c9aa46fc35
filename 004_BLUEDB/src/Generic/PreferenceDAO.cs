using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Reflection;
using System.Diagnostics;

using BLUE.Global.Tools;
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using BLUE.Abstract.Briefcase;
using Newtonsoft.Json;
using SUtils = BLUE.Global.Tools.Utils;

namespace BLUE.DB.Generic
{
	public static class PreferenceDAO
	{
		static object _thisLock = new object();
		static Dictionary<AppType, Type> preferenceTypes;

		static void LoadPreferenceTypes()
		{
			lock (_thisLock)
			{
				preferenceTypes = new Dictionary<AppType, Type>();
				Assembly asm = Assembly.GetAssembly(typeof(ModulePreferences));
				foreach (Type t in asm.GetTypes())
				{
					if (t.IsSubclassOf(typeof(ModulePreferences)))
						foreach (object att in t.GetCustomAttributes(typeof(ModulePreferencesAttribute), true))
						{
							ModulePreferencesAttribute att2 = att as ModulePreferencesAttribute;
							if (att2 != null)
							{
								preferenceTypes.Add(att2.AppType, t);
								break;
							}
						}
				}
			}
		}

		public static ModulePreferences GetPreferencesByUserId(int iUserId, AppType iAppType, out Exception iErr)
		{
			iErr = null;
			string str = GetPreferencesStringByUserId(iUserId, iAppType, out iErr);
			ModulePreferences pref = null;
			if (preferenceTypes == null)
				LoadPreferenceTypes();
			if (preferenceTypes.ContainsKey(iAppType))
			{
				try
				{
					pref = (ModulePreferences)Activator.CreateInstance(preferenceTypes[iAppType]);
					if (pref != null && string.IsNullOrEmpty(str) == false)
						pref.ValueDB = str;
				}
				catch
				{
				}
			}
			return pref;
		}

		public static string GetPreferencesStringByUserId(int iUserId, AppType iAppType, out Exception iErr)
		{
			return GetPreferencesStringByUserId(new object[] { iUserId, iAppType }, out iErr);
		}

		public static string GetPreferencesStringByUserId(object[] iArgs, out Exception iErr)
		{
			iErr = null;

			string str = "";

			if (AppSettings.IsNetwork && AppSettings.IsServer == false)
			{
				string sJSON = JsonConvert.SerializeObject(iArgs);

				sJSON = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("GetPreferencesStringByUserId"), sJSON, MethodType.Post, out iErr);
				if (iErr == null && string.IsNullOrWhiteSpace(sJSON) == false)
					str = JsonConvert.DeserializeObject<string>(sJSON);
			}
			else
			{
				int iUserId = System.Convert.ToInt32(iArgs[0]);
				AppType iAppType = (AppType)System.Convert.ToInt32(iArgs[1]);

				SqlConnection cn = ConnectionManager.SqlConnect();
				SqlCommand cmd = new SqlCommand("SELECT value FROM Preference WHERE user_id = @user_id AND tApp_id = @tApp_id", cn);
				cmd.CommandType = System.Data.CommandType.Text;
				cmd.Parameters.Add("@user_id", System.Data.SqlDbType.Int).Value = iUserId;
				cmd.Parameters.Add("@tApp_id", System.Data.SqlDbType.SmallInt).Value = (short)iAppType;

				SqlDataReader dr = null;
				try
				{
					dr = cmd.ExecuteReader();
					if (dr.HasRows)
					{
						dr.Read();
						str = dr["value"].ToString();
					}
				}
				catch (Exception err)
				{
					iErr = err;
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
					if (cn != null)
					{
						cn.Close();
						cn.Dispose();
					}
				}
			}


			return str;
		}

		public static ModulePreferences GetPreferencesByOrgOffId(int iOfficeId, int iOrgId, AppType iAppType, out Exception err)
		{
			err = null;
			ModulePreferences pref = null;
			if (preferenceTypes == null)
				LoadPreferenceTypes();
			if (preferenceTypes.ContainsKey(iAppType))
			{
				try
				{
					pref = (ModulePreferences)Activator.CreateInstance(preferenceTypes[iAppType]);
					string str = GetPreferencesStringByOrgOffId(iOfficeId, iOrgId, iAppType, out err);
					if (pref != null && err == null)
						pref.ValueDB = str;
				}
				catch
				{
				}
			}
			return pref;
		}

		public static string GetPreferencesStringByOrgOffId(int iOfficeId, int iOrgId, AppType iAppType, out Exception iErr)
		{
			return GetPreferencesStringByOrgOffId(new object[] { iOfficeId, iOrgId, iAppType }, out iErr);
		}

		public static string GetPreferencesStringByOrgOffId(object[] iArgs, out Exception iErr)
		{
			iErr = null;

			string str = "";

			if (AppSettings.IsNetwork && AppSettings.IsServer == false)
			{
				string sJSON = JsonConvert.SerializeObject(iArgs);

				sJSON = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("GetPreferencesStringByOrgOffId"), sJSON, MethodType.Post, out iErr);
				if (iErr == null && string.IsNullOrWhiteSpace(sJSON) == false)
					str = JsonConvert.DeserializeObject<string>(sJSON);

			}
			else
			{
				int iOfficeId = System.Convert.ToInt32(iArgs[0]);
				int iOrgId = System.Convert.ToInt32(iArgs[1]);
				AppType iAppType = (AppType)System.Convert.ToInt32(iArgs[2]);

				string strSQL = "SELECT value FROM Preference WHERE ((-1 = @off_id AND off_id IS NULL) OR off_id = @off_id) AND org_id = @org_id AND tApp_id = @tApp_id";

				SqlConnection cn = ConnectionManager.SqlConnect();
				SqlCommand cmd = new SqlCommand(strSQL, cn);
				cmd.CommandType = System.Data.CommandType.Text;
				cmd.Parameters.Add("@off_id", System.Data.SqlDbType.Int).Value = iOfficeId;
				cmd.Parameters.Add("@org_id", System.Data.SqlDbType.Int).Value = iOrgId;
				cmd.Parameters.Add("@tApp_id", System.Data.SqlDbType.SmallInt).Value = (short)iAppType;

				SqlDataReader dr = null;
				try
				{
					dr = cmd.ExecuteReader();
					if (dr.HasRows)
					{
						dr.Read();
						str = dr["value"].ToString();
					}
				}
				catch (Exception err)
				{
					iErr = err;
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
					if (cn != null)
					{
						cn.Close();
						cn.Dispose();
					}
				}
			}
			return str;
		}

		public static bool Save(int userId, ModulePreferences iPreferences, out Exception err)
		{
			if (iPreferences == null)
			{
				err = new Exception("Preferences is not initialized");
				return false;
			}
			return PreferencesSave(userId, iPreferences.AppType, -1, -1, iPreferences.ValueDB, out err);
		}

		public static bool Save(int iUserId, int iOfficeId, int iOrgId, ModulePreferences iPreferences, out Exception xErr)
		{
			if (iPreferences == null)
			{
				xErr = new Exception("Preferences is not initialized");
				return false;
			}

			return PreferencesSave(iUserId, iPreferences.AppType, iOfficeId, iOrgId, iPreferences.ValueDB, out xErr);
		}

		public static bool Save(int userId, AppType appType, string pref, out Exception err)
		{
			return PreferencesSave(userId, appType, -1, -1, pref, out err);
		}

		public static bool PreferencesSave(int iUserId, AppType iAppType, int iOfficeId, int iOrgId, string iPref, out Exception iErr)
		{
			iErr = null;
			if (SUtils.IsDefaultUser(iUserId))
				return true;
			return PreferencesSave(new object[] { iUserId, iAppType, iOfficeId, iOrgId, iPref }, out iErr);
		}

		public static bool PreferencesSave(object[] iArgs, out Exception iErr)
		{
			iErr = null;
			bool bAns = false;
			if (AppSettings.IsNetwork && AppSettings.IsServer == false)
			{
				string sJSON = JsonConvert.SerializeObject(iArgs);

				sJSON = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("PreferencesSave"), sJSON, MethodType.Get, out iErr);
				if (iErr == null && string.IsNullOrWhiteSpace(sJSON) == false)
					bAns = JsonConvert.DeserializeObject<bool>(sJSON);
			}
			else
			{
				int iUserId = System.Convert.ToInt32(iArgs[0]);
				AppType iAppType = (AppType)System.Convert.ToInt32(iArgs[1]);
				int iOfficeId = System.Convert.ToInt32(iArgs[2]);
				int iOrgId = System.Convert.ToInt32(iArgs[3]);
				string iPref = System.Convert.ToString(iArgs[4]);

				SqlConnection cn = ConnectionManager.SqlConnect();
				SqlCommand cmd = new SqlCommand("PreferenceSave_101114", cn);
				cmd.CommandType = System.Data.CommandType.StoredProcedure;
				cmd.Parameters.Add("@user_id", System.Data.SqlDbType.Int).Value = iUserId;
				cmd.Parameters.Add("@tApp_id", System.Data.SqlDbType.TinyInt).Value = (short)iAppType;
				cmd.Parameters.Add("@pref", System.Data.SqlDbType.NVarChar).Value = iPref;
				cmd.Parameters.Add("@off_id", System.Data.SqlDbType.Int).Value = iOfficeId;
				cmd.Parameters.Add("@org_id", System.Data.SqlDbType.Int).Value = iOrgId;
				try
				{
					cmd.ExecuteNonQuery();
					bAns = true;
				}
				catch (Exception err)
				{
					iErr = err;
				}
				finally
				{
					if (cmd != null)
						cmd.Dispose();
					if (cn != null)
					{
						cn.Close();
						cn.Dispose();
					}
				}
			}

			return bAns;
		}

		public static bool Delete(int userId, AppType appType, out Exception err)
		{
			SqlConnection cn = ConnectionManager.SqlConnect();
			SqlCommand cmd = new SqlCommand("DELETE FROM Preference WHERE user_id = @user_id AND tApp_id = @tApp_id", cn);
			cmd.CommandType = System.Data.CommandType.Text;
			cmd.Parameters.Add("@user_id", System.Data.SqlDbType.Int).Value = userId;
			cmd.Parameters.Add("@tApp_id", System.Data.SqlDbType.SmallInt).Value = (short)appType;

			bool b = false;

			err = null;
			try
			{
				cmd.ExecuteNonQuery();
				b = true;
			}
			catch (Exception e1)
			{
				err = e1;
				LogDAO.Write("PreferenceDAO.Delete", "BLUE", e1, EventLogEntryType.Error);
			}
			finally
			{
				if (cmd != null)
					cmd.Dispose();
				if (cn != null)
				{
					cn.Close();
					cn.Dispose();
				}
			}

			return b;
		}

	}
}
