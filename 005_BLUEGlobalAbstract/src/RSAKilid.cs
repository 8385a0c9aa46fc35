/*
 * Keeps eight text cells plus two byte arrays and renders the cells as XML in two vocabularies.
 * One is the long RSAKeyValue element names; the other is short one- or two-letter tags (the 4TX
 * properties). The Oomoomi forms cover only Cell1 and Cell2, and the Khoosoosi forms cover all
 * eight. Each setter parses XML back into the same cells. The constructors choose a setter from a
 * bool or a KilidTypes value. On the Symm paths they then base64-decode Cell1 and Cell2 into
 * _cell1 and _cell2.
 */
using System;
using System.Security.Cryptography;
using System.Xml;
using System.Data.SqlClient;
using System.Diagnostics;
using Newtonsoft.Json;

namespace BLUE.Global.Abstract
{
	public class RSAKilid
	{
		/// <summary>
		/// Cell1 to Cell8 map, in order, to Modulus/m, Exponent/e, P/p, Q/q, DP/dp, DQ/dq,
		/// InverseQ/iq and D/d. Cells built from byte arrays hold base64 text.
		/// </summary>
		[JsonProperty("_rsak1")]
		public string Cell1 = "";
		[JsonProperty("_rsak2")]
		public string Cell2 = "";
		[JsonProperty("_rsak3")]
		public string Cell3 = "";
		[JsonProperty("_rsak4")]
		public string Cell4 = "";
		[JsonProperty("_rsak5")]
		public string Cell5 = "";
		[JsonProperty("_rsak6")]
		public string Cell6 = "";
		[JsonProperty("_rsak7")]
		public string Cell7 = "";
		[JsonProperty("_rsak8")]
		public string Cell8 = "";

		/// <summary>
		/// gets/sets the oomoomi xml string
		/// </summary>
		[JsonProperty("_rsak11")]
		public string Oomoomi
		{
			// This getter reads only Cell1 and Cell2, so an object loaded through Khoosoosi still
			// yields this two-element form.
			get { return "<RSAKeyValue><Modulus>" + Cell1 + "</Modulus><Exponent>" + Cell2 + "</Exponent></RSAKeyValue>"; }
			set
			{
				// An empty string leaves the cells unchanged. Otherwise the value must be
				// well-formed XML with both named children: LoadXml throws on bad XML, and a
				// missing child makes the indexer return null so InnerText throws.
				if (value != "")
				{
					XmlDocument xmlDoc = new XmlDocument();
					xmlDoc.LoadXml(value);

					Cell1 = xmlDoc.DocumentElement["Modulus"].InnerText;
					Cell2 = xmlDoc.DocumentElement["Exponent"].InnerText;
				}
			}
		}

		/// <summary>
		/// gets/sets the khoosoosi xml string
		/// </summary>
		[JsonProperty("_rsak12")]
		public string Khoosoosi
		{
			get { return "<RSAKeyValue><Modulus>" + Cell1 + "</Modulus><Exponent>" + Cell2 + "</Exponent><P>" + Cell3 + "</P><Q>" + Cell4 + "</Q><DP>" + Cell5 + "</DP><DQ>" + Cell6 + "</DQ><InverseQ>" + Cell7 + "</InverseQ><D>" + Cell8 + "</D></RSAKeyValue>"; }
			set
			{
				// The setter reads children by name, so their order in the input does not matter,
				// but all eight must be present.
				if (value != "")
				{
					XmlDocument xmlDoc = new XmlDocument();
					xmlDoc.LoadXml(value);

					Cell1 = xmlDoc.DocumentElement["Modulus"].InnerText;
					Cell2 = xmlDoc.DocumentElement["Exponent"].InnerText;
					Cell3 = xmlDoc.DocumentElement["P"].InnerText;
					Cell4 = xmlDoc.DocumentElement["Q"].InnerText;
					Cell5 = xmlDoc.DocumentElement["DP"].InnerText;
					Cell6 = xmlDoc.DocumentElement["DQ"].InnerText;
					Cell7 = xmlDoc.DocumentElement["InverseQ"].InnerText;
					Cell8 = xmlDoc.DocumentElement["D"].InnerText;
				}
			}
		}

		/// <summary>
		/// These raw arrays are set only by the byte-array constructor and the Symm paths; every
		/// other constructor leaves them null.
		/// </summary>
		[JsonProperty("_rsak9")]
		public byte[] _cell1;
		[JsonProperty("_rsak10")]
		public byte[] _cell2;

