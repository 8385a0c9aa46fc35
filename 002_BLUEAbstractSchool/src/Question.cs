using System;
using System.Xml;
using System.Data.SqlClient;
using System.Web;
using System.Text;
using System.Collections.Generic;
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using BLUE.Global.Tools;
using Newtonsoft.Json;

/// <summary>
/// BLUE.Abstract.School is the Question object, this is the actual question itself, it holds the description
/// of the question (or, if GradingType is <b>Multiple Choice</b> it holds the <b>XML</b> <i>container</i>
/// for the dynamically defined fields.
///
/// Content is XML String for Multiple Choice type questions and Regular String for all other types.
/// </summary>
namespace BLUE.Abstract.School
{
	/// <summary>
	/// A test question. When the grading type is MultipleChoice, Content is XML wrapping the title
	/// and the items. For other types it is plain text.
	/// </summary>
	public class Question : ClassBase
	{
		[JsonProperty("_q1")] public int QuestionGroupId = -1;
		[JsonProperty("_q2")] public int Idx;
        [JsonProperty("_q3")] public GradingTypes GradingType;
        [JsonProperty("_q4")] public int MaxValue = 10;
		[JsonProperty("_q5")] public DateTime Timestamp = DateTime.Now;
		[JsonProperty("_q6")] public string Filename = "";
		[JsonProperty("_q7")] public string Answers = "";
        [JsonProperty("_q8")] public double Weight;
        [JsonProperty("_q9")] public string StudentsAnswer = "";

		// Content or question title if not multiple choice
       
		[JsonProperty("_q10")] public string Text = "";
        [JsonProperty("_q11")] public List<QuestionItem> Items = new List<QuestionItem>();
        [JsonProperty("_q12")]
        public string Content
        {
            get
            {
                // Text is escaped so that a title containing '<' or '&' still produces XML
                // that the setter can load.
                if (GradingType == GradingTypes.MultipleChoice)
                {
                    StringBuilder _sb = new StringBuilder();
                    _sb.Append("<qc>");
                    _sb.Append("<t>" + HttpUtility.HtmlEncode(Text) + "</t>");
                    _sb.Append("<i>");
                    
                    foreach (QuestionItem _item in Items)
                        _sb.Append(_item.ToXmlString(CompactType.Mid));

                    _sb.Append("</i>");
                    _sb.Append("</qc>");
                     
                    return _sb.ToString();
                }
                else
                    return Text;
                
            }
            set
            {
                // GradingType must be set before Content, or the value is treated as plain text or
                // parsed as the wrong kind. The Question(SqlDataReader) constructor assigns
                // Content before GradingType, so there the multiple-choice branch is never taken.
                if (GradingType == GradingTypes.MultipleChoice)
                {
                    XmlDocument _doc = new XmlDocument();
                    // Non-XML input throws here. Items are replaced only after the title has been
                    // read.
                    _doc.LoadXml(value);

                    Text = _doc.DocumentElement["t"].InnerText;

                    if (Items != null)
                        Items.Clear();
                    else
                        Items = new List<QuestionItem>();

                    // Items are written with CompactType.Mid but parsed as XmlStringTypes.Long.
                    // The two formats must stay compatible.
                    foreach (XmlNode _node in _doc.DocumentElement["i"].ChildNodes)
                        Items.Add(new QuestionItem(_node, XmlStringTypes.Long));
                   
                }
                else
                {
                    Text = value;
                }
            }
        }

		#region Property

		public Question() { Status = StatusType.Active; }

		//------------------------------------------------------------
		// Question
		//
		// Constructor
		//------------------------------------------------------------
		public Question(SqlDataReader iReader)
		{
			#region Read
			try
			{
				Id = Convert.ToInt32(iReader["id"]);
				QuestionGroupId = Convert.ToInt32(iReader["group_id"]);
                // GradingType still holds its default here, so Content takes the default grading
                // type's branch.
                Content = iReader["q"].ToString();
				Idx = Convert.ToInt32(iReader["idx"]);				
				GradingType = (GradingTypes)Convert.ToInt32(iReader["typ"]);
				MaxValue = Convert.ToInt32(iReader["maxValue"]);
				Status = (StatusType)Convert.ToInt32(iReader["status"]);
				Timestamp = Convert.ToDateTime(iReader["ttimestamp"]);
				Filename = iReader["filename"].ToString();
				Answers = iReader["ans"].ToString();
				Weight = Convert.ToDouble(iReader["weight"]);

                // The stu_ans column appears only in some queries. When it is missing, the answer
                // is left empty.
                try
                {
                    StudentsAnswer = iReader["stu_ans"].ToString();
                }
                catch { }
			}
			catch (Exception exc)
			{
				LogDAO.Write("Question.Parse", "BLUE", exc, System.Diagnostics.EventLogEntryType.Error, true);
			}
			#endregion
		}

