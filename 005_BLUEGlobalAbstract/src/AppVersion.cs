/*
 * Holds a four-part dotted version number, converts it to and from a "a.b.c.d" string and a small
 * XML element, and compares versions. Comparison goes part by part, with PartA the most
 * significant. The Major methods look only at PartA and PartB. ToInt and MajorInt pack the parts
 * into one Int64 so versions can be compared or stored as numbers.
 */
using Newtonsoft.Json;
using System;
using System.Xml;

namespace BLUE.Global.Abstract
{
    public class AppVersion
    {
        [JsonProperty("_av1")]
        public int PartA;
        [JsonProperty("_av2")]
        public int PartB;
        [JsonProperty("_av3")]
        public int PartC;
        [JsonProperty("_av4")]
        public int PartD;

        /// <summary>
        /// Strictly greater, part by part: equal versions return false. For example,
        /// 2022.2019.13.276 against 2022.2019.14.0 stops at PartC (13 &lt; 14) and returns false.
        /// </summary>
        public static bool IsAGreaterThanB(AppVersion iAppVerA, AppVersion iAppVerB)
        {
            if (iAppVerA.PartA > iAppVerB.PartA)
                return true;
            if (iAppVerA.PartA == iAppVerB.PartA && iAppVerA.PartB > iAppVerB.PartB)
                return true;
            if (iAppVerA.PartA == iAppVerB.PartA && iAppVerA.PartB == iAppVerB.PartB && iAppVerA.PartC > iAppVerB.PartC)
                return true;
            if (iAppVerA.PartA == iAppVerB.PartA && iAppVerA.PartB == iAppVerB.PartB && iAppVerA.PartC == iAppVerB.PartC && iAppVerA.PartD > iAppVerB.PartD)
                return true;

            return false;
        }

        /// <summary>
        /// Mirror of IsAGreaterThanB with nested checks; equal versions also return false here, so
        /// A equals B exactly when both methods return false.
        /// </summary>
        public static bool IsALessThanB(AppVersion iAppVerA, AppVersion iAppVerB)
        {
            if (iAppVerA.PartA < iAppVerB.PartA)
                return true;
            if (iAppVerA.PartA == iAppVerB.PartA)
            {
                if (iAppVerA.PartB < iAppVerB.PartB)
                    return true;
                if (iAppVerA.PartB == iAppVerB.PartB)
                {
                    if (iAppVerA.PartC < iAppVerB.PartC)
                        return true;
                    if (iAppVerA.PartC == iAppVerB.PartC)
                    {
                        if (iAppVerA.PartD < iAppVerB.PartD)
                            return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Ignores PartC and PartD, so 2022.2019.13.276 against 2022.2019.99.0 returns false, while
        /// against 2022.2020.0.0 it returns true.
        /// </summary>
        public static bool IsAMajorLessThanB(AppVersion iAppVerA, AppVersion iAppVerB)
        {
            if (iAppVerA.PartA < iAppVerB.PartA)
                return true;
            if (iAppVerA.PartA == iAppVerB.PartA && iAppVerA.PartB < iAppVerB.PartB)
                return true;

            return false;
        }

        public static bool IsAMajorGreaterThanB(AppVersion iAppVerA, AppVersion iAppVerB)
        {
            if (iAppVerA.PartA > iAppVerB.PartA)
                return true;
            if (iAppVerA.PartA == iAppVerB.PartA && iAppVerA.PartB > iAppVerB.PartB)
                return true;
            return false;
        }

        public AppVersion()
        {

        }

        public AppVersion(string iString)
        {
            Version = iString;
        }

        public AppVersion(XmlNode iNode)
        {
            this.parseXMLNode(iNode);
        }

        /// <summary>
        /// Reads the "o" attribute that ToXmlString writes, so the two round-trip.
        /// </summary>
        public void parseXMLNode(XmlNode iNode)
        {
            Version = iNode.Attributes["o"].Value;
        }

        /// <summary>
        /// Each part takes the four decimal places below the part before it, so the integers
        /// order as the versions do while B, C and D stay under 10000.
        /// </summary>
        public Int64 ToInt()
        {
            // Worked example: 2022.2019.13.276 becomes ((2022*10000+2019)*10000+13)*10000+276 =
            // 2022201900130276. The 10000L literal makes the arithmetic 64-bit, so it cannot
            // overflow at 32 bits.
            return ((PartA * 10000L + PartB) * 10000L + PartC) * 10000L + PartD;
        }

        public Int64 MajorInt()
        {
            // Uses the same packing for the first two parts only: 2022.2019 gives 20222019.
            return PartA * 10000L + PartB;
        }

        /// <summary>
        /// The setter ignores an empty string and leaves the parts unchanged. Otherwise it expects
        /// at least four dot-separated parts. A part that fails to parse becomes 0, and parts
        /// beyond the fourth are ignored.
        /// </summary>
        [JsonProperty("_av5")]
        public string Version
        {
            get
            {
                return PartA.ToString() + "." + PartB.ToString() + "." + PartC.ToString() + "." + PartD.ToString();
            }

            set
            {
                if (value.Length > 0)
                {
                    string[] v = value.Split(new char[] { '.' });
                    Int32.TryParse(v[0], out PartA);
                    Int32.TryParse(v[1], out PartB);
                    Int32.TryParse(v[2], out PartC);
                    Int32.TryParse(v[3], out PartD);
                }
            }
        }

        /// <summary>
        /// For example, it produces "&lt;v o='2022.2019.13.276' /&gt;".
        /// </summary>
        public string ToXmlString()
        {
            return "<v o='" + Version + "' />";
        }

    }
    
}
