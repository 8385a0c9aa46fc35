/*
 * Models an alert attached to a client: a type, a color, a text value, an optional referenced
 * object, a validity window and a status. It converts alerts between SQL rows, a compact XML form,
 * JSON and display text. The SQL and XML constructors fill fields defensively and log failures
 * instead of throwing, so a partly filled object can come back. ToXmlString and parseXMLNode
 * mirror each other over the same comma list and encrypted value element. ToString picks its label
 * from the alert type or, for completed notes, from a prefix inside Value.
 */
using System;

namespace BLUE.Abstract.Generic
{
	public class ClientAlert : BLUE.Global.Abstract.ClassBase
    {
        [Newtonsoft.Json.JsonProperty("_ca1")] public const string fileIdAlertPrefix = "0";
		[Newtonsoft.Json.JsonProperty("_ca2")] public const string docIdAlertPrefix = "1";
		[Newtonsoft.Json.JsonProperty("_ca3")] public int ClientId = -1;
        [Newtonsoft.Json.JsonProperty("_ca4")] public AlertType Type;
        [Newtonsoft.Json.JsonProperty("_ca5")] public ColorType Color;
        [Newtonsoft.Json.JsonProperty("_ca6")] public string Value = "";
        [Newtonsoft.Json.JsonProperty("_ca7")] public int RefId = -1;
        [Newtonsoft.Json.JsonProperty("_ca8")] public System.DateTime From = System.DateTime.MinValue;
        [Newtonsoft.Json.JsonProperty("_ca9")] public System.DateTime To = System.DateTime.MaxValue;
        [Newtonsoft.Json.JsonProperty("_ca10")] public System.DateTime Timestamp = System.DateTime.MinValue;
		/// <summary>
		/// Wire form of Value. Reading it encrypts Value with the Ramz keys, and writing it
		/// decrypts into Value, so JSON, XML and the ev column carry ciphertext while Value holds
		/// plain text.
		/// </summary>
		[Newtonsoft.Json.JsonProperty("_ca11")] public string _value
        {
            get { return BLUE.Global.Abstract.Transform.Encrypt(Value, BLUE.Global.Abstract.Ramz.dnaRamz, BLUE.Global.Abstract.Ramz.rnaRamz); }
            set { Value = BLUE.Global.Abstract.Transform.Decrypt(value, BLUE.Global.Abstract.Ramz.dnaRamz, BLUE.Global.Abstract.Ramz.rnaRamz); }
        }
        [Newtonsoft.Json.JsonProperty("_ca12")] public BLUE.Global.Abstract.ClassBase RefObj = null;

        public static string GetFileIDName()
		{
			return BLUE.Global.Abstract.LanguageText.GetLangText(785) + " " + BLUE.Global.Abstract.LanguageText.GetLangText(438);
		}

        public static string GetDocumentIDName()
		{
			return BLUE.Global.Abstract.LanguageText.GetLangText(890) + " " + BLUE.Global.Abstract.LanguageText.GetLangText(438);
		}

		/// <summary>
		/// Compares exactly against the prefix constants; a null argument throws because Equals is
		/// called on it.
		/// </summary>
		public static bool IsDocumentID(string iAlertPrefix)
		{
			return iAlertPrefix.Equals(ClientAlert.docIdAlertPrefix);
		}

		public static bool IsFileID(string iAlertPrefix)
		{
			return iAlertPrefix.Equals(ClientAlert.fileIdAlertPrefix);
		}

        /// <summary>
        /// Splits Value on '|': the first part becomes ioType and the remaining parts are joined
        /// with no separator into ioValue, so "1|AB|C" gives "1" and "ABC". A Value with no '|'
        /// becomes ioType with an empty ioValue. Returns false only for a null alert or a thrown
        /// exception, and the finally block still assigns both out values, empty or partial.
        /// </summary>
        public static bool TryParseDocIDAlert(out string ioType, out string ioValue, ClientAlert iAlert)
        {
            string _ioValue = string.Empty, _ioType = string.Empty;
            try
            {
                if (iAlert == null)
                {
                    return false;
                }

                string[] _valParts = iAlert.Value.Split('|');
                
                for (int i = 0; i < _valParts.Length; i++)
                {
                    if (i == 0)
                    {
                        _ioType = _valParts[i];
                    }
                    else
                    {
                        _ioValue += _valParts[i];
                    }
                }

                return true;
            }
            catch
            {

                return false;
            }
            finally
            {
                ioType = _ioType;
                ioValue = _ioValue;
            }
        }

        /// <summary>
        /// ToString treats completed notes as carrying a prefix|text Value. iAlert must not be
        /// null, since its fields are read directly.
        /// </summary>
        public static bool OtherPurposeAlert(ClientAlert iAlert)
        {
            return (iAlert.Type == AlertType.Note) && (iAlert.Status == BLUE.Global.Abstract.StatusType.Completed);
        }

