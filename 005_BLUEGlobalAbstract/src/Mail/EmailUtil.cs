/*
 * Talks IMAP to one configured mail account over a single socket and stream, and also offers
 * static probes for IMAP and SMTP settings plus helpers that parse headers, addresses and MIME
 * bodies. Folder and message operations take _commandLock and call CheckConnection to connect, log
 * in or reconnect as needed. Each then sends a command prefixed with a fresh tag from _tag and
 * reads lines until one carries that tag. Fetched messages flow from ProcessFetch through
 * ParseHeader, ParseMime and SetBody into MailMessage objects. The command methods mostly report
 * failure by returning an Exception, alone or in a Tuple, instead of throwing, and often log it
 * through Logger.Write.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Net.Mime;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace BLUE.Global.Abstract.Mail
{
    /// <summary>
    /// Holds one IMAP session for the account given to the constructor. Public command methods that
    /// send on _stream take _commandLock first. ProcessFetch reads _stream without locking, so its
    /// caller must already hold the lock.
    /// </summary>
    public class EmailUtil
    {
        #region Enums

        #region Nested type: Status
        /// <summary>
        /// Connection progress. Connect moves Disconnected to Connected once the greeting starts
        /// with OK. Login moves Connected to LoggedIn on a tagged OK. CheckConnection falls back to
        /// Disconnected when a NOOP is not answered with OK.
        /// </summary>
        public enum Status
        {
            Disconnected,
            Connected,
            LoggedIn
        }

        #endregion

        #endregion

        /// <summary>
        /// Code page used for the default value of Encoding, and by Decode for iso-8859-1 and
        /// windows-1252 encoded words.
        /// </summary>
        private const int DefaultEncodingPage = 1252; //windows-1252

        /// <summary>
        /// Serializes whole command and response exchanges. Replies are read line by line from the
        /// one shared _stream, so two threads interleaving commands would consume each other's
        /// responses.
        /// </summary>
        private readonly object _commandLock;
        /// <summary>
        /// Text encoding for lines read from the server and for message parts. Commands themselves
        /// are written with Encoding.Default in SendCommand. The field is serialized under the
        /// short JSON name shown.
        /// </summary>
        [JsonProperty("_eu1")]
        public Encoding Encoding = Encoding.GetEncoding(DefaultEncodingPage);
        private Status _status = Status.Disconnected;
        /// <summary>
        /// Account settings. Never null after construction, because the constructor replaces a null
        /// argument with a new EmailAccountSetting.
        /// </summary>
        private EmailAccountSetting _details;
        /// <summary>
        /// The stream every command and read goes through: an SslStream over the socket or a plain
        /// NetworkStream, replaced on each Connect.
        /// </summary>
        private Stream _stream;
        private Socket _socket;
        /// <summary>
        /// Source of command tags. Each command takes a new one from GetNext, and its completion is
        /// found by looking for that tag text in reply lines.
        /// </summary>
        private readonly ImapTag _tag;
        /// <summary>
        /// Filled by Login only when the server sends a CAPABILITY line before the tagged LOGIN
        /// reply.
        /// </summary>
        private string[] _capability;
        /// <summary>
        /// Name last passed to a folder method. Starts as "none", and GetMessages reuses it in its
        /// STATUS commands.
        /// </summary>
        private string _selectedMailbox;

        /// <summary>
        /// Constructor for the EmailUtil class.
        /// </summary>
        public EmailUtil(EmailAccountSetting iAccount)
        {
            _details = iAccount ?? new EmailAccountSetting();
            _commandLock = new object();
            _selectedMailbox = "none";
            _tag = new ImapTag();
        }

        /// <summary>
        /// Finalizer that releases the stream and socket if the object is collected while they are
        /// still open. No LOGOUT is sent.
        /// </summary>
        ~EmailUtil()
        {
            if (_stream != null)
            {
                Utilities.TryDispose(ref _stream);
            }
            if (_socket != null)
            {
                Utilities.TryDispose(ref _socket);
            }
        }

        /// <summary>
        /// Accepts the server certificate only when the handshake reported no policy errors, so a
        /// name mismatch or an untrusted chain makes AuthenticateAsClient throw.
        /// </summary>
        private static bool CertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        /// <summary>
        /// Probes IMAP settings without touching any instance state. It connects, optionally
        /// negotiates TLS and expects a greeting starting with "* OK". It then sends LOGIN under a
        /// fixed tag and treats either a CAPABILITY line or the tagged OK as success. Connect, TLS
        /// and read failures return false.
        /// </summary>
        public static bool TryConnectionDetails(EmailAccountSetting iAccount)
        {
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                IAsyncResult result = socket.BeginConnect(iAccount.InServer, iAccount.InPort, null, null);
                // Waits at most one second for the connect. Success is judged afterwards by
                // socket.Connected, not by the wait's return value.
                result.AsyncWaitHandle.WaitOne(1000, true);

                if (!socket.Connected)
                {
                    socket.Close();
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }

            Stream stream;
            if (iAccount.InSsl)
            {
                try
                {
                    // The NetworkStream is given ownership of the socket (second argument true),
                    // so disposing the stream also closes the socket.
                    stream = new SslStream(new NetworkStream(socket, true), false, CertificateValidationCallback);
                    (stream as SslStream).AuthenticateAsClient(iAccount.InServer);
                }
                catch (Exception)
                {
                    return false;
                }
            }
            else
            {
                stream = new NetworkStream(socket);
            }

            int maxLength = 0;
            string response;
            try
            {
                // Reads the server greeting, passing ReadLine a zero length budget and a timeout
                // argument of 1000.
                response = Utilities.ReadLine(stream, ref maxLength, Encoding.Default, null, 1000);
            }
            catch (Exception)
            {
                Utilities.TryDispose(ref stream);
                return false;                
            }
            if (!response.StartsWith("* OK"))
            {
                Utilities.TryDispose(ref stream);
                return false;
            }

            // A fixed tag is enough because this probe connection carries only one command.
            string tag = "xm001 ";

            string command = tag + "LOGIN " + Utilities.QuoteString(iAccount.InUsername) + " " + Utilities.QuoteString(iAccount.InPassword);
            byte[] data = Encoding.Default.GetBytes(command + "\r\n");
            stream.Write(data, 0, data.Length);
            try
            {
                response = Utilities.ReadLine(stream, ref maxLength, Encoding.Default, null, 2000);
            }
            catch (Exception)
            {
                Utilities.TryDispose(ref stream);
                return false;
            }
            if (string.IsNullOrEmpty(response))
            {
                Utilities.TryDispose(ref stream);
                return false;
            }
            // Some servers send an untagged CAPABILITY line before the tagged OK. Seeing that as
            // the first line is already taken as a successful login.
            if (response.StartsWith("* CAPABILITY") || response.StartsWith(tag + "OK"))
            {
                Utilities.TryDispose(ref stream);
                return true;
            }
            Utilities.TryDispose(ref stream);
            return false;
        }


        /// <summary>
        /// Writes the text as ASCII straight to the socket, bypassing any stream.
        /// </summary>
        private static void SendSocketData(Socket socket, string data)
        {
            byte[] dataArray = Encoding.ASCII.GetBytes(data);
            socket.Send(dataArray, 0, dataArray.Length, SocketFlags.None);
        }

        /// <summary>
        /// Probes outgoing settings. It resolves OutServer and connects to the first address DNS
        /// returns. It then expects a "220 " greeting, sends EHLO with the local host name and
        /// requires a reply line starting with "250". Any exception yields false, and no
        /// authentication or TLS is attempted.
        /// </summary>
        public static bool TrySmtpConnectionDetails(EmailAccountSetting iDetails)
        {
            try
            {
                // Only AddressList[0] is tried. The socket's address family follows that address,
                // so an IPv6-first lookup result gives an IPv6 socket.
                IPEndPoint endPoint = new IPEndPoint(Dns.GetHostEntry(iDetails.OutServer).AddressList[0], iDetails.OutPort);
                using (Socket smtpSocket = new Socket(endPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp))
                {
                    IAsyncResult result = smtpSocket.BeginConnect(endPoint.Address, iDetails.OutPort, null, null);
                    result.AsyncWaitHandle.WaitOne(1000, true);

                    Stream str = new NetworkStream(smtpSocket);
                    int maxLength = 0;
                    string response = Utilities.ReadLine(str, ref maxLength, Encoding.Default, null, 2000);
                    if (!response.StartsWith("220 "))
                    {
                        return false;
                    }
                    string visibleString = string.Format("EHLO {0}\r\n", Dns.GetHostName());
                    byte[] commandBytes = Encoding.Default.GetBytes(visibleString + "\r\n");
                    str.Write(commandBytes, 0, commandBytes.Length);

                    // Only the first reply line is read. A multi-line EHLO reply still passes,
                    // because its first line begins "250-".
                    response = Utilities.ReadLine(str, ref maxLength, Encoding.Default, null, 2000);

                    if (!response.StartsWith("250"))
                    {
                        return false;
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
            
        }

        /// <summary>
        /// Polls socket.Available every 100 ms. After eleven sleeps (about 1.1 s) with nothing to
        /// read, it returns false. Otherwise it reads what is available and compares the first
        /// three characters as a number; for example, "250 OK" checked against 250 gives true.
        /// </summary>
        private static bool CheckResponse(Socket socket, int expectedCode)
        {
            int maxRetryCount = 10;
            int currentRetryCount = 0;
            while (socket.Available == 0)
            {
                if (currentRetryCount > maxRetryCount)
                {
                    return false;
                }
                Thread.Sleep(100);
                currentRetryCount++;
            }
            Byte[] receivedData = new Byte[1024];
            socket.Receive(receivedData, 0, socket.Available, SocketFlags.None);
            // Convert.ToInt32 throws when the reply does not begin with three digits.
            int responseCode = Convert.ToInt32(Encoding.ASCII.GetString(receivedData).Substring(0, 3));
            if (responseCode == expectedCode)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Brings the session to LoggedIn and proves it is alive. It connects if disconnected, logs
        /// in if only connected, then sends NOOP. If NOOP's tagged OK does not arrive, including
        /// when sending or reading threw, it disposes socket and stream and runs Connect and Login
        /// again. Returns the exception from the last Connect or Login it ran, or null if none ran
        /// or the last one succeeded.
        /// </summary>
        public Exception CheckConnection()
        {
            Exception ex = null;

            if (_status == Status.Disconnected)
            {
                ex = Connect();
            }

            if (_status == Status.Connected)
            {
                ex = Login();
            }

            // The NOOP is sent even right after a failed Connect or Login. The missing OK then
            // triggers one more reconnect attempt.
            string tag = _tag.GetNext();
            string command = tag + "NOOP";

            string response = "";

            try
            {
                SendCommand(command);
                response = ReadToEnd(tag);
            }
            catch (Exception)
            {

            }
            if (!response.Contains(tag + "OK"))
            {
                // Resetting the status makes the following Connect start from scratch. Both old
                // resources are disposed before new ones replace them.
                _status = Status.Disconnected;

                if (_socket != null)
                {
                    Utilities.TryDispose(ref _socket);
                }

                if (_stream != null)
                {
                    Utilities.TryDispose(ref _stream);
                }

                ex = Connect();
                if (_status == Status.Connected)
                {
                    ex = Login();
                }
            }

            return ex;
        }

        /// <summary>
        /// Opens a blocking IPv4 socket to InServer:InPort, wraps it in TLS when InSsl is set, and
        /// reads one greeting line. The status becomes Connected only if CheckConnectResponse
        /// accepts that line. Socket errors and a rejecting greeting both come back as an
        /// exception.
        /// </summary>
        private Exception Connect()
        {
            Exception ex = null;
            _socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp) { Blocking = true };
            try
            {
                _socket.Connect(_details.InServer, _details.InPort);
                if (_details.InSsl)
                {
                    // As in TryConnectionDetails, the NetworkStream owns the socket, so disposing
                    // _stream closes it.
                    _stream = new SslStream(new NetworkStream(_socket, true), false, CertificateValidationCallback);
                    (_stream as SslStream).AuthenticateAsClient(_details.InServer);
                }
                else
                {
                    _stream = new NetworkStream(_socket);
                }
            }
            catch (Exception e)
            {
                ex = e;
                Logger.Write("EmailUtil.Connect", "BLUE", e, EventLogEntryType.Error, _details.ToString());
                // The Data entry keyed "Text" holds a readable explanation alongside the raw
                // exception.
                ex.Data.Add("Text", "Error connecting to email server, please check imap server and port settings.");
                return ex;
            }

            string response = GetResponse();
            if (CheckConnectResponse(response))
            {
                _status = Status.Connected;
            }
            else
            {
                ex = new Exception(response);
                Logger.Write("EmailUtil.Connect", "BLUE", ex, EventLogEntryType.Error, _details.ToString());
                ex.Data.Add("Text", "Error connecting to email server, please check imap server and port settings.");
            }

            return ex;
        }

        /// <summary>
        /// Sends LOGIN under a fresh tag, with username and password quoted by
        /// Utilities.QuoteString. Any failure, including a tagged reply other than OK, is logged,
        /// given a readable Data entry and returned. Success sets LoggedIn and returns null.
        /// </summary>
        private Exception Login()
        {
            Exception ex = null;

            string tag = _tag.GetNext();
            string command = tag + "LOGIN " + Utilities.QuoteString(_details.InUsername) + " " + Utilities.QuoteString(_details.InPassword);

            try
            {
                string response = SendCommandGetResponse(command);
                if (response.StartsWith("* CAPABILITY "))
                {
                    // Skips the 13-character "* CAPABILITY " prefix and splits on spaces; for
                    // example, "* CAPABILITY IMAP4rev1 IDLE" yields IMAP4rev1 and IDLE. The tagged
                    // reply is then on the next line.
                    _capability = response.Substring(13, response.Length - 13).Trim().Split(' ');
                    response = GetResponse();
                }

                if (!response.StartsWith(tag + "OK"))
                {
                    throw new Exception(response);
                }
            }
            catch (Exception e)
            {
                Logger.Write("EmailUtil.Login", "BLUE", e, EventLogEntryType.Error, _details.ToString());
                e.Data.Add("Text", "Email server rejected login details.  Please check email address and password");
                return e;
            }
            _status = Status.LoggedIn;
            return ex;
        }

        /// <summary>
        /// Reads one line with a fresh zero budget. The ref overload below lets ProcessFetch pass
        /// the literal size from FETCH, so ReadLine can count it down.
        /// </summary>
        private string GetResponse()
        {
            int iMaxLength = 0;
            return GetResponse(ref iMaxLength);
        }

        private string GetResponse(ref int iMaxLength)
        {
            return Utilities.ReadLine(_stream, ref iMaxLength, Encoding);
        }

        /// <summary>
        /// Looks at the text after the first '*', trimmed and upper-cased. With no '*', IndexOf
        /// gives -1 and the whole string is used. For example, "* OK ready" becomes "OK READY" and
        /// passes. A null response fails.
        /// </summary>
        private bool CheckConnectResponse(string iResponseToCheck)
        {
            return iResponseToCheck != null && iResponseToCheck.Substring(iResponseToCheck.IndexOf("*") + 1).Trim().ToUpper().StartsWith("OK");
        }

        private string SendCommandGetResponse(string iCommand)
        {
            SendCommand(iCommand);
            return GetResponse();
        }

        /// <summary>
        /// Reads lines, each kept with a CRLF, until one contains iTag anywhere, and includes that
        /// line. A tagged NO or BAD also ends the loop, so callers that care test for tag + "OK"
        /// themselves.
        /// </summary>
        private string ReadToEnd(string iTag)
        {
            StringBuilder ret = new StringBuilder();
            int iMaxLength;
            string line;
            do
            {
                iMaxLength = 0;
                line = Utilities.ReadLine(_stream, ref iMaxLength, Encoding);
                ret.Append(line).Append("\r\n");
            } while (!line.Contains(iTag));

            return ret.ToString();
        }

        /// <summary>
        /// Appends CRLF and writes with Encoding.Default, not the Encoding field. Non-ASCII text in
        /// commands therefore follows the platform default code page.
        /// </summary>
        private void SendCommand(string command)
        {
            byte[] data = Encoding.Default.GetBytes(command + "\r\n");
            _stream.Write(data, 0, data.Length);
        }

        /// <summary>
        /// Selects iFolderName and reads UIDNEXT and UIDVALIDITY from the bracketed response codes.
        /// It returns the pair as (uidNext, uidValidity), the reverse order of CheckMailboxStatus.
        /// Both stay -1 when the reply does not start with '*'. If a code is absent, Substring
        /// returns an empty string, Convert.ToInt32 throws, and the error is only logged.
        /// </summary>
        public Tuple<int, int> SelectFolder(string iFolderName)
        {
            Int32 uidValidity = -1;
            Int32 uidNext = -1;
            lock (_commandLock)
            {
                CheckConnection();
                _selectedMailbox = iFolderName;
                string tag = _tag.GetNext();
                string command = tag + "SELECT \"" + iFolderName + "\"";
                try
                {
                    SendCommand(command);
                    string response = ReadToEnd(tag);
                    if (response.StartsWith("*"))
                    {
                        // For example, "* OK [UIDNEXT 4392] Predicted next UID" gives 4392, the
                        // text between "UIDNEXT " and the next "]".
                        uidNext = Convert.ToInt32(Substring(response, "UIDNEXT ", "]"));
                        uidValidity = Convert.ToInt32(Substring(response, "UIDVALIDITY ", "]"));
                    }
                }
                catch (Exception e)
                {
                    Logger.Write("EmailUtil.CheckMailboxStatus", "BLUE", e, EventLogEntryType.Error, _details.ToString());
                }
            }

            return new Tuple<int, int>(uidNext, uidValidity);
        }

        /// <summary>
        /// Lists UIDs from iUidNext upward. For a sent folder it excludes messages that carry the
        /// X-TELNONOR header.
        /// </summary>
        public List<int> GetUidsForUidNext(int iUidNext, bool iIsSentFolder = false)
        {
            List<int> uids = new List<int>();
            lock (_commandLock)
            {
                CheckConnection();

                string tag = _tag.GetNext();
                // A UID range n:* always includes the highest UID in the mailbox, even when that
                // UID is below n. With no new mail, the server therefore answers with that single
                // older UID, and the check after the lock discards it. The sent-folder variant
                // adds a header-absence criterion.
                string command = tag + "UID SEARCH UID " + iUidNext + ":*";
                command = iIsSentFolder ? command + " NOT HEADER X-TELNONOR" : command;

                string response = SendCommandGetResponse(command).Trim();
                // An empty result, once trimmed, is "* SEARCH" with no trailing space. The prefix
                // test then fails and an empty list is returned.
                if (response.StartsWith("* SEARCH "))
                {
                    response = response.Substring(9);
                    uids = new List<int>(response.Split(' ').Select(int.Parse));
                    ReadToEnd(tag);
                }
            }

            if (uids.Count == 1 && uids[0] < iUidNext)
            {
                // there should never be a response from IMAP that is less than the requested uid
                return new List<int>();
            }
            return uids;
        }

        /// <summary>
        /// Asks STATUS for UIDNEXT and UNSEEN without selecting the folder, and returns (unseen,
        /// uidNext). Parsing relies on the server echoing the items in the requested order. From "*
        /// STATUS "INBOX" (UIDNEXT 44 UNSEEN 3)" it takes 44 up to the next space and 3 up to ')'.
        /// A value that fails to parse keeps its start value: -1 for unseen, 0 for uidNext.
        /// </summary>
        public Tuple<int, int> CheckMailboxStatus(string iFolderName)
        {
            int unseen = -1;
            int uidNext = 0;
            lock (_commandLock)
            {
                CheckConnection();
                _selectedMailbox = iFolderName;
                string tag = _tag.GetNext();
                string command = tag + "STATUS \"" + iFolderName + "\" (UIDNEXT UNSEEN)";

                try
                {
                    string response = SendCommandGetResponse(command);
                    if (response.StartsWith("* STATUS"))
                    {
                        uidNext = Convert.ToInt32(Substring(response, "UIDNEXT ", " "));
                        unseen = Convert.ToInt32(Substring(response, "UNSEEN ", ")"));
                    }
                }
                catch (Exception e)
                {
                    Logger.Write("EmailUtil.CheckMailboxStatus", "BLUE", e, EventLogEntryType.Error, _details.ToString());
                }
            }
            return new Tuple<int, int>(unseen, uidNext);
        }

        public Tuple<List<MailMessage>, Exception> GetNewMessages(Folder iFolder)
        {
            Exception ex = null;

            return new Tuple<List<MailMessage>, Exception>(new List<MailMessage>(), ex);
        }


        /// <summary>
        /// Fetches the given UIDs with one UID FETCH in whatever mailbox is currently selected on
        /// the connection. No SELECT is sent here; _selectedMailbox is only recorded. Returns a
        /// null list when nothing was parsed. If connecting failed, it returns a null list together
        /// with the exception from CheckConnection.
        /// </summary>
        public Tuple<List<MailMessage>, Exception> GetMessagesByUids(string iFolderName, List<int> iUids, bool iHeadersOnly = false)
        {
            Exception ex;
            List<MailMessage> mailMessages = null;
            lock (_commandLock)
            {
                ex = CheckConnection();

                if (ex != null) return new Tuple<List<MailMessage>, Exception>(null, ex);

                _selectedMailbox = iFolderName;

                try
                {
                    string tag = _tag.GetNext();
                    // UIDs are joined with commas; for example, 5, 9 and 12 become "5,9,12".
                    string sequenceSet = string.Join(",", iUids.Select(n => n.ToString()).ToArray());
                    // BODY.PEEK keeps the server from setting \Seen. Concatenating null leaves
                    // "BODY.PEEK[]", the whole message; with iHeadersOnly the item becomes
                    // "BODY.PEEK[HEADER]".
                    string command = tag + "UID FETCH " + sequenceSet + " (FLAGS UID BODY.PEEK[" + (iHeadersOnly ? "HEADER" : null) + "])";
                    SendCommand(command);
                    List<MailMessage> messages = ProcessFetch(tag, iHeadersOnly);
                    if (messages != null && messages.Count > 0)
                    {
                        mailMessages = messages;
                    }
                }
                catch (Exception e)
                {
                    ex = e;
                    ex.Data.Add("Text", "Error retrieving message");
                    Logger.Write("EmailUtil.GetMessageByUid", "BLUE", e, EventLogEntryType.Error, _details.ToString());
                }
            }
            return new Tuple<List<MailMessage>, Exception>(mailMessages, ex);
        }

        /// <summary>
        /// Pages through a folder newest first. After SELECT it asks STATUS for message and unseen
        /// counts. Without a search string it fetches a range of sequence numbers counted back from
        /// the newest message. With one, it runs UID SEARCH and fetches a page of matching UIDs
        /// taken from the end of the result. Position is 1-based from the newest: iStartIndex 1
        /// means the latest message.
        /// </summary>
        public Tuple<MessageFetchResponse, Exception> GetMessages(string iFolderName, int iStartIndex, int iNumMessages, bool iHeadersOnly, string iSearchString)
        {
            string searchString = iSearchString;
            Exception ex = null;
            MessageFetchResponse fetchResponse = new MessageFetchResponse();
            List<MailMessage> mailMessages = new List<MailMessage>();

            lock (_commandLock)
            {
                ex = CheckConnection();

                if (ex != null) return new Tuple<MessageFetchResponse, Exception>(fetchResponse, ex);

                _selectedMailbox = iFolderName;
                string tag = _tag.GetNext();
                string command = tag + "SELECT \"" + iFolderName + "\"";

                string response = "";
                try
                {
                    // The first SELECT line is read separately, then the rest up to the tag.
                    // UIDNEXT is looked for only in that remainder.
                    response = SendCommandGetResponse(command);
                    string furtherData = ReadToEnd(tag);
                    if (furtherData.Contains("UIDNEXT"))
                    {
                        fetchResponse.UidNext = Convert.ToInt32(Substring(furtherData, "UIDNEXT ", "]"));
                    }
                }
                catch (Exception e)
                {
                    ex = e;
                    ex.Data.Add("Text", "Error selecting mailbox");
                    Logger.Write("EmailUtil.GetMessages", "BLUE", e, EventLogEntryType.Error, _details.ToString());
                    return new Tuple<MessageFetchResponse, Exception>(fetchResponse, ex);
                }

                if (string.IsNullOrEmpty(searchString))
                {
                    try
                    {
                        tag = _tag.GetNext();
                        command = tag + "STATUS \"" + _selectedMailbox + "\" (MESSAGES UNSEEN)";

                        response = SendCommandGetResponse(command);

                        // If the first STATUS line did not carry the tag, the tagged completion is
                        // still pending and is drained before the next command.
                        if (!response.Contains(tag))
                        {
                            ReadToEnd(tag);
                        }
                        int numMessages = Convert.ToInt32(Substring(response, "(MESSAGES ", " UNSEEN"));
                        fetchResponse.NumUnseen = Convert.ToInt32(Substring(response, "UNSEEN ", ")"));

                        if (numMessages > 0)
                        {
                            tag = _tag.GetNext();
                            // Example: 50 messages, iStartIndex 1 and iNumMessages 20 give
                            // endIndex 50 and startIndex 31. That sends FETCH 31:50 and sets
                            // EndIndex to 1 + 50 - 31 = 20. With 10 messages the start clamps to
                            // 1, giving FETCH 1:10 and EndIndex 10.
                            int endIndex = numMessages - iStartIndex + 1;
                            int startIndex = endIndex - iNumMessages + 1;
                            if (startIndex < 1)
                            {
                                startIndex = 1;
                            }
                            if (endIndex < 1)
                            {
                                endIndex = 1;
                            }
                            // Unlike the search branch, this FETCH addresses messages by sequence
                            // number, not UID.
                            command = tag + "FETCH " + startIndex + ":" + endIndex + " (FLAGS UID BODY.PEEK[" + (iHeadersOnly ? "HEADER" : null) + "])";
                            SendCommand(command);
                            mailMessages = ProcessFetch(tag, iHeadersOnly);
                            fetchResponse.EndIndex = iStartIndex + endIndex - startIndex;
                        }
                        fetchResponse.NumTotalMessages = numMessages;
                        fetchResponse.StartIndex = iStartIndex;
                        // An empty folder reports StartIndex 0, and EndIndex is not set.
                        if (numMessages == 0)
                        {
                            fetchResponse.StartIndex = 0;
                        }
                    }
                    catch (Exception e)
                    {
                        ex = e;
                        ex.Data.Add("Text", "Error retrieving messages");
                        Logger.Write("EmailUtil.GetMessages", "BLUE", e, EventLogEntryType.Error, _details.ToString());
                        return new Tuple<MessageFetchResponse, Exception>(fetchResponse, ex);
                    }
                }
                else
                {
                    try
                    {
                        tag = _tag.GetNext();
                        command = tag + "STATUS \"" + _selectedMailbox + "\" (MESSAGES UNSEEN)";

                        response = SendCommandGetResponse(command);

                        if (!response.Contains(tag))
                        {
                            ReadToEnd(tag);
                        }
                        // In search mode only the unseen count is kept; the total comes from the
                        // number of matching UIDs.
                        Convert.ToInt32(Substring(response, "(MESSAGES ", " UNSEEN"));
                        fetchResponse.NumUnseen = Convert.ToInt32(Substring(response, "UNSEEN ", ")"));

                        tag = _tag.GetNext();
                        // iSearchString is inserted as raw IMAP search criteria, so it must
                        // already be valid search syntax.
                        command = tag + "UID SEARCH " + searchString;

                        response = SendCommandGetResponse(command).Trim();
                        if (response.StartsWith("* SEARCH "))
                        {
                            response = response.Substring(9);
                            string[] uids = response.Split(' ');
                            ReadToEnd(tag);
                            if (uids.Length > 0)
                            {
                                StringBuilder sequence = new StringBuilder();
                                // Walks the result backwards from its end. Example: 5 UIDs,
                                // iStartIndex 1 and iNumMessages 3 give endIndex 4, so indexes 4,
                                // 3 and 2 are taken. The loop stops early once the index falls
                                // below 0.
                                int endIndex = uids.Length - iStartIndex;
                                for (int i = endIndex; i >= endIndex - iNumMessages + 1; i--)
                                {
                                    if (i < 0) break;
                                    sequence.Append(uids[i] + ",");
                                }
                                // Removes the trailing comma the loop leaves after the last UID.
                                sequence.Remove(sequence.Length - 1, 1);

                                tag = _tag.GetNext();
                                command = tag + "UID FETCH " + sequence + " (FLAGS UID BODY.PEEK[" + (iHeadersOnly ? "HEADER" : null) + "])";

                                SendCommand(command);
                                mailMessages = ProcessFetch(tag, iHeadersOnly);
                                fetchResponse.NumTotalMessages = uids.Length;
                                fetchResponse.StartIndex = iStartIndex;
                                // EndIndex is based on how many messages ProcessFetch actually
                                // built, not on how many were requested.
                                fetchResponse.EndIndex = iStartIndex + mailMessages.Count - 1;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        ex = e;
                        ex.Data.Add("Text", "Error retrieving messages");
                        Logger.Write("EmailUtil.GetMessages", "BLUE", e, EventLogEntryType.Error, _details.ToString());
                        return new Tuple<MessageFetchResponse, Exception>(fetchResponse, ex);
                    }
                }
            }

            fetchResponse.EmailMessages = mailMessages;
            return new Tuple<MessageFetchResponse, Exception>(fetchResponse, ex);

        }



        /// <summary>
        /// Returns the UIDs whose BODYSTRUCTURE line mentions a quoted "attachment", "application"
        /// or "image" token, case-insensitively. It uses the currently selected mailbox and does
        /// not call CheckConnection, so the session must already be logged in with a folder
        /// selected. Errors are logged, and the UIDs found so far are returned.
        /// </summary>
        public List<int> CheckAttachments(List<int> iUids)
        {
            List<int> uids = new List<int>();
            var sUids = new List<string>();
            foreach (var n in iUids) sUids.Add(n.ToString());

            if (sUids.Count > 0)
            {
                lock (_commandLock)
                {
                    string sequenceSet = string.Join(",", sUids.ToArray());
                    string tag = _tag.GetNext();
                    string command = tag + "UID FETCH " + sequenceSet + " (FLAGS UID BODYSTRUCTURE)";

                    SendCommand(command);

                    string resp = "";
                    try
                    {

                        while (!resp.Contains(tag))
                        {
                            resp = GetResponse();
                            if (resp.ToLower().Contains("\"attachment\"") || resp.ToLower().Contains("\"application\"") || resp.ToLower().Contains("\"image\""))
                            {
                                // The UID is the text between "UID " and the next space on the
                                // matching line; for example, "... UID 812 BODYSTRUCTURE ..."
                                // gives 812.
                                uids.Add(Convert.ToInt32(Substring(resp, "UID ", " ")));
                            }
                        }

                    }
                    catch (Exception e)
                    {
                        Logger.Write("EmailUtil.CheckAttachments", "BLUE", e, EventLogEntryType.Error, _details.ToString());
                    }
                }
            }

            return uids;
        }


        /// <summary>
        /// Lists every mailbox with LIST "" "*" and skips entries marked \Noselect. Results are
        /// keyed by the last '/'-separated segment of each name, with the full name kept in the
        /// Folder. When two names share a last segment, only the first listed is kept. An exception
        /// from CheckConnection is returned, but listing is still attempted.
        /// </summary>
        public Tuple<Dictionary<string, Folder>, Exception> GetFolders()
        {
            Exception ex = null;
            Dictionary<string, Folder> folders = new Dictionary<string, Folder>();

            try
            {
                lock (_commandLock)
                {
                    ex = CheckConnection();

                    string tag = _tag.GetNext();
                    string command = tag + "LIST \"\" \"*\"";

                    // The first reply line and the rest up to the tag are joined and split on
                    // CRLF, so every LIST line is examined.
                    string[] inData = (SendCommandGetResponse(command) + "\r\n" + ReadToEnd(tag)).Split(new[] { "\r\n" }, StringSplitOptions.None);
                    foreach (string inLine in inData)
                    {
                        if ((!inLine.Contains("\\Noselect")) && inLine.StartsWith("* LIST"))
                        {
                            // For * LIST (\HasNoChildren) "/" "INBOX/Sent", lastPos is the closing
                            // quote and firstPos the opening one, giving INBOX/Sent. For an
                            // unquoted name, as in "/" Drafts, the last quote is not at the end of
                            // the line, so the name is taken after the last space instead.
                            int lastPos = inLine.LastIndexOf("\"");
                            int firstPos = inLine.Substring(0, lastPos - 1).LastIndexOf("\"");
                            if (lastPos != inLine.Length - 1)
                            {
                                lastPos = inLine.Length;
                                firstPos = inLine.LastIndexOf(" ");
                            }

                            string name = inLine.Substring(firstPos + 1, lastPos - firstPos - 1);
                            string dictName = "";
                            // Only '/' is treated as the hierarchy separator; "INBOX/Sent" is
                            // stored under "Sent".
                            if (name.Contains("/"))
                            {
                                dictName = name.Substring(name.LastIndexOf("/") + 1);
                            }
                            else if (dictName == "")
                            {
                                dictName = name;
                            }



                            if (!folders.ContainsKey(dictName))
                            {
                                folders.Add(dictName, new Folder(name, 0, 0));
                            }
                        }
                    }

                }
            }
            catch (Exception e)
            {
                ex = e;
                if (_details != null)
                {
                    Logger.Write("EmailUtil.GetFolders", "BLUE", e, EventLogEntryType.Error, _details.ToString());
                }
                else
                {
                    Logger.Write("EmailUtil.GetFolders", "BLUE", e, EventLogEntryType.Error, "GetFolders call without account set");
                }
            }


            return new Tuple<Dictionary<string, Folder>, Exception>(folders, ex);
        }

        /// <summary>
        /// Copies the messages to iDeletedFolderName (unless it is the same folder or empty), then
        /// marks them \Deleted and runs EXPUNGE. EXPUNGE removes every \Deleted message in the
        /// folder, not only these. A copy that the server refuses leaves the messages in place.
        /// </summary>
        public Exception DeleteMessages(List<string> iUIDs, string iFolderName, string iDeletedFolderName)
        {
            Exception ex = null;
            string sequenceSet = string.Join(",", iUIDs.ToArray());
            lock (_commandLock)
            {
                ex = CheckConnection();
                if (ex != null) return ex;

                string tag = _tag.GetNext();
                string command = tag + "SELECT \"" + iFolderName + "\"";
                try
                {
                    // SELECT makes iFolderName current, because UID COPY, UID STORE and EXPUNGE
                    // all act on the selected mailbox.
                    SendCommandGetResponse(command);
                    ReadToEnd(tag);

                    // The copy runs before the delete flags so the messages reach the deleted
                    // folder before they are expunged.
                    if (iFolderName != iDeletedFolderName && !string.IsNullOrEmpty(iDeletedFolderName))
                    {
                        //copy to deleted items folder
                        tag = _tag.GetNext();
                        command = tag + "UID COPY " + sequenceSet + " \"" + iDeletedFolderName + "\"";
                        SendCommand(command);
                        if (!ReadToEnd(tag).Contains(tag + "OK"))
                            throw new Exception("Error copying messages to " + iDeletedFolderName);
                    }

                    //set flags to deleted
                    tag = _tag.GetNext();
                    // +FLAGS adds \Deleted without clearing flags already set on the messages.
                    command = tag + "UID STORE " + sequenceSet + " +FLAGS (\\Deleted)";
                    SendCommand(command);
                    ReadToEnd(tag);

                    //expunge
                    tag = _tag.GetNext();
                    command = tag + "EXPUNGE";
                    SendCommand(command);
                    ReadToEnd(tag);


                }
                catch (Exception e)
                {
                    ex = e;
                    ex.Data.Add("Text", "Error deleting message");
                    Logger.Write("EmailUtil.DeleteMessages", "BLUE", e, EventLogEntryType.Error, _details.ToString());
                }
            }

            return ex;
        }

        /// <summary>
        /// Works like DeleteMessages without the copy step: it selects iFolderName, flags the UIDs
        /// \Deleted and expunges. EXPUNGE removes every \Deleted message in that folder, including
        /// ones flagged earlier by other means.
        /// </summary>
        public Exception DeleteAndExpunge(List<string> iUids, string iFolderName)
        {
            Exception ex = null;
            string sequenceSet = string.Join(",", iUids.ToArray());
            lock (_commandLock)
            {
                ex = CheckConnection();
                if (ex != null) return ex;
                try
                {
                    string tag = _tag.GetNext();
                    string command = tag + "SELECT \"" + iFolderName + "\"";
                    SendCommandGetResponse(command);
                    ReadToEnd(tag);

                    //set delete flag
                    tag = _tag.GetNext();
                    command = tag + "UID STORE " + sequenceSet + " +FLAGS (\\Deleted)";
                    SendCommand(command);
                    ReadToEnd(tag);

                    //expunge
                    tag = _tag.GetNext();
                    command = tag + "EXPUNGE";
                    SendCommand(command);
                    ReadToEnd(tag);
                }
                catch (Exception e)
                {
                    ex = e;
                    ex.Data.Add("Text", "Error deleting emails.");
                    Logger.Write("EmailUtil.DeleteAndExpunge", "BLUE", e, EventLogEntryType.Error, _details.ToString());
                }
            }

            return ex;
        }

        /// <summary>
        /// Selects the folder and adds \Seen to the given UIDs, leaving their other flags as they
        /// were. Replies are read up to the tag but not inspected.
        /// </summary>
        public Exception MarkAsRead(List<string> iUIDs, string iFolderName)
        {
            Exception ex = null;
            string sequenceSet = string.Join(",", iUIDs.ToArray());
            lock (_commandLock)
            {
                ex = CheckConnection();
                if (ex != null) return ex;
                try
                {
                    string tag = _tag.GetNext();
                    string command = tag + "SELECT \"" + iFolderName + "\"";
                    SendCommandGetResponse(command);
                    ReadToEnd(tag);

                    //set seen flag
                    tag = _tag.GetNext();
                    command = tag + "UID STORE " + sequenceSet + " +FLAGS (\\Seen)";
                    SendCommand(command);
                    ReadToEnd(tag);
                }
                catch (Exception e)
                {
                    ex = e;
                    ex.Data.Add("Text", "Error marking email as read.");
                    Logger.Write("EmailUtil.MarkAsRead", "BLUE", e, EventLogEntryType.Error, _details.ToString());
                }
            }

            return ex;
        }

        /// <summary>
        /// Creates the mailbox, with the name sent as given inside quotes. Success requires the
        /// first reply line to start with the tag followed by OK; any other first line counts as
        /// failure.
        /// </summary>
        public Exception CreateFolder(string iFolderName)
        {
            Exception ex = null;
            lock (_commandLock)
            {
                ex = CheckConnection();
                if (ex != null) return ex;
                try
                {
                    string tag = _tag.GetNext();
                    string command = tag + "CREATE \"" + iFolderName + "\"";
                    string response = SendCommandGetResponse(command);
                    if (!response.StartsWith(tag + "OK"))
                    {
                        ex = new Exception("Error creating folder.");
                    }

                }
                catch (Exception e)
                {
                    ex = e;
                    ex.Data.Add("Text", "Error creating folder.");
                    // Errors from the folder commands are logged without the account details.
                    Logger.Write("EmailUtil.CreateFolder", "BLUE", e, EventLogEntryType.Error);
                }

            }

            return ex;
        }

        /// <summary>
        /// Deletes the mailbox under the same rule as CreateFolder: success only when the first
        /// reply line is the tagged OK.
        /// </summary>
        public Exception DeleteFolder(string iFolderName)
        {
            Exception ex = null;
            lock (_commandLock)
            {
                ex = CheckConnection();
                if (ex != null) return ex;
                try
                {
                    string tag = _tag.GetNext();
                    string command = tag + "DELETE \"" + iFolderName + "\"";
                    string response = SendCommandGetResponse(command);
                    if (!response.StartsWith(tag + "OK"))
                    {
                        ex = new Exception("Error deleting folder.");
                    }
                }
                catch (Exception e)
                {
                    ex = e;
                    ex.Data.Add("Text", "Error deleting folder.");
                    Logger.Write("EmailUtil.DeleteFolder", "BLUE", e, EventLogEntryType.Error);
                }
            }
            return ex;
        }

        /// <summary>
        /// Renames the mailbox, both names sent as given inside quotes, under the same first-line
        /// tagged-OK rule.
        /// </summary>
        public Exception RenameFolder(string iOriginalFolderName, string iNewFolderName)
        {
            Exception ex = null;
            lock (_commandLock)
            {
                ex = CheckConnection();
                if (ex != null) return ex;
                try
                {
                    string tag = _tag.GetNext();
                    string command = tag + "RENAME \"" + iOriginalFolderName + "\" \"" + iNewFolderName + "\"";
                    string response = SendCommandGetResponse(command);
                    if (!response.StartsWith(tag + "OK"))
                    {
                        ex = new Exception("Error renaming folder.");
                    }
                }
                catch (Exception e)
                {
                    ex = e;
                    ex.Data.Add("Text", "Error renaming folder.");
                    Logger.Write("EmailUtil.RenameFolder", "BLUE", e, EventLogEntryType.Error);
                }
            }
            return ex;
        }

        /// <summary>
        /// Sends the given message and stores a copy in the sent folder.
        /// </summary>
        /// <param name="iSmtp">The SMTP client used to send the message.</param>
        /// <param name="iMessage">The message to send.</param>
        /// <returns>The SMTP client and an exception if thrown; else null to indicate no errors.</returns>
        public Tuple<SmtpClient, Exception> SendMessage(SmtpClient iSmtp, MailMessage iMessage)
        {
            Exception ex = null;

            try
            {
                using (System.Net.Mail.MailMessage mail = (System.Net.Mail.MailMessage)iMessage)
                {
                    // The timeout grows with message size: 4000 ms plus 1 ms per 100 units of
                    // attachment stream length, alternate-view stream length and body characters.
                    // For example, a total of 1,000,000 gives 4000 + 10000 = 14000 ms.
                    long length = 0;
                    foreach (System.Net.Mail.Attachment a in mail.Attachments)
                    {
                        length += a.ContentStream.Length;
                    }
                    foreach (System.Net.Mail.AlternateView a in mail.AlternateViews)
                    {
                        length += a.ContentStream.Length;
                    }
                    length += mail.Body.Length;
                    iSmtp.Timeout = 4000 + Convert.ToInt32(length / 100);
                    iSmtp.Send(mail);
                }
            }
            catch (Exception e)
            {
                ex = e;
                // Unless the failure was a timeout or SSL was already on, the send is retried once
                // with EnableSsl set. If the retry also fails, the first exception is logged and
                // returned, and the client keeps EnableSsl true.
                if (e.Message != "The operation has timed out." && !iSmtp.EnableSsl)
                {
                    try
                    {
                        iSmtp.EnableSsl = true;
                        using (System.Net.Mail.MailMessage mail = (System.Net.Mail.MailMessage)iMessage)
                        {
                            iSmtp.Send(mail);
                        }
                        ex = new Exception("toggle ssl");//the server couldn't connect without ssl, but could with it.  return an exception to inform the form so it can update the screen
                    }
                    catch (Exception)
                    {
                        Logger.Write("EmailUtil.SendMessage", "BLUE", e, EventLogEntryType.Error, iSmtp.Host + ", " + iSmtp.Port + ", " + _details.InUsername);
                    }

                }
                else
                {
                    Logger.Write("EmailUtil.SendMessage", "BLUE", e, EventLogEntryType.Error, iSmtp.Host + ", " + iSmtp.Port + ", " + _details.InUsername);
                }
            }

            // The sent copy is stored after a plain success or a successful SSL retry. A failed
            // append replaces the result with "Sent save error", even though the message itself
            // went out.
            if (ex == null || ex.Message == "toggle ssl")
            {
                //store the sent email in the sent folder
                if (!string.IsNullOrEmpty(_details.SentFolder))
                {
                    Exception storeEx = Append(_details.SentFolder, iMessage);

                    if (storeEx != null)
                    {
                        Logger.Write("EmailUtil.SendMessage", "BLUE", storeEx, EventLogEntryType.Error, "Error saving message to sent folder: " + _details.SentFolder);
                        ex = new Exception("Sent save error");
                    }
                }

            }
            return new Tuple<SmtpClient, Exception>(iSmtp, ex);
        }


        /// <summary>
        /// Uploads iMessage into iFolderName with APPEND. The folder name is first converted to
        /// IMAP's modified UTF-7. The message is serialized through iMessage.Save, and its
        /// character count becomes the {n} literal size. The literal is sent only after the server
        /// answers with a "+" continuation line. Returns the CheckConnection result unless a later
        /// step throws.
        /// </summary>
        public Exception Append(string iFolderName, MailMessage iMessage)
        {
            iFolderName = ModifiedUtf7Encoding.Encode(iFolderName);

            StringBuilder emailMessage = new StringBuilder();
            using (StringWriter str = new StringWriter(emailMessage))
            {
                iMessage.Save(str);
            }

            var mailSize = emailMessage.Length.ToString();
            string flagString = GetFlagString(iMessage);

            Exception ex;
            lock (_commandLock)
            {
                ex = CheckConnection();

                try
                {
                    string tag = _tag.GetNext();
                    // The folder is selected first; that reply is read up to the tag but not
                    // checked.
                    string command = tag + "SELECT \"" + iFolderName + "\"";
                    SendCommand(command);
                    ReadToEnd(tag);

                    tag = _tag.GetNext();
                    // For a message with only Seen set and 2048 serialized characters, the command
                    // ends in (\SEEN) {2048}.
                    command = tag + "APPEND \"" + iFolderName + "\" " + flagString + " {" + mailSize + "}";
                    string response = SendCommandGetResponse(command);
                    if (response.StartsWith("+"))
                    {
                        // SendCommand adds the CRLF that ends the APPEND command after the
                        // literal.
                        SendCommand(emailMessage.ToString());
                        ReadToEnd(tag);
                    }
                }
                catch (Exception ex1)
                {
                    ex = ex1;
                }
            }

            return ex;

        }


        /// <summary>
        /// Reads FETCH responses line by line until the tagged OK for iTag, building one
        /// MailMessage per untagged line containing "FETCH (". The {n} literal count on that line
        /// is the byte budget for the message; header and body reads subtract from it through the
        /// ref parameter, so the stream stays aligned for the next FETCH item. A tagged NO or BAD
        /// ends the fetch with an exception that holds the server's line.
        /// </summary>
        public List<MailMessage> ProcessFetch(string iTag, bool iHeadersOnly)
        {
            string response;
            List<MailMessage> emails = new List<MailMessage>();

            while (true)
            {
                response = GetResponse();
                // Was this the last line?
                if (response.Contains(iTag + "OK"))
                {
                    break;
                }
                if (response.StartsWith(iTag))
                {
                    throw new Exception(response);
                }

                // Does this line start a new message?
                if (response.StartsWith("*"))
                {

                    // Untagged lines without "FETCH (" are skipped.
                    if (response.Contains("FETCH ("))
                    {
                        MailMessage email = new MailMessage()
                        {
                            Cc = new MailAddressCollection(),
                            Bcc = new MailAddressCollection(),
                            AlternateViews = new AlternateViewCollection(),
                            Attachments = new Collection<Attachment>()

                        };

                        // Flags and UID are looked up on a lower-cased copy. For example, "* 12
                        // FETCH (FLAGS (\Seen) UID 4401 BODY[] {2048}" gives Uid 4401, Seen true
                        // and, below, a budget of 2048.
                        string rr = response.ToLower();

                        if (rr.Contains("uid"))
                        {
                            email.Uid = Utilities.ToInt(Substring(rr, "uid ", " "));
                        }

                        if (rr.Contains("\\seen"))
                        {
                            email.Seen = true;
                        }

                        if (rr.Contains("\\flagged"))
                        {
                            email.Flagged = true;
                        }

                        if (rr.Contains("\\answered"))
                        {
                            email.Answered = true;
                        }

                        if (rr.Contains("\\deleted"))
                        {
                            email.Deleted = true;
                        }

                        if (rr.Contains("\\draft"))
                        {
                            email.Draft = true;
                        }

                        if (rr.Contains("\\recent"))
                        {
                            email.Recent = true;
                        }



                        // Without a {n} literal on the line, the budget stays 0.
                        int expectedCount = 0;
                        int firstPos = response.LastIndexOf('{');
                        int lastPos = response.LastIndexOf('}');
                        if (firstPos > -1 && lastPos > -1)//Check if message is multi-line
                        {
                            string str = Substring(response, "{", "}");
                            expectedCount = Utilities.ToInt(str);  // Length of message

                        }

                        //Get the header lines
                        StringBuilder iHeader = new StringBuilder();
                        string str2;
                        // Blank lines before the first header text are skipped. The first blank
                        // line after it ends the header block, as the empty line between headers
                        // and body.
                        while ((str2 = GetResponse(ref expectedCount)) != null)
                        {

                            if (str2.Trim().Length == 0)
                            {
                                if (iHeader.Length != 0)
                                {
                                    break;
                                }
                            }
                            else
                            {
                                iHeader.Append(str2).Append("\r\n");
                            }
                        }

                        //Parse the header lines and add them to the email
                        ParseHeader(email, iHeader.ToString());

                        if (!iHeadersOnly)
                        {
                            // Look for a MIME boundary and parse body accordingly
                            string mimeBoundary = "";
                            if (email.ContentType != null)
                            {
                                mimeBoundary = email.ContentType.Boundary;
                            }

                            // Whatever budget the header read left over is what the body may
                            // consume.
                            int remainingCount = expectedCount;
                            if (!string.IsNullOrEmpty(mimeBoundary))
                            {
                                // Parse Mime message parts
                                List<Attachment> mimeParts = new List<Attachment>();
                                // ParseMime returns the text before the first boundary. That
                                // preamble becomes the body only if it is non-empty, and a later
                                // text/plain part overrides it.
                                string body = ParseMime(mimeBoundary, ref remainingCount, mimeParts, Encoding);
                                if (!string.IsNullOrEmpty(body))
                                {
                                    SetBody(body, email);
                                }


                                foreach (Attachment part in mimeParts)
                                {
                                    // Parts flagged IsAttachment go to Attachments. The rest
                                    // become alternate views, and a text/plain one also sets the
                                    // message body through SetBody.
                                    if (part.IsAttachment)
                                    {
                                        email.Attachments.Add(part);
                                    }
                                    else
                                    {
                                        email.AlternateViews.Add(part);
                                        if (part.ContentType.MediaType == "text/plain")
                                        {
                                            SetBody(part.Body, email);
                                        }
                                        if (part.ContentType.MediaType == "quoted-printable")
                                        {
                                            SetBody(part.Body, email);
                                        }
                                    }
                                }

                                // Draining the unread rest of the literal keeps the next
                                // GetResponse aligned on the line after this message's data.
                                if (remainingCount > 0)
                                {
                                    Utilities.ReadToEnd(_stream, remainingCount, Encoding);
                                }
                            }
                            else
                            {
                                //see if we need to decode
                                SetBody(Utilities.ReadToEnd(_stream, remainingCount, Encoding), email);
                            }
                        }

                        // Each message records the address of the account it was fetched from.
                        email.EmailAddress = _details.EmailAddress;
                        emails.Add(email);

                    }
                }
            }

            return emails;
        }

        /// <summary>
        /// Assigns known headers to MailMessage properties by case-insensitive prefix. From gives
        /// Sender its first parsed address, To and Cc replace their collections, and Importance
        /// maps high and low with anything else becoming Normal. Any other "Name: value" line is
        /// stored once under its name, the first occurrence winning. If no Message-ID is found, one
        /// is generated from the sender's domain.
        /// </summary>
        public void ParseHeader(MailMessage iMessage, string iHeader)
        {

            List<string> lines = ToHeaderLines(iHeader);

            foreach (string str2 in lines)
            {
                string lower = str2.ToLower();
                if (lower.StartsWith("fetch (uid"))
                {
                    // Skips the 10 characters of "FETCH (UID" and keeps the number up to the next
                    // space.
                    string str3 = str2.Substring(10).Trim();
                    str3 = str3.Substring(0, str3.IndexOf(" ")).Trim();
                    iMessage.Uid = Convert.ToInt32(str3);
                }
                else if (lower.StartsWith("from: "))
                {
                    var addresses = GetMailAddressesFromString(str2.Substring(6));
                    if (addresses.Count > 0)
                        iMessage.Sender = addresses[0];
                }
                else if (lower.StartsWith("to: "))
                {
                    iMessage.To = GetMailAddressesFromString(str2.Substring(4));
                }
                else if (lower.StartsWith("cc: "))
                {
                    iMessage.Cc = GetMailAddressesFromString(str2.Substring(4));
                }
                else if (lower.StartsWith("subject: "))
                {
                    iMessage.Subject = str2.Substring(9);
                }
                else if (lower.StartsWith("date: "))
                {
                    iMessage.Date = GetDate(str2.Substring(6));
                }
                else if (lower.StartsWith("message-id: "))
                {
                    iMessage.MessageID = str2.Substring(12);
                }
                else if (lower.StartsWith("in-reply-to: "))
                {
                    iMessage.InReplyTo = str2.Substring(13);
                }
                else if (lower.StartsWith("references: "))
                {
                    iMessage.References = str2.Substring(12);
                }
                else if (lower.StartsWith("importance: "))
                {
                    string str4 = lower.Substring(12);
                    if (str4 == "high")
                    {
                        iMessage.Importance = MailPriority.High;
                    }
                    else if (str4 == "low")
                    {
                        iMessage.Importance = MailPriority.Low;
                    }
                    else
                    {
                        iMessage.Importance = MailPriority.Normal;
                    }
                }
                else if (lower.StartsWith("content-type: "))
                {
                    iMessage.ContentType = new ContentType(str2.Substring(14));
                }
                else if (lower.StartsWith("content-transfer-encoding: "))
                {
                    iMessage.ContentTransferEncoding = str2.Substring(27);
                }
                else if (lower.Contains("flags ("))
                {
                    // A FLAGS line sets Seen from whether "seen" appears anywhere in it.
                    iMessage.Seen = lower.Contains("seen");
                }
                else
                {
                    try
                    {
                        int index = str2.IndexOf(":");
                        // Requires at least two characters after the colon. For example,
                        // "X-Mailer: a" qualifies, while "X-Empty:" does not.
                        if (index > 0 && str2.Length > index + 2)
                        {
                            string str3 = str2.Substring(0, index);
                            if (!iMessage.Headers.ContainsKey(str3))
                            {
                                iMessage.Headers.Add(str3, new HeaderValue(str2.Substring(index + 1).Trim()));
                            }
                        }
                    }
                    catch (Exception)
                    {
                        //if it fails its ok to ignore it as it is just a header
                    }

                }

            }

            // Without a Message-ID, GetMessageId supplies one. Its domain part comes from the
            // sender address, or from a fixed fallback address when there is no sender.
            if (String.IsNullOrEmpty(iMessage.MessageID))
            {
                if (iMessage.Sender != null)
                {
                    iMessage.MessageID = GetMessageId(iMessage.Sender.Address);
                }
                else
                {
                    iMessage.MessageID = GetMessageId("x@default.com");
                }
            }
        }

        internal void SetBody(string value, MailMessage iMessage)
        {

            if (Utilities.Is(iMessage.ContentTransferEncoding, "quoted-printable"))
            {
                value = Utilities.DecodeQuotedPrintable(value, Encoding);
            }
            else if (Utilities.Is(iMessage.ContentTransferEncoding, "base64"))
            {
                if (iMessage.ContentType.MediaType.StartsWith("text/", System.StringComparison.OrdinalIgnoreCase))
                {
                    if (Utilities.IsValidBase64String(ref value, false))
                    {
                        using (MemoryStream ms = new MemoryStream(Convert.FromBase64String(value)))
                        {
                            // The decoded bytes are read with the Encoding field, not with a
                            // charset taken from Content-Type.
                            using (StreamReader sr = new StreamReader(ms, Encoding))
                            {
                                value = sr.ReadToEnd();
                            }
                        }

                        iMessage.ContentTransferEncoding = string.Empty;

                    }

                }
            }

            iMessage.Body = value;
        }

        /// <summary>
        /// Reads one multipart body from _stream. The first loop collects lines up to the first
        /// "--boundary" line, joined without line breaks, as the preamble. Each part's header
        /// lines, up to a blank line, go into an Attachment. A part with its own boundary is parsed
        /// recursively into the same collection; otherwise its lines up to the next boundary become
        /// its body. Parsing ends at "--boundary--", at a null line, or when a positive starting
        /// budget reaches 0.
        /// </summary>
        private string ParseMime(string boundary, ref int maxLength, ICollection<Attachment> attachments, Encoding encoding, char? termChar = null)
        {
            // The budget applies only when one was given. With 0, reading runs until the boundary
            // markers or a null line.
            bool useremaining = maxLength > 0;
            string mainBody = null;
            // For example, boundary b1 gives the separator "--b1" and the closing marker "--b1--".
            // Because the tests use StartsWith, "--b1--" also matches the separator test.
            string startstr = "--" + boundary;
            string endstr = startstr + "--";
            int lineCount = 0;
            StringBuilder body = new StringBuilder();
            while (((mainBody = Utilities.ReadLine(_stream, ref maxLength, encoding, termChar)) == null || !mainBody.StartsWith(startstr)) && mainBody != null)
            {
                // When the budget runs out before any boundary, the text read so far is returned
                // as the whole result.
                if (useremaining && maxLength <= 0)
                {
                    return body.ToString();
                }
                if (mainBody != null)
                {
                    body.Append(mainBody);
                }
                lineCount++;
            }


            while (mainBody != null
                && (!mainBody.StartsWith(endstr) && (!useremaining || maxLength != 0)))
            {
                mainBody = Utilities.ReadLine(_stream, ref maxLength, encoding, termChar);
                if (mainBody == null)
                {
                    break;
                }

                Attachment attach = new Attachment
                {
                    Encoding = encoding
                };

                StringBuilder builder2 = new StringBuilder();
                // Header lines stop at the first empty line, which separates the part's headers
                // from its content.
                while ((!mainBody.StartsWith(startstr) && (mainBody != string.Empty)) && (!useremaining || maxLength != 0))
                {
                    builder2.AppendLine(mainBody);
                    mainBody = Utilities.ReadLine(_stream, ref maxLength, encoding, termChar);
                    // Exit when main while loop exists in case of exception
                    if (mainBody == null)
                    {
                        break;
                    }
                }

                attach.RawHeaders = builder2.ToString();

                string partbound = attach.Headers.GetBoundary();
                if (!string.IsNullOrEmpty(partbound))
                {
                    ParseMime(partbound, ref maxLength, attachments, encoding, termChar);
                    // After the nested part returns, lines are skipped until the next outer
                    // boundary, so the outer loop resumes at a separator or the closing marker.
                    while (!mainBody.StartsWith(startstr))
                    {
                        mainBody = Utilities.ReadLine(_stream, ref maxLength, encoding, termChar);
                    }
                }
                else
                {
                    mainBody = Utilities.ReadLine(_stream, ref maxLength, attach.Encoding, termChar);
                    // Exit when main while loop exists in case of exception
                    if (mainBody == null)
                    {
                        break;
                    }
                    StringBuilder builder3 = new StringBuilder();
                    while ((!mainBody.StartsWith(startstr)) && (!useremaining || maxLength != 0))
                    {
                        builder3.AppendLine(mainBody);
                        mainBody = Utilities.ReadLine(_stream, ref maxLength, attach.Encoding, termChar);
                    }

                    // The part body keeps its line breaks, because AppendLine adds
                    // Environment.NewLine after each line.
                    attach.SetBody(builder3.ToString());

                    attachments.Add(attach);

                }
            }
            // Only the preamble is returned; part contents reach the caller through the
            // attachments collection.
            return body.ToString();
        }


        /// <summary>
        /// Decodes the first RFC 2047 encoded word for the first charset in the list that appears
        /// in the text, up to its own "?=", then the rest of the text in the same way. Unknown
        /// charsets come back unchanged.
        /// </summary>
        public string Decode(string iInput)
        {
            Encoding enc = null;
            string myStrop = "";
            if (iInput.ToLower().Contains("=?utf-8?q?"))
            {
                myStrop = "=?utf-8?q?";
                enc = System.Text.Encoding.UTF8;
            }
            else if (iInput.ToLower().Contains("=?utf-8?b?"))
            {
                myStrop = "=?utf-8?b?";
                enc = System.Text.Encoding.UTF8;
            }
            else if (iInput.ToLower().Contains("=?us-ascii?q?"))
            {
                myStrop = "=?us-ascii?q?";
                enc = System.Text.Encoding.ASCII;
            }
            else if (iInput.ToLower().Contains("=?us-ascii?b?"))
            {
                myStrop = "=?us-ascii?b?";
                enc = System.Text.Encoding.ASCII;
            }
            else if (iInput.ToLower().Contains("=?iso-8859-1?q?"))
            {
                myStrop = "=?iso-8859-1?q?";
                enc = System.Text.Encoding.GetEncoding(EmailUtil.DefaultEncodingPage);
            }
            else if (iInput.ToLower().Contains("=?iso-8859-1?b?"))
            {
                myStrop = "=?iso-8859-1?b?";
                enc = System.Text.Encoding.GetEncoding(EmailUtil.DefaultEncodingPage);
            }
            else if (iInput.ToLower().Contains("=?windows-1252?q?"))
            {
                myStrop = "=?windows-1252?q?";
                enc = System.Text.Encoding.GetEncoding(EmailUtil.DefaultEncodingPage);
            }
            else if (iInput.ToLower().Contains("=?windows-1252?b?"))
            {
                myStrop = "=?windows-1252?b?";
                enc = System.Text.Encoding.GetEncoding(EmailUtil.DefaultEncodingPage);
            }
            if (string.IsNullOrEmpty(myStrop))
            {
                return iInput;
            }
            // Example: for "=?utf-8?q?Caf=C3=A9?= bar", firstpos points just after the prefix and
            // lastpos at "?=", so toconv is "Caf=C3=A9". Decoded as UTF-8 quoted-printable this
            // gives "Café". The tail " bar" holds no encoded word and comes back unchanged, so the
            // result is "Café bar".
            int firstpos = iInput.IndexOf(myStrop, System.StringComparison.OrdinalIgnoreCase) + myStrop.Length;
            int lastpos = iInput.IndexOf("?=", firstpos);
            // An encoded word with no closing "?=" leaves the whole input undecoded.
            if (lastpos == -1)
            {
                return iInput;
            }

            string toconv = "";
            string end = "";
            if (lastpos - firstpos > -1)
            {
                toconv = iInput.Substring(firstpos, lastpos - firstpos);
                end = iInput.Substring(lastpos + 2, iInput.Length - (lastpos + 2));
            }
            else
            {
                toconv = iInput.Substring(firstpos);
            }

            string converted = "";
            // Every q prefix in the list contains "q?" and no b prefix does, so this test picks
            // quoted-printable or base64.
            if (myStrop.Contains("q?"))
            {
                converted = Utilities.DecodeQuotedPrintable(toconv, enc);
            }
            else
            {
                converted = Utilities.DecodeBase64(toconv, enc);
            }


            // Rebuilds the input as the text before the encoded word, then the decoded text, then
            // the text after its "?=", decoded in turn. White space between two encoded words is
            // dropped, as RFC 2047 asks.
            string rest = end.TrimStart();
            return iInput.Substring(0, firstpos - myStrop.Length) + converted + Decode(rest.StartsWith("=?") ? rest : end);

        }

        /// <summary>
        /// Replaces each "cid:" reference whose content id is a dictionary key with that key's
        /// value. String.Replace is case-sensitive and replaces every occurrence.
        /// </summary>
        public static string InlineReplace(string iOriginalHtml, Dictionary<string, string> iAttachmentsDictionary)
        {
            string returnHtml = iOriginalHtml;
            foreach (KeyValuePair<string, string> tempReferences in iAttachmentsDictionary)
            {
                string match = "cid:" + tempReferences.Key;
                returnHtml = returnHtml.Replace("cid:" + tempReferences.Key, tempReferences.Value);
            }

            return returnHtml;
        }

        /// <summary>
        /// Returns the text between the first iStartString and the first iEndString after it, or an
        /// empty string if either is missing. For example, ("UID 17 FLAGS", "UID ", " ") gives
        /// "17". Callers passing the empty case to Convert.ToInt32 get a FormatException.
        /// </summary>
        public string Substring(string iInput, string iStartString, string iEndString)
        {
            int pos1 = iInput.IndexOf(iStartString);
            if (pos1 == -1)
            {
                return "";
            }
            pos1 += iStartString.Length;
            int pos2 = iInput.IndexOf(iEndString, pos1);

            if (pos2 == -1)
            {
                return "";
            }
            string ret = iInput.Substring(pos1, pos2 - pos1);

            return ret;
        }

        /// <summary>
        /// Returns everything after the first iStartString, or an empty string when it does not
        /// occur.
        /// </summary>
        public string Substring(string iInput, string iStartString)
        {
            int pos1 = iInput.IndexOf(iStartString);
            if (pos1 == -1)
            {
                return "";
            }
            pos1 += iStartString.Length;

            string ret = iInput.Substring(pos1);

            return ret;
        }


        public static string GetHtmlFromText(string iInput)
        {
            // Environment.NewLine is replaced first, so on Windows a CRLF pair yields one <br/>,
            // not two. Lone \n characters are handled by the second Replace.
            return iInput.Replace(Environment.NewLine, "<br/>").Replace("\n", "<br/>"); ;
        }

        /// <summary>
        /// Returns the body of the first alternate view whose ContentType equals text/html, or an
        /// empty string when there is none.
        /// </summary>
        public static string GetHtmlView(MailMessage iMessage)
        {
            foreach (Attachment attach in iMessage.AlternateViews)
            {
                var type = attach.ContentType;
                if (attach.ContentType.Equals(new ContentType("text/html")))
                {
                    return attach.Body;
                }
            }

            return "";
        }


        /// <summary>
        /// Comparison for sorting newest first: a later Date returns -1 so it sorts ahead, and
        /// equal dates return 0.
        /// </summary>
        public static int CompareEmailDates(MailMessage iEmail1, MailMessage iEmail2)
        {
            if (iEmail1.Date == iEmail2.Date)
                return 0;
            if (iEmail1.Date > iEmail2.Date)
                return -1;
            return 1;
        }




        /// <summary>
        /// Unparsable dates become DateTime.MinValue instead of failing. The method is virtual, so
        /// a subclass can parse differently.
        /// </summary>
        public virtual DateTime GetDate(string iDate)
        {
            DateTime? tryToNull = Utilities.ToNullDate(iDate);
            if (!tryToNull.HasValue)
            {
                return DateTime.MinValue;
            }
            return tryToNull.Value;
        }

        public static string GetStringFromMailAddresses(MailAddressCollection iMailAddressCollection)
        {
            return iMailAddressCollection.ToString();
        }

        /// <summary>
        /// Splits on commas and semicolons, and carries a piece that fails to parse into the next
        /// one, so a quoted display name containing a comma survives. "Smith, John" &lt;addr&gt;
        /// splits into "Smith and  John" &lt;addr&gt;. The first piece fails MailAddress and is
        /// carried as "Smith,". The second joins it, the text in angle brackets becomes the
        /// address, and Smith, John becomes the display name.
        /// </summary>
        public static MailAddressCollection GetMailAddressesFromString(string iAddresses)
        {
            MailAddressCollection addresses = new MailAddressCollection();

            //Try to split addresses based on comma or semi-colon
            string badAddresses = "";
            string[] addressesSplit = iAddresses.Split(new[] { ',', ';' });
            foreach (string addy in addressesSplit)
            {
                int afpos = addy.IndexOf("<");
                if (afpos < 0)
                {
                    string poss = badAddresses + addy.Replace("\"", "");
                    badAddresses = "";

                    try
                    {
                        MailAddress potential = new MailAddress(poss);
                        addresses.Add(potential);
                    }
                    catch (Exception)
                    {
                        badAddresses = poss + ",";
                    }
                }
                else
                {
                    string addyFull = badAddresses + addy;
                    afpos = addyFull.IndexOf("<");
                    // Takes everything after '<' except the last character, then strips any '>'
                    // left inside.
                    string email = addyFull.Substring(afpos + 1, addyFull.Length - afpos - 2);
                    email = email.Replace(">", "").Trim();
                    string name = addyFull.Substring(0, afpos).Trim();
                    name = name.Replace("\"", "");
                    // Angle-bracket entries that fail Tools.IsEmailValid are dropped without being
                    // carried forward.
                    if (Tools.IsEmailValid(email))
                        addresses.Add(new MailAddress(email, name));
                    badAddresses = "";

                }


            }
            // If nothing parsed but unparsed text remains, a placeholder address is returned with
            // that text, minus its trailing comma, as display name, so the caller still gets one
            // entry.
            if (addresses.Count == 0 && badAddresses.Length > 1)
            {
                string badAddressProcessed = badAddresses.Substring(0, badAddresses.Length - 1);
                addresses.Add(new MailAddress("noreply@notanemail.com", badAddressProcessed));
            }

            return addresses;
        }


        /// <summary>
        /// Builds an id of the form &lt;number@domain&gt;. The number is the first 8 bytes of the
        /// SHA-1 hash of the current tick count, read as an unsigned 64-bit integer. The domain is
        /// the text after the last '@', or the whole input when there is none.
        /// </summary>
        public static string GetMessageId(string iEmailAddress)
        {
            SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider();

            int atPos = iEmailAddress.LastIndexOf("@");
            string domain = atPos > -1 && atPos < (iEmailAddress.Length) ? iEmailAddress.Substring(atPos + 1) : iEmailAddress;
            ulong a = BitConverter.ToUInt64(sha1.ComputeHash(BitConverter.GetBytes(DateTime.Now.Ticks)), 0);
            return "<" + a + "@" + domain + ">";
        }

        /// <summary>
        /// Splits a header block on CRLF and unfolds continuation lines, those starting with space
        /// or tab, into the previous line. The trimmed pieces are joined with no separator, and
        /// Decode runs on each piece. The first entry is always the empty starting line; for
        /// example, "Subject: a\r\n b\r\n" yields "" and "Subject: ab". Text after the last CRLF is
        /// not read, so every line must end with CRLF, as ProcessFetch builds it.
        /// </summary>
        public List<string> ToHeaderLines(string iMessage)
        {
            List<string> lines = new List<string>();
            int messageLength = iMessage.Length;
            // Build the header lines
            int intStart = 0;
            int intEnd = 0;
            string line = "";
            while (true)
            {
                intEnd = iMessage.IndexOf("\r\n", intStart);
                if (intEnd < 0)
                {
                    break;
                }
                string strTmp = iMessage.Substring(intStart, intEnd - intStart);
                if (strTmp.StartsWith(" ") || strTmp.StartsWith("\t"))
                {
                    line = line + Decode(strTmp.Trim());
                }
                else
                {
                    lines.Add(line);
                    line = Decode(strTmp.Trim());
                }
                intStart = intEnd + 2;
            }
            lines.Add(line);

            return lines;
        }

        /// <summary>
        /// Builds the parenthesized flag list for APPEND from the message's flag properties, in a
        /// fixed order. With no flag set it returns an empty string, and APPEND then carries no
        /// flag list.
        /// </summary>
        private static string GetFlagString(MailMessage iMailMessage)
        {
            StringBuilder ret = new StringBuilder();

            ret.Append(iMailMessage.Seen ? "\\SEEN" : "");
            ret.Append(iMailMessage.Recent ? "\\RECENT" : "");
            ret.Append(iMailMessage.Draft ? "\\DRAFT" : "");
            ret.Append(iMailMessage.Deleted ? "\\DELETED" : "");
            ret.Append(iMailMessage.Answered ? "\\ANSWERED" : "");
            ret.Append(iMailMessage.Flagged ? "\\FLAGGED" : "");

            if (ret.Length > 0)
            {
                return "(" + ret + ")";
            }

            return "";
        }
        #region Regex Assigning

        /// <summary>
        /// Two date patterns, case-insensitive and compiled once. One matches the day, month
        /// abbreviation, year, hh:mm:ss and zone form of mail Date headers. The other matches
        /// yyyy-mm-dd hh:mm with optional seconds and zone.
        /// </summary>
        private static readonly Regex[] rxDates = {
                                                      new Regex(@"\d{1,2}\s+[a-z]{3}\s+\d{2,4}\s+\d{1,2}\:\d{2}\:\d{1,2}\s+[\+\-\d\:]*",
                                                          RegexOptions.IgnoreCase | RegexOptions.Compiled),
                                                      new Regex(@"\d{4}\-\d{1,2}-\d{1,2}\s+\d{1,2}\:\d{2}(?:\:\d{2})?(?:\s+[\+\-\d:]+)?",
                                                          RegexOptions.IgnoreCase | RegexOptions.Compiled)
};
        #endregion
    }
}
