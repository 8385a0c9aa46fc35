/*
 * Describes who is connecting to a service: organization, office and terminal ids, application,
 * device and connection types, module, version and network type. The object travels either as JSON
 * under short property names or as an "ab" XML element. That element holds nine comma-separated
 * values in its "o" attribute, which parseXmlNode reads back in the same order. Version and
 * network type default to the current AppSettings values when the object is created.
 */
using BLUE;
using BLUE.Global.Abstract;
using Newtonsoft.Json;
using System;
using System.Xml;

namespace BLUE.Global.Abstract
{
    /// <summary>
    /// This is meant to be used to connect and authenticate to various BLUE Services connections...
    /// </summary>
    public class AuthBase
    {
        [JsonProperty("_ab1")]
        public int OrgId;
        [JsonProperty("_ab2")]
        public int OffId;
        [JsonProperty("_ab3")]
        public int TermId;
        [JsonProperty("_ab4")]
        public AppType ApplicationType = BLUE.Global.Abstract.AppType.TelnoNor;
        [JsonProperty("_ab5")]
        public AppMode ApplicationMode = BLUE.Global.Abstract.AppMode.None;
        [JsonProperty("_ab6")]
        public DeviceType ThisDeviceType = BLUE.Global.Abstract.DeviceType.PC;
        [JsonProperty("_ab7")]
        public ConnectionType ConnType = BLUE.Global.Abstract.ConnectionType.Single;
        [JsonProperty("_ab8")]
        public ConnectingModule ConnMod;
        /// <summary>
        /// Builds a separate AppVersion from the settings string, so later changes to
        /// AppSettings.AppVer are not reflected here.
        /// </summary>
        [JsonProperty("_ab9")]
        public AppVersion AppVer = new AppVersion(AppSettings.AppVer.Version);
        /// <summary>
        /// Takes the network type at construction time; later changes to AppSettings.NetworkType
        /// are not seen.
        /// </summary>
        [JsonProperty("_ab10")]
        public NetworkType NetType = AppSettings.NetworkType;
        

        /// <summary>
        /// Constructor
        /// </summary>
        public AuthBase() { }

        /// <summary>
        /// Only the five given values are set; the application, device and mode fields, AppVer and
        /// NetType keep their defaults.
        /// </summary>
        public AuthBase(int iOrgId, int iOffId, int iTermId, ConnectionType iConnType, ConnectingModule iConnMod)
            : this()
        {
            OrgId = iOrgId;
            OffId = iOffId;
            TermId = iTermId;
            ConnType = iConnType;
            ConnMod = iConnMod;
        }

        /// <summary>
        /// Constructs this object based on its string value
        /// </summary>
        /// <param name="iXmlString"></param>
        public AuthBase(string iXmlString)
            : this()
        {
            // An empty string leaves every default in place. Otherwise LoadXml throws on malformed
            // XML.
            if (iXmlString.Length > 0)
            {
                XmlDocument ioDoc = new XmlDocument();
                ioDoc.LoadXml(iXmlString);
                this.parseXmlNode(ioDoc.DocumentElement);
            }
        }

         /// <summary>
        /// Construct this object based on its XmlNode value
        /// </summary>
        /// <param name="iNode"></param>
        public AuthBase(XmlNode iNode)
            : this()
        {   
            this.parseXmlNode(iNode);
        }

        /// <summary>
        /// String representation of this object
        /// </summary>
        /// <returns></returns>
        public string ToXmlString()
        {
            // The field order is OrgId, OffId, TermId, ConnType, ThisDeviceType, ApplicationType,
            // ConnMod, version, NetType. The version uses dots rather than commas, so it stays a
            // single field when parseXmlNode splits on commas. ApplicationMode is not written.
            return "<ab o='" + OrgId.ToString() + "," + OffId.ToString() + "," + TermId.ToString() + "," + ((short)ConnType).ToString() + "," + ((short)ThisDeviceType).ToString() + "," + ((short)ApplicationType).ToString() + "," + ((short)ConnMod).ToString() + "," + AppVer.Version + "," + ((short)NetType).ToString() + "' />";
        }

        #region XML Parse/String

        /// <summary>
        /// A null node leaves the defaults unchanged. The first eight values are required, and
        /// Convert throws on a non-numeric one. When only eight values are present, NetType keeps
        /// the AppSettings value taken at construction.
        /// </summary>
        private void parseXmlNode(XmlNode iNode)
        {
            if (iNode != null)
            {
                String[] v = iNode.Attributes["o"].Value.Split(new char[] { ',' });
                this.OrgId = Convert.ToInt32(v[0]);
                this.OffId = Convert.ToInt32(v[1]);
                this.TermId = Convert.ToInt32(v[2]);
                this.ConnType = (ConnectionType)Convert.ToInt16(v[3]);
                this.ThisDeviceType = (DeviceType)Convert.ToInt16(v[4]);
                this.ApplicationType = (AppType)Convert.ToInt16(v[5]);
                this.ConnMod = (ConnectingModule)Convert.ToInt16(v[6]);
                AppVer.Version = v[7];
                if (v.Length > 8)
                {
                    NetType = (NetworkType)Convert.ToInt16(v[8]);
                }
            }
        }

        #endregion

    }
}
