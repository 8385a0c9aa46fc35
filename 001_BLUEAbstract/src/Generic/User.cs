/*
 * Holds one user account: name and credential strings, privileges, organization and default
 * office, role enums and flags. It reads and writes that state in several forms: a SqlDataReader
 * row, compact or property-list XML, a Flash-style property object, hand-built JSON fragments, and
 * Newtonsoft JSON through the short "_uN" keys. Database values enter through the reader
 * constructor, which runs the user name, password, privilege and college privilege through
 * Transform.Decrypt. XML enters through parseXMLNode, which reads the layouts ToXmlString and
 * ToFlashObject write, so the field order of the comma-separated "o" attribute must match on both
 * sides. Equality and hashing rest on Id alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Drawing;
using System.Data.SqlClient;
using System.Web;
using System.Diagnostics;
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using BLUE.Abstract;

namespace BLUE.Abstract.Generic
{
	/// <summary>
	/// Names, contact fields, Id, Status, Title, Sex and ImageFile are inherited from Provider;
	/// this class adds account, role and location data.
	/// </summary>
	public class User : Provider
	{
		#region members
			/// <summary>
			/// The "_uN" keys are the Newtonsoft wire names. Renaming or renumbering one stops JSON
			/// written earlier from filling that field on deserialization.
			/// </summary>
			[Newtonsoft.Json.JsonProperty("_u1")]
		public string UserName = "";
			[Newtonsoft.Json.JsonProperty("_u2")]
		public string Password = "";
			[Newtonsoft.Json.JsonProperty("_u3")]
		public UserPrivilege Priv = new UserPrivilege();
			[Newtonsoft.Json.JsonProperty("_u4")]
		public Organization Org = new Organization();
			[Newtonsoft.Json.JsonProperty("_u5")]
		public Office DefOffice = new Office();
			[Newtonsoft.Json.JsonProperty("_u6")]
		public UserTypes UserType;
			[Newtonsoft.Json.JsonProperty("_u7")]
		public UserLevels UserLevel;
			[Newtonsoft.Json.JsonProperty("_u8")]
		public UserStatusTypes UserStatus;
			[Newtonsoft.Json.JsonProperty("_u9")]
		public DateTime LastIn = DateTime.Now;
			[Newtonsoft.Json.JsonProperty("_u10")]
		public DateTime Since = DateTime.Now;
			[Newtonsoft.Json.JsonProperty("_u11")]
		public bool IsFixed = false;
			[Newtonsoft.Json.JsonProperty("_u12")]		
		public bool IsProvider = true;
			[Newtonsoft.Json.JsonProperty("_u13")]
		public bool IsSuper = false;
			[Newtonsoft.Json.JsonProperty("_u14")]
		public UserType UserTypeN = new UserType();
			[Newtonsoft.Json.JsonProperty("_u15")]
		public string DAP_Id = "";
			[Newtonsoft.Json.JsonProperty("_u16")]
		public Specialty Specialty = Specialty.General_Practitioners;
		/// <summary>
		/// Carries no JsonProperty of its own: it reaches JSON only as the comma string exposed by
		/// AssociatedUsersDB under "_u21".
		/// </summary>
		List<int> _associatedProviderIds = new List<int>();
			[Newtonsoft.Json.JsonProperty("_u20")]
		public List<int> OfficeIds = new List<int>();

		//addForWebChart////////////
			[Newtonsoft.Json.JsonProperty("_u22")]
		public QuestionStatus iQuestionStatus =  BLUE.Abstract.QuestionStatus.NotSet;
			[Newtonsoft.Json.JsonProperty("_u23")]
		public Tuple<int, QuestionStatus> QuestionStatus = new Tuple<int, QuestionStatus>(-1, BLUE.Abstract.QuestionStatus.NotSet);
			[Newtonsoft.Json.JsonProperty("_u24")]
		public ConnectItem Parking = new ConnectItem();
			[Newtonsoft.Json.JsonProperty("_u25")]
		public SpecialtyUS SpecialtyUSA = SpecialtyUS.Undefined;
			[Newtonsoft.Json.JsonProperty("_u26")]
		public string TIN = "";
			[Newtonsoft.Json.JsonProperty("_u27")]
		public string LicenseNo = "";
		//end/////////////////////

			[Newtonsoft.Json.JsonProperty("_u28")]
		//for dsigner
		public CollegePrivilege CollegePriv = new CollegePrivilege();
			/// <summary>
			/// -1 stands for no modifier, the value the reader constructor assigns when modby_id is
			/// DBNull.
			/// </summary>
			[Newtonsoft.Json.JsonProperty("_u29")]
		public int ModifiedBy = -1;
		#endregion members

		#region static
		/// <summary>
		/// Only the four listed user types get their own colour; any other value, including
		/// undefined casts, falls to Gray.
		/// </summary>
		static public Color UserColor(UserTypes iType)
		{
			switch (iType)
			{
				case UserTypes.Doctor: return Color.Black;
				case UserTypes.Hygienist: return Color.FromArgb(91, 145, 76);
				case UserTypes.Assistant: return Color.FromArgb(106, 81, 138);
				case UserTypes.Receptionist: return Color.FromArgb(45, 123, 168);
				default: return Color.Gray;
			}
		}

		/// <summary>
		/// The file name is "prf" plus the type name plus a gender suffix. Female becomes the digit
		/// "2"; every other gender uses its enum name, so a male Doctor gives "prfDoctorMale.jpg"
		/// and a female one "prfDoctor2.jpg".
		/// </summary>
		static public string UserImageName(UserTypes iUserType, Gender iGender)
		{
			return "prf" + iUserType.ToString() + ((iGender == Gender.Female ? "2" : iGender.ToString()) + ".jpg");
		}
		#endregion

		#region properties

		/// <summary>
		/// Computed from UserLevel and UserType and written to JSON as "_u17". The empty setter
		/// lets deserialization assign the key without error, but the incoming value is thrown
		/// away.
		/// </summary>
		[Newtonsoft.Json.JsonProperty("_u17")]
		public string FullJobTitle
		{
			get
			{
				return UserLevel.ToString() + " " + this.UserType.ToString();
			}
			set { }
		}

		/// <summary>
		/// Same empty-setter pattern as FullJobTitle, but kept out of JSON entirely.
		/// </summary>
		[Newtonsoft.Json.JsonIgnore]
		public string JobType
		{
			get
			{
				return this.UserType.ToString();
			}
			set { }
		}

		[Newtonsoft.Json.JsonIgnore]
		public List<int> AssociatedProviderIds
		{
			get
			{
				return _associatedProviderIds;
			}
			set
			{
				_associatedProviderIds = value;
			}
		}

		/// <summary>
		/// The getter joins the ids with commas, so [3, 7] gives "3,7" and an empty list gives "".
		/// The setter strips one trailing comma, so "3,7," also yields [3, 7], and an empty string
		/// resets to an empty list. Any non-integer entry makes int.Parse throw.
		/// </summary>
		[Newtonsoft.Json.JsonProperty("_u21")]
		public string AssociatedUsersDB
		{
			get
			{
				return string.Join(",", _associatedProviderIds.Select(n => n.ToString()).ToArray());
			}
			set
			{
				if (value.Length > 0)
				{
					if (value[value.Length - 1] == ',')
						_associatedProviderIds = value.Substring(0, value.Length - 1).Split(',').Select(int.Parse).ToList();
					else
						_associatedProviderIds = value.Split(',').Select(int.Parse).ToList();
				}
				else
					_associatedProviderIds = new List<int>();
			}
		}

		/// <summary>
		/// Exposes UserName in its Transform.Encrypt form under the Ramz keys; assigning stores the
		/// Transform.Decrypt result. ToXmlString and parseXMLNode use it so the compact "u" element
		/// carries the transformed form.
		/// </summary>
		string _username
		{
			get { return Transform.Encrypt(this.UserName, Ramz.dnaRamz, Ramz.rnaRamz); }
			set { this.UserName = Transform.Decrypt(value, Ramz.dnaRamz, Ramz.rnaRamz); }
		}

		/// <summary>
		/// Same round trip as _username, applied to Password for the "p" element.
		/// </summary>
		string _password
		{
			get { return Transform.Encrypt(this.Password, Ramz.dnaRamz, Ramz.rnaRamz); }
			set { this.Password = Transform.Decrypt(value, Ramz.dnaRamz, Ramz.rnaRamz); }
		}

		/// <summary>
		/// Packs three US fields as "specialty|TIN|license|", e.g. numeric specialty 5, TIN "12"
		/// and licence "A9" give "5|12|A9|". It returns "" only when all three are unset. The
		/// setter needs at least three pipe-separated parts; blank or shorter input leaves the
		/// fields unchanged, and a non-numeric first part throws in Convert.ToInt16.
		/// </summary>
		public string US_Extra
		{
			get
			{
				if (string.IsNullOrWhiteSpace(TIN) && string.IsNullOrWhiteSpace(LicenseNo) && SpecialtyUSA == SpecialtyUS.Undefined)
					return "";
				return ((short)SpecialtyUSA).ToString() + "|" + TIN + "|" + LicenseNo + "|";
			}
			set
			{
				if (!string.IsNullOrWhiteSpace(value))
				{
					string[] _vals = value.Split('|');
					if (_vals.Length > 2)
					{
						SpecialtyUSA = (SpecialtyUS)Convert.ToInt16(_vals[0]);
						TIN = _vals[1];
						LicenseNo = _vals[2];
					}
				}
			}
		}
		#endregion

		#region constructors
		/// <summary>
		/// Runs after Provider's constructor so these defaults replace whatever the base set for
		/// Status, Title and Sex.
		/// </summary>
		public User()
			: base()
		{
			Status = StatusType.Active;
			Title = Salutation.Mr;
			Sex = Gender.Male;
		}

		/// <summary>
		/// Fills every field from one row. Any exception is logged through LogDAO and swallowed, so
		/// the caller gets an object holding only the fields assigned before the failing column.
		/// </summary>
		public User(SqlDataReader iReader)
			: base()
		{
			try
			{
				Id = Convert.ToInt32(iReader["id"]);
				Title = (Salutation)Convert.ToInt16(iReader["tTitle_id"]);
				FirstName = iReader["firstName"].ToString();
				MiddleName = iReader["middleName"].ToString();
				LastName = iReader["lastName"].ToString();
				// A stored "-" is kept literally rather than passed to Decrypt; the password
				// column gets the same treatment on the next line.
				UserName = iReader["userName"].ToString() == "-" ? "-" : Transform.Decrypt(iReader["userName"].ToString(), Ramz.dnaRamz, Ramz.rnaRamz);
				Password = iReader["password"].ToString() == "-" ? "-" : Transform.Decrypt(iReader["password"].ToString(), Ramz.dnaRamz, Ramz.rnaRamz);
				ContactNum = iReader["contactNum"].ToString();
				Email = iReader["email"].ToString();
				ImageFile = iReader["imageFile"].ToString();
				Sex = (Gender)Convert.ToInt16(iReader["gender"]);
				Priv.Value = Transform.Decrypt(iReader["privilege"].ToString(), AppSession.SecretKey, AppSession.InitializationVector);
				Org.Id = Convert.ToInt32(iReader["org_id"]);
				DefOffice.Id = Convert.ToInt32(iReader["off_id"]);
				UserType = (UserTypes)Convert.ToInt32(iReader["userType"]);
				UserLevel = (UserLevels)Convert.ToInt32(iReader["userLevel"]);
				UserStatus = (UserStatusTypes)Convert.ToInt32(iReader["userStatus"]);
				LastIn = Convert.ToDateTime(iReader["lastIn"]);
				Since = Convert.ToDateTime(iReader["since"]);
				IsFixed = Convert.ToBoolean(Convert.ToInt16(iReader["isAlways"]));
				IsProvider = Convert.ToBoolean(Convert.ToInt16(iReader["isProvider"]));
				Status = (StatusType)Convert.ToInt32(iReader["status"]);
				// The column must hold a non-null boolean. DBNull makes the as-cast yield null,
				// and .Value then throws into the catch below.
				IsSuper = (iReader["isSuper"] as bool?).Value;
				DAP_Id = (iReader["dap_id"] == System.DBNull.Value) ? "" : iReader["dap_id"].ToString();
				CollegePriv.Value = Transform.Decrypt(iReader["collegepriv"].ToString(), AppSession.SecretKey, AppSession.InitializationVector);
				// Must follow the IsSuper read. It replaces the privilege decrypted from the row
				// with an all-granted UserPrivilege and lifts the chart restriction.
				if (IsSuper)//SUPER USER has ALL PRIVILEGES
				{
					Priv = new UserPrivilege(true);
					Priv.RestrictChart = false;
				}
				// Runs through the property setter, so a trailing comma in the stored list is
				// tolerated.
				AssociatedUsersDB = iReader["associatedUsers"].ToString();
				// A null specialty maps to the enum's zero value rather than throwing.
				Specialty = iReader["specialty"] == System.DBNull.Value ? 0 : (Specialty)Convert.ToInt16(iReader["specialty"]);
				US_Extra = iReader["us_ext"].ToString();
				ModifiedBy = iReader["modby_id"] == System.DBNull.Value ? -1 : Convert.ToInt32(iReader["modby_id"]);
			}
			catch (Exception ex)
			{
				LogDAO.Write("User.Parse", "BLUE", ex, EventLogEntryType.Error, true);
			}
		}

		/// <summary>
		/// No try block here, so parse errors reach the caller. Title, Sex and Status are not
		/// preset as in the parameterless constructor; values the XML omits keep what the field
		/// initializers and Provider leave.
		/// </summary>
		public User(XmlNode iXmlNode, XmlStringTypes iType = XmlStringTypes.UserCompact)
		{
			parseXMLNode(iXmlNode, iType);
		}

		/// <summary>
		/// An empty string skips parsing and leaves the initializer values. Load or parse failures
		/// are logged and swallowed.
		/// </summary>
		public User(string iXmlString, XmlStringTypes iType = XmlStringTypes.UserCompact)
		{
			try
			{
				if (iXmlString != "")
				{
					XmlDocument _xdoc = new XmlDocument();
					_xdoc.LoadXml(iXmlString);
					parseXMLNode(_xdoc.DocumentElement, iType);
				}
			}
			catch (Exception ex)
			{
				LogDAO.Write("User.FromXMLString", "BLUE", ex, EventLogEntryType.Error, true);
			}
		}
        #endregion constructors

        #region protected
        /// <summary>
        /// Reads three layouts. A compact node without "x" is the short outpost form. A compact
        /// node with "x" carries the full comma list and, for x 1 or 2, extra child elements. Any
        /// other iType is a property list keyed by child "id" attributes. Compact numbers use
        /// TryParse, so a bad entry becomes 0 instead of throwing.
        /// </summary>
        protected virtual void parseXMLNode(XmlNode iNode, XmlStringTypes iType)
		{
			if (iType == XmlStringTypes.UserCompact)
			{
				short _tmp = 0;
				long _tmp2 = 0;
				// The "o" attribute must exist in both compact forms; its absence throws here.
				string[] _attr = iNode.Attributes["o"].Value.Split(',');
				// Outpost layout is "id,title,userType[,userTypeN id]", e.g. "12,1,3,4"; the
				// fourth entry is optional.
				if (iNode.Attributes["x"] == null)
				{
					//base
					int.TryParse(_attr[0], out this.Id);
					short.TryParse(_attr[1], out _tmp);
					Title = (Salutation)_tmp;
					short.TryParse(_attr[2], out _tmp);
					UserType = (UserTypes)_tmp;
					if (_attr.Length > 3)
						int.TryParse(_attr[3], out UserTypeN.Id);

					_firstname = HttpUtility.HtmlDecode(iNode["f"].InnerText);
					_lastname = HttpUtility.HtmlDecode(iNode["l"].InnerText);
					this.ImageFile = HttpUtility.HtmlDecode(iNode["i"].InnerText);
				}
				else
				{
					// Convert.ToInt32 throws on a non-numeric "x" value, unlike the TryParse calls
					// around it.
					int xType = Convert.ToInt32(iNode.Attributes["x"].Value);   //type of compact

					//base
					int.TryParse(_attr[0], out this.Id);
					short.TryParse(_attr[1], out _tmp);
					Title = (Salutation)_tmp;
					short.TryParse(_attr[2], out _tmp);
					Sex = (Gender)_tmp;
					short.TryParse(_attr[3], out _tmp);
					UserType = (UserTypes)_tmp;
					short.TryParse(_attr[4], out _tmp);
					UserLevel = (UserLevels)_tmp;
					short.TryParse(_attr[5], out _tmp);
					UserStatus = (UserStatusTypes)_tmp;
					IsFixed = _attr[6] == "1" ? true : false;
					IsProvider = _attr[7] == "1" ? true : false;
					short.TryParse(_attr[8], out _tmp);
					Status = (StatusType)_tmp;
					long.TryParse(_attr[9], out _tmp2);
					// Ticks of 0 give DateTime.MinValue, which is what a Generic string from
					// ToXmlString produces, since it writes 0 for both dates.
					LastIn = new DateTime(_tmp2);
					long.TryParse(_attr[10], out _tmp2);
					Since = new DateTime(_tmp2);
					if (_attr.Length > 11)
						IsSuper = _attr[11] == "1" ? true : false;
					if (_attr.Length > 12)
						int.TryParse(_attr[12], out UserTypeN.Id);
					if (_attr.Length > 13)
					{
						short.TryParse(_attr[13], out _tmp);
						Specialty = (Specialty)_tmp;
					}
					_firstname = HttpUtility.HtmlDecode(iNode["f"].InnerText);
					_lastname = HttpUtility.HtmlDecode(iNode["l"].InnerText);


					// Only these two x values read the image, user name, associations,
					// organization, office and office list; other values stop at the base fields
					// and names.
					if (xType == 1 || xType == 2)
					{
						// Not HtmlDecoded, matching ToXmlString, which writes this element without
						// encoding in the same branch.
						this.ImageFile = iNode["i"].InnerText;
						this._username = HttpUtility.HtmlDecode(iNode["u"].InnerText);
						if (iNode["a"] != null)
							this.AssociatedUsersDB = iNode["a"].InnerText;
						if (iNode["o"] != null)
							Org = new Organization(iNode["o"]);
						if (iNode["of"] != null)
							DefOffice = new Office(iNode["of"]);
						if (xType == 2)
						{
							this._password = HttpUtility.HtmlDecode(iNode["p"].InnerText);
							// Stored as the raw string, with no Decrypt, mirroring the "v" element
							// written from Priv._value.
							Priv._value = iNode["v"].InnerText;
							ContactNum = iNode["n"].InnerText;
							Email = iNode["e"].InnerText;
							if (iNode["da"] != null)
							{
								DAP_Id = HttpUtility.HtmlDecode(iNode["da"].InnerText);
							}
						}
						// Ids are appended to OfficeIds, not replacing it. The empty entry left by
						// the writer's trailing comma is skipped, so "4,9," adds 4 and 9. With no
						// "oi" element the default office id is added instead.
						if (iNode["oi"] != null)
						{
							foreach (string v in iNode["oi"].InnerText.Split(','))
								if (!string.IsNullOrEmpty(v))
									OfficeIds.Add(Convert.ToInt32(v));
						}
						else
							OfficeIds.Add(DefOffice.Id);
					}
				}
			}
			else
			{
				// Matches ToFlashObject's output: each property's InnerText is the text of its
				// inner string or number element. Unknown ids such as "Type" fall through the
				// switch, but a child without an "id" attribute throws.
				foreach (XmlNode _node in iNode.ChildNodes)
				{
					switch (_node.Attributes["id"].Value)
					{
						case "Id": int.TryParse(_node.InnerText, out Id); break;
						case "Title": Title = (Salutation)Convert.ToInt16(_node.InnerText); break;
						case "UserName": UserName = _node.InnerText; break;
						case "Password": Password = _node.InnerText; break;
						case "FirstName": FirstName = _node.InnerText; break;
						case "LastName": LastName = _node.InnerText; break;
						case "ContactNum": ContactNum = _node.InnerText; break;
						case "Email": Email = _node.InnerText; break;
						case "ImageFile": ImageFile = _node.InnerText; break;
						case "Sex": Sex = (Gender)Convert.ToInt16(_node.InnerText); break;
						case "OrgName": Org.Name = HttpUtility.HtmlDecode(_node.InnerText); break;
						case "OffName": DefOffice.Name = HttpUtility.HtmlDecode(_node.InnerText); break;
						case "UserType": UserType = (UserTypes)Convert.ToInt16(_node.InnerText); break;
						case "UserLevel": UserLevel = (UserLevels)Convert.ToInt16(_node.InnerText); break;
						case "UserStatus": UserStatus = (UserStatusTypes)Convert.ToInt16(_node.InnerText); break;
						case "LastIn": LastIn = new DateTime(Convert.ToInt64(_node.InnerText)); break;
						case "Since": Since = new DateTime(Convert.ToInt64(_node.InnerText)); break;
						case "IsFixed": IsFixed = _node.InnerText == "1"; break;
						case "IsProvider": IsProvider = _node.InnerText == "1"; break;
						case "Status": Status = (StatusType)Convert.ToInt16(_node.InnerText); break;
					}
				}
			}
			// IsSuper is set only by the compact x layout or an earlier assignment; a super user
			// always ends with charts unrestricted.
			if (IsSuper && Priv != null)
				Priv.RestrictChart = false;
		}
		#endregion protected

		#region overrides
		/// <summary>
		/// The early return for User2Outpost writes no "x" attribute, so parseXMLNode reads it back
		/// through the outpost branch. On an exception the log is written and the partial, possibly
		/// unclosed, text built so far is returned.
		/// </summary>
		public override string ToXmlString(CompactType iCompactType)
		{
			StringBuilder _sb = new StringBuilder();

			try
			{
				if (iCompactType == CompactType.User2Outpost)
				{
					_sb.Append("<u o='" + Id.ToString() + "," + ((short)Title).ToString() + "," + ((short)this.UserType).ToString() + "," + UserTypeN.Id.ToString() + "'>");
					_sb.Append("<f>" + HttpUtility.HtmlEncode(_firstname) + "</f>");
					_sb.Append("<l>" + HttpUtility.HtmlEncode(_lastname) + "</l>");
					_sb.Append("<i>" + HttpUtility.HtmlEncode(this.ImageFile) + "</i>");

					_sb.Append("</u>");
					return _sb.ToString();
				}
				else if (iCompactType == CompactType.Generic)
				{
					// Uses the same 14-entry "o" order as the full branch, but writes 0 for both
					// date ticks and no image, login or location elements.
					_sb.Append("<u x='" + ((int)iCompactType).ToString() + "' o='" + Id.ToString() + "," + ((short)Title).ToString() + "," + ((short)Sex).ToString() + "," + ((short)this.UserType).ToString() + "," + ((short)UserLevel).ToString() + "," + ((short)UserStatus).ToString() + ",");
					_sb.Append((IsFixed ? 1 : 0).ToString() + "," + (IsProvider ? 1 : 0).ToString() + "," + ((short)Status).ToString() + ",0,0," + (IsSuper ? 1 : 0).ToString() + "," + UserTypeN.Id.ToString() + "," + ((short)Specialty).ToString() + "'>");
					_sb.Append("<f>" + HttpUtility.HtmlEncode(_firstname) + "</f>");
					_sb.Append("<l>" + HttpUtility.HtmlEncode(_lastname) + "</l>");
					_sb.Append("</u>");
				}
				else
				{
					_sb.Append("<u x='" + ((int)iCompactType).ToString() + "' o='" + Id.ToString() + "," + ((short)Title).ToString() + "," + ((short)Sex).ToString() + "," + ((short)this.UserType).ToString() + "," + ((short)UserLevel).ToString() + "," + ((short)UserStatus).ToString() + ",");
					_sb.Append((IsFixed ? 1 : 0).ToString() + "," + (IsProvider ? 1 : 0).ToString() + "," + ((short)Status).ToString() + "," + LastIn.Ticks.ToString() + "," + Since.Ticks.ToString() + "," + (IsSuper ? 1 : 0).ToString() + "," + UserTypeN.Id.ToString() + "," + ((short)Specialty).ToString() + "'>");
					_sb.Append("<f>" + HttpUtility.HtmlEncode(_firstname) + "</f>");
					_sb.Append("<l>" + HttpUtility.HtmlEncode(_lastname) + "</l>");
					// Written unencoded, matching the undecoded read of "i" in parseXMLNode.
					_sb.Append("<i>" + this.ImageFile + "</i>");
					_sb.Append("<u>" + HttpUtility.HtmlEncode(_username) + "</u>");
					// An empty association list omits "a", and the parser then leaves the list
					// untouched.
					if (!string.IsNullOrEmpty(this.AssociatedUsersDB))
						_sb.Append("<a>" + this.AssociatedUsersDB + "</a>");
					_sb.Append(Org.ToXmlString(CompactType.User));
					_sb.Append(DefOffice.ToXmlString(CompactType.User));
					// Only User2 adds the password, privilege, contact and "da" elements that the
					// parser reads when x equals 2.
					if (iCompactType == CompactType.User2)
					{
						_sb.Append("<p>" + HttpUtility.HtmlEncode(_password) + "</p>");
						_sb.Append("<v>" + Priv._value + "</v>");
						_sb.Append("<n>" + ContactNum + "</n>");
						_sb.Append("<e>" + Email + "</e>");
						_sb.Append("<da>" + HttpUtility.HtmlEncode(DAP_Id) + "</da>");
					}
					// Each id is followed by a comma, e.g. [4, 9] gives "<oi>4,9,</oi>". With no
					// ids the element is omitted, so a reader falls back to DefOffice.Id.
					if (OfficeIds.Count > 0)
					{
						_sb.Append("<oi>");
						foreach (int _id in OfficeIds)
							_sb.Append(_id.ToString() + ",");
						_sb.Append("</oi>");
					}


					_sb.Append("</u>");
				}
			}
			catch (Exception ex)
			{
				LogDAO.Write("User.ToXmlString", "BLUE", ex, EventLogEntryType.Error, true);
			}

			return _sb.ToString();
		}

		/// <summary>
		/// Builds the property-list XML read by parseXMLNode's non-compact branch. String values
		/// are inserted as-is, without HtmlEncode. The closing tag is appended outside the try, so
		/// even after a logged exception the object element is closed.
		/// </summary>
		public override string ToFlashObject()
		{
			StringBuilder _sb = new StringBuilder();
			_sb.Append("<object>");

			try
			{
				_sb.Append("<property id='Type'><string>User</string></property>");
				_sb.Append("<property id='Id'><number>" + Id.ToString() + "</number></property>");
				_sb.Append("<property id='Title'><number>" + ((short)Title).ToString() + "</number></property>");
				_sb.Append("<property id='UserName'><string>" + UserName + "</string></property>");
				_sb.Append("<property id='Password'><string>" + Password + "</string></property>");
				_sb.Append("<property id='FirstName'><string>" + FirstName + "</string></property>");
				_sb.Append("<property id='LastName'><string>" + LastName + "</string></property>");
				_sb.Append("<property id='ContactNum'><string>" + ContactNum + "</string></property>");
				_sb.Append("<property id='Email'><string>" + Email + "</string></property>");
				_sb.Append("<property id='ImageFile'><string>" + ImageFile + "</string></property>");
				_sb.Append("<property id='Sex'><number>" + ((short)Sex).ToString() + "</number></property>");
				_sb.Append("<property id='OrgName'><string>" + Org.Name + "</string></property>");
				_sb.Append("<property id='OffName'><string>" + DefOffice.Name + "</string></property>");
				_sb.Append("<property id='UserType'><number>" + ((short)this.UserType).ToString() + "</number></property>");
				_sb.Append("<property id='UserLevel'><number>" + ((short)UserLevel).ToString() + "</number></property>");
				_sb.Append("<property id='UserStatus'><number>" + ((short)UserStatus).ToString() + "</number></property>");
				_sb.Append("<property id='LastIn'><number>" + LastIn.Ticks.ToString() + "</number></property>");
				_sb.Append("<property id='Since'><number>" + Since.Ticks.ToString() + "</number></property>");
				_sb.Append("<property id='IsFixed'><number>" + (IsFixed ? 1 : 0).ToString() + "</number></property>");
				_sb.Append("<property id='IsProvider'><number>" + (IsProvider ? 1 : 0).ToString() + "</number></property>");
				_sb.Append("<property id='Status'><number>" + ((short)Status).ToString() + "</number></property>");
			}
			catch (Exception ex)
			{
				LogDAO.Write("User.ToXmlString", "BLUE", ex, EventLogEntryType.Error, true);
			}

			_sb.Append("</object>");
			return _sb.ToString();
		}

		/// <summary>
		/// Base and Full return bare comma-separated "key":"value" pairs with no surrounding
		/// braces, for the caller to embed. Every other type returns a complete braced object.
		/// Numbers are quoted as strings.
		/// </summary>
		public override string ToJsonString(CompactType iCompactType)
		{
			StringBuilder _sb = new StringBuilder();
			string _imageFile = ImageFile;
			// Used only by the last branch for "spt"; Base and Full write Specialty.ToString()
			// instead.
			string _statusDesc = Tools.GetEnumDescription(Specialty);
			try
			{
				if (iCompactType == CompactType.Base)
				{
					_sb.Append("\"n\":\"" + Tools.HtmlEncode(FullName) + "\",\"n1\":\"" + Tools.HtmlEncode(FirstName) + " " + Tools.HtmlEncode(LastName) + "\",\"tit\":\"" + Title.ToString() + "\",\"st\":\"" + Status.ToString() + "\",\"Jt\":\"" + Tools.HtmlEncode(FullJobTitle) + "\",");
					_sb.Append("\"UG\":\"" + ((int)UserType).ToString() + "\",\"UGt\":\"" + UserType.ToString() + "\",\"sp\":\"" + ((int)Specialty).ToString() + "\",\"spt\":\"" + Specialty.ToString() + "\",\"id\":\"" + Id.ToString() + "\",\"ff\":\"" + _imageFile + "\",\"UST\":\"" + UserStatus.ToString() + "\",");
					_sb.Append("\"offId\":\"" + DefOffice.Id.ToString() + "\",\"offn\":\"" + Tools.HtmlEncode(DefOffice.Name) + "\",\"orgId\":\"" + Org.Id.ToString() + "\",\"gen\":\"" + ((int)Sex).ToString() + "\"");
				}
				else if (iCompactType == CompactType.Full)
				{
					_sb.Append("\"n\":\"" + Tools.HtmlEncode(FirstName) + "\",\"l\":\"" + Tools.HtmlEncode(LastName) + "\",\"c\":\"" + Tools.HtmlEncode(ContactNum) + "\",\"e\":\"" + Tools.HtmlEncode(Email) + "\",\"usn\":\"" + Tools.HtmlEncode(UserName) + "\",\"lv\":\"" + ((int)UserLevel).ToString() + "\",\"lvt\":\"" + UserLevel.ToString() + "\",\"sp\":\"" + ((int)Specialty).ToString() + "\",");
					_sb.Append("\"spt\":\"" + Specialty.ToString() + "\",\"st\":\"" + Status.ToString() + "\",\"Jt\":\"" + Tools.HtmlEncode(FullJobTitle) + "\",\"UG\":\"" + ((int)UserType).ToString() + "\",\"UGt\":\"" + UserType.ToString() + "\",\"id\":\"" + Id.ToString() + "\",");
					_sb.Append("\"ff\":\"" + _imageFile + "\",\"UST\":\"" + UserStatus.ToString() + "\",\"offId\":\"" + DefOffice.Id.ToString() + "\",\"offn\":\"" + Tools.HtmlEncode(DefOffice.Name) + "\",\"orgId\":\"" + Org.Id.ToString() + "\",\"gen\":\"" + ((int)Sex).ToString() + "\"");
				}
				else
				{
					// Name, job title and the enum texts are the only fields here; image file and
					// enum names are not encoded.
					_sb.Append("{\"n\":\"" + Tools.HtmlEncode(FullName) + "\",\"st\":\"" + Status.ToString() + "\",\"Jt\":\"" + Tools.HtmlEncode(FullJobTitle) + "\",\"UG\":\"" + ((int)UserType).ToString() + "\",\"UGt\":\"" + UserType.ToString() + "\",\"id\":\"" + Id.ToString() + "\",\"sp\":\"" + ((int)Specialty).ToString() + "\",\"spt\":\"" + _statusDesc + "\",");
					_sb.Append("\"ff\":\"" + _imageFile + "\",\"UST\":\"" + UserStatus.ToString() + "\"}");
				}
			}
			catch (Exception ex)
			{
				LogDAO.Write("Student.ToJsonString", "BLUE", ex, EventLogEntryType.Error, true);
			}

			return _sb.ToString();
		}

		public override string ToString()
		{
			return FullName;
		}
		#endregion overrides

		#region destructor
		/// <summary>
		/// Destructor
		/// </summary>
		~User()
		{
			// The finalizer drops the references to the privilege, organization, office and
			// college privilege objects.
			Priv = null;
			Org = null;
			DefOffice = null;
			CollegePriv = null;
		}
		#endregion destructor

		#region methods
		/// <summary>
		/// Two users are equal when their Ids match, whatever their other fields hold. Because the
		/// check casts with "as User", a derived instance can equal a plain User.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;

			User otherItem = obj as User;
			if ((object)otherItem == null)
				return false;

			return Id == otherItem.Id;
		}

		/// <summary>
		/// Hashes the same Id that Equals compares, so equal users share a hash.
		/// </summary>
		public override int GetHashCode()
		{
			return Id.GetHashCode();
		}

		public User CloneUser()
		{
			return (User)Clone();
		}

		/// <summary>
		/// MemberwiseClone is shallow: Priv, Org, DefOffice, CollegePriv and both id lists stay
		/// shared between the copies. Being declared "new", this method runs only when called
		/// through a User-typed reference.
		/// </summary>
		public new object Clone()
		{
			return base.MemberwiseClone() as User;
		}
		#endregion methods
	}
}
