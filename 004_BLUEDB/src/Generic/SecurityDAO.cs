using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

using BLUE.Abstract;
using BLUE.Abstract.Generic;
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using static BLUE.Global.DAO.VSocket;
using BLUE.Global.Tools;
using SUtils = BLUE.Global.Tools.Utils;

using Newtonsoft.Json;
using System.Web;
using System.Net.Http;
using System.Windows.Forms.VisualStyles;

namespace BLUE.DB.Generic
{
	public static class SecurityDAO
	{
		private static int cnt = 0;
		private static KilidInfo _kilidInfo = new KilidInfo();
		private static bool _inProgress = false;


		public static string Base64ForUrlEncode(string str)
		{
			byte[] encbuff = System.Text.Encoding.UTF8.GetBytes(str);
			return HttpServerUtility.UrlTokenEncode(encbuff);
		}

		public static EncMessage RequestKilid(EncMessage msg, out Exception err, bool iIsWebApi = true)
		{
			return RequestKilid(new object[] { msg.Kilid1, msg.Kilid2, iIsWebApi }, out err);
		}

		public static EncMessage RequestKilid(Object[] iArgs, out Exception err)
		{
			err = null;
			EncMessage em = new EncMessage();
			if (AppSettings.IsNetwork && AppSettings.IsServer == false)
			{
				if (System.Convert.ToBoolean(iArgs[2]))
				{
					string sJSON = JsonConvert.SerializeObject(iArgs);

					sJSON = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("RequestKilid"), sJSON, MethodType.Post, out err);
					if (err == null && string.IsNullOrWhiteSpace(sJSON) == false)
						em = JsonConvert.DeserializeObject<EncMessage>(sJSON);
				}
				else
				{
					EncMessage xEm = new EncMessage();
					xEm.Kilid1 = (byte[])iArgs[0];
					xEm.Kilid2 = (byte[])iArgs[1];
					StringBuilder str = new StringBuilder();
					str.Append("<r C='SecurityDAO.BegirKilid'>");
					str.Append("<msg>" + xEm.ToXMLString() + "</msg>" + "</r>");
					System.Net.Sockets.SocketException soc_error = null;
					string strEm = VSocketRef.SocketSend(str.ToString(), ref soc_error);
					if (soc_error == null)
						em = new EncMessage(strEm);
				}


			}
			else
			{
				EncMessage pEm = new EncMessage();
				pEm.Kilid1 = (byte[])iArgs[0];
				pEm.Kilid2 = (byte[])iArgs[1];
				try
				{
					em.Kilid1 = Transform.RdGenKey();
					em.Kilid2 = Transform.RdGenInitVector();
					em.KilidHast = _kilidInfo.KilidHast;
				}
				catch (Exception e)
				{
					err = e;
				}
			}

			return em;
		}

		public static void UpdateKilidInfo()
		{
			if (_inProgress == false)
			{
				_inProgress = true;
				++cnt;
				if (cnt > 2)
				{
					_kilidInfo.ErrorCode = 5001;
					_kilidInfo.KilidHast = false;
					_kilidInfo.Info = new ushort[5];
				}
				KilidInfo ki = GetKilidInfo();
				if ((ki.StatusCode == 0 && ki.ErrorCode == 0) || ki.KilidHast == false)
				{
					_kilidInfo = ki;
					cnt = 0;
				}
				_inProgress = false;
			}
		}

