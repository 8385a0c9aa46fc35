/*
 * Represents a filled-in smart form for a client together with its answer items. It loads from a
 * SQL row or compact XML and writes back as compact XML. File names are kept in one pipe-separated
 * string, FileNamesDB, with preview and drawing names alternating. InterwinePreviewAndDraw builds
 * that string from the two arrays, UnwinePreviewAndBackground splits it back, and FileName and
 * DrawingFileName read its first two pieces. Clone gives a copy whose item list can change
 * independently, and Equals compares header fields and then items in order.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;
using System.Linq;
using System.Xml;
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using BLUE.Global.Tools;
using System.Web;
using Newtonsoft.Json;

namespace BLUE.Abstract.Briefcase
{
    public class CompletedForm : ClassBase, ICloneable, IEquatable<CompletedForm>
    {
        #region Members

        [JsonProperty("_cf1")] public int    SmartFormId = -1;
        [JsonProperty("_cf2")] public int    OrgId = -1;
        [JsonProperty("_cf3")] public int    OffId = -1;
        [JsonProperty("_cf4")] public int    UserId = -1;
        [JsonProperty("_cf5")] public int    ClientId = -1;
        [JsonProperty("_cf6")] public DateTime DateCompleted = DateTime.Now;
        [JsonProperty("_cf7")] public string  Name = string.Empty;
        [JsonProperty("_cf8")] public string  FileNamesDB = string.Empty;
        [JsonProperty("_cf9")] public List<CompletedFormItem> Items = new List<CompletedFormItem>();
        [JsonProperty("_cf10")] public int StudentId = -1;
        [JsonProperty("_cf11")] public int SaveRetries = 1;
        /// <summary>
        /// These arrays are set by callers or by UnwinePreviewAndBackground; the SQL and XML
        /// constructors here do not fill them.
        /// </summary>
        [JsonProperty("_cf12")] public string[] PreviewFileNames
        {
            get { return _previewFileNames; }
            set { _previewFileNames = value; }
        }
        string[] _previewFileNames;

        [JsonProperty("_cf13")]public string[] DrawingFileNames
        {
            get { return _drawingFileNames; }
            set { _drawingFileNames = value; }
        }
        string[] _drawingFileNames;

        /// <summary>
        /// This property has only a getter and returns the first '|' piece of FileNamesDB. Split
        /// always returns at least one element, so an empty FileNamesDB yields "". For
        /// "p1|d1|p2|d2" the result is "p1".
        /// </summary>
        [JsonProperty("_cf14")]public string FileName
        {
            get
            {
                string[] a = FileNamesDB.Split(new char[] { '|' });
                if (a.Length >= 1)
                    return a[0];
                else
                    return string.Empty;
            }
        }

        /// <summary>
        /// Returns the second piece, which is "d1" in the same example; with no bar in FileNamesDB
        /// it is "".
        /// </summary>
        [JsonProperty("_cf15")]public string DrawingFileName
        {
            get
            {
                string[] a = FileNamesDB.Split(new char[] { '|' });
                if (a.Length >= 2)
                    return a[1];
                else
                    return string.Empty;
            }
        }

        #endregion

        #region Construction

        public CompletedForm()
        {
            this.Status = BLUE.Global.Abstract.StatusType.Active;
        }

        /// <summary>
        /// Defaults are reset before reading. A failing column is logged and swallowed, leaving
        /// every field after it at these values.
        /// </summary>
        public CompletedForm(SqlDataReader iReader)
        {
            SmartFormId = -1;
            OrgId = -1;
            OffId = -1;
            UserId = -1;
            ClientId = -1;
            DateCompleted = DateTime.Now;
            Name = string.Empty;
            FileNamesDB = string.Empty;
            Items = new List<CompletedFormItem>();
            StudentId = -1;
            SaveRetries = 1;
            try
            {
                Id = Convert.ToInt32(iReader["id"]);
                SmartFormId = Convert.ToInt32(iReader["form_id"]);
                OrgId = Convert.ToInt32(iReader["org_id"]);
                // Nullable columns map to -1. The form_id, org_id, tcreated and status columns
                // have no null check, so a null there throws into the catch.
                OffId = iReader["off_id"] == DBNull.Value ? -1 : Convert.ToInt32(iReader["off_id"]);
                UserId = iReader["user_id"] == DBNull.Value ? -1 : Convert.ToInt32(iReader["user_id"]);
                ClientId = iReader["client_id"] == DBNull.Value ? -1 : Convert.ToInt32(iReader["client_id"]);
                DateCompleted = Convert.ToDateTime(iReader["tcreated"]);
                Name = iReader["name"].ToString();
                Status = (StatusType)Convert.ToInt16(iReader["status"]);
                FileNamesDB = iReader["filename"].ToString();
                StudentId = iReader["student_id"] == DBNull.Value ? -1 : Convert.ToInt32(iReader["student_id"]);

            }
            catch (Exception ex)
            {
                LogDAO.Write("CompletedForm.Parse", "BLUE", ex);
            }
        }

        public CompletedForm(string iXmlString)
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
                LogDAO.Write("CompletedForm", "BLUE", ex);
            }
        }

        public CompletedForm(XmlNode iXmlNode)
        {
            parseXMLNode(iXmlNode);
        }

        #endregion

        #region Methods

        /// <summary>
        /// The "o" list is Id, SmartFormId, Status, OrgId, OffId, UserId, ClientId, ticks and an
        /// optional StudentId. With exactly eight pieces StudentId keeps -1, and fewer than eight
        /// throws. A missing z element leaves Items empty.
        /// </summary>
        private void parseXMLNode(XmlNode iNode)
        {
            short st = 0;
            long time = 0;
            CompactType xC = (CompactType)Convert.ToInt32(iNode.Attributes["x"].Value);

            string[] a = iNode.Attributes["o"].Value.Split(new char[] { ',' });
            
            int.TryParse(a[0], out Id);
            int.TryParse(a[1], out SmartFormId);
            short.TryParse(a[2], out st);
            Status = (StatusType)(st);
            int.TryParse(a[3], out OrgId);
            int.TryParse(a[4], out OffId);
            int.TryParse(a[5], out UserId);
            int.TryParse(a[6], out ClientId);
            long.TryParse(a[7], out time);
            DateCompleted = new DateTime(time);
            if (a.Length > 8)
                int.TryParse(a[8], out StudentId);

            Name = HttpUtility.HtmlDecode(iNode["n"].InnerText);
            FileNamesDB = HttpUtility.HtmlDecode(iNode["f"].InnerText);

            if (iNode["z"] != null)
            {
                foreach (XmlNode xItem in iNode["z"].ChildNodes)
                {
                    // Each child goes through the XmlNode constructor of CompletedFormItem, which
                    // has no try/catch, so a malformed item throws out of here.
                    var xCompletedFormItem = new CompletedFormItem(xItem);
                    Items.Add(xCompletedFormItem);
                }
            }
        }

        public override string ToXmlString(CompactType iCompactType)
        {
            StringBuilder sb = new StringBuilder();
            try
            {
                sb.Append("<cf x='" + ((int)iCompactType).ToString() + "' o='" + this.Id.ToString() + 
                    "," + this.SmartFormId.ToString() + "," + ((Int16)Status).ToString() + "," + this.OrgId.ToString() + "," + this.OffId.ToString() + 
                    "," + this.UserId.ToString() + "," + this.ClientId.ToString() + "," + this.DateCompleted.Ticks.ToString() + "," + this.StudentId.ToString() + "'>");
                sb.Append("<n>" + HttpUtility.HtmlEncode(this.Name) + "</n>");
                sb.Append("<f>" + HttpUtility.HtmlEncode(this.FileNamesDB) + "</f>");
                // Items are written only at levels above Lazy by enum value, and only when the
                // list is non-empty. A string written at Lazy therefore parses back with an empty
                // Items list.
                if (iCompactType > CompactType.Lazy && Items != null && Items.Count > 0)
                {
                    sb.Append("<z>");
                    foreach (CompletedFormItem talk in Items)
                    {
                        sb.Append(talk.ToXmlString());
                    }
                    sb.Append("</z>");
                }
                sb.Append("</cf>");
            }
            catch (Exception ex)
            {
                LogDAO.Write("CompletedForm.ToXmlString", "BLUE", ex);
            }
            return sb.ToString();
        }

        #endregion

        public override string ToString()
        {
            return this.Name;
        }

        #region ICloneable Members

        public object Clone()
        {
            // MemberwiseClone copies fields shallowly, so the two file name arrays stay shared
            // with the original. Only Items gets a fresh list of cloned items.
            CompletedForm retval = (CompletedForm)this.MemberwiseClone();
            retval.Items = new List<CompletedFormItem>();
            foreach (CompletedFormItem item in this.Items)
            {
                retval.Items.Add((CompletedFormItem)item.Clone());
            }
            return retval;
        }

        #endregion

        #region IEquatable<CompletedForm> Members

        /// <summary>
        /// The count check keeps the loop's index in range for both lists. Items must match
        /// pairwise in the same order, so a reordered list is unequal. StudentId, FileNamesDB and
        /// the file name arrays are not part of the comparison.
        /// </summary>
        public bool Equals(CompletedForm other)
        {
            if (this.ClientId == other.ClientId &&
                this.DateCompleted == other.DateCompleted &&
                this.Id == other.Id &&
                this.Name.Equals(other.Name) &&
                this.OffId == other.OffId &&
                this.OrgId == other.OrgId &&
                this.SmartFormId == other.SmartFormId &&
                this.Status == other.Status &&
                this.UserId == other.UserId &&
                this.Items.Count == other.Items.Count)
            {
                for (int i = 0; i < this.Items.Count; i++)
                {
                    if (!this.Items[i].Equals(other.Items[i]))
                    {
                        return false;
                    }
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        public void InterwinePreviewAndDraw()
        {
            try
            {
                // Drawing names that are missing or of another length are adjusted; equal lengths
                // go straight to the join.
                if (this.PreviewFileNames != null && this.PreviewFileNames.Length > 0 && (this.DrawingFileNames == null || this.PreviewFileNames.Length != this.DrawingFileNames.Length))
                {
                    var files = DrawingFileNames;

                    // Extra drawing names are dropped and gaps become "". Example: previews
                    // [p1,p2,p3] with drawings [d1] give drawings [d1,"",""]. Any exception in
                    // this step is ignored, and the join below still runs.
                    DrawingFileNames = new string[this.PreviewFileNames.Length];

                    for (int idx = 0; idx < DrawingFileNames.Length; idx++)
                    {
                        DrawingFileNames[idx] = string.Empty;
                        if (files != null && idx < files.Length)
                        {
                            DrawingFileNames[idx] = files[idx];
                        }
                    }
                }
            }
            catch
            {
            }

            IEnumerable<string> combined = Utils.InterleaveEnumerationsOfEqualLength(this.PreviewFileNames, this.DrawingFileNames);
            // The sequence from Utils is joined with '|'. UnwinePreviewAndBackground reads the
            // result back with preview names at even positions and drawing names at odd ones.
            this.FileNamesDB = string.Join("|", combined.ToArray());
        }

        /// <summary>
        /// Splits FileNamesDB on '|' and deals even positions to PreviewFileNames and odd positions
        /// to DrawingFileNames. Example: "p1|d1|p2" gives previews [p1,p2] and drawings [d1]. An
        /// empty FileNamesDB gives one "" preview and no drawings.
        /// </summary>
        public void UnwinePreviewAndBackground()
        {
            List<string> previewFileNamesLocal = new List<string>();
            List<string> backgroungFileNamesLocal = new List<string>();

            string[] tmpFilenames = this.FileNamesDB.Split(new char[] { '|' });
            for (int i = 0; i < tmpFilenames.Length; i++)
            {
                if (i % 2 != 0)
                    backgroungFileNamesLocal.Add(tmpFilenames[i]);
                else
                    previewFileNamesLocal.Add(tmpFilenames[i]);
            }


            this.DrawingFileNames = backgroungFileNamesLocal.ToArray(); ;
            this.PreviewFileNames = previewFileNamesLocal.ToArray(); ;
        }

        #endregion
    }
}
