/*
 * Keeps a TCP connection to one fixed endpoint and, from the loop in ReportingThread, repeatedly
 * sends an XML Alive message with the current customer, key id, terminal count and application
 * version. Connect, Send and the loop share the connected and connecting flags and the attempt
 * counter. A failed send clears the connected flag, so the next pass reconnects. The attempt count
 * also decides how long the loop sleeps. The loop ends after 51 consecutive failed connects or a
 * thread abort or interrupt, and Dispose sends a disconnect command before releasing the socket.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using BLUE.Abstract;
using BLUE.Global.Abstract;

namespace BLUE.Common.Tools
{
    public class Reporters
    {
        private IPEndPoint _endPoint = new IPEndPoint(IPAddress.Parse("203.0.113.10"), 3001);
        /// <summary>
        /// Consecutive failed connection attempts; reset to zero on a successful connect.
        /// </summary>
        private int _connectionAttemps = 0;
        /// <summary>
        /// Milliseconds the loop sleeps per pass: 5 s after a socket error, 20 s once connected, 60
        /// s after more than 10 failed attempts.
        /// </summary>
        private int _threadWait = 5000;
        public static int Terminals = 0;
        private SocketPacket _mainSocketPacket = null;
        private bool _connected = false;
        private bool _connecting = false;
        /// <summary>
        /// Set after a successful connect, so the next Connect disposes the used socket and builds
        /// a fresh one instead of reusing it.
        /// </summary>
        private bool _wasConnected = false;
        public bool RegistrationSent;
        #region PRIVATE Method: Connect()
        private void Connect(out SocketException oSocEx)
        {
            oSocEx = null;
            _connected = false;
            _connecting = true;

            if (_mainSocketPacket == null)
            {
                _mainSocketPacket = new SocketPacket();
            }
            else if (_mainSocketPacket != null && _wasConnected == true)
            {
                _mainSocketPacket.Dispose();
                _mainSocketPacket = new SocketPacket();
                _wasConnected = false;
            }

            try
            {

                // Counted before the attempt, so a throw leaves the failure recorded.
                _connectionAttemps += 1;
                _mainSocketPacket.OSocket.Connect(_endPoint);
                _connectionAttemps = 0;
                _threadWait = 20000;
                _connected = true;
                _connecting = false;
                _wasConnected = true;
            }
            catch (SocketException SEx)
            {
                oSocEx = SEx;
                _connected = false;
                _connecting = false;

            }
            catch
            {
                _connected = false;
                _connecting = false;
            }

        }//end of method Connect
        #endregion

        #region PUBLIC Method: ReportingThread() 
        public void ReportingThread()
        {

            try
            {
                SocketException tmpSocEx = null;
                int iCounter = 0;

                while (true)
                {

                    // Connects only when neither connected nor mid-attempt; Send clearing
                    // _connected is what triggers a reconnect here.
                    if (!_connected && !_connecting)
                    {
                        this.Connect(out tmpSocEx);
                    }

                    // The loop ends without sleeping once the counter reaches 51.
                    if (_connectionAttemps > 50) break;

                    // For example, the eleventh failed attempt switches the wait to 60 s and it
                    // stays there until a connect resets it to 20 s.
                    switch (_connectionAttemps > 10)
                    {
                        case (true):
                            _threadWait = 60000;
                            break;

                        default:
                            // Without a socket error the previous wait is kept, such as 20 s after
                            // a connect.
                            if (tmpSocEx != null)
                                _threadWait = 5000;
                            break;
                    }

                    if (_connected)
                    {
                        iCounter += 1;

                        // Keeps the KeyId attribute of the Alive message from being empty.
                        if (AppSession.KeyId == string.Empty) AppSession.KeyId = "-1";

                        this.sendAlive(out tmpSocEx);
                        if (sendLogs(out tmpSocEx) == true)
                            deleteLogs();
                    }

                    Thread.Sleep(_threadWait);
                } // => while circle

            }
            catch (ThreadAbortException ex)
            {
                // Abort or interrupt of the reporting thread releases the socket before the thread
                // ends.
                _mainSocketPacket.Dispose();
            }
            catch (ThreadInterruptedException ex)
            {
                _mainSocketPacket.Dispose();
            }
            catch { }
        }
        #endregion

        #region Method: Dispose
        public void Dispose()
        {
            if (_mainSocketPacket != null)
            {
                // Notifies the server before disposal; any socket error from this send is
                // discarded.
                this.SendDisconnect();
                _mainSocketPacket.Dispose();
            }
        }
        #endregion

        #region PRIVATE Method: Send() 
        /// <summary>
        /// Send commands to the currently
        /// connected server
        /// </summary>
        /// <param name="iCommand">Command to be sent</param>
        private void Send(string iCommand, out SocketException oSocEx)
        {
            oSocEx = null;

            try
            {
                // The command string is turned into bytes by SocketPacket.ToByte and kept in
                // SendBuffer before the blocking send.
                _mainSocketPacket.ClearRecieveBuffer();
                _mainSocketPacket.SendBuffer = SocketPacket.ToByte(iCommand);

                _mainSocketPacket.OSocket.Send(_mainSocketPacket.SendBuffer);
            }
            catch (SocketException SEx)
            {
                // Marks the link down so the reporting loop reconnects on its next pass.
                _connected = false;
                oSocEx = SEx;
            }

        }//end of method Send
        #endregion

        #region PUBLIC Method: SendDisconnect() 
        /// <summary>
        /// Sends some commands to the server to close the connection.	
        /// </summary>
        public void SendDisconnect()
        {
            SocketException tmpSocEx = null;

            string reposrtDisconnectMsg =
                "<root C=\"" + "Connection.Disconnect" + "\" />";

            this.Send(reposrtDisconnectMsg, out tmpSocEx);

        }
        #endregion

        #region PRIVATE Method: sendAlive() 
        private void sendAlive(out SocketException iSocEx)
        {
            StringBuilder alliveMsg = new StringBuilder();

            // Both values are -1 when no customer is current; nIS is 1 when the first terminal is
            // a server, else 0.
            int iCustomerId = AppSession.CurrentCustomer == null ? -1 : AppSession.CurrentCustomer.Id;
            int iIsServer = AppSession.CurrentCustomer == null ? -1 : (AppSession.CurrentCustomer.FirstTerminal.IsServer == true) ? 1 : 0;
            string KeyId = AppSession.KeyId;

            // For customer 7, key "-1", three terminals and a server terminal this yields <r
            // C='Alive' CustId='7' KeyId='-1' nTr='3' nIS='1'> followed by the version in a p
            // element.
            alliveMsg.Append("<r C='Alive' CustId='" + iCustomerId.ToString() +
                                    "' KeyId='" + KeyId +
                                    "' nTr='" + Reporters.Terminals.ToString() +
                                    "' nIS='" + iIsServer.ToString() + "'>");
            alliveMsg.Append("<p>" + AppSettings.AppVer.Version + "</p>");
            alliveMsg.Append("</r>");
            this.Send(alliveMsg.ToString(), out iSocEx);

        }//end of method sendAlive
        #endregion

        private bool sendLogs(out SocketException iSocEx)
        {
            iSocEx = null;
            return false;
        }

        private bool deleteLogs()
        {
            return false;
        }


        private bool SendRegistration()
        {
            return true;
        }

    }//end of class Reporters
}