		public static KilidInfo GetKilidInfo()
		{
			KilidInfo info = new KilidInfo();
			int status = -1;
			info.KilidHast = false;
			Superpro _Superpro = null;
			try
			{
				_Superpro = new Superpro();
			}
			catch
			{
				info.ErrorCode = (int)ErrorCode.CannotLoadTheLibrary;
				return info;
			}
			try
			{
				status = _Superpro.RNBOsproFormatPacket(Superpro.SPRO_APIPACKET_SIZE);
				if (status > 0)
					info.StatusCode = status;
			}
			catch
			{
				info.ErrorCode = (int)ErrorCode.FailedToInitializeLibrary1;
				info.StatusCode = status;
				return info;
			}
			try
			{
				status = _Superpro.RNBOsproInitialize();
				if (status > 0)
					info.StatusCode = status;
			}
			catch
			{
				info.ErrorCode = (int)ErrorCode.FailedToInitializeLibrary;
				info.StatusCode = status;
				return info;
			}
			try
			{
				status = _Superpro.RNBOsproSetContactServer("RNBO_STANDALONE");
				if (status > 0)
					info.StatusCode = status;
			}
			catch
			{
				info.ErrorCode = (int)ErrorCode.CannotConnetToDevice;
				info.StatusCode = status;
				return info;
			}
			try
			{
				status = _Superpro.RNBOsproFindFirstUnit(Convert.ToUInt16(Flash.GetFlashScreenResolution, 16));
				if (status == 0)
				{
					info.KilidHast = true;
				}
				else
				{
					info.StatusCode = status;
					info.KilidHast = false;
				}
			}
			catch
			{
				info.ErrorCode = (int)ErrorCode.ErrorLookingForDevice;
				info.StatusCode = status;
				return info;
			}
			if (status == 0 && info.KilidHast)
			{
				info.StatusCode = 0;
				info.Info[4] = 1000;
				try
				{
					status = _Superpro.RNBOsproRead(16, ref info.Info[0]);
					if (status == 0)
					{
						status = _Superpro.RNBOsproRead(17, ref info.Info[1]);
						if (status == 0)
						{
							status = _Superpro.RNBOsproRead(18, ref info.Info[2]);
							if (status == 0)
							{
								status = _Superpro.RNBOsproRead(19, ref info.Info[3]);
								if (status == 0)
								{
									status = _Superpro.RNBOsproRead(43, ref info.Info[4]);
								}
							}
						}
					}
				}
				catch
				{
				}
				if (status == 0)
				{
					info.ErrorCode = (int)ErrorCode.NoError;
				}
				else
				{
					info.StatusCode = status;
					info.ErrorCode = (int)ErrorCode.FailedToReadFromDevice;
				}
			}
			else
			{
				info.StatusCode = status;
				info.ErrorCode = (int)ErrorCode.CannotFindDevice;
			}

			if (_Superpro != null)
			{
				_Superpro.Dispose();
				_Superpro = null;
			}
			return info;
		}

		public static ushort[] GetCellsABC()
		{
			ushort[] cAry = { 0, 0, 0, 0, 0 };
			int stat = 0;

			try
			{
				Superpro _Superpro = new Superpro();
				try
				{
					stat = _Superpro.RNBOsproFormatPacket(Superpro.SPRO_APIPACKET_SIZE);
				}
				catch
				{
					return cAry;
				}
				try
				{
					stat = _Superpro.RNBOsproInitialize();
				}
				catch
				{
					return cAry;
				}
				try
				{
					stat = _Superpro.RNBOsproSetContactServer("no-net");
				}
				catch
				{
					return cAry;
				}
				try
				{
					ushort Mode = Convert.ToUInt16(Flash.GetFlashScreenResolution, 16);
					stat = _Superpro.RNBOsproFindFirstUnit(Mode);
				}
				catch
				{
					return cAry;
				}

				if (stat == 0)
				{
					Random rnd = new Random();
					cAry[4] = 1332;
					try
					{
						stat = _Superpro.RNBOsproRead((ushort)rnd.Next(10, 30), ref cAry[0]);
						if (stat == 0)
						{
							stat = _Superpro.RNBOsproRead((ushort)rnd.Next(10, 30), ref cAry[1]);
							if (stat == 0)
							{
								stat = _Superpro.RNBOsproRead((ushort)rnd.Next(10, 30), ref cAry[2]);
								if (stat == 0)
								{
									stat = _Superpro.RNBOsproRead((ushort)rnd.Next(10, 30), ref cAry[3]);
								}
							}
						}
					}
					catch
					{
					}
				}
			}
			catch
			{
			}

			return cAry;
		}


