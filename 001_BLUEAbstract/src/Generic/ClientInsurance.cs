/*
 * Holds one client's link to an insurance policy and moves it between a SQL row, a compact XML
 * form and back again. A data reader row fills the scalar fields. The XML constructors hand a node
 * to parseXMLNode, which reads the comma-joined "o" attribute in the same fixed order that
 * ToXmlString writes it, then reads the child elements for creator name, note, nested policy and
 * school. Equals compares only the fields that describe the coverage, and Clone makes a shallow
 * copy that shares the nested policy and client objects with the original. The reader, string and
 * ToXmlString paths log errors instead of throwing them.
 */
using BLUE.Abstract.Financial;
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using BLUE.Global.Tools;

using Newtonsoft.Json;

using System;
using System.Data.SqlClient;
using System.Text;
using System.Web;
using System.Xml;

namespace BLUE.Abstract.Generic
{
    public class ClientInsurance : ClassBase
    {
        /// <summary>
        /// JSON uses these short "_ciN" keys rather than the field names, so renaming a field does
        /// not change the serialized form.
        /// </summary>
        [JsonProperty("_ci1")]
        public int OrgId = -1;
        [JsonProperty("_ci2")]
        public int OffId = -1;
        [JsonProperty("_ci3")]
        public int ClientId = -1;
        [JsonProperty("_ci4")]
        public int PolicyId = -1;
        [JsonProperty("_ci5")]
        public InsuranceTypes InsuranceType;
        [JsonProperty("_ci6")]
        public RelationshipType RelationToSubscr = RelationshipType.Not_Set;
        /// <summary>
        /// The 1800-01-01 value is what the reader constructor also stores for a DBNull
        /// type-modified time, so it serves as the "no date" value.
        /// </summary>
        [JsonProperty("_ci8")]
        public DateTime CreatedTime = new DateTime(1800, 1, 1);
        [JsonProperty("_ci9")]
        public int ByUserId = -1;
        [JsonProperty("_ci10")]
        public DateTime TypeModifiedTime = new DateTime(1800, 1, 1);
        [JsonProperty("_ci11")]
        public int TypeModifiedByUserId = -1;
        [JsonProperty("_ci7")]
        public int DependantCode;
        [JsonProperty("_ci12")]
        public string CreatedByName = string.Empty;
        [JsonProperty("_ci13")]
        public string Note = "";
        [JsonProperty("_ci14")]
        public string SchoolName = "";
        [JsonProperty("_ci15")]
        public InsuredLanguage Language = InsuredLanguage.English;
        [JsonProperty("_ci16")]
        public EligibilityException EligibilityExceptionCode = EligibilityException.Not_Applicable;
        /// <summary>
        /// This flag is carried only through the XML form and Equals; the SQL reader constructor
        /// does not read it, so it stays 'N' there.
        /// </summary>
        [JsonProperty("_ci17")]
        public char SecondaryCoverageFlag = 'N';
        /// <summary>
        /// These start as new objects so ToXmlString and Equals can call into the policy without a
        /// null check; Client and SubscriberClient are not written to XML or compared in Equals.
        /// </summary>
        [JsonProperty("_ci18")]
        public InsurancePolicy ClientInsurancePolicy = new InsurancePolicy();
        [JsonProperty("_ci19")]
        public Client Client = new Client();
        [JsonProperty("_ci20")]
        public Client SubscriberClient = new Client();


        public ClientInsurance()
        {
            // Only the default constructor sets Status to Active; the other constructors take
            // Status from their source.
            Status = StatusType.Active;
        }

