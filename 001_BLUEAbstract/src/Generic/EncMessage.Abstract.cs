/*
 * Carries a message string with two byte arrays and a flag, both as JSON fields and as a small XML
 * document. The byte arrays reach the XML form through the Base64 string properties. ToXMLString
 * writes four p children in a fixed order, and the string constructor reads them back by position,
 * not by their id attributes, so that order is the contract between them.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;
using BLUE.Global.DAO;
using Newtonsoft.Json;

namespace BLUE.Abstract.Generic
{
    public class EncMessage
    {
        [JsonProperty("_em1")]
        public string Message = "";

        [JsonProperty("_em2")]
        public byte[] Kilid1 = new byte[0];
        [JsonProperty("_em3")]
        public byte[] Kilid2 = new byte[0];

        [JsonProperty("_em4")]
        public bool KilidHast = false;

        /// <summary>
        /// Reading returns Base64 of Kilid1, and an empty array gives an empty string. Setting
        /// decodes the value, and invalid Base64 throws FormatException.
        /// </summary>
        [JsonProperty("_em5")]
        public string _kilid1 { get { return Convert.ToBase64String(Kilid1); } set { Kilid1 = Convert.FromBase64String(value); } }
        [JsonProperty("_em6")]
        public string _kilid2 { get { return Convert.ToBase64String(Kilid2); } set { Kilid2 = Convert.FromBase64String(value); } }

        public EncMessage()
        {

        }
        public EncMessage(byte[] iKilid1, byte[] iKilid2)
        {
            this.Kilid1 = iKilid1;
            this.Kilid2 = iKilid2;
        }
        

        #region ToString && Build
        /// <summary>
        /// Children are read by index 0 to 3. Fewer than four children, or bad Base64, throws; the
        /// exception is logged, and fields assigned before the failure keep their new values. The
        /// flag is stored as 0 or 1, and any nonzero integer reads as true.
        /// </summary>
        public EncMessage(string iXmlString)
        {
            try{
                if (iXmlString != ""){
                    XmlDocument vXML = new XmlDocument();
                    vXML.LoadXml(iXmlString);
                    XmlNodeList vNodesList = vXML.DocumentElement.ChildNodes;
                    this._kilid1 = vNodesList[0].InnerText;
                    this._kilid2 = vNodesList[1].InnerText;
                    this.Message = vNodesList[2].InnerText;
                    this.KilidHast = Convert.ToBoolean(Convert.ToInt16(vNodesList[3].InnerText));
                }
            }
            catch (Exception e) { LogDAO.Write("EncMessage.FromXmlString", "BLUE", e); }
        }

        public string ToXMLString()
        {
            StringBuilder vStr = new StringBuilder();
            vStr.Append("<m>");
            // The closing m tag is appended after the try block, so it is written even when an
            // append inside throws.
            try{
                vStr.Append("<p id='k1'>"+this._kilid1+"</p>");
                vStr.Append("<p id='k2'>" + this._kilid2 + "</p>");
                vStr.Append("<p id='em'>" + this.Message + "</p>");
                vStr.Append("<p id='ka'>" + Convert.ToInt16(this.KilidHast).ToString() + "</p>");
            }
            catch (Exception e) { LogDAO.Write("EncMessage.ToXmlString", "BLUE", e); }
            vStr.Append("</m>");
            return vStr.ToString();

        }
        #endregion
    }
}
