// Stand-in for the application's own server, which is not in the first commit: a plain program that
// the network client's own jobs run against on this machine. It rebuilds no server logic. Its one
// port, the one AppSettings.ServerPort names, takes both of the client's ways in: a connection that
// opens with a capital letter is a web API request (HTTP); any other speaks SocketPacket's framing
// (the length in four bytes, network order, then the text).
// - Socket: the keep-alive (CAlive), the version request (srvr.vg) and RequiresUpdate (never an
//   update) are answered. The sign-in (Auth) carries the licence and account status, so it is always
//   refused; every other command gets the protocol's error reply, <ERR>...</ERR>.
// - Web API, /Api/DAO/{class}/{method}: each request goes to the object[] overload of the DAO method
//   of that class and name (or to one whose only parameter is the out error), as the DAOs' own
//   comments say the server does, run with AppSettings.IsServer against the same database
//   (ENTERPRISE_DB). The licence and registration class, SecurityDAO, is refused. DAO/Upload and
//   DAO/Download store and serve the media files, through FileDAO, in the folder given; the log files
//   sent go to its Logs folder.
// Run: MONO_IOMAP=all mono AppServer.exe <ip> <port> <media folder>; it prints a line when it
// listens and one for each request.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Web;
using System.Xml;
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using Newtonsoft.Json;

