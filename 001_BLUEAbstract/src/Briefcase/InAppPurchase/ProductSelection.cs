/*
 * Describes one purchasable selection: a selection and purchase type pair with two display strings
 * and a trial duration. It round-trips through an "s" element. The two enums and the trial
 * duration go comma-separated in attribute "o", and the two strings go HTML-encoded in the child
 * elements "hs" and "vs". ToInfoString gives a one-line text summary of the same values.
 */
using System;
using System.Reflection;
using System.Text;
using System.Xml;

using BLUE.Global.Abstract;
using BLUE.Global.DAO;

namespace BLUE.Abstract.Briefcase.InAppPurchase
{
  /// <summary>
  /// Class to hold product selection info for an in-app purchase
  /// </summary>
  [Obfuscation(Exclude = true)]
  public class ProductSelection
  {
    #region Fields

    /// <summary>
    /// Purchased selection
    /// </summary>
    public PurchaseSelection PSelection;
    /// <summary>
    /// PurchaseType
    /// </summary>
    public PurchaseType PType;
    /// <summary>
    /// string displayed on invoice and plan options on app
    /// </summary>
    public string HiddenSelectedString;
    /// <summary>
    /// string displayed on invoice and plan options on app
    /// </summary>
    public string VisibleSelectedString;
    /// <summary>
    /// Written as the third value of "o" and read back with int.TryParse, so non-numeric text reads
    /// as 0.
    /// </summary>
    public int TrialDuration;
    #endregion Fields

    #region Constructors

    public ProductSelection(PurchaseSelection iSelection, PurchaseType iType, String iHiddenSelectedString, String iVisibleSelectedString, int iTrialDuration)
    {
      PSelection = iSelection;
      PType = iType;
      HiddenSelectedString = iHiddenSelectedString;
      TrialDuration = iTrialDuration;
      VisibleSelectedString = iVisibleSelectedString;
    }

    /// <summary>
    /// There is no try here, so a missing "o", fewer than three values, or a missing "hs" or "vs"
    /// element throws to the caller.
    /// </summary>
    public ProductSelection(XmlNode iNode)
    {
      String[] ids = (iNode.Attributes["o"].Value).Split(new Char[] { ',' });
      short selection = 0;
      short pType = 0;

      #region parse
      // Both enum values are read back as short, so they round-trip only while their numbers fit
      // in a short, and an unparsable entry becomes 0.
      short.TryParse(ids[0], out selection);
      PSelection = (PurchaseSelection)selection;
      short.TryParse(ids[1], out pType);
      PType = (PurchaseType)pType;
      int.TryParse(ids[2], out TrialDuration);
      HiddenSelectedString = System.Web.HttpUtility.HtmlDecode(iNode["hs"].InnerText);
      VisibleSelectedString = System.Web.HttpUtility.HtmlDecode(iNode["vs"].InnerText); 
      #endregion parse
    }
    #endregion Constructors

    #region Methods

    public String ToXmlString()
    {
      StringBuilder sb = new StringBuilder();

      try
      {
        // Convert.ToInt32 on an enum gives its underlying number rather than its name.
        sb.Append("<s o='" + Convert.ToInt32(PSelection).ToString() + "," +
                              Convert.ToInt32(PType).ToString() + "," +
                              TrialDuration.ToString() + "'>");
        sb.Append("<hs>" + System.Web.HttpUtility.HtmlEncode(HiddenSelectedString) + "</hs>");
        sb.Append("<vs>" + System.Web.HttpUtility.HtmlEncode(VisibleSelectedString) + "</vs>");
        sb.Append("</s>");
      }
      catch (Exception ex)
      {
        LogDAO.Write("ProductSelection.ToXmlString", "BLUE", ex, System.Diagnostics.EventLogEntryType.Error, true, null);
      }

      return sb.ToString();
    }

    /// <summary>
    /// Joins the hidden string, the two enum names and the duration with " | ", so a 30 trial
    /// duration ends the text with " | 30". An enum value with no defined name prints as its
    /// number.
    /// </summary>
    public String ToInfoString()
    {
      return HiddenSelectedString + " | " + PSelection.ToString() + " | " + PType.ToString() + " | " + TrialDuration.ToString();
    }
    #endregion Methods
  }
}
