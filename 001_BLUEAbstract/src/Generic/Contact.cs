/*
 * Models one contact entry of a client: a type, a value, a code, verification fields and a
 * preferred flag. It builds entries from SQL rows and compact XML and writes them back to XML or
 * display text. The value is kept lowercased through _value, which also supplies the encrypted
 * text used in the ev column and in XML. Passing an RSAKilid on write wraps the v element in an
 * encrypted e element, and the same key must be passed on read to unwrap it.
 */
using System;

namespace BLUE.Abstract.Generic
{
	public class Contact : BLUE.Global.Abstract.ClassBase
	{
		[Newtonsoft.Json.JsonProperty("_c1")] public int ClientId;
		[Newtonsoft.Json.JsonProperty("_c2")] public ContactType Type;
		[Newtonsoft.Json.JsonProperty("_c3")] public string Value;
		[Newtonsoft.Json.JsonProperty("_c4")] public string Code = "";
		[Newtonsoft.Json.JsonProperty("_c5")] public bool IsVerified = false;
		[Newtonsoft.Json.JsonProperty("_c6")] public System.DateTime DateVerified = DateTime.MinValue;
		[Newtonsoft.Json.JsonProperty("_c7")] public bool IsPreferred = false;
		/// <summary>
		/// Not JSON-tagged here. It lowercases Value before encrypting and again after decrypting,
		/// so "A@B" written through this property is stored as "a@b".
		/// </summary>
		public string _value
		{
			get { return BLUE.Global.Abstract.Transform.Encrypt(this.Value.ToLower(), BLUE.Global.Abstract.Ramz.dnaRamz, BLUE.Global.Abstract.Ramz.rnaRamz); }
			set { this.Value = BLUE.Global.Abstract.Transform.Decrypt(value, BLUE.Global.Abstract.Ramz.dnaRamz, BLUE.Global.Abstract.Ramz.rnaRamz).ToLower(); }
		}


		public Contact()
		{
			this.Type = ContactType.None;
			this.Value = "";
		}

		/// <summary>
		/// Leaves ClientId, Code and the flags at their defaults.
		/// </summary>
		public Contact(System.Int32 iId, ContactType iType, string iValue)
		{
			this.Id = iId;
			this.Type = iType;
			this.Value = iValue;
		}

		/// <summary>
		/// In order for this constructor to perform properly these pre-requisites need to be present:
		/// NEED TO HAVE THE FOLLOWING FIELDS IN THE READER: id, cClient_id, tContact_id, value, code, isVerified, tVerified, bPreferred
		/// </summary>
		public Contact(System.Data.SqlClient.SqlDataReader iReader)
		{
			try
			{
				this.Id = Convert.ToInt32(iReader["id"]);
				this.ClientId = Convert.ToInt32(iReader["cClient_id"]);
				this.Type = (ContactType)Convert.ToInt16(iReader["tContact_id"]);
				// Same column choice as ClientAlert: the decrypted ev column when present and
				// non-null, else the plain value column, which is not lowercased.
				try{
                    if(iReader["ev"] == System.DBNull.Value){
                        this.Value = iReader["value"].ToString();
                    }else{
                        this._value = iReader["ev"].ToString();
                    }
                }catch {
                    this.Value = iReader["value"].ToString();
                }
				this.Code = (iReader["code"] == System.DBNull.Value ? "" : iReader["code"].ToString());
				// The direct casts need non-null bit columns. A null makes the cast throw, and the
				// catch below logs it, leaving the remaining fields at their defaults.
				this.IsVerified = (bool)iReader["isVerified"];
				this.DateVerified = (iReader["tVerified"] == System.DBNull.Value ? System.DateTime.MinValue : Convert.ToDateTime(iReader["tVerified"]));
				this.IsPreferred = (bool)iReader["bPreferred"];
			}
			catch(System.Exception er)
			{
				BLUE.Global.DAO.LogDAO.Write("Contact.Parse", "BLUE", er, System.Diagnostics.EventLogEntryType.Error, true, null);
			}
		}

		public Contact(string iXmlString, BLUE.Global.Abstract.XmlStringTypes iType = BLUE.Global.Abstract.XmlStringTypes.Generic) : this(iXmlString, iType, null) {}

		public Contact(string iXmlString, BLUE.Global.Abstract.XmlStringTypes iType, BLUE.Global.Abstract.RSAKilid iCrypt)
		{
			try
			{
				if(iXmlString != "")
				{
					System.Xml.XmlDocument _xml = new System.Xml.XmlDocument();
					_xml.XmlResolver = null;
					_xml.LoadXml(iXmlString);
					this.parseXMLNode(_xml.DocumentElement, iType, iCrypt);
				}
			}
			catch(System.Exception er)
			{
				BLUE.Global.DAO.LogDAO.Write("Contact.FromXML", "BLUE", er, System.Diagnostics.EventLogEntryType.Error, true, null);
			}
		}

