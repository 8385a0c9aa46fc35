/*
 * Holds one client record and moves it between a SQL row, two XML layouts, Json.NET serialization
 * and a hand-built JSON string. The SqlDataReader constructor fills fields from named columns.
 * parseXMLNode reads either the comma-packed layout that ToXmlString writes, or a keyed-node
 * layout. ToXmlString writes at Min, Enhanced or Full detail and can encrypt the body with an
 * RSAKilid. Several setters (ExtractedTooth, MiddleName, UserIds, DateOfBirth) parse packed
 * strings into other fields, so assigning them has side effects. Parse and write errors are caught
 * and logged through LogDAO, not thrown, which can leave a partly filled object.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Web;
using System.Xml;
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using Newtonsoft.Json;

namespace BLUE.Abstract.Generic
{
	/// <summary>
	/// Id and Status are not declared here and come from ClassBase; every parser below sets them
	/// alongside the local fields.
	/// </summary>
	public sealed class Client : ClassBase
	{
		/// <summary>
		/// آرایه ای از بیماران
		/// بدست آمده از یک رشته برگشتی جیسون
		/// </summary>
		/// <param name="iXmlStr">
		/// رشته برگشتی جیسون
		/// </param>
		/// <param name="iUseJSON">
		/// اگر غلط باشد از ایکس ام ال استفاده می شود
		/// </param>
		/// <returns></returns>
		public static List<Client> ParseClientList(string iXmlStr, bool iUseJSON = false)
		{
			// Created before the try, so a failed parse returns this list (empty or partly
			// filled), because the catch below swallows every exception.
			List<Client> nReturnValue = new List<Client>();
			try
			{
				if (iUseJSON)
				{
					// Json.NET matches the _cN keys from the JsonProperty attributes; members
					// marked JsonIgnore keep their field defaults.
					nReturnValue = JsonConvert.DeserializeObject<List<Client>>(iXmlStr);
				}
				else
				{
					var nXmlList = new XmlDocument();
					nXmlList.LoadXml(iXmlStr);

					// Each child of the root element is read as one client in the comma-packed
					// layout. parseXMLNode catches its own errors, so a malformed child still adds
					// a partly filled Client and does not stop the loop.
					foreach (XmlNode nNode in nXmlList.DocumentElement.ChildNodes)
					{
						nReturnValue.Add(new Client(nNode,XmlStringTypes.None));
					}
				}
			}
			catch
			{
			}
			
			return nReturnValue;
		}

		public static string ClientImageName(Gender iGender)
		{
			// The enum converts to its member name, or to its number when the value is undefined,
			// and that text sits between "prf" and "2.jpg".
			return "prf" + iGender + "2.jpg";
		}

		#region Properties

		/// <summary>
		/// The short _cN strings are the JSON keys; renaming one stops data written with the old
		/// key from being read into this member.
		/// </summary>
		[JsonProperty("_c2")]
		public Salutation Title = Salutation.None;
		[JsonProperty("_c3")]
		public string FirstName = "";
		[JsonProperty("_c4")]
		public string LastName = "";

		[JsonProperty("_c5")]
		public string MiddleNameO = "";
		[JsonProperty("_c6")]
		public string NickName = "";

		[JsonProperty("_c1")]
		public ClientType ClientType;
		[JsonProperty("_c7")]
		public Gender Sex;
		[JsonProperty("_c8")]
		public Ethnicity Ethnicity;
		/// <summary>
		/// Serialized view of ExtractedTeeth as "number,value|" pairs; the list itself is
		/// JsonIgnore, so this string is how teeth travel in JSON and XML.
		/// </summary>
		[JsonProperty("_c37")]
		public string ExtractedTooth
		{
			get
			{
				// For teeth (3,"a") and (14,"b") this builds "3,a|14,b|", ending with a pipe after
				// every pair.
				var extracted = "";
				foreach (IntString _isString in ExtractedTeeth)
				{
					var toothStr = _isString.Num1 + "," + _isString.Value;
					extracted += toothStr + "|";
				}
				return extracted;
			}
			set
			{
				// An empty string adds nothing; otherwise each pair is added to whatever
				// ExtractedTeeth already holds.
				if (value == "")
					return;
				foreach (var tooth in value.Split('|'))
				{
					// Skips the empty piece left after the trailing pipe the getter writes.
					if (tooth == "") continue;
					var toothDetail = tooth.Split(',');
					// The number must parse as an int or Convert throws; a value containing a
					// comma keeps only its text up to that comma.
					ExtractedTeeth.Add(new IntString(Convert.ToInt32(toothDetail[0]), toothDetail[1]));
				}
			}
		}

		/// <summary>
		/// Defaults to today's local date at midnight, so a client with no birth date reports Age
		/// 0.
		/// </summary>
		private DateTime _dateOfBirth = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);

		[JsonProperty("_c9")]
		public string ImageFile = "";
		[JsonProperty("_c10")]
		public string EmergencyName = "";
		[JsonProperty("_c11")]
		public string EmergencyContact = "";
		[JsonProperty("_c12")]
		public Organization Org = new Organization();
		[JsonProperty("_c13")]
		public Office DefOffice = new Office();
		[JsonProperty("_c14")]
		public int ClientGroupId = -1;

		[JsonProperty("_c15")]
		public string BirthPlace = "";

		[JsonProperty("_c16")]
		public MaritalStatusTypes MaritalStatus;

		[JsonProperty("_c17")]
		public string Username = "";
		[JsonProperty("_c18")]
		public string Password = "";
		[JsonProperty("_c19")]
		public ClientCurrentStatus CurrentStatus;
		[JsonProperty("_c20")]
		public int DefaultUserId = -1;
		[JsonProperty("_c21")]
		public string DefaultUserName = "";
		[JsonProperty("_c22")]
		public LangEnums.ClientDifficultyFactor DifficultyFactor;
		[JsonProperty("_c23")]
		public DateTime DateCreated = DateTime.MinValue;
		[JsonProperty("_c24")]
		public bool OnConnect;
		[JsonProperty("_c25")]
		public bool HasPss;
		[JsonProperty("_c26")]
		public DateTime DatePssReset = DateTime.MinValue;
		[JsonProperty("_c27")]
		public ConnectStatusTypes ConnectStatus;
		/// <summary>
		/// Members marked JsonIgnore are left out of Json.NET output and keep their defaults after
		/// deserialization.
		/// </summary>
		[JsonIgnore]
		public string NameCreatedBy = String.Empty;
		[JsonIgnore]
		public DateTime DateLastModified = DateTime.MinValue;
		[JsonIgnore]
		public string NameLastModifiedBy = String.Empty;
		/// <summary>
		/// The user making the change being saved.
		/// </summary>
		[JsonIgnore]
		public int ChangedById = -1;
		[JsonProperty("_c28")]
		public CommunicationStatusTypes CommunicationStatus;
		[JsonProperty("_c29")]
		public DateTime LastSeen = DateTime.MinValue;
		[JsonProperty("_c30")]
		public DateTime DateInfoLastVerified = DateTime.MinValue;
		[JsonProperty("_c31")]
		public int ReferenceLinkId = -1;
		[JsonProperty("_c32")]
		public LinkTypes ReferenceLinkType;
		/// <summary>
		/// These lists start non-null so the parsers can call Add on them directly.
		/// </summary>
		[JsonProperty("_c33")]
		public List<Location> Locations = new List<Location>();
		[JsonProperty("_c34")]
		public List<Contact> Contacts = new List<Contact>();
		[JsonProperty("_c35")]
		public List<ClientAlert> Alerts = new List<ClientAlert>();
		[JsonProperty("_c36")]
		public List<Office> AssociatedOffices = new List<Office>();

		[JsonIgnore]
		public string ProviderInitials = String.Empty;

		[JsonIgnore]
		public string ProviderToolTip = String.Empty;

		[JsonIgnore]
		public List<ProviderInitials> ProviderList = new List<ProviderInitials>();

		[JsonIgnore]
		public List<ClientInsurance> Insurances = new List<ClientInsurance>();

		[JsonIgnore]
		public List<IntString> ExtractedTeeth = new List<IntString>();

		[JsonIgnore]
		public bool ProvidersLoaded = false;

		/// <summary>
		/// Packs MiddleNameO and NickName into one string: "J" and "Jay" give "J|Jay", and two
		/// empty parts give "|".
		/// </summary>
		[JsonProperty("_c38")]
		public string MiddleName
		{
			get
			{
				return MiddleNameO + '|' + NickName;
			}
			set
			{
				// Null or empty leaves both parts unchanged.
				if (value == "" || value == null)
					return;
				var data = value.Split('|');
				// "J|Jay" sets both parts and "|Jay" sets an empty middle name. A string with no
				// pipe sets only MiddleNameO and leaves NickName as it was.
				if (data.Length > 1)
				{
					{
						MiddleNameO = data[0];
						NickName = data[1];
					}
				}
				else
				{
					MiddleNameO = data[0];
				}
			}
		}

		/// <summary>
		/// Encrypts the name with Transform and the Ramz values when read, and decrypts when
		/// assigned. The compact XML stores only these encrypted forms, so the reader and writer
		/// must share the same Ramz values.
		/// </summary>
		private string _firstname
		{
			get { return Transform.Encrypt(FirstName, Ramz.dnaRamz, Ramz.rnaRamz); }
			set { FirstName = Transform.Decrypt(value, Ramz.dnaRamz, Ramz.rnaRamz); }
		}

		private string _middlename
		{
			get { return Transform.Encrypt(MiddleName, Ramz.dnaRamz, Ramz.rnaRamz); }
			set { MiddleName = Transform.Decrypt(value, Ramz.dnaRamz, Ramz.rnaRamz); }
		}

		private string _lastname
		{
			get { return Transform.Encrypt(LastName, Ramz.dnaRamz, Ramz.rnaRamz); }
			set { LastName = Transform.Decrypt(value, Ramz.dnaRamz, Ramz.rnaRamz); }
		}

		private short _age = 0;

		[JsonProperty("_c39")]
		public DateTime DateOfBirth
		{
			get { return _dateOfBirth; }
			// Stores the date and caches an age. The Age property below does not read that cache;
			// it recomputes from DateOfBirth on every read.
			set { _dateOfBirth = value; _age = calculateAge(_dateOfBirth); }
		}
		[JsonIgnore]
		public int Age
		{
			get
			{
				return calculateAge(DateOfBirth);
			}
		}

		public void AddLocation(Location location)
		{
			// Recreates the list if it was set to null before adding.
			if (Locations == null)
				Locations = new List<Location>();
			Locations.Add(location);
		}

		public void AddContact(Contact contact)
		{
			if (Contacts == null)
				Contacts = new List<Contact>();
			Contacts.Add(contact);
		}

		[JsonIgnore]
		public string PartName
		{
			get
			{
				var name = new StringBuilder();
				name.Append(FirstName + " ");
				// Shortens the last name: "Lee" gives "Ann L", "Smith" gives "Ann Smi..." and an
				// empty last name leaves just "Ann ".
				if (LastName.Length <= 3 && LastName.Length > 0)
					name.Append(LastName.Substring(0, 1));
				else if (LastName.Length > 3)
					name.Append(LastName.Substring(0, 3) + "...");
				return name.ToString();
			}
		}

		[JsonIgnore]
		public string TitleLastName
		{
			get { return Tools.GetUserTitleLastName(Sex, Title, LastName); }
		}

		/// <summary>
		/// The raw comma list is public so Json.NET writes it as "_c41"; the private UserIds
		/// property below is the path that also fills UserIdList.
		/// </summary>
		[JsonProperty("_c41")]
		public string _userIds = "";
		private string UserIds
		{
			get
			{
				return _userIds;
			}
			set
			{
				// A null, empty or blank value adds a single UserIds entry with id -1.
				if (string.IsNullOrWhiteSpace(value))
					UserIdList.Add(new UserIds(Convert.ToInt32(-1)));
				else
				{
					// "4,9," adds 4 and 9 and skips the empty piece. Any non-numeric piece makes
					// Convert.ToInt32 throw before _userIds is stored.
					foreach (var val in value.Split(','))
					{
						if(val != "")
							UserIdList.Add(new UserIds(Convert.ToInt32(val)));
					}
				}

				// Entries are added to UserIdList, which is not cleared first; only the raw string
				// is replaced.
				_userIds = value;
			}
		}
		/// <summary>
		/// Serialized separately as "_c40", so after JSON deserialization this list and _userIds
		/// are each read from their own key.
		/// </summary>
		[JsonProperty("_c40")]
		public List<UserIds> UserIdList = new List<UserIds>();

		[JsonIgnore]
		public string FullName
		{
			get { return (Tools.GetFullName(Sex, Title, FirstName, MiddleNameO, LastName, NickName)); }
			// Assignments are discarded; the value is always built by Tools.GetFullName from the
			// stored parts.
			set { }
		}

		public static short calculateAge(DateTime iBirthDay)
		{
			// Uses local time. A birthday on the 20th of a month, checked on the 10th of that
			// month 30 years later, gives 30, which is cut back to 29 because the day has not yet
			// come. A future date gives a negative result.
			var nYear = DateTime.Now.Year - iBirthDay.Year;
			if (DateTime.Now.Month < iBirthDay.Month || (DateTime.Now.Month == iBirthDay.Month && DateTime.Now.Day < iBirthDay.Day))
			{
				nYear--;
			}
			return (short)nYear;
		}

		[JsonIgnore]
		public bool IsDefault
		{
			get
			{
				// True for any Id of zero or below.
				return (Id < 1);
			}
		}

		public bool IsInvited()
		{
			// Counts only mobile or email contacts that have a non-empty Code.
			return Contacts.Where(x => (x.Type == ContactType.Mobile || x.Type == ContactType.Email) && !string.IsNullOrEmpty(x.Code)).Count() > 0;
		}

		#endregion Properties


		#region  Constructors


		public Client()
		{
			// Status is set to Active; every other member keeps its field initializer.
			Status = StatusType.Active;
		}

		public Client(SqlDataReader iReader)
		{
			try
			{
				// The columns are read in order. If one throws, the outer catch logs it and the
				// fields after it keep their defaults.
				Id = (int)iReader["id"];
				Title = (Salutation)(Convert.ToInt16(iReader["tTitle_id"]));
				try
				{
					// Prefers the fn/mn/ln columns and falls back to firstName/middleName/lastName
					// when they hold DBNull.
					FirstName = iReader["fn"] == DBNull.Value ? iReader["firstName"].ToString() : iReader["fn"].ToString();
					// Goes through the MiddleName setter, so a stored "J|Jay" is split into
					// MiddleNameO and NickName.
					MiddleName = iReader["mn"] == DBNull.Value ? iReader["middleName"].ToString() : iReader["mn"].ToString();
					LastName = iReader["ln"] == DBNull.Value ? iReader["lastName"].ToString() : iReader["ln"].ToString();
				}
				catch (Exception ex)
				{
					// Reached when the short columns are absent or unreadable; the plain columns
					// are used and the error is logged under "Client.Parse.Enc".
					FirstName = iReader["firstName"].ToString();
					MiddleName = iReader["middleName"].ToString();
					LastName = iReader["lastName"].ToString();

					LogDAO.Write("Client.Parse.Enc", "BLUE", ex);
				}
				ClientType = (ClientType)(Convert.ToInt16(iReader["tClient_id"]));
				Ethnicity = (Ethnicity)(Convert.ToInt16(iReader["tEthnicity_id"]));
				Sex = (Gender)Convert.ToInt16(iReader["gender"]);
				// The DateOfBirth setter also updates the cached age.
				DateOfBirth = (DateTime)iReader["timeBirthDate"];
				ImageFile = iReader["imagefile"].ToString();
				EmergencyName = iReader["nameEmergency"].ToString();
				EmergencyContact = iReader["contactEmergency"].ToString();
				Org.Id = Convert.ToInt32(iReader["org_id"]);
				DefOffice.Id = Convert.ToInt32(iReader["off_id"]);
				Status = (StatusType)Convert.ToInt16(iReader["status"]);
				ClientGroupId = (iReader["group_id"] == DBNull.Value) ? -1 : (int)iReader["group_id"];
				BirthPlace = iReader["placeBirth"].ToString();
				MaritalStatus = (MaritalStatusTypes)Convert.ToInt16(iReader["marital"]);
				CurrentStatus = (ClientCurrentStatus)Convert.ToInt16(iReader["curStatus"]);
				DefaultUserId = (iReader["defUser_id"] == DBNull.Value) ? -1 : (int)iReader["defUser_id"];
				DifficultyFactor = (LangEnums.ClientDifficultyFactor)Convert.ToInt16(iReader["d_factor"]);
				DateCreated = (iReader["tcreated"] == DBNull.Value) ? DateTime.MinValue : Convert.ToDateTime(iReader["tcreated"]);
				LastSeen = (iReader["tlast"] == DBNull.Value) ? DateTime.MinValue : Convert.ToDateTime(iReader["tlast"]);
				OnConnect = (bool)iReader["onConnect"];
				// Only records whether a password exists; the Password field is not filled from
				// the row.
				HasPss = !string.IsNullOrEmpty(iReader["password"].ToString());
				Username = iReader["username"].ToString();
				DatePssReset = (iReader["tPssSet"] == DBNull.Value) ? DateTime.MinValue : Convert.ToDateTime(iReader["tPssSet"]);
				ConnectStatus = (ConnectStatusTypes)Convert.ToInt16(iReader["connect_typ"]);
				DateInfoLastVerified = (iReader["tLastVerified"] == DBNull.Value) ? DateTime.MinValue : Convert.ToDateTime(iReader["tLastVerified"]);
				CommunicationStatus = (CommunicationStatusTypes)Convert.ToInt16(iReader["comm_typ"]);
				// The ExtractedTooth and UserIds setters parse these strings into ExtractedTeeth
				// and UserIdList.
				ExtractedTooth = iReader["extractTeeth"].ToString();
				UserIds = iReader["user_ids"] == DBNull.Value ? "" : iReader["user_ids"].ToString();
			}
			catch (Exception ex)
			{
				LogDAO.Write("Client.Parse", "BLUE", ex);
			}
		}

		public Client(string iXmlString, XmlStringTypes iType = XmlStringTypes.None)
			: this(iXmlString, iType, null)
		{
		}

		public Client(string iXmlString, XmlStringTypes iType, RSAKilid iCrypt)
		{
			try
			{
				// An empty string leaves a blank client; malformed XML is caught and logged under
				// "ClientNewXmlStr".
				if (iXmlString != "")
				{
					XmlDocument doc = new XmlDocument();
					doc.LoadXml(iXmlString);
					parseXMLNode(doc.DocumentElement, iType, iCrypt);
				}
			}
			catch (Exception ex)
			{
				LogDAO.Write("ClientNewXmlStr", "BLUE", ex);
			}
		}

		public Client(XmlNode iXmlNode, XmlStringTypes iType = XmlStringTypes.None)
			: this(iXmlNode, iType, null)
		{
		}

		/// <summary>
		/// No try here because parseXMLNode catches and logs its own errors.
		/// </summary>
		public Client(XmlNode iXmlNode, XmlStringTypes iType, RSAKilid iCrypt)
		{
			parseXMLNode(iXmlNode, iType, iCrypt);
		}

		private void parseXMLNode(XmlNode iNode, XmlStringTypes iType, RSAKilid iCrypt)
		{
			try
			{
				// XmlStringTypes.None means the comma-packed layout written by ToXmlString; any
				// other type uses the keyed layout in the else branch.
				if (iType == XmlStringTypes.None)
				{
					short nShort = 0;
					long nLong = 0;
					// The "o" attribute is required in this layout. Without it an exception goes
					// to the catch, and the object keeps its defaults.
					string[] z = iNode.Attributes["o"].Value.Split(',');

					// No "x" attribute means the Min layout: id, title, connect flag, status, sex
					// and an optional group id.
					if (iNode.Attributes["x"] == null)
					{
						// A TryParse failure sets its target to 0, so a bad id becomes 0 rather
						// than keeping -1 or an earlier value.
						int.TryParse(z[0], out Id);
						short.TryParse(z[1], out nShort);
						Title = (Salutation)nShort;
						OnConnect = (z[2] == "1");
						short.TryParse(z[3], out nShort);
						Status = (StatusType)nShort;
						short.TryParse(z[4], out nShort);
						Sex = (Gender)nShort;
						if (z.Length > 5)
						{
							int.TryParse(z[5], out ClientGroupId);
						}

						// Assigning through _firstname decrypts the stored text, so FirstName ends
						// up as plain text.
						_firstname = HttpUtility.HtmlDecode(iNode["f"].InnerText);
						if (iNode["m"] != null)
						{
							_middlename = HttpUtility.HtmlDecode(iNode["m"].InnerText);
						}
						_lastname = HttpUtility.HtmlDecode(iNode["l"].InnerText);
						ImageFile = HttpUtility.HtmlDecode(iNode["i"].InnerText);

						return;
					}
					// "x" holds the CompactType as an int; the fields of "o" must follow the order
					// ToXmlString writes them in.
					CompactType VeMing = (CompactType)Convert.ToInt32(iNode.Attributes["x"].Value);
					int.TryParse(z[0], out Id);
					short.TryParse(z[1], out nShort);
					ClientType = (ClientType)nShort;
					short.TryParse(z[2], out nShort);
					Title = (Salutation)nShort;
					short.TryParse(z[3], out nShort);
					Sex = (Gender)nShort;
					short.TryParse(z[4], out nShort);
					Ethnicity = (Ethnicity)nShort;
					long.TryParse(z[5], out nLong);
					// Dates travel as tick counts; 0 or an unparsable value gives
					// DateTime.MinValue.
					DateOfBirth = new DateTime(nLong);
					short.TryParse(z[6], out nShort);
					Status = (StatusType)nShort;
					int.TryParse(z[7], out ClientGroupId);
					short.TryParse(z[8], out nShort);
					MaritalStatus = (MaritalStatusTypes)nShort;
					short.TryParse(z[9], out nShort);
					CurrentStatus = (ClientCurrentStatus)nShort;
					int.TryParse(z[10], out DefaultUserId);
					short.TryParse(z[11], out nShort);
					DifficultyFactor = (LangEnums.ClientDifficultyFactor)nShort;
					long.TryParse(z[12], out nLong);
					DateCreated = new DateTime(nLong);
					long.TryParse(z[13], out nLong);
					LastSeen = new DateTime(nLong);
					int.TryParse(z[14], out ReferenceLinkId);
					short.TryParse(z[15], out nShort);
					ReferenceLinkType = (LinkTypes)nShort;
					OnConnect = (z[16] == "1");
					short.TryParse(z[17], out nShort);
					ConnectStatus = (ConnectStatusTypes)nShort;
					long.TryParse(z[18], out nLong);
					DateInfoLastVerified = new DateTime(nLong);
					// CommunicationStatus is read only when a 20th field exists; with 19 fields it
					// keeps its default.
					if (z.Length > 19)
					{
						short.TryParse(z[19], out nShort);
						CommunicationStatus = (CommunicationStatusTypes)nShort;
					}

					if (iCrypt != null)
					{
						// Replaces the encrypted content of "enc" in the caller's node with its
						// decrypted XML, then reads the names and the rest from inside it.
						iNode["enc"].InnerXml = Transform.Decrypt(iCrypt, iNode["enc"].InnerXml);
						iNode = iNode["enc"];
					}

					_firstname = HttpUtility.HtmlDecode(iNode["f"].InnerText);
					if (iNode["m"] != null)
					{
						_middlename = HttpUtility.HtmlDecode(iNode["m"].InnerText);
					}
					_lastname = HttpUtility.HtmlDecode(iNode["l"].InnerText);

					if (iNode["us"] != null)
					{
						UserIds = HttpUtility.HtmlDecode(iNode["us"].InnerText);
					}

					// Enhanced and Full layouts carry more children, and the lz, cz, az and oz
					// containers are required. A missing one throws into the catch, and the
					// children after it are not read.
					if (VeMing == CompactType.Enhanced || VeMing == CompactType.Full)
					{
						ImageFile = HttpUtility.HtmlDecode(iNode["i"].InnerText);
						EmergencyName = HttpUtility.HtmlDecode(iNode["n"].InnerText);
						EmergencyContact = HttpUtility.HtmlDecode(iNode["c"].InnerText);
						Org = new Organization(iNode["o"]);
						DefOffice = new Office(iNode["of"]);
						BirthPlace = HttpUtility.HtmlDecode(iNode["b"].InnerText);
						DefaultUserName = HttpUtility.HtmlDecode(iNode["d"].InnerText);
						foreach (XmlNode lnode in iNode["lz"].ChildNodes)
						{
							Location l = new Location(lnode, iType);
							Locations.Add(l);
						}
						foreach (XmlNode cnode in iNode["cz"].ChildNodes)
						{
							Contact c = new Contact(cnode, iType);
							Contacts.Add(c);
						}
						foreach (XmlNode calnode in iNode["az"].ChildNodes)
						{
							ClientAlert c = new ClientAlert(calnode, iType);
							Alerts.Add(c);
						}
						foreach (XmlNode cofnode in iNode["oz"].ChildNodes)
						{
							Office c = new Office(cofnode);
							AssociatedOffices.Add(c);
						}
						// The "t" element is optional, so data written without teeth still parses.
						if (iNode["t"] != null)
							ExtractedTooth = HttpUtility.HtmlDecode(iNode["t"].InnerText);
					}
				}
				else
				{
					// Keyed layout: each child carries an "id" attribute naming the member, and
					// unknown ids are ignored.
					foreach (XmlNode nNode in iNode.ChildNodes)
					{
						switch (nNode.Attributes["id"].Value)
						{
							case "Id":
								int.TryParse(nNode.InnerText, out Id);
								break;
							case "ClientType":
								ClientType = (ClientType)Convert.ToInt16(nNode.InnerText);
								break;
							case "Title":
								Title = (Salutation)Convert.ToInt16(nNode.InnerText);
								break;
							case "FirstName":
								// The name values here are plain text; no decryption is applied in
								// this layout.
								FirstName = nNode.InnerText;
								break;
							case "LastName":
								LastName = nNode.InnerText;
								break;
							case "Gender":
								Sex = (Gender)Convert.ToInt16(nNode.InnerText);
								break;
							case "Ethnicity":
								Ethnicity = (Ethnicity)Convert.ToInt16(nNode.InnerText);
								break;
							case "DOB":
								DateOfBirth = new DateTime(Convert.ToInt64(nNode.InnerText));
								break;
							case "ImageFile":
								ImageFile = nNode.InnerText;
								break;
							case "EmergencyName":
								EmergencyName = nNode.InnerText;
								break;
							case "EmergencyContact":
								EmergencyContact = nNode.InnerText;
								break;
							case "OrgName":
								// Only the name is set on the existing Org and DefOffice objects;
								// their Ids are untouched.
								Org.Name = nNode.InnerText;
								break;
							case "OffName":
								DefOffice.Name = nNode.InnerText;
								break;
							case "Status":
								Status = (StatusType)Convert.ToInt16(nNode.InnerText);
								break;
							case "ClientGroupId":
								int.TryParse(nNode.InnerText, out ClientGroupId);
								break;
							case "BirthPlace":
								BirthPlace = nNode.InnerText;
								break;
							case "Marital":
								MaritalStatus = (MaritalStatusTypes)Convert.ToInt16(nNode.InnerText);
								break;
							case "CurrentStatus":
								CurrentStatus = (ClientCurrentStatus)Convert.ToInt16(nNode.InnerText);
								break;
							case "DefaultUserId":
								int.TryParse(nNode.InnerText, out DefaultUserId);
								break;
							case "DefaultUserName":
								DefaultUserName = nNode.InnerText;
								break;
							case "DifficultyFactor":
								DifficultyFactor = (LangEnums.ClientDifficultyFactor)Convert.ToInt16(nNode.InnerText);
								break;
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Logs the OuterXml of the node being read, which is the "enc" node if decryption
				// had already happened.
				LogDAO.Write("ClientparseXMLNode", "BLUE", ex, System.Diagnostics.EventLogEntryType.Error, iNode.OuterXml);
			}
		}

		#endregion Constructors


		#region XML


		public override string ToXmlString(CompactType iCompactType, RSAKilid iCrypt)
		{
			StringBuilder pnShField = new StringBuilder();
			StringBuilder resultString = new StringBuilder();
			try
			{
				// Min writes one element with six packed fields and encrypted names; iCrypt is not
				// used for this level.
				if (iCompactType == CompactType.Min)
				{
					//پروفایل اصلی بیمار
					pnShField.Append("<c o='" + Id.ToString() + "," + ((short)Title).ToString() + "," + (OnConnect ? "1" : "0") + "," + ((short)Status) + "," + ((short)Sex) + "," + ClientGroupId + "'>");
					pnShField.Append("<f>" + HttpUtility.HtmlEncode(_firstname) + "</f>");
					if (!string.IsNullOrEmpty(_middlename))
					{
						pnShField.Append("<m>" + HttpUtility.HtmlEncode(_middlename) + "</m>");
					}
					pnShField.Append("<l>" + HttpUtility.HtmlEncode(_lastname) + "</l>");
					pnShField.Append("<i>" + HttpUtility.HtmlEncode(ImageFile) + "</i>");
					pnShField.Append("</c>");
					return pnShField.ToString();
				}
				// For example, Id 12 with ClientGroupId -1 gives an "o" that starts "12," and has
				// -1 as its eighth field. parseXMLNode reads these same positions, so any reorder
				// here must be matched there.
				resultString.Append("<c x='" + (int)iCompactType + "' o='" + Id.ToString() + "," + ((short)ClientType).ToString() + "," + ((short)Title).ToString() + "," + ((short)Sex).ToString() + "," + ((short)Ethnicity).ToString() + "," + DateOfBirth.Ticks.ToString() + "," + ((short)Status) + "," + ClientGroupId + "," + ((short)MaritalStatus) + "," + ((short)CurrentStatus) + "," + DefaultUserId + "," + ((short)DifficultyFactor) + "," + DateCreated.Ticks + "," + LastSeen.Ticks + "," + ReferenceLinkId + "," + ((short)ReferenceLinkType) + "," + ((OnConnect) ? "1" : "0") + "," + ((short)ConnectStatus) + "," + DateInfoLastVerified.Ticks + "," + ((short)CommunicationStatus) + "'>");

				//نام - نام خانوادگی بیمار
				pnShField.Append("<f>" + HttpUtility.HtmlEncode(_firstname) + "</f>");
				if (!string.IsNullOrEmpty(_middlename))
				{
					pnShField.Append("<m>" + HttpUtility.HtmlEncode(_middlename) + "</m>");
				}
				pnShField.Append("<l>" + HttpUtility.HtmlEncode(_lastname) + "</l>");
				// The raw _userIds string is written unchanged and parsed back through the UserIds
				// setter on read.
				pnShField.Append("<us>" + HttpUtility.HtmlEncode(UserIds) + "</us>");
				if (iCompactType == CompactType.Enhanced || iCompactType == CompactType.Full)
				{
					pnShField.Append("<i>" + HttpUtility.HtmlEncode(ImageFile) + "</i>");
					pnShField.Append("<n>" + HttpUtility.HtmlEncode(EmergencyName) + "</n>");
					pnShField.Append("<c>" + HttpUtility.HtmlEncode(EmergencyContact) + "</c>");
					pnShField.Append(Org.ToXmlString());
					pnShField.Append(DefOffice.ToXmlString());
					pnShField.Append("<b>" + HttpUtility.HtmlEncode(BirthPlace) + "</b>");
					pnShField.Append("<d>" + HttpUtility.HtmlEncode(DefaultUserName) + "</d>");
					pnShField.Append("<lz>");
					foreach (Location l in Locations)
					{
						pnShField.Append(l.ToXmlString());
					}
					pnShField.Append("</lz>");
					pnShField.Append("<cz>");
					foreach (Contact c in Contacts)
					{
						pnShField.Append(c.ToXmlString());
					}
					pnShField.Append("</cz>");
					pnShField.Append("<az>");
					foreach (ClientAlert cal in Alerts)
					{
						pnShField.Append(cal.ToXmlString());
					}
					pnShField.Append("</az>");
					pnShField.Append("<oz>");
					foreach (Office clo in AssociatedOffices)
					{
						pnShField.Append(clo.ToXmlString());
					}
					pnShField.Append("</oz>");
					pnShField.Append("<t>" + HttpUtility.HtmlEncode(ExtractedTooth) + "</t>");
				}
				// With a key, the whole body is encrypted into one "enc" element; the header with
				// "x" and "o" stays readable.
				if (iCrypt == null)
				{
					resultString.Append(pnShField);
				}
				else
				{
					resultString.Append("<enc>" + Transform.Encrypt(iCrypt, pnShField.ToString()) + "</enc>");
				}
				resultString.Append("</c>");
			}
			catch (Exception ex)
			{
				LogDAO.Write("Client.ToXmlString", "BLUE", ex);
			}
			// After an exception this returns whatever had been appended, which may be an unclosed
			// fragment.
			return (resultString.ToString());
		}

		public override string ToString()
		{
			return FullName;
		}

		public override string ToJsonString()
		{
			// Builds JSON by hand with short keys. Text values go through Tools.HtmlEncode, and
			// numeric values are written bare or quoted as each line shows.
			var json = new StringBuilder();
			//Fill name
			json.Append("{ \"s\":" + ((short)Sex) + ",");
			json.Append(" \"n\":\"" + Tools.HtmlEncode(FirstName) + "\",");
			json.Append(" \"l\":\"" + Tools.HtmlEncode(LastName) + "\",");
			json.Append(" \"nm\":\"" + Tools.HtmlEncode(MiddleNameO) + "\",");
			json.Append(" \"np\":\"" + Tools.HtmlEncode(NickName) + "\",");
			json.Append(" \"plb\":\"" + Tools.HtmlEncode(BirthPlace) + "\",");

			json.Append(" \"b\":\"" + Tools.HtmlEncode(DateOfBirth.ToString("yyyy-MM-dd")) + "\",");
			// "ls" appears only when LastSeen has been set away from DateTime.MinValue.
			if (LastSeen != DateTime.MinValue)
				json.Append(" \"ls\":\"" + Tools.HtmlEncode(LastSeen.ToString("yyyy-MM-dd")) + "\",");
			json.Append(" \"en\":\"" + Tools.HtmlEncode(EmergencyName) + "\",");
			json.Append(" \"ec\":\"" + Tools.HtmlEncode(EmergencyContact) + "\",");
			json.Append(" \"img\":\"" + Tools.HtmlEncode(ImageFile) + "\",");
			json.Append(" \"i\":\"" + Id.ToString() + "\",");

			if (DefOffice != null)
			{
				json.Append(" \"f\":\"" + DefOffice.Id.ToString() + "\",");
			}
			if (Org != null)
			{
				json.Append(" \"o\":\"" + Org.Id.ToString() + "\",");
			}

			//Fill Contacts
			foreach (Contact c in Contacts)
			{
				// Each contact becomes a key named after its type. Two contacts of one type give a
				// repeated key, and the contact value is not encoded.
				json.Append("\"" + c.Type.ToString() + "\":\"" + c.Value + "\",");
			}

			//fill Address
			if (Locations.Count > 0)
			{
				// Only the first location is written, under "add".
				Location lo = Locations[0];
				json.Append(" \"add\":" + lo.ToJsonString() + ",");
			}
			json.Append(" \"type\":" + ((short)ClientType).ToString() + ",");

			//Fill Provider
			json.Append(" \"proIds\":\"" + String.Join(",", UserIdList.Select(p => p.UserId.ToString()).ToArray()) + "\",");

			// Every appended pair ends with a comma, so the last comma is always the trailing one
			// and is removed before the closing brace.
			var nPos = json.ToString().LastIndexOf(',');
			if (nPos >= 0) json.Remove(nPos, 1);

			json.Append("}");
			json.ToString();
			return json.ToString();
		}


		#endregion XML

		/// <summary>
		/// Runs on the garbage collector's finalizer thread and only clears references on this
		/// instance.
		/// </summary>
		~Client()
		{
			Locations = null;
			Contacts = null;
			Alerts = null;
			DefOffice = null;
			FirstName = null;
			MiddleNameO = null;
			NickName = null;
			MiddleName = null;
			LastName = null;
			ImageFile = null;
			EmergencyName = null;
			EmergencyContact = null;
		}
	}
}
