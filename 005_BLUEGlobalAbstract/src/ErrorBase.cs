/*
 * Captures an error as a name, a UTC timestamp, an optional exception and details, and turns it
 * into XML; the class only writes XML and never parses it. The timestamp ticks go in the o
 * attribute, and the name and details are always written. Exception source, stack trace, message
 * and target site are added only for a non-zero compact type when an exception is present.
 */
using DPFP;
using Newtonsoft.Json;
using System;
using System.Security;
using System.Text;
using System.Web;

namespace BLUE.Global.Abstract
{
    public class ErrorBase : ClassBase
    {        
        [JsonProperty("_eb1")]
        public string Name;
        [JsonProperty("_eb2")]
        public DateTime TimestampUTC;
        [JsonProperty("_eb3")]
        public Exception TheException;
        [JsonProperty("_eb4")]
        public string Details;

        public override string ToXmlString(CompactType iCompactType)
        {
            StringBuilder lStr = new StringBuilder();
            lStr.Append("<err o='" + this.TimestampUTC.Ticks.ToString() + "'>");
            // Name, details and exception text are escaped so the XML stays well formed.
            lStr.Append("<n>" + SecurityElement.Escape(this.Name) + "</n>");
            lStr.Append("<d>" + SecurityElement.Escape(this.Details) + "</d>");
            // Compact type value 0 leaves out the exception block. SecurityElement.Escape returns
            // null for null input, and string concatenation treats that null as empty, so a
            // missing TargetSite or StackTrace gives an empty element.
            if (iCompactType != 0 && this.TheException != null)
            {
                lStr.Append("<ex>");
                lStr.Append("<src>" + SecurityElement.Escape(this.TheException.Source) + "</src>");
                lStr.Append("<stk>" + SecurityElement.Escape(this.TheException.StackTrace) + "</stk>");
                lStr.Append("<msg>" + SecurityElement.Escape(this.TheException.Message) + "</msg>");
                lStr.Append("<trg>" + SecurityElement.Escape(this.TheException.TargetSite?.ToString()) + "</trg>");
                lStr.Append("</ex>");
            }
            lStr.Append("</err>");
            return lStr.ToString();
        }
    }
}
