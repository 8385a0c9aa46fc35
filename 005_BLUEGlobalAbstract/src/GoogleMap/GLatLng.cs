/*
 * Holds a latitude/longitude pair that can be filled from the Google Maps geocoding web service,
 * from a "lat,lng" string, or from two numbers. Locate sends the query, reads the XML reply and
 * copies the coordinates of the first result. ToString writes the same comma form that the string
 * constructor reads.
 */
using System;
using System.IO;
using System.Net;
using System.Xml;
using System.Web;
using System.Globalization;

using Newtonsoft.Json;

namespace BLUE.Global.Abstract.GoogleMap {

  public class GLatLng {
    
    [JsonProperty("_gl1")]
    public double Lat;
    [JsonProperty("_gl2")]
    public double Lng;

    /// <summary>
    /// Returns null in two ways: when the reply status is anything but "OK", ioErr stays null; when
    /// the request or the XML parsing throws, the exception is handed out through ioErr.
    /// </summary>
    public static GLatLng Locate(string query, out Exception ioErr) {
      try {
        ioErr = null;
        using (WebResponse response = WebRequest.Create("http://maps.googleapis.com/maps/api/geocode/xml?sensor=true&address=" + HttpUtility.UrlEncode(query)).GetResponse()) {
          using (Stream stream = response.GetResponseStream()) {
            using (StreamReader reader = new StreamReader(stream)) {
              string strResp = reader.ReadToEnd();
              XmlDocument XDoc = new XmlDocument();
              XDoc.XmlResolver = null;
              XDoc.LoadXml(strResp);
              string resultString = null;
              XmlNode Node = XDoc.DocumentElement["status"];
              if (Node != null) {
                resultString = Node.InnerText;
              }
              GLatLng iRes = resultString == "OK" ? new GLatLng() : null;
              if (iRes != null) {
                // SelectSingleNode takes the first matching result, so only the top match is kept;
                // a missing or unparsable value leaves that coordinate at 0.
                Node = XDoc.SelectSingleNode("/GeocodeResponse/result/geometry/location/lat");
                if (Node != null) {
                  double.TryParse(Node.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out iRes.Lat);
                }
                Node = XDoc.SelectSingleNode("/GeocodeResponse/result/geometry/location/lng");
                if (Node != null) {
                  double.TryParse(Node.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out iRes.Lng);
                }
              }
              return iRes;
            }
          }
        }
      }
      catch (Exception exd) {
        ioErr = exd;
        return null;
      }
    }

    public GLatLng() { }

    /// <summary>
    /// With fewer than two comma parts both coordinates stay 0; parsing uses the current culture,
    /// as ToString does.
    /// </summary>
    public GLatLng(string iString) {
      string[] iCoords = iString.Split(',');
      if (iCoords.Length > 1) {
        this.Lat = Convert.ToDouble(iCoords[0]);
        this.Lng = Convert.ToDouble(iCoords[1]);
      }
    }

    public GLatLng(double iLatitude, double iLongitude) {
      this.Lat = iLatitude;
      this.Lng = iLongitude;
    }

    public override string ToString() {
      return this.Lat.ToString() + "," + this.Lng.ToString();
    }
  }
}
