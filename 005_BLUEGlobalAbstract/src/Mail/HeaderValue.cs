using System;
using System.Collections.Generic;

namespace BLUE.Global.Abstract.Mail
{
    /// <summary>
    /// The value of one MIME header: the main value before the first ';' and the "name=value"
    /// parameters after it, such as the boundary of a Content-Type.
    /// </summary>
    public class HeaderValue
    {
        public string RawValue;
        public string Value;
        private readonly Dictionary<string, string> _parameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public HeaderValue(string iRawValue)
        {
            RawValue = iRawValue ?? string.Empty;
            string[] parts = RawValue.Split(';');
            Value = parts[0].Trim();
            for (int i = 1; i < parts.Length; i++)
            {
                int eq = parts[i].IndexOf('=');
                if (eq > 0)
                {
                    _parameters[parts[i].Substring(0, eq).Trim()] = parts[i].Substring(eq + 1).Trim().Trim('"');
                }
            }
        }

        /// <summary>
        /// A parameter's value, or "" when the header has no such parameter.
        /// </summary>
        public string this[string iName]
        {
            get
            {
                string value;
                return _parameters.TryGetValue(iName, out value) ? value : string.Empty;
            }
        }

        public override string ToString()
        {
            return RawValue;
        }
    }

    /// <summary>
    /// The headers of a message or MIME part by name, names compared without case.
    /// </summary>
    public class HeaderDictionary : Dictionary<string, HeaderValue>
    {
        public HeaderDictionary() : base(StringComparer.OrdinalIgnoreCase)
        {
        }

        /// <summary>
        /// Reads "Name: value" lines; a line that starts with white space continues the one
        /// before it.
        /// </summary>
        public static HeaderDictionary Parse(string iRawHeaders)
        {
            HeaderDictionary headers = new HeaderDictionary();
            string name = null;
            string value = null;
            foreach (string line in (iRawHeaders ?? string.Empty).Replace("\r", "").Split('\n'))
            {
                if (line.Length > 0 && (line[0] == ' ' || line[0] == '\t') && name != null)
                {
                    value += " " + line.Trim();
                    continue;
                }
                headers.AddFirst(name, value);
                int colon = line.IndexOf(':');
                name = colon > 0 ? line.Substring(0, colon).Trim() : null;
                value = colon > 0 ? line.Substring(colon + 1).Trim() : null;
            }
            headers.AddFirst(name, value);
            return headers;
        }

        private void AddFirst(string iName, string iValue)
        {
            if (iName != null && !ContainsKey(iName))
            {
                Add(iName, new HeaderValue(iValue));
            }
        }

        /// <summary>
        /// The multipart boundary named by the Content-Type header, or "" when there is none.
        /// </summary>
        public string GetBoundary()
        {
            HeaderValue contentType;
            return TryGetValue("Content-Type", out contentType) ? contentType["boundary"] : string.Empty;
        }
    }
}
