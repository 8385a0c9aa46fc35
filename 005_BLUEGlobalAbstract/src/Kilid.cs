/*
 * Two JSON data holders with short names: Kilid has a validity flag, a Shomareh string, a fresh
 * Exception and a KilidInfo, whose Info starts as five zeros and whose StatusCode and ErrorCode
 * start at -1.
 */
using System;
using Newtonsoft.Json;

namespace BLUE.Global.Abstract
{
    public class Kilid
    {
        public Kilid()
	    {
        }
        [JsonProperty("_k1")]
        public bool IsValid;
        [JsonProperty("_k2")]
        public string Shomareh = "";
        [JsonProperty("_k3")]
        public Exception Err = new Exception();

        [JsonProperty("_k4")]
        public KilidInfo OtherInfo = new KilidInfo();
    }

    public class KilidInfo
    {
        [JsonProperty("_ki2")]
        public bool KilidHast;
        [JsonProperty("_ki1")]
        public ushort[] Info = new ushort[5];
        [JsonProperty("_ki3")]
        public int StatusCode = -1;
        [JsonProperty("_ki4")]
        public int ErrorCode = -1;

        public KilidInfo()
        {
        }
    }
}
