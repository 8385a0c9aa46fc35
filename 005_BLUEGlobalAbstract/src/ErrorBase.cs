using DPFP;
using Newtonsoft.Json;
using System;
using System.Text;
using System.Web;

namespace BLUE.Global.Abstract
{
    /// <summary>
    /// An error record whose XML form is written only, with no matching parser.
    /// </summary>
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
            // The timestamp is written as ticks.
            lStr.Append("<err o='" + this.TimestampUTC.Ticks.ToString() + "'>");
            // Name, details and exception text go in unencoded, so "<" or "&" in them yields XML
            // that will not load.
            lStr.Append("<n>" + this.Name + "</n>");
            lStr.Append("<d>" + this.Details + "</d>");
            // Exception details are written for every compact type except the zero value.
            if (iCompactType != 0 && this.TheException != null)
            {
                lStr.Append("<ex>");
                lStr.Append("<src>" + this.TheException.Source + "</src>");
                lStr.Append("<stk>" + this.TheException.StackTrace + "</stk>");
                lStr.Append("<msg>" + this.TheException.Message + "</msg>");
                lStr.Append("<trg>" + this.TheException.TargetSite?.ToString() + "</trg>");
                lStr.Append("</ex>");
            }
            lStr.Append("</err>");
            return lStr.ToString();
        }
    }
}