        /// <summary>
        /// Columns are read in order; if one conversion throws, the fields before it keep their
        /// read values, the rest keep their defaults, and the exception is only logged.
        /// </summary>
        public ClientInsurance(SqlDataReader iReader)
        {
            try
            {
                Id = Convert.ToInt32(iReader["id"]);
                OrgId = Convert.ToInt32(iReader["org_id"]);
                OffId = Convert.ToInt32(iReader["off_id"]);
                ClientId = Convert.ToInt32(iReader["client_Id"]);
                PolicyId = Convert.ToInt32(iReader["policy_Id"]);
                InsuranceType = (InsuranceTypes)Convert.ToInt32(iReader["insType_typ"]);
                RelationToSubscr = (RelationshipType)Convert.ToInt32(iReader["relToSubs_typ"]);
                CreatedTime = Convert.ToDateTime(iReader["tcreated"]);
                ByUserId = Convert.ToInt32(iReader["byUser_id"]);
                // The two type-modified columns may be DBNull and are mapped to the same defaults
                // the field initializers use (1800-01-01 and -1).
                TypeModifiedTime = iReader["ttypModified"] == DBNull.Value ? new DateTime(1800, 1, 1) : Convert.ToDateTime(iReader["ttypModified"]);
                TypeModifiedByUserId = iReader["typModbyUser_id"] == DBNull.Value ? -1 : Convert.ToInt32(iReader["typModbyUser_id"]);
                DependantCode = Convert.ToInt32(iReader["depcode"]);
                // DBNull.ToString gives an empty string, so a null note or school becomes ""
                // rather than null.
                Note = iReader["notes"].ToString();
                Status = (StatusType)Convert.ToInt32(iReader["status"]);
                SchoolName = iReader["school"].ToString();
                Language = (InsuredLanguage)Convert.ToInt32(iReader["lang_typ"]);
                EligibilityExceptionCode = (EligibilityException)Convert.ToInt32(iReader["elig_typ"]);

            }
            catch (Exception e)
            {
                LogDAO.Write("ClientInsurance.Parse", "BLUE", e, System.Diagnostics.EventLogEntryType.Error);
            }
        }


