using System;
using System.Text;

namespace BLUE.Global.Abstract.Mail
{
    /// <summary>
    /// The modified UTF-7 that IMAP uses for mailbox names (RFC 3501, 5.1.3).
    /// </summary>
    public static class ModifiedUtf7Encoding
    {
        /// <summary>
        /// Printable ASCII stays as it is, "&amp;" becomes "&amp;-", and every other run of
        /// characters becomes "&amp;" + its UTF-16 in base64 with ',' for '/' and no padding + "-".
        /// </summary>
        public static string Encode(string iValue)
        {
            StringBuilder result = new StringBuilder();
            StringBuilder run = new StringBuilder();
            foreach (char c in iValue ?? string.Empty)
            {
                if (c >= 0x20 && c <= 0x7e)
                {
                    FlushRun(result, run);
                    result.Append(c == '&' ? "&-" : c.ToString());
                }
                else
                {
                    run.Append(c);
                }
            }
            FlushRun(result, run);
            return result.ToString();
        }

        private static void FlushRun(StringBuilder iResult, StringBuilder iRun)
        {
            if (iRun.Length == 0)
            {
                return;
            }
            string base64 = Convert.ToBase64String(Encoding.BigEndianUnicode.GetBytes(iRun.ToString()));
            iResult.Append('&').Append(base64.TrimEnd('=').Replace('/', ',')).Append('-');
            iRun.Clear();
        }
    }
}
