/*
 * A service code, with its grouping ids, dental attributes and optional pricing, is loaded from a
 * SQL row or from compact XML and written back to that XML. The writer packs ids, enum values and
 * flags into a comma-separated 'o' attribute at fixed positions and puts text and prices in child
 * elements. The parser reads the same positions and treats those past index 16 as optional, so
 * shorter strings still load. The compact type chosen on write is stored in 'x' and decides
 * whether description, CP code and prices are included; the parser checks the same value. Only the
 * UI XML form is parsed.
 */
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using BLUE.Global.Tools;
using Newtonsoft.Json;
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Web;
using System.Xml;

namespace BLUE.Abstract.Financial
{
    [Serializable]
    public class ServiceCode : ClassBase
    {
        /// <summary>
        /// -1 is the default for OrgId, UserId and the id fields below. The reader constructor sets
        /// OrgId and UserId without a NULL check.
        /// </summary>
        [JsonProperty("_sc1")]
        public int OrgId = -1;

        [JsonProperty("_sc2")]
        public int UserId = -1;

        [JsonProperty("_sc3")]
        public bool VisibleToAll;

        /// <summary>
        /// From a row, this comes from the id column, while the inherited Id comes from scp_id in
        /// the pricing block. The XML keeps both, with Id first.
        /// </summary>
        [JsonProperty("_sc4")]
        public int ServiceCodeId = -1;

        [JsonProperty("_sc5")]
        public string Name = string.Empty;

        [JsonProperty("_sc6")]
        public string Description = string.Empty;

        [JsonProperty("_sc7")]
        public int ServiceCodeMainGroupId = -1;

        [JsonProperty("_sc8")]
        public int ServiceCodeGroupId = -1;

        [JsonProperty("_sc9")]
        public int ServiceCodeSubGroupId = -1;

        [JsonProperty("_sc10")]
        public int ServiceCodePricingGroupId = -1;

        [JsonProperty("_sc11")]
        public ToothCategory ToothCat;

        [JsonProperty("_sc12")]
        public DentitionType DentType;

        /// <summary>
        /// Set to -1 when numSurfaces is NULL in the row.
        /// </summary>
        [JsonProperty("_sc13")]
        public int NumOfSurfaces;

        [JsonProperty("_sc14")]
        public int Tooth;

        /// <summary>
        /// Set to -1 when eduTerm_id is NULL; the parameterless constructor leaves it at 0.
        /// </summary>
        [JsonProperty("_sc15")]
        public int EducationTermId;

        [JsonProperty("_sc16")]
        public bool HasLabFee;

        [JsonProperty("_sc17")]
        public bool HasExpenses;

        [JsonProperty("_sc18")]
        public DentalConditionTypes ConditionType;

        [JsonProperty("_sc19")]
        public ArchTypes ArchType;

        [JsonProperty("_sc20")]
        public RestorationMaterial Material;

        [JsonProperty("_sc21")]
        public string CPCode = "";

        [JsonProperty("_sc22")]
        public string Code = "";

        /// <summary>
        /// Prices and fees are read and written with the invariant culture, so 12.5 always appears
        /// as "12.5" in XML and never as "12,5".
        /// </summary>
        [JsonProperty("_sc23")]
        public double PriceFrom;

        [JsonProperty("_sc24")]
        public double PriceTo;

        [JsonProperty("_sc25")]
        public double LabFee;

        [JsonProperty("_sc26")]
        public double MaterialFee;

        [JsonProperty("_sc27")]
        public bool IsTaxable;

        [JsonProperty("_sc28")]
        public TreatmentNatureTypes TreatmentNature;



        public ServiceCode() { }

        /// <summary>
        /// Sets only the inherited Id; ServiceCodeId stays -1.
        /// </summary>
        public ServiceCode(int iId)
        {
            this.Id = iId;
        }

