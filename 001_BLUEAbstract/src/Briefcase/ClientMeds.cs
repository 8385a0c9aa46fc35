/*
 * Holds one client medication record with its list of medication items, and converts it between a
 * SQL data reader, two XML layouts and JSON. The compact layout packs the scalar fields into a
 * comma list in attribute "o", puts the user name in "u", and nests each item's own XML inside
 * "z". The property layout nests property elements, each keyed by an "id" attribute. ToXmlString
 * writes the compact form and ToFlashObject writes the property form, and parseXMLNode reads
 * either one back, so field order and element names must stay the same on both sides. Each item's
 * own XML is written and read by ClientMedsItem.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

using BLUE.Global.Abstract;
using BLUE.Global.DAO;

namespace BLUE.Abstract.Briefcase
{
  public class ClientMeds : FlashClassBase
  {
    #region Fields

    /// <summary>
    /// The JSON keys are these short attribute names, not the field names. A field can be renamed
    /// without changing its JSON, but changing a key stops previously written JSON from reading
    /// back into that field.
    /// </summary>
    [Newtonsoft.Json.JsonProperty("_cm1")]
    public int ClientId = -1;
    [Newtonsoft.Json.JsonProperty("_cm2")]
    public int UserId = -1;
    [Newtonsoft.Json.JsonProperty("_cm3")]
    public string UserFullName = "";
    [Newtonsoft.Json.JsonProperty("_cm4")]
    public DateTime Timestamp = DateTime.MinValue;
    [Newtonsoft.Json.JsonProperty("_cm5")]
    public int OrgId = -1;
    [Newtonsoft.Json.JsonProperty("_cm6")]
    public bool IsFav = false;
    [Newtonsoft.Json.JsonProperty("_cm7")]
    public List<ClientMedsItem> Items = new List<ClientMedsItem>();
    #endregion Fields

    #region Constructors

    public ClientMeds()
      : base()
    {
      // Only constructors that chain to this one start out Active. The XmlNode constructor does
      // not chain here, so its Status comes only from the parsed node.
      Status = StatusType.Active;
    }

    /// <summary>
    /// The columns are read in order inside one try. The first failing conversion is logged and
    /// swallowed, so the remaining fields keep their defaults and the caller gets a partly filled
    /// object with no exception.
    /// </summary>
    public ClientMeds(System.Data.SqlClient.SqlDataReader iReader)
      : this()
    {
      try
      {
        // Unlike client_id and user_id below, id has no DBNull check, so a null id fails here and
        // leaves every later field at its default.
        Id = Convert.ToInt32(iReader["id"]);
        ClientId = iReader["client_id"] == System.DBNull.Value ? -1 : Convert.ToInt32(iReader["client_id"]);
        UserId = iReader["user_id"] == System.DBNull.Value ? -1 : Convert.ToInt32(iReader["user_id"]);
        UserFullName = Tools.GetFullName(iReader["user_name"].ToString());
        Timestamp = Convert.ToDateTime(iReader["ttimestamp"]);
        Status = (StatusType)Convert.ToInt16(iReader["status"]);
        OrgId = Convert.ToInt32(iReader["org_id"]);
        // isFav is read as a number, so any nonzero value gives true and 0 gives false.
        IsFav = Convert.ToBoolean(Convert.ToInt16(iReader["isFav"]));
      }
      catch (Exception ex)
      {
        LogDAO.Write("ClientMeds.Parse", "BLUE", ex, System.Diagnostics.EventLogEntryType.Error, true, null);
      }
    }

    public ClientMeds(string iXmlString, XmlStringTypes iType = XmlStringTypes.Compact)
      : this()
    {
      try
      {
        // An empty string leaves the defaults (Status Active, ids -1). Parse errors, including
        // malformed XML, are logged rather than thrown.
        if (iXmlString != "")
        {
          XmlDocument doc = new XmlDocument();
          doc.LoadXml(iXmlString);
          parseXMLNode(doc.DocumentElement, iType);
        }
      }
      catch (Exception ex)
      {
        LogDAO.Write("ClientMeds.FromXML", "BLUE", ex, System.Diagnostics.EventLogEntryType.Error, true, null);
      }
    }

    /// <summary>
    /// There is no try here, so a missing attribute or element throws to the caller.
    /// </summary>
    public ClientMeds(XmlNode iXmlNode, XmlStringTypes iType = XmlStringTypes.Compact)
    {
      parseXMLNode(iXmlNode, iType);
    }

    private void parseXMLNode(XmlNode iNode, XmlStringTypes iType)
    {
      if (iType == XmlStringTypes.Compact)
      {
        short status = 0;
        long ts = 0;
        // Example: o='12,34,5,0,1,7,1' gives Id 12, ClientId 34, UserId 5, ticks 0
        // (DateTime.MinValue), status 1, OrgId 7 and IsFav true. Fewer than seven entries throws
        // IndexOutOfRangeException. An unparsable entry becomes 0 rather than -1, because TryParse
        // sets its output to 0 on failure.
        string[] cms = (iNode.Attributes["o"].Value).Split(new char[] { ',' });

        int.TryParse(cms[0], out Id);
        int.TryParse(cms[1], out ClientId);
        int.TryParse(cms[2], out UserId);
        long.TryParse(cms[3], out ts);
        short.TryParse(cms[4], out status);
        int.TryParse(cms[5], out OrgId);
        // Only the exact text "1" counts as a favourite.
        IsFav = cms[6] == "1";

        Status = (StatusType)status;
        Timestamp = new DateTime(ts);
        // The name is decoded because ToXmlString HTML-encodes it.
        UserFullName = System.Web.HttpUtility.HtmlDecode(iNode["u"].InnerText);

        // Each child element of "z" is one item in the same layout, and an empty "z" leaves Items
        // empty.
        foreach (XmlNode item in iNode["z"].ChildNodes)
        {
          ClientMedsItem cm = new ClientMedsItem(item, iType);
          Items.Add(cm);
        }
      }
      else
      {
        // Each child is a property element. An id with no case, such as the Type property that
        // ToFlashObject writes, falls to default and is ignored.
        foreach (XmlNode node in iNode.ChildNodes)
        {
          string prop = node.Attributes["id"].Value;
          switch (prop)
          {
            case "Id":
              int.TryParse(node.InnerText, out Id);
              break;
            case "ClientId":
              int.TryParse(node.InnerText, out ClientId);
              break;
            case "UserId":
              int.TryParse(node.InnerText, out UserId);
              break;
            case "UserFullName":
              UserFullName = System.Web.HttpUtility.HtmlDecode(node.InnerText);
              break;
            case "Timestamp":
              // Unlike the TryParse cases, non-numeric text here throws, and the exception
              // propagates to the calling constructor.
              Timestamp = new DateTime(Convert.ToInt64(node.InnerText));
              break;
            case "OrgId":
              int.TryParse(node.InnerText, out OrgId);
              break;
            case "Status":
              Status = (StatusType)Convert.ToInt16(node.InnerText);
              break;
            case "IsFav":
              // This matches the empty element that ToFlashObject writes for true, so any other
              // content, including "<false />", gives false.
              IsFav = node.InnerXml == "<true />";
              break;
            case "Items":
              // node.FirstChild is the array element. Each of its children is an indexed property
              // whose first child is the item's object element.
              foreach (XmlNode child in node.FirstChild.ChildNodes)
              {
                ClientMedsItem l = new ClientMedsItem(child.FirstChild, iType);
                Items.Add(l);
              }
              break;
            default:
              break;
          }
        }
      }
    }
    #endregion Constructors

    #region Methods

    public override string ToXmlString(CompactType iCompactType)
    {
      StringBuilder sb = new StringBuilder();

      try
      {
        // Attribute x holds the compact type as a number and is passed on to each item, whose
        // parser reads it to know which parts were written. The seven o values follow the order
        // parseXMLNode reads them.
        sb.Append("<cm x='" + ((int)iCompactType).ToString() + "' o='"
          + Id.ToString() + ","
          + ClientId.ToString() + ","
          + UserId.ToString() + ","
          + Timestamp.Ticks.ToString() + ","
          + ((short)Status).ToString() + ","
          + OrgId.ToString() + ","
          + (IsFav ? 1.ToString() : 0.ToString())
          + "'>");
        sb.Append("<u>" + System.Web.HttpUtility.HtmlEncode(UserFullName) + "</u>");
        sb.Append("<z>");

        foreach (ClientMedsItem l in Items)
        {
          sb.Append(l.ToXmlString(iCompactType));
        }

        sb.Append("</z>");
        sb.Append("</cm>");
      }
      catch (Exception ex)
      {
        // On error the partly built string is still returned, and it may not be well-formed XML.
        LogDAO.Write("ClientMeds.ToXmlString", "BLUE", ex, System.Diagnostics.EventLogEntryType.Error, true, null);
      }

      return sb.ToString();
    }

    /// <summary>
    /// This builds the property layout that the non-compact branch of parseXMLNode reads.
    /// </summary>
    public override string ToFlashObject()
    {
      StringBuilder sb = new StringBuilder();
      sb.Append("<object>");

      try
      {
        sb.Append("<property id='Id'><number>" + Id.ToString() + "</number></property>");
        sb.Append("<property id='Type'><string>ClientMeds</string></property>");
        sb.Append("<property id='ClientId'><number>" + ClientId.ToString() + "</number></property>");
        sb.Append("<property id='UserId'><number>" + UserId.ToString() + "</number></property>");
        sb.Append("<property id='UserFullName'><string>" + System.Web.HttpUtility.HtmlEncode(UserFullName) + "</string></property>");
        sb.Append("<property id='Timestamp'><number>" + Timestamp.Ticks.ToString() + "</number></property>");
        sb.Append("<property id='Status'><number>" + ((short)Status).ToString() + "</number></property>");
        sb.Append("<property id='OrgId'><number>" + OrgId.ToString() + "</number></property>");
        // Lower-casing the bool produces the empty element "<true />" or "<false />" that the
        // parser compares against.
        sb.Append("<property id='IsFav'><" + IsFav.ToString().ToLower() + " /></property>");

        sb.Append("<property id='Items'><array>");
        int count = 0;
        foreach (ClientMedsItem l in Items)
        {
          // Items are keyed by their position: 0, 1, 2 and so on, matching the order of Items.
          sb.Append("<property id='" + count.ToString() + "'>");
          sb.Append(l.ToFlashObject());
          sb.Append("</property>");
          count++;
        }
        sb.Append("</array></property>");
      }
      catch (Exception ex)
      {
        LogDAO.Write("ClientMeds.ToXmlString", "BLUE", ex, System.Diagnostics.EventLogEntryType.Error, true, null);
      }

      sb.Append("</object>");

      return sb.ToString();
    }
    #endregion Methods
  }
}
