using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Forms;
using BLUE.Abstract;
using BLUE.Abstract.Briefcase;
using BLUE.Abstract.Generic;
using BLUE.Abstract.School;
using BLUE.DB.Briefcase;
using BLUE.DB.Generic;
using BLUE.DB.Schedule;
using BLUE.Global.Abstract;
using BLUE.Global.Abstract.Generic;
using BLUE.Global.DAO.Generic;
using Npgsql;
using Xunit;
using Generic = BLUE.Common.Generic;

namespace Enterprise.Tests
{
    /// <summary>
    /// The messaging jobs (broadcasts and messages, portal items, client correspondence, links texted
    /// to patients, the working set) and the dental school's of a standalone terminal against the SQL
    /// Server stand-in. Users, patients, their contacts, students and graded forms have no save in these
    /// areas, so the rows the jobs read are written straight to the database. Each test works in an
    /// organisation and office of its own.
    /// </summary>
    public class MessagingJobTests
    {
        private static readonly Random Ids = new Random();
        private readonly int _orgId = Ids.Next(1000, int.MaxValue);
        private readonly int _officeId = Ids.Next(1000, int.MaxValue);

        public MessagingJobTests()
        {
            AppSettings.NetworkType = NetworkType.Single;
        }

        private static object Sql(string iSql, params object[] iValues)
        {
            using (var conn = new NpgsqlConnection(Environment.GetEnvironmentVariable("ENTERPRISE_DB") ?? "Host=localhost;Username=enterprise;Password=enterprise;Database=enterprise"))
            {
                conn.Open();
                var cmd = new NpgsqlCommand(iSql, conn);
                cmd.Parameters.AddWithValue("k", Ramz.spRamz);
                for (int i = 0; i < iValues.Length; i++)
                    cmd.Parameters.AddWithValue("p" + i, iValues[i]);
                return cmd.ExecuteScalar();
            }
        }

        private int AddUser(string iFirstName, string iLastName)
        {
            return (int)Sql("INSERT INTO users (firstname, lastname, org_id, off_id, usertype) VALUES (@p0, @p1, @p2, @p3, 1) RETURNING id", iFirstName, iLastName, _orgId, _officeId);
        }

        private int AddPatient(string iFirstName, string iLastName, params string[] iContacts)
        {
            int id = (int)Sql("INSERT INTO cclient (efn, eln, org_id, off_id) VALUES (encryptbypassphrase(@k, @p0), encryptbypassphrase(@k, @p1), @p2, @p3) RETURNING id",
                iFirstName, iLastName, _orgId, _officeId);
            // Each contact is "type:value", the type the code's ContactType number.
            foreach (string contact in iContacts)
                Sql("INSERT INTO cclientcontact (cclient_id, tcontact_id, value) VALUES (@p0, @p1, @p2)", id, short.Parse(contact.Split(':')[0]), contact.Split(':')[1]);
            return id;
        }

        private BroadcastItem Send(int iFromUserId, int iToUserId, int iPatientId, string iContent)
        {
            var item = new BroadcastItem { OrgId = _orgId, OffId = _officeId, ReceiverOrgId = _orgId, Content = iContent, BroadcastItemType = BroadcastItemTypes.Message };
            item.Sender.Id = iFromUserId;
            item.Receiver.Id = iToUserId;
            item.Patient.Id = iPatientId;
            item = BroadcastDAO.BroadcastItemSave(item, null, ConnectNotifyPreference.None, ConnectNotifyReason.Message, -1, false, out Exception err);
            Assert.Null(err);
            return item;
        }

        private ConnectItem SaveItem(ConnectItemTypes iType, int iUserId, int iClientId, int iRefId, string iVal, DateTime iFrom, DateTime iTo)
        {
            var item = new ConnectItem { OrgId = _orgId, OffId = _officeId, ConnectItemType = iType, UserId = iUserId, ClientId = iClientId, Val = iVal,
                DateValue = iFrom, DateValue2 = iTo, ByUserId = 7, Section = 1 };
            item.RefObj.Id = iRefId;
            item = ConnectDAO.ConnectItemSave(item, false, ConnectNotifyPreference.None, out Exception err);
            Assert.Null(err);
            return item;
        }

        /// <summary>
        /// Runs iAction, answering each message box it shows with iAnswer, and gives back their captions.
        /// </summary>
        private static List<string> Answering(DialogResult iAnswer, Action iAction)
        {
            var boxes = new List<Form>();
            using (var timer = new Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    foreach (Form box in Application.OpenForms.Cast<Form>().Except(boxes).ToList())
                    {
                        boxes.Add(box);
                        box.DialogResult = iAnswer;
                    }
                };
                timer.Start();
                iAction();
            }
            return boxes.Select(b => b.Text).ToList();
        }