        /// <summary>
        /// Only this constructor, and the one chained to it, set Status to Active up front.
        /// </summary>
        public ClientAlert() : base()
        {
			this.Status = BLUE.Global.Abstract.StatusType.Active;
        }

        public ClientAlert(AlertType iType, ColorType iColor, string iValue) : this()
        {
            this.Type = iType;
            this.Color = iColor;
            this.Value = iValue;

        }

        /// <summary>
        /// In order for this constructor to perform properly these pre-requisites need to be present:
        /// NEED TO HAVE THE FOLLOWING FIELDS IN THE READER: id, cClient_id, tColor_id, tAlert_id, value, ref_id, tfrom, tto, status, ttimestamp
        /// </summary>
        public ClientAlert(System.Data.SqlClient.SqlDataReader iReader)
        {
            // Defaults are reset before reading, so fields after a failing column keep these
            // values; the catch below logs and returns the partly filled object.
            this.ClientId = -1;
            this.Value = "";
            this.RefId = -1;
            this.From = System.DateTime.MinValue;
            this.To = System.DateTime.MaxValue;
            this.Timestamp = System.DateTime.MinValue;
			try
			{
				this.Id = Convert.ToInt32(iReader["id"]);
				this.ClientId = Convert.ToInt32(iReader["cClient_id"]);
				this.Color = (ColorType)Convert.ToInt16(iReader["tColor_id"]);
				this.Type = (AlertType)Convert.ToInt16(iReader["tAlert_id"]);
                // Prefers the ev column, decrypted through _value, when it holds data. A null ev,
                // or a reader without that column (its indexer throws), falls back to the plain
                // value column.
                try{
                    if(iReader["ev"] == System.DBNull.Value){
                        this.Value = iReader["value"].ToString();
                    }else{
                        this._value = iReader["ev"].ToString();
                    }
                }catch {
                    this.Value = iReader["value"].ToString();
                }
				// Null columns map to sentinels: no ref_id gives -1, no tfrom gives MinValue and
				// no tto gives MaxValue. These match the field defaults, so IsActive treats them
				// as an open window.
				this.RefId = (iReader["ref_id"] == System.DBNull.Value ? -1 : Convert.ToInt32(iReader["ref_id"]));
				this.From = (iReader["tfrom"] == System.DBNull.Value ? System.DateTime.MinValue : Convert.ToDateTime(iReader["tfrom"]));
				this.To = (iReader["tto"] == System.DBNull.Value ? System.DateTime.MaxValue : Convert.ToDateTime(iReader["tto"]));
				this.Status = (BLUE.Global.Abstract.StatusType)Convert.ToInt16(iReader["status"]);
				this.Timestamp = (iReader["ttimestamp"] == System.DBNull.Value ? System.DateTime.MinValue : Convert.ToDateTime(iReader["ttimestamp"]));
			}
			catch(System.Exception er)
			{
				BLUE.Global.DAO.LogDAO.Write("ClientAlert.Parse", "BLUE", er, System.Diagnostics.EventLogEntryType.Error, true, null);
			}
        }

		public ClientAlert(string iXmlString, BLUE.Global.Abstract.XmlStringTypes iType = BLUE.Global.Abstract.XmlStringTypes.Generic)
		{
			try
			{
				// An empty string leaves the fields at their initial values; malformed XML is
				// logged rather than thrown.
				if(iXmlString != "")
				{
					System.Xml.XmlDocument _xml = new System.Xml.XmlDocument();
					// A null resolver keeps LoadXml from fetching external entities or DTDs.
					_xml.XmlResolver = null;
					_xml.LoadXml(iXmlString);
					this.parseXMLNode(_xml.DocumentElement, iType);
				}
			}
			catch(System.Exception er)
			{
				BLUE.Global.DAO.LogDAO.Write("ClientAlert.FromXML", "BLUE", er, System.Diagnostics.EventLogEntryType.Error, true, null);
			}
		}

		/// <summary>
		/// Will parse xmlString with D (decrypted) format ONLY...
		/// </summary>
		public ClientAlert(System.Xml.XmlNode iXmlNode, BLUE.Global.Abstract.XmlStringTypes iType = BLUE.Global.Abstract.XmlStringTypes.Generic)
		{
			this.parseXMLNode(iXmlNode, iType);
		}

