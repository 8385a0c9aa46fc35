/*
 * Holds one postal address as plain string fields and joins the filled parts into one
 * comma-separated line. The fields are filled from a database row by Parse or by JSON
 * deserialization under short property names. Every field starts as an empty string, so
 * FullAddress skips unset parts.
 */
using Newtonsoft.Json;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace BLUE.Global.Abstract
{
    public class Address
    {
        //Easy to serialize/deserialize when class is smaller
        [JsonProperty("_a1")] public string Address1 = "";
        [JsonProperty("_a2")] public string Address2 = "";
        [JsonProperty("_a3")] public string City = "";
        [JsonProperty("_a4")] public string Country = "";
        [JsonProperty("_a5")] public string StateProvince = "";
        [JsonProperty("_a6")] public string ZipCode = "";

        public Address() { }

        /// <summary>
        /// The joined line is written out under its own JSON name, but it has no setter, so it is
        /// never read back into the object.
        /// </summary>
        [JsonProperty("_a7")]
        public string FullAddress
        {
            // Appends the parts in a fixed order (Address1, City, StateProvince, Country,
            // ZipCode), with ", " only between parts that are present. Address2 is never included.
            // For example, Address1 "12 Main St", an empty City, StateProvince "ON", an empty
            // Country and ZipCode "K1A" give "12 Main St, ON, K1A".
            get
            {
                StringBuilder sb = new StringBuilder();
                if (this.Address1 != "")
                    sb.Append(this.Address1);

                if (this.City != "")
                {
                    if (sb.Length > 0)
                        sb.Append(", ");
                    sb.Append(this.City);
                }

                if (this.StateProvince != "")
                {
                    if (sb.Length > 0)
                        sb.Append(", ");
                    sb.Append(this.StateProvince);
                }

                if (this.Country != "")
                {
                    if (sb.Length > 0)
                        sb.Append(", ");
                    sb.Append(this.Country);
                }

                if (this.ZipCode != "")
                {
                    if (sb.Length > 0)
                        sb.Append(", ");
                    sb.Append(this.ZipCode);
                }

                return sb.ToString();
            }
        }

        /// <summary>
        /// The column names differ from the field names: "state" fills StateProvince and
        /// "postalCode" fills ZipCode. Any exception is swallowed, so fields read before a failing
        /// column keep their new values and later fields keep their old ones.
        /// </summary>
        public void Parse(SqlDataReader iReader)
        {
            try
            {
                this.Address1 = iReader["address1"].ToString();
                this.Address2 = iReader["address2"].ToString();
                this.City = iReader["city"].ToString();
                this.StateProvince = iReader["state"].ToString();
                this.Country = iReader["country"].ToString();
                this.ZipCode = iReader["postalCode"].ToString();
            }
            catch { }
        }
    }
}
