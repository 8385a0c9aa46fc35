/*
 * Holds three integers and a string and moves them between JSON (short property names), a compact
 * XML element and an XmlNode. ToXmlString writes the numbers into a comma-separated "o" attribute
 * and the HTML-encoded string into a "v" child. parseXML reads that same layout back.
 * GetXmlStringFromList wraps the elements of a list in one "isz" element.
 */
using System;
using System.Text;
using System.Xml;
using System.Web;
using System.Diagnostics;
using Newtonsoft.Json;

namespace BLUE.Global.Abstract
{
	/// <summary>
	/// holds an object containing 3 integers and a string
	/// </summary>
	public class IntString
	{
		[JsonProperty("_is1")]
		public Int32 Num1;
		[JsonProperty("_is2")]
		public Int32 Num2;
		[JsonProperty("_is3")]
		public Int32 Num3;
		[JsonProperty("_is4")]
		public String Value = "";

		public IntString()
		{ }

		/// <summary>
		/// Each longer overload chains to the shorter one, so any number that is not passed stays
		/// 0.
		/// </summary>
		public IntString(Int32 iNum1, String iValue)
		{
			Num1 = iNum1;
			Value = iValue;
		}

		public IntString(Int32 iNum1, Int32 iNum2, string iValue) : this(iNum1, iValue)
		{ Num2 = iNum2; }

		public IntString(Int32 iNum1, Int32 iNum2, Int32 iNum3, string iValue) : this(iNum1, iNum2, iValue)
		{ Num3 = iNum3; }

		public IntString(XmlNode iXmlNode)
		{
			// Parse failures are logged and swallowed. Fields keep whatever was set before the
			// throw, for example Num1 set while Value stays "".
			try
			{ parseXML(iXmlNode); }
			catch (Exception ex)
			{ Logger.Write("IntString.FromXMLString", "BLUE", ex, EventLogEntryType.Error); }
		}

		private void parseXML(XmlNode iNode)
		{
			string[] SplitArr = iNode.Attributes["o"].Value.Split(',');

			// When a part is not a number, TryParse stores 0 in the field. An "o" value with fewer
			// than three parts throws IndexOutOfRangeException, which the constructor catches.
			Int32.TryParse(SplitArr[0], out Num1);
			Int32.TryParse(SplitArr[1], out Num2);
			Int32.TryParse(SplitArr[2], out Num3);
			Value= HttpUtility.HtmlDecode(iNode["v"].InnerText);
		}

		public static string GetXmlStringFromList(System.Collections.Generic.List<IntString> iIntStrings)
		{
			// A null list gives null, while an empty list gives "<isz></isz>".
			if (iIntStrings != null)
			{
				StringBuilder xmlString = new StringBuilder();
				
				xmlString.Append( "<isz>" );

				foreach( IntString intStr in iIntStrings )
					xmlString.Append( intStr.ToXmlString() );
				
				xmlString.Append("</isz>");

				return xmlString.ToString();
			}
			else
				return null;
		}

		/// <summary>
		/// get an xml string
		/// </summary>
		/// <returns>xml string</returns>
		public string ToXmlString()
		{
			StringBuilder xmlString = new StringBuilder();

			try
			{
				// For example Num1 5, Num2 0, Num3 2 and "a&b" give <is
				// o='5,0,2'><v>a&amp;b</v></is>.
				xmlString.Append("<is o='" + Num1.ToString() + "," + Num2.ToString() + "," + Num3.ToString() + "'>");
				xmlString.Append("<v>" + HttpUtility.HtmlEncode(Value) + "</v>");
				xmlString.Append("</is>");
			}
			catch (Exception ex)
			{ Logger.Write("IntString.ToXmlString", "BLUE", ex, EventLogEntryType.Error); }

			return xmlString.ToString();
		}

		public override string ToString()
		{
			// Only Value is returned; the three numbers are left out.
			return Value;
		}

	}
}
