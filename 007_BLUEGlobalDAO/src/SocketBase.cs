/*
 * Keeps one client connection per instance to a configured server and exchanges byte payloads with
 * it in two ways. The blocking path connects, authenticates and retries inside SendRecieveData.
 * The asynchronous path runs as a chain of callbacks: SendAsync → sendMoreData → onDataSent →
 * BeginRecieveNew → waitForData → onRecieveData, with BeginConnect/onConnect and an authentication
 * round trip inserted when the packet is not yet connected. Only one asynchronous request is in
 * flight at a time; others wait in Queue and are started when the current reply is complete.
 * Static helpers provide lazily built shared instances and reachability checks.
 */
using BLUE.Global.Abstract;
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Management;
using System.Windows.Forms;

namespace BLUE.Global.DAO
{
    public class SocketBase : IDisposable
    {
        /// <summary>
        /// Copied into each shared instance's AuthBase only when that instance is first created, so
        /// set them before the first read of MainSocketBase or MainMediaManager; later changes do
        /// not reach an existing instance.
        /// </summary>
        public static int OrgId = 0, OffId = 0, TermId = 0;

        private static SocketBase _mainSocketBase = null;
        /// <summary>
        /// Created on first read from AppSettings' server address and port. The setter can replace
        /// it, or set it to null so the next read builds a fresh one from the current static ids.
        /// </summary>
        public static SocketBase MainSocketBase { get { if (_mainSocketBase == null) { _mainSocketBase = new SocketBase(AppSettings.ServerIP, AppSettings.ServerPort); _mainSocketBase.ThisAuthBase.ApplicationMode = AppMode.Enterprise; _mainSocketBase.ThisAuthBase.ConnType = ConnectionType.FromServer; _mainSocketBase.ThisAuthBase.OrgId = OrgId; _mainSocketBase.ThisAuthBase.OffId = OffId; _mainSocketBase.ThisAuthBase.TermId = TermId; } return _mainSocketBase; } set { _mainSocketBase = value; } }

        private static MediaManager _mainMediaManager;
        /// <summary>
        /// Built the same way as MainSocketBase but as a MediaManager, with 10000 passed to its
        /// constructor.
        /// </summary>
        public static MediaManager MainMediaManager { get { if (_mainMediaManager == null) { _mainMediaManager = new MediaManager(10000); _mainMediaManager.ThisAuthBase.ApplicationMode = AppMode.Enterprise; _mainMediaManager.ThisAuthBase.ConnType = ConnectionType.FromServer; _mainMediaManager.ThisAuthBase.OrgId = OrgId; _mainMediaManager.ThisAuthBase.OffId = OffId; _mainMediaManager.ThisAuthBase.TermId = TermId; } return _mainMediaManager; } set { _mainMediaManager = value; } }

        /// <summary>
        /// Credentials for this connection: sent once after each blocking reconnect, and serialised
        /// into the 'Conn' message when an asynchronous connect needs authentication.
        /// </summary>
        public AuthBase ThisAuthBase = new AuthBase();
        //
        protected string _remoteIP = string.Empty;                 //Remote Endpoint IP
        /// <summary>
        /// Receive buffer size for non-media replies; BeginRecieveNew allocates exactly this many
        /// bytes for each new reply.
        /// </summary>
        protected int _initBuffSize = 10000;

        //Constructors
        public SocketBase(string iRemoteIP, int iRemotePort) { _remoteIP = iRemoteIP; _remotePort = iRemotePort; NewSocketPacket(); }
        /// <summary>
        /// Write-only; affects only replies whose receive starts after it is set.
        /// </summary>
        public int InitialBuffSize { set { _initBuffSize = value; } }

        public string RemoteIP { get { return _remoteIP; } }
        public int RemotePort { get { return _remotePort; } }

        //Check Internet Access
        private static long _lastCheckForInternetTicks;
        private static bool _hasInternet;
        /// <summary>
        /// Same as ConnectedToInternet(null, 0): a probe to the fixed host, with the one-minute
        /// back-off after a failure.
        /// </summary>
        public static bool ConnectedToInternet()
        {
            return ConnectedToInternet(null, 0);
        }