        /// <summary>
        /// Twilio's messages endpoint on this machine: TWILIO_API_URL points the stand-in at it while it
        /// runs, and each text posted is kept (From, To, Body). The office texts from its number and the
        /// text's wording comes from the server texts (node 3, entry 0: "%M%"), put in a folder of its own.
        /// </summary>
        private sealed class TextReceiver : IDisposable
        {
            private readonly HttpListener _listener = new HttpListener();
            private readonly string _oldUrl = Environment.GetEnvironmentVariable("TWILIO_API_URL");
            private readonly string _oldXmlDir = FilePaths.XMLDir;
            public readonly List<NameValueCollection> Texts = new List<NameValueCollection>();

            public TextReceiver(int iOfficeId, string iNumber)
            {
                Sql("INSERT INTO broadcastnumbers (off_id, internal, number) VALUES (@p0, false, @p1)", iOfficeId, iNumber);
                FilePaths.XMLDir = Path.Combine(Path.GetTempPath(), "texts" + iOfficeId) + Path.DirectorySeparatorChar;
                Directory.CreateDirectory(FilePaths.XMLDir);
                File.WriteAllText(FilePaths.XMLDir + "ServerTxt_5.xml", "<t><n/><n/><n/><n><c>%M%</c></n></t>");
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
                catch (HttpListenerException)
                {
                }
            }

            public void Dispose()
            {
                _listener.Close();
                Environment.SetEnvironmentVariable("TWILIO_API_URL", _oldUrl);
                FilePaths.XMLDir = _oldXmlDir;
                ServerText.GetServerText();
            }
        }

        private static User Staff(int iUserId, int iOrgId, int iOfficeId)
        {
            var user = new User { Id = iUserId, UserType = UserTypes.Doctor };
            user.Org.Id = iOrgId;
            user.DefOffice.Id = iOfficeId;
            return user;
        }

        [Fact]
        public void ABroadcastToTwoStaffIsSeenByEachAndTheirMessagesReadInEachOnesThread()
        {
            int sender = AddUser("Sam", "Sender");
            var notice = BroadcastDAO.Save(new Broadcast { UserType = UserTypes.Other, OrgId = _orgId, FromUserId = sender, Message = "Fire drill at noon" },
                TimeSpan.Zero, TimeSpan.FromHours(2), out Exception err);
            Assert.Null(err);

            foreach (int staff in new[] { AddUser("Ann", "Able"), AddUser("Bob", "Baker") })
            {
                var seen = Assert.Single(BroadcastDAO.BroadcastGetForUser(Staff(staff, _orgId, _officeId), _officeId, StatusType.Active, MessageDistributionTypes.Public, out err));
                Assert.Equal(new object[] { notice.Id, "Fire drill at noon", "Sam Sender" }, new object[] { seen.Id, seen.Message, seen.FromUserName });

                var item = Send(sender, staff, -1, "Lunch moved to one");
                Assert.Equal(1, BroadcastDAO.GetNumMessages(_orgId, _officeId, staff, sender, -1, 0, MessageStatus.UnAlerted, MessageStatusUpdater.User, out err));
                var read = Assert.Single(BroadcastDAO.GetItemsSingle(_orgId, _officeId, staff, sender, -1, 0, 0, MessageStatus.All, MessageStatusUpdater.None, out err));
                Assert.Equal(new object[] { item.Id, "Lunch moved to one", "Sam", staff }, new object[] { read.Id, read.Content, read.Sender.FirstName, read.Receiver.Id });

                Assert.True(BroadcastDAO.UpdateItemStatus(item.Id, staff, MessageStatus.Read, out err));
                var stored = BroadcastDAO.BroadcastItemGetById(item.Id, out err);
                Assert.Equal(new object[] { MessageStatus.Read, staff }, new object[] { stored.MStatus, stored.Owner.Id });
                Assert.Equal(-1, BroadcastDAO.GetNumMessages(_orgId, _officeId, staff, sender, -1, 0, MessageStatus.UnAlerted, MessageStatusUpdater.User, out err));
            }
            Assert.Null(err);
        }
        [Fact]
        public void ALinkIsTextedToThePatientsPhoneFromTheOfficesNumber()
        {
            int patient = AddPatient("Jane", "Doe", "15:555-0100", "16:555-0199");
            using (var receiver = new TextReceiver(_officeId, "+15550001"))
            {
                bool sent = false;
                var boxes = Answering(DialogResult.OK, () => sent = Generic.SendLinkToClient(_orgId, _officeId, patient, "Tell us how we did: https://survey.example/1",
                    BroadcastItemTypes.Survey, ConnectNotifyReason.Survey, null, false));

                Assert.True(sent);
                Assert.Equal(new[] { "Survey" }, boxes);
                var text = Assert.Single(receiver.Texts);
                Assert.Equal(new[] { "+15550001", "555-0199", "\"Tell us how we did: https://survey.example/1\"" }, new[] { text["From"], text["To"], text["Body"] });
                var item = Assert.Single(BroadcastDAO.GetItemByType(_orgId, _officeId, patient, MessageStatus.All, BroadcastItemTypes.Survey, out Exception err));
                Assert.Equal("Tell us how we did: https://survey.example/1", item.Content);
            }
        }
        [Fact]
        public void ASmartFormLinkIsTextedOnceUnlessTheUserSendsItAgainAndNeedsAPhoneOnFile()
        {
            int user = AddUser("Sam", "Sender");
            int form = (int)Sql("INSERT INTO smartforms (org_id, name, typ) VALUES (@p0, 'Medical history', 1) RETURNING id", _orgId);
            var patient = new Client { Id = AddPatient("Jane", "Doe", "15:555-0100", "16:555-0199") };
            patient.Contacts.Add(new Contact(1, ContactType.Phone, "555-0100"));
            using (var receiver = new TextReceiver(_officeId, "+15550001"))
            {
                var boxes = Answering(DialogResult.OK, () => Generic.SendSmartForm(_orgId, _officeId, user, form, patient));
                var item = Assert.Single(BroadcastDAO.GetItemByType(_orgId, _officeId, patient.Id, MessageStatus.All, BroadcastItemTypes.SmartForm, out Exception err));
                Assert.Equal(new[] { "SmartForm" }, boxes);
                Assert.Equal(form + "|Medical history", item.FileNames);
                Assert.Contains("/resourcepage.aspx?id=", item.Content);
                Assert.Equal("\"" + item.Content + "\"", Assert.Single(receiver.Texts)["Body"]);

                bool again = true;
                boxes = Answering(DialogResult.No, () => again = Generic.SendLinkToClient(_orgId, _officeId, patient.Id, form, user, "",
                    BroadcastItemTypes.SmartForm, ConnectNotifyReason.SmartForm, null, true));
                Assert.False(again);
                Assert.Equal(new[] { "Send Link" }, boxes);
                Assert.Single(receiver.Texts);

                int noPhone = AddPatient("Joe", "Roe", "16:555-0198");
                boxes = Answering(DialogResult.OK, () => again = Generic.SendLinkToClient(_orgId, _officeId, noPhone, "Survey", BroadcastItemTypes.Survey,
                    ConnectNotifyReason.Survey, null, false));
                Assert.False(again);
                Assert.Equal(new[] { "No Mobile Number" }, boxes);
                Assert.Empty(BroadcastDAO.GetItemByType(_orgId, _officeId, noPhone, MessageStatus.All, BroadcastItemTypes.All, out err));
            }
        }

