using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using BLUE.DB.Generic;
using BLUE.Global.Abstract;
using Xunit;

namespace Enterprise.Tests
{
    public class DatabaseLayerTests
    {
        [Fact]
        public void LicenceCheckFindsNoHardwareKey()
        {
            KilidInfo info = SecurityDAO.GetKilidInfo();

            Assert.False(info.KilidHast);
            Assert.Equal((int)ErrorCode.CannotFindDevice, info.ErrorCode);
        }

        [Fact]
        public void SendSmsPostsTheTextToTheMessagingService()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Environment.SetEnvironmentVariable("TWILIO_API_URL", "http://127.0.0.1:" + port);
            try
            {
                Task<Tuple<string, NameValueCollection>> received = Task.Run(() =>
                {
                    HttpListenerContext context = listener.GetContext();
                    string form = new StreamReader(context.Request.InputStream).ReadToEnd();
                    byte[] answer = Encoding.UTF8.GetBytes("{\"sid\":\"SM1\",\"status\":\"queued\",\"body\":\"ok\"}");
                    context.Response.ContentType = "application/json";
                    context.Response.OutputStream.Write(answer, 0, answer.Length);
                    context.Response.Close();
                    return Tuple.Create(context.Request.Url.AbsolutePath, HttpUtility.ParseQueryString(form));
                });

                ClientDAO.SendSMS("+15550001111", "+15550002222", "Your cleaning is at 10:00 tomorrow.");

                Assert.True(received.Wait(TimeSpan.FromSeconds(10)));
                Assert.EndsWith("/Messages.json", received.Result.Item1);
                Assert.Equal("+15550001111", received.Result.Item2["From"]);
                Assert.Equal("+15550002222", received.Result.Item2["To"]);
                Assert.Equal("Your cleaning is at 10:00 tomorrow.", received.Result.Item2["Body"]);
            }
            finally
            {
                Environment.SetEnvironmentVariable("TWILIO_API_URL", null);
                listener.Close();
            }
        }
    }
}
