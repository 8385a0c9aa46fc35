/*
 * Carries one anesthetic line of a record between a database row, a compact XML element and a
 * Flash property list. The SqlDataReader constructor reads a row. The XmlNode constructor reads
 * either XML form, choosing the compact one when an "o" attribute is present. ToXmlString and
 * ToFlashObject write those forms back with the same fields and the same invariant number format,
 * so each form reads back into the fields it was written from. ToDescription builds one line of
 * text from an item.
 */
using System;
using System.Data.SqlClient;
using System.Globalization;
using System.Text;
using System.Web;
using System.Xml;
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using Newtonsoft.Json;

namespace BLUE.Abstract.Briefcase
{
    /// <summary>
    /// One line of an Anesthetics record: the anesthetic and second product given, how many
    /// carpules, and the tooth or area it was applied to. Written in the compact XML of its parent
    /// (an "ai" element) or as a Flash object, and read back from either.
    /// </summary>
    public class AnestheticItem : FlashClassBase
    {
        /// <summary>
        /// These are the keys of the JSON form. Renaming a field keeps its key, but changing a key
        /// stops stored JSON from reading into that field.
        /// </summary>
        [JsonProperty("_ai1")] public int AnestheticId = -1;
        [JsonProperty("_ai2")] public MedProduct Product1 = new MedProduct();
        [JsonProperty("_ai3")] public MedProduct Product2 = new MedProduct();
        [JsonProperty("_ai4")] public int AppliedTo;
        [JsonProperty("_ai5")] public double Carpules;
        [JsonProperty("_ai6")] public string ObjData = "";

        public AnestheticItem()
        {
        }

        /// <summary>
        /// Id, anesthetic id and status are converted without a DBNull check, so a null there
        /// throws; the catch logs it and keeps the fields set before the failure, with the rest at
        /// their defaults. A null product reads as -1, and a null AppliedTo or carpules as 0.
        /// </summary>
        public AnestheticItem(SqlDataReader iReader)
        {
            try
            {
                Id = Convert.ToInt32(iReader["id"]);
                AnestheticId = Convert.ToInt32(iReader["anesthetic_id"]);
                Product1.Id = iReader["prod_id"] == DBNull.Value ? -1 : Convert.ToInt32(iReader["prod_id"]);
                Product2.Id = iReader["prod2_id"] == DBNull.Value ? -1 : Convert.ToInt32(iReader["prod2_id"]);
                AppliedTo = iReader["applied_to"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["applied_to"]);
                Carpules = iReader["carpules"] == DBNull.Value ? 0 : Convert.ToDouble(iReader["carpules"]);
                ObjData = iReader["objData"].ToString();
                Status = (StatusType)Convert.ToInt32(iReader["status"]);
            }
            catch (Exception ex)
            {
                LogDAO.Write("AnestheticItem.SqlDataReader", "BLUE", ex);
            }
        }

