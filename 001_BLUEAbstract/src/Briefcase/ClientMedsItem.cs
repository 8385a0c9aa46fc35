/*
 * Holds one medication line within a ClientMeds record and converts it between a SQL data reader,
 * the compact XML layout and JSON. The "o" attribute carries eight scalar fields. Child elements
 * hold the medication and the strength and, unless the compact type is Slim or Super, the note,
 * the suggested pharmacy and the dispense history. The "x" attribute records the compact type used
 * when writing, and the parser checks it so that it only looks for elements that were actually
 * written.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

using BLUE.Global.DAO;
using BLUE.Global.Abstract;

namespace BLUE.Abstract.Briefcase
{
  public class ClientMedsItem : FlashClassBase
  {
    #region Fields

    /// <summary>
    /// The short attribute names are the JSON keys. Changing one breaks reading of stored JSON into
    /// that field, while renaming the field does not.
    /// </summary>
    [Newtonsoft.Json.JsonProperty("_cmi1")]
    public int ClientMedsId = -1;
    [Newtonsoft.Json.JsonProperty("_cmi2")]
    public MedProduct Medication = new MedProduct();
    [Newtonsoft.Json.JsonProperty("_cmi3")]
    public PrescriptionTypes PrescriptionType = PrescriptionTypes.Drug;
    [Newtonsoft.Json.JsonProperty("_cmi4")]
    public RouteTypes Route = RouteTypes.None;
    [Newtonsoft.Json.JsonProperty("_cmi5")]
    public MedProdStrength Strength = new MedProdStrength();
    [Newtonsoft.Json.JsonProperty("_cmi6")]
    public int Quantity = 0;
    [Newtonsoft.Json.JsonProperty("_cmi7")]
    public int Taken = 0;
    [Newtonsoft.Json.JsonProperty("_cmi8")]
    public FrequencyTypes Frequency = FrequencyTypes.None;
    [Newtonsoft.Json.JsonProperty("_cmi9")]
    public WhenTypes When = WhenTypes.None;
    [Newtonsoft.Json.JsonProperty("_cmi10")]
    public string Note = "";
    [Newtonsoft.Json.JsonProperty("_cmi11")]
    public Pharmacy SuggestedPharmacy = new Pharmacy();
    [Newtonsoft.Json.JsonProperty("_cmi12")]
    public List<ClientMedsItemHist> DispenseHistory = new List<ClientMedsItemHist>();
    #endregion Fields

    #region Constructors

    public ClientMedsItem()
      : base()
    {

    }

    /// <summary>
    /// Any conversion failure is logged and swallowed, leaving every later field at its default.
    /// </summary>
    public ClientMedsItem(System.Data.SqlClient.SqlDataReader iReader)
      : this()
    {
      try
      {
        Id = Convert.ToInt32(iReader["id"]);
        ClientMedsId = Convert.ToInt32(iReader["cMed_id"]);
        // Only the Id of each referenced object is filled from the row, with -1 for a DBNull
        // column. A null taken count becomes 0 instead.
        Medication.Id = iReader["prod_id"] == System.DBNull.Value ? -1 : Convert.ToInt32(iReader["prod_id"]);
        PrescriptionType = (PrescriptionTypes)Convert.ToInt32(iReader["typ"]);
        Route = (RouteTypes)Convert.ToInt32(iReader["route"]);
        Strength.Id = iReader["strength"] == System.DBNull.Value ? -1 : Convert.ToInt32(iReader["strength"]);
        Quantity = Convert.ToInt32(iReader["qua"]);
        Taken = iReader["taken"] == System.DBNull.Value ? 0 : Convert.ToInt32(iReader["taken"]);
        Frequency = (FrequencyTypes)Convert.ToInt32(iReader["freq"]);
        When = (WhenTypes)Convert.ToInt32(iReader["how"]);
        Note = iReader["note"].ToString();
        SuggestedPharmacy.Id = iReader["sug_phar_id"] == System.DBNull.Value ? -1 : Convert.ToInt32(iReader["sug_phar_id"]);
      }
      catch (Exception ex)
      {
        LogDAO.Write("ClientMedsItem.Parse", "BLUE", ex, System.Diagnostics.EventLogEntryType.Error, true, null);
      }
    }

    /// <summary>
    /// An empty string leaves every field at its default, and parse errors are logged, not thrown.
    /// </summary>
    public ClientMedsItem(string iXmlString, XmlStringTypes iType = XmlStringTypes.Compact)
      : this()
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
        LogDAO.Write("ClientMedsItem.FromXML", "BLUE", ex, System.Diagnostics.EventLogEntryType.Error, true, null);
      }
    }

    /// <summary>
    /// There is no try, so missing attributes or child elements throw to the caller. Field
    /// initializers still run, so the collections are not null.
    /// </summary>
    public ClientMedsItem(XmlNode iXmlNode, XmlStringTypes iType = XmlStringTypes.Compact)
    {
      parseXMLNode(iXmlNode, iType);
    }

    private void parseXMLNode(XmlNode iNode, XmlStringTypes iType)
    {
      if (iType == XmlStringTypes.Compact)
      {
        short pres = 0;
        short method = 0;
        short frq = 0;
        short how = 0;
        // The compact type is read first because it decides, further down, whether the note,
        // pharmacy and history elements exist.
        CompactType compactType = (CompactType)Convert.ToInt32(iNode.Attributes["x"].Value);
        // Example: o='3,12,1,2,30,4,1,10' gives Id 3, ClientMedsId 12, prescription type 1, route
        // 2, quantity 30, frequency 4, when 1 and taken 10. Fewer than eight entries throws, and
        // an unparsable entry becomes 0.
        string[] cmis = (iNode.Attributes["o"].Value).Split(new char[] { ',' });

        int.TryParse(cmis[0], out Id);
        int.TryParse(cmis[1], out ClientMedsId);
        short.TryParse(cmis[2], out pres);
        short.TryParse(cmis[3], out method);
        int.TryParse(cmis[4], out Quantity);
        short.TryParse(cmis[5], out frq);
        short.TryParse(cmis[6], out how);
        int.TryParse(cmis[7], out Taken);

        PrescriptionType = (PrescriptionTypes)pres;
        Route = (RouteTypes)method;
        Frequency = (FrequencyTypes)frq;
        When = (WhenTypes)how;

        // The "mp" and "mps" elements are written for every compact type, so they are always
        // parsed.
        Medication = new MedProduct(iNode["mp"], iType);
        Strength = new MedProdStrength(iNode["mps"], iType);

        // This must mirror the same test in ToXmlString. For Slim or Super the note stays empty,
        // the pharmacy stays a new default object and DispenseHistory stays empty.
        if (compactType != CompactType.Slim && compactType != CompactType.Super)
        {
          Note = System.Web.HttpUtility.HtmlDecode(iNode["n"].InnerText);
          // The pharmacy is always read as Compact, matching ToXmlString, which calls the
          // pharmacy's ToXmlString without a compact type.
          SuggestedPharmacy = new Pharmacy(iNode["ph"], XmlStringTypes.Compact);

          foreach (XmlNode child in iNode["z"].ChildNodes)
          {
            ClientMedsItemHist cmi = new ClientMedsItemHist(child, iType);
            DispenseHistory.Add(cmi);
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
        // The values are written in the order parseXMLNode reads them: id, parent id, prescription
        // type, route, quantity, frequency, when, taken.
        sb.Append("<cmi x='" + ((int)iCompactType).ToString() + "' o='"
          + Id.ToString() + ","
          + ClientMedsId.ToString() + ","
          + ((short)PrescriptionType).ToString() + ","
          + ((short)Route).ToString() + ","
          + Quantity.ToString() + ","
          + ((short)Frequency).ToString() + ","
          + ((short)When).ToString() + ","
          + Taken.ToString()
          + "'>");

        sb.Append(Medication.ToXmlString(iCompactType));
        sb.Append(Strength.ToXmlString(iCompactType));

        // Slim and Super output holds only the o attribute plus the mp and mps elements.
        if (iCompactType != CompactType.Slim && iCompactType != CompactType.Super)
        {
          sb.Append("<n>" + System.Web.HttpUtility.HtmlEncode(Note) + "</n>");
          sb.Append(SuggestedPharmacy.ToXmlString());

          sb.Append("<z>");
          foreach (ClientMedsItemHist cmi in DispenseHistory)
          {
            sb.Append(cmi.ToXmlString(iCompactType));
          }
          sb.Append("</z>");
        }
        sb.Append("</cmi>");
      }
      catch (Exception ex)
      {
        LogDAO.Write("ClientMedsItem.ToXmlString", "BLUE", ex, System.Diagnostics.EventLogEntryType.Error, true, null);
      }

      return sb.ToString();
    }

    public override string ToFlashObject()
    {
      StringBuilder sb = new StringBuilder();
      sb.Append("<object>");

      sb.Append("</object>");

      return sb.ToString();
    }

    public override string ToString()
    {
      // Returns an empty string when Medication has been set to null.
      if (Medication != null)
        return Medication.Name;
      else
        return "";
    }
    #endregion Methods
  }
}