        /// <summary>
        /// Opens and closes a TCP connection to the shared MainSocketBase endpoint and reports
        /// whether it succeeded. Reading MainSocketBase here creates that instance if it does not
        /// exist yet. Only SocketException is caught; any other exception from Connect reaches the
        /// caller.
        /// </summary>
        public static bool ConnectedToCPServers()
        {
            System.Net.Sockets.TcpClient clnt = new System.Net.Sockets.TcpClient();

            try
            {
                clnt.Connect(SocketBase.MainSocketBase.RemoteIP, SocketBase.MainSocketBase.RemotePort);
                return true;
            }
            catch (SocketException) { }
            finally { clnt.Close(); }

            return false;
        }

        /// <summary>
        /// With a null iToURL, probes a fixed host on port 443; otherwise probes the given host and
        /// port. Only the null-URL probe is throttled, and only after a failure. A success is never
        /// cached, so every later call probes again.
        /// </summary>
        public static bool ConnectedToInternet(string iToURL, int iOnPort)
        {
            try
            {
                if (iToURL == null)
                {
                    // Example: a probe fails at time T. A call at T+30s returns false without any
                    // network traffic. A call at T+70s probes again.
                    if (_lastCheckForInternetTicks > 0 && !_hasInternet)
                    {
                        TimeSpan thisSpan = new TimeSpan(DateTime.Now.Ticks - _lastCheckForInternetTicks);

                        if (thisSpan.TotalMinutes < 1)
                        {
                            return false;
                        }
                    }

                    // Recorded before connecting, so a failed probe still starts the one-minute
                    // back-off.
                    _lastCheckForInternetTicks = DateTime.Now.Ticks;
                    System.Net.Sockets.TcpClient clnt = new System.Net.Sockets.TcpClient("web.connectivity.example", 443);
                    clnt.Close();

                    return _hasInternet = true;
                }
                else
                {
                    // Explicit-target probes update _hasInternet but not the timestamp. A failure
                    // here can therefore turn on the back-off for the next null-URL call if the
                    // last null-URL probe was less than a minute ago.
                    System.Net.Sockets.TcpClient clnt = new System.Net.Sockets.TcpClient(iToURL, iOnPort);
                    clnt.Close();

                    return _hasInternet = true;
                }
            }
            catch
            {
            }

            // Any exception from either probe, such as a DNS or connect failure, lands here.
            return _hasInternet = false;
        }


        //Object Variables
        protected SocketPacket _socketPacket;

        //Object Logic
        public string SendRecieveString(string iCommand, out Exception ioErr) { return SocketPacket.FromByte(SendRecieveData(iCommand, out ioErr)); }
        /// <summary>
        /// Turns a reply into either bytes or an exception. Order matters: a null reply is checked
        /// first, then text markers the server uses for errors, invalid parameters and null
        /// results. A socket exception still set on the packet is checked last. Each failure
        /// returns null with ioErr set.
        /// </summary>
        public byte[] SendRecieveData(string iCommand, out Exception ioErr)
        {
            ioErr = null;
            byte[] byar = SendRecieveData(SocketPacket.ToByte(iCommand));
            string strResult = SocketPacket.FromByte(byar);

            if (byar == null) { ioErr = new Exception("Null Result"); return null; }
            else if (strResult.StartsWith("<ERR")) { ioErr = new Exception(strResult); return null; }
            else if (strResult == "<INVALID />") { ioErr = new Exception("Invalid Parameters"); return null; }
            else if (strResult.StartsWith("<NULL")) { ioErr = new Exception("NULL"); return null; }
            else if (_socketPacket.SocException != null) { ioErr = _socketPacket.SocException; return null; }

            return byar;
        }
        /// <summary>
        /// Blocking exchange. Up to 5 connect attempts (iSetupRetry) and 10 send attempts
        /// (iConnRetry). The loop stops when either limit is reached, so the caller may receive
        /// null. Example: if the server is unreachable, ConnectToServer fails five times, no send
        /// is ever attempted, and null is returned.
        /// </summary>
        public byte[] SendRecieveData(byte[] iSendBytes)
        {
            int iSetupRetry = 0, iConnRetry = 0;

            bool needsReconnect = false;
            byte[] data = null;
            while (iSetupRetry < 5 && iConnRetry < 10)
            {
                // needsReconnect is never reset inside the loop, so after the first failure every
                // later pass reconnects before sending.
                if (_socketPacket == null || needsReconnect || !_socketPacket.Connected)
                {
                    iSetupRetry++;
                    if (!SocketPacket.ConnectToServer(ref _socketPacket, _remoteIP, _remotePort)) { continue; }
                    // Every new connection is announced with the AuthBase before the payload is
                    // sent.
                    if (ThisAuthBase != null) { SocketPacket.SendConnMessage(_socketPacket, ThisAuthBase); }
                }

                iConnRetry++;
                if (!SocketPacket.SendData(ref _socketPacket, iSendBytes)) { needsReconnect = true; continue; }
                data = SocketPacket.RecieveData(ref _socketPacket);
                // A null reply combined with a recorded socket error means the server closed the
                // link; the request is sent again on a new connection.
                if (data == null && _socketPacket.SocException != null) { needsReconnect = true; continue; } // Server shut down connection
                if (_socketPacket.SocException != null) { needsReconnect = true; continue; }
                break;
            }

            return data;
        }

