/*
 * Holds a sixteen-character serial number as four four-character parts. It accepts plain or
 * encrypted input, and ToString returns the encrypted form.
 */
using Newtonsoft.Json;

namespace BLUE.Global.Abstract
{
    public class SerialNumber
    {
        string[] _parts = new string[4];
        [JsonProperty("_sn1")]
        public string SerialNumberString
        {
            get { return string.Concat(_parts); }
            set
            {
                // Any value of 16 or more characters keeps only its first 16. A shorter value
                // resets the parts to null, so the string reads back empty and SerialPart returns
                // null.
                if (value.Length > 15)
                {
                    _parts[0] = value.Substring(0, 4);
                    _parts[1] = value.Substring(4, 4);
                    _parts[2] = value.Substring(8, 4);
                    _parts[3] = value.Substring(12, 4);
                }
                else
                    _parts = new string[4];
            }
        }

        public string SerialPart(int iPartIndx)
        {
            return _parts[iPartIndx];
        }

        public SerialNumber()
        {
            this.SerialNumberString = "";
        }

        public SerialNumber(string iValue, bool iRamzed)
        {
            // With iRamzed set, only values longer than ten characters are decrypted; shorter ones
            // are taken as plain text. This reverses ToString, so new SerialNumber(sn.ToString(),
            // true) restores sn.
            if (iRamzed && iValue.Length > 10)
                this.SerialNumberString = Transform.Decrypt(iValue, Ramz.dnaRamz, Ramz.rnaRamz);
            else
                this.SerialNumberString = iValue;
        }

        public override string ToString()
        {
            return Transform.Encrypt(this.SerialNumberString, Ramz.dnaRamz, Ramz.rnaRamz);
        }
    }
}
