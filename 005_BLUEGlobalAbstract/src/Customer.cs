/*
 * Holds one customer's identity, contact, address and status data and moves it between three
 * forms: a row from a SQL data reader, a compact XML string of <p id='...'> entries under a <c>
 * root, and JSON through the short names on each member. Both XML constructors go through
 * ParseXml, which picks a field by each child's id attribute, and ToXmlString writes the same ids
 * back. Hardware keys are nested under the 'hkz' entry through HardwareKey's own XML methods. The
 * First... accessors create an empty hardware key when the list is empty, so merely reading them,
 * including during JSON serialization, can add a key.
 */
using System;
using System.Diagnostics;
using System.Xml;
using Newtonsoft.Json;
using System.Text;
using BLUE.Global.Abstract.GoogleMap;
using System.Web;

namespace BLUE.Global.Abstract
{
	/// <summary>
	/// The JSON names are fixed by the attributes, so renaming a member keeps the JSON shape, but
	/// editing an attribute string changes it for every reader of existing JSON.
	/// </summary>
	public class Customer : ClassBase
	{
		[JsonProperty("_c2")]
		public Salutation Title;
        [JsonProperty("_c19")]
        public Gender Gender;
        [JsonProperty("_c21")]
        public int Code;
		[JsonProperty("_c25")]
		public bool MissingInfo;
		[JsonProperty("_c1")]
		public int AffId = 1;
        [JsonProperty("_c3")]
        public string Firstname = "";
        [JsonProperty("_c4")]
        public string MiddleName = "";
        [JsonProperty("_c5")]
        public string LastName = "";
        [JsonProperty("_c6")]
        public string Username = "";
        [JsonProperty("_c7")]
        public string Password = "";
        [JsonProperty("_c8")]
        public string Company = "";
        [JsonProperty("_c9")]
        public string Address1 = "";
        [JsonProperty("_c10")]
        public string Address2 = "";
        [JsonProperty("_c11")]
        public string City = "";
        [JsonProperty("_c12")]
        public string Country = "";
        [JsonProperty("_c13")]
        public string StateProvince = "";
        [JsonProperty("_c14")]
        public string ZipCode = "";
        [JsonProperty("_c15")]
        public string OfficeNum = "";
        [JsonProperty("_c16")]
        public string OtherNum = "";
        [JsonProperty("_c17")]
        public string FaxNum = "";
        [JsonProperty("_c18")]
        public string Email = "";
		[JsonProperty("_c20")]
		public bool CanSend = true;
		[JsonProperty("_c22")]
		public DateTime DateCreated = DateTime.MinValue;
		[JsonProperty("_c23")]
		public DateTime DateActivated = DateTime.MaxValue;
		[JsonProperty("_c24")]
		public GLatLng LatLng = new GLatLng();
		[JsonProperty("_c26")]
		public System.Collections.Generic.List<HardwareKey> HardwareKeys = new System.Collections.Generic.List<HardwareKey>();
		
		/// <summary>
		/// Title starts as Dr, Gender as Male and Code as -1 here; the other constructors don't
		/// chain to this one, so they don't get these defaults.
		/// </summary>
		public Customer()
		{
			this.Title = Salutation.Dr;
			this.Firstname = "";
			this.MiddleName = "";
			this.LastName = "";
			this.Company = "";
			this.Gender = Gender.Male;
			this.Username = "";
			this.Password = "";
			this.Address1 = "";
			this.Address2 = "";
			this.Country = "";
			this.StateProvince = "";
			this.City = "";
			this.ZipCode = "";
			this.OfficeNum = "";
			this.OtherNum = "";
			this.Email = "";
			this.CanSend = true;
			this.Code = -1;
		}
		/// <summary>
		/// Builds 'Title. First Last', skipping empty parts and never using MiddleName; e.g. Dr,
		/// 'Ann', 'Lee' gives 'Dr. Ann Lee', None with only 'Lee' gives 'Lee', and Dr with both
		/// names empty gives 'Dr. ' with a trailing space.
		/// </summary>
		[JsonProperty("_c27")]
		public string Fullname
		{
			get
			{
				StringBuilder lFullname = new StringBuilder();
				if(this.Title != Salutation.None)
					lFullname.Append(this.Title.ToString() + ". ");
				if(this.Firstname != "")
				{
					lFullname.Append(this.Firstname);
					// The space is added only when a last name follows, so a lone first name gets
					// no trailing space.
					if (this.LastName != "")
						lFullname.Append(" ");
				}
				if(this.LastName != "")
					lFullname.Append(this.LastName);
				return lFullname.ToString();
			}
		}
		/// <summary>
		/// An empty string parses nothing, and a load or parse error is logged with the fields set
		/// before it kept. Code stays 0 and Title and Gender stay at their enum zero values unless
		/// the XML supplies them.
		/// </summary>
		public Customer(string iXmlString)
		{
			try
			{
				if(iXmlString != "")
				{
					XmlDocument xmlDoc2 = new XmlDocument();
					xmlDoc2.LoadXml(iXmlString);
					ParseXml(xmlDoc2.DocumentElement);
				}
			}
			catch(Exception ex)
			{
                Logger.Write("Customer.FromXMLString", "BLUE", ex, EventLogEntryType.Error);
			}
		}
		/// <summary>
		/// Unlike the string constructor, errors from ParseXml reach the caller here.
		/// </summary>
		public Customer(XmlNode iXmlNode)
		{
			ParseXml(iXmlNode);
		}
		
