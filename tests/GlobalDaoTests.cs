/*
 * Checks the log writer and the socket packet class against the real file system and a loopback
 * connection. The log test writes under the temp folder and finds its entry by a unique marker.
 * The socket test pairs a client packet and a server packet over one accepted TCP connection.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using Xunit;

namespace Enterprise.Tests
{
    public class GlobalDaoTests
    {
        /// <summary>
        /// A minimal exception type that only carries the marker text in its message.
        /// </summary>
        private class LabelPrinterException : Exception
        {
            public LabelPrinterException(string iMessage) : base(iMessage) { }
        }

        [Fact]
        public void LogDaoWritesTheEntryToTheLogFolderWhenTheTerminalMayNotLog()
        {
            FilePaths.AppPath = Path.Combine(Path.GetTempPath(), "TelnoNorTests");
            // With transmit logging off for the terminal, the test expects the entry to land as a
            // file in the log folder.
            AppSettings.Terminal.CanTxLog = false;
            // The Guid makes the marker unique, so Single finds this run's entry even if older log
            // files remain in the folder.
            string marker = "label printer jammed " + Guid.NewGuid();

            LogDAO.Write("EnterpriseTests.Print", "BLUE", new LabelPrinterException(marker));

            // Reads every log_*.xml file and requires exactly one of them to contain the marker.
            string entry = Directory.GetFiles(FilePaths.LogDir, "log_*.xml").Select(File.ReadAllText).Single(text => text.Contains(marker));
            Assert.Contains("<src>EnterpriseTests.Print</src>", entry);
            Assert.Contains("n='BLUE'", entry);
        }

        [Fact]
        public void SocketPacketSendsAMessageThatTheOtherEndReadsBackWhole()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                var client = new SocketPacket();
                Assert.True(SocketPacket.ConnectToServer(ref client, "127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port));
                // The server side of the accepted connection gets its own packet, so both ends
                // read and write through the same class.
                var server = new SocketPacket(listener.AcceptSocket());
                // The body is three times the initial buffer size plus the tags, so the receive
                // has to take in more than one buffer's worth.
                string message = "<r C='Log'>" + new string('x', 3 * SocketPacket.InitBuffSize) + "</r>";

                Assert.True(SocketPacket.SendData(ref client, SocketPacket.ToByte(message)));
                byte[] received = SocketPacket.RecieveData(ref server);

                // ToByte and FromByte must round-trip the text unchanged.
                Assert.Equal(message, SocketPacket.FromByte(received));
                client.Dispose();
                server.Dispose();
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
