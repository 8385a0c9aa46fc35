/*
 * Runs the terminal's network client against a server process that each test starts on a free
 * local port. The tests check version replies, refused sign-ins, lost connections, the reporter's
 * heartbeat, server time, log upload and the media queue. The constructor moves the settings to a
 * sub-path of its own, saves the address, switches to network-client mode and starts the server.
 * Dispose kills the server and restores the earlier sub-path, addresses and modes. The server's
 * output lines are gathered, and tests match them by prefix to learn which requests reached it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using BLUE.Common.Tools;
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>
    /// The network terminal's client (part 007) against stubs/AppServer, the stand-in of the
    /// application's own server, which each test starts on this machine at the address and port
    /// that AppSettings reads from its settings; needs the database that stubs/SqlServer/setup
    /// creates. The settings and AppSettings are set back afterwards.
    /// </summary>
    public class NetworkClientJobTests : IDisposable
    {
        /// <summary>
        /// The server answers this request with the application's version, as the first test
        /// asserts.
        /// </summary>
        private const string VersionRequest = "<r C='srvr.vg' o=''/>";
        private static readonly Random Ids = new Random();
        /// <summary>
        /// Random organisation id in [1000, int.MaxValue), so rows one run writes to the shared
        /// database are not found by another run's queries.
        /// </summary>
        private readonly int _orgId = Ids.Next(1000, int.MaxValue);
        /// <summary>
        /// This field and the next two are read before the constructor changes them, so Dispose can
        /// put them back.
        /// </summary>
        private readonly string _registrySubPath = Tools.RegistrySubPath;
        private readonly NetworkType _networkType = AppSettings.NetworkType;
        private readonly bool _isServer = AppSettings.IsServer;
        /// <summary>
        /// Output lines of the server process. They are written from the process's event thread and
        /// read from the test thread, so every access takes the lock.
        /// </summary>
        private readonly List<string> _served = new List<string>();
        private Process _server;

        public NetworkClientJobTests()
        {
            FilePaths.AppPath = Path.Combine(Path.GetTempPath(), "TelnoNorTests");
            Tools.RegistrySubPath = nameof(NetworkClientJobTests);
            // Binding to port 0 makes the system pick a free port. The listener is stopped right
            // after the port is saved, so the server process can bind that same port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            AppSettings.SaveServerIP("127.0.0.1");
            AppSettings.SaveServerPort(((IPEndPoint)probe.LocalEndpoint).Port);
            probe.Stop();
            // Clears the cached addresses after the sub-path and port changed, so no address from
            // the earlier settings stays set.
            ReloadAddresses();
            AppSettings.NetworkType = NetworkType.Network;
            AppSettings.IsServer = false;
            // If the server fails to start, the constructor throws and xUnit does not call Dispose
            // for this instance, so it is called here to restore the settings first.
            try
            {
                StartServer();
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        private void StartServer()
        {
            // Cleared so that a restarted server's lines are not mixed with those of the previous
            // process, and Served sees only the new ones.
            lock (_served) { _served.Clear(); }
            string media = Path.Combine(Path.GetTempPath(), "AppServerMedia");
            // Arguments to the server are the saved IP, the saved port and the folder it keeps
            // uploaded media and logs in. The folder is quoted in case the temp path has spaces.
            _server = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AppServer.exe") + "\" " + AppSettings.ServerIP + " " + AppSettings.ServerPort + " \"" + media + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
            // A null Data marks the end of the stream, so it is not stored.
            _server.OutputDataReceived += (sender, e) => { lock (_served) { if (e.Data != null) _served.Add(e.Data); } };
            _server.BeginOutputReadLine();
            // The server is ready only once it has printed a line starting with "listening". Tests
            // must not connect before that.
            Assert.True(WaitFor(() => Served("listening")));
        }

        public void Dispose()
        {
            StopServer();
            Tools.RegistrySubPath = _registrySubPath;
            ReloadAddresses();
            AppSettings.NetworkType = _networkType;
            AppSettings.IsServer = _isServer;
        }

        /// <summary>
        /// Sets every address and port back to null or zero, and drops the shared main SocketBase,
        /// so the next connection is not made with a socket built for the other settings.
        /// </summary>
        private static void ReloadAddresses()
        {
            AppSettings.ServerIP = null;
            AppSettings.ServerPort = 0;
            AppSettings.MediaServerIP = null;
            AppSettings.MediaServerPort = 0;
            AppSettings.RelayServerIP = null;
            AppSettings.RelayServerPort = 0;
            SocketBase.MainSocketBase = null;
        }

        private void StopServer()
        {
            // The check avoids killing a process that has already exited, for example one that a
            // test stopped by calling StopServer itself.
            if (!_server.HasExited)
            {
                _server.Kill();
                _server.WaitForExit();
            }
        }

        private bool Served(string iLine)
        {
            // Matches by prefix, so "socket Auth" also matches a line that carries more text after
            // the command name.
            lock (_served) { return _served.Any(s => s.StartsWith(iLine)); }
        }

        /// <summary>
        /// Waits as a terminal's window does, handling its messages meanwhile: the web client
        /// reports back through them once a window has been made on this thread.
        /// </summary>
        private static bool WaitFor(Func<bool> iDone, int iSeconds = 10)
        {
            // Polls every 20 ms until the condition holds or the time runs out. The condition is
            // checked once more at the end, so one that turns true just at the limit still counts.
            var watch = Stopwatch.StartNew();
            while (!iDone() && watch.Elapsed < TimeSpan.FromSeconds(iSeconds))
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return iDone();
        }

        /// <summary>
        /// Runs the call on this thread as a user would sit through it: every message box it shows
        /// is closed (as Cancel). Gives back the captions of the boxes.
        /// </summary>
        private static List<string> AnswerDialogs(Action iCall)
        {
            var seen = new List<string>();
            // A Windows Forms timer ticks only while this thread handles messages, which is inside
            // the modal loop of any dialog the call opens. That lets the tick close the dialog
            // while the call is still blocked in it.
            using (var timer = new System.Windows.Forms.Timer { Interval = 100 })
            {
                timer.Tick += (sender, e) =>
                {
                    // VSocket forms are left open because they are the client's own window, not a
                    // dialog. ToList copies the set before closing, since closing changes
                    // Application.OpenForms.
                    foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Visible && f.Modal && !(f is VSocket)).ToList())
                    {
                        seen.Add(form.Text);
                        // A modal form closed this way returns Cancel to the code that showed it.
                        form.Close();
                    }
                };
                timer.Start();
                iCall();
            }
            return seen;
        }

        private static UpdateInfo ThisVersion()
        {
            // Reports the running version as the current one, so the server, holding the same
            // version, should answer that no update is needed.
            return new UpdateInfo { CurrentVersion = new AppVersion(AppSettings.AppVer.Version) };
        }

        [Fact]
        public void ATerminalConnectsAsksTheServerAndKeepsTheConnectionAlive()
        {
            // The third argument is false here. The sign-in test passes true and expects the
            // server to log an Auth request.
            var socket = new VSocket(AppSettings.ServerIP, AppSettings.ServerPort, false);
            try
            {
                Assert.Equal(AppSettings.AppVer.Version, socket.SocketSend(VersionRequest, out Exception err));
                Assert.Null(err);
                Assert.False(socket.RequiresUpdate(ThisVersion(), out err).NeedsUpdate);
                Assert.Null(err);

                // Read after the VSocket has connected; the test relies on the shared main socket
                // being usable at this point.
                var main = SocketBase.MainSocketBase;
                Assert.Equal(AppSettings.AppVer.Version, main.SendRecieveString(VersionRequest, out err));
                Assert.Null(err);
                UpdateInfo update = SocketBase.RequiresUpdate(main, ThisVersion(), out err);
                Assert.Null(err);
                Assert.False(update.NeedsUpdate);
                Assert.Equal(AppSettings.AppVer.Version, update.NewVersion.Version);
                Assert.True(SocketBase.ConnectedToCPServers());

                // Ten seconds after its last request the terminal's keep-alive goes out.
                Assert.True(WaitFor(() => Served("socket CAlive"), 15));
            }
            finally
            {
                socket.Dispose();
            }
        }

        [Fact]
        public void TheSignInIsAlwaysRefusedAndOtherCommandsGetTheErrorReply()
        {
            var socket = new VSocket(AppSettings.ServerIP, AppSettings.ServerPort, true);
            // Keep-alive is stopped so that no CAlive traffic reaches the server during the test.
            socket.StopAlive();
            // Started as an empty string rather than null, so Assert.Null below proves that
            // SocketSend returned null rather than the variable being left unset.
            string reply = "";
            SocketException socErr = null;
            try
            {
                List<string> boxes = AnswerDialogs(() => reply = socket.SocketSend(VersionRequest, out Exception err, out socErr));

                Assert.Null(reply);
                Assert.Equal(SocketError.AccessDenied, socErr.SocketErrorCode);
                // Exactly one message box is expected for the refusal, and the version request
                // must never reach the server after the refused Auth.
                Assert.Single(boxes);
                Assert.True(Served("socket Auth"));
                Assert.False(Served("socket srvr.vg"));
            }
            finally
            {
                socket.Dispose();
            }

            // SocketBase's own sign-in on a connection of its requests is refused as well.
            var main = new SocketBase(AppSettings.ServerIP, AppSettings.ServerPort);
            Exception refused = null;
            byte[] answered = null;
            var done = new ManualResetEventSlim();
            // Either callback sets the event, so the wait below ends on an error as well as on a
            // reply.
            main.TransferError = e => { refused = e; done.Set(); };
            main.TransferComplete = d => { answered = d; done.Set(); };
            main.SendAsync(VersionRequest);
            Assert.True(WaitFor(() => done.IsSet));
            Assert.Null(answered);
            // The refusal surfaces as a SocketException carrying this error code.
            Assert.Equal(10061, ((SocketException)refused).ErrorCode);

            // Sent on the same SocketBase. The server's error reply comes back as the exception's
            // message, and the return value is null.
            Assert.Null(main.SendRecieveString("<r C='q.gbi' o='1' />", out Exception other));
            Assert.Equal("<ERR>q.gbi is not answered by this server.</ERR>", other.Message);
            Assert.Null(GenericWebApi.SendWebApiRequest("DAO", new MethodCaller("SecurityDAO", "GetRegistration"), "[true]", MethodType.Post, out Exception licence));
            // The web API refuses the call with HTTP 403, which shows up as a WebException with a
            // Forbidden response.
            Assert.Equal(HttpStatusCode.Forbidden, ((HttpWebResponse)((WebException)licence).Response).StatusCode);
        }

        [Fact]
        public void ALostConnectionIsReportedAndTheTerminalGivesUpWhenTheUserCancels()
        {
            var socket = new VSocket(AppSettings.ServerIP, AppSettings.ServerPort, false);
            // Keep-alive is stopped so that only the send below notices that the server is gone.
            socket.StopAlive();
            bool cancelled = false;
            socket.CommunicationCancelled += s => cancelled = true;
            var main = new SocketBase(AppSettings.ServerIP, AppSettings.ServerPort);
            try
            {
                // Both clients are proven connected first, so the later failures can only come
                // from stopping the server.
                Assert.NotNull(socket.SocketSend(VersionRequest, out Exception err));
                Assert.NotNull(main.SendRecieveString(VersionRequest, out err));

                StopServer();
                string reply = "";
                List<string> seen;
                // A real window is shown so the connection-lost notice has a window to cover and
                // place itself over.
                using (var window = new Form { ClientSize = new System.Drawing.Size(300, 200) })
                {
                    window.Show();
                    // The terminal's window lays the connection-lost notice over itself meanwhile.
                    VSocketDelegate notice = VSocketDelegate.CreateWrapper(window, 60);
                    notice.Show(window);
                    seen = AnswerDialogs(() => reply = socket.SocketSend(VersionRequest, out err));
                    // The notice covers the window's client area: its top-left corner sits at the
                    // client origin in screen coordinates, and its size equals the client size.
                    Assert.Equal(window.PointToScreen(System.Drawing.Point.Empty), notice.Location);
                    Assert.Equal(window.ClientSize, notice.Size);
                    Assert.Equal(0.6, notice.Opacity, 2);
                    Assert.Equal("Connection lost!\nAttempting to reconnect...", notice.Msg);
                    notice.Close();
                }

                // The terminal tries to connect again 20 times, then asks whether to go on; the user cancels.
                Assert.Null(reply);
                Assert.Equal("Null Result", err.Message);
                // Only one dialog, captioned "Connection Failed", is expected; closing it as
                // Cancel is the user's cancel that raises CommunicationCancelled.
                Assert.Equal(new[] { "Connection Failed" }, seen);
                Assert.True(cancelled);
                // The SocketBase fails in the same way once the server has stopped, and
                // ConnectedToCPServers then reports no connection.
                Assert.Null(main.SendRecieveString(VersionRequest, out err));
                Assert.Equal("Null Result", err.Message);
                Assert.False(SocketBase.ConnectedToCPServers());
            }
            finally
            {
                socket.Dispose();
                main.Dispose();
            }
        }

        [Fact]
        public void TheReporterSendsItsHeartbeatAndSaysWhenItDisconnects()
        {
            // Reporters names the monitoring server's address itself; the test points it at a
            // listener of its own, so that no run calls that address.
            var monitor = new TcpListener(IPAddress.Loopback, 0);
            monitor.Start();
            var reporter = new Reporters();
            // Overwrites the reporter's private target endpoint through reflection with the local
            // listener's address. The field name must match Reporters' field, or GetField returns
            // null and this line throws.
            typeof(Reporters).GetField("_endPoint", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(reporter, monitor.LocalEndpoint);
            // Runs on a background thread so that a reporter still looping cannot keep the test
            // process alive.
            var thread = new Thread(reporter.ReportingThread) { IsBackground = true };
            thread.Start();
            try
            {
                // Blocks until the reporter connects. The 10-second receive timeout makes a silent
                // reporter fail the test instead of hanging it.
                using (Socket peer = monitor.AcceptSocket())
                {
                    peer.ReceiveTimeout = 10000;
                    var buffer = new byte[4096];
                    // Assumes that the whole heartbeat arrives in the first Receive.
                    string alive = Encoding.UTF8.GetString(buffer, 0, peer.Receive(buffer));
                    // Disposing the reporter must send the disconnect message and close the
                    // connection. The loop below reads until Receive returns 0, which means the
                    // peer has closed its side.
                    reporter.Dispose();
                    var rest = new StringBuilder();
                    for (int n; (n = peer.Receive(buffer)) > 0;) { rest.Append(Encoding.UTF8.GetString(buffer, 0, n)); }

                    Assert.StartsWith("<r C='Alive' CustId=", alive);
                    Assert.EndsWith("<p>" + AppSettings.AppVer.Version + "</p></r>", alive);
                    Assert.Equal("<root C=\"Connection.Disconnect\" />", rest.ToString());
                }
            }
            finally
            {
                // Interrupts the reporter thread in case it is still blocked or sleeping.
                thread.Interrupt();
                monitor.Stop();
            }
        }

        private MediaQueue Queue(int iTerminalId, string iFilename, StatusType iStatus)
        {
            // Every entry uses the test's organisation id, office 1 and profile 2. A new entry is
            // assigned a positive Id, which StatusOf uses to read it back.
            MediaQueue queued = QueueDAO.MediaQueueSave(new MediaQueue { OrgId = _orgId, OffId = 1, ProfileId = 2, TerminalId = iTerminalId, ResourceType = ResourceType.ClientImage, Filename = iFilename, Status = iStatus }, out Exception err);
            Assert.Null(err);
            Assert.True(queued.Id > 0);
            return queued;
        }

        private static StatusType StatusOf(MediaQueue iQueued)
        {
            // The error is not checked here; a failed read would surface as a null reference on
            // Status.
            return QueueDAO.GetById(iQueued.Id, out Exception err).Status;
        }

        /// <summary>
        /// The office's server, where the enterprise service's queue runs: its DAOs reach the
        /// database themselves, its uploads go to the application server.
        /// </summary>
        private static void OnTheOfficeServer()
        {
            AppSettings.NetworkType = NetworkType.Enterprise;
            AppSettings.IsServer = true;
        }

        private byte[] Download(ResourceType iType, string iFilename)
        {
            // Either callback sets the event. On error, bytes stays null, so the caller's equality
            // assertion fails instead of timing out.
            var media = new MediaManager();
            byte[] bytes = null;
            var done = new ManualResetEventSlim();
            media.TransferComplete = d => { bytes = d; done.Set(); };
            media.TransferError = e => done.Set();
            media.GetByBytesAsync(iType, _orgId, 1, 2, iFilename, false, false);
            Assert.True(WaitFor(() => done.IsSet));
            media.Dispose();
            return bytes;
        }

        // Server time and log upload in network-client mode
        [Fact]
        public void TheServerGivesItsTimeAndKeepsTheLogFileSentToIt()
        {
            // Taken before the calls, so both server times must lie between this and the moment of
            // each check. That holds because the server runs on the same machine.
            DateTime before = DateTime.Now;
            DateTime server = GenericDAO.ServerTimeAsDateTime(out Exception err);
            Assert.Null(err);
            DateTime asClient = GenericDAO.ServerTimeAsClientDateTime(out err);
            Assert.Null(err);
            Assert.InRange(server, before, DateTime.Now);
            Assert.InRange(asClient, before, DateTime.Now);
            Assert.True(Served("web GenericDAO/ServerTimeGet") && Served("web GenericDAO/ServerTimeAsClient"));
            Assert.True(GenericDAO.CanPingServer());

            Assert.True(GenericDAO.SendLogFile(_orgId, 2, 5, 1, "<log>server " + _orgId + "</log>", out err));
            Assert.Null(err);
            // The server writes logs into a folder named by the day, under its media folder. The
            // file name carries the values passed to SendLogFile, and Single requires that exactly
            // one file matches.
            string day = Path.Combine(Path.GetTempPath(), "AppServerMedia", "Logs", DateTime.Now.ToString("MM-dd-yy"));
            Assert.Equal("<log>server " + _orgId + "</log>", File.ReadAllText(Directory.GetFiles(day, "XLog_1_" + _orgId + "_2_5_Log_*.xml").Single()));
        }

        [Fact]
        public void AQueuedFileIsUploadedByTheQueueMarkedReceivedAndDownloadedAgain()
        {
            int terminalId = Ids.Next(1000, int.MaxValue);
            string filename = "scan" + _orgId + ".jpg";
            byte[] scan = Encoding.UTF8.GetBytes("scan " + _orgId);
            // A network terminal holds the file and queues it through the server's web API.
            FileDAO.SaveBytesLocal(ResourceType.ClientImage, _orgId, 1, 2, filename, scan);
            MediaQueue queued = Queue(terminalId, filename, StatusType.Active);
            // In network-client mode the entry is saved through the server's web API, which the
            // server's output confirms.
            Assert.True(Served("web QueueDAO/MediaQueueSave"));

            OnTheOfficeServer();
            using (var queue = new QueueBase(_orgId, 1, terminalId, false, null))
            {
                queue.UpdateQueues();
                // The queue round runs asynchronously, so the status is polled until the upload
                // marks the entry Received.
                Assert.True(WaitFor(() => StatusOf(queued) == StatusType.Received));
            }
            Assert.True(Served("web Upload"));

            // Switched back to network-client mode, so the downloads below go through the server.
            AppSettings.NetworkType = NetworkType.Network;
            AppSettings.IsServer = false;
            Assert.Equal(scan, Download(ResourceType.ClientImage, filename));
            byte[] note = Encoding.UTF8.GetBytes("note " + _orgId);
            var uploader = new VFileUploader();
            uploader.UploadByte(_orgId, 1, 2, "note" + _orgId + ".txt", note);
            uploader.DisposeFileUploader();
            // After the upload the uploader keeps the same file name, which is then used to
            // download the note.
            Assert.Equal("note" + _orgId + ".txt", uploader.Filename);
            Assert.Equal(note, Download(ResourceType.Media, uploader.Filename));

            // A list of downloads is taken one after the other.
            var receiver = new Receiver();
            var media = new MediaManager();
            // The same image is requested twice, so the order scan, note, scan below shows the
            // requests are answered in list order.
            media.AddListOfItemsToProcess(new[] { (ResourceType.ClientImage, filename), (ResourceType.Media, uploader.Filename), (ResourceType.ClientImage, filename) }
                .Select(f => new ResourceRequest { ResType = f.Item1, OrgId = _orgId, OffId = 1, ProfileId = 2, Filename = f.Item2, MediaDir = MediaDirection.Download, Sender = receiver }).ToList());
            Assert.True(WaitFor(() => receiver.Received.Count == 3));
            media.Dispose();
            Assert.Equal(new[] { scan, note, scan }, receiver.Received);
        }

        /// <summary>
        /// Collects each download in arrival order. An error adds null, so a failure still counts
        /// toward the three awaited and then fails the comparison.
        /// </summary>
        private class Receiver : IAsyncVMedia
        {
            public readonly List<byte[]> Received = new List<byte[]>();
            public void DownloadStarted() { }
            public void WaitingForDownload() { }
            public void OnProgress(int iTotal, int iRemaining) { }
            public void OnComplete(ResourceRequest iResourceRequest, byte[] iData) { Received.Add(iData); }
            public void OnError(Exception iException) { Received.Add(null); }
        }

        [Fact]
        public void TheQueueDropsAnEntryWhoseFileIsGoneAndTakesOnlyItsTerminalsWaitingEntries()
        {
            OnTheOfficeServer();
            int terminalId = Ids.Next(1000, int.MaxValue);
            // This file was never saved locally, so the queue should mark its entry Deleted.
            MediaQueue gone = Queue(terminalId, "gone" + _orgId + ".jpg", StatusType.Active);
            // An entry with an empty file name is expected to end as QueueItemsSubQueued.
            MediaQueue nested = Queue(terminalId, "", StatusType.Active);
            FileDAO.SaveBytesLocal(ResourceType.ClientImage, _orgId, 1, 2, "other" + _orgId + ".jpg", new byte[] { 1 });
            // This entry belongs to the next terminal id, and the one after it is already
            // Received. The queue for this terminal must leave both unchanged and upload nothing.
            MediaQueue otherTerminal = Queue(terminalId + 1, "other" + _orgId + ".jpg", StatusType.Active);
            MediaQueue received = Queue(terminalId, "other" + _orgId + ".jpg", StatusType.Received);

            using (var queue = new QueueBase(_orgId, 1, terminalId, false, null))
            {
                // Three rounds run, so the asserts below hold after repeated rounds and not only
                // after the first.
                queue.UpdateQueues();
                queue.UpdateQueues();
                queue.UpdateQueues();
            }

            Assert.Equal(StatusType.Deleted, StatusOf(gone));
            Assert.Equal(StatusType.QueueItemsSubQueued, StatusOf(nested));
            Assert.Equal(StatusType.Active, StatusOf(otherTerminal));
            Assert.Equal(StatusType.Received, StatusOf(received));
            Assert.False(Served("web Upload"));
        }

        [Fact]
        public void WhileTheServerIsGoneTheFailedUploadIsLoggedAndTheEntryWaitsForTheNextRound()
        {
            OnTheOfficeServer();
            int terminalId = Ids.Next(1000, int.MaxValue);
            string filename = "scan" + _orgId + ".jpg";
            FileDAO.SaveBytesLocal(ResourceType.ClientImage, _orgId, 1, 2, filename, new byte[] { 1, 2 });
            MediaQueue queued = Queue(terminalId, filename, StatusType.Active);
            // One second earlier than now, so a log file written in the same second is not missed
            // by the time comparison below.
            DateTime start = DateTime.Now.AddSeconds(-1);
            StopServer();

            using (var queue = new QueueBase(_orgId, 1, terminalId, true, null))
            {
                queue.UpdateQueues();
                // The failed upload must leave a log file newer than the start time whose text
                // names ImageRelayer as its source.
                Assert.True(WaitFor(() => Directory.GetFiles(FilePaths.LogDir, "log_*.xml").Where(f => File.GetLastWriteTime(f) >= start)
                    .Any(f => File.ReadAllText(f).Contains("<src>ImageRelayer</src>"))));
                // The failure must not change the entry, so the next round can try it again.
                Assert.Equal(StatusType.Active, StatusOf(queued));

                // Restarting the server clears the collected lines. The next round must then
                // upload the waiting entry and mark it Received.
                StartServer();
                queue.UpdateQueues();
                Assert.True(WaitFor(() => StatusOf(queued) == StatusType.Received));
            }
        }
    
        [Fact]
        public void TheQueueListsHigherPrioritiesFirstAndFollowsAnEntryToAnotherTerminal()
        {
            OnTheOfficeServer();
            int terminalId = Ids.Next(1000, int.MaxValue);
            MediaQueue first = Queue(terminalId, "first" + _orgId + ".jpg", StatusType.Active);
            MediaQueue second = Queue(terminalId, "second" + _orgId + ".jpg", StatusType.Active);

            Assert.True(QueueDAO.UpdatePriority(second.Id, PriorityTypes.High, out Exception err));
            // Listing Active entries for the organisation puts the High-priority entry before the
            // one added first.
            Assert.Equal(new[] { second.Id, first.Id }, QueueDAO.GetByStatus(_orgId, StatusType.Active, out err).Select(q => q.Id));
            // Moves the first entry to the next terminal id and passes the current terminal, which
            // is then read back as LastTerminalId.
            Assert.True(QueueDAO.UpdateTerminalId(first.Id, terminalId + 1, terminalId, out err));

            Assert.Null(err);
            Assert.Equal(new[] { second.Id }, QueueDAO.GetByTerId(terminalId, StatusType.Active, out err).Select(q => q.Id));
            MediaQueue moved = QueueDAO.GetById(first.Id, out err);
            Assert.Equal(new[] { terminalId + 1, terminalId }, new[] { moved.TerminalId, moved.LastTerminalId });
            // Looking up the entry for profile 2 gives the high-priority second entry.
            Assert.Equal(second.Id, QueueDAO.GetId(_orgId, 2, 0, ResourceType.ClientImage, out err).Id);
            // A file with an entry in another status than Available or CheckingIn is not valid; one with none is.
            Assert.False(QueueDAO.IsQueueItemValid(_orgId, 1, "first" + _orgId + ".jpg"));
            // An office id of -1 and a file with no queue entry still count as valid.
            Assert.True(QueueDAO.IsQueueItemValid(_orgId, -1, "third" + _orgId + ".jpg"));
        }
    }
}
