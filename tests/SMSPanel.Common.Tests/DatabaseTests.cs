/*
 * Tests the library's database calls against SqlServerStub. A fixture starts the TDS server on
 * port 14330 with two lines in its SMSLines file. The tests call QuickLog, AuditHelper and
 * CommonHelper, then check what the in-memory database holds or returns. NoDatabaseTests checks
 * the answers when nothing is listening. Both classes share the "database" collection, so xUnit
 * does not run them at the same time.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SMSPanel.Common.Enums;
using SqlServerStub;
using Xunit;

namespace SMSPanel.Common.Tests
{
    public sealed class SqlServerStubFixture : IDisposable
    {
        public TdsServer Server { get; }

        public SqlServerStubFixture()
        {
            var linesFile = Path.GetTempFileName();
            // Number 90001234 maps to route id 9 and 20004567 to 2, which
            // StringToSmsRoute_ReadsTheLinesTable expects as Route9000 and Route2000.
            File.WriteAllText(linesFile, "90001234\t9\n20004567\t2\n");
            // the port of SmsPanelContext in App.config
            Server = new TdsServer(14330, new SmsPanelDatabase(linesFile));
            Server.Start();
        }

        public void Dispose() => Server.Dispose();
    }

    [Collection("database")]
    public class DatabaseTests : IClassFixture<SqlServerStubFixture>
    {
        private readonly SmsPanelDatabase _database;

        public DatabaseTests(SqlServerStubFixture fixture)
        {
            // The tests check rows straight from the fixture's in-memory database instead of
            // querying through SQL.
            _database = fixture.Server.Database;
        }

        [Fact]
        public void QuickLog_LogThenExists()
        {
            QuickLog.Log("send", "to 09121234567");
            Assert.True(QuickLog.Exists("send", "to 09121234567"));
            Assert.False(QuickLog.Exists("send", "to 09351234567"));
        }

        [Fact]
        public async Task Audit_Insert_StoresTheRow()
        {
            // At 5000 characters the data is longer than a sized nvarchar's 4000, so the test
            // checks that long data arrives whole.
            var data = new string('x', 5000);
            var time = new DateTime(2024, 5, 6, 7, 8, 9);
            await AuditHelper.Audit_Insert(new Audit { SessionID = "s1", AuditID = "a1", IPAddress = "127.0.0.1", UserName = "ali", URLAccessed = "/send", TimeAccessed = time, Data = data });
            // This audit leaves IPAddress and URLAccessed unset; only its row and data are
            // checked.
            await AuditHelper.Audit_Insert(new Audit { SessionID = "s2", AuditID = "a2", UserName = "sara", TimeAccessed = time, Data = "<b>short</b>" });

            var audit = _database.Audits.Single(a => (string)a["sessionID"] == "s1");
            Assert.Equal(("a1", "ali", "/send", time, data), ((string)audit["auditID"], (string)audit["userName"], (string)audit["urlAccessed"], (DateTime)audit["timeAccessed"], (string)audit["data"]));
            Assert.Equal("<b>short</b>", _database.Audits.Single(a => (string)a["sessionID"] == "s2")["data"]);
        }

        [Fact]
        public async Task Audit_Insert_WithoutAuditIdLogsTheError()
        {
            await AuditHelper.Audit_Insert(new Audit { SessionID = "no-id", TimeAccessed = DateTime.Now });
            // An audit without AuditID stores no row, and the logged error text is compared with
            // the message of a NullReferenceException that is provoked just to read it.
            Assert.DoesNotContain(_database.Audits, a => (string)a["sessionID"] == "no-id");
            var error = Assert.Throws<NullReferenceException>(() => ((string)null).ToString()).Message;
            Assert.True(QuickLog.Exists("Audit_Insert error", error));
        }

        [Fact]
        public void StringToSmsRoute_ReadsTheLinesTable()
        {
            Assert.Equal(SMSRoutes.Route9000, CommonHelper.StringToSmsRoute("90001234"));
            Assert.Equal(SMSRoutes.Route2000, CommonHelper.StringToSmsRoute("20004567"));
            // A number absent from the file gives an empty result set, which StringToSmsRoute must
            // turn into Unknown.
            Assert.Equal(SMSRoutes.Unknown, CommonHelper.StringToSmsRoute("90009999"));
        }

        [Fact]
        public void GetRabbitUniqID_CountsUp()
        {
            var first = CommonHelper.GetRabbitUniqID();
            Assert.True(first > 0);
            // Tests in one class run one at a time and the collection keeps the other class out,
            // so no other call takes an id between these two.
            Assert.Equal(first + 1, CommonHelper.GetRabbitUniqID());
        }
    }

    [Collection("database")]
    public class NoDatabaseTests : IDisposable
    {
        // a failed open leaves the pool refusing every open for a while; a new pool forgets it
        public void Dispose() => SqlConnection.ClearAllPools();

        [Fact]
        public void WithNothingListening_CallsAnswerWithoutThrowing()
        {
            // With port 14330 closed, both helpers answer -1 and false instead of throwing.
            Assert.Equal(-1, CommonHelper.GetRabbitUniqID());
            Assert.False(QuickLog.Exists("send", "to 09121234567"));
        }
    }
}
