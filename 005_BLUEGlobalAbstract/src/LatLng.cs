/*
 * Holds a latitude/longitude pair and converts it to and from a compact "lat|lng" text. The text
 * can come from the "o" attribute of an XML node or from a plain string, and ToXmlString writes it
 * back as an ll element using the invariant culture.
 */
using System.Xml;
using System.Globalization;
using Newtonsoft.Json;

namespace BLUE.Global.Abstract {

    /// <summary>
    /// class for Lat coordinates
    /// </summary>
    public class LatLng : ClassBase {
        [JsonProperty("_ll1")]
        public float Lat;
        [JsonProperty("_ll2")]
        public float Lng;

        public LatLng() {
            Lat = 0;
            Lng = 0;
        }

        public LatLng(XmlNode iNode) {
            parseXMLNode(iNode);
        }

        public LatLng(string iString) {
            parseXMLNode(iString);
        }

        private void parseXMLNode(XmlNode iNode) {
            // Reads the "o" attribute. A node without that attribute throws.
            parseXMLNode(iNode.Attributes["o"].Value);
        }

        /// <summary>
        /// An empty string leaves both values at 0. A part that fails to parse also becomes 0,
        /// because TryParse writes 0 on failure. Example: "45.5|-73.6" gives Lat 45.5 and Lng
        /// -73.6.
        /// </summary>
        private void parseXMLNode(string iString) {
            if (iString.Length > 0) {
                string[] ll = iString.Split('|');
                float.TryParse(ll[0], NumberStyles.Any, CultureInfo.InvariantCulture, out Lat);
                float.TryParse(ll[1], NumberStyles.Any, CultureInfo.InvariantCulture, out Lng);
            }
        }

        /// <summary>
        /// Uses the invariant culture, so the decimal point is always "." and parseXMLNode can read
        /// the output back.
        /// </summary>
        public override string ToXmlString(CompactType iCompactType) {
            return "<ll o='" + Lat.ToString(CultureInfo.InvariantCulture) + "|" + Lng.ToString(CultureInfo.InvariantCulture) + "' />";
        }

        public override string ToString() {
            return Lat.ToString() + "|" + Lng.ToString();
        }
    }// class LatLng

}
