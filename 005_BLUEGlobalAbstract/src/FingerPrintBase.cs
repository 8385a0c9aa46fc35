/*
 * Holds a DPFP fingerprint template, the finger it belongs to and its creation date. TemplateByte
 * converts the template to and from a byte array, so it can be stored or sent through JSON under
 * _fpb4 instead of as the template object itself.
 */
using DPFP;
using Newtonsoft.Json;
using System;
using System.Data.SqlClient;
using System.Web;

namespace BLUE.Global.Abstract
{
    public class FingerPrintBase : ClassBase
    {
        [JsonProperty("_fpb1")]
        public Template Template;

        [JsonProperty("_fpb2")]
        public FingerTypes Finger;

        [JsonProperty("_fpb3")]
        public DateTime DateCreated;

        public FingerPrintBase()
        {
        }

        [JsonProperty("_fpb4")]
        public byte[] TemplateByte
        {
            get
            {
                if (Template != null)
                {
                    // The buffer is sized from Template.Size before Serialize fills it.
                    byte[] array = new byte[Template.Size];
                    Template.Serialize(ref array);
                    return array;
                }

                return null;
            }
            // A null value or an empty array clears the template.
            set
            {
                if (value != null && value.Length != 0)
                {
                    Template = new Template();
                    Template.DeSerialize(value);
                }
                else
                {
                    Template = null;
                }
            }
        }

        [JsonProperty("_fpb5")]
        public bool IsLeft
        {
            get
            {
                FingerTypes finger = Finger;
                // The unsigned subtraction maps values 6 through 10 to 0 through 4 and wraps every
                // other value to a large number. As a result, IsLeft is true only for finger
                // values 6 to 10; for example, 5 gives uint.MaxValue and returns false.
                if ((uint)(finger - 6) <= 4u)
                {
                    return true;
                }

                return false;
            }
        }
    }
}