        [Fact]
        public void TheWebSendTextsTheFormLinkAfterTheCallersWords()
        {
            int user = AddUser("Sam", "Sender");
            int form = (int)Sql("INSERT INTO smartforms (org_id, name, typ) VALUES (@p0, 'Consent', 1) RETURNING id", _orgId);
            int patient = AddPatient("Jane", "Doe", "15:555-0100", "16:555-0199");
            using (var receiver = new TextReceiver(_officeId, "+15550002"))
            {
                // Standalone, no e-mail goes out, which is what the method answers.
                Assert.False(Generic.SendLinkToClientweb(_orgId, _officeId, patient, form, user, "Please sign:", "visit 3", BroadcastItemTypes.SmartForm,
                    ConnectNotifyReason.SmartForm, null, false));

                var item = Assert.Single(BroadcastDAO.GetItemByType(_orgId, _officeId, patient, MessageStatus.All, BroadcastItemTypes.SmartForm, out Exception err));
                Assert.StartsWith("Please sign: ", item.Content);
                Assert.Contains("&ref=", item.Content);
                Assert.Equal(form + "|Consent", item.FileNames);
                Assert.Equal(new[] { "+15550002", "\"" + item.Content + "\"" }, new[] { Assert.Single(receiver.Texts)["From"], receiver.Texts[0]["Body"] });
            }
        }

        [Fact]
        public void AnEConsultCalendarGetsAWeekOfWorkingHoursFromSevenToSeven()
        {
            int user = AddUser("Ann", "Able");

            Generic.CreateCalendarAndUserSchedule(_orgId, _officeId, user, CalendarTypes.Appointment);

            int calendar = Assert.Single(ScheduleDAO.CalenderGetIds(user, ProviderTypes.Provider, out Exception err));
            foreach (int day in new[] { 0, 6 })
            {
                var hours = Assert.Single(ScheduleDAO.UserSchedulesGetByCalendar(calendar, StatusType.Active, DateTime.Today.AddDays(day), out err));
                Assert.Equal(new[] { DateTime.Today.AddDays(day).AddHours(7), DateTime.Today.AddDays(day).AddHours(19) }, new[] { hours.From, hours.To });
            }
            Assert.Empty(ScheduleDAO.UserSchedulesGetByCalendar(calendar, StatusType.Active, DateTime.Today.AddDays(7), out err));
            Assert.Null(err);
        }
    }
}