        public ClientInsurance(string iXmlString, XmlStringTypes iType)
        {
            try
            {
                // An empty string leaves every field at its default; a malformed string makes
                // LoadXml throw, and that exception is logged.
                if (iXmlString != "")
                {
                    XmlDocument xml = new XmlDocument();
                    xml.LoadXml(iXmlString);
                    parseXMLNode(xml.DocumentElement, iType);
                }
            }
            catch (Exception e)
            {
                LogDAO.Write("ClientInsurance", "BLUE", e, System.Diagnostics.EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// This constructor has no try/catch, so a missing attribute or element makes parseXMLNode
        /// throw to the caller.
        /// </summary>
        public ClientInsurance(XmlNode iXmlNode, XmlStringTypes iType)
        {
            parseXMLNode(iXmlNode, iType);
        }


        private void parseXMLNode(XmlNode iNode, XmlStringTypes iType)
        {
            // Only the SearchResult layout is parsed; any other type leaves the object at its
            // defaults.
            if (iType == XmlStringTypes.SearchResult)
            {
                long l;
                short iTmp;
                int iPos = 0;

                // "o" must hold 16 values in the order that ToXmlString writes; with fewer,
                // indexing past the end throws. A value that fails TryParse sets its field to 0.
                String[] ovrall = iNode.Attributes["o"].Value.Split(',');

                int.TryParse(ovrall[iPos++], out Id);

                int.TryParse(ovrall[iPos++], out OrgId);
                int.TryParse(ovrall[iPos++], out OffId);
                int.TryParse(ovrall[iPos++], out ClientId);
                int.TryParse(ovrall[iPos++], out PolicyId);

                short.TryParse(ovrall[iPos++], out iTmp);
                InsuranceType = (InsuranceTypes)iTmp;

                short.TryParse(ovrall[iPos++], out iTmp);
                RelationToSubscr = (RelationshipType)iTmp;

                // Dates travel as tick counts, so "0" or an unparsable value yields
                // DateTime.MinValue rather than the 1800 default.
                long.TryParse(ovrall[iPos++], out l);
                CreatedTime = new DateTime(l);

                int.TryParse(ovrall[iPos++], out ByUserId);

                long.TryParse(ovrall[iPos++], out l);
                TypeModifiedTime = new DateTime(l);

                int.TryParse(ovrall[iPos++], out TypeModifiedByUserId);

                short.TryParse(ovrall[iPos++], out iTmp);
                Status = (StatusType)iTmp;

                int.TryParse(ovrall[iPos++], out DependantCode);

                short.TryParse(ovrall[iPos++], out iTmp);
                Language = (InsuredLanguage)iTmp;

                short.TryParse(ovrall[iPos++], out iTmp);
                EligibilityExceptionCode = (EligibilityException)iTmp;

                // char.TryParse accepts exactly one character; anything else sets the flag to
                // '\0'.
                char.TryParse(ovrall[iPos++], out SecondaryCoverageFlag);

                // HtmlDecode reverses the HtmlEncode in ToXmlString; a missing "c", "n", "ip" or
                // "sc" child makes the indexer return null and the access throw.
                CreatedByName = System.Web.HttpUtility.HtmlDecode(iNode["c"].InnerText);               
                Note = System.Web.HttpUtility.HtmlDecode(iNode["n"].InnerText);
                // The nested policy is re-read from its own outer XML using the SearchResult
                // layout.
                ClientInsurancePolicy = new InsurancePolicy(iNode["ip"].OuterXml, XmlStringTypes.SearchResult);
                SchoolName = System.Web.HttpUtility.HtmlDecode(iNode["sc"].InnerText);
            }
        }

        public override string ToXmlString()
        {
            StringBuilder sb = new StringBuilder();
            try
            {
                // Enums are written as short numbers and dates as ticks, so they parse back
                // exactly and do not depend on culture; e.g. Id 5, OrgId 1, OffId 2 start the list
                // as "5,1,2,...".
                sb.Append("<cin o='" + Id.ToString() + "," + OrgId.ToString() + "," + OffId.ToString() + "," + ClientId.ToString() + "," + PolicyId.ToString()
                + "," + ((short)InsuranceType).ToString()
                + "," + ((short)RelationToSubscr).ToString()
                + "," + CreatedTime.Ticks.ToString()
                + "," + ByUserId.ToString()
                + "," + TypeModifiedTime.Ticks.ToString()
                + "," + TypeModifiedByUserId.ToString()
                + "," + ((short)Status).ToString()
                + "," + DependantCode.ToString()
                + "," + ((short)Language).ToString()
                + "," + ((short)EligibilityExceptionCode).ToString()
                + "," + SecondaryCoverageFlag.ToString()
                + "'>");

                sb.Append("<c>" + HttpUtility.HtmlEncode(CreatedByName) + "</c>");
                sb.Append("<n>" + HttpUtility.HtmlEncode(Note) + "</n>");
                // The policy XML sits between "n" and "sc"; the parser finds children by name, so
                // their order is not relied on.
                sb.Append(ClientInsurancePolicy.ToXmlString(CompactType.Full));
                sb.Append("<sc>" + HttpUtility.HtmlEncode(SchoolName) + "</sc>");
                sb.Append("</cin >");
            }
            catch (Exception e)
            {
                LogDAO.Write("ClientInsurance.ToXmlString", "BLUE", e, System.Diagnostics.EventLogEntryType.Error);
            }
            // If an exception is logged, the partly built string is still returned.
            return sb.ToString();
        }

        /// <summary>
        /// A null argument throws. Id, org, office, client, user, type-modified fields, Status,
        /// creator name and the two Client objects are not compared.
        /// </summary>
        public bool Equals(ClientInsurance iClientInsurance)
        {          
            // CreatedTime is compared only down to whole seconds, so 10:15:30.250 and 10:15:30.900
            // on the same day count as equal.
            if(!(CreatedTime.Date.Equals(iClientInsurance.CreatedTime.Date)))
                return false;
            if (CreatedTime.Hour != iClientInsurance.CreatedTime.Hour)
                return false;
            if (CreatedTime.Minute != iClientInsurance.CreatedTime.Minute)
                return false;
            if (CreatedTime.Second != iClientInsurance.CreatedTime.Second)
                return false;
            if (PolicyId != iClientInsurance.PolicyId)
                return false;
            if (!InsuranceType.Equals(iClientInsurance.InsuranceType))
                return false;
            if (!RelationToSubscr.Equals(iClientInsurance.RelationToSubscr))
                return false;
            if (DependantCode != iClientInsurance.DependantCode)
                return false;
            if (!Note.Equals(iClientInsurance.Note))
                return false;
            if (!SchoolName.Equals(iClientInsurance.SchoolName))
                return false;
            if (!Language.Equals(iClientInsurance.Language))
                return false;
            if (EligibilityExceptionCode != iClientInsurance.EligibilityExceptionCode)
                return false;
            if (!SecondaryCoverageFlag.Equals(iClientInsurance.SecondaryCoverageFlag))
                return false;
            // Policy comparison is delegated to InsurancePolicy.Equals.
            if (!ClientInsurancePolicy.Equals(iClientInsurance.ClientInsurancePolicy))
                return false;

            return true;
        }

        public ClientInsurance CloneClientInsurance()
        {
            // Returns a shallow copy, so changing ClientInsurancePolicy, Client or
            // SubscriberClient on the copy also changes them on the original.
            return this.Clone() as ClientInsurance;
        }
        public object Clone()
        {
            return this.MemberwiseClone() as ClientInsurance;
        }

    }
}
