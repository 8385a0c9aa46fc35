/*
 * Records one in-app purchase action with its organization, office, terminal and user ids and an
 * XML string of selections. It converts to and from a single compact "ph" element. The id, the
 * four owner ids and the action type go comma-separated in attribute "o", in the same order both
 * ways, and Selections is HTML-encoded as the element text. DateCreated is not written, so a
 * parsed item carries the time it was constructed.
 */
using System;
using System.Reflection;
using System.Text;
using System.Xml;

using BLUE.Global.Abstract;
using BLUE.Global.DAO;

namespace BLUE.Abstract.Briefcase.InAppPurchase
{
  [Obfuscation(Exclude = true)]
  public class InAppPurchaseHistoryItem : ClassBase
  {
    #region Fields

    public InAppPurchaseActionTypes ActionType;
    public int OrgId = -1;// organization/client Id
    public int OffId = -1;// office Id
    public int TerId = -1;// terminal Id
    public int UserId = -1;// user Id
    public string Selections = String.Empty;// xml string
    public DateTime DateCreated = DateTime.UtcNow;

    #endregion Fields

    #region Constructors

    public InAppPurchaseHistoryItem()
      : base()
    { }

    /// <summary>
    /// An empty string leaves the defaults, and errors are logged, not thrown.
    /// </summary>
    public InAppPurchaseHistoryItem(string iXmlString, XmlStringTypes iType) : this()
    {
      try
      {
        if (iXmlString != "")
        {
          XmlDocument doc = new XmlDocument();
          doc.LoadXml(iXmlString);
          parseXMLNode(doc.DocumentElement, iType);
        }
      }
      catch (Exception ex)
      {
        LogDAO.Write("InAppPurchaseHistoryItem", "BLUE", ex, System.Diagnostics.EventLogEntryType.Error, true, null);
      }
    }

    /// <summary>
    /// There is no try here, so a missing "o" attribute or fewer than six values throws to the
    /// caller.
    /// </summary>
    public InAppPurchaseHistoryItem(XmlNode iXmlNode, XmlStringTypes iType)
    {
      parseXMLNode(iXmlNode, iType);
    }

    private void parseXMLNode(XmlNode iNode, XmlStringTypes iType)
    {
      // Example: o='9,2,3,4,5,1' gives Id 9, OrgId 2, OffId 3, TerId 4, UserId 5 and action type
      // 1. An unparsable entry becomes 0.
      String[] ids = (iNode.Attributes["o"].Value).Split(new Char[] { ',' });
      short actType = 0;

      //happens always individaully
      int.TryParse(ids[0], out Id);
      int.TryParse(ids[1], out OrgId);
      int.TryParse(ids[2], out OffId);
      int.TryParse(ids[3], out TerId);
      int.TryParse(ids[4], out UserId);
      short.TryParse(ids[5], out actType);
      this.ActionType = (InAppPurchaseActionTypes)actType;
      // Decoded because ToXmlString encodes Selections, which keeps any XML markup inside it as
      // plain text in the element.
      this.Selections = System.Web.HttpUtility.HtmlDecode(iNode.InnerText);
    }
    #endregion Constructors

    #region Methods

    public override string ToXmlString()
    {
      StringBuilder sb = new StringBuilder();

      try
      {
        sb.Append("<ph o='" + Id.ToString() + "," +
                              OrgId.ToString() + "," +
                              OffId.ToString() + "," +
                              TerId.ToString() + "," +
                              UserId.ToString() + "," +
                              ((short)ActionType).ToString() + "'>" + System.Web.HttpUtility.HtmlEncode(Selections) + "</ph>");
      }
      catch (Exception ex)
      {
        LogDAO.Write("InAppPurchaseHistoryItem.ToXmlString", "BLUE", ex, System.Diagnostics.EventLogEntryType.Error, true, null);
      }
      return sb.ToString();
    }
    #endregion Methods
  }
}
