using System;
using DataRow = System.Data.DataRow;
using DataSet = System.Data.DataSet;
using System.Linq;
using Veldabex.BizObjects;
using Xunit;
using static Veldabex.BizObjects.BOReports;

namespace Veldabex.Tests
{
    [Collection("Database")]
    public class ReportTests
    {
        private const string UsersByName = "SELECT descUserCn, lastname FROM v_Users WHERE mandator_id = @current_mandator_id AND lastname LIKE @lastname ORDER BY descUserCn";

        private readonly DatabaseFixture _db;

        public ReportTests(DatabaseFixture db)
        {
            _db = db;
        }

        [Fact]
        public void AReportRunsItsCommandOverTheUsersAndRunsTheChangedOne()
        {
            var mandator = _db.CreateMandator(DatabaseFixture.UniqueName("Reports"));
            int admin = _db.CreateUser(mandator, DatabaseFixture.UniqueName("repadmin"), role: "Administrator", lastName: "Admin");
            string anna = DatabaseFixture.UniqueName("anna"), bert = DatabaseFixture.UniqueName("bert");
            _db.CreateUser(mandator, anna, lastName: "Muster");
            _db.CreateUser(mandator, bert, lastName: "Mustermann");
            string codekey = DatabaseFixture.UniqueName("Report.UsersByName");

            CreateReport(null, mandator.Id, MandatorMode.OnlyOwner, null, codekey, "Users by name", "Users of the mandator", null,
                CommandType.SqlCommandOrQuery, UsersByName, null, null, null, ResultFormat.TableResult, false, false, admin, null, false, false);
            DataRow report = SelectReport(codekey, mandator.Id);
            Guid reportId = (Guid)report["id"];
            AssignParameter(reportId, new ReportParameter("@lastname", "Last name", ParameterType.String), 0, true);

            AssignReportToRole(reportId, 90);
            int reports = 0;
            Assert.Equal("Users by name", SelectReports(mandator.Id, AppUser.Get(admin), null, null, null, null, "by name", null, null, null, "name", 1, 0, 10, ref reports).Rows[0]["name"]);
            Assert.Equal(1, reports);
            SelectReports(mandator.Id, AppUser.Get(_db.CreateUser(mandator, DatabaseFixture.UniqueName("lena"), lastName: "Lernend")), null, null, null, null, null, null, null, null, null, 1, 0, 10, ref reports);
            Assert.Equal(0, reports);

            DataSet result = ExecuteReport(codekey, mandator.Name, null, "lastname=Muster%");
            Assert.Equal(new[] { anna, bert }, result.Tables["table_0"].Rows.Cast<DataRow>().Select(r => (string)r["descUserCn"]));

            ChangeReport(reportId, mandator.Id, MandatorMode.OnlyOwner, null, codekey, "Users by name", "Users of the mandator, last first", null,
                CommandType.SqlCommandOrQuery, UsersByName + " DESC", null, null, null, ResultFormat.TableResult, false, false, admin, null, true, false);
            Assert.Equal(1, (int)SelectReport(reportId)["isUsedByMenu"]);
            Guid set = SaveReportParameterSet(null, reportId, mandator.Id, "Only Muster", false, admin, false);
            var parameters = ReportParameter.SetParameters(report, null);
            SaveReportParameterSetValue(set, parameters.Single().Id.Value, "Muster");
            ApplyParameterSet(set, parameters);
            result = ExecuteReport(mandator.Id, null, reportId, parameters);
            Assert.Equal(anna, (string)result.Tables[0].Rows.Cast<DataRow>().Single()["descUserCn"]);
        }

        [Fact]
        public void AReportIdInUseIsRefused()
        {
            var mandator = _db.CreateMandator(DatabaseFixture.UniqueName("Reports"));
            Guid id = Guid.NewGuid();
            CreateReport(id, mandator.Id, MandatorMode.OnlyOwner, null, "Report.One", "One", "", null, CommandType.SqlCommandOrQuery,
                "SELECT 1 AS one", null, null, null, ResultFormat.TableResult, false, false, null, null, false, false);

            Assert.Throws<ArgumentException>(() => CreateReport(id, mandator.Id, MandatorMode.OnlyOwner, null, "Report.Two", "Two", "", null,
                CommandType.SqlCommandOrQuery, "SELECT 2 AS two", null, null, null, ResultFormat.TableResult, false, false, null, null, false, false));
            Assert.Equal("One", (string)SelectReport(id)["name"]);
        }
    }
}
