/*
 * Holds the module rights granted to a terminal and carries them as one encrypted string. The
 * string constructor decrypts with Transform.Decrypt and the two Ramz keys, then reads 18
 * comma-separated values by position: editions as integers, flags as 1 or 0. ToString builds the
 * same list in the same order and encrypts it with the same keys, and ToStringDNU returns that
 * list unencrypted.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;


using System.Diagnostics;
using Newtonsoft.Json;

namespace BLUE.Global.Abstract
{
    public class TerminalModRight
    {
        [JsonProperty("_tmr1")]
        public ModuleEdition Chairside;
        [JsonProperty("_tmr2")]
        public bool WebLink;
        [JsonProperty("_tmr3")]
        public bool ImagePRO;
        [JsonProperty("_tmr4")]
        public bool FormPRO;
        [JsonProperty("_tmr5")]
        public ModuleEdition DocumentPRO;
        [JsonProperty("_tmr6")]
        public bool NotePRO;
        [JsonProperty("_tmr7")]
        public bool ProcedurePRO;
        [JsonProperty("_tmr8")]
        public ScheduleModuleEdition SchedulePRO;
        [JsonProperty("_tmr9")]
        public bool BroadcastPRO;
        [JsonProperty("_tmr10")]
        public bool ChartPRO;
        [JsonProperty("_tmr11")]
        public bool EduLink;
        [JsonProperty("_tmr12")]
        public bool PunchClock;
        [JsonProperty("_tmr13")]
        public bool Referral;
        [JsonProperty("_tmr14")]
        public TreatmentModuleEdition TreatmentPRO;
        [JsonProperty("_tmr15")]
        public MessagingModuleEdition MessagePRO;
        [JsonProperty("_tmr16")]
        public bool Connect;
        [JsonProperty("_tmr17")]
        public ePF ePF;
        [JsonProperty("_tmr18")]
        public bool CPTV;
        [JsonProperty("_tmr19")]
        public bool eConsult;
        public TerminalModRight()
        { 

        }

        /// <summary>
        /// An empty string leaves every flag off and every edition at enum value 0. Decryption runs
        /// outside the try block, so its failure reaches the caller. A short list or a non-numeric
        /// edition is logged, and fields parsed before it stay set.
        /// </summary>
        public TerminalModRight(string iRights)
        {
            if (iRights.Length == 0)
                return;

            iRights = Transform.Decrypt(iRights, Ramz.dnaRamz, Ramz.rnaRamz);

            string[] lParts = iRights.Split(',');

            try
            {
                // Example: a list starting 2,1,0 gives Chairside edition value 2, WebLink on and
                // ImagePRO off.
                Chairside = (ModuleEdition)int.Parse(lParts[0]); 
                // Any value other than "1" reads as false, so "0", "" and "true" all turn the flag
                // off.
                WebLink = (lParts[1] == "1");
                ImagePRO = (lParts[2] == "1");
                FormPRO = (lParts[3] == "1");
                DocumentPRO = (ModuleEdition)int.Parse(lParts[4]);
                NotePRO = (lParts[5] == "1");
                ProcedurePRO = (lParts[6] == "1");
                SchedulePRO = (ScheduleModuleEdition)int.Parse(lParts[7]);
                BroadcastPRO = (lParts[8] == "1");
                ChartPRO = (lParts[9] == "1");
                EduLink = (lParts[10] == "1");
                PunchClock = (lParts[11] == "1");
                Referral = (lParts[12] == "1");
                TreatmentPRO = (TreatmentModuleEdition)int.Parse(lParts[13]);
                MessagePRO = (MessagingModuleEdition)int.Parse(lParts[14]);
                Connect = (lParts[15] == "1");
                ePF = (ePF)int.Parse(lParts[16]);
                CPTV = (lParts[17] == "1");

            }
            catch (Exception lEx)
            {
                Logger.Write("TerminalModRight.Parse", "BLUE", lEx, EventLogEntryType.Error);
            }

        }

        /// <summary>
        /// Position i in this list matches lParts[i] in the constructor; reordering either side
        /// shifts every later right.
        /// </summary>
        public override string ToString()
        {
            return Transform.Encrypt(((int)Chairside).ToString() + "," + (WebLink ? "1," : "0,") + (ImagePRO ? "1," : "0,") + (FormPRO ? "1," : "0,") + ((int)DocumentPRO).ToString()
                + "," + (NotePRO ? "1," : "0,") + (ProcedurePRO ? "1," : "0,") + ((int)SchedulePRO).ToString() + "," + (BroadcastPRO ? "1," : "0,") + (ChartPRO ? "1," : "0,") + (EduLink ? "1," : "0,")
                + (PunchClock ? "1," : "0,") + (Referral ? "1," : "0,") + ((int)TreatmentPRO).ToString() + "," + ((int)MessagePRO).ToString() + "," + (Connect ? "1," : "0,") + ((int)ePF).ToString() 
                + "," + (CPTV ? "1" : "0"), Ramz.dnaRamz, Ramz.rnaRamz);
        }

        /// <summary>
        /// The same list that ToString encrypts, returned as plain text.
        /// </summary>
        public string ToStringDNU()
        {
            return ((int)Chairside).ToString() + "," + (WebLink ? "1," : "0,") + (ImagePRO ? "1," : "0,") + (FormPRO ? "1," : "0,") + ((int)DocumentPRO).ToString()
                + "," + (NotePRO ? "1," : "0,") + (ProcedurePRO ? "1," : "0,") + ((int)SchedulePRO).ToString() + "," + (BroadcastPRO ? "1," : "0,") + (ChartPRO ? "1," : "0,") + (EduLink ? "1," : "0,")
                + (PunchClock ? "1," : "0,") + (Referral ? "1," : "0,") + ((int)TreatmentPRO).ToString() + "," + ((int)MessagePRO).ToString() + "," + (Connect ? "1," : "0,") + ((int)ePF).ToString() 
                + "," + (CPTV ? "1" : "0");
        }
    }
}
