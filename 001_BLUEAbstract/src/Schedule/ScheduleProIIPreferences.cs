/*
 * Stores the ScheduleProII module preference as a list of user ids. The list is kept in
 * UserIdFilterList and exposed as a comma-separated string through UserIdFilter, which both the
 * database value ValueDB and the Optimized XML use. Parsing the string drops entries that are not
 * integers.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Text;
using System.Xml;
using System.Diagnostics;

using Newtonsoft.Json;

using BLUE.Abstract.Briefcase;
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using BLUE.Global.Tools;

namespace BLUE.Abstract.Schedule
{
    [ModulePreferencesAttribute(AppType.ScheduleProII)]
    public class ScheduleProIIPreferences : ModulePreferences
    {
        #region Constructors

        public ScheduleProIIPreferences()
        {
        }

        /// <summary>
        /// An empty string leaves the list empty; malformed XML is caught and logged.
        /// </summary>
        public ScheduleProIIPreferences(string iXmlString, XmlStringTypes iType)
            : base()
        {
            try
            {
                if (iXmlString != "")
                {
                    XmlDocument xDoc = new XmlDocument();
                    xDoc.LoadXml(iXmlString);
                    this.parseXMLNode(xDoc.DocumentElement, iType);
                }
            }
            catch (Exception exception)
            {
                LogDAO.Write("ScheduleProIIPreferences.FromXML", "BLUE", exception, EventLogEntryType.Error, true, null);
            }
        }

        /// <summary>
        /// No try/catch here, so parse errors reach the caller.
        /// </summary>
        public ScheduleProIIPreferences(XmlNode iXmlNode, XmlStringTypes iType)
        {
            this.parseXMLNode(iXmlNode, iType);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Only the Optimized format is read, and only its o attribute; any other type leaves the
        /// list empty.
        /// </summary>
        private void parseXMLNode(XmlNode iNode, XmlStringTypes iType)
        {
            if (iType == XmlStringTypes.Optimized)
            {
                this.UserIdFilter = iNode.Attributes["o"].Value;
            }
        }

        #endregion

        #region Properties
        [JsonProperty("_spp1")]
        public override AppType AppType
        {
            get
            {
                return AppType.ScheduleProII;
            }
        }

        /// <summary>
        /// This list is the real storage; UserIdFilter only converts it to and from text.
        /// </summary>
        [JsonProperty("_spp2")]
        public List<int> UserIdFilterList = new List<int>(20);


        [JsonProperty("_spp3")]
        public string UserIdFilter
        {
            get
            {
                // Joins ids with commas: [3, 7, 12] gives "3,7,12", [3] gives "3", and an empty
                // list gives an empty string.
                if (this.UserIdFilterList.Count > 1)
                {
                    StringBuilder sbIDList = new StringBuilder(this.UserIdFilterList.Count);

                    sbIDList.Append(UserIdFilterList[0]);

                    for (int i = 1; i < this.UserIdFilterList.Count; i++)
                    {
                        sbIDList.Append(',');
                        sbIDList.Append(this.UserIdFilterList[i].ToString());
                    }                    
                    return sbIDList.ToString();
                }
                else if (this.UserIdFilterList.Count > 0)
                {
                    return this.UserIdFilterList[0].ToString();
                }
                return string.Empty;
            }
            private set
            {
                // Clears the list first, then keeps only entries that parse as Int32. For example
                // "3,x,,7" gives [3, 7].
                string[] userIdList = value.Split(new char[] { ',' });
                int tempValue;

                this.UserIdFilterList.Clear();
                if (userIdList.Length > 0)
                {
                    for (int i = 0; i < userIdList.Length; i++)
                    {
                        if (Int32.TryParse(userIdList[i], out tempValue))
                        {
                            this.UserIdFilterList.Add(tempValue);
                        }
                    }
                }                
            }
        }

        [JsonProperty("_spp4")]
        public override string ValueDB
        {
            get
            {
                return UserIdFilter;
            }
            set
            {
                // A null or empty value is ignored, so it leaves the current list in place rather
                // than clearing it.
                if (!string.IsNullOrEmpty(value))
                {
                    UserIdFilter = value;
                }
            }
        }

        #endregion

        #region Public Members

        public override string ToXmlString(CompactType iCompactType)
        {
            // The o attribute carries the id list that parseXMLNode reads back, for example "<mpf
            // x='1' o='3,7'/>" for compact type 1 and ids 3 and 7.
            string out1 = "<mpf x='" + ((int)iCompactType).ToString() + "' o='" + UserIdFilter + "'/>";

            return out1;
        }
        #endregion
    }
}