		//Kilid از اینجا کنترلش
		public static Kilid KilidKon(Customer iCustomer, bool iShowError, bool iIsWebApi = true)
		{
			Kilid fk = KilidKon(iCustomer, iIsWebApi);
			if (iShowError)
			{
				if (fk.Err != null)
				{
					MessageBox.Show(LanguageText.GetLangText((int)TextClass.DBErrorMsgId) + "Err: " + fk.Err?.ToString());
				}
				else if (fk.OtherInfo.KilidHast == false)
				{
					if (AppSettings.IsNetwork)
					{
						MessageBox.Show("B: " + LanguageText.GetLangText((int)TextClass.MehdaHar)
							, LanguageText.GetLangText((int)TextClass.Warning)
							, MessageBoxButtons.OK
							, MessageBoxIcon.Warning);

					}
					else
					{
						MessageBox.Show("B: " + LanguageText.GetLangText((int)TextClass.KilidSazehKharidariSthNistKH)
							, LanguageText.GetLangText((int)TextClass.Warning)
							, MessageBoxButtons.OK
							, MessageBoxIcon.Warning);

					}
				}
				else if (fk.OtherInfo.KilidHast == true)
				{
					if (fk.IsValid == true)
					{
						return fk;
					}
					else
					{
						MessageBox.Show(LanguageText.GetLangText((int)TextClass.ShomarehSazehKharidiSthNistKH)
							, LanguageText.GetLangText((int)TextClass.ShomarehSazehSalah)
							, MessageBoxButtons.OK
							, MessageBoxIcon.Warning);

						return null;
					}
				}
			}
			return null;
		}
		public static Kilid KilidKon(Customer iCustomer, bool iIsWebApi = true)
		{
			return KilidKon(iCustomer, AppProperties.OrgId, iIsWebApi);
		}
		public static Kilid KilidKon(Customer iCustomer, int iOrgId, bool iIsWebApi = true)
		{
			Kilid fk = new Kilid();

			if (iCustomer == null)
			{
				fk.Shomareh = "-1";
				fk.OtherInfo.KilidHast = false;
				fk.Err = new Exception("Customer NULL");
				fk.IsValid = false;
				return fk;
			}

			fk.Err = null;
			fk.Shomareh = "";
			fk.IsValid = false;

			try
			{
				if (AppSettings.IsNetwork && AppSettings.IsServer == false)
				{
					byte[] kil1 = Transform.RdGenKey();
					EncMessage em = new EncMessage(kil1, Transform.RdGenInitVector());
					em = RequestKilid(em, out Exception err, iIsWebApi);
					em.Kilid1 = kil1;
					fk.OtherInfo.KilidHast = em.KilidHast;
					string str = ProcessMessage(em);
					_kilidInfo.Info = Transform.UnFlatenKey(str, 5);

					if (iIsWebApi == true)
					{
						fk.IsValid = true;
						fk.OtherInfo.KilidHast = true;
					}
				}
				else
				{
					UpdateKilidInfo();
					fk.OtherInfo = _kilidInfo;

					if (iIsWebApi == true)
					{
						fk.IsValid = true;
						fk.OtherInfo.KilidHast = true;
					}
				}
				if (fk.OtherInfo.KilidHast)
				{
					AppEdition appEdition = AppSettings.Edition;
					//HEY - 100+AppEdition <(100-200)
					if (_kilidInfo.Info.Length > 4 && _kilidInfo.Info[4] > 99 && _kilidInfo.Info[4] < 200)
					{
						appEdition = (AppEdition)(_kilidInfo.Info[4] - 100);
					}
					if (iCustomer.FirstTerminal.SerialNum.SerialNumberString.Length > 0)
					{
						fk.Shomareh = Transform.SerialNumber(_kilidInfo.Info, iCustomer.Id, iCustomer.Company, iCustomer.City, iCustomer.FirstHardwareKey.NumberOfLicenses, appEdition, iOrgId);
						if (fk.Shomareh.Length > 0 && iCustomer.FirstTerminal.SerialNum.SerialNumberString == fk.Shomareh)
						{
							fk.IsValid = true;
						}
					}
				}
				return fk;
			}
			catch (Exception err)
			{
				fk.Err = err;
				fk.IsValid = false;
			}

			return fk;
		}

		//KilidKon

		public static string ProcessMessage(EncMessage Message)
		{
			return Transform.Decrypt(Message.Message, Message.Kilid1, Message.Kilid2);
		}