		/// <summary>
		/// Reads the Generic form written by ToXmlString; other XmlStringTypes values leave the
		/// object untouched. Attribute o holds id, client id, type, color, ref id, from ticks, to
		/// ticks, status and timestamp ticks, in that order. A failed TryParse writes zero, so a
		/// bad tick count becomes DateTime.MinValue (ticks 0), and fewer than nine items throws.
		/// </summary>
		private void parseXMLNode(System.Xml.XmlNode iNode, BLUE.Global.Abstract.XmlStringTypes iType)
		{
            if(iType == BLUE.Global.Abstract.XmlStringTypes.Generic)
            {
                int _x = Convert.ToInt32(iNode.Attributes["x"].Value);
                string[] _o = iNode.Attributes["o"].Value.Split(',');
				Int32.TryParse(_o[0], out this.Id);
				Int32.TryParse(_o[1], out this.ClientId);
				Int16 _16;
				Int16.TryParse(_o[2], out _16); this.Type = (AlertType)_16;
				Int16.TryParse(_o[3], out _16); this.Color = (ColorType)_16;
				Int32.TryParse(_o[4], out this.RefId);
				Int64 _64; Int64.TryParse(_o[5], out _64); this.From = new DateTime(_64);
				Int64.TryParse(_o[6], out _64); this.To = new DateTime(_64);
				Int16.TryParse(_o[7], out _16); this.Status = (BLUE.Global.Abstract.StatusType)_16;
				Int64.TryParse(_o[8], out _64); this.Timestamp = new DateTime(_64);
                // The v element holds ciphertext and goes through the _value setter to be
                // decrypted.
                this._value = iNode["v"].InnerText;
                // Only the medication and allergy types rebuild RefObj, as a MedProduct from the
                // first child of r; other types set it to null even when r is present.
                if(iNode["r"] != null){
                    switch(this.Type){
                        case AlertType.Medication:
                        case AlertType.Medication_Colonoscopy:
                        case AlertType.Allergy:
                            this.RefObj = new BLUE.Abstract.Briefcase.MedProduct(iNode["r"].FirstChild, BLUE.Global.Abstract.XmlStringTypes.Generic);
                            break;
                        default:
                            this.RefObj = null;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// True only when now lies strictly between From and To and the status is not Deleted. With
        /// the default From and To, only a Deleted status makes it false.
        /// </summary>
        public bool IsActive()
        {
            return ((this.From < DateTime.Now) && (this.To > DateTime.Now) && (this.Status != BLUE.Global.Abstract.StatusType.Deleted));
        }

		public override string ToXmlString(BLUE.Global.Abstract.CompactType iCompactType)
		{
			System.Text.StringBuilder _xml = new System.Text.StringBuilder();
			try
			{
				// Ticks are written as integers so parseXMLNode can rebuild exact DateTime values;
				// for example, From left at MinValue is written as 0. If any step throws, the
				// error is logged and the partly built string is returned.
				_xml.Append("<al x='" + ((int)iCompactType).ToString() +
                            "' o='" + 
                            this.Id + "," + 
                            this.ClientId + "," + 
							((Int16)this.Type) + "," + 
							((Int16)this.Color) + "," + 
							"" + this.RefId + "," +
							this.From.Ticks + "," +
							this.To.Ticks + "," +
							((Int16)this.Status) + "," +
							this.Timestamp.Ticks +
                            "'>");

                // _value is the encrypted form of Value, matching what parseXMLNode decrypts from
                // v.
                _xml.Append("<v>" + _value + "</v>");
                if(this.RefObj != null){
                    _xml.Append("<r>" + this.RefObj.ToXmlString(iCompactType) + "</r>");
                }
				_xml.Append("</al>");

			}
			catch(System.Exception er)
			{
				BLUE.Global.DAO.LogDAO.Write("ClientAlert.ToXmlString", "BLUE", er, System.Diagnostics.EventLogEntryType.Error, true, null);
			}
			return _xml.ToString();
        }

        public override string ToString()
        {
			System.Text.StringBuilder _result = new System.Text.StringBuilder();
			string ioValue = string.Empty;
			string ioType = string.Empty;
			// Completed notes take their label from the Value prefix: "1" uses the localized
			// document ID name, "0" the file ID name, and anything else the type name. Only the
			// text after the first '|' is shown, so Value "0|X7" shows the file ID name in
			// parentheses followed by X7.
			if (OtherPurposeAlert(this) && TryParseDocIDAlert(out ioType, out ioValue, this))
			{
				string _IDType = this.Type.ToString().Replace('_', ' ');

				if (IsDocumentID(ioType))
				{
					_IDType = GetDocumentIDName();
				}
				else if (IsFileID(ioType))
				{
					_IDType = GetFileIDName();
				}

				_result.Append("(" + _IDType + ") ");
				// When RefObj exists its text comes first, followed by a CRLF only if Value is
				// non-empty.
				if (RefObj != null)
				{
					_result.Append(RefObj.ToString());
					if (this.Value.Length > 0)
					{
						_result.Append("\r\n");
					}
				}
				if (ioValue.Length > 0)
				{
					_result.Append(ioValue);
				}
			}
			else
			{
				// Other alerts show the type name with underscores turned into spaces, then RefObj
				// and the full Value.
				_result.Append("(" + this.Type.ToString().Replace('_', ' ') + ") ");
				if (RefObj != null)
				{
					_result.Append(RefObj.ToString());
					if (this.Value.Length > 0)
					{
						_result.Append("\r\n");
					}
				}
				if (this.Value.Length > 0)
				{
					_result.Append(this.Value);
				}
			}

            return _result.ToString();
        }

	}
}