namespace AppServer
{
    public static class Program
    {
        public static void Main(string[] iArgs)
        {
            AppSettings.IsServer = true;
            AppSettings.NetworkType = NetworkType.Network;
            FilePaths.Res = Path.GetFullPath(iArgs[2]) + "\\";
            FilePaths.LogDir = FilePaths.Res + "Logs\\";
            var listener = new TcpListener(IPAddress.Parse(iArgs[0]), int.Parse(iArgs[1]));
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            Console.WriteLine("listening on " + listener.LocalEndpoint);
            while (true)
            {
                Socket client = listener.AcceptSocket();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private static void Serve(Socket iClient)
        {
            try
            {
                var first = new byte[1];
                if (iClient.Receive(first, SocketFlags.Peek) == 0) { return; }
                if (first[0] >= 'A' && first[0] <= 'Z') { ServeWebApi(new NetworkStream(iClient)); }
                else { ServeSocket(new SocketPacket(iClient)); }
            }
            catch (Exception ex) { Console.WriteLine("dropped: " + ex.Message); }
            finally { iClient.Close(); }
        }

        private static void ServeSocket(SocketPacket iPacket)
        {
            while (true)
            {
                byte[] data = SocketPacket.RecieveData(ref iPacket);
                if (data == null || iPacket.SocException != null) { return; }
                string reply = Answer(SocketPacket.FromByte(data));
                if (reply == null || !SocketPacket.SendData(ref iPacket, SocketPacket.ToByte(reply))) { return; }
            }
        }

        /// <summary>
        /// The reply to one socket command; null for the client's disconnect, which has none.
        /// </summary>
        private static string Answer(string iCommand)
        {
            XmlElement request = null;
            try
            {
                var doc = new XmlDocument();
                doc.LoadXml(iCommand);
                request = doc.DocumentElement;
            }
            catch (XmlException) { }
            string name = request == null ? iCommand : request.GetAttribute("C");
            Console.WriteLine("socket " + name);

            switch (name)
            {
                case "CAlive":
                    return "1";
                case "srvr.vg":
                    return AppSettings.AppVer.Version;
                case "RequiresUpdate":
                    var info = new UpdateInfo(request.FirstChild);
                    info.NeedsUpdate = false;
                    info.NewVersion = info.CurrentVersion;
                    return info.ToXmlString();
                case "Auth":
                    return "<ERR>Sign-in refused: this server holds no licence for the terminal.</ERR>";
                case "DiscSngl":
                    return null;
                default:
                    return "<ERR>" + name + " is not answered by this server.</ERR>";
            }
        }

        private static void ServeWebApi(NetworkStream iStream)
        {
            string[] head = ReadHead(iStream).Split(new[] { "\r\n" }, StringSplitOptions.None);
            string[] target = head[0].Split(' ')[1].Split('?');
            string[] path = target[0].Trim('/').Split('/');
            int length = 0;
            foreach (string line in head.Skip(1))
            {
                if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase)) { length = int.Parse(line.Substring(15).Trim()); }
                if (line.StartsWith("Expect:", StringComparison.OrdinalIgnoreCase)) { Write(iStream, Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n")); }
            }
            byte[] body = new byte[length];
            for (int read = 0; read < length;) { read += iStream.Read(body, read, length - read); }
            Console.WriteLine("web " + string.Join("/", path.Skip(2).Take(2)));

            string status = "200 OK";
            byte[] reply;
            try
            {
                if (path.Length != 4 || path[0] != "Api" || path[1] != "DAO")
                {
                    status = "404 Not Found";
                    reply = Encoding.UTF8.GetBytes("No such address.");
                }
                else if (path[2] == "Upload" || path[2] == "Download")
                {
                    reply = Media(path[2], path[3], body);
                    if (reply == null) { status = "404 Not Found"; reply = new byte[0]; }
                }
                else if (path[2] == "SecurityDAO")
                {
                    status = "403 Forbidden";
                    reply = Encoding.UTF8.GetBytes("Refused: the licence and registration are not served.");
                }
                else
                {
                    string json = target.Length > 1 ? HttpUtility.ParseQueryString(target[1])["args"] : Encoding.UTF8.GetString(body);
                    reply = Encoding.UTF8.GetBytes(Dispatch(path[2], path[3], json, out Exception err));
                    if (err != null) { status = "500 Internal Server Error"; reply = Encoding.UTF8.GetBytes(err.Message); }
                }
            }
            catch (Exception ex)
            {
                status = ex is MissingMethodException ? "404 Not Found" : "500 Internal Server Error";
                reply = Encoding.UTF8.GetBytes((ex.InnerException ?? ex).Message);
            }
            Write(iStream, Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Type: application/json; charset=utf-8\r\nContent-Length: " + reply.Length + "\r\nConnection: close\r\n\r\n"));
            Write(iStream, reply);
        }

        private static string ReadHead(Stream iStream)
        {
            var head = new StringBuilder();
            while (!head.ToString().EndsWith("\r\n\r\n"))
            {
                int b = iStream.ReadByte();
                if (b < 0) { throw new IOException("The request ended early."); }
                head.Append((char)b);
            }
            return head.ToString();
        }

        private static void Write(Stream iStream, byte[] iBytes)
        {
            iStream.Write(iBytes, 0, iBytes.Length);
        }

        /// <summary>
        /// The address's last part is the request the client encrypted (type|org|office|profile|name|flag),
        /// the flag being the forced name of an upload or the thumbnail of a download. An upload answers
        /// the name it was stored under, a download the file's bytes (null when it is not there).
        /// </summary>
        private static byte[] Media(string iAction, string iRequest, byte[] iBody)
        {
            string[] f = GenericAbstract.DecryptUrlSafe(iRequest).Split('|');
            var type = (ResourceType)short.Parse(f[0]);
            int orgId = int.Parse(f[1]), offId = int.Parse(f[2]), profileId = int.Parse(f[3]);
            if (iAction == "Upload")
            {
                return Encoding.UTF8.GetBytes(FileDAO.SaveImageBytesLocal(type, orgId, offId, profileId, f[4], false, iBody, f[5] == "1"));
            }
            Exception err = null;
            return FileDAO.GetBytes(type, orgId, offId, profileId, f[4], f[5] == "1", ref err);
        }

        // The library's types, read once: every web API request looks its class up among them.
        private static readonly Lazy<Type[]> DaoTypes = new Lazy<Type[]>(() =>
        {
            try { return typeof(FileDAO).Assembly.GetTypes(); }
            catch (ReflectionTypeLoadException ex) { return ex.Types.Where(t => t != null).ToArray(); }
        });

        /// <summary>
        /// Runs the DAO method's object[] overload with the request's arguments (or the method of the
        /// out error alone) and gives back its result as JSON; the method's error comes back in oErr.
        /// </summary>
        private static string Dispatch(string iClass, string iMethod, string iJson, out Exception oErr)
        {
            Type error = typeof(Exception).MakeByRefType();
            MethodInfo method = DaoTypes.Value.Where(t => t.Name == iClass)
                .SelectMany(t => t.GetMethods(BindingFlags.Public | BindingFlags.Static))
                .FirstOrDefault(m => m.Name == iMethod && (m.GetParameters().Length == 1 ? m.GetParameters()[0].ParameterType == error
                    : m.GetParameters().Length > 1 && m.GetParameters()[0].ParameterType == typeof(object[]) && m.GetParameters()[1].ParameterType == error));
            if (method == null) { throw new MissingMethodException(iClass, iMethod); }

            // A method of the out error alone (ServerTimeGet) takes no arguments.
            ParameterInfo[] parameters = method.GetParameters();
            object[] call = new object[parameters.Length];
            int errorAt = call.Length == 1 ? 0 : 1;
            if (errorAt == 1) { call[0] = JsonConvert.DeserializeObject<object[]>(string.IsNullOrEmpty(iJson) ? "[]" : iJson); }
            for (int i = errorAt + 1; i < call.Length; i++) { call[i] = parameters[i].HasDefaultValue ? parameters[i].DefaultValue : null; }
            object result = method.Invoke(null, call);
            oErr = (Exception)call[errorAt];
            return JsonConvert.SerializeObject(result);
        }
    }
}
