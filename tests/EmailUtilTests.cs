using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using BLUE.Global.Abstract.Mail;
using Xunit;

namespace Enterprise.Tests
{
    public class EmailUtilTests
    {
        private const string Message =
            "From: Anna Berg <anna@example.com>\r\n" +
            "To: front@example.com\r\n" +
            "Subject: Results\r\n" +
            "Content-Type: multipart/mixed; boundary=\"b1\"\r\n" +
            "\r\n" +
            "--b1\r\n" +
            "Content-Type: text/plain\r\n" +
            "\r\n" +
            "Hello from the lab\r\n" +
            "--b1\r\n" +
            "Content-Type: application/octet-stream; name=\"x.bin\"\r\n" +
            "Content-Disposition: attachment; filename=\"x.bin\"\r\n" +
            "Content-Transfer-Encoding: base64\r\n" +
            "\r\n" +
            "eHJheQ==\r\n" +
            "--b1--\r\n";

        /// <summary>
        /// A one-message IMAP mailbox on the loopback address, for one session.
        /// </summary>
        private static int ServeMailbox()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                using (TcpClient client = listener.AcceptTcpClient())
                using (NetworkStream stream = client.GetStream())
                {
                    var reader = new StreamReader(stream, Encoding.ASCII);
                    Action<string> send = text => { byte[] b = Encoding.ASCII.GetBytes(text); stream.Write(b, 0, b.Length); };
                    send("* OK IMAP ready\r\n");
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        string[] words = line.Split(' ');
                        string tag = words[0];
                        switch (words[1].ToUpperInvariant())
                        {
                            case "SELECT":
                                send("* 1 EXISTS\r\n* OK [UIDNEXT 43] Predicted next UID\r\n" + tag + " OK SELECT completed\r\n");
                                break;
                            case "STATUS":
                                send("* STATUS \"INBOX\" (MESSAGES 1 UNSEEN 1)\r\n" + tag + " OK STATUS completed\r\n");
                                break;
                            case "FETCH":
                                send("* 1 FETCH (FLAGS (\\Seen) UID 42 BODY[] {" + Message.Length + "}\r\n" + Message + ")\r\n" + tag + " OK FETCH completed\r\n");
                                break;
                            case "LOGOUT":
                                return;
                            default:
                                send(tag + " OK completed\r\n");
                                break;
                        }
                    }
                }
                listener.Stop();
            }) { IsBackground = true }.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        [Fact]
        public void GetMessagesReadsAPageOfMessagesWithTheirParts()
        {
            var account = new EmailAccountSetting { InServer = "127.0.0.1", InPort = ServeMailbox(), InUsername = "front", InPassword = "pw", EmailAddress = "front@example.com" };
            var mail = new EmailUtil(account);

            var result = mail.GetMessages("INBOX", 1, 20, false, null);

            Assert.Null(result.Item2);
            MessageFetchResponse page = result.Item1;
            Assert.Equal(43, page.UidNext);
            Assert.Equal(1, page.NumTotalMessages);
            Assert.Equal(1, page.NumUnseen);
            MailMessage message = Assert.Single(page.EmailMessages);
            Assert.Equal(42, message.Uid);
            Assert.True(message.Seen);
            Assert.Equal("Results", message.Subject);
            Assert.Equal("anna@example.com", message.Sender.Address);
            Assert.Equal("front@example.com", message.EmailAddress);
            Assert.Contains("Hello from the lab", message.Body);
            Attachment attachment = Assert.Single(message.Attachments);
            Assert.Equal("x.bin", attachment.Filename);
            Assert.Equal("xray", Encoding.ASCII.GetString(attachment.GetData()));
        }
    }
}
