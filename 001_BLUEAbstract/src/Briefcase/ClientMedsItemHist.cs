/*
 * Holds one history entry for a client medication item: lock state, lock and dispense times, a
 * taken count, a note and a pharmacy. It loads from a SQL row or a compact XML element and writes
 * back as compact XML. The compact level recorded in the "x" attribute decides whether the note
 * and the nested Pharmacy element are present. The parser reads that attribute, so it follows
 * whatever level the writer chose.
 */
using System;
using System.Data.SqlClient;
using System.Text;
using System.Xml;
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using System.Web;
using Newtonsoft.Json;

namespace BLUE.Abstract.Briefcase
{
    public class ClientMedsItemHist : FlashClassBase
    {
        #region Properties

        [JsonProperty("_cmih1")] public int       ClientMedsItemId = -1;
        [JsonProperty("_cmih2")] public bool      IsLock = false;
        [JsonProperty("_cmih3")] public Pharmacy   Pharmacy = new Pharmacy();
        /// <summary>
        /// DateTime.MaxValue stands for no time here. The reader constructor maps a null column to
        /// it, and its ticks round-trip through the XML like any other value.
        /// </summary>
        [JsonProperty("_cmih4")] public DateTime  LockTime = DateTime.MaxValue;
        [JsonProperty("_cmih5")] public DateTime  DispenseTime = DateTime.MaxValue;
        [JsonProperty("_cmih6")] public int       Taken = 0;
        [JsonProperty("_cmih7")] public string    Note = "";

        #endregion

        #region Constructors

        public ClientMedsItemHist()
        {
        }

        /// <summary>
        /// Errors are logged and swallowed, so fields after a failing column keep their defaults.
        /// </summary>
        public ClientMedsItemHist(SqlDataReader iReader)
        {
            try
            {
                this.Id = Convert.ToInt32(iReader["id"]);
                this.ClientMedsItemId = Convert.ToInt32(iReader["meditem_id"]);
                // The column's ToString is compared with "True"; anything else, including DBNull,
                // yields false.
                this.IsLock = iReader["isLock"].ToString() == "True" ? true : false;
                // A null pharmacy id becomes -1 on the default Pharmacy instance created by the
                // field initializer.
                this.Pharmacy.Id = iReader["phar_id"] == DBNull.Value ? -1 : Convert.ToInt32(iReader["phar_id"]);
                this.LockTime = iReader["locktime"] == DBNull.Value ? DateTime.MaxValue : Convert.ToDateTime(iReader["locktime"]);
                this.DispenseTime = iReader["disptime"] == DBNull.Value ? DateTime.MaxValue : Convert.ToDateTime(iReader["disptime"]);
                this.Taken = Convert.ToInt32(iReader["taken"]);
                this.Note = iReader["note"].ToString();
            }
            catch (Exception ex)
            {
                LogDAO.Write("ClientMedsItemHist.Parse", "BLUE", ex);
            }
        }

        public ClientMedsItemHist(string iXmlString, XmlStringTypes iType = XmlStringTypes.Compact)
        {
            try
            {
                if (iXmlString != "")
                {
                    XmlDocument mXmlDocument = new XmlDocument();
                    mXmlDocument.LoadXml(iXmlString);
                    parseXMLNode(mXmlDocument.DocumentElement, iType);
                }
            }
            catch (Exception ex)
            {
                LogDAO.Write("ClientMedsItemHist.FromXML", "BLUE", ex);
            }
        }

        public ClientMedsItemHist(XmlNode iXmlNode, XmlStringTypes iType = XmlStringTypes.Compact)
        {
            parseXMLNode(iXmlNode, iType);
        }

        #endregion


        #region Methods

        private void parseXMLNode(XmlNode iNode, XmlStringTypes iType)
        {
            if (iType == XmlStringTypes.Compact)
            {
                long lockTime, dispTime = 0;
                var xC = (CompactType)Convert.ToInt32(iNode.Attributes["x"].Value);

                // The expected order is Id, ClientMedsItemId, lock flag, lock ticks, dispense
                // ticks, Taken. Only "1" means locked. Fewer than six pieces throws, and a piece
                // TryParse cannot read becomes 0.
                string[] a = iNode.Attributes["o"].Value.Split(new char[] { ',' });
                
                int.TryParse(a[0], out this.Id);
                int.TryParse(a[1], out this.ClientMedsItemId);
                this.IsLock = a[2] == "1";
                long.TryParse(a[3], out lockTime);
                long.TryParse(a[4], out dispTime);
                int.TryParse(a[5], out this.Taken);

                this.LockTime = new DateTime(lockTime);
                this.DispenseTime = new DateTime(dispTime);

                // Lite and Custom are the only levels that carry n and ph, matching ToXmlString.
                // At any other level, Note stays "" and Pharmacy keeps its default instance.
                if (xC == CompactType.Lite || xC == CompactType.Custom)
                {
                    this.Note = HttpUtility.HtmlDecode(iNode["n"].InnerText);
                    // The nested pharmacy element is read by the compact XmlNode constructor of
                    // Pharmacy, which replaces the default instance.
                    this.Pharmacy = new Pharmacy(iNode["ph"], XmlStringTypes.Compact);
                }
            }
        }

        public override string ToXmlString(CompactType iCompactType)
        {
            StringBuilder sb = new StringBuilder();
            try
            {
                // The field order here must match the indices in parseXMLNode. IsLock is written
                // as 1 or 0, and both times go out as ticks.
                sb.Append("<cmih x='" + ((int)iCompactType).ToString() + "' o='" + this.Id.ToString() + "," + this.ClientMedsItemId.ToString() + "," + (this.IsLock ? 1 : 0).ToString()
                    + "," + this.LockTime.Ticks.ToString() + "," + this.DispenseTime.Ticks.ToString() + "," + this.Taken.ToString()  + "'>");

                if (iCompactType == CompactType.Lite || iCompactType == CompactType.Custom)
                {
                    sb.Append("<n>" + HttpUtility.HtmlEncode(this.Note) + "</n>");
                    sb.Append(this.Pharmacy.ToXmlString());
                }

                sb.Append("</cmih>");
            }
            catch (Exception ex)
            {
                LogDAO.Write("ClientMedsItem.ToXmlString", "BLUE", ex);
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

        #endregion
    }
}
