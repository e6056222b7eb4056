using System;
using System.Data;
using System.Linq;
using Veldabex.BizObjects;
using Veldabex.Core.DTO;
using Veldabex.Core.Enums;
using Xunit;

namespace Veldabex.Tests
{
    [Collection("Database")]
    public class ExchangerJobTests
    {
        private readonly DatabaseFixture _db;

        public ExchangerJobTests(DatabaseFixture db)
        {
            _db = db;
        }

        /// <summary>A qualification of a new mandator, created by an administrator of it.</summary>
        private Guid NewQualification(string title, out Mandator mandator, out int admin)
        {
            mandator = _db.CreateMandator(DatabaseFixture.UniqueName("Exchange"));
            admin = _db.CreateUser(mandator, DatabaseFixture.UniqueName("exadmin"), role: "Administrator");
            // The last-but-one argument must be unique, so it comes from UniqueName.
            return BOQualifications.Create(mandator.Id, 1031, title, null, "", 0, 0, 12, 12,
                BOQualifications.QualificationPeriodBeginning.Immediately, false, DatabaseFixture.UniqueName("Q"), admin);
        }

        [Fact]
        public void AQualificationsExchangerRunsAndLogsItsRun()
        {
            Guid qualification = NewQualification("Safety 2026", out Mandator mandator, out int admin);
            BOExchanger.AssignQualification(qualification, "IDD", true);
            BOExchanger.AssignQualification(qualification, "GDV", false);

            string title;
            Guid exchanger = BOExchanger.GetExchangerId(qualification, "IDD", out title);
            Assert.Equal("Safety 2026", title);
            // Each assignment of the qualification has an exchanger of its own with a different
            // id.
            Assert.NotEqual(exchanger, BOExchanger.GetExchangerId(qualification, "GDV", out title));
            // A newly assigned exchanger starts inactive.
            Assert.False(BOExchanger.GetExchangerState(exchanger));
            Assert.True(BOExchanger.ChangeExchangerState(exchanger, true));
            Assert.True(BOExchanger.GetExchangerState(exchanger));
            Assert.True(BOExchanger.CreateExchangerLogEntry(exchanger, Guid.NewGuid(), Guid.NewGuid(), null, null, false));
            Assert.True(BOExchanger.ChangeExchangerState(exchanger, false));
            Assert.False(BOExchanger.GetExchangerState(exchanger));
        }

        [Fact]
        public void AnUnknownExchangerIsNotChanged()
        {
            // An unknown exchanger id makes both calls return false instead of throwing.
            Assert.False(BOExchanger.ChangeExchangerState(Guid.NewGuid(), true));
            Assert.False(BOExchanger.CreateExchangerLogEntry(Guid.NewGuid(), Guid.NewGuid(), null, null, null, true));
        }

        [Fact]
        public void AJobIsCreatedReadAndChanged()
        {
            var mandator = _db.CreateMandator(DatabaseFixture.UniqueName("Jobs"));
            int admin = _db.CreateUser(mandator, DatabaseFixture.UniqueName("jobadmin"), role: "Administrator");
            string name = DatabaseFixture.UniqueName("Nightly import");
            Assert.Equal(0, BOJobs.New(name, "Imports the users", true, BOJobs.JobType.Executable, "import.exe", null, "-all",
                BOJobs.RepeatType.Daily, null, new TimeSpan(2, 30, 0), null, admin, 60, 120));
            // New does not return the id, so it is read by the unique name.
            Guid id = Guid.Parse(_db.Server.Scalar(string.Format("SELECT id FROM tblJobs WHERE name = '{0}'", name)).ToString());

            DataRow job = BOJobs.Select(id);
            // enabled is stored as a short: 1 while the job is enabled, 0 after the update.
            Assert.Equal((short)1, (short)job["enabled"]);
            Assert.Equal(new TimeSpan(2, 30, 0), (TimeSpan)job["repeatTime"]);
            Assert.Equal(BOJobs.RepeatType.Daily, (BOJobs.RepeatType)job["repeatType"]);

            // Switching from Daily to Interval stores 3600 in repeatSeconds and clears repeatTime
            // to DBNull.
            Assert.Equal(0, BOJobs.Update(id, name, "Imports the users hourly", false, BOJobs.JobType.Executable, "import.exe", null, "-all",
                BOJobs.RepeatType.Interval, 3600, null, null, admin, 60, 120));
            job = BOJobs.Select(id);
            Assert.Equal((short)0, (short)job["enabled"]);
            Assert.Equal(3600, (int)job["repeatSeconds"]);
            Assert.Equal(DBNull.Value, job["repeatTime"]);
            Assert.Equal(1, BOJobs.New(name, "again", true, BOJobs.JobType.Executable, "x.exe", null, null, BOJobs.RepeatType.None, null, null, null, admin, null, null));
        }