        /// <summary>
        /// Reads the current packet, so it depends on _socketPacket being non-null; the constructor
        /// and NewSocketPacket ensure this.
        /// </summary>
        public bool IsProcessing { get { return _socketPacket.IsProcessing; } }
        /// <summary>
        /// The first chunk is the whole prepared send buffer; onDataSent shrinks _sendTx when fewer
        /// bytes remain.
        /// </summary>
        protected void calculateSendTx() { _sendTx = _socketPacket.SendBuffer.Length; }
        public bool SendAsync(string iCommand) { return SendAsync(SocketPacket.ToByte(iCommand)); }
        /// <summary>
        /// Uses whatever delegates are in the public
        /// TransferComplete/TransferError/TransferProgress fields at call time.
        /// </summary>
        public bool SendAsync(byte[] iByte) { return SendAsync(TransferComplete, TransferError, TransferProgress, iByte); }
        //Standard Transfers
        public bool SendAsync(MediaHandler iCallOnComplete, string iString)
        {
            return SendAsync(iCallOnComplete, null, null, SocketPacket.ToByte(iString));
        }
        public bool SendAsync(MediaHandler iCallOnComplete, MediaProgressError iCallOnError, MediaProgressHandler iCallOnProgress, string iString)
        {
            return SendAsync(iCallOnComplete, iCallOnError, iCallOnProgress, SocketPacket.ToByte(iString));
        }
        public bool SendAsync(MediaHandler iCallOnComplete, MediaProgressError iCallOnError, MediaProgressHandler iCallOnProgress, byte[] iByte)
        {
            SocketRequestBase thisSockReq = new SocketRequestBase();
            thisSockReq.SendByte = iByte;
            thisSockReq.CallOnComplete = iCallOnComplete;
            thisSockReq.CallOnProgress = iCallOnProgress;
            thisSockReq.CallOnError = iCallOnError;

            return SendAsync(thisSockReq);
        }

        //Queue Object
        protected List<SocketRequestBase> Queue;
        private SocketRequestBase _curSocketRequest = null;
        private readonly object _queueLock = new object();

