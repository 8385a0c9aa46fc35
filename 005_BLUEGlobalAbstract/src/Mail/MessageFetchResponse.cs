using System.Collections.Generic;

namespace BLUE.Global.Abstract.Mail
{
    /// <summary>
    /// One page of messages fetched from a folder, with the folder's counts. StartIndex and
    /// EndIndex are 1-based offsets from the newest message.
    /// </summary>
    public class MessageFetchResponse
    {
        public List<MailMessage> EmailMessages = new List<MailMessage>();
        public int StartIndex;
        public int EndIndex;
        public int NumTotalMessages;
        public int NumUnseen;
        public int UidNext = -1;
    }
}
