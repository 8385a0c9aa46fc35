/*
 * xUnit checks for the shared settings, language text, encryption, version and socket helpers.
 * Each test drives the public static members and asserts on what comes back. Several tests change
 * process-wide static state, such as the application path, the language table and its static
 * event. Each test therefore sets what it needs before asserting rather than relying on test
 * order.
 */
using System;
using System.Net;
using System.Net.Sockets;
using BLUE.Global.Abstract;
using Xunit;

namespace Enterprise.Tests
{
    public class GlobalAbstractTests
    {
        [Fact]
        public void ServerAddressAndPortAreKeptInTheRegistry()
        {
            FilePaths.AppPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "TelnoNorTests");
            Assert.True(AppSettings.SaveServerIP("127.0.0.1"));
            Assert.True(AppSettings.SaveServerPort(5123));
            // The test expects the getters to bring back the saved values after the in-memory ones
            // are cleared to null and 0.
            AppSettings.ServerIP = null;
            AppSettings.ServerPort = 0;

            Assert.Equal("127.0.0.1", AppSettings.ServerIP);
            Assert.Equal(5123, AppSettings.ServerPort);
        }

        [Fact]
        public void LanguageTextGivesTheSetLanguageAndMarksWhatIsMissing()
        {
            bool changed = false;
            EventHandler onChange = (sender, e) => changed = true;
            // LanguageChanged is a static event, so the handler is removed in the finally block to
            // keep the closure over changed from staying subscribed after this test.
            LanguageText.LanguageChanged += onChange;
            try
            {
                // The array has exactly LangArraySize entries. Only index 1337 holds usable text,
                // 12 is empty and every other entry is null.
                var texts = new string[LanguageText.LangArraySize];
                texts[1337] = "Purchase";
                texts[12] = string.Empty;
                LanguageText.LangText = texts;

                // Assigning LangText is expected to raise LanguageChanged synchronously, before
                // this line runs.
                Assert.True(changed);
                // LangKey.VAR1337 is expected to resolve to index 1337 of the array.
                Assert.Equal("Purchase", LanguageText.GetLangText(LangKey.VAR1337));
                // Lookups that are empty (12), null (13), negative (-1) or one past the end
                // (LangArraySize) must all return the "!!!" marker instead of throwing.
                Assert.Equal("!!!", LanguageText.GetLangText(12));
                Assert.Equal("!!!", LanguageText.GetLangText(13));
                Assert.Equal("!!!", LanguageText.GetLangText(-1));
                Assert.Equal("!!!", LanguageText.GetLangText(LanguageText.LangArraySize));
            }
            finally
            {
                LanguageText.LanguageChanged -= onChange;
            }
        }

        [Fact]
        public void TransformDecryptsWhatItEncryptedOnlyWithTheSameKey()
        {
            byte[] key = Transform.RdGenKey();
            byte[] iv = Transform.RdGenInitVector();

            // The key and initialisation vector come from the class's own generators, and the same
            // pair is passed to both Encrypt and Decrypt.
            string encrypted = Transform.Encrypt("Patient chart 42", key, iv);

            Assert.NotEqual("Patient chart 42", encrypted);
            Assert.Equal("Patient chart 42", Transform.Decrypt(encrypted, key, iv));
            // A fresh key with the old vector must give different text, and Decrypt has to return
            // a value here rather than throw.
            Assert.NotEqual("Patient chart 42", Transform.Decrypt(encrypted, Transform.RdGenKey(), iv));
        }

        [Fact]
        public void AVersionsIntegersOrderAsTheVersionsDo()
        {
            var newer = new AppVersion("2022.2019.13.276");
            // The third part is higher in newer while the fourth is higher in older. A correct
            // order therefore needs the third part to outweigh any fourth part up to 999.
            var older = new AppVersion("2022.2019.12.999");

            Assert.True(AppVersion.IsAGreaterThanB(newer, older));
            // ToInt must keep the same order as IsAGreaterThanB for these two values.
            Assert.True(newer.ToInt() > older.ToInt());
            // MajorInt compares only the first part, so 2 beats 1 even though its second part, 1,
            // is below 3.
            Assert.True(new AppVersion("2.1.0.0").MajorInt() > new AppVersion("1.3.0.0").MajorInt());
        }

        [Fact]
        public void AReplyWhoseSizeCannotBeHeldEndsTheReceiveWithItsError()
        {
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                SocketPacket packet = null;
                Assert.True(SocketPacket.ConnectToServer(ref packet, "127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port));
                using (Socket peer = listener.AcceptSocket())
                {
                    // Sends a four-byte -1 in network (big-endian) order as the reply size, then
                    // closes the peer when the using block ends.
                    peer.Send(BitConverter.GetBytes(IPAddress.HostToNetworkOrder(-1)));
                }

                // The receive is expected to give up with null and leave the cause in
                // OtherException rather than throw.
                Assert.Null(SocketPacket.RecieveData(ref packet));
                Assert.NotNull(packet.OtherException);
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
