/*
 * Exercises the static BOReports API. A report holds a SQL command, a codekey, a mandator scope,
 * parameters and optional parameter sets. The tests create reports, attach parameters and
 * parameter types, run them with parameter strings or saved sets, and delete them again. Most
 * reads come back as DataRow or DataSet objects, so the asserts go by column name. Links are
 * removed in order, because parameters, types and reports that are still in use refuse physical
 * deletion.
 */
using System;
using System.Collections.Generic;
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

            // The report is created with a null id, and the next line reads its id back through
            // the codekey.
            CreateReport(null, mandator.Id, MandatorMode.OnlyOwner, null, codekey, "Users by name", "Users of the mandator", null,
                CommandType.SqlCommandOrQuery, UsersByName, null, null, null, ResultFormat.TableResult, false, false, admin, null, false, false);
            DataRow report = SelectReport(codekey, mandator.Id);
            Guid reportId = (Guid)report["id"];
            // Adds @lastname as a string parameter at position 0, so that runs can fill it.
            AssignParameter(reportId, new ReportParameter("@lastname", "Last name", ParameterType.String), 0, true);

            AssignReportToRole(reportId, 90);
            int reports = 0;
            // Searching for "by name" with the admin user finds the report, and the ref argument
            // receives the total count of 1.
            Assert.Equal("Users by name", SelectReports(mandator.Id, AppUser.Get(admin), null, null, null, null, "by name", null, null, null, "name", 1, 0, 10, ref reports).Rows[0]["name"]);
            Assert.Equal(1, reports);
            // A user created in the same mandator without the Administrator role gets a count of
            // 0.
            SelectReports(mandator.Id, AppUser.Get(_db.CreateUser(mandator, DatabaseFixture.UniqueName("lena"), lastName: "Lernend")), null, null, null, null, null, null, null, null, null, 1, 0, 10, ref reports);
            Assert.Equal(0, reports);

            // "Muster%" matches both Muster and Mustermann. The assert expects anna's name before
            // bert's, in the ORDER BY descUserCn order.
            DataSet result = ExecuteReport(codekey, mandator.Name, null, "lastname=Muster%");
            Assert.Equal(new[] { anna, bert }, result.Tables["table_0"].Rows.Cast<DataRow>().Select(r => (string)r["descUserCn"]));

            // The changed command sorts descending, and the flag set here reads back as
            // isUsedByMenu = 1.
            ChangeReport(reportId, mandator.Id, MandatorMode.OnlyOwner, null, codekey, "Users by name", "Users of the mandator, last first", null,
                CommandType.SqlCommandOrQuery, UsersByName + " DESC", null, null, null, ResultFormat.TableResult, false, false, admin, null, true, false);
            Assert.Equal(1, (int)SelectReport(reportId)["isUsedByMenu"]);
            Guid set = SaveReportParameterSet(null, reportId, mandator.Id, "Only Muster", false, admin, false);
            // SetParameters builds the parameter objects from the report row read earlier, and its
            // single entry is @lastname.
            var parameters = ReportParameter.SetParameters(report, null);
            // The set stores "Muster" without a %, so the LIKE acts as an exact match: anna
            // (Muster) comes back and bert (Mustermann) does not.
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

            // A second create with an id that is already in use throws ArgumentException, and the
            // first report keeps its name.
            Assert.Throws<ArgumentException>(() => CreateReport(id, mandator.Id, MandatorMode.OnlyOwner, null, "Report.Two", "Two", "", null,
                CommandType.SqlCommandOrQuery, "SELECT 2 AS two", null, null, null, ResultFormat.TableResult, false, false, null, null, false, false));
            Assert.Equal("One", (string)SelectReport(id)["name"]);
        }

        [Fact]
        public void AReportRunsByItsCodekeyWithoutAMandator()
        {
            var mandator = _db.CreateMandator(DatabaseFixture.UniqueName("Reports"));
            string codekey = DatabaseFixture.UniqueName("Report.One");
            CreateReport(null, mandator.Id, MandatorMode.OnlyOwner, null, codekey, "One", "", null, CommandType.SqlCommandOrQuery,
                "SELECT 1 AS one", null, null, null, ResultFormat.TableResult, false, false, null, null, false, false);

            // With no mandator the report is found by its codekey alone, and its first result
            // table is named table_0.
            DataSet result = ExecuteReport(codekey, null, null, null);
            Assert.Equal(1, Convert.ToInt32(result.Tables["table_0"].Rows.Cast<DataRow>().Single()["one"]));
        }

        [Fact]
        public void ParametersGetTypesAndOrderAndAreDeletedOnlyWhenUnused()
        {
            var mandator = _db.CreateMandator(DatabaseFixture.UniqueName("Reports"));
            string codekey = DatabaseFixture.UniqueName("Report.Names");
            CreateReport(null, mandator.Id, MandatorMode.OnlyOwner, null, codekey, "Names", "", null, CommandType.SqlCommandOrQuery,
                "SELECT descUserCn FROM v_Users WHERE lastname LIKE @lastname AND firstname LIKE @firstname", null, null, null, ResultFormat.TableResult, false, false, null, null, false, false);
            Guid report = (Guid)SelectReport(codekey, mandator.Id)["id"];
            // CreateReportParameter returns a table whose first row holds the new parameter's id.
            Guid lastname = (Guid)CreateReportParameter(mandator.Id, false, "Last name", "@lastname").Rows[0]["id"];
            Guid firstname = (Guid)CreateReportParameter(mandator.Id, false, "First name", "@firstname").Rows[0]["id"];
            // Called with a null id, this creates the type, which the next line finds by its name.
            // Its choices come from the query, and the value column reads back as lastname.
            UpdateReportParameterType(null, mandator.Id, false, "Last names", ParameterType.StringDDL, "SELECT lastname FROM v_Users WHERE mandator_id = @current_mandator_id", null, "lastname", "lastname");
            Guid type = (Guid)SelectAllReportParameterTypes(mandator.Id).Rows.Cast<DataRow>().Single(r => (string)r["name"] == "Last names")["id"];
            SetParameterTypeToParameter(lastname, type);
            DataRow parameter = SelectReportParameter(lastname).Rows[0];
            Assert.Equal("Last names", parameter["typeName"]);
            Assert.Equal(ParameterType.StringDDL, new ReportParameter(parameter).Type.Type);
            Assert.Equal("lastname", SelectReportParameterType(type)["dataValueField"]);

            AssignParameter(report, new ReportParameter(parameter), null, true);
            AssignParameter(report, new ReportParameter(SelectAllReportParameters(mandator.Id, firstname).Rows[0]), null, false);
            // A move of -1 shifts @firstname up one place, ahead of @lastname.
            MoveParameterForReport(report, firstname, -1);
            Assert.Equal(new[] { "@firstname", "@lastname" }, SelectReportParameters(report, null).Rows.Cast<DataRow>().Select(r => (string)r["queryParameterName"]));
            // Sets a default of "M%" and multi-select on @lastname for this report. UsedByCount is
            // 1 because one report uses it.
            UpdateReportParameterForReport(lastname, mandator.Id, false, "Last name", "@lastname", report, true, null, "M%", 120, ReportParameter.RenderHints.Default, true);
            var assigned = new ReportParameter(SelectReportParameters(report, lastname).Rows[0]);
            Assert.Equal("M%", assigned.Value);
            Assert.True(assigned.AllowMultiSelect);
            Assert.Equal(1, assigned.UsedByCount);

            AssignParameterToParameterType(type, new ReportParameter(SelectReportParameter(firstname).Rows[0]), null, false);
            AssignParameterToParameterType(type, assigned, null, true);
            // The same -1 move in the type's list puts lastname first.
            MoveParameterForType(type, lastname, -1);
            Assert.Equal(new[] { lastname, firstname }, SelectReportParameterTypeParameters(type, null).Rows.Cast<DataRow>().Select(r => (Guid)r["id"]));
            RemoveParametersFromType(type);
            Assert.Empty(SelectReportParameterTypeParameters(type, null).Rows.Cast<DataRow>());

            // Both deletes are refused while the type is still linked to lastname and lastname is
            // still assigned to the report.
            Assert.Throws<ArgumentException>(() => DeleteReportParameterTypePhysical(type));
            Assert.Throws<ArgumentException>(() => DeleteReportParameterPhysical(lastname));
            // Once lastname is off the report it can be deleted, and its deletion leaves the type
            // unused, so the type can then be deleted too.
            RemoveParameter(report, lastname);
            DeleteReportParameterPhysical(lastname);
            Assert.Empty(SelectReportParameter(lastname).Rows.Cast<DataRow>());
            DeleteReportParameterTypePhysical(type);
            Assert.DoesNotContain(SelectAllReportParameterTypes(mandator.Id).Rows.Cast<DataRow>(), r => (Guid)r["id"] == type);
            // Clears the remaining assignment, which is @firstname.
            RemoveParameters(report);
            Assert.Empty(SelectReportParameters(report, null).Rows.Cast<DataRow>());
        }

        [Fact]
        public void ParameterSetsMandatorsAndListsOfAReportGoWithItsDeletion()
        {
            var mandator = _db.CreateMandator(DatabaseFixture.UniqueName("Reports"));
            var other = _db.CreateMandator(DatabaseFixture.UniqueName("Reports"));
            int admin = _db.CreateUser(mandator, DatabaseFixture.UniqueName("repadmin"), role: "Administrator");
            string codekey = DatabaseFixture.UniqueName("Report.Shared"), file = DatabaseFixture.UniqueName("reports") + ".xml";
            ImportReportCreate(null, mandator.Id, MandatorMode.IncludeMandators, other.Name, codekey, "Shared", "", null, CommandType.SqlCommandOrQuery,
                "SELECT descUserCn FROM v_Users WHERE intUserCn IN (SELECT id FROM @users)", null, null, null, ResultFormat.TableResult, false, false, admin, null, null,
                null, false, false, true, file);
            Guid report = (Guid)SelectReport(codekey, mandator.Id)["id"];
            AssignParameter(report, new ReportParameter("@users", "Users", ParameterType.User), 0, true);
            // The new @users parameter's id is read back through SetParameters, since
            // AssignParameter created it from a new object.
            Guid users = ReportParameter.SetParameters(SelectReport(report), null).Single().Id.Value;

            Guid set = SaveReportParameterSet(null, report, mandator.Id, "Nightly check", true, admin, false);
            // The duplicate "7" is stored only once, and the values come back as "3" then "7".
            SaveReportParameterSetValues(set, users, new List<string> { "7", "3", "7" });
            Assert.Equal(new[] { "3", "7" }, GetReportParameterSetMultiValues(set, users).Rows.Cast<DataRow>().Select(r => (string)r["value"]));
            Assert.Equal(set, GetParameterSetId(report, mandator.Id, "Nightly check"));
            Assert.Equal(set, (Guid)GetReportParameterSets(report, null, true).Rows.Cast<DataRow>().Single()["id"]);
            // The set was saved with true in that position, so asking for false with this mandator
            // returns no rows.
            Assert.Empty(GetReportParameterSets(report, mandator.Id, false).Rows.Cast<DataRow>());
            // Records a passed run, which reads back as lastUnitTestPassed = 1.
            RegisterUnitTest(set, true);
            Assert.Equal(1, Convert.ToInt32(GetReportParameterSet(set)["lastUnitTestPassed"]));

            var third = _db.CreateMandator(DatabaseFixture.UniqueName("Reports"));
            ApplyMandatorToReport(report, other.Name);
            // Applying the same mandator a second time still leaves a single entry.
            ApplyMandatorToReport(report, other.Name);
            Assert.Equal(new[] { other.Name }, GetReportMandators(report).Rows.Cast<DataRow>().Select(r => (string)r["name"]));
            Assert.Equal(report, (Guid)SelectReport(codekey, other.Id)["id"]);
            Assert.Null(SelectReport(codekey, third.Id));
            RemoveMandatorFromReport(report, other.Name);
            Assert.Empty(GetReportMandators(report).Rows.Cast<DataRow>());
            Assert.NotNull(SelectReport(codekey, third.Id));
            SetIsUsedByMenu(codekey, true);
            Assert.Equal(1, (int)SelectReport(report)["isUsedByMenu"]);
            Assert.Equal(ResultFormat.TableResult, GetReportFormatList(report).Single().Format);
            Assert.Contains(other.Name, GetSpecificMandators().Rows.Cast<DataRow>().Select(r => (string)r["mandatorName"]));
            Assert.Contains(file, GetImportFiles().Rows.Cast<DataRow>().Select(r => (string)r["importedFromFileName"]));
            Assert.NotNull(GetCategories());

            DeleteReportParameterSetPhysical(set);
            Assert.Empty(GetReportParameterSets(report, null, null).Rows.Cast<DataRow>());
            // The delete returns true and the report is gone, so the physical delete that follows
            // throws ArgumentException.
            Assert.True(DeleteReportWithReturnFlag(report));
            Assert.Null(SelectReport(report));
            Assert.Throws<ArgumentException>(() => DeleteReportPhysical(report));
        }
    }
}
