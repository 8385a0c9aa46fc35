/*
 * Wraps one blocking IPv4 TCP socket together with session state about the peer, and exchanges
 * messages framed as a 4-byte network-order length followed by the payload. SendData frames a
 * payload through ProcessSend and writes it with one Send. RecieveData reads until ProcessSize can
 * decode the prefix, swaps in a buffer of exactly that size, and reads until the buffer is full.
 * The static methods report failures by returning false or null and leave the cause in
 * SocException or OtherException. ResetOSocket and Dispose close the current socket, first sending
 * a disconnect message when NeedsToSendDisconnect is set.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Xml;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.IO;
using Newtonsoft.Json;

namespace BLUE.Global.Abstract
{
    public class SocketPacket : IDisposable
    {
        /// <summary>
        /// RecieveData reads the length prefix into a buffer of this size, so a first read can take
        /// the prefix plus up to InitBuffSize - 4 payload bytes (1020 at the default).
        /// </summary>
        public static int InitBuffSize = 1024;
        public static int ConnectionSpeed = 0;
        
        /// <summary>
        /// JsonProperty makes Json.NET write and read each member under its short key instead of
        /// its member name.
        /// </summary>
        [JsonProperty("_sp1")]
        public int Id;
        [JsonProperty("_sp2")]
        public int CustomerId;
        [JsonProperty("_sp3")]
        public int OrgId;
        [JsonProperty("_sp4")]
        public string OrgName;
        [JsonProperty("_sp5")]
        public int OffId;
        [JsonProperty("_sp6")]
        public int TermId;
        /// <summary>
        /// Replaced by ResetOSocket and set to null by Dispose; the static send and receive methods
        /// report NotSocket when it is null.
        /// </summary>
        [JsonProperty("_sp7")]
        public Socket OSocket;
        /// <summary>
        /// Holds the framed message built by ProcessSend: the prefix, then the payload.
        /// </summary>
        [JsonProperty("_sp8")]
        public byte[] SendBuffer;
        /// <summary>
        /// First holds raw bytes that include the prefix; after ProcessSize it holds only the
        /// payload and is sized exactly to the declared length.
        /// </summary>
        [JsonProperty("_sp9")]
        public byte[] RecieveBuffer;
        [JsonProperty("_sp10")]
        public string BufferText = "";
        [JsonProperty("_sp11")]
        public string BufferIRXText = "";
        [JsonProperty("_sp12")]
        public DateTime LastRecv = DateTime.Now;
        [JsonProperty("_sp13")]
        public DateTime LastAlive = DateTime.Now;
        [JsonProperty("_sp14")]
        public short AuthTries = 0;
        /// <summary>
        /// When true, Dispose (and so ResetOSocket) sends the DiscSngl message on a connected
        /// socket before shutting it down.
        /// </summary>
        [JsonProperty("_sp15")]
        public bool NeedsToSendDisconnect = true;
        [JsonProperty("_sp16")]
        public short SendTries = 0;
        [JsonProperty("_sp17")]
        public AppVersion ClientAppVer = new AppVersion("0.0.0.0");
        [JsonProperty("_sp18")]
        public ConnectingModule ConnMod;
        [JsonProperty("_sp19")]
        public object LastCheckValue = null;
        [JsonProperty("_sp20")]
        public long LastChecked = 0;
        [JsonProperty("_sp21")]
        public DateTime TimeConnected = new DateTime(1990, 1, 1);
        [JsonProperty("_sp22")]
        public RSAKilid csCK;
        /// <summary>
        /// Set by BeginConnectAsync while a connect is pending; a second call made while it is set
        /// starts nothing and returns true.
        /// </summary>
        [JsonProperty("_sp23")]
        public bool Connecting = false;
        /// <summary>
        /// Set by ConnectToServer, and cleared by socket failures in send and receive and by
        /// ResetOSocket. SendDisconnect checks this flag, not the socket's own state.
        /// </summary>
        [JsonProperty("_sp24")]
        public bool Connected = false;
        [JsonProperty("_sp25")]
        public bool Disconnect = false;
        [JsonProperty("_sp26")]
        public bool IsDisposed = false;
        [JsonProperty("_sp27")]
        public bool Sending = false;
        [JsonProperty("_sp28")]
        public bool Recieving = false;
        [JsonProperty("_sp29")]
        public bool IsProcessing = false;
        [JsonProperty("_sp30")]
        public bool RequiresAuth = true;
        [JsonProperty("_sp31")]
        public bool Authenticated = false;
        [JsonProperty("_sp32")]
        public bool Authenticating = false;
        [JsonProperty("_sp33")]
        public bool Used = false;
        [JsonProperty("_sp34")]
        public AuthBase ThisAuth;
        [JsonProperty("_sp35")]
        public TimeZoneInfo OfficeTimeZone = TimeZoneInfo.FindSystemTimeZoneById("Eastern Standard Time");
        [JsonProperty("_sp36")]
        public ConnectionType ConnType = ConnectionType.Continuous;
        [JsonProperty("_sp37")]
        public DeviceType ConnectedDevice;
        [JsonProperty("_sp38")]
        public AppType ConnectedAppType;

        /// <summary>
        /// The static methods leave the cause of a failure here. SendData clears it before each
        /// send, so read it right after the call that failed.
        /// </summary>
        [JsonProperty("_sp39")]
        public SocketException SocException;
        [JsonProperty("_sp40")]
        public Exception OtherException;
        [JsonProperty("_sp41")]
        public SocketDataEncoding DataEncoding = SocketDataEncoding.UTF8;
        private string _clientIPPort;
        [JsonProperty("_sp42")]
        public string ClientEndPoint
        {
            // Computed once from the socket's remote end point and then cached, so it keeps its
            // first value after ResetOSocket. A value set directly or read by parseXml takes
            // precedence. If reading RemoteEndPoint throws, for example on a closed socket, the
            // result is an empty string.
            get
            {
                try
                {
                    if (_clientIPPort == null && OSocket != null && OSocket.RemoteEndPoint != null)
                        _clientIPPort = OSocket.RemoteEndPoint.ToString();
                    return _clientIPPort;
                }
                catch
                {
                    return string.Empty;
                }
            }
            set
            {
                _clientIPPort = value;
            }
        }

        [JsonProperty("_sp43")]
        public bool RecievingSize = false;
        [JsonProperty("_sp44")]
        public int RecvTotal = 0;
        [JsonProperty("_sp45")]
        public int RecvRemaining
        {
            get
            {
                if (RecieveBuffer != null)
                    return RecieveBuffer.Length - RecvTotal;
                else
                    return 0;
            }
        }
        [JsonProperty("_sp46")]
        public int SendTotal = 0;
        [JsonProperty("_sp47")]
        public int SendRemaining = 0;

        /// <summary>
        /// Used for the Conn and DiscSngl messages below. The Unicode variants use UTF-16
        /// little-endian instead.
        /// </summary>
        public static byte[] ToByte(string iString)
        {
            return Encoding.UTF8.GetBytes(iString);
        }
        
        public static byte[] ToByteUnicode(string iString)
        {
            return Encoding.Unicode.GetBytes(iString);
        }

        public static string FromByte(byte[] iByte)
        {
            if (iByte != null)
                return new string(Encoding.UTF8.GetChars(iByte));
            return null;
        }
        
        public static string FromByteUnicode(byte[] iByte)
        {
            if (iByte != null)
                return new string(Encoding.Unicode.GetChars(iByte));
            return null;
        }

        /// <summary>
        /// Returns the encoded byte count rather than the character count: "aé" gives 3 here and 4
        /// from GetCharCountUnicode.
        /// </summary>
        public static int GetCharCount(string iString)
        {
            return Encoding.UTF8.GetByteCount(iString);
        }
        
        public static int GetCharCountUnicode(string iString)
        {
            return Encoding.Unicode.GetByteCount(iString);
        }

        /// <summary>
        /// Does nothing until more than 3 bytes have arrived while the prefix is still pending. It
        /// then reads the first four bytes as the payload size, allocates a buffer of that size,
        /// and moves the payload bytes already read into it. Example: a first read of 1024 bytes
        /// that declares 3000 leaves RecvTotal at 1020 in a 3000-byte buffer, so RecvRemaining is
        /// 1980.
        /// </summary>
        public static void ProcessSize(ref SocketPacket iSocketPacket)
        {
            try
            {
                if (iSocketPacket.RecievingSize && iSocketPacket.RecvTotal > 3)
                {
                    byte[] lSizeByte = new byte[4];

                    Buffer.BlockCopy(iSocketPacket.RecieveBuffer, 0, lSizeByte, 0, 4);
                    int lSize = BitConverter.ToInt32(lSizeByte, 0);
                    // ProcessSend writes the length big-endian, so it is converted back to host
                    // order before use.
                    lSize = IPAddress.NetworkToHostOrder(lSize);
                    byte[] lData = new byte[lSize];

                    // From here RecvTotal counts payload bytes only, which is also the number of
                    // bytes after the prefix that must be moved.
                    iSocketPacket.RecvTotal -= 4;
                    Buffer.BlockCopy(iSocketPacket.RecieveBuffer, 4, lData, 0, iSocketPacket.RecvTotal);

                    iSocketPacket.RecieveBuffer = lData;
                    iSocketPacket.RecievingSize = false;
                    iSocketPacket.OSocket.ReceiveTimeout = lSize / 60;
                }
            }
            catch (Exception lEx)
            {
                // A size that can't be held (negative, or past memory) ends the receive as an
                // error in the caller.
                throw;
            }
        }

        /// <summary>
        /// Builds SendBuffer as the payload length in network byte order followed by the payload: a
        /// 5-byte payload becomes 9 bytes starting 00 00 00 05. Returns false only if building
        /// fails, for instance when the payload is null.
        /// </summary>
        public static bool ProcessSend(ref SocketPacket iSocketPacket, ref byte[] iByteToSend)
        {
            try
            {
                byte[] lSizeByte = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(iByteToSend.Length));

                iSocketPacket.SendBuffer = new byte[iByteToSend.Length + 4];

                Buffer.BlockCopy(lSizeByte, 0, iSocketPacket.SendBuffer, 0, 4);
                Buffer.BlockCopy(iByteToSend, 0, iSocketPacket.SendBuffer, 4, iByteToSend.Length);
                iSocketPacket.SendTotal = 0;
                iSocketPacket.SendRemaining = iSocketPacket.SendBuffer.Length;
                return true;
            }
            catch (Exception lEx)
            {
            }
            return false;
        }

        /// <summary>
        /// Always replaces the caller's reference with a new packet and connects it synchronously;
        /// a used packet that is no longer connected is disposed first. On failure the new packet
        /// holds the exception and Connected is false.
        /// </summary>
        public static bool ConnectToServer(ref SocketPacket iSocketPacket, string iHost, int iPort)
        {
            try
            {
                if (iSocketPacket != null && iSocketPacket.Used && !iSocketPacket.Connected)
                {
                    iSocketPacket.Dispose();
                    iSocketPacket = null;
                }
                iSocketPacket = new SocketPacket();
                iSocketPacket.OSocket.Connect(iHost, iPort);
                iSocketPacket.Connected = true;
                iSocketPacket.Used = true;
            }
            catch (SocketException lEx)
            {
                iSocketPacket.SocException = lEx;
                iSocketPacket.Connected = false;
                return false;
            }
            catch (Exception lEx)
            {
                iSocketPacket.OtherException = lEx;
                iSocketPacket.Connected = false;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Starts a non-blocking connect on a fresh socket and passes the packet as the callback's
        /// state object, so the callback can get it back from AsyncState. Returns true both when
        /// the connect was started and when one was already pending. The packet must already have a
        /// socket, even though ResetOSocket replaces it.
        /// </summary>
        public static bool BeginConnectAsync(SocketPacket iSocketPacket, string iAddress, int iPort, AsyncCallback iRequestCallback)
        {
            if (iSocketPacket == null)
            {
                return false;
            }
            if (iSocketPacket.OSocket == null)
            {
                iSocketPacket.SocException = new SocketException((int)SocketError.NotSocket);
                return false;
            }
            if (!iSocketPacket.Connecting)
            {
                iSocketPacket.Connecting = true;

                try
                {
                    iSocketPacket.ResetOSocket();
                    // ResetOSocket clears Connecting, so it is set again here to mark the pending
                    // connect.
                    iSocketPacket.Connecting = true;
                    iSocketPacket.OSocket.BeginConnect(iAddress, iPort, iRequestCallback, iSocketPacket);
                }
                catch (SocketException lSockEx)
                {
                    iSocketPacket.Connecting = false;
                    iSocketPacket.SocException = lSockEx;
                    return false;
                }
                catch (Exception lEx)
                {
                    iSocketPacket.Connecting = false;
                    iSocketPacket.OtherException = lEx;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Frames iData and writes it with a single blocking Send. A null payload returns false
        /// without recording an exception.
        /// </summary>
        public static bool SendData(ref SocketPacket iSocketPacket, byte[] iData)
        {
            if (iSocketPacket == null)
            {
                return false;
            }
            if (iSocketPacket.OSocket == null)
            {
                iSocketPacket.SocException = new SocketException((int)SocketError.NotSocket);
                return false;
            }
            try
            {
                if (iData == null)
                    return false;

                // Cleared so that a SocException seen after this call belongs to this send.
                iSocketPacket.SocException = null;
                
                ProcessSend(ref iSocketPacket, ref iData);
                
                // The timeout scales with size only past 600,000 bytes: a 1,200,000-byte frame
                // gets 20000 ms, while smaller frames stay at the 10000 ms floor.
                if (iSocketPacket.SendBuffer.Length > 10000)
                {
                    iSocketPacket.OSocket.SendTimeout = Math.Max(10000, iSocketPacket.SendBuffer.Length / 60);
                }
                else
                    iSocketPacket.OSocket.SendTimeout = 10000;

                int totalBytesSend = iSocketPacket.OSocket.Send(iSocketPacket.SendBuffer);

                // A short write is reported as MessageSize instead of being retried; Connected is
                // left unchanged in that case.
                if (totalBytesSend < iSocketPacket.SendBuffer.Length || totalBytesSend == 0)
                {
                    iSocketPacket.SocException = new SocketException((int)SocketError.MessageSize);
                    return false;
                }
                
                return true;
            }
            catch (SocketException lSockEx)
            {
                // A socket error also marks the packet disconnected; other errors leave Connected
                // as it was.
                iSocketPacket.SocException = lSockEx;
                iSocketPacket.Connected = false;
            }
            catch (Exception lEx)
            {
                iSocketPacket.OtherException = lEx;
            }
            return false;
        }

        /// <summary>
        /// Blocking read of one framed message that returns only its payload. Each pass asks
        /// Receive for all free buffer space, then lets ProcessSize swap in the sized buffer once
        /// the prefix is in. The loop ends when the prefix is processed and the buffer is full. A
        /// zero-byte read means the peer closed, and is reported as ConnectionReset with a null
        /// result.
        /// </summary>
        public static byte[] RecieveData(ref SocketPacket iSocketPacket)
        {
            if (iSocketPacket == null)
                return null;
            if (iSocketPacket.OSocket == null)
            {
                iSocketPacket.SocException = new SocketException((int)SocketError.NotSocket);
                return null;
            }
            int lInitBuffSize = SocketPacket.InitBuffSize;

            iSocketPacket.RecvTotal = 0;
            iSocketPacket.RecieveBuffer = new byte[lInitBuffSize];
            iSocketPacket.RecievingSize = true;

            try
            {
                do
                {
                    // The timeout is 120000 ms unless more than 7,200,000 bytes remain, where it
                    // becomes remaining/60 ms; for example, 12,000,000 bytes gives 200000 ms.
                    if (iSocketPacket.RecvRemaining > 10000)
                        iSocketPacket.OSocket.ReceiveTimeout = Math.Max(120000, iSocketPacket.RecvRemaining / 60);
                    else
                        iSocketPacket.OSocket.ReceiveTimeout = 120000;

                    int bytesReceived = iSocketPacket.OSocket.Receive(iSocketPacket.RecieveBuffer, iSocketPacket.RecvTotal, iSocketPacket.RecvRemaining, SocketFlags.None);

                    if (bytesReceived == 0)
                    {
                        iSocketPacket.SocException = new SocketException((int)SocketError.ConnectionReset);
                        iSocketPacket.Connected = false;
                        return null;
                    }

                    iSocketPacket.RecvTotal += bytesReceived;
                    SocketPacket.ProcessSize(ref iSocketPacket);
                
                } while (iSocketPacket.RecievingSize || iSocketPacket.RecvRemaining != 0);
            }
            catch (SocketException lSockEx)
            {
                // A socket error falls through and returns the current, possibly partly filled
                // buffer, so callers such as SendConnMessage check SocException as well as the
                // null result.
                if (iSocketPacket != null)
                {
                    iSocketPacket.SocException = lSockEx;
                    iSocketPacket.Connected = false;
                }
            }
            catch (Exception lEx)
            {
                iSocketPacket.OtherException = lEx;
                return null;
            }
            return iSocketPacket.RecieveBuffer;
        }

        /// <summary>
        /// Creates its own unconnected socket; at this point the Dispose inside ResetOSocket has
        /// nothing to close.
        /// </summary>
        public SocketPacket()
        {
            ResetOSocket();
        }

        public SocketPacket(bool iNeedsToSendDisc)
            : this()
        {
            NeedsToSendDisconnect = iNeedsToSendDisc;
        }

        /// <summary>
        /// Wraps a socket created elsewhere and applies the same options without replacing it;
        /// Connected stays false here.
        /// </summary>
        public SocketPacket(Socket iSocket)
        {
            OSocket = iSocket;
            InitOSocket();
        }

        public SocketPacket(Socket iSocket, bool iNeedsToSendDisc)
            : this(iSocket)
        {
            NeedsToSendDisconnect = iNeedsToSendDisc;
        }

        /// <summary>
        /// Restores the state written by ToXmlString onto a new, unconnected socket.
        /// </summary>
        public SocketPacket(XmlNode iNode)
            : this()
        {
            this.parseXml(iNode);
        }

        /// <summary>
        /// Reads attribute o as a comma list: Id, CustomerId, OrgId, OffId, TermId, then LastRecv
        /// and LastAlive as ticks, Authenticated as 1 or 0, the ConnMod, ConnType, device and app
        /// type enum values, and an optional end point at index 12. Any parse failure is swallowed,
        /// so fields read before it keep their new values and the rest keep their defaults.
        /// </summary>
        private void parseXml(XmlNode iNode)
        {
            try
            {
                string[] lS = iNode.Attributes["o"].Value.Split(',');

                Id = Convert.ToInt32(lS[0]);
                CustomerId = Convert.ToInt32(lS[1]);
                OrgId = Convert.ToInt32(lS[2]);
                OffId = Convert.ToInt32(lS[3]);
                TermId = Convert.ToInt32(lS[4]);
                LastRecv = new DateTime(Convert.ToInt64(lS[5]));
                LastAlive = new DateTime(Convert.ToInt64(lS[6]));
                Authenticated = (lS[7] == "1");
                ConnMod = (ConnectingModule)Convert.ToInt32(lS[8]);
                ConnType = (ConnectionType)Convert.ToInt32(lS[9]);
                ConnectedDevice = (DeviceType)Convert.ToInt32(lS[10]);
                ConnectedAppType = (AppType)Convert.ToInt32(lS[11]);
                if (lS.Length > 12)
                    this._clientIPPort = lS[12];
                if (iNode["v"] != null)
                    ClientAppVer = new AppVersion(iNode["v"]);
                if (iNode["ab"] != null)
                    ThisAuth = new AuthBase(iNode["ab"]);
            }
            catch (Exception lEx)
            {
            }
        }

        /// <summary>
        /// Closes the current socket through Dispose, which can send DiscSngl if it is still
        /// connected. It then starts over with a new IPv4 TCP socket and cleared connection flags.
        /// Authentication state and the cached end point are kept.
        /// </summary>
        public void ResetOSocket()
        {
            Dispose();
            OSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            Connecting = false;
            Disconnect = false;
            Connected = false;
            IsDisposed = false;
            InitOSocket();
        }

        private void InitOSocket()
        {
            OSocket.Blocking = true;
            OSocket.LingerState = new LingerOption(false, 0);
            // These 120000 ms timeouts are only starting values: SendData and RecieveData set
            // their own before each call.
            OSocket.ReceiveTimeout = 120000;
            OSocket.SendTimeout = 120000;
            // Small placeholder buffers; ProcessSend and RecieveData allocate sized ones for each
            // message.
            SendBuffer = new byte[50];
            RecieveBuffer = new byte[50];           
        }

        /// <summary>
        /// Does nothing once OSocket is null, so repeated calls have no effect. The disconnect
        /// message and the shutdown are tried only on a connected socket, and any error from them
        /// is ignored. The socket is then closed and OSocket set to null, so later sends report
        /// NotSocket.
        /// </summary>
        public void Dispose()
        {
            if (OSocket != null)
            {
                try
                {
                    if (OSocket.Connected)
                    {
                        if (NeedsToSendDisconnect)
                            SocketPacket.SendDisconnect(this);
                        OSocket.Shutdown(SocketShutdown.Both);
                    }
                }
                catch
                {
                }
                finally
                {
                    IsDisposed = true;
                    if (OSocket != null)
                    {
                        OSocket.Close(1000);
                        OSocket = null;
                    }
                }
            }
        }

        public void ClearSendBuffer()
        {
            // Replaces the buffer with a zeroed array of the same length.
            SendBuffer = new byte[SendBuffer.Length];
        }

        public void ClearRecieveBuffer()
        {
            RecieveBuffer = new byte[RecieveBuffer.Length];
        }

        /// <summary>
        /// Returns true without sending when the packet is missing or not marked connected.
        /// Otherwise returns the result of sending DiscSngl as a framed UTF-8 payload.
        /// </summary>
        public static bool SendDisconnect(SocketPacket iSocketPacket)
        {
            if (iSocketPacket == null || !iSocketPacket.Connected)
                return true;

            return SocketPacket.SendData(ref iSocketPacket, SocketPacket.ToByte("<r C='DiscSngl'/>"));
        }

        /// <summary>
        /// Sends the auth XML inside an r element with C='Conn', then blocks for the reply. Success
        /// means the reply arrived without a socket error and its first payload byte is 1. A null
        /// auth returns false without sending.
        /// </summary>
        public static bool SendConnMessage(SocketPacket iSocketPacket, AuthBase iAuthBase)
        {
            if (iAuthBase == null)
                return false;

            if (SocketPacket.SendData(ref iSocketPacket, ToByte("<r C='Conn'>" + iAuthBase.ToXmlString() + "</r>")))
            {
                byte[] lData = SocketPacket.RecieveData(ref iSocketPacket);

                if (lData != null)
                {
                    if (iSocketPacket.SocException == null)
                    {
                        if (lData[0] == 1)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Writes the fields in the order parseXml reads them. Reading ClientEndPoint here fills
        /// its cache from the socket when needed.
        /// </summary>
        public string ToXmlString()
        {
            StringBuilder lSB = new StringBuilder();

            lSB.Append("<p o='" + Id.ToString() + "," + CustomerId.ToString() + "," + OrgId.ToString() + "," + OffId.ToString() + "," + TermId.ToString());
            lSB.Append("," + LastRecv.Ticks.ToString() + "," + LastAlive.Ticks.ToString() + "," + (Authenticated ? "1" : "0"));
            lSB.Append("," + ((int)ConnMod).ToString() + "," + ((int)ConnType).ToString() + "," + ((int)ConnectedDevice).ToString() + "," + ((int)ConnectedAppType).ToString()
                + "," + this.ClientEndPoint + "," + this._clientIPPort 
                + "'>");
            
            if (ClientAppVer != null)
                lSB.Append(ClientAppVer.ToXmlString());
            if (ThisAuth != null)
                lSB.Append(ThisAuth.ToXmlString());

            lSB.Append("</p>");

            return lSB.ToString();
        }
    }
}
