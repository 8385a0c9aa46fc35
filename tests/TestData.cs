using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using BLUE.Abstract;
using BLUE.Abstract.Financial;
using BLUE.Abstract.Generic;
using BLUE.DB.Financial;
using BLUE.DB.Generic;
using BLUE.Global.Abstract;
using BLUE.Global.Abstract.Mail;
using BLUE.Global.DAO;
using Npgsql;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>
    /// What the job tests of several areas work with: offices, staff users, patients, terminals and
    /// service codes, saved through the DAOs that make them in the program; plain SQL against the
    /// database that the stand-in uses, for rows that nothing in the program writes or reads back; the
    /// test mailbox of the mail servers on this machine, and a receiver of the texts sent.
    /// </summary>
    internal static class TestData
    {
        public static Office SaveOffice(int iOrgId, string iName, string iAddress = "", int iFirstInvoiceNo = 0)
        {
            var office = OfficeDAO.OfficeSave(new Office { OrgId = iOrgId, Name = iName, AddressDB = iAddress, FirstInvNo = iFirstInvoiceNo }, out Exception err);
            Assert.Null(err);
            return office;
        }

        /// <summary>A staff user, assigned to the office given (when there is one) as its default.</summary>
        public static User SaveUser(int iOrgId, string iFirstName, string iLastName, int iOfficeId = -1, Action<User> iFill = null)
        {
            var user = new User { FirstName = iFirstName, LastName = iLastName, UserName = iFirstName + iLastName, Password = "-",
                Org = new Organization { Id = iOrgId }, DefOffice = new Office { Id = iOfficeId } };
            iFill?.Invoke(user);
            user = UserDAO.UserSave(user, out Exception err);
            Assert.Null(err);
            return user;
        }

        /// <summary>A patient, saved by user 7 with whatever iFill adds (contacts, addresses, alerts).</summary>
        public static Client SavePatient(int iOrgId, string iFirstName, string iLastName, Action<Client> iFill = null)
        {
            var client = new Client { FirstName = iFirstName, LastName = iLastName, DateOfBirth = new DateTime(1984, 5, 17) };
            client.Org.Id = iOrgId;
            iFill?.Invoke(client);
            client = ClientDAO.ClientSave(client, 7, true, true, true, true, out Exception err);
            Assert.Null(err);
            return client;
        }

        public static Terminal SaveTerminal(int iOrgId, int iOfficeId)
        {
            var terminal = TerminalDAO.Save(new Terminal { OrganizationId = iOrgId, OfficeId = iOfficeId }, out Exception err);
            Assert.Null(err);
            return terminal;
        }

        public static ServiceCode SaveServiceCode(int iOrgId, int iUserId, string iCode, double iFee, int iPricingGroupId = -1)
        {
            var code = ServiceCodeDAO.ServiceCodeSave(new ServiceCode { Code = iCode, Name = "Service " + iCode, OrgId = iOrgId, UserId = iUserId,
                VisibleToAll = true, Status = StatusType.Active, ServiceCodePricingGroupId = iPricingGroupId, PriceFrom = iFee, PriceTo = iFee }, out Exception err);
            Assert.Null(err);
            return code;
        }

        public static NpgsqlConnection Connect()
        {
            var conn = new NpgsqlConnection(Environment.GetEnvironmentVariable("ENTERPRISE_DB") ?? "Host=localhost;Username=enterprise;Password=enterprise;Database=enterprise");
            conn.Open();
            return conn;
        }

        /// <summary>Runs iSql with the arguments @p0, @p1, … and gives back the rows it returns.</summary>
        public static List<object[]> Sql(string iSql, params object[] iArgs)
        {
            using (var conn = Connect())
            using (var cmd = new NpgsqlCommand(iSql, conn))
            {
                for (int i = 0; i < iArgs.Length; i++)
                    cmd.Parameters.AddWithValue("p" + i, iArgs[i]);
                var rows = new List<object[]>();
                using (var reader = cmd.ExecuteReader())
                    while (reader.Read())
                    {
                        var row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        rows.Add(row);
                    }
                return rows;
            }
        }

        /// <summary>The mailbox of the mail servers that .ci/mail-setup sets up on this machine.</summary>
        public const string MailHost = "mail.clinicmail.example";
        public const string Mailbox = "frontdesk@clinic.test";
        public const string MailPassword = "frontdesk";

        public static EmailAccountSetting MailAccount(string iPassword = MailPassword)
        {
            return new EmailAccountSetting { EmailAddress = Mailbox, DisplayName = "Front desk", InServer = MailHost, InPort = 993, InSsl = true,
                OutServer = MailHost, OutPort = 25, InUsername = Mailbox, InPassword = iPassword, SentFolder = "Sent" };
        }

        /// <summary>
        /// The newest message of the inbox that the IMAP search finds, once it has been delivered.
        /// </summary>
        public static MailMessage Arrived(string iSearch, EmailUtil iMail = null)
        {
            iMail = iMail ?? new EmailUtil(MailAccount());
            for (int i = 0; i < 50; i++)
            {
                var page = iMail.GetMessages("INBOX", 1, 1, false, iSearch);
                Assert.Null(page.Item2);
                if (page.Item1.EmailMessages.Count > 0)
                    return page.Item1.EmailMessages[0];
                Thread.Sleep(200);
            }
            throw new TimeoutException("no message for " + iSearch);
        }

        /// <summary>
        /// Twilio's messages endpoint on this machine: TWILIO_API_URL points the stand-in at it while it
        /// runs, and each text posted is kept (From, To, Body). The office texts from its number and the
        /// text's wording comes from the server texts given (by default node 3, entry 0: "%M%"), put in a
        /// folder of their own.
        /// </summary>
        public sealed class TextReceiver : IDisposable
        {
            private readonly HttpListener _listener = new HttpListener();
            private readonly string _oldUrl = Environment.GetEnvironmentVariable("TWILIO_API_URL");
            private readonly string _oldXmlDir = FilePaths.XMLDir;
            public readonly List<NameValueCollection> Texts = new List<NameValueCollection>();

            public TextReceiver(int iOfficeId, string iNumber, string iServerTexts = "<t><n/><n/><n/><n><c>%M%</c></n></t>")
            {
                Sql("INSERT INTO broadcastnumbers (off_id, internal, number) VALUES (@p0, false, @p1)", iOfficeId, iNumber);
                FilePaths.XMLDir = Path.Combine(Path.GetTempPath(), "texts" + iOfficeId) + Path.DirectorySeparatorChar;
                Directory.CreateDirectory(FilePaths.XMLDir);
                File.WriteAllText(FilePaths.XMLDir + "ServerTxt_5.xml", iServerTexts);
                ServerText.GetServerText();
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                string url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
                probe.Stop();
                _listener.Prefixes.Add(url);
                _listener.Start();
                Environment.SetEnvironmentVariable("TWILIO_API_URL", url);
                Task.Run(() => Receive());
            }

            private void Receive()
            {
                try
                {
                    while (true)
                    {
                        var context = _listener.GetContext();
                        using (var reader = new StreamReader(context.Request.InputStream))
                            lock (Texts)
                                Texts.Add(HttpUtility.ParseQueryString(reader.ReadToEnd()));
                        byte[] answer = Encoding.UTF8.GetBytes("{\"sid\": \"SM1\", \"status\": \"queued\"}");
                        context.Response.OutputStream.Write(answer, 0, answer.Length);
                        context.Response.Close();
                    }
                }
                catch (Exception)
                {
                    // The listener was closed.
                }
            }

            public void Dispose()
            {
                _listener.Close();
                Environment.SetEnvironmentVariable("TWILIO_API_URL", _oldUrl);
                Directory.Delete(FilePaths.XMLDir, true);
                FilePaths.XMLDir = _oldXmlDir;
                ServerText.GetServerText();
            }
        }
    }
}
