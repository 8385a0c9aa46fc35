/*
 * Defines entries that tie a version string, a module and an expiry date to a set of image file
 * names, plus three IAlertable notification types. WhatsNew and WhatsNewImage each load from a
 * database row or from an XML string or node, and each writes itself back to XML. The o attribute
 * packs their numeric fields in a fixed order, and their text goes in an HTML-encoded v element. A
 * WhatsNew writes its images inside an is element and parses them back by building a WhatsNewImage
 * from each child node. The three alert classes mostly return fixed values and differ in
 * notification type, title, client and sender.
 */
using BLUE.Global.Abstract;
using System;
using BLUE.Global.DAO;
using System.Data.SqlClient;
using System.Xml;
using System.Text;
using System.Web;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BLUE.Abstract.Generic
{
    /// <summary>
    /// ExpiryDate defaults to the moment the object is created and Images to an empty list, so a
    /// new entry has a usable list unless null is assigned to it.
    /// </summary>
    public class WhatsNew : ClassBase
    {
        #region  Fields / Properties / Variables

        //_wn1
        [JsonProperty("_wn1")]
        public int OrgId = -1;

        //_wn2
        [JsonProperty("_wn2")]
        public AppType Module;

        //_wn3
        [JsonProperty("_wn3")]
        public string Version = string.Empty;

        //_wn4
        [JsonProperty("_wn4")]
        public DateTime ExpiryDate = DateTime.Now;
        
        //_wn5
        [JsonProperty("_wn5")]
        public IList<WhatsNewImage> Images = new List<WhatsNewImage>();

        #endregion

        #region  NEW Data Access Layer Methods
        public WhatsNew()
        {
            Id = -1;
            Status = StatusType.Active;
        }
        /// <summary>
        /// Reads only the entry's own columns: Images is not filled from the row and stays empty. A
        /// failed column conversion is logged, and the fields read before it keep their values.
        /// </summary>
        public WhatsNew(SqlDataReader iReader)
        {
            try
            {
                Id = Convert.ToInt32(iReader["id"]);
                Status = (StatusType)Convert.ToInt32(iReader["status"]);
                OrgId = Convert.ToInt32(iReader["org_id"]);
                Module = (AppType)Convert.ToInt32(iReader["app_typ"]);
                ExpiryDate = Convert.ToDateTime(iReader["texp"]);
                Version = iReader["ver"].ToString();
            }
            catch (Exception ex)
            {
                LogDAO.Write("WhatsNew.Parse", AppType.BLUE.ToString(), ex);
            }
        }
        public WhatsNew(XmlNode iXmlNode, XmlStringTypes iType = XmlStringTypes.Full)
        {
            parseXMLNode(iXmlNode, iType);
        }
        /// <summary>
        /// Empty input is skipped and parse errors are logged, leaving the defaults from the field
        /// initializers; the XmlNode constructor above has no such catch.
        /// </summary>
        public WhatsNew(string iXmlString, XmlStringTypes iType = XmlStringTypes.Full)
        {
            try
            {
                if (iXmlString != "")
                {
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(iXmlString);
                    parseXMLNode(doc.DocumentElement, iType);
                }
            }
            catch (Exception ex)
            {
                LogDAO.Write("WhatsNew.FromXMLString", AppType.BLUE.ToString(), ex);
            }
        }
        private void parseXMLNode(XmlNode iNode, XmlStringTypes iType)
        {
            if (iType == XmlStringTypes.Full)
            {
                // The o attribute holds Id, OrgId, Status, Module and expiry ticks, in the order
                // ToXmlString writes them, so here Status comes before Module. A failed TryParse
                // gives 0 for that field.
                string[] temp = iNode.Attributes["o"].Value.Split(',');
                int.TryParse(temp[0], out Id);
                int.TryParse(temp[1], out OrgId);
                int compactData = 0;
                int.TryParse(temp[2], out compactData);
                Status = (StatusType)compactData;
                int.TryParse(temp[3], out compactData);
                Module = (AppType)compactData;
                long mili = 0;
                long.TryParse(temp[4], out mili);
                // The expiry travels as DateTime ticks, so ticks of 0 give midnight on 1 January
                // of year 1. The rebuilt DateTime has Kind Unspecified, whatever Kind the written
                // value had.
                ExpiryDate = new DateTime(mili);
                Version = System.Web.HttpUtility.HtmlDecode(iNode["v"].InnerText);
                if (iNode["is"] != null)
                {
                    // The is element is optional. Parsed images are appended to the existing list,
                    // so parsing into an object that already holds images adds to them rather than
                    // replacing them. Each child is parsed with the same XmlStringTypes as the
                    // parent.
                    foreach (XmlNode xNode in iNode["is"].ChildNodes)
                    {
                        WhatsNewImage temp3 = new WhatsNewImage(xNode, iType);
                        Images.Add(temp3);
                    }
                }
            }
        }
        /// <summary>
        /// Used to Return XML String ready for Save methods - XML representation of this class object
        /// </summary>
        /// <returns></returns>
        public override string ToXmlString(CompactType iCompactType)
        {
            StringBuilder toReturn = new StringBuilder();
            try
            {
                // For Id 7, OrgId 2, Status 1 and Module 3, the o attribute reads 7,2,1,3 followed
                // by the expiry's tick count.
                toReturn.AppendFormat("<wn x='{0}' o='{1},{2},{3},{4},{5}'>", (Int32)iCompactType, Id, OrgId, (Int32)Status, (Int32)Module, ExpiryDate.Ticks);
                //--------------------------------------------------------
                toReturn.Append("<v>" + HttpUtility.HtmlEncode(Version) + "</v>");
                // The is element is left out for a null or empty image list, which parseXMLNode
                // then reads back as no images.
                if (Images != null && Images.Count > 0)
                {
                    toReturn.Append("<is>");
                    foreach (WhatsNewImage item in Images)
                    {
                        toReturn.Append(item.ToXmlString());
                    }
                    toReturn.Append("</is>");
                }
                toReturn.Append("</wn>");
            }
            catch (Exception ex)
            {
                LogDAO.Write("WhatsNew.ToXmlString", AppType.BLUE.ToString(), ex);
            }
            return toReturn.ToString();
        }
        #endregion
    }
    /// <summary>
    /// Links one file name to a WhatsNew entry through WhatsNewId, with an Index number stored and
    /// sent along with it.
    /// </summary>
    public class WhatsNewImage : ClassBase
    {
        #region  Fields / Properties / Variables

        //_wni1
        [JsonProperty("_wni1")]
        public int WhatsNewId = 1;

        //_wni2
        [JsonProperty("_wni2")]
        public string FileName = string.Empty;
        
        //_wni3
        [JsonProperty("_wni3")]
        public int Index = 0;

        #endregion

        #region  NEW Data Access Layer Methods
        public WhatsNewImage()
        {
            Id = -1;
            Status = StatusType.Active;
        }
        /// <summary>
        /// Column names differ from the field names (whatsNew_id, indx, filename). A conversion
        /// failure is logged, and the fields after it keep their defaults.
        /// </summary>
        public WhatsNewImage(SqlDataReader iReader)
        {
            try
            {
                Id = Convert.ToInt32(iReader["id"]);
                WhatsNewId = Convert.ToInt32(iReader["whatsNew_id"]);
                Status = (StatusType)Convert.ToInt32(iReader["status"]);
                FileName = iReader["filename"].ToString();
                Index = Convert.ToInt32(iReader["indx"]);
            }
            catch (Exception ex)
            {
                LogDAO.Write("WhatsNewImage.Parse", AppType.BLUE.ToString(), ex);
            }
        }
        public WhatsNewImage(XmlNode iXmlNode, XmlStringTypes iType = XmlStringTypes.Full)
        {
            parseXMLNode(iXmlNode, iType);
        }
        /// <summary>
        /// Empty input is skipped and parse errors are logged; the XmlNode constructor above
        /// propagates them instead.
        /// </summary>
        public WhatsNewImage(string iXmlString, XmlStringTypes iType = XmlStringTypes.Full)
        {
            try
            {
                if (iXmlString != "")
                {
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(iXmlString);
                    parseXMLNode(doc.DocumentElement, iType);
                }
            }
            catch (Exception ex)
            {
                LogDAO.Write("WhatsNew.FromXMLString", AppType.BLUE.ToString(), ex);
            }
        }
        private void parseXMLNode(XmlNode iNode, XmlStringTypes iType)
        {
            if (iType == XmlStringTypes.Full)
            {
                // Here the o attribute holds Id, WhatsNewId, Index and then Status, unlike
                // WhatsNew where Status is third. The file name sits in a v element, like the
                // parent's version.
                string[] temp = iNode.Attributes["o"].Value.Split(',');
                int.TryParse(temp[0], out Id);
                int.TryParse(temp[1], out WhatsNewId);
                int.TryParse(temp[2], out Index);
                int temp1 = 0;
                int.TryParse(temp[3], out temp1);
                Status = (StatusType)temp1;
                FileName = System.Web.HttpUtility.HtmlDecode(iNode["v"].InnerText);
            }
        }
        /// <summary>
        /// Used to Return XML String ready for Save methods - XML representation of this class object
        /// </summary>
        /// <returns></returns>
        public override string ToXmlString(CompactType iCompactType)
        {
            StringBuilder toReturn = new StringBuilder();
            try
            {
                // For Id 4, WhatsNewId 7, Index 2 and Status 1 this writes o='4,7,2,1', the order
                // parseXMLNode expects.
                toReturn.AppendFormat("<wni x='{0}' o='{1},{2},{3},{4}'>", (Int32)iCompactType, Id, WhatsNewId, Index, (Int32)Status);
                //--------------------------------------------------------
                toReturn.Append("<v>" + System.Web.HttpUtility.HtmlEncode(FileName) + "</v>");
                //--------------------------------------------------------
                toReturn.Append("</wni>");
            }
            catch (Exception ex)
            {
                LogDAO.Write("WhatsNewImages.ToXmlString", AppType.BLUE.ToString(), ex);
            }
            return toReturn.ToString();
        }
        #endregion
    }
    /// <summary>
    /// A broadcast alert whose only stored data is Content. The sender and client are new empty
    /// objects created on each read, and the title is always "Announcement".
    /// </summary>
    public class PublicBroadcastItem : IAlertable
    {
        #region IAlertable Members
        //_pbi1
        [JsonProperty("_pbi1")]
        public string Content = string.Empty;

        //_pbi2
        [JsonProperty("_pbi2")]
        public User InternalSender
        {
            get
            {
                return new User();
            }
        }

        //_pbi3
        [JsonProperty("_pbi3")]
        public NotificationType NType
        {
            get
            {
                return NotificationType.PublicBroadcast;
            }
        }

        //_pbi4
        [JsonProperty("_pbi4")]
        public string AlertText
        {
            get
            {
                return Content;
            }
        }

        //_pbi5
        [JsonProperty("_pbi5")]
        public Client AlertClient
        {
            get
            {
                return new Client();
            }
        }

        //_pbi6
        [JsonProperty("_pbi6")]
        public string Title
        {
            get
            {
                return "Announcement";
            }
        }
        #endregion
    }
    /// <summary>
    /// An alert that carries a patient: AlertClient returns the stored Patient object itself, not a
    /// copy. The sender is a new empty User on each read, and the title is the same "Announcement"
    /// as a public broadcast.
    /// </summary>
    public class PatientVerification : IAlertable
    {
        #region IAlertable Memebers
        //_pv1
        [JsonProperty("_pv1")]
        public Client Patient = new Client();

        //_pv2
        [JsonProperty("_pv2")]
        public string Content = string.Empty;

        //_pv3
        [JsonProperty("_pv3")]
        public User InternalSender
        {
            get
            {
                return new User();
            }

        }

        //_pv4
        [JsonProperty("_pv4")]
        public NotificationType NType
        {
            get { return NotificationType.PatientVerification; }
        }
        
        //_pv5
        [JsonProperty("_pv5")]
        public string AlertText
        {
            get { return Content; }
        }
        
        //_pv6
        [JsonProperty("_pv6")]
        public Client AlertClient
        {
            get { return Patient; }
        }
        
        //_pv7
        [JsonProperty("_pv7")]
        public string Title
        {
            get { return "Announcement"; }
        }
        #endregion
    }
    /// <summary>
    /// This is the only alert type here whose sender can be set. AlertClient is a new empty Client
    /// on each read.
    /// </summary>
    public class InternalMessage : IAlertable
    {
        #region IAlertable Members
        //_im1
        [JsonProperty("_im1")]
        public string Content = string.Empty;

        //_im2
        User _internalSender = null;
        /// <summary>
        /// Returns null until a sender is assigned, so code reading it must allow for null.
        /// </summary>
        [JsonProperty("_im2")]
        public User InternalSender
        {
            get
            {
                return _internalSender;
            }
            set
            {
                _internalSender = value;
            }
        }

        //_im3
        [JsonProperty("_im3")]
        public NotificationType NType
        {
            get
            {
                return NotificationType.InternalMessage;
            }
        }
        
        //_im4
        [JsonProperty("_im4")]
        public string AlertText
        {
            get
            {
                return Content;
            }
        }
        
        //_im5
        [JsonProperty("_im5")]
        public Client AlertClient
        {
            get
            {
                return new Client();
            }
        }
        
        //_im6
        [JsonProperty("_im6")]
        public string Title
        {
            get
            {
                return "Internal Message";
            }
        }
        #endregion
    }
}