        /// <summary>
        /// Columns are read in sequence. A failure outside the inner block is logged and leaves the
        /// fields after it at their defaults.
        /// </summary>
        public ServiceCode(SqlDataReader iReader)
        {
            try
            {
                this.ServiceCodeId = Convert.ToInt32(iReader["id"]);
                this.Code = iReader["code"].ToString();
                this.CPCode = iReader["cpCode"].ToString();
                this.Name = iReader["name"].ToString();
                this.Description = iReader["dsc"].ToString();
                this.ServiceCodeMainGroupId = Convert.ToInt32(iReader["mainGrp_id"]);
                this.ServiceCodeGroupId = Convert.ToInt32(iReader["grp_id"]);
                this.ServiceCodeSubGroupId = Convert.ToInt32(iReader["subGrp_id"]);
                // A NULL teeth_typ, dentition or nature becomes enum value 0.
                this.ToothCat = iReader["teeth_typ"] == DBNull.Value ? 0 : (ToothCategory)Convert.ToInt32(iReader["teeth_typ"]);
                this.DentType = iReader["dentition"] == DBNull.Value ? 0 : (DentitionType)Convert.ToInt32(iReader["dentition"]);
                this.NumOfSurfaces = iReader["numSurfaces"] == DBNull.Value ? -1 : Convert.ToInt32(iReader["numSurfaces"]);
                this.Tooth = Convert.ToInt32(iReader["tooth"]);
                this.EducationTermId = iReader["eduTerm_id"] == DBNull.Value ? -1 : Convert.ToInt32(iReader["eduTerm_id"]);
                this.HasExpenses = Convert.ToBoolean(iReader["isExp"]);
                this.HasLabFee = Convert.ToBoolean(iReader["isLab"]);
                this.ConditionType = (DentalConditionTypes)Convert.ToInt32(iReader["condition"]);
                this.ArchType = (ArchTypes)Convert.ToInt32(iReader["arch"]);
                this.Material = (RestorationMaterial)Convert.ToInt32(iReader["material"]);
                this.Status = (StatusType)Convert.ToInt32(iReader["status"]);
                // Pricing columns are optional. If one is absent or fails to convert, the
                // exception is dropped silently and the pricing fields from that column on keep
                // their defaults. The fields after the block are still read.
                try
                {
                    this.Id = Convert.ToInt32(iReader["scp_id"]);
                    this.ServiceCodePricingGroupId = Convert.ToInt32(iReader["pricingGrp_id"]);
                    this.PriceFrom = Convert.ToDouble(iReader["price_from"], CultureInfo.InvariantCulture);
                    this.PriceTo = Convert.ToDouble(iReader["price_to"], CultureInfo.InvariantCulture);
                    this.LabFee = Convert.ToDouble(iReader["lab_fee"], CultureInfo.InvariantCulture);
                    this.MaterialFee = Convert.ToDouble(iReader["mat_fee"], CultureInfo.InvariantCulture);
                    this.IsTaxable = Convert.ToBoolean(iReader["taxable"]);
                }
                catch (Exception) { }
                this.TreatmentNature = iReader["nature"] == DBNull.Value ? 0 : (TreatmentNatureTypes)Convert.ToInt32(iReader["nature"]);
                this.OrgId = Convert.ToInt32(iReader["org_id"]);
                this.UserId = Convert.ToInt32(iReader["user_id"]);
                // Uses a direct cast rather than Convert, so a NULL vta throws and is caught by
                // the outer handler.
                this.VisibleToAll = (bool)iReader["vta"];
            }
            catch (Exception e)
            {
                LogDAO.Write("ServiceCode.Parse", ConstantsGlobal.ApplicationName, e, EventLogEntryType.Error, true);
            }
        }

        /// <summary>
        /// An empty string leaves all defaults, and parse errors are logged. An iType other than UI
        /// also leaves every field at its default.
        /// </summary>
        public ServiceCode(string iXmlString, XmlStringTypes iType)
        {
            try
            {
                if (iXmlString != "")
                {
                    XmlDocument aDoc = new XmlDocument();
                    aDoc.LoadXml(iXmlString);
                    this.parseXMLNode(aDoc.DocumentElement, iType);
                }
            }
            catch (Exception ex)
            {
                LogDAO.Write("ServiceCode", ConstantsGlobal.ApplicationName, ex, EventLogEntryType.Error, true);
            }
        }