        /// <summary>
        /// Returns true only when the send started immediately. A request queued behind a busy
        /// packet returns false, yet it is still sent later by onRecieveData once the current reply
        /// finishes.
        /// </summary>
        public bool SendAsync(SocketRequestBase iSocketReq)
        {
            lock (_queueLock)
            {
                if (!_socketPacket.IsProcessing)
                {
                    _curSocketRequest = iSocketReq;
                    // The retry budget is per request: it starts at zero for each request that
                    // begins sending.
                    _socketPacket.SendTries = 0;

                    // iStore true keeps these bytes in _lastBytesToSend so they can be resent
                    // after a reconnect or authentication.
                    return SendAsync(iSocketReq.SendByte, true);
                }
                else
                {
                    // Created lazily; the outer _queueLock makes this creation and the later
                    // dequeue in onRecieveData take turns.
                    if (Queue == null) { Queue = new List<SocketRequestBase>(); }

                    lock (Queue)
                    {
                        Queue.Add(iSocketReq);
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Matches requests by their CallOnComplete delegate. For the current request, the transfer
        /// keeps running, but Cancelled stops its callbacks. For a queued request, the first match
        /// is removed so it is never sent. Always returns false.
        /// </summary>
        public bool CancelRequest(MediaHandler iCallOnComplete)
        {
            if (_curSocketRequest != null && _curSocketRequest.CallOnComplete == iCallOnComplete) { _curSocketRequest.Cancelled = true; }
            else if (Queue != null)
            {
                lock (Queue)
                {
                    SocketRequestBase fndReq = null;
                    foreach (SocketRequestBase sr in Queue)
                    {
                        if (sr.CallOnComplete == iCallOnComplete)
                        {
                            fndReq = sr;
                            break;
                        }
                    }

                    if (fndReq != null) { Queue.Remove(fndReq); }
                }
            }

            return false;
        }

        protected long _startTick;
        protected int _sendTx, _recRx;
        protected bool _responded;
        private byte[] _lastBytesToSend = null;

        protected bool _isMediaSocket = false;
        protected byte[] _dataToSend = null;
        protected MediaDirection MediaDir;

        public MediaHandler TransferComplete = null;
        public MediaProgressHandler TransferProgress = null;
        public MediaProgressError TransferError = null;

        /// <summary>
        /// iStore false is used for resends, the auth message and media payloads, so they do not
        /// overwrite the stored request bytes. Returns false if the packet is missing or disposed.
        /// </summary>
        private bool SendAsync(byte[] iBytes, bool iStore)
        {
            if (iStore) { _lastBytesToSend = iBytes; }

            if (_socketPacket != null && !_socketPacket.IsDisposed)
            {
                // Set before sending so requests arriving meanwhile are queued rather than sent at
                // the same time.
                _socketPacket.IsProcessing = true;
                SocketPacket.ProcessSend(ref _socketPacket, ref iBytes);

                calculateSendTx();
                // On a disconnected packet this starts an async connect and returns false.
                // onConnect later replays _lastBytesToSend.
                return sendMoreData(_socketPacket);
            }

            return false;
        }

        /// <summary>
        /// Sends the next _sendTx bytes from offset SendTotal. Returns true only when BeginSend was
        /// issued. While a connect is in progress it does nothing and returns false.
        /// </summary>
        public bool sendMoreData(SocketPacket iSocketPacket)
        {
            try
            {
                if (!iSocketPacket.Connecting)
                {
                    if (iSocketPacket.Connected)
                    {
                        _startTick = DateTime.Now.Ticks;

                        iSocketPacket.SocException = null;
                        iSocketPacket.Sending = true;
                        iSocketPacket.OSocket.BeginSend(iSocketPacket.SendBuffer, iSocketPacket.SendTotal, _sendTx, SocketFlags.None, new AsyncCallback(onDataSent), iSocketPacket);

                        return true;
                    }
                    else
                    {
                        BeginConnect(iSocketPacket);
                    }
                }
            }
            catch (SocketException socEx)
            {
                ProcessSocketException(_socketPacket, socEx);
            }
            catch (Exception ex)
            {
                ProcessException(ex);
            }

            return false;
        }

        /// <summary>
        /// Completion of one BeginSend. It advances the totals and either sends the rest, starts
        /// reading the reply, or, on a zero-byte send, replaces the packet and resends.
        /// </summary>
        private void onDataSent(IAsyncResult iAsyncResult)
        {
            SocketPacket socPak = (SocketPacket)iAsyncResult.AsyncState;
            socPak.Sending = false;

            if (!socPak.IsDisposed)
            {
                socPak.LastRecv = DateTime.Now;
                try
                {
                    int iSentBytes = socPak.OSocket.EndSend(iAsyncResult);
                    // Zero bytes sent means the link is unusable. A fresh packet takes over,
                    // keeping the retry count so the 10-attempt limit in SendLastBytes still
                    // applies across packets.
                    if (iSentBytes == 0)
                    {
                        var sendTries = socPak.SendTries;
                        NewSocketPacket();
                        _socketPacket.SendTries = sendTries;
                        SendLastBytes();
                        return;
                    }

                    socPak.SendTotal += iSentBytes;
                    socPak.SendRemaining -= iSentBytes;
                    // Upload progress is reported only for media uploads after the server accepted
                    // the transfer. It is never reported for the auth message.
                    if (MediaDir == MediaDirection.Up && !socPak.Authenticating && _responded && _curSocketRequest != null && _curSocketRequest.CallOnProgress != null && !_curSocketRequest.Cancelled)
                    {
                        _curSocketRequest.CallOnProgress(socPak.SendTotal, socPak.SendRemaining);
                    }

                    if (socPak.SendRemaining == 0)
                    {
                        BeginRecieveNew(socPak);

                        return;
                    }

                    // Example: a 25000-byte buffer with _sendTx 25000 that sends 10000 leaves
                    // 15000, so the next chunk is 15000.
                    if (socPak.SendRemaining < _sendTx) { _sendTx = socPak.SendRemaining; }

                    sendMoreData(socPak);
                }
                catch (Exception ex)
                {
                    ProcessException(ex);
                }
            }
        }

        /// <summary>
        /// Resends the stored request bytes, which also restarts the connect and authenticate chain
        /// when the packet is new.
        /// </summary>
        protected void SendLastBytes()
        {
            // SendTries lives on the packet; it starts over with each new request and is copied
            // across when NewSocketPacket replaces the packet. After 9 resends, the caller gets a
            // connection-reset error.
            _socketPacket.SendTries++;
            if (_socketPacket.SendTries < 10)
            {
                if (_lastBytesToSend != null && _lastBytesToSend.Length > 0) { SendAsync(_lastBytesToSend, false); }
            }
            else
            {
                OnTransferError(new SocketException((int)SocketError.ConnectionReset));
            }
        }

        /// <summary>
        /// Starts reading a new reply from offset 0 into a freshly allocated buffer. RecievingSize
        /// marks that the size header has not been handled yet.
        /// </summary>
        protected virtual void BeginRecieveNew(SocketPacket iSocketPacket)
        {
            try
            {
                if (iSocketPacket.Authenticating) { _recRx = 5; }
                // Runs after the authentication line, so for a plain SocketBase the buffer is
                // always _initBuffSize bytes, even during authentication. The 5-byte size stays
                // only for MediaManager.
                if (!(this is MediaManager)) { _recRx = _initBuffSize; }

                iSocketPacket.RecvTotal = 0;
                iSocketPacket.RecieveBuffer = new byte[_recRx];
                iSocketPacket.RecievingSize = true;

                iSocketPacket.OSocket.ReceiveTimeout = 60000;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }

            waitForData(iSocketPacket);
        }

        /// <summary>
        /// Issues one BeginReceive for up to _recRx bytes at offset RecvTotal. Returns false if the
        /// packet is disposed or the call throws.
        /// </summary>
        protected bool waitForData(SocketPacket iSocketPacket)
        {
            try
            {
                if (!iSocketPacket.IsDisposed)
                {
                    _startTick = DateTime.Now.Ticks;
                    iSocketPacket.SocException = null;
                    iSocketPacket.OSocket.BeginReceive(iSocketPacket.RecieveBuffer, iSocketPacket.RecvTotal, _recRx, SocketFlags.None, new AsyncCallback(onRecieveData), iSocketPacket);

                    return true;
                }
            }
            catch (SocketException socEx)
            {
                ProcessSocketException(iSocketPacket, socEx);
            }
            catch (Exception ex)
            {
                ProcessException(ex);
            }

            return false;
        }

        /// <summary>
        /// Completion of one receive. A zero-byte read replaces the packet and resends. Otherwise
        /// the bytes are counted, the size header is handled, and then the reply is routed: as the
        /// auth answer, as a media handshake byte, or as ordinary data that completes when the
        /// buffer is full.
        /// </summary>
        private void onRecieveData(IAsyncResult iAsyncRslt)
        {
            SocketPacket socPak = (SocketPacket)iAsyncRslt.AsyncState;

            if (!socPak.IsDisposed)
            {
                socPak.LastRecv = DateTime.Now;

                try
                {
                    int iRecSize = socPak.OSocket.EndReceive(iAsyncRslt);

                    socPak.RecvTotal += iRecSize;
                    
                    // The peer closed the connection. The retry count carries over to the new
                    // packet before the stored request is resent, as in onDataSent.
                    if (iRecSize == 0)
                    {
                        var recvTries = socPak.SendTries;
                        NewSocketPacket();
                        _socketPacket.SendTries = recvTries;
                        SendLastBytes();
                        return;
                    }

                    // ProcessSize may clear RecievingSize, which lets the same completion fall
                    // through to the reply handling below.
                    if (socPak.RecievingSize)
                    {
                        SocketPacket.ProcessSize(ref socPak);
                    }

                    if (!socPak.RecievingSize)
                    {
                        // The first byte of the auth reply decides it: 1 replays the stored
                        // request; any other value reports ConnectionRefused. An empty buffer
                        // reports MessageSize.
                        if (socPak.Authenticating)
                        {
                            socPak.Authenticating = false;

                            if (socPak.RecieveBuffer.Length > 0)
                            {
                                if (socPak.RecieveBuffer[0] == 1)
                                {
                                    socPak.Authenticated = true;
                                    SendLastBytes();
                                }
                                else
                                {
                                    TransferError(new SocketException((int)SocketError.ConnectionRefused));
                                }
                            }
                            else
                            {
                                TransferError(new SocketException((int)SocketError.MessageSize));
                            }

                            return;
                        }
                        else if (this is MediaManager && !_responded && socPak.RecvTotal > 0)
                        {
                            // Media handshake: 1 means accepted. A download then reads the
                            // payload; an upload sends _dataToSend.
                            if (socPak.RecieveBuffer[0] == 1)
                            {
                                _responded = true;
                                if (MediaDir == MediaDirection.Down)
                                {
                                    BeginRecieveNew(socPak);
                                }
                                else if (MediaDir == MediaDirection.Up)
                                {
                                    SendAsync(_dataToSend, false);
                                }
                            }
                            else if (socPak.RecieveBuffer[0] == 2 && MediaDir == MediaDirection.Down)
                            {
                                // Status byte 2 on a download reports progress (-1, -1) and keeps
                                // waiting for the next status.
                                OnTransferProgress(-1, -1);
                                BeginRecieveNew(socPak);
                            }
                            else
                            {
                                // Any other status ends the transfer. An upload completes with the
                                // single byte {1}, a download with null.
                                _responded = true;
                                socPak.IsProcessing = false;
                                OnTransferComplete(MediaDir == MediaDirection.Up ? new byte[1] { 1 } : null);
                            }

                            return;
                        }
                        else
                        {
                            // Reports bytes received so far and bytes still missing from the
                            // buffer.
                            if (_curSocketRequest != null && _curSocketRequest.CallOnProgress != null && !_curSocketRequest.Cancelled) { _curSocketRequest.CallOnProgress(socPak.RecvTotal, socPak.RecieveBuffer.Length - socPak.RecvTotal); }
                            try
                            {
                                // Completion means the buffer is exactly full. IsProcessing is
                                // cleared before the callback and before dequeuing, so the next
                                // SendAsync can start immediately.
                                if (socPak.RecvTotal == socPak.RecieveBuffer.Length)
                                {
                                    socPak.IsProcessing = false;
                                    OnTransferComplete(socPak.RecieveBuffer);

                                    // FIFO: the oldest queued request is removed and started. If
                                    // the packet is busy again, SendAsync puts it back at the end
                                    // of the queue.
                                    lock (_queueLock)
                                    {
                                        if (Queue != null && Queue.Count > 0)
                                        {
                                            lock (Queue)
                                            {
                                                SocketRequestBase thisReq = Queue[0]; Queue.RemoveAt(0);
                                                SendAsync(thisReq);
                                            }
                                        }
                                    }

                                    return;
                                }
                            }
                            catch (Exception ex)
                            {
                                ProcessException(ex);
                            }
                        }
                    }

                    // Example: buffer 10000, 6000 received, so 4000 remain, which is below _recRx
                    // 10000. The next read asks for 4000.
                    if (socPak.RecieveBuffer.Length - socPak.RecvTotal < _recRx) { _recRx = socPak.RecieveBuffer.Length - socPak.RecvTotal; }

                    waitForData(socPak);
                }
                catch (Exception ex)
                {
                    ProcessException(ex);
                }
            }
        }

        #region Connection Specific
        /// <summary>
        /// Returns true when a connect was started or one is already in progress. It returns false
        /// only for a null packet or when starting the connect throws.
        /// </summary>
        private bool BeginConnect(SocketPacket iSocketPacket)
        {
            Console.WriteLine("SendAsync - Begin Connect Async");
            if (iSocketPacket == null) { return false; }

            if (!iSocketPacket.Connecting)
            {
                iSocketPacket.Connecting = true;
                try
                {
                    // A new underlying socket is created before each connect attempt.
                    iSocketPacket.ResetOSocket();

                    iSocketPacket.OSocket.BeginConnect(_remoteIP, _remotePort, new AsyncCallback(onConnect), iSocketPacket);
                }
                catch (SocketException socEx)
                {
                    ProcessSocketException(iSocketPacket, socEx);
                    return false;
                }
                catch (Exception ex)
                {
                    ProcessException(ex);
                    return false;
                }
            }

            return true;
        }

        private void onConnect(IAsyncResult iAr)
        {
            Console.WriteLine("On Connect");
            SocketPacket socPak = (SocketPacket)iAr.AsyncState;

            try
            {
                if (!socPak.IsDisposed)
                {
                    // A connected socket either sends the auth message first or replays the stored
                    // request. A failed or incomplete connect is raised as a SocketException and
                    // handled by the catch below.
                    if (iAr.IsCompleted)
                    {
                        socPak.Connecting = false;
                        socPak.Connected = socPak.OSocket.Connected;
                        if (socPak.Connected)
                        {
                            if (socPak.RequiresAuth && !socPak.Authenticated)
                            {
                                socPak.Authenticating = true;
                                // The auth message wraps this connection's AuthBase XML in a
                                // 'Conn' request. Its reply is read by the Authenticating branch
                                // of onRecieveData.
                                string authMSG = "<r C='Conn'>" + ThisAuthBase.ToXmlString() + "</r>";
                                SendAsync(SocketPacket.ToByte(authMSG), false);
                            }
                            else
                            {
                                SendLastBytes();
                            }
                        }
                        else
                        {
                            // Converted to a SocketException so the catch below records it on the
                            // packet and replaces the packet.
                            throw new SocketException((int)SocketError.ConnectionReset);
                        }
                    }
                    else
                    {
                        throw new SocketException((int)SocketError.Fault);
                    }
                }
            }
            catch (SocketException socEx)
            {
                ProcessSocketException(socPak, socEx);
            }
            catch (Exception ex)
            {
                ProcessException(ex);
            }
        }
        #endregion

        /// <summary>
        /// Safe to read when _socketPacket is null.
        /// </summary>
        public bool IsConnected { get { return _socketPacket != null && _socketPacket.Connected; } }

        /// <summary>
        /// Records the error on the packet that failed; that packet may already differ from the
        /// current one.
        /// </summary>
        protected void ProcessSocketException(SocketPacket iSocketPacket, SocketException iSocEx)
        {
            iSocketPacket.SocException = iSocEx;
            ProcessException(iSocEx);
        }

        /// <summary>
        /// A socket error marks the current packet disconnected and replaces it, so the next send
        /// reconnects. Every error is then reported to the current request.
        /// </summary>
        protected void ProcessException(Exception iEx)
        {
            if (iEx is SocketException)
            {
                _socketPacket.Connected = false;
                NewSocketPacket();
            }

            OnTransferError(iEx);
        }

        /// <summary>
        /// Releases only the current packet. Static instances and queued requests stay as they are.
        /// </summary>
        public void Dispose()
        {
            if (_socketPacket != null)
            {
                _socketPacket.Dispose();
                _socketPacket = null;
            }
        }

        /// <summary>
        /// Disposes the old packet first, so any of its callbacks still in flight see IsDisposed
        /// and stop.
        /// </summary>
        public void NewSocketPacket()
        {
            Dispose();
            _socketPacket = new SocketPacket();
        }

        //Update Request
        public static UpdateInfo RequiresUpdate(SocketBase iSocketBase, UpdateInfo iUpdateInfo, out Exception ioErr)
        {
            // Blocking request. A failed exchange returns null, with the reason in ioErr.
            string strResult = iSocketBase.SendRecieveString("<r C='RequiresUpdate'>" + iUpdateInfo.ToXmlString() + "</r>", out ioErr);
            if (strResult == null) { return null; }
            else { return new UpdateInfo(strResult); }
        }
        /// <summary>
        /// Asynchronous variant. ioErr is always null; the return value is SendAsync's, so false
        /// can also mean the request was queued. The reply reaches iMediaHandler as bytes.
        /// </summary>
        public static bool RequiresUpdate(SocketBase iSocketBase, MediaHandler iMediaHandler, UpdateInfo iUpdateInfo, out Exception ioErr)
        {
            ioErr = null;
            return iSocketBase.SendAsync(iMediaHandler, "<r C='RequiresUpdate'>" + iUpdateInfo.ToXmlString() + "</r>");
        }
        
        /// <summary>
        /// Delivers the reply to the current request unless it was cancelled. Empty or null data is
        /// passed as null. The current request is cleared in every case, and exceptions thrown by
        /// the callback are discarded.
        /// </summary>
        protected virtual void OnTransferComplete(byte[] iData)
        {
            try
            {
                if (_curSocketRequest != null && _curSocketRequest.CallOnComplete != null && !_curSocketRequest.Cancelled)
                {
                    if (iData != null && iData.Length > 0)
                    {
                        _curSocketRequest.CallOnComplete(iData);
                    }
                    else
                    {
                        _curSocketRequest.CallOnComplete(null);
                    }
                }
                _curSocketRequest = null;
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Uses the instance-wide TransferProgress field, not the current request's progress
        /// delegate.
        /// </summary>
        protected virtual void OnTransferProgress(int iTotal, int iRemaining)
        {
            if (TransferProgress != null) { TransferProgress(iTotal, iRemaining); }
        }

        /// <summary>
        /// Delegate equality compares target and method. The check therefore skips a request whose
        /// error handler is this object's own OnTransferError, which would otherwise call back into
        /// itself.
        /// </summary>
        protected virtual void OnTransferError(Exception iErr)
        {
            if (_curSocketRequest != null && _curSocketRequest.CallOnError != null && _curSocketRequest.CallOnError != new MediaProgressError(this.OnTransferError) && !_curSocketRequest.Cancelled)
            {
                _curSocketRequest.CallOnError(iErr);
            }
        }

        /// <summary>
        /// Set only by the constructor; every reconnect reuses it together with _remoteIP.
        /// </summary>
        protected int _remotePort;
    }

    /// <summary>
    /// One queued asynchronous request: the bytes to send plus the callbacks for its outcome.
    /// CancelRequest finds requests by CallOnComplete.
    /// </summary>
    public class SocketRequestBase
    {
        public Int64 RequestId;
        public byte[] SendByte;
        public MediaHandler CallOnComplete;
        public MediaProgressHandler CallOnProgress;
        public MediaProgressError CallOnError;
        /// <summary>
        /// When set, the request's complete, progress and error callbacks are no longer called, but
        /// the bytes already being sent or received still finish.
        /// </summary>
        public bool Cancelled;
    }
}
