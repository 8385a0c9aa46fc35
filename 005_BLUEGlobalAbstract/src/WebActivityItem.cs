/*
 * Records one web activity event (source, client IP, organization, office, user, type, action and
 * three free values with a timestamp) and builds it from a database row or XML, or writes it back
 * to XML. The XML form keeps Id, SrcId and the timestamp ticks in an "o" attribute and each other
 * field in its own HTML-encoded child element, and parseXMLNode reads exactly what ToXmlString
 * writes.
 */
using System;
using System.Data.SqlClient;
using System.Text;
using System.Web;
using System.Xml;
using Newtonsoft.Json;

namespace BLUE.Global.Abstract {
  public class WebActivityItem : ClassBase {
    [JsonProperty("_wai7")]
    public WebActivityType Type;
    [JsonProperty("_wai8")]
    public WebActivityAction Action;
    [JsonProperty("_wai1")]
    public int SrcId = -1;
    [JsonProperty("_wai2")]
    public string SrcUrl = "";
    [JsonProperty("_wai3")]
    public string IP = "";
    [JsonProperty("_wai4")]
    public int OrgId = -1;
    [JsonProperty("_wai5")]
    public int OfficeId = -1;
    [JsonProperty("_wai6")]
    public int UserId = -1;
    [JsonProperty("_wai9")]
    public string Value1 = "";
    [JsonProperty("_wai10")]
    public string Value2 = "";
    [JsonProperty("_wai11")]
    public string Value3 = "";
    /// <summary>
    /// Defaults to the local time at construction.
    /// </summary>
    [JsonProperty("_wai12")]
    public DateTime Timestamp = DateTime.Now;

    public WebActivityItem() {
    }

    /// <summary>
    /// Reads the columns in order; if one is missing or holds a value Convert cannot take, the
    /// error is logged and the remaining fields keep their defaults.
    /// </summary>
    public WebActivityItem (SqlDataReader iReader) {
      try {
        this.Id = Convert.ToInt32(iReader["id"]);
        this.SrcId = Convert.ToInt32(iReader["src_id"]);
        this.SrcUrl = iReader["src_url"].ToString();
        this.IP = iReader["ip"].ToString();
        this.OrgId = Convert.ToInt32(iReader["org_id"]);
        this.OfficeId = Convert.ToInt32(iReader["off_id"]);
        this.UserId = Convert.ToInt32(iReader["user_id"]);
        this.Type = (WebActivityType)Convert.ToInt32(iReader["typ"]);
        this.Action = (WebActivityAction)Convert.ToInt32(iReader["action"]);
        this.Timestamp = Convert.ToDateTime(iReader["ttimestamp"]);
        this.Value1 = iReader["val1"].ToString();
        this.Value2 = iReader["val2"].ToString();
        this.Value3 = iReader["val3"].ToString();
      }
      catch (Exception exd) { 
        Logger.Write("WebActivityItem.Parse", "BLUE", exd,  System.Diagnostics.EventLogEntryType.Error); 
      }
    }

    /// <summary>
    /// An empty string leaves a default item; malformed XML throws inside the try and is only
    /// logged.
    /// </summary>
    public WebActivityItem(string iXmlString) {
      try {
        if (iXmlString != "") {
          XmlDocument iXMLDoc = new XmlDocument();
          iXMLDoc.XmlResolver = null;
          iXMLDoc.LoadXml(iXmlString);
          parseXMLNode(iXMLDoc.DocumentElement);
        }
      }
      catch (Exception exd) { Logger.Write("WebActivityItem", "BLUE", exd,  System.Diagnostics.EventLogEntryType.Error);}
    }

    /// <summary>
    /// Unlike the string constructor, exceptions from parsing reach the caller here.
    /// </summary>
    public WebActivityItem(XmlNode iXmlNode) {
      parseXMLNode(iXmlNode);
    }

    /// <summary>
    /// Throws on a missing "o" attribute or child element, or on a type or action name Enum.Parse
    /// does not know; an unparsable tick count leaves the timestamp at DateTime.MinValue, since
    /// ticks 0 is that value.
    /// </summary>
    private void parseXMLNode(XmlNode iNode) {
      long l = 0;
      string[] ri = iNode.Attributes["o"].Value.Split(',');
      int.TryParse(ri[0], out this.Id);
      int.TryParse(ri[1], out this.SrcId);
      long.TryParse(ri[2], out l);
      // Ticks keep the full DateTime precision but not its Kind, so the read timestamp has Kind
      // Unspecified.
      this.Timestamp = new DateTime(l);
      this.SrcUrl = HttpUtility.HtmlDecode(iNode["u"].InnerText);
      this.IP = HttpUtility.HtmlDecode(iNode["v"].InnerText);
      int.TryParse(HttpUtility.HtmlDecode(iNode["oi"].InnerText), out this.OrgId);
      int.TryParse(HttpUtility.HtmlDecode(iNode["ofi"].InnerText), out this.OfficeId);
      int.TryParse(HttpUtility.HtmlDecode(iNode["ui"].InnerText), out this.UserId);
      // Enum.Parse takes the name that ToXmlString writes, and also accepts a number.
      this.Type = (WebActivityType)Enum.Parse(typeof(WebActivityType), HttpUtility.HtmlDecode(iNode["ty"].InnerText));
      this.Action = (WebActivityAction)Enum.Parse(typeof(WebActivityAction), HttpUtility.HtmlDecode(iNode["ac"].InnerText));
      this.Value1 = HttpUtility.HtmlDecode(iNode["w"].InnerText);
      this.Value2 = HttpUtility.HtmlDecode(iNode["x"].InnerText);
      this.Value3 = HttpUtility.HtmlDecode(iNode["y"].InnerText);
    }

    public override string ToXmlString(CompactType iCompactType) {
      StringBuilder sb = new StringBuilder();
      try {
        sb.Append("<wa o='" + this.Id.ToString() + "," + this.SrcId.ToString() + "," + this.Timestamp.Ticks.ToString() + "'>");
        sb.Append("<u>" + HttpUtility.HtmlEncode(this.SrcUrl) + "</u>");
        sb.Append("<v>" + HttpUtility.HtmlEncode(this.IP) + "</v>");
        sb.Append("<oi>" + HttpUtility.HtmlEncode(this.OrgId) + "</oi>");
        sb.Append("<ofi>" + HttpUtility.HtmlEncode(this.OfficeId) + "</ofi>");
        sb.Append("<ui>" + HttpUtility.HtmlEncode(this.UserId) + "</ui>");
        // HtmlEncode of an enum writes its name via ToString.
        sb.Append("<ty>" + HttpUtility.HtmlEncode(this.Type) + "</ty>");
        sb.Append("<ac>" + HttpUtility.HtmlEncode(this.Action) + "</ac>");
        sb.Append("<w>" + HttpUtility.HtmlEncode(this.Value1) + "</w>");
        sb.Append("<x>" + HttpUtility.HtmlEncode(this.Value2) + "</x>");
        sb.Append("<y>" + HttpUtility.HtmlEncode(this.Value3) + "</y>");
        sb.Append("</wa>");
      }
      catch (Exception exd) { Logger.Write("WebActivityItem.ToXmlString", "BLUE", exd,  System.Diagnostics.EventLogEntryType.Error); }

      return sb.ToString();
    }

    /// <summary>
    /// Short form joining the IP and the first free value with "|".
    /// </summary>
    public override string ToString() {
      return this.IP + "|" + this.Value1;
    }
  }
}
