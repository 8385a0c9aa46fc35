namespace BLUE.Global.Abstract.Mail
{
    /// <summary>
    /// A mailbox on the IMAP server with the UIDNEXT and UIDVALIDITY that SELECT reported.
    /// </summary>
    public class Folder
    {
        public string Name;
        public int UidNext;
        public int UidValidity;

        public Folder(string iName, int iUidNext, int iUidValidity)
        {
            Name = iName;
            UidNext = iUidNext;
            UidValidity = iUidValidity;
        }
    }
}
