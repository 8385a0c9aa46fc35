/*
 * Keeps the active table of interface strings in static state, read by integer index or by
 * LangKey, and raises LanguageChanged whenever the table reference is replaced so listeners can
 * refresh. Lookups return a fixed marker instead of throwing.
 */
namespace BLUE.Global.Abstract
{
    using System;
    using System.Collections.Generic;

    public static class LanguageText
    {
        private static string[] _langText = null;
        public const int LangArraySize = 2500;

        public static event EventHandler LanguageChanged;

        public static string[] LangText
        {
            get
            {
                // Before any table is set, each read returns a new array of LangArraySize null
                // entries, so writes into it are lost.
                if (_langText == null)
                {
                    return new string[LangArraySize];
                }
                return _langText;
            }
            set
            {
                // Only a different array reference raises the event; assigning the same array
                // again, even after editing its entries, stays silent.
                if (_langText != value)
                {
                    _langText = value;
                    // Notify everybody 
                    if (LanguageChanged != null)
                        LanguageChanged(null, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Returns "!!!" when no table is set, the index is out of range, or the entry is null or
        /// empty; e.g. index 2500 on a 2500-entry table gives "!!!".
        /// </summary>
        public static string GetLangText(int iIndex)
        {
            if (_langText != null)
            {
                if (iIndex >= 0 && iIndex < _langText.Length)
                {
                    if (_langText[iIndex] != null)
                    {
                        if (_langText[iIndex] != string.Empty)
                        {
                            return _langText[iIndex];
                        }
                        else
                        {
                            return "!!!";
                        }
                    }
                    else
                    {
                        return "!!!";
                    }
                }
                else
                {
                    return "!!!";
                }
            }
            else
            {
                return "!!!";
            }
        }


        public static string GetLangText(LangKey iKey)
        {
            return GetLangText((int)iKey);
        }

        public static Dictionary<int, Tuple<DateTime, string[]>> AllLangs = new Dictionary<int, Tuple<DateTime, string[]>>();

        public static string G25 = "Error trying to connect to data source, please contact support.";
    }
}
