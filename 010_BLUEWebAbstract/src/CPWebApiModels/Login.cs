/*
 * A login payload with a terminal id, a serial number and the web API address under the JSON names
 * _l1, _l2 and _l3. Link is filled from GenericAbstract.GetWebApiURL when the object is built.
 */
using BLUE.Global.Abstract;
using Newtonsoft.Json;

namespace BLUE.Web.Abstract.CPWebApiModels
{
    public class Login
    {
        [JsonProperty("_l1")]
        public int TermianlId;
        [JsonProperty("_l2")]
        public string SerialNo;
        [JsonProperty("_l3")]
        public string Link;

        public Login(int iTermianlId, string iSerialNo)
        {
            this.TermianlId = iTermianlId;
            this.SerialNo = iSerialNo;
            this.Link = GenericAbstract.GetWebApiURL();
        }
    }
}
