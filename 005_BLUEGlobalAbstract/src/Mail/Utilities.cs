using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace BLUE.Global.Abstract.Mail
{
    /// <summary>
    /// Stream, text and encoding helpers for the IMAP and MIME code.
    /// </summary>
    public static class Utilities
    {
        /// <summary>
        /// Disposes the object, ignoring any error, and clears the reference.
        /// </summary>
        public static void TryDispose<T>(ref T iObject) where T : class, IDisposable
        {
            try
            {
                if (iObject != null)
                {
                    iObject.Dispose();
                }
            }
            catch (Exception)
            {
            }
            iObject = null;
        }

        /// <summary>
        /// Reads one line, up to and without its line feed (or iTermChar) and a carriage return
        /// before it. When iMaxLength is above zero it is the number of bytes still allowed: each
        /// byte read is taken from it and reading stops when it reaches zero. A positive iTimeout
        /// sets the stream's read timeout in milliseconds. Returns null when the stream has ended.
        /// </summary>
        public static string ReadLine(Stream iStream, ref int iMaxLength, Encoding iEncoding, char? iTermChar = null, int iTimeout = 0)
        {
            if (iTimeout > 0 && iStream.CanTimeout)
            {
                iStream.ReadTimeout = iTimeout;
            }
            bool limited = iMaxLength > 0;
            byte term = (byte)(iTermChar ?? '\n');
            MemoryStream line = new MemoryStream();
            int b = -1;
            while (!(limited && iMaxLength <= 0) && (b = iStream.ReadByte()) != -1)
            {
                if (limited)
                {
                    iMaxLength--;
                }
                if (b == term)
                {
                    break;
                }
                line.WriteByte((byte)b);
            }
            if (b == -1 && line.Length == 0)
            {
                return null;
            }
            return iEncoding.GetString(line.ToArray()).TrimEnd('\r');
        }

        /// <summary>
        /// Reads exactly iLength bytes, or what is left before the stream ends, as text.
        /// </summary>
        public static string ReadToEnd(Stream iStream, int iLength, Encoding iEncoding)
        {
            byte[] buffer = new byte[Math.Max(iLength, 0)];
            int read = 0;
            int count;
            while (read < buffer.Length && (count = iStream.Read(buffer, read, buffer.Length - read)) > 0)
            {
                read += count;
            }
            return iEncoding.GetString(buffer, 0, read);
        }

        /// <summary>
        /// An IMAP quoted string: the text in double quotes, with backslashes and quotes escaped.
        /// </summary>
        public static string QuoteString(string iValue)
        {
            return "\"" + (iValue ?? string.Empty).Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }

        /// <summary>
        /// The number in the text, or 0 when it holds none.
        /// </summary>
        public static int ToInt(string iValue)
        {
            int result;
            int.TryParse((iValue ?? string.Empty).Trim(), out result);
            return result;
        }

        /// <summary>
        /// True when the text, trimmed, equals iCompareTo without regard to case.
        /// </summary>
        public static bool Is(string iValue, string iCompareTo)
        {
            return iValue != null && string.Equals(iValue.Trim(), iCompareTo, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Decodes quoted-printable text: "=XX" is the byte XX and "=" at a line end joins the
        /// line to the next.
        /// </summary>
        public static string DecodeQuotedPrintable(string iValue, Encoding iEncoding)
        {
            string value = Regex.Replace(iValue ?? string.Empty, "=\r?\n", "");
            MemoryStream bytes = new MemoryStream();
            for (int i = 0; i < value.Length; i++)
            {
                int code;
                if (value[i] == '=' && i + 2 < value.Length && int.TryParse(value.Substring(i + 1, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out code))
                {
                    bytes.WriteByte((byte)code);
                    i += 2;
                }
                else
                {
                    byte[] chars = iEncoding.GetBytes(value[i].ToString());
                    bytes.Write(chars, 0, chars.Length);
                }
            }
            return (iEncoding ?? Encoding.UTF8).GetString(bytes.ToArray());
        }

        /// <summary>
        /// Decodes base64 text with the given encoding; text that is not base64 comes back as it
        /// is.
        /// </summary>
        public static string DecodeBase64(string iValue, Encoding iEncoding)
        {
            string value = iValue;
            if (!IsValidBase64String(ref value, false))
            {
                return iValue;
            }
            return (iEncoding ?? Encoding.UTF8).GetString(Convert.FromBase64String(value));
        }

        /// <summary>
        /// True when the text is base64. Unless iKeepWhitespace is set, the line breaks and spaces
        /// are first taken out of the text itself.
        /// </summary>
        public static bool IsValidBase64String(ref string iValue, bool iKeepWhitespace)
        {
            if (iValue == null)
            {
                return false;
            }
            if (!iKeepWhitespace)
            {
                iValue = new string(iValue.Where(c => !char.IsWhiteSpace(c)).ToArray());
            }
            return iValue.Length % 4 == 0 && Regex.IsMatch(iValue, "^[A-Za-z0-9+/]*={0,2}$");
        }

        /// <summary>
        /// The local time of an e-mail date such as "Tue, 3 Dec 2024 09:15:00 +0100 (CET)", or
        /// null when the text is no date.
        /// </summary>
        public static DateTime? ToNullDate(string iValue)
        {
            if (string.IsNullOrWhiteSpace(iValue))
            {
                return null;
            }
            string value = Regex.Replace(iValue, @"\([^)]*\)", "").Trim();
            value = Regex.Replace(value, @"^[A-Za-z]{3},\s*", "");
            value = Regex.Replace(value, @"\s(?:UT|GMT)$", " +0000");
            value = Regex.Replace(value, @"([+-]\d{2})(\d{2})$", "$1:$2");
            DateTimeOffset date;
            if (DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out date))
            {
                return date.LocalDateTime;
            }
            return null;
        }
    }
}
