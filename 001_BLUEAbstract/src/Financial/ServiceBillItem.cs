/*
 * Holds one billed service line: its ids, amounts, dates, tooth, surface and procedure codes, lab
 * fields, note and payments. Objects are filled from a SQL data reader row, or from compact XML
 * through parseXMLNode, and ToXmlString writes that same compact XML back. Several string
 * properties turn enum arrays into one character per code and back, and US_Extra packs the ADA
 * surfaces, tooth system, oral cavity, diagnosis and quantity into one pipe-delimited text. Parse
 * and write errors are logged and swallowed, so a caller can get a partly filled object or string.
 * Clone deep-copies only the payment list, and Equals compares most fields one by one.
 */
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Text;
using System.Xml;
using System.Globalization;

namespace BLUE.Abstract.Financial
{
    /// <summary>
    /// Id and Status are assigned here but declared outside this class. The lab fields, US_Extra
    /// and ServicePayments are not part of the compact XML written by ToXmlString.
    /// </summary>
    public class ServiceBillItem : ClassBase
    {
        #region Members

        /// <summary>
        /// Integer ids default to -1. The reader constructor also maps NULL clientgrp_id and
        /// resUser_id to -1, but a failed int.TryParse in parseXMLNode leaves 0.
        /// </summary>
        [JsonProperty("_sbi1")]public int ServiceBillId=-1;
        [JsonProperty("_sbi2")]public ServiceCode Service=new ServiceCode();
        [JsonProperty("_sbi3")]public int UserId=-1;
        [JsonProperty("_sbi4")]public string UserFullName="";
        [JsonProperty("_sbi5")]public int ClientId=-1;
        [JsonProperty("_sbi6")]public int ClientGroupId=-1;
        [JsonProperty("_sbi7")]public string ClientFullName="";
        [JsonProperty("_sbi8")]public string ClientFirstName="";
        [JsonProperty("_sbi9")]public string ClientLastName="";
        [JsonProperty("_sbi10")]public Salutation ClientSalutation=Salutation.Mr;
        [JsonProperty("_sbi11")]public int OrgId=-1;
        [JsonProperty("_sbi12")]public int OffId=-1;
        [JsonProperty("_sbi13")]public int ByUserId=-1;		//By who save this Service Bill Item
        [JsonProperty("_sbi14")]public int ResponsibleUserId=-1;
        /// <summary>
        /// Defaults to the local creation time. The compact XML stores its full Ticks, but Equals
        /// compares it only down to the minute.
        /// </summary>
        [JsonProperty("_sbi15")]public System.DateTime Timestamp=System.DateTime.Now;
        /// <summary>
        /// Equals compares only the date part of this value, so two items on the same day with
        /// different times still match.
        /// </summary>
        [JsonProperty("_sbi16")]public System.DateTime Time_Service=System.DateTime.Now;
        /// <summary>
        /// All five amounts are read and written with the invariant culture, so the decimal
        /// separator is always '.' and never clashes with the commas in the compact attribute.
        /// </summary>
        [JsonProperty("_sbi17")]public double Amount;
        [JsonProperty("_sbi18")]public double OrigAmount;
        [JsonProperty("_sbi19")]public double ClientAmount;
        [JsonProperty("_sbi20")]public double InsuranceAmount;
        [JsonProperty("_sbi21")]public double Discount;
        /// <summary>
        /// May be null. The default constructor sets it to a single X. The reader and XML
        /// constructors do not run that constructor, so an empty typecode leaves it null there.
        /// </summary>
        [JsonProperty("_sbi22")]public ProcedureTypeCode[] ProcedureTypeCodes;
        [JsonProperty("_sbi23")]public string ProcedureTypeCodeName
        {
            get
            {
                // Joins the ToString name of each code that is not None. For example, an array
                // holding only X gives "X", and a null array gives "".
                string lProcedureTypeCodeName = "";
                if (ProcedureTypeCodes != null)
                {
                    foreach (ProcedureTypeCode p in ProcedureTypeCodes)
                    {
                        if (p != ProcedureTypeCode.None) lProcedureTypeCodeName += p.ToString();
                    }
                }

                return lProcedureTypeCodeName;
            }
            set
            {
                // An empty value leaves the current array as it is instead of clearing it.
                if (value != "")
                {
                    // Each character is parsed on its own as an enum name, or as a number because
                    // Enum.Parse also takes digits. Round-tripping with the getter therefore works
                    // only while the names stay one character long.
                    char[] ProcedureTypeCodeGroup = value.ToCharArray();
                    // The array is stored before the loop. If Enum.Parse throws on an unknown
                    // character, the field keeps the codes parsed so far and default values for
                    // the rest.
                    ProcedureTypeCodes = new ProcedureTypeCode[ProcedureTypeCodeGroup.Length];
                    int i = 0;
                    foreach (char p in ProcedureTypeCodeGroup)
                    {
                        ProcedureTypeCodes[i++] =
                            (ProcedureTypeCode)System.Enum.Parse(typeof(ProcedureTypeCode), p.ToString());
                    }
                }
            }
        }
        [JsonProperty("_sbi24")]public int ToothId;
        [JsonProperty("_sbi25")] public ToothSurface[] ToothSurfaces;
        [JsonProperty("_sbi26")]public string ToothSurfacesName
        {
            get
            {
                // Works the same way as ProcedureTypeCodeName: each surface that is not None adds
                // its name, and a null or empty array gives "".
                string rtn = "";
                if (ToothSurfaces != null && ToothSurfaces.Length > 0)
                {
                    foreach (ToothSurface p in ToothSurfaces)
                    {
                        if (p != ToothSurface.None) rtn += p.ToString();
                    }
                }
                return rtn;
            }
            set
            {
                // A null, empty or blank value leaves ToothSurfaces unchanged, so an empty surface
                // column in the reader constructor keeps it null.
                if (!string.IsNullOrWhiteSpace(value))
                {
                    char[] lToothSurfaces = value.ToCharArray();
                    ToothSurfaces = new ToothSurface[lToothSurfaces.Length];
                    int i = 0;
                    foreach (char p in lToothSurfaces)
                    {
                        // Each character must be a valid ToothSurface name or number. Otherwise
                        // Enum.Parse throws after the new array is already stored.
                        ToothSurfaces[i++] = (ToothSurface)System.Enum.Parse(typeof(ToothSurface), p.ToString());
                    }
                }
            }
        }
        [JsonProperty("_sbi27")]public double LabFee;
        [JsonProperty("_sbi28")]public string LabCode = "";
        [JsonProperty("_sbi29")] public string LabProcedure = "";
        [JsonProperty("_sbi30")] public double LabFee2;
        [JsonProperty("_sbi31")] public string LabCode2 = "";
        [JsonProperty("_sbi32")] public string LabProcedure2 = "";
        [JsonProperty("_sbi33")] public bool IsLabService;
        [JsonProperty("_sbi34")] public string Note = "";
        [JsonProperty("_sbi35")] public List<ServicePayment> ServicePayments=new List<ServicePayment>();
        [JsonProperty("_sbi36")] public int InvoiceNo;
        [JsonProperty("_sbi37")] public bool IsCarryForward;
        [JsonProperty("_sbi38")] public bool IsEstimate;
        [JsonProperty("_sbi39")] public ToothSurfaceADA[] ToothSurfacesADA;
        public string ToothSurfacesNameADA
        {
            get
            {
                // Same one-character-per-code join as ToothSurfacesName, for the ADA surface set
                // that US_Extra carries.
                string rtn = "";
                if (ToothSurfacesADA != null && ToothSurfacesADA.Length > 0)
                {
                    foreach (ToothSurfaceADA p in ToothSurfacesADA)
                    {
                        if (p != ToothSurfaceADA.None) rtn += p.ToString();
                    }
                }
                return rtn;
            }
            set
            {
                // Blank input leaves ToothSurfacesADA as it is. This is also what US_Extra relies
                // on when its first part is empty.
                if (!string.IsNullOrWhiteSpace(value))
                {
                    char[] lToothSurfaces = value.ToCharArray();
                    ToothSurfacesADA = new ToothSurfaceADA[lToothSurfaces.Length];
                    int i = 0;
                    foreach (char p in lToothSurfaces)
                    {
                        ToothSurfacesADA[i++] = (ToothSurfaceADA) System.Enum.Parse(typeof (ToothSurfaceADA), p.ToString());
                    }
                }
            }
        }
        [JsonProperty("_sbi40")] public ToothSystem ToothSystem;
        [JsonProperty("_sbi41")] public OralCavityCode OralCavity;
        [JsonProperty("_sbi42")] public string DiagnosisCode = "";
        [JsonProperty("_sbi43")] public string Quantity = "";
        public string US_Extra
        {
            get
            {
                // Returns "" only when all five parts are empty or None, so a stored empty us_ext
                // column round-trips as empty.
                if (string.IsNullOrWhiteSpace(ToothSurfacesNameADA) && 
                    ToothSystem == ToothSystem.None && 
                    OralCavity == OralCavityCode.None && 
                    string.IsNullOrWhiteSpace(DiagnosisCode) &&
                    string.IsNullOrWhiteSpace(Quantity))
                {
                    return "";
                }

                // Fixed order: ADA surfaces | tooth system | oral cavity | diagnosis | quantity,
                // with both enums written as short numbers. For example, no ADA surfaces, system
                // 1, cavity 0, diagnosis "K02" and quantity "2" give "|1|0|K02|2". The setter
                // reads the parts back by position, so the two must change together.
                return ToothSurfacesNameADA + "|" + ((short) ToothSystem).ToString() + "|" + ((short) OralCavity).ToString()
                    + "|" + DiagnosisCode  + "|" + Quantity;
            }
            set
            {
                if (!string.IsNullOrWhiteSpace(value))
                {
                    // Split keeps empty parts, so "|1|0||" still yields five entries.
                    string[] lUSExtra = value.Split('|');
                    
                    // Fewer than five parts leave every field untouched, and any parts after the
                    // fifth are ignored.
                    if (lUSExtra.Length>4)
                    {
                        ToothSurfacesNameADA = lUSExtra[0];
                        // Convert.ToInt16 throws on an empty or non-numeric part. The number is
                        // cast to the enum without checking that it is defined.
                        ToothSystem = (ToothSystem) System.Convert.ToInt16(lUSExtra[1]);
                        OralCavity = (OralCavityCode) System.Convert.ToInt16(lUSExtra[2]);
                        DiagnosisCode = lUSExtra[3];
                        Quantity = lUSExtra[4];
                    }
                }
            }
        }
        #endregion 