		/// <summary>
		/// Reads one row by column name with no try block, so a missing column or a DBNull in a
		/// numeric or date column throws to the caller, while a DBNull in a text column becomes an
		/// empty string through ToString. HardwareKeys, LatLng and Code are not read, so the key
		/// list starts empty and Code stays 0.
		/// </summary>
		public Customer(System.Data.SqlClient.SqlDataReader iReader)
		{
			Id = Convert.ToInt32(iReader["id"]);
			AffId = Convert.ToInt32(iReader["affiliate_id"]);
			Title = (Salutation)Convert.ToInt16(iReader["title_id"]);
			Firstname = iReader["firstName"].ToString();
			MiddleName = iReader["middleName"].ToString();
			LastName = iReader["lastName"].ToString();
			Username = iReader["userName"].ToString();
			Password = iReader["password"].ToString();
			Company = iReader["company"].ToString();
			Address1 = iReader["address1"].ToString();
			Address2 = iReader["address2"].ToString();
			City = iReader["city"].ToString();
			StateProvince = iReader["state"].ToString();
			Country = iReader["country"].ToString();
			ZipCode = iReader["postalCode"].ToString();
			OfficeNum = iReader["officeNum"].ToString();
			OtherNum = iReader["otherNum"].ToString();
			FaxNum = iReader["faxNum"].ToString();
			Email = iReader["email"].ToString();
			Gender = (Gender)Convert.ToInt16(iReader["gender_id"]);
			// canSend is read as a number, so any nonzero value gives true; e.g. 2 gives true and
			// 0 false.
			CanSend = Convert.ToBoolean(Convert.ToInt16(iReader["canSend"]));
			Status = (StatusType)Convert.ToInt16(iReader["status_id"]);
			DateCreated = Convert.ToDateTime(iReader["dateCreated"]);
			DateActivated = Convert.ToDateTime(iReader["dateActivated"]);
		}
		/// <summary>
		/// Every child node must carry an id attribute; its value picks the field and ids with no
		/// case are skipped. TryParse stores 0 on failure, so a non-numeric 'id' sets Id to 0 and a
		/// bad 'sex' gives Gender's zero value instead of keeping the old one.
		/// </summary>
		private void ParseXml(XmlNode iNode)
		{
			short lTemp;
			long lLong;
			foreach(XmlNode node in iNode.ChildNodes) 
			{
				string tag = node.Attributes["id"].Value;
				switch(tag)
				{
					case "id": Int32.TryParse(node.InnerText,out Id); break;
					case "aid": Int32.TryParse(node.InnerText,out AffId); break;
					// Both 'ttl' and 'tit' set Title; ToXmlString writes 'tit'.
					case "ttl": 
					case "tit":
						Int16.TryParse(node.InnerText,out lTemp);
						Title = (Salutation)lTemp;
						break;
					// ToXmlString HtmlEncodes these values, so they are HtmlDecoded after the XML
					// parser has resolved its own entities.
					case "fst": Firstname = HttpUtility.HtmlDecode(node.InnerText);break;
					case "mid": MiddleName = HttpUtility.HtmlDecode(node.InnerText);break;
					case "lst": LastName = HttpUtility.HtmlDecode(node.InnerText);break;
					case "usr": Username = HttpUtility.HtmlDecode(node.InnerText);break;
					case "pss": Password = HttpUtility.HtmlDecode(node.InnerText);break;
					case "cmp": Company = HttpUtility.HtmlDecode(node.InnerText);break;
					case "ad1": Address1 = HttpUtility.HtmlDecode(node.InnerText);break;
					case "ad2": Address2 = HttpUtility.HtmlDecode(node.InnerText);break;
					case "cty": City = HttpUtility.HtmlDecode(node.InnerText);break;
					case "cny": Country = HttpUtility.HtmlDecode(node.InnerText);break;
					case "stt": StateProvince = HttpUtility.HtmlDecode(node.InnerText);break;
					case "zip": ZipCode = HttpUtility.HtmlDecode(node.InnerText);break;
					case "off": OfficeNum = HttpUtility.HtmlDecode(node.InnerText);break;
					case "oth": OtherNum = HttpUtility.HtmlDecode(node.InnerText);break;
					case "fax": FaxNum = HttpUtility.HtmlDecode(node.InnerText);break;
					case "eml": Email = HttpUtility.HtmlDecode(node.InnerText);break;
					case "sex": 
						Int16.TryParse(node.InnerText,out lTemp);
						Gender = (Gender)lTemp;
						break;
					// Only the exact text '1' gives true; '0', 'true' or an empty element all give
					// false.
					case "snd": CanSend = node.InnerText == "1";break;
					case "sta": 
						Int16.TryParse(node.InnerText,out lTemp);
						Status = (StatusType)lTemp;
						break;
					case "cod": Int32.TryParse(node.InnerText,out Code);break;
					// Dates travel as Ticks: '0' or unparsable text gives DateTime.MinValue, a
					// negative or too large count throws from the DateTime constructor, and the
					// rebuilt value has DateTimeKind.Unspecified whatever kind was written.
					case "cre": 
						Int64.TryParse(node.InnerText,out lLong);
						DateCreated = new DateTime(lLong);
						break;
					case "act":
						Int64.TryParse(node.InnerText,out lLong);
						DateActivated = new DateTime(lLong);
						break;
					// Each child of 'hkz' becomes one HardwareKey, appended after any keys already
					// in the list.
					case "hkz":
						foreach(XmlNode lhNode in node.ChildNodes)
						{
							HardwareKey lhk = new HardwareKey(lhNode);
							HardwareKeys.Add(lhk);
						}
						break;
				}
			}
		}
		/// <summary>
		/// Address2, FaxNum and both dates keep their initializers, Username and Password are
		/// blank, and Code is -1.
		/// </summary>
		public Customer(
			Salutation iSal,
			string iFirstName,
			string iMiddleName,
			string iLastName,
			string iCompany,
			string iAddress,
			string iCountry,
			string iProvince,
			string iCity,
			string iZip,
			string iOffice,
			string iOther,
			string iEmail,
			Gender iGender)
		{
			Title = iSal;
			Firstname = iFirstName;
			MiddleName = iMiddleName;
			LastName = iLastName;
			Company = iCompany;
			Gender = iGender;
			Username = "";
			Password = "";
			Address1 = iAddress;
			Country = iCountry;
			StateProvince = iProvince;
			City = iCity;
			ZipCode = iZip;
			OfficeNum = iOffice;
			OtherNum = iOther;
			Email = iEmail;
			CanSend = true;
			Code = -1;
		}
		/// <summary>
		/// Reading this getter adds an empty HardwareKey when the list is empty, so a read, or JSON
		/// serialization reading _c28 to _c31, leaves one entry that ToXmlString then writes. The
		/// setter replaces the first key, or adds the value as the only one.
		/// </summary>
		[JsonProperty("_c28")]
		public HardwareKey FirstHardwareKey
		{
			get
			{
				if(this.HardwareKeys.Count == 0)
					this.HardwareKeys.Add(new HardwareKey());
				return this.HardwareKeys[0];
			}
			set
			{
				if(this.HardwareKeys.Count == 0)
					this.HardwareKeys.Add(value);
				else
					this.HardwareKeys[0] = value;
			}
		}
		[JsonProperty("_c29")]
		public Terminal FirstTerminal
		{
			get
			{
				return FirstHardwareKey.FirstTerminal;
			}
		}
		/// <summary>
		/// ServerIP and ServerPort come only from the first key, so with several keys only the
		/// first one's server is reported.
		/// </summary>
		[JsonProperty("_c30")]
		public string ServerIP { get { return this.FirstHardwareKey.ServerIP; } }
		[JsonProperty("_c31")]
		public int ServerPort { get { return this.FirstHardwareKey.ServerPort; } }
		/// <summary>
		/// Writes each field as &lt;p id='code'&gt;value&lt;/p&gt; inside &lt;c&gt;, using the ids
		/// ParseXml reads; text is HtmlEncoded so markup characters can't break an element, enums
		/// and flags are written as numbers and dates as Ticks.
		/// </summary>
		public override string ToXmlString(CompactType iCompactType)
		{
			
			StringBuilder lXml = new StringBuilder();
			lXml.Append("<c>");
			try
			{
				lXml.Append("<p id='id'>" + this.Id.ToString() + "</p>");
				lXml.Append("<p id='aid'>" + this.AffId.ToString() + "</p>");
				lXml.Append("<p id='tit'>" + ((short)this.Title).ToString() + "</p>");
				lXml.Append("<p id='fst'>" + HttpUtility.HtmlEncode(this.Firstname) + "</p>");
				lXml.Append("<p id='mid'>" + HttpUtility.HtmlEncode(this.MiddleName) + "</p>");
				lXml.Append("<p id='lst'>" + HttpUtility.HtmlEncode(this.LastName) + "</p>");
				lXml.Append("<p id='usr'>" + HttpUtility.HtmlEncode(this.Username) + "</p>");
				lXml.Append("<p id='pss'>" + HttpUtility.HtmlEncode(this.Password) + "</p>");
				lXml.Append("<p id='cmp'>" + HttpUtility.HtmlEncode(this.Company) + "</p>");
				lXml.Append("<p id='ad1'>" + HttpUtility.HtmlEncode(this.Address1) + "</p>");
				lXml.Append("<p id='ad2'>" + HttpUtility.HtmlEncode(this.Address2) + "</p>");
				lXml.Append("<p id='cty'>" + HttpUtility.HtmlEncode(this.City) + "</p>");
				lXml.Append("<p id='cny'>" + HttpUtility.HtmlEncode(this.Country) + "</p>");
				lXml.Append("<p id='stt'>" + HttpUtility.HtmlEncode(this.StateProvince) + "</p>");
				lXml.Append("<p id='zip'>" + HttpUtility.HtmlEncode(this.ZipCode) + "</p>");
				lXml.Append("<p id='off'>" + HttpUtility.HtmlEncode(this.OfficeNum) + "</p>");
				lXml.Append("<p id='oth'>" + HttpUtility.HtmlEncode(this.OtherNum) + "</p>");
				lXml.Append("<p id='fax'>" + HttpUtility.HtmlEncode(this.FaxNum) + "</p>");
				lXml.Append("<p id='eml'>" + HttpUtility.HtmlEncode(this.Email) + "</p>");
				lXml.Append("<p id='sex'>" + ((short)this.Gender).ToString() + "</p>");
				lXml.Append("<p id='snd'>" + (this.CanSend ? 1 : 0).ToString() + "</p>");
				lXml.Append("<p id='sta'>" + ((short)this.Status).ToString() + "</p>");
				lXml.Append("<p id='cod'>" + this.Code.ToString() + "</p>");
				lXml.Append("<p id='cre'>" + this.DateCreated.Ticks.ToString() + "</p>");
				lXml.Append("<p id='act'>" + this.DateActivated.Ticks.ToString() + "</p>");
				lXml.Append("<p id='ll'>" + this.LatLng.Lat.ToString() + "," + this.LatLng.Lng.ToString() + "</p>");

				lXml.Append("<p id='hkz'>");
				// HardwareKeys is a public field that callers can replace, so a null list is
				// allowed here and gives an empty 'hkz' entry.
				if(this.HardwareKeys != null)
					foreach(HardwareKey cThi in this.HardwareKeys)
						lXml.Append(cThi.ToXmlString());
				lXml.Append("</p>");
			}
			catch(Exception ex)
			{
                // The exception is logged and the root is still closed below, so the caller gets
                // the entries built before the failure.
                Logger.Write("Customer.ToXmlString", "BLUE", ex, EventLogEntryType.Error);
			}
			lXml.Append("</c>");
			return lXml.ToString();
		}
	}

    public static class Ramz
    {
        public static string spRamz = "SP_RAMZ_PLACEHOLDER";
        /// <summary>
        /// Arrays of 32 and 16 bytes allocated at type initialization; the fields are public and
        /// not readonly, so any code can replace or change them.
        /// </summary>
        public static byte[] dnaRamz = new byte[32];
        public static byte[] rnaRamz = new byte[16];
    }
}
