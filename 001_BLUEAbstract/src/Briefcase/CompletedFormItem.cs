/*
 * One answer in a completed form: the ids of its form and its smart-form item, plus a text value.
 * It is read from a SQL row or a ci element and written back as that element. Clone and Equals
 * support the deep copy and item-by-item comparison done by CompletedForm.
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
    public class CompletedFormItem : ClassBase, ICloneable, IEquatable<CompletedFormItem>
    {
        #region Members

        [JsonProperty("_cfi1")] public int CompletedFormId = -1;
        [JsonProperty("_cfi2")] public int SmartFormItemId = -1;
        [JsonProperty("_cfi3")] public string Value = string.Empty;

        #endregion

        #region ICloneable Members

        /// <summary>
        /// MemberwiseClone is enough here because every field is a value type or a string.
        /// </summary>
        public object Clone()
        {
            CompletedFormItem retVal = (CompletedFormItem)this.MemberwiseClone();

            return retVal;
        }

        #endregion

        #region IEquatable<CompletedFormItem> Members

        /// <summary>
        /// String.Equals compares Value ordinally, so values that differ only in letter case make
        /// items unequal.
        /// </summary>
        public bool Equals(CompletedFormItem other)
        {
            if (this.CompletedFormId == other.CompletedFormId &&
                this.Id == other.Id &&
                this.SmartFormItemId == other.SmartFormItemId &&
                this.Status == other.Status &&
                this.Value.Equals(other.Value))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        #endregion
        #region Construction

        public CompletedFormItem()
        {
        }

        /// <summary>
        /// Errors are logged and swallowed, leaving fields after the failing column at their
        /// defaults.
        /// </summary>
        public CompletedFormItem(SqlDataReader iReader)
        {
            try
            {
                Id = Convert.ToInt32(iReader["id"]);
                CompletedFormId = Convert.ToInt32(iReader["cf_id"]);
                SmartFormItemId = Convert.ToInt32(iReader["sfi_id"]);
                Value = iReader["val"].ToString();

            }
            catch (Exception ex)
            {
                LogDAO.Write("CompletedFormItem.Parse", "BLUE", ex);
            }
        }

        public CompletedFormItem(string iXmlString)
        {
            try
            {
                if (iXmlString != "")
                {
                    XmlDocument mXmlDocument = new XmlDocument();
                    mXmlDocument.LoadXml(iXmlString);
                    parseXMLNode(mXmlDocument.DocumentElement);
                }
            }
            catch (Exception ex)
            {
                LogDAO.Write("CompletedFormItem", "BLUE", ex);
            }
        }

        public CompletedFormItem(XmlNode iXmlNode)
        {
            parseXMLNode(iXmlNode);
        }

        #endregion

        #region Methods

        /// <summary>
        /// The "o" attribute holds Id, CompletedFormId and SmartFormItemId, and Value is the whole
        /// text content of the element, HTML-decoded. Fewer than three pieces throws, and a piece
        /// TryParse cannot read becomes 0.
        /// </summary>
        private void parseXMLNode(XmlNode iNode)
        {
            string[] a = iNode.Attributes["o"].Value.Split(new char[] { ',' });
            
            int.TryParse(a[0], out Id);
            int.TryParse(a[1], out CompletedFormId);
            int.TryParse(a[2], out SmartFormItemId);
            Value = HttpUtility.HtmlDecode(iNode.InnerText);
        }

        /// <summary>
        /// The same element is written at every compact level. The value is stored as element text
        /// rather than in an attribute, so the parser reads it from InnerText.
        /// </summary>
        public override string ToXmlString(CompactType iCompactType)
        {
            StringBuilder sb = new StringBuilder();
            try
            {
                sb.Append("<ci o='" + this.Id.ToString() + "," + this.CompletedFormId.ToString() + "," + this.SmartFormItemId.ToString() + "'>");
                sb.Append(HttpUtility.HtmlEncode(this.Value));
                sb.Append("</ci>");
            }
            catch (Exception ex)
            {
                LogDAO.Write("CompletedFormItem.ToXmlString", "BLUE", ex);
            }
            return sb.ToString();
        }

        #endregion
    }
}