        [Fact]
        public void TheLoggedRunsOfAnExchangerAreListedByActionDateAndNewestFirst()
        {
            Guid qualification = NewQualification("Safety 2027", out Mandator mandator, out int admin);
            BOExchanger.AssignQualification(qualification, "IDD", true);
            string title;
            Guid exchanger = BOExchanger.GetExchangerId(qualification, "IDD", out title);
            Guid first = AppUser.LogAction(mandator.Id, admin, EnumAction.ActExchangerExecuted, "first run");
            Guid activated = AppUser.LogAction(mandator.Id, admin, EnumAction.ActExchangerActivated, "activated");
            Guid second = AppUser.LogAction(mandator.Id, admin, EnumAction.ActExchangerExecuted, "second run");
            foreach (Guid action in new[] { first, activated, second })
            {
                // Only the activation is logged with the last flag true.
                Assert.True(BOExchanger.CreateExchangerLogEntry(exchanger, action, null, null, null, action == activated));
            }

            int count = 0;
            // count receives the total of matching runs (2), while the table holds just one row,
            // the newest by "timestamp desc".
            DataTable runs = BOExchanger.GetExchangersLog(qualification, "IDD", "timestamp desc", EnumAction.ActExchangerExecuted, null, null, null, 1, ref count);
            Assert.Equal(2, count);
            Assert.Equal(second, (Guid)runs.Rows.Cast<DataRow>().Single()["actionLog_id"]);
            // Sorting by "hasErrors" puts the activation, logged with true, last; the two runs
            // before it are newest first.
            runs = BOExchanger.GetExchangersLog(qualification, "IDD", "hasErrors", null, DateTime.Today, DateTime.Today.AddDays(1), null, null, ref count);
            Assert.Equal(new[] { second, first, activated }, runs.Rows.Cast<DataRow>().Select(r => (Guid)r["actionLog_id"]));
            // A range that starts tomorrow matches none of today's entries.
            BOExchanger.GetExchangersLog(qualification, "IDD", null, null, DateTime.Today.AddDays(1), null, null, null, ref count);
            Assert.Equal(0, count);
            // This test assigns no "GDV" exchanger, so its log is empty.
            BOExchanger.GetExchangersLog(qualification, "GDV", null, null, null, null, null, null, ref count);
            Assert.Equal(0, count);
        }

        [Fact]
        public void AnExchangeAreaCountsTheFilesOthersPutThereThatTheUserHasNotDownloadedUnlessItIsBlockedForHim()
        {
            var mandator = _db.CreateMandator(DatabaseFixture.UniqueName("Exchange"));
            int admin = _db.CreateUser(mandator, DatabaseFixture.UniqueName("exadmin"), role: "Administrator");
            int anna = _db.CreateUser(mandator, DatabaseFixture.UniqueName("anna")), ben = _db.CreateUser(mandator, DatabaseFixture.UniqueName("ben"));
            Guid area = BOItems.SaveItem(admin, mandator.Id, null, new Item { Title = "Ablage", ItemTypeId = (int)ItemType.DataExchangeArea, IsAvailableForLearners = 1 }).Value;
            Guid downloaded = Guid.NewGuid();
            // files of the area and their downloads (no part of the library writes them: seeded)
            _db.Server.Execute(string.Format("INSERT INTO tblDataExchangeFiles (id, dataExchange_id, file_id, user_id) VALUES ('{0}', '{1}', '{2}', {3}), ('{4}', '{1}', '{5}', {3}), ('{6}', '{1}', '{7}', {8})",
                downloaded, area, Guid.NewGuid(), ben, Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), anna));
            _db.Server.Execute(string.Format("INSERT INTO tblDataExchangeFilesDownloads (dataExchangeFile_id, user_id) VALUES ('{0}', {1})", downloaded, anna));

            int count = 0;
            Assert.False(BODataExchangeAreas.IsBlockedForUser(anna, area));
            // Without the last flag the first user counts 1 file: of the second user's two files,
            // only the one not downloaded.
            Assert.Equal(0, BODataExchangeAreas.GetFilesForUserCount(mandator.Id, anna, ref count, false));
            Assert.Equal(1, count);
            // With the flag true the downloaded file counts too, giving 2.
            BODataExchangeAreas.GetFilesForUserCount(mandator.Id, anna, ref count, true);
            Assert.Equal(2, count);
            // The second user counts the single file put there by the first user.
            BODataExchangeAreas.GetFilesForUserCount(mandator.Id, ben, ref count, false);
            Assert.Equal(1, count);
            // An area id with no item behind it counts as blocked.
            Assert.True(BODataExchangeAreas.IsBlockedForUser(anna, Guid.NewGuid()));
            _db.Server.Execute(string.Format("INSERT INTO tblItemsBlockedUsers (item_id, user_id) VALUES ('{0}', {1})", area, anna));
            Assert.True(BODataExchangeAreas.IsBlockedForUser(anna, area));
            // Once the area is blocked for the first user, none of its files count.
            BODataExchangeAreas.GetFilesForUserCount(mandator.Id, anna, ref count, true);
            Assert.Equal(0, count);
        }
    }
}