        #region Constructors

        /// <summary>
        /// Only this constructor sets Active status and the default X procedure code. The other
        /// constructors start from field initialisers and take Status and codes only from their
        /// input.
        /// </summary>
        public ServiceBillItem()
        {
            Status=(StatusType.Active);
            ProcedureTypeCodeName = ProcedureTypeCode.X.ToString();
        }

        /// <summary>
        /// Reads columns by name, and every column must exist except client_name and invoice_no.
        /// Only clientgrp_id, resUser_id and tooth allow NULL, because Convert throws on DBNull for
        /// the others. Any exception is logged and swallowed, so fields read before the failing
        /// column keep their values and the rest keep their defaults.
        /// </summary>
        public ServiceBillItem(SqlDataReader iReader)
        {
           try
            {
                Id= System.Convert.ToInt32(iReader["id"]);
                OrgId= System.Convert.ToInt32(iReader["org_id"]);
                OffId= System.Convert.ToInt32(iReader["off_id"]);
                ServiceBillId= System.Convert.ToInt32(iReader["bill_id"]);
                Service.ServiceCodeId= System.Convert.ToInt32(iReader["sc_id"]);
                UserId=System.Convert.ToInt32(iReader["user_id"]);
                ClientId=System.Convert.ToInt32(iReader["client_id"]);
                // Checking the schema table for the column lets the same constructor serve queries
                // with or without a joined client name. Without it, the four client name fields
                // stay empty.
                if (iReader.GetSchemaTable().Select("ColumnName='client_name'").Length > 0)
                {
                    PopulateClientName(iReader["client_name"].ToString());
                }
                ClientGroupId=(iReader["clientgrp_id"]==System.DBNull.Value?-1:System.Convert.ToInt32(iReader["clientgrp_id"]));
                Timestamp=System.Convert.ToDateTime(iReader["tcreated"]);
                ByUserId=System.Convert.ToInt32(iReader["byUser_id"]);
                ResponsibleUserId=(iReader["resUser_id"]==System.DBNull.Value?-1:System.Convert.ToInt32(iReader["resUser_id"]));
                
                Amount= System.Convert.ToDouble(iReader["amnt"],CultureInfo.InvariantCulture);
                OrigAmount= System.Convert.ToDouble(iReader["amnt_orig"],CultureInfo.InvariantCulture);
                ClientAmount= System.Convert.ToDouble(iReader["amnt_client"],CultureInfo.InvariantCulture);
                InsuranceAmount= System.Convert.ToDouble(iReader["amnt_ins"],CultureInfo.InvariantCulture);
                Discount=System.Convert.ToDouble(iReader["discount"],CultureInfo.InvariantCulture);
                // A NULL tooth becomes 0 rather than the -1 used for missing ids.
                ToothId=(iReader["tooth"]==System.DBNull.Value?0:System.Convert.ToInt32(iReader["tooth"]));
                // Both columns go through the property setters, so every character must parse as
                // an enum value, and a blank column leaves the array null.
                ToothSurfacesName = iReader["surface"].ToString();
                ProcedureTypeCodeName= iReader["typecode"].ToString();
                Time_Service=System.Convert.ToDateTime(iReader["tservice"]);
                IsLabService=System.Convert.ToBoolean(iReader["isLabserv"]);
                Status=(StatusType) System.Convert.ToInt32(iReader["status"]);
                Note= iReader["note"].ToString();
                IsCarryForward=System.Convert.ToBoolean(iReader["iscarryforw"]);
                IsEstimate= System.Convert.ToBoolean(iReader["isestimate"]);
                // invoice_no is optional like client_name; when it is missing, InvoiceNo stays 0.
                if (iReader.GetSchemaTable().Select("ColumnName='invoice_no'").Length > 0)
                {
                    InvoiceNo = System.Convert.ToInt32(iReader["invoice_no"]);
                }

                // A NULL us_ext gives "" through DBNull.ToString, and the US_Extra setter then
                // leaves the five fields at their defaults.
                US_Extra = iReader["us_ext"].ToString();
            }
           catch (System.Exception e)
            {
                LogDAO.Write("ServiceBillItem.Parse", "BLUE", e, EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Fills all four client name fields from the single stored name text through the Tools
        /// helpers.
        /// </summary>
        private void PopulateClientName(string iClientName)
        {
            ClientFirstName = Tools.GetFirstName(iClientName);
            ClientLastName = Tools.GetLastName(iClientName);
            ClientSalutation = Tools.GetSalutation(iClientName);
            ClientFullName = Tools.GetFullName(iClientName);
        }


        /// <summary>
        /// An empty string skips parsing and leaves field defaults. Bad XML or a failing parse is
        /// logged and swallowed rather than thrown.
        /// </summary>
        public ServiceBillItem(string iXmlString, XmlStringTypes iType)
        {
            try
            {
                if (iXmlString != "")
                {
                    XmlDocument lXmlDoc = new XmlDocument();
                    lXmlDoc.LoadXml(iXmlString);
                    parseXMLNode(lXmlDoc.DocumentElement, iType);
                }
            }
            catch (System.Exception e)
            {
                LogDAO.Write("ServiceBillItem", "BLUE", e, EventLogEntryType.Error);
            }

        }

        /// <summary>
        /// Unlike the string constructor, this one has no try/catch, so parse exceptions reach the
        /// caller.
        /// </summary>
        public ServiceBillItem(XmlNode iXmlNode, XmlStringTypes iType)
        {
            parseXMLNode(iXmlNode, iType);
        }

        /// <summary>
        /// Only CompactString is handled; any other type leaves the object at its field defaults.
        /// The o attribute must hold at least 24 comma-separated values, in exactly the order
        /// ToXmlString writes them. Fewer values throw IndexOutOfRangeException.
        /// </summary>
        private void parseXMLNode(XmlNode iNode, XmlStringTypes iType)
        {
            if (iType == XmlStringTypes.CompactString)
            {
                int lStatus;
                int lSalutation;
                long etick;
                int idx = 0;
                string[] lAtts = iNode.Attributes["o"].Value.Split(',');
                // int.TryParse sets its target to 0 on bad text, so an unparsable id becomes 0,
                // not -1.
                int.TryParse(lAtts[idx++], out Id);
                int.TryParse(lAtts[idx++], out OrgId);
                int.TryParse(lAtts[idx++], out OffId);
                int.TryParse(lAtts[idx++], out ServiceBillId);
                int.TryParse(lAtts[idx++], out Service.ServiceCodeId);
                int.TryParse(lAtts[idx++], out UserId);
                int.TryParse(lAtts[idx++], out ClientId);
                int.TryParse(lAtts[idx++], out ClientGroupId);
                // The same local etick is reused for both dates. A failed parse gives 0 ticks,
                // which is DateTime.MinValue.
                long.TryParse(lAtts[idx++], out etick);
                Timestamp= new System.DateTime(etick);
                int.TryParse(lAtts[idx++], out ByUserId);
                int.TryParse(lAtts[idx++], out lStatus);
                int.TryParse(lAtts[idx++], out ToothId);
                long.TryParse(lAtts[idx++], out etick);
                Time_Service= new System.DateTime(etick);
                // Flags are stored as "1"/"0", and any text other than "1" reads as false.
                IsLabService= lAtts[idx++]=="1";
                Amount = System.Convert.ToDouble(lAtts[idx++],CultureInfo.InvariantCulture);
                OrigAmount = System.Convert.ToDouble(lAtts[idx++], CultureInfo.InvariantCulture);
                ClientAmount = System.Convert.ToDouble(lAtts[idx++], CultureInfo.InvariantCulture);
                InsuranceAmount = System.Convert.ToDouble(lAtts[idx++], CultureInfo.InvariantCulture);
                Discount = System.Convert.ToDouble(lAtts[idx++], CultureInfo.InvariantCulture);
                IsCarryForward = lAtts[idx++] == "1";
                IsEstimate = lAtts[idx++] == "1";
                int.TryParse(lAtts[idx++], out ResponsibleUserId);
                int.TryParse(lAtts[idx++], out InvoiceNo);
                // Salutation and status go into locals first and are cast at the end. The casts do
                // not check that the number is a defined enum value.
                int.TryParse(lAtts[idx++], out lSalutation);
                ClientSalutation = (Salutation) lSalutation;
                Status= (StatusType)lStatus;
                // Replaces Service with one built from the nested sc element that ToXmlString
                // writes through Service.ToXmlString.
                Service = new ServiceCode(iNode["sc"], iType);
                // Each child's text is HTML-decoded to undo the HtmlEncode in ToXmlString. A
                // missing child makes the indexer return null, and reading InnerText then throws.
                ClientFullName = System.Web.HttpUtility.HtmlDecode(iNode["c"].InnerText);
                ClientFirstName = System.Web.HttpUtility.HtmlDecode(iNode["f"].InnerText);
                ClientLastName = System.Web.HttpUtility.HtmlDecode(iNode["l"].InnerText);
                UserFullName= System.Web.HttpUtility.HtmlDecode(iNode["u"].InnerText);
                // Surfaces and procedure codes go through the property setters, so blank text
                // leaves the arrays unchanged.
                ToothSurfacesName = System.Web.HttpUtility.HtmlDecode(iNode["s"].InnerText);
                ProcedureTypeCodeName = System.Web.HttpUtility.HtmlDecode(iNode["p"].InnerText);
                Note = System.Web.HttpUtility.HtmlDecode(iNode["n"].InnerText);
            }
        }

        /// <summary>
        /// Converts this ServiceBill to and Xml String
        /// </summary>
        /// <returns></returns>
        public override string ToXmlString()
        {
            // Uses CompactType.Standard, which is passed on to the nested Service XML.
            return ToXmlString(CompactType.Standard);
        }

        //*************************************************************************************
        public override string ToXmlString(CompactType iCompactType)
        {
            // Writes <bi o='...'> with the 24 values that parseXMLNode reads, in the same order.
            // Dates are written as Ticks, enums as short numbers and flags as 1/0. If anything
            // throws, the error is logged and the text built so far is returned, which may not be
            // well-formed XML.
            StringBuilder lXmlString = new StringBuilder();
            try
            {
                lXmlString.Append("<bi o='" + Id + "," + OrgId + "," + OffId + "," + ServiceBillId + "," + Service.ServiceCodeId
                                           + "," + UserId + "," + ClientId + "," + ClientGroupId + "," + Timestamp.Ticks + "," + ByUserId
                                           + "," + ((short) Status) + "," + ToothId + "," + Time_Service.Ticks + "," + (IsLabService ? 1 : 0) + ",");
                // Invariant formatting keeps values like 12.5 free of commas, so the comma split
                // on read stays aligned.
                lXmlString.Append(Amount.ToString(CultureInfo.InvariantCulture) + ",");
                lXmlString.Append(OrigAmount.ToString(CultureInfo.InvariantCulture) + ",");
                lXmlString.Append(ClientAmount.ToString(CultureInfo.InvariantCulture) + ",");
                lXmlString.Append(InsuranceAmount.ToString(CultureInfo.InvariantCulture) + ",");
                lXmlString.Append(Discount.ToString(CultureInfo.InvariantCulture) + ",");
                lXmlString.Append((IsCarryForward?1:0) + ",");
                lXmlString.Append((IsEstimate ? 1 : 0) + ",");
                lXmlString.Append(ResponsibleUserId + ",");
                lXmlString.Append(InvoiceNo + ",");
                lXmlString.Append(((short)ClientSalutation) + "'>");
                lXmlString.Append(Service.ToXmlString(iCompactType));
                //Convert Strings to XML
                lXmlString.Append("<c>" + System.Web.HttpUtility.HtmlEncode(ClientFullName) + "</c>");
                lXmlString.Append("<f>" + System.Web.HttpUtility.HtmlEncode(ClientFirstName) + "</f>");
                lXmlString.Append("<l>" + System.Web.HttpUtility.HtmlEncode(ClientLastName) + "</l>");
                lXmlString.Append("<u>" + System.Web.HttpUtility.HtmlEncode(UserFullName) + "</u>");
                lXmlString.Append("<s>" + System.Web.HttpUtility.HtmlEncode(ToothSurfacesName) + "</s>");
                lXmlString.Append("<p>" + System.Web.HttpUtility.HtmlEncode(ProcedureTypeCodeName) + "</p>");
                lXmlString.Append("<n>" + System.Web.HttpUtility.HtmlEncode(Note) + "</n>");
                lXmlString.Append("</bi>");
            }
            catch (System.Exception e)
            {
                LogDAO.Write("ServiceBillItem.ToXmlString", "BLUE", e, EventLogEntryType.Error);
            }
            return lXmlString.ToString();
        }

        //************************************************************************************
        public override string ToString()
        {
            // Returns a fixed label, not the item's data.
            return "Bill Item";
        }

        //************************************************************************************
        public ServiceBillItem CloneServiceBillItem()
        {
            // Typed wrapper around Clone.
            return (Clone() as ServiceBillItem);
        }

        //************************************************************************************
        public object Clone()
        {
            // MemberwiseClone copies fields shallowly, so the code arrays and the Service object
            // are still shared with the original. Only ServicePayments is rebuilt below, with a
            // clone of each payment.
            ServiceBillItem lSBI = (MemberwiseClone() as ServiceBillItem);
            List<ServicePayment> lPayments = new List<ServicePayment>();
            for (int i = 0; i < lSBI.ServicePayments.Count; i++)
            {
                lPayments.Add(lSBI.ServicePayments[i].CloneServicePayment());
            }
            lSBI.ServicePayments = lPayments;
            
            return lSBI;
        }

        //***********************************************************************************
        public bool Equals(ServiceBillItem iServiceBillItem)
        {
            // This is an overload, not an override, so object.Equals and hash-based collections do
            // not use it. Amounts are compared with exact double equality. Id, Status, the client
            // and user name texts, ToothSystem, OralCavity, DiagnosisCode and Quantity are not
            // compared, and Service is matched only by Id. A null argument throws.
            return
                UserId == iServiceBillItem.UserId &&
                ByUserId == iServiceBillItem.ByUserId &&
                ClientId == iServiceBillItem.ClientId &&
                ClientGroupId == iServiceBillItem.ClientGroupId &&
                OffId == iServiceBillItem.OffId &&
                OrgId == iServiceBillItem.OrgId &&
                ServiceBillId == iServiceBillItem.ServiceBillId &&
                Timestamp.Date.Equals(iServiceBillItem.Timestamp.Date) &&
                Timestamp.Hour == iServiceBillItem.Timestamp.Hour &&
                Timestamp.Minute == iServiceBillItem.Timestamp.Minute &&
                Time_Service.Date.Equals(iServiceBillItem.Time_Service.Date) &&
                InvoiceNo == iServiceBillItem.InvoiceNo &&
                OrigAmount == iServiceBillItem.OrigAmount &&
                Amount == iServiceBillItem.Amount &&
                ClientAmount == iServiceBillItem.ClientAmount &&
                InsuranceAmount ==iServiceBillItem.InsuranceAmount &&
                Discount == iServiceBillItem.Discount &&
                ResponsibleUserId == iServiceBillItem.ResponsibleUserId &&
                ArraysEqual(ProcedureTypeCodes, iServiceBillItem.ProcedureTypeCodes) &&
                ToothId == iServiceBillItem.ToothId &&
                IsCarryForward == iServiceBillItem.IsCarryForward &&
                IsEstimate == iServiceBillItem.IsEstimate &&
                ArraysEqual(ToothSurfaces, iServiceBillItem.ToothSurfaces) &&
                LabFee == iServiceBillItem.LabFee &&
                LabCode == iServiceBillItem.LabCode &&
                LabProcedure == iServiceBillItem.LabProcedure &&
                LabFee2 == iServiceBillItem.LabFee2 &&
                LabCode2 == iServiceBillItem.LabCode2 &&
                LabProcedure2 == iServiceBillItem.LabProcedure2 &&
                IsLabService == iServiceBillItem.IsLabService &&
                Note == iServiceBillItem.Note &&
                ArraysEqual(ToothSurfacesADA, iServiceBillItem.ToothSurfacesADA) &&
                Service.Id == iServiceBillItem.Service.Id &&
                ServicePayments.Count == iServiceBillItem.ServicePayments.Count &&
                PaymentsIsEqual(ServicePayments, iServiceBillItem.ServicePayments);
        }

        /// <summary>
        /// Two null arrays count as equal, and exactly one null counts as unequal. Otherwise
        /// SequenceEqual needs the same length and order, so the same codes in a different order
        /// compare unequal.
        /// </summary>
        private static bool ArraysEqual<T>(T[] iFirst, T[] iSecond)
        {
            if (iFirst == null || iSecond == null)
                return iFirst == iSecond;
            return System.Linq.Enumerable.SequenceEqual(iFirst, iSecond);
        }

        /// <summary>
        /// Compares payments pair by pair at the same index with ServicePayment.Equals, so order
        /// matters. Two empty lists are equal, and the first mismatch returns false.
        /// </summary>
        private bool PaymentsIsEqual(List<ServicePayment> iServicePayments, List<ServicePayment> iServiceBillPayments)
        {
            bool result = true;
            
            if (iServicePayments.Count != iServiceBillPayments.Count)
                return false;

            for (int i = 0; i < iServicePayments.Count; i++)
            {
                result = iServicePayments[i].Equals(iServiceBillPayments[i]);
                if (!result)
                    return result;
            }

            return result;
        }
        #endregion
    }
}
