/*
 * Holds a table of localized strings indexed by number, filled either through the LangText
 * property (serialized by Json.NET under "_lth1") or by LoadLangText from an XML file. Assigning
 * LangText raises LanguageChanged. LoadLangText writes the backing field directly, so loading does
 * not raise the event. GetLangText turns any missing, null or out-of-range entry into "!!!".
 */
using System;
using System.Xml;
using Newtonsoft.Json;

namespace BLUE.Global.Abstract
{
    /// <summary>
    /// 語系資料載入
    /// </summary>
    public class LanguageTextHolder
    {
        /// <summary>
        /// 語系資料
        /// </summary>
        private string[] _langText = null;

        /// <summary>
        /// 語系改變事件
        /// 切換語系會觸發此事件
        /// </summary>
        public event EventHandler LanguageChanged;

        [JsonProperty("_lth1")]
        public string[] LangText
        {
            get
            {
                return this._langText;
            }
            set
            {
                this._langText = value;

                // The event is raised on every assignment, even when the same array or null is
                // assigned again.
                if (this.LanguageChanged != null)
                {
                    this.LanguageChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// 從語系資料取得指定字串
        /// </summary>
        /// <param name="iIndex">指定Index</param>
        /// <returns>該項語系的字串</returns>
        public string GetLangText(int iIndex)
        {
            // A null table, a negative index or an index at or past the length all fall through to
            // "!!!".
            if (this._langText != null && iIndex >= 0 && iIndex < this._langText.Length)
            {
                if (this._langText[iIndex] != null)
                {
                    return this._langText[iIndex];
                }
                else
                {
                    return "!!!";
                }
            }
            return "!!!";
        }

        /// <summary>
        /// 載入語系檔
        /// </summary>
        /// <param name="iPath">指定語系檔路徑</param>
        public void LoadLangText(string iPath)
        {
            if (System.IO.File.Exists(iPath))
            {
                XmlDocument lXmlDoc = new XmlDocument();
                // With no resolver, Load does not fetch external resources such as DTDs referenced
                // by the file.
                lXmlDoc.XmlResolver = null;
                lXmlDoc.Load(iPath);

                XmlNodeList lNodeList = lXmlDoc.DocumentElement.ChildNodes;

                // The array is sized to the number of child nodes, so each id must fall between 0
                // and that count minus 1.
                this._langText = new string[lNodeList.Count];

                int lIndex = 0;
                string lLangText;

                for (int i = 0; i < lNodeList.Count; i++)
                {
                    lLangText = lNodeList[i].InnerText;

                    // Empty entries are skipped and stay null, so with three children whose second
                    // is empty, GetLangText(1) returns "!!!".
                    if (lLangText != "")
                    {
                        if (lNodeList[i].Attributes["id"] != null)
                        {
                            lIndex = Convert.ToInt32(lNodeList[i].Attributes["id"].InnerText);
                        }
                        else
                        {
                            // Without an id, an entry takes its position among the children. A
                            // later entry with the same slot overwrites an earlier one.
                            lIndex = i;
                        }

                        this._langText[lIndex] = lLangText;
                    }
                }
            }
        }
    }
}
