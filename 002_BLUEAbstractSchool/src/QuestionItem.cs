/*
 * Holds one answer choice of a question, its text and whether it is the correct answer. It is
 * built directly or from XML, and written as a <qi> element whose o attribute is 1 for the answer
 * and 0 otherwise.
 */
using BLUE.Global.Abstract;
using Newtonsoft.Json;
using System.Xml;

namespace BLUE.Abstract.School
{
	public class QuestionItem : ClassBase
	{
		[JsonProperty("_qi1")]
		public bool IsAnswer;

		[JsonProperty("_qi2")]
		public string Text;

		public QuestionItem()
		{
			IsAnswer = false;
			Text = string.Empty;
		}

		public QuestionItem(bool iIsAnswer, string iText)
		{
			IsAnswer = iIsAnswer;
			Text = iText;
		}

		/// <summary>
		/// Only the Full type parses, and without a try/catch a malformed string throws to the
		/// caller.
		/// </summary>
		public QuestionItem(string iXmlStrNode, XmlStringTypes iType)
		{
			if (iType == XmlStringTypes.Full)
			{
				XmlDocument doc = new XmlDocument();
				doc.LoadXml(iXmlStrNode);
				parseXmlNode(doc.DocumentElement, iType);
			}
		}

		public QuestionItem(XmlNode iXmlNode, XmlStringTypes iType)
		{
			parseXmlNode(iXmlNode, iType);
		}

		private void parseXmlNode(XmlNode iNode, XmlStringTypes iType)
		{
			if (iType == XmlStringTypes.Full)
			{
				// Any o value other than "1" counts as not the answer.
				IsAnswer = iNode.Attributes["o"].Value == "1";
				Text = iNode.InnerText;
			}
		}

		public override string ToXmlString(CompactType iCompactType)
		{
			return "<qi o='"+ (IsAnswer ? "1" : "0") +"'>" + System.Web.HttpUtility.HtmlEncode(Text) + "</qi>";
		}
	}
}