		/// <summary>
		/// Will parse xmlString with D (decrypted) format ONLY...
		/// </summary>
		public Contact(System.Xml.XmlNode iXmlNode, BLUE.Global.Abstract.XmlStringTypes iType = BLUE.Global.Abstract.XmlStringTypes.Generic) : this(iXmlNode, iType, null) {}

		public Contact(System.Xml.XmlNode iXmlNode, BLUE.Global.Abstract.XmlStringTypes iType, BLUE.Global.Abstract.RSAKilid iCrypt)
		{
			this.parseXMLNode(iXmlNode, iType, iCrypt);
		}

		/// <summary>
		/// Attribute o holds id, client id and type, then optionally the verified flag, verified
		/// ticks and the preferred flag. Lists of only three items are accepted, and a flag counts
		/// as true only when it is "1".
		/// </summary>
		private void parseXMLNode(System.Xml.XmlNode iNode, BLUE.Global.Abstract.XmlStringTypes iType, BLUE.Global.Abstract.RSAKilid iCrypt)
		{
			if(iType == BLUE.Global.Abstract.XmlStringTypes.Generic)
			{
				System.Int16 _16 = 0;
				System.Int64 _64 = 0;
				string[] _o = iNode.Attributes["o"].Value.Split(',');
				System.Int32.TryParse(_o[0], out this.Id);
				System.Int32.TryParse(_o[1], out this.ClientId);
				System.Int16.TryParse(_o[2], out _16); this.Type = (ContactType)_16;
				if(_o.Length > 3){
                    this.IsVerified = (_o[3] == "1");
                    System.Int64.TryParse(_o[4], out _64); this.DateVerified = new DateTime(_64);
                }
				if(_o.Length > 5){
					this.IsPreferred = (_o[5] == "1");
				}
				// _root keeps the outer element because c sits outside the encrypted e wrapper.
				System.Xml.XmlNode _root = iNode;
				if(iCrypt != null)
				{
					// Decrypts e in place, replacing its inner XML in the caller's document, so
					// the v element inside can then be read as if unencrypted.
					iNode["e"].InnerXml = BLUE.Global.Abstract.Transform.Decrypt(iCrypt, iNode["e"].InnerXml);
					iNode = iNode["e"];
				}
				// HtmlDecode undoes the escaping added in ToXmlString before the _value setter
				// decrypts and lowercases the text.
				this._value = System.Web.HttpUtility.HtmlDecode(iNode["v"].InnerText);
				if(_root["c"] != null){
                    this.Code = System.Web.HttpUtility.HtmlDecode(_root["c"].InnerText);
                }
       		}
		}


		public override string ToXmlString(BLUE.Global.Abstract.CompactType iCompactType, BLUE.Global.Abstract.RSAKilid iCrypt)
		{
			System.Text.StringBuilder _xml = new System.Text.StringBuilder();
			System.Text.StringBuilder _thisXml = new System.Text.StringBuilder();
			try
			{
				_xml.Append("<ct x='" + ((int)iCompactType).ToString() +
                            "' o='" + 
                            this.Id.ToString() + "," + 
                            this.ClientId.ToString() + "," + 
							((Int16)this.Type).ToString() + "," +
							(IsVerified ? 1 : 0).ToString() + "," +
							this.DateVerified.Ticks.ToString() + "," +
							(IsPreferred ? 1 : 0).ToString() +
							"'>");

                // Code is only escaped, never encrypted, and stays outside any e wrapper.
                _xml.Append("<c>" + System.Web.HttpUtility.HtmlEncode(this.Code) + "</c>");

				// The v element is built separately so that, with a key, the whole fragment rather
				// than just its text is encrypted into e.
				_thisXml.Append("<v>" + System.Web.HttpUtility.HtmlEncode(this._value) + "</v>");
				if(iCrypt == null)
				{
					_xml.Append(_thisXml.ToString());
				}
				else
				{
					_xml.Append("<e>" + BLUE.Global.Abstract.Transform.Encrypt(iCrypt, _thisXml.ToString()) + "</e>");
				}
				_xml.Append("</ct>");

			}
			catch(System.Exception er)
			{
				BLUE.Global.DAO.LogDAO.Write("Contact.ToXmlString", "BLUE", er, System.Diagnostics.EventLogEntryType.Error, true, null);
			}
			return _xml.ToString();
		}

		public override string ToString()
		{
			return "(" + this.Type.ToString() + ") " + this.Value;
		}
	}
}