        /// <summary>
        /// Reads an "ai" element of the compact form, or a Flash object of property nodes.
        /// </summary>
        public AnestheticItem(XmlNode iNode, XmlStringTypes iType)
        {
            if (iNode.Attributes["o"] != null)
            {
                // The seven comma-separated values come in the order ToXmlString writes them: Id,
                // AnestheticId, Product1 id, Product2 id, AppliedTo, Carpules, Status. A value
                // that fails to parse becomes 0, and fewer than seven values throw
                // IndexOutOfRangeException, which this constructor does not catch.
                string[] a = iNode.Attributes["o"].Value.Split(',');
                int value;
                int.TryParse(a[0], out Id);
                int.TryParse(a[1], out AnestheticId);
                int.TryParse(a[2], out value); Product1.Id = value;
                int.TryParse(a[3], out value); Product2.Id = value;
                int.TryParse(a[4], out AppliedTo);
                // Parsed in the invariant culture to match the writer, so "1.5" reads as 1.5 even
                // where the machine's culture uses a decimal comma.
                double.TryParse(a[5], NumberStyles.Any, CultureInfo.InvariantCulture, out Carpules);
                int.TryParse(a[6], out value); Status = (StatusType)value;
                ObjData = HttpUtility.HtmlDecode(iNode["d"].InnerText);
                return;
            }
            // In the Flash form each child's "id" attribute names the field. The "Type" property
            // and any other unknown id match no case and are skipped.
            foreach (XmlNode xNode in iNode.ChildNodes)
            {
                int value;
                switch (xNode.Attributes["id"].Value)
                {
                    case "Id": int.TryParse(xNode.InnerText, out Id); break;
                    case "AnestheticId": int.TryParse(xNode.InnerText, out AnestheticId); break;
                    case "Product1": int.TryParse(xNode.InnerText, out value); Product1.Id = value; break;
                    case "Product2": int.TryParse(xNode.InnerText, out value); Product2.Id = value; break;
                    case "AppliedTo": int.TryParse(xNode.InnerText, out AppliedTo); break;
                    case "Carpules": double.TryParse(xNode.InnerText, NumberStyles.Any, CultureInfo.InvariantCulture, out Carpules); break;
                    case "Status": int.TryParse(xNode.InnerText, out value); Status = (StatusType)value; break;
                    case "ObjData": ObjData = HttpUtility.HtmlDecode(xNode.InnerText); break;
                }
            }
        }

        public override string ToXmlString()
        {
            // Example: Id 7, AnestheticId 3, products 12 and -1, AppliedTo 14, 1.5 carpules and a
            // status numbered 1 give <ai o='7,3,12,-1,14,1.5,1'><d>…</d></ai>. Only ObjData is
            // HTML-encoded, since the attribute holds just numbers.
            return "<ai o='" + Id + "," + AnestheticId + "," + Product1.Id + "," + Product2.Id + "," + AppliedTo + "," +
                Carpules.ToString(CultureInfo.InvariantCulture) + "," + (short)Status + "'><d>" + HttpUtility.HtmlEncode(ObjData) + "</d></ai>";
        }

        public override string ToFlashObject()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<object>");
            sb.Append("<property id='Type'><string>AnestheticItem</string></property>");
            sb.Append("<property id='Id'><number>" + Id + "</number></property>");
            sb.Append("<property id='AnestheticId'><number>" + AnestheticId + "</number></property>");
            sb.Append("<property id='Product1'><number>" + Product1.Id + "</number></property>");
            sb.Append("<property id='Product2'><number>" + Product2.Id + "</number></property>");
            sb.Append("<property id='AppliedTo'><number>" + AppliedTo + "</number></property>");
            sb.Append("<property id='Carpules'><number>" + Carpules.ToString(CultureInfo.InvariantCulture) + "</number></property>");
            sb.Append("<property id='Status'><number>" + (short)Status + "</number></property>");
            sb.Append("<property id='ObjData'><string>" + HttpUtility.HtmlEncode(ObjData) + "</string></property>");
            sb.Append("</object>");
            return sb.ToString();
        }

        /// <summary>
        /// One line: the products (each only where its flag is set), the carpules and where they
        /// were applied.
        /// </summary>
        public static string ToDescription(AnestheticItem iItem, bool iDescribeProduct1, bool iDescribeProduct2)
        {
            // Example: with the flags true and false, 2 carpules applied to 36 give the first
            // product's name, a space, then "2 x 36".
            StringBuilder sb = new StringBuilder();
            if (iDescribeProduct1)
            {
                sb.Append(iItem.Product1.Name + " ");
            }
            if (iDescribeProduct2)
            {
                sb.Append(iItem.Product2.Name + " ");
            }
            sb.Append(iItem.Carpules.ToString(CultureInfo.InvariantCulture) + " x " + iItem.AppliedTo);
            return sb.ToString();
        }
    }
}
