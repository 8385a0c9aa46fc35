/*
 * Carries the result of an update check for one organization, office and terminal, and moves it to
 * and from a compact XML element whose "o" attribute holds every value as one comma-separated
 * list. ToXmlString writes the fields in the same order parseXMLNode reads them.
 */
using System;
using System.Xml;
using System.Data.SqlClient;
using Newtonsoft.Json;

namespace BLUE.Global.Abstract {
  public class UpdateInfo
  {
    [JsonProperty("_ui1")]
    public int OrgId;
    [JsonProperty("_ui2")]
    public int OffId;
    [JsonProperty("_ui3")]
    public int TermId;
    [JsonProperty("_ui4")]
    public NetworkType NetType;
    [JsonProperty("_ui5")]
    public bool NeedsUpdate;
    [JsonProperty("_ui6")]
    public bool Inforced;
    [JsonProperty("_ui7")]
    public AppVersion CurrentVersion;
    [JsonProperty("_ui8")]
    public AppVersion NewVersion;
    [JsonProperty("_ui10")]
    public bool UpdateFileAvailable;
    [JsonProperty("_ui9")]
    public string UpdateFile = "";
    [JsonProperty("_ui11")]
    public DateTime NextCheck = DateTime.MinValue;

    public UpdateInfo() {}

    public UpdateInfo(string iXmlString) {
      if (iXmlString != null) {
        XmlDocument iXMLDoc = new XmlDocument();
        iXMLDoc.XmlResolver = null;
        iXMLDoc.LoadXml(iXmlString);
        parseXMLNode(iXMLDoc.DocumentElement);
      }
    }

    public UpdateInfo(XmlNode iXmlNode) {
      if (iXmlNode != null) {
        parseXMLNode(iXmlNode);
      }
    }

    /// <summary>
    /// The first four list entries are required; a shorter list or a missing "o" attribute throws,
    /// and the error is logged while fields already set are kept. Entries from the fifth on are
    /// optional, and an unparsable number there leaves 0.
    /// </summary>
    public void parseXMLNode(XmlNode iNode) {
      try {
        string[] ri = iNode.Attributes["o"].Value.Split(',');
        NeedsUpdate = ri[0] == "1";
        CurrentVersion = new AppVersion(ri[1]);
        NewVersion = new AppVersion(ri[2]);
        UpdateFile = ri[3];
        if (ri.Length > 4) {
          Inforced = ri[4] == "1";
        }
        if (ri.Length > 5) {
          UpdateFileAvailable = ri[5] == "1";
        }
        if (ri.Length > 6) {
          int.TryParse(ri[6], out OrgId);
        }
        if (ri.Length > 7) {
          int.TryParse(ri[7], out OffId);
        }
        if (ri.Length > 8) {
          int.TryParse(ri[8], out TermId);
        }
        if (ri.Length > 9) {
          int iNT = 0;
          int.TryParse(ri[9], out iNT);
          NetType = (NetworkType)iNT;
        }
      }
      catch (Exception exd) 
      { Logger.Write("BLUE", "UPIF", exd, System.Diagnostics.EventLogEntryType.Error);}
    }

    /// <summary>
    /// CurrentVersion must be set or this throws; a null NewVersion writes an empty entry.
    /// UpdateFile must hold no comma, since parseXMLNode splits the list on commas.
    /// </summary>
    public string ToXmlString() {
      return "<u o='" + (NeedsUpdate ? "1" : "0") + 
        "," + CurrentVersion.Version + 
        "," + (NewVersion == null ? "" : NewVersion.Version) + 
        "," + UpdateFile + 
        "," + (Inforced? "1" : "0") +
        "," + (UpdateFileAvailable? "1" : "0") +
        "," + OrgId.ToString() +
        "," + OffId.ToString() + 
        "," + TermId.ToString() + 
        "," + ((int)NetType).ToString() + 
        "'/>";
    }
  }
}
