using Newtonsoft.Json;
using System;
using System.Xml;

namespace BLUE.Global.Abstract
{
    /// <summary>
    /// This is the main building block class for any other object 
    /// that is supposed to be parsed/passed back and forth across the network and is 
    /// entirely based on the BLUE.CS.Data library... also it is BASE of ClassBase parameter
    /// in the ClassFactory method GetClassBaseObject(ClassBase iParams...)
    /// </summary>
    public class ClassBase
    {
        /// <summary>
        /// Base for objects sent over the network. Id is -1 until it is set or parsed.
        /// </summary>
        /// <summary>
        /// The Id of an object that is not saved yet.
        /// </summary>
        public const int NEW_ID = -1;

        [JsonProperty("_b1")]
        public int Id = NEW_ID;
        [JsonProperty("_b2")]
        public StatusType Status;
        [JsonProperty("_b3")]
        public string ErrorMessage = string.Empty;

        public ClassBase()
        {

        }

        /// <summary>
        /// Class used to Initialize this object from a XML Node, usually
        /// only used when more than one object is being parsed from an XML, so the caller first
        /// initializes an XML document, finds an XML Element from it and then
        /// uses this constructor to build this object from the XML Element
        /// </summary>
        /// <param name="iXmlNode"></param>
        public ClassBase(XmlNode iXmlNode)
        {
            // Expects an "o" attribute holding "id,status" and a child element "e". A missing
            // status value and unparsable numbers become 0. Note that the base
            // ToXmlString writes only the id into "o", so its output is read back with status 0.
            short myStatus = 0;
            string[] id = iXmlNode.Attributes["o"].Value.Split(new char[] { ',' });

            Int32.TryParse(id[0], out this.Id);
            if (id.Length > 1)
                Int16.TryParse(id[1], out myStatus);
            Status = (StatusType)myStatus;

            this.ErrorMessage = iXmlNode["e"].InnerText;
        }


        #region XML and String Production/Consumption
        /// <summary>
        /// To be used in bandwidth limited situations when parsing forth and back from network to network...
        /// ALL classes derived from ClassBase are converted to a byte array via this method when being sent out on a socket
        /// </summary>
        /// <returns></returns>
        public virtual byte[] ToXmlByte()
        {
            // UTF-8 bytes of the full-compact XML, as sent on a socket.
            return System.Text.Encoding.UTF8.GetBytes(this.ToXmlString());
        }

        /// <summary>
        /// ALL classes, usually override this method
        /// </summary>
        /// <returns>String representation of the object</returns>
        public override string ToString()
        {
            return this.ErrorMessage;
        }

        [Obsolete("Not really used anymore")]
        public virtual string ToXmlString(RSAKilid iRsa)
        {
            return ToXmlString(CompactType.Full, iRsa);
        }

        /// <summary>
        /// ALL classes, usually override this method
        /// </summary>
        /// <returns>Returns an XML String Format of the object</returns>
        public virtual string ToXmlString()
        {
            return ToXmlString(CompactType.Full);
        }

        /// <summary>
        /// Returns an XML String compacted with the given compact type
        /// </summary>
        /// <param name="iCompactType"></param>
        /// <returns></returns>
        public virtual string ToXmlString(CompactType iCompactType)
        {
            return ToXmlString(iCompactType, null, null);
        }

        /// <summary>
        /// The time zone argument is ignored at this level; subclasses that need it override this
        /// method.
        /// </summary>
        public virtual string ToXmlString(CompactType iCompactType, RSAKilid iRsa, TimeZoneInfo iTimeZoneInfo)
        {
            return ToXmlString(iCompactType, iRsa);
        }

        public virtual string ToXmlString(CompactType iCompactType, RSAKilid iRsa)
        {
            // ErrorMessage is escaped so that markup characters in it cannot break the element.
            return  "<obj x='" + ((int)iCompactType).ToString() + "' o='" + this.Id.ToString() + "'>" +
                        "<e>" + System.Security.SecurityElement.Escape(this.ErrorMessage) + "</e>" +
                    "</obj>";
        }


        /// <summary>
        /// ALL classes, usually override this method
        /// </summary>
        /// <returns>Returns an XML String Format of the object</returns>
        public virtual string ToJsonString()
        {
            return ToJsonString(CompactType.Full);
        }

        /// <summary>
        /// Returns a String compacted with the given compact type
        /// </summary>
        /// <param name="iCompactType"></param>
        /// <returns></returns>
        public virtual string ToJsonString(CompactType iCompactType)
        {
            // Despite the name, the base version returns the same XML as ToXmlString; only
            // overriding classes produce JSON.
            return "<obj x='" + ((int)iCompactType).ToString() + "' o='" + this.Id.ToString() + "'>" +
                        "<e>" + System.Security.SecurityElement.Escape(this.ErrorMessage) + "</e>" +
                    "</obj>";
        }

        /// <summary>
        /// Returns a string that contains object fields separated by commas (used in report generators)...
        /// </summary>
        /// <returns></returns>
        public virtual string ToCSV()
        {
            return String.Empty;
        }

        /// <summary>
        /// This method takes all date/time fields DateCreated, DateModified, DateDue as such and
        /// converts them from Eastern Time Zone Server to the client's Local Time Zone
        /// </summary>
        /// <param name="iTimeZoneId"></param>
        public virtual void ConvertFromEasternToLocal(string iTimeZoneId)
        {

        }


        /// <summary>
        /// This method takes all date/time fields DateCreated, DateModified, DateDue as such and
        /// converts them from Local Time Zon
        /// to Eastern Time Zone Server
        /// </summary>
        /// <param name="iTimeZoneId"></param>

        public virtual void ConvertFromLocalToEastern(string iTimeZoneId)
        {

        }

        #endregion
    }
}