		/// <summary>
		/// gets/sets the oomoomi 4 transfer
		/// </summary>
		[JsonProperty("_rsak13")]
		public string Oomoomi4TX
		{
			// Gives the same two cells as Oomoomi under tags m and e; for example, Cell1 "AQID"
			// and Cell2 "AQ==" give "<r><m>AQID</m><e>AQ==</e></r>".
			get { return "<r><m>" + Cell1 + "</m><e>" + Cell2 + "</e></r>"; }
			set
			{
				if (value != "")
				{
					XmlDocument xmlDoc = new XmlDocument();
					xmlDoc.LoadXml(value);

					Cell1 = xmlDoc.DocumentElement["m"].InnerText;
					Cell2 = xmlDoc.DocumentElement["e"].InnerText;
				}
			}
		}

		/// <summary>
		/// gets the Khoosoosi 4 Transfer
		/// </summary>
		[JsonProperty("_rsak14")]
		public string Khoosoosi4TX
		{
			get { return "<r><m>" + Cell1 + "</m><e>" + Cell2 + "</e><p>" + Cell3 + "</p><q>" + Cell4 + "</q><dp>" + Cell5 + "</dp><dq>" + Cell6 + "</dq><iq>" + Cell7 + "</iq><d>" + Cell8 + "</d></r>"; }
			set
			{
				if (value != "")
				{
					XmlDocument xmlDoc = new XmlDocument();
					xmlDoc.LoadXml(value);

					Cell1 = xmlDoc.DocumentElement["m"].InnerText;
					Cell2 = xmlDoc.DocumentElement["e"].InnerText;
					Cell3 = xmlDoc.DocumentElement["p"].InnerText;
					Cell4 = xmlDoc.DocumentElement["q"].InnerText;
					Cell5 = xmlDoc.DocumentElement["dp"].InnerText;
					Cell6 = xmlDoc.DocumentElement["dq"].InnerText;
					Cell7 = xmlDoc.DocumentElement["iq"].InnerText;
					Cell8 = xmlDoc.DocumentElement["d"].InnerText;
				}
			}
		}

		public RSAKilid() { }

		/// <summary>
		/// gets a symmetric key
		/// </summary>
		public RSAKilid(byte[] iCell1, byte[] iCell2)
		{
			// The arrays are stored by reference, not copied. For example, bytes {1,2,3} become
			// Cell1 "AQID".
			_cell1 = iCell1;
			_cell2 = iCell2;

			Cell1 = Convert.ToBase64String(_cell1);
			Cell2 = Convert.ToBase64String(_cell2);
		}

		/// <summary>
		/// parses the kilid string
		/// </summary>
		/// <param name="iKilid4TX">the 4 transfer kilid</param>
		public RSAKilid(string iKilid4TX)
		{ Oomoomi4TX = iKilid4TX; }

		public RSAKilid(string iKilid4TX, KilidTypes iKilidType)
		{
			// Symm reads m and e, then decodes them back to bytes, reversing the byte-array
			// constructor. ASymm reads all eight short tags. Any other value leaves the object
			// empty. Exceptions here propagate to the caller.
			if (iKilidType == KilidTypes.Symm)
			{
				Oomoomi4TX = iKilid4TX;

				_cell1 = Convert.FromBase64String(Cell1);
				_cell2 = Convert.FromBase64String(Cell2);
			}
			else if (iKilidType == KilidTypes.ASymm)
				Khoosoosi4TX = iKilid4TX;
		}

		/// <summary>
		/// used to parse everything
		/// </summary>
		/// <param name="iKilid">the xml-type key</param>
		/// <param name="iKhoosoosi">khoosoosi or oomoomi key</param>
		public RSAKilid(string iKilid, bool iKhoosoosi)
		{
			// True parses the eight-element long form; false parses only Modulus and Exponent.
			if (iKhoosoosi)
				Khoosoosi = iKilid;
			else
				Oomoomi = iKilid;
		}

		/// <summary>
		/// parses the symmetric kilid from a sqlDataReader
		/// </summary>
		/// <param name="iReader">sqlDataReader</param>
		/// <param name="iKilidType">kilid type (symmetric or asymmetric)</param>
		public RSAKilid(SqlDataReader iReader, KilidTypes iKilidType)
		{
			// Reads the "symm" or "asymm" column as short-tag XML. A failure is logged and
			// swallowed, leaving cells and arrays set only as far as parsing got.
			try
			{
				if (iKilidType == KilidTypes.Symm)
				{
					Oomoomi4TX = iReader["symm"].ToString();

					_cell1 = Convert.FromBase64String(Cell1);
					_cell2 = Convert.FromBase64String(Cell2);
				}
				else if (iKilidType == KilidTypes.ASymm)
					Khoosoosi4TX = iReader["asymm"].ToString();
			}
			catch (Exception ex)
			{ Logger.Write("RSAKilid.Parse", "BLUE", ex, EventLogEntryType.Error); }
		}

		/// <summary>
		/// converts the khoosoosi kilid to an xml string
		/// </summary>
		/// <returns>xml string</returns>
		public string ToXmlString()
		{ return Khoosoosi4TX; }
	}
}