        /// <summary>
        /// No try block, so parse errors from the node reach the caller.
        /// </summary>
        public ServiceCode(XmlNode iXmlNode, XmlStringTypes iType)
        {
            this.parseXMLNode(iXmlNode, iType);
        }

        private void parseXMLNode(XmlNode iNode, XmlStringTypes iType)
        {
            if (iType == XmlStringTypes.UI)
            {
                int i1;
                // Positions 0-16 are required, in this order: Id, ServiceCodeId, group, sub group,
                // main group, pricing group, tooth category, dentition, surfaces, tooth, education
                // term, expenses flag, lab flag, condition, arch, material, status. The group
                // comes before the main group.
                string[] s = iNode.Attributes["o"].Value.Split(',');
                // x is converted with Convert.ToInt32, so a non-numeric x throws instead of
                // defaulting.
                CompactType c = (CompactType)Convert.ToInt32(iNode.Attributes["x"].Value);

                int.TryParse(s[0], out this.Id);
                int.TryParse(s[1], out this.ServiceCodeId);
                int.TryParse(s[2], out this.ServiceCodeGroupId);
                int.TryParse(s[3], out this.ServiceCodeSubGroupId);
                int.TryParse(s[4], out this.ServiceCodeMainGroupId);
                int.TryParse(s[5], out this.ServiceCodePricingGroupId);
                int.TryParse(s[6], out i1); this.ToothCat = (ToothCategory)i1;
                int.TryParse(s[7], out i1); this.DentType = (DentitionType)i1;
                int.TryParse(s[8], out this.NumOfSurfaces);
                int.TryParse(s[9], out this.Tooth);
                int.TryParse(s[10], out this.EducationTermId);
                // Flags are true only for the exact text "1"; any other value, "true" included,
                // reads as false.
                this.HasExpenses = s[11] == "1";
                this.HasLabFee = s[12] == "1";
                int.TryParse(s[13], out i1); this.ConditionType = (DentalConditionTypes)i1;
                int.TryParse(s[14], out i1); this.ArchType = (ArchTypes)i1;
                int.TryParse(s[15], out i1); this.Material = (RestorationMaterial)i1;
                int.TryParse(s[16], out i1); this.Status = (StatusType)i1;
                // Taxable, treatment nature, org, user and visible-to-all follow status at indexes
                // 17-21, so a 17-part string keeps them at their defaults.
                if (s.Length > 17)
                {
                    this.IsTaxable = s[17] == "1";
                    int.TryParse(s[18], out i1); this.TreatmentNature = (TreatmentNatureTypes)i1;
                }
                // OrgId, UserId and VisibleToAll each have their own length check. For example, a
                // 19-part string keeps OrgId and UserId at -1.
                if (s.Length > 19) { int.TryParse(s[19], out this.OrgId); }
                if (s.Length > 20) { int.TryParse(s[20], out this.UserId); }
                if (s.Length > 21) { this.VisibleToAll = s[21] == "1"; }

                // Code and name are always written, so the c and n elements must exist or a
                // NullReferenceException is thrown.
                this.Code = HttpUtility.HtmlDecode(iNode["c"].InnerText);
                this.Name = HttpUtility.HtmlDecode(iNode["n"].InnerText);

                if (c == CompactType.Short || c == CompactType.Small)
                {
                    this.Description = HttpUtility.HtmlDecode(iNode["d"].InnerText);
                    this.CPCode = HttpUtility.HtmlDecode(iNode["p"].InnerText);
                    this.PriceFrom = Convert.ToDouble(iNode["f"].InnerText, CultureInfo.InvariantCulture);
                    this.PriceTo = Convert.ToDouble(iNode["t"].InnerText, CultureInfo.InvariantCulture);
                    this.LabFee = Convert.ToDouble(iNode["l"].InnerText, CultureInfo.InvariantCulture);
                    this.MaterialFee = Convert.ToDouble(iNode["m"].InnerText, CultureInfo.InvariantCulture);
                }
            }
        }