		//GetRegistration
		public static Customer GetRegistration(out Exception err, bool iIsWebApi = true)
		{
			return GetRegistration(new object[] { iIsWebApi }, out err);
		}
		public static Customer GetRegistration(Object[] iArgs, out Exception err)
		{
			err = null;

			Customer cst = null;
			object obj;
			bool isWebApi = System.Convert.ToBoolean(iArgs[0]);

			if (AppSettings.IsNetworkTerminal)
			{
				if (isWebApi == true)
				{
					string sJSON = JsonConvert.SerializeObject(iArgs);
					sJSON = GenericWebApi.SendWebApiRequest("DAO", GenericWebApi.GetCaller("GetRegistration"), sJSON, MethodType.Post, out err);
					if (err == null && string.IsNullOrWhiteSpace(sJSON) == false)
						cst = JsonConvert.DeserializeObject<Customer>(sJSON);
				}
				else
				{

					string strSQL = "<r C='vr.gc' />";
					System.Net.Sockets.SocketException soc_error = null;
					strSQL = VSocketRef.SocketSend(strSQL, ref err, ref soc_error);
					if (soc_error == null && err == null)
						cst = new Customer(strSQL);
				}
			}
			else
			{
				cst = new Customer();
				//*****************************ID**********************************
				obj = Global.Tools.Generic.RegistryCustomerId;
				if (obj == null)
				{
					cst.MissingInfo = true;
					cst.Id = 0;
				}
				else
					Int32.TryParse(Transform.Decrypt(obj.ToString(), AppSession.SecretKey, AppSession.InitializationVector), out cst.Id);
				//*****************C********Company***********************************
				obj = Global.Tools.Generic.RegistryC;
				if (obj == null)
				{
					cst.MissingInfo = true;
					cst.Company = string.Empty;
				}
				else
					cst.Company = obj.ToString();
				//*************************CC********City******************************
				obj = Global.Tools.Generic.RegistryCC;
				if (obj == null)
				{
					cst.MissingInfo = true;
					cst.City = string.Empty;
				}
				else
					cst.City = obj.ToString();
			}

			if (cst != null)
			{
				if (AppSettings.IsEnterpriseServer)
				{
					//*****************NumLicencese***********************************
					int nl = Global.Tools.Generic.RegistryNumLic;
					if (nl < 1)
					{
						cst.MissingInfo = true;
						cst.FirstHardwareKey.NumberOfLicenses = 0;
					}
					else
						cst.FirstHardwareKey.NumberOfLicenses = (short)nl;

					//*************************TerminalsOfficeId******************************
					cst.FirstTerminal.OfficeId = 0;
					cst.FirstTerminal.Id = 0;
				}
				else
				{
					if (AppSettings.IsServer || AppSettings.NetworkType == NetworkType.SqlMachine)
					{
						//*****************عدداستفاده کنندگان********************
						int nl = Global.Tools.Generic.RegistryNumLic;
						if (nl < 1)
						{
							cst.MissingInfo = true;
							cst.FirstHardwareKey.NumberOfLicenses = 0;
						}
						else
							cst.FirstHardwareKey.NumberOfLicenses = (short)nl;
						//**************************
						cst.FirstTerminal.Id = 1;
						cst.FirstTerminal.OfficeId = 1;
						cst.FirstTerminal.OrganizationId = AppProperties.OrgId;

						Exception err2 = null;
						{
							Office office = OfficeDAO.OfficeGetById(1, AppProperties.OrgId, out err2, isWebApi);
							if (err2 != null)
								return null;
							if (office == null || office.Id != 1)
								cst.MissingInfo = true;
						}
						{
							var user = UserDAO.GetUserById(1, AppProperties.OrgId, CompactType.Full, out err2, isWebApi);
							if (err2 != null)
								return null;
							if (user == null || user.Id != 1)
								cst.MissingInfo = true;
						}
					}
					else
					{
						//Get Office Id and Validate Terminal Id
						if (AppSettings.NetworkType == NetworkType.Direct)
						{
							obj = Global.Tools.Generic.GetFromRegistry("offId");
							if (obj == null)
							{
								cst.MissingInfo = true;
								cst.FirstTerminal.OfficeId = 0;
							}
							else
								cst.FirstTerminal.OfficeId = (int)obj;
						}
						else
						{
							cst.FirstTerminal.OfficeId = 1;
						}
						if (AppSettings.IsNetworkTerminal)
						{
							obj = Global.Tools.Generic.GetFromRegistry("trmId");
							if (obj == null || (int)obj < 1)
							{
								cst.MissingInfo = true;
								cst.FirstTerminal.Id = 0;
							}
							else
								cst.FirstTerminal.Id = (int)obj;

							//Get Organization Id
							if (AppSettings.NetworkType == NetworkType.Direct)
							{
								cst.FirstTerminal.OrganizationId = Global.Tools.Generic.RegistryOrganizationId;
								if (cst.FirstTerminal.OrganizationId < 1)
								{
									if (cst.FirstTerminal.Id > 0)
									{
										cst.FirstTerminal.OrganizationId = OrganizationDAO.GetIdByTerId(cst.FirstTerminal.Id, out err);
										if (cst.FirstTerminal.OrganizationId > 0)
											Global.Tools.Generic.RegistryOrganizationId = cst.FirstTerminal.OrganizationId;
									}
									if (cst.FirstTerminal.OrganizationId < 1)
										cst.MissingInfo = true;
								}
							}
							else
							{
								cst.FirstTerminal.OrganizationId = AppProperties.OrgId;
							}
						}
					}
					if (cst.FirstTerminal.OrganizationId > 0)
						AppProperties.Org = OrganizationDAO.OrganizationGetById(cst.FirstTerminal.OrganizationId, false, out err, isWebApi);
					else
						cst.MissingInfo = true;
				}
				//*************************SRN********Terminals******************************
				obj = Global.Tools.Generic.RegistrySrn;
				if (obj == null)
				{
					cst.MissingInfo = true;
					cst.FirstTerminal.SerialNum = new SerialNumber();
				}
				else
					cst.FirstTerminal.SerialNum = new SerialNumber(obj.ToString(), true);
			}
			return cst;
		}
	}
}