		//------------------------------------------------------------
		// Question
		//
		// Constructor
		//------------------------------------------------------------
		public Question(string iXmlString, XmlStringTypes iType)
		{
			#region Read & Parse
			try
			{
				if (iXmlString != "")
				{
					XmlDocument _doc = new XmlDocument();
					_doc.LoadXml(iXmlString);

					parseXMLNode(_doc.DocumentElement, iType);
				}
			}
			catch (Exception exc)
			{
				LogDAO.Write("Question", "BLUE", exc, System.Diagnostics.EventLogEntryType.Error, true);
			}
			#endregion
		}

		//------------------------------------------------------------
		// Question
		//
		// Constructor
		//------------------------------------------------------------
		public Question(XmlNode iXmlNode, XmlStringTypes iType)
		{
			parseXMLNode(iXmlNode, iType);
		}

		#endregion

		//------------------------------------------------------------
		// parseXMLNode
		//
		// Parse XMLDocument node
		//------------------------------------------------------------
		private void parseXMLNode(XmlNode iNode, XmlStringTypes iType)
		{
			if (iType == XmlStringTypes.Long)
			{
				// The o attribute holds eight values: id, group, index, grading type, max value,
				// status, ticks, weight. Fewer than eight throws IndexOutOfRange.
				string[] _attrs = iNode.Attributes["o"].Value.Split(new char[] { ',' });
				int.TryParse(_attrs[0], out Id);
				int.TryParse(_attrs[1], out QuestionGroupId);
				int.TryParse(_attrs[2], out Idx);

				short _rt = 0;
				short.TryParse(_attrs[3], out _rt);
				// GradingType is set before Content is assigned below, so multiple-choice content
				// is parsed as XML.
				GradingType = (GradingTypes)_rt;

				int.TryParse(_attrs[4], out MaxValue);
				short _s;
				short.TryParse(_attrs[5], out _s);
				Status = (StatusType)_s;

				long _l;
				long.TryParse(_attrs[6], out _l);
				Timestamp = new DateTime(_l);

                // Weight is written with the invariant culture, so a decimal comma never splits o.
                double.TryParse(_attrs[7], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out Weight);
                 
                // Content is read back as text and re-parsed by its setter. For multiple-choice
                // questions this gives the inner XML again.
                Content = iNode["c"].InnerText;
				Filename = HttpUtility.HtmlDecode(iNode["f"].InnerText);
				Answers = HttpUtility.HtmlDecode(iNode["a"].InnerText);
                StudentsAnswer = HttpUtility.HtmlDecode(iNode["s"].InnerText);
			}
		}

		//------------------------------------------------------------
		// ToXmlString
		//
		// Convert to XmlString
		//------------------------------------------------------------
		public override string ToXmlString(CompactType iCompactType)
		{
			StringBuilder _sb = new StringBuilder();
			#region Build
			try
			{
				_sb.Append(
                    "<qq o='" + Id.ToString() + "," +
                    QuestionGroupId.ToString() + "," +
                    Idx.ToString() + "," +
                    ((short)GradingType).ToString() + "," +
                    MaxValue.ToString() + "," +
					((short)Status).ToString() + "," +
					Timestamp.Ticks.ToString() + "," +
                    Weight.ToString(System.Globalization.CultureInfo.InvariantCulture) + 
                    "'>");
                
                // Content is HTML-encoded so the nested multiple-choice XML is stored as text
                // inside the c element.
                _sb.Append("<c>" + HttpUtility.HtmlEncode(Content) + "</c>");
				_sb.Append("<f>" + HttpUtility.HtmlEncode(Filename) + "</f>");
				_sb.Append("<a>" + HttpUtility.HtmlEncode(Answers) + "</a>");
                _sb.Append("<s>" + HttpUtility.HtmlEncode(StudentsAnswer) + "</s>");						
				_sb.Append("</qq>");
			}
			catch (Exception exc)
			{
				LogDAO.Write("Question.ToXmlString", "BLUE", exc, System.Diagnostics.EventLogEntryType.Error, true);
			}
			#endregion

			return _sb.ToString();
		}
                 
	}
}
