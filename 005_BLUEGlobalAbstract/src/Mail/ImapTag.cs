using System.Threading;

namespace BLUE.Global.Abstract.Mail
{
    /// <summary>
    /// Gives the IMAP command tags of one session: "xm001 ", "xm002 ", ... Each tag ends with the
    /// space that separates it from the command, so "tag + OK" is the tagged completion line.
    /// </summary>
    public class ImapTag
    {
        private int _counter;

        public string GetNext()
        {
            return "xm" + Interlocked.Increment(ref _counter).ToString("000") + " ";
        }
    }
}
