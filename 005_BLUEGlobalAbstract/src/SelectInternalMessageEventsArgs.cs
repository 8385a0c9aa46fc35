/*
 * Carries the sender details of an internal message through an event: the id, organisation id,
 * full name, image file name and active flag. All of these are set in the constructor and are also
 * exposed to JSON under short keys.
 */
using Newtonsoft.Json;
using System;

namespace BLUE.Global.Abstract
{
    public class SelectInternalMessageEventsArgs : EventArgs
    {
        [JsonProperty("_simea1")]
        public int SenderId { get; set; }
        [JsonProperty("_simea2")]
        public int SenderOrgId { get; set; }
        [JsonProperty("_simea3")]
        public string SenderFullName { get; set; }
        [JsonProperty("_simea4")]
        public string SenderImageFileName { get; set; }
        [JsonProperty("_simea5")]
        public bool SenderIsActive { get; set; }

        public SelectInternalMessageEventsArgs(int iSenderId, int iSenderOrgId, string iSenderFullName, string iSenderImageFileName, bool blnIsSenderActive)
        {
            SenderId = iSenderId;
            SenderOrgId = iSenderOrgId;
            SenderFullName = iSenderFullName;
            SenderImageFileName = iSenderImageFileName;
            SenderIsActive = blnIsSenderActive;
        }
    }
}
