/*
 * Represents a charted treatment as a tree of TreatmentItem objects. It converts between a
 * database row, which fills only the scalar fields, and an XML string that carries the whole tree.
 * ToXmlString writes eleven numbers in the o attribute and three texts, then each top-level item's
 * own XML inside a ti element. parseXMLNode reads these back in the same order and builds each
 * item from its node. GetFlattenChildList walks the tree depth-first through the recursive
 * AddWithChildren.
 */
using System;
using System.Collections.Generic;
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
    /// A treatment charted for a patient: its items, each with its child items (a tree), and
    /// the views it changed.
    /// </summary>
    public class Treatment : ClassBase
    {
        [JsonProperty("_tr1")] public int OrgId;
        [JsonProperty("_tr2")] public int OffId;
        [JsonProperty("_tr3")] public int UserId = -1;
        [JsonProperty("_tr4")] public int ClientId = -1;
        [JsonProperty("_tr5")] public int PreviousTreatmentId = -1;
        [JsonProperty("_tr6")] public int ReferenceId = -1;
        [JsonProperty("_tr7")] public TreatmentTypes TreatmentType;
        [JsonProperty("_tr8")] public FillingDetailType FillingDetailType;
        [JsonProperty("_tr9")] public TreatmentView ViewsUpdated;
        [JsonProperty("_tr10")] public string Name = string.Empty;
        [JsonProperty("_tr11")] public string Description = string.Empty;
        [JsonProperty("_tr12")] public string FilenamesDB = string.Empty;
        /// <summary>
        /// Holds only the top-level items; deeper ones hang off each item's own TreatmentItems
        /// list.
        /// </summary>
        [JsonProperty("_tr13")] public List<TreatmentItem> TreatmentItems = new List<TreatmentItem>();

        public Treatment()
        {
        }

        /// <summary>
        /// Reads the columns of one row; a failure is logged and leaves the rest at their
        /// defaults.
        /// </summary>
        public Treatment(SqlDataReader iReader)
        {
            try
            {
                // No column fills TreatmentItems, so a Treatment read from a row has an empty item
                // list.
                Id = Convert.ToInt32(iReader["id"]);
                Status = (StatusType)(iReader["status"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["status"]));
                OrgId = iReader["org_id"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["org_id"]);
                OffId = iReader["off_id"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["off_id"]);
                UserId = iReader["user_id"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["user_id"]);
                ClientId = iReader["client_id"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["client_id"]);
                // A null preTreatment_id or reference_id gives 0, not the -1 a new object starts
                // with; the same holds for user_id and client_id.
                PreviousTreatmentId = iReader["preTreatment_id"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["preTreatment_id"]);
                ReferenceId = iReader["reference_id"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["reference_id"]);
                TreatmentType = (TreatmentTypes)(iReader["typ"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["typ"]));
                FillingDetailType = (FillingDetailType)(iReader["fill_typ"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["fill_typ"]));
                ViewsUpdated = (TreatmentView)(iReader["viewUpdated_typ"] == DBNull.Value ? 0 : Convert.ToInt32(iReader["viewUpdated_typ"]));
                Name = iReader["name"].ToString();
                Description = iReader["dsc"].ToString();
                FilenamesDB = iReader["filenames"].ToString();
            }
            catch (Exception ex)
            {
                LogDAO.Write("Treatment.SqlDataReader", "BLUE", ex);
            }
        }

        /// <summary>
        /// Parses the string of ToXmlString; an empty string leaves the defaults and a failure
        /// is logged.
        /// </summary>
        public Treatment(string iXmlString, XmlStringTypes iType = XmlStringTypes.Full)
        {
            try
            {
                if (!string.IsNullOrEmpty(iXmlString))
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(iXmlString);
                    parseXMLNode(xmlDoc.DocumentElement);
                }
            }
            catch (Exception ex)
            {
                LogDAO.Write("Treatment", "BLUE", ex);
            }
        }

        /// <summary>
        /// This constructor has no try/catch, so a malformed node throws to the caller instead of
        /// being logged.
        /// </summary>
        public Treatment(XmlNode iXmlNode, XmlStringTypes iType = XmlStringTypes.Full)
        {
            parseXMLNode(iXmlNode);
        }

        /// <summary>
        /// The numbers in the "o" attribute, in field order after Id and Status, and each text
        /// in an element of its own.
        /// </summary>
        public override string ToXmlString(CompactType iCompactType)
        {
            StringBuilder xml = new StringBuilder();
            // Example: Id 12, Status 1, org 3, office 2, user 7, client 40, previous -1, reference
            // -1, type 2, filling detail 0 and views 5 give o='12,1,3,2,7,40,-1,-1,2,0,5'.
            xml.Append("<tr x='" + (int)iCompactType + "' o='" + Id + "," + (int)Status + "," + OrgId + "," + OffId + "," + UserId + "," + ClientId + "," + PreviousTreatmentId + "," + ReferenceId + "," + (int)TreatmentType + "," + (int)FillingDetailType + "," + (int)ViewsUpdated + "'>");
            xml.Append("<s1>" + HttpUtility.HtmlEncode(Name) + "</s1>");
            xml.Append("<s2>" + HttpUtility.HtmlEncode(Description) + "</s2>");
            xml.Append("<s3>" + HttpUtility.HtmlEncode(FilenamesDB) + "</s3>");
            // The ti element is written even with no items, as <ti></ti>, and each item appends
            // its own full XML inside it in list order.
            xml.Append("<ti>");
            foreach (TreatmentItem item in TreatmentItems) xml.Append(item.ToXmlString());
            xml.Append("</ti>");
            xml.Append("</tr>");
            return xml.ToString();
        }

        public override string ToXmlString()
        {
            return ToXmlString(CompactType.Full);
        }

        private void parseXMLNode(XmlNode iNode)
        {
            int lInt;
            long lLong;
            // Needs eleven entries in o and the elements s1 to s3; otherwise an exception is
            // thrown partway, after the earlier fields are set.
            string[] o = iNode.Attributes["o"].Value.Split(',');
            Int32.TryParse(o[0], out Id);
            Int32.TryParse(o[1], out lInt); Status = (StatusType)lInt;
            Int32.TryParse(o[2], out OrgId);
            Int32.TryParse(o[3], out OffId);
            Int32.TryParse(o[4], out UserId);
            Int32.TryParse(o[5], out ClientId);
            Int32.TryParse(o[6], out PreviousTreatmentId);
            Int32.TryParse(o[7], out ReferenceId);
            Int32.TryParse(o[8], out lInt); TreatmentType = (TreatmentTypes)lInt;
            Int32.TryParse(o[9], out lInt); FillingDetailType = (FillingDetailType)lInt;
            Int32.TryParse(o[10], out lInt); ViewsUpdated = (TreatmentView)lInt;
            Name = HttpUtility.HtmlDecode(iNode["s1"].InnerText);
            Description = HttpUtility.HtmlDecode(iNode["s2"].InnerText);
            FilenamesDB = HttpUtility.HtmlDecode(iNode["s3"].InnerText);
            // The ti element is optional: without it, the list stays empty. Each child node of ti,
            // of whatever kind, becomes one TreatmentItem, appended to the list the field
            // initializer created.
            if (iNode["ti"] != null) foreach (XmlNode item in iNode["ti"].ChildNodes) TreatmentItems.Add(new TreatmentItem(item));
        }

        /// <summary>
        /// The items of the tree with every parent before its children: each item followed by its
        /// subtree, in list order.
        /// </summary>
        public List<TreatmentItem> GetFlattenChildList()
        {
            // Example: items A (children A1, and A2 with child A2a) and B give A, A1, A2, A2a, B.
            List<TreatmentItem> flat = new List<TreatmentItem>();
            AddWithChildren(TreatmentItems, flat);
            return flat;
        }

        /// <summary>
        /// Appends to ioFlat in place. The recursion follows every child list, so its depth equals
        /// the tree depth, and the tree must hold no item inside its own subtree.
        /// </summary>
        private static void AddWithChildren(List<TreatmentItem> iItems, List<TreatmentItem> ioFlat)
        {
            foreach (TreatmentItem item in iItems)
            {
                ioFlat.Add(item);
                AddWithChildren(item.TreatmentItems, ioFlat);
            }
        }
    }
}
