using System;
using System.Collections.Generic;
using BLUE.Abstract;
using BLUE.Abstract.Financial;
using BLUE.Abstract.Generic;
using BLUE.DB.Financial;
using BLUE.DB.Generic;
using BLUE.Global.Abstract;
using BLUE.Global.DAO;
using Npgsql;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>
    /// What the job tests of several areas work with: offices, staff users, patients, terminals and
    /// service codes, saved through the DAOs that make them in the program; and plain SQL against the
    /// database that the stand-in uses, for rows that nothing in the program writes or reads back.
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
    }
}