        public override string ToXmlString(CompactType iCompactType)
        {
            StringBuilder oXmlString = new StringBuilder();
            try
            {
                // The o positions must match parseXMLNode. Enums are cast to short and bools
                // written as 1 or 0. Example: a taxable, visible-to-all code with Id 5 and
                // ServiceCodeId 12 starts o='5,12,' and ends
                // ',<status>,1,<nature>,<org>,<user>,1'.
                oXmlString.Append("<sc x='" + ((int)iCompactType).ToString() + "' o='" +
                    this.Id.ToString() + "," +
                    this.ServiceCodeId.ToString() + "," +
                    this.ServiceCodeGroupId.ToString() + "," +
                    this.ServiceCodeSubGroupId.ToString() + "," +
                    this.ServiceCodeMainGroupId.ToString() + "," +
                    this.ServiceCodePricingGroupId.ToString() + "," +
                    ((short)this.ToothCat).ToString() + "," +
                    ((short)this.DentType).ToString() + "," +
                    this.NumOfSurfaces.ToString() + "," +
                    this.Tooth.ToString() + "," +
                    this.EducationTermId.ToString() + "," +
                    (this.HasExpenses ? 1 : 0).ToString() + "," +
                    (this.HasLabFee ? 1 : 0).ToString() + "," +
                    ((short)this.ConditionType).ToString() + "," +
                    ((short)this.ArchType).ToString() + "," +
                    ((short)this.Material).ToString() + "," +
                    ((short)this.Status).ToString() + "," +
                    (this.IsTaxable ? 1 : 0).ToString() + "," +
                    ((short)this.TreatmentNature).ToString() + "," +
                    this.OrgId + "," +
                    this.UserId + "," +
                    (this.VisibleToAll ? "1" : "0") + "'>");

                // Text is HTML-encoded on write and HTML-decoded on read, so & or < in a code or
                // name cannot break the element.
                oXmlString.Append("<c>" + HttpUtility.HtmlEncode(this.Code) + "</c>");
                oXmlString.Append("<n>" + HttpUtility.HtmlEncode(this.Name) + "</n>");
                // Any other compact type leaves out these elements, giving a shorter string with
                // just code and name.
                if (iCompactType == CompactType.Short || iCompactType == CompactType.Small)
                {
                    oXmlString.Append("<d>" + HttpUtility.HtmlEncode(this.Description) + "</d>");
                    oXmlString.Append("<p>" + HttpUtility.HtmlEncode(this.CPCode) + "</p>");
                    oXmlString.Append("<f>" + this.PriceFrom.ToString(CultureInfo.InvariantCulture) + "</f>");
                    oXmlString.Append("<t>" + this.PriceTo.ToString(CultureInfo.InvariantCulture) + "</t>");
                    oXmlString.Append("<l>" + this.LabFee.ToString(CultureInfo.InvariantCulture) + "</l>");
                    oXmlString.Append("<m>" + this.MaterialFee.ToString(CultureInfo.InvariantCulture) + "</m>");
                }
                oXmlString.Append("</sc>");
            }
            catch (Exception e1)
            {
                // On failure, the markup built so far is returned, possibly without its closing
                // tag.
                LogDAO.Write("ServiceCode.ToXmlString", ConstantsGlobal.ApplicationName, e1, EventLogEntryType.Error, true);
            }
            return oXmlString.ToString();
        }

        /// <summary>
        /// Example: name "Filling" with code "F1" gives "Filling (F1)".
        /// </summary>
        public override string ToString()
        {
            return this.Name + " (" + this.Code + ")";
        }
    }
}
